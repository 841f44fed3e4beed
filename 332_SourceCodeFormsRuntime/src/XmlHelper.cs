using System.IO;
using System.Text;
using System.Xml;

namespace SourceCode.Forms.Runtime
{
    /// <summary>
    /// Readers and writers for the definitions' XML fragments: no declaration, no DTD processing
    /// and no resolver.
    /// </summary>
    internal static class XmlHelper
    {
        public static XmlReader CreateXmlReader(string xml)
        {
            return CreateXmlReader(new StringReader(xml));
        }

        public static XmlReader CreateXmlReader(TextReader reader)
        {
            ThrowHelper.CheckNull("reader", reader);
            return XmlReader.Create(reader, new XmlReaderSettings
            {
                CloseInput = false,
                ConformanceLevel = ConformanceLevel.Fragment,
                IgnoreComments = true,
                IgnoreProcessingInstructions = true,
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null
            });
        }

        public static XmlWriter CreateXmlWriter(StringBuilder builder)
        {
            ThrowHelper.CheckNull("builder", builder);
            return XmlWriter.Create(builder, new XmlWriterSettings
            {
                ConformanceLevel = ConformanceLevel.Fragment,
                NewLineHandling = NewLineHandling.Replace,
                OmitXmlDeclaration = true
            });
        }

        /// <summary>
        /// The value goes into a CDATA section as it is, so ReadElementString gives it back unchanged.
        /// </summary>
        public static void WriteElementCDataString(XmlWriter writer, string name, string value)
        {
            writer.WriteStartElement(name);
            writer.WriteCData(value);
            writer.WriteEndElement();
        }

        /// <summary>
        /// The ampersand goes first, so the entities added after it are not escaped again.
        /// </summary>
        public static string XmlEncode(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }

        /// <summary>
        /// The ampersand goes last, so "&amp;lt;" gives "&lt;" and not "&lt;" decoded twice.
        /// </summary>
        public static string XmlDecode(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return value.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
        }
    }
}
