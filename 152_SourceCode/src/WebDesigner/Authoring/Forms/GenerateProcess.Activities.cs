/*
 * Turns activity nodes from a designer process XML document into workflow authoring objects:
 * activities with their type, escalations, wizard, data fields, merge rules and event actions,
 * plus plugin-built client events and guid lookups over a form. Several helpers edit the process's
 * "WorkflowMetadata" XML field by loading it into a fresh XmlDocument, changing it and writing
 * OuterXml back. CreateActivityMergeRule only fills a ResultCompare element that already exists,
 * and AddMergeRuleDataFields is what adds that element when it is missing. XPathLiteral quotes
 * names before they are placed inside XPath queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Xml;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Outcome;

namespace SourceCode.WebDesigner.Authoring.Forms
{
	public partial class GenerateProcess
	{
		/// <summary>
		/// Maps each form event guid to its definition guid across all states. An event guid
		/// seen again in a later state keeps the definition guid of its first state.
		/// </summary>
		private Dictionary<Guid, Guid> GetRuleIds(SourceCode.Forms.Authoring.Form form)
		{
			Dictionary<Guid, Guid> ruleIds = new Dictionary<Guid, Guid>();
			foreach (SourceCode.Forms.Authoring.Eventing.State state in form.States)
			{
				foreach (SourceCode.Forms.Authoring.Eventing.Event formEvent in state.Events)
				{
					if (!ruleIds.ContainsKey(formEvent.Guid))
						ruleIds.Add(formEvent.Guid, formEvent.DefinitionGuid);
				}
			}
			return ruleIds;
		}

		/// <summary>
		/// Maps each area item guid, across every panel and area of the form, to its view guid;
		/// when an item guid repeats, the ContainsKey check keeps the view guid of its first
		/// occurrence.
		/// </summary>
		private Dictionary<Guid, Guid> GetViewIds(SourceCode.Forms.Authoring.Form form)
		{
			Dictionary<Guid, Guid> viewIds = new Dictionary<Guid, Guid>();
			foreach (SourceCode.Forms.Authoring.Panel panel in form.Panels)
			{
				foreach (SourceCode.Forms.Authoring.Area area in panel.Areas)
				{
					foreach (SourceCode.Forms.Authoring.AreaItem item in area.Items)
					{
						if (!viewIds.ContainsKey(item.Guid))
							viewIds.Add(item.Guid, item.ViewGuid);
					}
				}
			}
			return viewIds;
		}

		/// <summary>
		/// Returns the activity's form ModifiedDate, or the current local time when the activity
		/// has none. It can also change the activity XML first: when the process FormSettings has
		/// both ButtonAdded and Form, and the activity's form has the same form guid, the
		/// process-level date is copied into the activity's existing ModifiedDate node, so the
		/// returned date is the view's date.
		/// </summary>
		private DateTime GetModifiedDate(System.Xml.XmlDocument xmlProcess, System.Xml.XmlNode activity)
		{
			// Default value of modified date
			DateTime returnValue = DateTime.Now;

			//ButtonAdded should exist, but kept here for backward compatability
			System.Xml.XmlNode webWorkflowViewSettingsFormSettings = xmlProcess.SelectSingleNode("/Process/WebWorkflowView/Settings/FormSettings");
			if (webWorkflowViewSettingsFormSettings != null && webWorkflowViewSettingsFormSettings.SelectSingleNode("ButtonAdded") != null && webWorkflowViewSettingsFormSettings.SelectSingleNode("Form") != null)
			{
				#region Update the modified date node where form settings button is enabled and form is the same.
				System.Xml.XmlNode webWorkflowViewSettingsFormModifiedDateElem = webWorkflowViewSettingsFormSettings.SelectSingleNode("ModifiedDate");
				string webWorkflowViewSettingsFormFormGuid = GetFormGuid(webWorkflowViewSettingsFormSettings.SelectSingleNode("Form").InnerText);
				System.Xml.XmlNode activityFormSettings = activity.SelectSingleNode("FormPluginData/FormSettings/Form");
				// The form guids are compared ignoring case, and the copy happens only when the
				// process-level ModifiedDate exists; no activity node is created if it is missing.
				if (activityFormSettings != null && GetFormGuid(activityFormSettings.InnerText).Equals(webWorkflowViewSettingsFormFormGuid, StringComparison.OrdinalIgnoreCase) && webWorkflowViewSettingsFormModifiedDateElem != null)
				{
					//Overwrite the activity plugin modified date with the view modified date.
					System.Xml.XmlNode activityFormModifiedDate = activity.SelectSingleNode("FormPluginData/FormSettings/ModifiedDate");
					if (activityFormModifiedDate != null)
					{
						activityFormModifiedDate.InnerText = webWorkflowViewSettingsFormModifiedDateElem.InnerText;
					}
				}
				#endregion
			}

			// If there is a value of modified date
			if (activity.SelectSingleNode("FormPluginData/FormSettings/ModifiedDate") != null)
			{
				// DateTime.Parse uses the current culture and throws FormatException on text it
				// cannot read.
				returnValue = DateTime.Parse(activity.SelectSingleNode("FormPluginData/FormSettings/ModifiedDate").InnerText);
			}

			return returnValue;
		}
		/// <summary>
		/// Creates the activity's plugin by reflection from the assembly and class named under
		/// Plugin/FormPlugin/EventWizard. The plugin receives the host server connection when it
		/// has SetHostServer, then builds the client event through CreateDynamicClientEvent, which
		/// also gets the shared _dynamicEvents collection and the server and context settings.
		/// </summary>
		private void CreateDynamicClientEvents(System.Xml.XmlDocument xmlProcess, System.Xml.XmlDocument xmlInputData, System.Xml.XmlNode activity, Activity newActivity, Process newProcess, string UserName)
		{
			#region Managed Forms

			object plugin = null;

			try
			{
				// Without an Assembly node there is nothing to load, so the activity display name
				// is reported in a MissingFieldException.
				if (activity.SelectSingleNode("Plugin/FormPlugin/EventWizard/Assembly") == null)
				{
					throw new MissingFieldException(string.Format(Resources.ActivityPluginMissing, activity.Attributes["displayname"].Value));
				}
				plugin = SourceCode.WebDesigner.Utils.ReflectionUtils.GetAssemblyTypeInstance(activity.SelectSingleNode("Plugin/FormPlugin/EventWizard/Assembly").InnerText, activity.SelectSingleNode("Plugin/FormPlugin/EventWizard/Class").InnerText);

				MethodInfo setHostServerType = SourceCode.WebDesigner.Utils.ReflectionUtils.GetMethodByType(plugin.GetType(), "SetHostServer");
				if (setHostServerType != null)
				{
					setHostServerType.Invoke(plugin, new object[] { HostServerConnection });
				}

				// The method is invoked by reflection, so this argument array must match the
				// plugin method's parameter order and types exactly.
				SourceCode.WebDesigner.Utils.ReflectionUtils.GetMethodByType(plugin.GetType(), "CreateDynamicClientEvent")
					.Invoke(plugin, new object[] { xmlProcess, xmlInputData, activity, newActivity, newProcess, UserName, _dynamicEvents, this.SmartObjectServer, this.smartObjectServer, _ContextType, _CurrentEnvironment });
			}
			finally
			{
				plugin = null;
			}
			#endregion
		}
		/// <summary>
		/// Adds a hidden, on-demand, unlogged and unaudited XML field to the process, not to the
		/// activity, named after the activity; for example, activity "Approve" gives
		/// "Approve_WDRuntimeTaskFields". Its value is the full outer XML of What/RuntimeFields,
		/// element included, or an empty string when that node is absent.
		/// </summary>
		private void AddRuntimeActivityFields(ref System.Xml.XmlNode activity, ref Activity newActivity)
		{
			DataField RuntimeFields = new DataField();
			RuntimeFields.Name = newActivity.Name + "_WDRuntimeTaskFields";
			RuntimeFields.Hidden = true;
			RuntimeFields.OnDemand = true;
			RuntimeFields.Log = false;
			RuntimeFields.Audit = false;
			RuntimeFields.MetaData = ConfigurationManager.FieldCategories["System"].Value;
			RuntimeFields.Type = DataTypes.XML;
			RuntimeFields.Value = "";

			if (activity.SelectSingleNode("What/RuntimeFields") != null)
			{
				RuntimeFields.Value = activity.SelectSingleNode("What/RuntimeFields").OuterXml.ToString();
			}
			newActivity.Process.DataFields.Add(RuntimeFields);
		}

		/// <summary>
		/// Joins the activity attribute of every MergeRule/Outcome with "|", so outcomes A, B, C
		/// give "A|B|C" and no outcomes give an empty string. The result goes into ResultCompare of
		/// the metadata activity whose name matches. The preceding rule is then replaced by a
		/// default rule whose code extender holds the merge-rule code resource; Count makes each
		/// generated file name distinct.
		/// </summary>
		private void CreateActivityMergeRule(System.Xml.XmlNode activity, Activity newActivity, System.Xml.XmlDocument xmlProcess, Process newProcess, int Count)
		{
			#region Setup Merge Rule
			System.Xml.XmlNodeList outcomes = activity.SelectNodes("MergeRule/Outcome");
			string outcomeResultMatch = "";
			for (int outcomeCounter = 0; outcomeCounter < outcomes.Count; outcomeCounter++)
			{
				// The first value is taken as is so that the joined string has no leading
				// separator.
				if (outcomeResultMatch == "")
				{
					outcomeResultMatch = outcomes[outcomeCounter].Attributes["activity"].Value;
				}
				else
				{
					outcomeResultMatch += "|" + outcomes[outcomeCounter].Attributes["activity"].Value;
				}
			}

			XmlDocument result = new XmlDocument();
			result.LoadXml(newProcess.XmlFields["WorkflowMetadata"].Value);
			XmlNode resultCompare = result.SelectSingleNode("ReferenceFields/Activity[@name=" + XPathLiteral(newActivity.Name) + "]/ResultCompare");
			if (resultCompare != null)
			{
				resultCompare.InnerText = outcomeResultMatch;
				newProcess.XmlFields["WorkflowMetadata"].Value = result.OuterXml;
			}

			string strCode = Resources.ActivityMergeRule;
			CodeFile codeFile = new CodeFile();
			codeFile.Content = strCode;
			codeFile.OriginalFileName = "@safeitemname@" + Count.ToString() + ".cs";
			newActivity.PrecedingRule = (PrecedingRule)new DefaultPrecedingRule();
			newActivity.PrecedingRule.Extender = (Extender)new CodeExtender();
			(newActivity.PrecedingRule.Extender as CodeExtender).CodeFiles.Add(codeFile);
			#endregion

		}

		/// <summary>
		/// An activity that no line ends at is treated as the start. Lines are matched by activity
		/// name first, then by guid. For the start, only identity fields are set and outcomes are
		/// built on the process's StartActivity. Any other activity also gets defaults, its type,
		/// escalations, the default wizard and an empty "Status" data field.
		/// </summary>
		private void CreateActivity(System.Xml.XmlNode activity, Activity newActivity, System.Xml.XmlDocument xmlProcess, Process newProcess)
		{
			System.Xml.XmlNode prevNode = null;
			prevNode = xmlProcess.SelectSingleNode("Process/Lines/Line[@endactivity=" + XPathLiteral(activity.Attributes["name"].Value) + "]");
			if (prevNode == null && activity.Attributes["guid"] != null)
			{
				prevNode = xmlProcess.SelectSingleNode("Process/Lines/Line[@endactivity='" + activity.Attributes["guid"].Value + "']");
			}
			if (prevNode == null)
			{
				if (activity.Attributes["guid"] != null)
				{
					newActivity.Guid = new Guid(activity.Attributes["guid"].Value);
				}
				newActivity.Name = activity.Attributes["name"].Value;
				newActivity.DisplayName = activity.Attributes["displayname"].Value;
				newActivity.Description = activity.SelectSingleNode("Description").InnerText;
				newActivity.Transaction = false;
				// Impersonate with IntPtr.Zero reverts to the process identity for the duration of
				// the using block.
				using (WindowsIdentity.Impersonate(IntPtr.Zero))
				{
					CreateOutcomes(newProcess.StartActivity, activity, xmlProcess, newProcess);
				}
			}
			else
			{
				if (activity.Attributes["guid"] != null)
				{
					newActivity.Guid = new Guid(activity.Attributes["guid"].Value);
				}
				newActivity.Name = activity.Attributes["name"].Value;
				newActivity.DisplayName = activity.Attributes["displayname"].Value;
				newActivity.Description = activity.SelectSingleNode("Description").InnerText;
				newActivity.ExpectedDuration = 0;
				newActivity.MetaData = "";
				newActivity.Priority = 1;
				newActivity.Slots = 0;
				newActivity.Transaction = false;

				// Serial is chosen only when the serial attribute is exactly "True", which is
				// case-sensitive. Any other value, or no attribute, gives Parallel. Without a
				// Destinations node the type is left unchanged.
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
				if (activity.SelectSingleNode("Escalation") != null)
				{
					CreateActivityEscalations(activity, newActivity, newProcess);
				}

				if (activity.SelectSingleNode("MultiEscal") != null)
				{
					CreateActivityMultiEscalations(activity, newActivity, newProcess);
				}

				WizardElement wizardElement = null;
				using (WindowsIdentity.Impersonate(IntPtr.Zero))
				{
					wizardElement = ConfigurationManager.Wizards["Default Activity Wizard"];
				}
				newActivity.WizardDefinition = (WizardDefinition)new DefaultWizardDefinition(wizardElement);

				newActivity.WizardDefinition.Status = WizardStatus.NotRun;
				CreateActivityDataFields("Status", newActivity, "");
			}
		}

		/// <summary>
		/// Makes sure the metadata activity whose displayname equals newActivity.Name has
		/// ResultRecorder and ResultCompare children, appending empty ones where absent. The
		/// metadata is not written back when no activity matches.
		/// </summary>
		private void AddMergeRuleDataFields(Process newProcess, Activity newActivity)
		{
			#region Add Merge Rule Data fields
			XmlDocument result = new XmlDocument();
			result.LoadXml(newProcess.XmlFields["WorkflowMetadata"].Value);
			XmlNode activityNodeMetaData = result.SelectSingleNode("ReferenceFields/Activity[@displayname=" + XPathLiteral(newActivity.Name) + "]");
			if (activityNodeMetaData != null)
			{
				if (activityNodeMetaData.SelectSingleNode("ResultRecorder") == null)
				{
					XmlNode resultRecEle = result.CreateElement("ResultRecorder");
					activityNodeMetaData.AppendChild(resultRecEle);
				}
				if (activityNodeMetaData.SelectSingleNode("ResultCompare") == null)
				{
					XmlNode resCompEle = result.CreateElement("ResultCompare");
					activityNodeMetaData.AppendChild(resCompEle);
				}
				newProcess.XmlFields["WorkflowMetadata"].Value = result.OuterXml;
			}
			#endregion
		}

		/// <summary>
		/// Builds an XPath string literal. The value is wrapped in single quotes if it has none,
		/// and in double quotes if it has single but no double quotes. When it has both, it is
		/// split around each single quote with concat; for example, a'b"c becomes
		/// concat('a',"'",'b"c').
		/// </summary>
		private static string XPathLiteral(string value)
		{
			if (!value.Contains("'"))
				return "'" + value + "'";
			if (!value.Contains("\""))
				return "\"" + value + "\"";
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}
		/// <summary>
		/// Adds a hidden, on-demand, unlogged and unaudited XML data field in the Configuration
		/// category to the activity, not to the process.
		/// </summary>
		private void CreateActivityDataFields(string Field, Activity newActivity, string Value)
		{
			DataField tmpDataField = null;
			tmpDataField = new DataField(DataTypes.XML);
			tmpDataField.Name = Field;
			tmpDataField.Category = ConfigurationManager.FieldCategories["Configuration"].Value;
			tmpDataField.Value = Value;
			tmpDataField.OnDemand = true;
			tmpDataField.Hidden = true;
			tmpDataField.Log = false;
			tmpDataField.Audit = false;
			newActivity.DataFields.Add(tmpDataField);
		}

		/// <summary>
		/// Looks the activity up by guid in the class-level xmlProcess document, not in a
		/// parameter. It returns an empty string when no activity matches; a found activity without
		/// the named attribute makes the Value access throw NullReferenceException.
		/// </summary>
		private string getActivityAttributeFromId(string activityid, string attributeName)
		{
			string xPath = "Process/Activities/Activity[@guid='" + activityid + "']";
			XmlNode activity = xmlProcess.SelectSingleNode(xPath);
			if (activity != null)
			{
				return activity.Attributes[attributeName].Value;
			}
			else
			{
				return "";
			}
		}

		private void CreateEventActions(XmlNode activity, SourceCode.Workflow.Authoring.Event newEvent, Process newProcess)
		{

			#region Batch Processed
			// Defaults to batch processing; only a BatchProcessed node whose text is not "true"
			// (any case) turns it off.
			bool BatchProcessed = true;
			if (activity.SelectSingleNode("BatchProcessed") != null)
			{
				if (activity.SelectSingleNode("BatchProcessed").InnerText.ToLower() == "true")
				{
					BatchProcessed = true;
				}
				else
				{
					BatchProcessed = false;
				}
			}
			#endregion

			string xPath = "";
			xPath = "Actions/Action";

			XmlNodeList actions;
			actions = activity.SelectNodes(xPath);
			// Existing actions are cleared, so each call rebuilds the list: one action per
			// Actions/Action, with its name attribute as the name and its inner text as the
			// description.
			newEvent.Actions.Clear();
			EventAction newAction = null;
			for (int j = 0; j < actions.Count; j++)
			{
				newAction = new EventAction();
				newAction.ActionItem = (Workflow.Authoring.ActionItem)new DefaultOutcomeAction();
				newAction.Name = actions[j].Attributes["name"].Value;
				newAction.Description = actions[j].InnerText;
				newAction.BatchProcessed = BatchProcessed;
				newEvent.Actions.Add(newAction);
			}
			/// Just in case there are no actions defined
			if (newEvent.Actions.Count == 0)
			{
				newAction = new EventAction();
				newAction.ActionItem = (Workflow.Authoring.ActionItem)new DefaultOutcomeAction();
				newAction.Name = Resources.ActionName;
				newAction.Description = Resources.ActionDescription;
				newAction.BatchProcessed = BatchProcessed;
				newEvent.Actions.Add(newAction);
			}
		}
	}
}
