/*
 * Declares a SmartObject picker that extends the asset control. It inherits that control's
 * required serviceType and serviceObjectType and adds only an optional default load method name.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages.Controls {
    [Component((LookupTypes)60033)]
    [GenerateCode(@"ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    public interface ISmartWizardSmartObjectPicker: ISmartWizardAssetControl {
        [TypeScriptOptional]
        string smartObjectDefaultLoadMethod { get; set; }
    }
}
