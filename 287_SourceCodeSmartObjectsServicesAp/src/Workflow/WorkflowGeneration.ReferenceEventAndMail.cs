/*
 * Builds workflow-designer model objects for generated processes: a reference event that points at
 * a SmartObject method, recipient expressions for an email event, and a list of smart fields made
 * from mail text that contains placeholders. AddReferenceEvent fills three layers of one event
 * template in turn: the wizard page rows, the saved UI values and the configuration control
 * values. It then appends the event to the activity. It reads instance state that must already
 * hold entries for the SmartObject and method: _modelProcess.configuration.itemReferences,
 * _smoErds and _itemReferences. ReplaceMailPlaceHolders walks the text from left to right. It
 * appends plain text itself and hands bold blocks and other placeholder tokens to AddHTMLStyling
 * and AddContextField.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Email;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls;
using SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions;

namespace SourceCode.SmartObjects.Services.AppWizard.Workflow
{
    public partial class WorkflowGeneration
    {
        /// <summary>
        /// Builds one reference event from the event's SmartObject details. List methods
        /// (IsListMethod) show extra rows, fill property lists and set list options. Single-item
        /// methods use only the first input mapping, so inputMappings must not be empty.
        /// </summary>
        private void AddReferenceEvent(Activity WorkingActivity, ProcessDefinitions.Event Event)
        {
            // IsListMethod is passed to the factory, so the list and single-item templates can
            // differ; every fixed row and control index below assumes the template's layout.
            SmartWizardEvent NewEvent = ModelFactory.CreateEvent<SmartWizardEvent>(ModelFactory.ModelEventObjects.ReferenceEvent, Event.SmODetails.IsListMethod);
            SmartObject WorkingSmO = GetSmartObject(Guid.Parse(Event.SmODetails.GUID));
            // First throws if no method with this name exists on the SmartObject; the item
            // reference lookup below behaves the same way.
            SmartMethodBase WorkingSmOMethod = WorkingSmO.AllMethods.First(m => m.Name == Event.SmODetails.MethodName);

            NewEvent.systemName = Event.Name;
            NewEvent.title = Event.Name;
            // The id is one more than the current child count. For example, an activity holding 2
            // events gives 3, which matches the event's position once it is appended at the end.
            NewEvent.internalId = WorkingActivity.children.Count + 1;

            // The item reference must already be registered under the SmartObject name and method
            // name joined by an underscore, such as "Customer_Load" for a Customer object's Load
            // method.
            ItemReference WorkingItemReference = _modelProcess.configuration.itemReferences.First(i => i.systemName == WorkingSmO.Name + "_" + WorkingSmOMethod.Name);

            SmartWizardDefinition WD = NewEvent.wizardDefinition as SmartWizardDefinition;
            SmartWizardConfiguration NewEventConfiguration = NewEvent.configuration as SmartWizardConfiguration;
            // Rows are addressed by fixed position on the first wizard page. Inserting or removing
            // a row in the template shifts every index used below.
            SmartWizardPage NewEventWizardP1 = WD.pages[0];
            SmartWizardRow NewEventWizardP1Row = NewEventWizardP1.rows[0];
            NewEventWizardP1Row.controls[0].text = WorkingSmO.Metadata.DisplayName;
            NewEventWizardP1Row = NewEventWizardP1.rows[2];
            NewEventWizardP1Row.controls[0].text = WorkingSmOMethod.Metadata.DisplayName;
            SmartWizardComboBox P1R3cB1 = NewEventWizardP1Row.controls[0] as SmartWizardComboBox;
            // Marks the template combo item whose key equals the method name as selected; it
            // throws if the template has no such item.
            P1R3cB1.items.First(i => i.key == WorkingSmOMethod.Name).isSelected = true;

            // Type text
            P1R3cB1.text = WorkingSmOMethod.Metadata.DisplayName;

            // Rows 3, 4 and 5 are made visible only for list methods; single-item events leave
            // them as the template has them.
            if (Event.SmODetails.IsListMethod)
            {
                NewEventWizardP1Row = NewEventWizardP1.rows[3];
                NewEventWizardP1Row.controls[0].visibleValue = true;
            }

            ListControlItem CBB1I1;
            if (Event.SmODetails.IsListMethod)
            {
                NewEventWizardP1Row = NewEventWizardP1.rows[4];
                P1R3cB1 = NewEventWizardP1Row.controls[0] as SmartWizardComboBox;
                // The combo is rebuilt from the SmartObject's unique properties only. Ids run 1,
                // 2, … in property order, and the first one added is the selected item.
                P1R3cB1.items.Clear();
                foreach (SmartProperty Property in WorkingSmO.Properties)
                {
                    if (Property.IsUnique)
                    {
                        ListControlItem NewComboBoxItem = new ListControlItem();
                        NewComboBoxItem.key = Property.Name;
                        NewComboBoxItem.title = Property.Metadata.DisplayName;
                        NewComboBoxItem.internalId = P1R3cB1.items.Count + 1;
                        CBB1I1 = NewComboBoxItem;
                        if (P1R3cB1.items.Count == 0)
                        {
                            CBB1I1.isSelected = true;
                        }
                        P1R3cB1.items.Add(CBB1I1);
                    }
                }
                NewEventWizardP1Row.controls[0].visibleValue = true;
                // Uses the first rebuilt item as the shown text, so this expects at least one
                // unique property.
                NewEventWizardP1Row.controls[0].text = P1R3cB1.items[0].title;
            }

            if (Event.SmODetails.IsListMethod)
            {
                NewEventWizardP1Row = NewEventWizardP1.rows[5];
                NewEventWizardP1Row.controls[0].visibleValue = true;
            }
            NewEventWizardP1Row = NewEventWizardP1.rows[6];
            SmartWizardFilterControl P1R7FC1 = NewEventWizardP1Row.controls[0] as SmartWizardFilterControl;
            // The filter control is emptied first. For a list method it then offers every
            // property, and the icon class is built from the lowercased type name. A type printing
            // as "Text" gives "icon-set-datatypes ic-text".
            P1R7FC1.properties.Clear();
            if (Event.SmODetails.IsListMethod)
            {
                foreach (SmartProperty Property in WorkingSmO.Properties)
                {
                    ListControlItem NewFilterControlItem = new ListControlItem();
                    NewFilterControlItem.key = Property.Name;
                    NewFilterControlItem.title = Property.Metadata.DisplayName;
                    NewFilterControlItem.internalId = P1R7FC1.properties.Count + 1;
                    NewFilterControlItem.icon = "icon-set-datatypes ic-" + Property.Type.ToString().ToLower();
                    CBB1I1 = NewFilterControlItem;
                    CBB1I1.metaData.type = Property.Type.ToString();
                    P1R7FC1.properties.Add(CBB1I1);
                }
                P1R7FC1.visibleValue = true;
            }
            else
            {
                // For a single-item method the filter offers only the first input mapping's
                // property. Its type is looked up by name on the SmartObject, so that name must
                // exist there.
                ListControlItem NewFilterControlItem = new ListControlItem();
                NewFilterControlItem.key = Event.SmODetails.inputMappings[0].SmOPropertyName;
                NewFilterControlItem.title = Event.SmODetails.inputMappings[0].SmOPropertyName;
                NewFilterControlItem.internalId = P1R7FC1.properties.Count + 1;
                NewFilterControlItem.icon = "icon-set-datatypes ic-" + WorkingSmO.Properties[Event.SmODetails.inputMappings[0].SmOPropertyName].Type.ToString().ToLower();
                CBB1I1 = NewFilterControlItem;
                CBB1I1.metaData.type = WorkingSmO.Properties[Event.SmODetails.inputMappings[0].SmOPropertyName].Type.ToString();
                P1R7FC1.properties.Add(CBB1I1);
            }

            // Row 10 shows the item reference title and row 11 is visible only for list methods.
            // Row 12's kdSelectedMethodType control is set to "list", matching the configuration
            // value set further down.
            NewEventWizardP1Row = NewEventWizardP1.rows[10];
            NewEventWizardP1Row.controls[0].text = WorkingItemReference.title;
            NewEventWizardP1Row = NewEventWizardP1.rows[11];
            NewEventWizardP1Row.controls[0].visibleValue = Event.SmODetails.IsListMethod;
            if (Event.SmODetails.IsListMethod)
            {
                NewEventWizardP1Row = NewEventWizardP1.rows[12];
                NewEventWizardP1Row.controls.First(c => c.name == "kdSelectedMethodType").text = "list";
            }

            SmartWizardUI NewEventUI = NewEvent.ui as SmartWizardUI;
            UIValueCollection N2C1Control;

            N2C1Control = NewEventUI.savedUIValues["spSmartObject"];
            N2C1Control.values["selectedItem"].smartFields.Clear();
            int categoryID = GetSmartObjectCategoryID(WorkingSmO);
            // Builds the selectedItem JSON by string concatenation. The key is the SmartObject's
            // stored ERD from _smoErds, with the quotes around the first
            // externalReferenceDefinitions "internalId" key backslash-escaped. The display name
            // and category id are inserted as they are.
            string spSelectedItemReference = "{\"key\":\"" + _smoErds[WorkingSmO.Name].Replace("externalReferenceDefinitions[{\"internalId\"", "externalReferenceDefinitions[{\\\"internalId\\\"") + "\",\"internalId\":2,\"title\":\"" + WorkingSmO.Metadata.DisplayName + "\",\"spriteClass\":\"icon icon-size16 icon-set-steps ic-smartobjectevent\",\"defaultLoadMethod\":\"Load\",\"parentCategoryId\":" + categoryID + "}";
            N2C1Control.values["selectedItem"].smartFields.Add(ModelFactory.CreateObject<TextField>(ModelFactory.ModelObjects.Text, spSelectedItemReference));
            N2C1Control = NewEventUI.savedUIValues["ccReference"];
            N2C1Control.values["originalTitle"].smartFields.Clear();
            N2C1Control.values["originalTitle"].smartFields.Add(ModelFactory.CreateObject<TextField>(ModelFactory.ModelObjects.Text, WorkingSmO.Metadata.DisplayName));

            SmartWizardConfiguration NewEventConfiguration1 = NewEvent.configuration as SmartWizardConfiguration;
            ClearFilterFields(NewEventConfiguration1);
            // Reuses the first smart field that the template holds under spSmartObject, and does
            // the same under cbbMethod. Their ids are overwritten with the SmartObject and method
            // ERDs, and their titles with display names.
            SmartWizardField NewEventConfiguration1CValuesSelectedObject = NewEventConfiguration1.controlValues["spSmartObject"].value.smartFields[0] as SmartWizardField;
            NewEventConfiguration1CValuesSelectedObject.id = GetSmartObjectERD(WorkingSmO, "", null);
            NewEventConfiguration1CValuesSelectedObject.title = WorkingSmO.Metadata.DisplayName;
            SmartWizardField NewEventConfiguration1CValuesSelectedMethod = NewEventConfiguration1.controlValues["cbbMethod"].value.smartFields[0] as SmartWizardField;
            NewEventConfiguration1CValuesSelectedMethod.id = GetSmartObjectMethodERD(WorkingSmO, Event.SmODetails.MethodName, null);
            NewEventConfiguration1CValuesSelectedMethod.title = WorkingSmOMethod.Metadata.DisplayName;

            // pmInputs is rebuilt with one row per input mapping, keyed by the SmartObject
            // property name. Each row's token reference is the ERD of the method's input field.
            // List methods title each input with the property display name, and single-item
            // methods with the input value's Name.
            NewEventConfiguration1.controlValues["pmInputs"].values.Clear();
            PropertyMapperRowValueCollection PropertyMapperRowValue;
            if (Event.SmODetails.IsListMethod)
            {
                foreach (InputMapping Parameter in Event.SmODetails.inputMappings)
                {
                    PropertyMapperRowValue = new PropertyMapperRowValueCollection();

                    PropertyMapperRowValue.tokenReference = GetSmartObjectMethodFieldERD(WorkingSmO, Event.SmODetails.MethodName, Parameter.SmOPropertyName, ExternalReferenceFieldType.Input);
                    ConfiguredSmartField InputField = this.CreateInputSmartField(Parameter.InputValue);
                    // Place here after setting the ERD/token
                    InputField.customTitle = WorkingSmO.Properties[Parameter.SmOPropertyName].Metadata.DisplayName; 
                    PropertyMapperRowValue.value.smartFields.Add(InputField);
                    NewEventConfiguration1.controlValues["pmInputs"].values.Add(Parameter.SmOPropertyName, PropertyMapperRowValue);
                }
            }
            else
            {
                PropertyMapperRowValue = new PropertyMapperRowValueCollection();
                PropertyMapperRowValue.tokenReference = GetSmartObjectMethodFieldERD(WorkingSmO, Event.SmODetails.MethodName, Event.SmODetails.inputMappings[0].SmOPropertyName, ExternalReferenceFieldType.Input);
                ConfiguredSmartField InputField = this.CreateInputSmartField(Event.SmODetails.inputMappings[0].InputValue);
                // Place here after setting the ERD/token
                InputField.customTitle =  Event.SmODetails.inputMappings[0].InputValue.Name;
                PropertyMapperRowValue.value.smartFields.Add(InputField);
                NewEventConfiguration1.controlValues["pmInputs"].values.Add(Event.SmODetails.inputMappings[0].SmOPropertyName, PropertyMapperRowValue);
            }
            NewEventConfiguration1.controlValues["pmInputs"].value = null; // This is required to avoid the 'Unable to cast object of type 'SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard.PropertyMapperRowValueCollection' when method does not have input params'

            // ccReference holds the same item reference title that row 10 displays.
            NewEventConfiguration1.controlValues["ccReference"].value.smartFields.Clear();
            NewEventConfiguration1.controlValues["ccReference"].value.smartFields.Add(ModelFactory.CreateObject<TextField>(ModelFactory.ModelObjects.Text, WorkingItemReference.title));
            if (Event.SmODetails.IsListMethod)
            {
                ((TextField)NewEventConfiguration1.controlValues["kdSelectedMethodType"].value.smartFields[0]).text = "list";
            }
            // List options are filter "all", ordered ascending by the SmartObject's first
            // property. Any loOptions entry already in the template is removed first so that Add
            // does not meet an existing key.
            if (Event.SmODetails.IsListMethod)
            {
                ControlValueCollection LOOptions = new ControlValueCollection();
                SmartObjectListOptions CustomSOLO = new SmartObjectListOptions();
                CustomSOLO.filterOption = "all";
                CustomSOLO.orderedByProperty = WorkingSmO.Properties[0].Name;
                CustomSOLO.direction = "ascending";
                LOOptions.listOptions = CustomSOLO;
                if (NewEventConfiguration1.controlValues.Contains("loOptions"))
                {
                    NewEventConfiguration1.controlValues.Remove("loOptions");
                }
                NewEventConfiguration1.controlValues.Add("loOptions", LOOptions);
            }
            // cbbMethodProperties is cleared and given one field, so its internalId is 1. The
            // field's id is the input-field ERD for the SmartObject's first property on this
            // method.
            if (Event.SmODetails.IsListMethod)
            {
                NewEventConfiguration1.controlValues["cbbMethodProperties"].value.smartFields.Clear();
                SmartWizardField NewSWF = new SmartWizardField();
                NewSWF.internalId = NewEventConfiguration1.controlValues["cbbMethodProperties"].value.smartFields.Count + 1;
                NewSWF.id = GetSmartObjectMethodFieldERD(WorkingSmO, WorkingSmOMethod.Name, WorkingSmO.Properties[0].Name, ExternalReferenceFieldType.Input);
                NewSWF.title = WorkingSmO.Properties[0].Metadata.DisplayName;
                NewEventConfiguration1.controlValues["cbbMethodProperties"].value.smartFields.Add(NewSWF);
            }
            // The event's item references are replaced with the single object held in
            // _itemReferences under the same system name, so the event and the process share that
            // instance.
            NewEventConfiguration1.controlValues["ccReference_ItemReferenceSystemName"].value.smartFields.Clear();
            NewEventConfiguration1.controlValues["ccReference_ItemReferenceSystemName"].value.smartFields.Add(ModelFactory.CreateObject<TextField>(ModelFactory.ModelObjects.Text, WorkingItemReference.systemName));
            NewEventConfiguration1.itemReferences.Clear();
            NewEventConfiguration1.itemReferences.Add(_itemReferences[WorkingItemReference.systemName]);

            // The event is appended only after all three layers are filled, which keeps its
            // internalId equal to its position.
            WorkingActivity.children.Add(NewEvent);
        }

        /// <summary>
        /// Appends exactly one non-dynamic expression with internalId 1 to MailConfig.to. Only the
        /// "Originator" type puts a field into it, a context field reading ProcessOriginatorEmail.
        /// An empty type, or any other type, still adds an expression with no fields.
        /// </summary>
        private void AddEmailRecipient(Recipient recipient, EmailConfiguration MailConfig)
        {
            // Base expression
            Expression NewExpression = ModelFactory.CreateObject<Expression>(ModelFactory.ModelObjects.Expression);
            NewExpression.internalId = 1;
            NewExpression.isDynamic = false;

            switch (recipient.Type)
            {
                case "":
                    break;
                case "Originator":
                    NewExpression.smartFields.Add(new WorkflowContextField { internalId = NewExpression.smartFields.Count + 1, fieldName = "ProcessOriginatorEmail", title = "Email", customTitle = "Originator" });
                    break;
                default:
                    break;
            }

            MailConfig.to.Add(NewExpression);
        }

        /// <summary>
        /// Each pass consumes one prefix of the text: plain text up to the next "[{", a
        /// "[{B}]…[{/B}]" block, or any other "[{…}]" token. For example, "Hi [{Name}]!" yields the
        /// TextField "Hi ", then a call to AddContextField("[{Name}]"), then the TextField "!".
        /// That last pass finds no "[{" and empties the text, which ends the loop.
        /// </summary>
        private void ReplaceMailPlaceHolders(string MessageText, VariantListCollection<ConfiguredSmartField> CollectionToAddTo, Process MainProcess)
        {
            // Each Environment.NewLine becomes a "[{BR}]" token, so line breaks go through the
            // placeholder branch rather than staying inside a TextField.
            MessageText = MessageText.Replace(System.Environment.NewLine, "[{BR}]");
            while (MessageText.Length > 0)
            {
                int PHPos;
                if (!MessageText.StartsWith("[{")) // Text
                {
                    PHPos = MessageText.IndexOf("[{");
                    TextField Value = ModelFactory.CreateObject<TextField>(ModelFactory.ModelObjects.Text);
                    // Ids continue from whatever the collection already holds, since they are
                    // based on its current count.
                    Value.internalId = CollectionToAddTo.Count + 1;
                    Value.text = PHPos == -1 ? MessageText : MessageText.Substring(0, PHPos);
                    CollectionToAddTo.Add(Value);
                }
                else if (MessageText.StartsWith("[{B}]")) // B
                {
                    // Adding 6, the length of "[{/B}]", keeps the closing tag inside the substring
                    // handed to AddHTMLStyling.
                    PHPos = MessageText.IndexOf("[{/B}]") + 6;
                    AddHTMLStyling(MessageText.Substring(0, PHPos), CollectionToAddTo, MainProcess);
                }
                else
                {
                    // Adding 2, the length of "}]", keeps the whole token, brackets included, for
                    // AddContextField.
                    PHPos = MessageText.IndexOf("}]") + 2;
                    AddContextField(MessageText.Substring(0, PHPos), CollectionToAddTo, MainProcess);
                }
                // PHPos can be -1 only from the text branch, meaning no later placeholder exists
                // and the rest of the text was used as its last TextField.
                if (PHPos == -1)
                {
                    MessageText = string.Empty;
                }
                else
                {
                    MessageText = MessageText.Substring(PHPos);
                }
            }
        }
    }
}
