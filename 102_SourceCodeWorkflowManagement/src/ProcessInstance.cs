/*
 * Describes one running or finished instance of a workflow process: its IDs, status text, dates,
 * originator, priority and folio, plus a Process object that can be fetched on demand.
 * LoadInstanceProcess asks the workflow server for that process by ProcID and keeps the result
 * only when one comes back. Static members give the resource name and the content of the process
 * instance filter XML. Columns numbers the instance fields for column-based access.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
namespace SourceCode.Workflow.Management
{
    [Serializable]
    public class ProcessInstance
    {
        /// <summary>
        /// Null until a caller sets it or LoadInstanceProcess fills it.
        /// </summary>
        private Process _process;
        public Process Process
        {
            get
            {
                return _process;
            }
            set
            {
                _process = value;
            }
        }
        public int ProcSetID
        {
            get
            {
                return _procSetID;
            }
            set
            {
                _procSetID = value;
            }
        }
        public int ExecutingProcID
        {
            get
            {
                return _executingProcID;
            }
            set
            {
                _executingProcID = value;
            }
        }
        public Guid ProcGuid
        {
            get
            {
                return _procGuid;
            }
            set
            {
                _procGuid = value;
            }
        }

        /// <summary>
        /// Kept as free text, not as Process.ProcessStatus.
        /// </summary>
        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }

        public System.DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                _startDate = value;
            }
        }

        public string ProcSetFullName
        {
            get
            {
                return _procSetFullName;
            }
            set
            {
                _procSetFullName = value;
            }
        }
        public int ProcID
        {
            get
            {
                return _procID;
            }
            set
            {
                _procID = value;
            }
        }
        public int Priority
        {
            get
            {
                return _priority;
            }
            set
            {
                _priority = value;
            }
        }
        public string Originator
        {
            get
            {
                return _originator;
            }
            set
            {
                _originator = value;
            }
        }
        public int ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public System.DateTime FinishDate
        {
            get
            {
                return _finishDate;
            }
            set
            {
                _finishDate = value;
            }
        }
        public int ExpectedDuration
        {
            get
            {
                return _expectedDuration;
            }
            set
            {
                _expectedDuration = value;
            }
        }
        public string Folio
        {
            get { return _folio; }
            set { _folio = value; }
        }

        /// <summary>
        /// Leaves every field at its default: 0 for numbers, null for strings, DateTime.MinValue
        /// for dates and Guid.Empty.
        /// </summary>
        public ProcessInstance()
        {
        }

        /// <summary>
        /// Returns null when the executing assembly embeds no resource with the name from
        /// GetAssemblyName.
        /// </summary>
        public static Stream GetManifestResourceStream()
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(GetAssemblyName());
        }

        public static string FilterXML
        {
            get
            {
                return Resources.ProcInsFilters.ToString();
            }
        }

        /// <summary>
        /// Returns the manifest resource name of the instance filter XML, not an assembly name; it
        /// sits under the same Process.Xml path as the process filters.
        /// </summary>
        public static string GetAssemblyName()
        {
            return "SourceCode.Workflow.Management.Process.Xml.ProcInsFilters.xml";
        }

        public static string AssemblyName
        {
            get
            {
                return GetAssemblyName();
            }
        }

        /// <summary>
        /// No call is made when workflowServer is null or ProcID is 0 or less, so Process keeps its
        /// current value.
        /// </summary>
        public void LoadInstanceProcess(WorkflowManagementServer workflowServer)
        {
            try
            {
                if (workflowServer != null && ProcID > 0)
                {
                    Process proc = new Process();
                    object[] args = new object[1];
                    args[0] = ProcID;
                    // Calls the remote GetProcess with ProcID as its one argument; a result that
                    // is not a Process throws InvalidCastException.
                    proc = (Process)(workflowServer.DoRemoteSessionCall("GetProcess", args));
                    if (proc != null)
                    {
                        // A null result leaves the earlier Process in place.
                        Process = proc;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures, cast errors included, go back to the caller unchanged in type.
                throw ex;
            }
        }
        private int _expectedDuration;
        private System.DateTime _finishDate;
        private int _id;
        private string _originator;
        private int _priority;
        private int _procID;
        private int _executingProcID;
        private string _procSetFullName;
        private System.DateTime _startDate;
        private string _status;
        private int _procSetID;
        private Guid _procGuid;
        private string _folio;

        /// <summary>
        /// Positions 0 to 13 follow neither the property order nor the field order, for example
        /// Folio is 0 and ExecutingProcID is 13, so map columns by name.
        /// </summary>
        public enum Columns : int
        {
            Folio = 0
            , ExpectedDuration = 1
            , FinishDate = 2
            , Id = 3
            , Originator = 4
            , Priority = 5
            , ProcID = 6
            , ProcSetFullName = 7
            , StartDate = 8
            , Status = 9
            , ProcSetID = 10
            , ProcGuid = 11
            , Process = 12
            , ExecutingProcID = 13
        }
    }
}
