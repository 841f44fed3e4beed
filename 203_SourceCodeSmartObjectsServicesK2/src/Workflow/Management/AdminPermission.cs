/*
 * Converts administrator permission entries, which pair a user name with the Admin, CanImpersonate
 * and Export flags, between the workflow API and the local type, and builds local entries from
 * user-role-manager user groups. Going to the local type, DisplayName and Label are looked up in
 * UserRoleManagerCache by user name. Going to the API, only the flags and user name travel. The
 * sequence methods are iterators, so cache lookups run only as results are enumerated.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.SmartObjects.Services.K2Management.Model.Cache;
using K2UserRoleManager = SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Client;
using WP = SourceCode.Workflow.Management;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
  public class AdminPermission
  {
    public bool Admin { get; set; }
    public bool CanImpersonate { get; set; }
    public bool Export { get; set; }
    public string UserName { get; set; }
    public string DisplayName { get; set; }
    public string Label { get; set; }

    internal static AdminPermission Convert(WP.AdminPermission value, UserRoleManagerCache userRoleManagerCache)
    {
      AdminPermission retval = new AdminPermission
      {
        Admin = value.Admin,
        CanImpersonate = value.CanImpersonate,
        Export = value.Export,
        UserName = value.UserName,
        Label = userRoleManagerCache.GetUserGroupSecurityLabel(value.UserName)
      };

      // Looked up from retval.UserName, which already holds value.UserName, so both cache calls
      // use the same key.
      retval.DisplayName = userRoleManagerCache.GetUserGroupDisplayName(retval.UserName);

      return retval;
    }

    /// <summary>
    /// Label and DisplayName are dropped here, since the API entry only takes the three flags and
    /// the user name.
    /// </summary>
    internal static WP.AdminPermission Convert(AdminPermission value)
    {
      return new WP.AdminPermission
      {
        Admin = value.Admin,
        CanImpersonate = value.CanImpersonate,
        Export = value.Export,
        UserName = value.UserName
      };
    }

    /// <summary>
    /// Copies the entries unchanged, in input order, into a WP.AdminPermissions collection for the
    /// API.
    /// </summary>
    internal static WP.AdminPermissions Convert(IEnumerable<WP.AdminPermission> values)
    {
      WP.AdminPermissions permissions = new WP.AdminPermissions();
      foreach (WP.AdminPermission value in values.EmptyIfNull())
        permissions.Add(value);
      return permissions;
    }

    /// <summary>
    /// Only UserName and DisplayName are set, so all three flags stay false. The cache is asked
    /// only when the group has no display name but has an FQN. A group with an FQN and an empty
    /// DisplayName gets the cached name, while a group with neither keeps its empty value.
    /// UserGroups is iterated directly, with no EmptyIfNull.
    /// </summary>
    internal static IEnumerable<AdminPermission> Convert(K2UserRoleManager.UserGroup[] UserGroups, UserRoleManagerCache userRoleManagerCache)
    {
      foreach (K2UserRoleManager.UserGroup value in UserGroups)
      {
        var userGroup = new AdminPermission { UserName = value.FQN, DisplayName = value.DisplayName };
        if (string.IsNullOrEmpty(userGroup.DisplayName) && !string.IsNullOrEmpty(userGroup.UserName))
          userGroup.DisplayName = userRoleManagerCache.GetUserGroupDisplayName(userGroup.UserName);
        yield return userGroup;
      }
    }

    internal static IEnumerable<AdminPermission> GetEnumerable(IEnumerable<WP.AdminPermission> values, UserRoleManagerCache userRoleManagerCache)
    {
      foreach (WP.AdminPermission value in values.EmptyIfNull())
        yield return Convert(value, userRoleManagerCache);
    }

    internal static IEnumerable<WP.AdminPermission> GetEnumerable(IEnumerable<AdminPermission> values)
    {
      foreach (AdminPermission value in values.EmptyIfNull())
        yield return Convert(value);
    }
  }
}
