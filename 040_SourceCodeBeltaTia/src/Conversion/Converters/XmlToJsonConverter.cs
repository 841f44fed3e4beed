using System;
using System.IO;
using System.Xml;
using Newtonsoft.Json;
using SourceCode.Xml;

namespace SourceCode.BeltaTia.Conversion.Converters
{
    /// <summary>
    /// Converts XML to Newtonsoft JSON. Element text that is itself an XML document is first
    /// expanded into child elements, so it comes out as nested JSON rather than as a string.
    /// </summary>
    public static class XmlToJsonConverter
    {
        public static string Convert(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                throw new ArgumentException("Input XML cannot be null or empty.", nameof(xml));
            }

            try
            {
                // Remove BOM if present
                xml = RemoveBOM(xml);

                // Load XML into an XmlDocument
                XmlDocument doc = XmlExtensions.CreateXmlDocument(xml, false);

                FindAndReplaceSerializedXml(doc.DocumentElement);

                string jsonText = JsonConvert.SerializeXmlNode(doc, Newtonsoft.Json.Formatting.Indented);

                return jsonText;
            }
            catch (XmlException ex)
            {
                // Only XmlException is mapped to FormatException. Other failures propagate
                // unchanged.
                throw new FormatException("Input string is not a valid XML.", ex);
            }
        }

        /// <summary>
        /// Walks the tree recursively. A child element with no child elements whose text parses as a
        /// complete XML document has its content replaced by that document's root element, which is
        /// not descended into further.
        /// </summary>
        public static void FindAndReplaceSerializedXml(XmlNode node)
        {
            if (node == null)
            {
                return;
            }

            foreach (XmlNode child in node.ChildNodes)
            {
                // Whitespace-only text is skipped here, so it is never parsed as embedded XML.
                if (string.IsNullOrWhiteSpace(child.InnerText))
                {
                    if (child.HasChildNodes)
                    {
                        FindAndReplaceSerializedXml(child);
                    }

                    continue;
                }

                // Check if child text is XML
                if (child.NodeType == XmlNodeType.Element && child.SelectSingleNode("*") == null && XmlToJsonConverter.IsSerializedXml(child.InnerText))
                {
                    // Remove BOM if present
                    child.InnerText = RemoveBOM(child.InnerText);

                    // Replace child text with XML node
                    XmlDocument xmlDoc = XmlExtensions.CreateXmlDocument(child.InnerText, false);

                    if (xmlDoc.DocumentElement != null)
                    {
                        // Setting InnerXml replaces the child's existing children. The loop itself
                        // iterates node's child list, which this does not change.
                        child.InnerXml = xmlDoc.DocumentElement.OuterXml;
                    }
                }
                else
                {
                    if (child.HasChildNodes)
                    {
                        FindAndReplaceSerializedXml(child);
                    }
                }
            }
        }

        public static bool IsXml(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return false;
            }

            // Remove BOM if present
            input = RemoveBOM(input);

            try
            {
                XmlDocument doc = new XmlDocument();
                // LoadXml allows only a single root element, so fragments and plain text return
                // false.
                doc.LoadXml(input);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsJson(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return false;
            }

            input = input.Trim();

            // Check if starts with { or [ and ends with matching bracket
            if ((input.StartsWith("{") && input.EndsWith("}")) || (input.StartsWith("[") && input.EndsWith("]")))
            {
                try
                {
                    // Using JsonConvert.DeserializeObject for validation
                    // We allow larger depth for complex workflows
                    var settings = new JsonSerializerSettings { MaxDepth = 256 };
                    JsonConvert.DeserializeObject(input, settings);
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
        /// Determines whether the input string is serialized XML.
        /// </summary>
        /// <param name="input">String that should contain XML.</param>
        /// <returns>True if input string is a valid XML; otherwise, false</returns>
        public static bool IsSerializedXml(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return false;
            }

            try
            {
                using (StringReader sReader = new StringReader(RemoveBOM(input)))
                using (XmlReader xReader = XmlReader.Create(sReader, new XmlReaderSettings() { ConformanceLevel = ConformanceLevel.Document }))
                {
                    // The whole input is read so that errors anywhere in the document, not just at
                    // the start, cause a false result.
                    while (xReader.Read())
                    {
                    }

                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        private static string RemoveBOM(string input)
        {
            // A leading BOM is removed before the surrounding whitespace. A BOM that follows
            // leading whitespace is left in place.
            return input.TrimStart('\uFEFF').Trim();
        }
    }
}
