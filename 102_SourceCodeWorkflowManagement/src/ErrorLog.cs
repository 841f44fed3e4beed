/*
 * Carries one workflow error log record as serializable get/set properties, plus three loaders
 * that fetch related detail objects on demand from a WorkflowManagementServer. Each loader casts
 * its untyped argument to WorkflowManagementServer and calls DoRemoteSessionCall with a method
 * name and a key. It keeps the result only when it is not null, so a null reply leaves any earlier
 * value in place. The loaders do nothing unless ObjectID is positive, so ObjectID must be set
 * before they are called. Static members give the name of an embedded filter XML resource and open
 * a stream over it.
 */
using System;

namespace SourceCode.Workflow.Management
{
	[Serializable]
	public class ErrorLog
	{
		private int _procSetID;
		private string _codeID;
		/// <summary>
		/// Stays null until LoadCodeItem gets a non-null CodeItem back.
		/// </summary>
		private CodeItem _codeItem;
		private string _description;
		private DateTime _errorDate;
		private string _errorItemName;
		private int _id;
		/// <summary>
		/// Both IPC detail objects stay null until LoadIPCErrorDetails or LoadIPCReturnErrorDetails
		/// receives a non-null reply.
		/// </summary>
		private IPCErrorDetails _ipcErrorDetails;
		private IPCReturnErrorDetails _ipcReturnErrorDetails;
		private int _objectID;
		private int _procInstID;
		private int _procID;
		private int _executingProcID;
		private string _folio;
		private string _stackTrace;
		private DateTime _startDate;
		private string _typeDescription;
		private int _typeID;
		private string _processName;

        public string ProcessName
        {
            get { return _processName; }
            set { _processName = value; }
        }
	

        public int TypeID
        {
            get { return _typeID; }
            set { _typeID = value; }
        }

        public string StackTrace
        {
            get { return _stackTrace; }
            set { _stackTrace = value; }
        }
       

        public string TypeDescription
        {
            get { return _typeDescription; }
            set { _typeDescription = value; }
        }
	

        public int ProcInstID
        {
            get { return _procInstID; }
            set { _procInstID = value; }
        }
	

        public string Folio
        {
            get { return _folio; }
            set { _folio = value; }
        }
      

        public int ProcID
        {
            get { return _procID; }
            set { _procID = value; }
        }

        public int ExecutingProcID
        {
            get { return _executingProcID; }
            set { _executingProcID = value; }
        }
	
        public int ObjectID
        {
            get { return _objectID; }
            set { _objectID = value; }
        }
	

        public IPCReturnErrorDetails IPCReturnErrorDetails
        {
            get { return _ipcReturnErrorDetails; }
            set { _ipcReturnErrorDetails = value; }
        }
	

        public IPCErrorDetails IPCErrorDetails
        {
            get { return _ipcErrorDetails; }
            set { _ipcErrorDetails = value; }
        }
	

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
	
        public string ErrorItemName
        {
            get { return _errorItemName; }
            set { _errorItemName = value; }
        }
	
        public DateTime ErrorDate
        {
            get { return _errorDate; }
            set { _errorDate = value; }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }
        
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
       

        public CodeItem CodeItem
        {
            get { return _codeItem; }
            set { _codeItem = value; }
        }
	
        public int ProcSetID
        {
            get { return _procSetID; }
            set { _procSetID = value; }
        }
	
        public string CodeID
        {
            get { return _codeID; }
            set { _codeID = value; }
        }
	
        public ErrorLog()
        {}

        /// <summary>
        /// Looks up the CodeItem by CodeID, but only when ObjectID is positive. An argument that is
        /// not a WorkflowManagementServer makes the cast throw InvalidCastException, and the catch
        /// rethrows it.
        /// </summary>
        public void LoadCodeItem(object workflowManager)
        {
            try
            {
                WorkflowManagementServer wfm = (WorkflowManagementServer) workflowManager;
                if (this.ObjectID > 0)
                {
                    CodeItem ci = new CodeItem();
                    // The reply is cast directly. A reply of another type throws
                    // InvalidCastException, while a null reply passes the cast and is checked
                    // below.
                    ci = (CodeItem) wfm.DoRemoteSessionCall("GetCodeItem",new object[]{this.CodeID});
                    if (ci != null)
                    {
                        this.CodeItem = ci;
                    }
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Follows the same pattern as LoadCodeItem but is keyed by ObjectID. With ObjectID 0 or
        /// below, no remote call is made and IPCErrorDetails keeps its current value.
        /// </summary>
        public void LoadIPCErrorDetails(object workflowManager)
        {
            try
            {
                WorkflowManagementServer wfm = (WorkflowManagementServer) workflowManager;
                if (this.ObjectID > 0)
                {
                    IPCErrorDetails ied = new IPCErrorDetails();
                    ied = (IPCErrorDetails) wfm.DoRemoteSessionCall("GetIPCErrorDetails",new object[]{this.ObjectID});
                    if (ied != null)
                    {
                        this.IPCErrorDetails = ied;
                    }
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Mirrors LoadIPCErrorDetails for the return-side details, under the same ObjectID guard
        /// and the same rule of keeping the old value on a null reply.
        /// </summary>
        public void LoadIPCReturnErrorDetails(object workflowManager)
        {
            try
            {
                WorkflowManagementServer wfm = (WorkflowManagementServer) workflowManager;
                if (this.ObjectID > 0)
                {
                    IPCReturnErrorDetails ied = new IPCReturnErrorDetails();
                    ied = (IPCReturnErrorDetails) wfm.DoRemoteSessionCall("GetIPCReturnErrorDetails",new object[]{this.ObjectID});
                    if (ied != null)
                    {
                        this.IPCReturnErrorDetails = ied;
                    }
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

		/// <summary>
		/// Opens the embedded resource named by GetAssemblyName in this assembly;
		/// GetManifestResourceStream returns null if no resource has that name.
		/// </summary>
		public static System.IO.Stream GetManifestResourceStream()
		{
			return System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(GetAssemblyName());
		}

		/// <summary>
		/// Takes the filter XML from the Resources class's ErrorFilters member rather than from the
		/// manifest stream above.
		/// </summary>
		public static string FilterXML
		{
			get
			{
				return Resources.ErrorFilters.ToString();
			}
		}

		/// <summary>
		/// Returns the manifest resource name that GetManifestResourceStream uses, not an assembly
		/// name.
		/// </summary>
		public static string GetAssemblyName()
		{
			return "SourceCode.Workflow.Management.Error.Xml.Filters.xml";
		}

		/// <summary>
		/// Property form of GetAssemblyName; both return the same fixed string.
		/// </summary>
		public static string AssemblyName
		{
			get
			{
				return GetAssemblyName();
			}
		}
	}
}
