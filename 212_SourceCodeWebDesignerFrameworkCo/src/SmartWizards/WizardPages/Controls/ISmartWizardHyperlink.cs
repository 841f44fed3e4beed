/*
 * Declares a smart-wizard hyperlink on the base wizard control. It adds an optional href and an
 * optional help context id, both plain strings, and declares no required members of its own.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages.Controls {
    [Component((LookupTypes)60045)]
    [GenerateCode(@"ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    public interface ISmartWizardHyperlink:ISmartWizardControl {
        [TypeScriptOptional]
        string href { get; set; }

        [TypeScriptOptional]
        string helpContextId { get; set; }
    }
}
