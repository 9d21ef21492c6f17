/*
 * Init-only flags for logging, settings initialization and taking a mutex at startup.
 */
namespace GALMEZA.Settings.Interfaces.Startup
{
    public interface IAppStartupSettings
    {
        bool InitializeLog { get; init; }
        bool InitializeSettings { get; init; }
        bool TakeMutex { get; init; }
    }
}
