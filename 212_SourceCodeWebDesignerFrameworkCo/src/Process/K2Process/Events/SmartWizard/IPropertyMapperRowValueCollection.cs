namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.SmartWizard
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

    /// <summary>
    /// Configuration describing control values for an individual control within a Smart Wizard.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.PropertyMapperRowValueCollection)]
    public interface IPropertyMapperRowValueCollection : IValidatedComponent
    {
        /// <summary>
        /// Gets or sets value set against a control.
        /// </summary>
        [PropertyDefinition(IsComponent = true)]
        IExpression value { get; set; }

        /// <summary>
        /// Gets or sets used to pass in the token/reference of the control
        /// </summary>
        [TrackingReference]
        string tokenReference { get; set; }

        /// <summary>
        /// Gets or sets the title for CodeGen.HTML, should match value from CodeGen.ViewModel for CodeGen.HTML & TSX
        /// </summary>
        [TypeScriptOptional]
        string rowTitleForViewModel { get; set; }

        /// <summary>
        /// Gets or sets this is used specifically as a way to clue app that this row holds parameter values.
        /// If true, value of this row will become a parameter
        /// </summary>
        [TypeScriptOptional]
        bool isParameter { get; set; }
    }
}
