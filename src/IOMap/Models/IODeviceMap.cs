/*
 * JSON model of one device: its type, its address as text, and its lists of inputs and outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALMEZA.CommonModels.Enums;
using Newtonsoft.Json;

namespace GALMEZA.Settings.IOMap.Models
{
    public class IODeviceMap
    {
        #region PROPERTIES
        [JsonProperty("Type")]
        public IODeviceType Type { get; set; }
        [JsonProperty("Address")]
        public string? Address { get; set; }
        [JsonProperty(nameof(Inputs))]
        public List<DeviceInputOutput> Inputs { get; set; }
        [JsonProperty(nameof(Outputs))]
        public List<DeviceInputOutput> Outputs { get; set; }
        #endregion PROPERTIES

        /// <summary>
        /// Used by deserialization. Inputs and Outputs stay null when the JSON leaves them out,
        /// unlike with the other constructor.
        /// </summary>
        public IODeviceMap()
        { }

        public IODeviceMap(IODeviceType deviceType, string address, IEnumerable<DeviceInputOutput>? inputs = null, IEnumerable<DeviceInputOutput>? outputs = null)
        {
            // An empty address is rejected only here, not when the map is read from JSON.
            if (string.IsNullOrEmpty(address))
            {
                throw new ArgumentException($"'{nameof(address)}' cannot be null or empty.", nameof(address));
            }

            this.Type = deviceType;
            this.Address = address;
            // ToList builds new lists, so later changes to the caller's sequences do not reach
            // this map.
            this.Inputs = inputs?.ToList() ?? new List<DeviceInputOutput>();
            this.Outputs = outputs?.ToList() ?? new List<DeviceInputOutput>();
        }
    }
}
