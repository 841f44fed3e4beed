/*
 * Builds a forms client event for one workflow activity from the activity's designer XML and
 * attaches it to the new activity. When the activity has FormPluginData/FormSettings/Form, the
 * method loads the form definition through formsManager and resolves the target form state. It
 * then fills a load rule from the selected rule, handler and action ids, enable/disable overrides,
 * item reference and data bindings, and a submit rule from ActionSettings and DataFields, before
 * applying the notification email settings. The resolved state feeds both the load-rule event
 * match and the submit-action lookup, so state resolution must run first; the instance members
 * formsManager and ruleIds are reassigned along the way. Afterwards it calls CreateEventActions
 * and CreateOutcomes, marks the wizard ready and adds the event to the activity; activities that
 * instead name a form plugin event wizard assembly go to CreateDynamicClientEvents.
 */
using System;
using System.Xml;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Security.Principal;

using SourceCode.Configuration;

using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;

using SourceCode.Hosting.Client.BaseAPI;

using SourceCode.SmartObjects.Client;

using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Conditions;
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Design.Forms.FieldParts;
using SourceCode.Workflow.Design.Forms.Enums;
using SourceCode.Workflow.Design.Outcome;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Authoring.Forms;
using SourceCode.Workflow.Management;

using SourceCode.Framework;
using SourceCode.Framework.Design;

namespace SourceCode.WebDesigner.Authoring.Forms
{
    public partial class GenerateProcess
    {
        /// <summary>
        /// Works on the activity node of the designer XML and writes into newActivity and
        /// newProcess. xmlInputData and UserName are only passed on to CreateDynamicClientEvents in
        /// the fallback branch. Exceptions from GUID parsing, Enum.Parse or missing required child
        /// nodes are not caught here, so a malformed activity aborts the whole generation for that
        /// activity.
        /// </summary>
        private void CreateClientEvents(XmlDocument xmlProcess, XmlDocument xmlInputData, System.Xml.XmlNode activity, SourceCode.Workflow.Authoring.Activity newActivity, SourceCode.Workflow.Authoring.Process newProcess, string UserName)
        {
            // A configured form is what selects the static client event path. Without it, the
            // method falls through to the dynamic wizard check at the end, and with neither
            // setting nothing is added.
            if (activity.SelectSingleNode("FormPluginData/FormSettings/Form") != null)
            {
                #region "Client Event"

                //Create the client event item
                //--
                ClientEvent clientevent = new ClientEvent();
                // The item is taken from the new ClientEvent a few lines below. Every later
                // setting for load rule, submit rule, form part and notification is written onto
                // this one object.
                ClientEventItem clientEventItem = null;

                // Both wizard elements are read inside the impersonation block below and then used
                // outside it to build the wizard definitions.
                WizardElement elem = null;
                PropertyWizardElement propElem = null;
                // WindowsIdentity.Impersonate with IntPtr.Zero reverts to the process identity for
                // the duration of the using block, so the configuration lookups run under the
                // process account rather than any impersonated caller.
                using (WindowsImpersonationContext ctx = WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // The lookups use fixed configuration keys. Whatever element is stored under
                    // each key becomes the base of the event's wizard and property wizard
                    // definitions.
                    elem = ConfigurationManager.Wizards["Forms Client Event Wizard"];
                    propElem = ConfigurationManager.PropertyWizards["Forms Client Event Property Wizard"];
                }

                // The property wizard definition is attached to this wizard definition rather than
                // to the event directly, so the wizard definition must be assigned before the
                // property wizard is added to its collection.
                ClientEventWizardDefinition olDefinition = new ClientEventWizardDefinition(elem);
                clientevent.WizardDefinition = olDefinition;
                //--
                //Add property wizard element
                ClientEventPropertyWizardDefinition propDefinition = new ClientEventPropertyWizardDefinition(propElem);
                olDefinition.PropertyWizardDefinitions.Add(propDefinition);
                //--

                clientEventItem = clientevent.ClientEventItem;

                //Set the event name and description
                //--
                clientevent.Name = activity.Attributes["displayname"].Value;
                // The event name comes from the activity's displayname attribute, which must
                // exist, while the description is copied from the already created activity.
                clientevent.Description = newActivity.Description;
                //--


                //Set the matching form state
                //--
                SourceCode.Forms.Authoring.Eventing.State state = null;

                //If we are connected to the server - use that, else the server in the event item.
                if (formsManager.Connection == null)
                {
                    // Replacing formsManager here changes shared instance state, so later calls in
                    // this and other methods of the class use the new manager built on
                    // smartObjectServer.
                    formsManager = new FormsManager(smartObjectServer);

                }
                // The Form node text is reduced to a GUID string by GetFormGuid, and that string
                // must parse as a Guid. It is parsed here and again for the form part below.
                string sFormGuid = GetFormGuid(activity.SelectSingleNode("FormPluginData/FormSettings/Form").InnerText);
                // A null definition means the server knows no form with that id. The branch below
                // turns that into an exception whose message names the activity.
                string xmlFormXoml = formsManager.GetFormDefinition(new System.Guid(sFormGuid));

                Form form;
                if (xmlFormXoml != null)
                {
                    // Everything form-related after this point—states, views, rules and
                    // controls—is read from this parsed definition.
                    form = new Form(xmlFormXoml);
                }
                else
                {
                    // Throwing here stops the method before any part of the client event is built
                    // or attached to the activity.
                    throw new Exception(string.Format(Resources.FormDoesNotExistOnTask, newActivity.Name));
                }

                // The form part carries the form name, id, runtime URL, parameters and later the
                // state name. It is wrapped into the item's Form field only near the end, after
                // the state has been settled.
                FormPart formPart = new FormPart(FormsServerArtifact, form.Name, new System.Guid(sFormGuid));
                // A clone is assigned so the part gets its own runtime URL field object instead of
                // sharing the FormsField instance across activities.
                formPart.RuntimeUrl = FormsField.Clone<K2Field>();
                // Parameters are cleared first so only the ones listed in ParametersSettings end
                // up on the form part.
                formPart.FormParameters.Clear();

                // Each Parameter's Value text is run through _dynamicEvents.GetValue with the
                // current process and activity, so expressions in the designer become field parts.
                // The Name text is the parameter key.
                foreach (System.Xml.XmlNode node in activity.SelectNodes("FormPluginData/ParametersSettings/Parameters/Parameter"))
                {
                    //Add the form parameters
                    formPart.FormParameters.Add(node.SelectSingleNode("Name").InnerText, _dynamicEvents.GetValue(node.SelectSingleNode("Value").InnerText, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment));
                }

                // The map from a view instance id in the designer XML to the view id in the form
                // is used by the Controls and Fields data-binding loops. Lookups there throw for
                // ids missing from it.
                Dictionary<System.Guid, System.Guid> dicViewIDs = GetViewIds(form);

                // State resolution sets up to three things: clientEventItem.StateID,
                // formPart.StateName and the local state object. Only when state ends up non-null
                // does the load rule get matched against that state's events later.
                System.Xml.XmlNode stateNode = activity.SelectSingleNode("FormPluginData/FormSettings/State");
                if (stateNode != null)
                {
                    // With an id attribute, the checks go from id plus name, to id alone, to name
                    // alone. Every fallback still sets StateName from the Name node, so the form
                    // part always names some state whenever a State node exists.
                    if (stateNode.Attributes["id"] != null)
                    {
                        // ContainsState is given both the id and the Name text. When it returns
                        // false, only the name is kept, and StateID and state stay unset.
                        if (ContainsState(form.States, stateNode.Attributes["id"].Value, stateNode.SelectSingleNode("Name").InnerText))
                        {
                            // The id-only check decides whether StateID can be taken straight from
                            // the attribute value.
                            if (ContainsState(form.States, stateNode.Attributes["id"].Value, null))
                            {
                                //Now check if we have a name as well, if so, see what is it - if menu state, specify no state at all
                                clientEventItem.StateID = new System.Guid(stateNode.Attributes["id"].Value);
                                // StateName is set before the definition is checked, so a non-base
                                // state keeps its name, while a base state clears it below.
                                formPart.StateName = stateNode.SelectSingleNode("Name").InnerText;

                                // The state definition is fetched from the server by the id just
                                // stored. An empty or null result skips the base-state check and
                                // keeps the name.
                                string menuStateInfo = formsManager.GetStateDefinition(clientEventItem.StateID);

                                if (!string.IsNullOrEmpty(menuStateInfo))
                                {
                                    XmlDocument xmlMenuState = new XmlDocument();
                                    // LoadXml throws on a non-empty result that is not well-formed
                                    // XML, and nothing here catches it.
                                    xmlMenuState.LoadXml(menuStateInfo);

                                    // The XPath looks for a State element with the given ID nested
                                    // under a State with the same ID. XPath string comparison is
                                    // exact, so the attribute value is upper-cased before it is
                                    // inserted and only matches definitions that store upper-case
                                    // IDs.
                                    XmlNode xmlRootState =
                                        xmlMenuState.SelectSingleNode("States/State[@ID='" +
                                                                      stateNode.Attributes["id"].Value.ToUpper() +
                                                                      "']/States/State[@ID='" +
                                                                      stateNode.Attributes["id"].Value.ToUpper() +
                                                                      "']");
                                    // Only an IsBase attribute with the exact text "1" counts.
                                    // Anything else, or a missing attribute, leaves the state name
                                    // in place.
                                    if (xmlRootState != null && xmlRootState.Attributes["IsBase"] != null &&
                                        xmlRootState.Attributes["IsBase"].Value == "1")
                                    {
                                        // Clearing the name makes the form part carry no state,
                                        // while StateID set above is kept on the client event
                                        // item.
                                        formPart.StateName = null;
                                    }
                                }

                                // The state object is looked up by whatever StateName holds at
                                // this point, which is null when the base-state check cleared it.
                                state = form.States[formPart.StateName];
                            }
                            else if (ContainsState(form.States, null, stateNode.SelectSingleNode("Name").InnerText))
                            {
                                // In this branch the id did not match, but the name did, so
                                // StateID is taken from the form's own state with that name rather
                                // than from the attribute.
                                clientEventItem.StateID = form.States[stateNode.SelectSingleNode("Name").InnerText].Guid;
                                formPart.StateName = stateNode.SelectSingleNode("Name").InnerText;
                                // Setting state here enables the later event matching for the load
                                // rule and the submit-action search.
                                state = form.States[stateNode.SelectSingleNode("Name").InnerText];
                            }
                            else
                            {
                                //There isn't an existing ID but we do have a state, so use the name only.
                                formPart.StateName = stateNode.SelectSingleNode("Name").InnerText;
                            }
                        }
                        else
                        {
                            //There isn't an existing ID but we do have a state, so use the name only.
                            formPart.StateName = stateNode.SelectSingleNode("Name").InnerText;
                        }
                    }
                    else if (!ContainsState(form.States, null, stateNode.SelectSingleNode("Name").InnerText))
                    {
                        //There isn't an existing ID but we do have a state, so use the name only.
                        formPart.StateName = stateNode.SelectSingleNode("Name").InnerText;

                    }
                    else
                    {
                        // Without an id attribute but with a name the form knows, StateID comes
                        // from the form's state. The local state object is left null, so the later
                        // event matching and submit-action search use only StateID.
                        clientEventItem.StateID = form.States[stateNode.SelectSingleNode("Name").InnerText].Guid;
                        formPart.StateName = stateNode.SelectSingleNode("Name").InnerText;
                    }
                    //--
                }

                    // The load rule and its action start empty. The action is attached to the
                    // rule, and the rule to the item as LoadRule, only after the item reference
                    // and data-binding mappings have been added.
                    WorkflowRule workflowRule = new WorkflowRule();
                    WorkflowAction workflowAction = new WorkflowAction();

                    // The full name is joined with backslashes, e.g. project "P", process "Proc"
                    // and activity "Act" give "P\Proc\Act". It is compared case-insensitively with
                    // the ActivityFullName property of existing submit actions further down.
                    string activityFullName = newProcess.Project.Name + "\\" + newProcess.Name + "\\" + newActivity.Name;

                    // ruleIds is an instance member and is reused by the submit rule block later
                    // in this method. It maps a rule definition GUID from the designer to a rule
                    // id in the form.
                    ruleIds = GetRuleIds(form);

                    System.Xml.XmlNode ruleNode = activity.SelectSingleNode("FormPluginData/RuleSettings/SelectedRule/Rule");
                    // Without a selected rule, RuleID, handler and action ids and overrides stay
                    // at their defaults, but the mappings below are still added to the load
                    // action.
                    if (ruleNode != null)
                    {
                        //--
                        //Find the existing event handler by matching properties on the rule
                        //--

                        //Get the info on the rule being set
                        //--
                        string sName = ruleNode.SelectSingleNode("Name").InnerText;
                        // SourceID, SourceType, Type, InstanceGuid and SubFormGuid must all be
                        // present, and the three GUID nodes must parse, or the method throws. The
                        // values are the match keys used against the state's events below.
                        System.Guid sSourceID = new System.Guid(ruleNode.SelectSingleNode("SourceID").InnerText);
                        string sSourceType = ruleNode.SelectSingleNode("SourceType").InnerText;
                        string sType = ruleNode.SelectSingleNode("Type").InnerText;
                        System.Guid sInstanceGuid = new System.Guid(ruleNode.SelectSingleNode("InstanceGuid").InnerText);
                        System.Guid sSubFormGuid = new System.Guid(ruleNode.SelectSingleNode("SubFormGuid").InnerText);
                        // The definition GUID stays empty when neither a definitionGuid nor an id
                        // attribute is on the Rule node. In that case RuleID, SubformID and
                        // InstanceID are not set by the block below.
                        System.Guid sRuleDefinitionGuid = Guid.Empty;

                        // definitionGuid takes priority over id. Whichever attribute is used, the
                        // GUID is translated through ruleIds when it has an entry there and is
                        // used unchanged otherwise.
                        if (ruleNode.Attributes["definitionGuid"] != null)
                        {
                            sRuleDefinitionGuid = new System.Guid(ruleNode.Attributes["definitionGuid"].Value);

                            if (ruleIds.ContainsKey(sRuleDefinitionGuid))
                            {
                                // The mapped rule id from the form replaces the designer GUID.
                                // Subform and instance ids come from the Rule node either way.
                                workflowRule.RuleID = ruleIds[sRuleDefinitionGuid];
                                workflowRule.SubformID = sSubFormGuid;
                                workflowRule.InstanceID = sInstanceGuid; //required when dealing with controls on the form
                            }
                            else
                            {
                                // With no entry in ruleIds, the designer GUID itself becomes the
                                // rule id.
                                workflowRule.RuleID = sRuleDefinitionGuid;
                                workflowRule.SubformID = sSubFormGuid;
                                workflowRule.InstanceID = sInstanceGuid; //required when dealing with controls on the form
                            }
                        }
                        else if (ruleNode.Attributes["id"] != null)
                        {
                            // The id attribute is used only when definitionGuid is absent, with
                            // the same translation through ruleIds.
                            sRuleDefinitionGuid = new System.Guid(ruleNode.Attributes["id"].Value);

                            if (ruleIds.ContainsKey(sRuleDefinitionGuid))
                            {
                                workflowRule.RuleID = ruleIds[sRuleDefinitionGuid];
                                workflowRule.SubformID = sSubFormGuid;
                                workflowRule.InstanceID = sInstanceGuid; //required when dealing with controls on the form
                            }
                            else
                            {
                                workflowRule.RuleID = sRuleDefinitionGuid;
                                workflowRule.SubformID = sSubFormGuid;
                                workflowRule.InstanceID = sInstanceGuid; //required when dealing with controls on the form
                            }
                        }

                        //Now match up with rule to latch to event handle
                        if (state != null)
                        {
                            // The helper is only needed to get event friendly names. The using
                            // block disposes it once the search over the state's events finishes.
                            RuleHelper ruleHelper = new RuleHelper(smartObjectServer);
                            using (ruleHelper)
                            {
                                // The first event that matches on all keys overwrites the rule,
                                // instance and subform ids set above. If none matches, the values
                                // from the attribute branch stay.
                                foreach (SourceCode.Forms.Authoring.Eventing.Event targetEvent in state.Events)
                                {
                                    string friendlyName = ruleHelper.GetEventFriendlyName(targetEvent, false);

                                    // An event matches only when its EventType is Rule and also
                                    // equals the Type text, its friendly name equals Name ignoring
                                    // case, and its source GUID and type, instance GUID and
                                    // subform GUID all match. Enum.Parse ignores case and throws
                                    // on text that is not a member name.
                                    if (targetEvent.EventType == EventType.Rule &&
                                        string.Equals(friendlyName, sName, StringComparison.InvariantCultureIgnoreCase) &&
                                        targetEvent.SourceGuid == sSourceID && targetEvent.SourceType.Equals(Enum.Parse(typeof(EventSourceType), sSourceType, true)) &&
                                        targetEvent.EventType.Equals(Enum.Parse(typeof(EventType), sType, true)) &&
                                        targetEvent.InstanceGuid == sInstanceGuid && targetEvent.SubFormGuid == sSubFormGuid)
                                    {
                                        // The event's own definition GUID becomes the rule id,
                                        // taking precedence over any translation through ruleIds.
                                        workflowRule.RuleID = targetEvent.DefinitionGuid;
                                        workflowRule.InstanceID = targetEvent.InstanceGuid;
                                        workflowRule.SubformID = targetEvent.SubFormGuid;
                                        // Only the first matching event is used.
                                        break;

                                    }
                                }
                            }
                        }
                        //--

                        //Get the actions from the designer
                        //--
                        XmlNode handlerNode = activity.SelectSingleNode("FormPluginData/RuleSettings/HandlerGuid");
                        // HandlerGuid is read without a null check, so the node must exist
                        // whenever a rule is selected. Empty text leaves HandlerID at its default.
                        if (!string.IsNullOrEmpty(handlerNode.InnerText))
                        {
                            workflowAction.HandlerID = new Guid(handlerNode.InnerText);
                        }

                        // PreviousHandlerGuid, ConditionId, ActionId and WorkflowAllocate are
                        // optional. A missing node or empty text leaves the matching property
                        // untouched.
                        XmlNode previousHandlerNode = activity.SelectSingleNode("FormPluginData/RuleSettings/PreviousHandlerGuid");
                        if (previousHandlerNode != null)
                        {
                            if (!string.IsNullOrEmpty(previousHandlerNode.InnerText))
                            {
                                workflowAction.PreviousHandlerID = new Guid(previousHandlerNode.InnerText);
                            }
                        }

                        XmlNode previousActionNode = activity.SelectSingleNode("FormPluginData/RuleSettings/PreviousActionGuid");
                        // PreviousActionGuid is read without a null check, so this node is also
                        // required when a rule is selected. Any non-empty text must parse as a
                        // Guid.
                        if (previousActionNode.InnerText != "")
                        {
                            workflowAction.PrecedingActionID = new Guid(previousActionNode.InnerText);
                        }

                        XmlNode conditionIdNode = activity.SelectSingleNode("FormPluginData/RuleSettings/ConditionId");
                        if (conditionIdNode != null)
                        {
                            if (!string.IsNullOrEmpty(conditionIdNode.InnerText))
                            {
                                workflowAction.ConditionID = new Guid(conditionIdNode.InnerText);
                            }
                        }

                        XmlNode actionNode = activity.SelectSingleNode("FormPluginData/RuleSettings/ActionId");
                        if (actionNode != null)
                        {
                            if (!string.IsNullOrEmpty(actionNode.InnerText))
                            {
                                workflowAction.ActionID = new Guid(actionNode.InnerText);
                            }
                        }

                        XmlNode allocateNode = activity.SelectSingleNode("FormPluginData/RuleSettings/WorkflowAllocate");
                        if (allocateNode != null)
                        {
                            if (!string.IsNullOrEmpty(allocateNode.InnerText))
                            {
                                bool allocate;
                                // TryParse accepts "true" or "false" in any case. Other text
                                // leaves AllocateWorkflow at its existing value instead of
                                // throwing.
                                if (bool.TryParse(allocateNode.InnerText, out allocate))
                                {
                                    clientEventItem.AllocateWorkflow = allocate;
                                }
                            }
                        }

                        // Overrides are cleared so only the Disabled and Enabled entries read
                        // below end up on the load rule. Disabled entries are added before enabled
                        // ones.
                        workflowRule.EventingItemOverrides.Clear();

                        XmlNode ruleDisabledNode = activity.SelectSingleNode("FormPluginData/RuleSettings/Disabled");
                        if (ruleDisabledNode != null)
                        {
                            // Every child node of Disabled is taken, whatever its element name.
                            // Empty text becomes Guid.Empty and any other text must parse as a
                            // Guid.
                            foreach (XmlNode node in ruleDisabledNode)
                            {
                                EventingItem disabledEvent = new EventingItem();
                                if (node.InnerText != "")
                                {
                                    disabledEvent.ID = new System.Guid(node.InnerText);
                                }
                                else
                                {
                                    disabledEvent.ID = System.Guid.Empty;
                                }
                                // Each entry is added as a disabled override with IsEnabled false.
                                // Duplicate ids are added again and not merged.
                                disabledEvent.IsEnabled = false;
                                workflowRule.EventingItemOverrides.Add(disabledEvent);
                            }
                        }

                        XmlNode ruleEnabledNode = activity.SelectSingleNode("FormPluginData/RuleSettings/Enabled");
                        if (ruleEnabledNode != null)
                        {
                            // Enabled children are read the same way as Disabled ones and added
                            // after them with IsEnabled true, so an id in both lists produces two
                            // overrides.
                            foreach (XmlNode node in ruleEnabledNode)
                            {
                                EventingItem enabledEvent = new EventingItem();
                                if (node.InnerText != "")
                                {
                                    enabledEvent.ID = new System.Guid(node.InnerText);
                                }
                                else
                                {
                                    enabledEvent.ID = System.Guid.Empty;
                                }
                                enabledEvent.IsEnabled = true;
                                workflowRule.EventingItemOverrides.Add(enabledEvent);
                            }
                        }
                        //--
                    }
                    //--

                    //Now for the submit rule (not configurable in the workflow designer but rather in the OOTB client event designer)
                    //--
                    WorkflowRule submitWorkflowRule = new WorkflowRule();
                    // The submit rule keeps an empty RuleID unless a submit Rule node under
                    // ActionSettings supplies one later.
                    submitWorkflowRule.RuleID = System.Guid.Empty;

                    WorkflowAction submitWorkflowAction = new WorkflowAction();
                    // ActionSettings drives the workflow strip behaviour, the submit rule
                    // selection and the submit action id.
                    XmlNode actionSettings = activity.SelectSingleNode("FormPluginData/ActionSettings");
                    if (actionSettings != null)
                    {
                        if (actionSettings.SelectSingleNode("ActionType") != null)
                        {
                            // ActionType is lower-cased and compared with "workflowview" and
                            // "useexistingcontrol". Any other value, or a missing node, leaves the
                            // strip settings and the submit action ids unset.
                            switch (actionSettings.SelectSingleNode("ActionType").InnerText.ToLower())
                            {
                                case "workflowview":

                                    //Action Type
                                    string workflowStripLocation = actionSettings.SelectSingleNode("ViewAt").InnerText;
                                    // The ViewAt text is parsed case-insensitively into a
                                    // WorkflowStripPosition. Text that is not a member name throws
                                    // ArgumentException.
                                    clientEventItem.WorkflowStripLocation = (WorkflowStripPosition)Enum.Parse(typeof(WorkflowStripPosition), workflowStripLocation, true);

                                    // The lower-cased ActionCommand selects what happens after
                                    // submit. An unknown command sets none of the message, rule or
                                    // URL but still runs the submit-action setup below.
                                    switch (actionSettings.SelectSingleNode("ActionCommand").InnerText.ToLower())
                                    {
                                        case "showmessage":
                                            // The Value text is stored as one literal value part
                                            // and is not run through expression evaluation.
                                            clientEventItem.WorkflowMessage = new K2Field(new K2FieldPart[] { new ValueTypePart(actionSettings.SelectSingleNode("Value").InnerText) });
                                            break;
                                        case "callarule":
                                            // Value/Rule and its definitionGuid attribute must
                                            // exist. The GUID is used as-is and is not translated
                                            // through ruleIds.
                                            clientEventItem.WorkflowAfterSubmitID = new Guid(actionSettings.SelectSingleNode("Value/Rule").Attributes["definitionGuid"].Value);
                                            break;
                                        case "navigateto":
                                            string navigateUrlField = "";
                                            // Value text that contains "ExpressionField" is
                                            // treated as an expression whose template names the
                                            // target form id. Any other text is treated as either
                                            // designer XML or a plain URL in the else branch.
                                            if (actionSettings.SelectSingleNode("Value").InnerText.Contains("ExpressionField"))
                                            {
                                                if (!string.IsNullOrEmpty(actionSettings.SelectSingleNode("Value").InnerText))
                                                {
                                                    try
                                                    {

                                                        // The template is split on '~' and its fifth segment
                                                        // is split on '|'. The third piece of that becomes
                                                        // the id placed in the form URL.
                                                        string value = XElement.Parse(actionSettings.SelectSingleNode("Value").InnerText).Element("ExpressionField").Element("Template").Value.Split(new char[] { '~' })[4].Split(new char[] { '|' })[2];
                                                        navigateUrlField = FormsField.DesignTimeValue;
                                                        // A trailing slash on the design-time base decides
                                                        // the separator. A base "abc/" with id "X" gives
                                                        // "abc/Form.aspx?_id=X", and "abc" gives
                                                        // "abc/Form.aspx?_id=X" too.
                                                        if (navigateUrlField.Substring(navigateUrlField.Length - 1, 1) == "/")
                                                        {
                                                            navigateUrlField += "Form.aspx?_id={0}";
                                                        }
                                                        else
                                                        {
                                                            navigateUrlField += "/Form.aspx?_id={0}";
                                                        }
                                                        navigateUrlField = string.Format(navigateUrlField, value);
                                                    }
                                                    catch
                                                    {
                                                        // Any failure while parsing the XML, indexing the
                                                        // split pieces or taking the substring of an empty
                                                        // base falls back to an empty URL. The literal field
                                                        // below is still assigned.
                                                        navigateUrlField = "";
                                                    }
                                                }
                                                // The URL is stored as one literal value part, which
                                                // is empty when the template could not be read.
                                                clientEventItem.WorkflowNavigateUrl = new K2Field(new K2FieldPart[] { new ValueTypePart(navigateUrlField) });
                                            }
                                            else
                                            {
                                                //See if they have used dataField settings and if so they will be more in the format an ExpressionField would be
                                                //therefore try and load it into an xml element, if it fails then it is a string value
                                                XElement xmlValue = null;
                                                try
                                                {
                                                    // Well-formed XML is passed through GetValue so
                                                    // data-field references become field parts. Failure
                                                    // in either the parse or GetValue drops to the
                                                    // catch, which stores the raw text as a literal URL.
                                                    xmlValue = XElement.Parse(actionSettings.SelectSingleNode("Value").InnerText);
                                                    clientEventItem.WorkflowNavigateUrl = _dynamicEvents.GetValue(xmlValue.ToString(), newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                                                }
                                                catch
                                                {
                                                    navigateUrlField = actionSettings.SelectSingleNode("Value").InnerText;
                                                    clientEventItem.WorkflowNavigateUrl = new K2Field(new K2FieldPart[] { new ValueTypePart(navigateUrlField) });
                                                }
                                            }
                                            break;
                                    }
                                    // The submit action ids are reset for the workflow-view case.
                                    // ActionID gets a fresh GUID that the search below replaces
                                    // when an existing submit action for this activity is found.
                                    submitWorkflowAction.HandlerID = Guid.Empty;
                                    submitWorkflowAction.PrecedingActionID = Guid.Empty;
                                    submitWorkflowAction.FollowingActionID = Guid.Empty;
                                    submitWorkflowAction.ActionID = Guid.NewGuid();

                                    //Check if we have a workflow define action handler
                                    SourceCode.Forms.Authoring.Eventing.State formState = state;
                                    // Without a resolved state object, the form's state with the
                                    // stored StateID is used for the search.
                                    if (formState == null && clientEventItem != null)
                                    {
                                        formState = form.States[clientEventItem.StateID];
                                    }
                                    if (formState != null)
                                    {
                                        bool existingSubmitFound = false;
                                        foreach (SourceCode.Forms.Authoring.Eventing.Event formEvent in formState.Events)
                                        {
                                            // Only events whose source is a view or the form are
                                            // searched, and among them only those named
                                            // "WorkflowSubmit".
                                            if (formEvent.SourceType == EventSourceType.View || formEvent.SourceType == EventSourceType.Form)
                                            {
                                                //Only interested in look for the submit event
                                                if (formEvent.Name == "WorkflowSubmit")
                                                {
                                                    foreach (Handler actionHandler in formEvent.Handlers)
                                                    {
                                                        foreach (SourceCode.Forms.Authoring.Eventing.Action tmpAction in actionHandler.Actions)
                                                        {
                                                            // An existing action counts as this activity's
                                                            // submit action when it is a DotNetMethod action
                                                            // calling "ActionProcess" whose ActivityFullName
                                                            // property equals the full name built above,
                                                            // ignoring case. Its definition GUID then replaces
                                                            // the fresh ActionID.
                                                            if (tmpAction.ActionType == ActionType.DotNetMethod && tmpAction.Method == "ActionProcess" && tmpAction.Properties["ActivityFullName"].Equals(activityFullName, StringComparison.InvariantCultureIgnoreCase))
                                                            {
                                                                submitWorkflowAction.ActionID = tmpAction.DefinitionGuid;
                                                                existingSubmitFound = true;
                                                                break;
                                                            }
                                                        }
                                                        // The found flag is checked at the handler and at
                                                        // the event level, so the first match ends all three
                                                        // loops.
                                                        if (existingSubmitFound)
                                                        {
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            if (existingSubmitFound)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    break;
                                case "useexistingcontrol":

                                    // For an existing control, the Value text must be XML with
                                    // ExpressionField/Template. Parse or index failures are not
                                    // caught here.
                                    string userControlExpression = XElement.Parse(actionSettings.SelectSingleNode("Value").InnerText).Element("ExpressionField").Element("Template").Value;

                                    // The fifth '~' segment of the template is split on '|'. The
                                    // named pieces are taken from positions 0 and 2 through 6, so
                                    // at least seven pieces are needed.
                                    string[] userControlInfo = userControlExpression.Split(new char[] { '~' })[4].Split(new char[] { '|' });
                                    string controlType = userControlInfo[0];
                                    string viewName = userControlInfo[2];
                                    string viewGuid = userControlInfo[3];
                                    string sourceGuid = userControlInfo[4];
                                    string fieldGuid = userControlInfo[5];
                                    string dataFieldGuid = userControlInfo[6];

                                    // The control reference is built from the view name and GUID,
                                    // field GUID, source GUID and data field GUID. The three GUID
                                    // pieces must parse.
                                    clientEventItem.WorkflowActionsControl = new K2Field(new K2FieldPart[] { new ControlPart(viewName, new System.Guid(viewGuid), fieldGuid, new System.Guid(sourceGuid), new System.Guid(dataFieldGuid)) });

                                    break;
                            }
                        }
                    }

                    //Now create the data bindings info
                    XmlNode dataBindingsNode = activity.SelectSingleNode("FormPluginData/DataBindingsSettings/LoadForm");

                    // The LoadForm bindings node is read just above, but it is applied only after
                    // the item reference mapping, so the item reference mapping comes first in the
                    // load action's mapping list.
                    XmlNode itemRefNode = activity.SelectSingleNode("FormPluginData/FormSettings/ItemReference");
                    if (itemRefNode != null)
                    {
                        // The mapped attribute must exist and equal "true" ignoring case.
                        // Otherwise the item reference adds no mapping.
                        if (String.Compare(itemRefNode.Attributes["mapped"].Value, "true", StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            // Two readings of the same item reference text are used: the
                            // '|'-separated expression info for the target, and the item reference
                            // data array for parts of the source.
                            string sItemRef = GetExpressionInfo(itemRefNode.InnerText);
                            string[] arrOtherItemRef = GetItemReferenceData(itemRefNode.InnerText);

                            if (!string.IsNullOrEmpty(sItemRef))
                            {
                                string[] arrRef = sItemRef.Split(new char[] { '|' });
                                // A single piece, meaning no '|' in the expression info, adds no
                                // mapping. The indices used below go up to 6, so the info needs
                                // seven pieces in practice.
                                if (arrRef.Length > 1)
                                {
                                    //This is a an ItemReference, add it back in.
                                    //--
                                    WorkflowMapping mapping = new WorkflowMapping();
                                    // The source combines two entries of the item reference data,
                                    // with the fifth piece of its fifth entry's '|' split, and the
                                    // first and seventh pieces of the expression info.
                                    mapping.Source = new K2Field(new K2FieldPart[] { new FormsItemReferencePart(arrOtherItemRef[2], arrOtherItemRef[4].Split('|')[4], arrRef[0], arrRef[6]) });
                                    // The target points at a view source built from the expression
                                    // info pieces at indices 0 and 2 to 5. Three of them must
                                    // parse as GUIDs.
                                    mapping.Target = new K2Field(new K2FieldPart[] { new ViewSourcePart(arrRef[0], new System.Guid(arrRef[2]), arrRef[3], new System.Guid(arrRef[4]), new System.Guid(arrRef[5])) });
                                    workflowAction.Mappings.Add(mapping);
                                    //--
                                }
                            }
                        }
                    }

                    // Control, field and form-control bindings are all added to the load action,
                    // each with a process data field named by the third '~' segment of its
                    // template as the source.
                    if (dataBindingsNode != null)
                    {
                        //Now create the mappings
                        foreach (XmlNode node in dataBindingsNode.SelectNodes("Controls/Control"))
                        {
                            Mapping mapping = new Mapping();

                            //Map the controls
                            //--
                            string controlExpression = XElement.Parse(node.SelectSingleNode("Value").InnerText).Element("ExpressionField").Element("Template").Value;

                            // The SourceInstanceID text must be a Guid present in the view id map
                            // built from the form, or the lookup throws KeyNotFoundException.
                            Guid instanceID = dicViewIDs[new Guid(node.SelectSingleNode("SourceInstanceID").InnerText)];

                            WorkflowMapping propertyMapping = new WorkflowMapping();
                            // The target control keeps the designer's SourceInstanceID alongside
                            // the view id taken from the map, plus the view and control names and
                            // the SourceID GUID.
                            propertyMapping.Target = new K2Field(new K2FieldPart[] { new ControlPart(node.SelectSingleNode("View").InnerText, instanceID, node.SelectSingleNode("Name").InnerText, new System.Guid(node.SelectSingleNode("SourceID").InnerText), new System.Guid(node.SelectSingleNode("SourceInstanceID").InnerText)) });
                            // The third '~' segment of the template names the process data field.
                            // For example, a template "a~b~Total~..." maps data field "Total" onto
                            // the control.
                            propertyMapping.Source = new K2Field(new K2FieldPart[] { new DataFieldPart("Process", controlExpression.Split(new char[] { '~' })[2]) });

                            workflowAction.Mappings.Add(propertyMapping);
                            //--
                        }

                        foreach (XmlNode node in dataBindingsNode.SelectNodes("Fields/Field"))
                        {
                            Mapping mapping = new Mapping();

                            //Map the fields
                            //--
                            string fieldExpression = XElement.Parse(node.SelectSingleNode("Value").InnerText).Element("ExpressionField").Element("Template").Value;

                            // For field bindings the SourceInstanceID is looked up twice, in the
                            // view id map and in the form's controls, and both lookups must
                            // succeed.
                            Guid instanceID = dicViewIDs[new Guid(node.SelectSingleNode("SourceInstanceID").InnerText)];
                            string controlName = form.Controls[new Guid(node.SelectSingleNode("SourceInstanceID").InnerText)].Name;

                            WorkflowMapping propertyMapping = new WorkflowMapping();
                            // The target is a view field identified by the field name and
                            // SourceID, the control name from the form, the mapped view id and the
                            // designer instance id.
                            propertyMapping.Target = new K2Field(new K2FieldPart[] { new ViewFieldPart(node.SelectSingleNode("Name").InnerText, new System.Guid(node.SelectSingleNode("SourceID").InnerText), controlName, instanceID, new System.Guid(node.SelectSingleNode("SourceInstanceID").InnerText)) });
                            propertyMapping.Source = new K2Field(new K2FieldPart[] { new DataFieldPart("Process", fieldExpression.Split(new char[] { '~' })[2]) });

                            workflowAction.Mappings.Add(propertyMapping);
                            //--
                        }

                        // Form-level controls use the form's own name and GUID as the container,
                        // so no view id lookup is involved.
                        foreach (XmlNode node in dataBindingsNode.SelectNodes("FormControls/Control"))
                        {
                            Mapping mapping = new Mapping();

                            //Map the form
                            //--
                            string controlExpression = XElement.Parse(node.SelectSingleNode("Value").InnerText).Element("ExpressionField").Element("Template").Value;

                            WorkflowMapping propertyMapping = new WorkflowMapping();
                            propertyMapping.Target = new K2Field(new K2FieldPart[] { new ControlPart(form.Name, form.Guid, node.SelectSingleNode("Name").InnerText, new System.Guid(node.SelectSingleNode("SourceID").InnerText)) });
                            propertyMapping.Source = new K2Field(new K2FieldPart[] { new DataFieldPart("Process", controlExpression.Split(new char[] { '~' })[2]) });

                            workflowAction.Mappings.Add(propertyMapping);
                            //--
                        }
                        //--
                    }

                    //Set the properties
                    //--
                    workflowRule.Action = workflowAction;
                    // The load action and all mappings gathered above are attached here, so any
                    // mapping added after this line would still land on the same action object
                    // held by the rule.
                    clientEventItem.LoadRule = workflowRule;

                    // The submit rule is only read when ActionSettings exists, which also guards
                    // the direct ActionSettings reads inside the block below.
                    XmlNode submitRuleNode = actionSettings != null ? actionSettings.SelectSingleNode("RuleSettings/SelectedRule/Rule") : null;
                    if (submitRuleNode != null)
                    {
                        // The submit Rule node needs the same child nodes as the load rule.
                        // SourceType and Type are read but not used for any matching in this
                        // block.
                        string sName = submitRuleNode.SelectSingleNode("Name").InnerText;
                        Guid sSourceID = new System.Guid(submitRuleNode.SelectSingleNode("SourceID").InnerText);
                        string sSourceType = submitRuleNode.SelectSingleNode("SourceType").InnerText;
                        string sType = submitRuleNode.SelectSingleNode("Type").InnerText;
                        Guid sInstanceGuid = new System.Guid(submitRuleNode.SelectSingleNode("InstanceGuid").InnerText);
                        Guid sSubFormGuid = new System.Guid(submitRuleNode.SelectSingleNode("SubFormGuid").InnerText);

                        // Rule id resolution follows the load rule: definitionGuid before id,
                        // translated through the shared ruleIds map when it has an entry. There is
                        // no event match against the state here.
                        if (submitRuleNode.Attributes["definitionGuid"] != null)
                        {
                            Guid sRuleDefinitionGuid = new System.Guid(submitRuleNode.Attributes["definitionGuid"].Value);

                            if (ruleIds.ContainsKey(sRuleDefinitionGuid))
                            {
                                submitWorkflowRule.RuleID = ruleIds[sRuleDefinitionGuid];
                                submitWorkflowRule.InstanceID = sInstanceGuid;
                                submitWorkflowRule.SubformID = sSubFormGuid;
                            }
                            else
                            {
                                submitWorkflowRule.RuleID = sRuleDefinitionGuid;
                                submitWorkflowRule.InstanceID = sInstanceGuid;
                                submitWorkflowRule.SubformID = sSubFormGuid;
                            }
                        }
                        else if (submitRuleNode.Attributes["id"] != null)
                        {
                            Guid sRuleDefinitionGuid = new System.Guid(submitRuleNode.Attributes["id"].Value);

                            if (ruleIds.ContainsKey(sRuleDefinitionGuid))
                            {
                                submitWorkflowRule.RuleID = ruleIds[sRuleDefinitionGuid];
                                submitWorkflowRule.InstanceID = sInstanceGuid;
                                submitWorkflowRule.SubformID = sSubFormGuid;
                            }
                            else
                            {
                                submitWorkflowRule.RuleID = sRuleDefinitionGuid;
                                submitWorkflowRule.InstanceID = sInstanceGuid;
                                submitWorkflowRule.SubformID = sSubFormGuid;
                            }
                        }


                        //Get the actions from the designer
                        //--
                        XmlNode handlerNode = actionSettings.SelectSingleNode("RuleSettings/HandlerGuid");
                        // HandlerGuid and PreviousActionGuid under ActionSettings/RuleSettings are
                        // read without null checks, so both nodes must exist when a submit rule is
                        // selected.
                        if (!string.IsNullOrEmpty(handlerNode.InnerText))
                        {
                            submitWorkflowAction.HandlerID = new Guid(handlerNode.InnerText);
                        }

                        XmlNode previousActionNode = actionSettings.SelectSingleNode("RuleSettings/PreviousActionGuid");
                        if (!string.IsNullOrEmpty(previousActionNode.InnerText))
                        {
                            submitWorkflowAction.PrecedingActionID = new Guid(previousActionNode.InnerText);
                        }

                        // A non-empty ActionId overrides both the fresh GUID and any reused submit
                        // action id set in the workflow-view branch.
                        XmlNode actionNode = actionSettings.SelectSingleNode("RuleSettings/ActionId");
                        if (actionNode != null)
                        {
                            if (!string.IsNullOrEmpty(actionNode.InnerText))
                            {
                                submitWorkflowAction.ActionID = new Guid(actionNode.InnerText);
                            }
                        }
                        
                        // ConditionId and PreviousHandlerGuid are optional. A missing node or
                        // empty text keeps the existing value.
                        XmlNode conditionIdNode = actionSettings.SelectSingleNode("RuleSettings/ConditionId");
                        if (conditionIdNode != null)
                        {
                            if (!string.IsNullOrEmpty(conditionIdNode.InnerText))
                            {
                                submitWorkflowAction.ConditionID = new Guid(conditionIdNode.InnerText);
                            }
                        }

                        XmlNode previousHandlerNode = actionSettings.SelectSingleNode("RuleSettings/PreviousHandlerGuid");
                        if (previousHandlerNode != null)
                        {
                            if (!string.IsNullOrEmpty(previousHandlerNode.InnerText))
                            {
                                submitWorkflowAction.PreviousHandlerID = new Guid(previousHandlerNode.InnerText);
                            }
                        }
                        
                        // Overrides are cleared before refilling. Unlike the load rule, only child
                        // elements named Id under Disabled and Enabled are read here.
                        submitWorkflowRule.EventingItemOverrides.Clear();

                        // Empty Id text becomes Guid.Empty; any other text must parse as a Guid.
                        // Disabled overrides are added before enabled ones.
                        foreach (XmlNode node in actionSettings.SelectNodes("RuleSettings/Disabled/Id"))
                        {
                            EventingItem disabledEvent = new EventingItem();
                            if (node.InnerText != "")
                            {
                                disabledEvent.ID = new System.Guid(node.InnerText);
                            }
                            else
                            {
                                disabledEvent.ID = System.Guid.Empty;
                            }
                            disabledEvent.IsEnabled = false;
                            submitWorkflowRule.EventingItemOverrides.Add(disabledEvent);
                        }

                        foreach (XmlNode node in actionSettings.SelectNodes("RuleSettings/Enabled/Id"))
                        {
                            EventingItem enabledEvent = new EventingItem();
                            if (node.InnerText != "")
                            {
                                enabledEvent.ID = new System.Guid(node.InnerText);
                            }
                            else
                            {
                                enabledEvent.ID = System.Guid.Empty;
                            }
                            enabledEvent.IsEnabled = true;
                            submitWorkflowRule.EventingItemOverrides.Add(enabledEvent);
                        }
                        //--
                    }



                    //Set the mappings for the handler
                    //--
                    submitWorkflowAction.Mappings.Clear();

                    //Handle the data bindings - Only support for lookup right now
                    //--
                    XmlNode bindingsNode = activity.SelectSingleNode("FormPluginData/DataBindingsSettings");

                    // DataFields children become submit mappings that write into process data
                    // fields. Each child's Name picks the target field and its Value picks the
                    // source.
                    if (submitWorkflowAction != null && bindingsNode != null)
                    {
                        XmlNode dataFieldNode = bindingsNode.SelectSingleNode("DataFields");
                        if (dataFieldNode != null)
                        {
                            // Every child node of DataFields is processed, and each must have Name
                            // and Value children.
                            foreach (XmlNode node in dataFieldNode.ChildNodes)
                            {
                                WorkflowMapping propertyMapping = new WorkflowMapping();
                                propertyMapping.Target = new K2Field(new K2FieldPart[] { new DataFieldPart("Process", node.SelectSingleNode("Name").InnerText) });

                                K2Field kField = new K2Field();

                                string value = node.SelectSingleNode("Value").InnerText;
                                // A value starting with "<" is parsed as XML whose root children
                                // are read in order as parts of one field. Any other value becomes
                                // a single literal part, or one empty part when the value is
                                // empty.
                                if (!string.IsNullOrEmpty(value) && value.StartsWith("<"))
                                {
                                    // XDocument.Parse is outside the per-element try, so malformed
                                    // XML here throws out of the method.
                                    XDocument xml = XDocument.Parse(value);
                                    foreach (XElement xmlField in xml.Root.Elements())
                                    {
                                        //Expression Field
                                        string type, expression, expressionType, expressionGuid, expressionValue, expressionControlInstanceGuid, expressionViewInstanceGuid;
                                        // The try covers one child element at a time. A failure
                                        // adds an empty value part and moves on to the next
                                        // element.
                                        try
                                        {
                                            switch (xmlField.Name.ToString().ToLowerInvariant())
                                            {
                                                case "expressionfield":
                                                    // The fifth '~' segment of the template is split on
                                                    // '|'. Pieces 0 and 2 through 7 are read, so fewer
                                                    // than eight pieces lands in the catch.
                                                    string[] expressionParts = xmlField.Element("Template").Value.Split('~')[4].Split('|');

                                                    type = expressionParts[0];
                                                    expressionType = expressionParts[2];
                                                    expressionGuid = expressionParts[3];
                                                    expressionValue = expressionParts[4];
                                                    expressionControlInstanceGuid = expressionParts[5];
                                                    expressionViewInstanceGuid = expressionParts[6];
                                                    expression = expressionParts[7];

                                                    // Type names other than control, viewfield and param
                                                    // add no part, and the element contributes nothing
                                                    // to the field.
                                                    switch (type.ToLower())
                                                    {
                                                        case "control":
                                                            // An empty third piece marks a form control. The
                                                            // last piece is then used as the container GUID and
                                                            // no view instance id is given.
                                                            if (string.IsNullOrEmpty(expressionGuid))
                                                            {
                                                                //If there is not data field then it is a form control
                                                                kField.Parts.Add(new ControlPart(expressionType, new Guid(expression), expressionControlInstanceGuid, new Guid(expressionValue)));
                                                            }
                                                            else
                                                            {
                                                                kField.Parts.Add(new ControlPart(expressionType, new Guid(expressionGuid), expressionControlInstanceGuid, new Guid(expressionValue), new Guid(expressionViewInstanceGuid)));
                                                            }
                                                            break;

                                                        case "viewfield":
                                                            // The view field part reuses the same pieces in
                                                            // another order: the control instance piece as the
                                                            // field name and the type piece as the view name.
                                                            kField.Parts.Add(new ViewFieldPart(expressionControlInstanceGuid, new Guid(expressionValue), expressionType, new Guid(expressionGuid), new Guid(expressionViewInstanceGuid)));
                                                            break;

                                                        case "param":
                                                            // Only the control instance piece is used, as the
                                                            // form parameter name.
                                                            kField.Parts.Add(new FormParameterPart(expressionControlInstanceGuid));
                                                            break;
                                                    }
                                                    break;

                                                case "text":
                                                    // Text elements add their content as a literal part,
                                                    // so mixed text and expressions keep their order in
                                                    // the field.
                                                    kField.Parts.Add(new ValueTypePart(xmlField.Value));
                                                    break;
                                            }
                                        }
                                        catch
                                        {
                                            // The empty part stands in for the element that
                                            // failed, so the field still has one part per parsed
                                            // expression element.
                                            kField.Parts.Add(new ValueTypePart(""));
                                        }
                                    }
                                    // The assembled field is attached even when no element added a
                                    // part.
                                    propertyMapping.Source = kField;
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        kField.Parts.Add(new ValueTypePart(value));
                                    }
                                    else
                                    {
                                        // An empty value still gets one empty literal part, so
                                        // every mapping has a non-null source.
                                        kField.Parts.Add(new ValueTypePart(""));
                                    }
                                    propertyMapping.Source = kField;
                                }
                                // Each DataFields child adds exactly one mapping to the submit
                                // action.
                                submitWorkflowAction.Mappings.Add(propertyMapping);
                            }
                        }
                    }
                    //--

                    clientEventItem.Form = new K2Field(new K2FieldPart[] { formPart });
                    // The form part, with its final state name, is wrapped into the item's Form
                    // field first. The modified date then comes from GetModifiedDate for this
                    // activity, and the serial number parameter is set to the fixed name
                    // "SerialNo".
                    clientEventItem.ModifiedDate = GetModifiedDate(xmlProcess, activity);
                    clientEventItem.SerialNumberParameter = "SerialNo";

                    //Set the submit as the 
                    submitWorkflowRule.Action = submitWorkflowAction;
                    // The submit action is attached to the submit rule just before this line, so
                    // the rule always carries an action even when no ActionSettings were
                    // configured.
                    clientEventItem.SubmitRule = submitWorkflowRule;

                #endregion

                //Notification event
                //--

                if (activity.SelectSingleNode("Notification") != null)
                {
                    // Only the text "true", in any case, turns notification on. A missing node or
                    // any other text turns it off.
                    if (activity.SelectSingleNode("Notification").InnerText.ToLower() == "true")
                    {
                        //--Setup notification
                        //--
                        clientEventItem.Notification = true;
                        // Custom email settings are applied only when ClientEmail/Email exists.
                        // Without it, notification stays on with the item's existing message
                        // settings.
                        XmlNode clientEmailNode = activity.SelectSingleNode("ClientEmail/Email");
                        if (clientEmailNode != null)
                        {
                            // An empty Subject falls back to the activity display name followed by
                            // the notification resource text. A non-empty Subject is evaluated
                            // with GetValue.
                            if (string.IsNullOrEmpty(clientEmailNode.SelectSingleNode("Subject").InnerText))
                            {
                                clientEventItem.NotificationMessage.Subject = new K2Field(new K2FieldPart[] { new ValueTypePart(activity.Attributes["displayname"].Value + " " + Resources.Notification) });
                            }
                            else
                            {
                                clientEventItem.NotificationMessage.Subject = _dynamicEvents.GetValue(clientEmailNode.SelectSingleNode("Subject").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                            }

                            // The sendAsHtml attribute must exist, and "true" in any case selects
                            // the HTML path.
                            if (clientEmailNode.Attributes["sendAsHtml"].Value.ToLower() == "true")
                            {
                                // The template flag is only set when the Message/Expression
                                // element has MailTemplate equal to "true" in any case. The
                                // Message/Expression element itself must exist for this check.
                                if (clientEmailNode.SelectSingleNode("Message/Expression").Attributes["MailTemplate"] != null && clientEmailNode.SelectSingleNode("Message/Expression").Attributes["MailTemplate"].Value.ToLower() == "true")
                                {
                                    clientEventItem.NotificationMessage.IsHTMLTemplate = true;
                                }
                                clientEventItem.NotificationMessage.HTMLEmail = true;
                                // The HTML path calls GetValue with the flag true, which the
                                // plain-text path below passes as false.
                                K2Field emailBody = _dynamicEvents.GetValue(clientEmailNode.SelectSingleNode("Message").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, true, _CurrentEnvironment);
                                // The HTML body's parts are copied into the existing Body field
                                // after clearing it, while the plain-text path replaces the Body
                                // field object.
                                clientEventItem.NotificationMessage.Body.Parts.Clear();

                                for (int idx = 0; idx < emailBody.Parts.Count; idx++)
                                {
                                    clientEventItem.NotificationMessage.Body.Parts.Add(emailBody.Parts[idx]);
                                }
                            }
                            else
                            {
                                clientEventItem.NotificationMessage.HTMLEmail = false;
                                // The plain-text body replaces the whole Body field with the
                                // evaluated message.
                                clientEventItem.NotificationMessage.Body = _dynamicEvents.GetValue(clientEmailNode.SelectSingleNode("Message").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                            }


                            // The custom notification flag is set only on this path, where an
                            // email node was supplied.
                            clientEventItem.UseCustomNotification = true;

                            // Cc, Bcc and Attachments are each evaluated only when their node
                            // exists and has non-empty text. Otherwise the item's existing value
                            // stays.
                            if (clientEmailNode.SelectSingleNode("Cc") != null && !string.IsNullOrEmpty(clientEmailNode.SelectSingleNode("Cc").InnerText))
                            {
                                clientEventItem.NotificationMessage.Cc = _dynamicEvents.GetValue(clientEmailNode.SelectSingleNode("Cc").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                            }
                            if (clientEmailNode.SelectSingleNode("Bcc") != null && !string.IsNullOrEmpty(clientEmailNode.SelectSingleNode("Bcc").InnerText))
                            {
                                clientEventItem.NotificationMessage.Bcc = _dynamicEvents.GetValue(clientEmailNode.SelectSingleNode("Bcc").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                            }
                            if (clientEmailNode.SelectSingleNode("Attachments") != null && !string.IsNullOrEmpty(clientEmailNode.SelectSingleNode("Attachments").InnerText))
                            {
                                clientEventItem.NotificationMessage.Attachments = _dynamicEvents.GetValue(clientEmailNode.SelectSingleNode("Attachments").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                            }
                        }
                        //--
                    }
                    else
                    {
                        // Notification is turned off explicitly in both the non-true and the
                        // missing-node cases.
                        clientEventItem.Notification = false;
                    }
                }
                else
                {
                    clientEventItem.Notification = false;
                }
                //--

                //Create the workflow actions
                //--
                CreateEventActions(activity, clientevent, newProcess);
                //--

                //Create the activity oucomes
                //--
                using (WindowsImpersonationContext ctx = WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // CreateEventActions runs just before this block. Outcomes are then created
                    // under the process identity, using the same impersonation revert as the
                    // configuration lookups.
                    CreateOutcomes(newActivity, activity, xmlProcess, newProcess);
                }
                //--

                //Allow the event to be saved
                //--
                clientevent.WizardDefinition.Status = WizardStatus.ReadyToFinish;
                //--

                //Add the event to the activity
                //--
                using (WindowsImpersonationContext ctx = WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // The wizard status is set to ReadyToFinish just before this block. The event
                    // is added, its succeeding rule is synced, and the runtime activity fields are
                    // added, all under the process identity and only after every setting above is
                    // in place.
                    newActivity.Events.Add(clientevent);
                    SourceCode.Workflow.Design.Outcome.Common.SyncActivityAndEventSucceedingRule(clientevent);

                    // Both arguments are passed by reference, so AddRuntimeActivityFields can
                    // replace the caller's activity node and activity object.
                    AddRuntimeActivityFields(ref activity, ref newActivity);
                }

                //--
            }
            else if (activity.SelectSingleNode("Plugin/FormPlugin/EventWizard/Assembly") != null)
            {
                // All parameters are handed on unchanged, and this path is taken only when no form
                // is configured.
                CreateDynamicClientEvents(xmlProcess, xmlInputData, activity, newActivity, newProcess, UserName);
            }
        }
    }
}
