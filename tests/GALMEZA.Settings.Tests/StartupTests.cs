/*
 * Runs the startup code end to end: BasicAppStartup in an empty working directory, the
 * single-instance handoff using the example program as a second process, and opening the app-data
 * folder. The tests change process-wide state (current directory, a named mutex, PATH), and each
 * test restores it in a finally block.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO.Pipes;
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
            // Initialize writes settings.json into the current directory, so the test moves into
            // an empty folder and must move back even when an assertion fails.
            Directory.SetCurrentDirectory(workingDirectory);
            try
            {
                BasicAppStartup.Initialize();

                Assert.True(File.Exists(Path.Combine(workingDirectory, "settings.json")));
                // The app-data copy must sit under XDG_CONFIG_HOME and match the working-directory
                // file. The defaults must give the tester name, eight access zones and an es-MX
                // current culture, and startup must hold its mutex.
                var appDataCopy = AppDataPath.GetFilename("settings.json");
                Assert.StartsWith(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME")!, appDataCopy);
                Assert.Equal(File.ReadAllText(Path.Combine(workingDirectory, "settings.json")), File.ReadAllText(appDataCopy));
                Assert.Equal("galmeZa Octopus", SettingsManager.Instance.TesterSettings.Name);
                Assert.Equal(8, SettingsManager.Instance.AccessZonesSettings.Count);
                Assert.Equal("es-MX", CultureInfo.CurrentCulture.Name);
                Assert.True(AppStartupBase<BasicAppStartupSettings>.HasMutex());
            }
            finally
            {
                Directory.SetCurrentDirectory(previousDirectory);
            }
        }

        [Fact]
        public void SecondInstance_HandsItsCommandLineToTheFirstOverThePipeAndExits()
        {
            // A unique pipe name keeps parallel or repeated runs from meeting each other's
            // servers.
            var pipeName = "settings-pipe-" + Guid.NewGuid().ToString("N");
            // The example's mutex is named after its process, so this test is the first instance.
            using var mutex = new Mutex(true, "SettingsExample", out bool created);
            Assert.True(created);
            try
            {
                // The server is created before the example starts, because the example's client
                // gives up after PipeService's five-second connect timeout.
                using var server = new NamedPipeServerStream(pipeName, PipeDirection.In);
                var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "SettingsExample"))
                {
                    ArgumentList = { "--single-instance", pipeName },
                    WorkingDirectory = TestSetup.NewTemporaryFolder(),
                };
                using var example = Process.Start(start)!;

                // ReadToEnd returns once the example closes its end. The message must end with
                // both arguments, each followed by a question mark, and the example must exit with
                // code 0.
                Assert.True(server.WaitForConnectionAsync().Wait(TimeSpan.FromSeconds(30)));
                var message = new StreamReader(server).ReadToEnd();
                Assert.True(example.WaitForExit(30_000));
                Assert.Equal(0, example.ExitCode);
                Assert.EndsWith($"?--single-instance?{pipeName}?", message);
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        [Fact]
        public void Explore_WithTheStandInOnPath_RunsOnTheAppDataFolder()
        {
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the build output until stubs/bin/explorer.exe is found, then puts
            // stubs/bin first on PATH so that Explore starts that program; PATH is restored
            // afterwards.
            while (!File.Exists(Path.Combine(folder.FullName, "stubs", "bin", "explorer.exe")))
            {
                folder = folder.Parent!;
            }
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", Path.Combine(folder.FullName, "stubs", "bin") + Path.PathSeparator + path);
            try
            {
                AppDataPath.Explore();
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }

            // Afterwards the app-data folder must exist under XDG_CONFIG_HOME.
            var filename = AppDataPath.GetFilename("settings.json");
            Assert.StartsWith(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME")!, filename);
            Assert.True(Directory.Exists(Path.GetDirectoryName(filename)));
        }
    }
}
