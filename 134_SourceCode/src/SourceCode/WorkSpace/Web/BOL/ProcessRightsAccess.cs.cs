/*
 * Converts process set permissions into a DataTable for the "ProcessRights" list, taking its
 * columns from a cached criteria definition. Each permission entry becomes one row. Entries
 * without a group name are written as users and the rest as groups; both use the User column and
 * are told apart by a localized Type value. Unlike the other lists, no Selected column is added.
 */
using System;
using System.Data;
using SourceCode.WorkSpace.Web.Utilities;
using SourceCode.WorkSpace.Web.Filtering;
using SourceCode.Workflow.Management;

namespace SourceCode.WorkSpace.Web.BOL
{
    public static class ProcessRightsAccess
    {
        #region Static Properties
        public static string ListName
        {
            get
            {
                return "ProcessRights";
            }
        }

        /// <summary>
        /// Cached like the other lists under its own key, built from the permission filter XML and
        /// renewed by each access within 23:23:23. Failures are rethrown with an "Error: " prefix.
        /// </summary>
        public static CriteriaTable WorkspaceTable
        {
            get
            {
                try
                {
                    CriteriaTable table = null;
                    if (GlobalCache.Get("ProcessRightsCacheTable") == null)
                    {
                        table = new CriteriaTable(ListName, ProcSetPermissions.AssemblyName, ProcSetPermissions.FilterXML);
                        ResolveResourceNames(ref table);
                        GlobalCache.SetSlidingExpiration("ProcessRightsCacheTable", table, new TimeSpan(23, 23, 23));
                    }
                    else
                    {
                        table = (CriteriaTable)GlobalCache.Get("ProcessRightsCacheTable");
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
        /// Visible columns get keys formed as "ProcessRights_" plus the Actual name.
        /// </summary>
        private static void ResolveResourceNames(ref CriteriaTable table)
        {
            if (table.Columns.Count > 0)
            {
                foreach (CriteriaColumn colm in table.Columns)
                {
                    if (colm.IsVisible)
                        colm.ResourceName = "ProcessRights_" + colm.Actual;
                }
            }
        }
        #endregion

        #region Methods
        public static DataTable GetDataTable(Permissions wItems)
        {
            DataTable dt = GenerateProcessRightsDataTable();
            // A null input gives a table with columns but no rows.
            if (wItems == null) return dt;
            foreach (ProcSetPermissions wItem in wItems)
            {
                // Only a null GroupName counts as a user, so an empty string still takes the group
                // path.
                if (wItem.GroupName == null)
                {
                    AddWUsersToDataTable(ref dt, wItem);
                }
                else
                {
                    AddGroupsToDataTable(ref dt, wItem);
                }
            }
            return dt;
        }


        public static DataTable GenerateProcessRightsDataTable()
        {
            DataTable dt = new DataTable();

            foreach (CriteriaColumn colm in WorkspaceTable.Columns)
            {
                dt.Columns.Add(colm.Actual);
            }
            return dt;
        }

        /// <summary>
        /// The column names used in both row writers must match Actual names in the definition.
        /// User holds the user name here and the group name in the group writer.
        /// </summary>
        private static void AddWUsersToDataTable(ref DataTable dt, ProcSetPermissions PRItem)
        {
            DataRow myrow = dt.NewRow();
            myrow["User"] = PRItem.UserName;
            myrow["Admin"] = PRItem.Admin;
            myrow["Start"] = PRItem.Start;
            myrow["View"] = PRItem.View;
            myrow["ViewParticipate"] = PRItem.ViewPart;
            myrow["ServerEvent"] = PRItem.ServerEvent;
            myrow["Type"] = Resources.Management.typeUser;

            dt.Rows.Add(myrow);
        }

        private static void AddGroupsToDataTable(ref DataTable dt, ProcSetPermissions PRItem)
        {
            DataRow myrow = dt.NewRow();
            myrow["User"] = PRItem.GroupName;
            myrow["Admin"] = PRItem.Admin;
            myrow["Start"] = PRItem.Start;
            myrow["View"] = PRItem.View;
            myrow["ViewParticipate"] = PRItem.ViewPart;
            myrow["ServerEvent"] = PRItem.ServerEvent;
            myrow["Type"] = Resources.Management.typeGroup;

            dt.Rows.Add(myrow);
        }
        #endregion
    }
}
