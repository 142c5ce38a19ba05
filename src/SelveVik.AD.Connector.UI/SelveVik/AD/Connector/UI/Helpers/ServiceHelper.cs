/*
 * Starts, stops and inspects the connector's Windows service through ServiceController. A restart
 * stops the service unless it is already Stopped, then starts it. Each wait lasts up to 30
 * seconds, and WaitForStatus throws System.ServiceProcess.TimeoutException when it runs out.
 * IsServiceRunning counts only the Running status, so a service in StartPending reports false.
 */
using System;
using System.ServiceProcess;

namespace SelveVik.AD.Connector.UI.Helpers
{
    /// <summary>
    /// Starts and stops the connector's Windows service by name.
    /// </summary>
    public static class ServiceHelper
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        public static void RestartService(string serviceName)
        {
            using (var service = new ServiceController(serviceName))
            {
                if (service.Status != ServiceControllerStatus.Stopped)
                {
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, Timeout);
                }

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, Timeout);
            }
        }

        public static bool IsServiceRunning(string serviceName)
        {
            using (var service = new ServiceController(serviceName))
            {
                return service.Status == ServiceControllerStatus.Running;
            }
        }
    }
}
