/*
 * Describes an accordion control that extends ISmartWizardControl. It holds optional rows of
 * ISmartWizardRow plus two optional open-state flags.
 */
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages.Controls;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages.Controls
{
    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [Component(LookupTypes.SmartWizardControlAccordion)]
    public interface ISmartWizardAccordion : ISmartWizardControl, IValidatedComponent, IComponent
    {
        /// <summary>
        /// This rows list is not marked as a component, unlike the controls lists in
        /// ISmartWizardRow and ISmartWizardPage.
        /// </summary>
        [TypeScriptOptional]
        List<ISmartWizardRow> rows { get; set; }

        [TypeScriptOptional]
        bool isOpen { get; set; } // Boolean (true|false)

        [TypeScriptOptional]
        bool isOpenOnLoad { get; set; } // Boolean (true|false)
    }
}
