/*
 * Converts wizard control JSON into the matching SmartWizardControl subtype on read, and on write
 * tags smart wizard definitions with custom implementor and exporter markers. CanConvert records
 * in instance fields which of the two types it was asked about, and CanRead and CanWrite answer
 * from those fields. Reading is therefore enabled only after a control type was matched, and
 * writing only after a definition type was matched. ReadJson loads the token into a JObject and
 * passes it to ConvertSmartWizardControl, which picks the subtype from its type property.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls;
using System;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Converters
{
    public class SmartWizardControlConverter : JsonConverter
    {
        /// <summary>
        /// Set by CanConvert and read by CanRead and CanWrite; because they persist on the
        /// instance, they reflect the most recent CanConvert call.
        /// </summary>
        private bool IsSmartWizardControl;
        private bool IsSmartWizardDefinition;

        /// <summary>
        /// These instances are used only for their runtime type names in CanConvert.
        /// </summary>
        private SmartWizardControl SmartWizardControl = new SmartWizardControl();
        private SmartWizardDefinition SmartWizardDefinition = new SmartWizardDefinition();

        /// <summary>
        /// Written as __customImplementor and __customExporter on each definition this converter
        /// writes.
        /// </summary>
        private const string SmartWizardDefinitionImplementor = "sourceCode.beltaTia.objectModel.workflow.smartWizards.SmartWizardDefinition.implementor";
        private const string SmartWizardDefinitionExporter = "sourceCode.beltaTia.objectModel.workflow.smartWizards.SmartWizardDefinition.exporter";

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Round-trips the value through a JSON string to get a mutable dynamic JObject, so
            // extra properties can be added before writing.
            dynamic NewSmartWizardDefinition = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(value));

            NewSmartWizardDefinition.__customImplementor = SmartWizardDefinitionImplementor;
            NewSmartWizardDefinition.__customExporter = SmartWizardDefinitionExporter;
            NewSmartWizardDefinition.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null yields a null result rather than reaching JObject.Load.
            if (reader.TokenType == JsonToken.Null)
                return null;

            JObject jsonObject = JObject.Load(reader);

            return ConvertSmartWizardControl(jsonObject);

        }

        public SmartWizardControl ConvertSmartWizardControl(JObject smartWizardControlJObject)
        {
            if (smartWizardControlJObject == null)
                return null;

            // A missing type property becomes an empty string, which matches no case and falls to
            // the base SmartWizardControl.
            var type = smartWizardControlJObject["type"] != null ? smartWizardControlJObject["type"].ToString() : String.Empty;
            SmartWizardControl SmartWizardControlToReturn = new SmartWizardControl();

            // Upper-casing makes the match case-insensitive; for example "TextBox" and "textbox"
            // both become TEXTBOX and deserialize as SmartWizardTextBox.
            switch (type.ToUpperInvariant())
            {
                case "SMARTOBJECTPICKER":
                    SmartWizardControlToReturn = JsonConvert.DeserializeObject<SmartWizardSmartObjectPicker>(smartWizardControlJObject.ToString());
                    break;
                case "TEXTBOX":
                    SmartWizardControlToReturn = JsonConvert.DeserializeObject<SmartWizardTextBox>(smartWizardControlJObject.ToString());
                    break;
                case "COMBOBOX":
                    SmartWizardControlToReturn = JsonConvert.DeserializeObject<SmartWizardComboBox>(smartWizardControlJObject.ToString());
                    break;
                case "BUTTON":
                    SmartWizardControlToReturn = JsonConvert.DeserializeObject<SmartWizardButton>(smartWizardControlJObject.ToString());
                    break;
                case "CHECKBOX":
                    SmartWizardControlToReturn = JsonConvert.DeserializeObject<SmartWizardCheckbox>(smartWizardControlJObject.ToString());
                    break;
                case "RADIOBUTTON":
                    SmartWizardControlToReturn = JsonConvert.DeserializeObject<SmartWizardRadioButton>(smartWizardControlJObject.ToString());
                    break;
                case "PROPERTYMAPPER":
                    SmartWizardControlToReturn = JsonConvert.DeserializeObject<SmartWizardPropertyMapper>(smartWizardControlJObject.ToString());
                    break;
                case "ASSETCONTROL":
                    SmartWizardControlToReturn = JsonConvert.DeserializeObject<SmartWizardAssetControl>(smartWizardControlJObject.ToString());
                    break;
                case "SAVESMARTFIELDCONTROL":
                    SmartWizardControlToReturn = JsonConvert.DeserializeObject<SmartWizardSaveSmartfieldControl>(smartWizardControlJObject.ToString());
                    break;
                case "FILTERCONTROL":
                    SmartWizardControlToReturn = JsonConvert.DeserializeObject<SmartWizardFilterControl>(smartWizardControlJObject.ToString());
                    break;
                case "LISTOPTIONSCONTROL":
                    SmartWizardControlToReturn = JsonConvert.DeserializeObject<SmartWizardListOptionsControl>(smartWizardControlJObject.ToString());
                    break;
                case "ACCORDION":
                    SmartWizardControlToReturn = JsonConvert.DeserializeObject<SmartWizardAccordion>(smartWizardControlJObject.ToString());
                    break;
                case "HYPERLINK":
                    SmartWizardControlToReturn = JsonConvert.DeserializeObject<SmartWizardHyperlink>(smartWizardControlJObject.ToString());
                    break;
                // Unknown types still deserialize, but as the base control, so subtype-only
                // properties are not read.
                default:
                    SmartWizardControlToReturn = JsonConvert.DeserializeObject<SmartWizardControl>(smartWizardControlJObject.ToString());
                    break;
            }

            // An empty or absent enabled string makes the control enabled by default; a non-empty
            // string leaves enabledValue as it was deserialized.
            if (String.IsNullOrEmpty(SmartWizardControlToReturn.enabled))
                SmartWizardControlToReturn.enabledValue = true;

            if (String.IsNullOrEmpty(SmartWizardControlToReturn.visible))
                SmartWizardControlToReturn.visibleValue = true;

            return SmartWizardControlToReturn;
        }

        public override bool CanConvert(Type objectType)
        {
            // Compares simple type names ignoring case rather than the types themselves, so only a
            // type named SmartWizardControl matches here, and a subtype such as SmartWizardTextBox
            // does not.
            if (objectType.UnderlyingSystemType.Name.Equals(SmartWizardControl.GetType().UnderlyingSystemType.Name, System.StringComparison.OrdinalIgnoreCase))
            {
                IsSmartWizardControl = true;
                IsSmartWizardDefinition = false;

                return true;
            }
            else if (objectType.UnderlyingSystemType.Name.Equals(SmartWizardDefinition.GetType().UnderlyingSystemType.Name, System.StringComparison.OrdinalIgnoreCase))
            {
                IsSmartWizardControl = false;
                IsSmartWizardDefinition = true;

                return true;
            }

            return false;
        }

        public override bool CanWrite
        {
            get
            {
                // True only when the last CanConvert call matched a definition type.
                return IsSmartWizardDefinition;
            }
        }
        public override bool CanRead
        {
            get
            {
                // True only when the last CanConvert call matched the control type.
                return IsSmartWizardControl;
            }
        }
    }
}
