/*
 * Starts the HTMLConvertor class as a Windows service; InitiatorTemplate is 0 and
 * ActionOrNotifiedTemplate takes 1 implicitly.
 */
using System.ServiceProcess;

namespace WFLHTMLCONVERTOR
{
    public enum NotificationBodyTemplate
    {
        InitiatorTemplate = 0,
        ActionOrNotifiedTemplate
    }

    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun;

            ServicesToRun = new ServiceBase[] 
			{ 
				new HTMLConvertor()                 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
