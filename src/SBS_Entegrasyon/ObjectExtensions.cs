/*
 * Adds a generic cast helper that converts any value through Convert.ChangeType.
 */
using System;

namespace SBS_Entegrasyon.Providers
{
    public static class ObjectExtensions
    {
        public static T ChangeType<T>(this object value)
        {
            return (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
