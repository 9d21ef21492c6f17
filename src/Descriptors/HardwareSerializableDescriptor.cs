/*
 * Holds the settings record for one hardware device, serialized with Newtonsoft.Json. Its
 * attributes write the device type as its enum name under "Type" and the connection string under
 * "Connection", and the converter named on the class handles the object as a whole. The protected
 * constructor decides whether the empty defaults are set. The public constructors either take
 * those defaults, take the fields one by one, or copy another descriptor.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Settings.Attributes;
using GALMEZA.Settings.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.Linq;

namespace GALMEZA.Settings.Descriptors
{
    [JsonConverter(typeof(JsonAdvConverter))]
    public class HardwareSerializableDescriptor : IHardwareSerializableDescriptor
    {
        public int Id { get; init; }
        public string Name { get; init; }


        [JsonConverter(typeof(StringEnumConverter)), JsonProperty(PropertyName = "Type")]
        public HardwareDeviceType DeviceType { get; init; }
        public bool Enabled { get; init; }
        [JsonProperty(PropertyName = "Connection")]
        public string ConnectionStr { get; init; }
        public Dictionary<string, object> Data { get; init; }
        [JsonDefaultValue(null, false)]
        public List<int> NestIndexes { get; init; }

        /// <summary>
        /// When initializeDefault is false, nothing is set here, so every reference property stays
        /// null and Id stays 0 until the calling constructor assigns them.
        /// </summary>
        protected HardwareSerializableDescriptor(bool initializeDefault)
        {
            if (initializeDefault)
            {
                Id = -1;
                Enabled = false;
                Name = string.Empty;
                ConnectionStr = string.Empty;
                DeviceType = HardwareDeviceType.Unknown;
                Data = new Dictionary<string, object>();
                NestIndexes = new List<int>();
            }
        }

        /// <summary>
        /// Gives Id -1, an Unknown type, empty strings and empty, non-null collections.
        /// </summary>
        public HardwareSerializableDescriptor() : this(true) { }

        public HardwareSerializableDescriptor(HardwareDeviceType deviceType, int id, string name, bool enabled,
                                            string connection, IReadOnlyList<int> nestIndexes, Dictionary<string, object> data = null)
            : this(false)
        {
            DeviceType = deviceType;
            Id = id;
            Name = name;
            // Data is kept by reference and stays null when omitted.
            Data = data;
            Enabled = enabled;
            // nestIndexes must not be null; ToList copies it, so later changes to the caller's
            // list do not reach this descriptor.
            NestIndexes = nestIndexes.ToList();
            ConnectionStr = connection;
        }

        public HardwareSerializableDescriptor(IHardwareSerializableDescriptor basedOn) : this(false)
        {
            Id = basedOn.Id;
            Name = basedOn.Name;
            Enabled = basedOn.Enabled;
            ConnectionStr = basedOn.ConnectionStr;
            DeviceType = basedOn.DeviceType;
            // basedOn.Data must not be null; the dictionary is copied but its values are shared.
            Data = new Dictionary<string, object>(basedOn.Data);
            // A null list on the source becomes an empty list here.
            NestIndexes = basedOn.NestIndexes?.ToList() ?? new List<int>();
        }
    }
}
