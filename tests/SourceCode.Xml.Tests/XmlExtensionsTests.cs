/*
 * Tests the SourceCode.Xml extensions that create XML writers, readers and documents from string
 * builders, strings and streams.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using SourceCode.Xml;
using Xunit;

namespace SourceCode.Xml.Tests
{
    public class XmlExtensionsTests
    {
        [Fact]
        public void DocumentWrittenByItsWriterLoadsBack()
        {
            var builder = new StringBuilder();
            // The writer is disposed before ToString is read, so all of its output is in the
            // builder.
            using (var writer = builder.CreateXmlWriter())
            {
                writer.WriteStartElement("process");
                writer.WriteAttributeString("name", "Leave");
                writer.WriteEndElement();
            }

            XmlDocument document = builder.ToString().CreateXmlDocument();

            Assert.Equal("Leave", document.DocumentElement.GetAttribute("name"));
        }

        [Fact]
        public void DocumentLoadsFromAStreamThatCannotSeek()
        {
            // leaveOpen keeps packed usable after the compressor is disposed. Disposing it
            // finishes the gzip data.
            var packed = new MemoryStream();
            using (var zip = new GZipStream(packed, CompressionMode.Compress, true))
            {
                byte[] xml = Encoding.UTF8.GetBytes("<process name=\"Leave\"/>");
                zip.Write(xml, 0, xml.Length);
            }

            packed.Position = 0;
            // GZipStream cannot seek, so the document has to load in one forward pass.
            using (var stream = new GZipStream(packed, CompressionMode.Decompress))
            {
                Assert.Equal("Leave", stream.CreateXmlDocument().DocumentElement.GetAttribute("name"));
            }
        }

        [Fact]
        public void ReaderRefusesDocumentTypeDefinitions()
        {
            const string xml = "<!DOCTYPE a [<!ENTITY e \"x\">]><a>&e;</a>";

            // The DTD declares an internal entity. Loading throws instead of expanding &e;.
            Assert.ThrowsAny<XmlException>(() => new XmlDocument().LoadXmlDocument(xml));
        }

        [Fact]
        public void WhitespaceIsDroppedUnlessAskedToBeKept()
        {
            const string xml = "<a>\n  <b/>\n</a>";

            // By default the two whitespace-only text nodes are dropped, leaving only b. With
            // preserveWhitespace they stay: whitespace, b, whitespace gives 3.
            Assert.Equal(1, xml.CreateXmlDocument().DocumentElement.ChildNodes.Count);
            Assert.Equal(3, xml.CreateXmlDocument(preserveWhitespace: true).DocumentElement.ChildNodes.Count);
        }

        [Fact]
        public void EmptyInputIsRefused()
        {
            // An empty string and a null stream both raise ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => string.Empty.CreateXmlReader());
            Assert.Throws<ArgumentNullException>(() => ((Stream)null).CreateXmlDocument());
        }
    }
}
