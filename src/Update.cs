/*
 * Installs update packages by downloading or copying a zip into a freshly recreated temporary
 * folder, unpacking it and swapping files into place. The server and client self-updates both end
 * in updateMe, which first renames each current top-level file to a .old copy and then moves the
 * unpacked files into the working directory. That working directory must therefore be the program
 * directory. ControlCenterClients uses UpdateCheck.ControlCenterDefault to decide whether to
 * refresh the client source folder and which controlcenter_*.txt files to delete.
 * X3000ServiceAsync stops the named service around unpacking and restarts it afterwards.
 */
namespace X3000_ControlCenterUpdate
{
    using X3000_ControlCenterFunction;
    using NLog;
    using System;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;
    using System.Threading.Tasks;

    public static class Update
    {
        /// <summary>
        /// UpdateCheck requests the same logger name, so both classes write to one log.
        /// </summary>
        private static Logger logger = LogManager.GetLogger("ControlCenterLogger");

        /// <summary>
        ///     Download und Update des X3000ControlCenterServers.
        /// </summary>
        public static void ControlCenterServer()
        {
            // The path is relative to the working directory, which updateMe treats as the install
            // location.
            var dirTmp = Directory.GetCurrentDirectory() + "\\tmp";
            // Wiping and recreating tmp keeps files from an earlier run out of the set that
            // updateMe moves into place.
            createDirectory(dirTmp);

            var updatepackageFileName = "X3000CCS.zip";
            var webClient = new PelrivexWebClient(dirTmp);
            webClient.DownloadControlCenterServerUpdate(updatepackageFileName);
            logger.Info("Updatepaket wurde erfolgreich heruntergeladen");

            Zip.Unzip(dirTmp + "\\" + updatepackageFileName, dirTmp);
            logger.Info("Unzip Update erfolgreich");

            // temporäre Zip-Datei löschen
            try
            {
                // The delete has to come before updateMe, since every file still in tmp at that
                // point is moved into the working directory.
                File.Delete(dirTmp + "\\" + updatepackageFileName);
            }
            catch { }

            // aktuelle Dateien umbenennen (Anhang ".old")
            // neue Dateien an die ursprüngliche Stelle kopieren
            updateMe(dirTmp);
            logger.Info("Umbenennen und kopieren erfolgreich");
        }

        /// <summary>
        ///     Aktualisiert den X3000ControlCenterClient SOFORT mit dem updatepaket.
        /// </summary>
        /// <param name="updatepackageFileName">Source-Path zum updatepaket</param>
        public static void ControlCenterClient(string updatepackageFileName)
        {
            var dirTmp = Directory.GetCurrentDirectory() + "\\tmp";
            createDirectory(dirTmp);

            var tmpFileTarget = "X3000CCC.zip";
            // File.Copy does not overwrite, which works here because createDirectory has just
            // emptied tmp. A missing source path throws before any file is renamed.
            File.Copy(updatepackageFileName, dirTmp + "\\" + tmpFileTarget);
            logger.Info("Updatepaket wurden erfolgreich kopiert");

            Zip.Unzip(dirTmp + "\\" + tmpFileTarget, dirTmp);
            logger.Info("Unzip Update erfolgreich");

            // temporäre Zip-Datei löschen
            try
            {
                File.Delete(dirTmp + "\\" + tmpFileTarget);
            }
            catch { }

            // aktuelle Dateien umbenennen (Anhang ".old")
            // neue Dateien an die ursprüngliche Stelle kopieren
            updateMe(dirTmp);
            logger.Info("Umbenennen und kopieren erfolgreich");
        }

        /// <summary>
        /// The folder is deleted recursively if present and then recreated, so callers start with
        /// an empty folder. A locked file inside makes Directory.Delete throw and aborts the
        /// update.
        /// </summary>
        private static void createDirectory(string dir)
        {
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }

            Directory.CreateDirectory(dir);
        }

        /// <summary>
        ///     Dateien im aktuellen Verzeichnis durch
        ///     Dateien im ausgewählten Verzeichnis ersetzen.
        /// </summary>
        private static void updateMe(string dirNewFiles)
        {
            // Both listings contain only top-level files, so subfolders are neither renamed nor
            // moved. filesCurrent is captured before any rename, so the new .old names are not
            // visited again.
            var curentDir = new DirectoryInfo(Directory.GetCurrentDirectory());
            var filesCurrent = curentDir.GetFiles("*");

            var updateDir = new DirectoryInfo(dirNewFiles);
            var filesUpdate = updateDir.GetFiles("*");

            foreach (var file in filesCurrent)
            {
                try
                {
                    // Skipped files keep their names, so logs, lock and batch files, earlier .old
                    // copies and local configuration and settings files survive the update.
                    // kassenverzeichnis.txt is matched case-insensitively.
                    if (file.Extension == ".old" ||
                        file.Extension == ".log" || 
                        file.Extension == ".lock" || 
                        file.Extension == ".bat" ||
                        file.Name.Contains("ControlCenterConfiguration") || 
                        file.Name.Contains("StartAutomaticPelrivexX3000Update") || 
                        file.Name.Contains("ControlCenterSettings") ||
                        file.Name.ToLower() == "kassenverzeichnis.txt" ||
                        file.Name == "X3000ControlCenterServer.vshost.exe" ||
                        file.Name == "X3000ControlCenterServer.vshost.exe.config" ||
                        file.Name == "X3000ControlCenterClient.vshost.exe" ||
                        file.Name == "X3000ControlCenterClient.vshost.exe.config")
                    {
                        continue;
                    }

                    // .old-Datei löschen			
                    if (File.Exists(file.FullName + ".old"))
                    {
                        // File.Move throws when its target exists, so a leftover .old copy is
                        // deleted first. For example, App.exe.old is deleted before App.exe is
                        // renamed.
                        try
                        {
                            File.Delete(file.FullName + ".old");
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex);
                            throw new Exception(file + " kann nicht gelöscht werden");
                        }
                    }

                    // Renaming frees the original name for the new file and keeps the previous
                    // version beside it.
                    File.Move(file.FullName, file.FullName + ".old");
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    throw new Exception(file + " kann nicht unbenannt werden");
                }
            }

            // This loop starts only after every rename has succeeded. A package file whose name is
            // still taken, such as one matching a skipped file, makes File.Move throw; the
            // remaining files then stay in tmp, and the renames are not undone.
            foreach (var file in filesUpdate)
            {
                try
                {
                    File.Move(file.FullName, Directory.GetCurrentDirectory() + "\\" + file.Name);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    throw new Exception(file + " kann nicht verschoben werden");
                }
            }
        }

        /// <summary>
        ///     Aktualisiert die X3000ControlCenterClients auf die neue Version
        /// </summary>
        /// <param name="kassenverzeichnis">Kassenverzeichnis des Kunden</param>
        /// <param name="newVersion">Version des neuen Updates</param>
        public static void ControlCenterClients(string kassenverzeichnis, string newVersion)
        {
            var clientSourceDir = kassenverzeichnis + "\\" + "X3000ControlCenterClient";
            var clientSourceVersion = "0.0.0.0";
            if (File.Exists(clientSourceDir + "\\" + "X3000CCC_Version.txt"))
            {
                clientSourceVersion = File.ReadAllLines(clientSourceDir + "\\" + "X3000CCC_Version.txt").ElementAtOrDefault(0);
            }

            //  X3000ControlCenterClient-SourceFiles aktualisieren
            if (UpdateCheck.ControlCenterDefault(clientSourceVersion, newVersion))
            {
                ControlCenterClientSourceFiles(clientSourceDir, newVersion);
            }

            // X3000ControlCenterClient-Exe in den Kassenordnern aktualisieren (controlcenter_*.txt)
            var controlcenterConfigFiles = Directory.GetFiles(kassenverzeichnis, "controlcenter_*.txt");
            foreach (var filepath in controlcenterConfigFiles)
            {
                // Bedingung: Die eingetragene Versionsnummer ist kleiner als die neue Version
                if (!UpdateCheck.ControlCenterDefault(File.ReadAllLines(filepath).ElementAtOrDefault(0) ?? "0.0.0.0", newVersion))
                    continue;
                
                try
                {
                    // Tempfile kann gelöscht werden.
                    File.Delete(filepath);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, filepath + " konnte nicht gelöscht werden");
                }
            }
        }

        /// <summary>
        ///     Aktualisiert die Quelldateien für die X3000ControlCenterClients
        /// </summary>
        /// <param name="clientSourceDir">Quelldateien-Verzeichnis</param>
        /// <param name="newVersion">Neue Version nach dem updaten</param>
        public static void ControlCenterClientSourceFiles(string clientSourceDir, string newVersion)
        {
            // The package is downloaded and unpacked directly in the source folder, and the zip is
            // not removed afterwards.
            var updatepackageFileName = "X3000CCC.zip";
            var webClient = new PelrivexWebClient(clientSourceDir);
            webClient.DownloadControlCenterClientUpdate(updatepackageFileName);
            logger.Info("Updatepakete wurden erfolgreich heruntergeladen");

            // The version file is written only after download and unpacking return, so a failure
            // leaves the old version recorded and a later ControlCenterClients call tries again.
            Zip.Unzip(clientSourceDir + "\\" + updatepackageFileName, clientSourceDir);
            logger.Info("Unzip Update erfolgreich");

            // Versionsnummer in Datei schreiben
            File.WriteAllText(clientSourceDir + "\\X3000CCC_Version.txt", newVersion);
        }

        /// <summary>
        ///     Aktualisiert den X3000-Service im angegebenen Kassenverzeichnis.
        /// </summary>
        /// <param name="kassenverzeichnis">Kassenverzeichnis</param>
        /// <param name="x3000ServiceName">X3000Service.Name des lokalen Kassenverzeichnisservice</param>
        public static async Task X3000ServiceAsync(string kassenverzeichnis, string x3000ServiceName)
        {
            logger.Info("Dienst " + x3000ServiceName + " wird aktualisiert");
            // Temp-Ordner für die Updatepakete im Kassenverzeichnis
            var tempUpdatedir = kassenverzeichnis + "\\tmp" + DateTime.Now.ToString("mmssfff");
            createDirectory(tempUpdatedir);

            // Versionsnummer des aktuellen Service ermitteln
            var version = File.ReadAllLines(kassenverzeichnis + "\\X3000_Service\\X3000_Service_Version.txt").ElementAtOrDefault(0) ?? "0.0.0.0";

            // Voraussetzung: Dienst im Kassenverzeichnis existiert bereits
            var webClient = new PelrivexWebClient(tempUpdatedir);
            var updatepackageTemp = "X3000_Service.zip";
            if (version.StartsWith("1"))
            {
                webClient.DownloadX3000Service1605Update(updatepackageTemp);
            }
            else if (version.StartsWith("2"))
            {
                webClient.DownloadX3000Service1606Update(updatepackageTemp);
            }
            else if (version.StartsWith("4"))
            {
                webClient.DownloadX3000Service1608Update(updatepackageTemp);
            }
            else
            {
                webClient.DownloadX3000Service1607Update(updatepackageTemp);
            }

            // The download finishes before the service stops, so the service is down only while
            // unpacking.
            logger.Info("Updatepakete wurden erfolgreich heruntergeladen");

            // Dienst stoppen
            await ServiceManager.StopServiceAsync(x3000ServiceName, 60);

            // The finally block restarts the service even if unpacking throws. That exception
            // still reaches the caller after the restart, and the temp folder stays in place.
            try
            {
                // neue Dateien in das Kassenverzeichnis bzw. in das WKC-Setup-Verzeichnis kopieren
                if (Directory.Exists(kassenverzeichnis + "\\wkcsetup"))
                {
                    // If a wkcsetup folder exists, the package is unpacked there instead of into
                    // the kassenverzeichnis root.
                    Zip.Unzip(tempUpdatedir + "\\" + updatepackageTemp, kassenverzeichnis + "\\wkcsetup");
                }
                else
                {
                    Zip.Unzip(tempUpdatedir + "\\" + updatepackageTemp, kassenverzeichnis);
                }

                logger.Info("Unzip Update erfolgreich");

                // temporären Ordner löschen
                try
                {
                    // A failed cleanup is ignored and does not block the restart.
                    Directory.Delete(tempUpdatedir, true);
                }
                catch { }
            }
            finally
            {
                // Dienst starten
                await ServiceManager.StartServiceAsync(x3000ServiceName, 60);
            }
        }
    }
}
