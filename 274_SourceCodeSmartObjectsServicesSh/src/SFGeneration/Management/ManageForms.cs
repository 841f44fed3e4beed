/*
 * Prunes a forms View after SmartObject-based generation and strips association settings from a
 * Control. RemoveViewAssociationSources drops non-primary sources that match no association on the
 * given SmartObject, and RemoveActionsWithoutSource then removes event actions whose ObjectID
 * names a source no longer on the view. Action removal cascades: handlers left with no actions are
 * removed, then events left with no handlers. Each step collects its targets into a list before
 * removing anything, so no collection is changed while it is being enumerated.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using SourceCode.Forms.Authoring;
    using SourceCode.Forms.Authoring.Eventing;
    using SourceCode.SmartObjects.Client;

    /// <summary>
    /// Holds no state; every method works only on the objects passed to it.
    /// </summary>
    internal class ManageForms
    {
        /// <summary>
        /// Sources not on the view are skipped rather than passed to Remove. The Where is evaluated
        /// lazily while view.Sources shrinks, so the caller passes a separate list, as
        /// RemoveViewAssociationSources does, rather than view.Sources itself.
        /// </summary>
        internal void RemoveViewSources(View view, IEnumerable<Source> sources)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            if (sources == null)
            {
                throw new ArgumentNullException("sources");
            }

            foreach (var source in sources.Where(s => view.Sources.Contains(s)))
            {
                view.Sources.Remove(source);
            }
        }

        /// <summary>
        /// The primary source is always kept. A non-primary source is kept only if some
        /// association's first associated property name matches one of its field names; every other
        /// non-primary source is removed.
        /// </summary>
        internal void RemoveViewAssociationSources(SmartObject smartObject, View view)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException("smartObject");
            }

            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            // Removals are deferred to RemoveViewSources because the loop below enumerates
            // view.Sources.
            var sourcesToRemove = new List<Source>();

            // Keep primary source and association sources.
            foreach (Source source in view.Sources.Cast<Source>().Where(s => s.IsPrimary != true))
            {
                // The first-field comparison ignores case and the second-field comparison does
                // not. For example, with an associated property "CustomerId", a first field
                // "customerid" keeps the source, but a second field "customerid" alone does not.
                // Each non-primary source needs at least two fields, and each association at least
                // one associated property, or the indexing throws.
                if (!smartObject.Associations.Cast<Association>().Any(association => StringComparer.OrdinalIgnoreCase.Equals(association.AssociatedProperties[0].Name, source.Fields[0].FieldName) ||
                                                                                     StringComparer.Ordinal.Equals(association.AssociatedProperties[0].Name, source.Fields[1].FieldName) || // Backward compatibility.
                                                                                     StringComparer.Ordinal.Equals(association.AssociatedProperties[0].Name, source.Fields[1].FieldName))) // Backward compatibility.
                {
                    sourcesToRemove.Add(source);
                }
            }

            // Removing sources here can leave actions whose ObjectID points at them;
            // RemoveActionsWithoutSource finds those afterwards.
            RemoveViewSources(view, sourcesToRemove);
        }

        /// <summary>
        /// Actions without an ObjectID property are left alone. An action is removed when its
        /// ObjectID equals, by case-sensitive ordinal comparison, no SourceID among the sources now
        /// on the view.
        /// </summary>
        internal void RemoveActionsWithoutSource(View view)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            // Each tuple keeps the owning event and handler so that RemoveActions can find the
            // action again by Guid in the nested collections.
            var actionsToRemove = new List<Tuple<Event, Handler, SourceCode.Forms.Authoring.Eventing.Action>>();

            // Find actions that refer to nonexistent sources.
            foreach (Event viewEvent in view.Events)
            {
                foreach (Handler viewEventHandler in viewEvent.Handlers)
                {
                    foreach (SourceCode.Forms.Authoring.Eventing.Action viewEventAction in viewEventHandler.Actions)
                    {
                        if (viewEventAction.Properties.Contains("ObjectID") && !view.Sources.Cast<Source>().Any(source => StringComparer.Ordinal.Equals(source.SourceID, viewEventAction.Properties["ObjectID"])))
                        {
                            actionsToRemove.Add(Tuple.Create(viewEvent, viewEventHandler, viewEventAction));
                        }
                    }
                }
            }

            RemoveActions(view, actionsToRemove);
        }

        private void RemoveActions(View view, IEnumerable<Tuple<Event, Handler, SourceCode.Forms.Authoring.Eventing.Action>> actionsToRemove)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            if (actionsToRemove == null)
            {
                throw new ArgumentNullException("actionsToRemove");
            }

            foreach (Tuple<Event, Handler, SourceCode.Forms.Authoring.Eventing.Action> actionToRemove in actionsToRemove)
            {
                // Each level is indexed by Guid, so the event and handler must still be on the
                // view. Removing only actions at this stage guarantees that.
                view.Events[actionToRemove.Item1.Guid].Handlers[actionToRemove.Item2.Guid].Actions.Remove(actionToRemove.Item3.Guid);
            }

            // Runs after all listed actions are gone, so handlers emptied above are caught.
            // Handlers that were already empty beforehand are removed too.
            RemoveHandlersWithoutActions(view);
        }

        /// <summary>
        /// Scans every event on the view, not only those touched by the removed actions.
        /// </summary>
        private void RemoveHandlersWithoutActions(View view)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            var handlersToRemove = new List<Tuple<Event, Handler>>();

            // Find handlers without actions.
            foreach (Event viewEvent in view.Events)
            {
                foreach (Handler viewEventHandler in viewEvent.Handlers)
                {
                    if (viewEventHandler.Actions.Count == 0)
                    {
                        handlersToRemove.Add(Tuple.Create(viewEvent, viewEventHandler));
                    }
                }
            }

            // Emptied handlers are removed before events are checked, so an event whose only
            // handler goes here is removed in the next step.
            RemoveHandlers(view, handlersToRemove);
        }

        private void RemoveHandlers(View view, IEnumerable<Tuple<Event, Handler>> handlersToRemove)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            if (handlersToRemove == null)
            {
                throw new ArgumentNullException("handlersToRemove");
            }

            foreach (Tuple<Event, Handler> handlerToRemove in handlersToRemove)
            {
                // The event is looked up by Guid. It is still present because events are removed
                // only later, in RemoveEvents.
                view.Events[handlerToRemove.Item1.Guid].Handlers.Remove(handlerToRemove.Item2.Guid);
            }

            RemoveEventsWithoutHandlers(view);
        }

        /// <summary>
        /// Any event with zero handlers is removed, including one that had none before this cleanup
        /// ran.
        /// </summary>
        private void RemoveEventsWithoutHandlers(View view)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            var eventsToRemove = new List<Event>();

            // Find events without handlers.
            foreach (Event viewEvent in view.Events)
            {
                if (viewEvent.Handlers.Count == 0)
                {
                    eventsToRemove.Add(viewEvent);
                }
            }

            RemoveEvents(view, eventsToRemove);
        }

        /// <summary>
        /// Last step of the cascade; it does not call any further cleanup.
        /// </summary>
        private void RemoveEvents(View view, IEnumerable<Event> eventsToRemove)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            if (eventsToRemove == null)
            {
                throw new ArgumentNullException("eventsToRemove");
            }

            foreach (Event eventToRemove in eventsToRemove)
            {
                view.Events.Remove(eventToRemove.Guid);
            }
        }

        /// <summary>
        /// Each listed property is removed only when present, so a control carrying none of them is
        /// left unchanged.
        /// </summary>
        internal void ClearAssociationControlProperties(Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            if (control.Properties.Contains("AssociationSO"))
            {
                control.Properties.Remove("AssociationSO");
            }

            if (control.Properties.Contains("AssociationMethod"))
            {
                control.Properties.Remove("AssociationMethod");
            }

            if (control.Properties.Contains("OriginalProperty"))
            {
                control.Properties.Remove("OriginalProperty");
            }

            if (control.Properties.Contains("ValueProperty"))
            {
                control.Properties.Remove("ValueProperty");
            }

            if (control.Properties.Contains("DataSourceType"))
            {
                control.Properties.Remove("DataSourceType ");
            }

            if (control.Properties.Contains("DisplayTemplate"))
            {
                control.Properties.Remove("DisplayTemplate");
            }

            if (control.Properties.Contains("DisplayField"))
            {
                control.Properties.Remove("DisplayField");
            }

            if (control.Properties.Contains("DataSourceType"))
            {
                control.Properties.Remove("DataSourceType");
            }

            if (control.Properties.Contains("Delimeter"))
            {
                control.Properties.Remove("Delimeter");
            }

            if (control.Properties.Contains("AllowOwnValue"))
            {
                control.Properties.Remove("AllowOwnValue");
            }

            if (control.Properties.Contains("DisplayType"))
            {
                control.Properties.Remove("DisplayType");
            }
        }
    }
}
