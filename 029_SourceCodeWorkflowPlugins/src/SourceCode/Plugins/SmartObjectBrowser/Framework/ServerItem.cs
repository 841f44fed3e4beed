/*
 * Node for one SmartObject server environment field. On expansion, OnLoadItems connects with the
 * field's connection string and opens the "SmartObject Categories" tree. It reads the child
 * categories of the root category and the SmartObjects filed under that root, sorts each group
 * with ObjectBrowserItemCollection.GetInsertionIndex, and adds categories before SmartObjects. An
 * empty connection string shows an error and loads nothing, and any other failure shows a
 * formatted error with the full exception as detail. The finally block closes the connection and
 * disposes the categories object on every path.
 */
using System;
using System.Collections;
using System.ComponentModel.Design;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Framework.Design;
using Forms = System.Windows.Forms;
using SourceCode.Categories.Client;
using SourceCode.SmartObjects.Authoring;
using SourceCode.EnvironmentSettings.Client;
using WizardHost = SourceCode.Workflow.VisualDesigners.WizardHost;
using Resources = SourceCode.Workflow.Plugins.SmartObjectBrowser.Framework.Resources;

namespace SourceCode.Plugins.SmartObjectBrowser.Framework
{
    public abstract class ServerItem : EnvironmentPluginField
    {
        protected abstract CategoryItem CreateCategoryItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, Category category);
        protected abstract SmartObjectItem CreateSmartObjectItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartObjectDefinition smartobjectdefinition, bool localSmartObject);

        public ServerItem(ObjectBrowserPlugin plugin, SmartObjectField environmentfield)
            : base(plugin, (EnvironmentField)environmentfield)
        {
            // The text is the environment field's display name, read from the field stored by the
            // base constructor.
            this.Text = this.EnvironmentFieldInstance.DisplayName;
            this.Image = plugin.Images["ServerRootItem"];
            this.AllowDrag = false;
            this.AllowQuery = true;
        }

        public SmartObjectField SOEnvironmentField
        {
            get
            {
                return (SmartObjectField)this.EnvironmentFieldInstance;
            }
        }
        public override string Description
        {
            get
            {
                return EnvironmentPluginHelper.GetFieldDescription(this);
            }
        }
        public override void QueryMenu(QueryMenuEventArgs e)
        {
            // The base verbs come first, followed by Refresh.
            base.QueryMenu(e);
            e.Verbs.Add(new ObjectBrowserVerb(Resources.Resource.MenuItemText_Refresh, new EventHandler(RefreshClick)));
        }
        protected override void OnLoadItems()
        {
            BaseAPIConnection connection = null;
            SourceCode.Workflow.Common.HostedServers.Categories categories = null;
            try
            {
                // Checked before connecting, so no connection is attempted; the return still
                // passes through finally, where both objects are still null.
                if (string.IsNullOrEmpty(SOEnvironmentField.ConnectionString))
                {
                    WizardHost.ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle,
                                                        SourceCode.Framework.ModalWindowIconTypes.Error,
                                                        Resources.Resource.MessageBoxTitle_General,
                                                        SourceCode.Workflow.Plugins.Properties.Resources.ExceptionMessage_HostServerEmptyConnectionString,
                                                        new SourceCode.Framework.ModalWindowButtonTypes[] { SourceCode.Framework.ModalWindowButtonTypes.OK });
                    return;
                }
                connection = SourceCode.Workflow.Common.HostedServers.Common.GetConnection(SOEnvironmentField.ConnectionString);
                // The string names the category tree to read; everything below comes from its root
                // category.
                categories = new SourceCode.Workflow.Common.HostedServers.Categories(connection, "SmartObject Categories");

                int categoryid = categories.GetRootCategoryID();
                // Each group is built in a separate list with every item inserted at the position
                // GetInsertionIndex reports, so Items receives it already in order.
                ArrayList categoryitems = new ArrayList();

                foreach (Category category in categories.GetCategories(categoryid))
                {
                    CategoryItem categoryitem = this.CreateCategoryItemInstance(this.ObjectBrowserPlugin, SOEnvironmentField, category);
                    categoryitems.Insert(ObjectBrowserItemCollection.GetInsertionIndex(categoryitems, categoryitem), categoryitem);
                }
                for (int i = 0; i < categoryitems.Count; i++)
                {
                    this.Items.Add(categoryitems[i] as ObjectBrowserItem);
                }

                SourceCode.Workflow.Common.HostedServers.SmartObjects smartobjectmgr = new SourceCode.Workflow.Common.HostedServers.SmartObjects(connection);
                ArrayList smartobjectitems = new ArrayList();

                // SmartObjects are fetched by the GUIDs filed under the root category id.
                foreach (SmartObjectDefinition smartobjectdefinition in smartobjectmgr.GetSmartObjectDefinitions(smartobjectmgr.GetSmartObjectGuidCollectionForCategory(categoryid), true))
                {
                    // false marks these as server SmartObjects, while LocalItem passes true.
                    SmartObjectItem smartobjectitem = this.CreateSmartObjectItemInstance(this.ObjectBrowserPlugin, SOEnvironmentField, smartobjectdefinition, false);
                    smartobjectitems.Insert(ObjectBrowserItemCollection.GetInsertionIndex(smartobjectitems, smartobjectitem), smartobjectitem);
                }

                for (int i = 0; i < smartobjectitems.Count; i++)
                {
                    this.Items.Add(smartobjectitems[i] as ObjectBrowserItem);
                }
            }
            catch (Exception ex)
            {
                // The exception message fills the resource format string, and the full exception
                // text goes into the dialog's detail part.
                string innermessage = string.Format(Resources.Resource.SOConnectionErrors, ex.Message);
                WizardHost.ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle,
                                                    SourceCode.Framework.ModalWindowIconTypes.Error,
                                                    Resources.Resource.MessageBoxTitle_General,
                                                    innermessage,
                                                    ex.ToString(),
                                                    new SourceCode.Framework.ModalWindowButtonTypes[] { SourceCode.Framework.ModalWindowButtonTypes.OK });
            }
            finally
            {
                // The connection is closed only if it is still open; the null checks cover
                // failures that happen before either object is created.
                if (connection != null)
                {
                    if (connection.IsConnected)
                    {
                        connection.Close();
                    }
                    connection = null;
                }
                if (categories != null)
                {
                    categories.Dispose();
                    categories = null;
                }
            }
        }
        /// <summary>
        /// Shows the error dialog without detail text.
        /// </summary>
        private void DisplayError(string errorMessage)
        {
            DisplayError(errorMessage, null);
        }
        /// <summary>
        /// Uses the same dialog as the failure path in OnLoadItems, with optional detail text.
        /// </summary>
        private void DisplayError(string errorMessage, string detailedErrorMessage)
        {
            WizardHost.ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle,
                                                SourceCode.Framework.ModalWindowIconTypes.Error,
                                                Resources.Resource.MessageBoxTitle_General,
                                                errorMessage,
                                                detailedErrorMessage,
                                                new SourceCode.Framework.ModalWindowButtonTypes[] { SourceCode.Framework.ModalWindowButtonTypes.OK });
        }
        /// <summary>
        /// Dragging uses the persistable object clipboard format, the same one LocalItem uses.
        /// </summary>
        public override string DragDataFormat
        {
            get
            {
                return ClipBoardFormats.CF_PersistableObjectFormat;
            }
        }
        private void RefreshClick(object sender, EventArgs e)
        {
            OnServerItemRefresh();
        }
        /// <summary>
        /// Virtual so subclasses can extend it; clears every child before Refresh so the server is
        /// read again.
        /// </summary>
        protected virtual void OnServerItemRefresh()
        {
            this.Items.Clear();
            this.Refresh();
        }
    }
}
