/*
 * Read-only summary of a form state. It exposes an id, a name and a makeDefault flag through
 * getters only, so consumers of this interface cannot assign them.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.ProcessDefinitions.FormsPD
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;

    /// <summary>
    /// Container for Form State summary information.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    public interface IFormState
    {
        string id { get; }
        string name { get; }
        bool makeDefault { get; }
    }
}
