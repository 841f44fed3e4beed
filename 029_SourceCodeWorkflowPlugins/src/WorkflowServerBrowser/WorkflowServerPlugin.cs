/*
 * Presents environment fields of type WorkflowServerField as workflow server nodes in the object
 * browser. The plugin constructor registers the images, declares the contained type and builds a
 * root node keyed by that type's full name. The root wraps each environment field in a server node
 * through its factory method. Server nodes have querying turned off, show the field's display
 * name, and add a Refresh verb to the base menu.
 */
using System;

using SourceCode.Categories.Client;
using SourceCode.Categories.Design;
using SourceCode.Categories.Management;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Design;
using SourceCode.Framework.Serialization;
using SourceCode.Hosting.Client.BaseAPI;

using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design.ProcessMonitor;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework.Localization;

using fwResources = SourceCode.Workflow.Plugins.SmartObjectBrowser.Framework.Resources.Resource;

namespace SourceCode.Workflow.Plugins.WorkflowServerBrowser
{
    [PluginDescription("WorkflowServerPlugin")]
    public sealed class WorkflowServerPlugin : ObjectBrowser.ObjectBrowserPlugin
    {
        #region Members
        ResManager _resManager;
        #endregion
        public ResManager ResourceManager
        {
            get
            {
                return _resManager;
            }
        }
        public WorkflowServerPlugin() : base()
        {
            // The root item has separate collapsed and expanded images, both tied to
            // WorkflowServerRootItem. Server items get a single image.
            this.CollapsedImages.Add("CollapsedRoot", new ObjectBrowser.ObjectBrowserImage(SourceCode.Workflow.Plugins.Properties.Resources.WorkflowServers_closed, typeof(WorkflowServerRootItem)));
            this.Images.Add("WorkflowServerBrowserPluginRoot", new ObjectBrowser.ObjectBrowserImage(SourceCode.Workflow.Plugins.Properties.Resources.WorkflowServers_open, typeof(WorkflowServerRootItem)));
            this.Images.Add("WorkflowServerBrowserItem", new ObjectBrowser.ObjectBrowserImage(SourceCode.Workflow.Plugins.Properties.Resources.WorkflowServer, typeof(WorkflowServerItem)));
            
            // The root key is the Type.ToString name of WorkflowServerField, the same type listed
            // as the only contained type.
            ContainedTypes = new Type[] { typeof(WorkflowServerField) };
            String key = typeof(WorkflowServerField).ToString();
            RootItem = new WorkflowServerRootItem(this, key);
            RequiresContext = false;

            _resManager = new ResManager("SourceCode.Workflow.Plugins.WorkflowServerBrowser.Resources.Resources");

        }

        protected override void OnContextChanged(object sender, ContextChangedEventArgs e)
        {
            base.OnContextChanged(sender, e);
        }
    }

    public class WorkflowServerRootItem : Plugins.EnvironmentSettings.EnvironmentPluginRoot
    {
        WorkflowServerPlugin _workflowServerPlugin;
        public WorkflowServerRootItem(WorkflowServerPlugin plugin, String fieldType) : base(plugin, fieldType)
        {
            _workflowServerPlugin = plugin;
            ContainedTypes = new Type[] { typeof(WorkflowServerField) };
            Text = Resources.Resources.labelWorkflowServerBrowser;
            AllowDrag = true;
            // Unlike the management-server root, this root also sets AllowQuery explicitly.
            AllowQuery = true;

        }

        /// <summary>
        /// Every server node is bound to the plugin instance stored by this root's constructor.
        /// </summary>
        public override ObjectBrowser.ObjectBrowserItem CreateNewFieldContainer(EnvironmentField field)
        {
            return new WorkflowServerItem( _workflowServerPlugin, field);
        }

    }

    public class WorkflowServerItem : Plugins.EnvironmentSettings.EnvironmentPluginField
    {
        #region Member Variables

        private ObjectBrowser.ObjectBrowserVerb _refreshMenuItem;
       
        #endregion

        #region Constructors

        public WorkflowServerItem(WorkflowServerPlugin plugin, EnvironmentField BrowserField)
            : base(plugin, BrowserField)
        {
            Text = BrowserField.DisplayName;
            AllowDrag = true;
            // Querying is off for server nodes, so this plugin's tree ends at the servers. The
            // management-server plugin instead loads a zones child at this level.
            AllowQuery = false;
            // Built once and reused on every menu query; the handler refreshes only this item.
            _refreshMenuItem = new ObjectBrowser.ObjectBrowserVerb(SourceCode.Workflow.Plugins.WorkflowServerBrowser.Resources.Resources.actionRefresh, new EventHandler(this.Refresh_Click));
            
        }

        #endregion

        #region Methods


        #endregion

        #region Callbacks
        private void Refresh_Click(object sender, EventArgs e)
        {
            this.Refresh();
        }
        #endregion

        #region Overrides
        public override void QueryMenu(ObjectBrowser.QueryMenuEventArgs e)
        {
            // Verbs from the base class come first, then the shared Refresh verb.
            base.QueryMenu(e);
            e.Verbs.Add(_refreshMenuItem);
        }

        public override String Description
        {
            get 
            {
                // The description text comes from a shared helper rather than from this item's own
                // fields.
                return SourceCode.Workflow.Plugins.EnvironmentSettings.EnvironmentPluginHelper.GetFieldDescription(this);
            }
        }
        #endregion

    }

}
