/*
 * Describes one event of a smart wizard, listed in the definition's events collection. All three
 * members (name, type and target) are required plain strings, so no set of allowed types or
 * targets is imposed here.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.Events
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

    /// <summary>
    /// Interface definition for Events
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [Component(LookupTypes.Event)]
    public interface ISmartWizardDefinitionEvent : IValidatedComponent
    {
        [RequiredProperty]
        string name { get; set; }

        [RequiredProperty]
        string type { get; set; }

        [RequiredProperty]
        string target { get; set; }
    }
}
