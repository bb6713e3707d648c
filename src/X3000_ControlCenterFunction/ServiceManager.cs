namespace X3000_ControlCenterFunction
{
    using System;
    using System.ServiceProcess;
    using System.Threading.Tasks;

    public static class ServiceManager
    {
        /// <summary>
        ///     Stoppt den Dienst, sofern er nicht schon gestoppt ist, und wartet darauf.
        /// </summary>
        /// <param name="serviceName">Name des Dienstes</param>
        /// <param name="timeoutSeconds">Maximale Wartezeit in Sekunden</param>
        public static Task StopServiceAsync(string serviceName, int timeoutSeconds)
        {
            return changeStatusAsync(serviceName, timeoutSeconds, ServiceControllerStatus.Stopped, service => service.Stop());
        }

        /// <summary>
        ///     Startet den Dienst, sofern er nicht schon läuft, und wartet darauf.
        /// </summary>
        /// <param name="serviceName">Name des Dienstes</param>
        /// <param name="timeoutSeconds">Maximale Wartezeit in Sekunden</param>
        public static Task StartServiceAsync(string serviceName, int timeoutSeconds)
        {
            return changeStatusAsync(serviceName, timeoutSeconds, ServiceControllerStatus.Running, service => service.Start());
        }

        private static Task changeStatusAsync(string serviceName, int timeoutSeconds, ServiceControllerStatus status, Action<ServiceController> change)
        {
            return Task.Run(() =>
            {
                using (var service = new ServiceController(serviceName))
                {
                    if (service.Status != status)
                    {
                        change(service);
                    }

                    service.WaitForStatus(status, TimeSpan.FromSeconds(timeoutSeconds));
                }
            });
        }
    }
}
