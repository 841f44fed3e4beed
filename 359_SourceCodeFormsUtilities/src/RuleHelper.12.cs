/*
 * Converts rule events between the forms authoring model and a rule-definition XML format, in both
 * directions. The rule-definition template for each context type is read from embedded XML
 * resources, stripped of elements tied to feature toggles that are off, localised, and kept in a
 * cache keyed by context, UI culture and the disabled toggles. Authoring-to-XML analyses the view
 * or form first, then writes one Rule element per selected rule event. XML-to-authoring replaces
 * the event at its old position, reuses existing handlers, conditions and actions by Guid, and
 * re-analyses the form or view. Each transform first stores its template in the ruleDefinition
 * property, which later steps of the same call read.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Client;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities.Resources;
using SourceCode.Hosting.Client.BaseAPI;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.Forms.Utilities
{
  public partial class RuleHelper : IDisposable
  {
    /// <summary>
    /// Form and view objects keyed by Guid, filled by PushToFormAndViewCache so later
    /// deserialisation steps can look them up.
    /// </summary>
    private readonly Dictionary<Guid, IBaseNamedObject> _formAndViewCache = new Dictionary<Guid, IBaseNamedObject>();
    private readonly string _connectionString;
    /// <summary>
    /// Shared helper that sets sub-form state and merges child states into an edited rule's state.
    /// </summary>
    private readonly Helper _helper = new Helper();
    private readonly List<Guid> _eventBuildContextPerformed = new List<Guid>();

    private FormsClient _wsClient;
    private FormsManager _wsManager;
    private BaseAPIConnection _connection;
    private IRuleInfoProvider _infoProvider;
    private bool _closeConnection;
    /// <summary>
    /// Feature names switched on for this instance; the private constructor guarantees it is never
    /// null, which GetRuleDefinition relies on when it calls Contains.
    /// </summary>
    private HashSet<string> _enabledFeatures;

    /// <summary>
    /// Stores only the connection string; _connection stays null here, so a connection has to come
    /// from GetConnection later.
    /// </summary>
    public RuleHelper(string connectionString, HashSet<string> enabledFeatures = null)
      : this(enabledFeatures)
    {
      _connectionString = connectionString;
    }

    /// <summary>
    /// Chains through the connection-string constructor, then replaces the lazily created info
    /// provider with the one supplied.
    /// </summary>
    public RuleHelper(string connectionString, IRuleInfoProvider infoProvider, HashSet<string> enabledFeatures = null)
      : this(connectionString, enabledFeatures)
    {
      _infoProvider = infoProvider;
    }

    /// <summary>
    /// Takes an existing connection; Dispose closes it only if _closeConnection has been set to
    /// true.
    /// </summary>
    public RuleHelper(BaseAPIConnection connection, HashSet<string> enabledFeatures = null)
      : this(enabledFeatures)
    {
      _connection = connection;
    }

    public RuleHelper(BaseAPIConnection connection, IRuleInfoProvider infoProvider, HashSet<string> enabledFeatures = null)
      : this(connection, enabledFeatures)
    {
      _infoProvider = infoProvider;
    }

    /// <summary>
    /// Every public constructor chains here, so a null feature set becomes an empty set and every
    /// feature toggle counts as disabled.
    /// </summary>
    private RuleHelper(HashSet<string> enabledFeatures)
    {
      _enabledFeatures = enabledFeatures != null
        ? enabledFeatures
        : new HashSet<string>();
    }

    /// <summary>
    /// Closes only when both conditions hold, and clears the flag and reference so a second Dispose
    /// does nothing.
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

    /// <summary>
    /// Uppercases the input before Enum.TryParse, so "view" and "View" both give VIEW; null, blank
    /// or unrecognised text gives UNDEFINED rather than throwing.
    /// </summary>
    public static ContextType ParseContextType(string contextType)
    {
      ContextType result;
      if (!string.IsNullOrWhiteSpace(contextType) &&
          Enum.TryParse(contextType.ToUpperInvariant(), out result))
        return result;
      return ContextType.UNDEFINED;
    }

    /// <summary>
    /// Created on first read from GetConnection, so the first access may open or obtain a
    /// connection; a value assigned beforehand is used as is.
    /// </summary>
    public IRuleInfoProvider InfoProvider
    {
      get
      {
        if (_infoProvider == null)
          _infoProvider = new RuleInfoProvider(GetConnection());
        return _infoProvider;
      }
      set
      {
        _infoProvider = value;
      }
    }

    /// <summary>
    /// Set to the View or Form being transformed at the start of
    /// TransformAuthoringDefinitionToRuleDefinition.
    /// </summary>
    public IStateContainer Origin { get; set; }

    /// <summary>
    /// Rule-definition template for the context of the current transform, reassigned at the start
    /// of each transform call on this instance.
    /// </summary>
    private XmlDocument ruleDefinition { get; set; }

    public string GetHandlerFriendlyName(SourceCode.Forms.Authoring.Eventing.Handler handler)
    {
      return BuildContext(handler).HandlerFriendlyName;
    }

    /// <summary>
    /// The stored RuleFriendlyName is returned only when useExistingValue is exactly true and the
    /// property is non-empty; false, null, or an empty stored name all rebuild it through
    /// BuildContext.
    /// </summary>
    public string GetEventFriendlyName(Authoring.Eventing.Event ev, bool? useExistingValue = false)
    {
      string retVal = string.Empty;
      if (useExistingValue == true && !string.IsNullOrEmpty(ev.Properties["RuleFriendlyName"]))
      {
        retVal = ev.Properties["RuleFriendlyName"];
      }
      else
      {
        retVal = BuildContext(ev).RuleFriendlyName;
      }

      return retVal;
    }

    public string GetRuleFriendlyName(Authoring.Eventing.Event ev)
    {
      return BuildContext(ev).RuleFriendlyName;
    }

    public string GetActionFriendlyName(Action action)
    {
      return BuildContext(action).ActionFriendlyName;
    }

    public string GetEventLocation(Authoring.Eventing.Event ev)
    {
      return BuildContext(ev).Location;
    }

    public Context GetRuleContext(Authoring.Eventing.Event ev)
    {
      return BuildContext(ev);
    }

    /// <summary>
    /// Each expression rebuilds the context and overwrites retVal, so the result is the name from
    /// the last expression; a condition with no expressions returns an empty string.
    /// </summary>
    public string GetConditionFriendlyName(Condition condition)
    {
      string retVal = string.Empty;
      foreach (LogicalExpression filterItem in condition.Expressions)
      {
        retVal = BuildContext(filterItem, condition).ConditionFriendlyName;
      }

      return retVal;
    }

    /// <summary>
    /// Returns a Rules XML string for the selected rule events; unless transformAll is true, only
    /// the event whose Guid equals eventID is written. A context type other than VIEW, CONTROL or
    /// FORM writes nothing and returns the empty Rules element.
    /// </summary>
    public string TransformAuthoringDefinitionToRuleDefinition(string context, string xmlDefinition, string stateID, Guid eventID, bool transformAll = false)
    {
      ContextType contextType = RuleHelper.ParseContextType(context);
      // Loaded before any rule is built, because each handler transform is passed this template.
      ruleDefinition = GetRuleDefinition(contextType);

      XmlDocument retVal = new XmlDocument();
      retVal.PreserveWhitespace = true; // allows data to be preserved, such as whitespace at the end of a macro
      XmlNode rulesNode = retVal.CreateElement("Rules");
      retVal.AppendChild(rulesNode);

      switch (contextType)
      {
        case ContextType.VIEW:
        case ContextType.CONTROL:
          View view = new View(xmlDefinition);
          Origin = view;
          // Analysis runs before the events are read, so the events and handlers read below
          // reflect the analysed view.
          using (Design.Analyzer analyzer = ConnectionClass.GetAnalyzer(GetConnection(), _enabledFeatures))
          {
            analyzer.Analyze(view, true, null, null, true);
          }

          foreach (Authoring.Eventing.Event ev in view.Events)
          {
            if (ev.EventType == EventType.Rule)
            {
              if (transformAll || eventID.Equals(ev.Guid))
              {
                // Create attributes
                XmlNode rule = retVal.CreateElement("Rule");
                // Each Rule gets Name, FriendlyName, Description, an optional IsCustomName,
                // Events, Handlers and an optional SingleSpinner, appended in that order; the text
                // of the first three is filled later.
                XmlNode name = retVal.CreateElement("Name");
                XmlNode friendlyName = retVal.CreateElement("FriendlyName");
                XmlNode description = retVal.CreateElement("Description");
                XmlNode events = retVal.CreateElement("Events");
                XmlNode handlers = retVal.CreateElement("Handlers");
                XmlNode eventNode = retVal.CreateElement("Event");

                rule.Attributes.Append(retVal.CreateAttribute("ID"));
                rule.Attributes["ID"].Value = ev.Guid.ToString();
                eventNode.Attributes.Append(retVal.CreateAttribute("IsCurrentHandler"));
                // A reference event is written as IsCurrentHandler "False"; the reverse transform
                // turns this back into IsReference.
                eventNode.Attributes["IsCurrentHandler"].Value = (!ev.IsReference).ToString();
                eventNode.Attributes.Append(retVal.CreateAttribute("ID"));
                // The Event element's ID and DefinitionID are lowercased, while the Rule element's
                // ID uses the Guid's default ToString.
                eventNode.Attributes["ID"].Value = ev.Guid.ToString().ToLowerInvariant();
                eventNode.Attributes.Append(retVal.CreateAttribute("DefinitionID"));
                eventNode.Attributes["DefinitionID"].Value = ev.DefinitionGuid.ToString().ToLowerInvariant();

                if (!string.IsNullOrEmpty(ev.Properties["Comments"]))
                {
                  XmlNode comments = retVal.CreateElement("Comments");
                  comments.AppendChild(retVal.CreateTextNode(ev.Properties["Comments"]));
                  eventNode.AppendChild(comments);
                }

                rule.AppendChild(name);
                rule.AppendChild(friendlyName);
                rule.AppendChild(description);

                if (!string.IsNullOrEmpty(ev.Properties["IsCustomName"]))
                {
                  XmlNode isCustomName = eventNode.OwnerDocument.CreateElement("IsCustomName");
                  isCustomName.AppendChild(eventNode.OwnerDocument.CreateTextNode(ev.Properties["IsCustomName"]));
                  rule.AppendChild(isCustomName);
                }

                rule.AppendChild(events);
                events.AppendChild(eventNode);
                rule.AppendChild(handlers);
                rulesNode.AppendChild(rule);

                if (!string.IsNullOrEmpty(ev.Properties["SingleSpinner"]))
                {
                  XmlNode singleSpinner = eventNode.OwnerDocument.CreateElement("SingleSpinner");
                  singleSpinner.AppendChild(eventNode.OwnerDocument.CreateTextNode(ev.Properties["SingleSpinner"]));
                  rule.AppendChild(singleSpinner);
                }

                // BuildRuleEvent runs before the text nodes are filled because the FriendlyName
                // text comes from the Context it returns.
                RuleHelper.Context context1 = BuildRuleEvent(ev, eventNode);

                name.AppendChild(retVal.CreateTextNode(ev.Properties["RuleName"]));
                friendlyName.AppendChild(retVal.CreateTextNode(context1.RuleFriendlyName));
                description.AppendChild(retVal.CreateTextNode(ev.Properties["RuleDescription"]));

                // Handlers
                foreach (SourceCode.Forms.Authoring.Eventing.Handler eventHandler in ev.Handlers)
                {
                  // Handlers are written under this rule's Handlers element using the template
                  // loaded at the start of the call.
                  TransformAuthoringHandlerToRuleHandler(context, ruleDefinition, retVal, eventHandler, handlers);
                }
              }
            }
          }

          break;
        case ContextType.FORM:
          Form form = new Form(xmlDefinition);
          Origin = form;

          // remove any unexpected States
          for (int i = form.States.Count; i-- > 0;)
          {
            State state = form.States[i];
            if (!state.IsBase && (string.IsNullOrEmpty(stateID) || !state.Guid.Equals(new Guid(stateID))))
            {
              form.States.Remove(state);
            }
          }

          EventStubHelper esh = new EventStubHelper(false);
          // Event stubs are removed before the analyzer runs over the form.
          esh.DeStub(form);

          using (Design.Analyzer analyzer = ConnectionClass.GetAnalyzer(GetConnection(), _enabledFeatures))
          {
            analyzer.Analyze(form, true, null, null, true);
          }

          // With no stateID only the base state's events are written; with a stateID only the
          // state whose Guid matches it is written, so the base state is skipped unless it has
          // that Guid.
          foreach (State state in form.States)
          {
            if (!string.IsNullOrEmpty(stateID) || !state.IsBase)
            {
              if (string.IsNullOrEmpty(stateID) || !state.Guid.Equals(new Guid(stateID)))
              {
                continue;
              }
            }

            foreach (Authoring.Eventing.Event ev in state.Events)
            {
              if (ev.EventType == EventType.Rule)
              {
                if (transformAll || eventID.Equals(ev.Guid))
                {
                  // Create attributes
                  XmlNode rule = retVal.CreateElement("Rule");
                  XmlNode name = retVal.CreateElement("Name");
                  XmlNode friendlyName = retVal.CreateElement("FriendlyName");
                  XmlNode description = retVal.CreateElement("Description");
                  XmlNode events = retVal.CreateElement("Events");
                  XmlNode handlers = retVal.CreateElement("Handlers");
                  XmlNode eventNode = retVal.CreateElement("Event");

                  rule.Attributes.Append(retVal.CreateAttribute("ID"));
                  rule.Attributes["ID"].Value = ev.Guid.ToString();
                  eventNode.Attributes.Append(retVal.CreateAttribute("IsCurrentHandler"));
                  eventNode.Attributes["IsCurrentHandler"].Value = (!ev.IsReference).ToString();
                  eventNode.Attributes.Append(retVal.CreateAttribute("ID"));
                  eventNode.Attributes["ID"].Value = ev.Guid.ToString().ToLowerInvariant();
                  eventNode.Attributes.Append(retVal.CreateAttribute("DefinitionID"));
                  eventNode.Attributes["DefinitionID"].Value = ev.DefinitionGuid.ToString().ToLowerInvariant();

                  if (!string.IsNullOrEmpty(ev.Properties["Comments"]))
                  {
                    XmlNode comments = retVal.CreateElement("Comments");
                    comments.AppendChild(retVal.CreateTextNode(ev.Properties["Comments"]));
                    eventNode.AppendChild(comments);
                  }

                  rule.AppendChild(name);
                  rule.AppendChild(friendlyName);
                  rule.AppendChild(description);

                  if (!string.IsNullOrEmpty(ev.Properties["IsCustomName"]))
                  {
                    XmlNode isCustomName = eventNode.OwnerDocument.CreateElement("IsCustomName");
                    isCustomName.AppendChild(eventNode.OwnerDocument.CreateTextNode(ev.Properties["IsCustomName"]));
                    rule.AppendChild(isCustomName);
                  }

                  rule.AppendChild(events);
                  events.AppendChild(eventNode);
                  rule.AppendChild(handlers);
                  rulesNode.AppendChild(rule);

                  if (!state.IsBase)
                  {
                    // this is an override state, lets record the state ID so we know whether to merge at runtime
                    eventNode.Attributes.Append(retVal.CreateAttribute("StateID"));
                    // Written only for override states, so a base-state rule has no StateID
                    // attribute.
                    eventNode.Attributes["StateID"].Value = state.Guid.ToString();
                  }

                  RuleHelper.Context context1 = BuildRuleEvent(ev, eventNode);

                  name.AppendChild(retVal.CreateTextNode(ev.Properties["RuleName"]));
                  friendlyName.AppendChild(retVal.CreateTextNode(context1.RuleFriendlyName));
                  description.AppendChild(retVal.CreateTextNode(ev.Properties["RuleDescription"]));

                  // Handlers
                  foreach (SourceCode.Forms.Authoring.Eventing.Handler eventHandler in ev.Handlers)
                  {
                    TransformAuthoringHandlerToRuleHandler(context, ruleDefinition, retVal, eventHandler, handlers);
                  }
                }
              }
            }
          }

          break;
      }

      return retVal.InnerXml;
    }

    // This function will add, update, or remove an existing rule, handler, action, or condition from a collection of events from a rule definition XML doc
    public EventCollection TransformRuleDefinitionToAuthoringDefinition(string context, XmlDocument ruleInstance, EventCollection eventCollection, View currentView, Form currentForm, Guid ruleGuid)
    {
      // Like the forward transform, the template is loaded first and stored in ruleDefinition for
      // the steps below.
      ContextType contextType = RuleHelper.ParseContextType(context);
      ruleDefinition = GetRuleDefinition(contextType);

      // put the form and/or view object into a cache (in case it's needed -- e.g. when deserializing a control)
      PushToFormAndViewCache(currentForm);
      PushToFormAndViewCache(currentView);

      // The rule with this Guid must be present in ruleInstance; if it isn't, ruleNode is null and
      // the next line throws.
      XmlNode ruleNode = ruleInstance.SelectSingleNode(@"Rules/Rule[@ID='" + ruleGuid + @"']");

      Guid ruleInstanceID = ruleNode.Attributes["InstanceID"] != null ? new Guid(ruleNode.Attributes["InstanceID"].Value) : Guid.Empty;

      XmlNode listenerNode = ruleNode.SelectSingleNode("Events/Event");

      // Defaults to true, so a listener without the IsCurrentHandler attribute yields a
      // non-reference event.
      bool isCurrentHandler = true;
      if (listenerNode != null && listenerNode.Attributes["IsCurrentHandler"] != null)
      {
        isCurrentHandler = bool.Parse(listenerNode.Attributes["IsCurrentHandler"].Value);
      }

      // get the location of the existing event if it's already there and add the new/updated event at the same location
      int ruleIndex = eventCollection.Count == 0 ? 0 : eventCollection.Count; // default to one past the end
      Guid ruleDefinitionGuid = Guid.Empty;
      Authoring.Eventing.Event oldEvent = null;

      if (listenerNode != null && listenerNode.Attributes["DefinitionID"] != null)
        ruleDefinitionGuid = new Guid(listenerNode.Attributes["DefinitionID"].Value);
     

      // A fresh event with the same Guid replaces any existing one, and the old one is kept in
      // oldEvent so its details can be reused.
      Authoring.Eventing.Event retVal = new Authoring.Eventing.Event(ruleGuid);
      if (eventCollection.Contains(ruleGuid))
      {
        // Index taken before removal, so inserting at it puts the new event where the old one was,
        // e.g. the old event at index 2 of 5 is removed and the new one is inserted back at 2.
        ruleIndex = eventCollection.IndexOf(eventCollection[ruleGuid]);
        oldEvent = eventCollection[ruleGuid];
        eventCollection.Remove(ruleGuid);
      }

      eventCollection.Insert(ruleIndex, retVal);

      //modified after merge
      retVal.IsReference = !isCurrentHandler;

      // An empty or missing DefinitionID or InstanceID leaves the new event's own values as they
      // are.
      if (ruleDefinitionGuid != Guid.Empty)
      {
        retVal.DefinitionGuid = ruleDefinitionGuid;
      }

      if (ruleInstanceID != Guid.Empty)
      {
        retVal.InstanceGuid = ruleInstanceID;
      }

      // Builds the event's core from the rule XML, with access to the previous event when one
      // existed.
      retVal = CreateEventFromRuleXML(ruleNode, currentForm, currentView, retVal, oldEvent);

      // The Description element is required here; RuleName is copied only when an IsCustomName
      // element is present.
      retVal.Properties.Set("RuleDescription", ruleNode.SelectSingleNode("Description").InnerText);

      XmlNode isCustomNameNode = ruleNode.SelectSingleNode("IsCustomName");

      if (isCustomNameNode != null)
      {
        retVal.Properties.Set("IsCustomName", isCustomNameNode.InnerText);
        retVal.Properties.Set("RuleName", ruleNode.SelectSingleNode("Name").InnerText);
      }

      if (oldEvent != null)
      {
        // A reference event keeps the old event's inherited status, but a change in enabled state
        // marks it as no longer inherited.
        if (retVal.IsReference && oldEvent.IsInherited)
          retVal.IsInherited = true;

        if (oldEvent.IsEnabled.Equals(retVal.IsEnabled) == false && retVal.IsReference)
          retVal.IsInherited = false;

        //modified after merge
        if (retVal.IsReference)
          retVal.InstanceGuid = oldEvent.InstanceGuid;
      }


      // Lookups of the previous event's handlers, conditions and actions by Guid; they stay empty
      // for a new rule.
      Dictionary<Guid, Action> existingActionCollection = new Dictionary<Guid, Action>();
      Dictionary<Guid, Condition> existingConditionsCollection = new Dictionary<Guid, Condition>();
      Dictionary<Guid, Authoring.Eventing.Handler> existingHandlersCollection = new Dictionary<Guid, Authoring.Eventing.Handler>();

      if (oldEvent != null)
      {
        // need to retain rule or action details that aren't going to be overwritten later
        // to do this, we are going to fill dictionaries containing all handlers, conditions, and actions from the existing definition
        // These can then be supplied to AddHandlerAction etc so that the available existing items are used
        AddItemsToCollections(oldEvent, existingActionCollection, existingHandlersCollection, existingConditionsCollection);
      }

      // Each handler element becomes a handler on the event, followed by its conditions and then
      // its actions, all able to reuse items from the lookups above.
      foreach (XmlNode ruleListenerNode in ruleNode.SelectNodes("Handlers/Handler"))
      {
        SourceCode.Forms.Authoring.Eventing.Handler hand = CreateHandlerFromRuleXML(ruleListenerNode, existingHandlersCollection, context);
        retVal.Handlers.Add(hand);

        XmlNodeList ruleConditions = ruleListenerNode.SelectNodes("Conditions/Condition");
        CreateConditionsFromRuleXML(ruleNode, retVal, context, currentForm, hand, ruleConditions, existingConditionsCollection, existingHandlersCollection);

        XmlNodeList ruleActions = ruleListenerNode.SelectNodes("Actions/Action");
        CreateActionsFromRuleXML(ruleNode, retVal, context, currentView, currentForm, hand, ruleActions, existingActionCollection, existingConditionsCollection, existingHandlersCollection);
      }

      // Setting false first marks the object changed, so the recomputed value is applied even when
      // it ends up the same.
      retVal.IsExtended = false; // force dirty object
      retVal.IsExtended = Helper.IsExtended(retVal); // force evaluation if extended

      // Form rules refresh sub-form state on the event's state and merge into it each child state
      // whose ParentGuid equals that state's Guid; view rules use the view's first state instead.
      if (retVal.Form != null)
      {
        _helper.SetSubFormState(retVal.State);
        foreach (State subState in retVal.Form.States)
        {
          if (subState.ParentGuid == retVal.State.Guid)
            _helper.MergeState(retVal.State, subState, Guid.Empty, Guid.Empty, true, false);
        }
      }
      else
      {
        _helper.SetSubFormState(retVal.View.States[0]);
      }


      // Validation groups no longer used by any state are removed before the analyzer runs; when
      // currentForm is null, currentView must be supplied.
      using (Design.Analyzer analyzer = ConnectionClass.GetAnalyzer(GetConnection(), _enabledFeatures))
      {
        if (currentForm != null)
        {
          RemoveUnusedValidationGroups(currentForm.States, currentForm.ValidationGroups);
          analyzer.Analyze(currentForm, true, null, null, true);
        }
        else
        {
          RemoveUnusedValidationGroups(currentView.States, currentView.ValidationGroups);
          analyzer.Analyze(currentView, true, null, null, true);
        }
      }

      return eventCollection;
    }
    /// <summary>
    /// Builds the nested handlers of a Handler-type action from the Handlers/Handler elements under
    /// ruleListenerNode, adding each to handlerAction and then filling its conditions and actions
    /// against the same event and lookups.
    /// </summary>
    private void AddHandlerAction(XmlNode ruleNode, Authoring.Eventing.Event ev, string context, View currentView, Form currentForm, XmlNode ruleListenerNode, Action handlerAction, Dictionary<Guid, Action> existingHandlerActionCollection, Dictionary<Guid, Condition> existingHandlerConditionsCollection, Dictionary<Guid, Authoring.Eventing.Handler> existingHandlersCollection)
    {
      XmlNodeList ruleListenerNodeHandlers = ruleListenerNode.SelectNodes("Handlers/Handler");
      Authoring.Eventing.Handler hand = null;
      foreach (XmlNode ruleListenerNodeHandler in ruleListenerNodeHandlers)
      {
        hand = CreateHandlerFromRuleXML(ruleListenerNodeHandler, existingHandlersCollection, context);
        handlerAction.Handlers.Add(hand);

        XmlNodeList ruleConditions = ruleListenerNodeHandler.SelectNodes("Conditions/Condition");
        CreateConditionsFromRuleXML(ruleNode, ev, context, currentForm, hand, ruleConditions, existingHandlerConditionsCollection, existingHandlersCollection);

        XmlNodeList ruleActions = ruleListenerNodeHandler.SelectNodes("Actions/Action");
        CreateActionsFromRuleXML(ruleNode, ev, context, currentView, currentForm, hand, ruleActions, existingHandlerActionCollection, existingHandlerConditionsCollection, existingHandlersCollection);
      }
    }

    /// <summary>
    /// Fills the three lookups from every handler of the event, including handlers nested inside
    /// Handler-type actions.
    /// </summary>
    private void AddItemsToCollections(SourceCode.Forms.Authoring.Eventing.Event @event, Dictionary<Guid, Action> actions, Dictionary<Guid, SourceCode.Forms.Authoring.Eventing.Handler> handlers, Dictionary<Guid, Condition> conditions)
    {
      foreach (SourceCode.Forms.Authoring.Eventing.Handler handler in @event.Handlers)
      {
        AddHandlerToCollection(handler, actions, handlers, conditions);
      }
    }

    /// <summary>
    /// Recurses through Handler-type actions, so nested handlers, conditions and actions land in
    /// the same flat lookups; Dictionary.Add throws if one Guid occurs twice.
    /// </summary>
    private void AddHandlerToCollection(SourceCode.Forms.Authoring.Eventing.Handler handler, Dictionary<Guid, Action> actions, Dictionary<Guid, SourceCode.Forms.Authoring.Eventing.Handler> handlers, Dictionary<Guid, Condition> conditions)
    {
      handlers.Add(handler.Guid, handler);
      foreach (Condition cond in handler.Conditions)
      {
        conditions.Add(cond.Guid, cond);
      }

      foreach (Action action in handler.Actions)
      {
        actions.Add(action.Guid, action);
        if (action.ActionType == ActionType.Handler)
        {
          foreach (SourceCode.Forms.Authoring.Eventing.Handler actionHandler in action.Handlers)
          {
            AddHandlerToCollection(actionHandler, actions, handlers, conditions);
          }
        }
      }
    }

    /// <summary>
    /// Returns the cached template when one exists; otherwise it loads the resource for the context
    /// type, strips toggle-gated elements, localises, and caches it. UNDEFINED loads nothing and
    /// caches an empty document.
    /// </summary>
    public XmlDocument GetRuleDefinition(ContextType contextType)
    {
      // load the embedded resource XML
      var cacheKey = $"{contextType}_{Thread.CurrentThread.CurrentUICulture.LCID}";

      // Only SSREEnabled is checked; when it is not in _enabledFeatures it is added to the list of
      // toggles whose elements get stripped.
      var featureToggleCondition = string.Empty;
      var list = new List<string>();
      if (!_enabledFeatures.Contains("SSREEnabled")) list.Add("SSREEnabled");
      var xPathTemplate = "(@FeatureToggle={0})";
      foreach (var featureToggle in list)
      {
        if (!string.IsNullOrEmpty(featureToggleCondition))
        {
          featureToggleCondition += " or ";
        }

        // Builds one "(@FeatureToggle=...)" clause per disabled toggle, joined with " or ", and
        // adds the uppercased name to the key; for VIEW under LCID 1033 with SSREEnabled off the
        // key is "VIEW_1033_SSREENABLED", and with it on "VIEW_1033".
        featureToggleCondition += string.Format(xPathTemplate, XmlHelper.XPathParameterEncode(featureToggle));
        cacheKey = $"{cacheKey}_{featureToggle.ToUpperInvariant()}";
      }

      bool foundDefinition;
      XmlDocument retVal;

      // The cache is read and written under the lock, but the document is built outside it, so two
      // threads missing together may both build it and the last store wins.
      lock (_ruleDefinitionsCache)
      {
        foundDefinition = _ruleDefinitionsCache.TryGetValue(cacheKey, out retVal);
      }

      if (!foundDefinition)
      {
        Assembly assembly = Assembly.GetExecutingAssembly();

        retVal = new XmlDocument();
        switch (contextType)
        {
          case ContextType.VIEW:
            retVal.Load(assembly.GetManifestResourceStream("SourceCode.Forms.Utilities.Resources.ViewRules.xml"));
            break;
          case ContextType.CONTROL:
            retVal.Load(assembly.GetManifestResourceStream("SourceCode.Forms.Utilities.Resources.ControlRules.xml"));
            break;
          case ContextType.FORM:
            retVal.Load(assembly.GetManifestResourceStream("SourceCode.Forms.Utilities.Resources.FormRules.xml"));
            break;
        }

        if (!string.IsNullOrEmpty(featureToggleCondition))
        {
          // Removes every element whose FeatureToggle attribute names a disabled toggle, together
          // with its subtree.
          var nodesToStrip = retVal.SelectNodes(".//*[" + featureToggleCondition + "]");
          if (nodesToStrip.Count > 0)
          {
            foreach (XmlElement featureToggleNode in nodesToStrip)
            {
              featureToggleNode.ParentNode.RemoveChild(featureToggleNode);
            }
          }
        }

        // Elements with a ResourceName get localised text from the Rules resources for the current
        // UI culture, which is why the culture is part of the cache key.
        XmlNodeList localisedElements = retVal.SelectNodes("//*[@ResourceName]");
        foreach (XmlElement element in localisedElements)
        {
          if (element.Name == "Setting")
          {
            // Setting elements take the localised text as a new Name attribute rather than as
            // content.
            var replacestring = Rules.ResourceManager.GetString(element.GetAttribute("ResourceName"));
            var newAttr = retVal.CreateAttribute("Name");
            newAttr.Value = replacestring;
            element.Attributes.Append(newAttr);

            element.RemoveAttribute("ResourceName");
          }
          else
          {
            var newStr = new StringBuilder();
            var replacestring = Rules.ResourceManager.GetString(element.GetAttribute("ResourceName"));
            // Part text is wrapped in square brackets, e.g. a resource value Name becomes
            // "[Name]"; other elements take the text unchanged.
            if (element.Name == "Part")
            {
              newStr.Append('[');
              newStr.Append(replacestring);
              newStr.Append(']');
            }
            else
            {
              newStr.Append(replacestring);
            }

            // Inserted as a CDATA section before any existing content, so the localised text comes
            // first in the element.
            element.InsertBefore(retVal.CreateCDataSection(newStr.ToString()), element.FirstChild);
            element.RemoveAttribute("ResourceName");
          }
        }

        //Remove translatable enums. We can't have a resource in translation, because those need to be CS Names, not readable names.
        XmlNodeList localisedEnums = retVal.SelectNodes("//*[@EnumName]");
        foreach (XmlElement element in localisedEnums)
        {
          // The EnumName attribute's value goes into a Value child unchanged, while the text
          // looked up by EnumResourceName goes into a Display child.
          XmlElement v = retVal.CreateElement("Value");
          XmlElement se = retVal.CreateElement("Display");

          v.InnerText = element.GetAttribute("EnumName");
          se.InnerText = Rules.ResourceManager.GetString(element.GetAttribute("EnumResourceName")).ToString();

          element.AppendChild(v);
          element.AppendChild(se);

          element.RemoveAttribute("EnumName");
          element.RemoveAttribute("ResourceName");

        }

        lock (_ruleDefinitionsCache)
        {
          // Stored under the key built above, so later calls with the same context, culture and
          // disabled toggles return this same document object.
          _ruleDefinitionsCache[cacheKey] = retVal;
        }
      }

      return retVal;
    }
  }
}
