using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using System.Security.Principal;
using System.Text;
using SourceCode.Data;
using SourceCode.Data.Sql;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Design;
using SourceCode.Forms.Design.Upgrading;
using SourceCode.Forms.Management;
using SourceCode.Forms.Management.Filters;
using SourceCode.Forms.Utilities;
using SourceCode.Framework;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SmartObjects.Client;
using SourceCode.ComponentModel;
using Resources = SourceCode.Runtime.Services.Forms.Properties.Resources;
using SourceCode.ComponentModel.Services;
using FormsConstants = SourceCode.Runtime.Services.Forms.Constants;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using View = SourceCode.Forms.Authoring.View;
using Condition = SourceCode.Forms.Authoring.Eventing.Condition;
using ValidationPattern = SourceCode.Forms.Management.ValidationPattern;
using SourceCode.Runtime.Services.Forms.Factories;
using SourceCode.Runtime.Services.Forms.Properties;
using SourceCode.Text.RegularExpressions;

namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>
    /// This is a MEF export with a shared creation policy, so one instance serves every importer in
    /// its container. All caches read through _formsSessionCache and the lazily built connections
    /// belong to that instance.
    /// </summary>
    [Export(typeof(IFormsSessionData))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FormsSessionData : IFormsSessionData, IDisposable, IRuleInfoProvider
    {
        #region Fields

        [Import(typeof(IServerMarshaling))]
        internal IServerMarshaling _serverMarshaling;

        [Import(typeof(IFormsSessionCache))]
        internal IFormsSessionCache _formsSessionCache;

        [Import(typeof(ILogger))]
        internal ILogger _logger;

        [Import(typeof(IQueryContext))]
        private IQueryContext _queryContext;

        [Import(typeof(IFormsFindReference))]
        private IFormsFindReference _findReference;

        private string _sessionConnectionString;
        private FormsManager _formsManager;
        private SmartObjectClientServer _smartObjectClientServer;
        internal bool? _hasControlDeploymentRights;
        private IDataAccessProvider _provider;
        private ICustomControlFactory _customControlFactory;

        private bool _disposed;

        #endregion Fields

        #region Properties

        private string SessionConnectionString
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(GetType().FullName);

                if (string.IsNullOrEmpty(_sessionConnectionString))
                {
                    _sessionConnectionString = GetSessionConnnectionString();
                }

                return _sessionConnectionString;
            }
        }

        public BaseAPIConnection SessionConnection
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(GetType().FullName);

                // A dropped or never-opened connection is replaced on the next access, not at the
                // time of failure. Callers holding an older reference keep the stale object.
                if (_sessionConnection == null || !_sessionConnection.IsConnected)
                {
                    _sessionConnection = GetSessionConnection();
                }

                return _sessionConnection;
            }
        }
        internal BaseAPIConnection _sessionConnection;

        public FormsManager FormsManager
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(GetType().FullName);

                // Tracks whether the manager got a new connection during this call.
                // ImpersonateUser only needs to run again then, because a connection it has
                // already used keeps the session owner's identity.
                var impersonate = false;
                if (_formsManager == null || _formsManager.IsDisposed)
                {
                    _formsManager = new FormsManager { Connection = SessionConnection };
                    impersonate = true;
                }

                // This also covers a manager that was just created, in case SessionConnection
                // handed back a connection that failed to open.
                if (_formsManager.Connection == null || !_formsManager.Connection.IsConnected)
                {
                    _formsManager.Connection = SessionConnection;
                    impersonate = true;
                }

                if (impersonate)
                {
                    // Impersonating the session owner's FQN makes server-side calls, such as
                    // check-out and deploy, run as the user rather than as the service.
                    _formsManager.ImpersonateUser(_serverMarshaling.GetSessionManagerContext().CurrentSessionOwner.FQN);
                }

                return _formsManager;
            }
            // The internal setter lets a FormsManager be supplied from outside. The getter still
            // reconnects and impersonates it when its connection is not live.
            internal set => _formsManager = value;
        }

        public SmartObjectClientServer SmartObjectClientServer
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException(GetType().FullName);

                if (_smartObjectClientServer == null)
                {
                    _smartObjectClientServer = new SmartObjectClientServer { Connection = SessionConnection };
                }

                // The SmartObject client does not impersonate; it only gets reattached to a live
                // session connection.
                if (_smartObjectClientServer.Connection == null || !_smartObjectClientServer.Connection.IsConnected)
                {
                    _smartObjectClientServer.Connection = SessionConnection;
                }
                return _smartObjectClientServer;
            }
        }

        public MergeProvider MergeProvider { get; set; }

        public ICustomControlFactory CustomControlFactory
        {
            get
            {
                if (_customControlFactory == null)
                {
                    // The factory is created on first use with this instance as its session data.
                    // Dispose releases it.
                    _customControlFactory = new CustomCustomControlFactory(this, _findReference, _logger);
                }

                return _customControlFactory;
            }
            internal set => _customControlFactory = value;
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// MEF uses the parameterless constructor. Image queries then go through the default SQL
        /// data access provider.
        /// </summary>
        public FormsSessionData()
        {
            _provider = SqlDataAccessProvider.Default;
        }

        /// <summary>
        /// This overload lets another IDataAccessProvider back the direct image queries in
        /// GetImages. A null provider is rejected up front, so CreateDac never receives one.
        /// </summary>
        public FormsSessionData(IDataAccessProvider provider)
        {
            if (provider == null) throw new ArgumentNullException(nameof(provider));

            _provider = provider;
        }

        #endregion Constructors

        #region IFormsSessionData Methods

        #region IRuleInfoProvider Members

        /// <summary>
        /// If RuleHelper cannot build a friendly name, the failure is logged and the rule's own
        /// name is used. This method only throws for a null event.
        /// </summary>
        public string GetRuleDisplayName(Event eventitem, bool includeStateName)
        {
            if (eventitem == null) throw new ArgumentNullException(nameof(eventitem));

            string displayName = null;
            // A new RuleHelper is built on every call, and getting SessionConnection here may open
            // a connection.
            var helper = new RuleHelper(SessionConnection, this);

            try
            {
                displayName = helper.GetEventFriendlyName(eventitem, true);
            }
            catch (Exception ex)
            {
                _logger.LogExceptionInfo(new Exception(string.Format(Resources.RuleHelperUnableToRetrieveFriendlyNameException, ex.Message), ex));

                // If the Friendly name could not be determined it will return the GUID as a string.
                // GetRuleName does not return the Friendly name.

                displayName = eventitem.GetRuleName();
            }
            finally
            {
                helper = null;
            }

            // The state name is appended only when the event has a state with a non-empty name.
            if (includeStateName)
            {
                // Display the state name as well
                if (eventitem.State != null && !string.IsNullOrEmpty(eventitem.State.Name))
                {
                    displayName = string.Format(Resources.GetRuleDisplayNameWithStateName, displayName, eventitem.State.GetStateName());
                }
            }

            _logger.LogDebugInfo("FormsSessionData", "GetRuleDisplayName()", string.Format(Resources.LoggingItemReturnValue, displayName));

            return displayName;
        }

        public string GetActionDisplayName(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            string displayName = null;
            var helper = new RuleHelper(SessionConnection, this);

            try
            {
                // Same fallback pattern: a RuleHelper failure is logged and the action's own name
                // is returned.
                displayName = helper.GetActionFriendlyName(action);
            }
            catch (Exception ex)
            {
                _logger.LogExceptionInfo(new Exception(string.Format(Resources.RuleHelperUnableToRetrieveFriendlyNameException, ex.Message), ex));

                // If the Friendly name could not be determined it will return the GUID as a string.
                // GetActionName does not return the Friendly name.

                displayName = action.GetActionName();
            }
            finally
            {
                helper = null;
            }

            _logger.LogDebugInfo("FormsSessionData", "GetActionDisplayName()", string.Format(Resources.LoggingItemReturnValue, displayName));

            return displayName;
        }

        public string GetHandlerDisplayName(Handler handler)
        {
            if (handler == null) throw new ArgumentNullException(nameof(handler));

            string displayName = null;
            var helper = new RuleHelper(SessionConnection, this);

            try
            {
                // Same fallback pattern: a RuleHelper failure is logged and the handler's own name
                // is returned.
                displayName = helper.GetHandlerFriendlyName(handler);
            }
            catch (Exception ex)
            {
                _logger.LogExceptionInfo(new Exception(string.Format(Resources.RuleHelperUnableToRetrieveFriendlyNameException, ex.Message), ex));

                // If the Friendly name could not be determined it will return the GUID as a string.
                // GetHandlerName does not return the Friendly name.

                displayName = handler.GetHandlerName();
            }
            finally
            {
                helper = null;
            }

            _logger.LogDebugInfo("FormsSessionData", "GetHandlerDisplayName()", string.Format(Resources.LoggingItemReturnValue, displayName));

            return displayName;
        }

        public string GetConditionDisplayName(Condition condition)
        {
            if (condition == null) throw new ArgumentNullException(nameof(condition));

            string displayName = null;
            var helper = new RuleHelper(SessionConnection, this);

            try
            {
                // Same fallback pattern: a RuleHelper failure is logged and the condition's own
                // name is returned.
                displayName = helper.GetConditionFriendlyName(condition);
            }
            catch (Exception ex)
            {
                _logger.LogExceptionInfo(new Exception(string.Format(Resources.RuleHelperUnableToRetrieveFriendlyNameException, ex.Message), ex));

                // If the Friendly name could not be determined it will return the GUID as a string.
                // GetConditionName does not return the Friendly name.

                displayName = condition.GetConditionName();
            }
            finally
            {
                helper = null;
            }

            _logger.LogDebugInfo("FormsSessionData", "GetConditionDisplayName()", string.Format(Resources.LoggingItemReturnValue, displayName));

            return displayName;
        }

        #endregion IRuleInfoProvider Members

        /// <summary>
        /// Gets the full display name of a handler. If the handler has multiple conditions, it will return these combined in a human readable format.
        /// </summary>
        /// <param name="handler">Handler to get full display name for.</param>
        /// <returns>Human readable, possible multiple condition assessing returning the full display name.</returns>
        public string GetHandlerFullDisplayName(Handler handler)
        {
            if (handler == null) throw new ArgumentNullException(nameof(handler));

            var displayName = string.Empty;

            // Ensure this handler has condition(s) available
            if (handler.Conditions != null && handler.Conditions.Count > 0)
            {
                // Conditions are folded left in order. For A, B and C the result is
                // Combine(Combine(A, B), C). Conditions with an empty name are skipped, so if all
                // are empty the result is an empty string.
                foreach (Condition condition in handler.Conditions)
                {
                    var conditionDisplayName = GetConditionDisplayName(condition);

                    // Yea.. sure is a condition display name.
                    if (!string.IsNullOrEmpty(conditionDisplayName))
                    {
                        // Combine if we have multiple conditions, else just assign proper display name.
                        displayName = string.IsNullOrEmpty(displayName) ? conditionDisplayName : string.Format(Resources.GetHandlerFullDisplayNameConditionsCombine, displayName, conditionDisplayName);
                    }
                }
            }
            else
            {
                // No conditions, then we just return the handler name.
                displayName = GetHandlerDisplayName(handler);
            }

            return displayName;
        }

        /// <summary>
        /// Gets the full display name of an action. If the action has a handler with multiple conditions, it will return these combined in a human readable format.
        /// </summary>
        /// <param name="action">Action to get full display name for.</param>
        /// <returns>Human readable, possible multiple condition assessing returning the full display name.</returns>
        public string GetActionFullDisplayName(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            // Get full display string for the action itself.
            var actionDisplayName = GetActionDisplayName(action);

            // Handler text is only built when the handler has at least one condition. A handler
            // without conditions adds nothing to the action's name.
            var handlerCombineDisplayName = string.Empty;

            // If this action has a handler with one or more conditions
            if (action.Handler != null && action.Handler.Conditions != null && action.Handler.Conditions.Count > 0)
            {
                // Get full display string for the handler and all it's conditions.
                handlerCombineDisplayName = GetHandlerFullDisplayName(action.Handler);
            }

            // If we have both the action display name and the handlerCombine display name do final combining.
            if (!string.IsNullOrEmpty(actionDisplayName) && !string.IsNullOrEmpty(handlerCombineDisplayName))
            {
                // The handler's condition text comes first in the format arguments, and the
                // action's name second.
                return string.Format(Resources.GetActionFullDisplayNameCombineActionAndHandler, handlerCombineDisplayName, actionDisplayName);
            }

            // Check to see if we have either of display names and return that.
            if (!string.IsNullOrEmpty(actionDisplayName) && string.IsNullOrEmpty(handlerCombineDisplayName))
            {
                return actionDisplayName;
            }

            if (string.IsNullOrEmpty(actionDisplayName) && !string.IsNullOrEmpty(handlerCombineDisplayName))
            {
                return handlerCombineDisplayName;
            }

            // Null, not an empty string, is returned when neither part produced text.
            return null;
        }

        /// <summary>
        /// Gets a value indicating whether the method is a view system method.
        /// </summary>
        /// <param name="methodName">Method to inspect.</param>
        /// <returns>True if the view is a system view, otherwise false.</returns>
        public bool IsViewSystemMethod(string methodName)
        {
            // An empty string is rejected with ArgumentNullException as well as null.
            if (string.IsNullOrEmpty(methodName)) throw new ArgumentNullException(nameof(methodName));

            var isSystem = FormsHelper.IsViewSystemMethod(methodName);

            _logger.LogDebugInfo("FormsSessionData", "IsViewSystemMethod()", string.Format(Resources.LoggingItemReturnValue, isSystem.ToString()));

            return isSystem;
        }

        /// <summary>
        /// This is used to validate the deployed forms, views and style profiles for logging purposes.
        /// It basically calls the FormsManager.ValidateCheckedInContexts method and removes the contexts from the session cache.
        /// </summary>
        /// <param name="contexts">List of forms, views and style profiles to reference.</param>
        public void PostDeploymentValidation(List<Context> contexts)
        {
            // The method is meant to be called after deployment. Contexts that have been checked
            // in are validated on the server in one call.
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            _logger.LogDebugInfo("FormsSessionData", "PostDeploymentValidateContexts()", null);

            if (contexts.Count > 0)
            {
                FormsManager.ValidateCheckedInContexts(contexts);

                // Cached authoring and management entries for each deployed form or view are
                // evicted, so the next read loads the deployed state from the server.
                foreach (var context in contexts)
                {
                    switch (context.ContextType)
                    {
                        case ContextType.Form:

                            _formsSessionCache.AuthoringForm.Remove(context.Guid.ToString());
                            _formsSessionCache.ManagementFormInfo.Remove(context.Guid.ToString());
                            break;

                        case ContextType.View:

                            _formsSessionCache.AuthoringView.Remove(context.Guid.ToString());
                            _formsSessionCache.ManagementViewInfo.Remove(context.Guid.ToString());
                            break;
                    }

                    // We are not cacheing style profiles for validation purposes at this time
                }
            }
        }

        #region Custom Control Types

        /// <summary>
        /// Gets the file information for the specified control type.
        /// </summary>
        /// <param name="controlType">Control type to inspect.</param>
        /// <returns>Files for the specifiec control type.</returns>
        public FileInfoCollection GetControlTypeFileInfoCollection(ControlTypeInfo controlType)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            var fic = new FileInfoCollection();

            ControlTypeExplorer cte = GetControlTypeExplorer();

            if (cte != null)
            {
                // Files are resolved by hash against the explorer's file collection. Hashes not
                // found there are skipped, so the result may hold fewer entries than the control
                // type lists.
                foreach (var ctfc in controlType.Implementations.Select(i => i.Files))
                {
                    foreach (var ctf in ctfc)
                    {
                        FileInfo fi = cte.Files[ctf.Hash];

                        if (fi != null)
                            fic.Add(fi);
                    }
                }
            }

            return fic;
        }

        public ControlTypeInfo GetControlType(string name)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            IEnumerable<ControlTypeInfo> controlTypes = GetControlTypes();

            if (controlTypes != null)
            {
                _logger.LogDebugInfo("FormsSessionData", "GetControlType()", string.Format(Resources.LoggingGetControlTypeWithName, name));

                // The name match is exact and case-sensitive. If several control types share a
                // name, the first in explorer order is returned.
                return controlTypes.Where(c => c.Name == name).FirstOrDefault();
            }

            return null;
        }

        public IEnumerable<ControlTypeInfo> GetControlTypes()
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            // The method never returns null. When the explorer or its list is missing, a warning
            // is logged and an empty list is returned.
            IList<ControlTypeInfo> controlTypes = new List<ControlTypeInfo>();
            ControlTypeExplorer cte = GetControlTypeExplorer();

            if (cte != null)
            {
                if (cte.ControlTypes != null)
                {
                    _logger.LogDebugInfo("FormsSessionData", "GetControlTypes()", string.Format(Resources.LoggingControlTypesReturnedCount, cte.ControlTypes.Count.ToString()));

                    controlTypes = cte.ControlTypes.ToList();
                }
                else
                {
                    _logger.LogWarningInfo("FormsSessionData", "GetControlTypes()", Resources.LoggingControlTypeControlTypesExplorerNull);
                }
            }
            else
            {
                _logger.LogWarningInfo("FormsSessionData", "GetControlTypes()", Resources.LoggingControlTypeExplorerNull);
            }

            return controlTypes;
        }

        /// <summary>
        /// Checks whether the control types have been cached in the session or not.
        /// True if cache exists, false if there is nothing in the cache for this session.
        /// </summary>
        /// <returns></returns>
        public bool IsControlTypesCached()
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            string sessionCookie = _serverMarshaling.GetSessionManagerContext().CurrentSessionCookie;

            return _formsSessionCache.ControlTypeExplorer.
                Where(c => c.Key == sessionCookie).
                Select(c => c.Value).FirstOrDefault() != null;
        }

        /// <summary>
        /// Returns the control types associated with the current session.
        /// If the control types exist in the cache, it will return from there otherwise it will build up the cache and return control types from there on.
        /// </summary>
        /// <returns>List of control types</returns>
        public ControlTypeExplorer GetControlTypeExplorer()
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            string sessionCookie = _serverMarshaling.GetSessionManagerContext().CurrentSessionCookie;

            // Control type explorers are cached per session cookie. Separate sessions sharing the
            // same cache each load their own copy.
            var cte = _formsSessionCache.ControlTypeExplorer.Where(c => c.Key == sessionCookie).Select(c => c.Value).FirstOrDefault();

            // Check if the control types are not cached for the current session, if not pull them from the server
            if (cte == null)
            {
                cte = FormsManager.GetControlTypes();
                // The explorer is cached even when the server returned null, and the lookup treats
                // a null value as missing. A later call will therefore ask the server again.
                _formsSessionCache.ControlTypeExplorer.Add(sessionCookie, cte);
            }

            return cte;
        }

        public void DeployControlType(ControlTypeInfo controlType, FileInfoCollection files)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (controlType == null) throw new ArgumentNullException(nameof(controlType));
            if (files == null) throw new ArgumentNullException(nameof(files));

            // The server copy is found by control type name through the session's cached explorer.
            ControlTypeInfo serverControlType = GetControlType(controlType.Name);

            if (serverControlType != null)
            {
                // The server's identifiers are copied onto the incoming control type, its
                // implementations and its files. SaveControlType then updates the existing records
                // instead of adding new ones.
                controlType.Guid = serverControlType.Guid;

                //Assign the guids
                foreach (var sci in serverControlType.Implementations)
                {
                    // Implementations are paired only when both FullName and Platform match.
                    // Unmatched incoming implementations keep their own Guid.
                    var ci = controlType.Implementations.FirstOrDefault(i => i.FullName.Equals(sci.FullName) && i.Platform.Equals(sci.Platform));

                    if (ci != null)
                        ci.Guid = sci.Guid;

                    foreach (var sctf in sci.Files)
                    {
                        // Files are paired by content hash. A file whose hash is not on the server
                        // keeps its incoming Guid.
                        if (files.Contains(sctf.Hash))
                        {
                            files[sctf.Hash].Guid = sctf.Guid;
                        }
                    }
                }

                FormsManager.SaveControlType(controlType, files);
            }
            else
            {
                FormsManager.CreateControlType(controlType, files);
            }

            // The session's cached explorer is dropped after a save or create, so the next
            // GetControlTypeExplorer call reloads the changed control type from the server.
            string sessionCookie = _serverMarshaling.GetSessionManagerContext().CurrentSessionCookie;
            _formsSessionCache.ControlTypeExplorer.Remove(sessionCookie);
        }

        #endregion Custom Control Types

        #region Fonts

        /// <summary>
        /// All of these explorer wrappers are iterators, so the disposed check and the server call
        /// happen on first enumeration, not when the method is called.
        /// </summary>
        public IEnumerable<Font> GetFonts()
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            FontExplorer fe = FormsManager.GetFonts();

            if (fe != null)
            {
                foreach (Font f in fe.Fonts)
                    yield return f;
            }
        }

        public void DeployFont(Font font)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (font == null) throw new ArgumentNullException(nameof(font));

            // Get the fonts on the server
            var f = GetFonts().GetFont(font.Name);

            if (f != null)
            {
                // If the deployment font has a different id than the font we found on the server update the deployment font with the correct id
                if (!font.Guid.Equals(f.Guid))
                {
                    font.Guid = f.Guid;
                }
            }

            FormsManager.SetFont(font);
        }

        #endregion Fonts

        #region Forms

        public IEnumerable<FormInfo> GetForms(Criteria criteria)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            var forms = criteria == null ? FormsManager.GetForms() : FormsManager.GetForms(criteria);

            if (forms != null)
            {
                foreach (var f in forms.Forms)
                    yield return f;
            }
        }

        public bool HasControlDeploymentRights()
        {
            // The rights check reaches the server once per instance. The answer is reused for the
            // instance's lifetime, even after the manager reconnects.
            if (!_hasControlDeploymentRights.HasValue)
                _hasControlDeploymentRights = FormsManager.HasControlDeploymentRights();

            return _hasControlDeploymentRights.Value;
        }

        /// <summary>
        /// Gets the information for a specific form.
        /// </summary>
        /// <param name="guid">Unique identifier for the form to return.</param>
        /// <returns>Information about the specified form.</returns>
        public FormInfo GetFormInfo(Guid guid)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            // Guid.Empty short-circuits to null without touching the cache or the server.
            if (guid != Guid.Empty)
            {
                // Check if the Form exists in the Cache
                FormInfo formInfo = _formsSessionCache.ManagementFormInfo.Where(av => av.Key == guid.ToString()).Select(av => av.Value).FirstOrDefault();

                if (formInfo == null)
                {
                    // No it doesnt, Hit the server and grab it.
                    formInfo = FormsManager.GetForm(guid);

                    if (formInfo != null)
                    {
                        // Cache entries are keyed by the Guid string whether the lookup was by
                        // Guid or by name. Name lookups scan the values instead.
                        _formsSessionCache.ManagementFormInfo.Add(formInfo.Guid.ToString(), formInfo);
                        _logger.LogDebugInfo("FormsSessionData", "GetFormInfo()", string.Format(Resources.LoggingLoadFormInfoFromServer, guid));
                    }
                }
                else
                {
                    _logger.LogDebugInfo("FormsSessionData", "GetFormInfo()", string.Format(Resources.LoggingLoadFormInfoFromCache, guid));
                }

                return formInfo;
            }

            return null;
        }

        /// <summary>
        /// Gets the information for a specific form.
        /// </summary>
        /// <param name="name">Name of the form to return.</param>
        /// <returns>Information about the specified form.</returns>
        public FormInfo GetFormInfo(string name)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            if (!string.IsNullOrEmpty(name))
            {
                // Check if the Form exists in the Cache
                var formInfo = _formsSessionCache.ManagementFormInfo.Where(av => av.Value.Name == name).Select(av => av.Value).FirstOrDefault();

                if (formInfo == null)
                {
                    // No it doesnt, Hit the server and grab it.
                    formInfo = FormsManager.GetForm(name);

                    if (formInfo != null)
                    {
                        _formsSessionCache.ManagementFormInfo.Add(formInfo.Guid.ToString(), formInfo);
                        _logger.LogDebugInfo("FormsSessionData", "GetFormInfo()", string.Format(Resources.LoggingLoadFormInfoFromServer, name));
                    }
                }
                else
                {
                    _logger.LogDebugInfo("FormsSessionData", "GetFormInfo()", string.Format(Resources.LoggingLoadFormInfoFromCache, name));
                }

                return formInfo;
            }

            return null;
        }

        public Form GetForm(string name, int version)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            if (!string.IsNullOrEmpty(name))
            {
                // Check if the Form exists in the Cache
                var form = _formsSessionCache.AuthoringForm.Where(af => af.Value.Name == name).Select(af => af.Value).FirstOrDefault();


                if (form == null)
                {
                    var definition = GetFormDefinition(Guid.Empty, name, version);

                    // Nothing in Definition return null
                    if (!string.IsNullOrEmpty(definition))
                    {
                        // Definition filled return that bad boy.
                        form = DefinitionUtility.LoadForm(SessionConnection, definition);

                        if (form != null)
                        {
                            _formsSessionCache.AuthoringForm.Add(form.Guid.ToString(), form);
                            _logger.LogDebugInfo("FormsSessionData", "GetForm()", string.Format(Resources.LoggingLoadFormFromServer, name));
                        }
                    }
                }
                else
                    _logger.LogDebugInfo("FormsSessionData", "GetForm()", string.Format(Resources.LoggingLoadFormFromCache, name));

                return form;
            }

            return null;
        }

        public Form GetForm(Guid guid, int version)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            if (guid != Guid.Empty)
            {
                // Check if the Form exists in the Cache
                var form = _formsSessionCache.AuthoringForm.Where(af => af.Key == guid.ToString()).Select(af => af.Value).FirstOrDefault();

                if (form == null)
                {
                    var definition = GetFormDefinition(guid, null, version);

                    // Nothing in Definition return null
                    if (!string.IsNullOrEmpty(definition))
                    {
                        // Definition filled return that bad boy.
                        form = DefinitionUtility.LoadForm(SessionConnection, definition);

                        if (form != null)
                        {
                            _formsSessionCache.AuthoringForm.Add(form.Guid.ToString(), form);
                            _logger.LogDebugInfo("FormsSessionData", "GetForm()", string.Format(Resources.LoggingLoadFormFromServer, guid));
                        }
                    }
                }
                else
                    _logger.LogDebugInfo("FormsSessionData", "GetForm()", string.Format(Resources.LoggingLoadFormFromCache, guid));

                return form;
            }

            return null;
        }

        public string GetFormDefinition(Guid guid, string name, int version)
        {
            // At least one of guid and name is required. When both are given, the guid wins and
            // the name is ignored.
            if (guid == Guid.Empty && string.IsNullOrEmpty(name)) throw new ArgumentOutOfRangeException(nameof(guid));

            string definition = null;

            if (guid != Guid.Empty)
            {
                // The version is passed through unchanged; GetForm(Guid) passes -1 for it.
                definition = FormsManager.GetFormDefinition(guid, version, false);
            }
            else
            {
                if (!string.IsNullOrEmpty(name))
                {
                    definition = FormsManager.GetFormDefinition(name, version, false);
                }
            }

            return definition;
        }

        public void DeployForm(Form form, bool checkIn, bool skipReferenceValidation = true)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (form == null) throw new ArgumentNullException(nameof(form));

            // See if this form already exists and that it isnt already checked in to us
            bool formCheckedOutByCurrentUser = false;

            if (FormsManager.CheckFormExists(form.Guid))
            {
                FormInfo formInfo = FormsManager.GetForm(form.Guid);

                if (formInfo != null)
                {
                    if (!formInfo.IsCheckedOut)
                    {
                        FormsManager.CheckOutForm(form.Guid);
                        // Only a check-out made here is recorded. The catch below must not undo a
                        // check-out the user already held before this call.
                        formCheckedOutByCurrentUser = true;
                    }
                    else if (!formInfo.CheckedOutBy.Equals(_serverMarshaling.GetSessionManagerContext().CurrentSessionOwner.FQN, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new Exception(string.Format(Resources.DeployFormCheckedOutException, formInfo.CheckedOutBy));
                    }
                }
            }

            // Go deploy the thang
            try
            {
                // Deploy is given the form's XML, not the object. The checkIn flag decides whether
                // the form is left checked out after a successful deploy.
                FormsManager.Deploy(form.ToXml(), null, checkIn, skipReferenceValidation);
            }
            catch
            {
                // Undo anything we did before rethrowing this exception
                if (formCheckedOutByCurrentUser)
                {
                    FormsManager.UndoFormCheckOut(form.Guid);
                }
                throw;
            }
        }

        /// <summary>
        /// Checks whether a Form exists on the server with the specified unique identifier.
        /// </summary>
        /// <param name="guid">Unique identifier for the Form.</param>
        /// <returns>True if the Form exists, otherwise false.</returns>
        public bool CheckFormExists(Guid guid)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            return FormsManager.CheckFormExists(guid);
        }

        /// <summary>
        /// Checks whether a Form on the Server already exists or not.
        /// </summary>
        /// <param name="name">Name of the Form to check.</param>
        /// <returns>True if the Form exists, otherwise false.</returns>
        public bool CheckFormExists(string name)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            return FormsManager.CheckFormExists(name);
        }

        public void UndoFormsCheckOut(IEnumerable<Guid> forms)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (forms == null) throw new ArgumentNullException(nameof(forms));

            // An empty sequence skips the server call. The sequence is enumerated once here and
            // again by the manager.
            if (forms.Any())
            {
                FormsManager.UndoFormsCheckOut(forms);
            }
        }

        #endregion Forms

        #region Images

        public Image GetImage(long id)
        {
            // Attempt to get the Image from the Cache.
            var fi = _formsSessionCache.Image.Where(i => i.Value.ID == id).Select(i => i.Value).FirstOrDefault();

            // Nothing returned from the cache, pull it from the server and put it in the cache.
            if (fi == null)
            {
                // Both the image content and its checksum are requested, so the cached entry can
                // satisfy later lookups by id, name or checksum.
                fi = GetImages(id: id, includeImage: true, includeImageCheckSum: true).FirstOrDefault();

                if (fi != null)
                {
                    // Image cache entries are keyed by Name regardless of which overload loaded
                    // them.
                    _formsSessionCache.Image.Add(fi.Name, fi);
                    _logger.LogDebugInfo("FormsSessionData", "GetImage()", string.Format(Resources.LoggingLoadImageFromServer, fi.Name));
                }
            }
            else
            {
                _logger.LogDebugInfo("FormsSessionData", "GetImage()", string.Format(Resources.LoggingLoadImageFromCache, fi.Name));
            }

            return fi;
        }

        public Image GetImage(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));

            // Attempt to get the Image from the Cache.
            var fi = _formsSessionCache.Image.Where(i => i.Value.Name == name).Select(i => i.Value).FirstOrDefault();

            // Nothing returned from the cache, pull it from the server and put it in the cache.
            if (fi == null)
            {
                fi = GetImages(name: name, includeImage: true, includeImageCheckSum: true).FirstOrDefault();

                if (fi != null)
                {
                    _formsSessionCache.Image.Add(fi.Name, fi);
                    _logger.LogDebugInfo("FormsSessionData", "GetImage()", string.Format(Resources.LoggingLoadImageFromServer, fi.Name));
                }
            }
            else
            {
                _logger.LogDebugInfo("FormsSessionData", "GetImage()", string.Format(Resources.LoggingLoadImageFromCache, fi.Name));
            }

            return fi;
        }

        public Image GetImage(int checkSum)
        {
            // Zero is refused because GetImages uses it for images whose checksum was not loaded,
            // so it cannot identify an image.
            if (checkSum == 0) throw new ArgumentNullException(nameof(checkSum));

            // Attempt to get the Image from the Cache.
            var fi = _formsSessionCache.Image.Where(i => i.Value.ImageCheckSum == checkSum).Select(i => i.Value).FirstOrDefault();

            // Nothing returned from the cache, pull it from the server and put it in the cache.
            if (fi == null)
            {
                fi = GetImages(checkSum: checkSum, includeImage: true, includeImageCheckSum: true).FirstOrDefault();

                if (fi != null)
                {
                    _formsSessionCache.Image.Add(fi.Name, fi);
                    _logger.LogDebugInfo("FormsSessionData", "GetImage()", string.Format(Resources.LoggingLoadImageFromServer, fi.Name));
                }
            }
            else
            {
                _logger.LogDebugInfo("FormsSessionData", "GetImage()", string.Format(Resources.LoggingLoadImageFromCache, fi.Name));
            }

            return fi;
        }

        /// <summary>
        /// This is an iterator, so nothing runs until enumeration starts, including the disposed
        /// check. The Dac and reader stay open until enumeration ends or the enumerator is
        /// disposed; FirstOrDefault disposes it after the first row.
        /// </summary>
        public IEnumerable<Image> GetImages(long? id = null, string name = null, int? checkSum = null, bool includeImage = false, bool includeImageCheckSum = false)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            // Each filter that is set adds one clause. The first one present opens with WHERE and
            // the rest with AND. For example, id 5 and name Logo give " WHERE ID=5 AND Name =
            // 'Logo'".
            var sqlWhere = new StringBuilder();

            if (id.HasValue)
            {
                sqlWhere.Append(string.Format(" {0} ID={1}", string.IsNullOrEmpty(sqlWhere.ToString()) ? "WHERE" : "AND", id));
            }

            if (name != null)
            {
                sqlWhere.Append(string.Format(" {0} ", string.IsNullOrEmpty(sqlWhere.ToString()) ? "WHERE" : "AND"));

                // A name containing '*' is turned into a LIKE pattern. Any other name is an exact
                // match. Single quotes are doubled in both cases so the value stays inside its
                // string literal.
                if (name.Contains('*'))
                {
                    sqlWhere.Append(string.Format("Name LIKE '{0}'", name.WildcardToSqlLike(WildcardOptions.IncludeEscapeSequence).Replace("'", "''")));
                }
                else
                {
                    sqlWhere.Append(string.Format("Name = '{0}'", name.Replace("'", "''")));
                }
            }

            if (checkSum.HasValue)
            {
                // The filter compares against CHECKSUM(Image) computed on the server. It matches
                // images by content rather than by ID or name.
                sqlWhere.Append(string.Format(" {0} CHECKSUM(Image)={1}", string.IsNullOrEmpty(sqlWhere.ToString()) ? "WHERE" : "AND", checkSum));
            }

            // ORDER BY NAME, ID makes the result order deterministic. When several rows match,
            // FirstOrDefault in the GetImage overloads picks the lowest ID of the alphabetically
            // first name.
            string sql = string.Format("SELECT ID, Name, Description{0}{1} FROM FormsImage{2} ORDER BY NAME, ID", includeImage ? ", Image" : string.Empty, includeImageCheckSum ? ", CHECKSUM(Image) as ImageCheckSum" : string.Empty, sqlWhere.ToString());

            using (var dac = CreateDac())
            {
                using (var reader = dac.ExecuteReader(CommandType.Text, sql))
                {
                    while (reader.Read())
                    {
                        var fi = new Image
                        {
                            ID = reader.GetPropertyValue<long>("ID"),
                            Name = reader.GetPropertyValue<string>("Name"),
                            Description = reader.GetPropertyValue<string>("Description"),
                            ImageXml = includeImage ? reader.GetPropertyValue<string>("Image") : null,
                            ImageCheckSum = includeImageCheckSum ? reader.GetPropertyValue<int>("ImageCheckSum") : 0,
                        };

                        yield return fi;
                    }
                }
            }
        }

        private Dac CreateDac()
        {
            // Every call opens a fresh Dac on the same configured database name. The caller's
            // using block closes it.
            return new Dac(_provider, "SmartBoxDB");
        }

        /// <summary>
        /// Saves the specified Image to the server. If name already exists it will update that Image otherwise it will create a new one.
        /// </summary>
        /// <param name="image">Image to save to the server.</param>
        public void SaveImage(Image image)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (image == null) throw new ArgumentNullException(nameof(image));

            // An existing image with the same name is looked up first. Its ID is copied onto the
            // new image, so Save updates that record instead of creating a second image with the
            // same name.
            var _image = GetImages(name: image.Name).FirstOrDefault();

            if (_image != null)
            {
                image.ID = _image.ID;
            }

            try
            {
                using (var so = SmartObjectClientServer.GetSmartObject("FormsImage"))
                {
                    if (so != null)
                    {
                        so.MethodToExecute = so.Methods["Save"].Name;

                        if (_image != null)
                        {
                            // ID is only set when a match was found. With no ID, the Save method
                            // creates a new record.
                            so.Properties["ID"].Value = _image.ID.ToString();
                        }

                        so.Properties["Name"].Value = image.Name;
                        so.Properties["Description"].Value = image.Description;
                        so.Properties["Image"].Value = image.ImageXml;

                        SmartObjectClientServer.ExecuteScalar(so);
                    }
                }
            }
            catch (SmartObjects.Client.SmartObjectException ex)
            {
                // SmartObject errors are converted into the exception from CreateFriendlyException
                // before they leave this method. Callers do not see the raw SmartObjectException.
                throw ex.CreateFriendlyException();
            }
        }

        #endregion Images

        #region Themes

        public IEnumerable<Theme> GetThemes()
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            ThemeExplorer te = FormsManager.GetThemes();

            if (te != null)
            {
                foreach (Theme t in te.Themes)
                    yield return t;
            }
        }

        #endregion Themes

        #region Style Profiles

        /// <summary>
        /// Deploys the Style Profile object to the server.
        /// </summary>
        /// <param name="styleProfile">Authoring.StyleProfile to deploy.</param>
        /// <param name="checkIn">True to check the style profile in after deploying, otherwise false.</param>
        public void DeployStyleProfile(StyleProfile styleProfile, bool checkIn, bool skipReferenceValidation = true)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (styleProfile == null) throw new ArgumentNullException(nameof(styleProfile));

            // See if this style profile already exists and that it isnt already checked in to us
            bool styleProfileCheckedOutByCurrentUser = false;

            if (FormsManager.CheckStyleProfileExists(styleProfile.Guid))
            {
                // GetStyleProfileInfo is not cached, so this always reflects the server's current
                // check-out state.
                StyleProfileInfo styleProfileInfo = GetStyleProfileInfo(styleProfile.Guid);

                if (!styleProfileInfo.IsCheckedOut)
                {
                    FormsManager.CheckOutStyleProfile(styleProfile.Guid);
                    styleProfileCheckedOutByCurrentUser = true;
                }
                else if (!styleProfileInfo.CheckedOutBy.Equals(_serverMarshaling.GetSessionManagerContext().CurrentSessionOwner.FQN, StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(string.Format(Resources.DeployStyleProfileCheckedOutException, styleProfileInfo.CheckedOutBy));
                }
            }

            // Go deploy the thang
            try
            {
                FormsManager.Deploy(styleProfile.ToXml(), null, checkIn, skipReferenceValidation);
            }
            catch
            {
                // Undo anything we did before rethrowing this exception
                if (styleProfileCheckedOutByCurrentUser)
                {
                    FormsManager.UndoStyleProfileCheckOut(styleProfile.Guid);
                }
                throw;
            }
        }

        /// <summary>
        /// Gets a list of all the Style Profiles available to the current user.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<StyleProfileInfo> GetStyleProfiles()
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            StyleProfileExplorer spe = FormsManager.GetStyleProfiles();

            if (spe != null)
            {
                foreach (StyleProfileInfo sp in spe.StyleProfiles) yield return sp;
            }
        }

        /// <summary>
        /// Gets the StyleProfileInfo for the specified Style Profile ID.
        /// </summary>
        /// <param name="guid">Unique identifier for the Style Profile.</param>
        /// <returns>Style Profile information for the specified Style Profile ID.</returns>
        public StyleProfileInfo GetStyleProfileInfo(Guid guid)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            return FormsManager.GetStyleProfile(guid);
        }

        /// <summary>
        /// Gets the StyleProfileInfo for the specified Style Profile name.
        /// </summary>
        /// <param name="name">Name of the Style Profile.</param>
        /// <returns>Style Profile information for the specified Style Profile name.</returns>
        public StyleProfileInfo GetStyleProfileInfo(string name)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            return FormsManager.GetStyleProfile(name);
        }

        public StyleProfile GetStyleProfile(string name)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            // Style profile definitions are not cached. An empty or missing definition gives null
            // rather than an empty profile.
            var definition = FormsManager.GetStyleProfileDefinition(name);
            if (string.IsNullOrEmpty(definition))
                return null;

            return new StyleProfile(definition, true);
        }

        /// <summary>
        /// Checks whether a Style Profile on the Server already exists or not.
        /// </summary>
        /// <param name="name">Name of the Style Profile to check.</param>
        /// <returns>True if the style profile exists, otherwise false.</returns>
        public bool CheckStyleProfileExists(string name)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            return FormsManager.CheckStyleProfileExists(name);
        }

        #endregion Style Profiles

        #region Validation Patterns

        public void DeployValidationPattern(ValidationPattern validationPattern)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (validationPattern == null) throw new ArgumentNullException(nameof(validationPattern));

            FormsManager.SetValidationPattern(validationPattern);
        }

        public IEnumerable<ValidationPattern> GetValidationPatterns()
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            ValidationPatternExplorer vpe = FormsManager.GetValidationPatterns();

            if (vpe != null)
            {
                foreach (ValidationPattern vp in vpe.ValidationPatterns) yield return vp;
            }
        }

        #endregion Validation Patterns

        #region Views

        public IEnumerable<ViewInfo> GetViews(Criteria criteria)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            ViewExplorer views = criteria == null ? FormsManager.GetViews() : FormsManager.GetViews(criteria);

            if (views != null)
            {
                foreach (ViewInfo v in views.Views)
                    yield return v;
            }
        }

        /// <summary>
        /// Gets the information for a specific view.
        /// </summary>
        /// <param name="guid">Unique identifier for the view to return.</param>
        /// <returns>Information about the specified view.</returns>
        public ViewInfo GetViewInfo(Guid guid)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            if (guid != Guid.Empty)
            {
                // Check if the View exists in the Cache
                ViewInfo viewInfo = _formsSessionCache.ManagementViewInfo.Where(av => av.Key == guid.ToString()).Select(av => av.Value).FirstOrDefault();

                if (viewInfo == null)
                {
                    // No it doesnt, Hit the server and grab it.
                    viewInfo = FormsManager.GetView(guid);

                    if (viewInfo != null)
                    {
                        _formsSessionCache.ManagementViewInfo.Add(viewInfo.Guid.ToString(), viewInfo);
                        _logger.LogDebugInfo("FormsSessionData", "GetViewInfo()", string.Format(Resources.LoggingLoadViewInfoFromServer, guid));
                    }
                }
                else
                {
                    _logger.LogDebugInfo("FormsSessionData", "GetViewInfo()", string.Format(Resources.LoggingLoadViewInfoFromCache, guid));
                }

                return viewInfo;
            }

            return null;
        }

        /// <summary>
        /// Gets the information for a specific view.
        /// </summary>
        /// <param name="name">Name of the view to return.</param>
        /// <returns>Information about the specified view.</returns>
        public ViewInfo GetViewInfo(string name)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            if (!string.IsNullOrEmpty(name))
            {
                // Check if the View exists in the Cache
                ViewInfo viewInfo = _formsSessionCache.ManagementViewInfo.Where(av => av.Value.Name == name).Select(av => av.Value).FirstOrDefault();

                if (viewInfo == null)
                {
                    // No it doesnt, Hit the server and grab it.
                    viewInfo = FormsManager.GetView(name);

                    if (viewInfo != null)
                    {
                        _formsSessionCache.ManagementViewInfo.Add(viewInfo.Guid.ToString(), viewInfo);
                        _logger.LogDebugInfo("FormsSessionData", "GetViewInfo()", string.Format(Resources.LoggingLoadViewInfoFromServer, name));
                    }
                }
                else
                {
                    _logger.LogDebugInfo("FormsSessionData", "GetViewInfo()", string.Format(Resources.LoggingLoadViewInfoFromCache, name));
                }

                return viewInfo;
            }

            return null;
        }

        /// <summary>
        /// Gets the view associated with the specified name.
        /// </summary>
        /// <param name="name">Name of the view to retrieve.</param>
        /// <param name="version">Version of the view to retrieve.</param>
        /// <returns></returns>
        public View GetView(string name, int version)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            if (!string.IsNullOrEmpty(name))
            {
                // Check if the View exists in the Cache
                View view = _formsSessionCache.AuthoringView.Where(av => av.Value.Name == name).Select(av => av.Value).FirstOrDefault();

                if (view == null)
                {
                    var definition = GetViewDefinition(Guid.Empty, name, version);

                    // Nothing in Definition return null
                    if (!string.IsNullOrEmpty(definition))
                    {
                        // Definition filled return that bad boy.
                        view = DefinitionUtility.LoadView(SessionConnection, definition);

                        if (view != null)
                        {
                            _formsSessionCache.AuthoringView.Add(view.Guid.ToString(), view);
                            _logger.LogDebugInfo("FormsSessionData", "GetView()", string.Format(Resources.LoggingLoadViewFromServer, name));
                        }
                    }
                }
                else
                    _logger.LogDebugInfo("FormsSessionData", "GetView()", string.Format(Resources.LoggingLoadViewFromCache, name));

                return view;
            }

            return null;
        }

        /// <summary>
        /// Gets the view associated with the specified id.
        /// </summary>
        /// <param name="guid">Guid of the view to retrieve.</param>
        /// <param name="version">Version of the view to retrieve.</param>
        /// <returns></returns>
        public View GetView(Guid guid, int version)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            if (guid != Guid.Empty)
            {
                // Check if the View exists in the Cache
                View view = _formsSessionCache.AuthoringView.Where(av => av.Key == guid.ToString()).Select(av => av.Value).FirstOrDefault();

                if (view == null)
                {
                    var definition = GetViewDefinition(guid, null, version);

                    // Nothing in Definition return null
                    if (!string.IsNullOrEmpty(definition))
                    {
                        // Definition filled return that bad boy.
                        view = DefinitionUtility.LoadView(SessionConnection, definition);

                        if (view != null)
                        {
                            _formsSessionCache.AuthoringView.Add(view.Guid.ToString(), view);
                            _logger.LogDebugInfo("FormsSessionData", "GetView()", string.Format(Resources.LoggingLoadViewFromServer, guid));
                        }
                    }
                }
                else
                    _logger.LogDebugInfo("FormsSessionData", "GetView()", string.Format(Resources.LoggingLoadViewFromCache, guid));

                return view;
            }

            return null;
        }

        public string GetViewDefinition(Guid guid, string name, int version)
        {
            // Same rule as for forms: one identifier is required, and the guid takes precedence
            // over the name.
            if (guid == Guid.Empty && string.IsNullOrEmpty(name)) throw new ArgumentOutOfRangeException(nameof(guid));

            string definition = null;

            if (guid != Guid.Empty)
            {
                definition = FormsManager.GetViewDefinition(guid, version, false);
            }
            else
            {
                if (!string.IsNullOrEmpty(name))
                {
                    definition = FormsManager.GetViewDefinition(name, version, false);
                }
            }

            return definition;
        }

        public void DeployView(View view, bool checkIn, bool skipReferenceValidation = true)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (view == null) throw new ArgumentNullException(nameof(view));

            // See if this view already exists and that it isnt already checked in to us
            bool viewCheckedOutByCurrentUser = false;

            if (FormsManager.CheckViewExists(view.Guid))
            {
                // As for forms, view info is read from the server, so IsCheckedOut and
                // CheckedOutBy reflect the current check-out state.
                ViewInfo viewInfo = FormsManager.GetView(view.Guid);

                if (viewInfo != null)
                {
                    if (!viewInfo.IsCheckedOut)
                    {
                        FormsManager.CheckOutView(view.Guid);
                        viewCheckedOutByCurrentUser = true;
                    }
                    else if (!viewInfo.CheckedOutBy.Equals(_serverMarshaling.GetSessionManagerContext().CurrentSessionOwner.FQN, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new Exception(string.Format(Resources.DeployViewCheckedOutException, viewInfo.CheckedOutBy));
                    }
                }
            }

            // Go deploy the thang
            try
            {
                FormsManager.Deploy(view.ToXml(), null, checkIn, skipReferenceValidation);
            }
            catch
            {
                // Undo any check out we did before rethrowing this exception
                if (viewCheckedOutByCurrentUser)
                {
                    FormsManager.UndoViewCheckOut(view.Guid);
                }
                throw;
            }
        }

        /// <summary>
        /// Checks whether a View exists on the server with the specified unique identifier.
        /// </summary>
        /// <param name="guid">Unique identifier for the View.</param>
        /// <returns>True if the View exists, otherwise false.</returns>
        public bool CheckViewExists(Guid guid)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            return FormsManager.CheckViewExists(guid);
        }

        /// <summary>
        /// Checks whether a View on the Server already exists or not.
        /// </summary>
        /// <param name="name">Name of the View to check.</param>
        /// <returns>True if the View exists, otherwise false.</returns>
        public bool CheckViewExists(string name)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            return FormsManager.CheckViewExists(name);
        }

        public void UndoViewsCheckOut(IEnumerable<Guid> views)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (views == null) throw new ArgumentNullException(nameof(views));

            // Count() walks the whole sequence only to test for emptiness, and the manager
            // enumerates it again.
            if (views.Count() > 0)
            {
                FormsManager.UndoViewsCheckOut(views);
            }
        }

        #endregion Views

        #region IFormsFactory Methods

        /// <summary>
        /// Gets the latest form with the specified unique identifier.
        /// </summary>
        /// <param name="guid">Unique identifier for the form to return.</param>
        /// <returns>The form, or null if it could not be found.</returns>
        public Form GetForm(Guid guid)
        {
            // Passes -1 as the version; only the cache and the server give that value any meaning.
            return GetForm(guid, -1);
        }

        IEnumerable<ControlTypeInfo> IRuleInfoProvider.GetControlTypes()
        {
            return GetControlTypes();
        }

        public View GetView(Guid guid)
        {
            return GetView(guid, -1);
        }

        #endregion IFormsFactory Methods

        #endregion IFormsSessionData Methods

        #region IModelReferenceManager

        public bool TryGetSmartMethodDisplayName(Guid smartObjectGuid, string methodName, out string displayName)
        {
            displayName = null;
            // ConstructDummyIfNotFound lets a missing SmartObject produce a placeholder reference
            // rather than null. The method lookup below then decides whether any display name
            // exists.
            var smartObjectType = _findReference.FindReferenceSmartObject(smartObjectGuid, GetItemOptions.CreateInclude(null, GetItemOptions.Default), FindOptionFlags.ConstructDummyIfNotFound);

            if (smartObjectType != null)
            {
                var typeReference = smartObjectType.FindParentTargetOfType<TypeRef>();

                if (typeReference != null)
                {
                    // The method is addressed in a namespace nested under the SmartObject type
                    // name with a final "Methods" segment.
                    var ns = new FormalNamespace(
                        new FormalNamespace(
                            FormalNamespace.Parse("urn:SourceCode/SmartObjects/SmartObject"), 
                        typeReference.Name), "Methods");
                    var methodRef = new MethodRef(typeReference, methodName, ns.ToString(), null);
                    var methodResult = _queryContext.GetItem(GetItemOptions.CreateInclude(methodRef));

                    if (methodResult != null && methodResult.Result != null)
                    {
                        // An empty DisplayName falls back to the method's Name.
                        var method = (MemberItemBase)methodResult.Result;
                        displayName = !string.IsNullOrEmpty(method.DisplayName) ? method.DisplayName : method.Name;
                    }
                }
            }

            // Success means a non-empty name was found, not merely that the lookups returned
            // objects.
            return !string.IsNullOrEmpty(displayName);
        }

        public bool TryGetSmartObjectDisplayName(Guid smartObjectGuid, out string displayName)
        {
            displayName = null;
            PropertyRef smartObjectType = _findReference.FindReferenceSmartObject(smartObjectGuid, GetItemOptions.CreateInclude(null, GetItemOptions.Default), FindOptionFlags.ConstructDummyIfNotFound);

            if (smartObjectType != null)
            {
                TypeRef typeReference = smartObjectType.FindParentTargetOfType<TypeRef>();

                if (typeReference != null)
                {
                    var smartObject = _queryContext.FindItems(QueryItemOptions.CreateInclude(typeReference)).Result as TypeRef;

                    if (smartObject != null)
                    {
                        displayName = smartObject.DisplayName;
                    }
                }
            }

            // Unlike the method lookup, there is no fallback to Name here. A SmartObject without a
            // display name reports failure.
            return !string.IsNullOrEmpty(displayName);
        }

        public bool TryGetActivityDisplayName(string processFullName, string activityName, out string displayName)
        {
            if (string.IsNullOrEmpty(processFullName)) throw new ArgumentNullException(nameof(processFullName));
            if (string.IsNullOrEmpty(activityName)) throw new ArgumentNullException(nameof(activityName));

            displayName = null;
            // The activity is addressed as the process full name and the activity name joined by a
            // backslash. FindOptionFlags.None means no placeholder is built, so an unknown
            // activity returns false.
            var authoringActivity = _findReference.FindReferenceProcessActivity(string.Format("{0}\\{1}", processFullName, activityName), GetItemOptions.CreateInclude(null, GetItemOptions.Default), FindOptionFlags.None);

            if (authoringActivity != null)
            {
                displayName = authoringActivity.Name;
                return true;
            }

            return false;
        }

        public bool TryGetProcessDisplayName(string processFullName, out string displayName)
        {
            if (string.IsNullOrEmpty(processFullName)) throw new ArgumentNullException(nameof(processFullName));

            displayName = null;

            // The process is looked up as a type in the workflows namespace with the forms process
            // base type.
            var processTypeRef = new TypeRef(processFullName, "urn:SourceCode/Workflows", FormsConstants.BaseTypes.ProcessBaseType);

            var processResult = _queryContext.GetItem(GetItemOptions.CreateInclude(processTypeRef));

            if (processResult != null && processResult.Result != null)
            {
                var process = (ComplexType)processResult.Result;

                if (process != null)
                {
                    // An empty DisplayName falls back to Name. A found process always returns
                    // true, even if both names are empty.
                    displayName = !string.IsNullOrEmpty(process.DisplayName) ? process.DisplayName : process.Name;
                    return true;
                }
            }

            return false;
        }

        #endregion IModelReferenceManager

        #region Private Methods

        private string GetSessionConnnectionString()
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            // The connection string is looked up by the current session cookie. It is therefore
            // tied to the session that was active when the string was first cached in
            // _sessionConnectionString.
            return _serverMarshaling.GetSecurityManagerContext().GetSessionConnectionString(_serverMarshaling.GetSessionManagerContext().CurrentSessionCookie);
        }

        private BaseAPIConnection GetSessionConnection()
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            // The block reverts the thread to the process identity while the connection is created
            // and opened. The session's own credentials come from the session connection string,
            // not from the calling thread's identity.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                BaseAPI api = new BaseAPI();

                // A failed Open is logged and not rethrown, so the caller may get a connection
                // that is not connected. SessionConnection checks IsConnected and builds a new one
                // on its next access, so each access retries the open.
                try
                {
                    api.CreateConnection();
                    api.Connection.Open(SessionConnectionString);
                }
                catch (Exception ex)
                {
                    _logger.LogExceptionInfo(ex);
                }

                return api.Connection;
            }
        }

        #endregion

        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            // Cleanup runs once. Later calls do nothing, and every guarded member throws
            // ObjectDisposedException after this.
            if (!_disposed)
            {
                if (disposing)
                {
                    // The manager is disposed only on an explicit Dispose. The session connection
                    // below is disposed on both paths.
                    if (_formsManager != null)
                    {
                        _formsManager.Dispose();
                    }
                }

                // Free the state and anything else
                _sessionConnectionString = null;

                // No longer put the connection in a using, thus kill it off manually in the client vs server business layer.
                if (_sessionConnection != null)
                {
                    // The connection is not created inside a using block anywhere, so this is the
                    // only place it is released.
                    _sessionConnection.Dispose();
                }
                _sessionConnection = null;

                _serverMarshaling = null;
                _formsManager = null;
                _smartObjectClientServer = null;
                _formsSessionCache = null;
                _logger = null;
                _queryContext = null;
                _findReference = null;

                // The merge provider and custom control factory are disposed here, so whatever was
                // assigned to them is owned by this instance from then on.
                if (MergeProvider != null)
                {
                    MergeProvider.Dispose();
                    MergeProvider = null;
                }

                if (_customControlFactory != null)
                {
                    _customControlFactory.Dispose();
                    _customControlFactory = null;
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            // Dont change this! Needs to stay here for business collection controls dispose pattern.
            Dispose(true);
            // Dispose(true) has already released everything, so finalization is suppressed.
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members
    }
}
