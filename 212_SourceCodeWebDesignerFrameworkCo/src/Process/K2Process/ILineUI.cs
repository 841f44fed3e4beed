using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process
{
    /// <summary>
    /// Drawing data of a line.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.Undefined)]
    public interface ILineUI : IArtefactLinkUI
    {
    }
}
