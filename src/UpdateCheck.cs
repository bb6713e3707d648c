/*
 * Decides whether updates are due by comparing version strings taken from arguments, files or the
 * installed-service list. ControlCenterDefault turns a dotted four-part version into one weighted
 * number. The server, client and service checks build on it, the latter two after reading versions
 * from controlcenter_*.txt files or the service's version file. MELZERX3000 compares a different
 * layout, made of an eight-character numeric prefix and a date part. Both comparisons log and
 * return false on unparsable input.
 */
namespace X3000_ControlCenterUpdate
{
    using NLog;
    using System;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;

    public static class UpdateCheck
    {
        private static Logger logger = LogManager.GetLogger("ControlCenterLogger");

        /// <summary>
        ///     Prüft, ob ein Update für den X3000ControlCenterServer verfügbar ist
        /// </summary>
        /// <param name="currentVersion">Aktuell vorhandene Version am System des Kunden</param>
        /// <param name="newVersion">neu erhaltene Versionsinformationen</param>
        /// <returns>True, wenn ein Update verfügbar ist</returns>
        public static bool ControlCenterServer(string currentVersion, string newVersion)
        {
            // This only adds a log line to ControlCenterDefault's answer.
            if (ControlCenterDefault(currentVersion, newVersion))
            {
                logger.Info("Update für X3000ControlCenter-Server verfügbar | Neue Version: " + newVersion);
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Prüft, ob ein Update im entpsrechenden Kassenverzeichnis für den X3000ControlCenterClient verfügbar ist
        /// </summary>
        /// <param name="kassenverzeichnis">Kassenverzeichnis des Kunden</param>
        /// <param name="newVersion">neu erhaltene Versionsinformationen</param>
        /// <returns>True, wenn ein Update verfügbar ist</returns>
        public static bool ControlCenterClients(string kassenverzeichnis, string newVersion)
        {
            if (string.IsNullOrEmpty(kassenverzeichnis))
                return false;

            // Verfügbare WKCControlCenterClients ermitteln
            var controlCenterClients = Directory.GetFiles(kassenverzeichnis, "controlcenter_*.txt");
            // Each whole file is read, not just its first line. Any stops at the first older
            // version, and no matching files yields false. A missing directory throws out of this
            // method.
            if (controlCenterClients.Any(f =>
                ControlCenterDefault(File.ReadAllText(f), newVersion)
            ))
            {
                logger.Info("Update für X3000ControlCenter-Client verfügbar | Neue Version: " + newVersion);
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Prüft, ob ein Update für den angegebenen X3000Service vorhanden ist.
        /// </summary>
        /// <param name="serviceName"></param>
        /// <param name="kassenverzeichnis"></param>
        /// <param name="newVersion1605"></param>
        /// <param name="newVersion1606"></param>
        /// <param name="newVersion1607"></param>
        /// <param name="newVersion1608"></param>
        /// <returns>True|False</returns>
        public static bool X3000Service(string serviceName, string kassenverzeichnis, string newVersion1605, string newVersion1606, string newVersion1607, string newVersion1608)
        {
            // Vorhandensein des Dienstes im System prüfen
            try
            {
                // A failure while listing services counts as no update, the same as a missing
                // service.
                var x3000Service = ServiceController.GetServices().Where(s => s.ServiceName == serviceName).FirstOrDefault();
                if (x3000Service == null)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            if (!File.Exists(kassenverzeichnis + "\\X3000_Service\\X3000_Service_Version.txt"))
            {
                logger.Info("Datei " + kassenverzeichnis + "\\X3000_Service\\X3000_Service_Version.txt existiert nicht");
                return false;
            }

            // The first character pairs the version with an argument: 1 with newVersion1605, 2
            // with 1606, 3 with 1607 and 4 with 1608. Any other start, including an empty file's
            // empty string, returns false.
            var version = File.ReadAllLines(kassenverzeichnis + "\\X3000_Service\\X3000_Service_Version.txt").ElementAtOrDefault(0) ?? string.Empty;

            // Prüfe Vorhandensein eines Updates
            if (version.StartsWith("1") && ControlCenterDefault(version, newVersion1605))
            {
                logger.Info("Update für X3000_Service verfügbar | Neue Version: " + newVersion1605);
                return true;
            }

            if (version.StartsWith("2") && ControlCenterDefault(version, newVersion1606))
            {
                logger.Info("Update für X3000_Service verfügbar | Neue Version: " + newVersion1606);
                return true;
            }

            if (version.StartsWith("3") && ControlCenterDefault(version, newVersion1607))
            {
                logger.Info("Update für X3000_Service verfügbar | Neue Version: " + newVersion1607);
                return true;
            }

            if (version.StartsWith("4") && ControlCenterDefault(version, newVersion1608))
            {
                logger.Info("Update für X3000_Service verfügbar | Neue Version: " + newVersion1608);
                return true;
            }

            return false;
        }

        public static bool MELZERX3000(string currentVersion, string newVersion)
        {
            try
            {
                // Index 2 is removed, and then index 4 of the shortened string: 16.05.01 becomes
                // 1605.01 and then 160501. Inputs that are too short or not numeric throw into the
                // catch.
                int currentVersionBuild = int.Parse(currentVersion.Substring(0, 8).Remove(2, 1).Remove(4, 1));
                int newVersionBuild = int.Parse(newVersion.Substring(0, 8).Remove(2, 1).Remove(4, 1));

                // Everything from index 13 onward must parse as a date. The dates decide only when
                // the builds are equal.
                DateTime currentVersionDate = DateTime.Parse(currentVersion.Substring(13));
                DateTime newVersionDate = DateTime.Parse(newVersion.Substring(13));

                // Equal builds and dates still give true.
                if ((newVersionBuild < currentVersionBuild) || (newVersionBuild == currentVersionBuild && newVersionDate < currentVersionDate))
                    return false;

                return true;
            }
            catch (Exception e)
            {
                logger.Error("PELRIVEX X3000 Versionsprüfung konnte nicht abgeschlossen werden, " + e.Message);
                return false;
            }
        }

        public static bool ControlCenterDefault(string currentVersion, string newVersion)
        {
            try
            {
                // Fewer than four parts, a null input or a non-numeric part throws into the catch.
                // Parts past the fourth are ignored.
                var currentVersionArray = Array.ConvertAll(currentVersion.Split('.'), s => long.Parse(s));
                var newVersionArray = Array.ConvertAll(newVersion.Split('.'), s => long.Parse(s));

                var currentVersionNumber = (currentVersionArray[0] * 100000000000) + (currentVersionArray[1] * 1000000000) + (currentVersionArray[2] * 100000) + currentVersionArray[3];
                var newVersionNumber = (newVersionArray[0] * 100000000000) + (newVersionArray[1] * 1000000000) + (newVersionArray[2] * 100000) + newVersionArray[3];

                // Equal versions give false, so only a strictly higher newVersion counts as an
                // update.
                if (currentVersionNumber < newVersionNumber)
                    return true;
            }
            catch
            {
                logger.Error("X3000ControlCenter Versionsprüfung konnte nicht abgeschlossen werden");
            }

            return false;
        }
    }
}
