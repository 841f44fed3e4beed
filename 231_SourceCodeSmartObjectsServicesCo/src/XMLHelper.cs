/*
 * Builds an XSD schema and a matching empty XML template from a reflected structure's selected
 * fields, and returns the two together in an XMLStructure. StructureToSchema maps each field's
 * data type through the service object model converter and GetXsdType to an XSD built-in type.
 * Each selected field therefore becomes one typed schema element and one empty template element,
 * both named by its FriendlyName.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Schema;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Core.Runtime;

namespace SourceCode.SmartObjects.Services.ConnectService
{
    /// <summary>
    /// A plain holder that pairs the compiled schema with its template document.
    /// </summary>
    public class XMLStructure
    {
        private XmlSchema _schema;
        private XmlDocument _doc;

        public XmlSchema Schema
        {
            get { return _schema; }
            set { _schema = value; }
        }

        public XmlDocument Document
        {
            get { return _doc; }

            set { _doc = value; }
        }
    }

    internal class XMLHelper
    {
        public static XMLStructure StructureToSchema(string ParamName, ReflectedStructure structure, bool Collection)
        {
            // Template shape: <connect><ParamName><Field1/><Field2/>...</ParamName></connect>,
            // with one child per selected field in Fields order.
            var doc = new XmlDocument();
            var xRoot = doc.CreateElement("connect");
            var xElemValues = doc.CreateElement(ParamName);

            var schema = new XmlSchema();
            var elem = new XmlSchemaElement();
            schema.Items.Add(elem);
            elem.Name = "connect";

            var elemvalues = new XmlSchemaElement();

            // For a collection the value element may repeat (minOccurs 1, maxOccurs unbounded);
            // otherwise the XSD default of exactly one applies.
            if (Collection)
            {
                elemvalues.MinOccurs = 1;
                elemvalues.MaxOccursString = "unbounded";
            }
            elemvalues.Name = ParamName;

            var type = new XmlSchemaComplexType();
            elem.SchemaType = type;

            var typevalues = new XmlSchemaComplexType();
            var valuesequence = new XmlSchemaSequence();
            elemvalues.SchemaType = typevalues;

            var sequence = new XmlSchemaSequence();

            foreach (ReflectedParameter rp in (ArrayList)structure.Fields)
            {
                // Unselected fields get neither a schema element nor a template element.
                if (rp.IsSelected)
                {
                    string datatype = Converter.ToServiceObjectModelType(rp.Datatype,
                                                                         rp.Length,
                                                                         rp.NumericScale).Datatype.ToString();

                    // Create a new element for each Property
                    var childelement = new XmlSchemaElement();
                    valuesequence.Items.Add(childelement);
                    childelement.Name = rp.FriendlyName;

                    // A datatype with no match in GetXsdType falls back to xs:string.
                    childelement.SchemaTypeName = new XmlQualifiedName(GetXsdType(datatype), "http://www.w3.org/2001/XMLSchema");

                    XmlElement element;
                    // CreateElement throws if FriendlyName is not a valid XML name.
                    element = doc.CreateElement(rp.FriendlyName);
                    xElemValues.AppendChild(element);
                }
            }

            sequence.Items.Add(elemvalues);
            typevalues.Particle = valuesequence;
            type.Particle = sequence;

            // Create Schema Set
            var schemaset = new XmlSchemaSet();
            schemaset.Add(schema);
            // Compile validates the assembled schema and throws if it is inconsistent; only one
            // schema was added, so the loop leaves schema2 as that compiled schema.
            schemaset.Compile();

            XmlSchema schema2 = null;
            foreach (XmlSchema xs in schemaset.Schemas())
            {
                schema2 = xs;
            }

            var manager = new XmlNamespaceManager(new NameTable());
            manager.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");

            xRoot.AppendChild(xElemValues);
            doc.AppendChild(xRoot);

            return new XMLStructure {Schema = schema2, Document = doc};
        }
        /// <summary>
        /// The two arrays are parallel: entry i of types maps to entry i of xsdTypes, so both must
        /// stay aligned, and matching is exact and case-sensitive. Example: "System.Int32" is index
        /// 6 and yields "int", and "System.SByte" yields the signed "byte", whereas "System.Byte"
        /// yields "unsignedByte".
        /// </summary>
        private static string GetXsdType(string nativeType)
        {
            var xsdTypes = new[]{"boolean","unsignedByte", "dateTime", "decimal", "double", 
                                    "short", "int", "long", "byte", "float", "string", 
                                    "unsignedShort", "unsignedInt", "unsignedLong", "anyURI"}; 

            var types = new[] { "System.Boolean", "System.Byte", "System.DateTime", "System.Decimal",
                                "System.Double", "System.Int16", "System.Int32", "System.Int64", "System.SByte", "System.Single", "System.String", 
                                "System.UInt16", "System.UInt32", "System.UInt64", "System.Uri" }; 

            for (int index= 0; index < types.Length; index ++)
            {
                if (nativeType == types[index]) return xsdTypes[index];
            }
            return "string";
        }
    }
}
