/*
 * Read-only summary of a rule, exposed through getters only. Every identifier is typed as a plain
 * string, including the definition, instance, subform and source GUIDs, so their format is not
 * enforced by the type.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.ProcessDefinitions.FormsPD
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;

    /// <summary>
    /// Container for Rule summary information.
    /// </summary>
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    public interface IRule
    {
        string id { get; }
        string name { get; }
        string definitionGuid { get; }
        string instanceGuid { get; }
        string subFormGuid { get; }
        string sourceGuid { get; }
        string sourceType { get; }
        string type { get; }
    }
}
