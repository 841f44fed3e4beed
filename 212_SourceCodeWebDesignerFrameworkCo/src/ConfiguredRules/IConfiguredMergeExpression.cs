/*
 * Declares a historical merge expression with three strings: a path title, a path reference and a
 * state. Each is flagged TypeScriptOptional.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;



namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ConfiguredRules
{
    [GenerateCode(@"ObjectModel/Workflow/ConfiguredRules/configuredWorkflowRulesClasses.json")]
    [Component(LookupTypes.HistoricalMergeExpression)]
    public interface IConfiguredMergeExpression : IConfiguredExpression
    {

        [TypeScriptOptional]         
        string pathTitle { get; set; }


        [TypeScriptOptional]        
        string pathReference { get; set; }

        
        /// <summary>
        /// The state is a free-form string; the interface places no limit on its values.
        /// </summary>
        [TypeScriptOptional]        
        string state { get; set; }
    }
}
