/*
 * Declares a merge rule statement that holds display items and one Boolean flag. Unlike plain
 * lookups, its Component attribute also names a handler type as an assembly-qualified string.
 * IConfiguredOutcomeStatement uses the same handler string.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using System;
using System.Collections.Generic;



namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ConfiguredRules
{
    [GenerateCode(@"ObjectModel/Workflow/ConfiguredRules/configuredWorkflowRulesClasses.json")]
    [Component(LookupTypes.DesignMergeStatement, @"SourceCode.WebDesigner.Deployment.K2Process.Rules.ConfiguredOutcomeHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    public interface IConfiguredMergeStatement : IConfiguredStatement
    {
        [TypeScriptOptional]
        List<IConfiguredRuleDisplayItem> selectedItems { get; set; }
        
        /// <summary>
        /// This flag has no TypeScriptOptional marker, unlike selectedItems above it.
        /// </summary>
        bool isMergeActionResult{ get; set; }

    }
}
