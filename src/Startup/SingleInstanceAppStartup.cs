/*
 * Startup for a single-instance application. If another process with the same name already holds
 * the mutex, this process sends its command-line arguments over a named pipe and then exits.
 */
using System;
using System.Runtime.Versioning;
using System.Text;
using GALMEZA.CommonModels.Services;
using GALMEZA.Settings.Interfaces.Startup;

namespace GALMEZA.Settings.Startup
{
    [SupportedOSPlatform("windows")]
    public static class SingleInstanceAppStartup
    {
        #region PUBLIC METHODS
        public static void Initialize(string pipeName, BasicAppStartupSettings startupSettings = null)
        {
            var startupObject = new AppStartupBase<BasicAppStartupSettings>(
                startupSettings ?? new BasicAppStartupSettings(),
                onMutexTaken: () => SendArgsToApp(pipeName));
            startupObject.Initialize();
        }
        #endregion PUBLIC METHODS

        /// <summary>
        /// "." names the local machine as the pipe server.
        /// </summary>
        private static void SendArgsToApp(string pipeName, string serverName = ".")
        {
            var builder = new StringBuilder();
            // Every argument, including the executable path that GetCommandLineArgs puts first, is
            // followed by '?'. For example, app.exe with file.txt gives "app.exe?file.txt?".
            foreach (string arg in Environment.GetCommandLineArgs())
            {
                builder.Append(arg);
                builder.Append('?');
            }

            PipeService.SendToServer(serverName, pipeName, builder.ToString());
        }
    }
}
