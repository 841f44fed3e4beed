/*
 * Describes a voting custom-rule if/then/else statement with the same three lists as the
 * destination variant. Only the lookup value and the handler type name in Component differ, and
 * both variants name the same JSON code-generation source.
 */
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;


namespace SourceCode.WebDesigner.Framework.CodeGen.workflow.ConfiguredRules {
    [Component((LookupTypes)80014, "SourceCode.WebDesigner.Deployment.K2Process.Rules.ConfiguredVotingCustomRuleIfThenElseStatementHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    [GenerateCode(@"ObjectModel/Workflow/ConfiguredRules/configuredWorkflowRulesClasses.json")]
    public interface IConfiguredVotingCustomRuleIfThenElseStatement : IConfiguredStatement {
        List<IConfiguredExpression> IfExpressions { get; set; }
        /// <summary>
        /// Nested if/then/else statements can appear in either branch, because this type extends
        /// IConfiguredStatement.
        /// </summary>
        List<IConfiguredStatement> thenStatements { get; set; }
        List<IConfiguredStatement> elseStatements { get; set; }
    }
}
