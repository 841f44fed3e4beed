/*
 * Loads server-side ServerPreRender event definitions, controller definitions and default
 * persisted list filters from form XML, then runs the matching events' handlers. Events for a
 * runtime context (the navigated set) are looked up before the form's own events, and the form set
 * is used only when the navigated set has no match. Execution walks each event's handlers,
 * evaluating conditions and running actions through lazily created resolvers. The last result
 * decides which later handlers run, errors are recorded in Errors, and ExecutionState marks the
 * current phase. The XML loaders must run before any Execute overload finds events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using SourceCode.Forms.Client.Eventing;
using SourceCode.Forms.Runtime.Server.Execution.Actions;
using SourceCode.Forms.Runtime.Server.Execution.Conditions;
using SourceCode.Forms.Runtime.Server.Model;
using SourceCode.Forms.Runtime.Server.Resolvers;
using SourceCode.Json;
using SourceCode.Xml;
using SourceCode.Forms.Runtime.Server.Execution.Results;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Forms.Runtime.Server
{
    public class ServerEventRuntime
    {
        internal List<ControllerModel> Controllers { get; set; }
        /// <summary>
        /// When set, it is passed to ConnectionClass.Cleanup at the end of the originator-based
        /// Execute.
        /// </summary>
        internal SmartObjectClientServer SmartObjectClientServer;

        private IActionResolver _actionResolver;
        /// <summary>
        /// Created on first access and has no setter, so it is always an ActionResolver. The same
        /// pattern applies to ConditionResolver below.
        /// </summary>
        internal IActionResolver ActionResolver => this._actionResolver ?? (this._actionResolver = new ActionResolver());

        private IConditionResolver _conditionResolver;
        internal IConditionResolver ConditionResolver => this._conditionResolver ?? (this._conditionResolver = new ConditionResolver());

        private IEngineResolver _engineResolver;
        /// <summary>
        /// Has a setter, so a different IEngineResolver can be supplied. Otherwise an
        /// EngineResolver is created on first read.
        /// </summary>
        internal IEngineResolver EngineResolver
        {
            get => this._engineResolver ?? (this._engineResolver = new EngineResolver());
            set => this._engineResolver = value;
        }

        private readonly EventCollectionModel _serverEvents;
        private readonly EventCollectionModel _serverNavigatedEvents;

        private Guid _formGuid;
        internal Guid FormGuid
        {
            get => this._formGuid;
            set => this._formGuid = value;
        }

        private List<BaseResult> _errors;
        /// <summary>
        /// Created on demand, and only Error results are added to it during Execute.
        /// </summary>
        internal List<BaseResult> Errors => this._errors ?? (this._errors = new List<BaseResult>());

        /// <summary>
        /// Set to Condition while a handler's conditions are evaluated and to Action while its
        /// actions run. Conditions and actions receive this runtime in Initialize.
        /// </summary>
        internal ExecutionState ExecutionState { get; set; }

        internal ServerEventRuntime()
        {
            this._serverEvents = new EventCollectionModel();
            this._serverNavigatedEvents = new EventCollectionModel();
            this.Controllers = new List<ControllerModel>();
        }

        /// <summary>
        /// Null collections are replaced with empty ones, so the Where lookups in Execute never see
        /// null.
        /// </summary>
        internal ServerEventRuntime(EventCollectionModel events, EventCollectionModel navigatedEvents)
        {
            this._serverEvents = events ?? new EventCollectionModel();
            this._serverNavigatedEvents = navigatedEvents ?? new EventCollectionModel();
            this.Controllers = new List<ControllerModel>();
        }

        /// <summary>
        /// Returns silently when either the context ID is empty or there is no XML, unlike FromXml,
        /// which throws.
        /// </summary>
        internal void FromNavigatedXml(string eventXml, Guid runtimeContextId)
        {
            if (Guid.Equals(Guid.Empty, runtimeContextId) || string.IsNullOrEmpty(eventXml))
            {
                return;
            }

            // The fragment may hold several Event elements, so it is wrapped in one Events root to
            // make it a well-formed document.
            XPathDocument xPathDocument = XmlExtensions.CreateXPathDocument($"<Events>{eventXml}</Events>", true);
            if (xPathDocument != null)
            {
                // The attribute must equal the GUID's default text form exactly (hyphenated,
                // lowercase), since XPath compares the strings as they are.
                string xPath = $"Events/Event[Name/text()='ServerPreRender'][@RuntimeContextID='{runtimeContextId}']";
                var navigator = xPathDocument.CreateNavigator();
                this._serverNavigatedEvents.FromXml(navigator.Select(xPath));
            }
        }

        internal void FromXml(string eventXml)
        {
            if (string.IsNullOrEmpty(eventXml))
            {
                throw new ArgumentNullException(nameof(eventXml));
            }

            // The trailing space means only an Events start tag followed by attributes or
            // whitespace is found, not a bare "<Events>".
            var eventsStartIndex = eventXml.IndexOf("<Events ");

            if (eventsStartIndex > -1)
            {
                var eventXmlSubString = eventXml.Substring(eventsStartIndex);
                var eventsEndIndex = eventXmlSubString.IndexOf("</Events>");
                // 9 is the length of "</Events>", so the closing tag is kept. For "x<Events
                // a='1'>…</Events><More/>", the result runs from "<Events" through "</Events>".
                eventXmlSubString = eventXmlSubString.Substring(0, eventsEndIndex + 9);

                if (eventXmlSubString.Length > 0)
                {
                    XPathDocument xPathDocument = XmlExtensions.CreateXPathDocument(eventXmlSubString, true);
                    if (xPathDocument != null)
                    {
                        // Keeps only ServerPreRender events without a SubformID attribute.
                        var xPath = "Events/Event[Name/text()='ServerPreRender'][not(@SubformID)]";
                        var navigator = xPathDocument.CreateNavigator();
                        this._serverEvents.FromXml(navigator.Select(xPath));
                    }
                }
            }
        }

        /// <summary>
        /// Runs the enabled events in order and returns the last action result, or Success when no
        /// action ran. lastResult carries across handlers and events. After an Error, no Then or
        /// ElseIf handler runs in any later event; only Else handlers do.
        /// </summary>
        internal BaseResult Execute(List<EventModel> events, ServerData serverData)
        {
            BaseResult lastResult = new Success();

            foreach (var eventModel in events.Where(e => e.IsEnabled))
            {
                // Reset per event, so an ElseIf cannot react to a condition from an earlier event.
                bool lastConditionResult = true;
                foreach (var handlerModel in eventModel.Handlers)
                {
                    bool conditionsVerified = true;
                    bool evaluateAction = false;
                    var source = handlerModel.Type == HandlerType.Else;

                    // An Else handler runs only right after an invalid Error result. A valid
                    // result never triggers Else.
                    if ((!lastResult.Valid && lastResult.ResultType == ResultType.Error) && source)
                    {
                        evaluateAction = true;
                    }
                    else if (lastResult.Valid)
                    {
                        if (handlerModel.Type == HandlerType.Then)
                        {
                            evaluateAction = true;
                        }
                        else if (!lastConditionResult && handlerModel.Type == HandlerType.ElseIf)
                        {
                            evaluateAction = true;
                        }
                    }

                    if (evaluateAction)
                    {
                        this.ExecutionState = ExecutionState.Condition;
                        // Conditions are checked in order and stop at the first false one. A
                        // handler with no resolvable conditions counts as verified and leaves
                        // lastConditionResult unchanged.
                        foreach (var conditionModel in handlerModel.Conditions)
                        {
                            var condition = this.ConditionResolver.Resolve(conditionModel);
                            if (condition != null)
                            {
                                condition.Initialize(conditionModel, serverData, this);
                                conditionsVerified = condition.Evaluate();
                                lastConditionResult = conditionsVerified;
                                if (conditionsVerified == false)
                                {
                                    break;
                                }
                            }
                        }

                        this.ExecutionState = ExecutionState.Action;
                        if (conditionsVerified)
                        {
                            foreach (var actionModel in handlerModel.Actions)
                            {
                                var action = this.ActionResolver.Resolve(actionModel);
                                if (action != null)
                                {
                                    action.Initialize(actionModel, serverData, this);
                                    lastResult = action.Execute();
                                    // Stops at the first invalid or Continue result. Only Error
                                    // results are recorded, so an invalid non-error result ends
                                    // the handler quietly.
                                    if (!lastResult.Valid || lastResult.ResultType == ResultType.Continue)
                                    {
                                        if (lastResult.ResultType == ResultType.Error)
                                        {
                                            this.Errors.Add(lastResult);
                                        }

                                        break;
                                    }
                                }
                            }

                            // Once an Else handler has run its actions, the event's remaining
                            // handlers are skipped unless the last result is Continue.
                            if (source && lastResult.ResultType != ResultType.Continue)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return lastResult;
        }

        internal void Execute(Guid originatorGuid, string originatorType, ServerData serverData)
        {
            // Matches on the source GUID and on SourceType's string form. The form's own events
            // are used only when no navigated event matches.
            List<EventModel> evts = this._serverNavigatedEvents.Where(x => x.SourceGuid == originatorGuid && x.SourceType.ToString() == originatorType).ToList();

            if (evts.Count == 0)
            {
                evts = this._serverEvents.Where(x => x.SourceGuid == originatorGuid && x.SourceType.ToString() == originatorType).ToList();
            }

            if (evts.Count > 0)
            {
                var result = this.Execute(evts, serverData);
                if (result?.ResultType == ResultType.Error)
                {
                    // Surfaces the most recent recorded Error as an exception. When that happens,
                    // the cleanup below is not reached.
                    throw new Exception((this.Errors.LastOrDefault(r => r.ResultType == ResultType.Error) as Execution.Results.Error).ExceptionDetail);
                }
            }

            // Cleanup runs whether or not any event matched, but only on the non-throwing path.
            if (SmartObjectClientServer != null)
            {
                ConnectionClass.Cleanup(SmartObjectClientServer);
            }
        }

        /// <summary>
        /// Same lookup by definition and instance GUIDs, but an error is returned instead of
        /// thrown, and no connection cleanup happens.
        /// </summary>
        internal BaseResult Execute(Guid eventGuid, Guid instanceGuid, ServerData serverData)
        {
            BaseResult result = new Success();
            List<EventModel> evts = this._serverNavigatedEvents.Where(x => x.DefinitionGuid == eventGuid && x.InstanceGuid == instanceGuid).ToList();

            if (evts.Count == 0)
            {
                evts = this._serverEvents.Where(x => x.DefinitionGuid == eventGuid && x.InstanceGuid == instanceGuid).ToList();
            }

            if (evts.Count > 0)
            {
                result = this.Execute(evts, serverData);
            }

            return result;
        }

        internal void LoadControllersFromXml(string controllerXml)
        {
            if (string.IsNullOrEmpty(controllerXml))
            {
                throw new ArgumentNullException(nameof(controllerXml));
            }

            // Without a trailing space, this matches both "<Controllers>" and "<Controllers " with
            // attributes.
            var controllersStartIndex = controllerXml.IndexOf("<Controllers");

            if (controllersStartIndex > -1)
            {
                var controllerXmlSubString = controllerXml.Substring(controllersStartIndex);
                var controllersEndIndex = controllerXmlSubString.IndexOf("</Controllers>");
                // 14 is the length of "</Controllers>", keeping the closing tag in the substring.
                controllerXmlSubString = controllerXmlSubString.Substring(0, controllersEndIndex + 14);

                if (controllerXmlSubString.Length > 0)
                {
                    XPathDocument xPathDocument = XmlExtensions.CreateXPathDocument(controllerXmlSubString, true);
                    if (xPathDocument != null)
                    {
                        var navigator = xPathDocument.CreateNavigator();
                        XPathNodeIterator nodeIterator = navigator.Select("Controllers/Controller");

                        if (nodeIterator.Count > 0)
                        {
                            while (nodeIterator.MoveNext())
                            {
                                ControllerModel controllerModel = new ControllerModel();
                                controllerModel.FromXml(nodeIterator.Current);
                                // Controllers are appended, not replaced, so calling this twice
                                // leaves duplicates.
                                this.Controllers.Add(controllerModel);
                            }
                        }

                        // Get this forms form ID in this step too
                        navigator.MoveToRoot();
                        // Moving to the root and then its first child puts the navigator on the
                        // Controllers element, where FormID is read.
                        navigator.MoveToFirstChild();
                        // A missing or malformed FormID leaves FormGuid as Guid.Empty, because
                        // TryParse sets its output to Empty on failure.
                        Guid.TryParse(navigator.GetAttribute("FormID", string.Empty), out this._formGuid);
                    }
                }
            }
        }

        /// <summary>
        /// Empty input is ignored. This only has an effect after LoadControllersFromXml, since it
        /// updates List controllers already in Controllers.
        /// </summary>
        internal void LoadDefaultPersistedFiltersFromXml(string persistedFilters)
        {
            if (!string.IsNullOrEmpty(persistedFilters))
            {
                var views = persistedFilters.IndexOf("<Views>");
                if (views > -1)
                {
                    var viewsXmlSubString = persistedFilters.Substring(views);
                    var viewsEndIndex = viewsXmlSubString.IndexOf("</Views>");
                    // 8 is the length of "</Views>".
                    viewsXmlSubString = viewsXmlSubString.Substring(0, viewsEndIndex + 8);

                    if (viewsXmlSubString.Length > 0)
                    {
                        XPathDocument xPathDocument = XmlExtensions.CreateXPathDocument(viewsXmlSubString, true);
                        if (xPathDocument != null)
                        {
                            var navigator = xPathDocument.CreateNavigator();
                            var controllers = Controllers.Where(c => c.ViewType == "List").ToList();
                            if (controllers?.Count > 0)
                            {
                                foreach (var controller in controllers)
                                {
                                    // Finds the FilterCriteria marked default under the View whose
                                    // ID equals the controller GUID's default string form.
                                    var persitedFilter = navigator.SelectSingleNode("Views/View[@ID='" + controller.Guid.ToString() + "']/ViewFilterCriteria/FilterCriteria[(@default)]");
                                    if (persitedFilter != null)
                                    {
                                        // The Filter and Sorters elements are stored as raw outer
                                        // XML. A missing or empty one is skipped, leaving any
                                        // existing property value in place.
                                        var filters = persitedFilter.SelectSingleNode("Filter")?.OuterXml;
                                        var sorters = persitedFilter.SelectSingleNode("Sorters")?.OuterXml;
                                        if (!string.IsNullOrEmpty(filters))
                                        {
                                            controller.SetProperty("PersistedFilter", filters);
                                        }
                                        if (!string.IsNullOrEmpty(sorters))
                                        {
                                            controller.SetProperty("PersistedSorter", sorters);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
