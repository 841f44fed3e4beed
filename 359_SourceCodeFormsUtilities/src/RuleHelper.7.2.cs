/*
 * Converts the action elements of a rule's XML into Action objects on an event handler, as part of
 * the RuleHelper partial class. Each action element is matched by name to a definition in
 * ruleDefinition. That definition's parts decide which values are read from the element's Parts
 * and passed to SetProperty. The action is then reconciled with any action of the same ID in
 * existingActions. Last, a switch on the action name fills in the remaining details: mappings,
 * methods, design templates, object lookups through InfoProvider, or a nested handler built
 * through AddHandlerAction.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities.Resources;
using SourceCode.Framework;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.Forms.Utilities
{
	public partial class RuleHelper : IDisposable
	{
		/// <summary>
		/// Appends one Action to handler.Actions for each node in ruleActionsNode, in document
		/// order. The existing* dictionaries may be null. When they are given, actions whose IDs
		/// match take their inheritance and instance settings from them, and all three are passed
		/// on to AddHandlerAction for nested handlers. Context is the scope the rule was written in
		/// ("Form", "View" or "Control"). It selects between currentView, currentForm and
		/// InfoProvider lookups when object IDs are resolved.
		/// </summary>
		private void CreateActionsFromRuleXML(XmlNode ruleNode, Event ev, string context, View currentView, Form currentForm, Handler handler, XmlNodeList ruleActionsNode, Dictionary<Guid, Action> existingActions, Dictionary<Guid, Condition> existingConditions, Dictionary<Guid, Handler> existingHandlersCollection)
		{
			// The locals below are declared inside the loop, so the id, name and objectName found
			// for one action never carry over to the next.
			for (int i = 0; i < ruleActionsNode.Count; i++)
			{
				Guid id = Guid.Empty;
				// Set only when a ViewControl part is read. The list-population and items-state
				// cases later use it as the control key. With no ViewControl part it stays
				// Guid.Empty for the lookup.
				Guid referencedId = Guid.Empty;
				string name = null;
				string objectName = null;
				string comment = null;
				Guid definitionID = Guid.Empty;
				Guid actionId = Guid.Empty;
				XmlNode actionNode = ruleActionsNode[i];
				// An ID attribute that is present but not a GUID makes the Guid constructor throw
				// a FormatException. When the attribute is missing, a fresh GUID is generated, so
				// that action can never match an entry in existingActions.
				if (actionNode.Attributes["ID"] != null)
				{
					actionId = new Guid(actionNode.Attributes["ID"].Value);
				}
				else
				{
					actionId = Guid.NewGuid();
				}
				// The Name attribute is required; dereferencing it when it is absent throws. It
				// keys both the definition lookup and the final switch.
				string actionName = actionNode.Attributes["Name"].Value;
				// The name is encoded through XmlHelper.XPathParameterEncode before it is put into
				// the predicate, so quotes in a name do not break the XPath. No match gives null,
				// which is only tolerated for "HandlerAction" because that action skips the
				// definition block.
				XmlNode actionDefinition = ruleDefinition.SelectSingleNode("SourceCode.Forms/RuleDefinitions/Actions/Action[@Name=" + XmlHelper.XPathParameterEncode(actionName) + "]");
				Action action = new Action(actionId);
				// The action joins the handler before any of its properties are set. An exception
				// further down therefore leaves it in handler.Actions, only partly filled.
				handler.Actions.Add(action);
				// Takes the first Item carrying a SubFormID attribute anywhere under the action's
				// parts. An empty attribute leaves SubFormGuid as Guid.Empty, which marks the
				// action as not targeting a sub-form.
				XmlAttribute subFormIdAtt = actionNode.SelectSingleNode("Parts/Part/Data/Item[@SubFormID]")?.Attributes["SubFormID"];
				if (subFormIdAtt != null && !string.IsNullOrEmpty(subFormIdAtt.Value))
				{
					action.SubFormGuid = new Guid(subFormIdAtt.Value);
				}
				// For a sub-form action the instance comes from the Form part's item. Otherwise it
				// comes from the first part that has an item InstanceID.
				string instanceID = ((action.SubFormGuid != Guid.Empty) ? actionNode.SelectSingleNode("Parts/Part[@Name='Form']/Data/Item/InstanceID")?.InnerText : actionNode.SelectSingleNode("Parts/Part/Data/Item/InstanceID")?.InnerText);
				// Fallback for sub-form actions whose Form part has no instance: the instance
				// comes from a View part, but only in a Parts group that contains no Form part.
				// Example: Parts holding only a View part with an InstanceID gives that value
				// here.
				if (string.IsNullOrEmpty(instanceID) && action.SubFormGuid != Guid.Empty)
				{
					instanceID = actionNode.SelectSingleNode("Parts[not(Part[@Name='Form'])]/Part[@Name='View']/Data/Item/InstanceID")?.InnerText;
				}
				if (!string.IsNullOrEmpty(instanceID))
				{
					action.InstanceGuid = new Guid(instanceID);
				}
				// When a Parts group does hold a Form part, the View part beside it gives the
				// instance inside the sub-form. So a Form/View pair fills InstanceGuid from Form
				// and SubFormInstanceGuid from View.
				if (action.SubFormGuid != Guid.Empty)
				{
					string subFormInstanceID = actionNode.SelectSingleNode("Parts[Part[@Name='Form']]/Part[@Name='View']/Data/Item/InstanceID")?.InnerText;
					if (!string.IsNullOrEmpty(subFormInstanceID))
					{
						action.SubFormInstanceGuid = new Guid(subFormInstanceID);
					}
				}
				// A missing DefinitionID gets a fresh GUID, just as a missing ID does. It is
				// assigned only after UpdateActionCollectionsFromMappingsXml has run.
				if (actionNode.Attributes["DefinitionID"] != null)
				{
					definitionID = new Guid(actionNode.Attributes["DefinitionID"].Value);
				}
				else
				{
					definitionID = Guid.NewGuid();
				}
				// Runs once the instance and sub-form GUIDs are on the action and before the
				// definition-driven parts are read.
				UpdateActionCollectionsFromMappingsXml(actionNode, action);
				action.DefinitionGuid = definitionID;
				// Enabled defaults to true when absent. A present value must be "true" or "false"
				// (case-insensitive), or bool.Parse throws.
				action.IsEnabled = ((actionNode.Attributes["Enabled"] != null) ? bool.Parse(actionNode.Attributes["Enabled"].Value) : true);
				// An action counts as a reference when IsCurrentHandler is explicitly false. When
				// the attribute is absent it is treated as not a reference. Example:
				// IsCurrentHandler="False" gives IsReference true.
				action.IsReference = ((actionNode.Attributes["IsCurrentHandler"] != null) ? (!bool.Parse(actionNode.Attributes["IsCurrentHandler"].Value)) : false);
				// The element's own Context attribute, when present, overrides the method's
				// context, but only for the stored Location property. The final switch still
				// branches on the context parameter.
				string location = ((actionNode.Attributes["Context"] != null) ? actionNode.Attributes["Context"].Value : context);
				action.Properties.Set("Location", location);
				// HandlerAction has no definition entry to read, so its type and parts are skipped
				// here. Its type is set in the final switch instead.
				if (!(actionName == "HandlerAction"))
				{
					// The definition's Type attribute is parsed case-insensitively into
					// ActionType. A value that is missing or unknown makes Enum.Parse throw.
					action.ActionType = (ActionType)Enum.Parse(typeof(ActionType), actionDefinition.Attributes["Type"]?.Value, true);
					// The definition lists which parts this action kind has, and each listed part
					// is read from the action node. Most branches assume the part and its Value
					// and Display children exist, and throw if they are missing.
					foreach (XmlNode actionPartNode in actionDefinition.SelectNodes("Parts/Part"))
					{
						string actionPart = actionPartNode.Attributes["Name"].Value;
						switch (actionPart)
						{
						case "ExecutionType":
						{
							string executionType = actionNode.SelectSingleNode("Parts/Part[@Name='ExecutionType']/Value").InnerText;
							action.ExecutionType = (ActionExecutionType)Enum.Parse(typeof(ActionExecutionType), executionType, true);
							break;
						}
						// Most branches pass three texts to SetProperty: the part's Value as the
						// stored value, the item Name (which may be null) as the name, and Display
						// as the display text.
						case "Form":
						{
							XmlNode formNode = actionNode.SelectSingleNode("Parts/Part[@Name='Form']");
							SetProperty(action, "FormID", formNode.SelectSingleNode("Value").InnerText, formNode.SelectSingleNode("Data/Item/Name")?.InnerText, formNode.SelectSingleNode("Display").InnerText);
							break;
						}
						case "View":
						{
							XmlNode viewNode = actionNode.SelectSingleNode("Parts/Part[@Name='View']");
							string viewID = viewNode.SelectSingleNode("Value").InnerText;
							// The Guid is built only to check the value: a View value that is not
							// a GUID throws a FormatException here, before anything is stored.
							new Guid(viewID);
							// This objectName is also the starting value for the shared objectName
							// local. The later object-resolution branches overwrite it.
							objectName = viewNode.SelectSingleNode("Data/Item/Name")?.InnerText;
							// When the item has no Name, the Display text stands in for both the
							// name and the display text passed to SetProperty.
							if (string.IsNullOrEmpty(objectName))
							{
								objectName = viewNode.SelectSingleNode("Display").InnerText;
							}
							SetProperty(action, "ViewID", viewID, objectName, objectName);
							break;
						}
						case "Object":
						{
							XmlNode objectNode = actionNode.SelectSingleNode("Parts/Part[@Name='Object']");
							SetProperty(action, "ObjectID", objectNode.SelectSingleNode("Value").InnerText, objectNode.SelectSingleNode("Data/Item/Name")?.InnerText, objectNode.SelectSingleNode("Display").InnerText);
							break;
						}
						// The method parts pass Value twice, so the method's name and its stored
						// value are the same string. All four method kinds write the same "Method"
						// property.
						case "FormMethod":
						{
							XmlNode formMethodNode = actionNode.SelectSingleNode("Parts/Part[@Name='FormMethod']");
							SetProperty(action, "Method", formMethodNode.SelectSingleNode("Value").InnerText, formMethodNode.SelectSingleNode("Value").InnerText, formMethodNode.SelectSingleNode("Display").InnerText);
							break;
						}
						case "ObjectMethod":
						{
							XmlNode objectMethodNode = actionNode.SelectSingleNode("Parts/Part[@Name='ObjectMethod']");
							SetProperty(action, "Method", objectMethodNode.SelectSingleNode("Value").InnerText, objectMethodNode.SelectSingleNode("Value").InnerText, objectMethodNode.SelectSingleNode("Display").InnerText);
							break;
						}
						case "ViewMethod":
						{
							XmlNode viewMethodNode = actionNode.SelectSingleNode("Parts/Part[@Name='ViewMethod']");
							SetProperty(action, "Method", viewMethodNode.SelectSingleNode("Value").InnerText, viewMethodNode.SelectSingleNode("Value").InnerText, viewMethodNode.SelectSingleNode("Display").InnerText);
							break;
						}
						case "ControlMethod":
						{
							XmlNode controlMethodNode = actionNode.SelectSingleNode("Parts/Part[@Name='ControlMethod']");
							SetProperty(action, "Method", controlMethodNode.SelectSingleNode("Value").InnerText, controlMethodNode.SelectSingleNode("Value").InnerText, controlMethodNode.SelectSingleNode("Display").InnerText);
							break;
						}
						case "FormControl":
						{
							XmlNode formControlNode = actionNode.SelectSingleNode("Parts/Part[@Name='FormControl']");
							SetProperty(action, "ControlID", formControlNode.SelectSingleNode("Value").InnerText, formControlNode.SelectSingleNode("Data/Item/Name")?.InnerText, formControlNode.SelectSingleNode("Display").InnerText);
							break;
						}
						case "ViewControl":
						{
							XmlNode viewControlNode = actionNode.SelectSingleNode("Parts/Part[@Name='ViewControl']");
							string viewControlID = viewControlNode.SelectSingleNode("Value").InnerText;
							// Keeps the view control's GUID so that the items-state and
							// list-population cases below can find the control in a view.
							referencedId = new Guid(viewControlID);
							SetProperty(action, "ControlID", viewControlID, viewControlNode.SelectSingleNode("Data/Item/Name")?.InnerText, viewControlNode.SelectSingleNode("Display").InnerText);
							break;
						}
						// Unlike the other parts, Control is checked for a missing or empty Value.
						// Rather than store an empty ID, it throws an ArgumentException built from
						// the ErrorRulePartMissing resource text.
						case "Control":
						{
							XmlNode controlNode = actionNode.SelectSingleNode("Parts/Part[@Name='Control']");
							string controlID = string.Empty;
							XmlNode controlValueNode = controlNode.SelectSingleNode("Value");
							if (controlValueNode != null && !string.IsNullOrEmpty(controlValueNode.InnerText))
							{
								controlID = controlValueNode.InnerText;
							}
							if (!string.IsNullOrEmpty(controlID))
							{
								SetProperty(action, "ControlID", controlID, controlNode.SelectSingleNode("Data/Item/Name")?.InnerText, controlNode.SelectSingleNode("Display").InnerText);
								break;
							}
							throw new ArgumentException(string.Format(Resources.RuleHelper.ErrorRulePartMissing, "Control"));
						}
						case "Panel":
						{
							XmlNode panelNode = actionNode.SelectSingleNode("Parts/Part[@Name='Panel']");
							SetProperty(action, "PanelID", panelNode.SelectSingleNode("Value").InnerText, panelNode.SelectSingleNode("Data/Item/Name")?.InnerText, panelNode.SelectSingleNode("Display").InnerText);
							break;
						}
						// A missing AreaItem node is skipped without error. When present, the same
						// ID, name and display are stored both as ControlID and as InstanceGuid.
						case "AreaItem":
						{
							XmlNode areaItemNode = actionNode.SelectSingleNode("Parts/Part[@Name='AreaItem']");
							if (areaItemNode != null)
							{
								string areaItemId = areaItemNode.SelectSingleNode("Value").InnerText;
								string areaItemName = areaItemNode.SelectSingleNode("Data/Item/Name")?.InnerText;
								string display = areaItemNode.SelectSingleNode("Display").InnerText;
								new Guid(areaItemId);
								SetProperty(action, "ControlID", areaItemId, areaItemName, display);
								SetProperty(action, "InstanceGuid", areaItemId, areaItemName, display);
							}
							break;
						}
						case "ItemStates":
						{
							string itemState = actionNode.SelectSingleNode("Parts/Part[@Name='ItemStates']/Value").InnerText;
							action.ItemState = (ActionItemState)Enum.Parse(typeof(ActionItemState), itemState, true);
							break;
						}
						case "HeadingValueInput":
						{
							string headingValue = actionNode.SelectSingleNode("Parts/Part[@Name='HeadingValueInput']/Value").InnerText;
							action.Properties.Set("Heading", headingValue);
							break;
						}
						// For ShowConfirmation the Value text is itself an XML fragment. Its
						// Message/Value gives the text and its Message/Checked gives the literal
						// flag, and a Checked value that is not a boolean throws. For every other
						// action the raw text is the message.
						case "MessageValueInput":
						{
							string messageValue = actionNode.SelectSingleNode("Parts/Part[@Name='MessageValueInput']/Value").InnerText;
							if (actionName == "ShowConfirmation")
							{
								XmlDocument valueDoc = XmlHelper.CreateXmlDocument(messageValue);
								action.Properties.Set("Message", valueDoc.SelectSingleNode("/Message/Value").InnerText);
								action.Properties.Set("MessageIsLiteral", bool.Parse(valueDoc.SelectSingleNode("/Message/Checked").InnerText));
							}
							else
							{
								action.Properties.Set("Message", messageValue);
							}
							break;
						}
						// The rule part stores the target event's ID. It then reads sub-form and
						// instance IDs from Items anywhere below the action node, not just
						// directly under Parts. Non-empty values overwrite the GUIDs set from the
						// parts earlier.
						case "Rule":
						{
							XmlNode rulePartNode = actionNode.SelectSingleNode("Parts/Part[@Name='Rule']");
							SetProperty(action, "EventID", rulePartNode.SelectSingleNode("Value").InnerText, rulePartNode.SelectSingleNode("Value").InnerText, rulePartNode.SelectSingleNode("Display").InnerText);
							XmlAttribute ruleSubFormIdAtt = actionNode.SelectSingleNode(".//Data/Item[@SubFormID]")?.Attributes["SubFormID"];
							if (ruleSubFormIdAtt != null && !string.IsNullOrEmpty(ruleSubFormIdAtt.Value))
							{
								action.SubFormGuid = new Guid(ruleSubFormIdAtt.Value);
							}
							XmlAttribute ruleInstanceIdAtt = actionNode.SelectSingleNode(".//Data/Item[@InstanceID]")?.Attributes["InstanceID"];
							if (ruleInstanceIdAtt != null && !string.IsNullOrEmpty(ruleInstanceIdAtt.Value))
							{
								action.InstanceGuid = new Guid(ruleInstanceIdAtt.Value);
							}
							XmlAttribute ruleSubFormInstanceIdAtt = actionNode.SelectSingleNode(".//Data/Item[@SubFormInstanceID]")?.Attributes["SubFormInstanceID"];
							if (ruleSubFormInstanceIdAtt != null && !string.IsNullOrEmpty(ruleSubFormInstanceIdAtt.Value))
							{
								action.SubFormInstanceGuid = new Guid(ruleSubFormInstanceIdAtt.InnerText);
							}
							break;
						}
						case "Process":
						{
							// Doubled backslashes in the stored text are collapsed to single ones.
							// Example: a Value of "Folder\\Proc" (two backslashes) is stored as
							// "Folder\Proc". The Display text serves as both the name and the
							// display.
							XmlNode processNode = actionNode.SelectSingleNode("Parts/Part[@Name='Process']");
							SetProperty(action, "ProcessName", processNode.SelectSingleNode("Value").InnerText.Replace("\\\\", "\\"), processNode.SelectSingleNode("Display").InnerText.Replace("\\\\", "\\"), processNode.SelectSingleNode("Display").InnerText.Replace("\\\\", "\\"));
							break;
						}
						case "Activity":
						{
							XmlNode activityNode = actionNode.SelectSingleNode("Parts/Part[@Name='Activity']");
							SetProperty(action, "ActivityFullName", activityNode.SelectSingleNode("Value").InnerText.Replace("\\\\", "\\"), activityNode.SelectSingleNode("Display").InnerText.Replace("\\\\", "\\"), activityNode.SelectSingleNode("Display").InnerText.Replace("\\\\", "\\"));
							break;
						}
						}
					}
				}
				// A Comments element that is present but empty removes any Comments property
				// already on the action. If none is there, the empty string is stored instead.
				// Without a Comments element the property is left alone.
				if (actionNode.SelectSingleNode("Comments") != null)
				{
					comment = actionNode.SelectSingleNode("Comments").InnerText;
					if (string.IsNullOrEmpty(comment) && action.Properties["Comments"] != null)
					{
						action.Properties.Remove("Comments");
					}
					else
					{
						action.Properties.Set("Comments", comment);
					}
				}
				// Reconciles with the action of the same ID found earlier. A reference keeps the
				// inherited flag of the existing action. A change in enabled state against an
				// existing reference clears the flag, and because that check runs second it wins.
				// Example: the existing action is an inherited reference and the new one has
				// Enabled flipped, so IsInherited is first set true and then false.
				if (existingActions != null && existingActions.ContainsKey(actionId))
				{
					if (action.IsReference && existingActions[actionId].IsInherited)
					{
						action.IsInherited = true;
					}
					if (!action.IsEnabled.Equals(existingActions[actionId].IsEnabled) && existingActions[actionId].IsReference)
					{
						action.IsInherited = false;
					}
					// A reference takes its InstanceGuid from the existing action, replacing any
					// instance read from the XML above.
					if (action.IsReference)
					{
						action.InstanceGuid = existingActions[actionId].InstanceGuid;
					}
				}
				// Every case except the three server view-execute cases ends with continue, which
				// moves straight to the next action node. Those three break out of the switch to
				// reach the DesignTemplate assignment at the bottom. Unlisted names need nothing
				// further.
				switch (actionName)
				{
				case "FormExecute":
					// The FormID comes from the form on the event's state, not from currentForm.
					SetProperty(action, "FormID", ((PersistableObject)ev.State.Form).Guid.ToString(), ev.State.Form.Name, ev.State.Form.DisplayName);
					continue;
				case "ViewControlMethodExecuteItemsState":
				case "SubViewControlMethodExecuteItemsState":
				case "SubFormViewControlMethodExecuteItemsState":
				{
					// Finds the SmartObject behind the referenced control and stores it as
					// ObjectID. Sub-form actions and anything outside a View or Control context
					// look the control up in the view fetched through action.ViewGuid. View and
					// Control contexts use currentView directly. When the view or control is not
					// found, the values come from the ObjectMethod part's Object item instead.
					Control viewControl = null;
					if (action.SubFormGuid != Guid.Empty)
					{
						View targetView = InfoProvider.GetView(action.ViewGuid);
						viewControl = targetView?.Controls[referencedId];
						if (targetView == null || viewControl == null)
						{
							XmlNode objectNode = actionNode.SelectSingleNode("Parts/Part[@Name='ObjectMethod']/Data/Item[@ItemType='Object']");
							// When the ID attribute is not a GUID, TryParse sets id to Guid.Empty
							// rather than throwing, and Guid.Empty is what ObjectID then receives.
							Guid.TryParse(objectNode.Attributes["ID"].InnerText, out id);
							name = objectNode.Attributes["Name"].InnerText;
							objectName = objectNode.Attributes["DisplayName"].InnerText;
						}
						else
						{
							// A found control must carry a GUID in its AssociationSO property, or
							// the Guid constructor throws.
							id = new Guid(viewControl.Properties["AssociationSO"]);
							name = viewControl.Properties.GetNameValue("AssociationSO");
							objectName = viewControl.Properties.GetDisplayValue("AssociationSO");
						}
					}
					else if (context == "View" || context == "Control")
					{
						viewControl = currentView.Controls[referencedId];
						if (viewControl == null)
						{
							XmlNode objectNode = actionNode.SelectSingleNode("Parts/Part[@Name='ObjectMethod']/Data/Item[@ItemType='Object']");
							Guid.TryParse(objectNode.Attributes["ID"].InnerText, out id);
							name = objectNode.Attributes["Name"].InnerText;
							objectName = objectNode.Attributes["DisplayName"].InnerText;
						}
						else
						{
							id = new Guid(viewControl.Properties["AssociationSO"]);
							name = viewControl.Properties.GetNameValue("AssociationSO");
							objectName = viewControl.Properties.GetDisplayValue("AssociationSO");
						}
					}
					else
					{
						View targetView = InfoProvider.GetView(action.ViewGuid);
						viewControl = targetView?.Controls[referencedId];
						if (targetView == null || viewControl == null)
						{
							XmlNode objectNode = actionNode.SelectSingleNode("Parts/Part[@Name='ObjectMethod']/Data/Item[@ItemType='Object']");
							Guid.TryParse(objectNode.Attributes["ID"].InnerText, out id);
							name = objectNode.Attributes["Name"].InnerText;
							objectName = objectNode.Attributes["DisplayName"].InnerText;
						}
						else
						{
							id = new Guid(viewControl.Properties["AssociationSO"]);
							name = viewControl.Properties.GetNameValue("AssociationSO");
							objectName = viewControl.Properties.GetDisplayValue("AssociationSO");
						}
					}
					SetProperty(action, "ObjectID", id.ToString(), name, objectName);
					continue;
				}
				case "FormNavigation":
				case "SubFormDisable":
				case "SubFormEnable":
				case "BrowserClose":
					// These actions target a form or the browser rather than a view, so any view
					// GUID picked up from the parts is cleared.
					action.ViewGuid = Guid.Empty;
					continue;
				case "FormDisable":
				case "FormEnable":
					action.ViewGuid = Guid.Empty;
					SetProperty(action, "FormID", ((PersistableObject)ev.State.Form).Guid.ToString(), ev.State.Form.Name, ev.State.Form.DisplayName);
					continue;
				case "SubViewOpen":
				case "SubViewOpenMethodExecute":
				{
					// Only actions that belong to this handler (not references) whose target view
					// exists merge that view's base state into the state of the event that owns
					// the action's handler. No base GUID is passed, and the sub-form GUID is
					// passed on.
					View subView = InfoProvider.GetView(action.ViewGuid);
					if (!action.IsReference && subView != null)
					{
						Helper.Merge(subView.BaseState, GetEvent(action.Handler).State, Guid.Empty, action.SubFormGuid, merge: true, joinRule: false);
					}
					continue;
				}
				case "FormOpen":
				{
					// Same merge as for sub-views, but with the base state of the form fetched by
					// action.FormGuid and the event found from the action itself.
					Form subForm = InfoProvider.GetForm(action.FormGuid);
					if (!action.IsReference && subForm != null)
					{
						Helper.Merge(subForm.BaseState, GetEvent(action).State, Guid.Empty, action.SubFormGuid, merge: true, joinRule: false);
					}
					continue;
				}
				case "SubformClose":
				case "SubViewCloseMethodExecute":
					// Both close actions are marked as closing a form through the CloseTarget
					// property.
					action.Properties["CloseTarget"] = "Form";
					continue;
				case "ServerSubViewListControlPopulation":
				case "ServerSubFormListControlPopulation":
				case "SubViewListControlPopulation":
				case "SubFormListControlPopulation":
				case "SubViewListControlPopulateFromData":
				case "SubFormViewListControlPopulateFromData":
				case "SubViewListControlPreLoadData":
				case "SubFormViewListControlPreLoadData":
				{
					// The Server variants share the client logic and are also tagged with the
					// ServerControlPopulation design template.
					if (actionName.Equals("ServerSubViewListControlPopulation") || actionName.Equals("ServerSubFormListControlPopulation"))
					{
						action.Properties.Set("DesignTemplate", "ServerControlPopulation");
					}
					View viewObject = InfoProvider.GetView(action.ViewGuid);
					// Picks the SmartObject behind the list control. With no DisplaySO the
					// AssociationSO is used. With a DisplaySO that is not composite (IsComposite
					// empty or "false" in any case), AssociationSO is still used. Only a composite
					// control uses DisplaySO. Example: DisplaySO set and IsComposite "True"
					// selects DisplaySO.
					Control control = ((viewObject != null) ? viewObject.Controls[referencedId] : null);
					if (viewObject == null || control == null)
					{
						XmlNode objectNode = actionNode.SelectSingleNode("Parts/Part[@Name='ObjectMethod']/Data/Item[@ItemType='Object']");
						Guid.TryParse(objectNode.Attributes["ID"].InnerText, out id);
						name = objectNode.Attributes["Name"].InnerText;
						objectName = objectNode.Attributes["DisplayName"].InnerText;
					}
					else if (string.IsNullOrEmpty(control.Properties["DisplaySO"]))
					{
						id = new Guid(control.Properties["AssociationSO"]);
						name = control.Properties.GetNameValue("AssociationSO");
						objectName = control.Properties.GetDisplayValue("AssociationSO");
					}
					else if (string.IsNullOrEmpty(control.Properties["IsComposite"]) || control.Properties["IsComposite"].ToLower() == "false")
					{
						id = new Guid(control.Properties["AssociationSO"]);
						name = control.Properties.GetNameValue("AssociationSO");
						objectName = control.Properties.GetDisplayValue("AssociationSO");
					}
					else
					{
						id = new Guid(control.Properties["DisplaySO"]);
						name = control.Properties.GetNameValue("DisplaySO");
						objectName = control.Properties.GetDisplayValue("DisplaySO");
					}
					SetProperty(action, "ObjectID", id.ToString(), name, objectName);
					// Only the Population variants, not PopulateFromData or PreLoadData, get their
					// listener results created by CreateControlListenerResults, once ObjectID has
					// been set.
					if (actionName == "SubViewListControlPopulation" || actionName == "SubFormListControlPopulation" || actionName.Equals("ServerSubViewListControlPopulation") || actionName.Equals("ServerSubFormListControlPopulation"))
					{
						CreateControlListenerResults(action);
					}
					continue;
				}
				case "ServerViewListControlPopulation":
				case "ViewListControlPopulation":
				case "ViewListControlPopulateFromData":
				case "ViewListControlPreLoadData":
					if (actionName.Equals("ServerViewListControlPopulation"))
					{
						action.Properties.Set("DesignTemplate", "ServerControlPopulation");
					}
					// Same object selection as the sub-view list cases. In View or Control context
					// the control comes from currentView. Otherwise it comes from the view fetched
					// by action.ViewGuid, and it is looked up again through Controls[referencedId]
					// for each property read.
					if (context == "View" || context == "Control")
					{
						Control control = currentView.Controls[referencedId];
						if (control == null)
						{
							XmlNode objectNode = actionNode.SelectSingleNode("Parts/Part[@Name='ObjectMethod']/Data/Item[@ItemType='Object']");
							Guid.TryParse(objectNode.Attributes["ID"].InnerText, out id);
							name = objectNode.Attributes["Name"].InnerText;
							objectName = objectNode.Attributes["DisplayName"].InnerText;
						}
						else if (string.IsNullOrEmpty(control.Properties["DisplaySO"]))
						{
							id = new Guid(control.Properties["AssociationSO"]);
							name = control.Properties.GetNameValue("AssociationSO");
							objectName = control.Properties.GetDisplayValue("AssociationSO");
						}
						else if (string.IsNullOrEmpty(control.Properties["IsComposite"]) || control.Properties["IsComposite"].ToLower() == "false")
						{
							id = new Guid(control.Properties["AssociationSO"]);
							name = control.Properties.GetNameValue("AssociationSO");
							objectName = control.Properties.GetDisplayValue("AssociationSO");
						}
						else
						{
							id = new Guid(control.Properties["DisplaySO"]);
							name = control.Properties.GetNameValue("DisplaySO");
							objectName = control.Properties.GetDisplayValue("DisplaySO");
						}
						SetProperty(action, "ObjectID", id.ToString(), name, objectName);
					}
					else
					{
						View actionParentView = InfoProvider.GetView(action.ViewGuid);
						Control control = ((actionParentView != null) ? actionParentView.Controls[referencedId] : null);
						if (actionParentView == null || control == null)
						{
							XmlNode objectNode = actionNode.SelectSingleNode("Parts/Part[@Name='ObjectMethod']/Data/Item[@ItemType='Object']");
							Guid.TryParse(objectNode.Attributes["ID"].InnerText, out id);
							name = objectNode.Attributes["Name"].InnerText;
							objectName = objectNode.Attributes["DisplayName"].InnerText;
						}
						else if (string.IsNullOrEmpty(actionParentView.Controls[referencedId].Properties["DisplaySO"]))
						{
							id = new Guid(actionParentView.Controls[referencedId].Properties["AssociationSO"]);
							name = actionParentView.Controls[referencedId].Properties.GetNameValue("AssociationSO");
							objectName = actionParentView.Controls[referencedId].Properties.GetDisplayValue("AssociationSO");
						}
						else if (string.IsNullOrEmpty(actionParentView.Controls[referencedId].Properties["IsComposite"]) || actionParentView.Controls[referencedId].Properties["IsComposite"].ToLower() == "false")
						{
							id = new Guid(actionParentView.Controls[referencedId].Properties["AssociationSO"]);
							name = actionParentView.Controls[referencedId].Properties.GetNameValue("AssociationSO");
							objectName = actionParentView.Controls[referencedId].Properties.GetDisplayValue("AssociationSO");
						}
						else
						{
							id = new Guid(actionParentView.Controls[referencedId].Properties["DisplaySO"]);
							name = actionParentView.Controls[referencedId].Properties.GetNameValue("DisplaySO");
							objectName = actionParentView.Controls[referencedId].Properties.GetDisplayValue("DisplaySO");
						}
						SetProperty(action, "ObjectID", id.ToString(), name, objectName);
					}
					if (actionName == "ViewListControlPopulation" || actionName.Equals("ServerViewListControlPopulation"))
					{
						CreateControlListenerResults(action);
					}
					continue;
				case "HideControl":
				case "SubViewHideControl":
				case "SubFormHideControl":
				case "HideFormControl":
				case "HideSubFormControl":
				{
					// Each show, hide, enable and disable case turns the action into one Value
					// mapping. The mapping writes a fixed literal into a property of the target
					// control, panel or view. The target name and display come from the ControlID,
					// PanelID or ViewID property stored by the part loop. The sub-form and
					// instance GUIDs are copied from the action as resolved above, so both steps
					// must run first.
					Mapping mapping = new Mapping();
					mapping.SourceType = MappingSourceType.Value;
					mapping.SourceValue = "false";
					mapping.TargetID = "isvisible";
					mapping.SourceID = "";
					mapping.TargetType = MappingTargetType.ControlProperty;
					mapping.TargetName = action.Properties.GetNameValue("ControlID");
					mapping.TargetDisplayName = action.Properties.GetDisplayValue("ControlID");
					mapping.TargetSubFormGuid = action.SubFormGuid;
					mapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
					mapping.TargetInstanceGuid = action.InstanceGuid;
					action.Parameters.Add(mapping);
					continue;
				}
				case "ShowControl":
				case "SubViewShowControl":
				case "SubFormShowControl":
				case "ShowFormControl":
				case "ShowSubFormControl":
				{
					Mapping mapping = new Mapping();
					mapping.SourceType = MappingSourceType.Value;
					mapping.SourceValue = "true";
					mapping.TargetID = "isvisible";
					mapping.SourceID = "";
					mapping.TargetType = MappingTargetType.ControlProperty;
					mapping.TargetName = action.Properties.GetNameValue("ControlID");
					mapping.TargetDisplayName = action.Properties.GetDisplayValue("ControlID");
					mapping.TargetSubFormGuid = action.SubFormGuid;
					mapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
					mapping.TargetInstanceGuid = action.InstanceGuid;
					action.Parameters.Add(mapping);
					continue;
				}
				case "EnableControl":
				case "SubViewEnableControl":
				case "SubFormEnableControl":
				case "EnableFormControl":
				case "EnableSubFormControl":
				{
					Mapping mapping = new Mapping();
					mapping.SourceType = MappingSourceType.Value;
					mapping.SourceValue = "true";
					mapping.TargetID = "isenabled";
					mapping.SourceID = "";
					mapping.TargetType = MappingTargetType.ControlProperty;
					mapping.TargetName = action.Properties.GetNameValue("ControlID");
					mapping.TargetDisplayName = action.Properties.GetDisplayValue("ControlID");
					mapping.TargetSubFormGuid = action.SubFormGuid;
					mapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
					mapping.TargetInstanceGuid = action.InstanceGuid;
					action.Parameters.Add(mapping);
					continue;
				}
				case "DisableControl":
				case "SubViewDisableControl":
				case "SubFormDisableControl":
				case "DisableFormControl":
				case "DisableSubFormControl":
				{
					Mapping mapping = new Mapping();
					mapping.SourceType = MappingSourceType.Value;
					mapping.SourceValue = "false";
					mapping.TargetID = "isenabled";
					mapping.SourceID = "";
					mapping.TargetType = MappingTargetType.ControlProperty;
					mapping.TargetName = action.Properties.GetNameValue("ControlID");
					mapping.TargetDisplayName = action.Properties.GetDisplayValue("ControlID");
					mapping.TargetSubFormGuid = action.SubFormGuid;
					mapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
					mapping.TargetInstanceGuid = action.InstanceGuid;
					action.Parameters.Add(mapping);
					continue;
				}
				case "BrowserNavigate":
				{
					// Prefers a literal Url part. Otherwise it stores the inner XML of the first
					// value-typed mapping item, markup included, and throws if there is neither.
					XmlNode urlNode = actionNode.SelectSingleNode("Parts/Part[@Name='Url']/Value");
					if (urlNode != null)
					{
						action.Properties.Set("Url", urlNode.InnerText);
					}
					else
					{
						action.Properties.Set("Url", actionNode.SelectSingleNode("Mappings/Mapping/Item[@ContextType='value']").InnerXml);
					}
					continue;
				}
				case "ShowPanel":
				case "SubFormShowPanel":
				{
					Mapping mapping = new Mapping();
					// Panels and views take the word-valued "display" property ("Show", "Hide" and
					// so on) rather than the boolean strings used for control properties.
					mapping.SourceType = MappingSourceType.Value;
					mapping.SourceValue = "Show";
					mapping.TargetID = "display";
					mapping.SourceID = "";
					mapping.TargetType = MappingTargetType.PanelProperty;
					mapping.TargetName = action.Properties.GetNameValue("PanelID");
					mapping.TargetDisplayName = action.Properties.GetDisplayValue("PanelID");
					mapping.TargetSubFormGuid = action.SubFormGuid;
					mapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
					mapping.TargetInstanceGuid = action.InstanceGuid;
					action.Parameters.Add(mapping);
					continue;
				}
				case "HidePanel":
				case "SubFormHidePanel":
				{
					Mapping mapping = new Mapping();
					mapping.SourceType = MappingSourceType.Value;
					mapping.SourceValue = "Hide";
					mapping.TargetID = "display";
					mapping.SourceID = "";
					mapping.TargetType = MappingTargetType.PanelProperty;
					mapping.TargetName = action.Properties.GetNameValue("PanelID");
					mapping.TargetDisplayName = action.Properties.GetDisplayValue("PanelID");
					mapping.TargetSubFormGuid = action.SubFormGuid;
					mapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
					mapping.TargetInstanceGuid = action.InstanceGuid;
					action.Parameters.Add(mapping);
					continue;
				}
				case "HideView":
				case "SubFormHideView":
				{
					Mapping mapping = new Mapping();
					mapping.SourceType = MappingSourceType.Value;
					mapping.SourceValue = "Hide";
					mapping.TargetID = "display";
					mapping.SourceID = "";
					mapping.TargetType = MappingTargetType.ViewProperty;
					mapping.TargetName = action.Properties.GetNameValue("ViewID");
					mapping.TargetDisplayName = action.Properties.GetDisplayValue("ViewID");
					mapping.TargetSubFormGuid = action.SubFormGuid;
					mapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
					mapping.TargetInstanceGuid = action.InstanceGuid;
					action.Parameters.Add(mapping);
					continue;
				}
				case "ShowView":
				case "SubFormShowView":
				{
					Mapping mapping = new Mapping();
					mapping.SourceType = MappingSourceType.Value;
					mapping.SourceValue = "Show";
					mapping.TargetID = "display";
					mapping.SourceID = "";
					mapping.TargetType = MappingTargetType.ViewProperty;
					mapping.TargetName = action.Properties.GetNameValue("ViewID");
					mapping.TargetDisplayName = action.Properties.GetDisplayValue("ViewID");
					mapping.TargetSubFormGuid = action.SubFormGuid;
					mapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
					mapping.TargetInstanceGuid = action.InstanceGuid;
					action.Parameters.Add(mapping);
					continue;
				}
				case "EnableView":
				case "SubViewEnableView":
				case "SubFormEnableView":
				{
					Mapping mapping = new Mapping();
					mapping.SourceType = MappingSourceType.Value;
					// Enabling and disabling a view also write to "display", with the values
					// "Enable" and "Disable", not to "isenabled" as the control cases do.
					mapping.SourceValue = "Enable";
					mapping.TargetID = "display";
					mapping.SourceID = "";
					mapping.TargetType = MappingTargetType.ViewProperty;
					mapping.TargetName = action.Properties.GetNameValue("ViewID");
					mapping.TargetDisplayName = action.Properties.GetDisplayValue("ViewID");
					mapping.TargetSubFormGuid = action.SubFormGuid;
					mapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
					mapping.TargetInstanceGuid = action.InstanceGuid;
					action.Parameters.Add(mapping);
					continue;
				}
				case "DisableView":
				case "SubViewDisableView":
				case "SubFormDisableView":
				{
					Mapping mapping = new Mapping();
					mapping.SourceType = MappingSourceType.Value;
					mapping.SourceValue = "Disable";
					mapping.TargetID = "display";
					mapping.SourceID = "";
					mapping.TargetType = MappingTargetType.ViewProperty;
					mapping.TargetName = action.Properties.GetNameValue("ViewID");
					mapping.TargetDisplayName = action.Properties.GetDisplayValue("ViewID");
					mapping.TargetSubFormGuid = action.SubFormGuid;
					mapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
					mapping.TargetInstanceGuid = action.InstanceGuid;
					action.Parameters.Add(mapping);
					continue;
				}
				case "ExpandView":
				case "SubViewExpandView":
				case "SubFormExpandView":
				{
					Mapping mapping = new Mapping();
					mapping.SourceType = MappingSourceType.Value;
					mapping.SourceValue = "Expand";
					mapping.TargetID = "display";
					mapping.SourceID = "";
					mapping.TargetType = MappingTargetType.ViewProperty;
					mapping.TargetName = action.Properties.GetNameValue("ViewID");
					mapping.TargetDisplayName = action.Properties.GetDisplayValue("ViewID");
					mapping.TargetSubFormGuid = action.SubFormGuid;
					mapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
					mapping.TargetInstanceGuid = action.InstanceGuid;
					action.Parameters.Add(mapping);
					continue;
				}
				case "CollapseView":
				case "SubViewCollapseView":
				case "SubFormCollapseView":
				{
					Mapping mapping = new Mapping();
					mapping.SourceType = MappingSourceType.Value;
					mapping.SourceValue = "Collapse";
					mapping.TargetID = "display";
					mapping.SourceID = "";
					mapping.TargetType = MappingTargetType.ViewProperty;
					mapping.TargetName = action.Properties.GetNameValue("ViewID");
					mapping.TargetDisplayName = action.Properties.GetDisplayValue("ViewID");
					mapping.TargetSubFormGuid = action.SubFormGuid;
					mapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
					mapping.TargetInstanceGuid = action.InstanceGuid;
					action.Parameters.Add(mapping);
					continue;
				}
				case "ShowViewFilter":
				case "SubViewShowViewFilter":
				case "SubFormShowViewFilter":
				{
					Mapping mapping = new Mapping();
					mapping.SourceType = MappingSourceType.Value;
					mapping.SourceValue = "Show";
					// The view-filter cases write "Show" or "Hide" to the separate "filterdisplay"
					// property.
					mapping.TargetID = "filterdisplay";
					mapping.SourceID = "";
					mapping.TargetType = MappingTargetType.ViewProperty;
					mapping.TargetName = action.Properties.GetNameValue("ViewID");
					mapping.TargetDisplayName = action.Properties.GetDisplayValue("ViewID");
					mapping.TargetSubFormGuid = action.SubFormGuid;
					mapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
					mapping.TargetInstanceGuid = action.InstanceGuid;
					action.Parameters.Add(mapping);
					continue;
				}
				case "HideViewFilter":
				case "SubViewHideViewFilter":
				case "SubFormHideViewFilter":
				{
					Mapping mapping = new Mapping();
					mapping.SourceType = MappingSourceType.Value;
					mapping.SourceValue = "Hide";
					mapping.TargetID = "filterdisplay";
					mapping.SourceID = "";
					mapping.TargetType = MappingTargetType.ViewProperty;
					mapping.TargetName = action.Properties.GetNameValue("ViewID");
					mapping.TargetDisplayName = action.Properties.GetDisplayValue("ViewID");
					mapping.TargetSubFormGuid = action.SubFormGuid;
					mapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
					mapping.TargetInstanceGuid = action.InstanceGuid;
					action.Parameters.Add(mapping);
					continue;
				}
				case "ControlTransfer":
					// The FormID is set only when the rule was written in Form context. In other
					// contexts the action is left as it is.
					if (!(context == "Form"))
					{
						continue;
					}
					SetProperty(action, "FormID", ((PersistableObject)currentForm).Guid.ToString(), currentForm.Name, currentForm.DisplayName);
					continue;
				case "ServerControlTransfer":
					// The server design template is set whatever the context. Only the FormID
					// depends on Form context.
					action.Properties.Set("DesignTemplate", "ServerDataTransfer");
					if (!(context == "Form"))
					{
						continue;
					}
					SetProperty(action, "FormID", ((PersistableObject)currentForm).Guid.ToString(), currentForm.Name, currentForm.DisplayName);
					continue;
				case "ServerOpenedFormTransfer":
				case "ServerSubViewTransferData":
					action.Properties.Set("DesignTemplate", "ServerDataTransfer");
					continue;
				case "ShowConfirmation":
					action.Properties.Set("PromptType", "Confirmation");
					continue;
				case "ShowAlert":
				{
					action.Properties.Set("MessageLocation", "Popup");
					// A heading or body fed by a non-literal value mapping is flagged as not
					// literal. When there is no such mapping the flags are not set at all.
					XmlNode headingInput = actionNode.SelectSingleNode("Mappings/Mapping[Item[@Name='Heading']]/Item[@ContextType='value' and @Literal='False']");
					XmlNode bodyInput = actionNode.SelectSingleNode("Mappings/Mapping[Item[@Name='Body']]/Item[@ContextType='value' and @Literal='False']");
					if (headingInput != null)
					{
						action.Properties.Set("HeadingIsLiteral", false);
					}
					if (bodyInput != null)
					{
						action.Properties.Set("BodyIsLiteral", false);
					}
					continue;
				}
				case "BrowseMessage":
					action.Properties.Set("MessageLocation", "Open");
					continue;
				case "ProcessStart":
				case "ViewProcessStart":
				case "SubViewProcessStart":
				case "SubFormProcessStart":
				case "SubFormViewProcessStart":
					// Every process start, action and load variant sets the method name the same
					// way, whatever its view, sub-view or sub-form prefix. Only the server load
					// variants also get a design template.
					action.Method = "StartProcess";
					continue;
				case "ProcessAction":
				case "ViewProcessAction":
				case "SubViewProcessAction":
				case "SubFormProcessAction":
				case "SubFormViewProcessAction":
					action.Method = "ActionProcess";
					continue;
				case "ProcessLoad":
				case "ViewProcessLoad":
				case "SubViewProcessLoad":
				case "SubFormProcessLoad":
				case "SubFormViewProcessLoad":
				case "ServerProcessLoad":
				case "ServerViewProcessLoad":
				case "ServerSubViewProcessLoad":
				case "ServerSubFormProcessLoad":
				case "ServerSubFormViewProcessLoad":
					if (actionName.Equals("ServerProcessLoad") || actionName.Equals("ServerViewProcessLoad") || actionName.Equals("ServerSubViewProcessLoad") || actionName.Equals("ServerSubFormProcessLoad") || actionName.Equals("ServerSubFormViewProcessLoad"))
					{
						action.Properties.Set("DesignTemplate", "ServerProcessAction");
					}
					action.Method = "LoadProcess";
					continue;
				// The editable-list row actions map one-to-one onto list methods, one method per
				// group of client variants.
				case "EditableListAddRow":
				case "SubViewEditableListAddRow":
				case "SubFormEditableListAddRow":
					action.Method = "AddItem";
					continue;
				case "EditableListEditRow":
				case "SubViewEditableListEditRow":
				case "SubFormEditableListEditRow":
					action.Method = "EditItem";
					continue;
				case "EditableListRemoveRow":
				case "SubViewEditableListRemoveRow":
				case "SubFormEditableListRemoveRow":
					action.Method = "RemoveItem";
					continue;
				case "EditableListApplyRow":
				case "SubViewEditableListApplyRow":
				case "SubFormEditableListApplyRow":
					action.Method = "AcceptItem";
					continue;
				case "EditableListCancelRow":
				case "SubViewEditableListCancelRow":
				case "SubFormEditableListCancelRow":
					action.Method = "CancelItem";
					continue;
				case "SubFormSetViewControlProperties":
				case "SubFormSetFormControlProperties":
				case "SubViewSetViewControlProperties":
				case "SetViewControlProperties":
				case "SetFormControlProperties":
				case "SetFormViewControlProperties":
					action.Properties.Set("DesignTemplate", "SetControlProperties");
					continue;
				case "ServerSetViewControlProperties":
				case "ServerSetFormViewControlProperties":
				case "ServerSetFormControlProperties":
				case "ServerSetSubViewControlProperties":
				case "ServerSetSubFormViewControlProperties":
				case "ServerSetSubFormControlProperties":
					action.Properties.Set("DesignTemplate", "ServerSetControlProperties");
					continue;
				case "SetAreaItemProperties":
				case "SubFormSetAreaItemProperties":
					action.Properties.Set("DesignTemplate", "SetAreaItemProperties");
					continue;
				case "ServerSetAreaItemProperties":
				case "ServerSetSubFormAreaItemProperties":
					action.Properties.Set("DesignTemplate", "ServerSetAreaItemProperties");
					continue;
				case "SetFormProperties":
					action.Properties.Set("DesignTemplate", "SetFormProperties");
					// SetFormProperties targets the event's own form. SetSubFormProperties below
					// shares its design template but sets no FormID.
					SetProperty(action, "FormID", ((PersistableObject)ev.Form).Guid.ToString(), ev.Form.Name, ev.Form.DisplayName);
					continue;
				case "ServerSetFormProperties":
					action.Properties.Set("DesignTemplate", "ServerSetFormProperties");
					SetProperty(action, "FormID", ((PersistableObject)ev.Form).Guid.ToString(), ev.Form.Name, ev.Form.DisplayName);
					continue;
				case "SetSubFormProperties":
					action.Properties.Set("DesignTemplate", "SetFormProperties");
					continue;
				case "ServerSetSubFormProperties":
					action.Properties.Set("DesignTemplate", "ServerSetFormProperties");
					continue;
				case "ServerRuleExecute":
					action.Properties.Set("DesignTemplate", "ServerRuleExecute");
					continue;
				case "HandlerAction":
					// HandlerAction skipped the definition block, so its type is fixed here.
					// AddHandlerAction then receives the rule node, the action node and all the
					// existing collections to build the nested handler.
					action.ActionType = ActionType.Disable;
					AddHandlerAction(ruleNode, ev, context, currentView, currentForm, actionNode, action, existingActions, existingConditions, existingHandlersCollection);
					continue;
				case "ServerObjectMethodExecute":
					action.Properties.Set("DesignTemplate", "ServerObjectMethodExecute");
					continue;
				case "ServerPanelFocus":
				case "ServerSubFormPanelFocus":
					action.Properties.Set("DesignTemplate", "ServerPanelFocus");
					continue;
				case "ServerViewFocus":
				case "ServerSubFormViewFocus":
					action.Properties.Set("DesignTemplate", "ServerViewFocus");
					continue;
				case "ServerSubViewEventAction":
				case "ServerViewMethodExecute":
				case "ServerOpenedFormViewMethodExecute":
					// Breaks out of the switch so these actions fall through to the
					// ServerViewExecute design template below. This is the only path that reaches
					// that line.
					break;
				default:
					continue;
				}
				action.Properties.Set("DesignTemplate", "ServerViewExecute");
			}
		}
	}
}
