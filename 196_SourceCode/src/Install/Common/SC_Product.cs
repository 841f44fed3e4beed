/*
 * Builds an in-memory model of an installable product from a setup XML document and from the state
 * of the current machine. Load reads the file and hands its root to parseConfigXml, which runs in
 * a fixed order: shared dependencies, categories and install types first, then product attributes
 * and settings, then upgrade detection, components, patches, the config path, services,
 * redistributables and installed state, and dialogs and obsolete entries last. Later steps read
 * fields that earlier steps fill, such as _upgradeItems, _defaultPath and _oldConfigurationConfig,
 * so the order cannot be changed freely. The Dependancies map and QuickLoad are static and shared
 * by every instance in the process.
 */
namespace SourceCode.Install.Common
{
	#region Using Directives

	using System;
	using System.Linq;
	using System.Xml;
	using System.IO;
	using System.Management;
	using System.Windows.Forms;
	using System.Security.Principal;
	using System.DirectoryServices;
	using System.DirectoryServices.AccountManagement;
	using System.Collections;
	using System.Collections.Generic;
	using Microsoft.Win32;
	using System.Data.SqlClient;
	using System.Xml.Linq;
	using System.Runtime.InteropServices;
	using System.Security.Cryptography;
	using System.Text.RegularExpressions;
	using System.ServiceProcess;
	using System.Management.Automation;


	using SourceCode.Install;
	using SourceCode.Install.Common.Classes;
	using SourceCode.Install.Common.Classes.ProductConfig;
	using SourceCode.Install.Common.Xml;
	using SourceCode.Install.Common.Configuration;
	using SourceCode.Install.Licensing;
	using SourceCode.Install.Logging;
	using SourceCode.Install.Windows;

	using Microsoft.SqlServer.Management.Common;
	using SourceCode.Install.Common.Classes.Execution.FileSystem;
	using SourceCode.Install.Common.Classes.Rollback;
	using LicenseTypes = SourceCode.Install.Common.LicenseType;
	using WindowsFeature = SourceCode.Install.Common.Classes.ProductConfig.WindowsFeature;
	#endregion

	#region Install Types

	/// <summary>
	/// Represents a product model loaded from the setup configuration.
	/// </summary>
	public class SC_Product
	{
		/// <summary>
		/// Provides available install types.
		/// </summary>
		public enum INSTALLTYPE
		{
			/// <summary>
			/// Each member has an explicit number, so the initSetupPath attribute can name a route
			/// either by member name or by its number when Enum.Parse reads it during loading.
			/// </summary>
			CUSTOM = 0, SIMPLEFULL = 1, SIMPLECLIENT = 2, CUSTOM_FARM = 3, CUSTOM_ADD_TO_FARM = 4,
			UPDATE_LICENSE = 5, UPGRADE = 6, PATCH = 7, REPAIR = 8, REMOVE = 9, LIMITEDUI = 10,
            SILENT = 11, CONFIGURATION = 12, MODIFY = 13, CONNECTED_CLIENT = 14,
            SIMPLECLIENT_FAIL = 15, SIMPLEFULL_FAIL = 16, SIMPLEFULL_SQL_FAIL = 17, MANUAL_CLIENT = 18, MODIFY_REMOVEONLY = 19
		}
		#endregion

		#region Structs
		/// <summary>
		/// Describes one entry of the dependancies list; as a struct it is copied on each read from
		/// the Dependancies dictionary, so changing a value taken out of the map does not change
		/// the stored entry.
		/// </summary>
		public struct DependancyObject
		{
			#region Fields
			
			private string _id;
			private string _type;
			private string _name;
			/// <summary>
			/// Read from the namepart attribute; that attribute must parse as a boolean, because an
			/// empty value makes the loader throw.
			/// </summary>
			private bool _namePart;
			private string _guid;
			private string _featureName;
			private string _featureGuid;
			private string _version;
		    private string _maxVersion;
		    private string _postFix;
            
			/// <summary>
			/// Holds the raw dependencies attribute only for AndGroup entries; the OrGroup field
			/// below is filled only for OrGroup entries, and the other one stays null.
			/// </summary>
			private string _andGroupItems;
            private string _orGroupItems;
            private bool _dependantInstalled;
			#endregion

			#region Properties

			public string ID
			{
				get { return _id; }
				set { _id = value; }
			}

			public string Type
			{
				get { return _type; }
				set { _type = value; }
			}

			public string Name
			{
				get { return _name; }
				set { _name = value; }
			}

			public bool NamePart
			{
				get { return _namePart; }
				set { _namePart = value; }
			}

			public string Guid
			{
				get { return _guid; }
				set { _guid = value; }
			}

			public string FeatureName
			{
				get { return _featureName; }
				set { _featureName = value; }
			}

			public string FeatureGuid
			{
				get { return _featureGuid; }
				set { _featureGuid = value; }
			}

			public string Version
			{
				get { return _version; }
				set { _version = value; }
			}

            public string MaxVersion
            {
                get { return _maxVersion; }
                set { _maxVersion = value; }
            }

		    public string PostFix
		    {
		        get { return _postFix; }
                set { _postFix = value; }
		    }

            

			public string AndGroupItems
			{
				get { return _andGroupItems; }
				set { _andGroupItems = value; }
			}

			public string OrGroupItems
			{
				get { return _orGroupItems; }
				set { _orGroupItems = value; }
			}

		    /// <summary>
		    /// Set when the name attribute starts with '!', which turns the dependency into a
		    /// must-not-be-installed check.
		    /// </summary>
		    public bool Inverted { get; set; }
            
		    /// <summary>
		    /// The stored value is the raw detection result; the getter flips it when Inverted is
		    /// set, e.g. a '!'-prefixed entry whose product is found reads as false.
		    /// </summary>
		    public bool DependantInstalled
		    {
                get { return Inverted ? !_dependantInstalled : _dependantInstalled; }
                set { _dependantInstalled = value; }
		    }
            #endregion
        }

		#endregion

		#region Variables

		/// <summary>
		/// Gets the variables that are encrypted.
		/// </summary>
        public static readonly List<string> EncryptedVariables = new List<string>
        {
            "[EXCHANGEPASS]",
            "[K2_SIGNING_CERTIFICATE_PRIVATE]",
            "[K2_SIGNING_PASSWORD]",
            "[K2_SIGNING_CERTIFICATE_PUBLIC]",
            "[K2_SIGNING_CERTIFICATE_PUBLIC_PASSWORD]"
        };
        
        /// <summary>
        /// Gets the variables that is editable in the XML-file.
        /// </summary>
		static public readonly List<string> XmlVariables = new List<string>
                                                    {
                                                        "[K2SFSITENAME]",
                                                        "[K2SFSITEURL]", "[K2SFSITEURL_SSL]",
                                                        "[SFUSER]", "[OLD_K2SFSITEURL]", "[OLD_K2SFSITEURL_SSL]",
                                                        "[K2SFSITEID]", "[K2SFAPPPOOL]",
                                                        "[K2RUNTIMESITENAME]", "[RUNTIMEUSER]",
                                                        "[K2RUNTIMESITEURL]", "[K2RUNTIMESITEURL_SSL]",
                                                        "[OLD_K2RUNTIMESITEURL]",
                                                        "[OLD_K2RUNTIMESITEURL_SSL]", "[K2RUNTIMEAPPPOOL]",
                                                        "[K2RUNTIMESITEID]", "[FORMS_LICENSEDATA]", "[FORMS_LICENSETEXT]",
                                                        "[FORMS_EXPIRES]", "[FORMS_LICENSEKEY]", "[FORMS_LICENSETYPE]",
                                                        "[FORMS_WFENAME]", "[FORMS_EXPIREDATE]", "[FORMS_MACHINEKEY]",
                                                        "[FORMS_LICENSEDPRODUCT]", "[PRIMARY_RUNTIME]",
                                                        "[PRIMARY_DESIGNER]", "[RUNTIMESID]", "[PREVK2SITENAME]",
                                                        "[RUNTIME_PROCESSORS]", "[K2RUNTIMESITEPORT]",
                                                        "[K2SFSITEPORT]", "[SFPASS]", "[RUNTIMEPASS]", "[SFSID]",
                                                        "[FORMS_PROCESSORS]", "[FORMS_USERS]",
                                                        "[DESIGNER_LEGACY_AUTH]", "[RUNTIME_LEGACY_AUTH]",
                                                        "[RT_FIELDNAME]", "[RT_FIELDNAME_SSL]",
                                                        "[TRUSTFOUND_RUNTIME]", "[SP_CERT_THUMBPRINT_RT]",
                                                        "[SP_GENERATE_CERT_PASS_RT]", "[DE_FIELDNAME]",
                                                        "[DE_FIELDNAME_RUNTIME]", "[DE_FIELDNAME_SSL]",
                                                        "[TRUSTFOUND_DESIGNER]", "[SP_CERT_THUMBPRINT_DE]",
                                                        "[SP_GENERATE_CERT_PASS_DE]",
                                                        
                                                    };

		/// <summary>
		/// Gets or sets if the Products model should only load a very minimalistic set of data.
		/// </summary>
        public static bool QuickLoad = false;
		/// <summary>
		/// Starts as CUSTOM and is replaced by the initSetupPath attribute; an unparsable or
		/// missing attribute also leaves CUSTOM.
		/// </summary>
		private INSTALLTYPE _installRoute = INSTALLTYPE.CUSTOM;
		private INSTALLTYPE _installType;
		private string _currentInstalledProduct;
		private string _name = string.Empty;
		private string _resourceString = string.Empty;
		private string _buildNumber = string.Empty;
		private string _version = string.Empty;
		private string _installedVersion = string.Empty;
		private string _release;
		/// <summary>
		/// Stays 0 when the versionchecktimeout setting is absent; a present but unparsable value
		/// also gives 0.
		/// </summary>
		private int _versionCheckTimeout;
		private bool _hideUserManager;
		private List<string> _oldnames = new List<string>();
		private Dictionary<string, string> _installTypes = new Dictionary<string, string>();
		/// <summary>
		/// Keeps 60 when the validationtimeout setting is missing or unparsable.
		/// </summary>
		private int _validationtimeout = 60;
		private int _smtpTimeout = 10;
		private int _registeServiceComponentCounter = 3;
		private UITYPE _uiType = UITYPE.SETUP;
		/// <summary>
		/// Stays 0 when the processtimeout setting is absent; 180 is used only when the setting is
		/// present but not a number.
		/// </summary>
		private int _processTimeout;
		private string _installerName = string.Empty;
		private bool _domainusercheck = true;
		/// <summary>
		/// Holds the webservicetimeout setting multiplied by 1000, so a setting of 120 is stored as
		/// 120000.
		/// </summary>
		private int _webServiceTimeout;
		private bool _silentConfigFileCreate = false;
		private bool _windows7 = true;
		private List<string> _disallowedVersion = new List<string>();
		private string _pathToken = string.Empty;
		private string _oldConfigurationConfig = string.Empty;
		private string _silentConfigFilePath = string.Empty;
		private bool _messageboxNotification = false;
		private string _mailServer = string.Empty;
		private string _emailAddresses = string.Empty;
		private bool _emailNotification = false;
		private string _defaultPath = string.Empty;
		private string _installDir = string.Empty;
		/// <summary>
		/// Fixed to "1"; the loader writes the same value again and nothing else changes it.
		/// </summary>
		private string _allUsers = "1";
		private string _configApp = string.Empty;
		private string _configDirectory = string.Empty;
		private string _configAppPath = string.Empty;
		private string _batchFile = string.Empty;
		private string _batchFileRemove = string.Empty;
		private string _batchFileReRun = string.Empty;
		private bool _showPath = true;
		private string _dependantPath = string.Empty;
		private bool _productInstalled;
		private bool _restart;
		private bool _installOnly;
		private bool _fixMachineConfig;
		private SC_Dialogs _dialogs;
		private Dictionary<int, string> _categories = new Dictionary<int, string>();
		private List<SC_Component> _components = new List<SC_Component>();
		private List<SC_Services> _productServices = new List<SC_Services>();
		private List<SC_Processes> _productProcesses = new List<SC_Processes>();
		private List<SC_WindowsFunctions> _productWindowsFunctions = new List<SC_WindowsFunctions>();
		private List<string> _componentTypes = new List<string>();
		private string _licenseType = string.Empty;
        /// <summary>
        /// Each entry is a string array; during the first upgrade scan it is [product guid, upgrade
        /// type, component type], and after components load it is rebuilt as [product guid, chosen
        /// upgrade type, component type, first listed upgrade type].
        /// </summary>
        private List<string[]> _upgradeItems = new List<string[]>();
        private List<string> _conflictItems = new List<string>();
        private List<string[]> _compatibleItems = new List<string[]>();

		/// <summary>
		/// Maps a redistributable name to its install data; entries from a main node hold source,
		/// action, dependancy, version and kb, while entries taken from a child patch node hold
		/// only source, action and version, so readers must check the array length.
		/// </summary>
		private Dictionary<string, string[]> _redistributables = new Dictionary<string, string[]>();
		/// <summary>
		/// Static and shared by all product instances; entries are added by key and never replaced,
		/// so the first document loaded in the process decides each dependency's data.
		/// </summary>
		public static Dictionary<string, DependancyObject> Dependancies = new Dictionary<string, DependancyObject>();
		private int _sqlTimeout;

		/// <summary>
		/// Gets or sets the product model's data model object.
		/// </summary>
		private CfgDataModel _dataModel;

		private string _fullVersion;
		private string _shortVersion;
        /// <summary>
        /// Filled once when the type is first used; an exception from the installer query would
        /// surface as a TypeInitializationException on any use of SC_Product.
        /// </summary>
        public static Dictionary<string, string> _installedPrograms = GetInstalledPrograms();

		#endregion

		#region Constructors

		/// <summary>
		/// Leaves every collection at its initializer and loads nothing; callers must call Load
		/// before reading the model.
		/// </summary>
		public SC_Product()
		{
		}

		/// <summary>
		/// Loads the named file at once; installer API errors pass through unchanged, while any
		/// other failure is wrapped with the file name so the log shows which config failed.
		/// </summary>
		public SC_Product(string configFile)
		{
            try
            {
                SC_Trace.WriteIndent("Instantiating SC_Product with config file: " + configFile);
				Load(configFile);
                SC_Trace.WriteUnindent("Finished instantiating SC_Product.");
            }
            catch (InstallerApiException)
            {
                // Rethrown as is so callers can still catch the specific installer exception type.
                throw;
            }
            catch (Exception ex)
            {
                // The original exception stays available as InnerException.
                throw new Exception("Could not instantiate product model. Exception occured in file " + configFile, ex);
            }
		}

		/// <summary>
		/// Unlike the file constructor, this one does not wrap exceptions and does not set
		/// FileName.
		/// </summary>
		public SC_Product(XmlDocument xDoc)
		{
			Load(xDoc);
		}

		#endregion

		#region Install Options

		public string AppVersion { get; set; }

        public string AppId { get; set; }
        public string AppName { get; set; }

        public bool BreakOnPackageFailure { get; set; }
        public string AppTitle { get; set; }

        public string AppitAppId { get; set; }
        public string AppitAppName { get; set; }
        public string AppitAppTitle { get; set; }

        public string UserSearchAppName { get; set; }
        public string UserSearchAppId { get; set; }
        public string UserSearchAppTitle { get; set; }

        public string DefaultEncryptionType { get; set; }

        public UITYPE UItype
		{
			get { return _uiType; }
			set { _uiType = value; }
		}

		/// <summary>
		/// The route read from initSetupPath when the document is loaded; it can be changed later
		/// without tracing.
		/// </summary>
		public INSTALLTYPE InstallRoute
		{
			get { return _installRoute; }
			set { _installRoute = value; }
		}

		public Dictionary<string, string> InstallTypes
		{
			get { return _installTypes; }
			set { _installTypes = value; }
		}

		/// <summary>
		/// Every change is traced with the old and new value, which helps follow how the install
		/// mode moves between dialogs.
		/// </summary>
		public INSTALLTYPE InstallType
		{
			get { return _installType; }
			set
			{
				SC_Trace.Write("Install type changed from {0} to {1}", _installType, value);
				_installType = value;
			}
		}

		#endregion

        /// <summary>
        /// An instance-level view of the static Dependancies map; setting it replaces the map for
        /// every product instance in the process.
        /// </summary>
        public Dictionary<string, DependancyObject> dependancyObject
        {
            get
            {
                return SC_Product.Dependancies;
            }
            set
            {
                SC_Product.Dependancies = value;
            }
        }
        #region Dependancies
       #endregion

		#region Upgrade Options

        /// <summary>
        /// Exposes the live list, so the shape described on the field applies; after loading,
        /// entries hold four strings.
        /// </summary>
        public List<string[]> UpgradeItems
        {
            get
            {
                return _upgradeItems;
            }
            set
            {
                _upgradeItems = value;
            }
        }

        /// <summary>
        /// Filled from the value attribute of each child of prev/incomp nodes; nodes without that
        /// attribute are skipped.
        /// </summary>
        public List<string> ConflictItems
        {
            get
            {
                return _conflictItems;
            }
            set
            {
                _conflictItems = value;
            }
        }

        public List<string[]> CompatibleItems
        {
            get
            {
                return _compatibleItems;
            }
            set
            {
                _compatibleItems = value;
            }
        }

		#endregion

		/// <summary>
		/// Returns the same instance, not a copy, so changes made through the result affect this
		/// product.
		/// </summary>
		public SC_Product GetCurrentProduct()
		{
			return this;
		}

		#region Internal Properties
		public string Name { get => _name; set => _name = value; }
        public string ResourceString { get => _resourceString; set => _resourceString = value; }
        /// <summary>
        /// Read-only from outside; loading first sets it to name and version separated by a space,
        /// then to "Name (version)" when an installed product is found.
        /// </summary>
        public string CurrentInstalledProduct { get => _currentInstalledProduct; }
        /// <summary>
        /// Lists every guid under prev/comp/add in document order, whether or not that product is
        /// installed.
        /// </summary>
        public List<string> PreviousGuids { get; set; }
        public string BuildNumber { get => _buildNumber; set => _buildNumber = value; }
        public string Version { get => _version; set => _version = value; }
        public string FileName { get; set; }
        public string Release { get => _release; set => _release = value; }
        public string InstalledVersion { get => _installedVersion; set => _installedVersion = value; }
        public List<string> OldNames { get => _oldnames; set => _oldnames = value; }
        public int VersionCheckTimeout { get => _versionCheckTimeout; set => _versionCheckTimeout = value; }
        public string MinimumVersion { get; set; }
        public string MinimumSfVersion { get; set; }
        public string CurrentSFDBVersion { get; set; }
        public string CurrentDBVersion { get; set; }
        /// <summary>
        /// Falls back to a built-in version string when the currentSpDbVersion setting is missing;
        /// a node present without a value attribute makes loading throw.
        /// </summary>
        public string CurrentSp2013DbVersion { get; private set; }
		public string MinimumSpVersion { get; set; }
        public string MinimumBPVersionForPatch { get; set; }
		public string MinimumSFVersionForPatch { get; set; }
		public string MinimumCPVersionForPatch { get; set; }
        public string MinimumSPVersionForPatch { get; set; }
		public int ValidationTimeout { get => _validationtimeout; set => _validationtimeout = value; }

		public int SMTPTimeout { get => _smtpTimeout;
            set => _smtpTimeout = value; }

		public int RegisterServiceComponentCount { get => _registeServiceComponentCounter;
            set => _registeServiceComponentCounter = value; }

		public bool HideUserManager { get => _hideUserManager;
            set => _hideUserManager = value; }

		public int ProcessTimeout { get => _processTimeout;
            set => _processTimeout = value; }
        
        public string InstallerName { get => _installerName;
            set => _installerName = value; }

		/// <summary>
		/// The stored value is already scaled by 1000 from the setting; 0 means the setting was
		/// absent.
		/// </summary>
		public int WebServiceTimeout { get => _webServiceTimeout;
            set => _webServiceTimeout = value; }

		/// <summary>
		/// Defaults to true and becomes false only when the domainusercheck setting parses as
		/// false.
		/// </summary>
		public bool Domainusercheck => _domainusercheck;
        public bool AllowFixedLicenseKey { get; set; }
		public bool Windows7 => _windows7;

        public bool EnforceDbVersionNode { get; set; }
		public bool UpdateClaimsUpgrade { get; set; }
		public bool UpdateClaimsOther { get; set; }

        public bool EnforceDbFormatNode { get; set; }

		public bool Upgrade467Node { get; set; }

		public bool Upgrade105bNode { get; set; }

        public int DefaultMetaDataDocHostPort { get; set; }
		public List<string> DisallowedDBVersionNode { get => _disallowedVersion;
            set => _disallowedVersion = value; }

		public string PathToken { get => _pathToken;
            set => _pathToken = value; }

		public string OldConfigurationConfig { get => _oldConfigurationConfig;
            set => _oldConfigurationConfig = value; }

		public string SilentConfigFilePath { get => _silentConfigFilePath; set => _silentConfigFilePath = value; }
		public bool SilentConfigFileCreate { get => _silentConfigFileCreate; set => _silentConfigFileCreate = value; }
		public bool MessageboxNotification { get => _messageboxNotification; set => _messageboxNotification = value; }
		public string MailServer { get => _mailServer; set => _mailServer = value; }
		public string EmailAddresses { get => _emailAddresses; set => _emailAddresses = value; }
		public bool EmailNotification { get => _emailNotification; set => _emailNotification = value; }
		public string DefaultPath { get => _defaultPath;
            set => _defaultPath = value; }

		/// <summary>
		/// The setter adds a trailing backslash and then calls UpdateConfigPaths, which also moves
		/// DefaultPath and rebuilds ConfigAppPath from the new folder.
		/// </summary>
		public string InstallDir
		{
			set
			{
				// Normalizing here means "C:\App" and "C:\App\" both store "C:\App\", which later
				// Path.Combine and Substring calls rely on.
				if (!value.EndsWith("\\"))
				{
					_installDir = value + "\\";
				}
				else { _installDir = value; }
				// Must follow the assignment above, because UpdateConfigPaths overwrites
				// _installDir with its own cleaned copy.
				UpdateConfigPaths(_installDir);
			}
			get
			{
				// The getter also repairs the field in place, since the loader writes _installDir
				// directly and may leave it without a trailing backslash.
				if (!_installDir.EndsWith("\\"))
				{
					_installDir += "\\";
				}
				return _installDir;
			}
		}

	    /// <summary>
	    /// With InstallDir "C:\App\" and ConfigDirectory "Setup" this gives "C:\App\Setup".
	    /// </summary>
	    public string SetupDir => System.IO.Path.Combine(InstallDir, ConfigDirectory);

        public string LogDirectory
        {
	        get
	        {
                // The Patch folder name is matched exactly and case-sensitively; only then are
                // logs placed under the install root's Setup\Update\Log instead of under SetupDir.
                if (ConfigDirectory == "Patch")
                {
                    return System.IO.Path.Combine(InstallDir, @"Setup\Update\Log");
                }
		        return Path.Combine(SetupDir, "Log");
	        }
        }

        /// <summary>
        /// Update runs write their logs under the install root's Setup\Update\Log.
        /// </summary>
        public string GetLogDirectory(bool isUpdate)
        {
            // Lets a caller force the update log folder without changing ConfigDirectory;
            // otherwise it gives the same result as LogDirectory.
            return isUpdate ? System.IO.Path.Combine(InstallDir, @"Setup\Update\Log") : LogDirectory;
        }

        public string AllUsers => _allUsers;
        public string ConfigApp => _configApp;
        public string ConfigDirectory => _configDirectory;
        /// <summary>
        /// Normally the full path to the configuration application, built during loading from the
        /// install folder, the config folder and the app file name.
        /// </summary>
        public string ConfigAppPath { get => _configAppPath; set => _configAppPath = value; }
        public string BatchFile => _batchFile;
        public string BatchFile_Remove => _batchFileRemove;
        public string BatchFile_ReRun => _batchFileReRun;

        /// <summary>
        /// Starts true and becomes false during loading whenever a default path is known, so the
        /// path field is shown only when no default exists.
        /// </summary>
        public bool ShowPath => _showPath;
        public string DependantPath => _dependantPath;
        public bool ProductInstalled => _productInstalled;

        public bool Restart { get => _restart;
            set => _restart = value; }

        public bool InstallOnly => _installOnly;
        public bool FixMachineConfig => _fixMachineConfig;

        public SC_Dialogs Dialogs { get => _dialogs;
            set => _dialogs = value; }

        public Dictionary<int, string> Categories { get => _categories;
            set => _categories = value; }

        public List<SC_Component> Components { get => _components;
            set => _components = value; }

        public List<SC_Services> ProductServices => _productServices;
        public List<SC_Processes> ProductProcesses => _productProcesses;
        public List<SC_WindowsFunctions> ProductWindowsFunctions => _productWindowsFunctions;
        public List<string> ComponentTypes { get => _componentTypes; set => _componentTypes = value; }

        /// <summary>
        /// Falls back to the product name when no licenseType attribute was given, so the license
        /// checks below compare against Name in that case.
        /// </summary>
        public string LicenseType
		{
			get
			{
				if (string.IsNullOrEmpty(_licenseType)) { return Name; }
				return _licenseType;
			}
			set { _licenseType = value; }
		}

        /// <summary>
        /// Exact, case-sensitive comparison with the string form of the enum value; the next two
        /// properties work the same way.
        /// </summary>
        public bool SmartFormsLicense
	    {
		    get { return LicenseType.Equals(Helper.GetStringValue(LicenseTypes.BLACKJAX)); }
	    }

        public bool BelberaLicense
	    {
            get { return LicenseType.Equals(Helper.GetStringValue(LicenseTypes.K2belbera)); }
	    }
        public bool SP2013License
        {
            get { return LicenseType.Equals(Helper.GetStringValue(LicenseTypes.SP2013)); }
        }

        public List<ObsoleteComponent> ObsoleteComponents { get; set; }
		public int SqlTimeout { get => _sqlTimeout; set => _sqlTimeout = value; }

		public List<WindowsFeature> WindowsFeatures { get; set; }

		/// <summary>
		/// Read-only reference to the live dictionary; callers can still change its entries.
		/// </summary>
		public Dictionary<string, string[]> Redistributables
		{
			get { return _redistributables; }
		}

		public CfgDataModel DataModel
		{
			get { return _dataModel; }
			set { _dataModel = value; }
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the variable for the machine name.
		/// </summary>
		public static string MachineVariable => "[" + Environment.MachineName + "]";

        /// <summary>
        /// Gets or sets the data structure type.
        /// </summary>
	    private StructureType _dataStructureType = StructureType.Unknown;
        /// <summary>
        /// Gets or sets the data structure type.
        /// </summary>
	    public StructureType DataStructureType
	    {
            get
            {
                return _dataStructureType;
            }
	        set
	        {
                SC_Trace.Write("Changed datastructure type from: {0} to {1}", _dataStructureType, value);
	            _dataStructureType = value;
	        }
	    }

		/// <summary>
		/// Gets the short version of the product's name and version.
		/// </summary>
		public string ShortVersion
		{
			get
			{
				// The split result is cached, but an empty result is computed again on every read.
				if (string.IsNullOrEmpty(_shortVersion))
				{
					var versions = FullVersion.Split(' ');
					// Takes the second space-separated token when there is one; e.g. a FullVersion
					// of "4.7 Release" gives "Release", and "4.7" alone gives "4.7".
					_shortVersion = versions.Length > 1 ? versions[1] : versions[0];

				}
				return _shortVersion;
			}
		}

		/// <summary>
		/// Gets the full version of the product's name and version.
		/// </summary>
		public string FullVersion
		{
			get
			{
				if (string.IsNullOrEmpty(_fullVersion))
				{
					// Takes everything from the first digit followed by a dot to the end of
					// InstallerName; e.g. "Product 4.7 Release" gives "4.7 Release", and a name
					// with no such digit gives an empty string.
					var match = Regex.Match(InstallerName, @"\d\..+");
					_fullVersion = match.ToString();
				}
				return _fullVersion;
			}
		}

        /// <summary>
        /// Gets or sets if distributed lock errors should be ignored.
        /// </summary>
        public bool IgnoreDistributedLocks { get; set; }

	    /// <summary>
		/// Goes over each component and checks its msi hash to see if it is valid.
		/// </summary>
		public bool ComponentHashesValid()
		{
			// Checks only components that carry hash data and have an MSI on disk, and stops at
			// the first component whose MSI matches none of its listed hashes.
			var success = true;
			SC_Trace.WriteIndent("Start check component Hash");

			var allComponentsSuccess = true;
			foreach (var component in Components)
			{
				SC_Trace.Write("Checking component: {0}", component.Name);
				// Components without hash data are skipped and count as valid.
				if (string.IsNullOrEmpty(component.MD5Hash))
				{
					SC_Trace.Write("No hash info for component, skipping");
					continue;
				}
				// A missing MSI is also skipped, so a component that cannot be found never fails
				// the check.
				if (!File.Exists(component.Msi))
				{
					SC_Trace.Write("No msi found for component, skipping");
					continue;
				}
				// Several accepted hashes can be given separated by ';'; any one of them matching
				// is enough.
				var expectedHashes = component.MD5Hash.Split(';');
				var calculatedHash = CalcHash(component.Msi);
				SC_Trace.Write("Calculated hash: {0}", calculatedHash);
				var hashsuccess = false;
				foreach (var expectedHash in expectedHashes)
				{
					SC_Trace.Write("Expected hash: {0}", expectedHash);
					if (expectedHash == calculatedHash)
					{
						// success is never changed in this method and stays true, so a match sets
						// hashsuccess to true.
						hashsuccess |= success;
						SC_Trace.Write("Hash valid.");
						break;
					}
				}
				// Once false, the combined flag stays false; the loop then logs and stops without
				// checking later components.
				allComponentsSuccess &= hashsuccess;
				if (allComponentsSuccess) continue;
				SC_Trace.WriteError("Hash does not match.");
				break;
			}
			SC_Trace.WriteUnindent("End check component Hash, pass: {0}", allComponentsSuccess);
			return allComponentsSuccess;
		}

		/// <summary>
		/// Reads the whole file as a stream; a missing file throws, which is why the caller checks
		/// File.Exists first.
		/// </summary>
		public string CalcHash(string filename)
		{
			using (var md5 = MD5.Create())
			{
				using (var stream = File.OpenRead(filename))
				{
					// BitConverter gives uppercase pairs joined by dashes; removing the dashes
					// leaves 32 uppercase hex characters, and the caller compares with ==, so
					// expected hashes in the config must be uppercase.
					return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
				}
			}
		}

		/// <summary>
		/// Returns a fixed text instead of throwing when the key is not in the category map loaded
		/// from categories/category.
		/// </summary>
		public string GetCategory(int iIndex)
		{
			var name = string.Empty;
			if (_categories.TryGetValue(iIndex, out name))
			{
				return name;
			}
			return "Category Not Found";
		}

		/// <summary>
		/// Resets all dialog levels.
		/// </summary>
		public void ResetDialogLevels()
		{
			// Requires Dialogs to be set; it stays null under QuickLoad, and this loop then throws
			// a NullReferenceException.
			foreach (var compDialogList in Dialogs.ComponentDialogList)
			{
				foreach (var dialog in compDialogList.Value.DialogList) dialog.Value.ResetDialogLevel();
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Fails early with a message naming the path when the file is missing; FileName is set
		/// only after the XML has been read.
		/// </summary>
		public void Load(string configFile)
		{
			if (File.Exists(configFile))
			{
                XmlDocument doc = new XmlDocument();
                doc.Load(configFile);
                FileName = configFile;
				Load(doc);
			}
			else
			{
				throw new Exception(string.Format("Config file not found: {0}", configFile));
			}
		}

		/// <summary>
		/// Reads from the document element, so all XPath queries in the parser are relative to the
		/// root element.
		/// </summary>
		public void Load(XmlDocument doc)
		{
		    parseConfigXml(doc.DocumentElement);
		}

		/// <summary>
		/// Returns the first component of the given type in load order; when none matches it
		/// returns a fresh component set up by LoadNull rather than null, so chained calls such as
		/// CanInstall do not throw.
		/// </summary>
		public SC_Component GetComponent(string sComponentType)
		{
			foreach (SC_Component sComponent in _components)
			{
				if (sComponent.ComponentType == sComponentType)
				{
					return sComponent;
				}
			}
            SC_Trace.Write("Component: {0} not found, returning null component", sComponentType);
		    // The placeholder is not added to the component list, so changes made to it are lost.
		    var sComponent2 = new SC_Component();
		    sComponent2.LoadNull();
		    return sComponent2;
		}

		/// <summary>
		/// Sets both default path and install folder to the same value and rebuilds the config app
		/// path; it also runs when the setter is used and during component loading.
		/// </summary>
		public void UpdateConfigPaths(string sInstallDir)
		{
			// Collapses doubled backslashes, e.g. "C:\\App\\" becomes "C:\App\".
			sInstallDir = sInstallDir.Replace(@"\\", @"\");
			_defaultPath = sInstallDir;
			_installDir = sInstallDir;
			if (!string.IsNullOrEmpty(_configDirectory))
			{
				// Skipped while the config folder is still unknown, which is the case during
				// component loading, since the config setting is read later in parseConfigXml.
				_configAppPath = Path.Combine(Path.Combine(sInstallDir, _configDirectory), _configApp);
			}
		}

		/// <summary>
		/// Exact, case-sensitive name match; returns null when nothing matches, unlike
		/// GetComponent.
		/// </summary>
		public SC_Component GetComponentFromName(string sComponentName)
		{
			foreach (SC_Component sComponent in _components)
			{
				try
				{
					// A component whose Name throws or is null is passed over by the empty catch
					// instead of stopping the search.
					if (sComponent.Name.ToString().Equals(sComponentName))
					{
						return sComponent;
					}
				}
				catch (Exception)
				{
				}
			}
			return null;
		}

		/// <summary>
		/// Same search as by name, but on the Guid converted to text; returns null when none
		/// matches.
		/// </summary>
		public SC_Component GetComponentFromGuid(string sComponentGuid)
		{
			foreach (SC_Component sComponent in _components)
			{
				try
				{
					if (sComponent.Guid.ToString().Equals(sComponentGuid))
					{
						return sComponent;
					}
				}
				catch (Exception)
				{
				}
			}
			return null;
		}

		/// <summary>
		/// Changes only the first component of the matching type; later components with the same
		/// type keep their state.
		/// </summary>
		public void SetInstalledComponent(string cmpType, bool installed)
        {
            SC_Trace.Write("Set component: {0}, installed: {1}", cmpType, installed);
            foreach (SC_Component sComponent in _components)
            {
                if (sComponent.ComponentType.Equals(cmpType))
                {
                    sComponent.ComponentInstalled = installed;
                    // An installed component is also marked for configuration, and marking it
                    // uninstalled clears that flag too.
                    sComponent.ToBeConfigured = installed;
                    SC_Trace.Write("Installed set.");
                    break;
                }
            }
        }

        /// <summary>
        /// Returns components in load order, which after parsing is ascending SortOrder.
        /// </summary>
        public List<SC_Component> GetSelectedComponents()
        {
            List<SC_Component> selectedComponents = new List<SC_Component>();

            foreach (SC_Component sComponent in _components)
            {
                // A component counts only if its MSI is on disk or it is already installed, and it
                // must also be selected.
                if (File.Exists(sComponent.Msi) || (sComponent.ComponentInstalled))
                {
                    if (sComponent.ComponentSelected)
                    {
                        selectedComponents.Add(sComponent);
                    }
                }
            }
            return selectedComponents;
        }

		#endregion

		#region Private Methods

		/// <summary>
		/// Used only by the static field initializer, so the installed programs are read once per
		/// process.
		/// </summary>
		private static Dictionary<string, string> GetInstalledPrograms()
		{
		    return InstallChecker.GetInstalledProducts();
		}

		/// <summary>
		/// Builds one dependency from its node; a missing attribute becomes an empty string through
		/// GetAttributeValue, and the install check runs even when the node is null.
		/// </summary>
		private static DependancyObject _dependancyObject(XmlNode xNode)
		{
            var dObj = new DependancyObject();
		    try
			{
				if (xNode != null)
				{
                    
                    dObj.ID = GetAttributeValue(xNode, "key");
					dObj.Type = GetAttributeValue(xNode, "type");
					dObj.Name = GetAttributeValue(xNode, "name");
				    // A leading '!' marks an inverted check; the name is stored without it, e.g.
				    // "!Tool" becomes "Tool" with Inverted true.
				    if (dObj.Name.StartsWith("!"))
				    {
                        dObj.Name = dObj.Name.TrimStart('!');
                        dObj.Inverted = true;
                    }
                    else
				    {
				        dObj.Inverted = false;
				    }
					dObj.Guid = GetAttributeValue(xNode, "guid");
					// An absent namepart attribute gives an empty string, which Convert.ToBoolean
					// cannot parse, so the whole entry fails with the wrapped error below.
					dObj.NamePart = Convert.ToBoolean(GetAttributeValue(xNode, "namepart"));
					dObj.FeatureName = GetAttributeValue(xNode, "featurename");
					dObj.FeatureGuid = GetAttributeValue(xNode, "featureguid");
					dObj.Version = GetAttributeValue(xNode, "version");
					dObj.MaxVersion = GetAttributeValue(xNode, "maxversion");
					dObj.PostFix = GetAttributeValue(xNode, "displaypostfix");
                    
					// Type matching is exact and case-sensitive; only AndGroup and OrGroup entries
					// get their member list.
					if(dObj.Type.Equals("AndGroup"))
					{
						dObj.AndGroupItems = GetAttributeValue(xNode, "dependencies");
					}
					else if(dObj.Type.Equals("OrGroup"))
					{
						dObj.OrGroupItems = GetAttributeValue(xNode, "dependencies");
					}
				}
				// Runs after all fields are set, because the installed check reads the name, guid,
				// versions and group lists from the struct.
				dObj.DependantInstalled = Dependency.IsDependantInstalled(dObj);

			}
			catch (Exception ex)
			{
				// Any failure, including one from the install check, is reported with a fixed
				// message and the original exception inside.
				throw new Exception("Error loading Dependancy Object", ex);
			}
			return dObj;
		}

		/// <summary>
		/// Returns an empty string instead of throwing when the node is null or lacks the
		/// attribute, so callers must handle empty values.
		/// </summary>
		private static string GetAttributeValue(XmlNode xNode, string sAtt)
		{
            try
            {
                return xNode.Attributes.GetNamedItem(sAtt).Value;
            }
            catch (Exception)
            {
                return string.Empty;
            }
		}

		/// <summary>
		/// Skipped under QuickLoad; because the map is static, a later full load in the same
		/// process only adds keys that are not present yet.
		/// </summary>
		private void loadDependancyList(XmlNode root)
		{
            //Do not load if only limited data required.
			if (QuickLoad) return;
            SC_Trace.WriteIndent("Loading dependencies list...");
			foreach (XmlNode xNode in root.SelectNodes("dependancies/dependancy"))
			{
				var dObj = _dependancyObject(xNode);
				// A duplicate key is silently ignored, so the first node with a given key wins.
				if (!Dependancies.ContainsKey(dObj.ID))
				{
					Dependancies.Add(dObj.ID, dObj);
				    SC_Trace.Write("Creating dependency object: " + dObj.ID + " - " + dObj.Name);
				}
			}
			SC_Trace.WriteUnindent("Finished loading dependencies list.");
		}

		private void loadCategoryList(XmlNode root)
		{
            SC_Trace.WriteIndent("Loading category list...");
            foreach (XmlNode xCat in root.SelectNodes("categories/category"))
			{
				if (xCat != null)
				{
					// A missing or non-numeric key attribute throws here, and nothing in the
					// parser catches it, so loading fails.
					int iKey = Convert.ToInt32(GetAttributeValue(xCat, "key"));
					var name = GetAttributeValue(xCat, "name");
					// Dictionary.Add throws on a repeated key, and a repeated key also fails the
					// load; the map is not cleared first, so a second Load on the same instance
					// throws too.
					_categories.Add(iKey, name);
                    SC_Trace.Write("Adding category. Key: " + iKey + " Name: " + name);
				}
			}
            SC_Trace.WriteUnindent("Finished loading category list.");
		}

		private void loadInstallTypes(XmlNode root)
		{
            SC_Trace.WriteIndent("Loading install types...");
            foreach (XmlNode xType in root.SelectNodes("installTypes/type"))
			{
				if (xType != null)
				{
					var key = GetAttributeValue(xType, "key");
					var name = GetAttributeValue(xType, "name");
					// Same rule as categories: repeated keys throw, and a missing key attribute is
					// stored as an empty string.
					_installTypes.Add(key, name);
                    SC_Trace.Write("Adding install type. Key: " + key + " Name: " + name);
				}
			}
            SC_Trace.WriteUnindent("Finished loading install types.");
		}

		private void parseConfigXml(XmlNode root)
		{
            // Each settings read below either uses a guard with a fallback value or is required;
            // where the guard only wraps the parse, a missing node leaves the field at its
            // initializer and the catch value applies only to unparsable text.
            SC_Trace.WriteIndent("Parsing product config file...");
			// Load the entire dependancy list first.
			loadDependancyList(root);
            
			// Load the Category List.
			loadCategoryList(root);

			// Load the install types.
			loadInstallTypes(root);

            SC_Trace.WriteIndent("Loading component types...");
            // Component types come from the type attribute of each product/components/component
            // node; the list is cleared so the order matches the document exactly, and that order
            // drives LoadComponent.
            XmlNodeList componentTypes = root.SelectNodes("product/components/component");
		    ComponentTypes.Clear();
            if (componentTypes != null)
                foreach (XmlNode xType in componentTypes)
                {
                    if (xType != null)
                    {
                        var type = GetAttributeValue(xType, "type");
                        ComponentTypes.Add(type);
                        SC_Trace.Write("Adding component type. Type: " + type);
                    }
                }
            SC_Trace.WriteUnindent("Finished loading component types.");

            // Load product root
            XmlNode xProduct = root.SelectSingleNode("product");
			// release, buildnumber, version and name on the product node are required; a missing
			// attribute or product node throws here.
			_release = xProduct.Attributes.GetNamedItem("release").Value;
			BuildNumber = xProduct.Attributes.GetNamedItem("buildnumber").Value;
			SC_Trace.Write("Current Build Number: {0}", BuildNumber);
			_version = xProduct.Attributes.GetNamedItem("version").Value;
			_name = xProduct.Attributes.GetNamedItem("name").Value;
			// Set through the property only when the attribute exists, so LicenseType otherwise
			// falls back to the product name.
			if (xProduct.Attributes["licenseType"] != null)
			{
				LicenseType = xProduct.Attributes["licenseType"].Value;
			}
			// A first value such as "Product 5.1"; it is replaced later with a "Name (version)"
			// form once an installed product is found.
			_currentInstalledProduct = _name + " " + _version;
			SC_Trace.Write("Name: {0} Version: {1} Release: {2} CurrentInstalled: {3}", _name, _version, _release, _currentInstalledProduct);
			try
			{
				// Accepts a member name or number; a missing attribute makes GetNamedItem return
				// null and the catch resets the route to CUSTOM.
				_installRoute = (INSTALLTYPE)Enum.Parse(typeof(INSTALLTYPE), xProduct.Attributes.GetNamedItem("initSetupPath").Value);
			}
			catch
			{
				_installRoute = INSTALLTYPE.CUSTOM;
			}
			// The path token starts equal to the product name.
			_pathToken = _name;

			// Load old product names.
            
			XmlNode xOldNames = root.SelectSingleNode("settings/setting [@key='oldnames']");
			string[] tsNames = null;
			if (xOldNames != null)
			{
				// Splits on commas without trimming, so "A, B" stores " B" with its space, and an
				// empty value adds one empty name.
				tsNames = GetAttributeValue(xOldNames, "value").Split(',');
			}
			if (tsNames != null && tsNames.Length > 0)
			{
			    foreach (string sn in tsNames)
			    {
			        OldNames.Add(sn);
			    }
			}

            //Software distribution
            var distroBatch = root.SelectSingleNode("configurationdatabase/add[@name = 'batchfile']");
            if (distroBatch != null)
            {
                // Present only when configurationdatabase holds an add node named batchfile; that
                // node must then carry a file attribute.
                _batchFile = distroBatch.Attributes["file"].Value;
            }

            XmlNode xInstaller = root.SelectSingleNode("settings/setting [@key='installerName']");
			try
			{
				if (xInstaller != null)
				{
					_installerName = GetAttributeValue(xInstaller, "value");
				}
				// With no installerName setting, the name is built from product name and release,
				// e.g. "Product" and "5.1" give "Product 5.1".
				if (string.IsNullOrEmpty(_installerName))
				{
					_installerName = $"{_name} {_release}";
				}
			}
			catch
			{
				_installerName = $"{_name} {_release}";
			}

			// Process timeout
		    XmlNode xTimeOut = root.SelectSingleNode("settings/setting [@key='processtimeout']");

			try
			{
				if (xTimeOut != null)
				{
					// Only parsed when the setting exists; the 180 fallback is reached only for a
					// present but unparsable value.
					_processTimeout = int.Parse(GetAttributeValue(xTimeOut, "value"));
				}
			}
			catch
			{
				_processTimeout = 180;
			}

			// Version Check timeout
            XmlNode xCheck = root.SelectSingleNode("settings/setting [@key='versionchecktimeout']");

			try
			{
				if (xCheck != null)
				{
					_versionCheckTimeout = int.Parse(GetAttributeValue(xCheck, "value"));
				}
			}
			catch
			{
				// An unparsable version check timeout falls back to 0, the same value it has when
				// missing.
				_versionCheckTimeout = 0;
			}

			// Validation Timeout
            XmlNode xValidationTimeOut = root.SelectSingleNode("settings/setting [@key='validationtimeout']");

			try
			{
				if (xValidationTimeOut != null)
				{
					_validationtimeout = int.Parse(GetAttributeValue(xValidationTimeOut, "value"));
				}
			}
			catch
			{
				_validationtimeout = 60;
			}

            // Minimum Stable version
            XmlNode xMinimumVersion = root.SelectSingleNode("settings/setting [@key='minimumDbVersion']");

            try
            {
                MinimumVersion = xMinimumVersion != null ? GetAttributeValue(xMinimumVersion, "value") : "0.0.0.0";
            }
            catch
            {
                MinimumVersion = "0.0.0.0";
            }

            // SmartForms DB version
            XmlNode xMinimumSfVersion = root.SelectSingleNode("settings/setting [@key='minimumSFDbVersion']");

            try
            {
                MinimumSfVersion = xMinimumSfVersion != null ? GetAttributeValue(xMinimumSfVersion, "value") : "0.0.0.0";
            }
            catch
            {
                MinimumSfVersion = "0.0.0.0";
            }

            // currentSmartForms DB version
            XmlNode xCurrentSfVersion = root.SelectSingleNode("settings/setting [@key='currentSFDbVersion']");

            try
            {
                CurrentSFDBVersion = xCurrentSfVersion != null ? GetAttributeValue(xCurrentSfVersion, "value") : "0.0.0.0";
            }
            catch
            {
                CurrentSFDBVersion = "0.0.0.0";
            }

            // currentDbVersion
            XmlNode xCurrentDbVersion = root.SelectSingleNode("settings/setting [@key='currentDbVersion']");

            try
            {
                CurrentDBVersion = xCurrentDbVersion != null ? GetAttributeValue(xCurrentDbVersion, "value") : "0.0.0.0";
            }
            catch
            {
                CurrentDBVersion = "0.0.0.0";
            }

            // currentSpDbVersion
            var xCurrentSp2013Db = root.SelectSingleNode("settings/setting[@key='currentSpDbVersion']");
            // Reads the value attribute directly, so a node without it throws and stops loading.
            CurrentSp2013DbVersion = xCurrentSp2013Db != null ? xCurrentSp2013Db.Attributes["value"].Value : "4.14120.7.0";
            
            // Grab the ignore distributed locks value.
            XmlNode xIgnoreDistributedLocks = root.SelectSingleNode("settings/setting [@key='ignoreDistributedLocks']");
            try
            {
                // Short-circuit keeps a missing node at false; a value that is not "true" or
                // "false" also ends as false through the catch.
                IgnoreDistributedLocks = xIgnoreDistributedLocks != null && bool.Parse(GetAttributeValue(xIgnoreDistributedLocks, "value"));
            }
            catch
            {
                IgnoreDistributedLocks = false;
            }

			// minimumBPVersionForPatch
			SC_Trace.Write("Load minimum versions that we can patch.");
			var minimumBPVersionForPatchNode = root.SelectSingleNode("settings/setting[@key='minimumBPVersionForPatch']");
	        // The patch minimums stay empty strings when their settings are missing.
	        MinimumBPVersionForPatch = minimumBPVersionForPatchNode != null ? minimumBPVersionForPatchNode.Attributes["value"].Value : string.Empty;

			// minimumSFVersionForPatch
			var minimumSFVersionForPatchNode = root.SelectSingleNode("settings/setting[@key='minimumSFVersionForPatch']");
			MinimumSFVersionForPatch = minimumSFVersionForPatchNode != null ? minimumSFVersionForPatchNode.Attributes["value"].Value : string.Empty;

			// minimumCPVersionForPatch
			var minimumCPVersionForPatchNode = root.SelectSingleNode("settings/setting[@key='minimumCPVersionForPatch']");
			MinimumCPVersionForPatch = minimumCPVersionForPatchNode != null ? minimumCPVersionForPatchNode.Attributes["value"].Value : string.Empty;

            // breakOnPackageFailure
            var breakOnPackageFailureNode = root.SelectSingleNode("settings/setting[@key='breakOnPackageFailure']");
            // Read without a catch, so a value other than "true" or "false" fails the whole load.
            BreakOnPackageFailure = breakOnPackageFailureNode != null ? bool.Parse(breakOnPackageFailureNode.Attributes["value"].Value) : false;
            SC_Trace.Write("BreakOnPackageFailure: {0}", BreakOnPackageFailure);

            // minimumSPVersionForPatch
            var minimumSpVersionForPatchNode = root.SelectSingleNode("settings/setting[@key='minimumSPVersionForPatch']");
			MinimumSPVersionForPatch = minimumSpVersionForPatchNode != null ? minimumSpVersionForPatchNode.Attributes["value"].Value : string.Empty;
			
			SC_Trace.Write("Load App info");
		    
            var appName = root.SelectSingleNode("settings/setting[@key='appName']");
	        // Each app name, id and title setting falls back to a built-in default when its node
	        // is missing; a node without a value attribute throws.
	        AppName = appName != null ? appName.Attributes["value"].Value : "CALRELIO for SharePoint";
			SC_Trace.Write("App name: {0}", AppName);

            var appId = root.SelectSingleNode("settings/setting[@key='appId']");
            AppId = appId != null ? appId.Attributes["value"].Value : "00000000-0000-0000-0000-000000000001";
			SC_Trace.Write("App ID: {0}", AppId);

            var appTitle = root.SelectSingleNode("settings/setting[@key='appTitle']");
            AppTitle = appTitle != null ? appTitle.Attributes["value"].Value : "CALRELIO belbera for SharePoint";
			SC_Trace.Write("App Title: {0}", AppTitle);

            var appitAppName = root.SelectSingleNode("settings/setting[@key='appitAppName']");
            AppitAppName = appitAppName != null ? appitAppName.Attributes["value"].Value : "CALRELIO Appit for SharePoint";
            SC_Trace.Write("Appit App Name: {0}", AppitAppName);

            var appitAppId = root.SelectSingleNode("settings/setting[@key='appitAppId']");
            AppitAppId = appitAppId != null ? appitAppId.Attributes["value"].Value : "00000000-0000-0000-0000-000000000002";
            SC_Trace.Write("Appit App ID: {0}", AppitAppId);

            var appitAppTitle = root.SelectSingleNode("settings/setting[@key='appitAppTitle']");
            AppitAppTitle = appitAppTitle != null ? appitAppTitle.Attributes["value"].Value : "CALRELIO Appit for SharePoint";
            SC_Trace.Write("Appit App Title: {0}", AppitAppTitle);

            var userSearchAppName = root.SelectSingleNode("settings/setting[@key='userSearchAppName']");
            UserSearchAppName = userSearchAppName != null ? userSearchAppName.Attributes["value"].Value : "CALRELIO for SharePoint User Search";
            SC_Trace.Write("UserSearch App Name: {0}", UserSearchAppName);

            var userSearchAppId = root.SelectSingleNode("settings/setting[@key='userSearchAppId']");
            UserSearchAppId = userSearchAppId != null ? userSearchAppId.Attributes["value"].Value : "00000000-0000-0000-0000-000000000003";
            SC_Trace.Write("UserSearch App ID: {0}", UserSearchAppId);

            var userSearchAppTitle = root.SelectSingleNode("settings/setting[@key='userSearchAppTitle']");
            UserSearchAppTitle = userSearchAppTitle != null ? userSearchAppTitle.Attributes["value"].Value : "CALRELIO for SharePoint User Search";
            SC_Trace.Write("UserSearch App Title: {0}", UserSearchAppTitle);

            var defaultEncryptionType = root.SelectSingleNode("settings/setting[@key='defaultEncryptionType']");
            DefaultEncryptionType = defaultEncryptionType != null ? defaultEncryptionType.Attributes["value"].Value : "SQL";
            SC_Trace.Write("Default Encryption Type: {0}", DefaultEncryptionType);

            var useOnlineAppNode = root.SelectSingleNode("settings/setting[@key='useOnlineApp']");
            // Missing means false; a node with text that is not a boolean throws and is not
            // caught.
            OnlineApp = useOnlineAppNode != null && bool.Parse(useOnlineAppNode.Attributes["value"].Value);
            SC_Trace.Write("Use online app: {0}", OnlineApp);

            var skipRebootCheckNode = root.SelectSingleNode("settings/setting[@key='skipRebootCheck']");
            SkipRebootCheck = skipRebootCheckNode != null && bool.Parse(skipRebootCheckNode.Attributes["value"].Value);

            var requiredSilentXmlVersionNode = root.SelectSingleNode("settings/setting[@key='requiredSilentXmlVersion']");
	        RequiredSilentXmlVersion = requiredSilentXmlVersionNode != null ? requiredSilentXmlVersionNode.Attributes["value"].Value : string.Empty;

			var exportStrucutreNode = root.SelectSingleNode("settings/setting[@key='exportStrucutre']");
            if (exportStrucutreNode != null)
            {
                // Left at its default false when the node is missing; a non-boolean value throws.
                ExportStrucutre = bool.Parse(exportStrucutreNode.Attributes["value"].Value);
            }

            var appVersion = root.SelectSingleNode("settings/setting[@key='appVersion']");
            AppVersion = appVersion != null ? appVersion.Attributes["value"].Value : "4.14080.5.0";

            // SMTP timeout
            XmlNode xSMTPTimeOut = root.SelectSingleNode("settings/setting [@key='SMTPtimeout']");
			try
			{
				// No null check is needed here: a missing node makes GetAttributeValue return an
				// empty string, int.Parse throws, and the catch sets 10.
				_smtpTimeout = int.Parse(GetAttributeValue(xSMTPTimeOut, "value"));
			}
			catch
			{
				_smtpTimeout = 10;
			}

			// Service component counter
		    XmlNode xServiceCounter = root.SelectSingleNode("settings/setting [@key='']");
			try
			{
				// The query selects an empty key, and whatever it finds goes through
				// GetAttributeValue; when the result does not parse, the catch sets 3, the same as
				// the field initializer.
				_registeServiceComponentCounter = int.Parse(GetAttributeValue(xServiceCounter, "value"));
			}
			catch
			{
				_registeServiceComponentCounter = 3;
			}

			// Web Service timeout
		    XmlNode xWebServiceTimeout = root.SelectSingleNode("settings/setting [@key='webservicetimeout']");
			try
			{
				if (xWebServiceTimeout != null)
				{
					// Scaled by 1000, e.g. 90 becomes 90000; a missing node leaves 0 and an
					// unparsable value gives 300000.
					_webServiceTimeout = int.Parse(GetAttributeValue(xWebServiceTimeout, "value")) * 1000;
				}
			}
			catch
			{
				_webServiceTimeout = 300000;
			}

			// Check Domain user settings
			var dUserCheck = root.SelectSingleNode("settings/setting [@key='domainusercheck']");
			try
			{
				if (dUserCheck != null)
				{
					// Missing keeps the initializer true, and an unparsable value also gives true.
					_domainusercheck = bool.Parse(GetAttributeValue(dUserCheck, "value"));
				}
			}
			catch { _domainusercheck = true; }

            // Always Exit Unattended
            var xAlwaysExit = root.SelectSingleNode("settings/setting [@key='AlwaysExitUnattended']");
            try
            {
                // A missing node gives an empty string, bool.Parse throws, and the catch sets
                // true, so this flag defaults to true.
                AlwaysExitUnattended = bool.Parse(GetAttributeValue(xAlwaysExit, "value"));
            }
            catch { AlwaysExitUnattended = true; }

            // EnforceDbVersion
            var xEnforceDb = root.SelectSingleNode("settings/setting [@key='EnforceDbVersion']");
            try
            {
				if (xEnforceDb != null)
				{
					// Missing leaves the auto-property at false, but an unparsable value sets
					// true; the next few flags follow the same guard pattern with their own catch
					// values.
					EnforceDbVersionNode = bool.Parse(GetAttributeValue(xEnforceDb, "value"));
				}
            }
			catch
			{
				EnforceDbVersionNode = true;
			}

			// EnforceDbFormat
			var xEnforceDbFormat = root.SelectSingleNode("settings/setting [@key='EnforceDbFormat']");
			try
			{
				if (xEnforceDbFormat != null)
				{
					EnforceDbFormatNode = bool.Parse(GetAttributeValue(xEnforceDbFormat, "value"));
				}
			}
			catch
			{
				EnforceDbFormatNode = true;
			}

            // updateClaimsUpgrade
            var xEnforceUpdateClaimsUpgrade = root.SelectSingleNode("settings/setting [@key='updateClaimsUpgrade']");
            try
            {
				if (xEnforceUpdateClaimsUpgrade != null)
				{
					UpdateClaimsUpgrade = bool.Parse(GetAttributeValue(xEnforceUpdateClaimsUpgrade, "value"));
				}
            }
            catch
            {
                UpdateClaimsUpgrade = false;
            }

			// updateClaimsOther
			var xEnforceupdateClaimsOther = root.SelectSingleNode("settings/setting [@key='updateClaimsOther']");
			try
			{
				if (xEnforceupdateClaimsOther != null)
				{
					UpdateClaimsOther = bool.Parse(GetAttributeValue(xEnforceupdateClaimsOther, "value"));
				}
			}
			catch
			{
				UpdateClaimsOther = true;
			}

			// FakeAzure
			var xAzure = root.SelectSingleNode("settings/setting [@key='FakeAzure']");
			try
			{
				if (xAzure != null)
				{
					// Writes a static flag on DatabaseFunctions, so the value applies to every
					// later database call in the process, not just this product.
					DatabaseFunctions.FakeAzure = bool.Parse(GetAttributeValue(xAzure, "value"));
				}
			}
			catch
			{
				DatabaseFunctions.FakeAzure = false;
			}

            // upgrade467
            var xUpgrade467 = root.SelectSingleNode("settings/setting [@key='upgrade467']");
            try
            {
				if (xUpgrade467 != null)
				{
					Upgrade467Node = bool.Parse(GetAttributeValue(xUpgrade467, "value"));
				}
            }
            catch { Upgrade467Node = true; }

            // DisallowedDBVersions
            var xDisallowedDbVersions = root.SelectSingleNode("settings/setting [@key='disallowedUpgradeVersions']");
            // The list is filled by the loop below; a missing node makes that loop throw and the
            // empty catch leaves the list as it was.
            GetAttributeValue(xDisallowedDbVersions, "value");
		    try
		    {
		        // Entries are trimmed, e.g. "4.0, 4.1" adds "4.0" and "4.1"; the list is not
		        // cleared first.
		        foreach (string s in xDisallowedDbVersions.Attributes.GetNamedItem("value").Value.Split(','))
		        {
		            DisallowedDBVersionNode.Add(s.Trim());
		        }
		    }
		    catch (Exception)
		    {
		    }

            // checkwindows7
			var checkwindows7 = root.SelectSingleNode("settings/setting [@key='checkwindows7']");
			try
			{
				if (checkwindows7 != null)
				{
					_windows7 = bool.Parse(GetAttributeValue(checkwindows7, "value"));
				}
			}
			catch { _windows7 = true; }

            // Upgrade to 1.0.5b
            var upgrade105b = root.SelectSingleNode("settings/setting [@key='Upgrade105b']");
            try
            {
                if (upgrade105b != null)
                {
                    Upgrade105bNode = bool.Parse(GetAttributeValue(upgrade105b, "value"));
                }
            }
            catch { Upgrade105bNode = false; }

            //Long Process timeout
            var xTimeout = root.SelectSingleNode("settings/setting [@key='LongProcessTimeout']");
            if (xTimeout != null)
            {
                try
                {
                    // Static setting; it is only changed when the node exists, and an unparsable
                    // value sets 240 seconds.
                    Settings.LongProcessTimeOutInSeconds = int.Parse(GetAttributeValue(xTimeout,"value"));
                }
                catch
                {
                    Settings.LongProcessTimeOutInSeconds = 240;
                }
            }

            //short Process timeout
            var xShortProcessTimeOut = root.SelectSingleNode("settings/setting [@key='ShortProcessTimeout']");
            if (xShortProcessTimeOut != null)
            {
                try
                {
                    Settings.ShortProcessTimeOutInSeconds = int.Parse(GetAttributeValue(xShortProcessTimeOut, "value"));
                }
                catch
                {
                    Settings.ShortProcessTimeOutInSeconds = 60;
                }
            }

            // Check if fixed license key is allowed.
			var allowFixedLicenseKey = root.SelectSingleNode("settings/setting [@key='allowFixedLicense']");
			try
			{
				if (allowFixedLicenseKey != null)
				{
					AllowFixedLicenseKey = bool.Parse(GetAttributeValue(allowFixedLicenseKey, "value"));
				}
			}
			catch { AllowFixedLicenseKey = false; }

            // Package Manager
            var packageManager = root.SelectSingleNode("settings/setting [@key='PackageManager']");
            try
            {
                if (packageManager != null)
                {
                    PackageManager = bool.Parse(GetAttributeValue(packageManager, "value"));
                }
            }
            catch
            {
                PackageManager = false;
            }

            // silent config file nodes
            XmlNode xSilentConfigValue = root.SelectSingleNode("settings/setting [@key='createSilentConfig']");
			try
			{
				// The createSilentConfig node is looked up once and its attributes are read below;
				// value, email and messagebox each fall back to false when missing or unparsable.
				_silentConfigFileCreate = Convert.ToBoolean((xSilentConfigValue.Attributes.GetNamedItem("value").Value.ToString()));
			}
			catch
			{
				_silentConfigFileCreate = false;
			}

            try
			{
				_emailNotification = Convert.ToBoolean((xSilentConfigValue.Attributes.GetNamedItem("email").Value.ToString()));
			}
            catch
			{
				_emailNotification = false;
			}

            try
			{
				_messageboxNotification = Convert.ToBoolean((xSilentConfigValue.Attributes.GetNamedItem("messagebox").Value.ToString()));
			}
			catch
			{
				_messageboxNotification = false;
			}

			// mailserver, maillist and path are read without a guard, so the createSilentConfig
			// node and these three attributes are required for loading to succeed.
			_mailServer = xSilentConfigValue.Attributes.GetNamedItem("mailserver").Value.ToString();
			_emailAddresses = xSilentConfigValue.Attributes.GetNamedItem("maillist").Value.ToString();
		    _mailServer = xSilentConfigValue.Attributes.GetNamedItem("mailserver").Value.ToString();
			_silentConfigFilePath = xSilentConfigValue.Attributes.GetNamedItem("path").Value.ToString();
		    // An empty path means the silent config file goes to the process's current directory.
		    if (_silentConfigFilePath.Equals(string.Empty))
		    {
				_silentConfigFilePath = Environment.CurrentDirectory;
            }

			// Reset to "1" on every load, whatever was set before.
			_allUsers = "1";

			// restart required after install
		    XmlNode xRestart = root.SelectSingleNode("settings/setting [@key='restart']");
		    if (xRestart != null)
		    {
		        // A node without a value attribute gives an empty string, which Convert.ToBoolean
		        // rejects, so this and the next unguarded flags fail the load in that case.
		        _restart = Convert.ToBoolean(GetAttributeValue(xRestart, "value"));
		    }

			// hide user manager in add user select window
			XmlNode xHideUserManager = root.SelectSingleNode("settings/setting [@key='hideUserManager']");
			if (xHideUserManager != null)
			{
				_hideUserManager = Convert.ToBoolean(GetAttributeValue(xHideUserManager, "value"));
			}

			// fix machine config
		    XmlNode xMachineConfig = root.SelectSingleNode("settings/setting [@key='fmc']");
		    if (xMachineConfig != null)
		    {
		        _fixMachineConfig = Convert.ToBoolean(GetAttributeValue(xMachineConfig, "value"));
		    }

            // install only
            try
            {
                var xInstallOnly = root.SelectSingleNode("settings/setting [@key='installOnly']");
                if (xInstallOnly != null)
                {
                    _installOnly = Convert.ToBoolean(GetAttributeValue(xInstallOnly, "value"));
                }
            }
            catch {}

			// resource string
            XmlNode xResource = root.SelectSingleNode("settings/setting [@key='languageResource']");
		    if (xResource != null)
		    {
		        _resourceString = GetAttributeValue(xResource, "value");
		    }

			// default path
            XmlNode xDefPath = root.SelectSingleNode("settings/setting [@key='defaultPath']");
			// The defaultPath setting and its value attribute are required; its text is the
			// fallback install folder.
			_defaultPath = xDefPath.Attributes.GetNamedItem("value").Value.ToString();
			foreach (XmlNode node in xDefPath.SelectNodes("alternatePath"))
			{
				// The first alternatePath child whose product guid is installed replaces the
				// default with that product's component path; later children are not checked.
				if (InstallChecker.IsProductInstalledByGUID(node.Attributes.GetNamedItem("prodGuid").Value.ToString()))
				{
					_defaultPath = InstallChecker.GetComponentPath(node.Attributes.GetNamedItem("prodGuid").Value.ToString(), node.Attributes.GetNamedItem("compGuid").Value.ToString());
					break;
				}
			}

			// SQL Timeout
            XmlNode xSQLTimeOut = root.SelectSingleNode("settings/setting [@key='sqltimeout']");
            try
			{
				if (xSQLTimeOut != null)
				{
					// Missing leaves 0; a present but unparsable value gives 7200.
					_sqlTimeout = int.Parse(GetAttributeValue(xSQLTimeOut, "value"));
				}
			}
			catch
			{
				_sqlTimeout = 7200;
			}

			// The dependant path copies the default path as it stands now, before any
			// installed-product detection below changes _defaultPath.
			_dependantPath = _defaultPath;
			if (!string.IsNullOrEmpty(_dependantPath))
			{
				_showPath = false;
			}

		    //Load in each component.
			SC_Trace.WriteIndent("Processing components...");

            // Cleared so a repeated Load on the same instance does not keep components from an
            // earlier document.
            Components.Clear();
            SC_Trace.WriteIndent("Checking for items to upgrade...");
            // First upgrade pass: for every installed previous product it records one upgrade item
            // per listed upgrade type, which LoadComponent then uses to mark matching components
            // as upgrades.
            PreviousGuids = new List<string>();

            if (root.SelectNodes("prev/comp") != null)
                foreach (XmlNode xComp in root.SelectNodes("prev/comp"))
				{
                    if (xComp.SelectNodes("add") != null)
                        foreach (XmlNode xAdd in xComp.SelectNodes("add"))
						{
                            try
                            {
                                // The guid is recorded before the installed check, so
                                // PreviousGuids holds installed and not-installed products alike.
                                var guid = xAdd.Attributes.GetNamedItem("guid").Value;
                                PreviousGuids.Add(guid);
                                if (InstallChecker.IsProductInstalledByGUID(guid))
                                {
                                    var index = 0;
                                    // The upgradetype attribute is a comma list; e.g.
                                    // "SERVER,CLIENT" adds two items that share the guid and
                                    // component type.
                                    var types = xAdd.Attributes.GetNamedItem("upgradetype").Value.Split(',');
                                    foreach (var upgradetype in types)
                                    {
                                        var componentGuid = xAdd.Attributes.GetNamedItem("guid").Value;
                                        var componenttype = xAdd.Attributes.GetNamedItem("type").Value;
                                        _upgradeItems.Add(new []{componentGuid, upgradetype, componenttype });
                                        index++;
                                        SC_Trace.Write($"Adding upgrade item info. Guid: {componentGuid} Type: {componenttype} Item: {xAdd}");
                                    }
                                    // Any installed previous product marks the whole product as
                                    // installed.
                                    _productInstalled = true;
                                    // Only the first installed previous product sets the installed
                                    // version, because later matches find the field already
                                    // filled.
                                    if (String.IsNullOrEmpty(_installedVersion))
                                    {
                                        _installedVersion =
                                            InstallChecker.GetInstallVersionByGUID(
                                                xAdd.Attributes.GetNamedItem("guid").Value);
                                        System.Diagnostics.Trace.Write("Installed Version: " + _installedVersion);

                                        // For this license type only, the default path is taken
                                        // from the installed product's directory.
                                        if (LicenseType.Equals(Helper.GetStringValue(LicenseTypes.k2belberaDocs)))
                                        {
                                            _defaultPath =
                                                InstallChecker.GetInstallDirectoryByGUID(
                                                    xAdd.Attributes.GetNamedItem("guid").Value);
                                        }
                                    }
                                }
                            }
                            catch{}
                        }
                }
            SC_Trace.WriteUnindent("Finished checking for items to upgrade.");

			//Load in each component.
			var sortedComponents = new SortedList<int, SC_Component>();
			// Components are created in the document's component order, and each one may call
			// UpdateConfigPaths, so the last component with an existing install folder decides
			// _installDir at this point.
			foreach (string componentType in ComponentTypes)
			{
                LoadComponent(root, componentType, sortedComponents);
			}

			try
			{
			    foreach (var sortedComponent in sortedComponents)
			    {
			        SC_Trace.Write("Added component to list: {0}", sortedComponent.Value.Name);
			        // The SortedList yields components in ascending SortOrder, which becomes the
			        // order of _components and of every later loop over it.
			        _components.Add(sortedComponent.Value);
			    }
			}
			catch (Exception)
			{
			}

            // The first-pass items were needed only by LoadComponent; the list is rebuilt below
            // with the chosen upgrade path for each installed previous product.
            _upgradeItems.Clear();
			// Mark Components as Upgrade if they are installed.
			if (root.SelectNodes("prev/comp") != null)
				foreach (XmlNode xComp in root.SelectNodes("prev/comp"))
				{
					if (xComp.SelectNodes("add") != null)
						foreach (XmlNode xAdd in xComp.SelectNodes("add"))
						{
							try
							{
								if (InstallChecker.IsProductInstalledByGUID(xAdd.Attributes.GetNamedItem("guid").Value.ToString()))
								{
									var index = 0;
									var types = xAdd.Attributes.GetNamedItem("upgradetype").Value.Split(',');
								    // Tracks whether an upgrade type has been chosen for this guid
								    // yet.
								    var firstCanInstall = false;

									foreach (var upgradetype in types)
									{
										// A type is taken when its component can install, or when
										// it is the last listed type and nothing was taken yet;
										// e.g. with "A,B" and neither installable, A is deselected
										// and B is still taken.
										if (GetComponent(upgradetype).CanInstall || index == (types.Length-1) && !firstCanInstall)
										{
											firstCanInstall = true;;
											_upgradeItems.Add(new[]
											{
												xAdd.Attributes.GetNamedItem("guid").Value,
												upgradetype,
												xAdd.Attributes.GetNamedItem("type").Value,
												types[0]
											});
										}
										else
										{
										    // Listed types that are neither installable nor the
										    // fallback are deselected so they are not installed as
										    // an upgrade.
										    this.GetComponent(upgradetype).ComponentSelected = false;
										}
										index++;
									}
									if (!firstCanInstall)
									{
										this.GetComponent(types[0]).ComponentSelected = true;
									}
									// Any installed previous product marks the product installed,
									// as in the first pass.
									_productInstalled = true;
								}
							}
							catch
							{
							}
						}
				}
            SC_Trace.WriteUnindent("Finished processing components.");

            SC_Trace.Write("Checking for dependant components...");
			foreach (SC_Component sComponent in Components)
			{
				// A parent that needs a child stays selected only if at least one installable
				// component names its type as DependantType.
				if (sComponent.OneChildRequired)
				{
					bool requireOneChild = false;
					foreach (SC_Component cComponent in Components)
					{
						// Only installable components count, so a child that cannot install does
						// not keep its parent selected.
						if (cComponent.CanInstall)
						{
							if (cComponent.DependantType.Equals(sComponent.ComponentType))
							{
								requireOneChild = true;
								break;
							}
						}
					}
					if (!requireOneChild)
					{
						// Clearing the selection keeps a parent with no possible child out of the
						// install.
						sComponent.ComponentSelected = false;
					}
				}
			}
		    SC_Trace.Write("Finished checking for dependant components.");

            SC_Trace.Write("Linking updates to components...");
            // Patch files are looked for in an updates folder under the process's current
            // directory, not under the install folder.
            var updatesDir = new DirectoryInfo(Path.Combine(Environment.CurrentDirectory, "updates"));
            if (Directory.Exists(updatesDir.FullName))
                foreach (var updatePath in updatesDir.GetFiles())
                {
                    foreach (var component in _components)
                    {
                        // The patch's product guid is read once per component pair; an empty guid
                        // means the file is not taken as a patch.
                        var productGuid = InstallChecker.GetmspGUID(updatePath.FullName);
                        if ((productGuid != "") && InstallChecker.ISProductMsp(updatePath.FullName, component.Guid))
                        {
							// A patch is linked when the component is not installed, or when the
							// patch is not applied yet and either its version compares above the
							// installed one or the component's setup type includes Mandatory.
							if ((!component.ComponentInstalled) ||
                                (!InstallChecker.IsProductPatchInstalled(component.Guid, productGuid) &&
                                    (!(Dependency.ValidateVersion(InstallChecker.GetmspUpdatedVersion(updatePath.FullName), component.CurrentInstalledVersion) <= 0)
                                     || AinB(SetupTypes.Mandatory, component.SetupType))
                                )
                            )
                            {
                                // Looks the component up by type again, which gives back the first
                                // component of that type and records the patch's updated version
                                // together with the file path.
                                this.GetComponent(component.ComponentType).AddUpdate(new []{InstallChecker.ProductMspUpdatedVersion(updatePath.FullName), updatePath.FullName});
							}
                        }
                    }
                }
            SC_Trace.Write("Finished linking updates to components.");

			// Load Configuration File
			XmlNode xConfig = root.SelectSingleNode("settings/setting [@key='config']");
			try
			{
				// The config setting gives the application file, its folder and the product and
				// component guids used to ask the installer for the component's path; any missing
				// attribute empties the path.
				_configApp = xConfig.Attributes.GetNamedItem("value").Value.ToString();
				_configDirectory = xConfig.Attributes.GetNamedItem("folder").Value.ToString();
				_configAppPath = InstallChecker.GetComponentPath(xConfig.Attributes.GetNamedItem("prodguid").Value.ToString(), xConfig.Attributes.GetNamedItem("componentguid").Value.ToString());
			}
			catch
			{
				_configAppPath = string.Empty;
			}

		    // Without an installer path, the config path is built from the CONFIGURATION
		    // component's folder, or from the default path when that folder does not exist.
		    if (string.IsNullOrEmpty(_configAppPath))
		    {
		        try
		        {
		            // GetComponent never returns null, so the catch is reached only when building
		            // the path itself throws, e.g. on a null install folder.
		            _configAppPath = Path.Combine(this.GetComponent("CONFIGURATION").ComponentInstallDirectory, _configDirectory) + @"\";
		        }
		        catch
		        {
		            _configAppPath = Path.Combine(_defaultPath, _configDirectory) + @"\";

		        }
                if (!Directory.Exists(this.GetComponent("CONFIGURATION").ComponentInstallDirectory))
				{
					_configAppPath = Path.Combine(_defaultPath, _configDirectory) + @"\";
				}
			}

			// When the folder of the config application exists, the install folder is taken as the
			// parent of the config folder.
			if (Directory.Exists(Path.GetDirectoryName(Path.Combine(_configAppPath, _configApp))))
			{
				Path.GetDirectoryName(Path.Combine(_configAppPath, _configApp));
				// Cuts twice at the last backslash: "C:\App\Setup\" becomes "C:\App\Setup", then
				// "C:\App\"; without a trailing backslash, "C:\App\Setup" would end as "C:\".
				_installDir = _configAppPath.Substring(0, _configAppPath.LastIndexOf(@"\"));
				_installDir = _installDir.Substring(0, _installDir.LastIndexOf(@"\")) + @"\";
				_configAppPath = Path.Combine(_configAppPath, _configApp);
			}
			else
			{
				// Otherwise everything falls back to the default path, e.g. "C:\App\" with folder
				// "Setup" and app "Config.exe" gives "C:\App\Setup\Config.exe".
				_installDir = _defaultPath;
				_configAppPath = Path.Combine(Path.Combine(_installDir, _configDirectory), _configApp);
			}
			SC_Trace.WriteIndent("Loading services...");
			// Load services
			if (root.SelectSingleNode("runningServices") != null)
				foreach (XmlNode xService in root.SelectSingleNode("runningServices"))
				{
					try
					{
						// Comment nodes are skipped by type name; a child that fails to build a
						// service object is dropped by the empty catch.
						if (xService.GetType().ToString() != "System.Xml.XmlComment")
						{
						    SC_Trace.WriteIndent("Adding new service object...");
							// Services are appended, so loading twice into the same instance adds
							// them again.
							_productServices.Add(new SC_Services(xService));
						    SC_Trace.WriteUnindent("Finished adding new service object.");
						}
					}
					catch
					{
					}
				}
			else
                SC_Trace.Write("Found no running services nodes to load.");
            SC_Trace.WriteUnindent("Finished loading services.");

			// Load running processes
            SC_Trace.WriteIndent("Loading processes...");
			// Processes and Windows functions below follow the same pattern: direct children,
			// comments skipped, failures dropped.
			XmlNode xprocesses = root.SelectSingleNode("runningProcesses");
			if (xprocesses != null)
				foreach (XmlNode xProcess in xprocesses)
				{
					try
					{
						if (xProcess.GetType().ToString() != "System.Xml.XmlComment")
						{
                            SC_Trace.WriteIndent("Adding new process object...");
							_productProcesses.Add(new SC_Processes(xProcess));
						    SC_Trace.WriteUnindent("Finished adding new process object.");
                        }
					}
					catch
					{
					}
				}
			else
                SC_Trace.Write("Found no running processes nodes to load.");
            SC_Trace.WriteUnindent("Finished loading processes.");

			// Load windows functions
            SC_Trace.WriteIndent("Loading Windows functions...");
            XmlNode xWindowsFunctions = root.SelectSingleNode("windowsFunctions");
			if (xWindowsFunctions != null)
				foreach (XmlNode xWindowsFunction in xWindowsFunctions)
				{
					try
					{
						if (xWindowsFunction.GetType().ToString() != "System.Xml.XmlComment")
						{
                            SC_Trace.WriteIndent("Adding new Windows function object...");
						  _productWindowsFunctions.Add(new SC_WindowsFunctions(xWindowsFunction));
                            SC_Trace.WriteUnindent("Finished adding new Windows function object.");
                        }
					}
					catch
					{
					}
				}
			else
                SC_Trace.Write("Found no Windows Function nodes to load.");
            SC_Trace.WriteUnindent("Finished loading Windows functions.");


            // Find redistributables and if they are missing add them to the install queue
		    SC_Trace.WriteIndent("Loading redistributables...");
		    // Each redistributable is added to the install list only when neither it nor any of
		    // its child patch entries is found on the machine and an entry fits the process
		    // bitness.
		    foreach (XmlNode redists in root.SelectNodes("redistributables"))
            {
                foreach (XmlNode redist in redists.SelectNodes("redistibutable"))
                {
                    try
                    {
                        if (redist.GetType().ToString() != "System.Xml.XmlComment")
                        {
                            var installed = false;
                            // dependancy and source are required; without them the entry fails and
                            // the outer catch logs it.
                            var dep = redist.Attributes.GetNamedItem("dependancy").Value;
                            var source = redist.Attributes.GetNamedItem("source").Value;
                            string[] kbs = null;
                            string kbString = null;
                            var version = string.Empty;

                            //Check for a KB Article
                            if (redist.Attributes["version"] != null)
                            {
                                version = redist.Attributes["version"].Value;
                            }
                            // The optional kb attribute is a comma list of updates; any one of
                            // them being installed counts the redistributable as present.
                            if (redist.Attributes["kb"] != null)
                            {
                                kbString = redist.Attributes["kb"].Value;
                                kbs = kbString.Split(',');
                            }

                            
                            // The dependancy attribute is a comma list of product name parts, and
                            // any one that is installed is enough.
                            var depItems = dep.Split(',');
                            
                            //Check if this redist is installed via our redist check
                            if (!RedistInstalled(depItems, source, version, kbs))
                            {
                                SC_Trace.WriteIndent("Redist not installed");
                                
                                //Run through the list of Patches and selected the best
                                foreach (XmlNode patch in redist)
                                {
                                    try
                                    {
                                        // A child patch entry whose dependancy name parts are
                                        // found also counts as installed; a child without that
                                        // attribute throws and the empty catch moves on to the
                                        // next.
                                        if (redist.GetType().ToString() != "System.Xml.XmlComment" && InstallChecker.IsProductInstalledfromNamePart(patch.Attributes.GetNamedItem("dependancy").Value.Split(','), false))
                                        {
                                            installed = true;
                                            SC_Trace.WriteIndent("redist dependancy is installed");
                                            break;
                                        }
                                    }
                                    catch
                                    {}
                                }
                            
                                // Reached only when neither the main entry nor any child patch is
                                // installed.
                                if (!installed)
                                {
                                    //This redist package is not installed
                                    SC_Trace.WriteIndent("redist dependancy not installed");
                                    var redistAdded = false;
                                    var am32Bit = false;
                                    // architecture32 must exist on the main node, since reading
                                    // its Value otherwise throws; unparsable text leaves am32Bit
                                    // false.
                                    if (!bool.TryParse(redist.Attributes["architecture32"].Value, out am32Bit))
                                    {
                                        SC_Trace.Write("Could not parse attribute.");
                                    }
                                    SC_Trace.Write("32 bit: {0}", am32Bit);
                                    // IntPtr.Size is 8 in a 64-bit process, so a non-32-bit entry
                                    // is used only there and a 32-bit entry only in a 32-bit
                                    // process.
                                    if ((am32Bit == false) && (IntPtr.Size == 8))
                                    {
                                        // Not 32 bit redist and 64 bit
                                        _redistributables.Add(redist.Attributes.GetNamedItem("name").Value, new string[] { redist.Attributes.GetNamedItem("source").Value, redist.Attributes.GetNamedItem("action").Value, redist.Attributes.GetNamedItem("dependancy").Value, version, kbString });
                                        redistAdded = true;
                                        SC_Trace.Write("Redist added to list");
                                    }
                                    else if (am32Bit && (IntPtr.Size != 8))
                                    {
                                        // Is 32 bit redist and 32 bit system
                                        _redistributables.Add(redist.Attributes.GetNamedItem("name").Value, new string[] { redist.Attributes.GetNamedItem("source").Value, redist.Attributes.GetNamedItem("action").Value, redist.Attributes.GetNamedItem("dependancy").Value, version, kbString });
                                        redistAdded = true;
                                        SC_Trace.Write("Redist added to list");
                                    }
                                    else
                                    {
                                        SC_Trace.Write("Redist not added to list, 32bit: {0}, IntPtr.Size: {1}", am32Bit, IntPtr.Size);
                                    }

										// When the main entry does not fit the process bitness,
										// the first child patch that fits is added instead.
										if (!redistAdded)
                                    {
                                        // no patch chosen, choose non patch version install
                                        foreach (XmlNode patch in redist)
                                        {
                                            try
                                            {
                                                if (redist.GetType().ToString() != "System.Xml.XmlComment")
                                                {
                                                    am32Bit = false;
                                                    // A child without architecture32 throws and the
                                                    // catch skips it; a child with unparsable text
                                                    // counts as not 32-bit.
                                                    bool.TryParse(patch.Attributes.GetNamedItem("architecture32").Value, out am32Bit);
													string patchVersion = patch.Attributes["version"] != null ? patch.Attributes.GetNamedItem("version").Value : string.Empty;

                                                    if (am32Bit == false && IntPtr.Size == 8)
                                                    {
                                                        // Not 32 bit redist and 64 bit
														_redistributables.Add(patch.Attributes.GetNamedItem("name").Value, new[] { patch.Attributes.GetNamedItem("source").Value, patch.Attributes.GetNamedItem("action").Value, patchVersion });
                                                        // Only the first fitting child is added; a name
                                                        // already in the dictionary makes Add throw, which
                                                        // the inner catch swallows, and the loop moves to
                                                        // the next child.
                                                        break;
                                                    }
                                                    else if (am32Bit && IntPtr.Size != 8)
                                                    {
                                                        // Is 32 bit redist and 32 bit system
														_redistributables.Add(patch.Attributes.GetNamedItem("name").Value, new[] { patch.Attributes.GetNamedItem("source").Value, patch.Attributes.GetNamedItem("action").Value, patchVersion }); 
                                                        break;
                                                    }
                                                }
                                            }
                                            catch
                                            {}
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        SC_Trace.Write("Could not load redist: {0}", ex);
                    }
                }
            }
		    // The count is logged as bare text.
		    var redistCount = _redistributables.Count;
            SC_Trace.Write(redistCount.ToString());
		    SC_Trace.WriteUnindent("Finished loading redistributables.");

		    WindowsFeatures = new List<WindowsFeature>();
            // The double slash searches the whole document, so feature nodes are collected under
            // any windowsFeatures element, not only under the root.
            foreach (XmlNode node in root.SelectNodes("//windowsFeatures/feature"))
		    {
		        WindowsFeatures.Add(WindowsFeature.Load(node));
		    }
            
			// See if there is anything installed.

			// Try to determine CONFIGURATION state first
            SC_Trace.WriteIndent("Determining installed state of components and product...");
			// Installed state is decided here; the loop stops at the first installed CONFIGURATION
			// component, and any installed component marks the product installed.
			bool configurationInstalled = false;
			foreach (SC_Component sComponent in _components)
			{
				if (sComponent.ComponentInstalled)
				{
					if (sComponent.ComponentType.Equals("CONFIGURATION"))
					{
					    SC_Trace.Write("CONFIGURATION component detected as installed.");
						configurationInstalled = true;

						// The first guess for the previous config file is
						// setup\configuration.config under the default install folder.
						_oldConfigurationConfig = Path.Combine(DefaultFolderPaths.InstallDir, @"setup\configuration.config");

                        // If that guess is missing, the installer's component paths for the
                        // installed CONFIGURATION product are searched for a Product.config.
                        if (!File.Exists(_oldConfigurationConfig) || !_oldConfigurationConfig.Contains(@"\"))
                        {
                            SC_Trace.Write("Retrieving product component paths for CONFIGURATION...");
                            var componentPaths = InstallChecker.GetProductComponentPaths(sComponent.CurrentInstalledGUID);
                            SC_Trace.Write("Finished retrieving product component paths for CONFIGURATION.");

                            SC_Trace.Write("Searching for config files location...");
                            foreach (string cPaths in componentPaths)
						    {
							    // A folder holding Product.config gives its parent plus
							    // configuration.config; e.g. "C:\App\Setup\" is cut to
							    // "C:\App\Setup", giving "C:\App\Setup\configuration.config",
							    // while "C:\App\Setup" would give "C:\App\configuration.config".
							    if (!string.IsNullOrEmpty(cPaths) && File.Exists(Path.Combine(cPaths, "Product.config")))
							    {
							        var mPath = cPaths.Substring(0, cPaths.LastIndexOf(@"\"));
							        _oldConfigurationConfig = Path.Combine(mPath, "configuration.config");
							        break;
							    }
							    // A path that is itself the Product.config file gives the file's
							    // folder, e.g. "C:\App\Setup\Product.config" leads to
							    // "C:\App\Setup\configuration.config".
							    if (!string.IsNullOrEmpty(cPaths) && File.Exists(cPaths) && cPaths.EndsWith("Product.config", StringComparison.OrdinalIgnoreCase))
							    {
							        var mPath = cPaths.Substring(0, cPaths.LastIndexOf(@"\"));
							        _oldConfigurationConfig = Path.Combine(mPath, "configuration.config");
							        break;
							    }
						    }
                        }
					    SC_Trace.Write("Finished searching for config files location. Path: " + _oldConfigurationConfig);

                        // The installed version comes from the CONFIGURATION component when it is
                        // installed.
                        _installedVersion = sComponent.CurrentInstalledVersion;

					    // Uses the default folder when it exists, otherwise asks the installer for
					    // the installed product's directory.
					    var path = DefaultFolderPaths.InstallDir;
					    if (!Directory.Exists(path))
					    {
					        path = InstallChecker.GetInstallDirectoryByGUID(sComponent.CurrentInstalledGUID);
                        }
					    // Case-insensitive prefix check; when the old config sits under that
					    // folder, only the default path is moved there.
					    if (!string.IsNullOrEmpty(path) && _oldConfigurationConfig.ToLower().StartsWith(path.ToLower()))
					    {
					        _defaultPath = path;
					    }
                        else if (_oldConfigurationConfig.ToLower().EndsWith(@"configuration\configuration.config"))
						{
							// Two folders up from the config file, e.g.
							// "C:\App\Setup\configuration.config" gives "C:\App".
							_defaultPath = Path.GetDirectoryName(Path.GetDirectoryName(_oldConfigurationConfig));
							_installDir = Path.GetDirectoryName(Path.GetDirectoryName(_oldConfigurationConfig));
						}
                        else if(_oldConfigurationConfig.ToLower().EndsWith(@"setup\configuration.config"))
						{
							_defaultPath = Path.GetDirectoryName(Path.GetDirectoryName(_oldConfigurationConfig));
							_installDir = Path.GetDirectoryName(Path.GetDirectoryName(_oldConfigurationConfig));
						}
						_productInstalled = true;
						// Stops at the first installed CONFIGURATION component; components after
						// it in sort order are not logged.
						break;
					}
					else
					{
						_productInstalled = true;
                        SC_Trace.Write("Component is installed: " + sComponent.Name);
                    }
				}
			}

			// If CONFIGURATION wasn't detected as installed, then select first installed component and find version
			if (!configurationInstalled)
			{
                SC_Trace.Write("CONFIGURATION component not detected as installed.");
                // Without an installed CONFIGURATION, the first installed component in sort order
                // supplies the installed version.
                foreach (SC_Component sComponent in _components)
				{
					if (sComponent.ComponentInstalled)
					{
						_installedVersion = sComponent.CurrentInstalledVersion;
						break;
					}
				}
			}
            SC_Trace.WriteUnindent("Finished determining installed state of components and product.");

			if (ProductInstalled)
			{
				// For this license type the label is a fixed product text with the installed
				// version, and no config file is read.
				if (LicenseType.Equals(Helper.GetStringValue(LicenseTypes.BLACKJAX)))
				{
					_currentInstalledProduct = "CALRELIO SmartForms (" + _installedVersion + ")";
				}
				else
				{
                    SC_Trace.Write("Retrieving name of current installed product...");
                    string installedConfigFile = _oldConfigurationConfig;
				    // When the old config file is missing, the installer is asked for the
				    // configuration.config path of the installed CONFIGURATION product.
				    if (!File.Exists(installedConfigFile))
				    {
				        installedConfigFile = (InstallChecker.GetProductComponentPaths(GetComponent("CONFIGURATION").CurrentInstalledGUID, @"configuration.config"));
				    }
                    SC_Trace.Write($"config path: {installedConfigFile}");
					if (File.Exists(installedConfigFile))
					{
						_oldConfigurationConfig = installedConfigFile;
						var previousconfig = Path.Combine(Path.GetDirectoryName(installedConfigFile), "Product.config");
					    SC_Trace.Write("Using old config path: {0}", previousconfig);
					    // With no Product.config beside the old config, Setup\Product.config is
					    // read instead; that file must exist, since its Load is not guarded and a
					    // failure stops the load.
					    if (!File.Exists(previousconfig))
						{
							previousconfig = Path.Combine(Path.GetDirectoryName(installedConfigFile), @"Setup\Product.config");
							var xDoc = new XmlDocument();
							xDoc.Load(previousconfig);
							// That file's layout stores the product name in SETTING/add with name
							// productname.
							XmlNode xNode = xDoc.DocumentElement.SelectSingleNode("SETTING/add [@name='productname']");
							if (xNode != null)
							{
								_currentInstalledProduct = GetAttributeValue(xNode, "value") + " (" + _installedVersion + ")";
							}
						}
						else
						{
							// The Product.config beside the old config is read, trying an add node
							// keyed name first and then the product node's name attribute.
							var xDoc = new XmlDocument();
							xDoc.Load(previousconfig);
							var xRoot = xDoc.DocumentElement;
							var xNode = xRoot.SelectSingleNode("add [@key='name']");
							if (xNode != null)
							{
								_currentInstalledProduct = GetAttributeValue(xNode, "value") + " (" + _installedVersion + ")";
							}
							else
							{
								xNode = xRoot.SelectSingleNode("product");
								if (xNode != null)
								{
									_currentInstalledProduct = GetAttributeValue(xNode, "name") + " (" + _installedVersion + ")";
								}
							}
						}
					}
				}
			    SC_Trace.Write("Finished retrieving name of current installed product: " + _currentInstalledProduct);
            }
			else
			{
				// For a new install, the previous config path simply points at the config
				// application path computed above.
				_oldConfigurationConfig = _configAppPath;
			}

			// Set default locations for installed components without an install directory.
			foreach (SC_Component cComponent in _components)
			{
                // Installed components without a folder get the product install folder, except
                // under the documentation license type.
                if (cComponent.ComponentInstalled && 
                    !this.LicenseType.Equals(Helper.GetStringValue(LicenseTypes.k2belberaDocs)) && 
                    !this.LicenseType.Equals(Helper.GetStringValue(LicenseTypes.k2belberaDocs)) &&
                        string.IsNullOrEmpty(cComponent.ComponentInstallDirectory))
				{
					cComponent.ComponentInstallDirectory = _installDir;
				}
            }

            SC_Trace.WriteIndent("Determining conflicting components...");
		    // Conflicting items are the value attributes of every child of prev/incomp nodes;
		    // children without one are skipped.
		    if (root.SelectNodes("prev/incomp") != null)
		        foreach (XmlNode xComp in root.SelectNodes("prev/incomp"))
		        {
		            foreach (XmlNode xAdd in xComp)
		            {
		                try
		                {
		                    _conflictItems.Add(xAdd.Attributes.GetNamedItem("value").Value.ToString());
		                }
		                catch
		                {
		                }
		            }
		        }

            // Alternates that cannot be installed are removed from each component's list; they are
            // collected first because removing from a list during its own foreach would throw.
            foreach (var component in Components)
            {
                var alternationComponents = new List<String>(); 
                if (component.AlternateComponents.Count > 0)
                {
                    foreach (var alternationComponent in component.AlternateComponents)
                    {
                        if (GetComponent(alternationComponent).CanInstall == false) alternationComponents.Add(alternationComponent);
                    }
                }
                foreach (var s in alternationComponents)
                {
                    component.AlternateComponents.Remove(s);
                }
            }
            SC_Trace.WriteUnindent("Finished determining conflicting components.");

			// Runs after components are final because the dialog visibility check reads each
			// component's flags.
			LoadDialogs(root);
            
            LoadObsolete(root);

            
			// The configuration data model is built from the same root only for a full load.
			if (!QuickLoad)
			{

			    _dataModel = new CfgDataModel(root);
			}
            SC_Trace.WriteUnindent("Finished parsing product config file");
        }

        /// <summary>
        /// Builds one component from the node whose type attribute matches, then flags it as an
        /// upgrade when a first-pass upgrade item names its type; any exception leaves the
        /// component out of the list.
        /// </summary>
        private void LoadComponent(XmlNode root, string sComponent, SortedList<int,SC_Component> sortedComponents)
        {
            try
            {
                SC_Trace.WriteIndent("Creating component: " + sComponent);
                // The type text is placed inside the XPath predicate, so a missing node is handed
                // to the component constructor as null.
                var component = new SC_Component(sComponent, root.SelectSingleNode("product/components/component [@type='" + sComponent + "']"));
                SC_Trace.Write("MSI Exists: {0}", File.Exists(component.Msi));

                SC_Trace.WriteUnindent("Finished creating component: " + sComponent);
                // Upgrade items exist only when an installed previous product was found in the
                // first pass.
                if (_upgradeItems.Count > 0)
                {
                    SC_Trace.Write("Upgrade items: {0}", _upgradeItems.Count);
                    foreach (var item in _upgradeItems)
                    {
                        SC_Trace.Write("Checking {0}", item[1]);
                        // Only the first item whose upgrade type matches, and only when this
                        // component's MSI is on disk, flags the component.
                        if (item[1].Equals(component.ComponentType) && File.Exists(component.Msi))
                        {
                            SC_Trace.Write("Component " + sComponent + " flagged to be upgraded.");
                            component.ComponentInstalled = true;
                            component.NewComponent = false;
                            component.ComponentSelected = true;
                            // The installed version and guid come from the previous product named
                            // in the item, which is what the upgrade replaces.
                            component.CurrentInstalledVersion = InstallChecker.GetInstallVersionByGUID(item[0]);
                            component.CurrentInstalledGUID = item[0];
                            component.LatestVersion = false;

                            if (component.ComponentType.Equals("CONFIGURATION"))
                            {
                                // On a fresh instance the previous config path is still empty
                                // here, so the component-path search below runs.
                                if (File.Exists(_oldConfigurationConfig))
                                {
                                    var xDoc = new XmlDocument();
                                    xDoc.Load(Path.Combine(Path.GetDirectoryName(_oldConfigurationConfig), "Product.config"));
                                    var root2 = xDoc.DocumentElement;
                                    _currentInstalledProduct = root2.SelectSingleNode("product").Attributes.GetNamedItem("name").Value.ToString() + " (" + root2.SelectSingleNode("product").Attributes.GetNamedItem("version").Value.ToString() + ")";
                                    InstallDir = Path.GetDirectoryName(Path.GetDirectoryName(_oldConfigurationConfig));
                                }
                                else
                                {
                                    // Searches the previous product's component paths for
                                    // Product.config, as the installed-state step does later, and
                                    // reads the product's name and version from it.
                                    foreach (string productPah in InstallChecker.GetProductComponentPaths(item[0]))
                                    {
                                        if (!string.IsNullOrEmpty(productPah) && File.Exists(Path.Combine(productPah, "Product.config")))
                                        {
                                            // The install folder is taken two levels above the
                                            // path, e.g. "C:\App\Setup\" gives mPath
                                            // "C:\App\Setup" and InstallDir "C:\App\".
                                            var mPath = productPah.Substring(0, productPah.LastIndexOf(@"\"));
                                            _oldConfigurationConfig = Path.Combine(mPath, "Configuration.Config");
                                            var xDoc = new XmlDocument();
                                            xDoc.Load(Path.Combine(productPah, "Product.config"));
                                            var root2 = xDoc.DocumentElement;
                                            _currentInstalledProduct = root2.SelectSingleNode("product").Attributes.GetNamedItem("name").Value.ToString() + " (" + root2.SelectSingleNode("product").Attributes.GetNamedItem("version").Value.ToString() + ")";
                                            InstallDir = mPath.Substring(0, mPath.LastIndexOf(@"\"));
                                            break;
                                        }
                                        // Handles a path that is itself the Product.config file,
                                        // e.g. "C:\App\Setup\Product.config" gives mPath
                                        // "C:\App\Setup" and InstallDir "C:\App\".
                                        if (!string.IsNullOrEmpty(productPah) && File.Exists(productPah) && productPah.EndsWith("Product.config", StringComparison.OrdinalIgnoreCase))
                                        {
                                            var mPath = productPah.Substring(0, productPah.LastIndexOf(@"\"));
                                            _oldConfigurationConfig = Path.Combine(mPath, "Configuration.Config");
                                            var xDoc = new XmlDocument();
                                            xDoc.Load(productPah);
                                            var root2 = xDoc.DocumentElement;
                                            _currentInstalledProduct = root2.SelectSingleNode("product").Attributes.GetNamedItem("name").Value.ToString() + " (" + root2.SelectSingleNode("product").Attributes.GetNamedItem("version").Value.ToString() + ")";
                                            InstallDir = mPath.Substring(0, mPath.LastIndexOf(@"\"));
                                            break;
                                        }
                                    }
                                }
                            }
                            // Stops after the first matching item, so one component is flagged
                            // from one previous product.
                            break;
                        }
                    }
                }
                else
                {
                    SC_Trace.Write("No upgrade items found.");
                    // An installed CONFIGURATION component of a product whose name contains
                    // Documentation is left out of the list when nothing is being upgraded.
                    if (component.ComponentType.Equals("CONFIGURATION") && Name.Contains("Documentation") && (component.ComponentInstalled))
                    {
                        SC_Trace.Write("Skip component");
                        return;
                    }
                }

                // The sort key is the component's SortOrder; a second component with the same
                // order makes Add throw, and the catch below leaves it out.
                sortedComponents.Add(component.SortOrder, component);
                SC_Trace.Write("Added component to sorted list.");

                // An existing install folder moves the default path and install folder to it, so
                // later components can override earlier ones.
                if (Directory.Exists(component.ComponentInstallDirectory))
                {
                    UpdateConfigPaths(component.ComponentInstallDirectory);
                }
			}
            catch
			{
			}
        }

        /// <summary>
        /// Skipped under QuickLoad; otherwise the list is rebuilt on each load from
        /// obsoletes/obsolete nodes.
        /// </summary>
        private void LoadObsolete(XmlNode root)
        {
            //Do not load if only limited data required.
            if (QuickLoad) return;
            this.ObsoleteComponents = new List<ObsoleteComponent>();
            XmlNode xObsorles = root.SelectSingleNode("obsoletes");
            if (xObsorles != null)
            {
                foreach (XmlNode xObsorle in xObsorles.SelectNodes("obsolete"))
                {
                    var message = "Component Obsolete";
                    if (xObsorle.Attributes["message"] != null)
                    {
                        message = xObsorle.Attributes["message"].Value;
                    }
                    // The guid and replacedBy attributes are required and not guarded, so a
                    // missing one fails the load; message is optional.
                    if (xObsorle.Attributes["replacedBy"].Value.Equals("VS2010,VS2012"))
                    {
                        bool toAdd = false;
                        // For this exact replacedBy value, one entry is added per detected
                        // registry key, tagged "2010" or "2012"; when neither is found, a single
                        // entry keeps the raw replacedBy text.
                        if (studioRegistry10())
                        {
                            ObsoleteComponents.Add(new ObsoleteComponent(xObsorle.Attributes["guid"].Value, message, "2010"));
                            toAdd = true;
                        }
                        if (studioRegistry12())
                        {
                            ObsoleteComponents.Add(new ObsoleteComponent(xObsorle.Attributes["guid"].Value, message, "2012"));
                            toAdd = true;
                        }
                        if (!toAdd)
                        {
                            ObsoleteComponents.Add(new ObsoleteComponent(xObsorle.Attributes["guid"].Value, message, xObsorle.Attributes["replacedBy"].Value));
                        }
                    }
                    else
                    {
                        ObsoleteComponents.Add(new ObsoleteComponent(xObsorle.Attributes["guid"].Value, message, xObsorle.Attributes["replacedBy"].Value));
                    }
                    SC_Trace.Write("Added obsolete component: {0}, {1}", ObsoleteComponents.Last().Message, ObsoleteComponents.Last().Guid);
                }
            }
        }
        /// <summary>
        /// Skipped under QuickLoad, which leaves Dialogs null.
        /// </summary>
        private void LoadDialogs(XmlNode root)
        {
            //Do not load if only limited data required.
            if (QuickLoad) return;
            // Dialog definitions are read from the whole owner document, not only from the root
            // element.
            _dialogs = new SC_Dialogs(root.OwnerDocument);
            foreach (var compDialogList in Dialogs.ComponentDialogList)
            {
                foreach (var dialog in compDialogList.Value.DialogList)
                {
                    // Dialogs without flags keep their default visibility.
                    if (!string.IsNullOrEmpty(dialog.Value.FlagS))
                    {
                        bool allFlagsMatch = true;
                        foreach (string f in dialog.Value.FlagS.Split(','))
                        {
                            // A dialog is shown as soon as one of its listed flags is set to true
                            // for the owning component; e.g. "A,B" with A false and B true is
                            // shown, while no true flag hides it.
                            if (GetComponent(compDialogList.Key).GetFlagList().ContainsKey(f) && GetComponent(compDialogList.Key).GetFlagList()[f])
                            {
                                allFlagsMatch = false;
                                break;
                            }
                        }
                        // The flag name is misleading: it is true when no listed flag was true,
                        // and then the dialog is hidden.
                        dialog.Value.DontShow = allFlagsMatch;
                    }
                }
            }
        }

        /// <summary>
        /// This method loads the service and feature nodes.
        /// </summary>
        private void LoadServicesAndFeatures(XmlNode root)
        {
            //Do not load if only limited data required.
            if (QuickLoad) return;
            // Load services
            SC_Trace.WriteIndent("Loading services...");
            // Loads services, processes, Windows functions, redistributables and features the same
            // way the main parser does, but with shorter redistributable entries and no version or
            // kb checks.
            if (root.SelectSingleNode("runningServices") != null)
                foreach (XmlNode xService in root.SelectSingleNode("runningServices"))
                {
                    try
                    {
                        if (xService.GetType().ToString() != "System.Xml.XmlComment")
                        {
                            SC_Trace.WriteIndent("Adding new service object...");
                            _productServices.Add(new SC_Services(xService));
                            SC_Trace.WriteUnindent("Finished adding new service object.");
                        }
                    }
                    catch
                    {
                    }
                }
            else
                SC_Trace.Write("Found no running services nodes to load.");
            SC_Trace.WriteUnindent("Finished loading services.");

            // Load running processes
            SC_Trace.WriteIndent("Loading processes...");
            XmlNode xProcesses = root.SelectSingleNode("runningProcesses");
            if (xProcesses != null)
                foreach (XmlNode xProcess in xProcesses)
                {
                    try
                    {
                        if (xProcess.GetType().ToString() != "System.Xml.XmlComment")
                        {
                            SC_Trace.WriteIndent("Adding new process object...");
                            _productProcesses.Add(new SC_Processes(xProcess));
                            SC_Trace.WriteUnindent("Finished adding new process object.");
                        }
                    }
                    catch
                    {
                    }
                }
            else
                SC_Trace.Write("Found no running processes nodes to load.");
            SC_Trace.WriteUnindent("Finished loading processes.");

            // Load windows functions
            SC_Trace.WriteIndent("Loading Windows functions...");
            XmlNode xWindowsFunctions = root.SelectSingleNode("windowsFunctions");
            if (xWindowsFunctions != null)
                foreach (XmlNode xWindowsFunction in xWindowsFunctions)
                {
                    try
                    {
                        if (xWindowsFunction.GetType().ToString() != "System.Xml.XmlComment")
                        {
                            SC_Trace.WriteIndent("Adding new Windows function object...");
                            _productWindowsFunctions.Add(new SC_WindowsFunctions(xWindowsFunction));
                            SC_Trace.WriteUnindent("Finished adding new Windows function object.");
                        }
                    }
                    catch
                    {
                    }
                }
            else
                SC_Trace.Write("Found no Windows Function nodes to load.");
            SC_Trace.WriteUnindent("Finished loading Windows functions.");


            // Find redistributables and if they are missing add them to the install queue
            SC_Trace.WriteIndent("Loading redistributables...");
            // Entries added here hold source, action and dependancy, and child patch entries only
            // source and action, so they differ from the arrays built by the main parser.
            foreach (XmlNode redists in root.SelectNodes("redistributables"))
            {
                foreach (XmlNode redist in redists.SelectNodes("redistibutable"))
                {
                    try
                    {
                        if (redist.GetType().ToString() != "System.Xml.XmlComment")
                        {
                            var installed = false;
                            var dep = redist.Attributes.GetNamedItem("dependancy").Value;
                            var source = redist.Attributes.GetNamedItem("source").Value;
                            
                            var depItems = dep.Split(',');

                            //Check if this redist is installed via our redist check
                            if (!RedistInstalled(depItems, source))
                            {
                                //Run through the list of Patches and selected the best
                                foreach (XmlNode patch in redist)
                                {
                                    try
                                    {
                                        if (redist.GetType().ToString() != "System.Xml.XmlComment" && InstallChecker.IsProductInstalledfromNamePart(patch.Attributes.GetNamedItem("dependancy").Value.ToString().Split(','), false))
                                        {
                                            installed = true;
                                            break;
                                        }
                                    }
                                    catch{}
                                }

                                if (!installed)
                                {
                                    //This redist package is not installed
                                    var redistAdded = false;
                                    var am32Bit = false;
                                    // Here a missing architecture32 throws inside the outer try,
                                    // whose empty catch skips the whole redistributable.
                                    bool.TryParse(redist.Attributes.GetNamedItem("architecture32").Value.ToString(), out am32Bit);
                                    if (am32Bit == false && IntPtr.Size == 8)
                                    {
                                        // Not 32 bit redist and 64 bit
                                        _redistributables.Add(redist.Attributes.GetNamedItem("name").Value, new[] { redist.Attributes.GetNamedItem("source").Value, redist.Attributes.GetNamedItem("action").Value, redist.Attributes.GetNamedItem("dependancy").Value });
                                        redistAdded = true;
                                    }
                                    else if (am32Bit && IntPtr.Size != 8)
                                    {
                                        // Is 32 bit redist and 32 bit system
                                        _redistributables.Add(redist.Attributes.GetNamedItem("name").Value, new[] { redist.Attributes.GetNamedItem("source").Value, redist.Attributes.GetNamedItem("action").Value, redist.Attributes.GetNamedItem("dependancy").Value });
                                        redistAdded = true;
                                    }
                                    if (!redistAdded)
                                    {
                                        // no patch chosen, choose non patch version install
                                        foreach (XmlNode patch in redist)
                                        {
                                            try
                                            {
                                                if (redist.GetType().ToString() != "System.Xml.XmlComment")
                                                {
                                                    am32Bit = false;
                                                    bool.TryParse(patch.Attributes.GetNamedItem("architecture32").Value.ToString(), out am32Bit);
                                                    if (am32Bit == false && IntPtr.Size == 8)
                                                    {
                                                        // Not 32 bit redist and 64 bit
                                                        _redistributables.Add(patch.Attributes.GetNamedItem("name").Value.ToString(), new []{ patch.Attributes.GetNamedItem("source").Value.ToString(), patch.Attributes.GetNamedItem("action").Value.ToString() });
                                                        break;
                                                    }
                                                    else if (am32Bit && IntPtr.Size != 8)
                                                    {
                                                        // Is 32 bit redist and 32 bit system
                                                        _redistributables.Add(patch.Attributes.GetNamedItem("name").Value.ToString(), new []{ patch.Attributes.GetNamedItem("source").Value.ToString(), patch.Attributes.GetNamedItem("action").Value.ToString()});
                                                        break;
                                                    }
                                                }
                                            }
                                            catch 
                                            {}
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch {}
                }
            }
            SC_Trace.WriteUnindent("Finished loading redistributables.");

            WindowsFeatures = new List<WindowsFeature>();
            foreach (XmlNode node in root.SelectNodes("//windowsFeatures/feature"))
            {
                WindowsFeatures.Add(WindowsFeature.Load(node));
            }
            
        }

        /// <summary>
        /// Returns true only when the fixed ClassesRoot subkey can be opened; the key is disposed
        /// by the using block.
        /// </summary>
        public static bool studioRegistry10()
        {
            var result = false;
            using (var key = Registry.ClassesRoot.OpenSubKey("VisualStudio.DTE.10.0"))
            {
                if (key != null)
                {
                    result = true;
                }
            }
            return result;
        }

		/// <summary>
		/// Same check as above for the subkey it names, used to tag obsolete entries with "2012".
		/// </summary>
		public static bool studioRegistry12()
		{
			var result = false;
			using (var key = Registry.ClassesRoot.OpenSubKey("VisualStudio.DTE.11.0"))
			{
				if (key != null)
				{
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns whether a redistributable counts as present, either from the assembly check or
		/// from installed products, with an optional minimum version and update list.
		/// </summary>
		public bool RedistInstalled(string[] redist, string source,  string version = "", string[] kb = null)
		{
			SC_Trace.Write("Check if redist: {0} is installed", redist[0]);
			var installed = false;
			// Only the first item is checked for the assembly form; in that case the other items
			// are ignored.
			if (redist[0].StartsWith("assembly("))
			{
				// See if processing string with assembly
				var asem = redist[0].Replace("assembly(", string.Empty).TrimEnd(')').Trim('\'');
				// The assembly list sits inside the parentheses and quotes and is split on '|',
				// e.g. "assembly('a.dll|b.dll')" checks a.dll and b.dll under the current
				// directory plus source; any one still needing install makes the result false.
				var assemInstalled = asem.Split('|').Aggregate(true, (current, s) => current & !GacInfo.AssemblyShouldBeInstalled(Path.Combine(Environment.CurrentDirectory, Path.Combine(source, s))));
				SC_Trace.Write("Assembly Redist is installed: {0}", assemInstalled);
				return assemInstalled;
			}
			SC_Trace.Write("Not Assembly redist");
			foreach (string pacinstall in redist)
			{
                SC_Trace.Write("Redist depdency {0}", pacinstall);
                // The update list is checked again for every item, and any installed update counts
                // the item as present.
                installed = InstallChecker.IsProductInstalledfromNamePart(pacinstall, false) || InstallChecker.IsWindowsUpdateOrHotFixInstalled(kb);
                SC_Trace.Write("Determine if redist version needs to be checked");
                // With a required version, the result is decided by comparing each installed
                // product that matches the name part.
                if (!string.IsNullOrEmpty(version))
                {
                    try
                    {
                        var products = InstallChecker.ListProductsfromNamePart(pacinstall);
                        foreach (var product1 in products)
                        {
                            SC_Trace.Write("Redist version is needed: {0}", product1.ToString());
                            var ver = InstallChecker.GetInstallVersionByName(product1.ToString());
                            // Both texts must parse as versions; an empty or malformed one throws,
                            // and the catch then treats the item as not installed.
                            var configVersion = new Version(version);
                            var installedVersion = new Version(ver);

                            // The last matching product decides the result, e.g. required "2.0"
                            // with installed "1.5" gives false, and with "2.1" gives true.
                            if ((installed && configVersion > installedVersion) || !installed)
                            {
                                SC_Trace.Write("Redist version {0} is smaller than expected version {1}", ver, version);
                                installed = false;
                            }
                            else
                            {
                                
                                installed = true;
                                SC_Trace.Write("Redist version {0} is larger than expected version  {1}", ver, version);
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the version comparison counts as not installed, so the
                        // caller queues the redistributable.
                        installed = false;
                        SC_Trace.Write("Exception occured while trying to match the redist versions: {0}", ex);
                    }
                }
				// The first item found present ends the search.
				if (installed) break;
			}
			SC_Trace.Write("Redist installed: {0}", installed.ToString());
			return installed;
		}

		/// <summary>
		/// True when every flag set in A is also set in B, e.g. A of 2 and B of 6 gives 2 &amp; 6 =
		/// 2, true, while B of 4 gives 0, false.
		/// </summary>
		public static bool AinB(SetupTypes A, SetupTypes B)
		{
			if (A.GetType() != B.GetType())
			{
				return false;
			}
			return (A & B) == A;
		}

	    /// <summary>
	    /// Exact, case-sensitive match against the bracketed tokens, so "[SFUSER]" matches while
	    /// "SFUSER" or "[sfuser]" do not.
	    /// </summary>
	    public static bool VariableOnXmlList(string sToken)
	    {
	        return XmlVariables.Contains(sToken);
	    }

	    /// <summary>
	    /// Set during loading from AlwaysExitUnattended and true unless that setting parses as
	    /// false.
	    /// </summary>
	    public bool AlwaysExitUnattended { get; set; }

        /// <summary>
        /// False unless the useOnlineApp setting is present and true.
        /// </summary>
        public bool OnlineApp { get; set; }
        public bool SkipRebootCheck { get; set; }

        /// <summary>
        /// Left false unless the exportStrucutre setting is present; its value must then be a valid
        /// boolean.
        /// </summary>
        public bool ExportStrucutre { get; set; }

        public bool PackageManager { get; set; }

        /// <summary>
        /// Empty when the requiredSilentXmlVersion setting is missing.
        /// </summary>
        public string RequiredSilentXmlVersion { get; set; }

		#endregion
    }
}
