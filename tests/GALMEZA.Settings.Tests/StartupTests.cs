using System.Globalization;
using GALMEZA.Settings.Manager;
using GALMEZA.Settings.Startup;
using Xunit;

namespace GALMEZA.Settings.Tests
{
    public class StartupTests
    {
        [Fact]
        public void Initialize_WritesDefaultSettingsCopiesAndLoadsThem()
        {
            var workingDirectory = TestSetup.NewTemporaryFolder();
            var previousDirectory = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(workingDirectory);
            try
            {
                BasicAppStartup.Initialize();

                Assert.True(File.Exists(Path.Combine(workingDirectory, "settings.json")));
                var appDataCopy = AppDataPath.GetFilename("settings.json");
                Assert.StartsWith(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME")!, appDataCopy);
                Assert.Equal(File.ReadAllText(Path.Combine(workingDirectory, "settings.json")), File.ReadAllText(appDataCopy));
                Assert.Equal("galmeZa Octopus", SettingsManager.Instance.TesterSettings.Name);
                Assert.Equal(8, SettingsManager.Instance.AccessZonesSettings.Count);
                Assert.Equal("es-MX", CultureInfo.CurrentCulture.Name);
            }
            finally
            {
                Directory.SetCurrentDirectory(previousDirectory);
            }
        }
    }
}
