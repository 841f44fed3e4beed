/*
 * Builds a schema whose complex type has an attribute group and namespace-qualified elements, and
 * compiles it so the group reference is resolved. It then checks that SmartObjectXsdConverter
 * writes the id element's XPath into its HTML with the tns prefix on every step.
 */
using System.IO;
using System.Xml.Schema;
using Xunit;

namespace SourceCode.WorkSpace.Tests
{
    public class SchemaTreeTests
    {
        [Fact]
        public void ASchemaWithAnAttributeGroupDrawsItsNamespacedChildrenWithTheirPrefix()
        {
            var set = new XmlSchemaSet();
            XmlSchema schema = set.Add(XmlSchema.Read(new StringReader(
                "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns:tns='urn:o' targetNamespace='urn:o' elementFormDefault='qualified'>" +
                "<xs:attributeGroup name='g'><xs:attribute name='b' type='xs:string'/></xs:attributeGroup>" +
                "<xs:complexType name='T'><xs:sequence><xs:element name='id' type='xs:string'/></xs:sequence>" +
                "<xs:attribute name='code' type='xs:string'/><xs:attributeGroup ref='tns:g'/></xs:complexType>" +
                "<xs:element name='order' type='tns:T'/></xs:schema>"), null));
            set.Compile();
            string props;

            // The out parameter receives a second output, which this test does not check.
            string html = new SmartObjectXsdConverter(schema).WriteSchemaToHTML(out props);

            Assert.Contains("xpath=\"/tns:order/tns:id/text()\"", html);
        }
    }
}
