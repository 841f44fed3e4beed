/*
 * Declares a smart-wizard checkbox on the base wizard control, adding optional checked-state,
 * group and toggle-button settings.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages.Controls {
    [Component((LookupTypes)60007)]
    [GenerateCode(@"ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    public interface ISmartWizardCheckbox:ISmartWizardControl {
        /// <summary>
        /// isChecked is a string and checkedValue below is a bool, the same split as visible and
        /// visibleValue in the base control.
        /// </summary>
        [TypeScriptOptional]
        string isChecked { get; set; }

        [TypeScriptOptional]
        bool checkedValue { get; set; }

        [TypeScriptOptional]
        string group { get; set; }

        [TypeScriptOptional]
        string showToggleButton { get; set; }
    }
}
