/*
 * Declares a rule statement that holds a list of display items and a list of plain string
 * references. Like its sibling rule interfaces, it is tagged with the shared rules JSON path.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using System.Collections.Generic;



namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ConfiguredRules
{
    [GenerateCode(@"ObjectModel/Workflow/ConfiguredRules/configuredWorkflowRulesClasses.json")]
    [Component(LookupTypes.DesignDestinationsStatement)]
    public interface IConfiguredDestinationSetStatement : IConfiguredStatement
    {

        /// <summary>
        /// This list carries the TypeScriptOptional flag; the reference list below does not.
        /// </summary>
        [TypeScriptOptional]
        List<IConfiguredRuleDisplayItem> selectedItems { get; set; }


        /// <summary>
        /// References are held as plain strings rather than object links, and this property carries
        /// the TrackingReference flag.
        /// </summary>
        [TrackingReference]
        List<string> linkedDestinationSetReferences { get; set; }

    }
}
