/*
 * Holds one public static string per wizard control kind, and the class has no methods, only these
 * fields. Each string is object-literal text naming an implementor and an exporter under
 * objectModel.workflow.smartWizards.wizardPages.controls. Some kinds point at a dedicated control
 * type, while others share the generic SmartWizardControl pair. The class is tagged with the smart
 * wizard JSON path and the StaticLookupClass marker.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages
{
    [GenerateCode(@"ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [StaticLookupClass]
    public class SmartWizardControlResolver
    {
        /// <summary>
        /// Each value is a verbatim string, so its line breaks and leading spaces are kept. Keys
        /// are bare identifiers and values are unquoted dotted paths, so the text reads as a script
        /// object literal rather than strict JSON. The fields are static but neither readonly nor
        /// const, so any code can reassign them at run time.
        /// </summary>
        public static string TextBox = @"{
            implementor: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardTextBox.implementor,
            exporter: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardTextBox.exporter
        }";

        /// <summary>
        /// The field is named Combobox, but the path uses SmartWizardComboBox; the string content,
        /// not the field name, decides which type is named.
        /// </summary>
        public static string Combobox = @"{
            implementor: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardComboBox.implementor,
            exporter: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardComboBox.exporter
        }";

        /// <summary>
        /// Each dedicated entry names the same type in both implementor and exporter, so when one
        /// path changes, the other must change with it.
        /// </summary>
        public static string Button = @"{
            implementor: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardButton.implementor,
            exporter: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardButton.exporter
        }";

        public static string Checkbox = @"{
            implementor: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardCheckbox.implementor,
            exporter: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardCheckbox.exporter
        }";

        public static string RadioButton = @"{
            implementor: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardRadioButton.implementor,
            exporter: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardRadioButton.exporter
        }";

        /// <summary>
        /// Label is the first of six kinds, with InputMappingGrid, Line, K2Data, Header and Image,
        /// that reuse the generic SmartWizardControl implementor and exporter instead of a
        /// dedicated type.
        /// </summary>
        public static string Label = @"{
            implementor: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardControl.implementor,
            exporter: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardControl.exporter
        }";

        /// <summary>
        /// This is the same generic pair as Label, so giving the grid its own control type means
        /// changing only this string.
        /// </summary>
        public static string InputMappingGrid = @"{
            implementor: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardControl.implementor,
            exporter: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardControl.exporter
        }";

        public static string Line = @"{
            implementor: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardControl.implementor,
            exporter: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardControl.exporter
        }";

        /// <summary>
        /// PropertyMapper has its own dedicated control type, unlike the mapping grid above, which
        /// uses the generic pair.
        /// </summary>
        public static string PropertyMapper = @"{
            implementor: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardPropertyMapper.implementor,
            exporter: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardPropertyMapper.exporter
        }";

        public static string AssetControl = @"{
            implementor: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardAssetControl.implementor,
            exporter: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardAssetControl.exporter
        }";

        /// <summary>
        /// This text is identical to Label, so changing one does not affect the other; each field
        /// holds its own string.
        /// </summary>
        public static string K2Data = @"{
            implementor: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardControl.implementor,
            exporter: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardControl.exporter
        }";

        public static string SmartObjectPicker = @"{
            implementor: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardSmartObjectPicker.implementor,
            exporter: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardSmartObjectPicker.exporter
        }";

        /// <summary>
        /// This points at its own SmartWizardSaveSmartfieldControl type, with lowercase "field" in
        /// the type name, matching the field name.
        /// </summary>
        public static string SaveSmartfieldControl = @"{
            implementor: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardSaveSmartfieldControl.implementor,
            exporter: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardSaveSmartfieldControl.exporter
        }";

        /// <summary>
        /// Header uses the generic pair, like Label.
        /// </summary>
        public static string Header = @"{
            implementor: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardControl.implementor,
            exporter: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardControl.exporter
        }";

        public static string FilterControl = @"{
            implementor: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardFilterControl.implementor,
            exporter: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardFilterControl.exporter
        }";

        public static string ListOptionsControl = @"{
            implementor: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardListOptionsControl.implementor,
            exporter: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardListOptionsControl.exporter
        }";

        public static string Accordion = @"{
            implementor: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardAccordion.implementor,
            exporter: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardAccordion.exporter
        }";

        public static string Hyperlink = @"{
            implementor: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardHyperlink.implementor,
            exporter: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardHyperlink.exporter
        }";

        /// <summary>
        /// Image is the last of the six generic entries; its text is identical to Label, Line and
        /// Header.
        /// </summary>
        public static string Image = @"{
            implementor: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardControl.implementor,
            exporter: objectModel.workflow.smartWizards.wizardPages.controls.SmartWizardControl.exporter
        }";
    }
}
