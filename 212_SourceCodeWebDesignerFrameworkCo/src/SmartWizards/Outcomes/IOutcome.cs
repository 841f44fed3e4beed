/*
 * Outcome of a smart wizard, registered under the SmartWizardOutcome lookup type. Its only member
 * is a required name, and it extends IValidatedComponent like the other wizard parts.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.Outcomes
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [Component(LookupTypes.SmartWizardOutcome)]
    public interface IOutcome : IValidatedComponent
    {
        [RequiredProperty]
        string name { get; set; }
    }
}
