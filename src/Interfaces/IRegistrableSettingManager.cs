/*
 * Settings manager contract: initialization state, reload, and save followed by reload.
 */
namespace GALMEZA.Settings.Interfaces
{
    public interface IRegistrableSettingManager
    {
        bool IsInitialized { get; }

        void Reload();
        void SaveAndReload();
    }
}
