/*
 * Builds a lookup of state-machine signals by numeric id from a JSON array file. It starts from a
 * fixed set of built-in signals and merges the file's entries into a copy of them. The constructor
 * checks the path only once. GetSignalMap reads the file again on each call and parses each
 * entry's text id. It returns a read-only wrapper over a fresh dictionary, so callers cannot
 * change the built-in table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using GALMEZA.CommonModels.StateMachine;
using GALMEZA.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GALMEZA.Settings.StateMachine
{
    public class StateMachineSignalReader
    {
        #region FIELDS
        /// <summary>
        /// Built-in signals with ids 0, 50, 51 and 53. They are copied into every result before the
        /// file's entries are merged in.
        /// </summary>
        private static readonly Dictionary<int, StateMachineSignal> _baseSignalDictionary = new()
        {
            { 0, new StateMachineSignal(0, "Initializing", "Inicializando") },
            { 50, new StateMachineSignal(50, "Testing...", "Probando...") },
            { 51, new StateMachineSignal(51, "Paused...", "En Pausa...") },
            { 53, new StateMachineSignal(53, "Scan Code", "Lea Código") }
        };
        #endregion FIELDS

        #region PROPERTIES
        public string Filepath { get; }
        #endregion PROPERTIES

        public StateMachineSignalReader(string filepath)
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
        public ReadOnlyDictionary<int, StateMachineSignal> GetSignalMap()
        {
            var json = File.ReadAllText(this.Filepath);
            // Throws if the top-level JSON token is not an array.
            var jArray = JArray.Parse(json);
            if (jArray == null)
            {
                throw new InvalidOperationException($"Could not read any valid json node from file with path '{this.Filepath}'.");
            }

            var transportSignals = jArray.ToObject<IList<TransportStateMachineSignal>>();
            if (transportSignals == null)
            {
                throw new InvalidOperationException("Could not parse content to a valid signal collection.");
            }

            // The copy constructor keeps the static table unchanged across calls.
            var signalDictionary = new Dictionary<int, StateMachineSignal>(_baseSignalDictionary);
            // Reused for every entry. An id that does not parse stops the whole read with an
            // exception, so one bad entry yields no map at all.
            int id = default;
            foreach (var transport in transportSignals)
            {
                if (!transport.IdStr.TryParse<int>(ref id))
                {
                    throw new InvalidOperationException($"Signal with english content '{transport.EnglishDescription}' does not contain a valid numeric id.");
                }

                signalDictionary.AddOrReplace(id, new StateMachineSignal(id, transport.EnglishDescription, transport.SpanishDescription));
            }

            return new(signalDictionary);
        }
        #endregion PUBLIC METHODS

        /// <summary>
        /// Mirrors one JSON entry with its id kept as text, so it can be parsed and checked
        /// separately. The descriptions are null when their keys are missing.
        /// </summary>
        public class TransportStateMachineSignal
        {
            [JsonProperty("Id")]
            public string? IdStr { get; set; }
            [JsonProperty("en-US")]
            public string? EnglishDescription { get; set; }
            [JsonProperty("es-MX")]
            public string? SpanishDescription { get; set; }
        }
    }
}
