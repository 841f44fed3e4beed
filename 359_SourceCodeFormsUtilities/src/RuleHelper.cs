/*
 * Converts rule events between the Forms authoring object model and a flat "Rules" XML document,
 * and loads the localized rule-definition XML that lists the rules available in a view, control or
 * form context. TransformAuthoringDefinitionToRuleDefinition parses a view or form definition,
 * runs the analyzer over it and writes one Rule element for each selected rule event.
 * TransformRuleDefinitionToAuthoringDefinition goes the other way: it rebuilds one Event from a
 * Rule element, puts it back at the old event's position and looks up existing handlers,
 * conditions and actions by Guid. Both transforms first call GetRuleDefinition and store the
 * result in the ruleDefinition property, so that property holds the definition for the last
 * context used. Rule definitions are cached per context, UI culture and feature filter, with a
 * lock around the cache. The friendly-name getters all go through BuildContext.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using SourceCode.Categories.Client;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Management;
using SourceCode.Forms.Translation;
using SourceCode.Framework;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Management;
using IBaseNamedObject = SourceCode.Forms.Authoring.IBaseNamedObject;
using View = SourceCode.Forms.Authoring.View;

namespace SourceCode.Forms.Utilities
{
    #region Rule Helper

    public partial class RuleHelper : IDisposable
    {
        private readonly String _connectionString;
        private SourceCode.Forms.Client.FormsClient _wsClient;
        private SourceCode.Forms.Management.FormsManager _wsManager;
        private SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection _connection;
        private IRuleInfoProvider _infoProvider;
        /// <summary>
        /// Dispose closes and clears _connection only while this flag is true, so a connection
        /// handed to a constructor stays open after Dispose unless the flag has been set.
        /// </summary>
        private Boolean _closeConnection;
        /// <summary>
        /// Never null after construction, because the private constructor swaps a null argument for
        /// an empty set. GetRuleDefinition checks it for "SSREEnabled", and every analyzer is
        /// created with it.
        /// </summary>
        private HashSet<String> _enabledFeatures;
        /// <summary>
        /// Keyed by object Guid. TransformRuleDefinitionToAuthoringDefinition pushes the current
        /// form and view into it before it rebuilds an event.
        /// </summary>
        private Dictionary<Guid, IBaseNamedObject> _formAndViewCache = new Dictionary<Guid, IBaseNamedObject>();
        /// <summary>
        /// One shared instance, used after a rebuild to set the sub-form state and merge child
        /// states into the rule's state.
        /// </summary>
        private SourceCode.Forms.Authoring.Eventing.Helper _helper = new Authoring.Eventing.Helper();
        private List<Guid> _eventBuildContextPerformed = new List<Guid>();

        #region Constructors

        /// <summary>
        /// Every public constructor chains here, so _enabledFeatures is always set and later
        /// Contains calls never see null.
        /// </summary>
        private RuleHelper(HashSet<String> enabledFeatures)
        {
            if (enabledFeatures == null)
            {
                _enabledFeatures = new HashSet<String>();
            }
            else
            {
                _enabledFeatures = enabledFeatures;
            }
        }

        /// <summary>
        /// Keeps only the string here; _connection stays null in this constructor.
        /// </summary>
        public RuleHelper(String connectionString, HashSet<String> enabledFeatures = null)
            : this(enabledFeatures)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Same as the string constructor, but takes the rule info provider up front, so
        /// InfoProvider does not build one lazily.
        /// </summary>
        public RuleHelper(String connectionString, IRuleInfoProvider infoProvider, HashSet<String> enabledFeatures = null)
            : this(connectionString, enabledFeatures)
        {
            _infoProvider = infoProvider;
        }

        /// <summary>
        /// Takes an existing connection and leaves _closeConnection false, so Dispose will not
        /// close it.
        /// </summary>
        public RuleHelper(SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection connection, HashSet<String> enabledFeatures = null)
            : this(enabledFeatures)
        {
            _connection = connection;
        }

        /// <summary>
        /// Combines an existing connection with a supplied info provider.
        /// </summary>
        public RuleHelper(SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection connection, IRuleInfoProvider infoProvider, HashSet<String> enabledFeatures = null)
            : this(connection, enabledFeatures)
        {
            _infoProvider = infoProvider;
        }
        #endregion

        #region IDisposable Implementation
        /// <summary>
        /// Repeated calls are harmless: after the first close, the flag and the field are both
        /// cleared and the condition fails.
        /// </summary>
        public void Dispose()
        {
            if (_closeConnection && _connection != null)
            {
                _connection.Close();
                _connection = null;
                _closeConnection = false;
            }
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Case-insensitive: "view" becomes "VIEW" and parses to ContextType.VIEW. Null, blank or
        /// unknown text gives UNDEFINED. Enum.TryParse also accepts integer text, so a numeric
        /// string can parse as well.
        /// </summary>
        public static ContextType ParseContextType(String contextType)
        {
            ContextType result;

            if (!String.IsNullOrWhiteSpace(contextType) && Enum.TryParse(contextType.ToUpperInvariant(), out result))
            {
                return result;
            }

            return ContextType.UNDEFINED;
        }

        /// <summary>
        /// Built on first read from GetConnection when no provider was passed in, then reused. The
        /// setter can replace it at any time.
        /// </summary>
        public IRuleInfoProvider InfoProvider
        {
            get
            {
                if (_infoProvider == null)
                {
                    _infoProvider = new RuleInfoProvider(GetConnection());
                }

                return _infoProvider;
            }
            set
            {
                _infoProvider = value;
            }
        }

        /// <summary>
        /// Overwritten at the start of each transform and then passed to every handler transform,
        /// so it always matches the context of the most recent call.
        /// </summary>
        private System.Xml.XmlDocument ruleDefinition { get; set; }

        /// <summary>
        /// Builds a fresh Context on every call and nothing is cached here, so calling several of
        /// these getters for one object repeats the work.
        /// </summary>
        public string GetHandlerFriendlyName(SourceCode.Forms.Authoring.Eventing.Handler handler)
        {
            Context currentContext =
                BuildContext(handler);
            return currentContext.HandlerFriendlyName;
        }

        /// <summary>
        /// The stored "RuleFriendlyName" property is reused only when useExistingValue is exactly
        /// true and the property is non-empty. Null and false both rebuild the name through
        /// BuildContext.
        /// </summary>
        public string GetEventFriendlyName(SourceCode.Forms.Authoring.Eventing.Event ev, bool? useExistingValue = false)
        {
            string ruleFriendlyName = String.Empty;
            if (useExistingValue == true && !String.IsNullOrEmpty(ev.Properties["RuleFriendlyName"]))
            {
                ruleFriendlyName = ev.Properties["RuleFriendlyName"];
            }
            else
            {
                Context currentContext =
                    BuildContext(ev);
                ruleFriendlyName = currentContext.RuleFriendlyName;
            }
            return ruleFriendlyName;
        }
        /// <summary>
        /// Same as GetEventFriendlyName with useExistingValue false: the stored property is never
        /// consulted.
        /// </summary>
        public string GetRuleFriendlyName(SourceCode.Forms.Authoring.Eventing.Event ev)
        {
            Context currentContext =
                BuildContext(ev);

            return currentContext.RuleFriendlyName;
        }

        public string GetActionFriendlyName(SourceCode.Forms.Authoring.Eventing.Action action)
        {
            Context currentContext =
                BuildContext(action);

            return currentContext.ActionFriendlyName;
        }

        public string GetEventLocation(SourceCode.Forms.Authoring.Eventing.Event ev)
        {
            Context currentContext =
                BuildContext(ev);

            return currentContext.Location;
        }

        /// <summary>
        /// Exposes the whole Context so a caller can read several names from one build.
        /// </summary>
        public Context GetRuleContext(SourceCode.Forms.Authoring.Eventing.Event ev)
        {
            return BuildContext(ev);
        }

        /// <summary>
        /// Builds a Context for each expression in turn and keeps only the last one's
        /// ConditionFriendlyName. A condition with no expressions returns an empty string.
        /// </summary>
        public string GetConditionFriendlyName(SourceCode.Forms.Authoring.Eventing.Condition condition)
        {
            string conditionFriendlyName = string.Empty;

            foreach (LogicalExpression expression in condition.Expressions)
            {
                Context currentContext =
                  BuildContext(expression, condition);
                conditionFriendlyName = currentContext.ConditionFriendlyName;
            }

            return conditionFriendlyName;
        }

        /// <summary>
        /// Set to the parsed View or Form by TransformAuthoringDefinitionToRuleDefinition, and left
        /// unchanged for an UNDEFINED context.
        /// </summary>
        public SourceCode.Forms.Authoring.Eventing.IStateContainer Origin { get; set; }

        /// <summary>
        /// Returns the InnerXml of a new Rules document. With transformAll false, only the rule
        /// event whose Guid equals eventID is written. For forms, stateID chooses the state: empty
        /// means the base state, otherwise the state with that Guid. An UNDEFINED context matches
        /// no case and returns just the empty Rules element.
        /// </summary>
        public string TransformAuthoringDefinitionToRuleDefinition(string context, string xmlDefinition, string stateID, Guid eventID, bool transformAll = false)
        {
            ContextType contextType = ParseContextType(context);
            ruleDefinition = GetRuleDefinition(contextType);

            XmlDocument rulesDocument = new XmlDocument();
            // Whitespace is preserved so that text values, such as comments copied from event
            // properties, keep their spacing.
            rulesDocument.PreserveWhitespace = true;

            XmlNode rulesNode = rulesDocument.CreateElement("Rules");
            rulesDocument.AppendChild(rulesNode);

            switch (contextType)
            {
                case ContextType.VIEW:
                case ContextType.CONTROL:
                    // View and control contexts both parse the definition as a View. They differ
                    // only in which rule-definition resource GetRuleDefinition loaded.
                    SourceCode.Forms.Authoring.View view = new SourceCode.Forms.Authoring.View(xmlDefinition);

                    Origin = view;

                    // The analyzer is disposed as soon as analysis finishes. bypassMarks is passed
                    // as true for each analysis in this helper.
                    using (var analyzer = ConnectionClass.GetAnalyzer(GetConnection(), _enabledFeatures))
                    {
                        analyzer.Analyze(view, bypassMarks: true);
                    }

                    foreach (SourceCode.Forms.Authoring.Eventing.Event authoringRuleEvent in view.Events)
                    {
                        // Only events of type Rule become Rule elements; other event types are
                        // skipped.
                        if (authoringRuleEvent.EventType == EventType.Rule)
                        {
                            if (transformAll || eventID.Equals(authoringRuleEvent.Guid))
                            {
                                XmlNode ruleNode = rulesDocument.CreateElement("Rule");
                                XmlNode ruleNameNode = rulesDocument.CreateElement("Name");
                                XmlNode ruleFriendlyNameNode = rulesDocument.CreateElement("FriendlyName");
                                XmlNode ruleDescriptionNode = rulesDocument.CreateElement("Description");

                                XmlNode ruleEventsNode = rulesDocument.CreateElement("Events");
                                XmlNode ruleHandlersNode = rulesDocument.CreateElement("Handlers");

                                XmlNode ruleEventNode = rulesDocument.CreateElement("Event");

                                ruleNode.Attributes.Append(rulesDocument.CreateAttribute("ID"));
                                ruleNode.Attributes["ID"].Value = authoringRuleEvent.Guid.ToString();

                                ruleEventNode.Attributes.Append(rulesDocument.CreateAttribute("IsCurrentHandler"));
                                // Written as "True" or "False" through bool.ToString. The reverse
                                // transform reads it back with bool.Parse and sets IsReference to
                                // its negation.
                                ruleEventNode.Attributes["IsCurrentHandler"].Value =
                                    (!authoringRuleEvent.IsReference).ToString();

                                ruleEventNode.Attributes.Append(rulesDocument.CreateAttribute("ID"));
                                ruleEventNode.Attributes["ID"].Value = authoringRuleEvent.Guid.ToString().ToLowerInvariant();
                                ruleEventNode.Attributes.Append(rulesDocument.CreateAttribute("DefinitionID"));
                                ruleEventNode.Attributes["DefinitionID"].Value =
                                    authoringRuleEvent.DefinitionGuid.ToString().ToLowerInvariant();
                                // The Comments element is added only when the property has text,
                                // so a rule without comments has no Comments child.
                                if (!String.IsNullOrEmpty(authoringRuleEvent.Properties["Comments"]))
                                {
                                    XmlNode ruleCommentsNode = rulesDocument.CreateElement("Comments");
                                    ruleCommentsNode.AppendChild(rulesDocument.CreateTextNode(authoringRuleEvent.Properties["Comments"]));

                                    ruleEventNode.AppendChild(ruleCommentsNode);
                                }

                                // Child order is Name, FriendlyName, Description, an optional
                                // IsCustomName, Events and Handlers. SingleSpinner, when present,
                                // is appended after Handlers because it is added once the Rule is
                                // already attached.
                                ruleNode.AppendChild(ruleNameNode);
                                ruleNode.AppendChild(ruleFriendlyNameNode);
                                ruleNode.AppendChild(ruleDescriptionNode);
                                if (!String.IsNullOrEmpty(authoringRuleEvent.Properties["IsCustomName"]))
                                {
                                    XmlNode iscustomnameNode = ruleEventNode.OwnerDocument.CreateElement("IsCustomName");
                                    iscustomnameNode.AppendChild(ruleEventNode.OwnerDocument.CreateTextNode(
                                        authoringRuleEvent.Properties["IsCustomName"]));
                                    ruleNode.AppendChild(iscustomnameNode);
                                }
                                ruleNode.AppendChild(ruleEventsNode);
                                ruleEventsNode.AppendChild(ruleEventNode);
                                ruleNode.AppendChild(ruleHandlersNode);
                                rulesNode.AppendChild(ruleNode);

                                if (!String.IsNullOrEmpty(authoringRuleEvent.Properties["SingleSpinner"]))
                                {
                                    XmlNode singlespinnerNode = ruleEventNode.OwnerDocument.CreateElement("SingleSpinner");
                                    singlespinnerNode.AppendChild(ruleEventNode.OwnerDocument.CreateTextNode(authoringRuleEvent.Properties["SingleSpinner"]));
                                    ruleNode.AppendChild(singlespinnerNode);
                                }

                                // BuildRuleEvent fills ruleEventNode and returns the context whose
                                // RuleFriendlyName goes into FriendlyName. That is why the three
                                // text nodes are only appended after this call.
                                Context ruleEventContext = BuildRuleEvent(authoringRuleEvent, ruleEventNode);

                                ruleNameNode.AppendChild(rulesDocument.CreateTextNode(authoringRuleEvent.Properties["RuleName"]));
                                ruleFriendlyNameNode.AppendChild(rulesDocument.CreateTextNode(ruleEventContext.RuleFriendlyName));
                                ruleDescriptionNode.AppendChild(rulesDocument.CreateTextNode(authoringRuleEvent.Properties["RuleDescription"]));

                                // Each handler is written under Handlers using the rule definition
                                // loaded at the start of this call.
                                foreach (SourceCode.Forms.Authoring.Eventing.Handler eventHandler in authoringRuleEvent.Handlers)
                                {
                                    TransformAuthoringHandlerToRuleHandler(context, ruleDefinition, rulesDocument, eventHandler,
                                        ruleHandlersNode);
                                }
                            }

                        }
                    }

                    break;
                case ContextType.FORM:
                    SourceCode.Forms.Authoring.Form form = new SourceCode.Forms.Authoring.Form(xmlDefinition);

                    Origin = form;

                    // Walks the states from the end so that Remove does not shift states not yet
                    // visited. Base states are always kept. A non-base state survives only if
                    // stateID is non-empty and equals its Guid, so an empty stateID leaves only
                    // base states. new Guid throws FormatException when stateID is not Guid text.
                    for (int i = form.States.Count; i-- > 0;)
                    {
                        var state = form.States[i];
                        // only add the selected state 
                        if (
                            (!state.IsBase && !String.IsNullOrEmpty(stateID) && state.Guid.Equals(new Guid(stateID))) ||
                            state.IsBase)
                        {
                            continue;
                        }

                        form.States.Remove(state);
                    }

                    // Runs on the trimmed form, so it does not touch the states removed above, and
                    // it runs before the analyzer.
                    var helper = new EventStubHelper(false);
                    helper.DeStub(form);

                    using (var analyzer = ConnectionClass.GetAnalyzer(GetConnection(), _enabledFeatures))
                    {
                        analyzer.Analyze(form, bypassMarks: true);
                    }

                    // A second filter over the kept states. An empty stateID processes only base
                    // states. A given stateID processes only that state, so the kept base state is
                    // skipped. For example, with one base state and state S selected, only S's
                    // rule events are written.
                    foreach (SourceCode.Forms.Authoring.Eventing.State state in form.States)
                    {                    
                        //check if we should skip this state
                        if (String.IsNullOrEmpty(stateID) && state.IsBase == false)
                        {
                            continue;
                        }
                        //or if its a specific state were interested in
                        else if (!string.IsNullOrEmpty(stateID) && !state.Guid.Equals(new Guid(stateID)))
                        {
                            continue;
                        }
                        foreach (SourceCode.Forms.Authoring.Eventing.Event authoringRuleEvent in state.Events)
                        {
                            if (authoringRuleEvent.EventType == EventType.Rule)
                            {
                                if (transformAll || eventID.Equals(authoringRuleEvent.Guid))
                                {
                                    XmlNode ruleNode = rulesDocument.CreateElement("Rule");
                                    XmlNode ruleNameNode = rulesDocument.CreateElement("Name");
                                    XmlNode ruleFriendlyNameNode = rulesDocument.CreateElement("FriendlyName");
                                    XmlNode ruleDescriptionNode = rulesDocument.CreateElement("Description");
                                    XmlNode ruleEventsNode = rulesDocument.CreateElement("Events");
                                    XmlNode ruleHandlersNode = rulesDocument.CreateElement("Handlers");
                                    XmlNode ruleEventNode = rulesDocument.CreateElement("Event");

                                    ruleNode.Attributes.Append(rulesDocument.CreateAttribute("ID"));
                                    ruleNode.Attributes["ID"].Value = authoringRuleEvent.Guid.ToString();

                                    ruleEventNode.Attributes.Append(rulesDocument.CreateAttribute("IsCurrentHandler"));
                                    ruleEventNode.Attributes["IsCurrentHandler"].Value =
                                        (!authoringRuleEvent.IsReference).ToString();

                                    ruleEventNode.Attributes.Append(rulesDocument.CreateAttribute("ID"));
                                    ruleEventNode.Attributes["ID"].Value = authoringRuleEvent.Guid.ToString().ToLowerInvariant();
                                    ruleEventNode.Attributes.Append(rulesDocument.CreateAttribute("DefinitionID"));
                                    ruleEventNode.Attributes["DefinitionID"].Value =
                                        authoringRuleEvent.DefinitionGuid.ToString().ToLowerInvariant();

                                    if (!String.IsNullOrEmpty(authoringRuleEvent.Properties["Comments"]))
                                    {
                                        XmlNode ruleCommentsNode = rulesDocument.CreateElement("Comments");
                                        ruleCommentsNode.AppendChild(rulesDocument.CreateTextNode(authoringRuleEvent.Properties["Comments"]));

                                        ruleEventNode.AppendChild(ruleCommentsNode);
                                    }

                                    ruleNode.AppendChild(ruleNameNode);
                                    ruleNode.AppendChild(ruleFriendlyNameNode);
                                    ruleNode.AppendChild(ruleDescriptionNode);
                                    if (!String.IsNullOrEmpty(authoringRuleEvent.Properties["IsCustomName"]))
                                    {
                                        XmlNode iscustomnameNode = ruleEventNode.OwnerDocument.CreateElement("IsCustomName");
                                        iscustomnameNode.AppendChild(ruleEventNode.OwnerDocument.CreateTextNode(
                                            authoringRuleEvent.Properties["IsCustomName"]));
                                        ruleNode.AppendChild(iscustomnameNode);
                                    }
                                    ruleNode.AppendChild(ruleEventsNode);
                                    ruleEventsNode.AppendChild(ruleEventNode);
                                    ruleNode.AppendChild(ruleHandlersNode);
                                    rulesNode.AppendChild(ruleNode);

                                    // Only events from a non-base state get a StateID. Base-state
                                    // rules carry no state attribute.
                                    if (!state.IsBase)
                                    {
                                        ruleEventNode.Attributes.Append(rulesDocument.CreateAttribute("StateID"));
                                        ruleEventNode.Attributes["StateID"].Value = state.Guid.ToString();
                                    }

                                    Context ruleEventContext = BuildRuleEvent(authoringRuleEvent, ruleEventNode);

                                    ruleNameNode.AppendChild(rulesDocument.CreateTextNode(authoringRuleEvent.Properties["RuleName"]));
                                    ruleFriendlyNameNode.AppendChild(rulesDocument.CreateTextNode(ruleEventContext.RuleFriendlyName));
                                    ruleDescriptionNode.AppendChild(rulesDocument.CreateTextNode(authoringRuleEvent.Properties["RuleDescription"]));

                                    foreach (SourceCode.Forms.Authoring.Eventing.Handler eventHandler in authoringRuleEvent.Handlers)
                                    {
                                        TransformAuthoringHandlerToRuleHandler(context, ruleDefinition, rulesDocument,
                                            eventHandler, ruleHandlersNode);
                                    }
                                }
                            }
                        }
                    }

                    break;
            }

            return rulesDocument.InnerXml;
        }

        /// <summary>
        /// Rebuilds the Rule element whose ID equals ruleGuid into an Event in eventCollection,
        /// replacing any event with that Guid at the same index, and returns the same collection
        /// instance after changing it in place. The Rule must exist in ruleInstance, and ruleGuid
        /// is formatted with Guid.ToString, so the ID attribute must use that format. When
        /// currentForm is null, currentView must be set, because the analysis at the end uses it.
        /// </summary>
        public EventCollection TransformRuleDefinitionToAuthoringDefinition(string context, XmlDocument ruleInstance, EventCollection eventCollection, View currentView, Form currentForm, Guid ruleGuid)
        {
            ContextType contextType = ParseContextType(context);
            ruleDefinition = GetRuleDefinition(contextType);

            PushToFormAndViewCache(currentForm);
            PushToFormAndViewCache(currentView);

            // Get the current Rule instance node
            XmlNode ruleNode = ruleInstance.SelectSingleNode("Rules/Rule[@ID='" + ruleGuid + "']");

            // Get the new/existing instance Guid
            Guid instanceGuid = ruleNode.Attributes["InstanceID"] != null ? new Guid(ruleNode.Attributes["InstanceID"].Value) : Guid.Empty;

            // Only the first Event under Events is read; it supplies IsCurrentHandler and
            // DefinitionID.
            XmlNode eventNode = ruleNode.SelectSingleNode("Events/Event");

            // Defaults to true when there is no Event node or no attribute, which makes the
            // rebuilt event a non-reference.
            bool isCurrentHandler = true;
            if (eventNode != null && eventNode.Attributes["IsCurrentHandler"] != null)
            {
                isCurrentHandler = bool.Parse(eventNode.Attributes["IsCurrentHandler"].Value);
            }

            // Get the current index of the event
            int eventInsertIndex = eventCollection.Count == 0 ? 0 : eventCollection.Count;
            // Get the event GUID
            Guid eventDefinitionGuid = Guid.Empty;
            SourceCode.Forms.Authoring.Eventing.Event existingEvent = null;

            if (eventNode != null && eventNode.Attributes["DefinitionID"] != null)
            {
                eventDefinitionGuid = new Guid(eventNode.Attributes["DefinitionID"].Value);
            }

            // Create the new event
            // 1. First remove the existing rule if exist
            // 2. Insert the new rule at the correct position (back to the old)

            SourceCode.Forms.Authoring.Eventing.Event ruleEvent = new SourceCode.Forms.Authoring.Eventing.Event(ruleGuid);

            // A replaced rule keeps its place. For example, with [A, B, C] and ruleGuid B, the
            // index is 1, B is removed and the new event goes in at 1, giving [A, new, C]. The old
            // event is kept so its inheritance flags, InstanceGuid and child objects can be
            // reused.
            if (eventCollection.Contains(ruleGuid))
            {
                eventInsertIndex = eventCollection.IndexOf(eventCollection[ruleGuid]);
                existingEvent = eventCollection[ruleGuid];
                eventCollection.Remove(ruleGuid);
            }

            // The event is in the collection before CreateEventFromRuleXML fills it from the XML.
            eventCollection.Insert(eventInsertIndex, ruleEvent);
            ruleEvent.IsReference = !isCurrentHandler;

            if (eventDefinitionGuid != Guid.Empty)
            {
                ruleEvent.DefinitionGuid = eventDefinitionGuid;
            }

            if (instanceGuid != Guid.Empty)
            {
                ruleEvent.InstanceGuid = instanceGuid;
            }

            ruleEvent = CreateEventFromRuleXML(ruleNode, currentForm, currentView, ruleEvent, existingEvent);

            // Description is read without a null check, so the Rule element must contain a
            // Description child.
            ruleEvent.Properties.Set("RuleDescription", ruleNode.SelectSingleNode("Description").InnerText);

            var isControlClientEvent = ruleNode.SelectSingleNode("IsCustomName");

            // RuleName is set from Name only when IsCustomName is present. Without it, this method
            // does not set RuleName.
            if (isControlClientEvent != null)
            {
                ruleEvent.Properties.Set("IsCustomName", isControlClientEvent.InnerText);
                ruleEvent.Properties.Set("RuleName", ruleNode.SelectSingleNode("Name").InnerText);
            }


            // Order matters here. A reference event first takes IsInherited from the old event,
            // then loses it if its IsEnabled differs from the old event's, and in every reference
            // case it keeps the old event's InstanceGuid.
            if (existingEvent != null)
            {
                if (ruleEvent.IsReference && existingEvent.IsInherited)
                {
                    ruleEvent.IsInherited = true;
                }

                if (!existingEvent.IsEnabled.Equals(ruleEvent.IsEnabled) && ruleEvent.IsReference)
                {
                    ruleEvent.IsInherited = false;
                }

                if (ruleEvent.IsReference)
                {
                    ruleEvent.InstanceGuid = existingEvent.InstanceGuid;
                }
            }

            // Guid-keyed lookups of the old event's handlers, conditions and actions, including
            // those nested in control-handler actions, so the handler, condition and action
            // builders can find the matching existing objects.
            var existingHandlerActionCollection = new Dictionary<Guid, SourceCode.Forms.Authoring.Eventing.Action>();
            var existingHandlerConditionsCollection = new Dictionary<Guid, SourceCode.Forms.Authoring.Eventing.Condition>();
            var existingHandlersCollection = new Dictionary<Guid, SourceCode.Forms.Authoring.Eventing.Handler>();

            if (existingEvent != null)
            {
                AddItemsToCollections(existingEvent, existingHandlerActionCollection, existingHandlersCollection, existingHandlerConditionsCollection);
            }

            // Each Handler element becomes an authoring handler that is added to the event before
            // its conditions and actions are created from the same element.
            foreach (XmlNode handlerNode in ruleNode.SelectNodes("Handlers/Handler"))
            {
                SourceCode.Forms.Authoring.Eventing.Handler handler = CreateHandlerFromRuleXML(handlerNode, existingHandlersCollection, context);

                ruleEvent.Handlers.Add(handler);

                XmlNodeList conditionList = handlerNode.SelectNodes("Conditions/Condition");
                CreateConditionsFromRuleXML(ruleNode, ruleEvent, context, currentForm, handler, conditionList, existingHandlerConditionsCollection, existingHandlersCollection);

                XmlNodeList actionList = handlerNode.SelectNodes("Actions/Action");
                CreateActionsFromRuleXML(ruleNode, ruleEvent, context, currentView, currentForm, handler, actionList, existingHandlerActionCollection, existingHandlerConditionsCollection, existingHandlersCollection);
            }

            // Cleared first, so the flag is false while Helper.IsExtended inspects the event, and
            // the result alone decides the final value.
            ruleEvent.IsExtended = false;
            ruleEvent.IsExtended = SourceCode.Forms.Authoring.Eventing.Helper.IsExtended(ruleEvent);

            // On a form, each state whose ParentGuid is the rule's state is merged with that
            // state. A view always
            // uses its first state, so View.States must not be empty.
            if (ruleEvent.Form != null)
            {
                // The rule's own state is prepared as a sub-form state before its child states are
                // merged into it.
                _helper.SetSubFormState(ruleEvent.State);

                foreach (SourceCode.Forms.Authoring.Eventing.State state in ruleEvent.Form.States)
                {
                    if (state.ParentGuid == ruleEvent.State.Guid)
                    {
                        _helper.MergeState(
                            ruleEvent.State,
                            state,
                            Guid.Empty,
                            Guid.Empty);
                    }
                }
            }
            else
            {
                _helper.SetSubFormState(ruleEvent.View.States[0]);
            }

            // Validation groups no longer used by any state are removed before the whole form, or
            // the view when there is no form, is analyzed again.
            using (var analyzer = ConnectionClass.GetAnalyzer(GetConnection(), _enabledFeatures))
            {
                if (currentForm != null)
                {
                    RemoveUnusedValidationGroups(currentForm.States, currentForm.ValidationGroups);
                    analyzer.Analyze(currentForm, bypassMarks: true);
                }
                else
                {
                    RemoveUnusedValidationGroups(currentView.States, currentView.ValidationGroups);
                    analyzer.Analyze(currentView, bypassMarks: true);
                }
            }

            return eventCollection;
        }
        #endregion

        #region Private Functions

        /// <summary>
        /// Creates a handler action from the rule XML and appends it onto the passed in action node
        /// </summary>
        /// <param name="ruleNode">The configured rule node "Rules/Rule[@ID=ruleGuid]"</param>
        /// <param name="ruleListenerNode">The configured listener node "Rules/Listeners/Listener[@ID=listenerGuid]"</param>
        /// <param name="handlerAction">The configured action to append the handler action to</param>
        /// <param name="currentView">The current view, form, formandview objectType</param>
        private void AddHandlerAction(XmlNode ruleNode, SourceCode.Forms.Authoring.Eventing.Event ev, string context, SourceCode.Forms.Authoring.View currentView, SourceCode.Forms.Authoring.Form currentForm, XmlNode ruleListenerNode, SourceCode.Forms.Authoring.Eventing.Action handlerAction, Dictionary<Guid, SourceCode.Forms.Authoring.Eventing.Action> existingHandlerActionCollection, Dictionary<Guid, SourceCode.Forms.Authoring.Eventing.Condition> existingHandlerConditionsCollection, Dictionary<Guid, SourceCode.Forms.Authoring.Eventing.Handler> existingHandlersCollection)
        {
            // Mirrors the top-level handler loop in TransformRuleDefinitionToAuthoringDefinition,
            // but adds the handlers to an action instead of an event. Nested actions pass through
            // CreateActionsFromRuleXML, so deeper listener levels are handled in the same way.
            XmlNodeList handlerNodes = ruleListenerNode.SelectNodes("Handlers/Handler");

            SourceCode.Forms.Authoring.Eventing.Handler authoringHandler = null;

            foreach (XmlNode handlerNode in handlerNodes)
            {
                authoringHandler = CreateHandlerFromRuleXML(handlerNode, existingHandlersCollection, context);

                handlerAction.Handlers.Add(authoringHandler);

                XmlNodeList conditionList = handlerNode.SelectNodes("Conditions/Condition");
                CreateConditionsFromRuleXML(ruleNode, ev, context, currentForm, authoringHandler, conditionList, existingHandlerConditionsCollection, existingHandlersCollection);

                XmlNodeList actionList = handlerNode.SelectNodes("Actions/Action");
                CreateActionsFromRuleXML(ruleNode, ev, context, currentView, currentForm, authoringHandler, actionList, existingHandlerActionCollection, existingHandlerConditionsCollection, existingHandlersCollection);
            }
        }

        /// <summary>
        /// Flattens the whole handler tree of an existing event into the three Guid-keyed
        /// dictionaries.
        /// </summary>
        private void AddItemsToCollections(SourceCode.Forms.Authoring.Eventing.Event @event, Dictionary<Guid, SourceCode.Forms.Authoring.Eventing.Action> actions, Dictionary<Guid, SourceCode.Forms.Authoring.Eventing.Handler> handlers, Dictionary<Guid, SourceCode.Forms.Authoring.Eventing.Condition> conditions)
        {
            foreach (SourceCode.Forms.Authoring.Eventing.Handler handler in @event.Handlers)
            {
                AddHandlerToCollection(handler, actions, handlers, conditions);
            }
        }

        private void AddHandlerToCollection(SourceCode.Forms.Authoring.Eventing.Handler handler, Dictionary<Guid, SourceCode.Forms.Authoring.Eventing.Action> actions, Dictionary<Guid, SourceCode.Forms.Authoring.Eventing.Handler> handlers, Dictionary<Guid, SourceCode.Forms.Authoring.Eventing.Condition> conditions)
        {
            // Dictionary.Add throws ArgumentException on a repeated key, so handler, condition and
            // action Guids must be unique across the event's entire tree.
            handlers.Add(handler.Guid, handler);
            foreach (SourceCode.Forms.Authoring.Eventing.Condition condition in handler.Conditions)
            {
                conditions.Add(condition.Guid, condition);
            }

            foreach (SourceCode.Forms.Authoring.Eventing.Action action in handler.Actions)
            {
                actions.Add(action.Guid, action);

                // Only CONTROL_HANDLER actions own nested handlers, and the recursion collects
                // those at any depth.
                if (action.ActionType == ActionType.CONTROL_HANDLER)
                {
                    foreach (SourceCode.Forms.Authoring.Eventing.Handler innerHandler in action.Handlers)
                    {
                        AddHandlerToCollection(innerHandler, actions, handlers, conditions);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the rule-definition XML for a context, with translated text taken from the
        /// current UI culture and with feature-toggled rules removed for disabled features. The key
        /// combines context, culture LCID and each excluded feature. For example, a VIEW context
        /// under LCID 1033 without SSREEnabled gives "VIEW_1033_SSREENABLED", and "VIEW_1033" when
        /// the feature is enabled.
        /// </summary>
        public XmlDocument GetRuleDefinition(ContextType contextType)
        {
            var cacheKey = contextType + "_" + System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;

            var subItemFilter = string.Empty;
            var itemFilters = new List<string>();
            // By default rules with FeatureToggle are excluded. The reason for that is because we want to avoid changing behavior and error messages with feature toggling.
            // Only rules that have a FeatureToggle value that correspond with an enabled feature toggle will be included.
            // Rules without FeatureToggle value will still be included all the time.
            if (!_enabledFeatures.Contains("SSREEnabled"))
            {
                // Exclusion list: a feature lands here when it is not enabled, and elements tagged
                // with it are pruned below.
                itemFilters.Add("SSREEnabled");
            }

            // Each excluded feature becomes "(@FeatureToggle=<encoded value>)", joined with " or
            // ", so one XPath predicate matches elements tagged with any excluded feature.
            var valueName = "@FeatureToggle";
            var itemPattern = "(" + valueName + "={0})";
            foreach (var item in itemFilters)
            {
                if (!String.IsNullOrEmpty(subItemFilter))
                {
                    subItemFilter += " or ";
                }

                subItemFilter += string.Format(itemPattern, XmlHelper.XPathParameterEncode(item));

                cacheKey += "_" + item.ToUpperInvariant();
            }

            XmlDocument ruleDefinition;
            bool cacheExists;
            // The lock covers only the lookup. Two threads that miss at the same time both build a
            // document, and the indexer assignment below lets the last one win without a
            // duplicate-key error.
            lock (_ruleDefinitionsCache)
            {
                cacheExists = _ruleDefinitionsCache.TryGetValue(cacheKey, out ruleDefinition);
            }

            if (!cacheExists)
            {
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();

                ruleDefinition = new XmlDocument();

                // UNDEFINED loads no resource, so an empty document is built and cached under that
                // key.
                switch (contextType)
                {
                    case ContextType.VIEW:
                        ruleDefinition.Load(assembly.GetManifestResourceStream("SourceCode.Forms.Utilities.Resources.ViewRules.xml"));
                        break;
                    case ContextType.CONTROL:
                        ruleDefinition.Load(assembly.GetManifestResourceStream("SourceCode.Forms.Utilities.Resources.ControlRules.xml"));
                        break;
                    case ContextType.FORM:
                        ruleDefinition.Load(assembly.GetManifestResourceStream("SourceCode.Forms.Utilities.Resources.FormRules.xml"));
                        break;
                }

                // Prune nodes with feature toggles that are not on the enabled feature list.
                if (!String.IsNullOrEmpty(subItemFilter))
                {
                    // Removes every element whose FeatureToggle matches an excluded feature,
                    // together with its subtree. Elements with no FeatureToggle never match and
                    // stay.
                    XmlNodeList allNodesWithoutFeatureToggleMsg = ruleDefinition.SelectNodes(".//*[" + subItemFilter + "]");
                    if (allNodesWithoutFeatureToggleMsg.Count > 0)
                    {
                        foreach (XmlElement unexposedSetting in allNodesWithoutFeatureToggleMsg)
                        {
                            unexposedSetting.ParentNode.RemoveChild(unexposedSetting);
                        }
                    }
                }

                foreach (XmlElement toTranslate in ruleDefinition.SelectNodes("//*[@ResourceName]"))
                {
                    // Setting elements get a Name attribute holding the localized string.
                    if (toTranslate.Name == "Setting")
                    {
                        StringBuilder sb = new StringBuilder();
                        String str = SourceCode.Forms.Utilities.Resources.Rules.ResourceManager.GetString(toTranslate.GetAttribute("ResourceName"));

                        XmlAttribute nameText = ruleDefinition.CreateAttribute("Name");
                        nameText.Value = str;

                        toTranslate.Attributes.Append(nameText);
                        toTranslate.RemoveAttribute("ResourceName");
                    }
                    else
                    {
                        StringBuilder sb = new StringBuilder();
                        object item = SourceCode.Forms.Utilities.Resources.Rules.ResourceManager.GetString(toTranslate.GetAttribute("ResourceName"));

                        // Other elements get the localized text as a leading CDATA child, and Part
                        // elements wrap it in brackets; for example, the text "Control" becomes
                        // "[Control]". The ResourceName attribute is removed in both branches.
                        if (toTranslate.Name == "Part")
                        {
                            sb.Append('[');
                            sb.Append(item);
                            sb.Append(']');
                        }
                        else
                        {
                            sb.Append(item);
                        }

                        toTranslate.InsertBefore(ruleDefinition.CreateCDataSection(sb.ToString()), toTranslate.FirstChild);
                        toTranslate.RemoveAttribute("ResourceName");
                    }
                }

                foreach (XmlElement toTranslateEnum in ruleDefinition.SelectNodes("//*[@EnumName]"))
                {
                    // Each element with EnumName gains a Value child holding the enum name and a
                    // Display child holding the text found under EnumResourceName.
                    XmlElement valueNode = ruleDefinition.CreateElement("Value");
                    XmlElement displayNode = ruleDefinition.CreateElement("Display");

                    valueNode.InnerText = toTranslateEnum.GetAttribute("EnumName");
                    displayNode.InnerText = SourceCode.Forms.Utilities.Resources.Rules.ResourceManager.GetString(toTranslateEnum.GetAttribute("EnumResourceName")).ToString();

                    toTranslateEnum.AppendChild(valueNode);
                    toTranslateEnum.AppendChild(displayNode);

                    toTranslateEnum.RemoveAttribute("EnumName");
                    toTranslateEnum.RemoveAttribute("ResourceName");
                }

                lock (_ruleDefinitionsCache)
                {
                    // Callers receive this cached instance itself, not a copy, so any change a
                    // caller makes to it is seen by later callers with the same key.
                    _ruleDefinitionsCache[cacheKey] = ruleDefinition;
                }
            }

            return ruleDefinition;
        }

        #endregion

    }

    #endregion

}
