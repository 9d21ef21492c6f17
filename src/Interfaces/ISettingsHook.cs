/*
 * Asynchronous callbacks for settings being opened, saved or canceled.
 */
using System.Threading.Tasks;

namespace GALMEZA.Settings.Interfaces
{
    public interface ISettingsHook
    {
        Task OnSettingsOpened();
        Task OnSettingsSaved();
        Task OnSettingsCanceled();
    }
}
