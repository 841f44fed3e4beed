/*
 * Read-only rule settings: a handler GUID, a previous action GUID and two lists of event IDs. The
 * lists have no setter, but a caller holding a list can still add or remove items.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.ProcessDefinitions.FormsPD
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using System.Collections.Generic;

    /// <summary>
    /// Container for Rule Settings information.
    /// </summary>
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    public interface IRuleSettings
    {
        string handlerGuid { get; }
        string previousActionGuid { get; }
        List<string> disabledEventIDs { get; }
        List<string> enabledEventIDs { get; }
    }
}
