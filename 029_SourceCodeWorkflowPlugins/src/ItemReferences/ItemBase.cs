/*
 * Provides the shared tree-node behaviour for an item reference in the object browser. A node
 * shows the reference's display name, and after a failed load it swaps in an error text instead.
 * It also offers refresh, sort, rename and delete verbs. Rename and delete both rewrite the owning
 * process's "ItemReferences" XML field through the item reference utilities, so the stored field
 * and the tree change together. The process is looked up from the plugin's context when a verb is
 * clicked, not held by the node, and a name dialog or a confirmation is shown through the wizard
 * service before anything is written.
 */
using System.ComponentModel.Design;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.Plugins.ObjectBrowser;

namespace SourceCode.Workflow.Plugins.ItemReferences
{
    // The item reference helpers, not the SourceCode.Utilities namespace.
    using Utilities = SourceCode.Workflow.ItemReferences.Base.Utilities;

    #region Item base

    public abstract class ItemBase : ObjectBrowserItem
    {
        #region Constructor

        /// <summary>
        /// Name editing and the query menu are enabled, but dragging is off, unlike the property
        /// nodes. Custom images are set only for the "SmartObjectItem" type; every other type keeps
        /// the base images.
        /// </summary>
        public ItemBase(ObjectBrowserPlugin plugin, ItemReference itemReference) : base(plugin)
        {
            ItemReference = itemReference;
            Text = itemReference.DisplayName;

            Description = "";
            AllowQuery = true;
            AllowDrag = false;
            AllowNameEdit = true;

            switch (itemReference.Type)
            {
                case "SmartObjectItem":
                    CollapsedImage = Helpers.EnsureImage(plugin.CollapsedImages, "SmartObjectItemRoot_closed", ItemReferenceResources.MultipleValue16_21, typeof(ItemBase));
                    Image = Helpers.EnsureImage(plugin.Images, "SmartObjectItemRoot_closed", ItemReferenceResources.MultipleValue16_2_expand1, typeof(ItemBase));
                    break;
            }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Set once here, but rename changes its DisplayName in place, so the same instance carries
        /// the new name into the XML update.
        /// </summary>
        public ItemReference ItemReference { get; private set; }

        #endregion

        #region Load

        /// <summary>
        /// Resets the text to the display name and clears the description before every load, so an
        /// error text left by an earlier failed load is replaced.
        /// </summary>
        protected override void OnBeforeLoadItems()
        {
            Text = ItemReference.DisplayName;
            Description = string.Empty;

            base.OnBeforeLoadItems();
        }

        /// <summary>
        /// The base call comes first so that LoadError reflects the load that just finished. On
        /// error, the node text is built from Name rather than DisplayName.
        /// </summary>
        protected override void OnItemsLoaded()
        {
            base.OnItemsLoaded();

            if (LoadError != null)
            {
                Text = string.Format(ItemReferenceResources.ItemText_LoadErrorFormat, ItemReference.Name);
                Description = LoadError.Message;
            }
        }

        #endregion

        #region Query menu

        /// <summary>
        /// Offers no verbs while loading and always offers Refresh. Sort, rename and delete appear
        /// only after the items have loaded, and the error viewer appears only when a load error
        /// exists.
        /// </summary>
        public override void QueryMenu(QueryMenuEventArgs e)
        {
            if (ItemsLoading) return;

            e.Verbs.Add(new ObjectBrowserVerb(ItemReferenceResources.MenuTitle_Refresh, Refresh_Click));

            if (ItemsLoaded)
            {
                e.Verbs.Add(new ObjectBrowserVerb(ItemReferenceResources.MenuTitle_SortAZ, SortAsc_Click));
                e.Verbs.Add(new ObjectBrowserVerb(ItemReferenceResources.MenuTitle_SortZA, SortDesc_Click));
                e.Verbs.Add(new ObjectBrowserVerb(ItemReferenceResources.MenuTitle_Rename, Rename_Click));
                e.Verbs.Add(new ObjectBrowserVerb(ItemReferenceResources.MenuTitle_Delete, Delete_Click));
            }

            if (LoadError != null) e.Verbs.Add(new ObjectBrowserVerb(ItemReferenceResources.MenuTitle_ShowLoadError, ShowLoadError_Click));
        }

        private void Refresh_Click(object sender, System.EventArgs e)
        {
            Refresh();
        }

        private void ShowLoadError_Click(object sender, System.EventArgs e)
        {
            // ToString shows the exception type and stack trace as well as the message.
            System.Windows.Forms.MessageBox.Show(LoadError.ToString());
        }

        /// <summary>
        /// Items is copied into a list, cleared, and refilled in sorted order. string.CompareTo
        /// compares by the current culture, so "Beta" and "alpha" end up as "alpha", "Beta".
        /// </summary>
        private void SortAsc_Click(object sender, System.EventArgs e)
        {
            // Get a sorted list of the items and then re add them in the correct sort order
            var items = new System.Collections.Generic.List<ObjectBrowserItem>();
            foreach (var item in Items) items.Add(item);

            Items.Clear();

            items.Sort((x, y) => x.Text.CompareTo(y.Text));

            foreach (var item in items) Items.Add(item);
        }

        private void SortDesc_Click(object sender, System.EventArgs e)
        {
            // Get a sorted list of the items and then re add them in the correct sort order
            var items = new System.Collections.Generic.List<ObjectBrowserItem>();
            foreach (var item in Items) items.Add(item);

            Items.Clear();

            // Swapping the arguments reverses the order, giving "Beta", "alpha" for the same two
            // items.
            items.Sort((x, y) => y.Text.CompareTo(x.Text));

            foreach (var item in items) Items.Add(item);
        }

        /// <summary>
        /// Nothing changes if the wizard service is absent, the dialog is not closed with OK, the
        /// name is unchanged, or no Process is found in the context.
        /// </summary>
        private void Rename_Click(object sender, System.EventArgs e)
        {
            var service = (IWizardService)ObjectBrowserPlugin.GetService(typeof(IWizardService));

            if (service != null)
            {
                // Create the form
                var nameEditForm = new NameEditForm(ItemReference);

                // Create the modal window
                var window = service.CreateModalWindow(ObjectBrowserPlugin.WindowHandle, nameEditForm);

                // Set the window title
                window.SetTitle(ItemReferenceResources.FormTitle_RenameItemReference);

                // Show the window
                window.Show();

                // Rename the item
                if (window.MostRecentButtonClicked == ModalWindowButtonTypes.OK)
                {
                    // Comparing against the displayed Text means that confirming the same name
                    // writes nothing.
                    if (Text != nameEditForm.ItemReferenceName)
                    {
                        var process = DataBrowser.DataBrowserPlugin.FindContainer<Process>(ObjectBrowserPlugin.Context);
                        if (process != null)
                        {
                            // Update some properties
                            Text = nameEditForm.ItemReferenceName;
                            ItemReference.DisplayName = nameEditForm.ItemReferenceName;

                            // Update the xfield that has our item references
                            var xField = process.XmlFields["ItemReferences"];
                            // If the field is missing, only the node text and the in-memory
                            // DisplayName change; the stored references are left as they were.
                            if (xField != null) xField.Value = Utilities.UpdateItemReference(xField.Value, ItemReference);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on a Yes answer. The reference is removed from the XML by Name, and the node
        /// leaves the tree only when a Process is found, even if the field itself is missing.
        /// </summary>
        private void Delete_Click(object sender, System.EventArgs e)
        {
            var service = (IWizardService)ObjectBrowserPlugin.GetService(typeof(IWizardService));

            if (service != null && service.ShowMessage(ObjectBrowserPlugin.WindowHandle, ItemReferenceResources.ConfirmDeleteItemReferenceTitle, ItemReferenceResources.ConfirmDeleteItemReferenceMessage, null, ModalWindowIconTypes.Question, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No }) == ModalWindowButtonTypes.Yes)
            {
                var process = DataBrowser.DataBrowserPlugin.FindContainer<Process>(ObjectBrowserPlugin.Context);
                if (process != null)
                {
                    // Update the xfield that has our item references
                    var xField = process.XmlFields["ItemReferences"];
                    if (xField != null) xField.Value = Utilities.DeleteItemReference(xField.Value, ItemReference.Name);

                    // Remove the item from the tree
                    Parent.Items.Remove(this);
                }
            }
        }

        #endregion
    }

    #endregion

}
