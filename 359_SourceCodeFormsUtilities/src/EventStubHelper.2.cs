/*
 * Turns the events of a form definition into stubs and back again. Stub clears the handlers of
 * each event that is not in the keep set and marks it with the IsStub design property. DeStub puts
 * back each marked event by cloning its match from a previous definition, or from the base state
 * for inherited states. GetAddedEvents removes events that are not kept and returns the states as
 * XML. With tracking on, DeStub records every event Guid it sees in _oldEvents, and Stub and
 * GetAddedEvents then act only on those recorded events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Management;
using SourceCode.SmartObjects.Management;

namespace SourceCode.Forms.Utilities
{



    public class EventStubHelper
    {
        private bool _trackEvents;
        /// <summary>
        /// Set by DeStub while tracking is on. It is the precondition that Stub and GetAddedEvents
        /// check.
        /// </summary>
        private bool _trackingDestubWasRun;
        /// <summary>
        /// Guids of events seen during a tracked DeStub. Events added after that are not in this
        /// set.
        /// </summary>
        private HashSet<Guid> _oldEvents = new HashSet<Guid>();

        /// <summary>
        /// Events that Stub must leave whole and GetAddedEvents must not remove.
        /// </summary>
        private StateEventLookup _keepEvents = new StateEventLookup();


        public EventStubHelper(bool trackEvents = false)
        {
            _trackEvents = trackEvents;
        }

        public EventStubHelper(StateEventLookup keepEvents, bool trackEvents = false)
        {
            _trackEvents = trackEvents;
            _keepEvents = keepEvents;
        }


        #region Static methods
        static bool CheckIfMarkedAsStubbed(Event ev)
        {
            // Reads the marker that StubEvent writes. An event without the property counts as not
            // stubbed.
            return ev.DesignProperties.Contains("IsStub") && ev.DesignProperties["IsStub"] == "True";
        }

        static void StubEvent(Event ev)
        {
            // Clearing the handlers drops every action the event had. Only DeStub can restore
            // them, from another copy of the definition.
            ev.Handlers.Clear();
            ev.DesignProperties.Add("IsStub", true);
        }

        static void RemoveStubMarking(Event ev)
        {
            ev.DesignProperties.Remove("IsStub");
        }
        #endregion

        #region Instance methods

        /// <summary>
        /// Used when a Guid lookup fails. It puts only childStateEvent in a fresh StateEventLookup
        /// and returns the first event of state that the lookup reports as contained. It returns
        /// null when no event matches.
        /// </summary>
        Event FindStateEvent(State state, Event childStateEvent)
        {
            Event parentEvent = null;
            StateEventLookup iteratedEvents = new StateEventLookup();
            iteratedEvents.Add(childStateEvent);
            foreach (Event e in state.Events)
            {
                if (iteratedEvents.Contains(e))
                {
                    parentEvent = e;
                    break;
                }
            }
            return parentEvent;
        }

        /// <summary>
        /// The clone gets the stubbed event's Guid and flags, so the restored event keeps the
        /// identity it has in the current definition.
        /// </summary>
        void MatchEventState(Event newEvent, Event oldEvent)
        {
            newEvent.IsEnabled = oldEvent.IsEnabled;
            newEvent.IsInherited = oldEvent.IsInherited;
            newEvent.IsReference = oldEvent.IsReference;
            newEvent.IsExtended = oldEvent.IsExtended;
            newEvent.Guid = oldEvent.Guid;
        }


        /// <summary>
        /// Runs after MatchEventState, so IsReference and IsInherited end up true whatever the
        /// stubbed event had. The nested handlers, conditions and actions get new Guids.
        /// </summary>
        void MakeReference(Event newEvent, Event oldEvent)
        {
            newEvent.Guid = oldEvent.Guid;
            newEvent.IsReference = true;
            newEvent.IsInherited = true;
            MakeReference(newEvent.Handlers);
        }

        /// <summary>
        /// An event can be stubbed only if no handler holds, at any depth, an ExternalLink or
        /// SendForm action. The loop stops at the first handler that cannot be stubbed.
        /// </summary>
        bool EventCanBeStubbed(Event ev)
        {
            bool stub = true;
            for (int farc = 0; farc < ev.Handlers.Count && stub; farc++)
            {
                stub = HandlerCanBeStubbedOut(ev.Handlers[farc]);
            }
            return stub;
        }

        /// <summary>
        /// Recurses into the handlers of Block actions. For example, a Block whose inner handler
        /// holds a SendForm action makes the outer handler return false.
        /// </summary>
        bool HandlerCanBeStubbedOut(Handler handler)
        {
            bool stub = true;
            for (int ihnd = 0; ihnd < handler.Actions.Count && stub; ihnd++)
            {
                SourceCode.Forms.Authoring.Eventing.Action action = handler.Actions[ihnd];
                if (stub && (action.ActionType == ActionType.ExternalLink || action.ActionType == ActionType.SendForm))
                {
                    stub = false;
                }
                else if (action.ActionType == ActionType.Block)
                {
                    for (int farc = 0; farc < action.Handlers.Count && stub; farc++)
                    {
                        stub = HandlerCanBeStubbedOut(action.Handlers[farc]);
                    }
                }
            }
            return stub;
        }


        void MakeReference(HandlerCollection handlers)
        {
            // Walks the handler tree depth first, through action handlers, and marks each handler,
            // condition and action in it.
            foreach (Handler handler in handlers)
            {
                handler.IsReference = true;
                handler.IsInherited = true;

                //Set as reference that it must be overwritten
                handler.Guid = Guid.NewGuid();

                foreach (Condition condition in handler.Conditions)
                {
                    condition.IsReference = true;
                    condition.IsInherited = true;
                    //Set as reference that it must be overwritten
                    condition.Guid = Guid.NewGuid();
                }

                foreach (SourceCode.Forms.Authoring.Eventing.Action action in handler.Actions)
                {
                    action.IsReference = true;
                    action.IsInherited = true;
                    //Set as reference that it must be overwritten
                    action.Guid = Guid.NewGuid();

                    MakeReference(action.Handlers);
                }
            }
        }

        public void AddEventToKeep(Event ev)
        {
            _keepEvents.Add(ev);
        }

        /// <summary>
        /// Loads the previous definition from the server by the form's Guid. When the server
        /// returns nothing, no event is restored, but the tracking flag is still set.
        /// </summary>
        public void DeStub(Form stubbedDefinition)
        {
            string origSourceCode;
            using (var formMgr = ConnectionClass.GetFormsManager())
            {
                origSourceCode = formMgr.GetFormDefinition(stubbedDefinition.Guid);
            }
            if (!string.IsNullOrEmpty(origSourceCode))
            {
                Form foundPrevDefinition = new Form(origSourceCode);
                DeStub(foundPrevDefinition, stubbedDefinition);
            }
            else
            {
                if (_trackEvents)
                {
                    _trackingDestubWasRun = true;
                }
            }
        }

        public void DeStub(Form previousDefinition, Form stubbedDefinition)
        {
            if (_trackEvents)
            {
                _trackingDestubWasRun = true;
            }
            // Replacements are gathered first and applied after the loops, because Replace changes
            // the Events collections that are being enumerated.
            List<ReplacementInstruction> replacements = new List<ReplacementInstruction>();
            foreach (State state in stubbedDefinition.States)
            {
                foreach (Event ev in state.Events)
                {
                    if (CheckIfMarkedAsStubbed(ev))
                    {
                        //Find any previous defn
                        Event previousEventByGuid = null;
                        // The previous definition is searched by state Guid first and then by
                        // event Guid. FindStateEvent is the fallback when the Guid finds nothing.
                        State previousState = previousDefinition.States[state.Guid];
                        if (previousState != null)
                        {
                            previousEventByGuid = previousState.Events[ev.Guid];
                            if (previousEventByGuid == null)
                            {

                                previousEventByGuid = FindStateEvent(previousState, ev);
                            }
                        }
                        // In a base state, a stubbed event with no previous match is left as it
                        // is. In an inherited state it is still queued with a null ReplaceWith so
                        // the second pass can fill it from the base state.
                        if (previousEventByGuid != null || state.IsBase == false)
                        {
                            //Replace it with the stubbed out prev defn, unless it does not exist
                            ReplacementInstruction instruction = new ReplacementInstruction
                            {
                                ToReplace = ev,
                                ReplaceWith = previousEventByGuid
                            };
                            replacements.Add(instruction);
                        }
                    }
                    else if (!_keepEvents.Contains(ev))
                    {
                        // An event that is not stubbed joins the keep set, so a later Stub leaves
                        // it whole.
                        _keepEvents.Add(ev);
                    }
                    if (_trackEvents)
                    {
                        // Every event seen is recorded, whether stubbed or not.
                        _oldEvents.Add(ev.Guid);
                    }
                }
            }

            foreach (ReplacementInstruction instruction in replacements)
            {
                if (instruction.ReplaceWith != null)
                {
                    EventCollection events = instruction.ToReplace.State.Events;
                    Event newEvent = instruction.ReplaceWith.Clone<Event>(false);
                    MatchEventState(newEvent, instruction.ToReplace);

                    events.Replace(instruction.ToReplace, newEvent);
                }
            }

            foreach (ReplacementInstruction instruction in replacements)
            {
                //This code handles the event where the state was created on the definition this one is inheriting from
                if (instruction.ReplaceWith == null && instruction.ToReplace.State.IsBase == false)
                {
                    EventCollection events = instruction.ToReplace.State.Events;
                    Event baseEvent = FindStateEvent(stubbedDefinition.BaseState, instruction.ToReplace);
                    if (baseEvent != null)
                    {
                        Event newEvent = baseEvent.Clone<Event>(false);
                        MatchEventState(newEvent, instruction.ToReplace);
                        MakeReference(newEvent, instruction.ToReplace);
                        events.Replace(instruction.ToReplace, newEvent);
                    }
                }
            }


        }

        /// <summary>
        /// The tracking flag given to the constructor also becomes the filter.
        /// </summary>
        public void Stub(Form definition)
        {
            Stub(definition, _trackEvents);
        }

        public void Stub(Form definition, bool trackEvents)
        {
            // The guard reads the instance flag, not the trackEvents argument. An instance built
            // with tracking therefore throws here until DeStub has run, even when trackEvents is
            // false.
            if (_trackEvents && !_trackingDestubWasRun)
            {
                throw new InvalidOperationException("You may not stub a defintion with tracking on if you have not first destubbed the definition");
            }
            foreach (State state in definition.States)
            {
                foreach (Event ev in state.Events)
                {
                    // Kept events are not stubbed, and a leftover IsStub marker on them is
                    // removed.
                    if (!_keepEvents.Contains(ev))
                    {
                        // Without tracking, every event that can be stubbed is stubbed. With
                        // tracking, events added after DeStub are left alone.
                        if ((!trackEvents || _oldEvents.Contains(ev.Guid)) && EventCanBeStubbed(ev))
                        {
                            StubEvent(ev);
                        }
                    }
                    else if (CheckIfMarkedAsStubbed(ev))
                    {
                        RemoveStubMarking(ev);
                    }

                }
            }
        }

        /// <summary>
        /// Loads the stored form, keeps only the events whose Guids are in the JSON list, stubs the
        /// rest, runs the analyzer, and then strips the events that are not kept.
        /// </summary>
        public string GetEvents(Guid formGuid, string eventIds)
        {
            using (var formMgr = ConnectionClass.GetFormsManager())
            {

                EventLookup eventIdList = new EventLookup();
                eventIdList.FromJson(eventIds);
                Form originalForm = new Form(formMgr.GetFormDefinition(formGuid));
                StateEventLookup eventList = new StateEventLookup();
                foreach (State state in originalForm.States)
                {
                    foreach (Event ev in state.Events)
                    {
                        if (eventIdList.Contains(ev.Guid))
                        {
                            eventList.TryAdd(ev);
                        }
                    }
                }
                // Replaces the whole keep set, so events added earlier through AddEventToKeep no
                // longer count.
                _keepEvents = eventList;
                Stub(originalForm, false);
                try
                {
                    using (var analyzer = ConnectionClass.GetAnalyzer(formMgr.Connection, null))
                    {
                        analyzer.Analyze(originalForm, true, null, null, true);
                    }
                }
                catch
                {
                }
                return GetAddedEvents(originalForm, false);
            }
        }

        public string GetAddedEvents(Form form)
        {
            return GetAddedEvents(form, _trackEvents);
        }

        public string GetAddedEvents(Form form, bool trackEvents)
        {
            // This throws only when tracking is on and neither DeStub has run nor any Guid has
            // been recorded.
            if(trackEvents && !_trackingDestubWasRun && _oldEvents.Count == 0)
            {
                throw new InvalidOperationException("You may not use this method without first running destub with tracking enabled before events are added");
            }
            foreach (State state in form.States)
            {
                // The loop walks backwards, so RemoveAt never shifts an event that has not been
                // visited yet.
                for(int evIdx = state.Events.Count; evIdx-- > 0;)
                {
                    Event ev = state.Events[evIdx];
                    // With tracking on, events missing from _oldEvents are kept. These are the
                    // events added since DeStub, which gives the method its name.
                    if (!trackEvents || _oldEvents.Contains(ev.Guid))
                    {
                        if (!_keepEvents.Contains(ev))
                        {
                            state.Events.RemoveAt(evIdx);
                        }
                    }

                }
            }
            return form.States.ToXml();
        }
     
        #endregion

        /// <summary>
        /// ReplaceWith is null when the previous definition held no matching event.
        /// </summary>
        struct ReplacementInstruction
        {
            public Event ToReplace;
            public Event ReplaceWith;
        }
    }
}
