/*
 * Exercises the SettingsManager singleton through whole settings files. It covers loading stored
 * values and defaults, saving edits while keeping unmanaged keys, and the session getters and
 * setters. It also covers custom nodes, panel topology moved on save, registered sub-managers, and
 * path checks in Load. Every test starts by calling Load on its own temporary settings.json, which
 * replaces the singleton's loaded state, and Saved reads the file back as a JObject to check what
 * Save wrote.
 */
using System.Drawing;
using System.Globalization;
using GALMEZA.CommonModels;
using GALMEZA.Settings.Interfaces;
using GALMEZA.Settings.Manager;
using GALMEZA.Settings.Models;
using GALMEZA.Settings.Startup;
using Newtonsoft.Json.Linq;
using Serilog.Events;
using Xunit;

namespace GALMEZA.Settings.Tests
{
    public class SettingsManagerTests
    {
        /// <summary>
        /// All tests share this one instance, so each must call Load before reading or changing it.
        /// </summary>
        private static SettingsManager Manager => SettingsManager.Instance;

        /// <summary>
        /// Writes the JSON, makes the manager load it and returns the path, so the test can later
        /// read back what Save wrote there.
        /// </summary>
        private static string Load(string json)
        {
            var path = TestSetup.WriteTemporaryFile("settings.json", json);
            Manager.Load(path);
            return path;
        }

        private static JObject Saved(string path) => JObject.Parse(File.ReadAllText(path));

        [Fact]
        public void Load_GivesStoredValuesAndDefaultsForWhatIsMissing()
        {
            // Only some sections are given. The spare CLI has only conn, so its timeout falls back
            // to 10 and its exe path to an empty string.
            Load("""
            {
                "app-language": "en-US",
                "app-tester": { "name": "Bench 7" },
                "app-session": { "lastUserId": 3, "sequenceModelId": 12, "logMinLevel": "Warning", "sideBarExpanded": false },
                "app-accessZones": { "settings": { "minLevel": "Administrator" }, "loadScript": { "minLevel": "Operator" } },
                "app-clis": { "ict": { "enabled": true, "conn": "PXI1", "isRemote": true, "exePath": "ict.exe", "connectionTimeout": 30 }, "spare": { "conn": "PXI2" } },
                "app-testExecutive": { "barcode": { "enabled": true, "parsers": { "kanban": "^K\\d+$" } } },
                "app-theme": { "color": "#FF112233" },
                "app-vision": { "path": "/vision", "nests": 4 }
            }
            """);

            Assert.Equal(("Bench 7", TesterSettings.DefaultProductionLine), (Manager.TesterSettings.Name, Manager.TesterSettings.ProductionLine));
            // Session values come through getter methods. logMinLevel is stored as a level name
            // and read back as LogEventLevel.Warning.
            Assert.Equal((3, 12, LogEventLevel.Warning, false), (Manager.GetLastLoggedUserId(), Manager.GetLastLoadedModelId(), Manager.GetMinLogLevel(), Manager.GetAppSideBarExpanded()));
            Assert.Equal(WorkerUserLevel.Administrator, Manager.AccessZonesSettings["settings"].MinLevel);
            Assert.Equal(WorkerUserLevel.Operator, Manager.AccessZonesSettings["loadScript"].MinLevel);
            Assert.Equal(("PXI1", true, 30), (Manager.CliSettingsDic["ict"].Connection, Manager.CliSettingsDic["ict"].IsRemote, Manager.CliSettingsDic["ict"].ConnectionTimeout));
            Assert.Equal(("PXI2", 10, ""), (Manager.CliSettingsDic["spare"].Connection, Manager.CliSettingsDic["spare"].ConnectionTimeout, Manager.CliSettingsDic["spare"].ExePath));
            Assert.True(Manager.BarcodeSettings.Enabled);
            Assert.True(Manager.BarcodeSettings.TryGetRegexPattern("kanban", out var pattern));
            Assert.Equal(@"^K\d+$", pattern);
            Assert.Equal(CultureInfo.GetCultureInfo("en-US"), Manager.Language);
            // Compared through ToArgb so that only the channel values matter.
            Assert.Equal(Color.FromArgb(0xFF, 0x11, 0x22, 0x33).ToArgb(), Manager.ThemeSettings.AccentColor.ToArgb());
            Assert.Equal(("/vision", 4), (Manager.VisionSettings.BasePath, Manager.VisionSettings.NestCount));

            // These sections are absent from the file, so each must yield its default:
            // AlwaysPrint, the default vision history path, a default ResultsBackupSettings,
            // Normal font size and 1000 between barcode reads.
            Assert.Equal(TestRunPrintMode.AlwaysPrint, Manager.TestRunPrintMode);
            Assert.Equal(@"C:\galmeZa\VisionHistory\", Manager.VisionSettings.HistoryPath);
            Assert.Equal(new ResultsBackupSettings(), Manager.ResultsBackupSettings);
            Assert.Equal(FontSizeType.Normal, Manager.AccessibilitySettings.FontSizeType);
            Assert.Equal(1000, Manager.BarcodeSettings.TimeBetweenReads);
        }

        [Fact]
        public void SaveAndReload_KeepEditsAndUnmanagedKeys()
        {
            // station-extra is not a managed section; the test expects Save to keep it unchanged.
            var path = Load("""{ "station-extra": { "owner": "line 4" }, "app-tester": { "name": "Bench 7" } }""");

            Manager.TesterSettings.Name = "Bench 8";
            Manager.Language = CultureInfo.GetCultureInfo("en-US");
            Manager.ThemeSettings.AccentColor = Color.FromArgb(0xFF, 0x10, 0x20, 0x30);
            Manager.SetLastLoadedModelId(40);
            Manager.SetLastLoggedUserId(5);
            Manager.SetMinLogLevel(LogEventLevel.Error);
            Manager.SetAppSideBarExpanded(false);
            Manager.Save(false);

            var saved = Saved(path);
            Assert.Equal("Bench 8", (string?)saved.SelectToken("app-tester.name"));
            Assert.Equal("en-US", (string?)saved["app-language"]);
            Assert.Equal("#FF102030", (string?)saved.SelectToken("app-theme.color"));
            // DeepEquals ignores key order, and the expected object lists exactly the four session
            // keys that the setters wrote.
            Assert.True(JToken.DeepEquals(JObject.Parse("""{"logMinLevel":"Error","sideBarExpanded":false,"lastUserId":5,"sequenceModelId":40}"""),
                saved["app-session"]));
            Assert.Equal("line 4", (string?)saved.SelectToken("station-extra.owner"));

            // These edits come after the save, so Reload must discard them and restore what the
            // file holds.
            Manager.TesterSettings.Name = "unsaved";
            Manager.SetMinLogLevel(LogEventLevel.Debug);
            Manager.Reload();
            Assert.Equal("Bench 8", Manager.TesterSettings.Name);
            Assert.Equal("en-US", Manager.Language.Name);
            Assert.Equal(Color.FromArgb(0xFF, 0x10, 0x20, 0x30).ToArgb(), Manager.ThemeSettings.AccentColor.ToArgb());
            Assert.Equal((40, 5, LogEventLevel.Error, false), (Manager.GetLastLoadedModelId(), Manager.GetLastLoggedUserId(), Manager.GetMinLogLevel(), Manager.GetAppSideBarExpanded()));
        }

        [Fact]
        public void SessionHelpers_WithoutSessionInFile_GiveDefaultsUntilASetterStoresOne()
        {
            // With no app-session section, the ids read as null, the level and sidebar read as the
            // SessionSettings defaults, and there is no app-session node.
            var path = Load("""{ "app-tester": { "name": "Bench 7" } }""");

            Assert.Null(Manager.GetLastLoadedModelId());
            Assert.Null(Manager.GetLastLoggedUserId());
            Assert.Equal(SessionSettings.DefaultLogMinLevel, Manager.GetMinLogLevel());
            Assert.Equal(SessionSettings.DefaultSideBarExpanded, Manager.GetAppSideBarExpanded());
            Assert.Null(Manager.GetNodeOrDefault<JToken>("app-session"));

            // Setting one id and saving creates app-session with only sequenceModelId; lastUserId,
            // never set, is not written.
            Manager.SetLastLoadedModelId(9);
            Manager.Save(false);
            Assert.Equal(9, (int?)Saved(path).SelectToken("app-session.sequenceModelId"));
            Assert.Null(Saved(path).SelectToken("app-session.lastUserId"));
        }

        public class LineOptions
        {
            /// <summary>
            /// A node missing from the file gets this default of 3.
            /// </summary>
            public int Speed { get; set; } = 3;
        }

        [Fact]
        public void CustomNodes_AreFoundUnderEitherCaseAddedWhenMissingAndReplacedByOneLowerCaseKey()
        {
            var path = Load("""{ "LineOptions": { "speed": 7 }, "Conveyor": { "speed": 2 } }""");

            // The file's keys are capitalised. GetNode still finds LineOptions when asked for
            // lineOptions, but GetNodeOrDefault matches only the exact key.
            Assert.Equal(7, Manager.GetNode<LineOptions>("lineOptions").Speed);
            Assert.Null(Manager.GetNodeOrDefault<LineOptions>("lineOptions"));
            Assert.Equal(7, Manager.GetNodeOrDefault<LineOptions>("LineOptions")!.Speed);

            // Asking for feeder, which is absent, adds it with defaults, so it is written on the
            // next save.
            Assert.Equal(3, Manager.GetNode<LineOptions>("feeder").Speed);
            // SetNode on conveyor replaces the file's Conveyor node, and the saved file then has
            // only the lower-case key.
            Manager.SetNode("conveyor", new LineOptions { Speed = 5 });
            Manager.Save(false);

            var saved = Saved(path);
            Assert.Equal(3, (int?)saved.SelectToken("feeder.speed"));
            Assert.Null(saved["Conveyor"]);
            Assert.Equal(5, (int?)saved.SelectToken("conveyor.speed"));
        }

        [Fact]
        public void Save_MovesPanelTopologyIntoExecutionAndRefusesConflictingTrees()
        {
            // The topology keys under the scan path must move on save and merge with
            // panelExecution's existing retries key. Only orientation stays under the scan path.
            var path = Load("""
            { "app-testExecutive": {
                "panelExecution": { "retries": 2 },
                "barcode": { "panelScanSettings": { "version": "1", "unitCount": 2, "orientation": "left" } } } }
            """);

            Manager.Save(false);

            var saved = Saved(path);
            Assert.Equal("""{"retries":2,"version":"1","unitCount":2}""",
                saved.SelectToken(PanelSettings.ExecutionPath)!.ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal("""{"orientation":"left"}""", saved.SelectToken(PanelSettings.ScanPath)!.ToString(Newtonsoft.Json.Formatting.None));

            // Both trees hold a version, with different values. Save must throw and leave the
            // file's text exactly as it was loaded.
            var conflicting = """
            { "app-testExecutive": {
                "panelExecution": { "version": "2", "unitCount": 2 },
                "barcode": { "panelScanSettings": { "version": "1" } } } }
            """;
            path = Load(conflicting);
            Assert.Throws<Newtonsoft.Json.JsonSerializationException>(() => Manager.Save(false));
            Assert.Equal(conflicting, File.ReadAllText(path));
        }

        /// <summary>
        /// Fake sub-manager that counts calls. IsInitialized comes from the constructor, and fails
        /// makes SaveAndReload throw after the count is taken.
        /// </summary>
        private class RecordingManager(bool initialized, bool fails = false) : IRegistrableSettingManager
        {
            public int Reloads;
            public int Saves;
            public bool IsInitialized => initialized;

            public void Reload() => Reloads++;

            public void SaveAndReload()
            {
                Saves++;
                if (fails)
                {
                    throw new InvalidOperationException("cannot save");
                }
            }
        }

        [Fact]
        public void RegisteredManagers_AreSavedAndReloadedUntilDeregistered()
        {
            // The registered list is cleared before and after, so no other test sees these fakes.
            Load("{}");
            var failing = new RecordingManager(true, fails: true);
            var ready = new RecordingManager(true);
            var notReady = new RecordingManager(false);
            Manager.ClearRegisteredManagers();
            Manager.Register(failing);
            Manager.Register(ready);
            Manager.Register(notReady);
            try
            {
                // Save(true) calls SaveAndReload only on initialized managers. The failing one
                // neither stops the next from being saved nor makes Save throw.
                Manager.Save(true);
                Assert.Equal((1, 1, 0), (failing.Saves, ready.Saves, notReady.Saves));

                // Reload also skips the manager that is not initialized.
                Manager.Reload();
                Assert.Equal((1, 0), (ready.Reloads, notReady.Reloads));

                // After Deregister the ready manager gets no more calls, while the failing one is
                // saved a second time.
                Manager.Deregister(ready);
                Manager.Save(true);
                Manager.Reload();
                Assert.Equal((1, 1, 2), (ready.Saves, ready.Reloads, failing.Saves));
            }
            finally
            {
                Manager.ClearRegisteredManagers();
            }
        }

        [Fact]
        public void Load_RejectsABlankWrongOrMissingPathAndKeepsTheLoadedFile()
        {
            // Each bad path fails without replacing the loaded file. A blank path or a .txt file
            // throws ArgumentException or a subclass, a missing .json throws
            // FileNotFoundException, and the later Save still writes to the first path.
            var path = Load("""{ "app-tester": { "name": "Bench 7" } }""");
            var folder = Path.GetDirectoryName(path)!;
            File.WriteAllText(Path.Combine(folder, "settings.txt"), "{}");

            Assert.ThrowsAny<ArgumentException>(() => Manager.Load(" "));
            Assert.ThrowsAny<ArgumentException>(() => Manager.Load(Path.Combine(folder, "settings.txt")));
            Assert.Throws<FileNotFoundException>(() => Manager.Load(Path.Combine(folder, "missing.json")));

            Manager.TesterSettings.Name = "Bench 9";
            Manager.Save(false);
            Assert.Equal("Bench 9", (string?)Saved(path).SelectToken("app-tester.name"));
        }
    }
}
