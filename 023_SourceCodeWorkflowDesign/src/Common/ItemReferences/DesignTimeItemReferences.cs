/*
 * Keeps a process's item-reference XML in a named XML field of the field collection it is given,
 * and creates that field the first time it is needed. The constructor reuses an existing
 * "ItemReferences" field when there is one. Otherwise it builds a field holding an empty root
 * element plus schema text read from an assembly resource, and adds it to the collection so later
 * instances share it. The two overrides read and write that field's Value, so every change made
 * through the base class lands directly in the collection's field.
 */
using SourceCode.Workflow.Authoring;
using System.IO;
using System.Xml;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.Common.ItemReferences
{
    public class DesignTimeItemReferences : ItemReferencesBase
    {
        protected XmlField XmlField { get; private set; }

        public DesignTimeItemReferences(XmlFieldCollection xmlFields)
        {
            if (xmlFields.Contains("ItemReferences"))
            {
                XmlField = xmlFields["ItemReferences"];
            }
            else
            {
                // A new field's Value and MetaData both start as the OuterXml of a document
                // holding only the root element, which is "<itemReferences />".
                var document = new XmlDocument();

                document.AppendChild(document.CreateElement("itemReferences"));

                XmlField = new XmlField("ItemReferences")
                               {
                                   Description =
                                       "This K2.net Reference Field contains detail for created entities in this Process",
                                   Value = document.OuterXml,
                                   MetaData = document.OuterXml,
                                   SchemaURI =
                                       GetEmbeddedResource(
                                       "SourceCode.Workflow.Design.Common.ItemReferences.ItemReferencesSchema.xsd")
                               };

                // Once the field is in the collection, the next constructor call on the same
                // collection takes the reuse branch.
                xmlFields.Add(XmlField);
            }
        }

        public static string GetEmbeddedResource(string filename)
        {
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            return GetEmbeddedResource(filename, asm);
        }

        /// <summary>
        /// Opens the named manifest resource and returns its whole text; the name must be the full
        /// manifest resource name.
        /// </summary>
        public static string GetEmbeddedResource(string filename, System.Reflection.Assembly assembly)
        {
            using (var stream = assembly.GetManifestResourceStream(filename))
            {
                using (var tr = new StreamReader(stream))
                {
                    return tr.ReadToEnd();
                }
            }
        }

        protected override string GetXmlValue()
        {
            return XmlField.Value;
        }

        protected override void SetXmlFieldValue(string value)
        {
            XmlField.Value = value;
        }
    }
}
