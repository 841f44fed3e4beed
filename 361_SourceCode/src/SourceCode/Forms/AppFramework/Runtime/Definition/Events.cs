/*
 * Turns a view's or form's event collection into an XML definition and returns it as a JavaScript
 * string assignment. The tree runs Events, Event, Handlers, Handler, then Function, Conditions and
 * Actions, with Parameters and Results under each action. BuildEvents creates the root document
 * and calls BuildCurrentEventXml. That method first records subform open actions in the shared
 * DefinitionLookup, then checks for a server pre-render event, then walks the events down through
 * handlers, actions and mappings. Last, it stamps two root attributes from state gathered during
 * the walk. Control, field and view references are resolved through DefinitionLookup, and method
 * and process names are encrypted when the security provider's flags ask for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SourceCode.Forms.Client;
using SourceCode.Forms.Client.Eventing;
using SourceCode.Forms.Client.Filters;
using SourceCode.Forms.Utilities;
using SourceCode.Xml;
using Action = SourceCode.Forms.Client.Eventing.Action;
using FilterExpression = SourceCode.Forms.Client.Filters.Expression;

namespace SourceCode.Forms.AppFramework.Runtime.Definition
{
    /// <summary>
    /// For building eventing definition xml.
    /// </summary>
    internal class Events
    {
        /// <summary>
        /// Text form of Guid.Empty, computed once for all instances.
        /// CheckPropertyForNonEmptyGuidValue compares raw property strings against it, and it is
        /// passed as a string argument to GetFieldFromFormViews.
        /// </summary>
        private static readonly string _emptyGuidString = Guid.Empty.ToString();
        /// <summary>
        /// Shared resolver for controls, fields, subforms and cached form and view info; nearly
        /// every step below goes through it. The security provider only supplies the flags that
        /// decide whether method and process names are encrypted.
        /// </summary>
        private DefinitionLookup _definitionLookup;
        private IRuntimeSecurityProvider _securityProvider;

        /// <summary>
        /// Recomputed by each VerifyServerPreRenderEvent call and written to the root as a
        /// lowercase hasServerEvent attribute; false until BuildCurrentEventXml has run.
        /// </summary>
        internal bool ServerEvent { get; private set; }

        /// <summary>
        /// Store which workflow strip should be rendered while the Definition builds.
        /// The CurrentEvents may contain events related to different views on theVDir's page,
        /// so better to parse and determine which should be rendered ahead of time.
        /// Valid values are: Client (client-side JS only), Server (server-side only), Both, None
        /// </summary>
        internal string RenderWorkflowStrip { get; private set; } = "none";

        /// <summary>
        /// Create events definition xml.
        /// </summary>
        /// <param name="definitionLookup"></param>
        /// <param name="securityProvider"></param>
        internal Events(DefinitionLookup definitionLookup, IRuntimeSecurityProvider securityProvider)
        {
            _definitionLookup = definitionLookup;
            _securityProvider = securityProvider;
        }

        /// <summary>
        /// Returns runtime eventing xml
        /// </summary>
        /// <param name="clientObject"></param>
        /// <returns></returns>
        internal string BuildEvents(SourceCode.Forms.Client.IClientObject clientObject)
        {
            // Returned as is when the object is neither a View nor a Form, or has no events: an
            // empty root with no renderWorkflowStrip or hasServerEvent attributes.
            var eventsDefinition = "<Events></Events>";

            // Get current events.
            var view = clientObject as View;
            var form = clientObject as Form;
            // The view's events are tried first; a form's events are used only when the object is
            // not a View or the view has no event collection.
            var currentEvents = view?.Events ?? form?.Events;
            if (currentEvents != null)
            {
                // Load document
                var eventsDocument = SourceCode.Xml.XmlExtensions.CreateXmlDocument(eventsDefinition, true);
                BuildCurrentEventXml(clientObject, eventsDocument, currentEvents);
                eventsDefinition = eventsDocument.OuterXml;
            }

            // The XML is escaped into a single-quoted JavaScript string assigned to
            // __runtimeEventsDefinition, with a UTC round-trip timestamp line. It is wrapped in
            // commented CDATA markers, so callers get a script body rather than raw XML.
            return $"//<![CDATA[\r\n// Generated on {DateTime.UtcNow:o}\r\nvar __runtimeEventsDefinition = '{BasePage.EscapeStringForJsVariable(eventsDefinition, true, false)}';\r\n//]]>";
        }

        internal void BuildCurrentEventXml(IClientObject clientObject, XmlDocument eventsDocument, EventCollection currentEvents)
        {
            // The steps must run in this order. RenderWorkflowStrip only changes inside
            // DetermineWorkflowStripLocation, which is reached while action properties are
            // written, so it must be read after BuildCurrentEvents or it would still be "none".
            // ServerEvent is set just before the build.
            try
            {
                // since subform instance is not passed from client-side we need a way to lookip what it
                // should be on prep of a subform. Store this off here in a dictionary so it doesn't have to
                // be rebuilt n^(n-1) times because it's needed for the definition build lookups
                PopulateSubformDictionary(currentEvents);

                // see if the view or form has the server pre-render event so that we know whether or not to 
                // bother rendering the server-side workfow strip
                VerifyServerPreRenderEvent(currentEvents, clientObject);

                // add events to the document
                BuildCurrentEvents(eventsDocument, currentEvents, clientObject);

                // set the flag set above to render the workflow strip
                eventsDocument.DocumentElement.SetAttribute("renderWorkflowStrip", RenderWorkflowStrip);
                eventsDocument.DocumentElement.SetAttribute("hasServerEvent", ServerEvent.ToString().ToLowerInvariant());
            }
            catch (Exception ex)
            {
                // Only the message is logged and the original exception is rethrown, so
                // BuildEvents never returns output from a failed build.
                Logging.Instance.WriteToLog(LoggingCategoryType.RuntimeDefinition, "Could not build Current Events: " + ex.Message,
                    LogType.Basic);
                throw;
            }
        }

        /// <summary>
        /// Find all the sub form events in the event collection, iterate through them looking for specific subform values
        /// </summary>
        /// <param name="currentEvents">EventCollection</param>
        internal void PopulateSubformDictionary(EventCollection currentEvents)
        {
            // Records only enabled Subform events, their enabled handlers, and enabled OpenForm or
            // OpenView actions. Each such action is passed to the lookup twice, once per key name,
            // so both a FormID and a ViewID property are considered. Actions nested inside Popup
            // handlers are not visited here.
            foreach (var evt in currentEvents.Where(e => e.EventType == EventType.Subform && e.IsEnabled))
            {
                foreach (var hdlr in evt.Handlers.Where(h => h.IsEnabled))
                {
                    var acts = hdlr.Actions.Where(
                        a => a.IsEnabled && (a.ActionType == ActionType.OpenForm || a.ActionType == ActionType.OpenView));
                    foreach (var act in acts)
                    {
                        _definitionLookup.PopulateSubItemDictionary(evt, act, "FormID");
                        _definitionLookup.PopulateSubItemDictionary(evt, act, "ViewID");
                    }
                }
            }
        }

        internal void BuildCurrentEvents(XmlDocument eventsXml, EventCollection currentEvents, IClientObject clientObject)
        {
            // Events for which ConstructEventXml returns null are left out. The rest are appended
            // in collection order to the document's first child, which for the document built by
            // BuildEvents is the Events root.
            foreach (Event evt in currentEvents)
            {
                var xmlEvent = ConstructEventXml(evt, eventsXml, clientObject);
                if (xmlEvent != null)
                    eventsXml.FirstChild.AppendChild(xmlEvent);
            }
        }

        private XmlElement ConstructEventXml(Event evt, XmlDocument doc, IClientObject clientObject)
        {
            XmlElement xmlEvent;

            var evtSubFormID = evt.SubFormGuid;
            // An external, inherited event of a subform is kept only when some handler has content
            // defined at this level. For example, an event whose only handler holds one external,
            // inherited ExecuteMethod action and no conditions returns null here and is not
            // emitted.
            if (!evtSubFormID.Equals(Guid.Empty) && evt.IsExternal && evt.IsInherited)
            {
                if (!VerifyInclusionOfHandlers(evt.Handlers)) return null;
            }

            // The element is created before the instance check so
            // DetermineEventSubformInstanceValues can stamp InstanceID and SubformID on it. A
            // rejected element is simply never appended.
            xmlEvent = doc.CreateElement("Event");

            try
            {
                var evtInstanceID = evt.InstanceGuid;
                var evtSubFormInstanceID = evt.SubFormGuid;

                // True means the subform lookup rejected this event for the current build, so
                // nothing is emitted for it.
                if (DetermineEventSubformInstanceValues(xmlEvent, evtInstanceID, evtSubFormInstanceID))
                    return null;

                xmlEvent.SetAttribute("ID", evt.Guid.ToString());
                xmlEvent.SetAttribute("DefinitionID", evt.DefinitionGuid.ToString());
                xmlEvent.SetAttribute("Type", evt.EventType.ToString());
                xmlEvent.SetAttribute("IsReference", evt.IsReference.ToString());
                xmlEvent.SetAttribute("IsInherited", evt.IsInherited.ToString());
                var sourceId = evt.SourceGuid.ToString();
                // For control sources, SourceID becomes the control id located with the event's
                // instance and subform ids; every other source type keeps the raw guid text.
                if (evt.SourceType == EventSourceType.Control)
                {
                    sourceId = _definitionLookup.LocateControl(evt.SourceGuid, clientObject as Form, clientObject as View, evt, null, evtInstanceID, evtSubFormInstanceID, Guid.Empty);
                }
                xmlEvent.SetAttribute("SourceID", sourceId);
                xmlEvent.SetAttribute("SourceType", evt.SourceType.ToString());

                // Loop thru the property bag and write out those attributes
                var properties = evt.Properties;
                // Bag entries are written after the fixed attributes, so a key with the same name
                // as one of them, such as Type, overwrites it. IsEnabled is set after the loop, so
                // the bag cannot override it.
                foreach (string key in properties)
                {
                    xmlEvent.SetAttribute(key, properties[key]);
                }

                // The name may come back encrypted; see DetermineSecureEventName.
                string eventName = DetermineSecureEventName(evt);

                // Loop thru test xml element and append
                DefinitionLookup.AddTextElement(doc, xmlEvent, "Name", eventName);
                xmlEvent.SetAttribute("IsEnabled", evt.IsEnabled.ToString().ToLowerInvariant());
                // Disabled events are still emitted, with IsEnabled=false and a Name, but without
                // a Handlers element.
                if (evt.IsEnabled)
                {
                    ConstructHandlerCollection(doc, xmlEvent, evt.Handlers, evt, clientObject);
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.RuntimeDefinition, "Could not construct event xml: " + ex.Message,
                    LogType.Basic);
                throw;
            }

            return xmlEvent;
        }

        private bool VerifyInclusionOfHandlers(HandlerCollection handlerCollection)
        {
            // Returns true as soon as any handler holds something defined at this level. That is a
            // condition or action that is not both external and inherited, or a Popup action whose
            // own handlers pass this test recursively. Enabled flags are not consulted, and an
            // empty collection gives false. Example: a handler whose only action is an external,
            // inherited Popup, and the popup's inner handler has one local condition. The
            // recursion returns true and every loop stops.
            bool includeHandler = false;

            foreach (var handler in handlerCollection)
            {
                includeHandler = handler.Conditions.FirstOrDefault(c => (!c.IsExternal || !c.IsInherited)) != null;
                if (includeHandler) break;

                foreach (var action in handler.Actions)
                {
                    includeHandler = (!action.IsExternal || !action.IsInherited);
                    if (includeHandler) break;

                    includeHandler = (action.ActionType == ActionType.Popup && VerifyInclusionOfHandlers(action.Handlers));
                    if (includeHandler) break;
                }

                if (includeHandler) break;
            }

            return includeHandler;
        }

        private void ConstructHandlerCollection(XmlDocument doc, XmlElement parentElement, HandlerCollection handlers, Event evt, IClientObject clientObject)
        {
            // Only enabled handlers are written. An event or popup with no enabled handler gets no
            // Handlers child at all, not an empty one.
            var enabledHandlers = handlers.Where(h => h.IsEnabled);
            if (enabledHandlers.Count() > 0)
            {
                XmlElement xmlHandlers = doc.CreateElement("Handlers");
                foreach (Handler handler in enabledHandlers)
                {
                    XmlElement xmlHandler = doc.CreateElement("Handler");
                    // The type is lowercased, and children are added in a fixed order: Function,
                    // then Conditions, then Actions.
                    xmlHandler.SetAttribute("Type", handler.HandlerType.ToString().ToLowerInvariant());

                    ConstructHandlerFunction(doc, handler, xmlHandler);

                    ConstructHandlerConditions(doc, evt, clientObject, handler, xmlHandler);

                    ConstructHandlerActions(doc, evt, clientObject, handler, xmlHandler);

                    xmlHandlers.AppendChild(xmlHandler);
                }
                parentElement.AppendChild(xmlHandlers);
            }
        }

        private void ConstructHandlerFunction(XmlDocument doc, Handler handler, XmlElement xmlHandler)
        {
            // Each ID attribute is written only when its guid is set. The function's Name becomes
            // the element name of a child holding the XML of every parameter expression, so it
            // must be a valid XML element name or CreateElement throws.
            if (handler.Function != null)
            {
                XmlElement xml = doc.CreateElement("Function");
                if (handler.Function.Guid != Guid.Empty)
                    xml.SetAttribute("ID", handler.Function.Guid.ToString());
                if (handler.Function.InstanceGuid != Guid.Empty)
                    xml.SetAttribute("InstanceID", handler.Function.InstanceGuid.ToString());
                if (handler.Function.SubFormGuid != Guid.Empty)
                    xml.SetAttribute("SubformID", handler.Function.SubFormGuid.ToString());

                if (!string.IsNullOrEmpty(handler.Function.Name))
                {
                    XmlElement xmlFilter = doc.CreateElement(handler.Function.Name);
                    foreach (FilterExpression e in handler.Function.Parameters)
                    {
                        // Each append re-parses the accumulated markup, so the fragments together
                        // must form well-formed XML content or the setter throws.
                        xmlFilter.InnerXml += e.ToXml();
                    }
                    xml.AppendChild(xmlFilter);
                }
                xmlHandler.AppendChild(xml);
            }
        }

        private void ConstructHandlerConditions(XmlDocument doc, Event evt, IClientObject clientObject, Handler handler, XmlElement xmlHandler)
        {
            // Only enabled conditions are written, and the Conditions element is omitted when
            // there are none.
            var enabledConditions = handler.Conditions.Where(c => c.IsEnabled);
            if (enabledConditions.Count() > 0)
            {
                var view = clientObject as View;
                var form = clientObject as Form;
                XmlElement xmlConditions = doc.CreateElement("Conditions");
                foreach (Condition condition in enabledConditions)
                {
                    XmlElement xmlCondition = doc.CreateElement("Condition");
                    xmlCondition.SetAttribute("IsReference", condition.IsReference.ToString());
                    xmlCondition.SetAttribute("IsInherited", condition.IsInherited.ToString());
                    var conditionExpression = condition.Expressions.ToXml();
                    // Expressions are rewritten with item type "Item" and no instance or subform
                    // ids. Action Filter and Heading values, by contrast, pass an instance id.
                    xmlCondition.InnerXml = _definitionLookup.FixComplexTypeAttributes(conditionExpression, view, form, evt, null, "Item", null, null);

                    // SerialNumber is the only condition property copied. Its value is rewritten
                    // with item type "Source" and set as markup under
                    // Properties/Property[Name=SerialNumber]/Value.
                    if (condition.Properties["SerialNumber"] != null)
                    {
                        XmlElement xmlProperties = doc.CreateElement("Properties");
                        XmlElement xmlProperty = doc.CreateElement("Property");
                        xmlProperty.SetAttribute("Name", "SerialNumber");
                        XmlElement xmlValue = doc.CreateElement("Value");
                        string conditionSerialNumber = _definitionLookup.FixComplexTypeAttributes(condition.Properties["SerialNumber"], view, form, evt, null, "Source", null, null);
                        xmlValue.InnerXml = conditionSerialNumber;
                        xmlProperty.AppendChild(xmlValue);
                        xmlProperties.AppendChild(xmlProperty);
                        xmlCondition.AppendChild(xmlProperties);
                    }

                    xmlConditions.AppendChild(xmlCondition);
                }
                xmlHandler.AppendChild(xmlConditions);
            }
        }

        private void ConstructHandlerActions(XmlDocument doc, Event evt, IClientObject clientObject, Handler handler, XmlElement xmlHandler)
        {
            // Each enabled action is built in a fixed order: base attributes, then properties,
            // then Parameters, then Results. The properties step may add Heading, VanityURL and
            // child Filter, Order and Target elements. Popup actions recurse through
            // ConstructHandlerCollection, so their handlers nest inside the Action element with
            // the same outer event and client object.
            var enabledActions = handler.Actions.Where(a => a.IsEnabled);
            if (enabledActions.Count() > 0)
            {
                var form = clientObject as Form;
                var view = clientObject as View;
                XmlElement xmlActions = doc.CreateElement("Actions");
                foreach (Action action in enabledActions)
                {
                    XmlElement xmlAction = ConstructAction(doc, action);
                    AddActionProperties(doc, evt, form, view, action, xmlAction, action.InstanceGuid, action.SubFormGuid, action.SubFormInstanceGuid);

                    AddActionParameters(doc, evt, form, view, action, xmlAction);

                    AddActionResults(doc, evt, form, view, action, xmlAction);

                    if (action.ActionType == ActionType.Popup)
                        ConstructHandlerCollection(doc, xmlAction, action.Handlers, evt, clientObject);

                    xmlActions.AppendChild(xmlAction);
                }
                xmlHandler.AppendChild(xmlActions);
            }
        }

        private XmlElement ConstructAction(XmlDocument doc, Action act)
        {
            XmlElement xmlAction;
            xmlAction = doc.CreateElement("Action");
            // Writes the attributes every action carries. The three optional ids are added only
            // when set; the same guids are also passed to AddActionProperties to resolve controls
            // and instance-scoped expressions.
            xmlAction.SetAttribute("ID", act.Guid.ToString());
            xmlAction.SetAttribute("DefinitionID", act.DefinitionGuid.ToString());
            xmlAction.SetAttribute("Type", act.ActionType.ToString());
            xmlAction.SetAttribute("ExecutionType", act.ExecutionType.ToString());
            xmlAction.SetAttribute("IsReference", act.IsReference.ToString());
            xmlAction.SetAttribute("IsInherited", act.IsInherited.ToString());
            xmlAction.SetAttribute("ItemState", act.ItemState.ToString());

            if (act.InstanceGuid != Guid.Empty)
                xmlAction.SetAttribute("InstanceID", act.InstanceGuid.ToString());
            if (act.SubFormGuid != Guid.Empty)
                xmlAction.SetAttribute("SubformID", act.SubFormGuid.ToString());
            if (act.SubFormInstanceGuid != Guid.Empty)
                xmlAction.SetAttribute("SubformInstanceID", act.SubFormInstanceGuid.ToString());
            return xmlAction;
        }

        /// <summary>
        /// Add any relevant action to the action document
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="evt">Event under which the action exists</param>
        /// <param name="form">Form containing the action</param>
        /// <param name="view">View containing the action</param>
        /// <param name="act">Action for which the properties are being added</param>
        /// <param name="xmlAction">XmlElement representing Action created by the ConstructAction method</param>
        /// <param name="actionInstanceId">InstanceGuid of the action (GUID.Empty if none)</param>
        /// <param name="actionSubFormId">SubFormGuid of the action (Guid.Empty if none)</param>
        /// <param name="actionSubFormInstanceId">SubFormInstanceGuid of the action (Guid.Empty if none)</param>
        private void AddActionProperties(XmlDocument doc, Event evt, Form form, View view, Action act, XmlElement xmlAction, Guid actionInstanceId, Guid actionSubFormId, Guid actionSubFormInstanceId)
        {
            // Each property is transformed by key and then added through AddPropertyToAction,
            // which drops values that became empty. Transforms change only the local copy, so
            // act.Properties keeps the raw values that later lookups read (Method, Heading,
            // ViewID, ObjectID). Example: a FormID equal to the Guid.Empty text is cleared inside
            // ApplyFormDetails, so no FormID attribute is written.
            foreach (string key in act.Properties)
            {
                string propertyValue = act.Properties[key];

                // Empty values are skipped before the switch. So an empty Heading never overwrites
                // a Heading attribute that ApplyFormDetails or ApplyViewHeading set, and a
                // non-empty Heading stops them from setting one.
                if (string.IsNullOrEmpty(propertyValue))  // Skip empty attributes
                    continue;
                
                switch (key)
                {
                    case "Method":
                        // The strip check sees the raw method name before it may be replaced by
                        // its encrypted form.
                        DetermineWorkflowStripLocation(act, propertyValue);
                        EncryptMethodNameForDefinition(act, ref propertyValue);
                        break;
                    case "ViewID":
                        // ApplyViewHeading works on its own copy of the id, so the ViewID value is
                        // written unchanged, even when it is the Guid.Empty text.
                        ApplyViewHeading(act, xmlAction, propertyValue);
                        break;
                    case "FormID":
                        propertyValue = ApplyFormDetails(act, xmlAction, propertyValue);
                        break;
                    case "ControlID":
                        // The value must parse as a guid, or the Guid constructor throws. It is
                        // replaced by the control id located with the action's instance and
                        // subform ids.
                        propertyValue = _definitionLookup.LocateControl(new Guid(propertyValue), form, view, evt, act, actionInstanceId, actionSubFormId, actionSubFormInstanceId);
                        break;
                    case "Filter":
                        // Rewritten with item type "Item" and the instance id chosen by
                        // DetermineFixedActionPropertyValue, then emitted as a child element
                        // rather than an attribute.
                        propertyValue = DetermineFixedActionPropertyValue(evt, form, view, actionInstanceId, actionSubFormInstanceId, propertyValue, "Item");
                        break;
                    case "Target":
                        // Wrapped in a SourceValue element before rewriting so the result is
                        // markup. AddPropertyToAction then places it as the inner XML of a Target
                        // child.
                        propertyValue = _definitionLookup.FixComplexTypeAttributes("<SourceValue>" + propertyValue + "</SourceValue>", view, form, evt, null, "Source", null, null);
                        break;
                    case "Heading":
                        // here it can either contain XmlExpressions, a translatable literal, or just be a string
                        // they shouldn't be XmlEncoded if they're expressions or they'll get ruined. Both other values
                        // can still be encoded because they're not dependent on display rendering
                        if (!propertyValue.StartsWith("<Source"))
                            propertyValue = XmlHelper.XmlEncode(propertyValue);
                        // After the optional encoding, the heading is rewritten with item type
                        // "Source" and the action's subform instance or instance id.
                        propertyValue = DetermineFixedActionPropertyValue(evt, form, view, actionInstanceId, actionSubFormInstanceId, propertyValue, "Source");
                        break;
                    case "EventID":
                        // Only lowercased; no lookup is made.
                        propertyValue = propertyValue.ToLowerInvariant();
                        break;
                    case "ProcessName":
                        // May be replaced by an encrypted pair; see DetermineProcessName.
                        DetermineProcessName(act, ref propertyValue);
                        break;
                    // Passed through untouched and later set as the inner XML of an Order child,
                    // so the stored value must already be well-formed markup.
                    case "Order":
                        break;
                    default:
                        // Any other key becomes an attribute after FixDefaultActionPropertyValue.
                        propertyValue = FixDefaultActionPropertyValue(evt, form, view, propertyValue);
                        break;
                }

                AddPropertyToAction(doc, xmlAction, key, propertyValue);
            }
        }

        private string FixDefaultActionPropertyValue(Event evt, Form form, View view, string propertyValue)
        {
            // Values not starting with "<Source" are XML-encoded first; values that do are passed
            // on as expression markup. Both then go through FixComplexTypeAttributes with item
            // type "Source" and no instance or subform ids.
            if (!propertyValue.StartsWith("<Source"))
                propertyValue = XmlHelper.XmlEncode(propertyValue);
            propertyValue = _definitionLookup.FixComplexTypeAttributes(propertyValue, view, form, evt, null, "Source", null, null);
            return propertyValue;
        }

        private void DetermineProcessName(Action act, ref string propertyValue)
        {
            // When the provider's process-name flag is on, the pair (raw Method property, comma,
            // process name) is encrypted under the WorkflowProcessExecAuth purpose. Method is read
            // from act.Properties, so the plain method name is used even if the Method case
            // already ran.
            if (_securityProvider.ObfuscateProcessNames)
                propertyValue = MachineKeyUtility.Encrypt(act.Properties["Method"] + "," + propertyValue, true, new[] { "WorkflowProcessExecAuth" });
        }

        private string ApplyFormDetails(Action act, XmlElement xmlAction, string formId)
        {
            // Needs a non-empty, parseable guid. OpenForm without its own Heading gets the form's
            // DisplayName as Heading, while LaunchForm and Navigate get a VanityURL. The returned
            // formId is empty when it was the Guid.Empty text, so it is then dropped; an
            // unparseable value is returned unchanged.
            if (CheckPropertyForNonEmptyGuidValue(ref formId) && Guid.TryParse(formId, out Guid id) && id != Guid.Empty)
            {
                switch (act.ActionType)
                {
                    case ActionType.OpenForm:
                        if (string.IsNullOrEmpty(act.Properties["Heading"]))
                            xmlAction.SetAttribute("Heading", _definitionLookup.FetchAndCacheFormInfo(id, "DisplayName"));
                        break;
                    case ActionType.LaunchForm:
                    case ActionType.Navigate:
                        ApplyFormVanityUrl(xmlAction, id);
                        break;
                }
            }
            return formId;
        }

        internal void AddPropertyToAction(XmlDocument doc, XmlElement xmlAction, string propertyName, string propertyValue)
        {
            if (!string.IsNullOrEmpty(propertyValue))
            {
                // Filter, Order and Target hold markup and become child elements with that inner
                // XML, which must be well-formed. Every other property becomes an attribute, and
                // an empty value adds nothing.
                if (propertyName == "Filter" ||
                    propertyName == "Order" ||
                    propertyName == "Target")
                {
                    var node = doc.CreateElement(propertyName);
                    node.InnerXml = propertyValue;
                    xmlAction.AppendChild(node);
                }
                else xmlAction.SetAttribute(propertyName, propertyValue);
            }
        }

        internal bool CheckPropertyForNonEmptyGuidValue(ref string propertyValue)
        {
            // Exact string comparison with the Guid.Empty text: that value is cleared through the
            // ref and false is returned. Any other string, including an empty one or one that is
            // not a guid, returns true and is left as is.
            var isNonEmptyGuid = propertyValue != _emptyGuidString;
            if (!isNonEmptyGuid)
                propertyValue = string.Empty;
            return isNonEmptyGuid;
        }

        private string DetermineFixedActionPropertyValue(Event evt, Form form, View view, Guid actionInstanceId, Guid actionSubFormInstanceId, string propertyValue, string itemType)
        {
            // A subform instance id takes precedence over the action's own instance id, and null
            // is passed when neither is set. Example: instance A with subform instance B gives B;
            // instance A alone gives A.
            string actionInstanceIdString = null;
            if (actionSubFormInstanceId != Guid.Empty)
            {
                actionInstanceIdString = actionSubFormInstanceId.ToString();
            }
            else if (actionInstanceId != Guid.Empty)
            {
                actionInstanceIdString = actionInstanceId.ToString();
            }

            propertyValue = _definitionLookup.FixComplexTypeAttributes(propertyValue, view, form, evt, actionInstanceIdString, itemType, null, null);
            return propertyValue;
        }

        internal void ApplyFormVanityUrl(XmlElement xmlAction, Guid formId)
        {
            try
            {
                // The form's Name is URL-encoded into the path Form/name/. An empty name adds no
                // attribute, and any failure is logged with the form id and swallowed, so the
                // action is still emitted, just without VanityURL.
                var vanity = _definitionLookup.FetchAndCacheFormInfo(formId, "Name");
                if (!string.IsNullOrEmpty(vanity))
                {
                    xmlAction.SetAttribute("VanityURL", "Form/" + Utilities.UrlHelper.VanityEncode(vanity) + "/");
                }
            }
            catch
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.RuntimeDefinition, string.Format(Resources.ExceptionHandler.VanityURLError, formId), LogType.Basic);
            }
        }

        internal void ApplyViewHeading(Action act, XmlElement xmlAction, string viewId)
        {
            // Only OpenView actions with no Heading of their own and a ViewID other than the
            // Guid.Empty text get a Heading. If the cached lookup throws, the failure is logged
            // and the name is resolved through the forms helper instead. The resulting name is set
            // even when it is empty.
            if (CheckPropertyForNonEmptyGuidValue(ref viewId) && string.IsNullOrEmpty(act.Properties["Heading"]) && act.ActionType == ActionType.OpenView)
            {
                var displayName = string.Empty;
                try
                {
                    displayName = _definitionLookup.FetchAndCacheViewInfo(new Guid(viewId), "DisplayName");
                }
                catch
                {
                    Logging.Instance.WriteToLog(LoggingCategoryType.RuntimeDefinition, string.Format(Resources.ExceptionHandler.ViewNotFound, viewId), LogType.Basic);
                    displayName = ConnectionClass.GetFormsHelper(Global.EnabledFeatures).ResolveGuidToName(new Guid(viewId), Utilities.ItemType.View);
                }
                xmlAction.SetAttribute("Heading", displayName);
            }
        }

        /// <summary>
        /// Validate the value of the Method action property before adding the value.
        /// Ensure that the workflow strip has been sent to the browser based on the type of
        /// process loading that has been performed on this VDir's page. Only need to know this
        /// once for all the actions on the page, and if the RenderWorkflowStrip object is properly
        /// set to anything other than 'none', ignore setting it because it should only be
        /// set once in the definition regardless of how many actions match and determine the 
        /// strip should be rendered.
        /// NOTE: Currently limited to only detecting if/how Process loading is occurring inside
        /// Actions and this algorithm doesn't know about detection from ControlHosts yet.
        /// RenderWorkflowStrip only detects potentially anywhere from events such as:
        ///     OnLoad
        ///     OnNext
        ///     OnBack
        ///     OnSubmit
        ///     OnButtonClick
        ///     OnItemChanged
        ///     OnItemSelected
        ///     OnValueChanged
        /// </summary>
        /// <param name="act"></param>
        /// <param name="methodName"></param>
        internal void DetermineWorkflowStripLocation(Action act, string methodName)
        {
            // The first LoadProcess action whose method is ActionProcess or LoadProcess (any case)
            // and that has a WorkflowStripLocation sets the value, lowercased. For example, Client
            // becomes "client". Later matches are ignored because the value is no longer "none",
            // and it stays set on this instance across later builds.
            if ((RenderWorkflowStrip == "none") && (act.ActionType == ActionType.LoadProcess))
            {
                if (string.Equals(methodName, "ActionProcess", StringComparison.InvariantCultureIgnoreCase) ||
                   string.Equals(methodName, "LoadProcess", StringComparison.InvariantCultureIgnoreCase))
                {
                    var wsLocation = act.Properties["WorkflowStripLocation"];
                    if (!string.IsNullOrEmpty(wsLocation))
                        RenderWorkflowStrip = wsLocation.ToLowerInvariant();
                }
            }
        }

        private void EncryptMethodNameForDefinition(Action act, ref string methodName)
        {
            // Applies only to ExecuteMethod, LoadWorklist, LaunchForm and OpenView actions, when
            // the provider's method-name flag is on. The text "object id, comma, method name" is
            // encrypted under the SMOMethodExecAuth purpose. ObjectID is used first; otherwise the
            // SOGuid of the view in ViewID is fetched, but view system methods stay plain. With
            // neither a usable ObjectID nor ViewID, the name is left unchanged.
            if (_securityProvider.ObfuscateMethodNames)
            {
                if (act.ActionType == ActionType.ExecuteMethod || act.ActionType == ActionType.LoadWorklist || act.ActionType == ActionType.LaunchForm || act.ActionType == ActionType.OpenView)
                {
                    var objectId = act.Properties["ObjectID"];
                    if (!string.IsNullOrEmpty(objectId))
                    {
                        methodName = MachineKeyUtility.Encrypt(objectId + "," + methodName, true, new[] { "SMOMethodExecAuth" });
                    }
                    else if (Guid.TryParse(act.Properties["ViewID"], out Guid viewId) &&
                            viewId != Guid.Empty && !FormsHelper.IsViewSystemMethod(methodName))
                    {
                        objectId = _definitionLookup.FetchAndCacheViewInfo(viewId, "SOGuid");
                        methodName = MachineKeyUtility.Encrypt(objectId + "," + methodName, true, new[] { "SMOMethodExecAuth" });
                    }
                }
            }
        }

        private void AddActionParameters(XmlDocument doc, Event evt, Form form, View view, Action act, XmlElement xmlAction)
        {
            // A Parameter is kept only when its source has an ID or path, or when a SourceValue
            // exists. Kept parameters then get target attributes and a lowercase IsRequired, and
            // the Parameters element is appended only when at least one was kept.
            XmlElement parameters = doc.CreateElement("Parameters");
            foreach (Mapping mapping in act.Parameters)
            {
                XmlElement parameter = doc.CreateElement("Parameter");

                var mappingApplied = BuildMappingSource(evt, form, view, act, mapping, parameter, out string sourceInstanceID, out string sourceSubformID, out string sourceSubformInstanceID);

                if (!string.IsNullOrEmpty(sourceInstanceID))
                {                    
                    // Checked only when a source instance id was found; the subform id decides
                    // whether the source is a subview.
                    if (_definitionLookup.IsSubview(sourceSubformID))                    
                    {
                        // subview parameter maps have nested mappings which need the item element to have a null instance id
                        parameter.RemoveAttribute("SourceInstanceID");
                        sourceInstanceID = null; // sourceInstanceID is used on the <SourceValue> below so need to match
                    }
                }

                if (!string.IsNullOrEmpty(mapping.SourceValue))
                {
                    XmlElement sourceValue = doc.CreateElement("SourceValue");
                    // Unlike results, parameter source values are rewritten with the source
                    // instance and subform ids; the instance id is null for subviews.
                    sourceValue.InnerXml = _definitionLookup.FixComplexTypeAttributes(mapping.SourceValue, view, form, evt, sourceInstanceID, "Source", sourceSubformID, sourceSubformInstanceID);
                    parameter.AppendChild(sourceValue);
                    mappingApplied = true;
                }

                if (mappingApplied)
                {
                    BuildMappingTarget(evt, form, view, act, mapping, parameter);
                    parameter.SetAttribute("IsRequired", mapping.IsRequired.ToString().ToLowerInvariant());
                    parameters.AppendChild(parameter);
                }
            }

            if (parameters.HasChildNodes)
                xmlAction.AppendChild(parameters);
        }

        /// <summary>
        /// Build a source for this mapping.
        /// </summary>
        /// <param name="evt"></param>
        /// <param name="form"></param>
        /// <param name="view"></param>
        /// <param name="act"></param>
        /// <param name="mapping"></param>
        /// <param name="xmlMapping"></param>
        /// <param name="sourceInstanceID"></param>
        /// <param name="sourceSubformID"></param>
        /// <param name="sourceSubformInstanceID"></param>
        /// <returns></returns>
        private bool BuildMappingSource(Event evt, Form form, View view, Action act, Mapping mapping, XmlElement xmlMapping, out string sourceInstanceID, out string sourceSubformID,
            out string sourceSubformInstanceID)
        {
            // Defaults
            sourceInstanceID = string.Empty;
            sourceSubformID = string.Empty;
            sourceSubformInstanceID = string.Empty;

            // SourceType is always written; each other attribute is written only when present. The
            // out strings stay empty rather than null when unset. The result is true only when an
            // ID or path was written; instance or subform ids alone do not count.
            xmlMapping.SetAttribute("SourceType", mapping.SourceType.ToString());

            string sourceId = this.GetMappingSourceId(evt, form, view, act, mapping);

            if (!string.IsNullOrEmpty(sourceId))
            {
                xmlMapping.SetAttribute("SourceID", sourceId);
            }

            string sourcePath = this.GetMappingSourcePath(evt, form, view, act, mapping);

            if (!string.IsNullOrEmpty(sourcePath))
            {
                xmlMapping.SetAttribute("SourcePath", sourcePath);
            }

            Guid mappingSourceInstanceId = this.GetMappingSourceInstanceId(evt, form, mapping);

            if (mappingSourceInstanceId != Guid.Empty)
            {
                sourceInstanceID = mappingSourceInstanceId.ToString();
                xmlMapping.SetAttribute("SourceInstanceID", sourceInstanceID);
            }

            if (mapping.SourceSubFormGuid != Guid.Empty)
            {
                sourceSubformID = mapping.SourceSubFormGuid.ToString();
                xmlMapping.SetAttribute("SourceSubFormID", sourceSubformID);
            }

            if (mapping.SourceSubFormInstanceGuid != Guid.Empty)
            {
                sourceSubformInstanceID = mapping.SourceSubFormInstanceGuid.ToString();
                xmlMapping.SetAttribute("SourceSubFormInstanceID", sourceSubformInstanceID);
            }

            return (!string.IsNullOrEmpty(sourceId)) || (!string.IsNullOrEmpty(sourcePath));
        }

        private string GetMappingTargetId(Event evt, Form form, View view, Action act, Mapping mapping)
        {
            var targetId = mapping.TargetID;
            if (!string.IsNullOrEmpty(targetId))
            {
                // Control targets are replaced by the located control id, so their TargetID must
                // parse as a guid. View and Property target ids keep their case. Any other type is
                // lowercased unless its type name begins with "workflow" or
                // "processitemreference"; for example, an upper-case Field target id is written in
                // lower case.
                if (mapping.TargetType == MappingTargetType.Control)
                    targetId = _definitionLookup.LocateControl(new Guid(mapping.TargetID), form, view, evt, act, mapping.TargetInstanceGuid, mapping.TargetSubFormGuid, mapping.TargetSubFormInstanceGuid);
                else if (mapping.TargetType != MappingTargetType.View &&
                        mapping.TargetType != MappingTargetType.Property)
                {
                    var isSignificant = mapping.TargetType.ToString();
                    if (!isSignificant.StartsWith("workflow", StringComparison.OrdinalIgnoreCase) && !isSignificant.StartsWith("processitemreference", StringComparison.OrdinalIgnoreCase))
                        targetId = targetId.ToLowerInvariant();
                }
            }
            return targetId;

        }

        private string GetMappingSourceId(Event evt, Form form, View view, Action act, Mapping mapping)
        {            
            var sourceId = mapping.SourceID;
            if (!string.IsNullOrEmpty(sourceId))
            {
                // Same rules as GetMappingTargetId, except that only View sources are spared
                // lowercasing, so Property source ids are lowercased here.
                if (mapping.SourceType == MappingSourceType.Control)
                    sourceId = this._definitionLookup.LocateControl(new Guid(sourceId), form, view, evt, act, mapping.SourceInstanceGuid, mapping.SourceSubFormGuid, mapping.SourceSubFormInstanceGuid);
                else if (mapping.SourceType != MappingSourceType.View)
                {
                    var isSignificant = mapping.SourceType.ToString();
                    if (!isSignificant.StartsWith("workflow", StringComparison.OrdinalIgnoreCase) && !isSignificant.StartsWith("processitemreference", StringComparison.OrdinalIgnoreCase))
                        sourceId = sourceId.ToLowerInvariant(); 
                    
                }
            }
            return sourceId;
        }

        private void AddActionResults(XmlDocument doc, Event evt, Form form, View view, Action act, XmlElement xmlAction)
        {
            // Every result is written, even one with no source id, path or value, unlike
            // parameters. Result source values are rewritten without instance or subform ids.
            XmlElement results = doc.CreateElement("Results");
            foreach (Mapping mapping in act.Results)
            {

                XmlElement result = doc.CreateElement("Result");

                this.BuildMappingSource(evt, form, view, act, mapping, result, out string sourceInstanceID, out string sourceSubformID,
                    out string sourceSubformInstanceID);

                // Value
                if (!string.IsNullOrEmpty(mapping.SourceValue))
                {
                    XmlElement sourceValue = doc.CreateElement("SourceValue");
                    sourceValue.InnerXml = _definitionLookup.FixComplexTypeAttributes(mapping.SourceValue, view, form, evt, null, "Source", null, null);
                    result.AppendChild(sourceValue);
                }

                this.BuildMappingTarget(evt, form, view, act, mapping, result);
                results.AppendChild(result);
            }

            if (results.HasChildNodes)
                xmlAction.AppendChild(results);
        }

        private void BuildMappingTarget(Event evt, Form form, View view, Action act, Mapping mapping, XmlElement xmlMapping)
        {
            // Mirrors BuildMappingSource for the target side. TargetType is always written, and
            // each id, path and instance attribute is written only when present.
            xmlMapping.SetAttribute("TargetType", mapping.TargetType.ToString());

            string targetId = this.GetMappingTargetId(evt, form, view, act, mapping);

            if (!string.IsNullOrEmpty(targetId))
            {
                xmlMapping.SetAttribute("TargetID", targetId);
            }

            string targetPath = this.GetMappingTargetPath(evt, form, view, act, mapping);

            if (!string.IsNullOrEmpty(targetPath))
            {
                xmlMapping.SetAttribute("TargetPath", targetPath);
            }

            Guid mappingTargetInstanceId = this.GetMappingTargetInstanceId(evt, form, mapping);

            if (mappingTargetInstanceId != Guid.Empty)
            {
                xmlMapping.SetAttribute("TargetInstanceID", mappingTargetInstanceId.ToString());
            }
            if (mapping.TargetSubFormGuid != Guid.Empty)
            {
                xmlMapping.SetAttribute("TargetSubFormID", mapping.TargetSubFormGuid.ToString());
            }
            if (mapping.TargetSubFormInstanceGuid != Guid.Empty)
            {
                xmlMapping.SetAttribute("TargetSubFormInstanceID", mapping.TargetSubFormInstanceGuid.ToString());
            }
        }

        private Guid GetMappingTargetInstanceId(Event evt, Form form, Mapping mapping)
        {
            var targetInstanceId = mapping.TargetInstanceGuid;

            // On forms only: a Field target with no instance guid but a non-empty guid TargetID
            // takes its instance id from GetFieldFromFormViews' out parameter, and that method's
            // return value is discarded. Views and other target types return the mapping's own
            // value.
            if (form != null && mapping.TargetType == MappingTargetType.Field && targetInstanceId.Equals(Guid.Empty) && Guid.TryParse(mapping.TargetID, out var targetId) && targetId != Guid.Empty)
                _ = _definitionLookup.GetFieldFromFormViews(form.Guid, targetId, _emptyGuidString, out targetInstanceId, evt);

            return targetInstanceId;
        }

        private Guid GetMappingSourceInstanceId(Event evt, Form form, Mapping mapping)
        {
            var sourceInstanceId = mapping.SourceInstanceGuid;

            // Same resolution as GetMappingTargetInstanceId, applied to Field sources.
            if (form != null && mapping.SourceType == MappingSourceType.Field && sourceInstanceId.Equals(Guid.Empty) && Guid.TryParse(mapping.SourceID, out var sourceId) && sourceId != Guid.Empty)
                _ = _definitionLookup.GetFieldFromFormViews(form.Guid, sourceId, _emptyGuidString, out sourceInstanceId, evt);

            return sourceInstanceId;
        }

        private string GetMappingSourcePath(Event evt, Form form, View view, Action act, Mapping mapping)
        {
            var sourcePath = mapping.SourcePath;
            if (!string.IsNullOrEmpty(sourcePath))
            {
                // Only Property and RateTitlePath sources whose path parses as a non-empty guid
                // have the path replaced by the located control id; all other paths pass through
                // unchanged.
                if (mapping.SourceType == MappingSourceType.Property || mapping.SourceType == MappingSourceType.RateTitlePath)
                {
                    if (Guid.TryParse(sourcePath, out var id) && id != Guid.Empty)
                        sourcePath = this._definitionLookup.LocateControl(id, form, view, evt, act, mapping.SourceInstanceGuid, mapping.SourceSubFormGuid, mapping.SourceSubFormInstanceGuid);
                }
            }
            return sourcePath;
        }

        private string GetMappingTargetPath(Event evt, Form form, View view, Action act, Mapping mapping)
        {
            var targetPath = mapping.TargetPath;
            // Only Property targets whose path parses as a non-empty guid are resolved to a
            // control id; any other target path is returned as is.
            if (!string.IsNullOrEmpty(targetPath) && mapping.TargetType == MappingTargetType.Property && Guid.TryParse(targetPath, out var id) && id != Guid.Empty)
                targetPath = this._definitionLookup.LocateControl(id, form, view, evt, act, mapping.TargetInstanceGuid, mapping.TargetSubFormGuid, mapping.TargetSubFormInstanceGuid);
            return targetPath;
        }

        /// <summary>
        /// Sets the InstanceID and SubformID attributes.
        /// When there are multiple instances of a subform, the event handlers for the contained items should be defined based on the instanceid and subformsid
        /// </summary>
        /// <param name="xmlEvent"></param>
        /// <param name="eventInstanceID"></param>
        /// <param name="eventSubFormID"></param>    
        /// <returns>If true, this handler does not belong to this vDir instance and SHOULD NOT be included in Definition.</returns>   
        internal bool DetermineEventSubformInstanceValues(XmlElement xmlEvent, Guid eventInstanceID, Guid eventSubFormID)
        {
            // For subform events, SubformInstanceID repeats the event instance id, and the lookup
            // decides whether to skip. If it returns exactly one instance guid that differs from
            // the event's, InstanceID is overwritten with it. Example: event instance A, subform
            // S, lookup yields [B]; the result is InstanceID=B and SubformInstanceID=A. With zero
            // or several guids InstanceID stays A, and guids is read only when the event is not
            // skipped.
            var skipEvent = false;

            if (eventInstanceID != Guid.Empty)
            {
                xmlEvent.SetAttribute("InstanceID", eventInstanceID.ToString());
            }

            if (eventSubFormID != Guid.Empty)
            {
                xmlEvent.SetAttribute("SubformID", eventSubFormID.ToString());

                if (eventInstanceID != Guid.Empty)
                {
                    xmlEvent.SetAttribute("SubformInstanceID", eventInstanceID.ToString());
                }

                skipEvent = _definitionLookup.FindSubformInstanceValues(eventSubFormID, out List<Guid> guids);

                // Use the single subform instance id when it differs from the event's instance id
                if (!skipEvent && guids.Count == 1)
                {
                    Guid subformInstanceId = guids[0];
                    if (subformInstanceId != eventInstanceID)
                    {
                        xmlEvent.SetAttribute("InstanceID", subformInstanceId.ToString());
                    }
                }
            }

            return skipEvent;
        }

        private string DetermineSecureEventName(Event evt)
        {
            // When the method-name flag is on, names of view-sourced events that are not view
            // system methods are encrypted as "view SOGuid, comma, name" under SMOMethodExecAuth.
            // This is the same form EncryptMethodNameForDefinition uses for action methods; every
            // other name is returned unchanged.
            string eventName = evt.Name;

            // If it's a view method, the method name will be encrypted
            if (_securityProvider.ObfuscateMethodNames  && evt.SourceType == EventSourceType.View && 
                !FormsHelper.IsViewSystemMethod(eventName))
            {
                eventName = MachineKeyUtility.Encrypt(_definitionLookup.FetchAndCacheViewInfo(evt.SourceGuid, "SOGuid") + "," + eventName, true,
                    new[] { "SMOMethodExecAuth" });
            }

            return eventName;
        }

        private void VerifyServerPreRenderEvent(EventCollection evts, IClientObject clientObject)
        {
            // True only when some event is named ServerPreRender (any case), raised by this same
            // object (matching guid) and with a source type matching the object's kind. Events
            // raised by other views on a form do not count.
            ServerEvent = evts.FirstOrDefault(e => e.Name.Equals("ServerPreRender", StringComparison.OrdinalIgnoreCase) &&
                e.SourceGuid == clientObject.Guid &&
                ((clientObject is SourceCode.Forms.Client.View && e.SourceType == EventSourceType.View) ||
                 (clientObject is SourceCode.Forms.Client.Form && e.SourceType == EventSourceType.Form))) != null;
        }
    }
}
