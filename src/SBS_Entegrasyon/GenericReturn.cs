/*
 * Holds the success flag that an invoice call returns.
 */
namespace SBS_Entegrasyon.Providers
{
    public class GenericReturn
    {
        public bool Sucess { get; set; }
    }
}
