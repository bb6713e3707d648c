namespace X3000_ControlCenterFunction
{
    using System.IO;
    using System.IO.Compression;

    public static class Zip
    {
        /// <summary>
        ///     Entpackt alle Einträge der Zip-Datei samt Unterordnern in das Zielverzeichnis.
        ///     Vorhandene Dateien werden überschrieben.
        /// </summary>
        /// <param name="zipFile">Pfad zur Zip-Datei</param>
        /// <param name="targetDirectory">Zielverzeichnis</param>
        public static void Unzip(string zipFile, string targetDirectory)
        {
            using (var archive = ZipFile.OpenRead(zipFile))
            {
                foreach (var entry in archive.Entries)
                {
                    var targetPath = Path.Combine(targetDirectory, entry.FullName);
                    if (entry.Name.Length == 0)
                    {
                        Directory.CreateDirectory(targetPath);
                        continue;
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
                    entry.ExtractToFile(targetPath, true);
                }
            }
        }
    }
}
