/*
 * Declares a smart-wizard filter control on the base wizard control. It adds a component list of
 * IListControlItem properties and an optional isDeleteStep string.
 */
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages.Controls {
    [Component((LookupTypes)60040)]
    [GenerateCode(@"ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    public interface ISmartWizardFilterControl:ISmartWizardControl {
        /// <summary>
        /// This uses the same item type and component flag as the combo box items, but under the
        /// name properties.
        /// </summary>
        [PropertyDefinition(IsComponent = true), TypeScriptOptional]
        List<IListControlItem> properties { get; set; }

        [TypeScriptOptional]
        string isDeleteStep { get; set; }
    }
}
