/*
 * Static helpers that detect XML and JSON text and turn XML into indented Newtonsoft JSON. Convert
 * strips a leading byte order mark, parses the document, and expands element text that is itself a
 * complete XML document into real child elements through FindAndReplaceSerializedXml before
 * serializing. XmlSchemaEvaluator calls the same expansion step before running its XPath rules.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Xml;
using Newtonsoft.Json;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.WorkflowImporter.Interfaces;

namespace SourceCode.SmartObjects.Services.WorkflowImporter.Converters
{
    public static class XmlToJsonConverter
    {
        /// <summary>
        /// Null, empty or whitespace input raises ArgumentException. An XmlException during parsing
        /// becomes a FormatException that keeps the original as its inner exception.
        /// </summary>
        public static string Convert(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
                throw new ArgumentException("Input XML cannot be null or empty.", nameof(xml));

            try
            {
                // Remove BOM if present
                xml = RemoveBOM(xml);

                var doc = SourceCode.Xml.XmlExtensions.CreateXmlDocument(xml, false);

                FindAndReplaceSerializedXml(doc.DocumentElement);

                // Expansion has to happen before this call; otherwise embedded documents would
                // appear in the JSON as a single escaped string value.
                return JsonConvert.SerializeXmlNode(doc, Newtonsoft.Json.Formatting.Indented);
            }
            catch (System.Xml.XmlException ex)
            {
                throw new FormatException("Input string is not a valid XML.", ex);
            }
        }

        /// <summary>
        /// Recursively searches for serialized XML in the XML node tree and replaces it with the parsed XML,
        /// since serialized XML stored as text cannot be serialized directly to JSON.
        /// </summary>
        public static void FindAndReplaceSerializedXml(XmlNode node)
        {
            if (node == null)
                return;

            foreach (XmlNode child in node.ChildNodes)
            {
                // Whitespace-only text cannot be a document, but such an element may still hold
                // empty child elements that need walking.
                if (string.IsNullOrWhiteSpace(child.InnerText))
                {
                    if (child.HasChildNodes)
                        FindAndReplaceSerializedXml(child); // recurse into children
                    continue;
                }
                // Plain text such as "abc" fails a document-level parse, so only complete XML
                // documents are expanded, and only where the text itself stands: an element whose
                // text lies in a child element is walked instead, so that child is kept.
                if (child.FirstChild is XmlText && IsSerializedXml(child.InnerText))
                {
                    child.InnerText = RemoveBOM(child.InnerText);
                    var innerDoc = SourceCode.Xml.XmlExtensions.CreateXmlDocument(child.InnerText, false);
                    if (innerDoc.DocumentElement != null)
                    {
                        // Only the inner document's root element is kept, so an XML declaration or
                        // comments outside that root are dropped.
                        child.InnerXml = innerDoc.DocumentElement.OuterXml;
                    }
                }
                else if (child.HasChildNodes)
                {
                    FindAndReplaceSerializedXml(child); // recurse into children
                }
            }
        }

        /// <summary>
        /// Uses a plain XmlDocument load, and any exception, not only a parse error, gives false.
        /// </summary>
        public static bool IsXml(string input)
        { 
            if (string.IsNullOrWhiteSpace(input))
                return false;

            try
            {
                input = RemoveBOM(input);

                var doc = new XmlDocument();
                doc.LoadXml(input);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A cheap bracket check comes first, then a full parse. Nesting deeper than 256 levels
        /// throws inside the parse and gives false.
        /// </summary>
        public static bool IsJson(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return false;

            input = input.Trim();
            if ((input.StartsWith("{") && input.EndsWith("}")) ||
                (input.StartsWith("[") && input.EndsWith("]")))
            {
                try
                {
                    JsonConvert.DeserializeObject(input, new JsonSerializerSettings { MaxDepth = 256 });
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Reading to the end with document conformance rejects plain text and also fragments with
        /// more than one root, such as "&lt;a/&gt;&lt;b/&gt;".
        /// </summary>
        public static bool IsSerializedXml(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return false;

            try
            {
                using (var stringReader = new StringReader(RemoveBOM(input)))
                {
                    var settings = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Document };
                    using (var reader = XmlReader.Create(stringReader, settings))
                    {
                        while (reader.Read()) { }
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Strips every leading U+FEFF character, then leading and trailing whitespace. Null input
        /// throws here, so each caller checks for blank input first.
        /// </summary>
        private static string RemoveBOM(string input)
        {
            return input.TrimStart('\uFEFF').Trim();
        }
    }
}
