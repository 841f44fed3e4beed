/*
 * Declares an expression under the outcome-expression lookup type. It holds an operator string, an
 * icon string and two string references, one to an outcome and one to an activity.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ConfiguredRules
{
    [GenerateCode(@"ObjectModel/Workflow/ConfiguredRules/configuredWorkflowRulesClasses.json")]
    [Component(LookupTypes.DesignOutcomeExpression)]
    public interface IConfiguredTaskExpression : IConfiguredExpression
    {
        [TypeScriptOptional]
        string logicalOperator { get; set; }


        [TypeScriptOptional]
        string operatorIcon { get; set; }



        /// <summary>
        /// Both reference properties carry TypeScriptOptional and TrackingReference together. In
        /// contrast, the statement reference lists are tracked but not optional.
        /// </summary>
        [TypeScriptOptional]
        [TrackingReference]
        string outcomeReference { get; set; }


        [TypeScriptOptional]
        [TrackingReference]
        string activityReference { get; set; }
    }
}
