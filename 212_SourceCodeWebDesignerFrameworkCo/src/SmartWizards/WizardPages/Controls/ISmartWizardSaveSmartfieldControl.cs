/*
 * Declares a smart-wizard save-smartfield control on the base wizard control. It adds service type
 * and service object settings, an onChanged string and an autoCreate string.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages.Controls {
    [Component((LookupTypes)60039)]
    [GenerateCode(@"ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    public interface ISmartWizardSaveSmartfieldControl:ISmartWizardControl {
        /// <summary>
        /// Unlike the asset control, this control leaves serviceType optional, and only
        /// serviceObjectType is required.
        /// </summary>
        [TypeScriptOptional]
        string serviceType { get; set; }

        [RequiredProperty]
        string serviceObjectType { get; set; }

        [TypeScriptOptional]
        string serviceObjectName { get; set; }

        [TypeScriptOptional]
        string onChanged { get; set; }

        [TypeScriptOptional]
        string autoCreate { get; set; }
    }
}
