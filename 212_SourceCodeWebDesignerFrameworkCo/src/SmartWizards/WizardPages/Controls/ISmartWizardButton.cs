/*
 * Declares a smart-wizard button control with everything from the base wizard control plus an
 * optional icon string. It has its own lookup value and names the shared smart-wizard JSON
 * code-generation source.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages.Controls {
    [Component((LookupTypes)60006)]
    [GenerateCode(@"ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    public interface ISmartWizardButton:ISmartWizardControl {
        [TypeScriptOptional]
        string icon { get; set; }
    }
}
