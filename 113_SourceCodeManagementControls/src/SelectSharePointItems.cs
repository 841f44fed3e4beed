/*
 * Provides the mapping screen's view model, a converter from mapping status to display text, and
 * the command that opens the SharePoint picker dialog. MapSharePointItemsControlViewModel is built
 * from a ServiceInstanceMapping and creates one server node per distinct server among the list
 * mappings. It gives each server a target derived from the target service instance's "Site Url"
 * property, then expands the server. When a different target instance is selected, the server
 * mappings are rebuilt on a high-priority background task. OpenSelectSharePointItems is enabled
 * for a node under a site only once that site has a target with status OK, and it runs the picker
 * modally for that node.
 */
namespace SourceCode.Management.Controls
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using SourceCode.ComponentModel;
    using SourceCode.ComponentModel.Services;
    using SourceCode.Deployment.Management;
    using SourceCode.Management.Controls.Framework;
    using Res = Resources;
    using Forms = System.Windows.Forms;

    /// <summary>
    /// Holds a column width together with its lower bound; the view model's width setters clamp to
    /// MinWidth.
    /// </summary>
    public class ColumnWith
    {
        public double Width { get; set; }
        public double MinWidth { get; set; }
    }
    /// <summary>
    /// Converts a service instance mapping status to its display text.
    /// </summary> 
    public class ServiceInstanceMappingStatusToDisplayText : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Bad and Action share the action-required text, Checking and Loading share the checking
        /// text, and every other status shows its enum name. A target type other than string
        /// throws, and a null value fails the unboxing cast.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(string))
                throw new ArgumentException("This value converter should be used with string properties.");

            var state = (ServiceInstanceMappingStatus)value;
            string status;

            switch (state)
            {
                case ServiceInstanceMappingStatus.Bad:
                case ServiceInstanceMappingStatus.Action:
                    status = Res.ActionRequired;
                    break;

                case ServiceInstanceMappingStatus.Checking:
                case ServiceInstanceMappingStatus.Loading:
                    status = Res.CheckingItemsStatusText;
                    break;

                default:
                    status = state.ToString();
                    break;
            }
            return status;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// Passes the node whose mapping status changed to TreeItemStatusChanged subscribers.
    /// </summary>
    public class MappingChangedArgs
    {
        public MappingChangedArgs(SharePointItemsBaseTreeItem treeItemChanged)
        {
            this.TreeItemChanged = treeItemChanged;
        }
        public SharePointItemsBaseTreeItem TreeItemChanged { get; internal set; }
    }

    public class MapSharePointItemsControlViewModel : TreeControlModel
    {
        public double PackageItemsColumnWidth
        {
            get { return this._packageItemsColumnWidth.Width; }
            set {
                // A value below the minimum is raised to it, so setting 60 stores 100. The change
                // notification is raised on every set, even when the stored width stays the same.
                this._packageItemsColumnWidth.Width = value < this._packageItemsColumnWidth.MinWidth? this._packageItemsColumnWidth.MinWidth: value;
                NotifyPropertyChanged("PackageItemsColumnWidth");
            }
        }
        public double TargetItemsColumnWidth
        {
            get { return this._targetItemsColumnWidth.Width; }
            set {
                this._targetItemsColumnWidth.Width = value < this._targetItemsColumnWidth.MinWidth ? this._targetItemsColumnWidth.MinWidth : value;
                NotifyPropertyChanged("TargetItemsColumnWidth");
            }
        }
        public double StatusColumnWidth
        {
            get { return this._statusColumnWidth.Width; }
            set {
                this._statusColumnWidth.Width = value < this._statusColumnWidth.MinWidth ? this._statusColumnWidth.MinWidth : value;
                NotifyPropertyChanged("StatusColumnWidth");
            }
        }


        /// <summary>
        /// Starting widths and minimum widths for the package, target and status columns.
        /// </summary>
        ColumnWith _packageItemsColumnWidth = new ColumnWith() { Width = 350, MinWidth = 100 };
        ColumnWith _targetItemsColumnWidth = new ColumnWith() { Width = 350, MinWidth = 100 };
        ColumnWith _statusColumnWidth = new ColumnWith() { Width = 130, MinWidth = 50 };


        /// <summary>
        /// Left null until the Context getter first runs.
        /// </summary>
        IQueryContext _context;
        ServiceInstanceMapping _serviceInstanceMapping;
        OpenSelectSharePointItems _openSelectSharePointItems;
        /// <summary>
        /// An invisible root whose children are the server nodes added by PopulateTree.
        /// </summary>
        public TreeItem Root { get; set; } = new TreeItem();

        public event EventHandler<MappingChangedArgs> TreeItemStatusChanged;

        /// <summary>
        /// Lets tree items report a status change by wrapping the item in MappingChangedArgs and
        /// raising TreeItemStatusChanged.
        /// </summary>
        internal void OnMappingStatusChanged(SharePointItemsBaseTreeItem itemChanged)
        {
            TreeItemStatusChanged?.Invoke(this, new MappingChangedArgs(itemChanged));
        }

        /// <summary>
        /// Leaves ServiceInstanceMapping null, so ServiceProvider, Context and PopulateTree cannot
        /// be used unless the mapping constructor is used instead.
        /// </summary>
        public MapSharePointItemsControlViewModel()
        {
            this.OpenSelectSharePointItems = new OpenSelectSharePointItems();
        }

        /// <summary>
        /// The property setter subscribes to target-selection changes before PopulateTree reads the
        /// mapping's list mappings and target.
        /// </summary>
        public MapSharePointItemsControlViewModel(ServiceInstanceMapping serviceInstanceMapping) : this()
        {
            this.ServiceInstanceMapping = serviceInstanceMapping;
            PopulateTree();
        }

        private void ServiceInstanceMapping_TargetServiceInstanceSelected(object sender, EventArgs e)
        {
            // Runs on the async task manager at high priority. Every server node gets a fresh
            // SharePointServerMapping whose target is resolved again from the newly selected
            // instance, and the mapping's check status is recomputed after each server.
            ServiceProvider.GetRequiredService<IAsyncTaskManagerService>().Enqueue(QueuePriority.High, () =>
            {
                foreach (var child in this.Root.GetAllItems<SharePointServerTreeItem>())
                {
                    child.Mapping = new SharePointServerMapping((SharePointServerInfo)child.InfoItem);
                    child.Mapping.Target = GetServerInfoFromServiceInstance(this._serviceInstanceMapping.Target.Reference);
                    this.ServiceInstanceMapping.SetCheckStatus();
                }
            });
            
        }

        public OpenSelectSharePointItems OpenSelectSharePointItems
        {
            get { return this._openSelectSharePointItems; }
            set
            {
                this._openSelectSharePointItems = value;
                NotifyPropertyChanged("OpenSelectSharePointItems");
            }
        }

        public ServiceInstanceMapping ServiceInstanceMapping
        {
            get { return this._serviceInstanceMapping; }
            // Assigning a mapping subscribes to its TargetServiceInstanceSelected event, so a null
            // value throws at the subscription.
            private set { this._serviceInstanceMapping = value;
                this._serviceInstanceMapping.TargetServiceInstanceSelected += ServiceInstanceMapping_TargetServiceInstanceSelected;
            }
        }

        public IServiceProvider ServiceProvider
        {
            // Requires ServiceInstanceMapping to be set.
            get { return this.ServiceInstanceMapping.ServiceProvider; }
        }

        public IQueryContext Context
        {
            get {
                // Resolved from the service provider on the first read and cached for later reads.
                if (this._context == null)
                    this._context = ServiceProvider.GetRequiredService<IQueryContext>();
                return this._context; }
        }

        internal override TreeItem OnCreateTreeItem(SharePointInfo info)
        {
            // The base result is kept for info types not matched here. Server and site nodes are
            // built directly. A list node is paired with the first list mapping whose Source
            // equals the info, or with null when none matches.
            var returnValue = base.OnCreateTreeItem(info);
            if (info is SharePointServerInfo)
                returnValue = new SharePointServerTreeItem((SharePointServerInfo)info);
            else if (info is SharePointSiteInfo)
                returnValue = new SharePointSiteTreeItem((SharePointSiteInfo)info, this.ServiceProvider);
            else if (info is SharePointListInfo)
            {
                // A list node needs the mapping to find its list mapping, so a missing mapping
                // fails here with a descriptive message.
                if (ServiceInstanceMapping == null)
                    throw new ArgumentNullException(nameof(ServiceInstanceMapping), Resources.ServiceInstanceMappingNotSet);

                var mapping = this.ServiceInstanceMapping.ListMappings.Where(x => x.Source.Equals(info)).FirstOrDefault();

                returnValue = new SharePointListTreeItem((SharePointListInfo)info, mapping, this.ServiceProvider);
            }


            return returnValue;
        }

        private void PopulateTree()
        {
            // Creates one server node per distinct server reference among the sources of all list
            // mappings; sites and lists come later, from expanding each server.
            foreach (var item in ServiceInstanceMapping.ListMappings.Select(x => x.Source.Site.Server.Reference).Distinct())
            {
                var treeItem = CreateTreeItem(new SharePointServerInfo(item));

                // The result is used only when it is a server node. Its target is set only if the
                // service instance mapping already has a target, and the node is expanded straight
                // away.
                if (treeItem != null && treeItem is SharePointServerTreeItem)
                {
                    var serverTreeItem = (SharePointServerTreeItem)treeItem;
                    if (this.ServiceInstanceMapping.Target != null)
                        serverTreeItem.Mapping.Target = GetServerInfoFromServiceInstance(this.ServiceInstanceMapping.Target.Reference);
                    this.Root.Items.Add(serverTreeItem);
                    serverTreeItem.Expand();

                }
            }

            // Tells listeners that the command's enabled state may have changed now that the tree
            // is built.
            this.OpenSelectSharePointItems.CanExecuteHasChanged();
        }

        private SharePointServerInfo GetServerInfoFromServiceInstance(TypeRef reference)
        {

            // Loads the target service instance with its properties; a result that is not a
            // ComplexType throws.
            var siObject = this.Context.GetItem(GetItemOptions.CreateInclude(reference, GetOptionFlags.LoadProperties)).Result as ComplexType;

            if (siObject == null)
                throw new InvalidOperationException("Target Service Instance not found");

            // The instance must have a property named exactly "Site Url"; its value supplies both
            // the server name and RootWebURL.
            var siteUrlProp = siObject.Members.OfType<Property>().Where(x => x.Name == "Site Url").FirstOrDefault();
            if (siteUrlProp == null)
                throw new InvalidOperationException(String.Format("SiteUrl property not present on {0} service instance", siObject.DisplayName));
            string siteUrl = siteUrlProp.GetValue();

            // The returned server info is named by the scheme, host and port from GetSiteHost,
            // while RootWebURL keeps the full site URL.
            return new SharePointServerInfo(new TypeRef(GetSiteHost(siteUrl), "urn:SourceCode/SharePoint/Items", new TypeRef("Server", "urn:SourceCode/SharePoint"))) { RootWebURL = siteUrl };
        }


        private string GetSiteHost(string siteURL)
        {
            if (String.IsNullOrEmpty(siteURL))
                throw new ArgumentNullException("siteURL");

            Uri url;
            if (!Uri.TryCreate(siteURL, UriKind.Absolute, out url) || url == null)
                throw new ArgumentOutOfRangeException("siteURL");

            return Uri.UnescapeDataString(url.IsDefaultPort ? string.Format(CultureInfo.InvariantCulture, "{0}://{1}", url.Scheme, url.Host) : string.Format(CultureInfo.InvariantCulture, "{0}://{1}:{2}", url.Scheme, url.Host, url.Port));
        }
    }


    public class OpenSelectSharePointItems : System.Windows.Input.ICommand
    {

        public event EventHandler CanSelectSharePointItemsExecuteChanged;

        public OpenSelectSharePointItems()
        {
        }

        /// <summary>
        /// Raises CanSelectSharePointItemsExecuteChanged for its subscribers.
        /// </summary>
        public void CanExecuteHasChanged()
        {
            CanSelectSharePointItemsExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A node whose parent is a site is enabled only when that site has a target and its
        /// mapping status is OK. Nodes with any other parent are always enabled. The parameter must
        /// be a TreeItem.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            var parent = ((TreeItem)parameter).Parent;
            if (parent is SharePointSiteTreeItem)
                return ((SharePointSiteTreeItem)parent).Mapping.Target != null && ((SharePointSiteTreeItem)parent).Mapping.Status == SharePointItemMappingStatus.OK;
            else
                return true;
        }
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// The dialog and the SelectSharePointItems page are both disposed when the modal dialog
        /// returns. CanExecuteChanged is raised after the dialog closes so that bound controls ask
        /// CanExecute again.
        /// </summary>
        public void Execute(object parameter)
        {
            var treeItem = (SharePointItemsBaseTreeItem)parameter;

            using (IDialogHostService dialog = UIManagerService.CreateDialog(treeItem.Model.ServiceProvider))
            {
                using (Management.Controls.ComponentModel.SelectSharePointItems selectSharePointItems = new Management.Controls.ComponentModel.SelectSharePointItems())
                {
                    dialog.CalculateSize = true;
                    dialog.BorderStyle = Forms.FormBorderStyle.FixedDialog;
                    selectSharePointItems.SharePointTreeItem = treeItem;
                    dialog.Page = selectSharePointItems;
                    dialog.ShowDialog();
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }



    }
}
