/*
 * Settings record that holds the minimum worker level for one access zone. Its JSON goes through
 * JsonAdvConverter, and MinLevel raises change notifications through SetProperty.
 */
using GALMEZA.CommonModels;
using GALMEZA.MVVM;
using GALMEZA.Settings.Serialization;
using Newtonsoft.Json;

namespace GALMEZA.Settings.Models
{
    [JsonConverter(typeof(JsonAdvConverter))]
    public record AccessZoneSettings : BindableRecordBase
    {
        #region FIELDS
        private WorkerUserLevel _minlevel;
        #endregion FIELDS

        #region PROPERTIES
        public WorkerUserLevel MinLevel { get => _minlevel; set => this.SetProperty(ref _minlevel, value); }
        #endregion PROPERTIES

        #region CONSTRUCTOR
        public AccessZoneSettings(WorkerUserLevel minLevel)
        {
            this.MinLevel = minLevel;
        }
        /// <summary>
        /// Leaves MinLevel at the enum's default value.
        /// </summary>
        public AccessZoneSettings() { }
        #endregion CONSTRUCTOR
    }
}
