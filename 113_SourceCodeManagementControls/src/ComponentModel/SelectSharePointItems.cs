using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Management;
using SourceCode.Management.Controls.ComponentModel.Framework;
using SourceCode.Management.Controls.ComponentModel.Models;
using SourceCode.Management.Controls.ComponentModel.Models.UsingView;
using SourceCode.Management.Controls.Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace SourceCode.Management.Controls.ComponentModel
{
  public partial class SelectSharePointItems : UserControl, IPage
  {
    #region Fields

    /// <summary>
    /// Validation result per selected item. An entry is added as false before its background check
    /// runs, so ValidateAccept stays false until the check returns true. The entry is removed when
    /// the item comes back Bad, and the whole map is cleared on Refresh.
    /// </summary>
    private Dictionary<TreeItem, bool> _validatingItems;

    /// <summary>
    /// Set by Finish. While it is set, ValidateAccept, ValidateCancel and ValidateClose all return
    /// false.
    /// </summary>
    private bool _isFinishing;

    /// <summary>
    /// True from the start of the queued check until ValidateSelection ends. ValidateAccept returns
    /// false during that time.
    /// </summary>
    private bool _validatingSelection;

    private IServiceProvider _provider;

    private IUIFrameworkService _uiService;

    #endregion

    #region Constructors

    public SelectSharePointItems()
    {
      this.InitializeComponent();
      this.learnMoreControl.SetParent(this);
      this.selectSharePointItemControl.ItemSelected += ItemSelected;
      _validatingItems = new Dictionary<TreeItem, bool>();

      this.HelpID = 10;
    }

    #endregion

    #region UI events

    /// <summary>
    /// Each item is validated once per entry in _validatingItems. Reselecting an item whose status
    /// is Bad first expires its host cache and drops its entry, so it is checked again against
    /// fresh data.
    /// </summary>
    private void ItemSelected(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
    {
      var selectedItem = (TreeItem)e.NewValue;
      if (selectedItem != null)
      {
        // For a list, both the list itself and the Field types under its namespace are expired,
        // because the check reads both.
        if (_validatingItems.ContainsKey(selectedItem) && selectedItem is SelectSharePointListTreeItem && ((SelectSharePointListTreeItem)selectedItem).Mapping.Status == SharePointItemMappingStatus.Bad)
        {
          // we have to clean the bad cache from the host
          _provider.GetRequiredService<IAsyncTaskManagerService>().Enqueue(QueuePriority.High, new Action(() =>
            {
              var session = _provider.GetRequiredService<IClientSession>();
              session.ExpireItemCache(selectedItem.InfoItem.Reference);
              var fieldType = new SourceCode.ComponentModel.TypeRef("*", selectedItem.InfoItem.Reference.Namespace, new SourceCode.ComponentModel.TypeRef("Field", "urn:SourceCode/SharePoint"));
              session.ExpireItemCache(fieldType);
            }));
          _validatingItems.Remove(selectedItem);
        }
        else if (_validatingItems.ContainsKey(selectedItem) && selectedItem is SelectSharePointSiteTreeItem && ((SelectSharePointSiteTreeItem)selectedItem).Mapping.Status == SharePointItemMappingStatus.Bad)
        {
          // we have to clean the bad cache from the host
          _provider.GetRequiredService<IAsyncTaskManagerService>().Enqueue(QueuePriority.High, new Action(() =>
            {
              _provider.GetRequiredService<IClientSession>().ExpireItemCache(selectedItem.InfoItem.Reference);
            }));
          _validatingItems.Remove(selectedItem);
        }

        // This covers new items and items just removed above. Adding false before enqueueing keeps
        // ValidateAccept from passing before the task starts.
        if (!_validatingItems.ContainsKey(selectedItem))
        {
          _validatingItems.Add(selectedItem, false);

          // A site item is only shown as Checking when the source is a site. ValidateSelection
          // also leaves a site item's status untouched in the other case.
          if (selectedItem is SelectSharePointListTreeItem)
          {
            ((SelectSharePointListTreeItem)selectedItem).Mapping.Status = SharePointItemMappingStatus.Checking;
          }
          else if (selectedItem is SelectSharePointSiteTreeItem)
          {
            // Here we could assume that the source is a site because the only one scenario possible is that
            // if the selected item is a site the SharePointTreeItem will be a site that is the case that is happening here.
            // But we need to check anyway because the user could change the tree
            if (selectSharePointItemControl.SharePointTreeItem is SharePointSiteTreeItem)
            {
              ((SelectSharePointSiteTreeItem)selectedItem).Mapping.Status = SharePointItemMappingStatus.Checking;
            }
          }

          // This runs on the task manager, not inline. The flag is set inside the task, and the
          // false entry added above covers the gap before the task starts.
          _provider.GetRequiredService<IAsyncTaskManagerService>().Enqueue(QueuePriority.High, new Action(() =>
            {
              _validatingSelection = true;
              _validatingItems[selectedItem] = this.ValidateSelection(selectedItem);
            }));
        }

        _uiService.SetUIDirty();
      }
    }
    #endregion

    #region Properties

    public TreeItem SharePointTreeItem
    {
      set { this.selectSharePointItemControl.SharePointTreeItem = value; }
    }

    public TreeItem MappedSharePointTreeItem
    {
      get { return this.selectSharePointItemControl.SelectedSharePointTreeItem; }
    }

    #endregion

    #region IPage Implementation

    public string Description
    {
      get { return "DDD"; }
      set { }
    }

    public int HelpID { get; set; }

    public bool IsDirty
    {
      get { return false; }
    }

    public bool SetMinimumSizeToInitialSize { get; set; }

    /// <summary>
    /// The auto-map box stays visible only for non-list sources. Finish reads it only when a site
    /// is selected.
    /// </summary>
    public void Activate()
    {
      // This is the fallback label when the source is neither a site nor a list.
      var itemType = Resources.SelectSPItemDisplayType;

      if (selectSharePointItemControl.SharePointTreeItem.InfoItem is SharePointSiteInfo)
      {
        itemType = Resources.SelectSPSiteDisplayType;
      }
      else if (selectSharePointItemControl.SharePointTreeItem.InfoItem is SharePointListInfo)
      {
        itemType = ((SharePointListInfo)selectSharePointItemControl.SharePointTreeItem.InfoItem).IsDocumentLibrary ? Resources.SelectSPLibraryDisplayType : Resources.SelectSPListDisplayType;
        chkAutoMap.Visible = false;
      }

      Text = string.Format(Resources.SelectSharePointItem, itemType, selectSharePointItemControl.SharePointTreeItem.InfoItem.DisplayName);
      learnMoreControl.Description = Resources.SelectSharePointItemLearnMoreDescription;
    }

    public bool Cancel()
    {
      return true;
    }

    public void Deactivate()
    {
    }

    /// <summary>
    /// This queues the save, then pumps messages with DoEvents until the task clears busy. The
    /// dialog stays responsive, but Finish does not return before the mappings are set. It always
    /// returns true.
    /// </summary>
    public bool Finish()
    {
      _isFinishing = true;
      var busy = true;

      var context = (SelectSharePointItemControlViewModel)selectSharePointItemControl.DataContext;

      // The checkbox is read here on the UI thread, and the task uses this captured value.
      var autoMapChildItems = this.chkAutoMap.Checked;

      try
      {
        context.SpinnerActive = true;
        _provider.GetService<IAsyncTaskManagerService>().Enqueue(QueuePriority.Normal, () =>
          {
            try
            {
              var compareContext = _provider.GetService<IQueryContext>();

              // Save the item on background
              var selectedItem = this.selectSharePointItemControl.SelectedSharePointTreeItem;
              if (selectedItem is SelectSharePointSiteTreeItem)
              {
                var selectedSite = (SharePointSiteInfo)(((SelectSharePointSiteTreeItem)selectedItem).InfoItem);
                var siteItem = (SharePointSiteTreeItem)this.selectSharePointItemControl.SharePointTreeItem;

                // Hierarchy of SharePointTreeItem and its children in mapping level
                siteItem.AutoMapChildItems = autoMapChildItems;
                // This must come before SetTarget. It compares the current target with the new one,
                // and after SetTarget the names would match, so the list mappings would not be
                // cleared.
                ClearListMappings(siteItem, selectedSite);
                siteItem.Mapping.SetTarget(selectedSite, compareContext);

                // Then, do automapping for sub sites
                if (autoMapChildItems)
                {
                  // This must follow SetTarget, because AutoMapSubSites builds names from
                  // siteItem.Mapping.Target.Name.
                  AutoMapSubSites(autoMapChildItems, compareContext);
                }
              }
              else
              {
                // This branch casts the selection to a list item and the source to a list tree item.
                // Any other pairing throws an InvalidCastException.
                var packageManager = _provider.GetService<PackageDeploymentManager>();
                var baseAPIConnection = _provider.GetRequiredService<SourceCode.ComponentModel.IHostServerConnectionService>().BaseAPIConnection;
                var selectedList = (SharePointListInfo)((SelectSharePointListTreeItem)selectedItem).InfoItem;
                ((SharePointListTreeItem)selectSharePointItemControl.SharePointTreeItem).Mapping.SetTarget(selectedList, compareContext, packageManager, baseAPIConnection);
              }
            }
            finally
            {
              busy = false;
            }
          });

        // The loop ends when the queued task sets busy to false.
        while (busy)
        {
          Application.DoEvents();
        }
      }
      finally
      {
        context.SpinnerActive = false;
      }

      return true;
    }

    /// <summary>
    /// A null provider clears the UI service. A non-null one also wires the hosted control and
    /// loads the auto-map default.
    /// </summary>
    public void SetProvider(IServiceProvider parentProvider)
    {
      _provider = parentProvider;
      if (_provider != null)
      {
        _uiService = _provider.GetRequiredService<IUIFrameworkService>();
        this.selectSharePointItemControl.ServiceProvider = _provider;

        var session = _provider.GetService<IClientSession>();
        // This uses the session option, with true passed as its default. The box is unchecked when
        // no IClientSession is available.
        chkAutoMap.Checked = session?.GetOption("SharePointAutoRemap", true) ?? false;

        return;
      }

      _uiService = null;
    }

    private void HostService_SpinnerActiveChange(object sender, bool isActive)
    {
      elementHost.Enabled = !isActive;
    }

    /// <summary>
    /// The page accepts only when it is not finishing, no check is running, something is selected,
    /// the hosted control accepts, and that item's recorded check is true.
    /// </summary>
    public bool ValidateAccept()
    {
      if (_isFinishing)
      {
        return false;
      }

      if (_validatingSelection || selectSharePointItemControl.SelectedSharePointTreeItem == null)
      {
        return false;
      }

      // ContainsKey is checked first because the indexer throws KeyNotFoundException for items
      // with no entry, for example after Refresh.
      var configurationReady = this.selectSharePointItemControl.ValidateAccept() && _validatingItems.ContainsKey(selectSharePointItemControl.SelectedSharePointTreeItem) && _validatingItems[selectSharePointItemControl.SelectedSharePointTreeItem];
      return configurationReady;
    }

    /// <summary>
    /// Validate whether the control allows to change the current selection.
    /// <note>
    /// this function enable the host properties dialog's next button upon validation.
    /// </note>
    /// </summary>
    /// <param name="selectedItem">
    /// The selected item.
    /// </param>
    /// <returns>
    /// Indicate whether the control allows to change the current selection.
    /// </returns>
    public bool ValidateSelection(TreeItem selectedItem)
    {
      // This runs on the queued task, and the result is stored in _validatingItems. ok is true
      // only when the item passes its check and the hosted control accepts.
      var ok = false;

      if (selectedItem is SelectSharePointListTreeItem)
      {
        var selectedList = (SharePointListInfo)(((SelectSharePointListTreeItem)selectedItem).InfoItem);
        var sourceList = (SharePointListInfo)(((SharePointListTreeItem)selectSharePointItemControl.SharePointTreeItem).InfoItem);
        var packageManager = _provider.GetService<PackageDeploymentManager>();
        var queryContext = _provider.GetService<IQueryContext>();
        var baseAPIConnection = _provider.GetRequiredService<SourceCode.ComponentModel.IHostServerConnectionService>().BaseAPIConnection;
        var checkingAllowed = false;

        try
        {
          checkingAllowed = ((SelectSharePointListTreeItem)selectedItem).Mapping.CheckTarget(sourceList, selectedList, queryContext, packageManager, baseAPIConnection);
        }
        catch (MissingSharePointItemException)
        {
          // in configuration status, there is no need to get all the SP lists and sites and that will avoid
          // the method GetTypes to be called because it does not allow to user to partial configure
          // so for this reason we captured a MissingSharePointItemException and display a message
          var service = _provider.GetService<IUIFrameworkService>();
          // A missing item leaves checkingAllowed false, so the item is still marked Bad below.
          service.ShowError(Resources.IncompletePackageErrorMessageTitle, Resources.IncompletePackageErrorMessage, string.Empty, service.OpenForms.FirstOrDefault());
          service.SetUIDirty(false);
          service.CloseAllForms();
        }

        if (checkingAllowed)
        {
          // Diferent from MapSharePointItem.cs because if the selected item is different from a field the check will not appear as green because the item it is not valid and can not be mapped to the source
          // so in this case it should stay red
          // and the condition will be automatically applied because if the item is different from a list or site or not does not matter we will validate the item on ValidateAccept and if the item is wrong the item status will be always SharePointItemMappingStatus.Bad
          var itemIsValid = selectSharePointItemControl.ValidateAccept();
          ((SelectSharePointListTreeItem)selectedItem).Mapping.Status = itemIsValid ? SharePointItemMappingStatus.Good : SharePointItemMappingStatus.Bad;
          ok = itemIsValid;
        }
        else
        {
          ((SelectSharePointListTreeItem)selectedItem).Mapping.Status = SharePointItemMappingStatus.Bad;
        }
      }
      else if (selectedItem is SelectSharePointSiteTreeItem)
      {
        var selectedSite = (SharePointSiteInfo)(((SelectSharePointSiteTreeItem)selectedItem).InfoItem);

        // When the source is not a site, a selected site keeps its status and ok stays false.
        if (selectSharePointItemControl.SharePointTreeItem is SharePointSiteTreeItem)
        {
          var queryContext = _provider.GetService<IQueryContext>();

          if (queryContext != null)
          {
            // .Result blocks the calling task until the query completes.
            var cache = queryContext.FindItems(QueryItemOptions.Create(selectedSite.Reference)).Result;

            // The site counts as found only when the query returns at least one item.
            if (cache.FirstOrDefault() != null)
            {
              // Diferent from MapSharePointItem.cs because if the selected item is different from a site the check will not appear as green because the item it is not valid and can not be mapped to the source
              // so in this case it should stay red
              // and the condition will be automatically applied because if the item is different from a list or site or not does not matter we will validate the item on ValidateAccept and if the item is wrong the item status will be always SharePointItemMappingStatus.Bad
              var itemIsValid = selectSharePointItemControl.ValidateAccept();
              ((SelectSharePointSiteTreeItem)selectedItem).Mapping.Status = itemIsValid ? SharePointItemMappingStatus.Good : SharePointItemMappingStatus.Bad;
              ok = itemIsValid;
            }
            else
            {
              ((SelectSharePointSiteTreeItem)selectedItem).Mapping.Status = SharePointItemMappingStatus.Bad;
            }
          }
          else
          {
            ((SelectSharePointSiteTreeItem)selectedItem).Mapping.Status = SharePointItemMappingStatus.Bad;
          }
        }
      }

      _validatingSelection = false;
      return ok;
    }

    public bool ValidateCancel()
    {
      return !_isFinishing;
    }

    public bool ValidateClose()
    {
      return !_isFinishing;
    }

    /// <summary>
    /// This requires SetProvider to have set a non-null provider. Otherwise it throws a
    /// NullReferenceException.
    /// </summary>
    object IServiceProvider.GetService(Type serviceType)
    {
      return _provider.GetService(serviceType);
    }

    #endregion

    #region Methods

    /// <summary>
    /// When the target site name changes, every list mapping under siteItem is reset. The names are
    /// compared with case-sensitive !=, and null on both sides counts as no change. Every child
    /// must be a SharePointListTreeItem.
    /// </summary>
    private void ClearListMappings(SharePointSiteTreeItem siteItem, SharePointSiteInfo targetSite)
    {
      if (siteItem.Mapping.Target?.Name != targetSite?.Name)
      {
        foreach (var item in siteItem.Items)
        {
          var listTreeItem = (SharePointListTreeItem)item;
          listTreeItem.Mapping.SetTarget(null, null, null, null);
        }
      }
    }

    /// <summary>
    /// Maps sibling sites of the source site by replacing the source-name prefix with the target
    /// name. For example, source "A" mapped to "B" maps sibling "A/x" to "B/x" when "B/x" exists.
    /// The prefix test is a plain case-insensitive StartsWith, so "A" also matches "AB". With no
    /// match, the sibling's target becomes null and its list mappings are cleared if it had a named
    /// target.
    /// </summary>
    private void AutoMapSubSites(bool autoMapChildItems, IQueryContext compareContext)
    {
      var siteItem = (SharePointSiteTreeItem)selectSharePointItemControl.SharePointTreeItem;
      var targetSites = GetSites();
      // Only siblings under the same server node are considered, and the source site itself is
      // skipped.
      foreach (var item in ((SharePointServerTreeItem)siteItem.Parent).Items.OfType<SharePointSiteTreeItem>().Where(s => !string.Equals(s.Mapping.Source.Name, siteItem.Mapping.Source.Name, StringComparison.OrdinalIgnoreCase) && s.Mapping.Source.Name.StartsWith(siteItem.Mapping.Source.Name, StringComparison.OrdinalIgnoreCase)))
      {
        // Reduce partial site name
        var newName = string.Format("{0}{1}", siteItem.Mapping.Target.Name, item.Mapping.Source.Name.Remove(0, siteItem.Mapping.Source.Name.Length));

        // Search on full target's sites
        var siteInfo = targetSites.FirstOrDefault(s => string.Equals(s.Name, newName, StringComparison.OrdinalIgnoreCase));

        // Add the target
        var siteTarget = siteInfo != null ? new SharePointSiteInfo(siteInfo, siteItem.Mapping.Target.Server) : null;

        // Hierarchy of SharePointTreeItem and its children in mapping level
        item.AutoMapChildItems = autoMapChildItems;
        ClearListMappings(item, siteTarget);
        item.Mapping.SetTarget(siteTarget, compareContext);
      }
    }

    /// <summary>
    /// The target sites are requested using the parent server mapping's target name and root web
    /// URL.
    /// </summary>
    private IEnumerable<TypeRef> GetSites()
    {
      var serverName = ((SharePointServerTreeItem)((SharePointSiteTreeItem)selectSharePointItemControl.SharePointTreeItem).Parent).Mapping.Target.Name;
      var rootWeb = ((SharePointServerTreeItem)((SharePointSiteTreeItem)selectSharePointItemControl.SharePointTreeItem).Parent).Mapping.Target.RootWebURL;
      var session = _provider.GetRequiredService<IClientSession>();
      return session.GetSPSitesForMapping(serverName, rootWeb);
    }

    #endregion

    /// <summary>
    /// Refresh expires the cached Site or List types for the source's namespace and the cached
    /// selection, with its Fields for a list. It then empties _validatingItems so every item is
    /// rechecked, and repopulates the tree.
    /// </summary>
    private void llblRecheck_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // Clean the cache
      var session = _provider.GetRequiredService<IClientSession>();

      // clean the source from the host
      var sourceTreeItem = this.selectSharePointItemControl.SharePointTreeItem;
      // The cache is expired only when the source is a site or a list. Otherwise this default
      // TypeRef goes unused.
      var type = new SourceCode.ComponentModel.TypeRef();
      if (sourceTreeItem is SharePointSiteTreeItem)
      {
        type = new SourceCode.ComponentModel.TypeRef("*", sourceTreeItem.InfoItem.Reference.Namespace, new SourceCode.ComponentModel.TypeRef("Site", "urn:SourceCode/SharePoint"));
        session.ExpireItemCache(type);
      }
      if (sourceTreeItem is SharePointListTreeItem)
      {
        type = new SourceCode.ComponentModel.TypeRef("*", sourceTreeItem.InfoItem.Reference.Namespace, new SourceCode.ComponentModel.TypeRef("List", "urn:SourceCode/SharePoint"));
        session.ExpireItemCache(type);
      }

      // clean the target from the host
      var selectedTreeItem = this.selectSharePointItemControl.SelectedSharePointTreeItem;
      if (selectedTreeItem != null && selectedTreeItem is SelectSharePointListTreeItem)
      {
        session.ExpireItemCache(selectedTreeItem.InfoItem.Reference);
        type = new SourceCode.ComponentModel.TypeRef("*", selectedTreeItem.InfoItem.Reference.Namespace, new SourceCode.ComponentModel.TypeRef("Field", "urn:SourceCode/SharePoint"));
        session.ExpireItemCache(type);
      }
      else if (selectedTreeItem != null && selectedTreeItem is SelectSharePointSiteTreeItem)
      {
        session.ExpireItemCache(selectedTreeItem.InfoItem.Reference);
      }

      // cleaning the validating items
      _validatingItems.Clear();

      // repopulate the tree
      this.selectSharePointItemControl.RePopulateTree();
    }
  }
}
