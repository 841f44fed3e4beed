/*
 * Parses a rule that compares the Status field with the literal Approved and turns it into a model
 * item through the runtime service. It then writes that item back to XML and parses the XML again.
 * Finally it evaluates the reparsed rule on before and after values of Status. The round trip
 * shows that the filter survives its passage through the model item.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using SourceCode.ComponentModel;
using SourceCode.Runtime.Services.SharePoint.ConditionalStartRule;
using SourceCode.Runtime.Services.SharePoint.Objects;
using SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules;
using Xunit;
using Rule = SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules.ConditionalStartRule;

namespace SourceCode.Runtime.Services.SharePoint.Tests
{
    /// <summary>
    /// A workflow event's conditional start rule as the runtime service carries it: described as a
    /// model item, written back to the rule's XML as deployment does, then evaluated on the values
    /// of a list item.
    /// </summary>
    public class ConditionalStartRuleTests
    {
        /// <summary>
        /// One filter line compares the Status field on the left with the literal Approved on the
        /// right. Left carries the field's full source description, while Right carries only a
        /// value.
        /// </summary>
        private const string StatusIsApproved =
            "<ConditionalStartRule Name='Approved' EventType='10002'>" +
            "<FilterLine Title='Status Equals Approved' Operator='Equals' LogicalOperator='None'>" +
            "<Left Key='Status' Value=''><Source><SharePointField Title='Status'><FieldTitle>Status</FieldTitle>" +
            "<FieldTypeAsString>Text</FieldTypeAsString><FieldInternalName>Status</FieldInternalName>" +
            "<FieldSmartObjectPropertyType>System.String</FieldSmartObjectPropertyType></SharePointField></Source></Left>" +
            "<Right Key='' Value='Approved' /></FilterLine></ConditionalStartRule>";

        [Fact]
        public void ARuleKeepsItsFilterThroughItsModelItemAndEvaluatesTheItemsValues()
        {
            var service = new ConditionalStartRuleRuntimeService();
            var events = new FormalNamespace("urn:SourceCode/SharePoint/Items", "portal");
            var options = GetItemOptions.CreateInclude(new TypeRef("CSR", events.ToString()), GetOptionFlags.Properties);
            // The expected display name quotes this context's workflow name and event type.
            var context = new SharePointNamespaceContext("Orders", "portal", "sites/sales") { WorkflowName = "Approval", EventType = "ItemUpdated" };

            var item = service.ToComplexType(Rule.Parse(XElement.Parse(StatusIsApproved)), events, options, context);
            Assert.Equal("ConditionalStartRule for Approval on ItemUpdated", item.DisplayName);

            XElement deployed = service.CSRComplexTypeToXml(item);
            // The rule is true when the item becomes Approved, going from Draft to Approved. It is
            // false when the item leaves Approved, going from Approved to Rejected.
            Assert.True(Rule.Parse(deployed).Resolve(Values("Draft", "Approved")));
            Assert.False(Rule.Parse(deployed).Resolve(Values("Approved", "Rejected")));
        }

        /// <summary>
        /// Wraps the two values as the Status entry of the item values, keyed by the same name the
        /// rule's Left key uses.
        /// </summary>
        private static Dictionary<string, object> Values(string before, string after)
        {
            return new Dictionary<string, object> { { "Status", new BeforeAfterProperty("Status", before, after) } };
        }
    }
}
