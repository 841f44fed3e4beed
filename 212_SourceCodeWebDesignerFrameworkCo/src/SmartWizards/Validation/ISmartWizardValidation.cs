/*
 * Describes a validation rule with a required name and message, plus optional regex, condition and
 * control strings.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.Validation
{
    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [Component(LookupTypes.SmartWizardValidation)]
    public interface ISmartWizardValidation : IValidatedComponent, IComponent
    {
        [RequiredProperty]
        string name { get; set; }
        
        /// <summary>
        /// Both regex and condition are optional, and nothing in the interface requires either one
        /// to be set. The message, by contrast, is required.
        /// </summary>
        [TypeScriptOptional]
        string regex { get; set; }

        [TypeScriptOptional]
        string condition { get; set; }

        [TypeScriptOptional]
        string control { get; set; }

        [RequiredProperty]
        string message { get; set; }
    }
}
