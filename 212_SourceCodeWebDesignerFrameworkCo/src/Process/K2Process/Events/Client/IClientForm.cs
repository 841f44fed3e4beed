using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.Client
{
    /// <summary>
    /// Base of the forms a client event shows.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.Base)]
    public interface IClientForm : IValidatedComponent, IComponent
    {
    }
}
