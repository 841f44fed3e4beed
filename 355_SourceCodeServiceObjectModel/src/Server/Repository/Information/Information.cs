using System;
using System.IO;
using System.Net;
using System.Runtime.Remoting;
using System.Xml.Serialization;
using System.Collections;

using SourceCode.ServiceObjectModel.Core.Configuration;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Generics;
using SourceCode.ServiceObjectModel.Core.Remoting.Protocols;
using SourceCode.ServiceObjectModel.Core.Remoting.Channels;
using SourceCode.ServiceObjectModel.Server.Runtime.Backend;
using SourceCode.ServiceObjectModel.Core.Metadata;

namespace SourceCode.ServiceObjectModel.Server.Repository.Information
{
    #region ### ServiceObjectModelNetworkCredential: Class ###

    /// <summary>
    /// Class to keep Username, Password and Domainname of a User
    /// </summary>
    [Serializable]
    public class ServiceObjectModelNetworkCredential
    {
        #region ### NetworkCredential static to retrieve a .NET Credential out of this ###

        /// <summary>
        /// Method to retrieve a .NET NetworkCredential Object out of this.
        /// If the Domain name is an empty string or null, this part will be excluded
        /// to prevent the .NET Credential make out a user and a _domainuser
        /// </summary>
        /// <param name="nc">Instance of this NetworkCredential</param>
        /// <returns></returns>
        public static NetworkCredential GetSystemNetworkCredentials(ServiceObjectModelNetworkCredential nc)
        {
            // A null wrapper gives a null result rather than an empty credential, so callers must
            // check before using it.
            if (nc == null) return null;
            // 1. If no Domainname is set, return a credential out of _username and _password
            if (nc.Domain == null || (nc.Domain.Trim() == "")) return new NetworkCredential(nc.Username, nc.Password);
            // 2. return a credential object with all parameters
            return new NetworkCredential(nc.Username, nc.Password, nc.Domain);
        }

        #endregion

        // private data fields
        private string _Username;
        private string _Password;
        private string _Domain;

        #region ### Accessor methods ###

        /// <summary>
        /// Accessor to the Username.
        /// </summary>
        public string Username
        {
            get { return _Username; }
            set { _Username = value; }
        }

        /// <summary>
        /// Accessor to the Password.
        /// </summary>
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        /// <summary>
        /// Accessor to the Domain.
        /// </summary>
        public string Domain
        {
            get { return _Domain; }
            set { _Domain = value; }
        }

        #endregion
    }

    #endregion

    #region ### ServiceObjectModelServerInformation: Class ###

    /// <summary>
    /// Holds the Information about the server
    /// </summary>
    [Serializable]
    public class ServiceObjectModelServerInformation
    {
        // private data fields
        private ServiceObjectModelNetworkCredential _NetworkCredentials;
        private bool _isConnected;
        private string _name;
        private string _computername;
        private long _port;
        private bool _isClustered;
        private string _clustername;
        private int _defaultDestination;
        private string _defaultLanguage;
        private bool _protocollingEnabled;
        private DeveloperInfo _developerInfo;

        /// <summary>
        /// The lists start out empty rather than null, so reading code can enumerate them without a
        /// null check. A setter can still replace them with null.
        /// </summary>
        private ArrayList _componenttemplates = new ArrayList();
        private ArrayList _components = new ArrayList();
        private ArrayList _applicationservers = new ArrayList();
        private ArrayList _connectors = new ArrayList();
        private ArrayList _foreignCoordinators = new ArrayList();
        private ArrayList _functionFilter = new ArrayList();

        #region Accessor methods

        /// <summary>
        /// Accessor to the NetworkCredentials-Variable
        /// </summary>
        public ServiceObjectModelNetworkCredential NetworkCredentials
        {
            get { return _NetworkCredentials; }
            set { _NetworkCredentials = value; }
        }

        /// <summary>
        /// Accessor to the IsConnected-Variable
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
            set { _isConnected = value; }
        }

        /// <summary>
        /// Accessor to the Name-Variable
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Accessor to the ComputerName-Variable
        /// </summary>
        public string ComputerName
        {
            get { return _computername; }
            set { _computername = value; }
        }

        /// <summary>
        /// Accessor to the Port-Variable
        /// </summary>
        public long Port
        {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// Accessor to the IsClustered-Variable
        /// </summary>
        public bool IsClustered
        {
            get { return _isClustered; }
            set { _isClustered = value; }
        }

        /// <summary>
        /// Accessor to the clustername-Variable
        /// </summary>
        public string ClusterName
        {
            get { return _clustername; }
            set { _clustername = value; }
        }

        /// <summary>
        /// Nr. of the target system, that will be contacted, when a new object via native
        /// connector (that was running in this process) has been created
        /// </summary>
        public int DefaultDestination
        {
            get { return _defaultDestination; }
            set { _defaultDestination = value; }
        }

        /// <summary>
        /// Accessor to the standard language of the Service Object Model Server
        /// </summary>
        public string DefaultLanguage
        {
            get { return _defaultLanguage; }
            set { _defaultLanguage = value; }
        }

        /// <summary>
        /// Accessor to the ProtocollingEnabled-Variable
        /// </summary>
        public bool ProtocollingEnabled
        {
            get { return _protocollingEnabled; }
            set { _protocollingEnabled = value; }
        }

        /// <summary>
        /// Accessor to the DeveloperInfo-Class
        /// </summary>
        public DeveloperInfo DeveloperInfo
        {
            get { return _developerInfo; }
            set { _developerInfo = value; }
        }

        /// <summary>
        /// Accessor to the ComponentTemplates-Variable
        /// </summary>
        [XmlArray("ComponentTemplates")]
        [XmlArrayItem("ComponentTemplate", typeof(ComponentTemplate))]
        public ArrayList ComponentTemplates
        {
            get { return _componenttemplates; }
            set { _componenttemplates = value; }
        }

        /// <summary>
        /// Accessor to the Components-Variable
        /// </summary>
        [XmlArray("Components")]
        [XmlArrayItem("Component", typeof(Component))]
        public ArrayList Components
        {
            get { return _components; }
            set { _components = value; }
        }

        /// <summary>
        /// Accessor to the ApplicationServers-Variable
        /// </summary>
        [XmlArray("Servers")]
        [XmlArrayItem("Server", typeof(ApplicationServer))]
        public ArrayList ApplicationServers
        {
            get { return _applicationservers; }
            set { _applicationservers = value; }
        }

        /// <summary>
        /// Accessor to the Connectors-Variable
        /// </summary>
        [XmlArray("Connectors")]
        [XmlArrayItem("Connector", typeof(Connector))]
        public ArrayList Connectors
        {
            get { return _connectors; }
            set { _connectors = value; }
        }

        /// <summary>
        /// Accessor for the Foreign Coordinators which should run as a router
        /// </summary>
        [XmlArray("iNetCoordinators")]
        [XmlArrayItem("iNetCoordinator", typeof(ForeignCoordinator))]
        public ArrayList ForeignCoordinators
        {
            get { return _foreignCoordinators; }
            set { _foreignCoordinators = value; }
        }

        /// <summary>
        /// Accessor to the Function Filter
        /// </summary>
        [XmlArray("FunctionFilterCollection")]
        [XmlArrayItem("FunctionFilter", typeof(FunctionFilter))]
        public ArrayList FunctionFilterCollection
        {
            get { return _functionFilter; }
            set { _functionFilter = value; }
        }

        #endregion
    }

    #endregion

    #region ### FunctionFilter: Class ###

    /// <summary>
    /// Class that holds the Variables to filter the Functions that are configured for the connectors
    /// </summary>
    [Serializable]
    public class FunctionFilter
    {
        #region FunctionFilter Class Members
        /// <summary>
        /// Id is separate from Filtername. The filter is assigned to a destination by its unique
        /// name.
        /// </summary>
        private int _id;

        // FILTERTYPE_NO_FILTER = 1:	
        //		Normal Behaviour. All Functions that are exposed through the Connectors are available 

        // FILTERTYPE_WHITE_LIST = 2: 
        //		This Function Filter is a White List. Only the Functions that are           
        //		exactly listed in this Function Filter, will be connected. 
        //		The Function parameter can contain asterisks (*) to cover a bunch of similar functions
        //		All Function names to connect must be separated by one space!

        // FILTERTYPE_BLACK_LIST = 3: 
        //		This Function Filter is a Black List. All Functions and their 
        //		Assigned Groups are exposed through the Connectors except the Functions that are 
        //		exactly listed in this Function Filter
        //		The Function parameter can contain asterisks (*) to cover a bunch of similar functions
        //		All Function names to connect must be separated by one space!

        // FILTERTYPE_NO_LIST = 4: 
        //		This Function Filter is static. All Functions are exposed through the Connectors!

        private int _filtertype;

        // Name of the Function Filter 
        //		e.g. FILTER_ALL, FILTER_REPORTING, FILTER_CENTRAL, ...
        //		must be unique to be able to be assigned to a destination
        //		Name allowed only a-z, A-Z, 0-9 and the special '_' (underline), 
        //		no other special charaters
        private string _filtername = string.Empty;
        
        //		function name of a single function 
        //		OR		list of functions that are separated by one space.
        //				In FILTERTYPE_WHITE_LIST: 
        //					only executes the functions that are exactly listed (multiple names separated by one space)
        //				In FILTERTYPE_BLACK_LIST: 
        //					All functions and their assigned groups given are not executed!
        //		see below for rules how to define the functions
        private string _functionname = string.Empty;
        
        // groupname can be a list of groupnames separated by space 
        //		and is the result of the group segmentation
        // GROUPNAME has only to be set in FILTERTYPE_WHITE_LIST and FILTERTYPE_BLACK_LIST
        private string _groupname = string.Empty;

        //	workspace Name of the Repository Workspace that holds the object to search for
        private string _workspace = string.Empty;

        //	variant Name of the Repository Variant that holds the object to search for
        private string _variant = string.Empty;
        #endregion
        #region FunctionFilter Accessor methods

        /// <summary>
        /// Accessor to the Id-Variable
        /// </summary>
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Accessor to the Filtertype-Variable
        /// </summary>
        public int Filtertype
        {
            get { return _filtertype; }
            set { _filtertype = value; }
        }

        /// <summary>
        /// Accessor to the Filtername-Variable
        /// </summary>
        public string Filtername
        {
            get { return _filtername; }
            set { _filtername = value; }
        }

        /// <summary>
        /// Accessor to the Functionname-Variable
        /// </summary>
        public string Functionname
        {
            get { return _functionname; }
            set { _functionname = value; }
        }

        /// <summary>
        /// Accessor to the Groupname-Variable
        /// </summary>
        public string Groupname
        {
            get { return _groupname; }
            set { _groupname = value; }
        }

        /// <summary>
        /// Accessor to the Workspace-Variable
        /// </summary>
        public string Workspace
        {
            get { return _workspace; }
            set { _workspace = value; }
        }

        /// <summary>
        /// Accessor to the Variant-Variable
        /// </summary>
        public string Variant
        {
            get { return _variant; }
            set { _variant = value; }
        }

        /// <summary>
        /// When set, the filter comes from the configuration file and is kept out of database
        /// storage.
        /// </summary>
        private bool _readOnly;

        /// <summary>
        /// Indicator that shows that the Function Filter 
        /// is installed through the iNetConfig.xml file and
        /// therefor will not be stored to the SQL Server
        /// </summary>
        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; }
        }

        #endregion
    }

    #endregion

    #region ### DeveloperInfo: Class ###

    /// <summary>
    /// Class to keep the DeveloperInfo
    /// </summary>
    [Serializable]
    public class DeveloperInfo
    {
        private int _defaultprojecttype;
        private string _customnamespace;
        private bool _beautifynames;

        #region Accessor methods

        /// <summary>
        /// Accessor to _defaultprojecttype
        /// </summary>
        public int DefaultProjectType
        {
            get { return _defaultprojecttype; }
            set { _defaultprojecttype = value; }
        }

        /// <summary>
        /// Accessor to _customnamespace
        /// </summary>
        public string Customnamespace
        {
            get { return _customnamespace; }
            set { _customnamespace = value; }
        }

        /// <summary>
        /// Accessor to _beautifynames
        /// </summary>
        public bool BeautifyNames
        {
            get { return _beautifynames; }
            set { _beautifynames = value; }
        }

        #endregion
    }

    #endregion

    #region ### ApplicationServer: Class ###

    /// <summary>
    /// Class to hold the Information about the Application Servers
    /// </summary>
    [Serializable]
    public class ApplicationServer
    {
        private string _name;
        private ArrayList _instances = new ArrayList();

        #region Accessor methods

        /// <summary>
        /// Accessor to the Name-Variable
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Accessor to the Instances-Variable
        /// </summary>
        [XmlArray("Instances")]
        [XmlArrayItem("Instance", typeof(ApplicationInstance))]
        public ArrayList Instances
        {
            get { return _instances; }
            set { _instances = value; }
        }

        #endregion
    }

    #endregion

    #region ### ApplicationInstance: Class ###

    /// <summary>
    /// Class to hold the Information about the Application Instances
    /// </summary>
    [Serializable]
    public class ApplicationBaseService
    {
        private bool _isService;
        private int _Id;
        private int _DestinationId;
        private string _Description;
        private bool _AccessEnabled;

        #region Accessor methods

        /// <summary>
        /// Indicates wether this Method is marked for service
        /// </summary>
        public bool IsService
        {
            get { return _isService; }
            set { _isService = value; }
        }

        /// <summary>
        /// Accessor to the internal Id of the Application Instance
        /// </summary>
        public int Id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        /// <summary>
        /// Accessor to the Internal SQL ID of this Destination
        /// </summary>
        public int DestinationId
        {
            get { return _DestinationId; }
            set { _DestinationId = value; }
        }

        /// <summary>
        /// Accessor to the Description-Variable
        /// </summary>
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        /// <summary>
        /// Accessor to the AccessEnabled-Variable
        /// </summary>
        public bool AccessEnabled
        {
            get { return _AccessEnabled; }
            set { _AccessEnabled = value; }
        }

        #endregion
    }

    /// <summary>
    /// One method entry. ParentServiceId ties it to the ApplicationService that lists it.
    /// </summary>
    [Serializable]
    public class ApplicationMethod : ApplicationBaseService
    {
        private int _parentServiceId;
        private string _MethodName;

        public int ParentServiceId
        {
            get { return _parentServiceId; }
            set { _parentServiceId = value; } 
        }

        public string MethodName
        {
            get { return _MethodName; }
            set { _MethodName = value; }
        }
    }

    /// <summary>
    /// A service exposed by a component. Its Methods list holds only ApplicationMethod items for
    /// XML.
    /// </summary>
    [Serializable]
    public class ApplicationService : ApplicationBaseService
    {
        private string _ModuleName;

        public string ModuleName
        {
            get { return _ModuleName; }
            set { _ModuleName = value; }
        }

        private ArrayList _methods = new ArrayList();
        /// <summary>
        /// Accessor to the Modules-Variable
        /// </summary>
        [XmlArray("Methods")]
        [XmlArrayItem("Method", typeof(ApplicationMethod))]
        public ArrayList Methods
        {
            get { return _methods; }
            set { _methods = value; }
        }
    }

    /// <summary>
    /// Holds the application instance component details
    /// </summary>
    [Serializable]
    public class ApplicationComponent : ApplicationBaseService
    {
        #region Private Member Variables

        private int _CodebaseId;
        private string _Filename;
        private ComponentInformation _Metadata;
        private ArrayList _services = new ArrayList();

        #endregion

        #region Public Accessors

        /// <summary>
        /// Component template code base id. This is upgraded and point to the 
        /// upgraded component template id.
        /// </summary>
        public int CodebaseId
        {
            get { return _CodebaseId; }
            set { _CodebaseId = value; }
        }

        /// <summary>
        /// Component template filename
        /// </summary>
        public string Filename
        {
            get { return _Filename; }
            set { _Filename = value; }
        }

        /// <summary>
        /// Component template metadata.This value may vary depending on what
        /// the managed component for.
        /// </summary>
        public ComponentInformation Metadata
        {
            get { return _Metadata; }
            set { _Metadata = value; }
        }

        /// <summary>
        /// List of services the component exposes.
        /// </summary>
        [XmlArray("Services")]
        [XmlArrayItem("Service", typeof(ApplicationService))]
        public ArrayList Services
        {
            get { return _services; }
            set { _services = value; }
        }

        #endregion 
    }

    /// <summary>
    /// Class to hold the Information about the Application Instances
    /// </summary>
    [Serializable]
    public class ApplicationInstance
    {
        private string _name;
        private int _id;
        private ArrayList _components = new ArrayList();
        private bool _AccessEnabled;

        #region Accessor methods

        /// <summary>
        /// Accessor to the name of the Application Instance
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Accessor to the internal Id of the Application Instance
        /// </summary>
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// AccessEnabledIndicates
        /// </summary>
        public bool AccessEnabled
        {
            get { return _AccessEnabled; }
            set { _AccessEnabled = value; }
        }

        /// <summary>
        /// Linear search with an exact, case-sensitive string compare. It returns the first
        /// template with that Guid, or null when none matches or the list is empty. A null Guid
        /// matches a template whose Guid is also null.
        /// </summary>
        public ComponentTemplate FindByComponentGuid(string Guid)
        {
            foreach (ComponentTemplate ct in Components)
            {
                if (ct.Guid == Guid)
                {
                    return ct;
                }
            }
            return null;
        }

        /// <summary>
        /// Accessor to the Components-Variable
        /// </summary>
        [XmlArray("Components")]
        [XmlArrayItem("Component", typeof(ComponentTemplate))]
        public ArrayList Components
        {
            get { return _components; }
            set { _components = value; }
        }

        #endregion
    }

    #endregion

    #region ### Connector: Class ###

    /// <summary>
    /// Class to hold the Information about the Connectors
    /// </summary>
    [Serializable]
    public class Connector
    {
        private string _name;
        private string _proxypath;
        private ArrayList _destclasses = new ArrayList();
        #region Accessor methods

        /// <summary>
        /// Accessor to the Name-Variable
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Accessor to the Proxypath-Variable
        /// </summary>
        public string Proxypath
        {
            get { return _proxypath; }
            set { _proxypath = value; }
        }

        /// <summary>
        /// Accessor to the DestinationClasses-Variable
        /// </summary>
        [XmlArray("DestinationClasses")]
        [XmlArrayItem("DestinationClass", typeof(Systemclass))]
        public ArrayList DestinationClasses
        {
            get { return _destclasses; }
            set { _destclasses = value; }
        }

        #endregion
    }

    #endregion

    #region ### Systemclass: Class ###

    /// <summary>
    /// Class to hold the Information about the System classes
    /// </summary>
    [Serializable]
    public class Systemclass
    {
        private string _name;
        private ArrayList _destinations = new ArrayList();
        #region Accessor methods

        /// <summary>
        /// Accessor to the Name-Variable
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Accessor to the Destinations-Variable
        /// </summary>
        [XmlArray("Destinations")]
        [XmlArrayItem("Destination", typeof(Destination))]
        public ArrayList Destinations
        {
            get { return _destinations; }
            set { _destinations = value; }
        }

        #endregion
    }

    #endregion

    #region ### Destination: Class ###

    /// <summary>
    /// One identifier and value pair stored in a Destination's Settings list.
    /// </summary>
    [Serializable]
    public class DestinationSetting
    {
        private string _Identifier;
        private string _Value;

        public string Identifier
        {
            get { return _Identifier; }
            set { _Identifier = value; }
        }

        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
    }

    /// <summary>
    /// Class to hold the Information about the Destinations
    /// </summary>
    [Serializable]
    public class Destination
    {
        private int _sqlid;
        private string _name;
        private bool _shareWithOthers;
        private ArrayList _settings = new ArrayList();

        #region Accessor methods

        /// <summary>
        /// The internal SqlId of this Destination
        /// </summary>
        public int SqlId
        {
            get { return _sqlid; }
            set { _sqlid = value; }
        }

        /// <summary>
        /// Accessor to the Name-Variable
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Accessor to the shareWithOthers-Variable
        /// </summary>
        public bool ShareWithOthers
        {
            get { return _shareWithOthers; }
            set { _shareWithOthers = value; }
        }

        [XmlArray("Settings")]
        [XmlArrayItem("Setting", typeof(DestinationSetting))]
        public ArrayList Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }
        #endregion
    }

    #endregion

    #region ### BaseInfo: Class ###

    /// <summary>
    /// Base template to hold the Information about a component and an instance
    /// </summary>
    [Serializable]
    public class BaseInfo
    {
        private bool _accessEnabled;
        private bool _isApplicationInstance;
        private int _sqlId;
        private int _DestinationId;
        private string _Guid;
        private string _Description;
        private byte[] _Binary;
        private string _Name;

        #region Accessor methods

        /// <summary>
        /// Indicator wether this instance / template can be accessed or is disabled
        /// </summary>
        public bool AccessEnabled
        {
            get { return _accessEnabled; }
            set { _accessEnabled = value; }
        }

        /// <summary>
        /// Indicator wether this is a template or an instance
        /// </summary>
        public bool IsApplicationInstance
        {
            get { return _isApplicationInstance; }
            set { _isApplicationInstance = value; }
        }

        /// <summary>
        /// Accessor to the internal SQL ID of the used template / instance
        /// </summary>
        public int SqlId
        {
            get { return _sqlId; }
            set { _sqlId = value; }
        }

        /// <summary>
        /// Accessor to the target id of an instance
        /// </summary>
        public int DestinationId
        {
            get { return _DestinationId; }
            set { _DestinationId = value; }
        }

        /// <summary>
        /// Accessor to the Guid-Variable
        /// </summary>
        public string Guid
        {
            get { return _Guid; }
            set { _Guid = value; }
        }

        /// <summary>
        /// Accessor to the Description-Variable
        /// </summary>
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        /// <summary>
        /// Accessor to the Binary-Variable
        /// </summary>
        public byte[] Binary
        {
            get { return _Binary; }
            set { _Binary = value; }
        }

        /// <summary>
        /// Accessor to the Name-Variable
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        #endregion
    }

    #endregion

    #region ### ComponentTemplate: Class ###

    /// <summary>
    /// Class to hold the Information about the ComponentTemplates
    /// </summary>
    [Serializable]
    public class ComponentTemplate
    {
        /// <summary>
        /// A fixed Guid that marks the business template. It is not the same as the string Guid
        /// property of each template.
        /// </summary>
        public static readonly Guid BusinessTemplateGUID = new Guid("{5529CD6D-4764-49ec-B23F-6242BD8D9308}");

        /// <summary>
        /// Every template filename is forced to end with this extension by the Filename accessor.
        /// </summary>
        public const String Extension = ".svd";

        private int _sqlId;
        private string _Guid;
        private string _Description;
        private ComponentInformation _Metadata;
        private string _Filename;
        private int _lockIndicator;
        private int _proxyModified;
        private int _remotingModified;

        #region Accessor methods

        /// <summary>
        /// Accessor to the SqlId-Variable
        /// </summary>
        public int SqlId
        {
            get { return _sqlId; }
            set { _sqlId = value; }
        }

        /// <summary>
        /// Accessor to the Guid-Variable
        /// </summary>
        public string Guid
        {
            get { return _Guid; }
            set { _Guid = value; }
        }

        /// <summary>
        /// Accessor to the Description-Variable
        /// </summary>
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        /// <summary>
        /// Accessor to the Metadata-Variable
        /// </summary>
        public ComponentInformation Metadata
        {
            get { return _Metadata; }
            set { _Metadata = value; }
        }

        /// <summary>
        /// Internal method to always force File Extension to .svd
        /// </summary>
        /// <param name="FN"></param>
        /// <returns></returns>
        private string SetNewFilenameExtension(string FN)
        {
            if ((FN != null) && (FN != string.Empty))
            {
                FN = System.IO.Path.GetFileNameWithoutExtension(FN);
                FN += ComponentTemplate.Extension;
            }
            return FN;
        }

        /// <summary>
        /// Accessor to the Filename-Variable
        /// </summary>
        public string Filename
        {
            // The getter also rewrites the stored field. A value set through serialization or the
            // setter therefore always reads back with the .svd extension.
            get
            {
                _Filename = SetNewFilenameExtension(_Filename);
                return _Filename;
            }

            set { _Filename = SetNewFilenameExtension(value); }
        }

        /// <summary>
        /// Accessor to the Lockindicator-Variable
        /// </summary>
        public int LockIndicator
        {
            get { return _lockIndicator; }
            set { _lockIndicator = value; }
        }

        /// <summary>
        /// Accessor to the ProxyModified-Variable
        /// </summary>
        public int ProxyModified
        {
            get { return _proxyModified; }
            set { _proxyModified = value; }
        }

        /// <summary>
        /// Accessor to the RemotingModified-Variable
        /// </summary>
        public int RemotingModified
        {
            get { return _remotingModified; }
            set { _remotingModified = value; }
        }

        #endregion
    }

    #endregion

    #region ### Component: Class ###

    /// <summary>
    /// Class to hold the Information about the Components
    /// </summary>
    [Serializable]
    public class Component : BaseInfo
    {
        private ArrayList _modules = new ArrayList();

        #region Accessor methods

        /// <summary>
        /// Accessor to the Modules-Variable
        /// </summary>
        [XmlArray("Modules")]
        [XmlArrayItem("Module", typeof(Module))]
        public ArrayList Modules
        {
            get { return _modules; }
            set { _modules = value; }
        }

        #endregion
    }

    #endregion

    #region ### Module: Class ###

    /// <summary>
    /// Class to hold the Information about the Modules
    /// </summary>
    [Serializable]
    public class Module : BaseInfo
    {
        private string _Classname;
        private ArrayList _attributes = new ArrayList();
        private ArrayList _methods = new ArrayList();

        #region Accessor methods

        /// <summary>
        /// Accessor to the Classname-Variable
        /// </summary>
        public string Classname
        {
            get { return _Classname; }
            set { _Classname = value; }
        }

        /// <summary>
        /// Accessor to the Attributes-Variable
        /// </summary>
        [XmlArray("Attributes")]
        [XmlArrayItem("Attribute", typeof(string))]
        public ArrayList Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        /// <summary>
        /// Accessor to the Methods-Variable
        /// </summary>
        [XmlArray("Methods")]
        [XmlArrayItem("Method", typeof(string))]
        public ArrayList Methods
        {
            get { return _methods; }
            set { _methods = value; }
        }

        #endregion
    }

    #endregion

    #region ### ForeignCoordinator: Class ###

    /// <summary>
    /// Class to encapsulate the Information used for Foreign COordinators
    /// </summary>
    [Serializable]
    public class ForeignCoordinator
    {
        private string _Hostname;
        private int _Port;
        private bool _PublishServer;

        #region Accessor methods

        /// <summary>
        /// Accessor to the Hostname-Variable
        /// </summary>
        public string Hostname
        {
            get { return _Hostname; }
            set { _Hostname = value; }
        }

        /// <summary>
        /// Accessor to the Port-Variable
        /// </summary>
        public int Port
        {
            get { return _Port; }
            set { _Port = value; }
        }

        /// <summary>
        /// Accessor to the PublishServer-Variable
        /// </summary>
        public bool PublishServer
        {
            get { return _PublishServer; }
            set { _PublishServer = value; }
        }

        #endregion
    }

    #endregion

}
