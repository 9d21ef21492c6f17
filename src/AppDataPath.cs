/*
 * Resolves a per-process folder under the user's roaming application data and builds file paths
 * inside it. The path is computed once, when the class is first used. Each accessor creates the
 * folder again if it has been deleted since.
 */
using System.Diagnostics;
using System.IO;

namespace GALMEZA.Settings
{
    public static class AppDataPath
    {
        /// <summary>
        /// Resolves to %AppData%\galmeZa\&lt;process name&gt;, so renaming the executable points to
        /// a different data folder.
        /// </summary>
        private static readonly string _appDataDir
            = Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                Path.Combine("galmeZa", Process.GetCurrentProcess().ProcessName));

        public static string GetAppDataDir()
        {
            if (!Directory.Exists(_appDataDir))
            {
                Directory.CreateDirectory(_appDataDir);
            }

            return _appDataDir;
        }

        /// <summary>
        /// Goes through GetAppDataDir, so the folder exists before the combined path is returned.
        /// </summary>
        public static string GetFilename(string filename) => Path.Combine(GetAppDataDir(), filename);

        public static void Explore()
        {
            Process.Start("explorer.exe", GetAppDataDir());
        }
    }
}
