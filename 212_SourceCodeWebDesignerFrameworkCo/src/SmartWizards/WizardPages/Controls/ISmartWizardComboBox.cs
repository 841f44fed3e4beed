/*
 * Declares a smart-wizard combo box on the base wizard control. It adds a list of IListControlItem
 * entries flagged as components, an optional watermark and a title.
 */
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages.Controls {
    [Component((LookupTypes)60008)]
    [GenerateCode(@"ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    public interface ISmartWizardComboBox:ISmartWizardControl {
        [PropertyDefinition(IsComponent = true), TypeScriptOptional]
        List<IListControlItem> items { get; set; }


        /// <summary>
        /// title is the one RequiredProperty this control adds, on top of type and name from the
        /// base control.
        /// </summary>
        [RequiredProperty]
        string title { get; set; }

        [TypeScriptOptional]
        string watermarkText { get; set; }
    }
}
