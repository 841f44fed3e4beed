using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process
{
    /// <summary>
    /// The object model a wizard tab edits.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.WizardTabObjectModel)]
    public interface IWizardTabObjectModel : IValidatedComponent, IComponent
    {
    }
}
