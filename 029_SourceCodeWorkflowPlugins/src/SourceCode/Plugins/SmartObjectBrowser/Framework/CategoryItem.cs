/*
 * Shows a SmartObject category as an expandable node in the object browser tree. When the node is
 * expanded, OnLoadItems opens a connection from the field's connection string and lists the child
 * categories, then the SmartObjects of this category. It adds them as child nodes through the two
 * abstract factory methods, so a subclass decides the concrete node types. The context menu offers
 * Refresh, which clears and reloads the children, and Delete, which asks for confirmation, removes
 * the category on the server under its parent and reloads the parent node. Errors in loading or
 * deleting are shown in a modal error box instead of being thrown.
 */
using System;
using System.Collections;
using SourceCode.Categories.Client;
using SourceCode.Framework;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Common.HostedServers;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.SmartObjects.Authoring;
using Resource = SourceCode.Workflow.Plugins.SmartObjectBrowser.Framework.Resources.Resource;
using SourceCode.Workflow.VisualDesigners.WizardHost;

namespace SourceCode.Plugins.SmartObjectBrowser.Framework
{
    public abstract class CategoryItem : EnvironmentPluginField
    {
        /// <summary>
        /// Server category that this node shows; it is set once in the constructor and cleared on
        /// Dispose.
        /// </summary>
        Categories.Client.Category _categoryinfo;

        /// <summary>
        /// Factory for child category nodes, so each child has the subclass's concrete type and can
        /// expand the same way.
        /// </summary>
        protected abstract CategoryItem CreateCategoryItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, Categories.Client.Category category);
        /// <summary>
        /// Factory for SmartObject nodes; OnLoadItems always passes false for localSmartObject,
        /// because these items come from the server.
        /// </summary>
        protected abstract SmartObjectItem CreateSmartObjectItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartObjectDefinition smartobjectdefinition, bool localSmartObject);

        /// <summary>
        /// Assumes category and its Metadata are non-null, since DisplayName is read at once. The
        /// node can be expanded (AllowQuery) but not dragged.
        /// </summary>
        public CategoryItem(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, Categories.Client.Category category) : base(plugin, environmentfield)
        {
            Text = category.Metadata.DisplayName;
            Image = ObjectBrowserPlugin.Images["CategoryItem"];
            CollapsedImage = ObjectBrowserPlugin.CollapsedImages["CategoryItemCollapsed"];

            AllowDrag = false;
            AllowQuery = true;

            CategoryInfo = category;
        }

        public Categories.Client.Category CategoryInfo
        {
            get { return _categoryinfo; }
            private set { _categoryinfo = value; }
        }

        public SmartObjectField SOEnvironmentField
        {
            // Casts the base field instance, so a field of any other type throws
            // InvalidCastException here.
            get { return (SmartObjectField)EnvironmentFieldInstance; }
        }

        /// <summary>
        /// Both verbs route through private handlers to virtual methods, so subclasses can change
        /// Refresh and Delete without touching the menu.
        /// </summary>
        public override void QueryMenu(QueryMenuEventArgs e)
        {
            e.Verbs.Add(new ObjectBrowserVerb(Resource.MenuItemText_Refresh, new EventHandler(RefreshClick)));
            e.Verbs.Add(new ObjectBrowserVerb(Resource.MenuItemText_DeleteCategory, new EventHandler(DeleteClick)));
        }

        /// <summary>
        /// Categories are added to Items before SmartObjects. Each group is staged in its own local
        /// list, and each node goes in at the index that
        /// ObjectBrowserItemCollection.GetInsertionIndex returns for that list. The list is then
        /// copied in that order into Items.
        /// </summary>
        protected override void OnLoadItems()
        {
            BaseAPIConnection connection = null;
            SourceCode.Workflow.Common.HostedServers.Categories categories = null;

            try
            {
                // One connection serves both the category query and the SmartObject query, and the
                // finally block closes it whether or not a query fails.
                connection = SourceCode.Workflow.Common.HostedServers.Common.GetConnection(SOEnvironmentField.ConnectionString);

                // The category service is bound to the named category tree given here and is
                // disposed in finally.
                categories = new SourceCode.Workflow.Common.HostedServers.Categories(connection, "SmartObject Categories");

                // Retrieve any categories
                ArrayList items = new ArrayList();
                // Only direct children of this category's Id are requested, so deeper levels load
                // when those child nodes are expanded.
                foreach(Categories.Client.Category category in categories.GetCategories(CategoryInfo.Id))
                {
                    CategoryItem categoryItem = CreateCategoryItemInstance(ObjectBrowserPlugin, SOEnvironmentField, category);
                    
                    items.Insert(ObjectBrowserItemCollection.GetInsertionIndex(items, categoryItem), categoryItem);
                }

                for(int i = 0; i < items.Count; i++)
                {
                    // Every staged element is a CategoryItem, so the as cast yields a non-null
                    // ObjectBrowserItem.
                    Items.Add(items[i] as ObjectBrowserItem);
                }

                // Retrieve any SmartObjects
                SourceCode.Workflow.Common.HostedServers.SmartObjects soService = new SourceCode.Workflow.Common.HostedServers.SmartObjects(connection);

                ArrayList items1 = new ArrayList();
                // First collects the GUIDs of the SmartObjects filed under this category, then
                // resolves those GUIDs into definitions.
                foreach (SmartObjectDefinition smartObjectDefinition in soService.GetSmartObjectDefinitions(soService.GetSmartObjectGuidCollectionForCategory(this.CategoryInfo.Id), true))
                {
                    SmartObjectItem smartObjectItem = CreateSmartObjectItemInstance(ObjectBrowserPlugin, SOEnvironmentField, smartObjectDefinition, false);

                    items1.Insert(ObjectBrowserItemCollection.GetInsertionIndex(items1, smartObjectItem), smartObjectItem);
                }

                for (int i = 0; i < items1.Count; i++)
                {
                    Items.Add(items1[i] as ObjectBrowserItem);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends loading, but category nodes added to Items before the failure
                // stay, so a partial list can be shown.
                ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resource.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
            }
            finally
            {
                // Close is called only while IsConnected is true, so a connection that never
                // opened or has already dropped is left alone.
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

        public override string DragDataFormat
        {
            get
            {
                // Reports the persistable object clipboard format, although AllowDrag is false for
                // this node.
                return SourceCode.Framework.Design.ClipBoardFormats.CF_PersistableObjectFormat;
            }
        }

        /// <summary>
        /// The category reference is dropped whether or not disposing is true, before the base
        /// class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _categoryinfo = null;

            base.Dispose(disposing);
        }

        public override string Description
        {
            get { return String.Empty; }
        }

        private void RefreshClick(object sender, EventArgs e)
        {
            OnCategoryRefresh();
        }

        private void DeleteClick(object sender, EventArgs e)
        {
            OnCategoryDelete();
        }

        /// <summary>
        /// Items are cleared before Refresh so the old child nodes are not kept alongside whatever
        /// Refresh loads.
        /// </summary>
        protected virtual void OnCategoryRefresh()
        {
            Items.Clear();
            Refresh();
        }

        /// <summary>
        /// Nothing happens unless the user answers Yes. A root category, or one without a
        /// ParentCategory, is not deleted on the server, but the parent node is still cleared and
        /// refreshed.
        /// </summary>
        protected virtual void OnCategoryDelete()
        {
            BaseAPIConnection connection = null;
            SourceCode.Workflow.Common.HostedServers.Categories categories = null;

            try
            {
                if (ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Question, Resource.MessageBoxTitle_General, Resource.MessageBox_DeleteCategory, ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.Cancel) == ModalWindowButtonTypes.Yes)
                {
                    // Deletion uses its own CategoryServer connection, opened with the same
                    // connection string that OnLoadItems uses.
                    CategoryServer c = new CategoryServer();
                    c.CreateConnection();
                    c.Connection.Open(SOEnvironmentField.ConnectionString);

                    if (!CategoryInfo.IsRoot && CategoryInfo.ParentCategory != null)
                    {
                        // The parent's Id is passed along with the category being removed.
                        c.DeleteCategory(CategoryInfo, CategoryInfo.ParentCategory.Id);
                    }

                    // The parent node is reloaded instead of this one, because the deleted
                    // category belongs to the parent's child list.
                    if (Parent != null)
                    {
                        Parent.Items.Clear();
                        Parent.Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resource.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
            }
            finally
            {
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
    }
}
