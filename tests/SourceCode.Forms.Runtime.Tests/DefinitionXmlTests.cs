/*
 * Each test reads XML with the XmlHelper readers or FromXml, writes it back and reads the result
 * again, so a field lost on either side shows up as a wrong count or text.
 */
using System.Linq;
using System.Text;
using SourceCode.Forms.Runtime.Eventing;
using SourceCode.Forms.Runtime.Styling;
using Xunit;

namespace SourceCode.Forms.Runtime.Tests
{
    /// <summary>
    /// Definitions and styles as the store holds them in XML, read and written again, and the
    /// store's error texts split into their fields.
    /// </summary>
    public class DefinitionXmlTests
    {
        /// <summary>
        /// The first event is self-closing and has no Name, while the second has one. A reader must
        /// step past the empty element without swallowing its sibling.
        /// </summary>
        private const string Events = @"<Events>
<Event ID=""5b3c1f8e-0000-4000-8000-0000000000e2"" Type=""User"" SourceType=""View""/>
<Event ID=""5b3c1f8e-0000-4000-8000-0000000000e3"" Type=""User"" SourceType=""View""><Name>Init</Name></Event>
</Events>";

        [Fact]
        public void AViewWithSelfClosingEventsReadsAndWritesWhole()
        {
            var events = new EventCollection();
            using (var reader = XmlHelper.CreateXmlReader("<State>" + Events + "</State>"))
            {
                // ReadXml is handed a reader already positioned on the Events element, which
                // ReadToFollowing finds inside the wrapping State.
                reader.ReadToFollowing("Events");
                events.ReadXml(reader, null);
            }
            // Names null and Init show that both events were read.
            Assert.Equal(new[] { null, "Init" }, events.Select(e => e.Name));

            var definitions = new Definitions();
            definitions.FromXml(@"<SourceCode.Forms><Views><View ID=""5b3c1f8e-0000-4000-8000-000000000002"" Type=""Capture""><Name>Expense</Name>
<States><State ID=""5b3c1f8e-0000-4000-8000-0000000000a2"" IsBase=""True"">" + Events + @"</State></States>
<Translations><Translation Key=""greeting"">Dear</Translation></Translations></View></Views></SourceCode.Forms>");
            View view = definitions.Views.Single();
            // A single view's ToXml writes a whole definitions document, so the text can be read
            // again by FromXml.
            string xml = view.ToXml();
            Assert.EndsWith("</SourceCode.Forms>", xml);
            var again = new Definitions();
            again.FromXml(xml);
            Assert.Equal(2, again.Views.Single().States.Single().Events.Count);
            // The view collection's ToXml also writes the root element, while the translations are
            // written as a bare Translations element.
            Assert.EndsWith("</SourceCode.Forms>", definitions.Views.ToXml());
            Assert.EndsWith("</Translations>", view.Translations.ToXml());
        }

        private static string RoundTrip(string radius)
        {
            // Reads one BorderRadius element and writes it back inside a new element of the same
            // name, returning the written XML.
            var read = new BorderRadius();
            using (var reader = XmlHelper.CreateXmlReader(radius))
            {
                // Read moves the reader onto the element before ReadXml is called.
                reader.Read();
                read.ReadXml(reader);
            }
            var sb = new StringBuilder();
            using (var writer = XmlHelper.CreateXmlWriter(sb))
            {
                writer.WriteStartElement("BorderRadius");
                read.WriteXml(writer);
                writer.WriteEndElement();
            }
            return sb.ToString();
        }

        [Fact]
        public void StylesReadBackAsTheyWereWritten()
        {
            var styles = ConditionalStyleCollection.FromXml(@"<ConditionalStyles><ConditionalStyle ID=""5b3c1f8e-0000-4000-8000-0000000000c1""><Name>Late</Name></ConditionalStyle>
<ConditionalStyle ID=""5b3c1f8e-0000-4000-8000-0000000000c2""><Name>Early</Name></ConditionalStyle></ConditionalStyles>");
            Assert.Equal(2, styles.Count);
            Assert.Equal(2, ConditionalStyleCollection.FromXml(styles.ToXml()).Count);

            // Corners that differ are written one by one; an unset corner stays unset.
            Assert.Equal(@"<BorderRadius TopLeft=""4px"" TopRight=""4px"" BottomLeft=""2px"" />", RoundTrip(@"<BorderRadius Top=""4px"" BottomLeft=""2px""/>"));
            Assert.Equal(@"<BorderRadius TopLeft=""4px"" />", RoundTrip(@"<BorderRadius TopLeft=""4px""/>"));
            // A shorthand value is read back unchanged.
            Assert.Equal("4px 8px", new BorderRadius { Value = "4px 8px" }.Value);
        }

        [Fact]
        public void AStoreErrorEndsAtItsFirstLineBreak()
        {
            // ParseRecord splits on commas up to the first line break and drops the text after it.
            Assert.Equal(new[] { "NOTAUTHORIZED", "ann", "Read", "Leave" },
                CsvHelper.ParseRecord("NOTAUTHORIZED,ann,Read,Leave\r\nThe statement has been terminated."));
            // A quoted field keeps its comma, and the line after the break is ignored.
            Assert.Equal(new[] { "CHECKEDOUT", "Leave, HR" }, CsvHelper.ParseRecord("CHECKEDOUT,\"Leave, HR\"\nann,bob"));
        }
    }
}
