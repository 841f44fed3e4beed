using System.Xml.Linq;
using SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules;
using Xunit;

namespace SourceCode.WebDesigner.Designer.Tests
{
    public class FilterLineTests
    {
        [Fact]
        public void A_saved_date_condition_without_a_value_gets_a_title()
        {
            // The settings page titles each rule loaded from the workflow table; a date field
            // with the Changed operator is saved with an empty right value.
            var rule = ConditionalStartRule.Parse(XElement.Parse(
                "<ConditionalStartRule Name=\"R\" EventType=\"10002\"><FilterLine Title=\"1\" LogicalOperator=\"None\" Operator=\"Changed\">"
                + "<Left Key=\"FieldInternalName\" Value=\"\"><Source><SharePointField Title=\"Due\"><FieldTitle>Due</FieldTitle><FieldTypeAsString>DateTime</FieldTypeAsString>"
                + "<FieldInternalName>Due</FieldInternalName><FieldSmartObjectPropertyType>System.DateTime</FieldSmartObjectPropertyType></SharePointField></Source></Left>"
                + "<Right Key=\"\" Value=\"\" /></FilterLine></ConditionalStartRule>"));

            Assert.Equal("(Due Changed )", rule.GenerateTitle("before"));
        }
    }
}
