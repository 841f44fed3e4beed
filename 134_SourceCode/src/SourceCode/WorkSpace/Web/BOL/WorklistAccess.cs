/*
 * Turns worklist items into one flat DataTable, with a parent row for each item followed by child
 * rows for the users resolved from role or SmartObject actioners. It also supplies the cached
 * "Worklist" filter table definition. GetDataTable fills an items table and a users table, then
 * MergeWorklistDataTables links them through a DataSet relation on process instance, activity
 * instance and destination. The merged output has the same schema as the items table.
 * AddWorklistItemUsers builds a child row directly in that schema for callers that hold plain
 * strings.
 */
using System;
using System.Data;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.WorkSpace.Web.Filtering;
using SourceCode.WorkSpace.Web.Utilities;

namespace SourceCode.WorkSpace.Web.BOL
{
    /// <summary>
    /// Public class used to create a DataTable to store WorklisstSearch DataTable.
    /// </summary>
    public static class WorklistAccess
    {
        /// <summary>
        /// Constant representing table name:  
        /// </summary>
        public static string ListName
        {
            get
            {
                return "Worklist";
            }
        }
        /// <summary>
        /// Client side function that is called on onclick event of filter criteria checkbox.
        /// </summary>
        public static string CheckFunction
        {
            get
            {
                return "WorklistQuickTableChangeButton()";
            }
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
                    CriteriaTable ct = null;
                    // The table is built only when the cache lacks "WorklistCacheTable"; it is
                    // then cached with a sliding expiration of 23 hours, 23 minutes and 23 seconds
                    // and shared by later calls.
                    if (GlobalCache.Get("WorklistCacheTable") == null)
                    {
                        ct = new CriteriaTable(ListName, WorklistItem.AssemblyName, WorklistItem.FilterXML);

                        //Need to resolve the resource names.
                        ResolveResourceNames(ref ct);

                        GlobalCache.SetSlidingExpiration("WorklistCacheTable", ct, new TimeSpan(23, 23, 23));
                    }
                    else
                    {
                        ct = (CriteriaTable)GlobalCache.Get("WorklistCacheTable");
                    }
                    return ct;
                }
                catch (System.Exception ex)
                {
                    // Only the message of the inner exception is carried into the rethrown
                    // exception.
                    throw new System.Exception("Error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Include columns with resoure name and excluded columns need to be kept.
        /// </summary>
        /// <param name="table"></param>
        private static void ResolveResourceNames(ref CriteriaTable table)
        {
            // Only visible columns are renamed; for example, Actual "folio" becomes
            // "Worklist_folio".
            if (table.Columns.Count > 0)
            {
                foreach (CriteriaColumn col in table.Columns)
                {
                    if (col.IsVisible)
                        col.ResourceName = "Worklist_" + col.Actual;
                }

            }
        }

        /// <summary>
        /// A null wItems returns an empty table with the items schema. wcf is read only for items
        /// with a role or SmartObject actioner, so a null wcf fails only when such an item is
        /// present.
        /// </summary>
        public static DataTable GetDataTable(WorklistItems wItems, WorklistCriteriaFilter wcf)
        {
            DataTable dtWitems = GenerateWorklistItemsDataTable();
            DataTable dtUsers = GenerateRolesUsersDataTable();
            DataTable newTable = GenerateWorklistItemsDataTable();

            if (wItems != null)
            {
                foreach (WorklistItem WLItem in wItems)
                {
                    AddWorklistItemstoDataTable(ref dtWitems, WLItem);

                    // Users are collected only for SmartObjectBased or Role actioners, and only
                    // when ResolveMembership is set. Each user row is given the item's Destination
                    // so the relation can match it back to its item.
                    if (WLItem.Actioner.ActionerType == ActionerType.SmartObjectBased || WLItem.Actioner.ActionerType == ActionerType.Role)
                    {
                        //If true then the users can be resolved against the role actioner
                        if (wcf.ResolveMembership && WLItem.Users != null)
                        {
                            foreach (WorklistUser users in WLItem.Users)
                            {
                                // The activity instance comes from the user entry, and the
                                // relation shows the user only under an item whose actInstId
                                // equals it.
                                AddUsers(ref dtUsers, WLItem.ProcInstID, users.ActInstID, users.UserName, users.Status.ToString(), WLItem.Destination);
                            }
                        }
                    }
                }

                MergeWorklistDataTables(dtWitems, dtUsers, ref newTable);
            }
            return newTable;
        }

        /// <summary>
        /// Generat the Worklist item Data Table.
        /// </summary>
        /// <returns>Data Table of Worklist Items</returns>
        public static DataTable GenerateWorklistItemsDataTable()
        {
            // Selected is typed Boolean, and procInstId and actInstId are typed Int32. The Int32
            // columns must keep the same types as ProcInstID and ActInstID in the Users table,
            // because a DataRelation refuses columns of different types.
            DataTable newTable = new DataTable("WorklistDataTable");
            newTable.Columns.Add("Expand");
            newTable.Columns.Add("Selected", System.Type.GetType("System.Boolean"));
            newTable.Columns.Add("processName");
            newTable.Columns.Add("actName");
            newTable.Columns.Add("eventName");
            newTable.Columns.Add("folio");
            newTable.Columns.Add("destination");
            newTable.Columns.Add("startDate");
            newTable.Columns.Add("Status");
            newTable.Columns.Add("ProcessInstanceStatus");
            newTable.Columns.Add("procInstId", System.Type.GetType("System.Int32"));
            newTable.Columns.Add("actId");
            newTable.Columns.Add("actInstId", System.Type.GetType("System.Int32"));
            newTable.Columns.Add("actInstDestId");
            newTable.Columns.Add("eventId");
            newTable.Columns.Add("actionName");
            newTable.Columns.Add("ActionerType");
            newTable.Columns.Add("OriginalDestination");
            newTable.Columns.Add("actDisplayName");

            return newTable;
        }

        /// <summary>
        /// Genearete the Worklist Roles and users
        /// </summary>
        /// <returns>Data Table for roles and users</returns>
        private static DataTable GenerateRolesUsersDataTable()
        {
            // Create a new DataTable.
            DataTable newTable = new DataTable("Users");

            // These types must match the items table columns they are related to in
            // MergeWorklistDataTables.
            newTable.Columns.Add("ProcInstID", System.Type.GetType("System.Int32"));
            newTable.Columns.Add("ActInstID", System.Type.GetType("System.Int32"));
            newTable.Columns.Add("Actioner");
            newTable.Columns.Add("Status");
            newTable.Columns.Add("destination");
            newTable.Columns.Add("OriginalDestination");
            return newTable;
        }

        /// <summary>
        /// Add worklist items using string paramerter instead of worklist section.
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="procInstID"></param>
        /// <param name="actInstID"></param>
        /// <param name="processName"></param>
        /// <param name="actName"></param>
        /// <param name="eventName"></param>
        /// <param name="folio"></param>
        /// <param name="startDate"></param>
        /// <param name="procInstStatus"></param>
        /// <param name="actID"></param>
        /// <param name="actInstDestID"></param>
        /// <param name="eventID"></param>
        /// <param name="actionName"></param>
        /// <param name="actionerType"></param>
        /// <param name="userName"></param>
        /// <param name="status"></param>
        /// <param name="role"></param>
        /// <param name="actDisplayName"></param>
        internal static void AddWorklistItemUsers(ref DataTable dt, int procInstID, int actInstID,
            string processName, string actName, string eventName,
            string folio, string startDate, string procInstStatus, string actID,
            string actInstDestID, string eventID, string actionName, string actionerType, string userName, string status, string role, string actDisplayName)
        {
            // This builds a row shaped like a merged child row: destination holds the user,
            // OriginalDestination holds the role, and Expand is "Child". The "expand" lookup
            // resolves to the "Expand" column because DataTable column lookup by name falls back
            // to ignoring case. Selected is left unset.
            DataRow dr = dt.NewRow();
            dr["processName"] = processName;
            dr["actName"] = actName;
            dr["eventName"] = eventName;
            dr["folio"] = folio;
            dr["destination"] = userName;
            dr["startDate"] = startDate;
            dr["Status"] = status;
            dr["ProcessInstanceStatus"] = procInstStatus;
            dr["procInstId"] = procInstID;
            dr["actId"] = actID;
            dr["actInstId"] = actInstID;
            dr["actInstDestId"] = actInstDestID;
            dr["eventId"] = eventID;
            dr["actionName"] = actionName;
            dr["ActionerType"] = actionerType;
            dr["OriginalDestination"] = role;
            dr["expand"] = "Child";
            dr["actDisplayName"] = actDisplayName;
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// Add worklist users (child rows in dataset)
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="procInstID"></param>
        /// <param name="actInstID"></param>
        /// <param name="userName"></param>
        /// <param name="status"></param>
        /// <param name="role"></param>
        private static void AddUsers(ref DataTable dt, int procInstID, int actInstID, string userName, string status, string role)
        {
            // Both destination and OriginalDestination hold the role. destination is the value the
            // relation compares, and the user name is kept in Actioner.
            DataRow dr = dt.NewRow();
            dr["ProcInstID"] = procInstID;
            dr["ActInstID"] = actInstID;
            dr["Actioner"] = userName;
            dr["Status"] = status;
            dr["destination"] = role;
            dr["OriginalDestination"] = role;
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// Merge the Worklist Items.
        /// </summary>
        /// <param name="dtWitems"></param>
        /// <param name="dtUsers"></param>
        /// <param name="newTable"></param>
        private static void MergeWorklistDataTables(DataTable dtWitems, DataTable dtUsers, ref DataTable newTable)
        {
            // A DataTable can belong to only one DataSet, and tables already in another DataSet
            // would throw here. GetDataTable always passes newly generated tables.
            DataSet ds = new DataSet();
            ds.Tables.Add(dtWitems);
            ds.Tables.Add(dtUsers);

            // createConstraints is false, so no unique key is forced on the item columns and
            // duplicate items are allowed. A user row that matches no item is never emitted. The
            // lookups for "procInstID" and "actInstID" find the items' "procInstId" and
            // "actInstId" columns because name lookup ignores case when there is no exact match.
            ds.Relations.Add("User", new[] { ds.Tables[0].Columns["procInstID"], ds.Tables[0].Columns["actInstID"], ds.Tables[0].Columns["destination"] }
            , new[] { ds.Tables[1].Columns["ProcInstID"], ds.Tables[1].Columns["ActInstID"], ds.Tables[1].Columns["destination"] }, false);

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                DataRow newTableRow = newTable.NewRow();

                newTableRow["Selected"] = dr["Selected"];
                newTableRow["processName"] = dr["processName"];
                newTableRow["actName"] = dr["actName"];
                newTableRow["actDisplayName"] = dr["actDisplayName"];
                newTableRow["eventName"] = dr["eventName"];
                newTableRow["folio"] = dr["folio"];
                newTableRow["destination"] = dr["destination"];
                // For parent rows, OriginalDestination repeats the item's own destination.
                newTableRow["OriginalDestination"] = dr["destination"];
                newTableRow["startDate"] = dr["startDate"];
                newTableRow["Status"] = dr["Status"];
                newTableRow["ProcessInstanceStatus"] = dr["ProcessInstanceStatus"];
                newTableRow["procInstId"] = dr["procInstId"];
                newTableRow["actId"] = dr["actId"];
                newTableRow["actInstId"] = dr["actInstId"];
                newTableRow["actInstDestId"] = dr["actInstDestId"];
                newTableRow["eventId"] = dr["eventId"];
                newTableRow["actionName"] = dr["actionName"];
                newTableRow["ActionerType"] = dr["ActionerType"];
                // ActionerType was stored as text, so it is compared with the string form of
                // ActionerType.None. An item with no actioner becomes "None" with no children. Any
                // other item becomes "Parent", even when it has no child rows, for example a role
                // item read with ResolveMembership off.
                if (!dr["ActionerType"].ToString().Equals(ActionerType.None.ToString()))
                {
                    newTableRow["Expand"] = "Parent";
                    newTable.Rows.Add(newTableRow);
                    //Add the users that belong to this process
                    foreach (DataRow userdr in dr.GetChildRows("User"))
                    {
                        newTableRow = newTable.NewRow();
                        newTableRow["Selected"] = false;
                        newTableRow["Expand"] = "Child";
                        newTableRow["processName"] = dr["processName"];
                        newTableRow["actName"] = dr["actName"];
                        newTableRow["actDisplayName"] = dr["actDisplayName"];
                        newTableRow["eventName"] = dr["eventName"];
                        newTableRow["folio"] = dr["folio"];
                        newTableRow["startDate"] = dr["startDate"];
                        newTableRow["actionName"] = dr["actionName"];
                        newTableRow["destination"] = userdr["Actioner"];
                        newTableRow["OriginalDestination"] = dr["destination"];
                        newTableRow["Status"] = userdr["Status"];
                        // This equals the parent's procInstId, because the relation matched on it.
                        newTableRow["procInstId"] = userdr["ProcInstID"];
                        newTableRow["ProcessInstanceStatus"] = dr["ProcessInstanceStatus"];
                        newTableRow["actId"] = dr["actId"];
                        newTableRow["actInstId"] = dr["actInstId"];
                        newTableRow["actInstDestId"] = dr["actInstDestId"];
                        newTableRow["eventId"] = dr["eventId"];
                        newTableRow["ActionerType"] = "User";
                        newTable.Rows.Add(newTableRow);
                    }
                }
                else
                {
                    newTableRow["Expand"] = "None";
                    newTable.Rows.Add(newTableRow);
                }
            }

        }

        /// <summary>
        /// Add WorklistItem to a datatable
        /// </summary>
        /// <param name="dt">DataTable in which to insert the value.</param>
        /// <param name="WLItem">WorklistItem object with the values that need to be inserted into the DataTable</param>
        private static void AddWorklistItemstoDataTable(ref DataTable dt, WorklistItem WLItem)
        {
            DataRow dr = dt.NewRow();
            // The "False" placed here is only temporary, because MergeWorklistDataTables always
            // sets Expand on the rows it copies.
            dr["Expand"] = false;
            dr["Selected"] = false;
            dr["processName"] = WLItem.ProcName;
            dr["actName"] = WLItem.ActivityName;
            dr["actDisplayName"] = WLItem.ActivityDisplayName;
            dr["eventName"] = WLItem.EventName;
            dr["folio"] = WLItem.Folio;
            dr["destination"] = WLItem.Destination;
            dr["startDate"] = WLItem.StartDate;
            dr["Status"] = WLItem.Status.ToString();
            dr["ProcessInstanceStatus"] = WLItem.ProcessInstanceStatus;
            dr["procInstId"] = WLItem.ProcInstID;
            dr["actId"] = WLItem.ActID;
            dr["actInstId"] = WLItem.ActInstID;
            dr["actInstDestId"] = WLItem.ActInstDestID;
            dr["eventId"] = WLItem.EventID;
            dr["actionName"] = WLItem.ActionName;
            // The enum value is stored as text in the string column, and MergeWorklistDataTables
            // relies on that text form.
            dr["ActionerType"] = WLItem.Actioner.ActionerType;
            dt.Rows.Add(dr);
        }
    }
}
