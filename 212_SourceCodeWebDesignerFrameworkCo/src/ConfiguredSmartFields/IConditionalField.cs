/*
 * Declares a conditional smart field that wraps one IConfiguredConditionalRule. Besides the lookup
 * type and handler string, its Component attribute lists one authoring type name in the
 * AuthoringTypes array.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ConfiguredSmartFields
{
    /// <summary>
    /// The blank line between the two attributes has no effect; both still apply to the interface.
    /// </summary>
    [GenerateCode(@"ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]

    [Component(LookupTypes.DesignConditionalField, @"SourceCode.WebDesigner.Deployment.K2Process.SmartFields.ConditionalFieldHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", AuthoringTypes = new string[] {"SourceCode.Workflow.Authoring.ConditionalFieldPart" } )]
    public interface IConditionalField : IConfiguredSmartField
    {
        // This field holds the rule object itself, not a reference string as the data and
        // environment fields do.
        IConfiguredConditionalRule rule { get; set; }
    }
}
