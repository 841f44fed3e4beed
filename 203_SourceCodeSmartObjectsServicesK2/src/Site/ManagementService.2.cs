/*
 * Exposes broker-callable operations for a user's recently used items, for tree categories, nodes
 * and node details filtered by the caller's roles, and for workspace navigation data. Recent items
 * and tree data go through a new SitesRepository built on each call from the broker type's schema
 * and object prefix. Its data readers are turned into arrays inside a using block. Navigation data
 * goes through four repositories held in readonly fields, which either constructor sets once, and
 * the Convert methods of the matching Item types wrap the results. AccessMethod attributes on each
 * method name the broker type and the authorization it requires.
 */
using SourceCode.SmartObjects.Services.K2Management.Data;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.SmartObjects.Services.K2Management.Attributes;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.K2Management.Workflow.Management;
using System.Collections.Generic;
using System.Data;
using System;
using System.Linq;

namespace SourceCode.SmartObjects.Services.K2Management.Site
{
  /// <summary>
  /// Manages repositories and interacts with the broker.
  /// </summary>
  public class ManagementService : K2ManagementServer<SmartObjectClientServer>
  {
    readonly INavigationSchemeDataRepository _navigationSchemeDataRepository;    //Hard-coded Constructor Values.
    readonly INavigationLinkDataRepository _navigationLinkDataRepository;    //Hard-coded Constructor Values.
    readonly INavigationUserDefaultWorkspaceDataRepository _navigationUserDefaultWorkspaceDataRepository;    //Hard-coded Constructor Values.
    readonly INavigationConfigurationDataRepository _navigationConfigurationDataRepository;    //Hard-coded Constructor Values.
    /// <summary>
    /// Fully qualified name of the session owner, read once at construction and used only by the
    /// tree-node query. It ends up null, not empty, when the marshaling layer, the session context
    /// or the owner is missing.
    /// </summary>
    private string _currentUserFQN = string.Empty;

    /// <summary>
    /// Constructor
    /// </summary>
    public ManagementService(BrokerBase brokerBase)
      : base(brokerBase)
    {
      // All four repositories receive the same name string; the internal constructor lets callers
      // supply other implementations instead.
      _navigationSchemeDataRepository = new NavigationSchemeDataRepository("SmartBoxDB");
      _navigationLinkDataRepository = new NavigationLinkDataRepository("SmartBoxDB");
      _navigationUserDefaultWorkspaceDataRepository = new NavigationUserDefaultWorkspaceDataRepository("SmartBoxDB");
      _navigationConfigurationDataRepository = new NavigationConfigurationDataRepository("SmartBoxDB");
      // The null-conditional chain turns a missing ServerMarshaling or session context into null
      // instead of an exception, and that null then replaces the empty-string initializer.
      var brokerContext = this.BrokerBase.ServerMarshaling?.GetSessionManagerContext();
      _currentUserFQN = brokerContext?.CurrentSessionOwner?.FQN;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="brokerBase"></param>
    internal ManagementService(BrokerBase brokerBase, INavigationSchemeDataRepository navigationSchemeDataRepository, INavigationLinkDataRepository navigationLinkDataRepository, INavigationUserDefaultWorkspaceDataRepository navigationUserDefaultWorkspaceDataRepository, INavigationConfigurationDataRepository navigationConfigurationDataRepository)
      : base(brokerBase)
    {
      // Supplied repositories are stored as given, with no null check, so a null one only fails
      // when one of its methods is first called.
      _navigationSchemeDataRepository = navigationSchemeDataRepository;
      _navigationLinkDataRepository = navigationLinkDataRepository;
      _navigationUserDefaultWorkspaceDataRepository = navigationUserDefaultWorkspaceDataRepository;
      _navigationConfigurationDataRepository = navigationConfigurationDataRepository;
      var brokerContext = this.BrokerBase.ServerMarshaling?.GetSessionManagerContext();
      _currentUserFQN = brokerContext?.CurrentSessionOwner?.FQN;
    }

    /// <summary>
    /// CreateRecentlyUsedForUser
    /// </summary>
    /// <param name="Type"></param>
    /// <param name="Value"></param>
    /// <param name="RecentListSize"></param>
    [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
    [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
    public void CreateRecentlyUsedForUser(string Type, string Value, int RecentListSize = 0)
    {
      // A size of zero or less, including the default 0, falls back to keeping five entries per
      // user and type.
      if (RecentListSize <= 0)
        RecentListSize = 5;

      // The repository is scoped by the schema and object prefix of the calling broker's type.
      var sitesRepository = new SitesRepository(this.BrokerBase.BrokerType.GetSchema(), this.BrokerBase.BrokerType.GetObjectPrefix());
      // Filtering on user, type and value finds whether this exact entry is already recorded; the
      // user comes from BrokerBase.UserName, not _currentUserFQN.
      var filter = new RecentItem() { FQN = this.BrokerBase.UserName, Type = Type, Value = Value };

      RecentItem[] recentItems;
      using (var dataReader = sitesRepository.SelectRecentListForUser(filter))
      {
        // ToArray must run inside the using block, because GetEnumerable reads lazily from the
        // reader and cannot run after it is disposed. Ascending order puts null CreatedAt values
        // first, then the oldest dates.
        recentItems = RecentItem.GetEnumerable(dataReader).OrderBy(i => i.CreatedAt).ToArray();
      }

      if (recentItems.Length > 0)
      {
        // When the entry already exists, its oldest matching row goes to the update, so no
        // duplicate row is inserted.
        var recentItem = recentItems[0];
        sitesRepository.UpdateRecentListForUser(recentItem);
      }
      else
      {
        // New entries are stamped with local time, and trimming below sorts on that value.
        var recentItem = new RecentItem() { FQN = this.BrokerBase.UserName, Type = Type, Value = Value, CreatedAt = DateTime.Now };
        sitesRepository.InsertRecentListForUser(recentItem);
      }

      //Clean-up after inserts or update.
      filter = new RecentItem() { FQN = this.BrokerBase.UserName, Type = Type };
      RecentItem[] allRecentItems;
      using (var dataReader = sitesRepository.SelectRecentListForUser(filter))
      {
        // Reads every entry of this type for the user again, without the value filter, so the
        // count includes the row just inserted or updated.
        allRecentItems = RecentItem.GetEnumerable(dataReader).OrderBy(i => i.CreatedAt).ToArray();        
      }
      // Example: with RecentListSize 5 and 7 stored entries, extraItems is 2, and the two oldest
      // by CreatedAt (null first) are deleted; with 5 or fewer entries nothing is removed.
      int extraItems = allRecentItems.Length - RecentListSize;
      if (extraItems > 0)
      {
        foreach (var itemToDelete in allRecentItems.Take(extraItems))
        {
          sitesRepository.DeleteRecentListForUser(itemToDelete);
        }
      }
    }

    /// <summary>
    /// GetRecentItemsForUser
    /// </summary>
    /// <param name="Type"></param>
    /// <param name="RecentListSize"></param>
    [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
    [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
    public RecentItem[] GetRecentItemsForUser(string Type, int RecentListSize = 0)
    {
      // Same fallback to five as CreateRecentlyUsedForUser; here the size is also passed to the
      // query.
      if (RecentListSize <= 0)
        RecentListSize = 5;

      var sitesRepository = new SitesRepository(this.BrokerBase.BrokerType.GetSchema(), this.BrokerBase.BrokerType.GetObjectPrefix());
      var filter = new RecentItem() { FQN = this.BrokerBase.UserName, Type = Type };

      // The rows are sorted newest first after reading, so null CreatedAt values come last; the
      // array is built before the reader is disposed.
      using (var dataReader = sitesRepository.SelectRecentListForUser(filter, RecentListSize))
      {
        return RecentItem.GetEnumerable(dataReader).OrderByDescending(i => i.CreatedAt).ToArray();
      }
    }

    /// <summary>
    /// GetTreeCategories
    /// </summary>
    /// <param name="ID"></param>
    /// <param name="IsSolutionAdministratratorsRole"></param>
    /// <param name="IsAppitEnvironment"></param>
    /// <param name="IsSecurityAdministrator"></param>
    /// <param name="IsSecurityAndWorkflowAdmin"></param>
    [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
    public TreeCategory[] GetTreeCategoriesWithExclude(int ID = 0, bool IsSolutionAdministratratorsRole = false, bool IsAppitEnvironment = false, bool IsSecurityAdministrator = false, bool IsSecurityAndWorkflowAdmin = false)
    {
      // Each flag is the caller's value OR what the broker's permission already grants, so a
      // parameter can only widen access. Example: a WorkflowAdmin caller gets hasSolAdminRole true
      // even when passing false.
      bool isAppitEnv = (IsAppitEnvironment || InstallType == InstallType.Appit);

      bool hasSolAdminRole = (IsSolutionAdministratratorsRole || BrokerBase.ManagementSitePermission == ManagementSitePermission.WorkflowAdmin);
      bool hasSecAdminRole = (IsSecurityAdministrator || BrokerBase.ManagementSitePermission == ManagementSitePermission.SecurityAdmin);
      bool hasSecAndFlowAdminRole = (IsSecurityAndWorkflowAdmin || BrokerBase.ManagementSitePermission == ManagementSitePermission.SecurityWorkflowAdmin);

      // This flag and the STSI check come only from the broker, never from parameters; both
      // SecurityAdmin and ServerAdmin set it.
      bool hasFullSecurityRole = (this.BrokerBase.ManagementSitePermission == ManagementSitePermission.SecurityAdmin || this.BrokerBase.ManagementSitePermission == ManagementSitePermission.ServerAdmin);
      bool hasSTSIOrAccess = this.BrokerBase.CheckUserHasAccessAndSTSIRights();

      var sitesRepository = new SitesRepository(this.BrokerBase.BrokerType.GetSchema(), this.BrokerBase.BrokerType.GetObjectPrefix());
      // The bool flags are passed by position, so their order must match the repository method's
      // signature; swapping two still compiles.
      using (var dataReader = sitesRepository.GetTreeCategoriesWithExclude(ID, hasSolAdminRole,
        isAppitEnv, hasSecAdminRole, hasSecAndFlowAdminRole, hasSTSIOrAccess, hasFullSecurityRole))
      {
        return TreeCategory.GetEnumerable(dataReader).ToArray();
      }
    }

    /// <summary>
    /// GetTreeNodes
    /// </summary>
    /// <param name="ParentNodeID"></param>
    /// <param name="CategoryID"></param>
    /// <param name="ID"></param>
    /// <param name="IsSolutionAdministratratorsRole"></param>
    /// <param name="IsAppitEnvironment"></param>
    /// <param name="IsSecurityAdministrator"></param>
    /// <param name="IsSecurityAndWorkflowAdmin"></param>
    [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
    public TreeNode[] GetTreeNodesWithExclude(int ParentNodeID = 0, int CategoryID = 0, int ID = 0, bool IsSolutionAdministratratorsRole = false, bool IsAppitEnvironment = false, bool IsSecurityAdministrator = false, bool IsSecurityAndWorkflowAdmin = false)
    {
      // Derives the role flags exactly as GetTreeCategoriesWithExclude does.
      bool isAppitEnv = (IsAppitEnvironment || InstallType == InstallType.Appit);

      bool hasSolAdminRole = (IsSolutionAdministratratorsRole || BrokerBase.ManagementSitePermission == ManagementSitePermission.WorkflowAdmin);
      bool hasSecAdminRole = (IsSecurityAdministrator || BrokerBase.ManagementSitePermission == ManagementSitePermission.SecurityAdmin);
      bool hasSecAndFlowAdminRole = (IsSecurityAndWorkflowAdmin || BrokerBase.ManagementSitePermission == ManagementSitePermission.SecurityWorkflowAdmin);

      bool hasFullSecurityRole = (this.BrokerBase.ManagementSitePermission == ManagementSitePermission.SecurityAdmin || this.BrokerBase.ManagementSitePermission == ManagementSitePermission.ServerAdmin);
      bool hasSTSIOrAccess = this.BrokerBase.CheckUserHasAccessAndSTSIRights();

      var sitesRepository = new SitesRepository(this.BrokerBase.BrokerType.GetSchema(), this.BrokerBase.BrokerType.GetObjectPrefix());
      // Unlike the category query, this query also receives _currentUserFQN from construction,
      // which may be null.
      using (var dataReader = sitesRepository.GetTreeNodesWithExclude(ParentNodeID, CategoryID, ID, hasSolAdminRole,
        isAppitEnv, hasSecAdminRole, hasSecAndFlowAdminRole, _currentUserFQN, hasSTSIOrAccess, hasFullSecurityRole))
      {
        return TreeNode.GetEnumerable(dataReader).ToArray();
      }
    }

    /// <summary>
    /// Gets the details of a selected TreeNode
    /// </summary>
    /// <param name="TreeNodeID"></param>
    /// <param name="CategoryID"></param>
    /// <param name="IsSolutionAdministratratorsRole"></param>
    /// <param name="IsAppitEnvironment"></param>
    /// <param name="IsSecurityAdministrator"></param>
    /// <param name="IsSecurityAndWorkflowAdmin"></param>
    /// <returns></returns>
    [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
    public TreeNodeDetail[] GetTreeNodeLandingInfosWithExclude(int TreeNodeID = 0, int CategoryID = 0, bool IsSolutionAdministratratorsRole = false, bool IsAppitEnvironment = false, bool IsSecurityAdministrator = false, bool IsSecurityAndWorkflowAdmin = false)
    {
      // Only the parameter-or-permission flags are derived here; the full-security and STSI flags
      // of the other tree queries are not computed or passed.
      bool isAppitEnv = (IsAppitEnvironment || InstallType == InstallType.Appit);

      bool hasSolAdminRole = (IsSolutionAdministratratorsRole || BrokerBase.ManagementSitePermission == ManagementSitePermission.WorkflowAdmin);
      bool hasSecAdminRole = (IsSecurityAdministrator || BrokerBase.ManagementSitePermission == ManagementSitePermission.SecurityAdmin);
      bool hasSecAndFlowAdminRole = (IsSecurityAndWorkflowAdmin || BrokerBase.ManagementSitePermission == ManagementSitePermission.SecurityWorkflowAdmin);

      var sitesRepository = new SitesRepository(this.BrokerBase.BrokerType.GetSchema(), this.BrokerBase.BrokerType.GetObjectPrefix());
      using (var dataReader = sitesRepository.GetTreeNodeLandingInfosWithExclude(TreeNodeID, CategoryID, hasSolAdminRole,
        isAppitEnv, hasSecAdminRole, hasSecAndFlowAdminRole))
      {
        return TreeNodeDetail.GetEnumerable(dataReader).ToArray();
      }
    }

    #region Workspace Navigation

    /// <summary>
    /// SetUserDefaultWorkspaceID
    /// </summary>
    /// <param name="WorkspaceID"></param>
    [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
    public void SetUserDefaultWorkspaceID(Guid WorkspaceID)
    {
      // Guid.Empty works as a request to clear: the user's stored default is deleted and nothing
      // is saved.
      if (WorkspaceID.Equals(Guid.Empty))
      {
        _navigationUserDefaultWorkspaceDataRepository.DeleteUserDefaultWorkspace(BrokerBase.UserName);
        return;
      }

      _navigationUserDefaultWorkspaceDataRepository.SetUserDefaultWorkspaceID(BrokerBase.UserName, WorkspaceID);      
    }

    /// <summary>
    /// GetUserDefaultWorkspaceID
    /// </summary>
    [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
    public NavigationUserDefaultWorkspaceDataItem GetUserDefaultWorkspaceID()
    {
      // Returns null when the repository returns no record, since Convert passes null through.
      return NavigationUserDefaultWorkspaceDataItem.Convert(_navigationUserDefaultWorkspaceDataRepository.GetUserDefaultWorkspaceID(BrokerBase.UserName));      
    }

    /// <summary>
    /// GetNavigationSchemeData
    /// </summary>
    /// <param name="NavigationSchemeDataID"></param>
    [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
    public NavigationSchemeDataItem GetNavigationSchemeData(Guid NavigationSchemeDataID)
    {
      // A missing scheme comes back as null, not as an empty item.
      return NavigationSchemeDataItem.Convert(_navigationSchemeDataRepository.Load(NavigationSchemeDataID));
    }

    /// <summary>
    /// GetNavigationSchemeDataList
    /// </summary>
    /// <param name="Filter"></param>
    [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
    public NavigationSchemeDataItem[] GetNavigationSchemeDataList(NavigationSchemeDataItem Filter)
    {
      // A null list from the repository gives null rather than an empty array.
      return NavigationSchemeDataItem.Convert(_navigationSchemeDataRepository.List(Filter));
    }

    /// <summary>
    /// GetNavigationLinkData
    /// </summary>
    /// <param name="NavigationLinkDataID"></param>
    [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
    public NavigationLinkDataItem GetNavigationLinkData(Guid NavigationLinkDataID)
    {
      return NavigationLinkDataItem.Convert(_navigationLinkDataRepository.Load(NavigationLinkDataID));
    }

    /// <summary>
    /// GetNavigationLinkDataList
    /// </summary>
    /// <param name="Filter"></param>
    [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
    public NavigationLinkDataItem[] GetNavigationLinkDataList(NavigationLinkDataItem Filter)
    {
      return NavigationLinkDataItem.Convert(_navigationLinkDataRepository.List(Filter));
    }

    /// <summary>
    /// GetSystemDefaultWorkspaceID
    /// </summary>
    [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
    public Guid? GetSystemDefaultWorkspaceID()
    {
      // Only IsDefault is set on the filter; if several schemes are marked default, whichever the
      // repository lists first wins.
      var filter = new NavigationSchemeData { IsDefault = true };
      var defaultWorkspaceIDList = _navigationSchemeDataRepository.List(filter);
      if (defaultWorkspaceIDList != null && defaultWorkspaceIDList.Count > 0)
        return defaultWorkspaceIDList[0].ID;

      // Null means no scheme is marked default or the repository returned no list.
      return null;
    }

    /// <summary>
    /// GetNavigationConfigurationData
    /// </summary>
    /// <param name="NavigationConfigurationDataID"></param>
    [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
    public NavigationConfigurationDataItem GetNavigationConfigurationData(Guid NavigationConfigurationDataID)
    {
      return NavigationConfigurationDataItem.Convert(_navigationConfigurationDataRepository.Load(NavigationConfigurationDataID));
    }

    /// <summary>
    /// GetNavigationConfigurationDataList
    /// </summary>
    /// <param name="Filter"></param>
    [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
    public NavigationConfigurationDataItem[] GetNavigationConfigurationDataList(NavigationConfigurationDataItem Filter)
    {
      return NavigationConfigurationDataItem.Convert(_navigationConfigurationDataRepository.List(Filter));
    }

    #endregion
  }
}
