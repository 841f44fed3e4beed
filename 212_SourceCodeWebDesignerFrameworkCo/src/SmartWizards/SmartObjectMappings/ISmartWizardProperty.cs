/*
 * Describes one smart object property as used in a mapping method or default load. It has a
 * required name, optional input and return control and property names, three optional flags, and
 * an optional mapping property.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.SmartObjectMappings
{
    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [Component(LookupTypes.SmartWizardSmartObjectProperty)]
    public interface ISmartWizardProperty : IValidatedComponent, IComponent
    {
        [RequiredProperty]
        string name { get; set; }

        [TypeScriptOptional]
        string inputControl { get; set; }

        [TypeScriptOptional]
        string inputProperty { get; set; }

        [TypeScriptOptional]
        string returnControl { get; set; }

        [TypeScriptOptional]
        string returnProperty { get; set; }

        /// <summary>
        /// exclude, save and load are non-nullable bools, so any of them left unset reads as false.
        /// </summary>
        [TypeScriptOptional]
        bool exclude { get; set; }

        [TypeScriptOptional]
        bool save { get; set; }

        [TypeScriptOptional]
        bool load { get; set; }

        [TypeScriptOptional]
        string mappingProperty { get; set; }
    }
}
