/*
 * Describes the metadata attached to a list control item: a type string and an optional
 * ExternalReferenceState.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages.Controls
{
    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [Component(LookupTypes.SmartWizardListControlItemMetadata)]
    public interface IListControlItemMetadata : IValidatedComponent, IComponent
    {
        /// <summary>
        /// type carries neither RequiredProperty nor TypeScriptOptional, unlike state.
        /// </summary>
        string type { get; set; }

        [TypeScriptOptional]
        ExternalReferenceState state { get; set; }
    }
}
