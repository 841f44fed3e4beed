/*
 * Presents environment fields of type WorkflowManagementServerField as server nodes in the object
 * browser. Each server node gets a single zones child. When that child loads, it opens a
 * connection with the field's connection string and adds one node per zone name the server lists.
 * Zone nodes can be dragged as serialized zone field parts or deleted on the server from their
 * menu, after which the parent node is refreshed. Every server operation opens its own connection
 * and closes it in a finally block. Errors are shown in error boxes owned by the plugin's window.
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
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework.Localization;

using fwResources = SourceCode.Workflow.Plugins.SmartObjectBrowser.Framework.Resources.Resource;

namespace SourceCode.Workflow.Plugins.WorkflowManagementServerBrowser
{
    [PluginDescription("WorkflowManagementServerPlugin")]
    public sealed class WorkflowManagementServerPlugin : ObjectBrowser.ObjectBrowserPlugin
    {
        #region Members
        /// <summary>
        /// Created once in the constructor over this plugin's string resources and exposed
        /// read-only through ResourceManager.
        /// </summary>
        ResManager _resManager;
        #endregion
        public ResManager ResourceManager
        {
            get
            {
                return _resManager;
            }
        }
        public WorkflowManagementServerPlugin() : base()
        {
            // Each image is tied to the item class it represents. The zone root item and zone item
            // look up their images again by the keys "WorkflowManagementServerZoneRootItem" and
            // "WorkflowManagementServerZoneItem", so those keys must match here and there.
            this.Images.Add("WorkflowManagementServerPluginRoot", new ObjectBrowser.ObjectBrowserImage(SourceCode.Workflow.Plugins.Properties.Resources.WorkflowManagmentServers_Open, typeof(WorkflowManagementServerRootItem)));
            this.CollapsedImages.Add("CollapsedRoot", new ObjectBrowser.ObjectBrowserImage(SourceCode.Workflow.Plugins.Properties.Resources.WorkflowManagmentServer_s_Closed, typeof(WorkflowManagementServerRootItem)));

            this.Images.Add("WorkflowManagementServerItem", new ObjectBrowser.ObjectBrowserImage(SourceCode.Workflow.Plugins.Properties.Resources.WorkflowManagementServer, typeof(WorkflowManagementServerItem)));
            this.Images.Add("WorkflowManagementServerZoneRootItem", new ObjectBrowser.ObjectBrowserImage(SourceCode.Workflow.Plugins.Properties.Resources.WorkflowManagementServerZoneRootItem, typeof(WorkflowManagementServerZoneRootItem)));
            this.CollapsedImages.Add("CollapsedZoneRootItem", new ObjectBrowser.ObjectBrowserImage(SourceCode.Workflow.Plugins.Properties.Resources.availablility_closed16x16, typeof(WorkflowManagementServerZoneRootItem)));
            this.Images.Add("WorkflowManagementServerZoneItem", new ObjectBrowser.ObjectBrowserImage(SourceCode.Workflow.Plugins.Properties.Resources.WorkflowManagementServerZoneItem, typeof(WorkflowManagementServerZoneItem)));
            

            // The root is keyed by the full name that Type.ToString returns for
            // WorkflowManagementServerField, the same type listed as the only contained type.
            ContainedTypes = new Type[] { typeof(WorkflowManagementServerField) };
            String key = typeof(WorkflowManagementServerField).ToString();
            RootItem = new WorkflowManagementServerRootItem(this, key);
            RequiresContext = false;

            _resManager = new ResManager("SourceCode.Workflow.Plugins.WorkflowManagementServerBrowser.Resources.Resources");

        }

        protected override void OnContextChanged(object sender, ContextChangedEventArgs e)
        {
            base.OnContextChanged(sender, e);
        }
    }

    /// <summary>
    /// Root node of the plugin. Text and contained type come from its constructor, and each
    /// environment field is wrapped by CreateNewFieldContainer.
    /// </summary>
    public class WorkflowManagementServerRootItem : Plugins.EnvironmentSettings.EnvironmentPluginRoot
    {
        #region Members
        private WorkflowManagementServerPlugin _workflowManagementServerPlugin;
        #endregion
        public WorkflowManagementServerRootItem(WorkflowManagementServerPlugin plugin, String fieldType)
            : base(plugin, fieldType)
        {
            _workflowManagementServerPlugin = plugin;
            ContainedTypes = new Type[] { typeof(WorkflowManagementServerField) };
            Text = Resources.Resources.labelWorkflowManagementServerBrowser;
            AllowDrag = true;

        }

        public override ObjectBrowser.ObjectBrowserItem CreateNewFieldContainer(EnvironmentField field)
        {
            // Every server node is bound to the plugin instance stored by this root's constructor.
            return new WorkflowManagementServerItem(_workflowManagementServerPlugin, field);
        }

    }

    public class WorkflowManagementServerItem : Plugins.EnvironmentSettings.EnvironmentPluginField
    {
        #region Member Variables

        /// <summary>
        /// Built once per item and added to the menu on every query, so the same verb instance is
        /// reused.
        /// </summary>
        private ObjectBrowser.ObjectBrowserVerb _refreshMenuItem;
        
        public WorkflowManagementServerItem(WorkflowManagementServerPlugin plugin, EnvironmentField BrowserField)
            : base(plugin, BrowserField)
        {
            Text = BrowserField.DisplayName;
            AllowDrag = true;
            AllowQuery = true;
            // The verb label comes from the plugin's generated resource class. The handler
            // refreshes this item only.
            _refreshMenuItem = new ObjectBrowser.ObjectBrowserVerb(SourceCode.Workflow.Plugins.WorkflowManagementServerBrowser.Resources.Resources.actionRefresh, new EventHandler(this.Refresh_Click));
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
            // Verbs from the base class come first and Refresh is appended after them.
            base.QueryMenu(e);
            e.Verbs.Add(_refreshMenuItem);
        }

        protected override void OnLoadItems()
        {
            // Always adds exactly one child, the zones root, sharing this item's environment
            // field. Zones are not fetched from the server until that child loads.
            Items.Add(new WorkflowManagementServerZoneRootItem(this.ObjectBrowserPlugin, this.EnvironmentFieldInstance));
        }
        #endregion

        public override String Description
        {
            get 
            {
                return SourceCode.Workflow.Plugins.EnvironmentSettings.EnvironmentPluginHelper.GetFieldDescription(this);
            }
        }

    }

    /// <summary>
    /// One zone on a workflow management server. Text holds the zone name as returned by the
    /// server, and the node has no children to query.
    /// </summary>
    public class WorkflowManagementServerZoneItem : Plugins.EnvironmentSettings.EnvironmentPluginField
    {
        public WorkflowManagementServerZoneItem(ObjectBrowser.ObjectBrowserPlugin plugin, EnvironmentField browserField, string zone)
            : base(plugin, browserField)
        {
            Text = zone;
            Image = this.ObjectBrowserPlugin.Images["WorkflowManagementServerZoneItem"];

            AllowDrag = true;
            AllowQuery = false;
        }

        public override String DragDataFormat
        {
            get
            {
                // The drag format names a persistable object. DragData supplies the matching
                // serialized stream.
                return ClipBoardFormats.CF_PersistableObjectFormat;
            }
        }

        public override Object DragData
        {
            get
            {
                return GetDragDataObject();
            }
        }

        public override void QueryMenu(ObjectBrowser.QueryMenuEventArgs e)
        {
            // The base menu is not queried, so Remove is the only verb. A new verb instance is
            // created on every query.
            e.Verbs.Add(new ObjectBrowser.ObjectBrowserVerb(SourceCode.Workflow.Plugins.WorkflowManagementServerBrowser.Resources.Resources.actionRemove, new EventHandler(this.Remove_Click)));
        }

        /// <summary>
        /// Serializes a ZoneFieldPart built from the zone name into a memory stream. It returns
        /// null when dragging is turned off; the constructor turns it on.
        /// </summary>
        private Object GetDragDataObject()
        {
            System.IO.MemoryStream stream = null;
            if (AllowDrag)
            {
                stream = new SourceCode.Workflow.Design.ZoneFieldPart(Text).CloneToStream();
            }
            return stream;
        }
        
        private void Remove_Click(Object sender, EventArgs e)
        {
            WorkflowManagementServer WFMServer = null;

            try
            {
                WFMServer = new WorkflowManagementServer();
                WFMServer.CreateConnection();
                // If the item's field is not a WorkflowManagementServerField, the cast yields null
                // and the failure is reported through the catch block like any other error.
                WorkflowManagementServerField zonesField=this.EnvironmentFieldInstance as WorkflowManagementServerField;
                WFMServer.Open(zonesField.ConnectionString);

                // The existence check means a zone already removed elsewhere is not deleted again.
                // The parent is refreshed either way.
                if (WFMServer.ZoneExists(this.Text))
                {
                    WFMServer.ZoneDelete(this.Text);
                }

                Parent.Refresh();
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Properties.Resources.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);

            }
            finally
            {
                // Runs after success, failure or an early return: closes the connection only if it
                // is still connected, then detaches it.
                if (WFMServer != null && WFMServer.Connection != null)
                {
                    if (WFMServer.Connection.IsConnected)
                    {
                        WFMServer.Connection.Close();
                    }
                    WFMServer.Connection = null;
                }
                WFMServer = null;
            }
        }

    }

    /// <summary>
    /// Zones container beneath a server node. Each load asks the server for all zone names and adds
    /// one zone node per name.
    /// </summary>
    public class WorkflowManagementServerZoneRootItem : Plugins.EnvironmentSettings.EnvironmentPluginField
    {
        #region Constructors

        public WorkflowManagementServerZoneRootItem(ObjectBrowser.ObjectBrowserPlugin plugin, EnvironmentField browserField)
            : base(plugin, browserField)
        {
            Text = Resources.Resources.labelWorkflowManagementServerZoneRootItem;
            Image = this.ObjectBrowserPlugin.Images["WorkflowManagementServerZoneRootItem"];

            AllowDrag = false;
            AllowQuery = true;

        }

        protected override void OnLoadItems()
        {
            WorkflowManagementServer WFMServer = null;

            try
            {
                WFMServer = new WorkflowManagementServer();
                WFMServer.CreateConnection();
                WorkflowManagementServerField zonesRootField=this.EnvironmentFieldInstance as WorkflowManagementServerField;
                // An empty connection string stops the load with its own message before Open is
                // called. The return still passes through finally.
                if (String.IsNullOrEmpty(zonesRootField.ConnectionString))
                {
                    ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, fwResources.MessageBoxTitle_General, Properties.Resources.ExceptionMessage_HostServerEmptyConnectionString, ModalWindowButtonTypes.OK);
                    return;
                }

                WFMServer.Open(zonesRootField.ConnectionString);
                // One child per name, in the order the server returns them. For example, two zones
                // produce two zone nodes, and each shares this node's environment field.
                foreach (String item in WFMServer.ZoneListAll())
                {
                    Items.Add(new WorkflowManagementServerZoneItem(this.ObjectBrowserPlugin, this.EnvironmentFieldInstance, item));

                }
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Properties.Resources.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
            }
            finally
            {
                if (WFMServer != null && WFMServer.Connection != null)
                {
                    if (WFMServer.Connection.IsConnected)
                    {
                        WFMServer.Connection.Close();
                    }
                    WFMServer.Connection = null;
                }
                WFMServer = null;
            }
        }


        #endregion
        #region Methods


        #endregion
        #region Overrides
        public override void QueryMenu(ObjectBrowser.QueryMenuEventArgs e)
        {
            // The base menu is not queried, so Refresh is the only verb. It is rebuilt on every
            // query and reloads the zone list.
            e.Verbs.Add(new ObjectBrowser.ObjectBrowserVerb(SourceCode.Workflow.Plugins.WorkflowManagementServerBrowser.Resources.Resources.actionRefresh, new EventHandler(this.Refresh_Click)));

        }
        #endregion

        #region Callbacks
        private void Refresh_Click(object sender, EventArgs e)
        {
            this.Refresh();
        }


        #endregion

    }

}
