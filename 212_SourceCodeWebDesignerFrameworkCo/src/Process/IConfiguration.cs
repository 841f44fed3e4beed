using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process
{
    /// <summary>
    /// Base of the configuration parts of processes, nodes and links.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/processClasses.json")]
    [Component(LookupTypes.Interface)]
    public interface IConfiguration : IValidatedComponent, IComponent
    {
    }
}
