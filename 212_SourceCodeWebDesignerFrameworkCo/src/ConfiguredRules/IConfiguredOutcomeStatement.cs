/*
 * Declares an outcome rule statement with display items, string references to outcomes and a wait
 * flag. Its Component attribute names the same assembly-qualified handler type as
 * IConfiguredMergeStatement.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using System.Collections.Generic;



namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ConfiguredRules
{
    [GenerateCode(@"ObjectModel/Workflow/ConfiguredRules/configuredWorkflowRulesClasses.json")]
    [Component(LookupTypes.DesignOutcomeStatement, @"SourceCode.WebDesigner.Deployment.K2Process.Rules.ConfiguredOutcomeHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    public interface IConfiguredOutcomeStatement : IConfiguredStatement
    {
        [TypeScriptOptional]        
        List<IConfiguredRuleDisplayItem> selectedItems { get; set; }


        /// <summary>
        /// This list is flagged TrackingReference and is not optional, matching
        /// linkedDestinationSetReferences in IConfiguredDestinationSetStatement.
        /// </summary>
        [TrackingReference]
        List<string> linkedOutcomeReferences { get; set; }

        
        bool waitForResponse { get; set; }

    }
}
