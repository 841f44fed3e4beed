/*
 * Shows environment settings in the object browser and hosts one child plugin per environment
 * field type. It gets its settings manager from a site service when there is one, and otherwise
 * from a local instance that it creates, keeps and disposes once a service becomes available. An
 * EnvironmentRootCacheManager, created on first use, builds and caches the child plugins and their
 * field containers. This class passes clear, lookup and removal calls on to that cache manager and
 * pushes its own context, filter and activation changes to the cached children. NotifyRefresh
 * reconnects, reloads templates and missing field lists, then clears the cache so the tree is
 * rebuilt from fresh data.
 */
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.Common;
using SourceCode.Workflow.Plugins.EnvironmentSettings.Resources;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;


namespace SourceCode.Workflow.Plugins.EnvironmentSettings
{
    [PluginDescription("EnvironmentPlugin")]
    public sealed class EnvironmentPlugin : ObjectBrowserPlugin
    {
        #region Constructor
        /// <summary>
        /// The root item gets a back reference to this plugin. RequiresContext is false, yet
        /// context changes are still handled in OnContextChanged.
        /// </summary>
        public EnvironmentPlugin()
        {
            RootItem = new EnvironmentRootItem(this);
            RequiresContext = false;
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// Resolved from Site once and then reused. While Site is null, or the service is not
        /// registered, it returns null and retries on the next read, so EnvironmentSettingsManager
        /// falls back to a local instance.
        /// </summary>
        private IEnvironmentLibraryService EnvironmentService
        {
            get
            {
                if (Site != null && _environmentLibraryService == null)
                {
                    _environmentLibraryService = Site.GetService(typeof(IEnvironmentLibraryService)) as IEnvironmentLibraryService;
                }
                return _environmentLibraryService;
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Manager created locally only when no site service exists. This plugin owns it and
        /// disposes it once the service appears.
        /// </summary>
        SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager _environmentLibraryHandle;
        IEnvironmentLibraryService _environmentLibraryService;
        EnvironmentRootCacheManager _environmentRootCacheManager;
        /// <summary>
        /// Last Process received as context. OnContextChanged compares it by reference to detect
        /// that a different process was selected.
        /// </summary>
        Process _process;
        SourceCode.Workflow.WizardFramework.Localization.ResManager _resManager;
        #endregion

        #region Internal Properties
        internal SourceCode.Workflow.WizardFramework.Localization.ResManager ResourceManager
        {
            get
            {
                if (_resManager == null)
                {
                    // Loads the strings from the plugin's embedded Resources resource set.
                    _resManager = new ResManager("SourceCode.Workflow.Plugins.EnvironmentSettings.Resources.Resources");
                }
                return _resManager;
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Returns the service's manager whenever a service is available, and first disposes and
        /// drops any local handle so it is not kept alongside it. Without a service, one local
        /// instance is created on the first read and the same one is returned afterwards.
        /// </summary>
        public SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager EnvironmentSettingsManager
        {
            get
            {
                if (EnvironmentService != null)
                {
                    SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager esm = EnvironmentService.EnvironmentSettingsManager;
                    if (_environmentLibraryHandle != null)
                    {
                        if (_environmentLibraryHandle != null)
                        {
                            _environmentLibraryHandle.Dispose();
                        }
                        _environmentLibraryHandle = null;
                    }
                    return esm;
                }
                else
                {
                    if (_environmentLibraryHandle == null)
                    {
                        _environmentLibraryHandle = EnvironmentLibraryService.CreateEnvironmentLibraryInstance();
                    }
                    return _environmentLibraryHandle;
                }
            }
        }
        public bool QueryReconnect {get;set;}
        #endregion


        #region EnvironmentCacheManager
        /// <summary>
        /// Created on first read with this plugin as its owner, so the child plugins it builds copy
        /// this plugin's context, site, window handle and filter.
        /// </summary>
        EnvironmentRootCacheManager EnvironmentRootCacheManager
        {
            get
            {
                if (_environmentRootCacheManager == null)
                {
                    _environmentRootCacheManager = new EnvironmentRootCacheManager(this);
                }
                return _environmentRootCacheManager;
            }
        }

        #endregion

        #region Virtual Methods
        /// <summary>
        /// Does work only when a reset is pending. The flag is cleared, the reset runs, and then
        /// every cached child plugin is activated too.
        /// </summary>
        protected override void OnActivate()
        {
            if (ResetPending)
            {
                ResetPending = false;
                OnReset(this, new EventArgs());
                foreach (ObjectBrowserItem root in EnvironmentRootCacheManager.EnvironmentPluginRoots.Values)
                {
                    if (root.ObjectBrowserPlugin != null)
                        root.ObjectBrowserPlugin.Activate();
                }
            }
        }

        /// <summary>
        /// A different Process as context has its environment-settings property wizard definition
        /// removed. Every context change then clears the cache and refreshes the tree. Errors are
        /// shown in a dialog rather than thrown, and the base handler runs in both cases.
        /// </summary>
        protected override void OnContextChanged(object sender, ContextChangedEventArgs e)
        {
            try
            {
                if (e.Context is Process && _process != e.Context)
                {
                    _process = e.Context as Process;
                    RemoveDefinition();
                }

                IsVisible = true;
                EnvironmentRootCacheManager.ClearCache();
                RootItem.Refresh();
                // ClearCache has just replaced the root dictionary, so this reaches only the child
                // plugins cached again during RootItem.Refresh.
                foreach (ObjectBrowserItem root in EnvironmentRootCacheManager.EnvironmentPluginRoots.Values)
                {
                    if (root.ObjectBrowserPlugin != null)
                        root.ObjectBrowserPlugin.Context = e.Context;
                }
            }
            catch (Exception exc)
            {
                EnvironmentPluginHelper.ShowEnvironmentError(WindowHandle, ResourceManager.GetString("lblError"), exc);
            }
            base.OnContextChanged(sender, e);
        }

        /// <summary>
        /// The base filter is applied first, then the same filter is copied to each cached child
        /// plugin so all trees filter alike.
        /// </summary>
        protected override void OnFilterChanged(FilteringChangedEventArgs args)
        {
            base.OnFilterChanged(args);
            foreach (ObjectBrowserItem root in EnvironmentRootCacheManager.EnvironmentPluginRoots.Values)
            {
                if (root.ObjectBrowserPlugin != null)
                    root.ObjectBrowserPlugin.Filter = args.Filter;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Overload that always refreshes the root item afterwards.
        /// </summary>
        public bool NotifyRefresh(bool changingServer)
        {
            return NotifyRefresh(changingServer, true);
        }
        /// <summary>
        /// With changingServer set, the environment is first changed to an empty name. A
        /// SocketException while connecting makes the method return false instead of throwing. On
        /// success, the manager is initialised, fields are fetched for environments that have none,
        /// and the connection is closed. Other exceptions propagate to the caller.
        /// </summary>
        public bool NotifyRefresh(bool changingServer, bool refresh)
        {
            Boolean isConnected = true;
            try
            {
                if (changingServer)
                {
                    EnvironmentSettingsManager.ChangeEnvironment(string.Empty);
                }

                try
                {
                    EnvironmentSettingsManager.ConnectToServer();
                }
                catch (System.Net.Sockets.SocketException)
                {
                    isConnected = false;
                }
                if (isConnected)
                {
                    EnvironmentSettingsManager.InitializeSettingsManager(true);

                    foreach (EnvironmentTemplate tmpl in EnvironmentSettingsManager.EnvironmentTemplates)
                    {
                        foreach (EnvironmentInstance instance in tmpl.Environments)
                        {
                            // Only environments with an empty field list are fetched, so field
                            // lists that are already loaded are kept.
                            if (instance.EnvironmentFields.Count <= 0)
                            {
                                EnvironmentSettingsManager.GetEnvironmentFields(instance);
                            }
                        }
                    }
                    EnvironmentSettingsManager.Disconnect();
                }
                return isConnected;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on success, on a socket failure and on any exception, so cached child
                // fields and roots never outlive a refresh attempt. The tree is redrawn only when
                // refresh is true.
                ClearPluginFields();
                ClearCache();
                if (refresh)
                {
                    RootItem.Refresh();
                }
            }

        }

        /// <summary>
        /// Loads fields only for the current environment and only if it has none yet, opening and
        /// closing a connection around the fetch. With no current environment, nothing happens.
        /// </summary>
        internal void NotifyEnvironmentChange()
        {
            EnvironmentInstance selectedEnvironment = EnvironmentSettingsManager.CurrentEnvironment;
            if (selectedEnvironment != null && selectedEnvironment.EnvironmentFields.Count <= 0)
            {
                EnvironmentSettingsManager.ConnectToServer();

                EnvironmentSettingsManager.GetEnvironmentFields(selectedEnvironment);
                EnvironmentSettingsManager.Disconnect();
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Finds the first EnvironmentSettingsPropertyWizardDefinition and breaks out before
        /// removing it, so the collection is not modified while it is being enumerated. A process
        /// without a wizard definition is left untouched, and errors are shown instead of thrown.
        /// </summary>
        private void RemoveDefinition()
        {
            try
            {
                if (_process.WizardDefinition != null)
                {
                    EnvironmentSettingsPropertyWizardDefinition propertyWizardDefinition = null;
                    foreach (SourceCode.Framework.PropertyWizardDefinition propDef in _process.WizardDefinition.PropertyWizardDefinitions)
                    {
                        if (propDef is EnvironmentSettingsPropertyWizardDefinition)
                        {
                            propertyWizardDefinition = propDef as EnvironmentSettingsPropertyWizardDefinition;
                            break;
                        }
                    }
                    if (propertyWizardDefinition != null)
                    {
                        _process.WizardDefinition.PropertyWizardDefinitions.Remove(propertyWizardDefinition);
                    }
                }
            }
            catch (Exception exc)
            {
                EnvironmentPluginHelper.ShowEnvironmentError(WindowHandle, ResourceManager.GetString("lblError"), exc);
            }
        }

        #endregion

        #region Internal Methods
        internal void ClearPluginFields()
        {
            EnvironmentRootCacheManager.ClearPluginFields();
        }

        internal void ClearCache()
        {
            EnvironmentRootCacheManager.ClearCache();
        }

        /// <summary>
        /// Returns the cached container for fieldId, or builds one through the plugin registered
        /// for fieldTypeId.
        /// </summary>
        internal ObjectBrowserItem GetRootItem(string fieldId, string fieldTypeId)
        {
            return EnvironmentRootCacheManager.GetRootItem(fieldId, fieldTypeId);
        }

        internal ObjectBrowserPlugin GetPlugin(string fieldTypeId)
        {
            return EnvironmentRootCacheManager.GetPlugin(fieldTypeId);
        }

        public ObjectBrowserPlugin GetPlugin(Type pluginType)
        {
            return EnvironmentRootCacheManager.GetPlugin(pluginType);
        }

        internal void RemoveRootItem(string fieldId)
        {
            EnvironmentRootCacheManager.RemoveRootItem(fieldId);
        }
        #endregion

    }
}
