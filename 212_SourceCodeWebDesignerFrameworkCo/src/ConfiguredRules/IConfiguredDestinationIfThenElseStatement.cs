/*
 * Describes a destination if/then/else rule statement as data. It holds condition expressions plus
 * then and else statement lists, and is tagged with a lookup value, a handler type name and a JSON
 * code-generation source.
 */
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;


namespace SourceCode.WebDesigner.Framework.CodeGen.workflow.ConfiguredRules {
    [Component((LookupTypes)80012, "SourceCode.WebDesigner.Deployment.K2Process.Rules.ConfiguredDestinationIfThenElseStatementHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    [GenerateCode(@"ObjectModel/Workflow/ConfiguredRules/configuredWorkflowRulesClasses.json")]
    public interface IConfiguredDestinationIfThenElseStatement: IConfiguredStatement {
        List<IConfiguredExpression> IfExpressions { get; set; }
        /// <summary>
        /// This interface is itself an IConfiguredStatement, so a branch list can hold nested
        /// if/then/else statements.
        /// </summary>
        List<IConfiguredStatement> thenStatements { get; set; }
        List<IConfiguredStatement> elseStatements { get; set; }
    }
}
