/*
 * Fills in a newly generated workflow process from the wizard's process XML and input XML. It adds
 * a process view and a web view and sets the owner fields, then builds the wizard definition under
 * the process's own identity. The SharePoint15 start option and the chosen form decide the path.
 * One path adds an event-driven definition through SharePoint15.GenerateProcess. The other adds a
 * forms-start property wizard whose form, state, start rule, action mappings and item references
 * come from the Settings nodes. The fields _addFormsProcessDefinition, _isDefaultProcess,
 * procDefSF, formsManager and ruleIds are shared with the rest of the class and may change during
 * the call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Forms;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Layouts;
using SourceCode.Forms.Management;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Forms.Utilities;
using SourceCode.HostClientAPI;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Authoring.Forms;
using SourceCode.WebDesigner.Authoring.Forms.Contracts;
using SourceCode.WebDesigner.Authoring.Web.UI.WebControls.Resource;
using SourceCode.WebDesigner.UtilsForms;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Associations;
using SourceCode.Workflow.Design.Categories.Authoring;
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Design.Forms.Enums;
using SourceCode.Workflow.Design.Forms.FieldParts;
using SourceCode.Workflow.Design.Forms.Reports;
using SourceCode.Workflow.Design.Management;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Plugins.Forms;
using SourceCode.Workflow.Management.Criteria;
using SourceCode.Forms.Management.ManagementExceptions;
using SourceCode.Workflow.Design.SharePoint15.ProcessDefinition;

namespace SourceCode.WebDesigner.Authoring.Forms
{
    /// <summary>
    /// The purpose of this service is to Create a K2 Process for the new process being generated.
    /// </summary>
    public partial class GenerateProcess
	{
		/// <summary>
		/// Works on newProcess in place, passed by reference so helpers can replace it. xmlProcess
		/// is also changed when a start button gets deployed. ProjectName and ProcessName are
		/// joined as "Project\Process" to find the StartProcess action, and UserName becomes the
		/// technical owner.
		/// </summary>
		private void ProcessSetup(ref DefaultProcess newProcess, XmlDocument InputData, XmlDocument xmlProcess, string ProcessName, string ProjectName, string UserName)
		{
			// Runs first, before values such as FormsField.DesignTimeValue, _CurrentEnvironment
			// and _dynamicEvents are read further down.
			this.SetupEnvironmentFields();

			ProcessView view = new ProcessView();
			((NamedObject)view).Name = "ProcessView";
			((Process)newProcess).Views.Add((WorkflowView)view);

			// The web view is added after the named process view and becomes the process's current
			// view.
			WebView webView = new WebView();
			((Process)newProcess).Views.Add((WorkflowView)webView);
			((Process)newProcess).CurrentView = (WorkflowView)webView;
			((Process)newProcess).BusinessOwner = "";
			((NamedObject)newProcess).Description = GetXmlValue(xmlProcess, "Process/WebWorkflowView/Description");
			((NamedObject)newProcess).MetaData = "";
			((Process)newProcess).Priority = 1;
			((Process)newProcess).TechnicalOwner = UserName;

			// Impersonating IntPtr.Zero reverts the thread to the process's own identity until the
			// block ends. All configuration lookups of wizards and property wizards below run
			// under that identity, and disposal restores the caller.
			using (WindowsIdentity.Impersonate(IntPtr.Zero))
			{
				((Process)newProcess).WizardDefinition = new DefaultWizardDefinition(ConfigurationManager.Wizards["Default Process Wizard"]);
				// With no StartOption node this stays empty, which matches none of the option
				// strings tested below.
				string sharePoint15StartOption = string.Empty;
				if (xmlProcess.SelectSingleNode("/Process/WebWorkflowView/Settings/SharePoint15Settings/StartOption") != null)
				{
					sharePoint15StartOption = xmlProcess.SelectSingleNode("/Process/WebWorkflowView/Settings/SharePoint15Settings/StartOption").InnerText;
				}
				string SharePointEventTypes = string.Empty;
				IEnumerable<XElement> SharePointEventConditionalStartRules = null;
				// Only "Events" and "EventAndManual" collect remote event types and conditional
				// start rules. "Manual" skips collection but still turns off the forms-start
				// definition further down.
				if (sharePoint15StartOption.Equals("Events") || sharePoint15StartOption.Equals("EventAndManual"))
				{
                    XElement sharePoint15SettingsElement = SharePoint15.GenerateProcess.GetSharePoint15SettingsNode(xmlProcess.InnerXml);
                    SharePointEventTypes = SharePoint15.GenerateProcess.CollectRemoteEventData(sharePoint15SettingsElement);
                    SharePointEventConditionalStartRules = SharePoint15.GenerateProcess.CollectRemoteEventConditionalStartRuleData(sharePoint15SettingsElement);
                    if(SharePointEventConditionalStartRules != null)
                    {
                        foreach(XElement rule in SharePointEventConditionalStartRules)
                        {
                            // Each rule whose OverrideRequiresSync attribute is exactly "true"
                            // (case-sensitive) is rewritten to "false" before the rules are handed
                            // to the process definition.
                            if (rule.Attribute("OverrideRequiresSync") != null && 
                                rule.Attribute("OverrideRequiresSync").Value != null && 
                                rule.Attribute("OverrideRequiresSync").Value.Equals("true"))
                            {
                                rule.Attribute("OverrideRequiresSync").Value = "false";
                            }
                        }
                    }
				}
				// Stays empty when no Form node was chosen, and that empty value drives the
				// default-process fallback.
				string formID = string.Empty;
				XmlNode formElement = xmlProcess.SelectSingleNode("/Process/WebWorkflowView/Settings/FormSettings/Form");
				if (formElement != null)
				{
					formID = GetFormGuid(formElement.InnerText);
				}
				// Any collected event type, or a manual start option, rules out the forms-start
				// definition. For example, StartOption "Manual" collects no event types but still
				// clears the flag.
				if (!SharePointEventTypes.Equals(string.Empty) || sharePoint15StartOption.Equals("Manual") || sharePoint15StartOption.Equals("EventAndManual"))
				{
					_addFormsProcessDefinition = false;
				}
				// If forms start is still wanted but no form GUID was found, the process falls
				// back to a default process. For example, with no SharePoint15 settings and no
				// Form node, neither definition is added.
				if (_addFormsProcessDefinition && string.IsNullOrEmpty(formID))
				{
					_addFormsProcessDefinition = false;
					_isDefaultProcess = true;

				}
				// Replace strips every occurrence of the token from the list, not only the first.
				if (SharePointEventTypes.Contains("1111;"))
				{
					SharePointEventTypes = SharePointEventTypes.Replace("1111;", "");
				}
				// Passed raw to the event-driven definition. The forms path instead converts the
				// same node through GetFolioFieldValue.
				string folio = string.Empty;
				XmlNode folioElement = xmlProcess.SelectSingleNode("/Process/WebWorkflowView/Settings/Folio");
				if (folioElement != null)
				{
					folio = folioElement.InnerText;
				}
				// The event-driven path runs only when neither the forms-start nor the
				// default-process case applies. It gathers everything it needs into one
				// ProcessDefintionInfo.
				if (!_addFormsProcessDefinition && !_isDefaultProcess) // only if it is not forms start process
				{
					SharePoint15.ProcessDefintionInfo processDefinitionInfo = new SharePoint15.ProcessDefintionInfo();
					processDefinitionInfo.InputData = InputData;
					processDefinitionInfo.SharePointEventTypes = SharePointEventTypes;
					processDefinitionInfo.SharePointEventConditionalStartRules = SharePointEventConditionalStartRules;
					processDefinitionInfo.SmartFormsURL = FormsField.DesignTimeValue;
					processDefinitionInfo.WorkflowStartType = sharePoint15StartOption;
					processDefinitionInfo.Folio = folio;
					processDefinitionInfo.CurrentEnvironment = _CurrentEnvironment;
					processDefinitionInfo.DynamicEvents = _dynamicEvents;
					processDefinitionInfo.SmartObjectServer = SmartObjectServer;
					processDefinitionInfo.ContextType = _ContextType;

                    // Passed by ref, so the callee may swap the process object that the rest of
                    // this method keeps configuring.
                    SharePoint15.GenerateProcess.AddProcessDefinition(ref newProcess, processDefinitionInfo);
				}


				// Every associations definition already present is configured, and a new one is
				// created only when the loop finds none.
				bool wizardExists = false;
				foreach (PropertyWizardDefinition propertyWizardDefinition in ((Process)newProcess).WizardDefinition.PropertyWizardDefinitions)
				{
					if (propertyWizardDefinition is AssociationsPropertyDefinition)
					{
						((AssociationsPropertyDefinition)propertyWizardDefinition).UseSmartObjectServicesDesignerMapping = false;
						// Boolean.Parse accepts only "true" or "false" (case-insensitive, trimmed)
						// and throws FormatException on anything else. A missing property means
						// false.
						if (InputData.SelectSingleNode("/InputData/Property[Name='ReportingSmartObjects']/Value") != null)
						{
							((AssociationsPropertyDefinition)propertyWizardDefinition).CreateReportingSmartObjects = Boolean.Parse(InputData.SelectSingleNode("/InputData/Property[Name='ReportingSmartObjects']/Value").InnerText);
						}
						else
						{
							((AssociationsPropertyDefinition)propertyWizardDefinition).CreateReportingSmartObjects = false;
						}
						wizardExists = true;
					}
				}
				if (!wizardExists)
				{
					// Looked up in ConfigurationManager.PropertyWizards by a fixed key and given
					// the same reporting settings as in the loop above.
					AssociationsPropertyDefinition associationsPropertyDefinition = new AssociationsPropertyDefinition(ConfigurationManager.PropertyWizards["2124FC5B-E0CF-49D9-8331-DF2B47F2A93E"]);
					associationsPropertyDefinition.UseSmartObjectServicesDesignerMapping = false;
					if (InputData.SelectSingleNode("/InputData/Property[Name='ReportingSmartObjects']/Value") != null)
					{
						associationsPropertyDefinition.CreateReportingSmartObjects = Boolean.Parse(InputData.SelectSingleNode("/InputData/Property[Name='ReportingSmartObjects']/Value").InnerText);
					}
					else
					{
						associationsPropertyDefinition.CreateReportingSmartObjects = false;
					}
					((Process)newProcess).WizardDefinition.PropertyWizardDefinitions.Add(associationsPropertyDefinition);
				}
				// regPropWiz and procDefSF are class fields created here, inside the impersonated
				// block. The forms block below depends on this assignment having already run.
				if (_addFormsProcessDefinition)
				{
                    regPropWiz = ConfigurationManager.PropertyWizards["Forms Process Property Wizard"];
                    procDefSF = new ProcessPropertyWizardDefinition();
                    procDefSF.RegisteredItem = regPropWiz;
				}
			}


			// The forms-start path configures procDefSF and adds it to the wizard definition.
			if (_addFormsProcessDefinition)
			{
				// Kept in scope because, if a start button is deployed later, this node's text is
				// rewritten with the deployed form's date.
				XmlNode modifiedDate = xmlProcess.SelectSingleNode("/Process/WebWorkflowView/Settings/FormSettings/ModifiedDate");
				if (modifiedDate != null)
				{
					// Parsed with the current culture. When the node is missing, the current local
					// time is used instead.
					procDefSF.ModifiedDate = DateTime.Parse(modifiedDate.InnerText);
				}
				else
				{
					procDefSF.ModifiedDate = DateTime.Now;
				}
		 				
				((Process)newProcess).WizardDefinition.PropertyWizardDefinitions.Add(procDefSF);

				// If the formsManager is has never been configured, configure it.
				if (((BaseAPI)formsManager).Connection == null)
				{
					// A new manager bound to smartObjectServer replaces the existing one only when
					// it has no connection.
					formsManager = new FormsManager(smartObjectServer);
				}

				// The Form node is known to exist here, because the flag survives only when formID
				// was read from it. A text that is not GUID-shaped makes new Guid throw
				// FormatException.
				string formGUID = ""; 

				// Get the form GUID based on the selection.
				formGUID = GetFormGuid(xmlProcess.SelectSingleNode("/Process/WebWorkflowView/Settings/FormSettings/Form").InnerText);
				// An empty definition aborts generation with the FormDoesNotExists resource
				// message.
				string formXML = formsManager.GetFormDefinition(new Guid(formGUID));
				if (string.IsNullOrEmpty(formXML))
				{
					throw new Exception(Resources.FormDoesNotExists);
				}
				Form form = new Form(formXML);
				// Holds the form's name and GUID; the state-matching branches below may set its
				// StateName.
				FormPart formPart = new FormPart(FormsServerArtifact, form.Name, new Guid(formGUID));
				procDefSF.Form = new K2Field(new K2FieldPart[]
				{
					formPart,
					    });


				// Stays null unless a form state is matched. A null state skips both passes that
				// match rule events.
				SourceCode.Forms.Authoring.Eventing.State state = null;

				// If the Process contains state information, populate the state fields.
				XmlNode stateNode = xmlProcess.SelectSingleNode("/Process/WebWorkflowView/Settings/FormSettings/State");
				// The state lookup, start rule, mappings, start button and Version are all set
				// inside this block. A process XML without a State node yields a procDefSF that
				// carries only the form and date.
				if (stateNode != null)
				{
					XmlNode dataBindingsSettingsNode = xmlProcess.SelectSingleNode("/Process/WebWorkflowView/Settings/DataBindingsSettings");

					// With an id attribute, ContainsState is tried three ways: id plus Name, then
					// id alone, then Name alone. The collection is indexed by Guid or by string to
					// match whichever test succeeded.
					if (stateNode.Attributes["id"] != null)
					{
						if (ContainsState(form.States, stateNode.Attributes["id"].Value, stateNode.SelectSingleNode("Name").InnerText))
						{
							if (ContainsState(form.States, stateNode.Attributes["id"].Value, null))
							{
								// Get the state based on the state value stored in the XML.
								Guid tmp_state = new Guid(stateNode.Attributes["id"].Value);
								// In this branch the StateID is set from the id, but
								// formPart.StateName is left untouched.
								state = form.States[tmp_state];
								procDefSF.StateID = tmp_state;
							}
							else if (ContainsState(form.States, stateNode.SelectSingleNode("Name").InnerText, null))
							{
								// If no state, get state based on name.
								state = form.States[stateNode.SelectSingleNode("Name").InnerText];
								procDefSF.StateID = form.States[stateNode.SelectSingleNode("Name").InnerText].Guid;
								formPart.StateName = stateNode.SelectSingleNode("Name").InnerText;
							}
							else
							{
								formPart.StateName = stateNode.SelectSingleNode("Name").InnerText;
							}
							// Reads makeDefault without a null check and compares its lower-cased
							// value to "true".
							if (stateNode.Attributes["makeDefault"].Value.ToLower() == "true")
							{
								procDefSF.MakeDefaultState = true;
							}
						}
						else
						{
							formPart.StateName = stateNode.SelectSingleNode("Name").InnerText;
							if (stateNode.Attributes["makeDefault"].Value.ToLower() == "true")
							{
								procDefSF.MakeDefaultState = true;
							}
						}
					}
					else
					{
						// Without an id, states are scanned by index and compared by name ignoring
						// case. The first match sets state, StateID and StateName using the form's
						// own casing, then stops. A form with no states leaves all three unset.
						bool found = false;

						// Since the form state collection is keyed on formstate guid, we always had to iterate through 
						// the collection to retrieve the form state by name.
						for (int i = 0; i < form.States.Count; i++)
						{
							if (String.Equals(form.States[i].Name, stateNode.SelectSingleNode("Name").InnerText, StringComparison.OrdinalIgnoreCase))
							{
								state = form.States[i];
								procDefSF.StateID = form.States[i].Guid;
								formPart.StateName = form.States[i].Name;
								found = true;
								if (stateNode.Attributes["makeDefault"] != null && stateNode.Attributes["makeDefault"].Value.ToLower() == "true")
								{
									procDefSF.MakeDefaultState = true;
								}
								break;
							}
							else
							{
								// For a non-matching state, the typed Name is recorded, so the
								// part still names the requested state when nothing matches.
								formPart.StateName = stateNode.SelectSingleNode("Name").InnerText;
							}
							// The name isn't always a GUID, so handle that case too.
							if (!found)
							{
								// Runs on each non-matching iteration. Whichever way ContainsState
								// answers, the typed name is kept as StateName and makeDefault can
								// set MakeDefaultState.
								if (!ContainsState(form.States, null, stateNode.SelectSingleNode("Name").InnerText))
								{
									formPart.StateName = stateNode.SelectSingleNode("Name").InnerText;
									if (stateNode.Attributes["makeDefault"].Value.ToLower() == "true")
									{
										procDefSF.MakeDefaultState = true;
									}
								}
								else
								{
									formPart.StateName = stateNode.SelectSingleNode("Name").InnerText;
									if (stateNode.Attributes["makeDefault"].Value.ToLower() == "true")
									{
										procDefSF.MakeDefaultState = true;
									}
								}
							}
						}
					}

					// Retrieve the folio from the folio UI control.
					XmlNode testfolio = xmlProcess.SelectSingleNode("/Process/WebWorkflowView/Settings/Folio");
					// The folio is converted by GetFolioFieldValue before being stored on the
					// definition.
					if (testfolio != null)
					{
						procDefSF.Folio = GetFolioFieldValue(xmlProcess.SelectSingleNode("/Process/WebWorkflowView/Settings/Folio").InnerText);
					}

					// Both start out empty and are attached as StartRule at the end of this block,
					// even when no rule was selected.
					WorkflowRule workflowRule = new WorkflowRule();
					WorkflowAction workflowAction = new WorkflowAction();


					// Get the selected rule information from the Rules Hub based on the state.
					if (state != null)
					{
						// First pass: find state events whose definition, instance and subform
						// GUIDs equal the rule's. Then find a CallSmartObjectMethod action calling
						// StartProcess for "ProjectName\ProcessName", ignoring case, for example
						// "Sales\Approval". The break leaves only the action loop, so a later
						// handler or event can still overwrite ActionID.
						XmlNode ruleNode = xmlProcess.SelectSingleNode("/Process/WebWorkflowView/Settings/RuleSettings/SelectedRule/Rule");

						if ((ruleNode != null) && (ruleNode.Attributes["definitionGuid"] != null))
						{
							Guid DefinitionGUID = new Guid(ruleNode.Attributes["definitionGuid"].Value);
							Guid InstanceGUID = new Guid(ruleNode.SelectSingleNode("InstanceGuid").InnerText);
							Guid SubformGUID = new Guid(ruleNode.SelectSingleNode("SubFormGuid").InnerText);
							foreach (Event stateEvent in state.Events)
							{
								if ((DefinitionGUID != Guid.Empty) && (stateEvent.DefinitionGuid == DefinitionGUID) && (stateEvent.InstanceGuid == InstanceGUID) && (stateEvent.SubFormGuid == SubformGUID) && (DefinitionGUID != Guid.Empty) && (stateEvent.DefinitionGuid == DefinitionGUID))
								{
									foreach (Handler handler in stateEvent.Handlers)
									{
										foreach (SourceCode.Forms.Authoring.Eventing.Action action in handler.Actions)
										{
											if (action.ActionType == ActionType.CallSmartObjectMethod && action.Method == "StartProcess" && action.Properties["ProcessName"].Equals(ProjectName + "\\" + ProcessName, StringComparison.InvariantCultureIgnoreCase))
											{
												workflowAction.ActionID = action.DefinitionGuid;
												break;
											}
										}
									}
								}
							}
						}
					}

					// Retrieve the rule IDs for any required FormsXT rules.
					ruleIds = GetRuleIds(form);
					// Remains Guid.Empty unless a rule node exists. That empty value later blocks
					// the start-button step.
					Guid sourceID = Guid.Empty;

					// Get the rule information from the XML created from the ProcessGenerate_B wizard.
					XmlNode rule = xmlProcess.SelectSingleNode("/Process/WebWorkflowView/Settings/RuleSettings/SelectedRule/Rule");
					if (rule != null)
					{
						string name = rule.SelectSingleNode("Name").InnerText;
						Guid sourceGuid = new Guid(rule.SelectSingleNode("SourceID").InnerText);
						sourceID = sourceGuid;
						string sourceType = rule.SelectSingleNode("SourceType").InnerText;
						string type = rule.SelectSingleNode("Type").InnerText;
						Guid instanceGuid = new Guid(rule.SelectSingleNode("InstanceGuid").InnerText);
						Guid subFormGuid = new Guid(rule.SelectSingleNode("SubFormGuid").InnerText);

						// Fill in the rule information.
						Guid RuleGuid = Guid.Empty;
						// The definitionGuid attribute wins over id. The GUID is translated
						// through ruleIds when GetRuleIds returned an entry for it, and used as-is
						// otherwise. With neither attribute, RuleID keeps its default.
						if (rule.Attributes["definitionGuid"] != null)
						{
							RuleGuid = new Guid(rule.Attributes["definitionGuid"].Value);

							if (ruleIds.ContainsKey(RuleGuid))
							{
								workflowRule.RuleID = ruleIds[RuleGuid];
								workflowRule.InstanceID = instanceGuid;
								workflowRule.SubformID = subFormGuid;
							}
							else
							{
								workflowRule.RuleID = RuleGuid;
								workflowRule.InstanceID = instanceGuid;
								workflowRule.SubformID = subFormGuid;
							}
						}
						else if (rule.Attributes["id"] != null)
						{
							RuleGuid = new Guid(rule.Attributes["id"].Value);

							if (ruleIds.ContainsKey(RuleGuid))
							{
								workflowRule.RuleID = ruleIds[RuleGuid];
								workflowRule.InstanceID = instanceGuid;
								workflowRule.SubformID = subFormGuid;
							}
							else
							{
								workflowRule.RuleID = RuleGuid;
								workflowRule.InstanceID = instanceGuid;
								workflowRule.SubformID = subFormGuid;
							}
						}

						// In this special situation, we actually need to get the event by name and match it with the information held in
						// our Form held in memory. If for some reason this event no longer exists, then we cannot extract the proper DefinitionGuid.
	                    if (state != null)
						{
							// Second pass: a user event whose friendly name equals the rule Name
							// ignoring case, and whose SourceGuid, parsed SourceType, EventType,
							// instance and subform all match, supplies the final RuleID and IDs.
							// With no match, the attribute-derived values stay. Enum.Parse throws
							// on names that are not enum members.
							RuleHelper ruleHelper = new RuleHelper(smartObjectServer);
							using (ruleHelper)
							{
								foreach (Event stateEvent in state.Events)
								{
									if (stateEvent.EventType == EventType.User && string.Equals(ruleHelper.GetEventFriendlyName(stateEvent, false), name, StringComparison.InvariantCultureIgnoreCase))
									{

										if (stateEvent.SourceGuid == sourceGuid) // added for same pairs of views and controls, the event fired will be more than 1
										{
											if (stateEvent.SourceType.Equals((EventSourceType)Enum.Parse(typeof(EventSourceType), sourceType, true)))
											{

												if (stateEvent.EventType.Equals((EventType)Enum.Parse(typeof(EventType), type, true)) && stateEvent.InstanceGuid == instanceGuid && stateEvent.SubFormGuid == subFormGuid)
												{
													workflowRule.RuleID = stateEvent.DefinitionGuid;
													workflowRule.InstanceID = stateEvent.InstanceGuid;
													workflowRule.SubformID = stateEvent.SubFormGuid;
													break;
												}
											}
										}
									}
								}
							}
						}

						// Fill in the workflow action information.
						XmlNode handlerID = xmlProcess.SelectSingleNode("/Process/WebWorkflowView/Settings/RuleSettings/HandlerGuid");
						// HandlerGuid and PreviousActionGuid are read without null checks; an
						// empty text leaves the corresponding ID unset.
						if (!String.IsNullOrEmpty(handlerID.InnerText))
						{
							workflowAction.HandlerID = new Guid(handlerID.InnerText);
						}

						XmlNode precedingActionID = xmlProcess.SelectSingleNode("/Process/WebWorkflowView/Settings/RuleSettings/PreviousActionGuid");
						if (precedingActionID.InnerText != "")
						{
							workflowAction.PrecedingActionID = new Guid(precedingActionID.InnerText);
						}
					
						// Overrides are rebuilt from scratch. Each child of Disabled adds an item
						// with IsEnabled false, then each child of Enabled adds one with IsEnabled
						// true. Empty text gives Guid.Empty.
						workflowRule.EventingItemOverrides.Clear();

						XmlNode overridesNode = xmlProcess.SelectSingleNode("/Process/WebWorkflowView/Settings/RuleSettings/Disabled");
						if (overridesNode != null)
						{
							foreach (XmlNode node in overridesNode)
							{
								EventingItem disabled = new EventingItem();
								if (node.InnerText != "")
								{
									disabled.ID = new Guid(node.InnerText);
								}
								else
								{
									disabled.ID = Guid.Empty;
								}
								disabled.IsEnabled = false;
								workflowRule.EventingItemOverrides.Add(disabled);
							}
						}

						overridesNode = xmlProcess.SelectSingleNode("/Process/WebWorkflowView/Settings/RuleSettings/Enabled");
						if (overridesNode != null)
						{
							foreach (XmlNode node in overridesNode)
							{
								EventingItem enabled = new EventingItem();
								if (node.InnerText != "")
								{
									enabled.ID = new Guid(node.InnerText);
								}
								else
								{
									enabled.ID = Guid.Empty;
								}
								enabled.IsEnabled = true;
								workflowRule.EventingItemOverrides.Add(enabled);
							}
						}

						// Fill in the mappings information.
						workflowAction.Mappings.Clear();
						// Each DataFields child becomes a mapping to the process data field named
						// by Name. A Value starting with "<" is parsed as a computation; any other
						// non-empty text is a literal, and an empty value maps an empty literal.
						if ((workflowAction != null) && (dataBindingsSettingsNode != null))
						{
							foreach (XmlNode field in dataBindingsSettingsNode.SelectSingleNode("DataFields").ChildNodes)
							{
								WorkflowMapping mapping = new WorkflowMapping();
								mapping.Target = new K2Field(new K2FieldPart[]
								{
								new DataFieldPart("Process", field.SelectSingleNode("Name").InnerText)
								});

								K2Field source = new K2Field();
								string val = field.SelectSingleNode("Value").InnerText;
								if (!string.IsNullOrEmpty(val) && val.StartsWith("<"))
								{
									// computation
									foreach (XElement xe in XDocument.Parse(val).Root.Elements())
									{
										try
										{
											// An ExpressionField's Template is split on '~', and
											// its fifth segment on '|'. Indexes 0, 2, 3, 4, 5, 6
											// and 7 give type, control name, control GUID, view
											// GUID, view name, instance GUID and form GUID. A Text
											// element becomes a literal, and other element names
											// add nothing.
											switch (xe.Name.ToString().ToLowerInvariant())
											{
												case "expressionfield":
													string[] tagvalue = xe.Element("Template").Value.Split(new[] { '~' })[4].Split(new[] { '|' });

													var tagtype = tagvalue[0];
													var tagcontrolname = tagvalue[2];
													var tagcontrolguid = tagvalue[3];
													var tagviewguid = tagvalue[4];
													var tagviewname = tagvalue[5];
													var taginstanceguid = tagvalue[6];
													var tagformguid = tagvalue[7];

													switch (tagtype.ToLower())
													{
														// A control without its own GUID is built from the
														// form GUID. Otherwise the overload taking the
														// control and instance GUIDs is used. Unknown tag
														// types add no part.
														case "control":
															if (string.IsNullOrEmpty(tagcontrolguid))
															{
																source.Parts.Add(new ControlPart(tagcontrolname, new Guid(tagformguid), tagviewname, new Guid(tagviewguid)));
															}
															else
															{
																source.Parts.Add(new ControlPart(tagcontrolname, new Guid(tagcontrolguid), tagviewname, new Guid(tagviewguid), new Guid(taginstanceguid)));
															}
															break;
														case "viewfield":
															source.Parts.Add(new ViewFieldPart(tagviewname, new Guid(tagviewguid), tagcontrolname, new Guid(tagcontrolguid), new Guid(taginstanceguid)));
															break;
														case "param":
															// A parameter takes its name from the view-name slot
															// of the template.
															source.Parts.Add(new FormParameterPart(tagviewname));
															break;
													}
													break;
												case "text":
													source.Parts.Add(new ValueTypePart(xe.Value));
													break;
											}
										}
										catch
										{
											// Any failure, such as a short split, a bad GUID or a
											// missing Template, adds an empty literal, so one bad
											// element does not stop the remaining elements.
											source.Parts.Add(new ValueTypePart(""));
										}
									}
								}
								else if (!string.IsNullOrEmpty(val))
								{
									source.Parts.Add(new ValueTypePart(val));
								}
								else
								{
									source.Parts.Add(new ValueTypePart(""));
								}

								mapping.Source = source;
								workflowAction.Mappings.Add(mapping);
							}


							// Add itemReference if the rule supports it.
							bool itemReferenceAdded = false;

							// These capture the primary reference's view name, view GUID and
							// instance GUID, which non-attachment secondary references reuse.
							string strViewName = "";
							string strViewGuid = "";
							string strInstanceGuid = "";

							// Retrieve the primary itemReferences.
							XmlNode itemReferenceNode = xmlProcess.SelectSingleNode("/Process/WebWorkflowView/Settings/FormSettings/ItemReference");
							if ((itemReferenceNode != null) && (!string.IsNullOrEmpty(itemReferenceNode.InnerText)))
							{
								// GetExpressionInfo yields a '|'-separated string that needs more
								// than one part. Parts 0 and 6, with itemReferenceData[2] and the
								// fifth '|' segment of itemReferenceData[4], build the target.
								// Parts 0 and 2 to 5 build the source.
								string s = GetExpressionInfo(itemReferenceNode.InnerText);
								string[] itemReferenceData = GetItemReferenceData(itemReferenceNode.InnerText);
								if (!string.IsNullOrEmpty(s))
								{
									var parts = s.Split(new[] { '|' });
									if (parts.Length > 1)
									{
										itemReferenceAdded = true;

										WorkflowMapping mapping = new WorkflowMapping();
										strViewName = parts[3];
										strViewGuid = parts[4];
										strInstanceGuid = parts[5];
										mapping.Target = new K2Field(new K2FieldPart[] {
										new FormsItemReferencePart(itemReferenceData[2], itemReferenceData[4].Split(new[] { '|' })[4], parts[0], parts[6])
									});
										mapping.Source = new K2Field(new K2FieldPart[] {
										new ViewSourcePart(parts[0], new Guid(parts[2]), parts[3], new Guid(parts[4]), new Guid(parts[5]))
									});

										workflowAction.Mappings.Add(mapping);
									}
								}
							}

							// If we have already added our primary itemReference, we'll use these same control and view IDs
							// for our secondary itemReferences.
							if (itemReferenceAdded)
							{
								// Secondary references are read only after a primary one was
								// mapped, so the captured view values are already filled.
								XmlNodeList secondaryItemReferences = xmlProcess.SelectNodes("/Process/WebWorkflowView/Settings/FormSettings/SecondaryItemRef/SmartObject");
								if (secondaryItemReferences != null)
								{


									foreach (XmlNode itemReference in secondaryItemReferences)
									{
										string GUID;
										string referenceType;
										string soName;
										string methodName;
										string viewID;
										string viewName;
										string instanceGUID;
										string serviceInstanceGUID;

										// During the new ItemReference change implementation([MaxOccurs]), it broke backward compatability. The code below will check for the new items in xml, if not found revert old behavior.
										if (itemReference.SelectSingleNode("ItemReferenceName") == null)
										{
											// When the newer ItemReferenceName node is absent, the
											// SmartObjectName text serves as the reference GUID.
											GUID = itemReference.SelectSingleNode("SmartObjectName").InnerText;
										}
										else
										{
											GUID = itemReference.SelectSingleNode("ItemReferenceName").InnerText;
										}
										if (itemReference.SelectSingleNode("ItemReferenceDisplayName") == null)
										{
											referenceType = itemReference.SelectSingleNode("SmartObjectDisplayName").InnerText;
										}
										else
										{
											referenceType = itemReference.SelectSingleNode("ItemReferenceDisplayName").InnerText;
										}
										soName = itemReference.SelectSingleNode("SmartObjectName").InnerText;
										methodName = itemReference.SelectSingleNode("Method/Name").InnerText;
										serviceInstanceGUID = itemReference.SelectSingleNode("SmartObjectSourceID").InnerText;
										instanceGUID = itemReference.SelectSingleNode("InstanceID").InnerText;
										viewID = itemReference.SelectSingleNode("ViewID").InnerText;
										viewName = itemReference.SelectSingleNode("ViewName").InnerText;

										WorkflowMapping mapping = new WorkflowMapping();

										// Attachment views are mapped with their own view name and IDs.
										if (viewName.EndsWith(Resources.AttachmentsViewPostFix, StringComparison.InvariantCultureIgnoreCase))
										{
											mapping.Target = new K2Field(new K2FieldPart[] {
										new FormsItemReferencePart(GUID, referenceType, soName, methodName)
									});
											mapping.Source = new K2Field(new K2FieldPart[] {
										new ViewSourcePart(soName, new Guid(serviceInstanceGUID), viewName, new Guid(viewID), new Guid(instanceGUID))
									});
										}
										else
										{
											// Any non-attachment view borrows the primary
											// reference's view name, view GUID and instance GUID
											// captured earlier.
											mapping.Target = new K2Field(new K2FieldPart[] {
										new FormsItemReferencePart(GUID, referenceType, soName, methodName)
									});
											mapping.Source = new K2Field(new K2FieldPart[] {
										new ViewSourcePart(soName, new Guid(serviceInstanceGUID), strViewName, new Guid(strViewGuid), new Guid(strInstanceGuid))
									});
										}

										workflowAction.Mappings.Add(mapping);
									}
								}
							}
						}
					}

					// The action is attached to the rule and the rule to the definition on every
					// pass through this block.
					workflowRule.Action = workflowAction;
					procDefSF.StartRule = workflowRule;
					//Add a Start Workflow Button on Form instance
					
					string addSP2013_Button = GetXmlValue(xmlInputData, "InputData/Property[Name='IsSharepoint2013ProcessEnabled']/Value");
					if (!string.IsNullOrEmpty(addSP2013_Button) && bool.Parse(addSP2013_Button))
					{
						Control btn = null;
						//Check if View1 exists and has start workflow button
						ViewExplorer vexp = null;
						// Requires a selected rule, and inspects only the form's first view for a
						// control named "Start Workflow Button".
						if (sourceID != Guid.Empty)
						{
							vexp = formsManager.GetViewsForForm(form.Guid);
							if (vexp.Views.Count > 0)
							{
								View v = new View(formsManager.GetViewDefinition(vexp.Views[0].Guid));
								if (v.Controls.Contains("Start Workflow Button"))
								{
									btn = v.Controls["Start Workflow Button"];
									foreach (Event e in form.Events)
									{
										// For the form's user event named Init, when its first
										// handler lacks the show-button action, a form-level
										// handler is inserted at position zero. That handler runs
										// the action when the SerialNo form parameter is blank.
										if (e.EventType == EventType.User && string.Equals(e.Name, "Init", StringComparison.InvariantCultureIgnoreCase))
										{
											//Add conditional button action
											Guid instanceid = GetInstanceId(v.Guid, form.Panels);
											if (!DoesControlPropertiesShowButtonActionExist(e.Handlers[0], instanceid, v.Guid, btn.Guid))
											{
												//Start new code added for SCW-5191
												SourceCode.Forms.Authoring.Eventing.Handler newHandler = new SourceCode.Forms.Authoring.Eventing.Handler();
												newHandler.Properties.Add("Location", "Form");
												newHandler.HandlerType = SourceCode.Forms.Authoring.Eventing.HandlerType.Standard;
												SourceCode.Forms.Authoring.Eventing.Condition condition = new SourceCode.Forms.Authoring.Eventing.Condition();
												condition.InstanceGuid = instanceid;
												condition = new SourceCode.Forms.Authoring.Eventing.Condition();
												SourceCode.Forms.Authoring.Filters.Expression expression = null;
												condition.Properties.Add("Location", "Form");
												condition.Properties.Add("Name", "SimpleBlankFormParameterCondition");
												expression = SourceCode.Forms.Authoring.Filters.Expression.FromXml("<IsBlank> <Item SourceType=\"FormParameter\" SourceID=\"SerialNo\" DataType=\"Text\" /></IsBlank>");
												condition.Expressions.Add(expression as LogicalExpression);
												newHandler.Conditions.Add(condition);

												SourceCode.Forms.Authoring.Eventing.Action actionShowButton = SetControlPropertiesShowButtonAction(instanceid, v.Guid, btn.Guid);
												newHandler.Actions.Add(actionShowButton);
												e.Handlers.Insert(0, newHandler);
												//End new code added for SCW-5191
												if (!formsManager.GetForm(form.Guid).IsCheckedOut)
												{
													// The form is checked out only if needed, then
													// redeployed with the changed Init handlers into the
													// process's category path.
													formsManager.CheckOutForm(form.Guid);
												}
												formsManager.DeployForms(form.ToXml(), xmlProcess.SelectSingleNode("/Process/WebWorkflowView/CategoryFullPath").InnerText, true);
												// Copies the server's modified date, so the
												// definition refers to the form as just deployed.
												procDefSF.ModifiedDate = formsManager.GetForm(form.Guid).ModifiedDate;
												if (modifiedDate != null)
												{
													// Written in a round-trip format with a 'T'
													// separator, trimmed fractional seconds and the zone
													// offset.
													modifiedDate.InnerText = procDefSF.ModifiedDate.ToString("yyyy-MM-dd'T'HH:mm:ss.FFFK");
												}
												XmlNode settings = xmlProcess.SelectSingleNode("/Process/WebWorkflowView/Settings/FormSettings");
												XmlElement xmlEle = xmlProcess.CreateElement("ButtonAdded");
												XmlText buttonAdded = xmlProcess.CreateTextNode("true");
												// Appends a ButtonAdded element with text "true"
												// under FormSettings, so the process XML records the
												// deployment. The break then stops after the first
												// Init event handled.
												settings.AppendChild(xmlEle);
												settings.LastChild.AppendChild(buttonAdded);
												break;
											}
										}
									}
								}
							}
						}
						
					}

					// Marks the forms definition as a first version.
					procDefSF.Version = WizardVersion.Initial;
				}

			}

			// The Process/itemReferences node is stored as the visible XML field "ItemReferences".
			// An existing field just has its value replaced. Afterwards the wizard definition is
			// marked complete on every path that reaches the end.
			if (xmlProcess.SelectSingleNode("Process/itemReferences") != null)
			{
				if (!((Process)newProcess).XmlFields.Contains("ItemReferences"))
				{
					// Describes an itemReferences root holding any number of itemReference
					// elements, each with string attributes primary, type and name.
					string schema = "<xs:schema attributeFormDefault=\"unqualified\" elementFormDefault=\"qualified\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\">";
					schema += "<xs:element name=\"itemReferences\">";
					schema += "<xs:complexType>";
					schema += "<xs:sequence>";
					schema += "<xs:element name=\"itemReference\" maxOccurs=\"unbounded\">";
					schema += "<xs:complexType>";
					schema += "<xs:attribute name=\"primary\" type=\"xs:string\" />";
					schema += "<xs:attribute name=\"type\" type=\"xs:string\" />";
					schema += "<xs:attribute name=\"name\" type=\"xs:string\" />";
					schema += "</xs:complexType>";
					schema += "</xs:element>";
					schema += "</xs:sequence>";
					schema += "</xs:complexType>";
					schema += "</xs:element>";
					schema += "</xs:schema>";

					K2Object obj = new XmlField("ItemReferences", schema);

					// We're going to manually construct this node.
					((XmlField)obj).Value = xmlProcess.SelectSingleNode("Process/itemReferences").OuterXml;

					((XmlField)obj).Hidden = false;
					((Process)newProcess).XmlFields.Add(((XmlField)obj));
				}
				else
				{
					// We're going to manually construct this node.
					((Process)newProcess).XmlFields["ItemReferences"].Value = xmlProcess.SelectSingleNode("Process/itemReferences").OuterXml;
				}
			}

			((Process)newProcess).WizardDefinition.Status = WizardStatus.Complete;
		}
	}
}
