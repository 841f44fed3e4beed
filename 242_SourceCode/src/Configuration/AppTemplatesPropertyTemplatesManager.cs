/*
 * Loads property template registrations from the same file that
 * ConfigurationManager.TemplatesConfigFile names, reading the PropertyTemplates branch instead of
 * Templates. ApplicationPropertyTemplates has one lazily filled property per kind. The first read
 * passes the kind's element name to GetPropertyTemplates, which loads the file and turns each
 * PropertyTemplate element into a RegisteredPropertyTemplate, copying Assembly, Data, Name and
 * Type from attributes. PropertyTemplateCollection keys the entries by Name and offers typed
 * lookups by position or by name.
 */
#region Using Directives

using System;
using System.IO;
using System.Collections.Specialized;
using System.Xml;

using SourceCode.Framework;

#endregion // Using Directives

namespace SourceCode.Configuration
{
    /// <summary>
    /// A registered property template.
    /// </summary>
    public class RegisteredPropertyTemplate
    {
        #region Member Variables

        /// <summary>
        /// Never set by GetPropertyTemplates, so it stays null for every loaded property template.
        /// </summary>
        private string _description;
        private string _type;
        private string _assemblyPath;
        private string _name;
        /// <summary>
        /// Filled from the Data attribute, which each PropertyTemplate element must carry, unlike
        /// Template elements whose Data is left empty.
        /// </summary>
        private string _data;

        #endregion //Member Variables

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public RegisteredPropertyTemplate()
        {
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// Becomes the collection key in Add; the key is taken at insert time, so renaming a
        /// template afterwards does not change how the collection finds it.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string Data
        {
            get { return _data; }
            set { _data = value; }
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string AssemblyPath
        {
            get { return _assemblyPath; }
            set { _assemblyPath = value; }
        }

        #endregion // Properties
    }

    /// <summary>
    /// A collection of PropertyTemplates.
    /// </summary>
    public class PropertyTemplateCollection :
                NameObjectCollectionBase
    {
        /// <summary>
        /// Gets the <see cref="SourceCode.Configuration.RegisteredPropertyTemplate"/> at the specified index.
        /// </summary>
        public RegisteredPropertyTemplate this[int index]
        {
            get
            {
                // Out-of-range indexes throw ArgumentOutOfRangeException from the base class.
                return (RegisteredPropertyTemplate)this.BaseGet(index);
            }
        }

        /// <summary>
        /// Gets the <see cref="SourceCode.Configuration.RegisteredPropertyTemplate"/> for the specified name.
        /// </summary>
        public RegisteredPropertyTemplate this[string name]
        {
            get
            {
                // Returns null for an unknown name, and the first match when several entries share
                // it; lookups ignore case under the base class's default comparer.
                return (RegisteredPropertyTemplate)this.BaseGet(name);
            }
        }

        /// <summary>
        /// Adds a PropertyTemplate to this collection.
        /// </summary>
        internal void Add(RegisteredPropertyTemplate template)
        {
            // Repeated names add further entries instead of replacing, so Count includes them all.
            BaseAdd(template.Name, template);
        }
    }

    /// <summary>
    /// Represents the collection PropertyTemplate templates from the TemplateConfiguration file.
    /// </summary>
    public class ApplicationPropertyTemplates
    {
        #region Private Memebers

        /// <summary>
        /// Each collection is filled lazily from the matching element under
        /// MelneLin/PropertyTemplates; the unsynchronised checks mean two threads may both load and
        /// one result wins.
        /// </summary>
        private PropertyTemplateCollection _activity;
        private PropertyTemplateCollection _codeModule;
        private PropertyTemplateCollection _dataFields;
        private PropertyTemplateCollection _destinationQueue;
        private PropertyTemplateCollection _destRule;
        private PropertyTemplateCollection _escAction;
        private PropertyTemplateCollection _escalation;
        private PropertyTemplateCollection _escRule;
        private PropertyTemplateCollection _event;
        private PropertyTemplateCollection _eventCodeItem;
        private PropertyTemplateCollection _exception;
        private PropertyTemplateCollection _exportServers;
        private PropertyTemplateCollection _imports;
        private PropertyTemplateCollection _line;
        private PropertyTemplateCollection _lineRule;
        private PropertyTemplateCollection _precRule;
        private PropertyTemplateCollection _process;
        private PropertyTemplateCollection _project;
        private PropertyTemplateCollection _references;
        private PropertyTemplateCollection _startRule;
        private PropertyTemplateCollection _stringTable;
        private PropertyTemplateCollection _sucRule;
        private PropertyTemplateCollection _workingHours;
        private PropertyTemplateCollection _xmlFields;

        #endregion // Private Members

        #region Public Properties

        public PropertyTemplateCollection Activity
        {
            get
            {
                // Once assigned, the collection is kept even if empty, so a templates file that is
                // missing at the first read leaves this kind empty for the life of this instance.
                if (_activity == null)
                {
                    // Activity, CodeModule, Escalation, Event, Line, Process and Project also
                    // exist in ApplicationTemplates; those read the Templates branch, so the two
                    // sets of collections are filled from different elements of the same file.
                    _activity = GetPropertyTemplates("Activity");
                }
                return _activity;
            }
        }

        public PropertyTemplateCollection CodeModule
        {
            get
            {
                if (_codeModule == null)
                {
                    // Each kind's first read parses the whole file again; reading all 24 kinds
                    // parses it 24 times.
                    _codeModule = GetPropertyTemplates("CodeModule");
                }
                return _codeModule;
            }
        }

        public PropertyTemplateCollection DataFields
        {
            get
            {
                if (_dataFields == null)
                {
                    // Looked up as the DataFields element under PropertyTemplates; matching is
                    // case-sensitive, so an element spelled dataFields is not found and the
                    // collection comes back empty.
                    _dataFields = GetPropertyTemplates("DataFields");
                }
                return _dataFields;
            }
        }

        public PropertyTemplateCollection DestinationQueue
        {
            get
            {
                if (_destinationQueue == null)
                {
                    // If GetPropertyTemplates throws, for example because the configuration paths
                    // are not initialised, the field stays null and the next read retries the
                    // load.
                    _destinationQueue = GetPropertyTemplates("DestinationQueue");
                }
                return _destinationQueue;
            }
        }

        public PropertyTemplateCollection DestRule
        {
            get
            {
                if (_destRule == null)
                {
                    _destRule = GetPropertyTemplates("DestRule");
                }
                return _destRule;
            }
        }

        public PropertyTemplateCollection EscAction
        {
            get
            {
                if (_escAction == null)
                {
                    _escAction = GetPropertyTemplates("EscAction");
                }
                return _escAction;
            }
        }

        public PropertyTemplateCollection Escalation
        {
            get
            {
                if (_escalation == null)
                {
                    _escalation = GetPropertyTemplates("Escalation");
                }
                return _escalation;
            }
        }

        public PropertyTemplateCollection EscRule
        {
            get
            {
                if (_escRule == null)
                {
                    _escRule = GetPropertyTemplates("EscRule");
                }
                return _escRule;
            }
        }

        public PropertyTemplateCollection Event
        {
            get
            {
                if (_event == null)
                {
                    _event = GetPropertyTemplates("Event");
                }
                return _event;
            }
        }

        public PropertyTemplateCollection EventCodeItem
        {
            get
            {
                if (_eventCodeItem == null)
                {
                    _eventCodeItem = GetPropertyTemplates("EventCodeItem");
                }
                return _eventCodeItem;
            }
        }

        public PropertyTemplateCollection Exception
        {
            get
            {
                if (_exception == null)
                {
                    // Exception here is only an element name in the file and has no link to
                    // System.Exception.
                    _exception = GetPropertyTemplates("Exception");
                }
                return _exception;
            }
        }

        public PropertyTemplateCollection ExportServers
        {
            get
            {
                if (_exportServers == null)
                {
                    _exportServers = GetPropertyTemplates("ExportServers");
                }
                return _exportServers;
            }
        }

        public PropertyTemplateCollection Imports
        {
            get
            {
                if (_imports == null)
                {
                    _imports = GetPropertyTemplates("Imports");
                }
                return _imports;
            }
        }

        public PropertyTemplateCollection Line
        {
            get
            {
                if (_line == null)
                {
                    _line = GetPropertyTemplates("Line");
                }
                return _line;
            }
        }

        public PropertyTemplateCollection LineRule
        {
            get
            {
                if (_lineRule == null)
                {
                    _lineRule = GetPropertyTemplates("LineRule");
                }
                return _lineRule;
            }
        }

        public PropertyTemplateCollection PrecRule
        {
            get
            {
                if (_precRule == null)
                {
                    _precRule = GetPropertyTemplates("PrecRule");
                }
                return _precRule;
            }
        }

        public PropertyTemplateCollection Process
        {
            get
            {
                if (_process == null)
                {
                    _process = GetPropertyTemplates("Process");
                }
                return _process;
            }
        }

        public PropertyTemplateCollection Project
        {
            get
            {
                if (_project == null)
                {
                    _project = GetPropertyTemplates("Project");
                }
                return _project;
            }
        }

        public PropertyTemplateCollection References
        {
            get
            {
                if (_references == null)
                {
                    _references = GetPropertyTemplates("References");
                }
                return _references;
            }
        }

        public PropertyTemplateCollection StartRule
        {
            get
            {
                if (_startRule == null)
                {
                    _startRule = GetPropertyTemplates("StartRule");
                }
                return _startRule;
            }
        }

        public PropertyTemplateCollection StringTable
        {
            get
            {
                if (_stringTable == null)
                {
                    _stringTable = GetPropertyTemplates("StringTable");
                }
                return _stringTable;
            }
        }

        public PropertyTemplateCollection SucRule
        {
            get
            {
                if (_sucRule == null)
                {
                    _sucRule = GetPropertyTemplates("SucRule");
                }
                return _sucRule;
            }
        }

        public PropertyTemplateCollection WorkingHours
        {
            get
            {
                if (_workingHours == null)
                {
                    _workingHours = GetPropertyTemplates("WorkingHours");
                }
                return _workingHours;
            }
        }

        public PropertyTemplateCollection XmlFields
        {
            get
            {
                if (_xmlFields == null)
                {
                    // The kind name goes unchanged into the XPath expression, so a name that is
                    // not a valid XML element name would make SelectNodes throw an XPathException.
                    _xmlFields = GetPropertyTemplates("XmlFields");
                }
                return _xmlFields;
            }
        }

        #endregion // Public Properties

        #region Private Methods

        /// <summary>
        /// Loop through the propertyTemplate templates in the template config file for the type identified.
        /// </summary>
        /// <param name="name">The type name.</param>
        /// <returns>A PropertyTemplateCollection collection.</returns>
        private PropertyTemplateCollection GetPropertyTemplates(string name)
        {
            // A fresh empty collection per call; callers receive it even when the file is absent.
            PropertyTemplateCollection items = new PropertyTemplateCollection();
            try
            {
                // Throws ConfigurationNotInitializedException through TemplatesConfigFile, before
                // any file access, when the product configuration paths cannot be found.
                string templateConfigFilename = ConfigurationManager.TemplatesConfigFile;

                // A null or empty path makes File.Exists return false, so an unset templates file
                // gives empty collections rather than an error.
                if (File.Exists(templateConfigFilename))
                {
                    XmlDocument xDoc = new XmlDocument();
                    // Clearing the resolver stops the loader from fetching external DTDs or
                    // entities named in the file.
                    xDoc.XmlResolver = null;
                    // An unreadable or malformed file throws here, and the exception reaches the
                    // property getter with nothing cached.
                    xDoc.Load(templateConfigFilename);
                    // The path is relative to the document node, so the root element must be named
                    // MelneLin; for name "Line" it selects
                    // MelneLin/PropertyTemplates/Line/PropertyTemplate.
                    string expression = string.Format("MelneLin/PropertyTemplates/{0}/PropertyTemplate", name);
                    XmlNodeList nodeList = xDoc.SelectNodes(expression);

                    foreach (XmlNode node in nodeList)
                    {
                        RegisteredPropertyTemplate template = new RegisteredPropertyTemplate();
                        // Assembly, Data, Name and Type must all be present: a missing one makes
                        // the attribute indexer return null, and the .Value read throws
                        // NullReferenceException, losing the whole kind's load.
                        template.AssemblyPath = node.Attributes["Assembly"].Value;
                        template.Data = node.Attributes["Data"].Value;
                        template.Name = node.Attributes["Name"].Value;
                        template.Type = node.Attributes["Type"].Value;

                        // Added in document order, which is the order the integer indexer returns.
                        items.Add(template);
                    }
                    return items;
                }
                else
                {
                    return items;
                }
            }
            finally
            {
            }
        }

        #endregion // Private Methods
    }
}
