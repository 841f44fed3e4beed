/*
 * Declares the base data model that the wizard control interfaces here extend, either directly or
 * through the asset control. It covers identity, placement, event and validation hooks, visibility
 * and enabled state, and external-reference links. type and name are its only RequiredProperty
 * members, so every derived control must supply both.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Draw;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages.Controls {
    [Component((LookupTypes)60003)]
    [GenerateCode(@"ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    public interface ISmartWizardControl : IValidatedComponent {
        [RequiredProperty]
        string type { get; set; }

        [RequiredProperty]
        string name { get; set; }

        [TypeScriptOptional]
        string text { get; set; }

        /// <summary>
        /// position and size use IPoint and ISize from the Draw namespace, and both are marked
        /// optional.
        /// </summary>
        [TypeScriptOptional]
        IPoint position { get; set; }

        [TypeScriptOptional]
        ISize size { get; set; }

        [TypeScriptOptional]
        string validation { get; set; }

        [TypeScriptOptional]
        string globalValidators { get; set; }

        [TypeScriptOptional]
        string load { get; set; }

        [TypeScriptOptional]
        string click { get; set; }

        [TypeScriptOptional]
        string lostFocus { get; set; }

        [TypeScriptOptional]
        string visible { get; set; }

        /// <summary>
        /// visibleValue pairs with the string visible above, as enabledValue does with enabled. The
        /// interface keeps both forms as separate members.
        /// </summary>
        [TypeScriptOptional]
        bool visibleValue { get; set; }

        [TypeScriptOptional]
        string enabled { get; set; }

        [TypeScriptOptional]
        bool enabledValue { get; set; }

        [TypeScriptOptional]
        bool autoHideIfNoItems { get; set; }

        /// <summary>
        /// linkControl and the four externalReference members carry no attributes, unlike every
        /// other member here.
        /// </summary>
        string linkControl { get; set; }

        string externalReferenceType { get; set; }
        string externalReferencePropertyType { get; set; }
        string externalReferenceParent { get; set; }
        string externalReferenceLink { get; set; }

        [TypeScriptOptional]
        string required { get; set; }

        [TypeScriptOptional]
        string requiredMessage { get; set; }
    }
}
