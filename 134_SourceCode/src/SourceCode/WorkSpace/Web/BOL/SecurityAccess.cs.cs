/*
 * Builds the admin permissions DataTable from a cached "AdminPermissions" criteria definition,
 * with one row per permission entry. Unlike the other lists, each column is typed from its
 * criterion's data type and captioned with its display name. Rows are filled by position rather
 * than by column name.
 */
using System;
using System.Data;
using SourceCode.WorkSpace.Web.Utilities;
using SourceCode.WorkSpace.Web.Filtering;
using SourceCode.Workflow.Management;

namespace SourceCode.WorkSpace.Web.BOL
{
    public static class SecurityAccess
    {
        #region Static Properties
        public static string ListName
        {
            get
            {
                return "AdminPermissions";
            }
        }

        /// <summary>
        /// Cached under its own key with a sliding 23:23:23 lifetime and built from the admin
        /// permission filter XML; failures become an Exception prefixed with "Error: ".
        /// </summary>
        public static CriteriaTable WorkspaceTable
        {
            get
            {
                try
                {
                    CriteriaTable table = null;
                    if (GlobalCache.Get("AdminPermissionsCacheTable") == null)
                    {
                        table = new CriteriaTable(ListName, AdminPermission.AssemblyName, AdminPermission.FilterXML);
                        ResolveResourceNames(ref table);
                        GlobalCache.SetSlidingExpiration("AdminPermissionsCacheTable", table, new TimeSpan(23, 23, 23));
                    }
                    else
                    {
                        table = (CriteriaTable)GlobalCache.Get("AdminPermissionsCacheTable");
                    }
                    return table;
                }
                catch (Exception ex)
                {
                    throw new Exception("Error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Visible columns get keys formed as "Security_" plus the Actual name.
        /// </summary>
        private static void ResolveResourceNames(ref CriteriaTable table)
        {
            if (table.Columns.Count > 0)
            {
                foreach (CriteriaColumn colm in table.Columns)
                {
                    if (colm.IsVisible)
                        colm.ResourceName = "Security_" + colm.Actual;
                }
            }
        }
        #endregion

        #region Methods
        public static DataTable GetDataTable(AdminPermissions adminItems)
        {
            DataTable dt = GenerateSecurityItemsDataTable();
            if (adminItems == null) return dt;
            foreach (AdminPermission wItem in adminItems)
            {
                AddSecurityItemstoDataTable(ref dt, wItem);
            }
            return dt;
        }


        public static DataTable GenerateSecurityItemsDataTable()
        {
            DataTable dt = new DataTable();

            foreach (CriteriaColumn colm in WorkspaceTable.Columns)
            {
                // The utility converts the criterion's DataType to a type name, which Type.GetType
                // then resolves, so every value stored later must convert to that type.
                DataColumn dtcol = new DataColumn(colm.Actual, Type.GetType(WorkSpace.Web.Utilities.Utility.GetSystemType(colm.DataType)));
                dtcol.Caption = colm.Name;
                dt.Columns.Add(dtcol);
            }
            return dt;
        }

        private static void AddSecurityItemstoDataTable(ref DataTable dt, AdminPermission WLItem)
        {            
            DataRow myrow = dt.NewRow();
            
            // Positions 0 to 3 assume the definition lists the user name, admin, export and
            // impersonate columns first and in that order. Reordering the filter XML would put
            // these values into the wrong columns.
            myrow[0] = WLItem.UserName;
            myrow[1] = WLItem.Admin;
            myrow[2] = WLItem.Export;
            myrow[3] = WLItem.CanImpersonate;
            
            dt.Rows.Add(myrow);
        }

        
        #endregion
    }
}
