/*
 * Declares the include and exclude lists of group, role and user names, plus the check that
 * decides whether a given user may see a menu entry.
 */
using System.Collections.Generic;

namespace SourceCode.Forms.Controls.Web.ControlPack.Configuration.Navigation
{
    interface IMenuPermissions
    {
        List<string> IncludeGroups { get; set; }
        List<string> IncludeRoles { get; set; }
        List<string> IncludeUsers { get; set; }
        List<string> ExcludeGroups { get; set; }
        List<string> ExcludeRoles { get; set; }
        List<string> ExcludeUsers { get; set; }
        /// <summary>
        /// Returns true when the user passes this entry's exclude and include lists.
        /// </summary>
        bool UserHasPermission(UserGroupsRoles userConfig);
    }
}
