/*
 * Checks the settings models and JSON helpers on in-memory values, with no files involved. It
 * covers a hardware descriptor's JSON round trip and copy constructor, and how PanelSettings
 * composes an execution object with a scan object and rejects bad topology. It also covers how
 * NormalizeForSave splits panel keys between the two paths and how BarcodeSettings looks up parser
 * patterns. Each test builds its input inline and asserts only on returned values or on the
 * JObjects it passed in.
 */
using GALMEZA.CommonModels;
using GALMEZA.Settings.Descriptors;
using GALMEZA.Settings.Models;
using GALMEZA.Settings.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GALMEZA.Settings.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// Builds a new descriptor on every call, so no test can change another's copy. The baud
        /// value is a long because Json.NET reads whole numbers into object slots as Int64, and
        /// that lets the Data dictionaries compare equal after a round trip.
        /// </summary>
        private static HardwareSerializableDescriptor Scanner() => new(HardwareDeviceType.BarcodeScanner, 4, "Scanner", true, "COM4", [1, 2],
            new Dictionary<string, object> { ["baud"] = 9600L, ["prefix"] = "K" });

        [Fact]
        public void HardwareDescriptor_RoundTripsThroughJson()
        {
            // Parsing the serialized text into a JObject lets the test check the JSON names, which
            // differ from the C# ones: the connection string is written as Connection and the
            // device type as Type.
            var json = JObject.Parse(JsonConvert.SerializeObject(Scanner()));

            Assert.Equal("COM4", (string?)json["Connection"]);
            Assert.NotNull(json["Type"]);
            var read = JsonConvert.DeserializeObject<HardwareSerializableDescriptor>(json.ToString())!;
            Assert.Equal((4, "Scanner", HardwareDeviceType.BarcodeScanner, true, "COM4"), (read.Id, read.Name, read.DeviceType, read.Enabled, read.ConnectionStr));
            Assert.Equal([1, 2], read.NestIndexes);
            Assert.Equal(Scanner().Data, read.Data);

            // With only a name present, the absent members take defaults: Unknown type, disabled,
            // and empty rather than null Data and NestIndexes.
            var sparse = JsonConvert.DeserializeObject<HardwareSerializableDescriptor>("""{ "Name": "Printer" }""")!;
            Assert.Equal(("Printer", HardwareDeviceType.Unknown, false), (sparse.Name, sparse.DeviceType, sparse.Enabled));
            Assert.Empty(sparse.Data);
            Assert.Empty(sparse.NestIndexes);

            Assert.True(new JsonAdvConverter().CanConvert(typeof(HardwareSerializableDescriptor)));
            // The converter accepts the descriptor type but not an unrelated class.
            Assert.False(new JsonAdvConverter().CanConvert(typeof(ModelTests)));
        }

        [Fact]
        public void HardwareDescriptor_CopyConstructorCopiesEveryMemberIntoANewDictionary()
        {
            var original = Scanner();
            var copy = new HardwareSerializableDescriptor(original);

            Assert.Equal((4, "Scanner", HardwareDeviceType.BarcodeScanner, true, "COM4"), (copy.Id, copy.Name, copy.DeviceType, copy.Enabled, copy.ConnectionStr));
            Assert.Equal(original.NestIndexes, copy.NestIndexes);
            Assert.Equal(original.Data, copy.Data);
            // Adding a key to the copy and finding it missing from the original proves that Data
            // was copied into a new dictionary, not shared.
            copy.Data["extra"] = 1;
            Assert.False(original.Data.ContainsKey("extra"));
        }

        /// <summary>
        /// A valid topology with two units, one required portion and one assignment per unit on
        /// distinct nests.
        /// </summary>
        private const string Execution = """
            { "version": "1", "unitCount": 2, "requiredPortions": [ "top" ],
              "assignments": [ { "unitIndex": 0, "nest": 0, "portion": "top" }, { "unitIndex": 1, "nest": 1, "portion": "top" } ] }
            """;

        [Fact]
        public void Compose_OverlaysExecutionTopologyOnACopyOfTheScanObject()
        {
            var execution = JObject.Parse(Execution);
            var scan = JObject.Parse("""{ "orientation": "left", "parsers": { "kanban": "^K" } }""");
            // The texts are taken before composing so the last assertion can show that neither
            // input was modified.
            var executionText = execution.ToString();
            var scanText = scan.ToString();

            // The composed object must hold the scan object's orientation and the execution
            // object's unitCount, while Topology here deep-equals the execution object.
            var composed = PanelSettings.Compose(execution, scan)!;
            var topology = PanelSettings.Topology(execution, scan)!;

            Assert.Equal("left", (string?)composed["orientation"]);
            Assert.Equal(2, (int?)composed["unitCount"]);
            Assert.True(JToken.DeepEquals(execution, topology));
            Assert.Equal((executionText, scanText), (execution.ToString(), scan.ToString()));
        }

        /// <summary>
        /// Each case breaks one rule and must throw JsonSerializationException. The cases are: no
        /// version; unitCount 0 or 1025; a fractional or negative startingUnitIndex; required
        /// portions with no assignments; a duplicated portion; a unitIndex equal to unitCount; one
        /// unit assigned twice; a unit left unassigned; and a scan object that repeats unitCount.
        /// </summary>
        [Theory]
        [InlineData("""{ "unitCount": 1 }""", null)]
        [InlineData("""{ "version": "1", "unitCount": 0 }""", null)]
        [InlineData("""{ "version": "1", "unitCount": 1025 }""", null)]
        [InlineData("""{ "version": "1", "unitCount": 1, "startingUnitIndex": 1.5 }""", null)]
        [InlineData("""{ "version": "1", "unitCount": 1, "startingUnitIndex": -1 }""", null)]
        [InlineData("""{ "version": "1", "unitCount": 1, "requiredPortions": [ "top" ] }""", null)]
        [InlineData("""{ "version": "1", "unitCount": 1, "requiredPortions": [ "top", "top" ], "assignments": [ { "unitIndex": 0, "nest": 0, "portion": "top" } ] }""", null)]
        [InlineData("""{ "version": "1", "unitCount": 1, "requiredPortions": [ "top" ], "assignments": [ { "unitIndex": 1, "nest": 0, "portion": "top" } ] }""", null)]
        [InlineData("""{ "version": "1", "unitCount": 2, "requiredPortions": [ "top" ], "assignments": [ { "unitIndex": 0, "nest": 0, "portion": "top" }, { "unitIndex": 0, "nest": 1, "portion": "top" } ] }""", null)]
        [InlineData("""{ "version": "1", "unitCount": 2, "requiredPortions": [ "top" ], "assignments": [ { "unitIndex": 0, "nest": 0, "portion": "top" } ] }""", null)]
        [InlineData("""{ "version": "1", "unitCount": 1 }""", """{ "unitCount": 2 }""")]
        public void Compose_RejectsTopologyThatBreaksARule(string execution, string? scan)
        {
            Assert.Throws<JsonSerializationException>(() => PanelSettings.Compose(JObject.Parse(execution), scan is null ? null : JObject.Parse(scan)));
        }

        [Fact]
        public void NormalizeForSave_MovesTopologyFromTheScanTreeIntoPanelExecution()
        {
            // version and unitCount start under the scan path together with orientation.
            // NormalizeForSave edits the document in place, leaving the two topology keys alone
            // under ExecutionPath and only orientation under ScanPath.
            var document = JObject.Parse("""{ "app-testExecutive": { "barcode": { "panelScanSettings": { "version": "1", "unitCount": 2, "orientation": "left" } } } }""");

            PanelSettings.NormalizeForSave(document);

            Assert.True(JToken.DeepEquals(JObject.Parse("""{ "version": "1", "unitCount": 2 }"""), document.SelectToken(PanelSettings.ExecutionPath)));
            Assert.True(JToken.DeepEquals(JObject.Parse("""{ "orientation": "left" }"""), document.SelectToken(PanelSettings.ScanPath)));
        }

        [Fact]
        public void TryGetRegexPattern_FindsKeysAndRejectsAnEmptyKeyOrNoParsers()
        {
            var settings = new BarcodeSettings { ParsersDic = new() { ["kanban"] = "^K\\d+$" } };

            Assert.True(settings.TryGetRegexPattern("kanban", out var pattern));
            Assert.Equal("^K\\d+$", pattern);
            // An unknown key returns false and sets the out value to null.
            Assert.False(settings.TryGetRegexPattern("serial", out pattern));
            Assert.Null(pattern);
            // An empty key throws instead of returning false, and so do settings with no parsers
            // at all.
            Assert.Throws<ArgumentException>(() => settings.TryGetRegexPattern("", out _));
            Assert.Throws<InvalidOperationException>(() => new BarcodeSettings().TryGetRegexPattern("kanban", out _));
        }
    }
}
