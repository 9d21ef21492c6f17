/*
 * Loads a JSON array file into a list of device maps. The constructor checks the path only once:
 * it must not be blank, and the file must exist at that moment. GetIOMapping reads the file again
 * on every call, so later edits are picked up. If the file has since been deleted, the call throws
 * from File.ReadAllText.
 */
using System;
using System.IO;
using System.Collections.Generic;
using GALMEZA.Settings.IOMap.Models;
using Newtonsoft.Json.Linq;

namespace GALMEZA.Settings.IOMap
{
    public class IODeviceMapReader
    {
        #region PROPERTIES
        public string Filepath { get; }
        #endregion PROPERTIES

        public IODeviceMapReader(string filepath)
        {
            if (string.IsNullOrWhiteSpace(filepath))
            {
                throw new ArgumentException($"'{nameof(filepath)}' cannot be null or whitespace.", nameof(filepath));
            }

            if (!File.Exists(filepath))
            {
                throw new InvalidOperationException($"File with path '{filepath}' does not exist.");
            }

            this.Filepath = filepath;
        }

        #region PUBLIC METHODS
        public IEnumerable<IODeviceMap> GetIOMapping()
        {
            var json = File.ReadAllText(this.Filepath);
            // JArray.Parse throws a reader exception if the top-level JSON token is not an array.
            // For example, a single object in the file fails here rather than at the null check.
            var node = JArray.Parse(json);
            if (node is null)
            {
                throw new InvalidOperationException($"Could not read any valid json node from file with path '{this.Filepath}'.");
            }

            // Each array element is mapped to an IODeviceMap through that type's JsonProperty
            // names.
            var collection = node.ToObject<IList<IODeviceMap>>();
            if (collection is null)
            {
                throw new InvalidOperationException("Could not parse content to a valid device mapping collection.");
            }

            return collection;
        }
        #endregion PUBLIC METHODS
    }
}
