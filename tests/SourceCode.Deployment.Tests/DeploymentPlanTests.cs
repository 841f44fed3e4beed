/*
 * Checks how DeploymentSortOrder splits a model into ordered steps by item namespace and flags:
 * definitions come first, then categories in a step that visits its items one by one, then
 * SmartObject data and associations together in the last step. Items without the Include flag or
 * marked Exclude appear in no step. The Add helper gives every item the same base type, so only
 * namespace and flags drive the order.
 */
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.Deployment.Runtime;
using Xunit;

namespace SourceCode.Deployment.Tests
{
    /// <summary>
    /// The order a session deploys its model in, as its deployment sort order plans it.
    /// </summary>
    public class DeploymentPlanTests
    {
        private static ComplexType Add(Model model, string name, string ns, bool include = true)
        {
            // Passing include as false leaves the flags at None, which keeps the item out of the
            // plan, as Draft shows.
            var type = new ComplexType(name, ns, new TypeRef("Object", "urn:Tests")) { Flags = include ? ComplexTypeFlags.Include : ComplexTypeFlags.None };
            model.Members.Add(type);
            return type;
        }

        [Fact]
        public void DefinitionsDeployFirstThenCategoriesOneByOneThenDataAndAssociationsAndExcludedItemsNot()
        {
            var model = Model.Create("Package");
            Add(model, "Approve", "urn:SourceCode/Workflows");
            Add(model, "Draft", "urn:SourceCode/Workflows", include: false);
            Add(model, "Retired", "urn:SourceCode/Workflows").Exclude = true;
            Add(model, "Finance", "urn:SourceCode/Categories");
            Add(model, "Orders", "urn:SourceCode/SmartObjects/SmartObjectData");
            Add(model, "Customer Orders", "urn:SourceCode/SmartObjects/Association");

            // Null arguments and callbacks that do nothing are enough here, since only the plan is
            // inspected.
            var plan = new DeploymentSortOrder(model, null).CreatePlan(null, null, x => null, (x, r) => { });

            // Every step before the last two holds only Approve: Draft has no Include flag and
            // Retired is excluded.
            Assert.Equal(new[] { "Approve" }, plan.Take(plan.Count - 2).SelectMany(s => s).Select(i => i.Item.Name));
            Assert.Equal(DeploymentStepType.VisitItemsOneByOne, plan[plan.Count - 2].DeploymentStepType);
            Assert.Equal(new[] { "Finance" }, plan[plan.Count - 2].Select(i => i.Item.Name));
            Assert.Equal(DeploymentStepType.VisitItemsTogether, plan[plan.Count - 1].DeploymentStepType);
            // The order inside the last step is not checked, so the names are sorted before
            // comparing.
            Assert.Equal(new[] { "Customer Orders", "Orders" }, plan[plan.Count - 1].Select(i => i.Item.Name).OrderBy(n => n));
        }
    }
}
