/*
 * Serves a management site's broker calls: a per-user most-recently-used list, sitemap categories,
 * nodes and landing details filtered by the caller's permission, and lookups of navigation
 * schemes, links, configuration and default workspace. Each public method carries AccessMethod
 * attributes that name the broker types and authorization levels allowed to call it. Recent-list
 * and sitemap calls read IDataReader rows through a SitesRepository built from the broker type's
 * schema and object prefix, and turn them into RecentItem, TreeCategory, TreeNode or
 * TreeNodeDetail arrays. Navigation calls go through four repository interfaces set in the
 * constructors, and their results are wrapped by the *Item Convert helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Forms.Management;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.K2Management.Attributes;
using SourceCode.SmartObjects.Services.K2Management.Data;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.SmartObjects.Services.K2Management.Workflow.Management;

namespace SourceCode.SmartObjects.Services.K2Management.Site
{
    public class ManagementService : K2ManagementServer<SmartObjectClientServer>
    {
        /// <summary>
        /// Navigation repositories are either built by the constructor or passed into the internal
        /// constructor; every navigation method reads only through these fields.
        /// </summary>
        private readonly INavigationSchemeDataRepository _navigationSchemeDataRepository;
        private readonly INavigationLinkDataRepository _navigationLinkDataRepository;
        private readonly INavigationUserDefaultWorkspaceDataRepository _navigationUserDefaultWorkspaceDataRepository;
        private readonly INavigationConfigurationDataRepository _navigationConfigurationDataRepository;
        private readonly SitesRepository _sitesRepository;
        /// <summary>
        /// Maps sitemap category names to the feature names checked by IsFeatureEnabled; a name
        /// missing from this map counts as enabled.
        /// </summary>
        private static readonly Dictionary<string, string> _featureMapping = new Dictionary<string, string>() { { "CustomControls", "CustomControls" } };

        /// <summary>
        /// Builds all four navigation repositories from the same name string, and builds a
        /// SitesRepository from the broker type's schema and object prefix.
        /// </summary>
        public ManagementService(BrokerBase brokerBase)
            : base(brokerBase)
        {
            _navigationSchemeDataRepository = new NavigationSchemeDataRepository("SmartBoxDB");
            _navigationLinkDataRepository = new NavigationLinkDataRepository("SmartBoxDB");
            _navigationUserDefaultWorkspaceDataRepository = new NavigationUserDefaultWorkspaceDataRepository("SmartBoxDB");
            _navigationConfigurationDataRepository = new NavigationConfigurationDataRepository("SmartBoxDB");
            // The null-conditional chain stores null when there is no server marshaling, session
            // context or session owner; this assignment replaces the field initializer's empty
            // string, because initializers run before the constructor body.
            _currentUserFQN = BrokerBase.ServerMarshaling?.GetSessionManagerContext()?.CurrentSessionOwner?.FQN;

            _sitesRepository = new SitesRepository(BrokerBase.BrokerType.GetSchema(), BrokerBase.BrokerType.GetObjectPrefix());
        }

        /// <summary>
        /// Takes the four navigation repositories from the caller but still builds its own
        /// SitesRepository.
        /// </summary>
        internal ManagementService(
            BrokerBase brokerBase,
            INavigationSchemeDataRepository navigationSchemeDataRepository,
            INavigationLinkDataRepository navigationLinkDataRepository,
            INavigationUserDefaultWorkspaceDataRepository navigationUserDefaultWorkspaceDataRepository,
            INavigationConfigurationDataRepository navigationConfigurationDataRepository)
            : base(brokerBase)
        {
            _navigationSchemeDataRepository = navigationSchemeDataRepository;
            _navigationLinkDataRepository = navigationLinkDataRepository;
            _navigationUserDefaultWorkspaceDataRepository = navigationUserDefaultWorkspaceDataRepository;
            _navigationConfigurationDataRepository = navigationConfigurationDataRepository;
            _currentUserFQN = BrokerBase.ServerMarshaling?.GetSessionManagerContext()?.CurrentSessionOwner?.FQN;

            _sitesRepository = new SitesRepository(BrokerBase.BrokerType.GetSchema(), BrokerBase.BrokerType.GetObjectPrefix());
        }

        /// <summary>
        /// Takes the SitesRepository from the caller and builds the navigation repositories the
        /// same way as the public constructor.
        /// </summary>
        internal ManagementService(BrokerBase brokerBase, SitesRepository sitesRepository)
           : base(brokerBase)
        {
            _navigationSchemeDataRepository = new NavigationSchemeDataRepository("SmartBoxDB");
            _navigationLinkDataRepository = new NavigationLinkDataRepository("SmartBoxDB");
            _navigationUserDefaultWorkspaceDataRepository = new NavigationUserDefaultWorkspaceDataRepository("SmartBoxDB");
            _navigationConfigurationDataRepository = new NavigationConfigurationDataRepository("SmartBoxDB");
            _currentUserFQN = BrokerBase.ServerMarshaling?.GetSessionManagerContext()?.CurrentSessionOwner?.FQN;

            _sitesRepository = sitesRepository;
        }

        /// <summary>
        /// Fully qualified name of the session owner at construction; only GetTreeNodesWithExclude
        /// passes it on.
        /// </summary>
        private string _currentUserFQN = string.Empty;

        #region RecentList

        /// <summary>
        /// Records that the current user used Value under Type, then trims that user's list for
        /// Type down to RecentListSize entries by deleting the oldest ones.
        /// </summary>
        [AccessMethod(BrokerType.Workspace)]
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public void CreateRecentlyUsedForUser(string Type, string Value, int RecentListSize = 0)
        {
            // A size of zero or below falls back to 5.
            if (RecentListSize <= 0)
            {
                RecentListSize = 5;
            }

            // A new repository is built for this call instead of using _sitesRepository.
            SitesRepository shareDB = new SitesRepository(BrokerBase.BrokerType.GetSchema(), BrokerBase.BrokerType.GetObjectPrefix());
            RecentItem singleRecentItem = new RecentItem()
            {
                FQN = BrokerBase.UserName,
                Type = Type,
                Value = Value
            };

            RecentItem[] recentLogForUser;
            // This first lookup is given user, Type and Value, so a returned row means the item is
            // already on the list.
            using (IDataReader dataReader = shareDB.SelectRecentListForUser(singleRecentItem))
            {
                recentLogForUser = RecentItem.GetEnumerable(dataReader).OrderBy(i => i.CreatedAt).ToArray();
            }

            // With several matching rows, only the earliest by CreatedAt is passed to the update;
            // the insert stamps local DateTime.Now.
            if (recentLogForUser.Length > 0)
            {
                //Update the CreatedAt field
                RecentItem existingItem = recentLogForUser[0];
                shareDB.UpdateRecentListForUser(existingItem);
            }
            else
            {
                //Insert new record
                RecentItem newItem = new RecentItem()
                {
                    FQN = BrokerBase.UserName,
                    Type = Type,
                    Value = Value,
                    CreatedAt = DateTime.Now,
                };
                shareDB.InsertRecentListForUser(newItem);
            }

            // The second lookup leaves Value out, so it reads back the user's whole list for Type
            // after the change.
            RecentItem getRecentItemAfterUpdateOrInsert = new RecentItem()
            {
                FQN = BrokerBase.UserName,
                Type = Type
            };

            RecentItem[] recentLogForUserAfterUpdateOrInsert;
            using (IDataReader dataReader = shareDB.SelectRecentListForUser(getRecentItemAfterUpdateOrInsert))
            {
                // OrderBy on DateTime? puts null CreatedAt values first, so such rows count as the
                // oldest and are deleted first.
                recentLogForUserAfterUpdateOrInsert = RecentItem.GetEnumerable(dataReader).OrderBy(i => i.CreatedAt).ToArray();
            }
            // Example: 7 entries with a size of 5 give 2, so the two oldest are deleted; 5 or
            // fewer entries give zero or less, and nothing is removed.
            int numberToRemove = recentLogForUserAfterUpdateOrInsert.Length - RecentListSize;
            if (numberToRemove > 0)
            {
                RecentItem[] itemsToRemove = recentLogForUserAfterUpdateOrInsert.Take(numberToRemove).ToArray();
                foreach (RecentItem item in itemsToRemove)
                {
                    shareDB.DeleteRecentListForUser(item);
                }
            }
        }

        /// <summary>
        /// Returns the current user's entries for Type, newest first; the size (5 when zero or
        /// below) goes to the repository query, and the sort here only orders what that query
        /// returns.
        /// </summary>
        [AccessMethod(BrokerType.Workspace)]
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public RecentItem[] GetRecentItemsForUser(string Type, int RecentListSize = 0)
        {
            if (RecentListSize <= 0)
            {
                RecentListSize = 5;
            }

            SitesRepository shareDB = new SitesRepository(BrokerBase.BrokerType.GetSchema(), BrokerBase.BrokerType.GetObjectPrefix());
            RecentItem getRecentItem = new RecentItem()
            {
                FQN = BrokerBase.UserName,
                Type = Type
            };

            using (IDataReader dataReader = shareDB.SelectRecentListForUser(getRecentItem, RecentListSize))
            {
                // ToArray reads every row before the using block disposes the reader, which the
                // lazy GetEnumerable needs.
                return RecentItem.GetEnumerable(dataReader).OrderByDescending(i => i.CreatedAt).ToArray();
            }
        }
        #endregion RecentList

        #region sitemap

        /// <summary>
        /// A name found in _featureMapping is checked through ManagementFeatures on a FormsManager
        /// opened with the session connection string; any other name returns true. Being virtual,
        /// it can be overridden.
        /// </summary>
        protected virtual bool IsFeatureEnabled(string treeItemName)
        {
            if (_featureMapping.ContainsKey(treeItemName))
            {
                string feature = _featureMapping[treeItemName];

                using (FormsManager formManager = new FormsManager())
                {
                    // The connection is created and opened before EnsureFeatures runs, and
                    // EnsureFeatures runs before FeatureEnabled is read.
                    formManager.CreateConnection();
                    formManager.Open(BrokerBase.SessionConnectionString);
                    ManagementFeatures.EnsureFeatures(formManager);

                    return ManagementFeatures.FeatureEnabled(feature);
                }
            }

            return true;
        }

        /// <summary>
        /// The role flags are computed from BrokerBase.ManagementSitePermission and not from the
        /// matching role parameters, which are not read; IsAppitEnvironment is ORed with the
        /// install type.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public TreeCategory[] GetTreeCategoriesWithExclude(
            int ID = 0,
            bool IsSolutionAdministratratorsRole = false,
            bool IsAppitEnvironment = false,
            bool IsSecurityAdministrator = false,
            bool IsSecurityAndWorkflowAdmin = false,
            string Culture = null)
        {
            bool appitInstall = IsAppitEnvironment || InstallType == Attributes.InstallType.Appit;
            bool isSolutionAdministratratorsRole = BrokerBase.ManagementSitePermission == ManagementSitePermission.WorkflowAdmin;
            bool isSecurityAdministrator = BrokerBase.ManagementSitePermission == ManagementSitePermission.SecurityAdmin;
            bool isSecurityAndWorkflowAdmin = BrokerBase.ManagementSitePermission == ManagementSitePermission.SecurityWorkflowAdmin;
            // True for SecurityAdmin or ServerAdmin, so a SecurityAdmin sets both this flag and
            // isSecurityAdministrator.
            bool IsBackEndAdmin = BrokerBase.ManagementSitePermission == ManagementSitePermission.SecurityAdmin || BrokerBase.ManagementSitePermission == ManagementSitePermission.ServerAdmin;
            bool UserHasAccessAndSTSIRights = BrokerBase.CheckUserHasAccessAndSTSIRights();

            using (IDataReader dataReader = _sitesRepository.GetTreeCategoriesWithExclude(ID, isSolutionAdministratratorsRole, appitInstall, isSecurityAdministrator, isSecurityAndWorkflowAdmin, UserHasAccessAndSTSIRights, IsBackEndAdmin, Culture))
            {
                TreeCategory[] tree = TreeCategory.GetEnumerable(dataReader).ToArray();
                // Only the first category's name is checked: if its feature is off, the whole call
                // returns null instead of an array, while an empty result is returned unchanged.
                if (tree.Length > 0)
                {
                    if (!IsFeatureEnabled(tree[0]?.Name))
                    {
                        return null;
                    }
                }
                return tree;
            }
        }

        /// <summary>
        /// Builds the same permission flags as GetTreeCategoriesWithExclude and also passes the
        /// caller's FQN captured at construction.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public TreeNode[] GetTreeNodesWithExclude(
            int ParentNodeID = 0,
            int CategoryID = 0,
            int ID = 0,
            bool IsSolutionAdministratratorsRole = false,
            bool IsAppitEnvironment = false,
            bool IsSecurityAdministrator = false,
            bool IsSecurityAndWorkflowAdmin = false,
            string Culture = null)
        {
            bool appitInstall = IsAppitEnvironment || InstallType == Attributes.InstallType.Appit;
            bool isSolutionAdministratratorsRole = BrokerBase.ManagementSitePermission == ManagementSitePermission.WorkflowAdmin;
            bool isSecurityAdministrator = BrokerBase.ManagementSitePermission == ManagementSitePermission.SecurityAdmin;
            bool isSecurityAndWorkflowAdmin = BrokerBase.ManagementSitePermission == ManagementSitePermission.SecurityWorkflowAdmin;
            bool IsBackEndAdmin = BrokerBase.ManagementSitePermission == ManagementSitePermission.SecurityAdmin || BrokerBase.ManagementSitePermission == ManagementSitePermission.ServerAdmin;
            bool UserHasAccessAndSTSIRights = BrokerBase.CheckUserHasAccessAndSTSIRights();

            SitesRepository shareDB = new SitesRepository(BrokerBase.BrokerType.GetSchema(), BrokerBase.BrokerType.GetObjectPrefix());
            using (IDataReader dataReader = shareDB.GetTreeNodesWithExclude(ParentNodeID, CategoryID, ID, isSolutionAdministratratorsRole, appitInstall, isSecurityAdministrator, isSecurityAndWorkflowAdmin, _currentUserFQN, UserHasAccessAndSTSIRights, IsBackEndAdmin, Culture))
            {
                return TreeNode.GetEnumerable(dataReader).ToArray();
            }
        }

        /// <summary>
        /// Requires WorkflowAdmin authorization; unlike the other two sitemap calls, it passes no
        /// STS-rights, back-end-admin or user value to the query.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.WorkflowAdmin)]
        public TreeNodeDetail[] GetTreeNodeLandingInfosWithExclude(
            int TreeNodeID = 0,
            int CategoryID = 0,
            bool IsSolutionAdministratratorsRole = false,
            bool IsAppitEnvironment = false,
            bool IsSecurityAdministrator = false,
            bool IsSecurityAndWorkflowAdmin = false,
            string Culture = null)
        {
            bool appitInstall = IsAppitEnvironment || InstallType == Attributes.InstallType.Appit;
            bool isSolutionAdministratratorsRole = BrokerBase.ManagementSitePermission == ManagementSitePermission.WorkflowAdmin;

            bool isSecurityAdministrator = BrokerBase.ManagementSitePermission == ManagementSitePermission.SecurityAdmin;
            bool isSecurityAndWorkflowAdmin = BrokerBase.ManagementSitePermission == ManagementSitePermission.SecurityWorkflowAdmin;

            SitesRepository shareDB = new SitesRepository(BrokerBase.BrokerType.GetSchema(), BrokerBase.BrokerType.GetObjectPrefix());
            using (IDataReader dataReader = shareDB.GetTreeNodeLandingInfosWithExclude(TreeNodeID, CategoryID, isSolutionAdministratratorsRole, appitInstall, isSecurityAdministrator, isSecurityAndWorkflowAdmin, Culture))
            {
                return TreeNodeDetail.GetEnumerable(dataReader).ToArray();
            }
        }
        #endregion sitemap

        #region Navigation

        /// <summary>
        /// Guid.Empty deletes the current user's default workspace; any other value is stored as
        /// that default.
        /// </summary>
        [AccessMethod(BrokerType.Workspace)]
        public void SetUserDefaultWorkspaceID(Guid WorkspaceID)
        {
            if (WorkspaceID.Equals(System.Guid.Empty))
            {
                _navigationUserDefaultWorkspaceDataRepository.DeleteUserDefaultWorkspace(BrokerBase.UserName);
            }
            else
            {
                _navigationUserDefaultWorkspaceDataRepository.SetUserDefaultWorkspaceID(BrokerBase.UserName, WorkspaceID);
            }
        }

        [AccessMethod(BrokerType.Workspace)]
        public NavigationUserDefaultWorkspaceDataItem GetUserDefaultWorkspaceID()
        {
            // Convert returns null when the repository returns null.
            return NavigationUserDefaultWorkspaceDataItem.Convert(_navigationUserDefaultWorkspaceDataRepository.GetUserDefaultWorkspaceID(BrokerBase.UserName));
        }

        [AccessMethod(BrokerType.Workspace)]
        public NavigationSchemeDataItem GetNavigationSchemeData(Guid NavigationSchemeDataID)
        {
            return NavigationSchemeDataItem.Convert(_navigationSchemeDataRepository.Load(NavigationSchemeDataID));
        }

        [AccessMethod(BrokerType.Workspace)]
        public NavigationSchemeDataItem[] GetNavigationSchemeDataList(NavigationSchemeDataItem Filter)
        {
            // The filter is an Item, which derives from the entity type, so it goes straight to
            // the repository.
            return NavigationSchemeDataItem.Convert(_navigationSchemeDataRepository.List(Filter));
        }

        [AccessMethod(BrokerType.Workspace)]
        public NavigationLinkDataItem GetNavigationLinkData(Guid NavigationLinkDataID)
        {
            return NavigationLinkDataItem.Convert(_navigationLinkDataRepository.Load(NavigationLinkDataID));
        }

        [AccessMethod(BrokerType.Workspace)]
        public NavigationLinkDataItem[] GetNavigationLinkDataList(NavigationLinkDataItem Filter)
        {
            return NavigationLinkDataItem.Convert(_navigationLinkDataRepository.List(Filter));
        }

        /// <summary>
        /// Lists the schemes flagged IsDefault and returns the ID of the first in the repository's
        /// order; a null or empty list gives an empty Guid?.
        /// </summary>
        [AccessMethod(BrokerType.Workspace)]
        public Guid? GetSystemDefaultWorkspaceID()
        {
            NavigationSchemeData filter = new NavigationSchemeData
            {
                IsDefault = true
            };

            var navigationSchemeDataList = _navigationSchemeDataRepository.List(filter);
            if (navigationSchemeDataList != null && navigationSchemeDataList.Count > 0)
            {
                return navigationSchemeDataList[0].ID;
            }

            return new Guid?();
        }

        [AccessMethod(BrokerType.Workspace)]
        public NavigationConfigurationDataItem GetNavigationConfigurationData(Guid NavigationConfigurationDataID)
        {
            return NavigationConfigurationDataItem.Convert(_navigationConfigurationDataRepository.Load(NavigationConfigurationDataID));
        }

        [AccessMethod(BrokerType.Workspace)]
        public NavigationConfigurationDataItem[] GetNavigationConfigurationDataList(NavigationConfigurationDataItem Filter)
        {
            return NavigationConfigurationDataItem.Convert(_navigationConfigurationDataRepository.List(Filter));
        }
        #endregion Navigation
    }

    /// <summary>
    /// One row of the recent list; Create reads the Created_At column into CreatedAt.
    /// </summary>
    public class RecentItem
    {
        public DateTime? CreatedAt { get; set; }
        public string FQN { get; set; }
        public long? ID { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
        internal static RecentItem Create(IDataReader dataReader)
        {
            return new RecentItem
            {
                ID = dataReader.GetValueOrDefault<long?>("ID"),
                FQN = dataReader.GetValueOrDefault<string>("FQN"),
                Type = dataReader.GetValueOrDefault<string>("Type"),
                Value = dataReader.GetValueOrDefault<string>("Value"),
                CreatedAt = dataReader.GetValueOrDefault<DateTime?>("Created_At"),
            };
        }
        /// <summary>
        /// Lazy: each step calls reader.Read, so callers must enumerate it fully before the reader
        /// is disposed.
        /// </summary>
        internal static IEnumerable<RecentItem> GetEnumerable(IDataReader reader)
        {
            while (reader.Read())
            {
                yield return Create(reader);
            }
        }
    }

    /// <summary>
    /// One sitemap node row read by GetTreeNodesWithExclude; Create maps the ParentNodeId column to
    /// ParentNodeID.
    /// </summary>
    public class TreeNode
    {
        public long? CategoryID { get; set; }
        public string DisplayName { get; set; }
        public bool HasChildren { get; set; }
        public long? IconID { get; set; }
        public long? ID { get; set; }
        public string Name { get; set; }
        public long? ParentNodeID { get; set; }
        public string Culture { get; set; }

        internal static TreeNode Create(IDataReader reader)
        {
            return new TreeNode
            {
                ID = reader.GetValueOrDefault<long?>("ID"),
                Name = reader.GetValueOrDefault<string>("Name"),
                DisplayName = reader.GetValueOrDefault<string>("DisplayName"),
                CategoryID = reader.GetValueOrDefault<long?>("CategoryID"),
                ParentNodeID = reader.GetValueOrDefault<long?>("ParentNodeId"),
                HasChildren = reader.GetValueOrDefault<bool>("HasChildren"),
                IconID = reader.GetValueOrDefault<long?>("IconID"),
                Culture = reader.GetValueOrDefault<string>("Culture"),
            };
        }
        /// <summary>
        /// Lazy like RecentItem.GetEnumerable: rows are read only while enumerating.
        /// </summary>
        internal static IEnumerable<TreeNode> GetEnumerable(IDataReader reader)
        {
            while (reader.Read())
            {
                yield return Create(reader);
            }
        }
    }
}
