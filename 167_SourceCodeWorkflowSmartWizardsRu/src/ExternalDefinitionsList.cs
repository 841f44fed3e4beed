/*
 * Holds two collections that the resolver keeps together: SmartObject fields from the external
 * reference definitions, and item references. The parameterless constructor starts both empty. The
 * other constructor stores the given collections as they are, with no copying and no null checks.
 * Both properties are get-only, so the collection instances can't be replaced after construction.
 */
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;

namespace SourceCode.Workflow.SmartWizards.Runtime.Resolver
{
    /// <summary>
    /// Contains lists of external references and item references
    /// </summary>
    public class ExternalDefinitionsList
    {
        public ExternalDefinitionsList() : 
            this(
                new VariantListCollection<SmartObjectField>(),
                new VariantListCollection<ItemReference>())
        {
        }

        public ExternalDefinitionsList(VariantListCollection<SmartObjectField> externalReferenceDefinitions, VariantListCollection<ItemReference> itemReferences)
        {
            this.externalReferenceDefinitions = externalReferenceDefinitions;
            this.itemReferences = itemReferences;
        }

        public VariantListCollection<SmartObjectField> externalReferenceDefinitions { get; }
        public VariantListCollection<ItemReference> itemReferences { get; }
    }
}
