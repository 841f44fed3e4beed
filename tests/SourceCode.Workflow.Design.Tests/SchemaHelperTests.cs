/*
 * Builds a two-level schema with SchemaHelper, then checks that an optional group given both an
 * attribute field and an element field keeps the element in its sequence, the attribute in its
 * attribute list, and stays optional.
 */
using System.Xml.Schema;
using SourceCode.Workflow.Design.InfoPath;
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    public class SchemaHelperTests
    {
        [Fact]
        public void AnOptionalGroupWithAnAttributeStillTakesItsFields()
        {
            var schema = new XmlSchema();
            var root = SchemaHelper.AddGroup(schema, "Root", Repeating.No, Required.No, RootElement.Yes);
            var group = (XmlSchemaElement)SchemaHelper.AddGroup(root, "Item", Repeating.No, Required.No, RootElement.No);

            SchemaHelper.AddAttributeField(group, "id", "string", Required.No, null);
            SchemaHelper.AddElementField(group, "name", "string", Repeating.No, Required.Yes, null);

            var type = (XmlSchemaComplexType)group.SchemaType;
            Assert.Single(((XmlSchemaSequence)type.Particle).Items);
            Assert.Single(type.Attributes);
            // The group was added with Required.No, so this confirms that adding fields left its
            // MinOccurs at 0.
            Assert.Equal(0, group.MinOccurs);
        }
    }
}
