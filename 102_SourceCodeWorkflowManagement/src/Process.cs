/*
 * Describes one version of a workflow process definition: its IDs, version details, owners and
 * exported source, plus collections for activities, data fields, XML fields and instances. The
 * constructor creates each collection empty. The Load methods later replace a collection, or
 * Source, with a result fetched through WorkflowManagementServer.DoRemoteSessionCall under a
 * string call name. Each Load method comes as a pair of overloads, one taking object and casting
 * it. They make no call unless ProcID is above zero, and they replace a value only when the server
 * returns non-null, so a call that returns nothing leaves the earlier data in place.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
namespace SourceCode.Workflow.Management
{
    [Serializable]
    public class Process
    {
        /// <summary>
        /// Stays null until a caller sets BusinessOwner; neither the constructor nor any loader
        /// fills it.
        /// </summary>
        private string _businessOwner = null;
        private bool _defaultVersion;

        private int _procID;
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

        private Guid _procGuid;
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
        /// Only the constructor assigns this, through the private setter.
        /// </summary>
        private Activities _activities;
		public Activities Activities
		{
			get
			{
				return _activities;
			}
			private set
			{
				_activities = value;
			}
        }
        
        private ProcessDataFields _dataFields;
        public ProcessDataFields DataFields
        {
            get
            {
                return _dataFields;
            }
            // Internal setter: outside this assembly DataFields can only be replaced through
            // LoadDataFields.
            internal set
            {
                _dataFields = value;
            }
        }
        private ProcessXMLFields _xmlFields;
        public ProcessXMLFields XMLFields
        {
            get
            {
                return _xmlFields;
            }
            internal set
            {
                _xmlFields = value;
            }
        }
        private ProcessInstances _instances;
        public ProcessInstances Instances
        {
            get
            {
                return _instances;
            }
            internal set
            {
                _instances = value;
            }
        }

        /// <summary>
        /// Creating the collections here means they are not null before any Load call; Source
        /// starts null until LoadExportSource receives bytes.
        /// </summary>
        public Process()
		{
			Activities = new Activities();
			Instances = new ProcessInstances();
			XMLFields = new ProcessXMLFields();
            DataFields = new ProcessDataFields();
            Source = null;
        }

        /// <summary>
        /// Looks up, in this assembly, the embedded resource named by GetAssemblyName; the result
        /// is null when no resource of that name is embedded.
        /// </summary>
        public static Stream GetManifestResourceStream()
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(GetAssemblyName());
        }
        
        public static string FilterXML
        {
            get
            {
                // Reads the ProcessFilters entry of the Resources class rather than going through
                // GetManifestResourceStream.
                return Resources.ProcessFilters.ToString();
            }
        }

        /// <summary>
        /// Returns the full manifest resource name of the process filter XML, which
        /// GetManifestResourceStream and AssemblyName both use.
        /// </summary>
        public static string GetAssemblyName()
        {
            return "SourceCode.Workflow.Management.Process.Xml.ProcessFilters.xml";
        }

        public static string AssemblyName
        {
            get
            {
                return GetAssemblyName();
            }
        }
  
        /// <summary>
        /// Works like the typed overload below; an argument that is not a WorkflowManagementServer
        /// throws InvalidCastException at the cast, which the catch rethrows.
        /// </summary>
        public void LoadDataFields(object workflowManager)
        {
            try
            {
                WorkflowManagementServer workflowMgr = ((WorkflowManagementServer)workflowManager);
                // A ProcID of zero or less makes no remote call and leaves DataFields unchanged.
                if (this.ProcID > 0)
                {
                    ProcessDataFields pdf = new ProcessDataFields();
                    object[] args = new object[1];
                    args[0] = this.ProcID;
                    // GetProcessDataFields is called with ProcID as its only argument; a result of
                    // any other type throws InvalidCastException, while null passes the cast.
                    pdf = (ProcessDataFields)(workflowMgr.DoRemoteSessionCall("GetProcessDataFields", args));
                    if (pdf != null)
                    {
                        // Only a non-null result replaces DataFields, so a failed lookup keeps the
                        // collection that was there before, such as the empty one from the
                        // constructor.
                        this.DataFields = pdf;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, cast errors included, goes back to the caller; nothing is handled
                // here.
                throw ex;
            }
        }

        /// <summary>
        /// Typed overload with the same flow: check ProcID, call GetProcessDataFields, keep a
        /// non-null result.
        /// </summary>
        public void LoadDataFields(WorkflowManagementServer workflowManager)
        {
            try
            {
                if (this.ProcID > 0)
                {
                    ProcessDataFields pdf = new ProcessDataFields();
                    object[] args = new object[1];
                    args[0] = this.ProcID;
                    pdf = (ProcessDataFields)(workflowManager.DoRemoteSessionCall("GetProcessDataFields", args));
                    if (pdf != null)
                    {
                        this.DataFields = pdf;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same pattern for instances; a null workflowManager casts to null and then fails with
        /// NullReferenceException only when ProcID is above zero.
        /// </summary>
        public void LoadInstances(object workflowManager)
        {
            try
            {
                WorkflowManagementServer workflowMgr = ((WorkflowManagementServer)workflowManager);
                if (this.ProcID > 0)
                {
                    ProcessInstances pi = new ProcessInstances();
                    object[] args = new object[2];
                    args[0] = this.ProcID;
                    // GetProcessInstances takes two arguments: ProcID first and an empty string
                    // second.
                    args[1] = string.Empty;
                    pi = (ProcessInstances)(workflowMgr.DoRemoteSessionCall("GetProcessInstances", args));
                    if (pi != null)
                    {
                        // A null result leaves Instances as it was, for example the empty
                        // collection from the constructor.
                        this.Instances = pi;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Typed overload of LoadInstances with the same two arguments and the same non-null rule.
        /// </summary>
        public void LoadInstances(WorkflowManagementServer workflowManager)
        {
            try
            {
                if (this.ProcID > 0)
                {
                    ProcessInstances pi = new ProcessInstances();
                    object[] args = new object[2];
                    args[0] = this.ProcID;
                    args[1] = string.Empty;
                    pi = (ProcessInstances)(workflowManager.DoRemoteSessionCall("GetProcessInstances", args));
                    if (pi != null)
                    {
                        this.Instances = pi;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void LoadXmlFields(object workflowManager)
        {
            try
            {
                WorkflowManagementServer workflowMgr = ((WorkflowManagementServer)workflowManager);
                if (this.ProcID > 0)
                {
                    ProcessXMLFields pxf = new ProcessXMLFields();
                    object[] args = new object[1];
                    args[0] = this.ProcID;
                    // GetProcessXMLFields takes ProcID as its only argument, like
                    // GetProcessDataFields.
                    pxf = (ProcessXMLFields)(workflowMgr.DoRemoteSessionCall("GetProcessXMLFields", args));
                    if (pxf != null)
                    {
                        this.XMLFields = pxf;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Typed overload of LoadXmlFields; XMLFields changes only when the server returns a
        /// non-null ProcessXMLFields.
        /// </summary>
        public void LoadXmlFields(WorkflowManagementServer workflowManager)
        {
            try
            {
                if (this.ProcID > 0)
                {
                    ProcessXMLFields pxf = new ProcessXMLFields();
                    object[] args = new object[1];
                    args[0] = this.ProcID;
                    pxf = (ProcessXMLFields)(workflowManager.DoRemoteSessionCall("GetProcessXMLFields", args));
                    if (pxf != null)
                    {
                        this.XMLFields = pxf;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fetches the exported source bytes for this version; both ProcID and the procSetID
        /// argument must be above zero, while ExportID is sent as it stands, 0 if it was never set.
        /// </summary>
        public void LoadExportSource(object workflowManager, int procSetID)
        {
            try
            {
                WorkflowManagementServer workflowMgr = ((WorkflowManagementServer)workflowManager);
                if ((this.ProcID > 0) && (procSetID > 0))
                {
                    Byte[] procSource = null;
                    object[] args = new object[2];
                    // The order of the arguments matters to the remote call: the process set ID
                    // first, then ExportID; the instance's own ProcSetID property is not used
                    // here.
                    args[0] = procSetID;
                    args[1] = this.ExportID;
                    procSource = (Byte[])(workflowMgr.DoRemoteSessionCall("GetExportSource", args));
                    if (procSource != null)
                    {
                        // Only a non-null byte array replaces Source, so Source stays null after a
                        // call that returned nothing.
                        this.Source = procSource;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Typed overload of LoadExportSource with the same two-ID check and argument order.
        /// </summary>
        public void LoadExportSource(WorkflowManagementServer workflowManager, int procSetID)
        {
            try
            {
                if ((this.ProcID > 0) && (procSetID > 0))
                {
                    Byte[] procSource = null;
                    object[] args = new object[2];
                    args[0] = procSetID;
                    args[1] = this.ExportID;
                    procSource = (Byte[])(workflowManager.DoRemoteSessionCall("GetExportSource", args));
                    if (procSource != null)
                    {
                        this.Source = procSource;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// FullName starts as an empty string; every other string field below starts null and every
        /// number starts at 0.
        /// </summary>
        private string _fullName = string.Empty;
        private string _exportUser;
        private string _metaData;
        private int _priority;
        private string _technicalOwner;
        private DateTime _versionDate;
        private int _versionNumber;
        private string _versionLabel;
        private string _versionDesc;
        private Byte[] _source;
        private int _expectedDuration;
        private int _exportID;
        private int _procSetID;
        public int ProcSetID
        {
            get { return _procSetID; }
            set	{ _procSetID = value; }
        }
        public string FullName
        {
            get { return _fullName; }
            set	{ this._fullName = value; }
        }
        public int ExportID
        {
            get { return _exportID; }
            set	{ _exportID = value; }
        }
        public Byte[] Source
        {
            get { return _source; }
            set	{ _source = value; }
        }
        public string VersionDesc
        {
            get { return _versionDesc; }
            set	{ _versionDesc = value; }
        }
        public string VersionLabel
        {
            get { return _versionLabel; }
            set	{ _versionLabel = value; }
        }
        public int VersionNumber
        {
            get { return _versionNumber; }
            set	{ _versionNumber = value; }
        }
        public DateTime VersionDate
        {
            get { return _versionDate; }
            set	{ _versionDate = value; }
        }
        public string TechnicalOwner
        {
            get { return _technicalOwner; }
            set	{ _technicalOwner = value; }
        }
        public int Priority
        {
            get { return _priority; }
            set	{ _priority = value; }
        }
        public string MetaData
        {
            get { return _metaData; }
            set	{ _metaData = value; }
        }
        public string ExportUser
        {
            get { return _exportUser; }
            set	{ _exportUser = value; }
        }
        public int ExpectedDuration
        {
            get { return _expectedDuration; }
            set	{ _expectedDuration = value; }
        }

        /// <summary>
        /// Numbered from Error at 0, so Running is 1, Active 2, Complete 3, Stopped 4 and Deleted
        /// 5.
        /// </summary>
        public enum ProcessStatus
        {
            Error = 0,
            Running,
            Active,
            Complete,
            Stopped,
            Deleted
        }

        /// <summary>
        /// Column positions 0 to 6 for a process version row: version number, label, description,
        /// date, source, user and default flag.
        /// </summary>
        public enum Columns : int
        {
            VersionNumber = 0
            , Label = 1
            , Desc = 2
            , Date = 3
            , Source = 4
            , User = 5
            , Default = 6
        }

        public string BusinessOwner
        {
            get
            {
                return _businessOwner;
            }
            set
            {
                _businessOwner = value;
            }
        }
        public bool DefaultVersion
        {
            get
            {
                return _defaultVersion;
            }
            set
            {
                _defaultVersion = value;
            }
        }
    }
}
