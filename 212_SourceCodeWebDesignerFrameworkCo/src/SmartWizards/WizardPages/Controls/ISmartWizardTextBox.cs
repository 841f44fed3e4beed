/*
 * Declares a smart-wizard text box on the base wizard control, adding an optional watermark and a
 * multiLine setting.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages.Controls {
    [Component((LookupTypes)60013)]
    [GenerateCode(@"ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    public interface ISmartWizardTextBox:ISmartWizardControl {
        [TypeScriptOptional]
        string watermarkText { get; set; }

        /// <summary>
        /// multiLine is typed as a string, not a bool.
        /// </summary>
        [TypeScriptOptional]
        string multiLine { get; set; }
    }
}
