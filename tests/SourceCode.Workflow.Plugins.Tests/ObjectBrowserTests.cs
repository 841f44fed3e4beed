using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using SourceCode.Workflow.Common.Xml;
using Xunit;
using ItemReferenceUtilities = SourceCode.Workflow.ItemReferences.Base.Utilities;

namespace SourceCode.Workflow.Plugins.Tests
{
    /// <summary>
    /// What the object browser's trees read. The browser items themselves derive from ObjectBrowserPlugin, whose
    /// members name WPF types, which Mono cannot load.
    /// </summary>
    public class ObjectBrowserTests
    {
        [Fact]
        public void TheItemReferencesBrowserReadsAProcesssReferencesByType()
        {
            // The item references root lists every reference of the process's ItemReferences field,
            // and its nodes ask for those of one type.
            string xml = ItemReferenceUtilities.CreateItemReference("", "Customer", "The Customer", "SmartObjectItem", "", null);
            xml = ItemReferenceUtilities.CreateItemReference(xml, "Other", "Other", "SomethingElse", "", null);

            Assert.Equal(new[] { "Customer", "Other" }, ItemReferenceUtilities.GetAllItemReferences(xml).Select(r => r.Name).ToArray());
            Assert.Equal("The Customer", Assert.Single(ItemReferenceUtilities.GetItemReferences(xml, "SmartObjectItem")).DisplayName);
        }

        [Fact]
        public void AnXmlFieldsSampleFollowsItsSchema()
        {
            var schemas = new XmlSchemaSet();
            schemas.Add(XmlSchema.Read(new StringReader(
                "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='Order'><xs:complexType><xs:sequence>" +
                "<xs:element name='Line' maxOccurs='unbounded' type='xs:int'/>" +
                "<xs:element name='State'><xs:simpleType><xs:restriction base='xs:string'><xs:enumeration value='Open'/></xs:restriction></xs:simpleType></xs:element>" +
                "</xs:sequence><xs:attribute name='Code' type='xs:string'/></xs:complexType></xs:element></xs:schema>"), null));

            var writer = new StringWriter();
            using (var xml = XmlWriter.Create(writer, new XmlWriterSettings { OmitXmlDeclaration = true }))
                new XmlSampleGenerator(schemas, XmlQualifiedName.Empty) { MaxThreshold = 2 }.WriteXml(xml);

            Assert.Equal("<Order Code=\"Code1\"><Line>1</Line><Line>1</Line><State>Open</State></Order>", writer.ToString());
        }
    }
}
