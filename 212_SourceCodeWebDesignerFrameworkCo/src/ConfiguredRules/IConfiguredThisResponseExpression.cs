/*
 * Declares a historical response expression with optional operator and operand fields, an
 * IExpression operand value, and a task action reference with its title. Its first four members
 * match IConfiguredVotingResponseExpression, except for the name of the first operator property.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ConfiguredRules
{
    [GenerateCode(@"ObjectModel/Workflow/ConfiguredRules/configuredWorkflowRulesClasses.json")]
    [Component(LookupTypes.HistoricalThisResponseExpression)]
    public interface IConfiguredThisResponseExpression : IConfiguredExpression
    {
        [TypeScriptOptional]
        string specialOperator { get; set; }
        [TypeScriptOptional]
        string leftOperandType { get; set; }

        [TypeScriptOptional]
        string logicalOperator { get; set; }

        /// <summary>
        /// The operand value is typed IExpression rather than string, so it holds a nested
        /// expression object instead of text.
        /// </summary>
        [TypeScriptOptional]
        IExpression leftOperandValue { get; set; }

        [TypeScriptOptional]
        string taskActionReference { get; set; }


        [TypeScriptOptional]
        string taskActionTitle { get; set; }


    }
}
