namespace X3000_ControlCenterFunction
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Net;

    /// <summary>
    ///     Lädt Updatepakete vom Updateserver herunter. Die Adresse des Updateservers
    ///     steht im appSettings-Schlüssel "UpdateServer" der .config des aufrufenden Programms.
    /// </summary>
    public class PelrivexWebClient
    {
        private readonly string directory;

        /// <param name="directory">Verzeichnis, in dem die Updatepakete gespeichert werden</param>
        public PelrivexWebClient(string directory)
        {
            this.directory = directory;
        }

        /// <summary>
        ///     Lädt das Updatepaket des X3000ControlCenterServers herunter.
        /// </summary>
        /// <param name="fileName">Dateiname im Zielverzeichnis</param>
        public void DownloadControlCenterServerUpdate(string fileName)
        {
            download("X3000CCS.zip", fileName);
        }

        /// <summary>
        ///     Lädt das Updatepaket des X3000ControlCenterClients herunter.
        /// </summary>
        /// <param name="fileName">Dateiname im Zielverzeichnis</param>
        public void DownloadControlCenterClientUpdate(string fileName)
        {
            download("X3000CCC.zip", fileName);
        }

        /// <summary>
        ///     Lädt das Updatepaket des X3000-Service 1605 herunter.
        /// </summary>
        /// <param name="fileName">Dateiname im Zielverzeichnis</param>
        public void DownloadX3000Service1605Update(string fileName)
        {
            download("X3000_Service_1605.zip", fileName);
        }

        /// <summary>
        ///     Lädt das Updatepaket des X3000-Service 1606 herunter.
        /// </summary>
        /// <param name="fileName">Dateiname im Zielverzeichnis</param>
        public void DownloadX3000Service1606Update(string fileName)
        {
            download("X3000_Service_1606.zip", fileName);
        }

        /// <summary>
        ///     Lädt das Updatepaket des X3000-Service 1607 herunter.
        /// </summary>
        /// <param name="fileName">Dateiname im Zielverzeichnis</param>
        public void DownloadX3000Service1607Update(string fileName)
        {
            download("X3000_Service_1607.zip", fileName);
        }

        /// <summary>
        ///     Lädt das Updatepaket des X3000-Service 1608 herunter.
        /// </summary>
        /// <param name="fileName">Dateiname im Zielverzeichnis</param>
        public void DownloadX3000Service1608Update(string fileName)
        {
            download("X3000_Service_1608.zip", fileName);
        }

        private void download(string updatepackage, string fileName)
        {
            var updateServer = new Uri(ConfigurationManager.AppSettings["UpdateServer"]);
            Directory.CreateDirectory(directory);
            using (var webClient = new WebClient())
            {
                webClient.DownloadFile(new Uri(updateServer, updatepackage), directory + "\\" + fileName);
            }
        }
    }
}
