/*
 * Holds the configuration objects for the navigation control: menu entries, data source settings
 * for sub-items, and the user context the menus are checked against. BaseMenuConfig carries the
 * permission lists shared by menu entries. Its UserHasPermission takes a UserGroupsRoles and
 * applies exclusions first, then inclusions. MenuItem adds how an entry is displayed and what a
 * click does. NavigationConfiguration gathers the user details, data sources and menu groups in
 * one object.
 */
using SourceCode.Forms.Controls.Web.ControlPack;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Forms.Controls.Web.ControlPack.Configuration.Navigation
{
    public class BaseMenuConfig : IMenuPermissions
    {
        public BaseMenuConfig()
        {
            IncludeUsers = new List<string>();
            IncludeRoles = new List<string>();
            IncludeGroups = new List<string>();
            ExcludeGroups = new List<string>();
            ExcludeRoles = new List<string>();
            ExcludeUsers = new List<string>();
        }

        public string ID { get; set; }
        public string CustomCSSClass { get; set; }
        public List<string> IncludeGroups { get; set; }
        public List<string> IncludeRoles { get; set; }
        public List<string> IncludeUsers { get; set; }
        public List<string> ExcludeGroups { get; set; }
        public List<string> ExcludeRoles { get; set; }
        public List<string> ExcludeUsers { get; set; }

        /// <summary>
        /// Checks the user in two passes against this entry's lists. Exclusions win over
        /// inclusions: with roles {"A","B"}, IncludeRoles {"A"} and ExcludeRoles {"B"}, the result
        /// is false. Roles and groups feed one combined match list, so a hit on either counts.
        /// List.Contains compares strings exactly and is case-sensitive.
        /// </summary>
        public bool UserHasPermission(UserGroupsRoles userConfig)
        {
            // A missing user context is treated as no access, not as an anonymous user.
            if (userConfig == null)
                return false;
            // exclude
            List<string> excludedbyRoles = userConfig.Roles.Where(r => ExcludeRoles.Contains(r)).ToList();
            // Group matches go into the same list as role matches, so a single non-empty list
            // marks the user as excluded.
            excludedbyRoles.AddRange(userConfig.Groups.Where(g => ExcludeGroups.Contains(g)));
            // A direct match on the user's FQN excludes the user even when no role or group
            // matches.
            if (excludedbyRoles.Count > 0 || ExcludeUsers.Contains(userConfig.UserFQN))
                return false;
            // include
            List<string> includedbyRoles = userConfig.Roles.Where(r => IncludeRoles.Contains(r)).ToList();
            // Matching here mirrors the exclude pass, with the Include lists in place of the
            // Exclude lists.
            includedbyRoles.AddRange(userConfig.Groups.Where(g => IncludeGroups.Contains(g)));
            // Example: IncludeRoles {"A"} and user roles {"B"} denies access. With all include
            // lists empty, the same user is allowed.
            if (includedbyRoles.Count == 0 && !IncludeUsers.Contains(userConfig.UserFQN))
            {
                // avoid condition where we only has intent to exclude
                if (IncludeGroups.Count > 0 || IncludeRoles.Count > 0 || IncludeUsers.Count > 0)
                {
                    //we need to exclude this user
                    return false;
                }
            }
            // all is good
            return true;
        }
    }

    public class MenuItem : BaseMenuConfig
    {
        /// <summary>
        /// A new entry is clickable, raises an event when clicked, is shown and is enabled until
        /// these values are changed.
        /// </summary>
        public MenuItem()
        {
            Type = MenuItemType.Clickable;
            ClickMode = MenuClickMode.Event;
            Visibility = Visibility.Show;
            IsEnabled = true;
        }
        public MenuItemType Type { get; set; }
        public string Display { get; set; }
        public string FireEventNameOnClick { get; set; }
        public string NavigateUrl { get; set; }
        public MenuClickMode ClickMode { get; set; }
        public Visibility Visibility { get; set; }
        public HorizontalAlignment IconAlignment { get; set; }
        /// <summary>
        /// The type is nullable, but the constructor sets it to true, so it is only null when a
        /// caller sets it that way.
        /// </summary>
        public bool? IsEnabled { get; set; }

    }
    public class SubItemsDataSourceConfig
    {
        public SubItemsDataSourceConfig()
        {
        }
        /// <summary>
        /// Five fields are required, and a value that is only whitespace counts as missing.
        /// SortProperty, SortDirection and FilterXml are optional and are not checked.
        /// </summary>
        public bool IsValid()
        {
            return
                !string.IsNullOrWhiteSpace(this.DataSourceType) &&
                !string.IsNullOrWhiteSpace(this.SmartObjectId) &&
                !string.IsNullOrWhiteSpace(this.SmartObjectListMethod) &&
                !string.IsNullOrWhiteSpace(this.IDProperty) &&
                !string.IsNullOrWhiteSpace(this.SubItemDisplayTemplate);
        }

        public string DataSourceType { get; set; }
        public string SmartObjectId { get; set; }
        public string SmartObjectListMethod { get; set; }
        public string IDProperty { get; set; }
        public string SubItemDisplayTemplate { get; set; }
        public string SortProperty { get; set; }
        public string SortDirection { get; set; }
        public string FilterXml { get; set; }
    }

    public class NavigationConfiguration
    {
        /// <summary>
        /// Only the two lists start out empty. TopBarGroup and AppSwitcherConfig stay null until
        /// they are assigned.
        /// </summary>
        public NavigationConfiguration()
        {
            SpecialDataSources = new List<SubItemsDataSourceConfig>();
            UserMenuGroups = new List<MenuGroup>();
        }
        public string UserFQN { get; set; }
        public string UserDisplay { get; set; }
        public string CustomCSSClass { get; set; }
        public NavigationSchemeSource NavigationSchemeSource { get; set; }
        public NavigationLinkSource NavigationLinkSource { get; set; }
        public List<SubItemsDataSourceConfig> SpecialDataSources { get; set; }
        public MenuGroup TopBarGroup { get; set; }
        public List<MenuGroup> UserMenuGroups { get; set; }
        public string UserMenuBottomDisplay { get; set; }
        public bool LogoutEventEnabled { get; set; }
        public AppSwitcherConfig AppSwitcherConfig { get; set; }
    }

    public class UserGroupsRoles
    {
        /// <summary>
        /// Because this constructor is internal, only code in this assembly can create the object.
        /// Groups and Roles start as empty lists, so the Where calls in UserHasPermission have
        /// lists to enumerate unless a caller sets them to null.
        /// </summary>
        internal UserGroupsRoles()
        {
            Groups = new List<string>();
            Roles = new List<string>();
        }
        public string UserFQN { get; set; }
        public List<string> Groups { get; set; }
        public List<string> Roles { get; set; }
    }
}
