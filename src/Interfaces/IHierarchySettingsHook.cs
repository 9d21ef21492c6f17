/*
 * Settings hook that additionally exposes an integer coverage level.
 */
namespace GALMEZA.Settings.Interfaces
{
    public interface IHierarchySettingsHook : ISettingsHook
    {
        int CoverageLevel { get; }
    }
}
