/*
 * Builds a new generated form from a list of authoring views: it names the form, adds form and
 * page Init events, places each view in its own area on a panel, and then wires events between
 * views. Views are sorted into buckets by view type and the ListEditable property, then placed in
 * bucket order, so views that target the same SmartObject share a panel unless the NoTabs
 * generation option keeps every view on the first panel. The areaItemGuids map filled during
 * placement is the shared state the later wiring pass uses to address each placed view instance,
 * so placement must run before wiring. Which extra events are created depends on the
 * BehaviourSettings options LoadFormListClick, RefreshListFormSubmit and RefreshListFormLoad.
 * Control creation and name uniqueness go through GeneratorBase members, and GenerationCompleted
 * is called once the form is fully built.
 */
using System;
using System.Collections.Generic;

using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Management;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// Provides the ability to generate a full form with just a list of views.
    /// </summary>
    public class FormGenerator : GeneratorBase
    {
        /// <summary>
        /// Feature names passed to ConnectionClass.GetFormsHelper; it is never null after
        /// construction, because a null argument is replaced by an empty set.
        /// </summary>
        private HashSet<String> _enabledFeatures;
        /// <summary>
        /// Supplies the form's system name and the display names of the view system items Init and
        /// ListRefresh used by the generated actions.
        /// </summary>
        private FormsHelper _formsHelper;

        /// <summary>
        /// Shared setup chained from the public constructor; it prepares the feature set and forms
        /// helper but leaves settings and theme unset.
        /// </summary>
        private FormGenerator(HashSet<String> enabledFeatures)
        {
            if (enabledFeatures != null)
            {
                _enabledFeatures = enabledFeatures;
            }
            else
            {
                _enabledFeatures = new HashSet<String>();
            }
            // The helper is created from the final feature set, so this call has to come after the
            // null check above.
            _formsHelper = ConnectionClass.GetFormsHelper(_enabledFeatures);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormGenerator"/> class.
        /// </summary>
        /// <param name="generationSettings">Generator options.</param>
        /// <param name="behaviourSettings">Default behaviour settings.</param>
        /// <param name="theme">The theme.</param>
        /// <param name="enabledFeatures">The enabled features.</param>
        public FormGenerator(FormGenerationOption generationSettings, FormBehaviorOption behaviourSettings, String theme, HashSet<String> enabledFeatures = null)
            : this(enabledFeatures)
        {
            this.BehaviourSettings = behaviourSettings;
            this.GenerationSettings = generationSettings;
            this.Theme = theme;
        }

        /// <summary>
        /// Gets the control container for the generator instance.
        /// </summary>
        protected override SourceCode.Forms.Authoring.IControlContainer ControlContainer
        {
            // Controls made by CreateControl attach to the form created in Generate; before
            // Generate runs, Form is null.
            get { return this.Form; }
        }

        /// <summary>
        /// Gets the form being generated.
        /// </summary>
        protected SourceCode.Forms.Authoring.Form Form { get; private set; }

        /// <summary>
        /// Gets the default behaviour settings.
        /// </summary>
        protected FormBehaviorOption BehaviourSettings { get; private set; }

        /// <summary>
        /// Generation options; Generate checks it for NoTabs when deciding whether a view starts or
        /// reuses a different panel.
        /// </summary>
        protected FormGenerationOption GenerationSettings { get; private set; }

        /// <summary>
        /// Gets the theme.
        /// </summary>
        protected String Theme { get; private set; }

        /// <summary>
        /// Generates the form.
        /// </summary>
        /// <param name="views">The views to place on the form.</param>
        /// <param name="formName">The name of the form.</param>
        /// <returns>Generated form instance.</returns>
        internal SourceCode.Forms.Authoring.Form Generate(List<SourceCode.Forms.Authoring.View> views, string formName)
        {
            //Create new form
            this.Form = new SourceCode.Forms.Authoring.Form();
            // The system name is requested from the forms helper's GetUniqueFormSystemName with
            // the caller's name, while the display name keeps the caller's text unchanged.
            this.Form.Name = _formsHelper.GetUniqueFormSystemName(formName);
            this.Form.DisplayName = formName;
            this.Form.Theme = this.Theme;
            this.Form.IsGenerated = true;

            // The form itself gets a control of type Form under its own Guid, created through the
            // private CreateControl so its name passes EnsureUniqueControlName.
            SourceCode.Forms.Management.ControlTypeInfo ctpInfo = this.ControlTypeExplorer.ControlTypes["Form"];
            this.CreateControl(this.Form.Guid, formName, ctpInfo);

            // View Guid to view; Dictionary.Add throws ArgumentException if the same view appears
            // twice in views.
            Dictionary<Guid, SourceCode.Forms.Authoring.View> viewsCollection = new Dictionary<Guid, SourceCode.Forms.Authoring.View>();
            // Filled bucket by bucket below; the panel loop walks its entries to place the views.
            Dictionary<Guid, Guid> orderedViewsCollection = new Dictionary<Guid, Guid>();//viewGuid - targetSmartObject
            Dictionary<Guid, Guid> populateListsCollection = new Dictionary<Guid, Guid>();
            Dictionary<Guid, Guid> populateFormsCollection = new Dictionary<Guid, Guid>();
            Dictionary<Guid, Guid> createNewCollections = new Dictionary<Guid, Guid>();
            // Panel per target SmartObject Guid, so a later view of the same SmartObject goes back
            // into the earlier panel; panels for views without a SmartObject are stored under a
            // fresh Guid and so are never found again here.
            Dictionary<Guid, SourceCode.Forms.Authoring.Panel> panelTargetSmartObject = new Dictionary<Guid, SourceCode.Forms.Authoring.Panel>();
            // These area item Guids are the instance Guids that every action and event created
            // later uses to address a placed view.
            Dictionary<Guid, Guid> areaItemGuids = new Dictionary<Guid, Guid>(); //viewGuid, AreaItemGuid
            // Form Init event whose single handler runs a SessionContext action followed by a
            // Label action, both with execution type Always.
            SourceCode.Forms.Authoring.Eventing.Event initFormEvent =
                new SourceCode.Forms.Authoring.Eventing.Event()
                {
                    EventType = SourceCode.Forms.Authoring.Eventing.EventType.Form,
                    Name = "Init",
                    SourceType = SourceCode.Forms.Authoring.Eventing.EventSourceType.Form,
                    SourceGuid = this.Form.Guid,
                    SourceName = this.Form.Name,
                    SourceDisplayName = this.Form.DisplayName,
                };

            this.Form.Events.Add(initFormEvent);


            SourceCode.Forms.Authoring.Eventing.Handler initFormHandler = new SourceCode.Forms.Authoring.Eventing.Handler();
            // Each action gets a new instance Guid and a separate new definition Guid.
            Authoring.Eventing.Action sessionContext = new Authoring.Eventing.Action(Guid.NewGuid());
            sessionContext.DefinitionGuid = Guid.NewGuid();
            sessionContext.ActionType = Forms.Authoring.Eventing.ActionType.SessionContext;
            sessionContext.ExecutionType = Forms.Authoring.Eventing.ActionExecutionType.Always;

            initFormHandler.Actions.Add(sessionContext);

            SourceCode.Forms.Authoring.Eventing.Action labels = new Forms.Authoring.Eventing.Action(Guid.NewGuid());
            labels.DefinitionGuid = Guid.NewGuid();
            labels.ActionType = Forms.Authoring.Eventing.ActionType.Label;
            labels.ExecutionType = Forms.Authoring.Eventing.ActionExecutionType.Always;
            initFormHandler.Actions.Add(labels);

            initFormEvent.Handlers.Add(initFormHandler);


            // Page Init event; its handler receives an Init action per placed view and, with
            // RefreshListFormLoad, a ListRefresh action per Default view.
            SourceCode.Forms.Authoring.Eventing.Event initPageEvent =
                new SourceCode.Forms.Authoring.Eventing.Event()
                {
                    EventType = SourceCode.Forms.Authoring.Eventing.EventType.Page,
                    Name = "Init",
                    SourceType = SourceCode.Forms.Authoring.Eventing.EventSourceType.Form,
                    SourceGuid = this.Form.Guid,
                    SourceName = this.Form.Name,
                    SourceDisplayName = this.Form.DisplayName,
                };

            SourceCode.Forms.Authoring.Eventing.Handler initPageHandler = new SourceCode.Forms.Authoring.Eventing.Handler();
            this.Form.Events.Add(initPageEvent);
            initPageEvent.Handlers.Add(initPageHandler);

            //Fill event 
            initPageEvent.Properties.Add("Location", formName);

            // The form keeps a description only when every view has the same one: the first view
            // sets it and any later differing view clears it, after which it stays empty. For
            // example A, A gives A, while A, B, A gives an empty description.
            bool firstDescription = false;

            //Create panels
            foreach (SourceCode.Forms.Authoring.View view in views)
            {
                Guid viewGuid = view.Guid;
                viewsCollection.Add(viewGuid, view);
                // Guid.Empty here is treated as a view without a target SmartObject when panels
                // are built.
                Guid targetSmartObject = GetSmartObjectID(view);

                // Default views with a ListEditable property go to createNewCollections, other
                // Default views to populateFormsCollection, and every other view type to
                // populateListsCollection.
                if (view.Type == Authoring.ViewType.Default)
                {
                    if (((SourceCode.Forms.Authoring.BaseControlObject)view).Properties.Contains("ListEditable"))
                    {
                        createNewCollections.Add(viewGuid, targetSmartObject);
                    }
                    else
                    {
                        populateFormsCollection.Add(viewGuid, targetSmartObject);
                    }
                }
                else
                {
                    populateListsCollection.Add(viewGuid, targetSmartObject);
                }
                if (!firstDescription)
                {
                    this.Form.Description = view.Description;
                    firstDescription = true;
                }
                else if (this.Form.Description != view.Description)
                {
                    this.Form.Description = String.Empty;
                }

            }

            // Entries are added in the order populateFormsCollection, populateListsCollection,
            // createNewCollections, which sets the order the panel loop places the views in.
            foreach (Guid viewKey in populateFormsCollection.Keys)
                orderedViewsCollection.Add(viewKey, populateFormsCollection[viewKey]);
            foreach (Guid viewKey in populateListsCollection.Keys)
                orderedViewsCollection.Add(viewKey, populateListsCollection[viewKey]);
            foreach (Guid viewKey in createNewCollections.Keys)
                orderedViewsCollection.Add(viewKey, createNewCollections[viewKey]);

            //Create the panels and arrange the views based on targeted SmartObject.
            SourceCode.Forms.Authoring.Panel panel = null;
            // Empty only before the first view, which forces a panel to be chosen for it.
            String previousSmartObject = String.Empty;
            foreach (Guid viewGuid in orderedViewsCollection.Keys)
            {
                Guid smartObjectId = orderedViewsCollection[viewGuid];
                String currentSmartObject;

                // Views without a SmartObject compare by the empty Guid's text, so consecutive
                // views without a SmartObject stay on one panel.
                if (smartObjectId == Guid.Empty)
                {
                    currentSmartObject = smartObjectId.ToString();
                }
                else
                {
                    // Otherwise the compared value is the Guid of the SmartObject that
                    // Autogenerator returns for the id.
                    currentSmartObject = Autogenerator.GetSmartObject(smartObjectId).Guid.ToString();
                }

                // && binds tighter than ||, so the first view always gets a panel, and a later
                // view switches panel only when its SmartObject differs from the previous view's
                // and NoTabs is not set; with NoTabs every view lands on the first panel. Example:
                // views A (SO X) and B (SO Y), then C (SO X) from a later bucket give panels X and
                // Y, and C goes back into panel X.
                if (String.IsNullOrEmpty(previousSmartObject) || (currentSmartObject != previousSmartObject) && !this.GenerationSettings.Contains(Forms.Utilities.FormGenerationOption.NoTabs))
                {
                    if (panelTargetSmartObject.ContainsKey(smartObjectId))
                    {
                        panel = panelTargetSmartObject[smartObjectId];
                    }
                    else
                    {
                        String panelName;
                        if (smartObjectId == Guid.Empty)
                        {
                            // The fresh key stores this panel where no later view can look it up;
                            // only consecutive views without a SmartObject share it, through the
                            // string comparison above.
                            smartObjectId = Guid.NewGuid();
                            // Panels for views without a SmartObject are named after the view,
                            // others after the SmartObject's display name.
                            panelName = GetUniquePanelName(viewsCollection[viewGuid].Name, Form.Panels);
                        }
                        else
                        {
                            panelName = GetUniquePanelName(Autogenerator.GetSmartObject(smartObjectId).Metadata.DisplayName, Form.Panels);
                        }

                        panel = new SourceCode.Forms.Authoring.Panel();
                        this.Form.Panels.Add(panel);
                        panelTargetSmartObject.Add(smartObjectId, panel);

                        //Create the control
                        SourceCode.Forms.Authoring.Control ctrl = this.CreateControl(panel.Guid, panelName, this.ControlTypeExplorer.ControlTypes["Panel"]);
                        // Title gets the requested panelName, while the panel's Name and
                        // DisplayName below take the control's values, which come from
                        // EnsureUniqueControlName and may differ.
                        ctrl.Properties.Add("Title", panelName, panelName, panelName);

                        //Update panel
                        panel.Name = ctrl.Name;
                        panel.DisplayName = ctrl.DisplayName;

                    }
                }

                // Each view gets its own area and area item, even when it shares a panel with
                // other views.
                SourceCode.Forms.Authoring.Area area = new SourceCode.Forms.Authoring.Area();
                SourceCode.Forms.Authoring.AreaItem areaItem = new SourceCode.Forms.Authoring.AreaItem(viewGuid);
                areaItemGuids.Add(viewGuid, areaItem.Guid);

                // Named from the panel's area count before adding, so a panel's areas are Area0,
                // Area1 and so on; because other panels repeat these names, the control name goes
                // through EnsureUniqueControlName.
                string areaName = String.Format("Area{0}", panel.Areas.Count);
                panel.Areas.Add(area);

                //Create the control
                this.CreateControl(area.Guid, areaName, this.ControlTypeExplorer.ControlTypes["Area"]);

                //Add the view to the area
                SourceCode.Forms.Authoring.View view = viewsCollection[viewGuid];
                areaItem.ViewName = view.Name;
                areaItem.ViewDisplayName = view.DisplayName;
                area.Items.Add(areaItem);

                //Create the control
                SourceCode.Forms.Authoring.Control control = this.CreateControl(areaItem.Guid, view.Name, this.ControlTypeExplorer.ControlTypes["AreaItem"]);
                // The area item adopts its control's name, which may differ from view.Name after
                // the uniqueness step.
                areaItem.Name = control.Name;
                areaItem.DisplayName = control.DisplayName;

                //Merge the View events with the Form events
                Helper.Merge(viewsCollection[viewGuid], this.Form, areaItem.Guid, Guid.Empty, false);

                // Queues the view's Init method on the page Init handler, addressed by the area
                // item Guid so each placed view instance is initialised.
                Authoring.Eventing.Action act = new Authoring.Eventing.Action();

                act.ActionType = Authoring.Eventing.ActionType.SmartObject;
                act.InstanceGuid = areaItem.Guid;
                act.Properties.Add("Method", "Init", "Init", _formsHelper.GetViewSystemItem("Init").DisplayName);
                act.Properties.Add("ViewID", viewGuid.ToString(), view.Name, view.DisplayName);
                initPageHandler.Actions.Add(act);
                // Remembered so the next view can tell whether its SmartObject changed.
                previousSmartObject = currentSmartObject;
            }

            // With more than one panel the form switches to a tab layout; a single panel leaves
            // the layout as it was.
            if (this.Form.Panels.Count > 1)
            {
                this.Form.Layout = Authoring.FormLayout.TabControl;
            }

            //Wire up the events to view events 
            foreach (SourceCode.Forms.Authoring.View view in views)
            {
                // Wiring starts only from Default views; Context views are reached as targets in
                // the inner loop.
                if (view.Type == Forms.Authoring.ViewType.Default)
                {

                    Guid smartObjectId = this.GetSmartObjectID(view);

                    // The list method the Default view re-runs after a linked Context view runs a
                    // SmartObject method, used by the refresh handlers below.
                    SmartListMethod defaultListMethod = this.GetDefaultListMethod(smartObjectId);

                    // Holds the ListClick events made for this Default view only; it is reset for
                    // each Default view, so a single ListClick event per view collects one handler
                    // for each method and Context view.
                    List<SourceCode.Forms.Authoring.Eventing.Event> ListClickEvents = new List<SourceCode.Forms.Authoring.Eventing.Event>();

                    foreach (SourceCode.Forms.Authoring.View innerView in views)
                    {
                        // Only Context views that target the same non-empty SmartObject as the
                        // Default view are linked to it.
                        if (innerView.Type == Authoring.ViewType.Context)
                        {
                            Guid targetSmartObject = this.GetSmartObjectID(innerView);
                            Guid viewSmartObject = targetSmartObject;

                            if (targetSmartObject != Guid.Empty && viewSmartObject == smartObjectId)
                            {
                                SourceCode.SmartObjects.Client.SmartObject so = Autogenerator.GetSmartObject(viewSmartObject);

                                // With LoadFormListClick, a click in the Default view runs each
                                // non-create default method of the SmartObject in the linked
                                // Context view.
                                if (this.BehaviourSettings.Contains(FormBehaviorOption.LoadFormListClick))
                                {
                                    //Get all non create methods.
                                    foreach (SourceCode.SmartObjects.Client.DefaultMethod defaultMethod in so.Default.DefaultMethods)
                                    {
                                        if (defaultMethod.Type == DefaultsMethodType.NonCreateMethod)
                                        {
                                            SourceCode.SmartObjects.Client.SmartMethodBase smartMethod = defaultMethod.Method;

                                            // Candidate ListClick event sourced from the Default
                                            // view instance; it is replaced by the existing one if
                                            // that instance already has it.
                                            SourceCode.Forms.Authoring.Eventing.Event evnt =
                                                new SourceCode.Forms.Authoring.Eventing.Event()
                                                {
                                                    EventType = SourceCode.Forms.Authoring.Eventing.EventType.Page,
                                                    Name = "ListClick",
                                                    SourceType = SourceCode.Forms.Authoring.Eventing.EventSourceType.View,
                                                    SourceGuid = view.Guid,
                                                    SourceName = view.Name,
                                                    SourceDisplayName = view.DisplayName,
                                                    InstanceGuid = areaItemGuids[view.Guid],
                                                };

                                            bool evntDetected = false;
                                            // Every candidate here has the same source and
                                            // instance, so after the first method the existing
                                            // event is reused and each further method only adds a
                                            // handler.
                                            foreach (SourceCode.Forms.Authoring.Eventing.Event existingEvent in ListClickEvents)
                                            {
                                                if (existingEvent.SourceGuid == evnt.SourceGuid
                                                    && existingEvent.InstanceGuid == evnt.InstanceGuid)
                                                {
                                                    evnt = existingEvent;
                                                    evntDetected = true;
                                                    break;
                                                }
                                            }

                                            if (!evntDetected)
                                            {
                                                this.Form.Events.Add(evnt);
                                                ListClickEvents.Add(evnt);
                                            }

                                            SourceCode.Forms.Authoring.Eventing.Handler hndlr = new SourceCode.Forms.Authoring.Eventing.Handler();

                                            SourceCode.Forms.Authoring.Eventing.Action act = new SourceCode.Forms.Authoring.Eventing.Action();
                                            act.ActionType = Authoring.Eventing.ActionType.SmartObject;

                                            // The action runs the method on the Context view
                                            // instance, which is identified by that view's area
                                            // item Guid.
                                            act.Properties.Add("Location", innerView.Name, innerView.Name, innerView.DisplayName);
                                            act.Properties.Add("Method", smartMethod.Name, smartMethod.Name, smartMethod.Metadata.DisplayName);
                                            act.Properties.Add("ViewID", innerView.Guid.ToString(), innerView.Name, innerView.DisplayName);
                                            act.InstanceGuid = areaItemGuids[innerView.Guid];

                                            //Replace existing location parameter.
                                            evnt.Properties.Add("ViewID", view.Guid.ToString(), view.Name, view.DisplayName);
                                            // The indexer sets Location on every pass, so the
                                            // event's Location ends up naming the last Context
                                            // view linked.
                                            evnt.Properties["Location"] = innerView.Name;

                                            evnt.Handlers.Add(hndlr);
                                            hndlr.Actions.Add(act);

                                            //Create Input parameter mappings in a new Mapping Helper
                                            MappingsHelper hlpr = new MappingsHelper();
                                            // Maps the Default view's fields to the method's
                                            // inputs on the Context view without adding controls;
                                            // the source and target instance Guids tie the
                                            // mappings to the placed area items.
                                            hlpr.ControlTypeExplorer = this.ControlTypeExplorer;
                                            hlpr.SourceView = view;
                                            hlpr.TargetView = innerView;
                                            hlpr.AuthoringAction = act;
                                            hlpr.SourceInstanceGuid = areaItemGuids[view.Guid];
                                            hlpr.TargetInstanceGuid = areaItemGuids[innerView.Guid];
                                            hlpr.Method = smartMethod;
                                            hlpr.AddControls = false;
                                            hlpr.AddInputMappingsForMethod();
                                        }
                                    }
                                }

                                //Add Refresh events: Create separate events for each SO Method
                                if (this.BehaviourSettings.Contains(FormBehaviorOption.RefreshListFormSubmit))
                                {
                                    // view.Type is already Default here, so only the ListEditable
                                    // property decides; views carrying it get no refresh handlers.
                                    if (view.Type == Authoring.ViewType.Default && !((SourceCode.Forms.Authoring.BaseControlObject)view).Properties.Contains("ListEditable"))
                                    {
                                        // For each SmartObject method of the Context view instance
                                        // there is one Page event whose handlers make the Default
                                        // view re-run its default list method after that method.
                                        foreach (SourceCode.SmartObjects.Client.SmartMethodBase smartMethod in so.Methods)
                                        {
                                            SourceCode.Forms.Authoring.Eventing.Event evnt = null;
                                            // Looks for a Page event already named after this
                                            // method on the Context view instance; there is no
                                            // break, so the last match is kept.
                                            foreach (SourceCode.Forms.Authoring.Eventing.Event existingEvent in this.Form.Events)
                                            {
                                                if (existingEvent.EventType == Authoring.Eventing.EventType.Page
                                                    && existingEvent.Name == smartMethod.Name
                                                    && existingEvent.SourceType == Authoring.Eventing.EventSourceType.View
                                                    && existingEvent.SourceGuid == innerView.Guid
                                                    && existingEvent.InstanceGuid == areaItemGuids[innerView.Guid])
                                                {
                                                    evnt = existingEvent;
                                                }
                                            }

                                            // Methods of type Unsupported_Method get no event and
                                            // no handler.
                                            if (smartMethod.Type != MethodType.Unsupported_Method) 
                                            { 
                                                if (evnt == null)
                                                {
                                                    evnt = new SourceCode.Forms.Authoring.Eventing.Event()
                                                    {
                                                        EventType = SourceCode.Forms.Authoring.Eventing.EventType.Page,
                                                        Name = smartMethod.Name,
                                                        DisplayName = smartMethod.Metadata.DisplayName,
                                                        SourceType = Authoring.Eventing.EventSourceType.View,
                                                        SourceGuid = innerView.Guid,
                                                        SourceName = innerView.Name,
                                                        SourceDisplayName = innerView.DisplayName,
                                                        InstanceGuid = areaItemGuids[innerView.Guid],
                                                    };

                                                    //Add Parameters
                                                    evnt.Properties.Add("ViewID", innerView.Guid.ToString(), innerView.Name, innerView.DisplayName);
                                                    evnt.Properties.Add("Location", innerView.Name, innerView.Name, innerView.DisplayName);

                                                    this.Form.Events.Add(evnt);
                                                }

                                                //Check if handler already exists, do not add handlers multiple times.
                                                bool handlerAlreadyExist = false;
                                                // A handler counts as present when one of its
                                                // actions is a SmartObject action calling the
                                                // default list method on this Default view's
                                                // instance with this view's ViewID, so the same link
                                                // is not added twice while another Default view
                                                // still adds its own handler.
                                                foreach (SourceCode.Forms.Authoring.Eventing.Handler existingHandler in evnt.Handlers)
                                                {
                                                    foreach (SourceCode.Forms.Authoring.Eventing.Action existingAction in existingHandler.Actions)
                                                    {
                                                        if (existingAction.ActionType == Authoring.Eventing.ActionType.SmartObject 
                                                            && existingAction.Method == defaultListMethod.Name
                                                            && existingAction.InstanceGuid == areaItemGuids[view.Guid]) 
                                                        {
                                                            if (existingAction.Properties["ViewID"] == view.Guid.ToString()) 
                                                            {
                                                                handlerAlreadyExist = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    if (handlerAlreadyExist) 
                                                    {
                                                        break;
                                                    }
                                                }

                                                if (!handlerAlreadyExist) 
                                                {                                                 

                                                    //Create new list refresh handler
                                                    SourceCode.Forms.Authoring.Eventing.Handler hndlr = new SourceCode.Forms.Authoring.Eventing.Handler();
                                                    evnt.Handlers.Add(hndlr);

                                                    SourceCode.Forms.Authoring.Eventing.Action act = new SourceCode.Forms.Authoring.Eventing.Action();
                                                    act.ActionType = Authoring.Eventing.ActionType.SmartObject;

                                                    // Location is the form here, while the ListClick
                                                    // actions above name a view.
                                                    act.Properties.Add("Location", "Form");
                                                    act.Properties.Add("Method", defaultListMethod.Name, defaultListMethod.Name, defaultListMethod.Metadata.DisplayName);
                                                    act.Properties.Add("ViewID", view.Guid.ToString(), view.Name, view.DisplayName);
                                                    act.InstanceGuid = areaItemGuids[view.Guid];

                                                    hndlr.Actions.Add(act);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // With RefreshListFormLoad, a ListRefresh of this view is appended to the page
                    // Init handler after all the Init actions added during placement.
                    if (this.BehaviourSettings.Contains(FormBehaviorOption.RefreshListFormLoad))
                    {
                        SourceCode.Forms.Authoring.Eventing.Action act = new SourceCode.Forms.Authoring.Eventing.Action();
                        act.ActionType = Forms.Authoring.Eventing.ActionType.SmartObject;
                        act.Properties.Add("Location", "Form");
                        // Every view got an area item during placement, so this lookup finds an
                        // entry.
                        act.InstanceGuid = areaItemGuids[view.Guid];
                        act.Properties.Add("Method", "ListRefresh", "ListRefresh", _formsHelper.GetViewSystemItem("ListRefresh").DisplayName);
                        act.Properties.Add("ViewID", view.Guid.ToString(), view.Name, view.DisplayName);

                        initPageHandler.Actions.Add(act);
                    }

                }


            }


            // Called once, after all panels, controls, events and actions have been created.
            this.GenerationCompleted();

            return this.Form;
        }

        /// <summary>
        /// Creates a control and adds it to this instance.
        /// </summary>
        /// <param name="guid">The guid of the control.</param>
        /// <param name="controlName">Name of the control.</param>
        /// <param name="controlTypeInfo">Control type information.</param>
        /// <returns>A control instance.</returns>
        private SourceCode.Forms.Authoring.Control CreateControl(Guid guid, string controlName, SourceCode.Forms.Management.ControlTypeInfo controlTypeInfo)
        {
            // The name is made unique first and then used as both the control name and its display
            // name.
            String name = this.EnsureUniqueControlName(controlName); // Overriding method to ensure control names are unique.

            return this.CreateControl(guid, name, name, controlTypeInfo.Name);
        }

        /// <summary>
        /// Gets the name of a form panel avoiding possible duplicated names.
        /// </summary>
        /// <param name="requestedName">The requested name of the form panel.</param>
        /// <param name="panels">The form panels collection.</param>
        /// <returns>The requestedName or an amended name avoiding possible duplicated names</returns>
        private string GetUniquePanelName(string requestedName, SourceCode.Forms.Authoring.PanelCollection panels)
        {
            // The name is first passed through NameHelper.ProcessName, and uniqueness is checked
            // against that processed value.
            requestedName = SourceCode.Forms.Authoring.NameHelper.ProcessName(requestedName);

            if (panels.Count == 0 || !PanelNameExistsInPanelsCollection(requestedName, panels))
            {
                return requestedName;
            }

            // The first pass retries the unchanged name, which is already known to exist, so
            // suffixes start at _2: with Orders and Orders_2 taken, the result is Orders_3.
            int i = 0;
            string uniqueName;
            do
            {
                uniqueName = requestedName + (i == 0 ? string.Empty : "_" + (i + 1));
                i++;
            }
            while (PanelNameExistsInPanelsCollection(uniqueName, panels));

            return uniqueName;
        }

        /// <summary>
        /// Checks if a panel name exists in the PanelCollection
        /// </summary>
        /// <param name="name">The name of the panel to search.</param>
        /// <param name="panels">The form panels collection.</param>
        /// <returns>True if there is already a panel with the given name</returns>
        private bool PanelNameExistsInPanelsCollection(string name, SourceCode.Forms.Authoring.PanelCollection panels)
        {
            bool result = false;
            // Stops at the first match; String.Equals(string) is ordinal and case-sensitive, so
            // Orders and orders count as different names.
            for (int i = 0; i < panels.Count && !result; i++)
            {
                if (panels[i].Name.Equals(name))
                {
                    result = true;
                }
            }

            return result;
        }
    }
}
