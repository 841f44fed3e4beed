/*
 * Reads template registrations from the XML templates file into named collections, one per
 * template kind. ApplicationTemplates has a property per kind. The first read of a property calls
 * GetTemplates with the kind's element name. GetTemplates asks ConfigurationManager for the file
 * path, loads the file, and turns each Template element into a RegisteredTemplate. Each
 * RegisteredTemplate is added to a TemplateCollection keyed by its Name. RegisteredTemplate is a
 * plain holder of five strings, and TemplateCollection wraps NameObjectCollectionBase to give
 * typed lookups by position or by name.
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
    /// A registered template.
    /// </summary>
    public class RegisteredTemplate
    {
        #region Member Variables

        private string _description;
        private string _type;
        private string _assemblyPath;
        private string _name;
        /// <summary>
        /// Stays an empty string for templates loaded by GetTemplates, which takes no Data value
        /// from the file.
        /// </summary>
        private string _data;

        #endregion //Member Variables

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public RegisteredTemplate()
        {
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// Used as the collection key when the template is added, so a null Name adds an entry with
        /// a null key.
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

        /// <summary>
        /// Copied as written from the Assembly attribute; nothing here checks that the path exists
        /// or loads it.
        /// </summary>
        public string AssemblyPath
        {
            get { return _assemblyPath; }
            set { _assemblyPath = value; }
        }

        #endregion // Properties
    }

    /// <summary>
    /// A collection of Templates.
    /// </summary>
    public class TemplateCollection :
                NameObjectCollectionBase
    {
        /// <summary>
        /// Gets the <see cref="SourceCode.Configuration.RegisteredTemplate"/> at the specified index.
        /// </summary>
        public RegisteredTemplate this[int index]
        {
            get
            {
                // Throws ArgumentOutOfRangeException when index is negative or not less than
                // Count.
                return (RegisteredTemplate)this.BaseGet(index);
            }
        }

        /// <summary>
        /// Gets the <see cref="SourceCode.Configuration.RegisteredTemplate"/> for the specified name.
        /// </summary>
        public RegisteredTemplate this[string name]
        {
            get
            {
                // Returns the first entry added under that key, or null when none matches; the
                // base class's default comparer ignores case, so "Default" and "default" find the
                // same template.
                return (RegisteredTemplate)this.BaseGet(name);
            }
        }

        public RegisteredTemplate[] Values
        {
            get
            {
                // Copies every value, in insertion order, into a new RegisteredTemplate array; the
                // typed overload of BaseGetAllValues is what lets the cast succeed, and changing
                // the array does not change the collection.
                return (RegisteredTemplate[])this.BaseGetAllValues(typeof(RegisteredTemplate));
            }
        }

        /// <summary>
        /// Adds a Template to this collection.
        /// </summary>
        internal void Add(RegisteredTemplate template)
        {
            // Duplicate names are kept as separate entries rather than replaced, so two Template
            // elements with the same Name both count toward Count while the name indexer sees only
            // the first.
            BaseAdd(template.Name, template);
        }
    }

    /// <summary>
    /// Represents the collection of templates from the TemplateConfiguration file.
    /// </summary>
    public class ApplicationTemplates
    {
        #region Private Memebers

        /// <summary>
        /// Each collection is loaded lazily once per instance from the matching element under
        /// MelneLin/Templates.
        /// </summary>
        private TemplateCollection _activity;
        private TemplateCollection _codeModule;
        private TemplateCollection _event;
        private TemplateCollection _escalation;
        private TemplateCollection _line;
        private TemplateCollection _process;
        private TemplateCollection _project;
        private TemplateCollection _solution;

        #endregion // Private Members

        #region Public Properties

        public TemplateCollection Event
        {
            get
            {
                // GetTemplates never returns null, so an empty result is cached too and the file
                // is not read again for this kind on this instance; a file created later is not
                // seen until a new ApplicationTemplates is made.
                if (_event == null)
                {
                    _event = GetTemplates("Event");
                }
                return _event;
            }
        }

        public TemplateCollection Activity
        {
            get
            {
                if (_activity == null)
                {
                    // The string passed must match the XML element name exactly, since XPath name
                    // tests are case-sensitive.
                    _activity = GetTemplates("Activity");
                }
                return _activity;
            }
        }

        public TemplateCollection Process
        {
            get
            {
                if (_process == null)
                {
                    _process = GetTemplates("Process");
                }
                return _process;
            }
        }

        public TemplateCollection Escalation
        {
            get
            {
                if (_escalation == null)
                {
                    _escalation = GetTemplates("Escalation");
                }
                return _escalation;
            }
        }

        public TemplateCollection Line
        {
            get
            {
                if (_line == null)
                {
                    _line = GetTemplates("Line");
                }
                return _line;
            }
        }

        public TemplateCollection Solution
        {
            get
            {
                if (_solution == null)
                {
                    _solution = GetTemplates("Solution");
                }
                return _solution;
            }
        }

        public TemplateCollection Project
        {
            get
            {
                if (_project == null)
                {
                    _project = GetTemplates("Project");
                }
                return _project;
            }
        }

        public TemplateCollection CodeModule
        {
            get
            {
                if (_codeModule == null)
                {
                    _codeModule = GetTemplates("CodeModule");
                }
                return _codeModule;
            }
        }

        #endregion // Public Properties

        #region Private Methods

        /// <summary>
        /// Loop through the templates in the template config file for the type identified.
        /// </summary>
        /// <param name="name">The type name.</param>
        /// <returns>A TemplateCollection collection.</returns>
        private TemplateCollection GetTemplates(string name)
        {
            // Created up front so every normal return hands back a collection, empty when there is
            // nothing to read.
            TemplateCollection items = new TemplateCollection();
            try
            {
                // Resolves to SourceCode.Configuration.ConfigurationManager, whose getter throws
                // ConfigurationNotInitializedException when the config file path or product path
                // is unknown; that exception reaches the property caller and leaves the backing
                // field null.
                string templateConfigFilename = ConfigurationManager.TemplatesConfigFile;

                // A null or unset templates path makes File.Exists return false, so the kind
                // yields an empty collection rather than an error.
                if (File.Exists(templateConfigFilename))
                {
                    XmlDocument xDoc = new XmlDocument();
                    // With no resolver, external DTDs or entities referenced by the file are not
                    // fetched while loading.
                    xDoc.XmlResolver = null;
                    // Malformed XML makes Load throw XmlException, which propagates and leaves the
                    // backing field null, so the next property read tries again.
                    xDoc.Load(templateConfigFilename);
                    // Reads the Templates branch rather than PropertyTemplates; for name
                    // "Solution" it selects MelneLin/Templates/Solution/Template.
                    string expression = string.Format("MelneLin/Templates/{0}/Template", name);
                    // If the root or kind element is absent, the query matches nothing and the
                    // loop adds no templates.
                    XmlNodeList nodeList = xDoc.SelectNodes(expression);

                    foreach (XmlNode node in nodeList)
                    {
                        RegisteredTemplate template = new RegisteredTemplate();
                        // Assembly, Description, Name and Type must all be present on the element:
                        // a missing attribute makes the indexer return null, and the .Value read
                        // throws NullReferenceException, abandoning the whole kind.
                        template.AssemblyPath = node.Attributes["Assembly"].Value;
                        template.Data = string.Empty;
                        template.Description = node.Attributes["Description"].Value;
                        template.Name = node.Attributes["Name"].Value;
                        template.Type = node.Attributes["Type"].Value;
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
