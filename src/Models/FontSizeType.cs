/*
 * Four font size options, implicitly numbered from Small (0) to ExtraLarge (3).
 */
namespace GALMEZA.Settings.Models
{
    public enum FontSizeType
    {
        Small,
        Normal,
        Large,
        ExtraLarge
    }
}
