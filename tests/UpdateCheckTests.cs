/*
 * Pins the rules of the update checks with fixed cases and temporary folders from the test helper.
 * A four-part version counts as an update only when it is strictly higher. The build-and-date
 * comparison looks at the build number first, and an equal build with an earlier date is no
 * update.
 */
namespace X3000_ControlCenterUpdate.Tests
{
    using System.IO;
    using Xunit;

    public class UpdateCheckTests
    {
        [Theory]
        [InlineData("1.2.3.4", "1.2.3.5", true)]
        [InlineData("1.2.3.4", "1.2.3.4", false)]
        [InlineData("1.3.0.0", "1.2.9.9", false)]
        [InlineData("1.2.3", "1.2.3.5", false)]
        public void ControlCenterServer_OnlyHigherFourPartVersionIsUpdate(string currentVersion, string newVersion, bool expected)
        {
            Assert.Equal(expected, UpdateCheck.ControlCenterServer(currentVersion, newVersion));
        }

        /// <summary>
        /// An installed value without its date part gives false even with a higher new build.
        /// </summary>
        [Theory]
        [InlineData("16.06.03 vom 01.06.2016", "16.06.04 vom 01.05.2016", true)]
        [InlineData("16.06.03 vom 01.06.2016", "16.06.03 vom 01.05.2016", false)]
        [InlineData("16.06.03 vom 01.06.2016", "16.06.02 vom 01.07.2016", false)]
        [InlineData("16.06.03", "16.06.04 vom 01.06.2016", false)]
        public void MELZERX3000_ComparesBuildThenDate(string currentVersion, string newVersion, bool expected)
        {
            Assert.Equal(expected, UpdateCheck.MELZERX3000(currentVersion, newVersion));
        }

        [Fact]
        public void ControlCenterClients_FindsOlderClientFile()
        {
            var kassenverzeichnis = TestUpdateServer.NewFolder();
            // An empty directory path gives false.
            Assert.False(UpdateCheck.ControlCenterClients("", "1.0.0.1"));

            File.WriteAllText(Path.Combine(kassenverzeichnis, "controlcenter_kasse1.txt"), "1.0.0.1");
            // A client file that holds exactly the new version is not outdated.
            Assert.False(UpdateCheck.ControlCenterClients(kassenverzeichnis, "1.0.0.1"));

            File.WriteAllText(Path.Combine(kassenverzeichnis, "controlcenter_kasse2.txt"), "1.0.0.0");
            Assert.True(UpdateCheck.ControlCenterClients(kassenverzeichnis, "1.0.0.1"));
        }

        [Fact]
        public void X3000Service_NeedsInstalledServiceAndVersionFileAndComparesWithItsFamily()
        {
            // The folder's installed service reports version 2.0.0.0. The status file from the out
            // argument is not needed here.
            var kassenverzeichnis = TestUpdateServer.NewServiceKasse("2.0.0.0", out _);
            Assert.True(UpdateCheck.X3000Service("X3000_Kasse", kassenverzeichnis, "1.0.0.1", "2.0.0.1", "3.0.0.1", "4.0.0.1"));
            Assert.False(UpdateCheck.X3000Service("X3000_Kasse", kassenverzeichnis, "9.0.0.0", "2.0.0.0", "9.0.0.0", "9.0.0.0"));
            // A service name that is not installed gives false.
            Assert.False(UpdateCheck.X3000Service("X3000_Andere", kassenverzeichnis, "1.0.0.1", "2.0.0.1", "3.0.0.1", "4.0.0.1"));

            File.Delete(Path.Combine(kassenverzeichnis, "X3000_Service", "X3000_Service_Version.txt"));
            // Without the service's version file the check gives false.
            Assert.False(UpdateCheck.X3000Service("X3000_Kasse", kassenverzeichnis, "1.0.0.1", "2.0.0.1", "3.0.0.1", "4.0.0.1"));
        }
    }
}
