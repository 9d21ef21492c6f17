/*
 * Settings record for the font size choice, read and written through JsonAdvConverter, with change
 * notification on FontSizeType.
 */
using GALMEZA.MVVM;
using GALMEZA.Settings.Attributes;
using GALMEZA.Settings.Serialization;
using Newtonsoft.Json;

namespace GALMEZA.Settings.Models
{
    [JsonConverter(typeof(JsonAdvConverter))]
    public record AccessibilitySettings : BindableRecordBase
    {
        #region FIELDS
        /// <summary>
        /// One constant feeds both the attribute and the parameterless constructor, so a new
        /// instance and the declared JSON default stay the same value, Normal.
        /// </summary>
        private const FontSizeType _defaultFontSizeType = FontSizeType.Normal;
        private FontSizeType _fontSizeType;
        #endregion FIELDS

        #region PROPERTIES
        [JsonDefaultValue(_defaultFontSizeType, false)]
        public FontSizeType FontSizeType { get => _fontSizeType; set => SetProperty(ref _fontSizeType, value); }
        #endregion PROPERTIES

        #region CONSTRUCTORS
        public AccessibilitySettings(FontSizeType fontSizeType)
        {
            this.FontSizeType = fontSizeType;
        }
        /// <summary>
        /// Unlike the other settings records, this constructor sets an explicit default instead of
        /// leaving the enum's zero value.
        /// </summary>
        public AccessibilitySettings()
        {
            this.FontSizeType = _defaultFontSizeType;
        }
        #endregion CONSTRUCTORS
    }
}
