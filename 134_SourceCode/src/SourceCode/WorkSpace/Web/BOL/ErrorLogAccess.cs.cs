/*
 * Turns a collection of workflow error log entries into a DataTable for the "ErrorLogs" list. The
 * columns come from a criteria table definition that WorkspaceTable builds once, tags with
 * resource keys and keeps in the global cache. Every later call and every DataTable built here
 * therefore shares that one column set. GetDataTable creates the empty table from those columns
 * plus a leading boolean Selected column, then adds one row per entry.
 */
using System;
using System.Data;
using SourceCode.WorkSpace.Web.Utilities;
using SourceCode.WorkSpace.Web.Filtering;
using SourceCode.Workflow.Management;

namespace SourceCode.WorkSpace.Web.BOL
{
    public static class ErrorLogAccess
    {
        #region Static Properties
        public static string ListName
        {
            get
            {
                return "ErrorLogs";
            }
        }

        public static string CheckFunction
        {
            get
            {
                return "EnableRetryButton()";
            }
        }

        /// <summary>
        /// Returns the cached definition when it is present. Otherwise it builds the definition
        /// from the error log filter XML, assigns resource names and caches it with a sliding
        /// expiry of 23 hours, 23 minutes and 23 seconds, so each access renews the lifetime. Any
        /// failure is rethrown as a plain Exception whose message is the original prefixed with
        /// "Error: ".
        /// </summary>
        public static CriteriaTable WorkspaceTable
        {
            get
            {
                try
                {
                    CriteriaTable table = null;
                    if (GlobalCache.Get("ErrorLogsCacheTable") == null)
                    {
                        table = new CriteriaTable(ListName, ErrorLog.AssemblyName, ErrorLog.FilterXML);
                        ResolveResourceNames(ref table);
                        GlobalCache.SetSlidingExpiration("ErrorLogsCacheTable", table, new TimeSpan(23, 23, 23));
                    }
                    else
                    {
                        table = (CriteriaTable)GlobalCache.Get("ErrorLogsCacheTable");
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
        /// Only visible columns get a resource key, formed as "ErrorLog_" plus the column's Actual
        /// name; for example, Actual "Folio" becomes "ErrorLog_Folio".
        /// </summary>
        private static void ResolveResourceNames(ref CriteriaTable table)
        {
            if (table.Columns.Count > 0)
            {
                foreach (CriteriaColumn colm in table.Columns)
                {
                    if (colm.IsVisible)
                        colm.ResourceName = "ErrorLog_" + colm.Actual;
                }
            }
        }
        #endregion

        #region Methods

        public static DataTable GetDataTable(ErrorLogs wItems)
        {
            DataTable dt = GenerateWorklistItemsDataTable();
            // A null collection yields the table with all its columns but no rows.
            if (wItems == null) return dt;
            foreach (ErrorLog wItem in wItems)
            {
                AddErrorLogItemstoDataTable(ref dt, wItem);
            }
            return dt;
        }


        public static DataTable GenerateWorklistItemsDataTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Selected", Type.GetType("System.Boolean"));
            foreach (CriteriaColumn colm in WorkspaceTable.Columns)
            {
                dt.Columns.Add(colm.Actual);
            }
            return dt;
        }

        private static void AddErrorLogItemstoDataTable(ref DataTable dt, ErrorLog WLItem)
        {
            // Every field written below must exist as an Actual column in the cached definition,
            // because the DataRow indexer throws when a column name is missing.
            DataRow myrow = dt.NewRow();
            myrow["Selected"] = false;
            myrow["ProcInstID"] = WLItem.ProcInstID;
            myrow["errLogId"] = WLItem.ID;
            myrow["Folio"] = WLItem.Folio;
            myrow["Process"] = WLItem.ProcessName;
            myrow["Source"] = WLItem.ErrorItemName;
            // The HTML is stripped from the description first, and the result is then XML-escaped
            // so characters such as < and & become entities before the grid shows them.
            myrow["Description"] = System.Security.SecurityElement.Escape(WorkSpace.Web.Utilities.Utility.StripHTML(WLItem.Description));
            myrow["Date"] = WLItem.ErrorDate;
            myrow["StartDate"] = WLItem.StartDate;
            myrow["ObjectID"] = WLItem.ObjectID;
            myrow["TypeID"] = WLItem.TypeID;

            dt.Rows.Add(myrow);
        }

        
        #endregion
    }
}
