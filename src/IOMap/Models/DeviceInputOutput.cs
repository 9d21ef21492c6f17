/*
 * Bindable model of one input or output point of a device. Index, the two descriptions and IOType
 * are read from the JSON map. State, Address and DeviceType exist only at run time and are skipped
 * by serialization. State and Address raise change notifications through SetProperty, so bound
 * views update.
 */
using GALMEZA.CommonModels.Enums;
using GALMEZA.MVVM;
using Newtonsoft.Json;

namespace GALMEZA.Settings.IOMap.Models
{
    public class DeviceInputOutput : BindableBase
    {
        #region FIELDS
        private bool _state;
        [JsonIgnore]
        private int _address;
        #endregion FIELDS

        #region PROPERTIES
        [JsonProperty(nameof(Index))]
        public int Index { get; set; }
        [JsonProperty("en-US")]
        public string? EnglishDescription { get; set; }
        [JsonProperty("es-MX")]
        public string? SpanishDescription { get; set; }
        /// <summary>
        /// On read, a missing "type" key leaves the enum default. On write, a default value is left
        /// out.
        /// </summary>
        [JsonProperty("type", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public IOType IOType { get; set; }
        [JsonIgnore]
        public bool State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }
        [JsonIgnore]
        public int Address
        {
            get => _address;
            set => SetProperty(ref _address, value);
        }
        [JsonIgnore]
        public string FullPath
        {
            get
            {
                // X0 gives hex with no padding. For example, Physical with Address 255 gives
                // "Physical @ 0xFF", and Address 0 gives "0x0".
                return $"{DeviceType} @ 0x{Address:X0}";
            }
        }
        [JsonIgnore]
        public IODeviceType DeviceType { get; set; } = IODeviceType.Physical;
        #endregion PROPERTIES

        /// <summary>
        /// Newtonsoft uses this parameterless form, so descriptions stay null when their keys are
        /// missing.
        /// </summary>
        public DeviceInputOutput()
        { }

        public DeviceInputOutput(int index, string englishDescription, string spanishDescription, int address = 0, bool state = false, IOType ioType = IOType.Input)
        {
            this.Index = index;
            // Null descriptions become empty strings only on this path.
            this.EnglishDescription = englishDescription ?? string.Empty;
            this.SpanishDescription = spanishDescription ?? string.Empty;
            this.State = state;
            this.Address = address;
            this.IOType = ioType;
        }
    }
}
