using System.Runtime.CompilerServices;
using Xunit;

// Tests share SettingsManager.Instance, the working directory and the culture.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GALMEZA.Settings.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// Points the app data folder (ApplicationData is $XDG_CONFIG_HOME on Linux) at a fresh
        /// temporary folder before anything reads AppDataPath.
        /// </summary>
        [ModuleInitializer]
        internal static void PointAppDataAtTemporaryFolder()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", NewTemporaryFolder());
        }

        internal static string NewTemporaryFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "settings-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        internal static string WriteTemporaryFile(string name, string content)
        {
            var path = Path.Combine(NewTemporaryFolder(), name);
            File.WriteAllText(path, content);
            return path;
        }
    }
}
