using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace SourceCode.SmartObjects.Services.WorkflowImporter.Generators
{
    /// <summary>
    /// Generates XML Schema from XML content
    /// </summary>
    public static class XmlSchemaGenerator
    {
        /// <summary>
        /// Generates an XML Schema from an XML string
        /// </summary>
        public static string GenerateSchemaFromXmlString(string xmlContent)
        {
            // Create schema inference instance
            XmlSchemaInference inference = new XmlSchemaInference();
            // Inference reads the whole document, and malformed XML throws XmlException to the
            // caller.
            using (XmlReader reader = XmlReader.Create(new StringReader(xmlContent)))
            {
                // Infer schema from the XML
                XmlSchemaSet schemaSet = inference.InferSchema(reader);

                // Generate the schema as a string
                using (StringWriter writer = new StringWriter())
                {
                    // When the XML uses several namespaces, inference yields one schema per
                    // namespace, and they are written one after another into a single string, not
                    // as one document.
                    foreach (XmlSchema schema in schemaSet.Schemas())
                    {
                        schema.Write(writer);
                    }
                    return writer.ToString();
                }
            }
        }
    }
}
