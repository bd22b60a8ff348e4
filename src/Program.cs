/*
 * Entry point that hands a single EbiService instance to ServiceBase.Run, which blocks while the
 * service is started and stopped.
 */
using System.ServiceProcess;

namespace GalviNor
{
    static class Program
    {
        /// <summary>
        /// Główny punkt wejścia dla aplikacji.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
            { 
                new EbiService()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
