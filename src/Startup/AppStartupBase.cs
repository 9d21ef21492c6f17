/*
 * Runs the shared startup sequence. It registers a fatal-error logger for unhandled exceptions,
 * and can claim a named mutex so that only one process of that name runs. It then starts logging,
 * makes sure a settings file exists in the per-process data folder and loads it, and applies the
 * configured culture. Initialize keeps this order: a second instance exits before it touches
 * logging or settings, and the language step reads settings loaded just before it. The mutex and
 * the settings path are static and shared by every instance in the process.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Serilog;
using GALMEZA.Logging;
using GALMEZA.Settings.Interfaces.Startup;
using GALMEZA.Settings.Manager;

namespace GALMEZA.Settings.Startup
{
    public class AppStartupBase<TStartupSettings> where TStartupSettings : class, IAppStartupSettings
    {
        #region FIELDS
        /// <summary>
        /// _settingsFilename is a const, so using it before its declaration is valid. Initializing
        /// this field calls GetAppDataDir, which creates the data folder when the type is first
        /// used.
        /// </summary>
        private static readonly string _settingsAppDataFilepath
            = Path.Combine(AppDataPath.GetAppDataDir(), _settingsFilename);

        private const string _settingsFilename = "settings.json";
        /// <summary>
        /// Set only when this process created and owns the named mutex. HasMutex reports exactly
        /// that.
        /// </summary>
        private static Mutex _appMutex;
        private readonly Action OnMutexIsTaken;
        /// <summary>
        /// Written to the backup file only when neither the data-folder settings file nor the
        /// backup exists.
        /// </summary>
        private const string DEFAULTSETTINGS = @"{
    ""app-accessZones"": {
        ""loadScript"": {
            ""minLevel"": ""Operator""
        },
        ""editScript"": {
            ""minLevel"": ""Maintenance""
        },
        ""maintenance"": {
            ""minLevel"": ""Maintenance""
        },
        ""settings"": {
            ""minLevel"": ""Maintenance""
        },
        ""windows"": {
            ""minLevel"": ""Administrator""
        },
        ""debug"": {
            ""minLevel"": ""Administrator""
        },
        ""explorer"": {
            ""minLevel"": ""Maintenance""
        },
        ""clearStatistics"": {
            ""minLevel"": ""Administrator""
        }
    },
    ""app-language"": ""es-MX"",
    ""app-tester"": {
        ""name"": ""galmeZa Octopus"",
        ""productionLine"": ""Not provided"",
        ""serialNumber"": ""Not provided""
    },
    ""app-session"": {
        ""logMinLevel"": ""Debug"",
        ""sideBarExpanded"": true,
        ""lastUserId"": 1,
        ""sequenceModelId"": 34
    },
    ""app-theme"": {
        ""mahApps"": ""Dark.Blue"",
        ""name"": ""Light"",
        ""useWindowsAccent"": false,
        ""color"": ""#FF0000FF""
    },
    ""app-testExecutive"": {
        ""printMode"": ""Disabled"",
        ""keepIsExpandedData"": false,
        ""barcode"": {
            ""enabled"": false,
            ""changeOnKanban"": false,
            ""changeOnPartNumber"": false,
            ""parsers"": {}
        }
    },
    ""app-scriptEditorPath"": ""C:\\Program Files\\galmeZa\\ScriptEditor\\ScriptEditor.exe"",
    ""app-explorerPath"": ""C:\\Program Files\\galmeZa\\TestExecutive.Explorer\\TestExecutive.Explorer.exe"",
    ""app-printer"": {
        ""font"": ""Arial"",
        ""fontSize"": 14,
        ""margins"": ""0,0,0,0"",
        ""paperWidth"": 8.5,
        ""paperHeight"": 11.0
    }
}";
        #endregion FIELDS

        protected TStartupSettings Settings { get; }

        public AppStartupBase(TStartupSettings settings, Action onMutexTaken = null)
        {
            Settings = settings;
            OnMutexIsTaken = onMutexTaken;
        }

        public static bool HasMutex() => _appMutex != null;

        public virtual void Initialize()
        {
            // Checked here rather than in the constructor, so a null settings object fails only
            // when startup runs.
            if (Settings == null)
            {
                throw new InvalidOperationException("Startup object not initialized.");
            }

            InitializeCrashHandler();

            if (Settings.TakeMutex)
            {
                TakeAppMutex();
            }

            if (Settings.InitializeLog)
            {
                GALMEZASerilog.InitializeSerilog();
            }

            if (Settings.InitializeSettings)
            {
                WriteDefaultDataIfMissing(_settingsAppDataFilepath, _settingsFilename, DEFAULTSETTINGS);
                SettingsManager.Instance.Load(_settingsAppDataFilepath);
            }

            InitializeAppLanguage();
        }

        private void TakeAppMutex()
        {
            // The name is the process name, so executables with different names never block each
            // other. isTaken is true only when this call created the mutex and owns it.
            var mutex = new Mutex(true, Process.GetCurrentProcess().ProcessName, out bool isTaken);
            if (isTaken)
            {
                _appMutex = mutex;
                return;
            }

            // The finally block ends the process with code 0 even if the callback throws, so that
            // exception is never propagated.
            try
            {
                OnMutexIsTaken?.Invoke();
            }
            finally
            {
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Flushes and closes the static Serilog logger. Call it at shutdown so buffered log events
        /// are written.
        /// </summary>
        public static void Cleanup()
        {
            Log.Verbose("About to close and flush log. BYE");
            Log.CloseAndFlush();
        }

        #region PRIVATE STARTUP METHODS
        private static void InitializeAppLanguage()
        {
            // Falls back to en-US when no language is configured. It sets the current thread and
            // the defaults for threads created later.
            var culture = SettingsManager.Instance.Language ?? new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        private static void InitializeCrashHandler()
        {
            // The handler only logs. It does not stop the process from terminating, and each
            // Initialize call adds another subscription.
            AppDomain.CurrentDomain.UnhandledException += SomeoneForgotATryCatchBlock_orSomethingReallyBadHappened;

            static void SomeoneForgotATryCatchBlock_orSomethingReallyBadHappened(object sender, UnhandledExceptionEventArgs args)
            {
                Log.Fatal(args.ExceptionObject as Exception, "Fatal error");
            }
        }

        /// <summary>
        /// Two-step fallback. For example, if %AppData%\galmeZa\App\settings.json is missing,
        /// backupFile "settings.json" is resolved against the current working directory. If it is
        /// missing there too, the default content is written there first and then copied into the
        /// data folder.
        /// </summary>
        protected static void WriteDefaultDataIfMissing(string filepathToCheck, string backupFile, string newFileContent)
        {
            if (File.Exists(filepathToCheck))
            {
                return;
            }

            if (!File.Exists(backupFile))
            {
                Log.Error("Could not find a valid settings backup file in '{SettingsFile}'. Writing default settings.", backupFile);
                File.WriteAllText(backupFile, newFileContent);
            }

            // The target was confirmed absent above, so this copy without overwrite does not hit
            // an existing file.
            File.Copy(backupFile, filepathToCheck);
        }
        #endregion PRIVATE STARTUP METHODS
    }
}
