/*
 * Turns a role's members into rows of a DataTable for a grid and supplies the filter table
 * definition for the "UserRoles" list. The constructor keeps a Role and the label strings.
 * GetDataTable takes the nine-column schema from GenerateUserRoleDataTable and adds a row for each
 * user, group or SmartObject member through AddItemstoDataTable. WorkspaceTable builds a
 * CriteriaTable from RoleCriteria's assembly name and resource stream, prefixes the resource names
 * of visible columns with "Roles_", and keeps the table in GlobalCache.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.Web;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.WorkSpace.Web.Utilities;
using SourceCode.WorkSpace.Web.Filtering;
using CriteriaTable = SourceCode.WorkSpace.Web.Filtering.CriteriaTable;
using CriteriaColumn = SourceCode.WorkSpace.Web.Filtering.CriteriaColumn;
using SourceCode.Security.UserRoleManager.Management.UserRoleCriteria;
using System.Security.Principal;

using System.Web.Configuration;

namespace SourceCode.WorkSpace.Web.BOL
{
    public class UserRoleAccess
    {
        /// <summary>
        /// May be null, in which case GetDataTable returns the empty schema.
        /// </summary>
        SourceCode.Security.UserRoleManager.Management.Role rItems = null;

        string _typeUser = string.Empty;
        string _ddInclude = string.Empty;
        string _ddExclude = string.Empty;
        string _typeGroup = string.Empty;

        /// <summary>
        /// TypeUser and TypeGroup are the text written into the Type column for user rows and group
        /// rows.
        /// </summary>
        public UserRoleAccess(SourceCode.Security.UserRoleManager.Management.Role WorklistItems, string TypeUser, string IncludeString, string ExcludeString, string TypeGroup)
        {
            rItems = WorklistItems;
            _ddExclude = ExcludeString;
            _ddInclude = IncludeString;
            _typeGroup = TypeGroup;
            _typeUser = TypeUser;
        }

        /// <summary>
        /// Constant representing table name:  UserRoles.
        /// </summary>
        public static string ListName
        {
            get
            {
                return "UserRoles";
            }
        }

        /// <summary>
        /// Client side function that is called onclick event of filter criteria checkbox.
        /// </summary>
        public static string CheckFunction
        {
            get { return "EnableRemoveButton()"; }
        }

        /// <summary>
        /// CriteriaTable object.
        /// </summary>
        public static CriteriaTable WorkspaceTable
        {
            get
            {
                try
                {
                    CriteriaTable ct;
                    // The table is built only when the cache lacks "UserRoleCacheTable". The built
                    // table is stored with a sliding expiration of 23 hours, 23 minutes and 23
                    // seconds, and later calls share that same instance.
                    if (GlobalCache.Get("UserRoleCacheTable") == null)
                    {
                        ct = new CriteriaTable(ListName, RoleCriteria.GetAssemblyName(), RoleCriteria.GetManifestResourceStream());

                        //Need to resolve the resource names.
                        ResolveResourceNames(ref ct);

                        GlobalCache.SetSlidingExpiration("UserRoleCacheTable", ct, new TimeSpan(23, 23, 23));
                    }
                    else
                    {
                        ct = (CriteriaTable)GlobalCache.Get("UserRoleCacheTable");
                    }
                    return ct;
                }
                catch (Exception ex)
                {
                    // The rethrown exception carries only the original message; the original
                    // exception type and stack trace are not kept.
                    throw new Exception("Error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Include columns with resoure name and excluded columns need to be kept.
        /// </summary>
        /// <param name="table"></param>
        private static void ResolveResourceNames(ref CriteriaTable table)
        {
            // Only visible columns get a resource name; for example, Actual "Name" becomes
            // "Roles_Name". Hidden columns keep whatever name they already had.
            if (table.Columns.Count > 0)
            {
                foreach (CriteriaColumn col in table.Columns)
                {
                    if (col.IsVisible)
                        col.ResourceName = "Roles_" + col.Actual;
                }

            }
        }

        public DataTable GetDataTable()
        {
            DataTable dt = GenerateUserRoleDataTable();

            if (rItems == null) return dt;

            // Rows follow the order of RoleItems.
            foreach (RoleItem UsersItem in rItems.RoleItems)
            {
                AddItemstoDataTable(ref dt, UsersItem);
            }
            return dt;
        }

        /// <summary>
        /// AddItemstoDataTable writes by position 0 to 8, so the order of these columns must not
        /// change. All the columns use the default string type, so booleans are stored as "True" or
        /// "False".
        /// </summary>
        public static DataTable GenerateUserRoleDataTable()
        {
            // Create a new DataTable.
            DataTable dt = new DataTable();

            dt.Columns.Add("Selected");
            dt.Columns.Add("userName");
            dt.Columns.Add("roleStatus");
            dt.Columns.Add("Type");
            dt.Columns.Add("Inputs");
            dt.Columns.Add("prop");
            dt.Columns.Add("Meth");
            dt.Columns.Add("list");
            dt.Columns.Add("GUID");

            return dt;
        }

        private void AddItemstoDataTable(ref DataTable dtRoles, RoleItem item)
        {
            // The branch is chosen by runtime type. A RoleItem that is not a UserItem, GroupItem
            // or SmartObjectItem adds no row.
            if ((item as UserItem) is UserItem)
            {
                DataRow drow = dtRoles.NewRow();
                // Selected starts unchecked and roleStatus is true. The SmartObject-only columns
                // are left null for user and group rows.
                drow[0] = false;
                drow[1] = ((item as UserItem) as UserItem).Name;
                drow[2] = true;
                drow[3] = _typeUser;
                drow[4] = null;
                drow[5] = null;
                drow[6] = null;
                drow[7] = null;
                drow[8] = null;

                dtRoles.Rows.Add(drow);

            }
            else if ((item as GroupItem) is GroupItem)
            {
                DataRow drow = dtRoles.NewRow();
                drow[0] = false;
                drow[1] = ((item as GroupItem) as GroupItem).Name;
                drow[2] = true;
                drow[3] = _typeGroup;
                drow[4] = null;
                drow[5] = null;
                drow[6] = null;
                drow[7] = null;
                drow[8] = null;

                dtRoles.Rows.Add(drow);

            }
            else if ((item as SmartObjectItem) is SmartObjectItem)
            {
                SmartObjectItem newItem = (item as SmartObjectItem) as SmartObjectItem;

                DataRow drow = dtRoles.NewRow();
                drow[0] = false;
                drow[1] = ((item as SmartObjectItem) as SmartObjectItem).Name;
                drow[2] = true;
                drow[3] = "SmartObject";

                //Serialize the inputs into a string dictionary embedded into hidden field column.
                System.Text.StringBuilder inputs = new System.Text.StringBuilder();
                // Each input is written as key☼value followed by ':'; for example, inputs A=1 and
                // B=2 give "A☼1:B☼2:". An input that is not a ValueItem makes the as-cast yield
                // null, and reading Value then throws.
                foreach (KeyValuePair<string, RoleItem> kvpInput in newItem.Inputs)
                    inputs.Append(String.Format("{0}☼{1}:", kvpInput.Key, (kvpInput.Value as ValueItem).Value));
                drow[4] = inputs.ToString();

                drow[5] = newItem.PropertyName;
                drow[6] = newItem.MethodName;
                // IsList and Guid are stored in their string forms.
                drow[7] = newItem.IsList.ToString();
                drow[8] = newItem.Guid.ToString();
                dtRoles.Rows.Add(drow);
            }
        }
    }
}
