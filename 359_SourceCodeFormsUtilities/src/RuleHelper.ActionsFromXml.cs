/*
 * Turns the Action elements of a rule's XML into Action objects on an authoring handler, one per
 * node, in document order. For each node the method creates the Action and adds it to the handler
 * at once. It then resolves the subform and instance ids, and walks the parts that the named
 * action definition in ruleDefinition declares, copying each part's value, name and display text
 * from the rule node. Next it reconciles inheritance and instance ids with any action that already
 * existed under the same id. A final switch on the definition name adds fixed settings: design
 * templates, method names, literal-value mappings for show, hide, enable and disable, and
 * SmartObject ids read from the target control.
 */
using System;
using System.Collections.Generic;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Data.SmartObjects.Authoring;
using SourceCode.Forms.DataBinding;
using SourceCode.Data.Authoring.Administration;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Management.Criteria;
using SourceCode.SmartObjects.Management.ServerObject;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Client;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.Security.UserRoleManager.Management.Criteria;
using SourceCode.SmartObjectsClient;
using System.Data;
using System.Xml;
using SourceCode.Forms.Utilities;
using SourceCode.Workflow.Management;
using SourceCode.Categories.Client;
using Condition = SourceCode.Forms.Authoring.Eventing.Condition;
using Event = SourceCode.Forms.Authoring.Eventing.Event;
using View = SourceCode.Forms.Authoring.View;

namespace SourceCode.Forms.Utilities
{
    public partial class RuleHelper : IDisposable
    {
        /// <summary>
        /// Builds and attaches one Action per node in ruleActionsNode. context is compared against
        /// "View", "Control" and "Form" further down. currentView is read only in the View and
        /// Control context branches, and currentForm only in the Form branches of the transfer
        /// cases. existingActions may be null and is looked up by action id. It and the other two
        /// dictionaries are passed unchanged to AddHandlerAction. Malformed GUID, boolean or enum
        /// text anywhere in the XML throws out of the loop, and the actions already added to
        /// handler stay there.
        /// </summary>
        private void CreateActionsFromRuleXML(XmlNode ruleNode, Event ev, string context, View currentView, Form currentForm, Handler handler, XmlNodeList ruleActionsNode, Dictionary<Guid, SourceCode.Forms.Authoring.Eventing.Action> existingActions, Dictionary<Guid, Condition> existingConditions, Dictionary<Guid, Handler> existingHandlersCollection)
        {
            // Each iteration starts with fresh locals, so nothing resolved for one action, such as
            // controlID or the object ids, carries into the next one.
            for (int i = 0; i < ruleActionsNode.Count; i++)
            {
                // definitionGuid is first stored on the action. Later it is reused as a scratch
                // value for the SmartObject id in the list and item-state cases.
                Guid actionId = Guid.Empty;
                Guid definitionGuid = Guid.Empty;
                // objectId and objectName are only filled by the item-state and list-population
                // cases of the closing switch, where they become the name and display text of
                // ObjectID.
                string objectId = null;
                string objectName = null;
                string viewName = null;
                // Only the ViewControl part fills controlID. For every other action it is still
                // Guid.Empty when the control lookups in the closing switch index a view's
                // Controls with it.
                Guid controlID = Guid.Empty;

                // The XmlNodeList is indexed by position, so actions are created in the order
                // their nodes appear.
                XmlNode ruleActionNode = ruleActionsNode[i];
                View contextView = null;
                // contextItem holds the control whose AssociationSO or DisplaySO property supplies
                // the SmartObject for list-population and item-state actions; contextView is the
                // view it was found on in the subview list cases.
                Control contextItem = null;

                // An explicit ID keeps the action's identity stable across loads, which the
                // existingActions lookup below depends on.
                if (ruleActionNode.Attributes["ID"] != null)
                {
                    actionId = new Guid(ruleActionNode.Attributes["ID"].Value);
                }
                else
                {
                    // A missing ID gets a new random Guid, so such an action can never match an
                    // entry in existingActions.
                    actionId = Guid.NewGuid();
                }

                // Every action node must carry a Name attribute. The name selects both the action
                // definition and the case in the closing switch.
                string ruleActionDefinitionName = ruleActionNode.Attributes["Name"].Value;
                // The definition of this action type is looked up by name in the class's
                // ruleDefinition document. The name goes through XmlHelper.XPathParameterEncode
                // before it is placed in the predicate. Apart from HandlerAction, the name must
                // match a definition, because the parts walk below dereferences this node.
                XmlNode ruleActionDefinition = ruleDefinition.SelectSingleNode("SourceCode.Forms/RuleDefinitions/Actions/Action[@Name=" + XmlHelper.XPathParameterEncode(ruleActionDefinitionName) + "]");

                // The action is added to the handler before any of its settings are read. If a
                // later step throws, the partly built action is already in handler.Actions.
                SourceCode.Forms.Authoring.Eventing.Action action = new SourceCode.Forms.Authoring.Eventing.Action(actionId);
                handler.Actions.Add(action);

                // Takes the SubFormID of the first Data/Item under any part that has one. A
                // missing or empty attribute leaves SubFormGuid as the new action holds it, and
                // that value decides which InstanceID paths are used next.
                XmlAttribute subFormGuidAttribute = ruleActionNode.SelectSingleNode("Parts/Part/Data/Item[@SubFormID]")?.Attributes["SubFormID"];
                if (subFormGuidAttribute != null && !string.IsNullOrEmpty(subFormGuidAttribute.Value))
                {
                    // A SubFormID that is present but not a GUID throws FormatException.
                    action.SubFormGuid = new Guid(subFormGuidAttribute.Value);
                }

                string actionInstanceId;
                // Without a subform, the first InstanceID found under any part becomes the
                // action's instance. With a subform, the Form part's InstanceID wins, and the View
                // part's InstanceID is used only when the Parts element has no Form part at all.
                if (action.SubFormGuid == Guid.Empty)
                {
                    actionInstanceId = ruleActionNode.SelectSingleNode("Parts/Part/Data/Item/InstanceID")?.InnerText;
                }
                else
                {
                    actionInstanceId = ruleActionNode.SelectSingleNode("Parts/Part[@Name='Form']/Data/Item/InstanceID")?.InnerText;
                    if (string.IsNullOrEmpty(actionInstanceId))
                    {
                        actionInstanceId = ruleActionNode.SelectSingleNode("Parts[not(Part[@Name='Form'])]/Part[@Name='View']/Data/Item/InstanceID")?.InnerText;
                    }
                }
                // An absent or empty InstanceID leaves InstanceGuid as it is. Any other text must
                // be a GUID.
                if (!string.IsNullOrEmpty(actionInstanceId))
                {
                    action.InstanceGuid = new Guid(actionInstanceId);
                }

                // For subform actions whose Parts contains a Form part, the View part's InstanceID
                // becomes the subform instance. Example: a Form part with InstanceID A and a View
                // part with InstanceID B give InstanceGuid A and SubFormInstanceGuid B. A lone
                // View part with B gives InstanceGuid B and leaves SubFormInstanceGuid unset.
                if (action.SubFormGuid != Guid.Empty)
                {
                    string subFormInstanceId = ruleActionNode.SelectSingleNode("Parts[Part[@Name='Form']]/Part[@Name='View']/Data/Item/InstanceID")?.InnerText;
                    if (!string.IsNullOrEmpty(subFormInstanceId))
                    {
                        action.SubFormInstanceGuid = new Guid(subFormInstanceId);
                    }
                }

                // DefinitionID is optional. When it is missing, a new random Guid is used, so two
                // loads of the same XML give different definition ids for such an action.
                if (ruleActionNode.Attributes["DefinitionID"] != null)
                {
                    definitionGuid = new Guid(ruleActionNode.Attributes["DefinitionID"].Value);
                }
                else
                {
                    definitionGuid = Guid.NewGuid();
                }

                // UpdateActionCollectionsFromMappingsXml receives the raw node and the new action.
                // Anything it adds is already in place before the closing switch appends its own
                // mapping to action.Parameters.
                UpdateActionCollectionsFromMappingsXml(ruleActionNode, action);

                // action.DefinitionGuid is fixed here. Guid is a value type, so later reuse of the
                // definitionGuid local for SmartObject ids only changes the ObjectID property,
                // never this field.
                action.DefinitionGuid = definitionGuid;

                // Enabled defaults to true when the attribute is absent. bool.Parse accepts True
                // or False in any letter case and throws on anything else, including an empty
                // attribute.
                action.IsEnabled = ruleActionNode.Attributes["Enabled"] != null ? bool.Parse(ruleActionNode.Attributes["Enabled"].Value) : true;
                // IsReference is the inverse of IsCurrentHandler. IsCurrentHandler="false" makes
                // the action a reference, while "true" or no attribute makes it a local action.
                action.IsReference = ruleActionNode.Attributes["IsCurrentHandler"] != null ? !(bool.Parse(ruleActionNode.Attributes["IsCurrentHandler"].Value)) : false;

                // A Context attribute on the action overrides the rule-level context, but only for
                // the Location property. The context comparisons in the closing switch still use
                // the method's context argument.
                string location = ruleActionNode.Attributes["Context"] != null ? ruleActionNode.Attributes["Context"].Value : context;
                action.Properties.Set("Location", location);

                // HandlerAction has no definition parts to walk. Its ActionType is set in the
                // closing switch instead.
                if (!ruleActionDefinitionName.Equals("HandlerAction"))
                {
                    // The definition's Type attribute is parsed into ActionType without regard to
                    // case. A missing attribute passes null to Enum.Parse, which throws.
                    action.ActionType = (ActionType)Enum.Parse(typeof(ActionType), ruleActionDefinition.Attributes["Type"]?.Value, true);

                    // The walk is driven by the parts the definition declares, not by what the
                    // rule node contains. Most cases select that part in the rule node and read
                    // Value and Display without a null check, so the rule node must carry each
                    // declared part. AreaItem is the only part that may be absent. Control reports
                    // a missing or empty Value with its own ArgumentException.
                    foreach (XmlNode aPartNode in ruleActionDefinition.SelectNodes("Parts/Part"))
                    {
                        string aPartInternalName = aPartNode.Attributes["Name"].Value;

                        // Part names with no case below are skipped silently.
                        switch (aPartInternalName)
                        {
                            case "ExecutionType":
                                string aExecutionType = ruleActionNode.SelectSingleNode("Parts/Part[@Name='ExecutionType']/Value").InnerText;
                                // Parsed without regard to case; text that names no
                                // ActionExecutionType member throws.
                                action.ExecutionType = (ActionExecutionType)Enum.Parse(typeof(ActionExecutionType), aExecutionType, true);
                                break;
                            case "Form":
                                XmlNode aActionFormNode = ruleActionNode.SelectSingleNode("Parts/Part[@Name='Form']");
                                // SetProperty receives the value, the name and the display text.
                                // The name comes from Data/Item/Name and is null when that element
                                // is absent, while the Display element is required.
                                SetProperty(action, "FormID", aActionFormNode.SelectSingleNode("Value").InnerText, aActionFormNode.SelectSingleNode("Data/Item/Name")?.InnerText, aActionFormNode.SelectSingleNode("Display").InnerText);
                                break;
                            case "View":
                                XmlNode aActionViewNode = ruleActionNode.SelectSingleNode("Parts/Part[@Name='View']");
                                string viewId = aActionViewNode.SelectSingleNode("Value").InnerText;
                                // Constructing and discarding a Guid checks that the view id is a
                                // GUID. Any other text throws FormatException before the property
                                // is written.
                                new Guid(viewId);

                                // When the part has no Data/Item/Name, or that name is empty, the
                                // Display text is used as the name.
                                viewName = aActionViewNode.SelectSingleNode("Data/Item/Name")?.InnerText;
                                if (string.IsNullOrEmpty(viewName))
                                {
                                    viewName = aActionViewNode.SelectSingleNode("Display").InnerText;
                                }
                                // The same viewName is passed as both name and display text, so
                                // the Display element's text is not used whenever Data/Item/Name
                                // has text.
                                SetProperty(action, "ViewID", viewId, viewName, viewName);
                                break;
                            case "Object":
                                XmlNode aActionObjectNode = ruleActionNode.SelectSingleNode("Parts/Part[@Name='Object']");
                                SetProperty(action, "ObjectID", aActionObjectNode.SelectSingleNode("Value").InnerText, aActionObjectNode.SelectSingleNode("Data/Item/Name")?.InnerText, aActionObjectNode.SelectSingleNode("Display").InnerText);
                                break;
                            // The four method parts (FormMethod, ObjectMethod, ViewMethod,
                            // ControlMethod) all write the Method property. Each passes Value as
                            // both value and name, so only the display text differs from the raw
                            // value.
                            case "FormMethod":
                                XmlNode aActionFormMethodNode = ruleActionNode.SelectSingleNode("Parts/Part[@Name='FormMethod']");
                                SetProperty(action, "Method", aActionFormMethodNode.SelectSingleNode("Value").InnerText, aActionFormMethodNode.SelectSingleNode("Value").InnerText, aActionFormMethodNode.SelectSingleNode("Display").InnerText);
                                break;
                            case "ObjectMethod":
                                XmlNode aActionObjectMethodNode = ruleActionNode.SelectSingleNode("Parts/Part[@Name='ObjectMethod']");
                                SetProperty(action, "Method", aActionObjectMethodNode.SelectSingleNode("Value").InnerText, aActionObjectMethodNode.SelectSingleNode("Value").InnerText, aActionObjectMethodNode.SelectSingleNode("Display").InnerText);
                                break;
                            case "ViewMethod":
                                XmlNode aActionViewMethodNode = ruleActionNode.SelectSingleNode("Parts/Part[@Name='ViewMethod']");
                                SetProperty(action, "Method", aActionViewMethodNode.SelectSingleNode("Value").InnerText, aActionViewMethodNode.SelectSingleNode("Value").InnerText, aActionViewMethodNode.SelectSingleNode("Display").InnerText);
                                break;
                            case "ControlMethod":
                                XmlNode aActionControlMethodNode = ruleActionNode.SelectSingleNode("Parts/Part[@Name='ControlMethod']");
                                SetProperty(action, "Method", aActionControlMethodNode.SelectSingleNode("Value").InnerText, aActionControlMethodNode.SelectSingleNode("Value").InnerText, aActionControlMethodNode.SelectSingleNode("Display").InnerText);
                                break;
                            // FormControl, ViewControl, Control and AreaItem all target the
                            // ControlID property, and each takes the name from Data/Item/Name,
                            // which may be null.
                            case "FormControl":
                                XmlNode aActionFormItemNode = ruleActionNode.SelectSingleNode("Parts/Part[@Name='FormControl']");
                                SetProperty(action, "ControlID", aActionFormItemNode.SelectSingleNode("Value").InnerText, aActionFormItemNode.SelectSingleNode("Data/Item/Name")?.InnerText, aActionFormItemNode.SelectSingleNode("Display").InnerText);
                                break;
                            case "ViewControl":
                                XmlNode aActionViewItemNode = ruleActionNode.SelectSingleNode("Parts/Part[@Name='ViewControl']");
                                string viewItemId = aActionViewItemNode.SelectSingleNode("Value").InnerText;
                                // Only ViewControl records the control's Guid locally. The
                                // item-state and list-population cases in the closing switch use
                                // it to find the control on a view. A non-GUID value throws
                                // FormatException here.
                                controlID = new Guid(viewItemId);
                                SetProperty(action, "ControlID", viewItemId, aActionViewItemNode.SelectSingleNode("Data/Item/Name")?.InnerText, aActionViewItemNode.SelectSingleNode("Display").InnerText);
                                break;
                            case "Control":
                                XmlNode aActionControlNode = ruleActionNode.SelectSingleNode("Parts/Part[@Name='Control']");
                                string controlId = string.Empty;
                                XmlNode aActionControlItemNode = aActionControlNode.SelectSingleNode("Value");
                                // A missing Value element and an empty one are handled the same
                                // way: both leave controlId empty and end in the ArgumentException
                                // below.
                                if (aActionControlItemNode != null && !string.IsNullOrEmpty(aActionControlItemNode.InnerText))
                                {
                                    controlId = aActionControlItemNode.InnerText;
                                }

                                if (!string.IsNullOrEmpty(controlId))
                                {
                                    SetProperty(action, "ControlID", controlId, aActionControlNode.SelectSingleNode("Data/Item/Name")?.InnerText, aActionControlNode.SelectSingleNode("Display").InnerText);

                                }
                                else
                                {
                                    // The message comes from the RuleHelper resources, with
                                    // "Control" filled in as the name of the missing part.
                                    throw new ArgumentException(string.Format(SourceCode.Forms.Utilities.Resources.RuleHelper.ErrorRulePartMissing, "Control"));
                                }
                                break;
                            case "Panel":
                                XmlNode aActionPanelNode = ruleActionNode.SelectSingleNode("Parts/Part[@Name='Panel']");
                                // PanelID is read like the other id parts. Its name and display
                                // text later name the target of the ShowPanel and HidePanel
                                // mappings.
                                SetProperty(action, "PanelID", aActionPanelNode.SelectSingleNode("Value").InnerText, aActionPanelNode.SelectSingleNode("Data/Item/Name")?.InnerText, aActionPanelNode.SelectSingleNode("Display").InnerText);
                                break;
                            case "AreaItem":
                                XmlNode areaItem = ruleActionNode.SelectSingleNode("Parts/Part[@Name='AreaItem']");
                                // AreaItem is optional. With no such part in the rule node, the
                                // definition's declaration of it has no effect.
                                if (areaItem == null)
                                {
                                    break;
                                }
                                string ctrlId = areaItem.SelectSingleNode("Value").InnerText;
                                string ctrlName = areaItem.SelectSingleNode("Data/Item/Name")?.InnerText;
                                string ctrlDisplayName = areaItem.SelectSingleNode("Display").InnerText;

                                // A non-GUID id throws FormatException before either property is
                                // written.
                                new Guid(ctrlId);
                                SetProperty(action, "ControlID", ctrlId, ctrlName, ctrlDisplayName);
                                // The same id, name and display text are stored under both
                                // ControlID and InstanceGuid, so the area item serves as its own
                                // instance.
                                SetProperty(action, "InstanceGuid", ctrlId, ctrlName, ctrlDisplayName);
                                break;
                            case "ItemStates":
                                string aItemStates = ruleActionNode.SelectSingleNode("Parts/Part[@Name='ItemStates']/Value").InnerText;
                                // Parsed without regard to case into ActionItemState; an unknown
                                // name throws.
                                action.ItemState = (ActionItemState)Enum.Parse(typeof(ActionItemState), aItemStates, true);
                                break;
                            case "HeadingValueInput":
                                // The raw Value text is stored as the Heading property without
                                // further parsing.
                                string headingValue = ruleActionNode.SelectSingleNode("Parts/Part[@Name='HeadingValueInput']/Value").InnerText;
                                action.Properties.Set("Heading", headingValue);
                                break;
                            case "MessageValueInput":
                                string messageValue = ruleActionNode.SelectSingleNode("Parts/Part[@Name='MessageValueInput']/Value").InnerText;
                                // For ShowConfirmation, the part's text is itself an XML fragment
                                // with a Message root holding Value and Checked. The inner Value
                                // becomes Message, and Checked, which must be a boolean string,
                                // becomes MessageIsLiteral. Every other action stores the text
                                // unparsed.
                                if (ruleActionDefinitionName == "ShowConfirmation")
                                {
                                    XmlDocument containerXml = XmlHelper.CreateXmlDocument(messageValue);
                                    action.Properties.Set("Message", containerXml.SelectSingleNode("/Message/Value").InnerText);
                                    action.Properties.Set("MessageIsLiteral", bool.Parse(containerXml.SelectSingleNode("/Message/Checked").InnerText));
                                    break;
                                }
                                action.Properties.Set("Message", messageValue);
                                break;
                            case "Rule":
                                XmlNode aActionRuleNode = ruleActionNode.SelectSingleNode("Parts/Part[@Name='Rule']");
                                // The rule's Value serves as both value and name of EventID; only
                                // the display text comes from Display.
                                SetProperty(action, "EventID", aActionRuleNode.SelectSingleNode("Value").InnerText, aActionRuleNode.SelectSingleNode("Value").InnerText, aActionRuleNode.SelectSingleNode("Display").InnerText);
                                // These three lookups use .//, so they search every descendant of
                                // the action node, mappings included, not just Parts. A hit
                                // replaces the SubFormGuid or InstanceGuid resolved before the
                                // walk, while a miss keeps it.
                                XmlAttribute subInstanceAttribute = ruleActionNode.SelectSingleNode(".//Data/Item[@SubFormID]")?.Attributes["SubFormID"];
                                if (subInstanceAttribute != null && !string.IsNullOrEmpty(subInstanceAttribute.Value))
                                {
                                    action.SubFormGuid = new Guid(subInstanceAttribute.Value);
                                }

                                XmlAttribute actionInstanceAttribute = ruleActionNode.SelectSingleNode(".//Data/Item[@InstanceID]")?.Attributes["InstanceID"];
                                if (actionInstanceAttribute != null && !string.IsNullOrEmpty(actionInstanceAttribute.Value))
                                {
                                    action.InstanceGuid = new Guid(actionInstanceAttribute.Value);
                                }
                                XmlAttribute subFormInstanceAttribute = ruleActionNode.SelectSingleNode(".//Data/Item[@SubFormInstanceID]")?.Attributes["SubFormInstanceID"];
                                // An absent or empty SubFormInstanceID ends the case and leaves
                                // SubFormInstanceGuid as it was.
                                if (subFormInstanceAttribute == null || string.IsNullOrEmpty(subFormInstanceAttribute.Value))
                                {
                                    break;
                                }
                                // An attribute's InnerText is its value, so this parses the same
                                // text that was checked above.
                                action.SubFormInstanceGuid = new Guid(subFormInstanceAttribute.InnerText);
                                break;
                            case "Process":
                                XmlNode aActionProcessNode = ruleActionNode.SelectSingleNode("Parts/Part[@Name='Process']");
                                // Doubled backslashes are collapsed to single ones, so a Value of
                                // Folder\\Process is stored as Folder\Process. Here Display
                                // supplies both the name and the display text.
                                SetProperty(action, "ProcessName", aActionProcessNode.SelectSingleNode("Value").InnerText.Replace(@"\\", @"\"), aActionProcessNode.SelectSingleNode("Display").InnerText.Replace(@"\\", @"\"), aActionProcessNode.SelectSingleNode("Display").InnerText.Replace(@"\\", @"\"));
                                break;
                            case "Activity":
                                XmlNode aActionActivityNode = ruleActionNode.SelectSingleNode("Parts/Part[@Name='Activity']");
                                // The activity name gets the same backslash collapsing, and
                                // Display again supplies both the name and the display text.
                                SetProperty(action, "ActivityFullName", aActionActivityNode.SelectSingleNode("Value").InnerText.Replace(@"\\", @"\"), aActionActivityNode.SelectSingleNode("Display").InnerText.Replace(@"\\", @"\"), aActionActivityNode.SelectSingleNode("Display").InnerText.Replace(@"\\", @"\"));
                                break;
                        }
                    }
                }

                // Without a Comments element, the property is left as it was.
                if (ruleActionNode.SelectSingleNode("Comments") != null)
                {
                    string comments = ruleActionNode.SelectSingleNode("Comments").InnerText;
                    // An empty Comments element removes an existing Comments property. An empty
                    // element with no existing property, or any non-empty text, goes through Set,
                    // so an empty value can still be stored the first time.
                    if (string.IsNullOrEmpty(comments) && action.Properties["Comments"] != null)
                    {
                        action.Properties.Remove("Comments");
                    }
                    else
                    {
                        action.Properties.Set("Comments", comments);
                    }
                }

                // Reconciles the new action with the one previously held under the same id. A null
                // dictionary or an unknown id skips this block.
                if (existingActions != null && existingActions.ContainsKey(actionId))
                {
                    // Inheritance carries over only when the reloaded action is a reference and
                    // the old one was inherited. Otherwise this line leaves IsInherited unchanged.
                    if (action.IsReference && existingActions[actionId].IsInherited)
                    {
                        action.IsInherited = true;
                    }
                    // This check runs after the one above, so it wins. Example: an old inherited
                    // reference with IsEnabled true, reloaded as a reference with IsEnabled false,
                    // is first marked inherited and then unmarked here.
                    if (!action.IsEnabled.Equals(existingActions[actionId].IsEnabled) && existingActions[actionId].IsReference)
                    {
                        action.IsInherited = false;
                    }
                    if (action.IsReference) //The action already existing and it's a reference - we want to keep its InstanceID
                    {
                        // This replaces any InstanceGuid read from the XML above, including one
                        // found by the Rule part's descendant search.
                        action.InstanceGuid = existingActions[actionId].InstanceGuid;
                    }
                }

                // The closing switch adds settings that depend on the definition name rather than
                // on parts. It runs after the parts walk, so the mapping cases can read the
                // ControlID, PanelID or ViewID names written there, and the control lookups can
                // use controlID. Names not listed here keep the action as built so far.
                switch (ruleActionDefinitionName)
                {
                    case "FormExecute":
                        // FormExecute takes its form from ev.State.Form rather than from any Form
                        // part.
                        SetProperty(action, "FormID", ev.State.Form.Guid.ToString(), ev.State.Form.Name, ev.State.Form.DisplayName);
                        break;
                    case "ViewControlMethodExecuteItemsState":
                    case "SubViewControlMethodExecuteItemsState":
                    case "SubFormViewControlMethodExecuteItemsState":
                        {
                            // For item-state actions, the SmartObject comes from the target
                            // control's AssociationSO. The control is looked up on the view in
                            // ViewGuid for subform actions, on currentView when the context is
                            // View or Control, and on the view in ViewGuid otherwise. When the
                            // view or control can't be found, the ObjectMethod part's Object item
                            // supplies the id, name and display name instead.
                            if (action.SubFormGuid != Guid.Empty)
                            {
                                View actionView = InfoProvider.GetView(action.ViewGuid);
                                contextItem = actionView?.Controls[controlID];
                                if (actionView == null || contextItem == null)
                                {
                                    XmlNode objectDetailsNode = ruleActionNode.SelectSingleNode("Parts/Part[@Name='ObjectMethod']/Data/Item[@ItemType='Object']");
                                    // TryParse sets definitionGuid to Guid.Empty instead of
                                    // throwing when the ID text isn't a GUID. The Object item and
                                    // its ID, Name and DisplayName attributes must exist, because
                                    // they are read without null checks.
                                    Guid.TryParse(objectDetailsNode.Attributes["ID"].InnerText, out definitionGuid);
                                    objectId = objectDetailsNode.Attributes["Name"].InnerText;
                                    objectName = objectDetailsNode.Attributes["DisplayName"].InnerText;
                                }
                                else
                                {
                                    // Here the control's AssociationSO must hold a GUID; empty or
                                    // other text throws FormatException.
                                    definitionGuid = new Guid(contextItem.Properties["AssociationSO"]);
                                    objectId = contextItem.Properties.GetNameValue("AssociationSO");
                                    objectName = contextItem.Properties.GetDisplayValue("AssociationSO");
                                }
                            }
                            else if (context == "View" || context == "Control")
                            {
                                // In View and Control contexts, currentView must be non-null,
                                // since its Controls are indexed directly.
                                contextItem = currentView.Controls[controlID];
                                if (contextItem == null)
                                {
                                    XmlNode objectDetailsNode = ruleActionNode.SelectSingleNode("Parts/Part[@Name='ObjectMethod']/Data/Item[@ItemType='Object']");
                                    Guid.TryParse(objectDetailsNode.Attributes["ID"].InnerText, out definitionGuid);
                                    objectId = objectDetailsNode.Attributes["Name"].InnerText;
                                    objectName = objectDetailsNode.Attributes["DisplayName"].InnerText;
                                }
                                else
                                {
                                    definitionGuid = new Guid(contextItem.Properties["AssociationSO"]);
                                    objectId = contextItem.Properties.GetNameValue("AssociationSO");
                                    objectName = contextItem.Properties.GetDisplayValue("AssociationSO");
                                }

                            }
                            else
                            {
                                // In any context other than View or Control, and without a
                                // subform, the control is looked up on the view in ViewGuid, as in
                                // the subform branch.
                                View viewItemContext = InfoProvider.GetView(action.ViewGuid);
                                contextItem = viewItemContext?.Controls[controlID];
                                if (viewItemContext == null || contextItem == null)
                                {
                                    XmlNode objectDetailsNode = ruleActionNode.SelectSingleNode("Parts/Part[@Name='ObjectMethod']/Data/Item[@ItemType='Object']");
                                    Guid.TryParse(objectDetailsNode.Attributes["ID"].InnerText, out definitionGuid);
                                    objectId = objectDetailsNode.Attributes["Name"].InnerText;
                                    objectName = objectDetailsNode.Attributes["DisplayName"].InnerText;
                                }
                                else
                                {
                                    definitionGuid = new Guid(contextItem.Properties["AssociationSO"]);
                                    objectId = contextItem.Properties.GetNameValue("AssociationSO");
                                    objectName = contextItem.Properties.GetDisplayValue("AssociationSO");
                                }
                            }
                            // Whichever branch ran, ObjectID gets the resolved id, name and
                            // display name. The id may be Guid.Empty after a failed TryParse.
                            SetProperty(action, "ObjectID", definitionGuid.ToString(), objectId, objectName);
                        }
                        break;
                    // These cases only clear ViewGuid. Any value set earlier is overwritten.
                    case "FormNavigation":
                    case "SubFormDisable":
                    case "SubFormEnable":
                    case "BrowserClose":
                        action.ViewGuid = Guid.Empty;  // View ID for these action type should be empty
                        break;
                    // Form enable and disable also take FormID from ev.State.Form, as FormExecute
                    // does.
                    case "FormDisable":
                    case "FormEnable":
                        action.ViewGuid = Guid.Empty;  // View ID for these action type should be empty
                        SetProperty(action, "FormID", ev.State.Form.Guid.ToString(), ev.State.Form.Name, ev.State.Form.DisplayName);
                        break;
                    case "SubViewOpen":
                    case "SubViewOpenMethodExecute":
                        // For an opened subview, the view's BaseState is merged into the state of
                        // the event that GetEvent returns for the action's handler, and the
                        // action's SubFormGuid is passed along. References and views that can't be
                        // found skip the merge.
                        View srcView = InfoProvider.GetView(action.ViewGuid);
                        if (action.IsReference || srcView == null) { break; }
                        Helper.Merge(srcView.BaseState, GetEvent(action.Handler).State, Guid.Empty, action.SubFormGuid, true, false);
                        break;
                    case "FormOpen":
                        // FormOpen does the same with the form in FormGuid, but it passes the
                        // action itself to GetEvent.
                        Form srcForm = InfoProvider.GetForm(action.FormGuid);
                        if (action.IsReference || srcForm == null) { break; }
                        Helper.Merge(srcForm.BaseState, GetEvent(action).State, Guid.Empty, action.SubFormGuid, true, false);
                        break;
                    case "SubformClose":
                    case "SubViewCloseMethodExecute":
                        // Close actions always get CloseTarget set to Form, through the property
                        // indexer.
                        action.Properties["CloseTarget"] = "Form";
                        break;
                    // Cases for the SubView Control and SubFormView Control
                    case "ServerSubViewListControlPopulation":
                    case "ServerSubFormListControlPopulation":
                    case "SubViewListControlPopulation":
                    case "SubFormListControlPopulation":
                    case "SubViewListControlPopulateFromData":
                    case "SubFormViewListControlPopulateFromData":
                    case "SubViewListControlPreLoadData":
                    case "SubFormViewListControlPreLoadData":

                        // The two Server names get the ServerControlPopulation design template
                        // before the shared object lookup.
                        if (ruleActionDefinitionName.Equals("ServerSubViewListControlPopulation") || ruleActionDefinitionName.Equals("ServerSubFormListControlPopulation"))
                        {
                            action.Properties.Set("DesignTemplate", "ServerControlPopulation");
                        }

                        // For the subview and subform list group, the control is always looked up
                        // on the view in ViewGuid, whatever the context. With no view or control,
                        // the ObjectMethod part's Object item is used, and an unparseable ID gives
                        // Guid.Empty.
                        contextView = InfoProvider.GetView(action.ViewGuid);
                        contextItem = contextView?.Controls[controlID];
                        if (contextView == null || contextItem == null)
                        {
                            XmlNode objectDetailsNode = ruleActionNode.SelectSingleNode("Parts/Part[@Name='ObjectMethod']/Data/Item[@ItemType='Object']");
                            Guid.TryParse(objectDetailsNode.Attributes["ID"].InnerText, out definitionGuid);
                            objectId = objectDetailsNode.Attributes["Name"].InnerText;
                            objectName = objectDetailsNode.Attributes["DisplayName"].InnerText;
                        }
                        else
                        {
                            // Chooses between the control's two SmartObjects. With no DisplaySO,
                            // AssociationSO is used. With DisplaySO set but IsComposite empty or
                            // "false" in any letter case, AssociationSO is still used. Only
                            // DisplaySO together with any other IsComposite value, such as "True",
                            // selects DisplaySO. The chosen property must hold a GUID.
                            if (string.IsNullOrEmpty(contextItem.Properties["DisplaySO"]))
                            {
                                definitionGuid = new Guid(contextItem.Properties["AssociationSO"]);
                                objectId = contextItem.Properties.GetNameValue("AssociationSO");
                                objectName = contextItem.Properties.GetDisplayValue("AssociationSO");
                            }
                            else if (string.IsNullOrEmpty(contextItem.Properties["IsComposite"]) || contextItem.Properties["IsComposite"].ToLower() == "false")
                            {
                                definitionGuid = new Guid(contextItem.Properties["AssociationSO"]);
                                objectId = contextItem.Properties.GetNameValue("AssociationSO");
                                objectName = contextItem.Properties.GetDisplayValue("AssociationSO");
                            }
                            else
                            {
                                definitionGuid = new Guid(contextItem.Properties["DisplaySO"]);
                                objectId = contextItem.Properties.GetNameValue("DisplaySO");
                                objectName = contextItem.Properties.GetDisplayValue("DisplaySO");
                            }
                        }
                        // ObjectID is written for every name in this group, whether the id came
                        // from the control or from the XML.
                        SetProperty(action, "ObjectID", definitionGuid.ToString(), objectId, objectName);

                        // Only the Populate names, client and server, call
                        // CreateControlListenerResults. PopulateFromData and PreLoadData stop
                        // after ObjectID.
                        if (ruleActionDefinitionName == "SubViewListControlPopulation" || ruleActionDefinitionName == "SubFormListControlPopulation" || ruleActionDefinitionName.Equals("ServerSubViewListControlPopulation") || ruleActionDefinitionName.Equals("ServerSubFormListControlPopulation"))
                        {
                            CreateControlListenerResults(action);
                        }

                        break;

                    // Cases for the View Control and FormView Control
                    case "ServerViewListControlPopulation":
                    case "ViewListControlPopulation":
                    case "ViewListControlPopulateFromData":
                    case "ViewListControlPreLoadData":
                        // Only the server name here gets the ServerControlPopulation design
                        // template.
                        if (ruleActionDefinitionName.Equals("ServerViewListControlPopulation"))
                        {
                            action.Properties.Set("DesignTemplate", "ServerControlPopulation");
                        }

                        // Unlike the subview group, the control is looked up on currentView in
                        // View and Control contexts, and on the view in ViewGuid in any other
                        // context.
                        if (context == "View" || context == "Control")
                        {
                            contextItem = currentView.Controls[controlID];
                            if (contextItem == null)
                            {
                                // When currentView has no control under controlID, the Object item
                                // of the ObjectMethod part supplies the id, name and display name.
                                XmlNode objectDetailsNode = ruleActionNode.SelectSingleNode("Parts/Part[@Name='ObjectMethod']/Data/Item[@ItemType='Object']");
                                Guid.TryParse(objectDetailsNode.Attributes["ID"].InnerText, out definitionGuid);
                                objectId = objectDetailsNode.Attributes["Name"].InnerText;
                                objectName = objectDetailsNode.Attributes["DisplayName"].InnerText;
                            }
                            else
                            {
                                // Same three-way choice as the subview group: DisplaySO is used
                                // only when it is set and IsComposite is neither empty nor
                                // "false".
                                if (string.IsNullOrEmpty(contextItem.Properties["DisplaySO"]))
                                {
                                    definitionGuid = new Guid(contextItem.Properties["AssociationSO"]);
                                    objectId = contextItem.Properties.GetNameValue("AssociationSO");
                                    objectName = contextItem.Properties.GetDisplayValue("AssociationSO");
                                }
                                else if (string.IsNullOrEmpty(contextItem.Properties["IsComposite"]) || contextItem.Properties["IsComposite"].ToLower() == "false")
                                {
                                    /* Display Object is Set, but IsComposite is False, then use the Association Object */
                                    definitionGuid = new Guid(contextItem.Properties["AssociationSO"]);
                                    objectId = contextItem.Properties.GetNameValue("AssociationSO");
                                    objectName = contextItem.Properties.GetDisplayValue("AssociationSO");
                                }
                                else
                                {
                                    definitionGuid = new Guid(contextItem.Properties["DisplaySO"]);
                                    objectId = contextItem.Properties.GetNameValue("DisplaySO");
                                    objectName = contextItem.Properties.GetDisplayValue("DisplaySO");
                                }
                            }
                            SetProperty(action, "ObjectID", definitionGuid.ToString(), objectId, objectName);
                        }
                        else
                        {
                            View viewItemContext = InfoProvider.GetView(action.ViewGuid);
                            contextItem = viewItemContext?.Controls[controlID];
                            if (viewItemContext == null || contextItem == null)
                            {
                                XmlNode objectDetailsNode = ruleActionNode.SelectSingleNode("Parts/Part[@Name='ObjectMethod']/Data/Item[@ItemType='Object']");
                                Guid.TryParse(objectDetailsNode.Attributes["ID"].InnerText, out definitionGuid);
                                objectId = objectDetailsNode.Attributes["Name"].InnerText;
                                objectName = objectDetailsNode.Attributes["DisplayName"].InnerText;
                            }
                            else
                            {
                                // This branch reads the control through
                                // viewItemContext.Controls[controlID] each time rather than
                                // through contextItem, and applies the same three-way choice.
                                if (string.IsNullOrEmpty(viewItemContext.Controls[controlID].Properties["DisplaySO"]))
                                {
                                    definitionGuid = new Guid(viewItemContext.Controls[controlID].Properties["AssociationSO"]);
                                    objectId = viewItemContext.Controls[controlID].Properties.GetNameValue("AssociationSO");
                                    objectName = viewItemContext.Controls[controlID].Properties.GetDisplayValue("AssociationSO");
                                }
                                else if (string.IsNullOrEmpty(viewItemContext.Controls[controlID].Properties["IsComposite"]) || viewItemContext.Controls[controlID].Properties["IsComposite"].ToLower() == "false")
                                {
                                    definitionGuid = new Guid(viewItemContext.Controls[controlID].Properties["AssociationSO"]);
                                    objectId = viewItemContext.Controls[controlID].Properties.GetNameValue("AssociationSO");
                                    objectName = viewItemContext.Controls[controlID].Properties.GetDisplayValue("AssociationSO");
                                }
                                else
                                {
                                    definitionGuid = new Guid(viewItemContext.Controls[controlID].Properties["DisplaySO"]);
                                    objectId = viewItemContext.Controls[controlID].Properties.GetNameValue("DisplaySO");
                                    objectName = viewItemContext.Controls[controlID].Properties.GetDisplayValue("DisplaySO");
                                }
                            }
                            SetProperty(action, "ObjectID", definitionGuid.ToString(), objectId, objectName);
                        }

                        // ViewListControlPopulation and its server variant build listener results;
                        // the FromData and PreLoadData names don't.
                        if (ruleActionDefinitionName == "ViewListControlPopulation" || ruleActionDefinitionName.Equals("ServerViewListControlPopulation"))
                        {
                            CreateControlListenerResults(action);
                        }

                        break;
                    case "HideControl":
                    case "SubViewHideControl":
                    case "SubFormHideControl":
                    case "HideFormControl":
                    case "HideSubFormControl":
                        // Hide actions become a single parameter mapping that writes the literal
                        // "false" to the target control's isvisible property.
                        SourceCode.Forms.Authoring.Eventing.Mapping hideCtrlMapping = new SourceCode.Forms.Authoring.Eventing.Mapping();
                        hideCtrlMapping.SourceType = MappingSourceType.Value;
                        hideCtrlMapping.SourceValue = "false";
                        hideCtrlMapping.TargetID = "isvisible";
                        hideCtrlMapping.SourceID = "";
                        hideCtrlMapping.TargetType = MappingTargetType.ControlProperty;
                        // The target is named by the ControlID name and display text from the
                        // parts walk, and is scoped by the action's subform, subform instance and
                        // instance ids as they stand after reconciliation.
                        hideCtrlMapping.TargetName = action.Properties.GetNameValue("ControlID");
                        hideCtrlMapping.TargetDisplayName = action.Properties.GetDisplayValue("ControlID");
                        hideCtrlMapping.TargetSubFormGuid = action.SubFormGuid;
                        hideCtrlMapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
                        hideCtrlMapping.TargetInstanceGuid = action.InstanceGuid;
                        // The mapping is appended after any parameters already on the action.
                        action.Parameters.Add(hideCtrlMapping);
                        break;
                    case "ShowControl":
                    case "SubViewShowControl":
                    case "SubFormShowControl":
                    case "ShowFormControl":
                    case "ShowSubFormControl":
                        // Show mirrors hide, with the literal "true" written to isvisible.
                        SourceCode.Forms.Authoring.Eventing.Mapping showCtrlMapping = new SourceCode.Forms.Authoring.Eventing.Mapping();
                        showCtrlMapping.SourceType = MappingSourceType.Value;
                        showCtrlMapping.SourceValue = "true";
                        showCtrlMapping.TargetID = "isvisible";
                        showCtrlMapping.SourceID = "";
                        showCtrlMapping.TargetType = MappingTargetType.ControlProperty;
                        showCtrlMapping.TargetName = action.Properties.GetNameValue("ControlID");
                        showCtrlMapping.TargetDisplayName = action.Properties.GetDisplayValue("ControlID");
                        showCtrlMapping.TargetSubFormGuid = action.SubFormGuid;
                        showCtrlMapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
                        showCtrlMapping.TargetInstanceGuid = action.InstanceGuid;
                        action.Parameters.Add(showCtrlMapping);
                        break;
                    case "EnableControl":
                    case "SubViewEnableControl":
                    case "SubFormEnableControl":
                    case "EnableFormControl":
                    case "EnableSubFormControl":
                        // Enable and disable use the isenabled property instead, with "true" and
                        // "false" as the literal values.
                        SourceCode.Forms.Authoring.Eventing.Mapping enableCtrlMapping = new SourceCode.Forms.Authoring.Eventing.Mapping();
                        enableCtrlMapping.SourceType = MappingSourceType.Value;
                        enableCtrlMapping.SourceValue = "true";
                        enableCtrlMapping.TargetID = "isenabled";
                        enableCtrlMapping.SourceID = "";
                        enableCtrlMapping.TargetType = MappingTargetType.ControlProperty;
                        enableCtrlMapping.TargetName = action.Properties.GetNameValue("ControlID");
                        enableCtrlMapping.TargetDisplayName = action.Properties.GetDisplayValue("ControlID");
                        enableCtrlMapping.TargetSubFormGuid = action.SubFormGuid;
                        enableCtrlMapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
                        enableCtrlMapping.TargetInstanceGuid = action.InstanceGuid;
                        action.Parameters.Add(enableCtrlMapping);
                        break;
                    case "DisableControl":
                    case "SubViewDisableControl":
                    case "SubFormDisableControl":
                    case "DisableFormControl":
                    case "DisableSubFormControl":
                        // Same mapping as enable, with "false" as the value.
                        SourceCode.Forms.Authoring.Eventing.Mapping disableCtrlMapping = new SourceCode.Forms.Authoring.Eventing.Mapping();
                        disableCtrlMapping.SourceType = MappingSourceType.Value;
                        disableCtrlMapping.SourceValue = "false";
                        disableCtrlMapping.TargetID = "isenabled";
                        disableCtrlMapping.SourceID = "";
                        disableCtrlMapping.TargetType = MappingTargetType.ControlProperty;
                        disableCtrlMapping.TargetName = action.Properties.GetNameValue("ControlID");
                        disableCtrlMapping.TargetDisplayName = action.Properties.GetDisplayValue("ControlID");
                        disableCtrlMapping.TargetSubFormGuid = action.SubFormGuid;
                        disableCtrlMapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
                        disableCtrlMapping.TargetInstanceGuid = action.InstanceGuid;
                        action.Parameters.Add(disableCtrlMapping);
                        break;
                    case "BrowserNavigate":
                        // A literal Url part value is stored as is. Without one, the InnerXml of
                        // the first value item in the mappings is stored, so markup inside that
                        // item is kept as text. If neither exists, the second lookup returns null
                        // and throws.
                        XmlNode urlParameterNode = ruleActionNode.SelectSingleNode("Parts/Part[@Name='Url']/Value");
                        if (urlParameterNode != null)
                        {
                            //just a string
                            action.Properties.Set("Url", urlParameterNode.InnerText);
                        }
                        else
                        {
                            //a data binding reference - strip the container tag
                            action.Properties.Set("Url", ruleActionNode.SelectSingleNode("Mappings/Mapping/Item[@ContextType='value']").InnerXml);
                        }
                        break;
                    case "ShowPanel":
                    case "SubFormShowPanel":
                        // Panel show and hide write "Show" or "Hide" to the panel's display
                        // property, naming the panel from the PanelID property.
                        SourceCode.Forms.Authoring.Eventing.Mapping panelShowMapping = new SourceCode.Forms.Authoring.Eventing.Mapping();
                        panelShowMapping.SourceType = MappingSourceType.Value;
                        panelShowMapping.SourceValue = "Show";
                        panelShowMapping.TargetID = "display";
                        panelShowMapping.SourceID = "";
                        panelShowMapping.TargetType = MappingTargetType.PanelProperty;
                        panelShowMapping.TargetName = action.Properties.GetNameValue("PanelID");
                        panelShowMapping.TargetDisplayName = action.Properties.GetDisplayValue("PanelID");
                        panelShowMapping.TargetSubFormGuid = action.SubFormGuid;
                        panelShowMapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
                        panelShowMapping.TargetInstanceGuid = action.InstanceGuid;
                        action.Parameters.Add(panelShowMapping);
                        break;

                    case "HidePanel":
                    case "SubFormHidePanel":
                        // Same as ShowPanel, with the literal "Hide".
                        SourceCode.Forms.Authoring.Eventing.Mapping panelHideMapping = new SourceCode.Forms.Authoring.Eventing.Mapping();
                        panelHideMapping.SourceType = MappingSourceType.Value;
                        panelHideMapping.SourceValue = "Hide";
                        panelHideMapping.TargetID = "display";
                        panelHideMapping.SourceID = "";
                        panelHideMapping.TargetType = MappingTargetType.PanelProperty;
                        panelHideMapping.TargetName = action.Properties.GetNameValue("PanelID");
                        panelHideMapping.TargetDisplayName = action.Properties.GetDisplayValue("PanelID");
                        panelHideMapping.TargetSubFormGuid = action.SubFormGuid;
                        panelHideMapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
                        panelHideMapping.TargetInstanceGuid = action.InstanceGuid;
                        action.Parameters.Add(panelHideMapping);
                        break;
                    case "HideView":
                    case "SubFormHideView":
                        // View hide, show, enable, disable, expand and collapse all share the
                        // view's display property. The literal value picks the effect, and the
                        // target view is named from the ViewID property.
                        SourceCode.Forms.Authoring.Eventing.Mapping viewHideMapping = new SourceCode.Forms.Authoring.Eventing.Mapping();
                        viewHideMapping.SourceType = MappingSourceType.Value;
                        viewHideMapping.SourceValue = "Hide";
                        viewHideMapping.TargetID = "display";
                        viewHideMapping.SourceID = "";
                        viewHideMapping.TargetType = MappingTargetType.ViewProperty;
                        viewHideMapping.TargetName = action.Properties.GetNameValue("ViewID");
                        viewHideMapping.TargetDisplayName = action.Properties.GetDisplayValue("ViewID");
                        viewHideMapping.TargetSubFormGuid = action.SubFormGuid;
                        viewHideMapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
                        viewHideMapping.TargetInstanceGuid = action.InstanceGuid;
                        action.Parameters.Add(viewHideMapping);
                        break;
                    case "ShowView":
                    case "SubFormShowView":
                        SourceCode.Forms.Authoring.Eventing.Mapping viewShowMapping = new SourceCode.Forms.Authoring.Eventing.Mapping();
                        viewShowMapping.SourceType = MappingSourceType.Value;
                        viewShowMapping.SourceValue = "Show";
                        viewShowMapping.TargetID = "display";
                        viewShowMapping.SourceID = "";
                        viewShowMapping.TargetType = MappingTargetType.ViewProperty;
                        viewShowMapping.TargetName = action.Properties.GetNameValue("ViewID");
                        viewShowMapping.TargetDisplayName = action.Properties.GetDisplayValue("ViewID");
                        viewShowMapping.TargetSubFormGuid = action.SubFormGuid;
                        viewShowMapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
                        viewShowMapping.TargetInstanceGuid = action.InstanceGuid;
                        action.Parameters.Add(viewShowMapping);
                        break;
                    case "EnableView":
                    case "SubViewEnableView":
                    case "SubFormEnableView":
                        // Enable here is a display value on the view, not the isenabled property
                        // used for controls.
                        SourceCode.Forms.Authoring.Eventing.Mapping viewEnableMapping = new SourceCode.Forms.Authoring.Eventing.Mapping();
                        viewEnableMapping.SourceType = MappingSourceType.Value;
                        viewEnableMapping.SourceValue = "Enable";
                        viewEnableMapping.TargetID = "display";
                        viewEnableMapping.SourceID = "";
                        viewEnableMapping.TargetType = MappingTargetType.ViewProperty;
                        viewEnableMapping.TargetName = action.Properties.GetNameValue("ViewID");
                        viewEnableMapping.TargetDisplayName = action.Properties.GetDisplayValue("ViewID");
                        viewEnableMapping.TargetSubFormGuid = action.SubFormGuid;
                        viewEnableMapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
                        viewEnableMapping.TargetInstanceGuid = action.InstanceGuid;
                        action.Parameters.Add(viewEnableMapping);
                        break;
                    case "DisableView":
                    case "SubViewDisableView":
                    case "SubFormDisableView":
                        SourceCode.Forms.Authoring.Eventing.Mapping viewDisableMapping = new SourceCode.Forms.Authoring.Eventing.Mapping();
                        viewDisableMapping.SourceType = MappingSourceType.Value;
                        viewDisableMapping.SourceValue = "Disable";
                        viewDisableMapping.TargetID = "display";
                        viewDisableMapping.SourceID = "";
                        viewDisableMapping.TargetType = MappingTargetType.ViewProperty;
                        viewDisableMapping.TargetName = action.Properties.GetNameValue("ViewID");
                        viewDisableMapping.TargetDisplayName = action.Properties.GetDisplayValue("ViewID");
                        viewDisableMapping.TargetSubFormGuid = action.SubFormGuid;
                        viewDisableMapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
                        viewDisableMapping.TargetInstanceGuid = action.InstanceGuid;
                        action.Parameters.Add(viewDisableMapping);
                        break;
                    case "ExpandView":
                    case "SubViewExpandView":
                    case "SubFormExpandView":
                        // Expand and collapse use the same display property as hide and show, so
                        // they are further values of that one property.
                        SourceCode.Forms.Authoring.Eventing.Mapping viewExpandMapping = new SourceCode.Forms.Authoring.Eventing.Mapping();
                        viewExpandMapping.SourceType = MappingSourceType.Value;
                        viewExpandMapping.SourceValue = "Expand";
                        viewExpandMapping.TargetID = "display";
                        viewExpandMapping.SourceID = "";
                        viewExpandMapping.TargetType = MappingTargetType.ViewProperty;
                        viewExpandMapping.TargetName = action.Properties.GetNameValue("ViewID");
                        viewExpandMapping.TargetDisplayName = action.Properties.GetDisplayValue("ViewID");
                        viewExpandMapping.TargetSubFormGuid = action.SubFormGuid;
                        viewExpandMapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
                        viewExpandMapping.TargetInstanceGuid = action.InstanceGuid;
                        action.Parameters.Add(viewExpandMapping);
                        break;
                    case "CollapseView":
                    case "SubViewCollapseView":
                    case "SubFormCollapseView":
                        SourceCode.Forms.Authoring.Eventing.Mapping viewCollapseMapping = new SourceCode.Forms.Authoring.Eventing.Mapping();
                        viewCollapseMapping.SourceType = MappingSourceType.Value;
                        viewCollapseMapping.SourceValue = "Collapse";
                        viewCollapseMapping.TargetID = "display";
                        viewCollapseMapping.SourceID = "";
                        viewCollapseMapping.TargetType = MappingTargetType.ViewProperty;
                        viewCollapseMapping.TargetName = action.Properties.GetNameValue("ViewID");
                        viewCollapseMapping.TargetDisplayName = action.Properties.GetDisplayValue("ViewID");
                        viewCollapseMapping.TargetSubFormGuid = action.SubFormGuid;
                        viewCollapseMapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
                        viewCollapseMapping.TargetInstanceGuid = action.InstanceGuid;
                        action.Parameters.Add(viewCollapseMapping);
                        break;
                    case "ShowViewFilter":
                    case "SubViewShowViewFilter":
                    case "SubFormShowViewFilter":
                        // Filter show and hide target the view's filterdisplay property rather
                        // than display.
                        SourceCode.Forms.Authoring.Eventing.Mapping viewFilterShowMapping = new SourceCode.Forms.Authoring.Eventing.Mapping();
                        viewFilterShowMapping.SourceType = MappingSourceType.Value;
                        viewFilterShowMapping.SourceValue = "Show";
                        viewFilterShowMapping.TargetID = "filterdisplay";
                        viewFilterShowMapping.SourceID = "";
                        viewFilterShowMapping.TargetType = MappingTargetType.ViewProperty;
                        viewFilterShowMapping.TargetName = action.Properties.GetNameValue("ViewID");
                        viewFilterShowMapping.TargetDisplayName = action.Properties.GetDisplayValue("ViewID");
                        viewFilterShowMapping.TargetSubFormGuid = action.SubFormGuid;
                        viewFilterShowMapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
                        viewFilterShowMapping.TargetInstanceGuid = action.InstanceGuid;
                        action.Parameters.Add(viewFilterShowMapping);
                        break;
                    case "HideViewFilter":
                    case "SubViewHideViewFilter":
                    case "SubFormHideViewFilter":
                        SourceCode.Forms.Authoring.Eventing.Mapping viewFilterHideMapping = new SourceCode.Forms.Authoring.Eventing.Mapping();
                        viewFilterHideMapping.SourceType = MappingSourceType.Value;
                        viewFilterHideMapping.SourceValue = "Hide";
                        viewFilterHideMapping.TargetID = "filterdisplay";
                        viewFilterHideMapping.SourceID = "";
                        viewFilterHideMapping.TargetType = MappingTargetType.ViewProperty;
                        viewFilterHideMapping.TargetName = action.Properties.GetNameValue("ViewID");
                        viewFilterHideMapping.TargetDisplayName = action.Properties.GetDisplayValue("ViewID");
                        viewFilterHideMapping.TargetSubFormGuid = action.SubFormGuid;
                        viewFilterHideMapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
                        viewFilterHideMapping.TargetInstanceGuid = action.InstanceGuid;
                        action.Parameters.Add(viewFilterHideMapping);
                        break;
                    case "ControlTransfer":
                        // FormID is set from currentForm only in the Form context; in any other
                        // context this case adds nothing. currentForm must be non-null in the Form
                        // context.
                        if (context == "Form")
                        {
                            SetProperty(action, "FormID", currentForm.Guid.ToString(), currentForm.Name, currentForm.DisplayName);
                        }
                        break;
                    case "ServerControlTransfer":
                        // Server transfer also gets the ServerDataTransfer design template, before
                        // the same Form-context check.
                        action.Properties.Set("DesignTemplate", "ServerDataTransfer");
                        if (context == "Form")
                        {
                            SetProperty(action, "FormID", currentForm.Guid.ToString(), currentForm.Name, currentForm.DisplayName);
                        }
                        break;

                    case "ServerOpenedFormTransfer":
                    case "ServerSubViewTransferData":
                        // These server actions only get a design template here; their targets come
                        // from the parts and mappings.
                        action.Properties.Set("DesignTemplate", "ServerDataTransfer");
                        break;

                    case "ServerSubViewEventAction":
                    case "ServerViewMethodExecute":
                    case "ServerOpenedFormViewMethodExecute":
                        // All three server execute names share the ServerViewExecute design
                        // template.
                        action.Properties.Set("DesignTemplate", "ServerViewExecute");
                        break;
                    case "ShowConfirmation":
                        // ShowConfirmation gets its prompt type here. Its Message and
                        // MessageIsLiteral were already set from the MessageValueInput part.
                        action.Properties.Set("PromptType", "Confirmation");
                        break;
                    case "ShowAlert":
                        action.Properties.Set("MessageLocation", "Popup");
                        // ShowAlert marks the heading and body as non-literal only when a value
                        // item mapped to them has Literal='False' as an exact attribute match.
                        // Otherwise HeadingIsLiteral and BodyIsLiteral are not set here.
                        XmlNode headingValueNode = ruleActionNode.SelectSingleNode("Mappings/Mapping[Item[@Name='Heading']]/Item[@ContextType='value' and @Literal='False']");
                        XmlNode bodyValueNode = ruleActionNode.SelectSingleNode("Mappings/Mapping[Item[@Name='Body']]/Item[@ContextType='value' and @Literal='False']");
                        if (headingValueNode != null)
                        {
                            action.Properties.Set("HeadingIsLiteral", false);
                        }
                        if (bodyValueNode != null)
                        {
                            action.Properties.Set("BodyIsLiteral", false);
                        }
                        break;
                    case "BrowseMessage":
                        // BrowseMessage differs from ShowAlert only by MessageLocation, and gets
                        // no literal flags.
                        action.Properties.Set("MessageLocation", "Open");
                        break;
                    case "ProcessStart":
                    case "ViewProcessStart":
                    case "SubViewProcessStart":
                    case "SubFormProcessStart":
                    case "SubFormViewProcessStart":
                        // The process actions differ only in the Method value: StartProcess,
                        // ActionProcess or LoadProcess. The view, subview and subform variants
                        // share these values with the plain names.
                        action.Method = "StartProcess";
                        break;
                    case "ProcessAction":
                    case "ViewProcessAction":
                    case "SubViewProcessAction":
                    case "SubFormProcessAction":
                    case "SubFormViewProcessAction":
                        action.Method = "ActionProcess";
                        break;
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

                        // All ten load names share LoadProcess. The five Server names also get the
                        // ServerProcessAction design template.
                        if (ruleActionDefinitionName.Equals("ServerProcessLoad") || ruleActionDefinitionName.Equals("ServerViewProcessLoad") || ruleActionDefinitionName.Equals("ServerSubViewProcessLoad") || ruleActionDefinitionName.Equals("ServerSubFormProcessLoad") || ruleActionDefinitionName.Equals("ServerSubFormViewProcessLoad"))
                        {
                            action.Properties.Set("DesignTemplate", "ServerProcessAction");
                        }

                        action.Method = "LoadProcess";
                        break;
                    case "EditableListAddRow":
                    case "SubViewEditableListAddRow":
                    case "SubFormEditableListAddRow":
                        // Editable-list actions map to a list method name, and the subview and
                        // subform variants use the same names as the plain ones.
                        action.Method = "AddItem";
                        break;
                    case "EditableListEditRow":
                    case "SubViewEditableListEditRow":
                    case "SubFormEditableListEditRow":
                        action.Method = "EditItem";
                        break;
                    case "EditableListRemoveRow":
                    case "SubViewEditableListRemoveRow":
                    case "SubFormEditableListRemoveRow":
                        action.Method = "RemoveItem";
                        break;
                    case "EditableListApplyRow":
                    case "SubViewEditableListApplyRow":
                    case "SubFormEditableListApplyRow":
                        action.Method = "AcceptItem";
                        break;
                    case "EditableListCancelRow":
                    case "SubViewEditableListCancelRow":
                    case "SubFormEditableListCancelRow":
                        action.Method = "CancelItem";
                        break;
                    case "SubFormSetViewControlProperties":
                    case "SubFormSetFormControlProperties":
                    case "SubViewSetViewControlProperties":
                    case "SetViewControlProperties":
                    case "SetFormControlProperties":
                    case "SetFormViewControlProperties":
                        // Each family of set-properties names, client and server, shares one
                        // design template, whether it targets a view, form, subview or subform
                        // control.
                        action.Properties.Set("DesignTemplate", "SetControlProperties");
                        break;
                    case "ServerSetViewControlProperties":
                    case "ServerSetFormViewControlProperties":
                    case "ServerSetFormControlProperties":
                    case "ServerSetSubViewControlProperties":
                    case "ServerSetSubFormViewControlProperties":
                    case "ServerSetSubFormControlProperties":
                        action.Properties.Set("DesignTemplate", "ServerSetControlProperties");
                        break;
                    case "SetAreaItemProperties":
                    case "SubFormSetAreaItemProperties":
                        // Area-item property actions follow the same pattern, with one template
                        // for the client names and one for the server names.
                        action.Properties.Set("DesignTemplate", "SetAreaItemProperties");
                        break;
                    case "ServerSetAreaItemProperties":
                    case "ServerSetSubFormAreaItemProperties":
                        action.Properties.Set("DesignTemplate", "ServerSetAreaItemProperties");
                        break;
                    case "SetFormProperties":
                        action.Properties.Set("DesignTemplate", "SetFormProperties");
                        // Form-level set-properties take FormID from ev.Form. The subform variants
                        // below set only the design template.
                        SetProperty(action, "FormID", ev.Form.Guid.ToString(), ev.Form.Name, ev.Form.DisplayName);
                        break;
                    case "ServerSetFormProperties":
                        action.Properties.Set("DesignTemplate", "ServerSetFormProperties");
                        SetProperty(action, "FormID", ev.Form.Guid.ToString(), ev.Form.Name, ev.Form.DisplayName);
                        break;
                    case "SetSubFormProperties":
                        // The subform variant reuses the SetFormProperties template but adds no
                        // FormID.
                        action.Properties.Set("DesignTemplate", "SetFormProperties");
                        break;
                    case "ServerSetSubFormProperties":
                        action.Properties.Set("DesignTemplate", "ServerSetFormProperties");
                        break;
                    case "ServerPanelFocus":
                    case "ServerSubFormPanelFocus":
                        // Panel and view focus on the server keep their subform variants on the
                        // same template as the plain names.
                        action.Properties.Set("DesignTemplate", "ServerPanelFocus");
                        break;

                    case "ServerViewFocus":
                    case "ServerSubFormViewFocus":
                        action.Properties.Set("DesignTemplate", "ServerViewFocus");
                        break;

                    case "ServerRuleExecute":
                        action.Properties.Set("DesignTemplate", "ServerRuleExecute");
                        break;
                    case "HandlerAction":
                        // HandlerAction gets ActionExecute here because it skipped the definition
                        // lookup. AddHandlerAction receives the rule node, the new action and all
                        // three existing-item dictionaries unchanged.
                        action.ActionType = ActionType.ActionExecute;
                        AddHandlerAction(ruleNode, ev, context, currentView, currentForm, ruleActionNode, action, existingActions, existingConditions, existingHandlersCollection);
                        break;
                    case "ServerObjectMethodExecute":
                        action.Properties.Set("DesignTemplate", "ServerObjectMethodExecute");
                        break;
                }
            }
        }
    }
}
