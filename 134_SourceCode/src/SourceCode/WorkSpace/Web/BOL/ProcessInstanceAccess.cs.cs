/*
 * Builds the DataTable for process instance lists from the cached "ProcessInstance" criteria
 * definition and a collection of instances. Along the way it translates status codes into
 * localized text and looks up error text for failed instances. WorkspaceTable creates and caches
 * the definition, and GenerateProcessItemsDataTable derives the columns from it plus Selected and
 * StatusID. GetDataTable sets the process path column's visibility on the cached definition, then
 * adds one row per instance. The version label of the first instance's executing process is
 * fetched once through the WorkflowManagement connection and passed to each row to compute the web
 * export flag, and the same connection supplies error text.
 */
using System;
using System.Data;
using SourceCode.WorkSpace.Web.Utilities;
using SourceCode.WorkSpace.Web.Filtering;
using SourceCode.Workflow.Management;

namespace SourceCode.WorkSpace.Web.BOL
{
    public static class ProcessInstanceAccess
    {
        #region Static Properties
        public static string ListName
        {
            get
            {
                return "ProcessInstance";
            }
        }
       
        public static string AllListName
        {
            get
            {
                return "ProcessInstances";
            }
        }
        
        public static string CheckFunction
        {
            get
            {
                return "ProcInstQuickTableChangeButton()";
            }
        }

        /// <summary>
        /// Uses the same cache pattern as the other lists: on a miss it builds the definition from
        /// the process instance filter XML and stores it with a sliding 23:23:23 expiry. Any
        /// failure is wrapped in an Exception prefixed with "Error: ".
        /// </summary>
        public static CriteriaTable WorkspaceTable
        {
            get
            {
                try
                {
                    CriteriaTable table = null;
                    if (GlobalCache.Get("ProcessInstanceCacheTable") == null)
                    {
                        table = new CriteriaTable(ListName, ProcessInstance.AssemblyName, ProcessInstance.FilterXML);
                        ResolveResourceNames(ref table);
                        GlobalCache.SetSlidingExpiration("ProcessInstanceCacheTable", table, new TimeSpan(23, 23, 23));
                    }
                    else
                    {
                        table = (CriteriaTable)GlobalCache.Get("ProcessInstanceCacheTable");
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
        /// Visible columns get resource keys formed as "ProcessInstance_" plus the Actual name.
        /// </summary>
        private static void ResolveResourceNames(ref CriteriaTable table)
        {
            if (table.Columns.Count > 0)
            {
                foreach (CriteriaColumn colm in table.Columns)
                {
                    if (colm.IsVisible)
                        colm.ResourceName = "ProcessInstance_" + colm.Actual;
                }
            }
        }
        #endregion

        #region Methods
        public static DataTable GetDataTable(ProcessInstances pItems, WorkflowManagement sender, bool IsAllProcesses)
        {
            // The columns are created before the visibility change below, so every criteria column
            // exists in the table whatever its visibility.
            DataTable dt = GenerateProcessItemsDataTable();

            // Hide column for Process Path is only used for All Process View
            foreach (CriteriaColumn colm in WorkspaceTable.Columns)
            {
                // The definition is the shared cached object, so this IsVisible change persists
                // for later readers until another call sets it again. The name comparison ignores
                // case.
                if (colm.Actual.ToLower() == ProcessInstanceFields.ProcSetFullName.ToString().ToLower())
                {
                    colm.IsVisible = IsAllProcesses;
                    break;
                }
            }

            if (pItems != null)
            {
                // Collections of 2000 or more instances throw instead of being rendered, so 1999
                // is the largest count accepted. A null collection returns the empty table.
                if (pItems.Count < 2000)
                {
                    string label = null;
                    int nbProcID = 0;
                    foreach (ProcessInstance procInstance in pItems)
                    {
                        // In a single-process view the label lookup runs only while the label is
                        // empty and no process ID has been parsed, which normally means the first
                        // instance only; later rows reuse that label. In the all-processes view
                        // the label stays null and only nbProcID follows each instance.
                        if (string.IsNullOrEmpty(label) && nbProcID == 0 && !IsAllProcesses)
                        {
                            int.TryParse(procInstance.ExecutingProcID.ToString(), out nbProcID);             
                            label = sender.GetProcess(nbProcID).VersionLabel.ToString();                   
                        }
                        else if (IsAllProcesses)
                        {
                            int.TryParse(procInstance.ExecutingProcID.ToString(), out nbProcID);
                        }
                        AddProcessItemstoDataTable(ref dt, procInstance, ref sender, ref label, ref nbProcID, IsAllProcesses);
                    }                   
                }
                else
                {
                    throw new Exception("The page size is too large for this list. Page rendering time will be adversely affected. Please set the page size for this list to less that 2000 items per page.");
                }
            }
            return dt;
        }

        public static DataTable GenerateProcessItemsDataTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Selected", Type.GetType("System.Boolean"));
            foreach (CriteriaColumn colm in WorkspaceTable.Columns)
            {
                dt.Columns.Add(colm.Actual);
            }
            // StatusID comes after the criteria columns and keeps the raw status code next to the
            // localized Status text.
            dt.Columns.Add("StatusID");
            return dt;
        }

        private static void AddProcessItemstoDataTable(ref DataTable dt, ProcessInstance procInstance, ref WorkflowManagement mngServer, ref string label, ref int nbProcID, bool isAllProcesses)
        {
            DataRow myrow = dt.NewRow();
            myrow["Selected"] = false;

            myrow["ProcInstID"] = procInstance.ID;
            myrow["StartDate"] = procInstance.StartDate;
            myrow["StatusID"] = procInstance.Status;
            myrow["ProcSetID"] = procInstance.ProcSetID;
            myrow["ProcessFullName"] = procInstance.ProcSetFullName;
            myrow["Originator"] = procInstance.Originator;
            myrow["ProcID"] = procInstance.ProcID;
            myrow["ExecutingProcID"] = procInstance.ExecutingProcID;
            // A null or empty folio is shown as the literal text "Empty Folio".
            if (string.IsNullOrEmpty(procInstance.Folio))
                myrow["folioType"] = "Empty Folio";
            else
                myrow["folioType"] = procInstance.Folio;

            // Status must be a numeric string, because int.Parse throws otherwise. Codes 0 to 5
            // map to localized names, and any other number leaves Status unset.
            switch (int.Parse(procInstance.Status))
            {
                case 0:
                    myrow["Status"] = Resources.Management.status_Error;
                    break;
                case 1:
                    myrow["Status"] = Resources.Management.status_Running;
                    break;
                case 2:
                    myrow["Status"] = Resources.Management.status_Active;
                    break;
                case 3:
                    myrow["Status"] = Resources.Management.status_Complete;
                    break;
                case 4:
                    myrow["Status"] = Resources.Management.status_Stopped;
                    break;
                case 5:
                    myrow["Status"] = Resources.Management.status_Deleted;
                    break;
            }
            
            int procID = 0;
            int.TryParse(myrow["ProcID"].ToString(), out procID);
            bool export = false;
            // The export flag becomes "True" only in a single-process view where the row's ProcID
            // parses to a nonzero value and the shared label matches the web export label,
            // ignoring case; otherwise it is "False".
            if (procID != 0 && !isAllProcesses)
            {
                if (string.Equals(label, Resources.Management.lblWebExportLabel, StringComparison.InvariantCultureIgnoreCase))
                {
                    export = true;                  
                }
            }
            myrow["webExport"] = export.ToString();

            // Only status "0", which maps to the error text above, triggers a server call for the
            // error message. That message is HTML-stripped and XML-escaped before it is stored.
            if (procInstance.Status == "0")
            {
                int procInstId = Int32.Parse(myrow["ProcInstID"].ToString());
                string strError = mngServer.GetError(procID, procInstId);
                myrow["Error"] = System.Security.SecurityElement.Escape(SourceCode.WorkSpace.Web.Utilities.Utility.StripHTML(strError));
            }

            dt.Rows.Add(myrow);
        }
        #endregion
    }
}
