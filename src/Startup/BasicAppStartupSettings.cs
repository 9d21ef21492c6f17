/*
 * Startup flags taken from primary-constructor parameters that default to true. They can be
 * changed only during object initialization, through init accessors.
 */
using GALMEZA.Settings.Interfaces.Startup;

namespace GALMEZA.Settings.Startup
{
    public class BasicAppStartupSettings(bool takeMutex = true, bool initializeLog = true, bool initializeSettings = true) : IAppStartupSettings
    {
        #region PROPERTIES
        public bool TakeMutex { get; init; } = takeMutex;
        public bool InitializeLog { get; init; } = initializeLog;
        public bool InitializeSettings { get; init; } = initializeSettings;
        #endregion PROPERTIES
    }
}
