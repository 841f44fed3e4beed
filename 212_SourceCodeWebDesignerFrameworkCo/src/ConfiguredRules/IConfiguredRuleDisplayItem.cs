/*
 * Declares a display item with three optional strings: title, icon and key. It extends
 * IValidatedComponent directly, not a statement or expression type. The destination-set, merge and
 * outcome statements each hold a list of these items.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ConfiguredRules
{
    [GenerateCode(@"ObjectModel/Workflow/ConfiguredRules/configuredWorkflowRulesClasses.json")]
    [Component(LookupTypes.DesignRuleDisplayItem)]
    public interface IConfiguredRuleDisplayItem : IValidatedComponent
    {
        [TypeScriptOptional]
        string title { get; set; }

        [TypeScriptOptional]
        string icon { get; set; }


        [TypeScriptOptional]
        string key { get; set; }


    }
}
