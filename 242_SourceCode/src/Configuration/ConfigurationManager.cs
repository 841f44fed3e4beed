/*
 * Holds the process-wide product configuration: the paths of the product config file, product
 * folder and templates file, plus one Configuration opened from that file. The static constructor
 * requests the sourcecode.configuration section, which runs Create to fill the static paths from
 * section attributes or environment variables. Current lazily builds a single instance under a
 * lock, and the static properties forward to it. CheckIsConfigurationInitialized guards every path
 * read. HostServer and UpdateHostServer look for the HostServer connection string in the
 * application's own config first, then in the product file.
 */
#region Using Directives

using System;
using System.IO;
using System.Configuration;
using System.Diagnostics;
using System.Web;
using System.Xml;

using SourceCode.Framework;

#endregion Using Directives

namespace SourceCode.Configuration
{
	public class ConfigurationManager :
        IConfigurationSectionHandler
    {
        #region Private Members

        /// <summary>
        /// These paths are set by Create or by CheckIsConfigurationInitialized and are shared by
        /// the whole process.
        /// </summary>
        private static string _templatesConfigFile;
        private static string _configFilePath;
        private static string _productPath;
        /// <summary>
        /// Guards instance creation, config opening and the section handler; Monitor locks are
        /// reentrant, so Create can take it while the static constructor already holds it on the
        /// same thread.
        /// </summary>
        private static object _lockObject;
        /// <summary>
        /// Volatile because Current reads it after leaving the lock.
        /// </summary>
        private static volatile ConfigurationManager _instance;

        /// <summary>
        /// Only the instance published through Current has this set; handler instances the config
        /// system creates through Create leave it null.
        /// </summary>
        private Configuration _currentConfiguration;

        /// <summary>
        /// Same string the static constructor passes to GetSection.
        /// </summary>
        private const string WorkflowConfigurationSectionNode = "sourcecode.configuration";
        private const string ManagerConfigFileNode = "managerConfigFile";
        private const string ProductPathNode = "productPath";
        private const string TemplateConfigFileNode = "templateConfigFile";
        private const string ConnectionStringHostserver = "HostServer";

        /// <summary>
        /// Names of environment variables consulted when the app config section lacks the matching
        /// attribute, or when CheckIsConfigurationInitialized finds no config file path.
        /// </summary>
        public const string EnvironmentVariableManagerConfigFile = "K2_MANAGERCONFIG";
        public const string EnvironmentVariableProductPath = "K2_PRODUCTPATH";
        public const string EnvironmentVariableTemplateConfigFile = "K2_TEMPLATECONFIG";
        /// <summary>
        /// Read by HostServer as the last fallback for the connection string.
        /// </summary>
        public const string EnvironmentVariableHostServerConnectionString = "K2_HOSTSERVERCONNECTIONSTRING";

        #endregion Private Members

        #region Private Member Variables

        private ApplicationTemplates _templates = null;
        private ApplicationPropertyTemplates _propertyTemplates = null;

        #endregion // Private Member Variables

        #region Constructors

        static ConfigurationManager()
        {
            // Must be assigned before GetSection runs, because the section handler's Create locks
            // on it.
            _lockObject = new object();
            lock (_lockObject)
            {
                // Only the side effect matters: if the app config maps this section to this class,
                // the handler runs and fills the static paths, and the returned object is
                // discarded. If no such section is declared, the paths stay unset until
                // environment variables are read later.
                System.Configuration.ConfigurationManager.GetSection("sourcecode.configuration");
            }
        }

        #endregion // Constructors

        #region Public Properties

        internal static ConfigurationManager Current
        {
            get
            {
                // Every read takes the lock, so concurrent first calls open the configuration only
                // once.
                lock (_lockObject)
                {
                    if (_instance == null)
                    {
                        ConfigurationManager instance = new ConfigurationManager();
                        // Opening before publishing means no caller sees an instance without a
                        // configuration; if OpenConfiguration throws because paths are missing,
                        // _instance stays null and the next call tries again.
                        instance._currentConfiguration = OpenConfiguration();
                        _instance = instance;
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Gets the host server connection string from the web.config/app.config file.
        /// </summary>
        public static string HostServer
        {
            get
            {
                // First source of four: the application's own config file, through the framework's
                // static ConfigurationManager.
                ConnectionStringSettings connString = System.Configuration.ConfigurationManager.ConnectionStrings["HostServer"];
                if (connString != null)
                {
                    // If the first call was made before the IIS startup, then we need to refresh, to ensure that the connectionstring element is valid.
                    // This is a potential issue with Web.Config loading.
                    if (String.IsNullOrEmpty(connString.ConnectionString))
                    {
                        EventLog.WriteEntry(Resources.EventLogSource, Resources.EventLogWarning, EventLogEntryType.Warning);
                        // After the refresh, the same connString object is checked again; if it is
                        // still empty, an error entry is logged and the lookup moves on.
                        System.Configuration.ConfigurationManager.RefreshSection("connectionStrings");
                        if (String.IsNullOrEmpty(connString.ConnectionString))
                        {
                            EventLog.WriteEntry(Resources.EventLogSource, Resources.EventLogError, EventLogEntryType.Error);
                        }
                    }
                    if (!String.IsNullOrEmpty(connString.ConnectionString))
                    {
                        return connString.ConnectionString;
                    }
                }
                try
                {
                    // Second source: the product config file through Current, which can raise
                    // ConfigurationNotInitializedException when the paths are unknown; the catch
                    // swallows it so the environment variable still gets a chance.
                    connString = ConnectionStrings != null ? ConnectionStrings.ConnectionStrings["HostServer"] : null;
                    if (connString != null && !String.IsNullOrEmpty(connString.ConnectionString))
                        return connString.ConnectionString;
                    // Unless Environment Variable, we throw.
                }
                catch (ConfigurationNotInitializedException)
                {
                    // Silently eat.
                }

                // If connection string is not available, use Environment Variable for Connection String - in Hosted Environments.
                if (!String.IsNullOrEmpty(System.Environment.GetEnvironmentVariable(EnvironmentVariableHostServerConnectionString)))
                {
                    // Third source: the EnvironmentVariableHostServerConnectionString variable,
                    // read again for the return.
                    return System.Environment.GetEnvironmentVariable(EnvironmentVariableHostServerConnectionString);
                }

                // Every source was empty, so the exception message names
                // ConnectionStrings[HostServer].
                throw new ConfigurationNotInitializedException(@"ConnectionStrings[HostServer]");
            }
        }

        /// <summary>
        /// Each static accessor like this goes through Current, taking the lock once per call, and
        /// then returns the collection cached by the shared Configuration.
        /// </summary>
        public static PluginCollection Plugins
        {
            get { return Current._currentConfiguration.Plugins; }
        }

        public static KeyValueConfigurationCollection Settings
        {
            get { return Current._currentConfiguration.Settings; }
        }

        public static WizardCollection Wizards
        {
            get { return Current._currentConfiguration.Wizards; }
        }

        public static PropertyWizardCollection PropertyWizards
        {
            get { return Current._currentConfiguration.PropertyWizards; }
        }

        public static EnvironmentCollection Environments
        {
            get { return Current._currentConfiguration.Environments; }
        }

        public static string FilePath
        {
            get { return Current._currentConfiguration.FilePath; }
        }

        public static FieldCategoryCollection FieldCategories
        {
            get { return Current._currentConfiguration.FieldCategories; }
        }

        public static ToolboxCategoryCollection ToolboxCategories
        {
            get { return Current._currentConfiguration.ToolboxCategories; }
        }

        public static ConnectionStringsSection ConnectionStrings
        {
            get { return Current._currentConfiguration.ConnectionStrings; }
        }

        public static BinderCollection Binders
        {
            get { return Current._currentConfiguration.Binders; }
        }

        public static string ConfigurationFolder
        {
            get
            {
                // Throws ConfigurationNotInitializedException unless both the config file path and
                // product path are known, possibly after reading environment variables.
                CheckIsConfigurationInitialized();
                return _productPath;
            }
        }

        public static string TemplatesConfigFile
        {
            get
            {
                CheckIsConfigurationInitialized();
                // May be null even after the check passes, since the templates file is optional;
                // the template loaders then find no file and return empty collections.
                return _templatesConfigFile;
            }
        }

        public static ApplicationTemplates Templates
        {
            get
            {
                // The null check runs outside the lock, so two threads may each create an
                // ApplicationTemplates and one assignment wins; both start empty, so nothing
                // loaded is lost.
                if (Current._templates == null)
                {
                    Current._templates = new ApplicationTemplates();
                }
                return Current._templates;
            }
        }

        public static ApplicationPropertyTemplates PropertyTemplates
        {
            get
            {
                // Same unsynchronised lazy creation as Templates.
                if (Current._propertyTemplates == null)
                {
                    Current._propertyTemplates = new ApplicationPropertyTemplates();
                }
                return Current._propertyTemplates;
            }
        }

        #endregion // Public Properties

        #region Private Methods

        /// <summary>
        /// Checks the if configuration file and product path is initialized as a static variable of the ConfigurationManager.
        /// </summary>
        private static void CheckIsConfigurationInitialized()
        {
            // We do not want to throw an exception if the Environment Variable for the Configuration Source File is set.
            if (String.IsNullOrEmpty(_configFilePath) && !String.IsNullOrEmpty(System.Environment.GetEnvironmentVariable(EnvironmentVariableManagerConfigFile)))
            {
                // Therefore, we will treat this case, as a non-error one - we will try to find the config details from the Environment Variables.
                _configFilePath = System.Environment.GetEnvironmentVariable(EnvironmentVariableManagerConfigFile);

                // However, we need to ensure that the product path variable is also set.
                if (!String.IsNullOrEmpty(System.Environment.GetEnvironmentVariable(EnvironmentVariableProductPath)))
                {
                    // Found the both Environment Variables, general treat the Config File manager as initialized.
                    _productPath = System.Environment.GetEnvironmentVariable(EnvironmentVariableProductPath);

                    // Check for additional Environment Variables.
                    if (!String.IsNullOrEmpty(System.Environment.GetEnvironmentVariable(EnvironmentVariableTemplateConfigFile)))
                    {
                        _templatesConfigFile = System.Environment.GetEnvironmentVariable(EnvironmentVariableTemplateConfigFile);
                    }
                }
            }

            // Worked case: the section set the config file but not the product path, and the
            // product path variable is defined; the environment block above is skipped because
            // _configFilePath is not empty, so this throws. The templates path is not required
            // here.
            if (String.IsNullOrEmpty(_configFilePath) || String.IsNullOrEmpty(_productPath))
            {
                throw new ConfigurationNotInitializedException();
            }
        }

        public static void UpdateHostServer(String connectionstring)
        {
            System.Configuration.Configuration configuration = null;
            // Inside an HTTP request this opens the web application's root web.config, otherwise
            // the executable's config file.
            if (HttpContext.Current != null)
            {
                configuration = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration("~");
            }
            else
            {
                configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            }

            if (configuration.ConnectionStrings.ConnectionStrings["HostServer"] != null)
            {
                configuration.ConnectionStrings.ConnectionStrings["HostServer"].ConnectionString = connectionstring;
                // Passing true forces a write even if the framework sees no change; the refresh
                // then makes the next HostServer read load the new value instead of a cached one.
                configuration.Save(ConfigurationSaveMode.Modified, true);
                System.Configuration.ConfigurationManager.RefreshSection("connectionStrings");
                return;
            }
            else if (ConnectionStrings.ConnectionStrings["HostServer"] != null)
            {
                // Reached only when the app config has no HostServer entry, so the product config
                // file is updated instead; the check above reads ConnectionStrings through Current
                // and can throw ConfigurationNotInitializedException when paths are unknown.
                Current._currentConfiguration.ConnectionStrings.ConnectionStrings["HostServer"].ConnectionString = connectionstring;
                Current._currentConfiguration.Save();
                return;
            }
            else
            {
                // Neither file defines HostServer, so there is nothing to update; no new entry is
                // created.
                throw new ConfigurationNotInitializedException();
            }
        }

        #endregion Private Methods

	    #region Public Methods

        public static Configuration OpenConfiguration()
        {
            // Throws before opening anything when the paths are unresolved.
            CheckIsConfigurationInitialized();

            return OpenConfiguration(_configFilePath);
        }

        public static Configuration OpenConfiguration(string fileName)
        {
            lock (_lockObject)
            {
                // The file is opened as an exe config file, so the standard configuration schema
                // applies; each call returns a new wrapper, separate from the one Current holds.
                return new Configuration(System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(
                                       new ExeConfigurationFileMap { ExeConfigFilename = fileName }, ConfigurationUserLevel.None));
            }
        }

        public static SourceCode.Framework.IWizard CreateInstance(WizardElement registeredWizard)
        {
            if (registeredWizard == null)
            {
                throw new ArgumentNullException("registeredWizard");
            }

            // The as-cast returns null when the created object does not implement IWizard, and
            // that null is returned without an exception.
            SourceCode.Framework.IWizard wizardInstance = registeredWizard.CreateInstance() as SourceCode.Framework.IWizard;

            if (wizardInstance != null && wizardInstance.Definition != null)
            {
                wizardInstance.Definition.RegisteredItem = registeredWizard;
                // Runs after RegisteredItem is set, so the reset sees the registration that
                // produced this wizard; skipped when the wizard has no Definition.
                wizardInstance.Definition.ResetPropertyWizards();
            }

            return wizardInstance;
        }

        public static SourceCode.Framework.IPropertyWizard CreateInstance(PropertyWizardElement registeredPropertyWizard)
        {
            if (registeredPropertyWizard == null)
            {
                throw new ArgumentNullException("registeredPropertyWizard");
            }

            SourceCode.Framework.IPropertyWizard pWiz = null;

            // With no Type registered, nothing is created and the method returns null.
            if (registeredPropertyWizard.Type != null)
            {
                object instance = registeredPropertyWizard.CreateInstance();
                if (instance != null)
                {
                    pWiz = instance as SourceCode.Framework.IPropertyWizard;

                    if (pWiz != null && pWiz.Definition != null)
                    {
                        pWiz.Definition.RegisteredItem = registeredPropertyWizard;
                    }
                }
            }
            return pWiz;
        }

        public static SourceCode.Framework.IWizard CreateInstance(SourceCode.Framework.WizardDefinition wizardDefinition)
        {
            if (wizardDefinition == null)
            {
                throw new ArgumentNullException("wizardDefinition");
            }

            SourceCode.Framework.IWizard wizardInstance = wizardDefinition.CreateInstance();
            // Links the instance back to the definition that created it; a null instance from
            // CreateInstance makes this assignment throw NullReferenceException.
            wizardInstance.Definition = wizardDefinition;

            return wizardInstance;
        }

        public static SourceCode.Framework.IPropertyWizard CreateInstance(SourceCode.Framework.PropertyWizardDefinition propertyWizardDefinition)
        {
            if (propertyWizardDefinition == null)
            {
                throw new ArgumentNullException("propertyWizardDefinition");
            }

            SourceCode.Framework.IPropertyWizard wizardInstance = propertyWizardDefinition.CreateInstance();
            wizardInstance.Definition = propertyWizardDefinition;

            return wizardInstance;
        }

		#endregion // Public Methods

        #region IConfigurationSectionHandler Members

        /// <summary>
        /// Create the configuration manager for the configuration.
        /// </summary>
        /// <param name="parent">Parent configuration object, if any.</param>
        /// <param name="configContext">System.Web.Configuration.HttpConfigurationContext for OCF for web scenarios, null for winform.</param>
        /// <param name="section">XmlNode containing OCF configuration metadata.</param>
        /// <returns>An instance of the ConfigurationManager.</returns>
        /// <remarks>microsoftExample: http://msdn2.microsoft.com/en-us/library/system.configuration.configurationsectionhandler.aspx</remarks>
        object IConfigurationSectionHandler.Create(object parent, object configContext, System.Xml.XmlNode section)
        {
            lock (_lockObject)
            {
                // Values are read from the clone while presence is tested on the original; both
                // carry the same attributes.
                XmlNode settings = section.Clone();

                try
                {
                    #region "Try to Read from the Configuration Section in the App/Web.Config"

                    if (section.Attributes[ManagerConfigFileNode] != null)
                    {
                        string file = settings.Attributes[ManagerConfigFileNode].Value;
                        // An attribute naming a file that does not exist leaves _configFilePath
                        // unchanged, and the environment variable is not tried here because it is
                        // read only when the attribute is absent; CheckIsConfigurationInitialized
                        // may still read it later.
                        if (File.Exists(file))
                        {
                            _configFilePath = file;
                        }
                        file = null;
                    }
                    else
                    {
                        // Fall back to the environment variable when the attribute is absent.
                        if (!String.IsNullOrEmpty(System.Environment.GetEnvironmentVariable(ConfigurationManager.EnvironmentVariableManagerConfigFile)))
                        {
                            _configFilePath = System.Environment.GetEnvironmentVariable(ConfigurationManager.EnvironmentVariableManagerConfigFile);
                        }
                    }

                    if (section.Attributes[ProductPathNode] != null)
                    {
                        string path = settings.Attributes[ProductPathNode].Value;
                        // Same rule for the product folder: a present attribute naming a missing
                        // directory leaves _productPath at its prior value.
                        if (Directory.Exists(path))
                        {
                            _productPath = path;
                        }
                        path = null;
                    }
                    else
                    {
                        // Fall back to the environment variable when the attribute is absent.
                        if (!String.IsNullOrEmpty(System.Environment.GetEnvironmentVariable(ConfigurationManager.EnvironmentVariableProductPath)))
                        {
                            _productPath = System.Environment.GetEnvironmentVariable(ConfigurationManager.EnvironmentVariableProductPath);
                        }
                    }

                    if (section.Attributes[TemplateConfigFileNode] != null)
                    {
                        string file = settings.Attributes[TemplateConfigFileNode].Value;
                        // Same rule again for the templates file.
                        if (File.Exists(file))
                        {
                            _templatesConfigFile = file;
                        }
                        file = null;
                    }
                    else
                    {
                        // Fall back to the environment variable when the attribute is absent.
                        if (!String.IsNullOrEmpty(System.Environment.GetEnvironmentVariable(ConfigurationManager.EnvironmentVariableTemplateConfigFile)))
                        {
                            _templatesConfigFile = System.Environment.GetEnvironmentVariable(ConfigurationManager.EnvironmentVariableTemplateConfigFile);
                        }
                    }

                    #endregion
                }
                finally
                {
                    settings = null;
                }

                // Returns this handler object, which the static constructor ignores; the instance
                // used elsewhere is the one Current builds.
                return this;
            }
        }

        #endregion IConfigurationSectionHandler Members
    }
}
