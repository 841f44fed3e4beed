/*
 * Reduces form events to marked stubs and later restores them, so a definition can be cut down to
 * a chosen set of events. Stub clears the handlers of events outside the keep set and marks them
 * IsStub. DeStub swaps each marked event for a clone of its match in the previous definition, or
 * for a reference to a base-state event. With tracking on, DeStub records every event Guid it
 * sees, and Stub and GetAddedEvents then touch only those events, so events added later survive; a
 * tracked Stub needs DeStub first.
 */
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Utilities.Design;
using SourceCode.Json;
using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Utilities
{
    public class EventStubHelper
    {
        /// <summary>
        /// Set once at construction; it decides whether Stub and GetAddedEvents limit themselves to
        /// events recorded by DeStub.
        /// </summary>
        private bool _trackEvents;
        /// <summary>
        /// Set by DeStub under tracking even when no saved definition exists, which unblocks a
        /// tracked Stub.
        /// </summary>
        private bool _trackingDestubWasRun;
        private HashSet<Guid> _oldEvents = new HashSet<Guid>();
        /// <summary>
        /// Events that Stub must leave intact, matched by definition, instance and sub-form Guids;
        /// DeStub adds every unmarked event, and GetEvents replaces the whole set.
        /// </summary>
        private StateEventLookup _keepEvents = new StateEventLookup();

        public EventStubHelper(bool trackEvents = false)
        {
            _trackEvents = trackEvents;
        }

        /// <summary>
        /// The given lookup is stored by reference, so AddEventToKeep and DeStub add to the
        /// caller's own object.
        /// </summary>
        public EventStubHelper(StateEventLookup keepEvents, bool trackEvents = false)
        {
            _trackEvents = trackEvents;
            _keepEvents = keepEvents;
        }

        private static bool CheckIfMarkedAsStubbed(Event ev)
        {
            return ev.DesignProperties.Contains("IsStub") && ev.DesignProperties["IsStub"] == "True";
        }

        private static void StubEvent(Event ev)
        {
            ev.Handlers.Clear();
            ev.DesignProperties.Add("IsStub", true);
        }

        private static void RemoveStubMarking(Event ev)
        {
            ev.DesignProperties.Remove("IsStub");
        }

        private struct ReplacementInstruction
        {
            public Event ToReplace;
            public Event ReplaceWith;
        }

        /// <summary>
        /// Returns the first event in the state whose definition, instance and sub-form Guids equal
        /// those of the given event, or null when none does.
        /// </summary>
        private Event FindStateEvent(State state, Event childStateEvent)
        {
            Event returnEvent = null;
            StateEventLookup lookup = new StateEventLookup();
            lookup.Add(childStateEvent);

            foreach (Event ev in state.Events)
            {
                if (lookup.Contains(ev))
                {
                    returnEvent = ev;
                    break;
                }
            }

            return returnEvent;
        }

        /// <summary>
        /// Copies the Guid and flags of the stub onto its replacement, so the restored event keeps
        /// the identity of the stub it replaces.
        /// </summary>
        private void MatchEventState(Event newEvent, Event oldEvent)
        {
            newEvent.IsEnabled = oldEvent.IsEnabled;
            newEvent.IsInherited = oldEvent.IsInherited;
            newEvent.IsReference = oldEvent.IsReference;
            newEvent.IsExtended = oldEvent.IsExtended;
            newEvent.Guid = oldEvent.Guid;
        }

        /// <summary>
        /// Called after MatchEventState, this forces IsReference and IsInherited to true, and the
        /// recursive call gives every handler, condition and action beneath a fresh Guid.
        /// </summary>
        private void MakeReference(Event newEvent, Event oldEvent)
        {
            newEvent.Guid = oldEvent.Guid;
            newEvent.IsReference = true;
            newEvent.IsInherited = true;
            this.MakeReference(newEvent.Handlers);
        }

        private bool EventCanBeStubbed(Event ev)
        {
            bool stubIt = true;
            for (int handlerIndex = 0; handlerIndex < ev.Handlers.Count && stubIt; handlerIndex++)
            {
                stubIt = this.HandlerCanBeStubbedOut(ev.Handlers[handlerIndex]);
            }

            return stubIt;
        }

        private bool HandlerCanBeStubbedOut(Handler handler)
        {
            bool stubIt = true;
            for (int actionIndex = 0; actionIndex < handler.Actions.Count && stubIt; actionIndex++)
            {
                Authoring.Eventing.Action action = handler.Actions[actionIndex];
                // Calling a sub-form or submitting blocks stubbing; only IfThenElse actions are
                // searched further, through their nested handlers, to any depth.
                if (action.ActionType == Authoring.Eventing.ActionType.CallSubForm ||
                    action.ActionType == Authoring.Eventing.ActionType.CallSubmit)
                {
                    stubIt = false;
                }
                else if (action.ActionType == Authoring.Eventing.ActionType.IfThenElse)
                {
                    for (int subHandlerIndex = 0; subHandlerIndex < action.Handlers.Count && stubIt; subHandlerIndex++)
                    {
                        stubIt = this.HandlerCanBeStubbedOut(action.Handlers[subHandlerIndex]);
                    }
                }
            }

            return stubIt;
        }

        private void MakeReference(HandlerCollection handlers)
        {
            foreach (Handler handler in handlers)
            {
                handler.IsReference = true;
                handler.IsInherited = true;
                handler.Guid = Guid.NewGuid();
                foreach (Condition condition in handler.Conditions)
                {
                    condition.IsReference = true;
                    condition.IsInherited = true;
                    condition.Guid = Guid.NewGuid();
                }
                foreach (Authoring.Eventing.Action action in handler.Actions)
                {
                    action.IsReference = true;
                    action.IsInherited = true;
                    action.Guid = Guid.NewGuid();
                    this.MakeReference(action.Handlers);
                }
            }
        }

        public void AddEventToKeep(Event ev)
        {
            _keepEvents.Add(ev);
        }

        public void DeStub(Form stubbedDefinition)
        {
            string previousDefinitionString;
            using (SourceCode.Forms.Management.FormsManager _formsManager = ConnectionClass.GetFormsManager())
            {
                previousDefinitionString = _formsManager.GetFormDefinition(stubbedDefinition.Guid);
            }
            if (!string.IsNullOrEmpty(previousDefinitionString))
            {
                Form previousDefinition = new Form(previousDefinitionString);
                this.DeStub(previousDefinition, stubbedDefinition);
            }
            else
            {
                // With no saved definition there is nothing to restore, but a tracked Stub is
                // still allowed afterwards.
                if (_trackEvents)
                {
                    this._trackingDestubWasRun = true;
                }
            }
        }

        public void DeStub(Form previousDefinition, Form stubbedDefinition)
        {
            if (_trackEvents)
            {
                this._trackingDestubWasRun = true;
            }
            // Replacements are gathered during the scan and applied after it, so no Events
            // collection is changed while it is being enumerated.
            List<ReplacementInstruction> replaceInstructions = new List<ReplacementInstruction>();
            foreach (State state in stubbedDefinition.States)
            {
                foreach (Event ev in state.Events)
                {
                    if (CheckIfMarkedAsStubbed(ev))
                    {
                        Event replacement = null;
                        // The previous state is found by the same Guid, then the event by its own
                        // Guid, and failing that by its definition, instance and sub-form Guids.
                        State replaceState = previousDefinition.States[state.Guid];
                        if (replaceState != null)
                        {
                            replacement = replaceState.Events[ev.Guid];
                            if (replacement == null)
                            {
                                replacement = this.FindStateEvent(replaceState, ev);
                            }
                        }

                        // A marked event with no previous match is still queued outside the base
                        // state, for the second pass to fill from the base state; in the base
                        // state it stays stubbed.
                        if (replacement != null || state.IsBase == false)
                        {
                            replaceInstructions.Add(
                                new ReplacementInstruction
                                {
                                    ToReplace = ev,
                                    ReplaceWith = replacement
                                });
                        }
                    }
                    else
                    {
                        // Unmarked events were never stubbed, so they join the keep set and a
                        // later Stub leaves them as they are.
                        if (!this._keepEvents.Contains(ev))
                        {
                            this._keepEvents.Add(ev);
                        }
                    }

                    // Every event present now, stubbed or not, is recorded; this is what later
                    // lets tracked calls tell added events apart.
                    if (this._trackEvents)
                    {
                        this._oldEvents.Add(ev.Guid);
                    }
                }
            }

            foreach (ReplacementInstruction instr in replaceInstructions)
            {
                if (instr.ReplaceWith != null)
                {
                    EventCollection collection = instr.ToReplace.State.Events;
                    Event newEvent = instr.ReplaceWith.Clone<Event>(false);
                    this.MatchEventState(newEvent, instr.ToReplace);
                    collection.Replace(instr.ToReplace, newEvent);
                }
            }

            // Runs after the first pass, so the base state searched here already holds the events
            // that pass restored rather than their stubs.
            foreach (ReplacementInstruction instr in replaceInstructions)
            {
                if (instr.ReplaceWith == null && instr.ToReplace.State.IsBase == false)
                {
                    EventCollection collection = instr.ToReplace.State.Events;
                    // If the base state has no event with the same definition, instance and
                    // sub-form Guids, the stub stays in place.
                    Event newEvent = FindStateEvent(stubbedDefinition.BaseState, instr.ToReplace);
                    if (newEvent != null)
                    {
                        Event replaceWith = newEvent.Clone<Event>(false);
                        this.MatchEventState(replaceWith, instr.ToReplace);
                        this.MakeReference(replaceWith, instr.ToReplace);
                        collection.Replace(instr.ToReplace, replaceWith);
                    }
                }
            }
        }

        public void Stub(Form definition)
        {
            this.Stub(definition, this._trackEvents);
        }

        /// <summary>
        /// The guard reads the instance's tracking flag, not the trackEvents argument.
        /// </summary>
        public void Stub(Form definition, bool trackEvents)
        {
            if (this._trackEvents && this._trackingDestubWasRun == false)
            {
                throw new InvalidOperationException("You may not stub a defintion with tracking on if you have not first destubbed the definition");
            }

            foreach (State state in definition.States)
            {
                foreach (Event ev in state.Events)
                {
                    if (!_keepEvents.Contains(ev))
                    {
                        // With tracking, an event added after DeStub has a Guid missing from
                        // _oldEvents and keeps its handlers. An event seen by DeStub is stubbed
                        // unless it calls a sub-form or submits.
                        if ((!trackEvents || _oldEvents.Contains(ev.Guid)) && this.EventCanBeStubbed(ev))
                        {
                            StubEvent(ev);
                        }
                    }
                    else if (CheckIfMarkedAsStubbed(ev))
                    {
                        // A kept event that still carries the marker has it removed, so DeStub
                        // will not treat it as stubbed.
                        RemoveStubMarking(ev);
                    }
                }
            }
        }

        public string GetEvents(Guid formGuid, string eventIds)
        {
            using (SourceCode.Forms.Management.FormsManager _formsManager = ConnectionClass.GetFormsManager())
            {
                EventLookup includedEvents = new EventLookup();
                includedEvents.FromJson(eventIds);

                Form form = new Form(_formsManager.GetFormDefinition(formGuid));
                StateEventLookup keepEvents = new StateEventLookup();
                foreach (State state in form.States)
                {
                    foreach (Event ev in state.Events)
                    {
                        if (includedEvents.Contains(ev.Guid))
                        {
                            keepEvents.TryAdd(ev);
                        }
                    }
                }
                // The new set replaces the instance's keep set, so it also governs later Stub and
                // GetAddedEvents calls on this helper.
                _keepEvents = keepEvents;

                this.Stub(form, false);

                // Any exception from the analysis is swallowed, so the events are returned even
                // when analysis fails.
                try
                {
                    using (Analyzer analyzer = ConnectionClass.GetAnalyzer(_formsManager.Connection, null))
                    {
                        analyzer.Analyze(form, true, null, null, true);
                    }
                }
                catch
                {
                }

                return this.GetAddedEvents(form, false);
            }
        }

        public string GetAddedEvents(Form form)
        {
            return this.GetAddedEvents(form, this._trackEvents);
        }

        public string GetAddedEvents(Form form, bool trackEvents)
        {
            // Throws only when all three hold, so a tracked DeStub, even one that found no saved
            // definition, lets this pass.
            if (trackEvents &&
                this._trackingDestubWasRun == false &&
                this._oldEvents.Count == 0)
            {
                throw new InvalidOperationException("You may not use this method without first running destub with tracking enabled before events are added");
            }
            foreach (State state in form.States)
            {
                // Walks backwards so RemoveAt never shifts an index not yet visited; with three
                // events, indices 2, 1 and 0 are checked in turn.
                int index = state.Events.Count;
                while (index-- > 0)
                {
                    Event ev = state.Events[index];
                    // Without tracking, every event outside the keep set is removed. With
                    // tracking, only events recorded by DeStub are removed, so events added since
                    // then remain in the returned XML.
                    if (!trackEvents || this._oldEvents.Contains(ev.Guid))
                    {
                        if (!_keepEvents.Contains(ev))
                        {
                            state.Events.RemoveAt(index);
                        }
                    }
                }
            }

            return form.States.ToXml();
        }
    }
}
