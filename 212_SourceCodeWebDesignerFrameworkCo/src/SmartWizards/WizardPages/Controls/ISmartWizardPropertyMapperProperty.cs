/*
 * Describes one property listed by a property mapper, with a name, display name, type and optional
 * required setting. It extends IValidatedComponent directly, so it has none of the wizard control
 * members.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages.Controls {
    [Component((LookupTypes)60038)]
    [GenerateCode(@"ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    public interface ISmartWizardPropertyMapperProperty:IValidatedComponent {
        string name { get; set; }

        string displayName { get; set; }

        string type { get; set; }

        [TypeScriptOptional]
        string required { get; set; }
    }
}
