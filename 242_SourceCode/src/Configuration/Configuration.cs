/*
 * Wraps one opened System.Configuration.Configuration and exposes its app settings, connection
 * strings and the product's custom sections as typed collections. Each section property gets its
 * section through EnsureSection the first time it is read. If the file lacks the section,
 * EnsureSection creates and registers an empty one, and the property then caches the section's
 * collection. Because the cached collections belong to the sections, edits made through them are
 * written out by Save or SaveAs on the same instance.
 */
#region Using Directives

using System;
using System.Configuration;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

#endregion Using Directives

namespace SourceCode.Configuration
{
    public class Configuration
    {
        #region Private Members

        /// <summary>
        /// Set once by the internal constructor, so instances come only from this assembly, for
        /// example through ConfigurationManager.OpenConfiguration.
        /// </summary>
        private System.Configuration.Configuration _config;
        private PluginCollection _plugins;
        private ToolboxCategoryCollection _toolboxCategories;
        private WizardCollection _wizards;
        private PropertyWizardCollection _propertyWizards;
        private FieldCategoryCollection _fieldCategories;
        private EnvironmentCollection _environments;
        private BinderCollection _binders;

        #endregion // Private Members

        #region Constructors

        internal Configuration(System.Configuration.Configuration config)
        {
            _config = config;
        }

        #endregion // Constructors

        #region Public Properties

        /// <summary>
        /// These four pass-through properties read the wrapped object on every call; nothing is
        /// cached for them.
        /// </summary>
        public AppSettingsSection AppSettings
        {
            get { return _config.AppSettings; }
        }

        public KeyValueConfigurationCollection Settings
        {
            get { return _config.AppSettings.Settings; }
        }

        public ConnectionStringsSection ConnectionStrings
        {
            get { return _config.ConnectionStrings; }
        }

        public string FilePath
        {
            get { return _config.FilePath; }
        }

        public PluginCollection Plugins
        {
            get
            {
                if (_plugins == null)
                {
                    // The cast assumes the section registered as plugins is a PluginsSection; a
                    // declaration of another type makes it throw InvalidCastException.
                    PluginsSection section = (PluginsSection)EnsureSection("plugins", typeof(PluginsSection));
                    // The collection is cached rather than the section, so later reads skip
                    // GetSection; a null collection would not stay cached and would be fetched
                    // again.
                    _plugins = section.Plugins;
                }
                return _plugins;
            }
        }

        public BinderCollection Binders
        {
            get
            {
                if (_binders == null)
                {
                    BinderSection section = (BinderSection)EnsureSection("binders", typeof(BinderSection));
                    _binders = section.Binders;
                }
                return _binders;
            }
        }

        public ToolboxCategoryCollection ToolboxCategories
        {
            get
            {
                if (_toolboxCategories == null)
                {
                    ToolboxCategoriesSection section = (ToolboxCategoriesSection)EnsureSection("toolboxCategories", typeof(ToolboxCategoriesSection));
                    _toolboxCategories = section.ToolboxCategories;
                }
                return _toolboxCategories;
            }
        }

        public WizardCollection Wizards
        {
            get
            {
                if (_wizards == null)
                {
                    WizardsSection section = (WizardsSection)EnsureSection("wizards", typeof(WizardsSection));
                    _wizards = section.Wizards;
                }
                return _wizards;
            }
        }

        public PropertyWizardCollection PropertyWizards
        {
            get
            {
                if (_propertyWizards == null)
                {
                    PropertyWizardsSection section = (PropertyWizardsSection)EnsureSection("propertyWizards", typeof(PropertyWizardsSection));
                    _propertyWizards = section.PropertyWizards;
                }
                return _propertyWizards;
            }
        }

        public FieldCategoryCollection FieldCategories
        {
            get
            {
                if (_fieldCategories == null)
                {
                    FieldCategoriesSection section = (FieldCategoriesSection)EnsureSection("fieldCategories", typeof(FieldCategoriesSection));
                    _fieldCategories = section.FieldCategories;
                }
                return _fieldCategories;
            }
        }

        public EnvironmentCollection Environments
        {
            get
            {
                if (_environments == null)
                {
                    EnvironmentsSection section = (EnvironmentsSection)EnsureSection("environments", typeof(EnvironmentsSection));
                    _environments = section.Environments;
                }
                return _environments;
            }
        }

        #endregion // Public Properties

        #region Private Methods

        private ConfigurationSection EnsureSection(string name, Type sectionType)
        {
            // First find the section in the 'sectionGroup' that we are interested in.
            ConfigurationSection section = null;
            section = _config.GetSection(name);
            if (section == null)
            {
                // The section type needs a public parameterless constructor for
                // Activator.CreateInstance to succeed.
                section = (ConfigurationSection)Activator.CreateInstance(sectionType);
                // Registering the new section makes later GetSection calls return it and lets Save
                // or SaveAs write it, so merely reading a property can add an empty section to the
                // saved file.
                _config.Sections.Add(name, section);
            }
            return section;
        }

        public void SaveAs(string fileName)
        {
            // Writes the configuration, including any sections EnsureSection added, to fileName.
            _config.SaveAs(fileName);
        }

        public void Save()
        {
            // Writes back to the file the configuration was opened from.
            _config.Save();
        }

        #endregion // Private Methods


        /// <summary>
        /// Static, so one value is shared by every instance across the assembly; it starts true.
        /// </summary>
        internal static bool InteropLineTemplatesEnabled = true;
    }
}
