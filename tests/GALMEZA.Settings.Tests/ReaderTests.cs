/*
 * Checks the file readers and the database helpers. IODeviceMapReader turns a JSON array into
 * devices with inputs and outputs, and StateMachineSignalReader merges file signals into a map
 * that already holds others. The connection-string parser and the connections manager are also
 * covered. Each reader test writes its JSON to a temporary file through TestSetup and passes that
 * path to the reader's constructor.
 */
using GALMEZA.CommonModels.Enums;
using GALMEZA.Settings.Database;
using GALMEZA.Settings.Database.Models;
using GALMEZA.Settings.Database.Utils;
using GALMEZA.Settings.IOMap;
using GALMEZA.Settings.StateMachine;
using Newtonsoft.Json;
using Xunit;

namespace GALMEZA.Settings.Tests
{
    public class ReaderTests
    {
        private static string WriteFile(string content) => TestSetup.WriteTemporaryFile("map.json", content);

        [Fact]
        public void GetIOMapping_ReadsDevicesWithTheirInputsAndOutputs()
        {
            // Only the output entry carries a type key, yet the assertions expect Input for the
            // input and Output for the output. The en-US and es-MX keys fill the English and
            // Spanish descriptions.
            var path = WriteFile("""
            [ { "Type": "Physical", "Address": "0x20",
                "Inputs": [ { "Index": 0, "en-US": "Door closed", "es-MX": "Puerta cerrada" } ],
                "Outputs": [ { "Index": 1, "en-US": "Lamp", "es-MX": "Lámpara", "type": "Output" } ] } ]
            """);

            var device = Assert.Single(new IODeviceMapReader(path).GetIOMapping());

            Assert.Equal((IODeviceType.Physical, "0x20"), (device.Type, device.Address));
            var input = Assert.Single(device.Inputs);
            Assert.Equal((0, "Door closed", "Puerta cerrada", IOType.Input), (input.Index, input.EnglishDescription, input.SpanishDescription, input.IOType));
            var output = Assert.Single(device.Outputs);
            Assert.Equal((1, "Lamp", "Lámpara", IOType.Output), (output.Index, output.EnglishDescription, output.SpanishDescription, output.IOType));
        }

        [Fact]
        public void IOMapReader_RejectsABlankOrMissingPathAndANonArrayRoot()
        {
            // The failures come at different points. A blank path throws ArgumentException and a
            // missing file throws InvalidOperationException already in the constructor, while an
            // object root instead of an array fails with JsonReaderException only when
            // GetIOMapping reads it.
            Assert.Throws<ArgumentException>(() => new IODeviceMapReader(" "));
            Assert.Throws<InvalidOperationException>(() => new IODeviceMapReader(Path.Combine(TestSetup.NewTemporaryFolder(), "none.json")));
            Assert.Throws<JsonReaderException>(() => new IODeviceMapReader(WriteFile("""{ "Type": "Physical" }""")).GetIOMapping());
        }

        [Fact]
        public void GetSignalMap_AddsFileSignalsToTheBuiltInOnes()
        {
            var path = WriteFile("""
            [ { "Id": "60", "en-US": "Door open", "es-MX": "Puerta abierta" },
              { "Id": "50", "en-US": "Running", "es-MX": "Corriendo" } ]
            """);

            // The file's Ids are strings and are parsed to integers. The map then holds keys 0,
            // 50, 51, 53 and 60: the file supplies 50 and 60 with its own descriptions, and 53
            // keeps the text Scan Code.
            var map = new StateMachineSignalReader(path).GetSignalMap();

            Assert.Equal([0, 50, 51, 53, 60], map.Keys.Order());
            Assert.Equal(("Door open", "Puerta abierta"), (map[60].EnglishDescription, map[60].SpanishDescription));
            Assert.Equal(("Running", "Corriendo"), (map[50].EnglishDescription, map[50].SpanishDescription));
            Assert.Equal("Scan Code", map[53].EnglishDescription);

            // An Id that does not parse as a number makes GetSignalMap throw
            // InvalidOperationException rather than skip the entry.
            var bad = WriteFile("""[ { "Id": "sixty", "en-US": "Door open" } ]""");
            Assert.Throws<InvalidOperationException>(() => new StateMachineSignalReader(bad).GetSignalMap());
        }

        [Fact]
        public void ParseFromConnectionString_ReadsEveryKeyAndRejectsMissingOnesOrABadPort()
        {
            // Server, Port, Database, User and Password are all read, and Port becomes an int.
            // Leaving out Password throws InvalidOperationException, and a port of abc throws
            // FormatException.
            var data = DatabaseConnectionStringUtilites.ParseFromConnectionString("Server=127.0.0.1;Port=5432;Database=station;User=tester;Password=secret");

            Assert.Equal(new SimpleDatabaseConnectionData("station", "tester", "secret", 5432, "127.0.0.1", "127.0.0.1:5432"), data);
            Assert.Throws<InvalidOperationException>(() => DatabaseConnectionStringUtilites.ParseFromConnectionString("Server=127.0.0.1;Port=5432;Database=station;User=tester"));
            Assert.Throws<FormatException>(() => DatabaseConnectionStringUtilites.ParseFromConnectionString("Server=127.0.0.1;Port=abc;Database=station;User=tester;Password=secret"));
        }

        [Fact]
        public void ConnectionsManager_GivesNamedConnectionsAndDockerData()
        {
            // The singleton must already know a connection named station, with Docker data for
            // station but none for archive, which throws when asked for.
            var manager = DatabaseConnectionsManager.Instance;

            Assert.Equal("Server=127.0.0.1;Port=5432;Database=station;User=tester;Password=secret", manager.GetConnectionString("station"));
            Assert.Equal(new DockerDatabaseConnectionData("station-postgres", "tester", "secret", "station"), manager.GetDockerConnectionData("station"));
            Assert.Throws<InvalidOperationException>(() => manager.GetDockerConnectionData("archive"));
        }
    }
}
