// Die Tests wechseln das aktuelle Verzeichnis: nicht parallel ausführen.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace X3000_ControlCenterUpdate.Tests
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Net;
    using System.Threading.Tasks;

    /// <summary>
    ///     Statischer Dateiserver auf 127.0.0.1 als Ersatz für den Updateserver (siehe App.config)
    ///     und Hilfen für Testordner und Updatepakete.
    /// </summary>
    internal static class TestUpdateServer
    {
        /// <summary>
        /// Static field initializers run before the static constructor body, so Folder already
        /// exists when the listener starts serving from it.
        /// </summary>
        public static readonly string Folder = NewFolder();

        static TestUpdateServer()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:18765/");
            listener.Start();
            // The loop serves one request at a time on a background task and never ends, so the
            // listener stays open for the whole test run.
            Task.Run(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    // The URL path maps directly to a file in Folder; for example, /X3000CCS.zip
                    // becomes Folder\X3000CCS.zip.
                    var path = Path.Combine(Folder, context.Request.Url.AbsolutePath.TrimStart('/'));
                    if (File.Exists(path))
                    {
                        var bytes = File.ReadAllBytes(path);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                    else
                    {
                        // Unknown packages answer 404 with an empty body.
                        context.Response.StatusCode = 404;
                    }

                    // Closing the response completes the request; a client waiting on it would
                    // otherwise not finish.
                    context.Response.Close();
                }
            });
        }

        public static string NewFolder()
        {
            // A fresh GUID in the name gives each call its own empty folder under the temp
            // directory.
            var folder = Path.Combine(Path.GetTempPath(), "x3000test_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        ///     Legt einen laufenden Dienst X3000_Kasse und ein Kassenverzeichnis mit der angegebenen Dienstversion an.
        /// </summary>
        public static string NewServiceKasse(string version, out string service)
        {
            Environment.SetEnvironmentVariable("SERVICES_DIR", NewFolder());
            service = Path.Combine(Environment.GetEnvironmentVariable("SERVICES_DIR"), "X3000_Kasse");
            // The service is a file named X3000_Kasse whose text is its status, here Running.
            File.WriteAllText(service, "Running");
            var kassenverzeichnis = NewFolder();
            Directory.CreateDirectory(Path.Combine(kassenverzeichnis, "X3000_Service"));
            File.WriteAllText(Path.Combine(kassenverzeichnis, "X3000_Service", "X3000_Service_Version.txt"), version);
            return kassenverzeichnis;
        }

        /// <summary>
        ///     Legt ein Updatepaket mit den angegebenen Dateien (Name, Inhalt) an.
        /// </summary>
        public static void Package(string zipPath, params string[] nameContentPairs)
        {
            // ZipArchiveMode.Create cannot open an existing file, so deleting first lets the same
            // package path be rebuilt; a missing file is no error.
            File.Delete(zipPath);
            using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                // Arguments are read in pairs (name, then content); for example, ("a.txt", "1",
                // "b/c.txt", "2") yields two entries. An even count is required.
                for (var i = 0; i < nameContentPairs.Length; i += 2)
                {
                    // Disposing the writer closes this entry before the next one is created, which
                    // Create mode requires.
                    using (var writer = new StreamWriter(archive.CreateEntry(nameContentPairs[i]).Open()))
                    {
                        writer.Write(nameContentPairs[i + 1]);
                    }
                }
            }
        }

        /// <summary>
        ///     Legt ein Updatepaket auf dem Updateserver an.
        /// </summary>
        public static void Publish(string packageName, params string[] nameContentPairs)
        {
            // Packages written to Folder are reachable at once through the listener.
            Package(Path.Combine(Folder, packageName), nameContentPairs);
        }
    }
}
