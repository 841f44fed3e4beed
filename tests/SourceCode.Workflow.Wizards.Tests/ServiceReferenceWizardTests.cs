/*
 * Sets both collection types on the builder and checks that ToString emits each one as its own
 * /collectionType switch.
 */
using SourceCode.Workflow.Wizards.References.Project;
using Xunit;

namespace SourceCode.Workflow.Wizards.Tests
{
    /// <summary>
    /// The service reference's advanced options as they reach the proxy generator's arguments.
    /// </summary>
    public class ServiceReferenceWizardTests
    {
        [Fact]
        public void ServiceReferenceArgumentsCarryBothChosenCollectionTypes()
        {
            SvcUtilParamsBuilder builder = new SvcUtilParamsBuilder();
            builder.CollectionType = "System.Collections.Generic.List`1";
            builder.DictionaryCollectionType = "System.Collections.Generic.SortedList`2";

            string arguments = builder.ToString();

            // Both types use the same switch name, and the trailing space shows that each ends its
            // own argument.
            Assert.Contains("/collectionType:System.Collections.Generic.List`1 ", arguments);
            Assert.Contains("/collectionType:System.Collections.Generic.SortedList`2 ", arguments);
        }
    }
}
