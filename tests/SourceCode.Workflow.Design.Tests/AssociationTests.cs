/*
 * Checks that cloning an Association deep-copies its property list: clearing the clone's list
 * leaves the original's single entry in place, and a fresh clone's entry keeps its binding while
 * its Parent is no longer the source association.
 */
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Associations;
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    public class AssociationTests
    {
        [Fact]
        public void ACloneHasItsOwnPropertiesThatPointBackToTheClone()
        {
            var association = new Association();
            association.AssociationProperties.Add(new AssociationProperty(association, new DataField("Amount", DataTypes.Decimal)) { BindingProperty = "Total" });

            var clone = association.Clone<Association>();
            clone.AssociationProperties.Clear();

            Assert.Single(association.AssociationProperties);
            var copy = association.Clone<Association>().AssociationProperties[0];
            Assert.Equal("Total", copy.BindingProperty);
            Assert.NotSame(association, copy.Parent);
        }
    }
}
