/*
 * Builds the version list DataTable for a set of process versions from the cached "Version"
 * criteria definition. It adds a leading Selected column and a trailing GoToLink column that holds
 * a download anchor. Rows are filled by position, so the order of the criteria columns fixes where
 * each version field lands.
 */
using System;
using System.Data;
using SourceCode.WorkSpace.Web.Utilities;
using SourceCode.WorkSpace.Web.Filtering;
using SourceCode.Workflow.Management;

namespace SourceCode.WorkSpace.Web.BOL
{
    public static class VersionAccess
    {
        #region Static Properties
        public static string ListName
        {
            get
            {
                return "Version";
            }
        }

        public static string CheckFunction
        {
            get
            {
                return "enableSetDefButton()";
            }
        }

        /// <summary>
        /// Cached under "VersionCacheTable" on first use, built from the process filter XML with a
        /// sliding 23:23:23 lifetime; failures are rethrown prefixed with "Error: ".
        /// </summary>
        public static CriteriaTable WorkspaceTable
        {
            get
            {
                try
                {
                    CriteriaTable table = null;
                    if (GlobalCache.Get("VersionCacheTable") == null)
                    {
                        table = new CriteriaTable(ListName, Process.AssemblyName, Process.FilterXML);
                        ResolveResourceNames(ref table);
                        GlobalCache.SetSlidingExpiration("VersionCacheTable", table, new TimeSpan(23, 23, 23));
                    }
                    else
                    {
                        table = (CriteriaTable)GlobalCache.Get("VersionCacheTable");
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
        /// Visible columns get keys formed as "Versions_" plus the Actual name.
        /// </summary>
        private static void ResolveResourceNames(ref CriteriaTable table)
        {
            if (table.Columns.Count > 0)
            {
                foreach (CriteriaColumn colm in table.Columns)
                {
                    if (colm.IsVisible)
                        colm.ResourceName = "Versions_" + colm.Actual;
                }
            }
        }
        #endregion

        #region Methods
        public static DataTable GetDataTable(Processes processes, string HyperLinkString)
        {
            DataTable dt = GenerateWorklistItemsDataTable();
            // A null collection returns the empty table, GoToLink column included.
            if (processes == null) return dt;
            foreach (Process process in processes)
            {
                AddVersionItemstoDataTable(ref dt, process, HyperLinkString);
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
            dt.Columns.Add("GoToLink");
            return dt;
        }

        private static void AddVersionItemstoDataTable(ref DataTable dt, Process WLItem, string HyperLinkString)
        {
            DataRow myrow = dt.NewRow();
            // Index 0 is Selected. Indexes 1 to 7 require the definition's first seven columns to
            // be version number, label, description, date, process ID, export user and default
            // flag, in that order.
            myrow[0] = false;
            myrow[1] = WLItem.VersionNumber;
            myrow[2] = WLItem.VersionLabel;
            myrow[3] = WLItem.VersionDesc;
            myrow[4] = WLItem.VersionDate;
            myrow[5] = WLItem.ProcID.ToString();
            myrow[6] = WLItem.ExportUser;
            myrow[7] = WLItem.DefaultVersion;
            // The whole markup, HyperLinkString included, serves as the format pattern, so {0} and
            // {1} both receive the ProcID. With ProcID 42 and "Download.aspx?id={0}&v={1}", the
            // href becomes "Download.aspx?id=42&v=42". Any other brace in the link or the label
            // text makes string.Format throw unless it is doubled.
            string link = string.Format("<a href=\"" + HyperLinkString + "\">" + Resources.Management.lblDownload + "</a>", WLItem.ProcID.ToString(), WLItem.ProcID.ToString());
            myrow["GoToLink"] = link;

            dt.Rows.Add(myrow);
        }
        #endregion
    }
}
