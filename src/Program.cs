/*
 * Process entry point that hands a CalmeFen instance to the Windows service control manager.
 */
using System.ServiceProcess;

namespace CalmeFen
{
    static class Program
    {
        static void Main()
        {

            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new CalmeFen()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
