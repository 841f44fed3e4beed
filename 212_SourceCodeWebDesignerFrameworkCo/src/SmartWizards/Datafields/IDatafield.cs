/*
 * Describes one data field of a smart wizard, held in the definition's dataFields list. Name,
 * title and type are required, and type is free text, not an enum.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.Datafields
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

    /// <summary>
    /// Interface definition for Datafield
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [Component(LookupTypes.DataField)]
    public interface IDatafield : IValidatedComponent
    {
        [RequiredProperty]
        string name { get; set; }

        [RequiredProperty]
        string title { get; set; }

        [RequiredProperty]
        string type { get; set; }

        /// <summary>
        /// Optional, and typed as string rather than bool, so the flag is carried as text.
        /// </summary>
        [TypeScriptOptional]
        string isSystem { get; set; }
    }
}
