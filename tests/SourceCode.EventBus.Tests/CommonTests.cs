/*
 * Tests the common event model: the XML form of the object browser tree, and the lookup and
 * removal of the policy mappings held by a custom event. Mappings use the full EventPolicyMapping
 * constructor, whose first argument is the id that ItemByID and RemoveByID match on.
 */
using System.Xml;
using SourceCode.EventBus.Common;
using SourceCode.EventBus.Common.ObjectBrowser;
using Xunit;

namespace SourceCode.EventBus.Tests
{
    public class CommonTests
    {
        [Fact]
        public void TheObjectBrowserTreeIsWrittenAsListAndPropertyElements()
        {
            TreeData tree = new TreeData();
            tree.Lists.Add(new ListItem { DisplayName = "Orders", EventIdentifier = "orders", ListType = Enumerators.ListType.EventIdentifier });
            tree.Properties.Add(new PropertyItem { ID = "p1", DisplayName = "Total", DataType = "Decimal", isList = true });

            XmlDocument doc = new XmlDocument();
            // Lists are written as li elements and properties as pi elements under a data root,
            // with lower-case attribute names.
            doc.LoadXml(tree.ToXml());

            XmlElement li = (XmlElement)doc.SelectSingleNode("data/li");
            Assert.Equal("Orders", li.GetAttribute("displayname"));
            // The ListType enum is written by its name, not by its number.
            Assert.Equal("EventIdentifier", li.GetAttribute("listtype"));
            XmlElement pi = (XmlElement)doc.SelectSingleNode("data/pi");
            Assert.Equal("p1", pi.GetAttribute("id"));
            // The bool isList is written as True, in .NET casing.
            Assert.Equal("True", pi.GetAttribute("islist"));
        }

        [Fact]
        public void ACustomEventsMappingsAreFoundByTheirId()
        {
            CustomEvent customEvent = new CustomEvent(1, "Order shipped", "");
            customEvent.ConditionalPolicyMappings.Add(new EventPolicyMapping(5, 1, "Policies.dll", "Policies.Orders", "Boolean IsUrgent()", (int)Enumerators.PolicyType.Conditional, (int)Enumerators.ExecutableType.Assembly, null, 0));

            Assert.Equal("Policies.Orders", customEvent.ConditionalPolicyMappings.ItemByID(5).AssemblyTypeName);
            // An id that no mapping has gives null rather than an exception.
            Assert.Null(customEvent.ConditionalPolicyMappings.ItemByID(6));
            // Action mappings are a separate collection and stay empty here.
            Assert.Equal(0, customEvent.ActionPolicyMappings.Count);
        }

        [Fact]
        public void RemoveByIdRemovesEveryMappingWithTheIdAlsoAdjacentOnes()
        {
            CustomEvent customEvent = new CustomEvent(1, "Order shipped", "");
            // Two mappings with id 5 sit side by side, followed by one with id 6, in both
            // collections.
            foreach (int id in new[] { 5, 5, 6 })
            {
                customEvent.ActionPolicyMappings.Add(new EventPolicyMapping(id, 1, "Policies.dll", "Policies.Orders", "Void Ship()", (int)Enumerators.PolicyType.Action, (int)Enumerators.ExecutableType.Assembly, null, 0));
                customEvent.ConditionalPolicyMappings.Add(new EventPolicyMapping(id, 1, "Policies.dll", "Policies.Orders", "Boolean IsUrgent()", (int)Enumerators.PolicyType.Conditional, (int)Enumerators.ExecutableType.Assembly, null, 0));
            }

            customEvent.ActionPolicyMappings.RemoveByID(5);
            customEvent.ConditionalPolicyMappings.RemoveByID(5);

            // Both adjacent entries with id 5 are gone, leaving the id 6 entry alone at index 0.
            Assert.Equal(6, customEvent.ActionPolicyMappings.Item(0).ID);
            Assert.Equal(1, customEvent.ActionPolicyMappings.Count);
            Assert.Equal(1, customEvent.ConditionalPolicyMappings.Count);
        }
    }
}
