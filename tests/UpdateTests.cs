/*
 * Runs each update against temporary folders and against packages published through the test
 * helper, then asserts on file contents. The server and single-client updates work on the current
 * directory, so they run inside inFolder. The client-set and service updates take the
 * cash-register directory as an argument. A replaced file keeps its former content beside it with
 * an .old suffix, while files outside the package get no such copy. The service tests also read
 * the status file returned through the out argument to check that the service ends up running.
 */
namespace X3000_ControlCenterUpdate.Tests
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using Xunit;

    public class UpdateTests
    {
        [Fact]
        public void ControlCenterServer_ReplacesFilesAndKeepsSettingsAndLogs()
        {
            // Arguments after the package name are file/content pairs. NLog.dll has no local copy
            // beforehand, so it only has to appear.
            TestUpdateServer.Publish("X3000CCS.zip", "X3000ControlCenterServer.exe", "neu", "NLog.dll", "neu");
            var dir = TestUpdateServer.NewFolder();
            // Only the executable exists in the package as well. The settings, log and directory
            // files must keep their content and get no .old copy.
            File.WriteAllText(Path.Combine(dir, "X3000ControlCenterServer.exe"), "alt");
            File.WriteAllText(Path.Combine(dir, "ControlCenterSettings.xml"), "einstellungen");
            File.WriteAllText(Path.Combine(dir, "server.log"), "log");
            File.WriteAllText(Path.Combine(dir, "Kassenverzeichnis.txt"), "C:\\Kasse");

            inFolder(dir, Update.ControlCenterServer);

            Assert.Equal("neu", File.ReadAllText(Path.Combine(dir, "X3000ControlCenterServer.exe")));
            // The former content of the replaced executable survives in the .old copy.
            Assert.Equal("alt", File.ReadAllText(Path.Combine(dir, "X3000ControlCenterServer.exe.old")));
            Assert.Equal("neu", File.ReadAllText(Path.Combine(dir, "NLog.dll")));
            Assert.Equal("einstellungen", File.ReadAllText(Path.Combine(dir, "ControlCenterSettings.xml")));
            Assert.False(File.Exists(Path.Combine(dir, "ControlCenterSettings.xml.old")));
            Assert.False(File.Exists(Path.Combine(dir, "server.log.old")));
            Assert.False(File.Exists(Path.Combine(dir, "Kassenverzeichnis.txt.old")));
        }

        [Fact]
        public void ControlCenterClient_ReplacesFilesFromPackage()
        {
            // The package is built locally and passed by path, so this test needs no published
            // package.
            var package = Path.Combine(TestUpdateServer.NewFolder(), "paket.zip");
            TestUpdateServer.Package(package, "X3000ControlCenterClient.exe", "neu");
            var dir = TestUpdateServer.NewFolder();
            File.WriteAllText(Path.Combine(dir, "X3000ControlCenterClient.exe"), "alt");
            // The start script is not in the package and must not get an .old copy.
            File.WriteAllText(Path.Combine(dir, "StartAutomaticPelrivexX3000Update.cmd"), "start");

            inFolder(dir, () => Update.ControlCenterClient(package));

            Assert.Equal("neu", File.ReadAllText(Path.Combine(dir, "X3000ControlCenterClient.exe")));
            Assert.Equal("alt", File.ReadAllText(Path.Combine(dir, "X3000ControlCenterClient.exe.old")));
            Assert.False(File.Exists(Path.Combine(dir, "StartAutomaticPelrivexX3000Update.cmd.old")));
        }

        [Fact]
        public void ControlCenterClients_UpdatesSourceFilesAndDeletesOlderClientFiles()
        {
            // The second entry lies in a de subfolder, which checks that subfolders reach the
            // source files.
            TestUpdateServer.Publish("X3000CCC.zip", "X3000ControlCenterClient.exe", "neu", "de/X3000ControlCenterClient.resources.dll", "neu");
            var kassenverzeichnis = TestUpdateServer.NewFolder();
            // The clients' source files and their version text file live in this subfolder of the
            // cash-register directory.
            var sourceDir = Directory.CreateDirectory(Path.Combine(kassenverzeichnis, "X3000ControlCenterClient")).FullName;
            File.WriteAllText(Path.Combine(sourceDir, "X3000CCC_Version.txt"), "1.0.0.0");
            File.WriteAllText(Path.Combine(sourceDir, "X3000ControlCenterClient.exe"), "alt");
            File.WriteAllText(Path.Combine(kassenverzeichnis, "controlcenter_kasse1.txt"), "1.0.0.0");
            File.WriteAllText(Path.Combine(kassenverzeichnis, "controlcenter_kasse2.txt"), "1.0.0.1");

            Update.ControlCenterClients(kassenverzeichnis, "1.0.0.1");

            Assert.Equal("neu", File.ReadAllText(Path.Combine(sourceDir, "X3000ControlCenterClient.exe")));
            Assert.True(File.Exists(Path.Combine(sourceDir, "de", "X3000ControlCenterClient.resources.dll")));
            // The version file is rewritten with the target version.
            Assert.Equal("1.0.0.1", File.ReadAllText(Path.Combine(sourceDir, "X3000CCC_Version.txt")));
            // Only the outdated client file is deleted. The current one stays.
            Assert.False(File.Exists(Path.Combine(kassenverzeichnis, "controlcenter_kasse1.txt")));
            Assert.True(File.Exists(Path.Combine(kassenverzeichnis, "controlcenter_kasse2.txt")));
        }

        [Fact]
        public void ControlCenterClients_SkipsDownloadWhenSourceFilesAreCurrent()
        {
            TestUpdateServer.Publish("X3000CCC.zip", "X3000ControlCenterClient.exe", "neu");
            var kassenverzeichnis = TestUpdateServer.NewFolder();
            var sourceDir = Directory.CreateDirectory(Path.Combine(kassenverzeichnis, "X3000ControlCenterClient")).FullName;
            File.WriteAllText(Path.Combine(sourceDir, "X3000CCC_Version.txt"), "1.0.0.1");

            Update.ControlCenterClients(kassenverzeichnis, "1.0.0.1");

            Assert.False(File.Exists(Path.Combine(sourceDir, "X3000ControlCenterClient.exe")));
        }

        [Theory]
        [InlineData(true, "2.0.0.0", "1606")]
        [InlineData(false, "4.0.0.0", "1608")]
        public async Task X3000ServiceAsync_UnzipsPackageOfItsFamilyAndRestartsService(bool withWkcsetup, string version, string line)
        {
            foreach (var serviceLine in new[] { "1605", "1606", "1607", "1608" })
            {
                // Each package's executable contains its line name, so the content read back shows
                // which package was unpacked.
                TestUpdateServer.Publish("X3000_Service_" + serviceLine + ".zip", "X3000_Service/X3000_Service.exe", serviceLine);
            }

            var kassenverzeichnis = TestUpdateServer.NewServiceKasse(version, out var service);
            var target = withWkcsetup ? Directory.CreateDirectory(Path.Combine(kassenverzeichnis, "wkcsetup")).FullName : kassenverzeichnis;

            await Update.X3000ServiceAsync(kassenverzeichnis, "X3000_Kasse");

            Assert.Equal(line, File.ReadAllText(Path.Combine(target, "X3000_Service", "X3000_Service.exe")));
            // With wkcsetup nothing may land in the cash-register directory itself. Without it,
            // the file must be there.
            Assert.Equal(withWkcsetup, !File.Exists(Path.Combine(kassenverzeichnis, "X3000_Service", "X3000_Service.exe")));
            Assert.Equal("Running", File.ReadAllText(service));
        }

        [Fact]
        public async Task X3000ServiceAsync_RestartsServiceWhenPackageCannotBeUnzipped()
        {
            File.WriteAllText(Path.Combine(TestUpdateServer.Folder, "X3000_Service_1606.zip"), "kein Zip");
            var kassenverzeichnis = TestUpdateServer.NewServiceKasse("2.0.0.0", out var service);

            await Assert.ThrowsAnyAsync<Exception>(() => Update.X3000ServiceAsync(kassenverzeichnis, "X3000_Kasse"));

            // Even after the failure, the service's status file must read Running again.
            Assert.Equal("Running", File.ReadAllText(service));
        }

        /// <summary>
        /// The current directory is shared by the whole process. The finally block therefore
        /// restores it even when the update throws, so that later tests do not resolve relative
        /// paths in this temporary folder.
        /// </summary>
        private static void inFolder(string dir, Action action)
        {
            var previous = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(dir);
            try
            {
                action();
            }
            finally
            {
                Directory.SetCurrentDirectory(previous);
            }
        }
    }
}
