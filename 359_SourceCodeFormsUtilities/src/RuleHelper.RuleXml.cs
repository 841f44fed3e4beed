/*
 * Converts between the rule designer's XML and the authoring object model in both directions.
 * Going out, BuildRuleEvent and TransformAuthoringHandlerToRuleHandler write events, handlers,
 * conditions and actions. Actions are written by a named builder chosen in BuildRuleAction, or
 * generically through AppendParts, which pulls part names from the rule definitions and ids and
 * displays from the Context. Shared helpers write Part, Data/Item and attribute nodes and never
 * return null text. Coming back, the Create methods rebuild events, handlers, mappings and
 * condition properties from those nodes, and RemoveUnusedValidationGroups prunes groups after the
 * rules are rebuilt. Boolean attributes are written with bool.ToString, and IsCurrentHandler
 * always holds the inverse of IsReference.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Framework;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using Event = SourceCode.Forms.Authoring.Eventing.Event;
using View = SourceCode.Forms.Authoring.View;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// Between the rule designer's document (Rules/Rule with Events, Handlers, Conditions and
    /// Actions, each named after its rule definition and holding its Parts) and the authoring
    /// events, handlers, conditions, actions and mappings.
    /// </summary>
    public partial class RuleHelper : IDisposable
    {
        #region Authoring to rule document

        /// <summary>
        /// Names the rule's event node after its event definition and writes the parts that
        /// definition lists, with the names the event resolves to.
        /// </summary>
        private Context BuildRuleEvent(Event ev, XmlNode eventNode)
        {
            // BuildContext resolves the names used below; the context is returned so the caller
            // can keep using what it resolved.
            Context context = BuildContext(ev);

            SetAttribute(eventNode, "Name", context.RuleEventName);
            // bool.ToString writes True or False, which bool.Parse reads back case-insensitively
            // in CreateEventFromRuleXML.
            SetAttribute(eventNode, "Enabled", ev.IsEnabled.ToString());
            // The event's parts are looked up under Events/Event in the rule definitions, by the
            // same rule event name that was just written as the Name attribute.
            AppendParts(eventNode, "Events/Event", context.RuleEventName, context);

            return context;
        }

        /// <summary>
        /// Writes one handler with its conditions and actions under handlersNode. A handler action
        /// carries the handlers it runs, written the same way.
        /// </summary>
        private void TransformAuthoringHandlerToRuleHandler(string context, XmlDocument ruleDefinition, XmlDocument rulesDocument, Handler handler, XmlNode handlersNode)
        {
            XmlDocument document = handlersNode.OwnerDocument;
            Context handlerContext = BuildContext(handler);

            // The handler node is attached first, so every attribute and child written afterwards
            // lands in the rules document already in place.
            XmlElement handlerNode = document.CreateElement("Handler");
            handlersNode.AppendChild(handlerNode);
            SetAttribute(handlerNode, "ID", handler.Guid.ToString());
            SetAttribute(handlerNode, "Name", handlerContext.RuleHandlerName);
            SetAttribute(handlerNode, "Enabled", handler.IsEnabled.ToString());
            // IsCurrentHandler is the inverse of IsReference; CreateHandlerFromRuleXML inverts it
            // again when reading the node back.
            SetAttribute(handlerNode, "IsCurrentHandler", (!handler.IsReference).ToString());
            AppendText(handlerNode, "FriendlyName", handlerContext.HandlerFriendlyName);
            AppendParts(handlerNode, "Handlers/Handler", handlerContext.RuleHandlerName, handlerContext);

            XmlElement conditionsNode = document.CreateElement("Conditions");
            handlerNode.AppendChild(conditionsNode);
            // One Condition node is written for each expression, not for each condition. A
            // condition with two expressions yields two nodes sharing the same ID, and a condition
            // with no expressions yields none.
            foreach (Condition condition in handler.Conditions)
            {
                foreach (Authoring.Filters.LogicalExpression expression in condition.Expressions)
                {
                    XmlElement conditionNode = document.CreateElement("Condition");
                    conditionsNode.AppendChild(conditionNode);
                    SetAttribute(conditionNode, "ID", condition.Guid.ToString());
                    SetAttribute(conditionNode, "IsCurrentHandler", (!condition.IsReference).ToString());
                    BuildRuleCondition(expression, conditionNode, condition);
                }
            }

            XmlElement actionsNode = document.CreateElement("Actions");
            handlerNode.AppendChild(actionsNode);
            foreach (Action action in handler.Actions)
            {
                // Each action gets its own context, which also carries the caller's context
                // string, the rule definition and the rules document, for the builders that need
                // them.
                Context actionContext = BuildContext(action);
                actionContext.context = context;
                actionContext.ruleDefinition = ruleDefinition;
                actionContext.ruleInstance = rulesDocument;

                XmlElement actionNode = document.CreateElement("Action");
                actionsNode.AppendChild(actionNode);
                // When a named builder handles the action, only the FriendlyName is added here;
                // continue skips the generic attributes, parts and inner handlers below.
                if (BuildRuleAction(actionNode, actionContext))
                {
                    AppendText(actionNode, "FriendlyName", actionContext.ActionFriendlyName);
                    continue;
                }
                // This generic path covers definitions that no builder in BuildRuleAction knows,
                // writing the same identity attributes and the parts listed by the definition.
                SetAttribute(actionNode, "ID", action.Guid.ToString());
                SetAttribute(actionNode, "DefinitionID", action.DefinitionGuid.ToString());
                SetAttribute(actionNode, "Name", actionContext.RuleActionName);
                SetAttribute(actionNode, "Enabled", action.IsEnabled.ToString());
                SetAttribute(actionNode, "IsCurrentHandler", (!action.IsReference).ToString());
                AppendText(actionNode, "FriendlyName", actionContext.ActionFriendlyName);
                AppendParts(actionNode, "Actions/Action", actionContext.RuleActionName, actionContext);

                // A handler action's nested handlers are written recursively under its own
                // Handlers element, with the same context, rule definition and rules document
                // passed down, so nesting depth in the document matches the authoring tree.
                if (action.Handlers.Count > 0)
                {
                    XmlElement innerHandlers = document.CreateElement("Handlers");
                    actionNode.AppendChild(innerHandlers);
                    foreach (Handler innerHandler in action.Handlers)
                    {
                        TransformAuthoringHandlerToRuleHandler(context, ruleDefinition, rulesDocument, innerHandler, innerHandlers);
                    }
                }
            }
        }

        /// <summary>
        /// Writes an action's parts with the builder named after its rule definition
        /// ("Build" + the definition name). Returns false for a definition no builder writes.
        /// </summary>
        private bool BuildRuleAction(XmlNode actionNode, Context context)
        {
            // Each case calls the builder named "Build" plus the case label. A null or unknown
            // RuleActionName falls to default and returns false, and the caller then writes the
            // action generically.
            switch (context.RuleActionName)
            {
                case "ActionProcessAction":
                    BuildActionProcessAction(actionNode, context);
                    return true;
                case "ActionSubFormProcessAction":
                    BuildActionSubFormProcessAction(actionNode, context);
                    return true;
                case "ActionSubFormViewProcessAction":
                    BuildActionSubFormViewProcessAction(actionNode, context);
                    return true;
                case "ActionSubViewProcessAction":
                    BuildActionSubViewProcessAction(actionNode, context);
                    return true;
                case "ActionViewProcessAction":
                    BuildActionViewProcessAction(actionNode, context);
                    return true;
                case "CaptureListRowFunctionality":
                    BuildCaptureListRowFunctionality(actionNode, context);
                    return true;
                case "ControlMethodExecute":
                    BuildControlMethodExecute(actionNode, context);
                    return true;
                case "ControlTransfer":
                    BuildControlTransfer(actionNode, context);
                    return true;
                case "EnableDisableControl":
                    BuildEnableDisableControl(actionNode, context);
                    return true;
                case "FormCloseAction":
                    BuildFormCloseAction(actionNode, context);
                    return true;
                case "FormControlActionParts":
                    BuildFormControlActionParts(actionNode, context);
                    return true;
                case "FormControlMethodExecute":
                    BuildFormControlMethodExecute(actionNode, context);
                    return true;
                case "FormDisable":
                    BuildFormDisable(actionNode, context);
                    return true;
                case "FormEnable":
                    BuildFormEnable(actionNode, context);
                    return true;
                case "FormOpenAction":
                    BuildFormOpenAction(actionNode, context);
                    return true;
                case "FormValidateCondition":
                    BuildFormValidateCondition(actionNode, context);
                    return true;
                case "FormViewControlMethodExecute":
                    BuildFormViewControlMethodExecute(actionNode, context);
                    return true;
                case "HandlerAction":
                    BuildHandlerAction(actionNode, context);
                    return true;
                case "MessageAction":
                    BuildMessageAction(actionNode, context);
                    return true;
                case "NavigateAction":
                    BuildNavigateAction(actionNode, context);
                    return true;
                case "ObjectMethodExecute":
                    BuildObjectMethodExecute(actionNode, context);
                    return true;
                case "OpenedFormTransfer":
                    BuildOpenedFormTransfer(actionNode, context);
                    return true;
                case "PanelFocus":
                    BuildPanelFocus(actionNode, context);
                    return true;
                case "PanelShowHide":
                    BuildPanelShowHide(actionNode, context);
                    return true;
                case "ProcessLoadAction":
                    BuildProcessLoadAction(actionNode, context);
                    return true;
                case "ProcessStartAction":
                    BuildProcessStartAction(actionNode, context);
                    return true;
                case "PromptAction":
                    BuildPromptAction(actionNode, context);
                    return true;
                case "ServerPanelFocus":
                    BuildServerPanelFocus(actionNode, context);
                    return true;
                case "ServerSetFormControlProperties":
                    BuildServerSetFormControlProperties(actionNode, context);
                    return true;
                case "ServerSetFormViewControlProperties":
                    BuildServerSetFormViewControlProperties(actionNode, context);
                    return true;
                case "ServerSetSubFormControlProperties":
                    BuildServerSetSubFormControlProperties(actionNode, context);
                    return true;
                case "ServerSetSubFormViewControlProperties":
                    BuildServerSetSubFormViewControlProperties(actionNode, context);
                    return true;
                case "ServerSetSubViewControlProperties":
                    BuildServerSetSubViewControlProperties(actionNode, context);
                    return true;
                case "ServerSetViewControlProperties":
                    BuildServerSetViewControlProperties(actionNode, context);
                    return true;
                case "ServerViewFocus":
                    BuildServerViewFocus(actionNode, context);
                    return true;
                case "SetFormControlProperties":
                    BuildSetFormControlProperties(actionNode, context);
                    return true;
                case "SetFormViewControlProperties":
                    BuildSetFormViewControlProperties(actionNode, context);
                    return true;
                case "SetSubFormControlProperties":
                    BuildSetSubFormControlProperties(actionNode, context);
                    return true;
                case "SetSubFormProperties":
                    BuildSetSubFormProperties(actionNode, context);
                    return true;
                case "SetSubFormViewControlProperties":
                    BuildSetSubFormViewControlProperties(actionNode, context);
                    return true;
                case "SetSubViewControlProperties":
                    BuildSetSubViewControlProperties(actionNode, context);
                    return true;
                case "SetViewControlProperties":
                    BuildSetViewControlProperties(actionNode, context);
                    return true;
                case "ShowHideControl":
                    BuildShowHideControl(actionNode, context);
                    return true;
                case "SubFormCaptureListRowFunctionality":
                    BuildSubFormCaptureListRowFunctionality(actionNode, context);
                    return true;
                case "SubFormControlActionParts":
                    BuildSubFormControlActionParts(actionNode, context);
                    return true;
                case "SubFormControlMethodExecute":
                    BuildSubFormControlMethodExecute(actionNode, context);
                    return true;
                case "SubFormControlReadOnly":
                    BuildSubFormControlReadOnly(actionNode, context);
                    return true;
                case "SubFormEnableDisableControl":
                    BuildSubFormEnableDisableControl(actionNode, context);
                    return true;
                case "SubFormPanelShowHide":
                    BuildSubFormPanelShowHide(actionNode, context);
                    return true;
                case "SubFormProcessLoadAction":
                    BuildSubFormProcessLoadAction(actionNode, context);
                    return true;
                case "SubFormProcessStartAction":
                    BuildSubFormProcessStartAction(actionNode, context);
                    return true;
                case "SubFormShowHideControl":
                    BuildSubFormShowHideControl(actionNode, context);
                    return true;
                case "SubFormViewControlMethodExecute":
                    BuildSubFormViewControlMethodExecute(actionNode, context);
                    return true;
                case "SubFormViewControlMethodExecuteItemsState":
                    BuildSubFormViewControlMethodExecuteItemsState(actionNode, context);
                    return true;
                case "SubFormViewEnableDisable":
                    BuildSubFormViewEnableDisable(actionNode, context);
                    return true;
                case "SubFormViewExpandCollapse":
                    BuildSubFormViewExpandCollapse(actionNode, context);
                    return true;
                case "SubFormViewFilterShowHide":
                    BuildSubFormViewFilterShowHide(actionNode, context);
                    return true;
                case "SubFormViewListControlPreLoadData":
                    BuildSubFormViewListControlPreLoadData(actionNode, context);
                    return true;
                case "SubFormViewProcessLoadAction":
                    BuildSubFormViewProcessLoadAction(actionNode, context);
                    return true;
                case "SubFormViewProcessStartAction":
                    BuildSubFormViewProcessStartAction(actionNode, context);
                    return true;
                case "SubFormViewShowHide":
                    BuildSubFormViewShowHide(actionNode, context);
                    return true;
                case "SubViewCaptureListRowFunctionality":
                    BuildSubViewCaptureListRowFunctionality(actionNode, context);
                    return true;
                case "SubViewControlMethodExecute":
                    BuildSubViewControlMethodExecute(actionNode, context);
                    return true;
                case "SubViewControlMethodExecuteItemsState":
                    BuildSubViewControlMethodExecuteItemsState(actionNode, context);
                    return true;
                case "SubViewControlReadOnly":
                    BuildSubViewControlReadOnly(actionNode, context);
                    return true;
                case "SubViewListControlPreLoadData":
                    BuildSubViewListControlPreLoadData(actionNode, context);
                    return true;
                case "SubViewProcessLoadAction":
                    BuildSubViewProcessLoadAction(actionNode, context);
                    return true;
                case "SubViewProcessStartAction":
                    BuildSubViewProcessStartAction(actionNode, context);
                    return true;
                case "SubformAction":
                    BuildSubformAction(actionNode, context);
                    return true;
                case "SubformCloseAction":
                    BuildSubformCloseAction(actionNode, context);
                    return true;
                case "SubformEnableDisableControl":
                    BuildSubformEnableDisableControl(actionNode, context);
                    return true;
                case "SubformShowHideControl":
                    BuildSubformShowHideControl(actionNode, context);
                    return true;
                case "SubformViewEnableDisable":
                    BuildSubformViewEnableDisable(actionNode, context);
                    return true;
                case "SubformViewExpandCollapse":
                    BuildSubformViewExpandCollapse(actionNode, context);
                    return true;
                case "ViewControlMethodExecuteItemsState":
                    BuildViewControlMethodExecuteItemsState(actionNode, context);
                    return true;
                case "ViewEnableDisable":
                    BuildViewEnableDisable(actionNode, context);
                    return true;
                case "ViewExpandCollapse":
                    BuildViewExpandCollapse(actionNode, context);
                    return true;
                case "ViewFocus":
                    BuildViewFocus(actionNode, context);
                    return true;
                case "ViewProcessLoadAction":
                    BuildViewProcessLoadAction(actionNode, context);
                    return true;
                case "ViewProcessStartAction":
                    BuildViewProcessStartAction(actionNode, context);
                    return true;
                case "ViewShowHide":
                    BuildViewShowHide(actionNode, context);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// One Part a Value and a Display for each part the named definition lists, then the parts
        /// that did not resolve marked Invalid.
        /// </summary>
        private void AppendParts(XmlNode node, string path, string name, Context context)
        {
            // A Parts element is always added, even when no name or definition is found, so the
            // node has the same shape either way.
            XmlElement partsNode = node.OwnerDocument.CreateElement("Parts");
            node.AppendChild(partsNode);
            if (string.IsNullOrEmpty(name))
                return;

            // Anything without an event, or with an event that has no form, is treated as a view
            // rule, so the view rule definitions are searched.
            ContextType contextType = context.Event == null || context.Event.Form == null ? ContextType.VIEW : ContextType.FORM;
            // XPathParameterEncode turns the name into an XPath literal before it goes into the
            // predicate, so a quote in the name does not break the query.
            XmlNode definition = GetRuleDefinition(contextType).SelectSingleNode("SourceCode.Forms/RuleDefinitions/" + path + "[@Name=" + SourceCode.Forms.Authoring.XmlHelper.XPathParameterEncode(name) + "]");
            if (definition == null)
                return;

            // Parts are written in the order the definition lists them.
            foreach (XmlNode definitionPart in definition.SelectNodes("Parts/Part"))
            {
                // A definition part without a Name attribute gives a null name, which SetAttribute
                // writes as an empty Name attribute.
                string partName = definitionPart.Attributes["Name"]?.Value;
                XmlElement partNode = node.OwnerDocument.CreateElement("Part");
                partsNode.AppendChild(partNode);
                SetAttribute(partNode, "Name", partName);
                // GetPartId gives guid text for known item parts and falls back to GetPartValue
                // for the rest, so for those names Value and Display can carry the same text.
                AppendText(partNode, "Value", GetPartId(partName, context));
                // The Display is the resolved value, else the definition's own Display text, else
                // an empty element, since AppendText turns null into empty text.
                AppendText(partNode, "Display", GetPartValue(partName, context) ?? definitionPart.SelectSingleNode("Display")?.InnerText);
            }

            // Validation runs after all parts are appended so that it sees the complete set.
            ValidatePartValues(partsNode, context);
        }

        /// <summary>
        /// Names an action node after its rule definition, gives it its id, definition id and
        /// state, and adds the Parts node the builders fill, which it returns. With writeMappings
        /// the action's parameters are written as its Mappings.
        /// </summary>
        private XmlNode BuildCommonActionParts(XmlNode actionNode, Context context, bool writeMappings)
        {
            Action action = context.Action;
            SetAttribute(actionNode, "Name", context.RuleActionName);
            SetAttribute(actionNode, "ID", action.Guid.ToString());
            SetAttribute(actionNode, "DefinitionID", action.DefinitionGuid.ToString());
            SetAttribute(actionNode, "Enabled", action.IsEnabled.ToString());
            SetAttribute(actionNode, "IsCurrentHandler", (!action.IsReference).ToString());
            // A Context attribute is written only when the action has a Location property.
            if (!string.IsNullOrEmpty(action.Properties["Location"]))
                SetAttribute(actionNode, "Context", action.Properties["Location"]);

            XmlNode partsNode = actionNode.OwnerDocument.CreateElement("Parts");
            actionNode.AppendChild(partsNode);

            // Mappings are written only on request and only when there are parameters. They follow
            // the Parts node, which is returned for the caller's builder to fill.
            if (writeMappings && action.Parameters.Count > 0)
            {
                XmlNode mappingsNode = actionNode.OwnerDocument.CreateElement("Mappings");
                actionNode.AppendChild(mappingsNode);
                foreach (Mapping mapping in action.Parameters)
                {
                    XmlNode mappingNode = actionNode.OwnerDocument.CreateElement("Mapping");
                    mappingsNode.AppendChild(mappingNode);

                    XmlNode target = actionNode.OwnerDocument.CreateElement("Item");
                    SetAttribute(target, "Name", mapping.TargetName);
                    SetAttribute(target, "ID", mapping.TargetID);
                    SetAttribute(target, "DisplayName", mapping.TargetDisplayName);
                    SetAttribute(target, "ItemType", mapping.TargetType.ToString());
                    mappingNode.AppendChild(target);

                    XmlNode source = actionNode.OwnerDocument.CreateElement("Item");
                    if (mapping.SourceType == MappingSourceType.Value)
                    {
                        SetAttribute(source, "ContextType", "value");
                        // A value source is stored as markup through InnerXml, and CreateMapping
                        // reads it back the same way, so the value must be a well-formed fragment
                        // or the assignment throws an XmlException. A null value becomes an empty
                        // element.
                        source.InnerXml = mapping.SourceValue ?? string.Empty;
                    }
                    else
                    {
                        // Item sources record their type by its enum name, which CreateMapping
                        // parses back case-insensitively.
                        SetAttribute(source, "ItemType", mapping.SourceType.ToString());
                        SetAttribute(source, "ID", mapping.SourceID);
                        SetAttribute(source, "DisplayName", mapping.SourceDisplayName);
                    }
                    mappingNode.AppendChild(source);
                }
            }

            return partsNode;
        }

        /// <summary>
        /// A Part of a rule item: the id it stores as Value and the text it shows as Display.
        /// </summary>
        private XmlNode BuildPartNode(XmlDocument document, string value, string display, string partName)
        {
            // Value and Display are written as text nodes, so any markup in them is escaped rather
            // than parsed.
            XmlElement partNode = document.CreateElement("Part");
            SetAttribute(partNode, "Name", partName);
            AppendText(partNode, "Value", value);
            AppendText(partNode, "Display", display);
            return partNode;
        }

        /// <summary>
        /// The Data item of a part: where the item sits (its view instance and subform), its name
        /// and, for an item on an area, the control it is.
        /// </summary>
        private void BuildPartDataNode(XmlDocument document, string instanceId, string subFormId, string name, Guid? controlGuid, string itemType, XmlNode partNode)
        {
            // AppendDataItem reuses an existing Data node, so further items are added beside the
            // first one, and SelectSingleNode("Data/Item") elsewhere returns the first.
            XmlElement item = AppendDataItem(document, itemType, partNode);
            if (!string.IsNullOrEmpty(subFormId))
                SetAttribute(item, "SubFormID", subFormId);
            if (!string.IsNullOrEmpty(instanceId))
                SetAttribute(item, "InstanceID", instanceId);
            // A ControlID is written only for a real, non-empty guid; null and Guid.Empty both
            // leave it out.
            if (controlGuid.HasValue && controlGuid.Value != Guid.Empty)
                SetAttribute(item, "ControlID", controlGuid.Value.ToString());
            // The instance id is written both as an attribute and as an InstanceID element. The
            // element is always present, and it is empty when there is no instance.
            AppendText(item, "InstanceID", instanceId);
            AppendText(item, "Name", name);
        }

        /// <summary>
        /// The Data item of a part inside a subform: the subform and its instance, and the form or
        /// view (with its id and name) the part names there.
        /// </summary>
        private void BuildPartSubFormDataNode(XmlDocument document, string subFormId, string subFormInstanceId, string name, string itemType, string id, XmlNode partNode)
        {
            XmlElement item = AppendDataItem(document, itemType, partNode);
            if (!string.IsNullOrEmpty(id))
                SetAttribute(item, "ID", id);
            // SubFormID is always set here, and it is empty when subFormId is null.
            SetAttribute(item, "SubFormID", subFormId);
            if (!string.IsNullOrEmpty(subFormInstanceId))
                SetAttribute(item, "SubFormInstanceID", subFormInstanceId);
            AppendText(item, "InstanceID", subFormInstanceId);
            AppendText(item, "Name", name);
        }

        /// <summary>
        /// The subform data of a part that names no form or view of its own.
        /// </summary>
        private void BuildPartSubFormDataNode(XmlDocument document, string subFormId, string subFormInstanceId, XmlNode partNode)
        {
            // Passing nulls writes an item with no ItemType and no ID attribute and with an empty
            // Name element.
            BuildPartSubFormDataNode(document, subFormId, subFormInstanceId, null, null, null, partNode);
        }

        /// <summary>
        /// The SmartObject a method part calls: an Object item with its id, system and display name.
        /// </summary>
        private void BuildObjectPartDataNode(XmlDocument document, Guid objectGuid, string systemName, string displayName, XmlNode partNode)
        {
            // Unlike the other data items, the object's name and display name are attributes
            // rather than child elements.
            XmlElement item = AppendDataItem(document, "Object", partNode);
            SetAttribute(item, "ID", objectGuid.ToString());
            SetAttribute(item, "Name", systemName);
            SetAttribute(item, "DisplayName", displayName);
        }

        private static XmlElement AppendDataItem(XmlDocument document, string itemType, XmlNode partNode)
        {
            // A Data node is created only once per part; later items are appended to the same
            // node.
            XmlNode dataNode = partNode.SelectSingleNode("Data");
            if (dataNode == null)
            {
                dataNode = document.CreateElement("Data");
                partNode.AppendChild(dataNode);
            }
            XmlElement item = document.CreateElement("Item");
            if (!string.IsNullOrEmpty(itemType))
                SetAttribute(item, "ItemType", itemType);
            dataNode.AppendChild(item);
            return item;
        }

        /// <summary>
        /// Marks a node whose item did not validate, with the validation's messages, as
        /// ValidatePartValues marks parts.
        /// </summary>
        private void AnnotateNodeAndRule(XmlNode node, Context context, ValidationResult validation)
        {
            // The node is always marked invalid, even when validation is null or has no messages.
            SetAttribute(node, "Invalid", "true");
            var messages = new List<string>();
            if (validation != null)
            {
                foreach (SourceCode.Framework.ValidationError error in validation.Messages)
                    messages.Add(error.Message);
            }
            // The messages are joined with semicolons, for example two errors A and B become
            // "A;B". With no messages, the attribute is left out.
            if (messages.Count > 0)
                SetAttribute(node, "ValidationMessages", string.Join(";", messages));
        }

        /// <summary>
        /// The text shown for how an action runs (its execution type).
        /// </summary>
        private string TransformListenerToDisplayName(string executionType)
        {
            // The resource key is built from the pattern and the execution type; the lookup itself
            // is done by GetResource.
            return GetResource("ActionExecutionType_{0}", executionType);
        }

        private static string GetPartId(string partName, Context context)
        {
            // Item parts store their guid as text; processes and activities store their full name;
            // a Rule part stores the target event's guid. Any other part name falls back to the
            // resolved display value.
            switch (partName)
            {
                case "Form":
                    return GuidText(context.formGuid);
                case "View":
                    return GuidText(context.viewGuid);
                case "Control":
                case "ViewControl":
                case "FormControl":
                    return GuidText(context.controlGuid);
                case "Panel":
                    return GuidText(context.panelGuid);
                case "FormParameter":
                case "ViewParameter":
                    return GuidText(context.parameterGuid);
                case "Object":
                    return GuidText(context.ObjectGuid);
                case "Process":
                    return context.processFullName;
                case "Activity":
                    return context.activityFullName;
                case "Rule":
                    return GuidText(context.TargetEventGuid);
                default:
                    return GetPartValue(partName, context);
            }
        }

        private static string GuidText(Guid guid)
        {
            // Guid.Empty becomes empty text, and any other guid uses the default hyphenated
            // format, for example 3f2504e0-4f89-11d3-9a0c-0305e82c3301.
            return guid == Guid.Empty ? string.Empty : guid.ToString();
        }

        private static void SetAttribute(XmlNode node, string name, string value)
        {
            // A null value is written as an empty attribute, so callers may pass unresolved values
            // freely.
            XmlAttribute attribute = node.OwnerDocument.CreateAttribute(name);
            attribute.Value = value ?? string.Empty;
            node.Attributes.Append(attribute);
        }

        private static void AppendText(XmlNode node, string name, string text)
        {
            // The text is added as a text node, so markup characters are escaped, and null
            // produces an empty element.
            XmlElement child = node.OwnerDocument.CreateElement(name);
            child.AppendChild(node.OwnerDocument.CreateTextNode(text ?? string.Empty));
            node.AppendChild(child);
        }

        #endregion

        #region Rule document to authoring

        /// <summary>
        /// The rule event of a Rule node: a rule that already existed keeps where it is raised
        /// (its source, name and state); the rule document gives its enabled state and comments.
        /// </summary>
        private Event CreateEventFromRuleXML(XmlNode ruleNode, Form currentForm, View currentView, Event ruleEvent, Event existingEvent)
        {
            // Every rule event is typed as a Rule event, whatever its parts say.
            XmlNode eventNode = ruleNode.SelectSingleNode("Events/Event");

            ruleEvent.EventType = EventType.Rule;
            // An existing event keeps its name, source, subform and every property, copied with
            // its value, name value and display value.
            if (existingEvent != null)
            {
                ruleEvent.Name = existingEvent.Name;
                ruleEvent.SourceType = existingEvent.SourceType;
                ruleEvent.SourceGuid = existingEvent.SourceGuid;
                ruleEvent.SourceName = existingEvent.SourceName;
                ruleEvent.SourceDisplayName = existingEvent.SourceDisplayName;
                ruleEvent.SubFormGuid = existingEvent.SubFormGuid;
                foreach (Authoring.Property property in existingEvent.Properties)
                {
                    ruleEvent.Properties.Set(property.Name, property.Value, property.NameValue, property.DisplayValue);
                }
            }
            else if (eventNode != null)
            {
                // A new rule is raised by what its event parts name: a control, a view or the
                // current form, and the event named by the Event part.
                string controlId = eventNode.SelectSingleNode("Parts/Part[@Name='Control' or @Name='ViewControl' or @Name='FormControl']/Value")?.InnerText;
                string viewId = eventNode.SelectSingleNode("Parts/Part[@Name='View']/Value")?.InnerText;
                string eventName = eventNode.SelectSingleNode("Parts/Part[@Name='Event']/Value")?.InnerText;
                Guid sourceGuid;
                // The source is chosen in this order: a parseable control guid, then a view guid,
                // then the current form, then the current view. Guid.TryParse sets sourceGuid to
                // Guid.Empty on failure, so when nothing matches SourceGuid becomes Guid.Empty and
                // SourceType is left as it was.
                if (Guid.TryParse(controlId, out sourceGuid))
                {
                    ruleEvent.SourceType = EventSourceType.Control;
                }
                else if (Guid.TryParse(viewId, out sourceGuid))
                {
                    ruleEvent.SourceType = EventSourceType.View;
                }
                else if (currentForm != null)
                {
                    ruleEvent.SourceType = EventSourceType.Form;
                    sourceGuid = currentForm.Guid;
                }
                else if (currentView != null)
                {
                    ruleEvent.SourceType = EventSourceType.View;
                    sourceGuid = currentView.Guid;
                }
                ruleEvent.SourceGuid = sourceGuid;
                // The event name changes only when the Event part has text.
                if (!string.IsNullOrEmpty(eventName))
                    ruleEvent.Name = eventName;
            }

            if (eventNode != null)
            {
                // bool.Parse accepts True or False in any case; any other text throws a
                // FormatException.
                if (eventNode.Attributes["Enabled"] != null)
                    ruleEvent.IsEnabled = bool.Parse(eventNode.Attributes["Enabled"].Value);

                // The Comments element's text is carried into the event's Comments property.
                XmlNode comments = eventNode.SelectSingleNode("Comments");
                if (comments != null)
                    ruleEvent.Properties.Set("Comments", comments.InnerText);
            }

            return ruleEvent;
        }

        /// <summary>
        /// A handler of a Handler node, its type from its rule definition. A handler that existed
        /// keeps its function.
        /// </summary>
        private Handler CreateHandlerFromRuleXML(XmlNode handlerNode, Dictionary<Guid, Handler> existingHandlersCollection, string context)
        {
            // A handler without an ID gets a new guid. A malformed ID makes the Guid constructor
            // throw a FormatException.
            Guid handlerGuid = handlerNode.Attributes["ID"] != null ? new Guid(handlerNode.Attributes["ID"].Value) : Guid.NewGuid();
            Handler handler = new Handler(handlerGuid);

            string name = handlerNode.Attributes["Name"]?.Value;
            // The handler type is looked up in ruleDefinition by the node's Name; a missing name
            // or definition leaves the type unset here.
            XmlNode definition = string.IsNullOrEmpty(name) ? null : ruleDefinition.SelectSingleNode("SourceCode.Forms/RuleDefinitions/Handlers/Handler[@Name=" + SourceCode.Forms.Authoring.XmlHelper.XPathParameterEncode(name) + "]");
            string type = definition?.Attributes["Type"]?.Value;
            // The type is parsed case-insensitively, and a name that is not a HandlerType throws
            // an ArgumentException.
            if (!string.IsNullOrEmpty(type))
                handler.HandlerType = (HandlerType)Enum.Parse(typeof(HandlerType), type, true);

            Handler existing;
            if (existingHandlersCollection != null && existingHandlersCollection.TryGetValue(handlerGuid, out existing))
            {
                // A handler that already existed keeps its old type only when the definition gives
                // none, and takes a clone of its function.
                handler.HandlerType = string.IsNullOrEmpty(type) ? existing.HandlerType : handler.HandlerType;
                if (existing.Function != null)
                    handler.Function = existing.Function.Clone<HandlerFunction>();
            }

            // The defaults are enabled and not a reference when the attributes are missing.
            // IsReference is the inverse of IsCurrentHandler, matching how the handler was
            // written.
            handler.IsEnabled = handlerNode.Attributes["Enabled"] != null ? bool.Parse(handlerNode.Attributes["Enabled"].Value) : true;
            handler.IsReference = handlerNode.Attributes["IsCurrentHandler"] != null ? !bool.Parse(handlerNode.Attributes["IsCurrentHandler"].Value) : false;
            // The Context attribute wins; otherwise the caller's context string becomes the
            // Location.
            handler.Properties.Set("Location", handlerNode.Attributes["Context"] != null ? handlerNode.Attributes["Context"].Value : context);

            return handler;
        }

        private void SetProperty(Action action, string name, string value, string nameValue, string displayValue)
        {
            action.Properties.Set(name, value, nameValue, displayValue);
        }

        /// <summary>
        /// The action's parameters from the Mappings of its node: each Mapping names its target
        /// in one Item and gives its source in the other, a typed-in value (ContextType 'value')
        /// or an item of the form or view.
        /// </summary>
        private void UpdateActionCollectionsFromMappingsXml(XmlNode ruleActionNode, Action action)
        {
            // With no Mapping nodes the action's existing parameters are kept. Otherwise they are
            // cleared and rebuilt, and mappings that CreateMapping rejects are dropped.
            XmlNodeList mappingNodes = ruleActionNode.SelectNodes("Mappings/Mapping");
            if (mappingNodes.Count == 0)
                return;

            action.Parameters.Clear();
            foreach (XmlNode mappingNode in mappingNodes)
            {
                Mapping mapping = CreateMapping(mappingNode, action);
                if (mapping != null)
                    action.Parameters.Add(mapping);
            }
        }

        private static Mapping CreateMapping(XmlNode mappingNode, Action action)
        {
            // The target is the first Item that has a Name and is not a typed-in value.
            XmlNode target = mappingNode.SelectSingleNode("Item[not(@ContextType='value')][@Name]");
            // The source is a typed-in value Item if there is one, else an Item with no Name or a
            // different Name; apostrophes are stripped from the target name so it fits in the
            // quoted XPath literal. For example, with target A and an Item named B, B becomes the
            // source; if both Items are named A, there is no source and the method returns null.
            XmlNode source = mappingNode.SelectSingleNode("Item[@ContextType='value']") ?? mappingNode.SelectSingleNode("Item[not(@Name) or @Name!='" + (target?.Attributes["Name"]?.Value ?? string.Empty).Replace("'", string.Empty) + "']");
            if (target == null || source == null || source == target)
                return null;

            Mapping mapping = new Mapping();
            // The target ID falls back to its Name, and the display name falls back to that same
            // name.
            mapping.TargetID = target.Attributes["ID"]?.Value ?? target.Attributes["Name"].Value;
            mapping.TargetName = target.Attributes["Name"].Value;
            mapping.TargetDisplayName = target.Attributes["DisplayName"]?.Value ?? mapping.TargetName;
            MappingTargetType targetType;
            // TargetType is set only when ItemType parses case-insensitively; otherwise it keeps
            // Mapping's default.
            if (Enum.TryParse(target.Attributes["ItemType"]?.Value, true, out targetType))
                mapping.TargetType = targetType;
            // The target's instance and subform placement is taken from the action, not from the
            // node.
            mapping.TargetInstanceGuid = action.InstanceGuid;
            mapping.TargetSubFormGuid = action.SubFormGuid;
            mapping.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;

            if (source.Attributes["ContextType"]?.Value == "value")
            {
                mapping.SourceType = MappingSourceType.Value;
                // A typed-in value is read back as markup through InnerXml, the way
                // BuildCommonActionParts wrote it, and it carries no ID.
                mapping.SourceValue = source.InnerXml;
                mapping.SourceID = string.Empty;
            }
            else
            {
                MappingSourceType sourceType;
                // The source type comes from ItemType, falling back to ContextType, and is left at
                // the default when neither parses.
                if (Enum.TryParse(source.Attributes["ItemType"]?.Value ?? source.Attributes["ContextType"]?.Value, true, out sourceType))
                    mapping.SourceType = sourceType;
                // The source ID falls back to its Name, and the display name falls back to that
                // Name.
                mapping.SourceID = source.Attributes["ID"]?.Value ?? source.Attributes["Name"]?.Value;
                mapping.SourceName = source.Attributes["Name"]?.Value;
                mapping.SourceDisplayName = source.Attributes["DisplayName"]?.Value ?? mapping.SourceName;
            }
            return mapping;
        }

        /// <summary>
        /// Each Mapping of a part becomes a property of the condition: the target item's name set
        /// to the source's value.
        /// </summary>
        private void CreatePropertiesFromMappingsXml(XmlNode partNode, Condition condition)
        {
            if (partNode == null)
                return;

            // The Mappings are searched anywhere below the part, and only mappings with a typed-in
            // value source become properties.
            foreach (XmlNode mappingNode in partNode.SelectNodes(".//Mappings/Mapping"))
            {
                XmlNode target = mappingNode.SelectSingleNode("Item[not(@ContextType='value')][@Name]");
                XmlNode source = mappingNode.SelectSingleNode("Item[@ContextType='value']");
                if (target != null && source != null)
                    condition.Properties.Set(target.Attributes["Name"].Value, source.InnerText);
            }
        }

        /// <summary>
        /// A list control that is populated from data takes the returned items: one result
        /// mapping to the control the action names.
        /// </summary>
        private void CreateControlListenerResults(Action action)
        {
            // The result carries no source id; its target is the control stored in the action's
            // ControlID property, with that property's name and display values. Each call appends
            // one more result.
            Mapping result = new Mapping();
            result.SourceType = MappingSourceType.Result;
            result.SourceID = string.Empty;
            result.TargetType = MappingTargetType.Control;
            result.TargetID = action.Properties["ControlID"];
            result.TargetName = action.Properties.GetNameValue("ControlID");
            result.TargetDisplayName = action.Properties.GetDisplayValue("ControlID");
            result.TargetInstanceGuid = action.InstanceGuid;
            result.TargetSubFormGuid = action.SubFormGuid;
            result.TargetSubFormInstanceGuid = action.SubFormInstanceGuid;
            action.Results.Add(result);
        }

        /// <summary>
        /// Drops the validation groups no validate action (its GroupID) refers to any more.
        /// </summary>
        private void RemoveUnusedValidationGroups(StateCollection states, ValidationGroupCollection validationGroups)
        {
            // Ids are compared ignoring case because Guid.ToString writes lower case, while
            // GroupID text in a property may use a different case.
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            CollectGroupIds(states, used);

            // The unused groups are collected first and removed afterwards, since removing them
            // inside the first loop would change the collection being enumerated.
            var unused = new List<ValidationGroup>();
            foreach (ValidationGroup group in validationGroups)
            {
                if (!used.Contains(group.Guid.ToString()))
                    unused.Add(group);
            }
            foreach (ValidationGroup group in unused)
            {
                validationGroups.Remove(group);
            }
        }

        private static void CollectGroupIds(StateCollection states, HashSet<string> used)
        {
            // The walk covers every event handler of each state and then recurses into nested
            // states, so groups used at any depth count as used.
            foreach (State state in states)
            {
                foreach (Event ev in state.Events)
                {
                    foreach (Handler handler in ev.Handlers)
                        CollectGroupIds(handler, used);
                }
                CollectGroupIds(state.States, used);
            }
        }

        private static void CollectGroupIds(Handler handler, HashSet<string> used)
        {
            foreach (Action action in handler.Actions)
            {
                // Only actions with a non-empty GroupID contribute an id.
                string groupId = action.Properties["GroupID"];
                if (!string.IsNullOrEmpty(groupId))
                    used.Add(groupId);

                // Nested handlers of handler actions are searched as well, so a group used only
                // inside them is kept.
                foreach (Handler inner in action.Handlers)
                    CollectGroupIds(inner, used);
            }
        }

        #endregion
    }
}
