namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.SmartWizard
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
    using System.Collections.Generic;

    /// <summary>
    /// Configuration describing control values for an individual control within a Smart Wizard.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.ControlValueCollection)]
    public interface IControlValueCollection : IValidatedComponent
    {
        /// <summary>
        /// Gets or sets dictionary of model control name {string} + index {int} and the associated control values
        /// </summary>
        [PropertyDefinition(IsComponent = false)]
        [TypeScriptOptional]
        Dictionary<string, ISecurityControlValueCollection> securityValues { get; set; }

        /// <summary>
        /// Gets or sets dictionary of values related to the Property Mapper, including Title & Value.
        /// </summary>
        [PropertyDefinition(IsComponent = false)]
        [TypeScriptOptional]
        Dictionary<string, IPropertyMapperRowValueCollection> values { get; set; }

        /// <summary>
        /// Gets or sets values set against a control.
        /// </summary>
        [PropertyDefinition(IsComponent = true)]
        [TypeScriptOptional]
        IExpression value { get; set; }

        /// <summary>
        /// Gets or sets value set on a radio group control. This is used if the value is a filter.
        /// </summary>
        [PropertyDefinition(IsComponent = true)]
        [TypeScriptOptional]
        IConfiguredFilter filterValue { get; set; }

        /// <summary>
        /// Gets or sets customization for the dropdown to be converted to a smartobjectlist.
        /// </summary>
        [PropertyDefinition(IsComponent = false)]
        [TypeScriptOptional]
        ISmartObjectListOptions listOptions { get; set; }
    }
}
