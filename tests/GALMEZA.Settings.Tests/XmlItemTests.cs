/*
 * Tests for XmlItem<T>: reading typed values from an element under a node path, writing one back,
 * choosing among sibling elements with attribute filters, creating missing elements, and how error
 * settings decide between throwing and returning false. Each test writes its own XML into a fresh
 * temporary folder through TestSetup, so no test sees another's file.
 */
using System.Xml.Linq;
using GALMEZA.Settings.Models;
using Xunit;

namespace GALMEZA.Settings.Tests
{
    public class XmlItemTests
    {
        /// <summary>
        /// The two Station elements differ in id, name and Port, so a filter that picks the wrong
        /// one reads COM1 instead of the expected COM3.
        /// </summary>
        private const string Stations =
            "<Settings><Station id=\"1\" name=\"north\"><Port>COM1</Port></Station>"
            + "<Station id=\"2\" name=\"south\"><Port>COM3</Port></Station></Settings>";

        private static string WriteFile(string content) => TestSetup.WriteTemporaryFile("settings.xml", content);

        /// <summary>
        /// With no filters passed, describedAttributes is an empty list and the first element on
        /// the node path is used.
        /// </summary>
        private static XmlItem<T> Item<T>(string name, string path, string nodePath, T defaultValue = default!,
            XmlErrorSettings? errorSettings = null, params AttributeItem[] filters)
            => new(name, path, new XmlItemProperties<T>(defaultValue, nodePath: nodePath, describedAttributes: filters.ToList()), errorSettings);

        [Fact]
        public void ReadsTypedValuesAndWritesOneBack()
        {
            // The padded Name is expected back trimmed as "Bench 4", and Enabled "1" is expected
            // to read as true.
            var path = WriteFile("<Root><Station><Name> Bench 4 </Name><Slots>12</Slots><Enabled>1</Enabled></Station></Root>");
            var name = Item<string>("Name", path, "Station");
            var slots = Item<int>("Slots", path, "Station");
            var enabled = Item<bool>("Enabled", path, "Station");

            Assert.True(name.ReadFromFile() && slots.ReadFromFile() && enabled.ReadFromFile());
            Assert.Equal("Bench 4", name.Value);
            Assert.Equal(12, slots.Value);
            Assert.True(enabled.Value);

            slots.Value = 16;
            slots.WriteFile();
            Assert.Equal("16", XElement.Load(path).Element("Station")!.Element("Slots")!.Value);
            // A fresh item rereads the file, so the test checks the written value on disk and not
            // a value held in memory.
            var reread = Item<int>("Slots", path, "Station");
            Assert.True(reread.ReadFromFile());
            Assert.Equal(16, reread.Value);
        }

        [Theory]
        [InlineData("id", 2, null)]
        [InlineData("name", "south", null)]
        [InlineData("id", 2, 1)]
        public void AttributeFilter_PicksTheMatchingElement(string attribute, object value, int? level)
        {
            var port = Item<string>("Port", WriteFile(Stations), "Station",
                filters: new AttributeItem(new Node("Station", level), attribute, value));

            Assert.True(port.ReadFromFile());
            Assert.Equal("COM3", port.Value);
        }

        [Fact]
        public void AttributeFilter_OnANodeOutsideThePathOrAtAnotherLevel_Throws()
        {
            var path = WriteFile(Stations);
            // Both filters are expected to throw when the item is built, before any read: the
            // first names a node absent from the path, the second gives Station a level other than
            // its own.
            Assert.ThrowsAny<Exception>(() => Item<string>("Port", path, "Station", filters: new AttributeItem(new Node("Line"), "id", 2)));
            Assert.ThrowsAny<Exception>(() => Item<string>("Port", path, "Station", filters: new AttributeItem(new Node("Station", 2), "id", 2)));
        }

        [Theory]
        [InlineData("Baud", false)]
        [InlineData("Port", true)]
        public void CreateOnError_CreatesTheMissingElementWithTheDefaultValue(string name, bool filtered)
        {
            var path = WriteFile(Stations);
            // No Station has id 3, so the filtered case expects a new Station with id 3, while the
            // unfiltered case expects the element added under the first Station (id 1).
            var filters = filtered ? new[] { new AttributeItem(new Node("Station"), "id", 3) } : [];
            var item = Item(name, path, "Station", "COM9", new XmlErrorSettings(createOnError: true), filters);

            Assert.True(item.ReadFromFile());
            Assert.Equal("COM9", item.Value);
            var created = XElement.Load(path).Elements("Station").Single(s => s.Element(name)?.Value == "COM9");
            Assert.Equal(filtered ? "3" : "1", created.Attribute("id")!.Value);
        }

        [Fact]
        public void MissingOrUnreadableElement_FollowsTheErrorSettings()
        {
            var path = WriteFile("<Root><Station><Slots>many</Slots></Station></Root>");
            var content = File.ReadAllText(path);

            // With default error settings a missing element throws.
            Assert.ThrowsAny<Exception>(() => Item<int>("Missing", path, "Station").ReadFromFile());

            // These settings turn the failure into a false result and reset Value from 7 to the
            // default 5.
            var quiet = Item("Missing", path, "Station", 5, new XmlErrorSettings(logWhenError: false, throwExceptionOnError: false));
            quiet.Value = 7;
            Assert.False(quiet.ReadFromFile());
            Assert.Equal(5, quiet.Value);

            // An unparseable "many" gives false without throwing, even under default settings.
            Assert.False(Item("Slots", path, "Station", 5).ReadFromFile());

            // The probe returns false, keeps Value at 7 and leaves the file unchanged, even though
            // createOnError is set.
            var probe = Item("Missing", path, "Station", 5, new XmlErrorSettings(createOnError: true));
            probe.Value = 7;
            Assert.False(probe.NodeExistsAndContainsValidValue());
            Assert.Equal(7, probe.Value);
            Assert.True(probe.CreateOnError);
            Assert.Equal(content, File.ReadAllText(path));
        }
    }
}
