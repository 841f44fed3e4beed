/*
 * Turns the designer's XML description of an activity into workflow authoring objects: the
 * activity itself, its client events, their actions and notification settings, hidden data fields,
 * and merge-rule metadata. CreateClientEvents builds a SharePoint workflow-integration event when
 * procDefWFI is set and an InfoPath client event when procDefIP is set. Each event gets its
 * actions first, then its outcomes, and only then is it marked complete and added to the activity.
 * The methods share class state: the process definitions, _dynamicEvents with its context values,
 * SmartObjectServer, and the xmlProcess field. The process's "WorkflowMetadata" XML field is
 * parsed, edited and written back as a string.
 */
using System;
using System.Linq;

using System.Xml;

using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.InfoPath;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process;
using SourceCode.Workflow.Design.Outcome;
using SourceCode.Workflow.Design.SharePoint;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client;
using SourceCode.WebDesigner.DynamicEvents;
using SourceCode.Workflow.Common.InfoPath;
using SourceCode.Configuration;
using SourceCode.Framework.Configuration;
using SourceCode.Workflow.Common.WorkflowIntegration;
using SourceCode.Workflow.Functions.Design;

namespace SourceCode.WebDesigner.Authoring.SharePoint
{
	public partial class GenerateProcess
	{
		/// <summary>
		/// Builds one client event for each non-null process definition and attaches it to
		/// newActivity. Settings come from the activity node's attributes and children, and from
		/// Property elements in xmlInputData matched by their Name child.
		/// </summary>
		private void CreateClientEvents(XmlDocument xmlProcess, XmlDocument xmlInputData, XmlNode activity, Activity newActivity, Process newProcess, string UserName)
		{
			//=======================================================================================
			//Create Events
			//=======================================================================================
			if (procDefWFI != null)
			{
				SharePointEvent newEvent = new SharePointEvent();
				SharePointEventItem eventItem = null;

				// The wizard definition is looked up in ConfigurationManager.Wizards by this key,
				// so that key must exist in configuration.
				newEvent.WizardDefinition = new ClientEventWizardDefinition(ConfigurationManager.Wizards["ACD8A8B9-2481-4384-BA5C-C27A160DCB4F"]);

				// All the task, form and notification settings below are written to the event
				// through this event item reference.
				eventItem = newEvent.EventItem;

				newEvent.Name = activity.Attributes["displayname"].Value;
				newEvent.Description = newActivity.Description;

				// The feature id is stored as its string form inside a single ValueTypePart.
				eventItem.FeatureId = new K2Field(new ValueTypePart(procDefWFI.FeatureID.ToString()));

				eventItem.SiteURL = new K2Field(new ValueTypePart(GetXmlValue(xmlInputData, "InputData/Property[Name='SiteUrl']/Value")));

				eventItem.TaskForm.Name = new K2Field(new ValueTypePart(GetXmlValue(xmlInputData, "InputData/Property[Name='TaskFormName']/Value")));
				// The task form is set up as a specified ASPX action task; its URL is stored as a
				// plain string, while the name and content type are wrapped in K2Fields.
				eventItem.TaskForm.FormsSource = FormsSources.Specify;
				eventItem.TaskForm.ContentTypeID = new K2Field(new ValueTypePart(GetXmlValue(xmlInputData, "InputData/Property[Name='ContentTypeID']/Value")));
				eventItem.TaskForm.URL = GetXmlValue(xmlInputData, "InputData/Property[Name='TaskFormURL']/Value");
				eventItem.TaskForm.TaskType = TaskTypes.ActionTask;
				eventItem.TaskForm.FormsTechnology = FormsTechnologies.ASPX;

				//Set WF integration notification
				if (activity.SelectSingleNode("Notification") != null)
				{
					// Notification is on only when the node's text is "true" in any letter case;
					// any other text, or a missing node, sets it to false.
					if (activity.SelectSingleNode("Notification").InnerText.ToLower() == "true")
					{
						eventItem.Notification = true;
						// Without a ClientEmail/Email node, Notification stays true but no custom
						// message is set and UseCustomNotification is left unchanged.
						XmlNode clientEmail = activity.SelectSingleNode("ClientEmail/Email");
						if (clientEmail != null)
						{
							//Set notification subject...
							if (String.IsNullOrEmpty(clientEmail.SelectSingleNode("Subject").InnerText))
								eventItem.NotificationMessage.Subject = new K2Field(new ValueTypePart(activity.Attributes["displayname"].Value + " " + Resources.Notification));
							else
								eventItem.NotificationMessage.Subject = _dynamicEvents.GetValue(clientEmail.SelectSingleNode("Subject").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
							// Both subject branches force the value type to string.
							eventItem.NotificationMessage.Subject.ValueType = typeof(string);
							
							//Set notification message...
							if (clientEmail.Attributes["sendAsHtml"].Value.ToLower() == "true")
							{
                                // The MailTemplate attribute is checked for null before it is
                                // read, so an Expression without it simply leaves IsHTMLTemplate
                                // unset.
                                if (clientEmail.SelectSingleNode("Message/Expression").Attributes["MailTemplate"] != null && clientEmail.SelectSingleNode("Message/Expression").Attributes["MailTemplate"].Value.ToLower() == "true")
                                {
                                    eventItem.NotificationMessage.IsHTMLTemplate = true;
                                }

								eventItem.NotificationMessage.HTMLEmail = true;
								// HTML bodies are resolved with the flag set to true, the only
								// place in this branch that does so; the resulting parts are
								// copied into the cleared existing Body rather than replacing the
								// Body object.
								K2Field Message = _dynamicEvents.GetValue(clientEmail.SelectSingleNode("Message").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, true, _CurrentEnvironment);
								eventItem.NotificationMessage.Body.Parts.Clear();
								for (int i = 0; i < Message.Parts.Count; i++)
								{
									eventItem.NotificationMessage.Body.Parts.Add(Message.Parts[i]);
								}
							}
							else
							{
                                // Plain-text bodies replace the whole Body field with the resolved
                                // value.
                                eventItem.NotificationMessage.HTMLEmail = false;
                                eventItem.NotificationMessage.Body = _dynamicEvents.GetValue(clientEmail.SelectSingleNode("Message").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
                            }
							// Custom notification is turned on only when an email node exists.
							eventItem.UseCustomNotification = true;

							// Cc, Bcc and Attachments are each optional: a missing node or empty
							// text leaves the message's existing value in place.
							if ((clientEmail.SelectSingleNode("Cc") != null) && !string.IsNullOrEmpty(clientEmail.SelectSingleNode("Cc").InnerText))
								eventItem.NotificationMessage.Cc = _dynamicEvents.GetValue(clientEmail.SelectSingleNode("Cc").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);

							if ((clientEmail.SelectSingleNode("Bcc") != null) && !string.IsNullOrEmpty(clientEmail.SelectSingleNode("Bcc").InnerText))
								eventItem.NotificationMessage.Bcc = _dynamicEvents.GetValue(clientEmail.SelectSingleNode("Bcc").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);

							if ((clientEmail.SelectSingleNode("Attachments") != null) && !string.IsNullOrEmpty(clientEmail.SelectSingleNode("Attachments").InnerText))
								eventItem.NotificationMessage.Attachments = _dynamicEvents.GetValue(clientEmail.SelectSingleNode("Attachments").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
							
						}
					}
					else
					{
						eventItem.Notification = false;
					}
				}
				else
				{
					eventItem.Notification = false;
				}

				//=======================================================================================
				// Get actions
				//=======================================================================================
				CreateEventActions(activity, newEvent, newProcess);

				//=======================================================================================
				// Creating WF integration outcomes
				//=======================================================================================
				CreateOutcomes(newActivity, activity, xmlProcess, newProcess);

				newEvent.WizardDefinition.Status = WizardStatus.Complete;
				newActivity.Events.Add(newEvent);
				// The succeeding rule is synced only after the event has been added to
				// newActivity.
				Common.SyncActivityAndEventSucceedingRule(newEvent);

				// These add hidden memo fields named after the activity; the SharePoint fields
				// come first, then the runtime data fields, then the runtime fields.
				AddSharePointActivityFields(ref activity, ref newActivity);
				AddRuntimeActivityDataFields(ref activity, ref newActivity);
				AddRuntimeActivityFields(ref activity, ref newActivity);
			}

			//=======================================================================================
			//Create Events
			//=======================================================================================
			if (procDefIP != null)
			{
				InfoPathClientEvent newEvent = new InfoPathClientEvent();
				InfoPathClientEventItem eventItem = null;

				newEvent.WizardDefinition = new InfoPathWizardDefinition();
				newEvent.WizardDefinition.RegisteredItem = ConfigurationManager.Wizards["InfoPath Client Event Wizard"];
				// The InfoPath succeeding rule is added right after the wizard definition, before
				// the names and form template are set.
				newEvent.AddInfoPathSucceedingRule();

				eventItem = newEvent.EventItem;

				// Name and description are both the display name plus " Event", e.g. "Review"
				// becomes "Review Event".
				newEvent.Name = activity.Attributes["displayname"].Value + " Event";
				newEvent.Description = activity.Attributes["displayname"].Value + " Event";

				//==========================================
				// Setup form template item
				//==========================================
				eventItem.FormTemplate = procDefIP.FormTemplates[0];
				// The What/View value is used both as the event's form view and, below, as the
				// action control's view.
				eventItem.FormTemplateView = activity.SelectSingleNode("What/View").Attributes["value"].Value;

				TaskActionControl actionControl = new TaskActionControl();

				actionControl.View = activity.SelectSingleNode("What/View").Attributes["value"].Value;

				// A client event without Where/ActionControl stops generation with a message for
				// the user.
				if (activity.SelectSingleNode("Where/ActionControl") == null)
					throw new Exception("Please select the action control on all client events.");
				
				string[] actionControlSplit;
				try
				{
					// The value attribute normally holds two parts separated by '|'. If reading it
					// throws, the Field text is split on '~', its fifth segment (index 4) is
					// taken, and that is split on '|', so "a~b~c~d~X|Y" yields ["X","Y"].
					actionControlSplit = activity.SelectSingleNode("Where/ActionControl").Attributes["value"].Value.Split('|');
				}
				catch
				{
					actionControlSplit = activity.SelectSingleNode("Where/ActionControl/Field").InnerText.Split('~')[4].Split('|');
				}

				// The two parts go in reverse order: for "X|Y", Y is the third constructor
				// argument and X the fourth.
				actionControl.DataSourcePath = new K2Field(new XmlFieldPart("Process", eventItem.FormTemplate.XmlFieldName, actionControlSplit[1], actionControlSplit[0]));
				actionControl.UpdateControl = true;

				eventItem.FormTemplate.TaskActionControls.Add(actionControl);

				//Set InfoPath notification
				if (activity.SelectSingleNode("Notification") != null)
				{
					if (activity.SelectSingleNode("Notification").InnerText.ToLower() == "true")
					{
						eventItem.Notification = true;
						XmlNode clientEmail = activity.SelectSingleNode("ClientEmail/Email");
						if (clientEmail != null)
						{
							// Unlike the SharePoint branch, the resolved subject is appended as a
							// part of the existing Subject, and an empty subject gets no fallback
							// text.
							eventItem.NotificationMessage.Subject.Parts.Add(_dynamicEvents.GetValue(clientEmail.SelectSingleNode("Subject").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment));

							if (clientEmail.Attributes["sendAsHtml"].Value.ToLower() == "true")
							{
								eventItem.NotificationMessage.HTMLEmail = true;
								// Both body variants append the resolved value to the existing
								// Body parts; only the HTML case passes true.
								eventItem.NotificationMessage.Body.Parts.Add(_dynamicEvents.GetValue(clientEmail.SelectSingleNode("Message").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, true, _CurrentEnvironment));
							}
							else
							{
								eventItem.NotificationMessage.HTMLEmail = false;
								eventItem.NotificationMessage.Body.Parts.Add(_dynamicEvents.GetValue(clientEmail.SelectSingleNode("Message").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment));
							}
							eventItem.UseCustomNotification = true;

							if ((clientEmail.SelectSingleNode("Cc") != null) && !string.IsNullOrEmpty(clientEmail.SelectSingleNode("Cc").InnerText))
								eventItem.NotificationMessage.Cc = _dynamicEvents.GetValue(clientEmail.SelectSingleNode("Cc").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);

							if ((clientEmail.SelectSingleNode("Bcc") != null) && !string.IsNullOrEmpty(clientEmail.SelectSingleNode("Bcc").InnerText))
								eventItem.NotificationMessage.Bcc = _dynamicEvents.GetValue(clientEmail.SelectSingleNode("Bcc").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);

							if ((clientEmail.SelectSingleNode("Attachments") != null) && !string.IsNullOrEmpty(clientEmail.SelectSingleNode("Attachments").InnerText))
								eventItem.NotificationMessage.Attachments = _dynamicEvents.GetValue(clientEmail.SelectSingleNode("Attachments").InnerXml, newProcess, newActivity, SmartObjectServer.Clone<K2Field>(), _ContextType, false, _CurrentEnvironment);
						}
					}
					else
					{
						eventItem.Notification = false;
					}
				}
				else
				{
					eventItem.Notification = false;
				}

				// Completed forms are saved to a SharePoint workspace. The site and library are
				// read with absolute paths straight from the input data, using the keys SPSiteURL
				// and FormLibraryTitle rather than the SiteUrl key used above.
				eventItem.SaveFormLocation = FormTemplateLocations.SharePointWorkspace;
				eventItem.SaveFormSPSiteUrl = new K2Field(new ValueTypePart(xmlInputData.SelectSingleNode("/InputData/Property[Name='SPSiteURL']/Value").InnerText));
				eventItem.SaveFormDocumentLibraryTitle = new K2Field(new ValueTypePart(xmlInputData.SelectSingleNode("/InputData/Property[Name='FormLibraryTitle']/Value").InnerText));

				//=======================================================================================
				// Get actions
				//=======================================================================================
				CreateEventActions(activity, newEvent, newProcess);

				//=======================================================================================
				// Creating InfoPath outcomes
				//=======================================================================================
				CreateIPOutcomes(newActivity, activity, xmlProcess, newProcess);

				newEvent.WizardDefinition.Status = WizardStatus.Complete;
				newActivity.Events.Add(newEvent);

				//==========================================
				// Add InfoPath task form data fields
				//==========================================
				newEvent.AddTaskFormsDataFields();
			}
		}
		#region AddRuntimeActivityFields
		/// <summary>
		/// Adds activity runtime fields XML exposed on Outcome designers.
		/// </summary>
		/// <param name="activity"></param>
		/// <param name="newActivity"></param>
		private void AddRuntimeActivityFields(ref XmlNode activity, ref Activity newActivity)
		{
			// Creates a hidden, on-demand memo field named "<activity name>_WDRuntimeTaskFields",
			// e.g. "Approve_WDRuntimeTaskFields". It holds the whole What/RuntimeFields element as
			// XML, or an empty string when that element is absent, and it is added to the
			// process's data fields, not the activity's.
			DataField fld = new DataField();
			fld.Name = newActivity.Name + "_WDRuntimeTaskFields";
			fld.Hidden = true;
			fld.OnDemand = true;
			fld.Log = false;
			fld.Audit = false;
			fld.Type = DataTypes.Memo;
			fld.Value = "";
			if (activity.SelectSingleNode("What/RuntimeFields") != null)
			{
				fld.Value = activity.SelectSingleNode("What/RuntimeFields").OuterXml.ToString();
			}
			newActivity.Process.DataFields.Add(fld);
		}
		#endregion

		#region AddSharePointActivityFields
		/// <summary>
		/// Adds Activity-Level SharePoint Fields on the Activity
		/// </summary>
		/// <param name="activity"></param>
		/// <param name="newActivity"></param>
		private void AddSharePointActivityFields(ref XmlNode activity, ref Activity newActivity)
		{
			//=====================
			// Add SharePoint Fields 
			//=====================
			DataField sharePointField = new DataField();
			// Same pattern as the runtime fields: "<activity name>_WDSharePointTaskFields" holds
			// the What/Fields element's outer XML, or "" when it is absent, at process level.
			sharePointField.Name = newActivity.Name + "_WDSharePointTaskFields";
			sharePointField.Hidden = true;
			sharePointField.OnDemand = true;
			sharePointField.Log = false;
			sharePointField.Audit = false;
			sharePointField.Type = DataTypes.Memo;
			sharePointField.Value = "";
			if (activity.SelectSingleNode("What/Fields") != null)
			{
				sharePointField.Value = activity.SelectSingleNode("What/Fields").OuterXml.ToString();
			}
			newActivity.Process.DataFields.Add(sharePointField);
		}
		#endregion

		#region Activity
		/// <summary>
		/// Joins the display names of the MergeRule/Outcome nodes with '|', e.g.
		/// "Approved|Rejected", and stores the result in the metadata; it is an empty string when
		/// there are none. It then installs a code-based preceding rule on the activity.
		/// </summary>
		private void CreateActivityMergeRule(XmlNode activity, Activity newActivity, XmlDocument xmlProcess, Process newProcess, int Count)
		{
			//=======================================================================================
			// Create Activity
			//=======================================================================================
			XmlNodeList xOutcomes = activity.SelectNodes("MergeRule/Outcome");
			String MergeRuleOutcomes = "";

			for (int intLoop = 0; intLoop < xOutcomes.Count; intLoop++)
			{
				if (MergeRuleOutcomes == "")
				{
					// The first name is taken alone, so the joined string never starts with a
					// separator.
					MergeRuleOutcomes = xOutcomes[intLoop].Attributes["displayname"].Value;
				}
				else
				{
					MergeRuleOutcomes = MergeRuleOutcomes + "|" + xOutcomes[intLoop].Attributes["displayname"].Value;
				}
			}

			//Set the merge rule comparison in metadata xml
			XmlDocument xmlWorkflowMetadata = new XmlDocument();
			xmlWorkflowMetadata.LoadXml(newProcess.XmlFields["WorkflowMetadata"].Value);
			// The metadata activity is matched by newActivity.Name against its displayname
			// attribute. If no ResultCompare node exists (it is created by
			// AddMergeRuleDataFields), the outcome list is not saved and the metadata is left
			// unchanged.
			if (xmlWorkflowMetadata.SelectSingleNode("ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/ResultCompare") != null)
			{
				xmlWorkflowMetadata.SelectSingleNode("ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]/ResultCompare").InnerText = MergeRuleOutcomes;
				//update workflow metadata xml in process
				newProcess.XmlFields["WorkflowMetadata"].Value = xmlWorkflowMetadata.OuterXml;
			}

			string DefaultRule;
			//Set default rule
			DefaultRule = Resources.ActivityMergeRule;

			CodeFile xCodeFile;
			xCodeFile = new CodeFile();
			xCodeFile.Content = DefaultRule;
			xCodeFile.OriginalFileName = "@safeitemname@" + Count.ToString() + ".cs";
			// Any preceding rule already on the activity is replaced by a new default rule whose
			// code extender holds only this file.
			newActivity.PrecedingRule = new DefaultPrecedingRule();
			newActivity.PrecedingRule.Extender = new CodeExtender();
			((newActivity.PrecedingRule.Extender as CodeExtender).CodeFiles).Add(xCodeFile);

		}
		#endregion

		/// <summary>
		/// Fills newActivity from its XML node. An activity that no line ends at is treated as the
		/// start activity: its outcomes are built on newProcess.StartActivity. Every other activity
		/// gets defaults, a destination type, escalations, a wizard and data fields.
		/// </summary>
		private void CreateActivity(XmlNode activity, Activity newActivity, XmlDocument xmlProcess, Process newProcess)
		{
			//=======================================================================================
			// Create Activity
			//=======================================================================================
			XmlNode xLine = xmlProcess.SelectSingleNode("Process/Lines/Line[@endactivity=" + XPathLiteral(activity.Attributes["name"].Value) + "]");
			// The incoming line is matched by activity name first and by guid only when the name
			// finds nothing.
			if (xLine == null && activity.Attributes["guid"] != null)
			{
				xLine = xmlProcess.SelectSingleNode("Process/Lines/Line[@endactivity='" + activity.Attributes["guid"].Value + "']");
			}

			if (xLine == null)
			{
				// Create new Start Activity, get properties from the standard process.
				if (activity.Attributes["guid"] != null)
					newActivity.Guid = new Guid(activity.Attributes["guid"].Value);

				newActivity.Name = activity.Attributes["name"].Value;
				newActivity.DisplayName = activity.Attributes["displayname"].Value;

				// A Description child is required in both branches; its text is read directly.
				newActivity.Description = activity.SelectSingleNode("Description").InnerText;
				newActivity.Transaction = false;

				if (procDefIP != null)
					CreateIPOutcomes(newProcess.StartActivity, activity, xmlProcess, newProcess);
				else
					CreateOutcomes(newProcess.StartActivity, activity, xmlProcess, newProcess);

			}
			else
			{
				if (activity.Attributes["guid"] != null)
					newActivity.Guid = new Guid(activity.Attributes["guid"].Value);
				newActivity.Name = activity.Attributes["name"].Value;
				newActivity.DisplayName = activity.Attributes["displayname"].Value;

				newActivity.Description = activity.SelectSingleNode("Description").InnerText;
				newActivity.ExpectedDuration = 0;
				newActivity.MetaData = "";
				newActivity.Priority = 1;
				newActivity.Slots = 0;
				newActivity.Transaction = false;
				// Serial is chosen only when the attribute is exactly "True" (case-sensitive); any
				// other value, or no attribute, gives Parallel. Without a Destinations node the
				// type is left unchanged.
				if (activity.SelectSingleNode("Destinations") != null)
				{
					if (activity.SelectSingleNode("Destinations").Attributes["serial"] != null)
					{
						if (activity.SelectSingleNode("Destinations").Attributes["serial"].Value == "True")
						{
							newActivity.Type = ActivityTypes.Serial;
						}
						else
						{
							newActivity.Type = ActivityTypes.Parallel;
						}
					}
					else
					{
						newActivity.Type = ActivityTypes.Parallel;
					}
				}


				// Single and multiple escalations are independent; an activity may have both nodes
				// and then gets both.
				if (activity.SelectSingleNode("Escalation") != null)
				{
					CreateActivityEscalations(activity, newActivity, newProcess);
				}

				if (activity.SelectSingleNode("MultiEscal") != null)
				{
					CreateActivityMultiEscalations(activity, newActivity, newProcess);
				}

				//Fake activity wizard
				SourceCode.Configuration.WizardElement wizardElement = ConfigurationManager.Wizards["Default Activity Wizard"];
				// The default activity wizard is attached and marked complete straight away.
				newActivity.WizardDefinition = new DefaultWizardDefinition(wizardElement);
				newActivity.WizardDefinition.Status = WizardStatus.Complete;

				//Add fields...
				CreateActivityDataFields("Status", newActivity, "");
				CreateActivityDataFields("ActivityName", newActivity, activity.Attributes["name"].Value);
			}
		}

		/// <summary>
		/// Adds activity specific data fields needed by merge rules
		/// </summary>
		/// <param name="newProcess"></param>
		/// <param name="newActivity"></param>
		private void AddMergeRuleDataFields(Process newProcess, Activity newActivity)
		{
			//set merge rule data fields in the workflow metadata !
			XmlDocument xmlWorkflowMetadata = new XmlDocument();
			// Adds empty ResultRecorder and ResultCompare elements to the activity's metadata
			// entry when they are missing, so repeated calls add nothing more. The XML is written
			// back only when the entry was found.
			xmlWorkflowMetadata.LoadXml(newProcess.XmlFields["WorkflowMetadata"].Value);
			// The displayname lookup uses the activity Name, which is quoted as an XPath
			// string literal.
			XmlNode xMetadataActivity = xmlWorkflowMetadata.SelectSingleNode("ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]");
			if (xMetadataActivity != null) {
				if(xMetadataActivity.SelectSingleNode("ResultRecorder") == null) {
					XmlNode xRecorder = xmlWorkflowMetadata.CreateElement("ResultRecorder");
					xMetadataActivity.AppendChild(xRecorder);
				}
				if(xMetadataActivity.SelectSingleNode("ResultCompare") == null) {
					XmlNode xRecorder = xmlWorkflowMetadata.CreateElement("ResultCompare");
					xMetadataActivity.AppendChild(xRecorder);
				}
				//update workflow metadata xml in process
				newProcess.XmlFields["WorkflowMetadata"].Value = xmlWorkflowMetadata.OuterXml;
			}
		}

		/// <summary>
		/// Returns the value as an XPath string literal, whatever quotes it contains.
		/// </summary>
		private static string XPathLiteral(string value)
		{
			// With no single quote the value is wrapped in single quotes; with only single quotes
			// it is wrapped in double quotes, e.g. O'Brien becomes "O'Brien".
			if (!value.Contains("'"))
				return "'" + value + "'";
			if (!value.Contains("\""))
				return "\"" + value + "\"";
			// With both quote kinds, each single quote becomes its own double-quoted piece inside
			// concat, e.g. a'b"c becomes concat('a',"'",'b"c').
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}

		private void CreateActivityDataFields(string Field, Activity newActivity, string Value)
		{
			DataField fld = null;

			// Creates a hidden, on-demand memo field in the Configuration category, with logging
			// and audit off, on the activity itself.
			fld = new DataField(DataTypes.Memo);
			fld.Name = Field;
			fld.Category = ConfigurationManager.FieldCategories["Configuration"].Value;

			fld.Value = Value;
			fld.OnDemand = true;
			fld.Hidden = true;
			fld.Log = false;
			fld.Audit = false;
			newActivity.DataFields.Add(fld);
		}

		private string GetActivityAttributeFromId(string activityid, string attributeName)
		{
			string xpathQuery = "Process/Activities/Activity[@guid='" + activityid + "']";
			// Reads the class-level xmlProcess, not a parameter, and returns an empty string when
			// no activity has that guid.
			XmlNode xNode = xmlProcess.SelectSingleNode(xpathQuery);
			if (xNode != null)
			{
				return xNode.Attributes[attributeName].Value;
			}
			else
				return "";
		}

		private void CreateEventActions(XmlNode activity, Event newEvent, Process newProcess)
		{
			//Create actions
			string xPathActions = "Actions/Action";
			XmlNodeList xActions = activity.SelectNodes(xPathActions);
			// Clears existing actions so the event ends up with exactly one action per
			// Actions/Action node, or with a single default action when there are none.
			newEvent.Actions.Clear();

			EventAction newAction = null;
			for (int i = 0; i < xActions.Count; i++)
			{
				newAction = new EventAction();
				// SharePoint events get SharePoint outcome actions, and all others get default
				// outcome actions.
				if (procDefWFI != null)
				{
					newAction.ActionItem = new SharePointOutcomeAction();
				}
				else
					newAction.ActionItem = new DefaultOutcomeAction();
				// The action name comes from the name attribute and the description from the
				// node's text.
				newAction.Name = xActions[i].Attributes["name"].Value;
				newAction.Description = xActions[i].InnerText;
				// BatchProcessed is true only for the text "true" (any letter case) and false for
				// other text. Without the node, it defaults to false for SharePoint events and
				// true otherwise.
				if (activity.SelectSingleNode("BatchProcessed") != null)
				{
					if (activity.SelectSingleNode("BatchProcessed").InnerText.ToLower() == "true")
					{
						newAction.BatchProcessed = true;
					}
					else
					{
						newAction.BatchProcessed = false;
					}
				}
				else if (procDefWFI != null)
					newAction.BatchProcessed = false;
				else
					newAction.BatchProcessed = true;

				newEvent.Actions.Add(newAction);
			}

			// With no Action nodes, one action named and described from resources is added, using
			// the same item type and batch rules.
			if (newEvent.Actions.Count == 0)
			{
				newAction = new EventAction();
				if (procDefWFI != null)
					newAction.ActionItem = new SharePointOutcomeAction();
				else
					newAction.ActionItem = new DefaultOutcomeAction();
				newAction.Name = Resources.ActionName;
				newAction.Description = Resources.ActionDescription;

				if (activity.SelectSingleNode("BatchProcessed") != null)
				{
					if (activity.SelectSingleNode("BatchProcessed").InnerText.ToLower() == "true")
					{
						newAction.BatchProcessed = true;
					}
					else
					{
						newAction.BatchProcessed = false;
					}
				}
				else if (procDefWFI != null)
					newAction.BatchProcessed = false;
				else
					newAction.BatchProcessed = true;

				newEvent.Actions.Add(newAction);
			}
		}

	}
}
