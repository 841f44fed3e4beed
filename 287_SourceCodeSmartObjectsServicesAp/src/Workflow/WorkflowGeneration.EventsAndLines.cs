/*
 * Builds parts of a workflow model from an application process definition. AddSmartObjectEvent
 * looks up a SmartObject and one of its methods, writes them into a wizard event's page template
 * and configuration, and then appends the event to an activity. AddLines first links the first
 * model node to every activity whose parent is named Start, then links each activity to every
 * activity that lists it as a parent. The _modelProcess and _processConfig fields are shared state
 * and must be set before these methods run; lines also need the matching nodes to exist already in
 * _modelProcess.
 */
using System;
using System.Linq;
using APWizard = SourceCode.SmartObjects.Services.AppWizard;

namespace SourceCode.SmartObjects.Services.AppWizard.Workflow
{
    public partial class WorkflowGeneration
    {
        /// <summary>
        /// Target model: AddStartLines reads its nodes and appends to its links, so its nodes must
        /// be added before any lines are.
        /// </summary>
        SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.K2Process _modelProcess;
        /// <summary>
        /// Supplies ApprovalConfig, whose "DeleteFormGUID" entry is read when a PDF event maps its
        /// URL property.
        /// </summary>
        ProcessConfig _processConfig;

        #region Event management

        /// <summary>
        /// Fills a wizard event from Event.SmODetails and appends it to WorkingActivity; First
        /// throws if the SmartObject has no method with the requested name.
        /// </summary>
        private void AddSmartObjectEvent(SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity WorkingActivity, ProcessDefinitions.Event Event) 
        {
            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard.SmartWizardEvent _smartWizardEvent = ModelFactory.CreateEvent<WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard.SmartWizardEvent>(ModelFactory.ModelEventObjects.SmartObjectEvent);

            SourceCode.SmartObjects.Client.SmartObject _so = GetSmartObject(Guid.Parse(Event.SmODetails.GUID));
            SourceCode.SmartObjects.Client.SmartMethodBase _method = _so.AllMethods.First(m => m.Name == Event.SmODetails.MethodName);

            _smartWizardEvent.systemName = Event.Name;
            _smartWizardEvent.title = Event.Name;
            // One more than the current child count, so an activity with 2 children gives the new
            // event id 3.
            _smartWizardEvent.internalId = WorkingActivity.children.Count + 1;
            WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.SmartWizardDefinition _wizardDefinition = _smartWizardEvent.wizardDefinition as WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.SmartWizardDefinition;
            _wizardDefinition.smartObjectName = _so.Name;
            _wizardDefinition.smartObjectDisplayName = _so.Metadata.DisplayName;
            _wizardDefinition.smartObjectDescription = _so.Metadata.Description;
            _wizardDefinition.id = 9003;

            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard.SmartWizardConfiguration _config = _smartWizardEvent.configuration as WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard.SmartWizardConfiguration;
            // Rows 0, 2, 11 and 12 are fixed positions in the template page, so a different
            // template layout would write to the wrong controls or go out of range.
            var _page = _wizardDefinition.pages[0];

            _page.rows[0].controls[0].text = _so.Metadata.DisplayName;

            WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.SmartWizardRow _row = _page.rows[2];
            _row.controls[0].text = _method.Metadata.DisplayName;
            WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls.SmartWizardComboBox _cbb = _row.controls[0] as WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls.SmartWizardComboBox;
            // Lists every method of the SmartObject in the combo box and selects the one the event
            // uses.
            foreach (var o in _so.AllMethods)
            {
                // The id is read before the item is added, so items are numbered 1, 2, 3 in method
                // order.
                _cbb.items.Add(
                    new WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls.ListControlItem() { 
                        key = o.Name, 
                        title = o.Metadata.DisplayName ,
                        internalId = _cbb.items.Count + 1
                    }
                );
                if (o.Name == _method.Name) _cbb.items[_cbb.items.Count - 1].isSelected = true;
            }
            _cbb.text = _method.Metadata.DisplayName;

            // The list-method row is shown only for list methods, and only then is the hidden
            // method type set to "list".
            _page.rows[11].controls[0].visibleValue = Event.SmODetails.IsListMethod;
            if (Event.SmODetails.IsListMethod) _page.rows[12].controls.First(c => c.name == "kdSelectedMethodType").text = "list";

            // The first smart field of spSmartObject and of cbbMethods receives the external
            // reference id and display title of the chosen object and method.
            WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.SmartWizardField _foundSO = _config.controlValues["spSmartObject"].value.smartFields[0] as WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.SmartWizardField;
            _foundSO.id = GetSmartObjectERD(_so, "", null);
            _foundSO.title = _so.Metadata.DisplayName;
            WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.SmartWizardField _foundMethod = _config.controlValues["cbbMethods"].value.smartFields[0] as WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.SmartWizardField;
            _foundMethod.id = GetSmartObjectMethodERD(_so, Event.SmODetails.MethodName, null);
            _foundMethod.title = _method.Metadata.DisplayName;

            // Starts from an empty pmInputs collection and adds one row per input mapping, keyed
            // by the SmartObject property name.
            _config.controlValues["pmInputs"].values.Clear();
            foreach (ProcessDefinitions.InputMapping input in Event.SmODetails.inputMappings)
            {
                WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard.PropertyMapperRowValueCollection _pmCollection = new WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard.PropertyMapperRowValueCollection();
                // The row is bound to the method's input field for this property.
                _pmCollection.tokenReference = GetSmartObjectMethodFieldERD(_so, _method.Name, input.SmOPropertyName, ExternalReferenceFieldType.Input);

                // For the PDF SmartObject's URL input, the row gets a link to the delete form
                // taken from the approval config instead of a plain input value.
                if (Event.SmODetails.GUID == Constants.PDFSmartObjectGUID && input.InputValue.Type == Constants.PDFSmartObjectURLProperty)
                {
                    CreateLinkToDeleteForm(_pmCollection.value.smartFields, _processConfig.ApprovalConfig["DeleteFormGUID"]);
                }
                else
                {
                    WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.ConfiguredSmartField _newSmartField = CreateInputSmartField(input.InputValue);
                    // The input is titled with the SmartObject property's display name.
                    _newSmartField.customTitle = _so.Properties[input.SmOPropertyName].Metadata.DisplayName;
                    _pmCollection.value.smartFields.Add(_newSmartField);
                }
                _config.controlValues["pmInputs"].values.Add(input.SmOPropertyName, _pmCollection);
            }
            // After the rows are added, the single value is cleared, so pmInputs is held only in
            // its values collection.
            _config.controlValues["pmInputs"].value = null;

            WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.TextField _textField = _config.controlValues["kdMethodType"].value.smartFields[0] as WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.TextField;
            // Stores the method type as text, for example the enum name of a list method.
            _textField.text = _method.Type.ToString();

            // The event is added only after it has been fully configured.
            WorkingActivity.children.Add(_smartWizardEvent);
        }
        #endregion

        #region Controlling methods

        /// <summary>
        /// Adds start lines first, then one line from each activity to each child, where the child
        /// is found by parent name; each parent is matched against every activity.
        /// </summary>
        private void AddLines(APWizard.ProcessDefinitions.Process WorkingProcess)
        {
            //First line management

            AddStartLines(WorkingProcess);

            //ALL Activities lines
            foreach (APWizard.ProcessDefinitions.Activity activity in WorkingProcess.activities)
            {
                foreach (SourceCode.SmartObjects.Services.AppWizard.ProcessDefinitions.Activity _childact in WorkingProcess.activities.Where(a => a.parents.Any(p => p.Name == activity.Name)).ToList()) { AddLine(activity, _childact, WorkingProcess); }
            }
        }
        private void AddStartLines(APWizard.ProcessDefinitions.Process WorkingProcess)
        {
            // Spaces are removed before comparing, so a parent named "Sta rt" also counts as
            // Start.
            foreach (APWizard.ProcessDefinitions.Activity activity in WorkingProcess.activities.Where(a => a.parents.Any(p => p.Name.Replace(" ", "") == "Start")).ToList())
            {
                WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Line newLine = ModelFactory.CreateObject<WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Line>(ModelFactory.ModelObjects.Line);
                newLine.systemName = "StartTo" + activity.SystemName;
                // Numbers links one past the current link count, so the first link added gets id
                // 1.
                newLine.internalId = _modelProcess.links.Count + 1;
                // The line always starts at the first model node.
                newLine.fromInternalId = _modelProcess.nodes[0].internalId;
                // First throws if no model node has the activity's system name.
                var _foundAct = _modelProcess.nodes.First(n => n.systemName == activity.SystemName);
                newLine.toInternalId = _foundAct.internalId;
                // Leaves the source's bottom port and enters the target's top port;
                // SetIncomingLinkReference below registers the line on top port 1, so these ids
                // must agree.
                newLine.ui.fromPortId = "bottomPorts_1";
                newLine.ui.toPortId = "topPorts_1";
                newLine.ui.template = "DefaultLine";
                _modelProcess.links.Add(newLine);
                SetIncomingLinkReference(_foundAct, "top", 1, newLine.internalId);
            }
        }
        #endregion
    }
}
