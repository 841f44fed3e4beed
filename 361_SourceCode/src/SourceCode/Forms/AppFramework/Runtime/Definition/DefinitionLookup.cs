namespace SourceCode.Forms.AppFramework.Runtime.Definition
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using SourceCode.Forms.Client;
    using SourceCode.Forms.Client.Eventing;
    using SourceCode.Forms.Management;
    using SourceCode.Forms.Utilities;
    using SourceCode.Xml;

    /// <summary>
    /// Resolves controls, fields and names for forms and views, and rewrites mapping XML so control
    /// references carry their instance. It holds per-instance caches that are never evicted until
    /// Dispose. Nothing here locks, so one instance should not be shared across threads.
    /// </summary>
    internal class DefinitionLookup : IDisposable
    {
        private static readonly string _emptyGuidString = Guid.Empty.ToString();

        /// <summary>
        /// Key is the subform id. The value holds the referenced form or view id, whether that
        /// reference is a Form or a View, and the instance ids that open it.
        /// </summary>
        private Dictionary<Guid, Tuple<Guid, Type, List<Guid>>> _subformInstances;
        /// <summary>
        /// Forms and views share this one cache, keyed only by guid. Item3 is the view's source id,
        /// and it is always Guid.Empty for forms.
        /// </summary>
        private Dictionary<Guid, Tuple<string, string, Guid>> _infoCache;
        private Dictionary<Guid, IClientObject> _clientCache;
        private PerformanceLogger _perfLogger;
        private IDefinitionProvider _definitionProvider;

        /// <summary>
        /// The in-memory cache of name, display name and source information of forms and views
        /// </summary>
        private Dictionary<Guid, Tuple<string, string, Guid>> InfoCache
        {
            get
            {
                if (_infoCache == null)
                {
                    _infoCache = new Dictionary<Guid, Tuple<string, string, Guid>>();
                }

                return _infoCache;
            }
        }

        /// <summary>
        /// The in-memory cache of client objects (forms and views)
        /// </summary>
        private Dictionary<Guid, IClientObject> ClientCache
        {
            get
            {
                if (_clientCache == null)
                {
                    _clientCache = new Dictionary<Guid, IClientObject>();
                }

                return _clientCache;
            }
        }

        /// <summary>
        /// The dictionary holding the list of instances that a subform has
        /// </summary>
        private Dictionary<Guid, Tuple<Guid, Type, List<Guid>>> SubformInstances
        {
            get
            {
                if (_subformInstances == null)
                {
                    _subformInstances = new Dictionary<Guid, Tuple<Guid, Type, List<Guid>>>();
                }

                return _subformInstances;
            }
        }

        private PerformanceLogger PerfLogger
        {
            get
            {
                if (_perfLogger == null)
                {
                    _perfLogger = new PerformanceLogger();
                }

                return _perfLogger;
            }
        }

        /// <summary>
        /// Constructor which takes the definition provider
        /// and an optional container with which the cache is primed.
        /// </summary>
        internal DefinitionLookup(IDefinitionProvider definitionProvider, IClientObject clientObject)
        {
            _definitionProvider = definitionProvider;

            if (clientObject != null)
            {
                InitializeCacheForContainer(clientObject);
            }
        }

        internal void InitializeCacheForContainer(IClientObject clientObject)
        {
            // The container must implement IClientObjectWithGuid, or this cast throws. It is
            // stored unconditionally, so priming again replaces an earlier entry for the same
            // guid.
            ClientCache[((IClientObjectWithGuid)clientObject).Guid] = clientObject;
            if (clientObject is Form form)
            {
                foreach (ViewInstance viewInstance in form.ViewInstances)
                {
                    // Several instances can share a view. Only the first one is cached, and an
                    // entry that is already cached (including the container itself) is never
                    // replaced.
                    if (!ClientCache.ContainsKey(viewInstance.View.Guid))
                    {
                        ClientCache[viewInstance.View.Guid] = viewInstance.View;
                    }
                }
            }
        }

        /// <summary>
        /// Store the Instance ID (opening Instance ID in case of a subform with open in modal) function together with
        /// each FormID referenced by an Action (if the propertyName was set to 'FormID') or each ViewID (if the propertyName was set 'ViewID')
        /// referenced by an Action or SelectView action
        /// </summary>
        internal void PopulateSubItemDictionary(Event ev, Client.Eventing.Action action, string propertyName)
        {
            // A property that is missing or not a guid is ignored. Nothing is recorded for such an
            // action.
            if (Guid.TryParse(action.Properties[propertyName], out Guid refId))
            {
                Guid SubformID = action.SubFormGuid;
                Tuple<Guid, Type, List<Guid>> tuple;
                List<Guid> instanceIDs = null;
                // The first action seen for a subform fixes its referenced id and its Form or View
                // type. Later actions for the same subform only add instance ids, even if they
                // name a different form or view.
                if (!SubformInstances.TryGetValue(SubformID, out tuple))
                {
                    Type t = typeof(View);
                    // Any property name other than "FormID" is recorded as a View.
                    if (propertyName == "FormID")
                    {
                        t = typeof(Form);
                    }
                    instanceIDs = new List<Guid>();
                    tuple = new Tuple<Guid, Type, List<Guid>>(refId, t, instanceIDs);
                    SubformInstances.Add(SubformID, tuple);
                }
                else
                {
                    instanceIDs = tuple.Item3;
                }

                // Referenced actions add their instance only when the event is not itself inside a
                // subform. Otherwise the subform is registered with no opening instance from this
                // action.
                if (!action.IsReference || ev.SubFormGuid.Equals(Guid.Empty))
                {
                    // Keeps the instance list free of duplicates.
                    if (!instanceIDs.Contains(action.InstanceGuid))
                    {
                        instanceIDs.Add(action.InstanceGuid);
                    }
                }
            }
        }

        /// <summary>
        /// Locate the control with the given controlID, looking at each place that a SmartObject could be bound, and 
        /// finally resulting in the control being found or not.
        /// </summary>
        /// <param name="controlID">Target control id</param>
        /// <param name="form">Form which contains the event</param>
        /// <param name="view">View which contains the event (null if a form event)</param>
        /// <param name="evt">Event which contains the action</param>
        /// <param name="act">The action which applies to this control</param>
        /// <param name="instanceID">The current true instance id</param>
        /// <param name="subformID">The subform id (if applicable)</param>
        /// <returns>The complete combined control id (instance_controlid)</returns>
        internal string LocateControl(Guid controlID, Form form, View view, Event evt, Client.Eventing.Action act, Guid instanceID, Guid subformID)
        {
            // Four strategies run in order, and each runs only if the previous ones found nothing.
            // They are: the subform action, the subform event, the action or event instance, and
            // finally the containing view and form. Each strategy may set areaItemID, which
            // becomes the prefix of the combined id.
            var id = string.Empty;
            Control control = null;

            try
            {
                // Workout which instance this control should map to
                var areaItemID = Guid.Empty;
                if (subformID != Guid.Empty)
                {
                    // Subform action / event
                    control = LocateControlFromSubformAction(controlID, act, instanceID, ref areaItemID);

                    if (evt != null && control == null)
                    {
                        control = LocateControlFromSubformEvent(controlID, ref instanceID, subformID, ref areaItemID);
                    }
                }

                if (control == null && instanceID != Guid.Empty)
                {
                    control = LocateControlViaInstanceFromAction(controlID, form, act, instanceID, ref areaItemID);
                    if (control == null)
                    {
                        control = LocateControlViaInstanceFromEvent(controlID, form, instanceID, subformID, ref areaItemID);
                    }
                }

                if (control == null)
                {
                    // The containers are searched only if no earlier step assigned an area item.
                    // An area item found without a control is kept as the prefix.
                    if (areaItemID == Guid.Empty)
                    {
                        control = LocateControlFromContainers(controlID, form, view, ref instanceID, ref areaItemID);
                    }
                }

                // When the control is still unresolved, this may call LocateControl again with the
                // event's own instance and subform.
                id = ConstructCombinedControlId(controlID, form, view, evt, act, instanceID, subformID, control, areaItemID);
            }
            catch (Exception ex)
            {
                // Every failure is wrapped, including ones from the recursive retry. Nested
                // retries can therefore produce nested RuntimeExceptions.
                throw new RuntimeException("LocateControl", controlID, evt, form, view, ex);
            }
            finally
            {
                // Reset control as we don't know for sure which area/instance the control belongs to for the current event/action combo
                control = null;
            }

            // It is unlikely that we would have a match if we get back here! Return a composite base id 
            // since we will need to perform something on the control if its a post back
            return id.ToLowerInvariant();
        }

        /// <summary>
        /// Combine the area item id and the control id, retrying with the instance and subform of the event when the control was not found
        /// </summary>
        private string ConstructCombinedControlId(Guid controlID, Form form, View view, Event evt, Client.Eventing.Action act, Guid InstanceID, Guid SubformID, Control control, Guid areaItemID)
        {
            string combinedId;

            if (control != null)
            {
                // The combined id has the form "{areaItemID}_{controlID}". For a form-level
                // control, areaItemID stays Guid.Empty, so the prefix is the empty guid.
                combinedId = areaItemID + "_" + controlID;
            }
            else if (evt != null && (evt.InstanceGuid != InstanceID || evt.SubFormGuid != SubformID))
            {
                // Try again with the instance and subform of the containing event
                combinedId = LocateControl(controlID, form, view, evt, act, evt.InstanceGuid, evt.SubFormGuid);
            }
            else
            {
                RuntimeException.BuildMessage("LocateControl", controlID, evt, form, view);
                // When the control is not found, the id is still built, so post-back handling has
                // an id to act on.
                combinedId = areaItemID + "_" + controlID;
            }

            return combinedId;
        }

        /// <summary>
        /// Locate the control in the view, the form or any of the form's view instances
        /// </summary>
        private Control LocateControlFromContainers(Guid controlID, Form form, View view, ref Guid instanceID, ref Guid areaItemID)
        {
            // A view control takes precedence over a form control with the same id.
            Control control = view?.Controls[controlID];

            if (form != null && control == null)
            {
                control = form.Controls[controlID];
                if (control == null)
                {
                    // Only the first view instance containing the control is used. The instance id
                    // is then overwritten so the caller's ref sees it.
                    ViewInstance viewInstance = form.ViewInstances.FirstOrDefault(vi => vi.View.Controls.Contains(controlID));
                    if (viewInstance != null)
                    {
                        control = viewInstance.View.Controls[controlID];
                        instanceID = viewInstance.Guid;
                    }
                }
            }

            // Only view controls get an instance prefix. Form controls leave areaItemID unchanged.
            if (control?.View != null)
            {
                areaItemID = instanceID;
            }

            return control;
        }

        /// <summary>
        /// Locate the control via the instance, either on the form or on the form which the subform refers to
        /// </summary>
        private Control LocateControlViaInstanceFromEvent(Guid controlID, Form form, Guid instanceID, Guid subformID, ref Guid areaItemID)
        {
            Control control = null;

            // The form's own instance is checked before the subform registry.
            if (form != null && form.ViewInstances.Contains(instanceID))
            {
                control = form.ViewInstances[instanceID].View.Controls[controlID];
            }
            else if (subformID != Guid.Empty && SubformInstances.ContainsKey(subformID))
            {
                Tuple<Guid, Type, List<Guid>> subformInstance = SubformInstances[subformID];
                Guid referenceID = subformInstance.Item1;
                // Only subforms that reference a Form are searched here. View subforms are handled
                // in LocateControlFromSubformEvent.
                if (!Guid.Empty.Equals(referenceID) && subformInstance.Item2 == typeof(Form))
                {
                    control = GetControlFromFormID(referenceID, controlID, instanceID);
                    PerfLogger.Log(string.Format("GetControlFromFormID4 ({0};{1};{2})", referenceID, controlID, instanceID));
                }
            }

            if (control?.View != null)
            {
                areaItemID = instanceID;
            }

            return control;
        }

        /// <summary>
        /// Locate the control via the instance, using the form referenced by the action or else the given form
        /// </summary>
        private Control LocateControlViaInstanceFromAction(Guid controlID, Form form, Client.Eventing.Action act, Guid instanceID, ref Guid areaItemID)
        {
            Control control = null;

            if (act != null)
            {
                Guid formID;
                // A FormID on the action overrides the given form. The given form is used only
                // when the property is missing, invalid or empty.
                if (Guid.TryParse(act.Properties["FormID"], out formID) && !Guid.Empty.Equals(formID))
                {
                    control = GetControlFromFormID(formID, controlID, instanceID);
                    PerfLogger.Log(string.Format("GetControlFromFormID3 ({0};{1};{2})", formID, controlID, instanceID));
                }
                else if (form != null && form.ViewInstances.Contains(instanceID))
                {
                    control = form.ViewInstances[instanceID].View.Controls[controlID];
                }

                if (control != null && control.View != null)
                {
                    areaItemID = instanceID;
                }
            }

            return control;
        }

        /// <summary>
        /// Locate the control in the form or view which the subform refers to
        /// </summary>
        private Control LocateControlFromSubformEvent(Guid controlID, ref Guid instanceID, Guid subformID, ref Guid areaItemID)
        {
            Control control = null;

            if (SubformInstances.ContainsKey(subformID))
            {
                Tuple<Guid, Type, List<Guid>> subformInstance = SubformInstances[subformID];
                Guid referenceID = subformInstance.Item1;
                if (!Guid.Empty.Equals(referenceID))
                {
                    if (subformInstance.Item2.Equals(typeof(Form)))
                    {
                        control = GetControlFromFormID(referenceID, controlID, instanceID);
                        // The form's view instances are searched by area item only when no
                        // instance is known. On a match, areaItemID becomes the area item guid
                        // rather than the instance id.
                        if (control == null && instanceID.Equals(Guid.Empty))
                        {
                            control = GetControlFromFormViews(referenceID, controlID, out areaItemID);
                        }

                        PerfLogger.Log(string.Format("GetControlFromFormID2 ({0};{1};{2})", referenceID, controlID, instanceID));

                        // The areaItemID == Guid.Empty test stops this from overwriting an area
                        // item found by GetControlFromFormViews.
                        if (control != null && control.View != null && areaItemID == Guid.Empty)
                        {
                            areaItemID = instanceID;
                        }
                    }
                    else if (subformInstance.Item2.Equals(typeof(View)))
                    {
                        // For a view subform, areaItemID is not set, so any prefix must come from
                        // a later step.
                        control = GetControlFromViewID(referenceID, controlID);
                        PerfLogger.Log(string.Format("GetControlFromViewID2 ({0};{1})", referenceID, controlID));
                    }
                }
            }

            return control;
        }

        /// <summary>
        /// Locate the control in the form or view referenced by the subform action
        /// </summary>
        private Control LocateControlFromSubformAction(Guid controlID, Client.Eventing.Action act, Guid instanceID, ref Guid areaItemID)
        {
            Control control = null;

            if (act != null)
            {
                Guid itemID;
                if (Guid.TryParse(act.Properties["FormID"], out itemID) && !Guid.Empty.Equals(itemID))
                {
                    control = GetControlFromFormID(itemID, controlID, instanceID);
                    PerfLogger.Log(string.Format("GetControlFromFormID ({0};{1};{2})", itemID, controlID, instanceID));
                    if (control?.View != null)
                    {
                        areaItemID = instanceID;
                    }
                }
                else if (instanceID == Guid.Empty && Guid.TryParse(act.Properties["ViewID"], out itemID) && !Guid.Empty.Equals(itemID))
                {
                    control = GetControlFromViewID(itemID, controlID);
                    PerfLogger.Log(string.Format("GetControlFromViewID ({0};{1})", itemID, controlID));
                }
            }

            return control;
        }

        /// <summary>
        /// Locate the control, using the subform instance id when a subform is given
        /// </summary>
        /// <param name="controlID">Control which is being retrieved</param>
        /// <param name="form">The Form object containing the current event/action (if there is one)</param>
        /// <param name="view">The View object containing the current event/action (if there was one)</param>
        /// <param name="evt">The Event object containing the current action (if there is one)</param>
        /// <param name="act">The current Action (if there is one)</param>
        /// <param name="InstanceID">The InstanceID containing the control if this is known</param>
        /// <param name="SubformID">The SubformID holding the control if this is known</param>
        /// <param name="SubformInstanceID">The subform InstanceID holding the control if this is known</param>
        /// <returns>The complete combined control id (instance_controlid)</returns>
        internal string LocateControl(Guid controlID, Form form, View view, Event evt, Client.Eventing.Action act, Guid InstanceID, Guid SubformID, Guid SubformInstanceID)
        {
            // If subform information found then use the subform instance instead
            if (SubformID != Guid.Empty)
            {
                return LocateControl(controlID, form, view, evt, act, SubformInstanceID, SubformID);
            }

            // Otherwise just use the instanceID as supplied
            return LocateControl(controlID, form, view, evt, act, InstanceID, SubformID);
        }

        private T GetFromClientCache<T>(Guid guid) where T : IClientObject
        {
            // In the first instance attempt to load the item from the client cache
            IClientObject item;
            // Misses where the provider returns null are not cached, so each later call asks the
            // provider again.
            if (!ClientCache.TryGetValue(guid, out item))
            {
                item = _definitionProvider.GetItem<T>(guid);
                if (item != null)
                {
                    // Place the definition into the cache for subsequent calls
                    ClientCache[guid] = item;
                }
            }
            // If the guid is cached as a different object type (for example a View cached under a
            // guid requested as a Form), this cast throws InvalidCastException.
            return (T)item;
        }

        /// <summary>
        /// This method will determine the view instance for the given area and control
        /// </summary>
        /// <param name="formID">What form should the control be on</param>
        /// <param name="controlID">What Control is required</param>
        /// <param name="instanceID">Correct instance id for the given control</param>
        /// <returns>The desired control if found</returns>
        private Control GetControlFromFormViews(Guid formID, Guid controlID, out Guid instanceID)
        {
            Control control = null;
            instanceID = Guid.Empty;
            Form form = null;

            try
            {
                form = GetFromClientCache<Form>(formID);
                if (form != null)
                {
                    // Instances without a view or area item are skipped. Only the first instance
                    // containing the control is used.
                    ViewInstance viewInstance = form.ViewInstances.FirstOrDefault(vi => vi.View != null && vi.AreaItem != null && vi.View.Controls.Contains(controlID));
                    if (viewInstance != null)
                    {
                        // By using the areaitem guid we are ensuring a single instance of the view, so as to be independent of AreaItems which get get messed up!
                        instanceID = viewInstance.AreaItem.Guid;
                        control = viewInstance.View.Controls[controlID];
                    }
                }
            }
            catch (Exception ex)
            {
                throw new RuntimeException("Control could not be found in form view instances", controlID, null, form, null, ex);
            }

            return control;
        }

        /// <summary>
        /// Locates the control from view
        /// </summary>
        internal Control GetControlFromViewID(Guid viewID, Guid controlID)
        {
            Control control = null;
            View view = null;

            try
            {
                // Find the view and get the control
                view = GetFromClientCache<View>(viewID);
                if (view != null && view.Controls.Contains(controlID))
                {
                    control = view.Controls[controlID];
                }
            }
            catch (Exception ex)
            {
                throw new RuntimeException("Control could not be found in view", controlID, null, null, view, ex);
            }

            return control;
        }

        /// <summary>
        /// Locates the control from the formid
        /// </summary>
        internal Control GetControlFromFormID(Guid formID, Guid controlID, Guid instanceID)
        {
            Control control = null;

            // Find the form definition and check the event is in the form - if it is load the form id
            Form form = GetFromClientCache<Form>(formID);
            if (form != null)
            {
                try
                {
                    // The instance is checked before the form's own controls. A view control
                    // therefore wins over a form control with the same id when the instance is
                    // known.
                    if (instanceID != Guid.Empty && form.ViewInstances.Contains(instanceID))
                    {
                        control = form.ViewInstances[instanceID].View.Controls[controlID];
                    }
                    else if (form.Controls.Contains(controlID))
                    {
                        control = form.Controls[controlID];
                    }
                }
                catch (Exception ex)
                {
                    throw new RuntimeException("Control could not be found in form", controlID, null, form, null, ex);
                }
            }

            return control;
        }

        /// <summary>
        /// Load information about a form into a cache to free the thread up - don't need the whole form!
        /// </summary>
        /// <param name="guid">Guid of the form</param>
        /// <param name="propertyName">Will look for name or displayname</param>
        /// <returns>Returns requested info</returns>
        internal string FetchAndCacheFormInfo(Guid guid, string propertyName)
        {
            Tuple<string, string, Guid> info;
            // The result is cached whatever its outcome, including null names, so the provider and
            // the name resolver are asked at most once per guid.
            if (!InfoCache.TryGetValue(guid, out info))
            {
                string name, displayName;

                // Attempt to load form direct from the client cache
                IClientObject clientObject;
                if (ClientCache.TryGetValue(guid, out clientObject))
                {
                    // A cached object that is not a Form yields null names. Those nulls are then
                    // cached and returned.
                    Form form = clientObject as Form;
                    if (form != null)
                    {
                        name = form.Name;
                        displayName = form.DisplayName;
                    }
                    else
                    {
                        name = displayName = null;
                    }
                }
                else
                {
                    // Attempt to load form info definition
                    FormInfo formInfo = _definitionProvider.GetInfoItem<FormInfo>(guid);
                    if (formInfo != null)
                    {
                        name = formInfo.Name;
                        displayName = formInfo.DisplayName;
                        Logging.Instance.WriteToLog(LoggingCategoryType.Performance, "GetFormName info non-cached", "", "", LogType.Debug);
                    }
                    else
                    {
                        // Guid resolution service so we can show something to the user
                        // FormInfo was not found, so there may be a configuration issue with servers.component. This warning should help
                        Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, string.Format(global::Resources.ExceptionHandler.FormNotFound, guid.ToString()), LogType.Warning);
                        // The resolved name is used for both the name and the display name.
                        displayName = name = ConnectionClass.GetFormsHelper(global::SourceCode.Forms.Global.EnabledFeatures).ResolveGuidToName(guid, ItemType.Form);
                    }
                }
                info = new Tuple<string, string, Guid>(name, displayName, Guid.Empty);
                // InfoCache is shared with views. Once a guid is cached through either method, the
                // other method returns that cached entry.
                InfoCache.Add(guid, info);
            }

            // Return the requested information
            string upperPropName = propertyName.ToUpperInvariant();
            if (upperPropName == "DISPLAYNAME")
            {
                return info.Item2;
            }

            return info.Item1;
        }

        /// <summary>
        /// Load information about a view into a cache to free the thread up - don't need the whole view!
        /// </summary>
        /// <param name="guid">Guid of the view</param>
        /// <param name="propertyName">Will look for name/displayname/sourceguid</param>
        /// <returns>Returns requested info</returns>
        internal string FetchAndCacheViewInfo(Guid guid, string propertyName)
        {
            Tuple<string, string, Guid> info;
            if (!InfoCache.TryGetValue(guid, out info))
            {
                // Always cache on each passthrough to avoid loading the .XML every access request
                string name;
                string displayName;
                Guid sourceObjectId = Guid.Empty;

                // Attempt to load view direct from the client cache
                IClientObject clientObject;
                if (ClientCache.TryGetValue(guid, out clientObject))
                {
                    View view = clientObject as View;
                    if (view != null)
                    {
                        name = view.Name;
                        displayName = view.DisplayName;
                        if (view.Source != null)
                        {
                            // If SourceID is not a guid, TryParse leaves sourceObjectId as
                            // Guid.Empty.
                            Guid.TryParse(view.Source.SourceID, out sourceObjectId);
                        }
                    }
                    else
                    {
                        name = displayName = null;
                    }
                }
                else
                {
                    // Attempt to load view info definition
                    ViewInfo viewInfo = _definitionProvider.GetInfoItem<ViewInfo>(guid);
                    if (viewInfo != null)
                    {
                        name = viewInfo.Name;
                        displayName = viewInfo.DisplayName;
                        sourceObjectId = Guid.Empty;
                        if (viewInfo.Source != null)
                        {
                            Guid.TryParse(viewInfo.Source.SourceID, out sourceObjectId);
                        }

                        Logging.Instance.WriteToLog(LoggingCategoryType.Performance, "FetchAndCacheViewInfo info non-cached", "", "", LogType.Debug);
                    }
                    else
                    {
                        // Guid resolution service so we can show something to the user
                        // ViewInfo was not found, so there may be a configuration issue with servers.component. This warning should help
                        Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, string.Format(global::Resources.ExceptionHandler.ViewNotFound, guid.ToString()), LogType.Warning);
                        displayName = name = ConnectionClass.GetFormsHelper(global::SourceCode.Forms.Global.EnabledFeatures).ResolveGuidToName(guid, ItemType.View);
                    }
                }
                info = new Tuple<string, string, Guid>(name, displayName, sourceObjectId);
                InfoCache.Add(guid, info);
            }

            // Return the requested information
            switch (propertyName.ToUpperInvariant())
            {
                case "DISPLAYNAME":
                    return info.Item2;
                case "SOGUID":
                    // SOGUID returns the source id as a string, which is Guid.Empty for forms and
                    // for views without a source.
                    return info.Item3.ToString();
                default:
                    return info.Item1;
            }
        }

        /// <summary>
        /// Locate the instances that the subform is open in
        /// </summary>
        /// <param name="subformId">Id of the form in question</param>
        /// <param name="openingInstanceIDs">out parameter to return the set of instanceIDs</param>
        /// <returns>True if the subformInstances dictionary does NOT contain the subformId</returns>
        internal bool FindSubformInstanceValues(Guid subformId, out List<Guid> openingInstanceIDs)
        {
            openingInstanceIDs = null;
            // The return value is inverted: true means the subform is not registered and the list
            // is null. When it is registered, the list returned is the live cached list, not a
            // copy.
            bool notContains = !SubformInstances.TryGetValue(subformId, out Tuple<Guid, Type, List<Guid>> tuple);
            if (!notContains)
            {
                openingInstanceIDs = tuple.Item3;
            }

            return notContains;
        }

        /// <summary>
        /// Fetch the field from the view on the form that lives in this instance (or which we can resolve to be in this instance) and update the instance ID
        /// </summary>
        /// <param name="formID">Guid of the form where the control lives</param>
        /// <param name="fieldID">Guid of the field</param>
        /// <param name="currentInstanceID">Instance ID of the current action</param>
        /// <param name="instanceID">Instance ID of the view that is bound to this form</param>
        /// <param name="containerEvent">Instance which contains the currently location event/action</param>
        /// <returns>The field if it could be located on the form in this (or some other) instance</returns>
        internal Field GetFieldFromFormViews(Guid formID, Guid fieldID, string currentInstanceID, out Guid instanceID, Event containerEvent = null)
        {
            Field field = null;
            instanceID = Guid.Empty;

            // This is outside the try, so a failing lookup here is not wrapped in
            // RuntimeException.
            Form form = GetFromClientCache<Form>(formID);

            try
            {
                if (form != null)
                {
                    Guid currentInstanceIDGuid = Guid.Empty;
                    // An unparsable currentInstanceID leaves currentInstanceIDGuid empty. The
                    // current-instance check is then skipped, but the empty guid is still excluded
                    // in the final loop.
                    if (Guid.TryParse(currentInstanceID, out currentInstanceIDGuid))
                    {
                        // Check current Instance is valid for the same form and view (no subform async operations for us! too much overhead)
                        field = GetFormViewFieldAndInstance(fieldID, ref instanceID, form.ViewInstances[currentInstanceIDGuid]);
                    }

                    if (field == null)
                    {
                        if (containerEvent != null)
                        {
                            // Check action instance (remember this would have been set for us prior to the callback) for the same form / view
                            if (!containerEvent.InstanceGuid.Equals(Guid.Empty) && containerEvent.InstanceGuid != currentInstanceIDGuid)
                            {
                                field = GetFormViewFieldAndInstance(fieldID, ref instanceID, form.ViewInstances[containerEvent.InstanceGuid]);
                            }
                        }
                    }

                    if (field == null)
                    {
                        // Default to the first field found on the form
                        foreach (ViewInstance instance in form.ViewInstances.Where(instance => instance.View != null && instance.AreaItem != null && instance.Guid != currentInstanceIDGuid))
                        {
                            field = GetFormViewFieldAndInstance(fieldID, ref instanceID, instance);
                            if (field != null)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new RuntimeException("Field could not be found in form view instances", fieldID, null, form, null, ex);
            }

            return field;
        }

        private Field GetFormViewFieldAndInstance(Guid fieldID, ref Guid instanceID, ViewInstance viewInstance)
        {
            Field field = null;

            if (viewInstance != null)
            {
                // The first source that holds the field wins. instanceID changes only on a match,
                // so a miss leaves the caller's value alone.
                Source source = viewInstance.View.Sources.FirstOrDefault(s => s.Fields[fieldID] != null);
                if (source != null)
                {
                    field = source.Fields[fieldID];

                    // By using the areaitem guid we are ensuring a single instance of the view, so as to be independent of AreaItems which get get messed up!
                    instanceID = viewInstance.AreaItem.Guid;
                }
            }

            return field;
        }

        internal string FixComplexTypeAttributes(string originalXml, View view, Form form, Event evt, string instanceID, string itemType, string subformID = null, string subformInstanceID = null)
        {
            Guid subformGuid = Guid.Empty;
            // A real subform replaces the instance id for every mapping rewritten below.
            if (Guid.TryParse(subformID, out subformGuid) && subformGuid != Guid.Empty)
            {
                instanceID = subformInstanceID;
            }

            string adaptedString = originalXml;
            const string rootElement = "C";
            // The wrapper root lets fragments with several top-level elements parse as one
            // document. Whitespace is preserved so the unchanged parts round-trip.
            string rootXml = $"<{rootElement}>{originalXml}</{rootElement}>";
            XmlDocument adaptedXml = XmlExtensions.CreateXmlDocument(rootXml, preserveWhitespace: true);
            bool changed = false;
            try
            {
                // Order matters. Control ids are combined before the complex mappings get instance
                // ids. FormParameter instance ids are removed last, so nothing earlier can restore
                // them.
                changed = CorrectControlSourceIdInstances(view, form, evt, instanceID, itemType, subformID, adaptedXml, changed);
                changed = CorrectControlSourcePathInstances(view, form, evt, instanceID, itemType, subformID, adaptedXml, changed);

                changed = CorrectComplexSourceAttributes(form, evt, instanceID, itemType, subformID, adaptedXml, changed);
                changed = RemoveSourceInstanceIdForFormParameters(itemType, adaptedXml, changed);

                // When nothing matched, the original string is returned untouched rather than
                // being reserialised.
                if (changed)
                {
                    adaptedString = adaptedXml.SelectSingleNode(rootElement).InnerXml;
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, "Could not convert expressions with controls: " + ex.Message, LogType.Warning);
                // The failure is logged and then rethrown with its stack trace preserved. This
                // includes FormatException from a Control mapping whose SourceID is not a guid.
                throw;
            }

            return adaptedString;
        }

        private bool CorrectComplexSourceAttributes(Form form, Event evt, string instanceID, string itemType, string subformID, XmlDocument adaptedXml, bool changed)
        {
            const string ComplexSourceTypes = "@SourceType='ViewParameter' or @SourceType='Expression' or @SourceType='ViewField' or @SourceType='ControlField'";
            string sourceTypesXPath = $"//{itemType}[{ComplexSourceTypes}]";
            XmlNodeList expressionMappings = adaptedXml.SelectNodes(sourceTypesXPath);
            if (expressionMappings.Count > 0)
            {
                foreach (XmlElement mapping in expressionMappings)
                {
                    // If subform id is not specified in the mapping, fill it in with SubformID, if this was actually provided
                    string mappingSubformId = mapping.GetAttribute("SourceSubFormID");
                    // An existing non-empty SourceSubFormID is kept. Only a missing or empty one
                    // is filled in from subformID.
                    if (string.IsNullOrEmpty(mappingSubformId) || mappingSubformId == _emptyGuidString)
                    {
                        if (!string.IsNullOrEmpty(subformID) && subformID != _emptyGuidString)
                        {
                            mapping.SetAttribute("SourceSubFormID", subformID);
                        }
                    }

                    AdaptComplexSourceInstanceId(form, evt, instanceID, mapping);
                }

                changed = true;
            }

            return changed;
        }

        private void AdaptComplexSourceInstanceId(Form form, Event evt, string instanceID, XmlElement mapping)
        {
            string mappingSourceType = mapping.GetAttribute("SourceType");
            string mappingSourceID = mapping.GetAttribute("SourceID");

            bool exists = DetermineIfExpressionSourceIsForm(form, mappingSourceType, mappingSourceID);

            string mappingSourceInstanceId = mapping.GetAttribute("SourceInstanceID");
            // Form-level expressions and mappings that already name an instance are left without a
            // new instance.
            if (!exists && (string.IsNullOrEmpty(mappingSourceInstanceId) || mappingSourceInstanceId == _emptyGuidString))
            {
                if (!string.IsNullOrEmpty(instanceID) && instanceID != _emptyGuidString)
                {
                    if (mappingSourceType.Equals("ViewField", StringComparison.OrdinalIgnoreCase))
                    {
                        if (form != null && Guid.TryParse(mappingSourceID, out Guid parsedGuid) && !parsedGuid.Equals(Guid.Empty))
                        {
                            // ViewField mappings use the instance of the area item that actually
                            // holds the field, not instanceID directly. When no field is found, no
                            // attribute is set.
                            GetFieldFromFormViews(form.Guid, new Guid(mappingSourceID), instanceID, out Guid currentInstanceId, evt);
                            if (!currentInstanceId.Equals(Guid.Empty))
                            {
                                mapping.SetAttribute("SourceInstanceID", currentInstanceId.ToString());
                            }
                        }
                    }
                    else
                    {
                        mapping.SetAttribute("SourceInstanceID", instanceID);
                    }
                }
            }

            // Remove the instance ID from attribute mapping if this points to a subview
            if (!string.IsNullOrEmpty(mapping.GetAttribute("SourceInstanceID")) && IsSubview(mapping.GetAttribute("SourceSubFormID")))
            {
                mapping.RemoveAttribute("SourceInstanceID");
            }
        }

        internal bool DetermineIfExpressionSourceIsForm(Form form, string mappingSourceType, string mappingSourceID)
        {
            // Determine if the SourceID that the action mapping points to is a Form expression
            var exists = false;
            // Only the "Expression" source type is matched here, and the comparison is case
            // sensitive. The expression guid itself is compared case-insensitively.
            if (form != null && mappingSourceType.Equals("Expression") && !string.IsNullOrEmpty(mappingSourceID) && form.Expressions.Count > 0)
            {
                exists = form.Expressions.FirstOrDefault(e => string.Equals(e.Guid.ToString(), mappingSourceID, StringComparison.InvariantCultureIgnoreCase)) != null;
            }

            return exists;
        }

        internal bool RemoveSourceInstanceIdForFormParameters(string itemType, XmlDocument adaptedXml, bool changed)
        {
            // Get mappings with SourceType="FormParameter"
            // When we have a form with a control bound to a SmartObject property that takes in a Form parameter as its source, then we need to remove the SourceInstanceID
            string itemXPath = "//" + itemType + "[@SourceType='FormParameter' and (@SourceInstanceID)]";
            XmlNodeList inputList = adaptedXml.SelectNodes(itemXPath);
            if (inputList.Count > 0)
            {
                foreach (XmlElement inputMapping in inputList)
                {
                    inputMapping.RemoveAttribute("SourceInstanceID");
                }

                changed = true;
            }

            return changed;
        }

        private bool CorrectControlSourcePathInstances(View view, Form form, Event evt, string instanceID, string itemType, string subformID, XmlDocument adaptedXml, bool changed)
        {
            // Get mappings that could have controls and no specific source instance id or sub form instance id
            // NOTE: sub form instance ID should always be accompanied by source subform id
            string sourcePathInstanceTypeXPath = "//" + itemType + "[@SourceType='ControlProperty' or @SourceType='ControlField'][(@SourcePath)]";
            XmlNodeList sourcePathInstanceMappings = adaptedXml.SelectNodes(sourcePathInstanceTypeXPath);
            if (sourcePathInstanceMappings.Count > 0)
            {
                foreach (XmlElement sourcePathMapping in sourcePathInstanceMappings)
                {
                    if (Guid.TryParse(sourcePathMapping.GetAttribute("SourcePath"), out Guid sourceId))
                    {
                        // For the instance, SourceSubFormInstanceID takes precedence, then
                        // SourceInstanceID, then the caller's instance id.
                        Guid combinedInstanceId = GetControlInstanceId(instanceID, sourcePathMapping);
                        Guid combinedSourceSubFormId = GetControlDetailFromAttribute("SourceSubFormID", subformID, sourcePathMapping);
                        string combinedControlID = LocateControl(sourceId, form, view, evt, null, combinedInstanceId, combinedSourceSubFormId);
                        sourcePathMapping.SetAttribute("SourcePath", combinedControlID);
                        VerifyRemovalOfSourceInstanceId(sourcePathMapping, combinedControlID);
                    }
                }

                changed = true;
            }

            return changed;
        }

        private bool CorrectControlSourceIdInstances(View view, Form form, Event evt, string instanceID, string itemType, string subformID, XmlDocument adaptedXml, bool changed)
        {
            // NOTE: sub form instance ID should always be accompanied by source subform id

            // Get mappings for direct control
            string controlSourceTypeXPath = "//" + itemType + "[@SourceType='Control']";
            XmlNodeList controlSourceMappings = adaptedXml.SelectNodes(controlSourceTypeXPath);
            if (controlSourceMappings.Count > 0)
            {
                foreach (XmlElement controlMapping in controlSourceMappings)
                {
                    // Correct the control with the complete id using the raw data just provided
                    Guid sourceId = new Guid(controlMapping.GetAttribute("SourceID"));
                    Guid combinedInstanceId = GetControlInstanceId(instanceID, controlMapping);
                    Guid combinedSourceSubFormId = GetControlDetailFromAttribute("SourceSubFormID", subformID, controlMapping);

                    // Work out whether the mapping is pointing at a subview control which should not have had instance added to complex mapping, which we need to strip out 
                    // Cannot do this for subform controls since it seems that for a subform, instanceid and ControlId are never populated, ever.
                    if (form == null && view != null && this.GetControlFromViewID(view.Guid, sourceId) != null)
                    {
                        combinedInstanceId = Guid.Empty;
                    }

                    string combinedControlID = LocateControl(sourceId, form, view, evt, null, combinedInstanceId, combinedSourceSubFormId);
                    // The SourceInstanceID check depends only on the combined id. Doing it before
                    // or after the SourceID rewrite has the same effect.
                    VerifyRemovalOfSourceInstanceId(controlMapping, combinedControlID);
                    controlMapping.SetAttribute("SourceID", combinedControlID);
                }

                changed = true;
            }

            return changed;
        }

        private void VerifyRemovalOfSourceInstanceId(XmlElement element, string combinedControlID)
        {
            // An empty-guid prefix means the control resolved without an instance, so no instance
            // id should remain.
            if (combinedControlID.StartsWith(_emptyGuidString))
            {
                element.RemoveAttribute("SourceInstanceID");
            }
            else if (!string.IsNullOrEmpty(element.GetAttribute("SourceInstanceID")) && IsSubview(element.GetAttribute("SourceSubFormID")))
            {
                element.RemoveAttribute("SourceInstanceID");
            }
        }

        private Guid GetControlInstanceId(string instanceID, XmlElement element)
        {
            // SourceSubFormInstanceID wins when it is a non-empty guid. Otherwise the choice falls
            // back to SourceInstanceID and then to the caller's instance id.
            if (!Guid.TryParse(element.GetAttribute("SourceSubFormInstanceID"), out Guid combinedInstanceId) || combinedInstanceId == Guid.Empty)
            {
                // Adapt the control id to use instance ID from the event
                combinedInstanceId = GetControlDetailFromAttribute("SourceInstanceID", instanceID, element);
            }

            return combinedInstanceId;
        }

        private Guid GetControlDetailFromAttribute(string attributeName, string originalValue, XmlElement element)
        {
            // The attribute wins when it is a non-empty guid. Otherwise originalValue is used. For
            // example, a missing attribute with originalValue "abc" yields Guid.Empty.
            if (!Guid.TryParse(element.GetAttribute(attributeName), out Guid detail) || detail == Guid.Empty)
            {
                if (!Guid.TryParse(originalValue, out detail) || detail == Guid.Empty)
                {
                    detail = Guid.Empty;
                }
            }

            return detail;
        }

        internal static void AddTextElement(XmlDocument xmlDocument, XmlElement xmlContainer, string name, string value)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(name);
            xmlElement.InnerText = value;
            xmlContainer.AppendChild(xmlElement);
        }

        /// <summary>
        /// Check in the subforminstance list to see if the subformId is a View or a Subform
        /// </summary>
        /// <param name="subformId"></param>
        /// <returns></returns>
        internal bool IsSubview(string subformId)
        {
            bool isSubview = false;

            // Unregistered or unparsable ids count as not a subview.
            if (Guid.TryParse(subformId, out Guid subformIdGuid) && SubformInstances.ContainsKey(subformIdGuid))
            {
                isSubview = SubformInstances[subformIdGuid].Item2 == typeof(View);
            }

            return isSubview;
        }

        #region IDisposable Members

        /// <summary>
        /// Clear the caches
        /// </summary>
        public void Dispose()
        {
            // Clean up the cache that this DefinitionLookup instance was using
            if (_clientCache != null)
            {
                _clientCache.Clear();
                _clientCache = null;
            }

            if (_infoCache != null)
            {
                _infoCache.Clear();
                _infoCache = null;
            }

            if (_subformInstances != null)
            {
                _subformInstances.Clear();
                _subformInstances = null;
            }
        }

        #endregion IDisposable Members
    }
}
