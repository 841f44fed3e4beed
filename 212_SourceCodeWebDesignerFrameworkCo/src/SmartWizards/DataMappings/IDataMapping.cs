namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.DataMappings
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

    /// <summary>
    /// Interface definition for the SmartDataFieldMapping
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [Component(LookupTypes.SmartDataFieldMapping)]
    public interface IDataMapping : IValidatedComponent
    {
        /// <summary>
        /// Gets or sets a name for the mapping (drop down)
        /// </summary>
        [RequiredProperty]
        string name { get; set; }

        /// <summary>
        /// The attribute is placed above the doc comment but still marks inputProperty as optional.
        /// </summary>
        [TypeScriptOptional]

        /// <summary>
        /// Gets or sets value to be mapped in the control (input)
        /// </summary>
        string inputProperty { get; set; }

        /// <summary>
        /// Gets or sets control to recieve input value
        /// </summary>
        [RequiredProperty]
        string inputControl { get; set; }

        /// <summary>
        /// This marks returnProperty as optional; returnControl stays required.
        /// </summary>
        [TypeScriptOptional]

        /// <summary>
        /// Gets or sets value to be mapped in the control (return)
        /// </summary>
        string returnProperty { get; set; }

        /// <summary>
        /// Gets or sets control to recieve return value
        /// </summary>
        [RequiredProperty]
        string returnControl { get; set; }

        /// <summary>
        /// The attribute applies to separator, which is optional.
        /// </summary>
        [TypeScriptOptional]

        /// <summary>
        /// Gets or sets values used to join output
        /// </summary>
        string separator { get; set; }

        /// <summary>
        /// The attribute applies to removeSpaces. It is a string, not a bool, so flag text is not
        /// checked here.
        /// </summary>
        [TypeScriptOptional]

        /// <summary>
        /// Gets or sets value to remove all spaces.  Avoid wasting database space when users navigate
        /// </summary>
        string removeSpaces { get; set; }

        /// <summary>
        /// The attribute applies to appendText, which is optional.
        /// </summary>
        [TypeScriptOptional]

        /// <summary>
        /// Gets or sets value written into output before output (e.g. 'The merge of ... and ... is')
        /// </summary>
        string appendText { get; set; }

        /// <summary>
        /// The attribute applies to the legacy execute property, which is kept optional so older
        /// stored definitions still load.
        /// </summary>
        [TypeScriptOptional]

        /// <summary>
        /// Gets or sets legacy property. Replaced with executeScripts
        /// </summary>
        string execute { get; set; }
    }
}
