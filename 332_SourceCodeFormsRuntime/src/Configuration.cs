/*
 * Loads runtime settings from an external .config file into one shared ConfigurationSettings
 * object. LoadConfiguration reverts to the process identity and points Thread.CurrentPrincipal at
 * it, then opens the file through an ExeConfigurationFileMap. Each appSettings key is read through
 * the GetString, GetBool, GetInt32, GetGuid and GetStringArray helpers, which fall back to a
 * default on a missing or unparsable value and clamp integers to a range. The connectionStrings
 * section supplies the data connection string. When that section is unlocked and not yet
 * protected, it is encrypted and saved back to the file. The caller's principal is restored in a
 * finally block, even when loading throws.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Security.Principal;
using System.Threading;

namespace SourceCode.Forms.Runtime
{
    internal static class Configuration
    {
        public const string K2AdministratorsContainerName = @"<K2Administrators>";
        /// <summary>
        /// Shared by every reader of Settings; Load fills this instance in place rather than
        /// replacing it.
        /// </summary>
        private static ConfigurationSettings _settings = null;

        internal static ConfigurationSettings Settings
        {
            get
            {
                // Created on first access, so Settings returns class defaults until Load runs.
                if (_settings == null)
                {
                    _settings = new ConfigurationSettings();
                }

                return _settings;
            }
        }

        /// <summary>
        /// Always asks for the connection strings section to be protected.
        /// </summary>
        internal static void Load(String path)
        {
            LoadConfiguration(path, true);
        }

        static private void LoadConfiguration(String path, Boolean protect)
        {
            // Saved so the finally block can put the caller's principal back whatever happens
            // inside.
            IPrincipal principal = Thread.CurrentPrincipal;
            try
            {
                // Impersonate with IntPtr.Zero reverts to the process identity for the using
                // block, so file access and section encryption run as the process account.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    ConfigurationSettings settings = Settings;

                    ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                    map.ExeConfigFilename = path;

                    // Check if file exists
                    if (new FileInfo(map.ExeConfigFilename).Exists == false)
                    {
                        // A missing file returns before IsLoaded is set, so settings keep their
                        // defaults and IsLoaded stays false.
                        return;
                    }

                    System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                    if (configuration != null)
                    {
                        bool changed = false;

                        // Values outside a range are clamped, not rejected: a TransactionTimeout
                        // of 1200 becomes 900, -5 becomes 0, and a non-number gives the default
                        // 90.
                        settings.TransactionTimeout = GetInt32(configuration, "Forms.TransactionTimeout", 90, 0, 900);
                        settings.CacheTimeout = GetInt32(configuration, "Forms.CacheTimeout", 300, 0, Int32.MaxValue);

                        settings.ErrorLoggingEnabled = GetBool(configuration, "Forms.ErrorLoggingEnabled", true);
                        settings.ErrorLoggingPath = GetString(configuration, "Forms.ErrorLoggingPath", String.Empty);

                        settings.Data.CommandTimeout = GetInt32(configuration, "Forms.Data.CommandTimeout", 90, 0, 900);
                        settings.Data.DeadlockRetries = GetInt32(configuration, "Forms.Data.DeadlockRetries", 10, 0, 20);
                        settings.Data.DeadlockRetryInitialInterval = GetInt32(configuration, "Forms.Data.DeadlockRetryInitialInterval", 100, 0, 60000);
                        settings.Data.DeadlockRetryInterval = GetInt32(configuration, "Forms.Data.DeadlockRetryInterval", 100, 0, 60000);
                        settings.Data.DeadlockRetryIntervalVariance = GetInt32(configuration, "Forms.Data.DeadlockRetryIntervalVariance", 50, 0, 60000);
                        // This is the only range here with a minimum of 1, so a configured 0
                        // becomes 1.
                        settings.Data.AuditLogArchiveInterval = GetInt32(configuration, "Forms.Data.AuditLogArchiveInterval", 60, 1, 60000);

                        settings.Categories.Enabled = GetBool(configuration, "Forms.Categories.Enabled", true);

                        settings.Dependencies.Enabled = GetBool(configuration, "Forms.Dependencies.Enabled", false);
                        // Passing the current value as the default means a missing or malformed
                        // Guid keeps the class default.
                        settings.Dependencies.FormClass = GetGuid(configuration, "Forms.Dependencies.FormClass", settings.Dependencies.FormClass);
                        settings.Dependencies.ViewClass = GetGuid(configuration, "Forms.Dependencies.ViewClass", settings.Dependencies.ViewClass);
                        settings.Dependencies.SmartObjectClass = GetGuid(configuration, "Forms.Dependencies.SmartObjectClass", settings.Dependencies.SmartObjectClass);

                        settings.Merging.ValidationEnabled = GetBool(configuration, "Forms.Merging.ValidationEnabled", settings.Merging.ValidationEnabled);
                        settings.Merging.DefinitionOutputEnabled = GetBool(configuration, "Forms.Merging.DefinitionOutputEnabled", settings.Merging.DefinitionOutputEnabled);
                        settings.Merging.DefinitionOutputPath = GetString(configuration, "Forms.Merging.DefinitionOutputPath", settings.Merging.DefinitionOutputPath);

                        settings.RemoteCacheNotification.Enabled = GetBool(configuration, "Forms.RemoteCacheNotification.Enabled", settings.RemoteCacheNotification.Enabled);
                        settings.RemoteCacheNotification.RetryLimit = GetInt32(configuration, "Forms.RemoteCacheNotification.RetryLimit", settings.RemoteCacheNotification.RetryLimit, 0, 50);
                        settings.RemoteCacheNotification.CachePage = GetString(configuration, "Forms.RemoteCacheNotification.CachePage", settings.RemoteCacheNotification.CachePage);
                        settings.RemoteCacheNotification.UserParameterName = GetString(configuration, "Forms.RemoteCacheNotification.UserParameterName", settings.RemoteCacheNotification.UserParameterName);
                        settings.RemoteCacheNotification.MethodParameterName = GetString(configuration, "Forms.RemoteCacheNotification.MethodParameterName", settings.RemoteCacheNotification.MethodParameterName);
                        settings.RemoteCacheNotification.ClearOutputCacheParameterName = GetString(configuration, "Forms.RemoteCacheNotification.ClearOutputCacheParameterName", settings.RemoteCacheNotification.ClearOutputCacheParameterName);
                        settings.RemoteCacheNotification.UserVersionParameterName = GetString(configuration, "Forms.RemoteCacheNotification.UserVersionParameterName", settings.RemoteCacheNotification.UserVersionParameterName);
                        settings.RemoteCacheNotification.UserSettingParameterName = GetString(configuration, "Forms.RemoteCacheNotification.UserSettingParameterName", settings.RemoteCacheNotification.UserSettingParameterName);
                        settings.RemoteCacheNotification.ControlTypeParameterName = GetString(configuration, "Forms.RemoteCacheNotification.ControlTypeParameterName", settings.RemoteCacheNotification.ControlTypeParameterName);

                        // Container lists split on ';' or ',' and compare case-insensitively; with
                        // no key, administrators default to the single container constant above.
                        settings.Security.AdministratorContainers = new HashSet<string>(GetStringArray(configuration, "Forms.Security.Adminitrators.Containers", K2AdministratorsContainerName), StringComparer.OrdinalIgnoreCase);
                        // No key gives an empty set, because the empty default splits into no
                        // entries.
                        settings.Security.DesignerContainers = new HashSet<string>(GetStringArray(configuration, "Forms.Security.Designers.Containers", String.Empty), StringComparer.OrdinalIgnoreCase);

                        settings.Deployment.DefinitionLoggingEnabled = GetBool(configuration, "Forms.Deployment.DefinitionLogging", settings.Deployment.DefinitionLoggingEnabled);

                        ConnectionStringsSection connectionStrings = configuration.GetSection("connectionStrings") as ConnectionStringsSection;
                        if (connectionStrings != null)
                        {
                            if (connectionStrings.ConnectionStrings.Count > 0)
                            {
                                // Only the entry with this exact name is used; if it is absent,
                                // the built-in default connection string stays.
                                ConnectionStringSettings cs = connectionStrings.ConnectionStrings["Forms.Data.ConnectionString"];
                                if (cs != null)
                                {
                                    settings.Data.ConnectionString = cs.ConnectionString;
                                }
                            }

                            // A locked section is neither encrypted nor decrypted, and nothing is
                            // saved.
                            if (!connectionStrings.ElementInformation.IsLocked && !connectionStrings.SectionInformation.IsLocked)
                            {
                                if (protect)
                                {
                                    if (!connectionStrings.SectionInformation.IsProtected)
                                    {
                                        changed = true;
                                        // The provider name can be overridden by the appSettings
                                        // key protectedconfigprovider.
                                        String configProvider = GetString(configuration, "protectedconfigprovider", "RSAProtectedConfigurationProvider");
                                        connectionStrings.SectionInformation.ProtectSection(configProvider);
                                    }
                                }
                                else
                                {
                                    if (connectionStrings.SectionInformation.IsProtected)
                                    {
                                        changed = true;
                                        connectionStrings.SectionInformation.UnprotectSection();
                                    }
                                }
                            }

                            // ForceSave with ConfigurationSaveMode.Full writes the section to the
                            // file even though only its protection changed; the connection string
                            // was read into memory before this.
                            if (changed)
                            {
                                connectionStrings.SectionInformation.ForceSave = true;
                                configuration.Save(ConfigurationSaveMode.Full);
                            }
                        }
                    }

                    // Set only after a file was found and read.
                    settings.IsLoaded = true;
                }
            }
            finally
            {
                Thread.CurrentPrincipal = principal;
            }
        }

        internal static String[] GetStringArray(System.Configuration.Configuration configuration, String key, String defaultValue = "", Boolean trimWhitespace = true, Boolean ignoreEmptyEntries = true)
        {
            // With ignoreEmptyEntries false, empty pieces are kept by Split but still dropped
            // below when trimWhitespace is true.
            StringSplitOptions splitOptions = ignoreEmptyEntries ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None;
            // Both ';' and ',' separate entries, so "a; b,,c" gives "a", " b", "c" before
            // trimming.
            var values = GetString(configuration, key, defaultValue).Split(new[] { ';', ',' }, splitOptions);

            if (trimWhitespace)
            {
                var lst = new List<String>();
                foreach (var value in values)
                {
                    // Entries that are empty after trimming are dropped, so the example above ends
                    // as "a", "b", "c".
                    String newValue = value?.Trim();
                    if (!String.IsNullOrEmpty(newValue))
                    {
                        lst.Add(newValue);
                    }
                }

                values = lst.ToArray();
            }

            return values;
        }

        /// <summary>
        /// A key that exists returns its value even when empty; the default is used only when the
        /// file, the appSettings section or the key is missing.
        /// </summary>
        public static String GetString(System.Configuration.Configuration configuration, String key, String defaultValue)
        {
            String value = defaultValue;

            if (configuration != null)
            {
                if (configuration.AppSettings != null)
                {
                    KeyValueConfigurationElement element = configuration.AppSettings.Settings[key];
                    if (element != null)
                    {
                        value = element.Value;
                    }
                }
            }

            return value;
        }

        public static Boolean GetBool(System.Configuration.Configuration configuration, String key, Boolean defaultValue)
        {
            Boolean value = defaultValue;

            // Boolean.TryParse accepts only "true" or "false", case-insensitively; a missing key
            // gives an empty string, which fails and yields the default.
            if (!Boolean.TryParse(GetString(configuration, key, String.Empty), out value))
            {
                value = defaultValue;
            }

            return value;
        }

        public static Int32 GetInt32(System.Configuration.Configuration configuration, String key, Int32 defaultValue, Int32 minValue, Int32 maxValue)
        {
            Int32 value = defaultValue;

            // Only parsed values are clamped; the default is returned as given, even if it lies
            // outside the range.
            if (Int32.TryParse(GetString(configuration, key, String.Empty), out value))
            {
                if (value < minValue)
                {
                    value = minValue;
                }

                if (value > maxValue)
                {
                    value = maxValue;
                }
            }
            else
            {
                value = defaultValue;
            }

            return value;
        }

        public static Guid GetGuid(System.Configuration.Configuration configuration, String key, Guid defaultValue)
        {
            Guid value = defaultValue;

            String valueString = GetString(configuration, key, String.Empty);
            // An empty or missing value keeps the default without attempting a parse.
            if (!String.IsNullOrEmpty(valueString))
            {
                try
                {
                    value = new Guid(valueString);
                }
                catch
                {
                    value = defaultValue;
                }
            }

            return value;
        }
    }

    /// <summary>
    /// Holds every setting with its built-in default; Configuration.LoadConfiguration overwrites
    /// the values from the file.
    /// </summary>
    internal class ConfigurationSettings
    {
        /// <summary>
        /// True only after a configuration file has been found and read.
        /// </summary>
        internal Boolean IsLoaded = false;
        internal Boolean ErrorLoggingEnabled = true;
        internal String ErrorLoggingPath = String.Empty;
        internal Int32 TransactionTimeout = 300;
        internal Int32 CacheTimeout = 300;
        internal CategoriesSection Categories = new CategoriesSection();
        internal DataStoreSection Data = new DataStoreSection();
        internal DependanciesSection Dependencies = new DependanciesSection();
        internal MergingSection Merging = new MergingSection();
        internal RemoteCacheNotificationSection RemoteCacheNotification = new RemoteCacheNotificationSection();
        internal SecuritySection Security = new SecuritySection();
        internal DeploymentSection Deployment = new DeploymentSection();

        internal class CategoriesSection
        {
            private Boolean _enabled = true;
            private Boolean _removeOnDelete = true;

            internal Boolean RemoveOnDelete
            {
                get { return _removeOnDelete; }
                set { _removeOnDelete = value; }
            }

            internal Boolean Enabled
            {
                get { return _enabled; }
                set { _enabled = value; }
            }
        }

        internal class DataStoreSection
        {
            private Int32 _commandTimeout = 90;
            private String _connectionString = @"server=(local);database=CALRELIO;integrated security=true";
            private Int32 _deadlockRetries = 10;
            private Int32 _deadlockRetryInitialInterval = 100;
            private Int32 _deadlockRetryInterval = 100;
            private Int32 _deadlockRetryIntervalVariance = 50;
            private Int32 _auditLogArchiveInterval = 60;

            internal Int32 CommandTimeout
            {
                get { return _commandTimeout; }
                set { _commandTimeout = value; }
            }

            internal String ConnectionString
            {
                get { return _connectionString; }
                set { _connectionString = value; }
            }

            internal Int32 DeadlockRetries
            {
                get { return _deadlockRetries; }
                set { _deadlockRetries = value; }
            }

            internal Int32 DeadlockRetryInitialInterval
            {
                get { return _deadlockRetryInitialInterval; }
                set { _deadlockRetryInitialInterval = value; }
            }

            internal Int32 DeadlockRetryInterval
            {
                get { return _deadlockRetryInterval; }
                set { _deadlockRetryInterval = value; }
            }

            internal Int32 DeadlockRetryIntervalVariance
            {
                get { return _deadlockRetryIntervalVariance; }
                set { _deadlockRetryIntervalVariance = value; }
            }

            internal Int32 AuditLogArchiveInterval
            {
                get { return _auditLogArchiveInterval; }
                set { _auditLogArchiveInterval = value; }
            }
        }


        internal class DependanciesSection
        {
            /// <summary>
            /// The loader passes false as the default for a missing key, so after a load this
            /// starts false unless the file sets it.
            /// </summary>
            private Boolean _enabled = true;
            private Guid _formClass = new Guid("83D516F4-F465-431F-8033-37725E37BE29");
            private Guid _viewClass = new Guid("C8F94F23-59F1-4A0F-9309-CF43F81060B6");
            private Guid _smartObjectClass = new Guid("9812F4EA-75C9-48C1-83DB-578FCCE0CBC7");

            internal Boolean Enabled
            {
                get { return _enabled; }
                set { _enabled = value; }
            }

            internal Guid FormClass
            {
                get { return _formClass; }
                set { _formClass = value; }
            }

            internal Guid ViewClass
            {
                get { return _viewClass; }
                set { _viewClass = value; }
            }

            internal Guid SmartObjectClass
            {
                get { return _smartObjectClass; }
                set { _smartObjectClass = value; }
            }
        }

        internal class MergingSection
        {
            private String _definitionOutputPath = @"C:\Temp\Forms.Merging.Output\";

            /// <summary>
            /// Defaults to false, and the loader keeps that when the key is missing.
            /// </summary>
            internal Boolean ValidationEnabled { get; set; }

            internal Boolean DefinitionOutputEnabled { get; set; }

            internal String DefinitionOutputPath
            {
                get { return _definitionOutputPath; }
                set { _definitionOutputPath = value; }
            }
        }

        internal class RemoteCacheNotificationSection
        {
            private Boolean _enabled;
            private Int32 _retryLimit = 25;
            private String _cachePage = @"CacheControl.ashx";
            private String _userParameterName = @"u";
            private String _methodParameterName = @"m";
            private String _clearOutputCacheParameterName = @"occ";
            private String _userVersionParameterName = @"uv";
            private String _userSettingParameterName = @"us";
            private String _controlTypeParameterName = @"ct";

            internal Boolean Enabled
            {
                get { return _enabled; }
                set { _enabled = value; }
            }

            internal Int32 RetryLimit
            {
                get { return _retryLimit; }
                set { _retryLimit = value; }
            }

            internal String CachePage
            {
                get { return _cachePage; }
                set { _cachePage = value; }
            }

            internal String UserParameterName
            {
                get { return _userParameterName; }
                set { _userParameterName = value; }
            }

            internal String MethodParameterName
            {
                get { return _methodParameterName; }
                set { _methodParameterName = value; }
            }

            internal String ClearOutputCacheParameterName
            {
                get { return _clearOutputCacheParameterName; }
                set { _clearOutputCacheParameterName = value; }
            }

            internal String UserVersionParameterName
            {
                get { return _userVersionParameterName; }
                set { _userVersionParameterName = value; }
            }

            internal String UserSettingParameterName
            {
                get { return _userSettingParameterName; }
                set { _userSettingParameterName = value; }
            }

            internal String ControlTypeParameterName
            {
                get { return _controlTypeParameterName; }
                set { _controlTypeParameterName = value; }
            }
        }

        internal class SecuritySection
        {
            /// <summary>
            /// Both sets compare case-insensitively, and the loader replaces them with sets that
            /// compare the same way.
            /// </summary>
            internal HashSet<String> AdministratorContainers { get; set; }

            internal HashSet<String> DesignerContainers { get; set; }

            public SecuritySection()
            {
                this.AdministratorContainers = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
                this.DesignerContainers = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
            }
        }

        internal class DeploymentSection
        {
            internal Boolean DefinitionLoggingEnabled { get; set; } = true;
        }
    }
}
