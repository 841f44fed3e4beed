/*
 * Builds parts of a workflow process from designer XML and from expression templates. A template
 * is the text of Expression/ExpressionField/Template: it is split on '~', and segment 4 is split
 * on '|' to give an item type in field 0 followed by identifiers at fixed positions. Rule helpers
 * build, match or look up actions, mappings and events so that callers can test for an entry
 * before adding one. CreateActivies walks Process/Activities and passes each node to the activity,
 * destination, event, merge-rule and layout builders. ProcessCloseUp empties the shared ruleIds
 * collection and releases it.
 */
#region Using

using System;
using System.Text;
using System.Xml;
using System.Xml.Linq;

using SourceCode.Configuration;
using SourceCode.HostClientAPI;
using SourceCode.Workflow.Authoring;
using SourceCode.WebDesigner.Authoring.UI.BaseControls;
using SourceCode.WebDesigner.Authoring.UI.ProcessDesigner;
using SourceCode.WebDesigner.Authoring.UI.Forms;

using SourceCode.Forms.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Design.Forms.FieldParts;
using SourceCode.Workflow.Design.WebViews;
using SourceCode.WebDesigner.DynamicEvents;
using SourceCode.Workflow.Design.FormEvents.Refresh;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.WebDesigner.UtilsForms;

using Action = SourceCode.Forms.Authoring.Eventing.Action;

#endregion

namespace SourceCode.WebDesigner.Authoring.Forms
{
	public partial class GenerateProcess
	{
		#region Private Methods

        /// <summary>
        /// Returns every '~' segment of the first template. Malformed XML makes LoadXml throw, and
        /// a missing Template node makes the InnerText access throw, because nothing here catches
        /// either case.
        /// </summary>
        string[] GetItemReferenceData(string data)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(data);
            return doc.SelectSingleNode("Expression/ExpressionField/Template").InnerText.Split('~');
        }

        /// <summary>
        /// Matches the shape that SetControlPropertiesShowButtonAction builds: the same control,
        /// view and instance, Location "Form", DesignTemplate "SetControlProperties", and a first
        /// parameter that targets IsVisible.
        /// </summary>
        bool DoesControlPropertiesShowButtonActionExist(Handler handler, Guid instanceId, Guid viewId, Guid controlId)
        {
            foreach (Action action in handler.Actions)
            {
                // Parameters[0] is read only after every earlier test passes, because &&
                // short-circuits. An action that passes them but has no parameters would throw
                // here.
                if (action.ActionType == ActionType.SetControlProperties && action.ControlGuid.Equals(controlId) && action.ViewGuid.Equals(viewId) && action.InstanceGuid.Equals(instanceId) && action.Properties.Contains("Location") && action.Properties["Location"] == "Form" &&
                    action.Properties.Contains("DesignTemplate") && action.Properties["DesignTemplate"] == "SetControlProperties" &&
                    action.Parameters[0].TargetID == "IsVisible")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a SetControlProperties action whose single parameter sets the control's IsVisible
        /// property to the literal "true". Its properties mirror the test in
        /// DoesControlPropertiesShowButtonActionExist.
        /// </summary>
        Action SetControlPropertiesShowButtonAction(Guid instanceId, Guid viewId, Guid controlId)
        {
            Action action = new Action();
            Mapping showButtonMapping = new Mapping();

            try
            {
                action.ActionType = ActionType.SetControlProperties;
                action.InstanceGuid = instanceId;
                action.Properties.Add("Location", "Form");
                action.Properties.Add("DesignTemplate", "SetControlProperties");
                action.ViewGuid = viewId;
                action.ControlGuid = controlId;

                // The source is the rule statement's "Sources" value, and the target is a control
                // property on the same instance as the action.
                showButtonMapping.SourceType = MappingSourceType.RuleStatement;
                showButtonMapping.SourceID = "Sources";
                showButtonMapping.TargetInstanceGuid = instanceId;
                showButtonMapping.TargetType = MappingTargetType.ControlProperty;
                showButtonMapping.TargetID = "IsVisible";
                showButtonMapping.TargetPath = "";
                showButtonMapping.IsRequired = false;
                showButtonMapping.SourceValue = "true";

                action.Parameters.Add(showButtonMapping);

                return action;
            }
            finally
            {
                action = null;
                showButtonMapping = null;
            }
        }

        /// <summary>
        /// Searches panels, then areas, then items, and returns the Guid of the first area item
        /// bound to viewId. It returns Guid.Empty when no item matches, so callers must treat Empty
        /// as "view not placed".
        /// </summary>
        private static Guid GetInstanceId(Guid viewId, PanelCollection panels)
        {
            foreach (Panel panelItem in panels)
            {
                foreach (Area areaItem in panelItem.Areas)
                {
                    foreach (AreaItem item in areaItem.Items)
                    {
                        if (item.ViewGuid.Equals(viewId))
                        {
                            return item.Guid;
                        }
                    }
                }
            }
            return Guid.Empty;
        }
        /// <summary>
        /// Turns the children of a data-field element into a string of Source XML elements, in
        /// document order. Element names are compared in lower case, and children other than
        /// ExpressionField and Text add nothing.
        /// </summary>
        string CreateSourcesFromItems(XElement dataFieldNode)
        {
            StringBuilder sb = new StringBuilder();
            String type = String.Empty;
            String itemId = String.Empty;
            String itemInstanceId = String.Empty;

            XElement templateNode;
            foreach (var ele in dataFieldNode.Elements())
            {
                String name = ele.Name.ToString().ToLowerInvariant();
                switch (name)
                {
                    case "expressionfield":
                    {
                        // This child lookup is case-sensitive, unlike the switch above. A template
                        // that has fewer than five '~' segments, or fewer than seven '|' fields in
                        // segment 4, throws an index error.
                        templateNode = ele.Element("Template");
                        String[] data = templateNode.Value.Split('~')[4].Split('|');

                        type = data[0];
                        itemId = data[4];

                        itemInstanceId = data[6];
                        // The SourceInstanceID attribute is written only when field 6 is
                        // non-empty. For example, fields "Control|a|b|c|X|d|" give <Source
                        // SourceID="X" SourceType="Control" />.
                        if (!String.IsNullOrEmpty(itemInstanceId))
                        {
                            sb.AppendFormat("<Source SourceID=\"{0}\" SourceType=\"{1}\" SourceInstanceID=\"{2}\"/>", itemId, type, itemInstanceId);
                        }
                        else
                        {
                            sb.AppendFormat("<Source SourceID=\"{0}\" SourceType=\"{1}\" />", itemId, type);
                        }
                        break;
                    }
                    case "text":
                    {
                        // Literal text becomes a Value source, with its content wrapped in CDATA.
                        sb.AppendFormat("<Source SourceType=\"Value\"><![CDATA[{0}]]></Source>", ele.Value);
                        break;
                    }
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Returns true if any state matches either test: Guid equal to Id, when Id is given, or
        /// Name equal, when Name is given. With both arguments empty it returns false.
        /// </summary>
        protected bool ContainsState(StateCollection currentStateColl, string Id, string Name)
        {
            foreach (State state in currentStateColl)
            {
                if (!String.IsNullOrEmpty(Id))
                {
                    // A non-empty Id that is not a valid Guid string throws a FormatException when
                    // the first state is reached. The Guid is parsed again on every loop pass.
                    if (state.Guid == new Guid(Id))
                        return true;
                }
                if (!String.IsNullOrEmpty(Name))
                {
                    if (state.Name == Name)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Builds a StartProcess workflow action whose ProcessName joins project and process with a
        /// backslash. For example, "Sales" and "Approve" give "Sales\Approve".
        /// </summary>
        protected Action GetWorkflowAction(string ProjectName, string ProcessName)
        {
            return new Action()
            {
                ActionType = ActionType.Workflow,
                Method = "StartProcess",
                Properties = {{"ProcessName", ProjectName + @"\" + ProcessName}}
            };
        }
        /// <summary>
        /// Maps the dynamic property SerialNo to the action property SerialNumber. The mapping is
        /// optional, so a missing serial number does not block the action.
        /// </summary>
        protected Mapping GetSerialNoMapping()
        {
            return new Mapping() { SourceID = "SerialNo", SourceType = MappingSourceType.DynamicProperty, TargetID = "SerialNumber", TargetType = MappingTargetType.ActionProperty, IsRequired = false };
        }
        /// <summary>
        /// Returns true on the first result mapping that agrees with compareMap on source type and
        /// ID and on target type, instance and ID. SourceInstanceGuid is not compared here, unlike
        /// ContainsActionParam.
        /// </summary>
        protected bool ContainsActionResult(Action CurrentAction, Mapping compareMap)
        {
            for (int i = 0; i < CurrentAction.Results.Count; i++)
            {
                Mapping m = CurrentAction.Results[i];
                if (
                    m.SourceType == compareMap.SourceType &&
                    m.SourceID == compareMap.SourceID &&
                    m.TargetType == compareMap.TargetType &&
                    m.TargetInstanceGuid == compareMap.TargetInstanceGuid &&
                    m.TargetID == compareMap.TargetID)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Uses the same test as ContainsActionResult, applied to the action's parameters and
        /// extended with SourceInstanceGuid.
        /// </summary>
        protected bool ContainsActionParam(Action CurrentAction, Mapping compareMap)
        {
            for (int i = 0; i < CurrentAction.Parameters.Count; i++)
            {
                Mapping m = CurrentAction.Parameters[i];
                if (
                    m.SourceType == compareMap.SourceType &&
                    m.SourceID == compareMap.SourceID &&
                    m.TargetType == compareMap.TargetType &&
                    m.TargetInstanceGuid == compareMap.TargetInstanceGuid &&
                    m.SourceInstanceGuid == compareMap.SourceInstanceGuid &&
                    m.TargetID == compareMap.TargetID)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Builds a LoadProcess workflow action for the named activity. DefinitionGuid is assigned
        /// only when the argument is not Guid.Empty, so an empty argument leaves the action's own
        /// default.
        /// </summary>
        protected Action GetWorkflowActionItem(string ActivityName, Guid DefinitionGuid)
        {
            Action workflowActionItem = new Action();
            workflowActionItem.ActionType = ActionType.Workflow;
            workflowActionItem.Method = "LoadProcess";
            if (!DefinitionGuid.Equals(Guid.Empty))
                workflowActionItem.DefinitionGuid = DefinitionGuid;
            workflowActionItem.Properties.Add("ActivityFullName", ActivityName);
            return workflowActionItem;

        }
        /// <summary>
        /// Returns the state's first control-sourced Task event named "WorkflowSubmit" that shares
        /// CurrentEvent's SourceGuid, or null if there is none.
        /// </summary>
        protected Event GetWorkflowSubmitItem(State currentState, Event CurrentEvent)
        {
            for (int i = 0; i < currentState.Events.Count; i++)
            {
                if (currentState.Events[i].EventType == EventType.Task &&
                    (currentState.Events[i].SourceGuid == CurrentEvent.SourceGuid) &&
                    currentState.Events[i].SourceType == EventSourceType.Control &&
                    currentState.Events[i].Name == "WorkflowSubmit")
                {
                    return currentState.Events[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Reads '|' field 2 of '~' segment 4 from the template. It gives an empty string when the
        /// Template node is missing and when anything throws, such as bad XML or too few segments
        /// or fields.
        /// </summary>
        private string GetFormGuid(string data)
        {
            String returnValue = "";

            try
            {
                XmlDocument xmlData = new XmlDocument();
                xmlData.LoadXml(data);

                XmlNode formGuidNode = xmlData.SelectSingleNode("Expression/ExpressionField/Template");
                if (formGuidNode != null)
                {
                    returnValue = formGuidNode.InnerText;
                    returnValue = returnValue.Split('~')[4].Split('|')[2];
                    return returnValue;
                }
                else
                {
                    return String.Empty;
                }
            }
            catch
            {
                returnValue = "";
            }

            return returnValue;
        }
        /// <summary>
        /// Splits the whole template text on '|' without first splitting on '~'. It rejoins fields
        /// 1, 2, 3, 8, 9, 10, 11 and 5, in that order.
        /// </summary>
        private string GetExpressionInfo(string data)
        {
            String returnValue = "";
            String[] value;
            try
            {
                XmlDocument xmlData = new XmlDocument();
                xmlData.LoadXml(data);
                value = xmlData.SelectSingleNode("Expression/ExpressionField/Template").InnerText.Split('|');

                // A single field gives an empty result. Two to eleven fields throw on an index,
                // and the catch also turns that into an empty result.
                if (value.Length > 1)
                {
                    returnValue = value[1] + "|" + value[2] + "|" + value[3] + "|" + value[8] + "|" + value[9] + "|" + value[10] + "|" + value[11] + "|" + value[5];
                }
            }
            catch
            {
                returnValue = "";
            }

            return returnValue;
        }
        /// <summary>
        /// Converts a folio expression into a K2Field with one part per Expression child, in
        /// document order. Expression fields become control, view-field or form-parameter parts
        /// according to the type in field 0, and Text children become literal value parts.
        /// </summary>
        private K2Field GetFolioFieldValue(string fieldData)
        {
            K2Field kfLocal = new K2Field();

            XmlDocument field = new XmlDocument();
            field.LoadXml(fieldData);

            foreach (XmlNode node in field.SelectSingleNode("Expression").ChildNodes)
            {
                if (node.Name == "ExpressionField")
                {
                    string[] itemData = node.SelectSingleNode("Template").InnerText.Split('~')[4].Split('|');
                    String type = itemData[0];
                    String itemID = itemData[2];
                    String viewID = itemData[3];
                    String instanceId = itemData[4];
                    String formId = itemData[5];
                    String itemInstanceId = itemData[6];
                    String viewInstanceId = itemData[7];

                    // An unrecognised type adds no part. Nothing in this method catches
                    // exceptions, so an empty or malformed Guid string passed to the Guid
                    // constructors below throws to the caller.
                    switch (type.ToLower())
                    {
                        case "control":

                            // When a view ID is present, the control is placed by that view and
                            // field 6. Otherwise field 7 stands in as the view Guid, and no item
                            // instance is passed.
                            if (!String.IsNullOrEmpty(viewID))
                            {
                                kfLocal.Parts.Add(new ControlPart(itemID, new Guid(viewID), formId, new Guid(instanceId), new Guid(itemInstanceId)));
                            }
                            else
                            {
                                kfLocal.Parts.Add(new ControlPart(itemID, new Guid(viewInstanceId), formId, new Guid(instanceId)));
                            }

                            break;
                        case "viewfield":
                            kfLocal.Parts.Add(new ViewFieldPart(formId, new Guid(instanceId), itemID, new Guid(viewID), new Guid(itemInstanceId)));

                            break;
                        case "param":
                            kfLocal.Parts.Add(new FormParameterPart(formId));
                            break;
                    }
                }

                if (node.Name == "Text")
                {
                    kfLocal.Parts.Add(new ValueTypePart(node.InnerText));
                }
            }

            return kfLocal;
        }
        /// <summary>
        /// Stores the outer XML of the RuntimeFields settings node in the hidden memo data field
        /// WDRuntimeStartFields. The value is an empty string when that node is absent.
        /// </summary>
        void AddRuntimeFields(ref XmlDocument xmlProcess, ref DefaultProcess newProcess)
        {
            String data = String.Empty;

            if (xmlProcess.SelectSingleNode("Process/WebWorkflowView/Settings/RuntimeFields") != null)
            {
                data = xmlProcess.SelectSingleNode("Process/WebWorkflowView/Settings/RuntimeFields").OuterXml.ToString();
            }

            //now set the new DataField
            if (!newProcess.DataFields.Contains("WDRuntimeStartFields"))
            {
                DataField runtimeStartFields = new DataField();
                runtimeStartFields.Name = "WDRuntimeStartFields";
                runtimeStartFields.Type = DataTypes.Memo;
                runtimeStartFields.Hidden = true;
                runtimeStartFields.MetaData = ConfigurationManager.FieldCategories["System"].Value;
                runtimeStartFields.Audit = false;
                runtimeStartFields.Value = data;
                newProcess.DataFields.Add(runtimeStartFields);
            }
            else
            {
                newProcess.DataFields["WDRuntimeStartFields"].Value = data;
            }
        }

        /// <summary>
        /// Adds the hidden XmlField WI_ProcessFields only when the DataFields settings node exists.
        /// Its value is that node wrapped in a &lt;Fields&gt; root element, and it is checked
        /// against Resources.DataFieldsSchema.
        /// </summary>
        void AddRuntimeDataFields(ref XmlDocument xmlProcess, ref DefaultProcess newProcess)
        {
            if (xmlProcess.SelectSingleNode("Process/WebWorkflowView/Settings/DataFields") != null)
            {
                XmlField field = new XmlField("WI_ProcessFields", Resources.DataFieldsSchema);
                field.Hidden = true;
                field.MetaData = ConfigurationManager.FieldCategories["System"].Value;
                field.Value = "<Fields>" + xmlProcess.SelectSingleNode("Process/WebWorkflowView/Settings/DataFields").OuterXml.ToString() + "</Fields>";
                newProcess.XmlFields.Add(field);
            }
        }
        /// <summary>
        /// Empties the shared ruleIds collection before dropping the reference. The null check
        /// makes a second call harmless.
        /// </summary>
        void ProcessCloseUp(ref DefaultProcess newProcess)
        {
            if (ruleIds != null)
                ruleIds.Clear();
            ruleIds = null;
        }
        /// <summary>
        /// Maps each child of Process/Activities to an activity by position. The first node
        /// configures the process's existing StartActivity, and only with activity and layout data.
        /// Every later node becomes a new DefaultActivity that also gets events, destinations and
        /// an optional merge rule.
        /// </summary>
        void CreateActivies(XmlDocument xmlInputData, XmlDocument xmlProcess, ref DefaultProcess newProcess,
            String UserName)
        {
            XmlNode activities;
            String xpath = "Process/Activities";
            activities = xmlProcess.SelectSingleNode(xpath);

            if (activities != null)
            {
                ProcessView processView = null;
                // Both views are looked up by fixed key and cast directly. A view of another type
                // throws an InvalidCastException.
                processView = (ProcessView)newProcess.Views["ProcessView"];

                WebView webView = (WebView)newProcess.Views["WebView"];

                // i counts every child node, so it is the node's position, and it is passed to the
                // merge-rule builder.
                int i = 0;

                foreach (XmlNode activity in activities.ChildNodes)
                {
                    if (i == 0)
                    {
                        CreateActivity(activity, newProcess.StartActivity, xmlProcess, newProcess);
                        CreateActivityProcessLayout(xmlProcess, activity, newProcess.StartActivity, processView, true);
                        CreateActivityWebViewLayout(xmlProcess, activity, newProcess.StartActivity, webView);
                    }
                    else
                    {
                        Activity newActivity = new DefaultActivity();
                        // The activity is added to the process before it is configured, so the
                        // builders below can rely on it being part of newProcess.
                        newProcess.Activities.Add(newActivity);

                        CreateActivity(activity, newActivity, xmlProcess, newProcess);

                        // A node without a templatetype attribute throws here. Any value other
                        // than "ClientSide" sends the activity to CreateDynamicEvents.
                        if (activity.Attributes["templatetype"].Value == "ClientSide")
                        {
                            // Impersonate(IntPtr.Zero) reverts the thread to the process identity
                            // while destinations are created. Disposing the context at the end of
                            // the using block restores the prior identity.
                            using (System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero))
                            {
                                CreateDestinations(activity, newActivity, xmlProcess, newProcess);
                            }
                            // A CustomClient value of "true", in any case, selects dynamic client
                            // events. Absent or any other value selects standard client events.
                            if (activity.SelectSingleNode("CustomClient") != null &&
                                activity.SelectSingleNode("CustomClient").InnerText.ToLower() == "true")
                            {
                                CreateDynamicClientEvents(xmlProcess, xmlInputData, activity, newActivity, newProcess,
                                    UserName);
                            }
                            else
                            {
                                CreateClientEvents(xmlProcess, xmlInputData, activity, newActivity, newProcess, UserName);
                            }
                        }
                        else
                        {
                            CreateDynamicEvents(xmlProcess, activity, newActivity, newProcess, UserName);
                        }

                        // The merge rule is built only when the MergeRule type is exactly "All".
                        // Its supporting data fields are added first, before
                        // CreateActivityMergeRule runs.
                        if (activity.SelectSingleNode("MergeRule") != null &&
                            activity.SelectSingleNode("MergeRule").Attributes["type"].Value == "All")
                        {
                            AddMergeRuleDataFields(newProcess, newActivity);
                            CreateActivityMergeRule(activity, newActivity, xmlProcess, newProcess, i);
                        }

                        CreateActivityProcessLayout(xmlProcess, activity, newActivity, processView, false);
                        CreateActivityWebViewLayout(xmlProcess, activity, newActivity, webView);
                    }

                    i = i + 1;
                }
            }
        }

        #endregion

	}
}
