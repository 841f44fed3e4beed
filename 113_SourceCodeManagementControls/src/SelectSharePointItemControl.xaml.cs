/*
 * Shows a tree of SharePoint servers, sites and lists in which the user picks a target for the
 * site or list being mapped. The view model is supplied by the XAML as the DataContext and holds
 * the data; this code-behind forwards ServiceProvider and SharePointTreeItem to it, records the
 * clicked node in SelectedSharePointTreeItem and re-raises selections through ItemSelected. When
 * the view model raises ItemsLoaded, the node matching the user's earlier pick or the existing
 * mapping target is selected. ValidateAccept checks that the picked node's kind matches the kind
 * being mapped, and a double-click on the selected node finishes the hosting dialog.
 */
using Microsoft.Win32;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.CustomControls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Forms = System.Windows.Forms;
using SourceCode.Deployment.Management;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Interaction logic for SelectSharePointItemControl.xaml
    /// </summary>
    public partial class SelectSharePointItemControl : UserControl
    {
        #region Members
        /// <summary>
        /// Used only by the SharePointTreeItem getter to read the view model's item.
        /// </summary>
        private CheckingDispatcher _dispatcher;
        #endregion

        #region events

        /// <summary>
        /// Raised when an item in the tree is selected.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<object> ItemSelected;

        #endregion
        #region constructor
        public SelectSharePointItemControl()
        {
            InitializeComponent();
            // The DataContext cast on the next line needs the view model that InitializeComponent
            // sets, so the ItemsLoaded subscription must come after that call; a missing or
            // different DataContext makes the cast or the subscription throw.
            this._dispatcher = new CheckingDispatcher();
            ((SelectSharePointItemControlViewModel)this.DataContext).ItemsLoaded += this.SelectSharePointItemControl_ItemsLoaded;

        }
        #endregion


        #region properties

        /// <summary>
        /// Forwards to the view model, and nothing is stored on the control itself.
        /// </summary>
        public IServiceProvider ServiceProvider
        {
            get { return ((SelectSharePointItemControlViewModel)this.DataContext).ServiceProvider; }
            set { ((SelectSharePointItemControlViewModel)this.DataContext).ServiceProvider = value; }
        }

        public TreeItem SharePointTreeItem
        {
            get
            {
                TreeItem item = null;
                // The item is read inside the lambda and copied out through the captured local.
                // The getter therefore returns it only if Dispatch has run the lambda before it
                // returns; otherwise it returns null.
                this._dispatcher.Dispatch(() => {
                item = ((SelectSharePointItemControlViewModel)this.DataContext).SharePointTreeItem;
                });
                return item;
            }
            set { ((SelectSharePointItemControlViewModel)this.DataContext).SharePointTreeItem = value; }
        }

        /// <summary>
        /// Set only from tree clicks and null until the user selects a node; read by
        /// ValidateAccept, the double-click handler and the ItemsLoaded preselection.
        /// </summary>
        public TreeItem SelectedSharePointTreeItem { get; set; }


        #endregion

        #region TreeView Events and handles

        /// <summary>
        /// SelectedItemChanged event of the tree view. Remembers the newly selected item
        /// and raises the ItemSelected event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListSettingTreeViewSelectedItemChanged(object sender,
                RoutedPropertyChangedEventArgs<object> e)
        {
            // A null NewValue keeps the previous selection, but ItemSelected is still raised with
            // the original args.
            if (e.NewValue != null)
            {
                SelectedSharePointTreeItem = (TreeItem)e.NewValue;
            }
            // The handlers run synchronously on the UI thread, so subscribers
            // may touch UI elements directly.
            ItemSelected?.Invoke(this, e);
        }


        /// <summary>
        /// Accepts only a matching pair: a site being mapped with a site node picked, or a list
        /// being mapped with a list node picked. For example, mapping a list while a site node is
        /// selected returns false, and so does any case where nothing is selected.
        /// </summary>
        internal bool ValidateAccept()
        {
            bool validateAccept = false;
            if ((this.SharePointTreeItem is SharePointSiteTreeItem && this.SelectedSharePointTreeItem is SelectSharePointSiteTreeItem) ||
               (this.SharePointTreeItem is SharePointListTreeItem && this.SelectedSharePointTreeItem is SelectSharePointListTreeItem))
            {
                validateAccept = true;
            }
            return validateAccept;
        }

        /// <summary>
        ///  For handling the mouse double click event for the TreeView and closing the Dialog on double clicking 
        ///  the selected item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listSettingTreeViewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The dialog is finished only when the double-click lands on a text block whose text
            // equals the selected item's display name, compared case-sensitively. Double-clicking
            // an expander or blank space leaves the dialog open.
            if (e.OriginalSource is TextBlock && SelectedSharePointTreeItem != null)
            {
                if (((TextBlock)e.OriginalSource).Text.Equals(SelectedSharePointTreeItem.InfoItem.DisplayName))
                {
                    this.ServiceProvider.GetRequiredService<IDialogHostService>().Finish();
                }
            }
        }

        #endregion

        #region Misc methods used by the UI Control
        /// <summary>
        /// Clicking a list node that is already selected does not change the TreeView selection, so
        /// SelectedItemChanged does not fire. For that case this handler raises ItemSelected
        /// itself, with a null old value, after matching the text against the display name
        /// case-insensitively.
        /// </summary>
        private void SelectableTreeListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource != null && e.OriginalSource is TextBlock && 
                ((TextBlock)e.OriginalSource).DataContext is SelectSharePointListTreeItem)
            {
                TextBlock textBlock = (TextBlock)e.OriginalSource;
                var viewModel = (SelectSharePointListTreeItem)textBlock.DataContext;
                if (SelectedSharePointTreeItem == viewModel && textBlock.Text.Equals(
                    SelectedSharePointTreeItem.InfoItem.DisplayName, StringComparison.OrdinalIgnoreCase))
                {
                    ItemSelected?.Invoke(this, new RoutedPropertyChangedEventArgs<object>(null, viewModel));
                }
            }
        }


        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Uri outUri;
            // Only an absolute URI with an http or https scheme is passed to Process.Start. Any
            // other URI, or one that fails to parse, throws an ArgumentException whose message is
            // built from the InvalidURL resource.
            if (Uri.TryCreate(e.Uri.ToString(), UriKind.Absolute, out outUri))
            {
                //// Verify that we have been passed "http:" or "https:" 
                if (e.Uri.Scheme == Uri.UriSchemeHttp || e.Uri.Scheme == Uri.UriSchemeHttps)
                {
                    System.Diagnostics.Process.Start(e.Uri.ToString());
                    return;
                }
            }
            throw new ArgumentException(
              String.Format(System.Globalization.CultureInfo.InvariantCulture,
              ((string)this.Resources["InvalidURL"]), e.Uri.ToString()));
        }



        private void SelectSharePointItemControl_ItemsLoaded(object sender, EventArgs e)
        {
            // Preference order is the node the user already picked, then the current mapping
            // target of the site or list being mapped. For example, with no earlier pick and a
            // list whose target display name is "Tasks", "Tasks" is passed to SelectItem; a null
            // target leaves nothing selected.
            string name = null;
            if (this.SelectedSharePointTreeItem != null)
            {
                name = this.SelectedSharePointTreeItem.Name;

            }
            else if (this.SharePointTreeItem is SharePointSiteTreeItem)
            {
                name = ((SharePointSiteTreeItem)this.SharePointTreeItem).Mapping.Target?.DisplayName;
            }
            else if (this.SharePointTreeItem is SharePointListTreeItem)
            {
                name = ((SharePointListTreeItem)this.SharePointTreeItem).Mapping.Target?.DisplayName;
            }
            if (name!=null)
                this.treeView.SelectItem(name);
        }

        /// <summary>
        /// Root's children are cleared before PopulateTree runs, and the tree view's items are
        /// refreshed afterwards so the control shows the rebuilt collection.
        /// </summary>
        internal void RePopulateTree()
        {
            ((SelectSharePointItemControlViewModel)this.DataContext).Root.Items.Clear();
            ((SelectSharePointItemControlViewModel)this.DataContext).PopulateTree();
            this.treeView.Items.Refresh();
        }
        #endregion

    }
}
