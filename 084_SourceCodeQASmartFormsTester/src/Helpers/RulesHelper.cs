/*
 * Builds a JSON report of the rules behind a set of form and view events, plus the events those
 * rules fire in turn. GetRules parses the requested events and the frame list and resolves each
 * request to an authoring Event through the GetEvent overloads. It turns each event into a level-1
 * RuleObject; GetTriggeredEvents then walks every action of those events, maps each action to the
 * events it raises and adds those at level 2. Form and view definitions are loaded on demand
 * through GetContextInfo and cached in forms. Most lookups read the frames array, so GetRules must
 * set it before any other method runs.
 */
using SourceCode.Framework;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Client;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.QA.SmartFormsTester.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using cm = SourceCode.Forms.Controls.Web.Utilities.ConnectionClass;

using Action = SourceCode.Forms.Authoring.Eventing.Action;
using Control = SourceCode.Forms.Client.Control;
using Form = SourceCode.Forms.Client.Form;
using ViewInstance = SourceCode.Forms.Client.ViewInstance;

namespace SourceCode.QA.SmartFormsTester.Helpers
{
    /// <summary>
    /// Holds state across calls: frames comes from the latest GetRules call, and forms caches
    /// loaded definitions for the lifetime of the instance, so a reused instance keeps serving
    /// cached definitions.
    /// </summary>
    public class RulesHelper
    {
        /// <summary>
        /// Frames from the request. Index 0 is treated as the top-level context by IsSubform and
        /// GetEventObject, and the last entry is used as the source of the Closed event. Lookups by
        /// name or definition search each frame, using a form frame's named State or, when that is
        /// empty, its default state.
        /// </summary>
        private Frame[] frames;
        /// <summary>
        /// Contexts keyed by their Guid; GetContextInfo fills this on first use and no code here
        /// removes entries.
        /// </summary>
        private List<ContextInfo> forms = new List<ContextInfo>();

        /// <summary>
        /// Used only to read the embedded EventLookup.xml text in LookupControlEventTrigger.
        /// </summary>
        Helper helper = new Helper();

        public RulesHelper()
        {
        }


        /// <summary>
        /// Returns the cached context for guid, or loads it by trying guid first as a form
        /// definition and, when the manager returns null, as a view definition. A view context
        /// fills ViewParameters and leaves States, ViewInstances and FormParameters unset; a form
        /// context does the opposite, which GetParameterGuid relies on when it picks where to look.
        /// </summary>
        private ContextInfo GetContextInfo(Guid guid)
        {
            ContextInfo context = forms.FirstOrDefault(fr => fr.Guid == guid);

            if (context != null)
                return context;

            // A null form definition is the only signal used to decide that guid names a view.
            string value = cm.GetFormsManager().GetFormDefinition(guid);
            context = new ContextInfo();

            if (value == null)
            {
                value = cm.GetFormsManager().GetViewDefinition(guid);
                var view = new SourceCode.Forms.Authoring.View(value);
                context.Controls = view.Controls;
                context.Events = view.Events;
                context.Guid = guid;
                context.Type = ContextType.View;
                context.Name = view.DisplayName;
                context.DefaultState = view.DefaultState;
                context.ViewParameters = view.Parameters;
            }
            else
            {
                var form = new SourceCode.Forms.Authoring.Form(value);
                context.Controls = form.Controls;
                context.Events = form.Events;
                context.Guid = guid;
                context.Type = ContextType.Form;
                // View instances are read from the client form object, the same source
                // GetGuidFromViewInstance and GetInstanceName use to resolve instances.
                context.ViewInstances = cm.GetFormsClient().GetForm(guid).ViewInstances;
                // A form without a DefaultState falls back to BaseState, so lookups that read
                // DefaultState still get a state when none is marked default.
                context.DefaultState = form.DefaultState == null ? form.BaseState : form.DefaultState;
                context.States = form.States;
                context.Name = form.DisplayName;
                context.FormParameters = form.Parameters;
            }

            if (!forms.Contains(context))
                forms.Add(context);

            return context;
        }

        /// <summary>
        /// Entry point: objects is a JSON array of EventObject and frameArray a JSON array of
        /// Frame. Each requested event is resolved in the context named by its Guid; requests that
        /// resolve to nothing are dropped and repeated events are kept once. Level-1 rules describe
        /// the requested events and level-2 rules the events their actions trigger. A level-2 rule
        /// is added only when no rule with the same DefinitionID is listed yet. The list is
        /// returned serialized as JSON.
        /// </summary>
        public string GetRules(string objects, string frameArray)
        {
            var eventobjects = (EventObject[])Helper.GetObjectFromJSON(objects, typeof(EventObject[]));
            // frames must be assigned before the loop, since the frame-scanning GetEvent overloads
            // reached from it read this array.
            frames = (Frame[])Helper.GetObjectFromJSON(frameArray, typeof(Frame[]));
            List<Event> events = new List<Event>();
            foreach (var evt in eventobjects)
            {
                var frame = GetContextInfo(evt.Guid);
                // An empty event name and a Guid.Empty source make the view lookup match on
                // definition guid, instance and subform only.
                var @event = GetEvent(frame.Guid, evt, "", new Guid());
                if (@event != null && !events.Contains(@event))
                    events.Add(@event);
            }

            var ruleObjects = new List<RuleObject>();
            ruleObjects = GetRuleObjects(events, 1);
            var ruleObject = GetTriggeredEvents(ruleObjects, events);
            // Example: if requested event A has an action that fires event B and another that
            // re-fires A, the level-2 rule for A is skipped because its DefinitionID is already
            // listed, while B is appended with Level 2.
            foreach (var rule in ruleObject)
                if (ruleObjects.Count(r => r.DefinitionID == rule.DefinitionID) <= 0)
                    ruleObjects.Add(rule);
            return Helper.GetJSONString(ruleObjects);
        }

        /// <summary>
        /// Converts each event to a rule at the given level. An event is classed as a form event
        /// when it has no View, and is marked as sub-form content when its parent context differs
        /// from the first frame.
        /// </summary>
        private List<RuleObject> GetRuleObjects(List<Event> events, int level)
        {
            List<RuleObject> rules = new List<RuleObject>();
            int count = 0;
            foreach (var @event in events)
            {
                rules.Add(GetRuleObject(@event, @event.View == null ? ContextType.Form : ContextType.View, IsSubform(GetEventParentGuid(@event)), level));
                count++;
            }

            return rules;
        }

        /// <summary>
        /// True for any context other than the first frame's; frames must be non-empty and
        /// frames[0].Guid must hold a guid string, or indexing or Guid.Parse throws.
        /// </summary>
        private bool IsSubform(Guid guid)
        {
            return !(guid == Guid.Parse(frames[0].Guid));
        }

        /// <summary>
        /// Finds the guid of the form or view that owns the event. Events on a view instance
        /// resolve to that instance's view, looked up on the event's form, or on the sub form when
        /// SubFormGuid is set. Sub-form events without an instance resolve to the opened sub form
        /// or view. All others return their own View guid, or the Form guid when View is null.
        /// </summary>
        private Guid GetEventParentGuid(Event @event)
        {
            if (@event.InstanceGuid != Guid.Empty && @event.SubFormGuid == Guid.Empty)
            {
                return GetGuidFromViewInstance(@event.InstanceGuid, @event.Form.Guid);
            }
            else if (@event.InstanceGuid != Guid.Empty && @event.SubFormGuid != Guid.Empty)
            {
                return GetGuidFromViewInstance(@event.InstanceGuid, @event);
            }
            else if (@event.SubFormGuid != Guid.Empty)
            {
                return GetSubformGuid(@event);
            }
            return @event.View == null ? @event.Form.Guid : @event.View.Guid;
        }

        /// <summary>
        /// Resolves a view instance that lives on a sub form: the sub form is first found from the
        /// action that opens it, then the instance is looked up there. Throws when the form or the
        /// instance cannot be found.
        /// </summary>
        private Guid GetGuidFromViewInstance(Guid guid, SourceCode.Forms.Authoring.Eventing.Event @event)
        {
            Guid formGuid = GetSubformGuid(@event);

            Form form = cm.GetFormsClient().GetForm(formGuid);

            if (form == null || form.ViewInstances.Count == 0 || form.ViewInstances[guid] == null)
            {
                throw new Exception("View instance could not be found");
            }

            return form.ViewInstances[guid].View.Guid;
        }

        /// <summary>
        /// Scans the rules of the context that owns the event for OpenSubForm or OpenSubFormInline
        /// actions whose SubFormGuid equals the event's. It returns that action's FormGuid, or its
        /// ViewGuid when FormGuid is empty. A view context searches all its events, a form context
        /// only its default state's events. When several actions match the last one wins, and when
        /// none does Guid.Empty is returned.
        /// </summary>
        private Guid GetSubformGuid(Event @event)
        {
            Guid subformGuid = Guid.Empty;

            var frame = GetContextInfo(@event.View != null ? @event.View.Guid : @event.Form.Guid);

            ContextType type = frame.Type;
            switch (type)
            {
                case ContextType.View:
                    foreach (Event evt in frame.Events)
                        foreach (Handler handler in evt.Handlers)
                            foreach (Action action in handler.Actions)
                            {
                                if (action.ActionType == ActionType.OpenSubForm || action.ActionType == ActionType.OpenSubFormInline)
                                {
                                    if (action.SubFormGuid == @event.SubFormGuid)
                                    {
                                        subformGuid = action.FormGuid != Guid.Empty ? action.FormGuid : action.ViewGuid;
                                    }
                                }
                            }
                    break;
                case ContextType.Form:
                    foreach (Event evt in frame.DefaultState.Events)
                        foreach (Handler handler in evt.Handlers)
                            foreach (Action action in handler.Actions)
                            {
                                if (action.ActionType == ActionType.OpenSubForm || action.ActionType == ActionType.OpenSubFormInline)
                                {
                                    if (action.SubFormGuid == @event.SubFormGuid)
                                    {
                                        subformGuid = action.FormGuid != Guid.Empty ? action.FormGuid : action.ViewGuid;
                                    }
                                }
                            }
                    break;
            }

            return subformGuid;
        }

        /// <summary>
        /// Resolves the context an action targets: the view behind its view instance on
        /// action.FormGuid, else ViewGuid, else FormGuid, which may itself be Guid.Empty.
        /// </summary>
        private Guid GetEventParentGuid(Action action)
        {
            if (action.InstanceGuid != Guid.Empty)
            {
                return GetGuidFromViewInstance(action.InstanceGuid, action.FormGuid);
            }
            else if (action.ViewGuid != Guid.Empty)
            {
                return action.ViewGuid;
            }
            return action.FormGuid;
        }

        /// <summary>
        /// A mapping aimed at a view instance resolves through that instance on the action's form;
        /// otherwise the action's own target applies.
        /// </summary>
        private Guid GetEventParentGuid(Mapping mapping)
        {
            if (mapping.TargetInstanceGuid != Guid.Empty)
            {
                return GetGuidFromViewInstance(mapping.TargetInstanceGuid, mapping.Action.FormGuid);
            }
            return GetEventParentGuid(mapping.Action);
        }

        /// <summary>
        /// Loads the client form and returns the view guid of the given instance, throwing when the
        /// form is missing or has no such instance.
        /// </summary>
        private Guid GetGuidFromViewInstance(Guid guid, Guid formGuid)
        {
            Form form = cm.GetFormsClient().GetForm(formGuid);

            if (form == null || form.ViewInstances.Count == 0 || form.ViewInstances[guid] == null)
            {
                throw new Exception("View instance could not be found");
            }

            return form.ViewInstances[guid].View.Guid;
        }

        /// <summary>
        /// Returns the name of the area item that holds the view instance on the client form, as
        /// used in location names.
        /// </summary>
        private string GetInstanceName(Guid instanceID, Guid formGuid)
        {

            return cm.GetFormsClient().GetForm(formGuid).ViewInstances[instanceID].AreaItem.Name;
        }

        /// <summary>
        /// Collects, for every action of every given event, the events that action fires, drops
        /// null results and turns the rest into level-2 rules. Only one step is followed: the
        /// actions of the triggered events are not scanned in turn.
        /// </summary>
        private List<RuleObject> GetTriggeredEvents(List<RuleObject> rules, List<Event> events)
        {
            List<RuleObject> ruleObjects = new List<RuleObject>();

            List<Event> newEvents = new List<Event>();

            foreach (var @event in events)
            {
                foreach (var action in GetActionsForEvent(@event)) //Loop through each action in the parent event.
                {
                    var evts = GetTriggeredEventsFromAction(action, @event);
                    foreach (var evt in evts)
                    {
                        if (evt != null)
                            newEvents.Add(evt);
                    }
                }
            }
            return GetRuleObjects(newEvents, 2);
        }

        /// <summary>
        /// Maps one action to the events it can raise, chosen by its type. Entries may be null when
        /// a lookup finds nothing; GetTriggeredEvents filters those out. Types without a case, and
        /// the listed cases that only break, yield an empty list.
        /// </summary>
        private List<Event> GetTriggeredEventsFromAction(Action action, Event @event)
        {
            var evts = new List<Event>();
            switch (action.ActionType)
            {
                case ActionType.Close:
                    evts = GetTriggeredEventsForClose(action, @event);
                    break;
                case ActionType.ExecuteEvent:
                    {
                        // An EventID that is set and not Guid.Empty names the event directly, so
                        // it is found by definition guid in the parent context; otherwise the
                        // events are derived from the executed method and its result mappings.
                        if (!string.IsNullOrEmpty(action.Properties["EventID"]) && action.Properties["EventID"] != Guid.Empty.ToString())
                        {
                            evts.Add(GetEvent(GetEventParentGuid(@event), Guid.Parse(action.Properties["EventID"]), action.InstanceGuid));
                        }
                        else
                        {
                            evts = GetTriggeredEventsForExecute(action, @event);
                        }
                        break;
                    }
                case ActionType.ExecuteWorkFlow:
                    evts = GetTriggeredEventsForExecuteWorkflow(action, @event);
                    break;
                case ActionType.PerformAction:
                    {
                        // Defaults to the context that owns the triggering event; a FormID
                        // property replaces it and adds that form's Init and PostInit events. When
                        // FormID is absent, evts stays the empty list created above, so only the
                        // panel's OnFocus event can be added.
                        Guid id = GetEventParentGuid(@event);

                        if (!string.IsNullOrEmpty(action.Properties["FormID"]) && action.Properties["FormID"] != Guid.Empty.ToString())
                        {
                            id = Guid.Parse(action.Properties["FormID"]);
                            evts = GetInitializeEvents(id);
                        }
                        if (!string.IsNullOrEmpty(action.Properties["PanelID"]) && action.Properties["PanelID"] != Guid.Empty.ToString())
                        {
                            // The OnFocus event is searched with the panel guid as its source and
                            // the action's view instance.
                            evts.Add(GetEvent(id, "OnFocus", Guid.Parse(action.Properties["PanelID"]), action.InstanceGuid));
                        }
                        break;
                    }
                case ActionType.OpenForm:
                case ActionType.OpenSubForm:
                case ActionType.OpenSubFormInline:
                    {
                        Guid id;
                        // A Url target has no definition to search, so no events are looked up and
                        // an empty list is returned.
                        if (!string.IsNullOrEmpty(action.Properties["Url"]))
                        {
                            return evts;
                        }
                        else
                        {
                            id = GetEventParentGuid(action);
                        }

                        // The target context comes from the action's view instance, view or form,
                        // and a FormID property overrides it.
                        if (!string.IsNullOrEmpty(action.Properties["FormID"]) && action.Properties["FormID"] != Guid.Empty.ToString())
                        {
                            id = Guid.Parse(action.Properties["FormID"]);
                        }

                        // Opening a form or view raises its Init and PostInit events; when ViewID
                        // and Method are both set, the event named by Method with that view as its
                        // source is added too.
                        evts = GetInitializeEvents(id);
   
                        if (!string.IsNullOrEmpty(action.Properties["ViewID"]) && action.Properties["ViewID"] != Guid.Empty.ToString() && !string.IsNullOrEmpty(action.Properties["Method"]))
                        {
                            evts.Add(GetEvent(id, action.Properties["Method"], Guid.Parse(action.Properties["ViewID"]), action.InstanceGuid));
                        }
                        break;
                    }
                case ActionType.Transfer:
                    evts = GetTriggeredEventsForTransfer(action, @event);
                    break;
                case ActionType._BreakOperation:
                    break;
                case ActionType._CallWebService:
                    break;
                case ActionType._CallWebServiceByProxy:
                    break;
                case ActionType._ExecuteCore:
                    break;
                case ActionType._ExecuteLOB:
                    break;
                case ActionType._ExecuteNano:
                    break;
                case ActionType._ExecutePack:
                    break;
                case ActionType.PerformForEach:
                    break;
                case ActionType._LoopConditionBegin:
                    break;
                case ActionType._LoopConditionEnd:
                    break;
                case ActionType._LoopCountBegin:
                    break;
                case ActionType._LoopCountEnd:
                    break;
                case ActionType._LoopForEachBegin:
                    break;
                case ActionType._LoopForEachEnd:
                    break;
                case ActionType._Parallel:
                    break;
            }

            return evts;
        }

        /// <summary>
        /// Finds an event by definition guid in the context parentGuid. A view searches all its
        /// events; a form searches its default state when instanceID is Guid.Empty, and otherwise
        /// the events of the view behind that view instance. Returns null when nothing matches.
        /// </summary>
        private Event GetEvent(Guid parentGuid, Guid eventID, Guid instanceID)
        {
            var frame = GetContextInfo(parentGuid);
            ContextType type = frame.Type;
            switch (type)
            {
                case ContextType.View:
                    foreach (Event @event in frame.Events)
                        if (@event.DefinitionGuid == eventID)
                            return @event;
                    break;
                case ContextType.Form:
                    {
                        if (instanceID == Guid.Empty)
                        {
                            foreach (Event @event in frame.DefaultState.Events)
                                if (@event.DefinitionGuid == eventID)
                                    return @event;
                        }
                        else
                        {
                            Guid guid = GetGuidFromViewInstance(instanceID, parentGuid);
                            foreach (Event evt in GetContextInfo(guid).Events)
                                if (evt.DefinitionGuid == eventID)
                                    return evt;
                        }
                        break;
                    }
            }

            return null;
        }

        /// <summary>
        /// Returns the non-inherited element events named Init or PostInit; for a form these come
        /// from ContextInfo.Events, which holds the form definition's events.
        /// </summary>
        private List<Event> GetInitializeEvents(Guid guid)
        {
            List<Event> events = new List<Event>();
            foreach (Event @event in GetContextInfo(guid).Events)
            {
                if (@event.EventType == EventType.Element && (@event.Name == "Init" || @event.Name == "PostInit"))
                    if (!@event.IsInherited) { events.Add(@event); }
            }
            return events;
        }

        /// <summary>
        /// Looks up the WorkflowActioned event of the parent context; Guid.Empty as the source lets
        /// an event from any source match.
        /// </summary>
        private List<Event> GetTriggeredEventsForExecuteWorkflow(Action action, Event @event)
        {
            List<Event> events = new List<Event>();
            events.Add(GetEvent(GetEventParentGuid(@event), "WorkflowActioned", Guid.Empty, action.InstanceGuid));
            return events;
        }

        /// <summary>
        /// The Closed event is looked up with the last frame's guid as its source.
        /// </summary>
        private List<Event> GetTriggeredEventsForClose(Action action, Event @event)
        {
            List<Event> events = new List<Event>();
            events.Add(GetEvent(GetEventParentGuid(@event), "Closed", Guid.Parse(frames[frames.Length - 1].Guid), action.InstanceGuid));
            return events;
        }

        /// <summary>
        /// Builds the events raised by executing a method. For business-rule sources without a
        /// control, the target guid comes from ViewID, then FormID, then ObjectID, and the event
        /// named after the method is looked up with that guid as its source. Mapped results then
        /// add control or parameter change events. Other sources read ViewID or FormID only, so one
        /// of them must hold a guid string or Guid.Parse throws.
        /// </summary>
        private List<Event> GetTriggeredEventsForExecute(Action action, Event @event)
        {
            List<Event> events = new List<Event>();
            if (@event.SourceType == EventSourceType.BusinessRule)
            {
                if (action.ControlGuid == Guid.Empty)
                {
                    // Example: ViewID empty and FormID set gives the FormID guid; both empty falls
                    // through to ObjectID.
                    Guid Id = Guid.Parse(!(string.IsNullOrEmpty(action.Properties["ViewID"])) ? action.Properties["ViewID"] :
                        !(string.IsNullOrEmpty(action.Properties["FormID"])) ? action.Properties["FormID"] : action.Properties["ObjectID"]);

                    events.Add(GetEvent(Id, action.Method, action.InstanceGuid));
                }


                foreach (Mapping mapping in action.Results)
                    foreach (var evt in GetTriggeredEventsFromMapping(mapping, @event))
                        events.Add(evt);
            }
            else
            {
                events.Add(GetEvent(Guid.Parse(!(string.IsNullOrEmpty(action.Properties["ViewID"])) ? action.Properties["ViewID"] :
                    action.Properties["FormID"]), action.Method, action.InstanceGuid));

                foreach (Mapping mapping in action.Results)
                    foreach (var evt in GetTriggeredEventsFromMapping(mapping, @event))
                        events.Add(evt);
            }

            return events;
        }

        /// <summary>
        /// A transfer raises whatever events its parameter mappings raise on their targets.
        /// </summary>
        private List<Event> GetTriggeredEventsForTransfer(Action action, Event @event)
        {
            List<Event> events = new List<Event>();
            foreach (Mapping mapping in action.Parameters)
                foreach (var evt in GetTriggeredEventsFromMapping(mapping, @event))
                    events.Add(evt);
            return events;
        }

        /// <summary>
        /// A control target raises each event listed for the action type and control type in
        /// EventLookup.xml, with the control id as source. A property or parameter target raises
        /// the OnChange event whose source is that parameter's guid. Other target types raise
        /// nothing.
        /// </summary>
        private List<Event> GetTriggeredEventsFromMapping(Mapping mapping, Event @event)
        {
            List<Event> events = new List<Event>();
            switch (mapping.TargetType)
            {
                case MappingTargetType.Control:
                    var eventNames = LookupControlEventTrigger(mapping, mapping.Action.ActionType);
                    foreach (var eventName in eventNames)
                    {
                        var evt = GetEvent(GetEventParentGuid(mapping), eventName, Guid.Parse(mapping.TargetID), mapping.TargetInstanceGuid);
                        events.Add(evt);
                    }
                    break;
                case MappingTargetType.Property:
                case MappingTargetType.Parameter:
                    // TargetID holds the parameter name here; it is resolved to the parameter guid
                    // in the mapping's parent context.
                    events.Add(GetEvent(GetEventParentGuid(mapping), "OnChange", GetParameterGuid(GetEventParentGuid(mapping), mapping.TargetID), mapping.TargetInstanceGuid));
                    break;
                case MappingTargetType.DataLink:
                    break;
                case MappingTargetType.Data:
                    break;
                case MappingTargetType.Controller:
                    break;
                case MappingTargetType.Action:
                    break;
                case MappingTargetType.Variable:
                    break;
            }
            return events;
        }

        /// <summary>
        /// Looks up a parameter by name, on the form when the context has no ViewParameters and on
        /// the view otherwise.
        /// </summary>
        private Guid GetParameterGuid(Guid guid, string name)
        {
            var info = GetContextInfo(guid);
            if (info.ViewParameters == null)
                return info.FormParameters[name].Guid;
            else
                return info.ViewParameters[name].Guid;
        }

        /// <summary>
        /// Looks an event up by name in each frame, using that frame's State, then falls back to
        /// the guid context with its default state. Each frame's result replaces the previous one,
        /// so only the last frame's result decides whether the fallback runs. An empty sourceID
        /// matches any source.
        /// </summary>
        private Event GetEvent(Guid guid, string str, Guid sourceID, Guid instanceID)
        {
            Event eventObject = null;

            foreach (Frame frame in frames)
            {
                var info = GetContextInfo(Guid.Parse(frame.Guid));

                eventObject = GetEvent(info, str, sourceID, frame.State, instanceID);
            }

            if (eventObject == null)
            {
                var info = GetContextInfo(guid);
                eventObject = GetEvent(info, str, sourceID, null, instanceID);
            }

            return eventObject;
        }

        /// <summary>
        /// Searches each frame for an element event with this name, source guid and instance guid;
        /// a form frame uses its named State or its default state. A match in a later frame
        /// replaces one from an earlier frame, and null is returned when no frame matches.
        /// </summary>
        private Event GetEvent(Guid guid, string name, Guid instanceID)
        {
            Event @event = null;

            int count = 0;

            foreach (Frame f in frames)
            {
                var info = GetContextInfo(Guid.Parse(f.Guid));
                ContextType type = info.Type;
                switch (type)
                {
                    case ContextType.View:
                        foreach (Event evt in info.Events)
                            if (evt.SourceGuid == guid && evt.EventType == EventType.Element && evt.Name == name && evt.InstanceGuid == instanceID)
                            {
                                @event = evt;
                                // This break leaves only the inner event loop; the frame loop goes
                                // on to the next frame.
                                break;
                            }
                        break;
                    case ContextType.Form:
                        State state = info.DefaultState;

                        if (!string.IsNullOrEmpty(f.State))
                        {
                            state = info.States.FindState(f.State);
                        }

                        foreach (Event evt in state.Events)
                            if (evt.SourceGuid == guid && evt.EventType == EventType.Element && evt.Name == name && evt.InstanceGuid == instanceID)
                            {
                                @event = evt;
                                break;
                            }
                        break;
                }

                count++;
            }

            return @event;
        }

        /// <summary>
        /// Matches an element event by name, optional source and instance within one context. For a
        /// form, state names the state to search and defaults to the default state's name. A form
        /// event without an instance must be the form's own, and one with an instance must be
        /// inherited, so inherited copies of view events are matched only through their instance.
        /// </summary>
        private Event GetEvent(ContextInfo form, string str, Guid sourceID, string state, Guid instanceID)
        {
            Event @event = null;

            ContextType type = form.Type;
            switch (type)
            {
                case ContextType.View:
                    foreach (Event evt in form.Events)
                    {

                        bool flag = sourceID == Guid.Empty || sourceID == evt.SourceGuid;
                        if (evt.Name == str && evt.EventType == EventType.Element && flag && evt.InstanceGuid == instanceID)
                        {
                            @event = evt;
                            break;
                        }
                    }
                    break;
                case ContextType.Form:
                    if (String.IsNullOrEmpty(state))
                        state = form.DefaultState.Name;

                    foreach (Event evt in form.States.FindState(state).Events)
                    {
                        bool flag2 = sourceID == Guid.Empty || sourceID == evt.SourceGuid;
                        // Example: with instanceID Guid.Empty only a non-inherited form event can
                        // match; with an instance set, only an inherited event carrying that same
                        // instance can.
                        if ((evt.Name == str) && (flag2) && (evt.EventType == EventType.Element))
                            if ((evt.InstanceGuid == Guid.Empty && !evt.IsInherited) ||
                                (evt.InstanceGuid != Guid.Empty && evt.IsInherited))
                                if (evt.InstanceGuid == instanceID)
                                {
                                    @event = evt;
                                    break;
                                }

                    }
                    break;
            }

            return @event;

        }

        /// <summary>
        /// Reads the event names a mapping can trigger from the embedded EventLookup.xml, keyed by
        /// the action type's name and the target control's type name. The file is loaded and parsed
        /// on every call, and an empty list results when it has no matching Trigger or Event
        /// entries.
        /// </summary>
        private List<string> LookupControlEventTrigger(Mapping mapping, ActionType type)
        {
            var control = GetControl(mapping);
            var doc = XmlHelper.CreateXmlDocument(helper.GetResourceTextFile("EventLookup.xml"));
            // Example: for a Transfer action and a control whose type name is T, the query selects
            // /Triggers/Trigger[@name='Transfer']/Event[@type='T'], and each node's text is one
            // event name.
            var node = doc.SelectNodes(string.Format("/Triggers/Trigger[@name='{0}']/Event[@type='{1}']", type.ToString(), control.Type.Name));

            List<string> events = new List<string>();
            foreach (XmlNode n in node)
                events.Add(n.InnerText);
            return events;
        }

        /// <summary>
        /// Flattens the actions of all handlers, keeping handler order and the action order within
        /// each handler.
        /// </summary>
        private List<Action> GetActionsForEvent(Event @event)
        {
            List<Action> actions = new List<Action>();
            foreach (Handler h in @event.Handlers)
                foreach (Action a in h.Actions)
                    actions.Add(a);
            return actions;
        }

        /// <summary>
        /// Builds an EventObject for the event with frames[0] as its parent; the event's ViewID
        /// property must hold a guid string or Guid.Parse throws.
        /// </summary>
        private EventObject GetEventObject(Event @event)
        {
            return new EventObject
            {
                DefinitionGuid = @event.DefinitionGuid,
                Guid = GetEventParentGuid(@event),
                InstanceGuid = @event.InstanceGuid,
                IsSubform = (@event.SubFormGuid != Guid.Empty),
                ParentGuid = Guid.Parse(frames[0].Guid),
                SubFormGuid = @event.SubFormGuid,
                ViewGuid = Guid.Parse(@event.Properties["ViewID"])
            };
        }

        /// <summary>
        /// Builds the rule for one event, using the library RuleHelper for the readable event,
        /// handler, condition and action texts. Handlers are added in order, each with its
        /// conditions and actions; those lists stay null when a handler has none. An event with no
        /// handlers yields a RuleObject whose fields are left as constructed.
        /// </summary>
        private RuleObject GetRuleObject(Event evt, ContextType type, bool isSub, int level)
        {
            RuleObject rule = new RuleObject();

            int count = 0;

            SourceCode.Forms.Utilities.RuleHelper processor = new SourceCode.Forms.Utilities.RuleHelper(cm.GetFormsManager().Connection, (HashSet<string>)null);

            foreach (Handler handler in evt.Handlers)
            {
                count++;
                HandlerObject handlerObject = new HandlerObject();
                // The first handler also supplies the rule's event name and definition id. Every
                // handler, the first included, has its handler fields filled in.
                if (count == 1)
                {
                    rule.EventName = processor.GetEventFriendlyName(evt, false);
                    rule.DefinitionID = evt.DefinitionGuid;
                }
                handlerObject.HandlerText = processor.GetHandlerFriendlyName(handler);
                handlerObject.IsEnabled = handler.IsEnabled;
                // Any handler type other than Immediate is reported as a write handler.
                handlerObject.WriteHandler = handler.HandlerType != HandlerType.Immediate;
                foreach (Condition cond in handler.Conditions)
                {
                    ConditionObject condition = new ConditionObject();
                    condition.ConditionText = processor.GetConditionFriendlyName(cond);
                    // A missing comment becomes an empty string rather than null.
                    condition.Comment = string.IsNullOrEmpty(cond.Properties["Comments"]) ? "" : cond.Properties["Comments"];
                    condition.IsEnabled = cond.IsEnabled;
                    if (handlerObject.Conditions == null)
                    {
                        handlerObject.Conditions = new List<ConditionObject>();
                    }
                    handlerObject.Conditions.Add(condition);
                }

                foreach (Action action in handler.Actions)
                {
                    ActionObject actionObject = new ActionObject();
                    actionObject.ActionText = processor.GetActionFriendlyName(action);
                    actionObject.Comment = string.IsNullOrEmpty(action.Properties["Comments"]) ? "" : action.Properties["Comments"];
                    actionObject.IsEnabled = action.IsEnabled;
                    if (handlerObject.HandlerActions == null)
                    {
                        handlerObject.HandlerActions = new List<ActionObject>();
                    }
                    handlerObject.HandlerActions.Add(actionObject);
                }

                if (rule.Handlers == null)
                {
                    rule.Handlers = new List<HandlerObject>();
                }
                rule.Handlers.Add(handlerObject);
                // These rule-level fields do not depend on the handler and are rewritten with the
                // same values for each handler, so they are set only when the event has at least
                // one.
                rule.LocationName = GetEventLocationName(evt);
                rule.LocationContext = GetEventLocationType(evt, type, isSub);
                rule.Comment = string.IsNullOrEmpty(evt.Properties["Comments"]) ? "" : evt.Properties["Comments"];
                rule.IsEnabled = evt.IsEnabled;
                rule.Level = level;
            }
            return rule;
        }

        /// <summary>
        /// Returns the context type name, View or Form. An event inherited from a view instance
        /// that is not on a sub form gives View, and an event on a sub form, or in a context other
        /// than the first frame, gives Sub. Example: a form event on the first frame with no
        /// instance or subform yields Form; the same event with a SubFormGuid yields Sub.
        /// </summary>
        private string GetEventLocationType(Event evt, ContextType type, bool isSubform)
        {
            string str = type.ToString();
            if (evt.IsInherited && (evt.InstanceGuid != Guid.Empty && evt.SubFormGuid == Guid.Empty))
            {
                str = "View";
            }
            else if ((evt.SubFormGuid != Guid.Empty) | isSubform)
            {
                str = "Sub";
            }
            return str;
        }
        /// <summary>
        /// Names the event's location as the parent context's display name. For view-instance
        /// events it appends the instance's area item name and the name of the form holding it.
        /// Example: view V placed in area item A on form F gives "V View (A) on F".
        /// </summary>
        private string GetEventLocationName(Event evt)
        {
            var frame = GetContextInfo(GetEventParentGuid(evt));
            string value = frame.Name;
            if (evt.InstanceGuid != Guid.Empty && evt.SubFormGuid == Guid.Empty)
            {
                var subFrame = GetContextInfo(evt.Form.Guid);
                value += " View (" + this.GetInstanceName(evt.InstanceGuid, evt.Form.Guid) + ") on " + subFrame.Name;
            }
            else if (evt.InstanceGuid != Guid.Empty && evt.SubFormGuid != Guid.Empty)
            {
                // For sub-form events the instance lives on the sub form, so both the instance
                // name and the form name come from there.
                Guid subformGuid = GetSubformGuid(evt);
                var subFrame = GetContextInfo(subformGuid);
                value += " View (" + this.GetInstanceName(evt.InstanceGuid, subformGuid) + ") on " + subFrame.Name;
            }
            return value;
        }

        /// <summary>
        /// Resolves a requested event: a view context is searched directly, while a form request is
        /// searched through the frames so each frame's selected state is used.
        /// </summary>
        private Event GetEvent(Guid guid, EventObject evt, string eventName, Guid sourceID)
        {
            Event @event;
            ContextType type;

            type = GetContextInfo(guid).Type;

            if (type == ContextType.View)
            {
                @event = GetEvent(guid, sourceID, evt.DefinitionGuid, eventName, evt.InstanceGuid, evt.SubFormGuid);
            }
            else
            {
                @event = GetEvent(guid, evt);
            }
            return @event;
        }

        private Event GetEvent(Guid guid, EventObject evt)
        {
            Event @event = null;
            foreach (Frame f in frames)
            {
                var c = GetContextInfo(Guid.Parse(f.Guid));
                ContextType type = c.Type;
                switch (type)
                {
                    case ContextType.View:
                        @event = GetEvent(c.Guid, evt, "", Guid.Empty);
                        break;
                    case ContextType.Form:
                        State state = c.DefaultState;

                        if (!String.IsNullOrEmpty(f.State))
                            state = c.States.FindState(f.State);

                        foreach (Event evt2 in state.Events)
                        {
                            if (evt2.DefinitionGuid == evt.DefinitionGuid && evt2.EventType == EventType.Element && evt2.InstanceGuid.Equals(evt.InstanceGuid) && evt2.SubFormGuid.Equals(evt.SubFormGuid))
                            {
                                @event = evt2;
                                break;
                            }
                        }
                        break;
                }
            }

            return @event;
        }

        /// <summary>
        /// Searches the context's events in order and returns the first element event whose
        /// instance and subform match exactly. With sourceID set the source guid must match;
        /// otherwise definitionID must match, unless it is also Guid.Empty, in which case any
        /// definition passes. A non-empty eventName must also match, and null is returned when
        /// nothing fits.
        /// </summary>
        private Event GetEvent(Guid guid, Guid sourceID, Guid definitionID, string eventName, Guid instanceID, Guid subformID)
        {
            var context = GetContextInfo(guid);
            Event @event = null;
            if (context != null)
            {
                bool flag = true;
                foreach (Event evt in context.Events)
                {
                    flag = string.IsNullOrEmpty(eventName) || evt.Name == eventName;
                    if (((sourceID == Guid.Empty) ? (definitionID == Guid.Empty || evt.DefinitionGuid == definitionID) : (evt.SourceGuid == sourceID)) && flag)
                    {
                        if (evt.EventType == EventType.Element && evt.InstanceGuid.Equals(instanceID) && evt.SubFormGuid.Equals(subformID))
                        {
                            @event = evt;
                            break;
                        }
                    }
                }
            }
            return @event;
        }

        /// <summary>
        /// Decides where a mapping target lives. Without a target instance it is on the action's
        /// form when FormGuid is set, and on its view otherwise; with one, it is on the view behind
        /// that instance on the action's form.
        /// </summary>
        private MappingInfo GetMappingInfo(Mapping mapping)
        {

            MappingInfo info = new MappingInfo();

            if (mapping.TargetInstanceGuid == Guid.Empty)
            {
                info.Context = mapping.Action.FormGuid != Guid.Empty ? ContextType.Form : ContextType.View;
                info.Guid = (info.Context == ContextType.Form) ? mapping.Action.FormGuid : mapping.Action.ViewGuid;
            }
            else
            {
                ViewInstance viewInstance = cm.GetFormsClient().GetForm(mapping.Action.FormGuid).ViewInstances[mapping.TargetInstanceGuid];

                info.Context = ContextType.View;
                info.Guid = viewInstance.View.Guid;
            }

            return info;
        }

        /// <summary>
        /// Loads the mapping's target control, by the guid in TargetID, from the client view or
        /// form chosen by GetMappingInfo; TargetID must parse as a guid.
        /// </summary>
        private Control GetControl(Mapping mapping)
        {
            MappingInfo infot = GetMappingInfo(mapping);
            Control control = null;
            Guid targetId = Guid.Parse(mapping.TargetID);
            switch (infot.Context)
            {
                case ContextType.View:
                    control = cm.GetFormsClient().GetView(infot.Guid).Controls[targetId];
                    break;
                case ContextType.Form:
                    control = cm.GetFormsClient().GetForm(infot.Guid).Controls[targetId];
                    break;
            }

            return control;
        }

        /// <summary>
        /// Gets a control from the client form: from the given view instance's view when that
        /// instance exists, otherwise from the form's own controls, and null when the form has no
        /// controls.
        /// </summary>
        private Control GetControl(SourceCode.Forms.Authoring.Form form, Guid id, Guid instanceID)
        {
            Control result = null;
            Form form2 = cm.GetFormsClient().GetForm(form.Guid);
            if (instanceID != Guid.Empty && form2.ViewInstances.Count > 0 && form2.ViewInstances[instanceID] != null)
            {
                result = form2.ViewInstances[instanceID].View.Controls[id];
            }
            else if (form2.Controls != null && form2.Controls.Count > 0)
            {
                result = form2.Controls[id];
            }
            return result;
        }
    }
}
