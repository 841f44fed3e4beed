/*
 * Declares the data model of a smart-wizard asset control. It extends the base wizard control with
 * browse, drill-down, recent-item and root-selection settings, icons, toggle state and the service
 * object it targets. Most members are strings marked TypeScriptOptional. Only serviceType and
 * serviceObjectType carry RequiredProperty, so every implementation and every derived control,
 * such as the SmartObject picker, must supply those two.
 */
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages.Controls {
    [Component((LookupTypes)60004)]
    [GenerateCode(@"ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    public interface ISmartWizardAssetControl:ISmartWizardControl {
        [TypeScriptOptional]
        string browse { get; set; }

        /// <summary>
        /// This is the only member here flagged IsComponent through PropertyDefinition, and its
        /// elements are IAssetItem entries.
        /// </summary>
        [PropertyDefinition(IsComponent = true), TypeScriptOptional]
        List<IAssetItem> items { get; set; }

        [TypeScriptOptional]
        string heading { get; set; }

        [TypeScriptOptional]
        string recentContextValue { get; set; }

        [TypeScriptOptional]
        string referenceClicked { get; set; }

        [TypeScriptOptional]
        string drillDown { get; set; }

        [TypeScriptOptional]
        string recentClicked { get; set; }

        [TypeScriptOptional]
        string recentClickedDrillDown { get; set; }

        [TypeScriptOptional]
        string recentClickedRootSelected { get; set; }

        [TypeScriptOptional]
        string recentClickedFirstDrillDown { get; set; }

        [TypeScriptOptional]
        string alternateDrilldown { get; set; }

        [TypeScriptOptional]
        string firstDrillDown { get; set; }

        [TypeScriptOptional]
        string rootSelect { get; set; }

        [TypeScriptOptional]
        string rootValue { get; set; }

        /// <summary>
        /// loadReferences, toggled and autoSelect are the only bool members. Every other setting
        /// here is a string, including show-style flags such as showBrowse, showToggleButton and
        /// showMethodType.
        /// </summary>
        [TypeScriptOptional]
        bool loadReferences { get; set; }

        [TypeScriptOptional]
        string dropDownIcon { get; set; }

        [TypeScriptOptional]
        string referenceDropDownIcon { get; set; }

        [TypeScriptOptional]
        string icon { get; set; }

        [TypeScriptOptional]
        string categoryIcon { get; set; }

        [TypeScriptOptional]
        string smartObjectName { get; set; }

        [TypeScriptOptional]
        string methodName { get; set; }

        [TypeScriptOptional]
        string methodType { get; set; }

        [TypeScriptOptional]
        string showBrowse { get; set; }

        /// <summary>
        /// onToggled is a string while toggled below is the bool state, like the string and bool
        /// pairs such as visible and visibleValue in the base control.
        /// </summary>
        [TypeScriptOptional]
        string onToggled { get; set; }

        [TypeScriptOptional]
        bool toggled { get; set; }

        [TypeScriptOptional]
        string showToggleButton { get; set; }

        [TypeScriptOptional]
        string watermarkText { get; set; }

        [TypeScriptOptional]
        string rootArtifactType { get; set; }

        [TypeScriptOptional]
        string artifactsType { get; set; }

        [TypeScriptOptional]
        bool autoSelect { get; set; }

        [TypeScriptOptional]
        string showMethodType { get; set; }

        /// <summary>
        /// serviceType and serviceObjectType are the two RequiredProperty members declared here,
        /// while serviceObjectName stays optional.
        /// </summary>
        [RequiredProperty]
        string serviceType { get; set; }


        [RequiredProperty]
        string serviceObjectType { get; set; }

        [TypeScriptOptional]
        string serviceObjectName { get; set; }
    }
}
