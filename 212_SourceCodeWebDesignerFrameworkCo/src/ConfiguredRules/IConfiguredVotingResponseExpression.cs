/*
 * Declares a historical voting response expression with optional operator strings, an operand type
 * and an IExpression operand value. It matches IConfiguredThisResponseExpression without the two
 * task action fields.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;



namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ConfiguredRules
{
    [GenerateCode(@"ObjectModel/Workflow/ConfiguredRules/configuredWorkflowRulesClasses.json")]
    [Component(LookupTypes.HistoricalVotingResponseExpression)]
    public interface IConfiguredVotingResponseExpression : IConfiguredExpression
    {
       
        [TypeScriptOptional]
        string spetialOperator { get; set; }

        [TypeScriptOptional]
        string leftOperandType { get; set; }

        [TypeScriptOptional]
        string logicalOperator { get; set; }

        /// <summary>
        /// As in the this-response expression, the operand value is a nested IExpression, while the
        /// other three members are strings.
        /// </summary>
        [TypeScriptOptional]
        IExpression leftOperandValue { get; set; }
    }
}
