/*
 * Describes one item in a list control. It has a required key and title, optional resource file,
 * description and icon strings, five optional flags, and an optional nested metadata component.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages.Controls
{
    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [Component(LookupTypes.SmartWizardListControlItem)]
    public interface IListControlItem : IValidatedComponent, IComponent
    {
        /// <summary>
        /// The key and title are the only required members of this interface.
        /// </summary>
        [RequiredProperty]
        string key { get; set; } // String

        [RequiredProperty]
        string title { get; set; } // String    E.g. 'Service'

        [TypeScriptOptional]
        string resourceFile { get; set; }

        [TypeScriptOptional]
        string description { get; set; } // String

        [TypeScriptOptional]
        string icon { get; set; } // String

        /// <summary>
        /// All five flags are non-nullable bools, so any flag left unset reads as false.
        /// </summary>
        [TypeScriptOptional]
        bool ignoreUpdateSelection { get; set; } // Boolean (true|false)

        [TypeScriptOptional]
        bool isCrumbItem { get; set; } // Boolean (true|false)

        [TypeScriptOptional]
        bool allowDrillDown { get; set; } // Boolean (true|false)

        [TypeScriptOptional]
        bool isSelected { get; set; } // Boolean (true|false)

        [TypeScriptOptional]
        bool isDisabled { get; set; } // Boolean (true|false)

        /// <summary>
        /// metaData is a single IListControlItemMetadata, marked as a component and optional for
        /// TypeScript.
        /// </summary>
        [TypeScriptOptional]
        [PropertyDefinition(IsComponent = true)]
        IListControlItemMetadata metaData { get; set; } // Object Reference
    }
}
