// Stand-in für den Windows-Dienstmanager: Monos ServiceController wirft unter Linux NotImplementedException.
// Wird nur außerhalb von Windows gebaut. Die installierten Dienste sind die Dateien des Ordners aus der
// Umgebungsvariable SERVICES_DIR: Dateiname = Dienstname, Inhalt = Status (Running oder Stopped).
namespace System.ServiceProcess
{
    using System.IO;
    using System.Linq;
    using System.Threading;

    internal class ServiceController : IDisposable
    {
        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        public ServiceControllerStatus Status
        {
            // Rereads the file on every access, whereas the real ServiceController caches the
            // status until Refresh is called.
            get { return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(statusFile()).Trim()); }
        }

        public static ServiceController[] GetServices()
        {
            return Directory.GetFiles(Environment.GetEnvironmentVariable("SERVICES_DIR"))
                .Select(f => new ServiceController(Path.GetFileName(f))).ToArray();
        }

        public void Stop()
        {
            // Takes effect at once, with no StopPending state in between as the real class
            // reports.
            File.WriteAllText(statusFile(), ServiceControllerStatus.Stopped.ToString());
        }

        public void Start()
        {
            File.WriteAllText(statusFile(), ServiceControllerStatus.Running.ToString());
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var end = DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now > end)
                {
                    throw new System.ServiceProcess.TimeoutException("Dienst " + ServiceName + " hat den Status " + desiredStatus + " nicht erreicht");
                }

                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
        }

        private string statusFile()
        {
            return Path.Combine(Environment.GetEnvironmentVariable("SERVICES_DIR"), ServiceName);
        }
    }
}
