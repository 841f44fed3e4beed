/*
 * Builds the top node of the item references tree and fills it with one child per stored
 * reference. On load, it finds the process in the plugin's context and parses that process's
 * "ItemReferences" XML field through the utilities. It then creates a SmartObjectItem for each
 * reference whose type it recognises. Refresh reloads this list, while the children rename or
 * delete entries in the same field.
 */
using System;
using System.ComponentModel.Design;
using System.Windows;
using SourceCode.Workflow.Plugins.DataBrowser;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using SourceCode.Workflow.ItemReferences.Base;

namespace SourceCode.Workflow.Plugins.ItemReferences
{
    // The item reference helpers, not the SourceCode.Utilities namespace.
    using Utilities = SourceCode.Workflow.ItemReferences.Base.Utilities;

    public class ItemReferencesRootItem : ObjectBrowserItem
    {
        #region Class variables

        /// <summary>
        /// Holds the process given at construction. It is handed to each SmartObjectItem and is
        /// separate from the process found in the context during loading.
        /// </summary>
        private Process _process = null;

        #endregion

        #region Constructor

        public ItemReferencesRootItem(ObjectBrowserPlugin plugin, Process process)
            : base(plugin)
        {
            _process = process;

            Text = ItemReferenceResources.ItemReferencesRootItemText;

            Helpers.EnsureImage(plugin.CollapsedImages, "ItemRefrencesRootItemCollapsed", ItemReferenceResources.ItemReferencesClosed16, typeof(ItemReferencesRootItem));
            Helpers.EnsureImage(plugin.Images, "ItemRefrencesRootItemExpanded", ItemReferenceResources.ItemReferencesOpen16, typeof(ItemReferencesRootItem));
        }

        #endregion

        #region Basic

        /// <summary>
        /// The process reference is dropped after the base disposal has run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _process = null;
        }

        #endregion

        #region Load

        /// <summary>
        /// Adds nothing when the context, the process or the field is missing, but still calls the
        /// base. "SmartObjectItem" and "StaticItem" both become a SmartObjectItem and other types
        /// are skipped, so references of types SmartObjectItem, StaticItem and X give two children.
        /// </summary>
        protected override void OnLoadItems()
        {
            if (ObjectBrowserPlugin != null && ObjectBrowserPlugin.Context != null)
            {
                var process = DataBrowser.DataBrowserPlugin.FindContainer<Process>(ObjectBrowserPlugin.Context);
                if (process != null)
                {
                    var itemReferences = GetAllItemReferences(process);
                    if (itemReferences != null)
                    {
                        foreach (var itemReference in itemReferences)
                        {
                            ItemBase item = null;

                            switch (itemReference.Type)
                            {
                                case "SmartObjectItem":
                                case "StaticItem":
                                    item = new SmartObjectItem(ObjectBrowserPlugin, _process, itemReference);
                                    break;
                            }

                            if (item != null)
                            {
                                this.Items.Add(item);
                            }
                        }
                    }
                }
            }

            base.OnLoadItems();
        }

        #endregion

        #region Query menu

        /// <summary>
        /// Only Refresh is offered here; the sort, rename and delete verbs belong to the child
        /// nodes.
        /// </summary>
        public override void QueryMenu(QueryMenuEventArgs e)
        {
            e.Verbs.Add(new ObjectBrowserVerb(ItemReferenceResources.MenuTitle_Refresh, Refresh_Click));
        }

        private void Refresh_Click(object sender, EventArgs e)
        {
            Refresh();
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Returns an empty array rather than null when the field is absent or null, and passes the
        /// type filter on to the utilities.
        /// </summary>
        private ItemReference[] GetItemReferences(Process process, string type)
        {
            var result = new ItemReference[0];

            if (process.XmlFields.Contains("ItemReferences"))
            {
                var xField = process.XmlFields["ItemReferences"];
                if (xField != null)
                {
                    result = Utilities.GetItemReferences(xField.Value, type);
                }
            }

            return result;
        }

        /// <summary>
        /// Unfiltered counterpart of the method above, with the same empty-array result when the
        /// field is absent; OnLoadItems uses this one.
        /// </summary>
        private ItemReference[] GetAllItemReferences(Process process)
        {
            var result = new ItemReference[0];

            if (process.XmlFields.Contains("ItemReferences"))
            {
                var xField = process.XmlFields["ItemReferences"];
                if (xField != null)
                {
                    result = Utilities.GetAllItemReferences(xField.Value);
                }
            }

            return result;
        }

        #endregion
    }
}
