/*
 * Data objects that ConfigFunctions consumes. A ComponentConfigFiles maps keys to
 * ConfigUpdateSettings, and each settings object names one file and holds an ordered list of
 * ConfigUpdateEntry objects. Each entry carries an XPath, attribute and value inputs, an optional
 * domain condition, and a list of action codes. All entry constructors chain into the
 * nine-argument one, which first runs the parameterless constructor to create the action list and
 * then parses the action strings into it.
 */
using System;
using System.Collections.Generic;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.IO.ConfigFunctions;

namespace SourceCode.Install.Common
{
        /// <summary>
        /// Keys of ConfigFiles appear only in the log messages of the multi-component UpdateConfig;
        /// the file actually edited is each value's FileName.
        /// </summary>
        public class ComponentConfigFiles
        {
            private string _name;
            private Dictionary<string, ConfigUpdateSettings> _configFiles;
            public ComponentConfigFiles(string name)
            {
                _name = name;
                _configFiles = new Dictionary<string, ConfigUpdateSettings>();
            }
            public string Name { get { return _name; } set { _name = value; } }
            public Dictionary<string, ConfigUpdateSettings> ConfigFiles { get { return _configFiles; } set { _configFiles = value; } }
        }
        public class ConfigUpdateEntry
        {
            private bool _skipIfExists;
            private string _xPath;
            private string _attribute;
            private string _newAttribute;
            private string _attributeValue;
            private string _nodeValue;
            private List<XmlNodeActions> _nodeActions;
            private bool _create;
            private bool _ignoreIfExists;

            public ConfigUpdateEntry()
            {
                _nodeActions = new List<XmlNodeActions>();
            }

            public ConfigUpdateEntry(string xPath, string attributeName, string attributeValue, string newAttributeName, string nodeValue, string[] actions, bool create)
                : this(xPath, attributeName, attributeValue, newAttributeName, nodeValue, actions, create, false)
            { }
            /// <summary>
            /// Attribute, value, new name and node value are left empty and create is false, so a
            /// missing node is never created through this constructor.
            /// </summary>
            public ConfigUpdateEntry(string xPath, string[] actions)
                : this(xPath, string.Empty, string.Empty, string.Empty, string.Empty, actions, false) { }

            public ConfigUpdateEntry(string xPath, string attributeName, string attributeValue, string newAttributeName, string nodeValue, string[] actions, bool create, bool ignoreIfExists)
                : this(xPath, attributeName, attributeValue, newAttributeName, nodeValue, actions, create, ignoreIfExists, false)
            { }

            /// <summary>
            /// actions must hold at least one element, because the trace reads actions[0]. Items
            /// that are not integers are skipped by SetNodeActions.
            /// </summary>
            public ConfigUpdateEntry(string xPath, string attributeName, string attributeValue, string newAttributeName, string nodeValue, string[] actions, bool create,bool ignoreIfExists, bool skipIfExists)
                : this()
            {
                SC_Trace.WriteIndent("Start Create Update Entry Object");
                _xPath = xPath;
                _attribute = attributeName;
                _attributeValue = attributeValue;
                _newAttribute = newAttributeName;
                _nodeValue = nodeValue;
                _create = create;
                _ignoreIfExists = ignoreIfExists;
                SetNodeActions(actions);
                _skipIfExists = skipIfExists;
                SC_Trace.Write("XPath: {0}", _xPath);
                SC_Trace.Write("Actions: {0}", actions[0]);
                SC_Trace.WriteUnindent("End Create Update Entry Object");
            }

            public bool SkipIfExists
            {
                get { return _skipIfExists; }
                set { _skipIfExists = value; }
            }

            // XPath always uses the forward slash
            public string XPath
            {
                // Constructors store the path directly, bypassing the setter, so the getter also
                // converts and stores any backslashes; "configuration\appSettings" becomes
                // "configuration/appSettings".
                get
                {
                    if (_xPath.Contains(@"\"))
                    {
                        _xPath = _xPath.Replace(@"\", @"/");
                    }
                    return _xPath;
                }
                set { _xPath = value.Replace(@"\", @"/"); }
            }
            public string Attribute { get { return _attribute; } set { _attribute = value; } }
            public string NewAttribute { get { return _newAttribute; } set { _newAttribute = value; } }
            public string AttributeValue { get { return _attributeValue; } set { _attributeValue = value; } }
            public string NodeValue { get { return _nodeValue; } set { _nodeValue = value; } }
            public List<XmlNodeActions> NodeActions { get { return _nodeActions; } set { _nodeActions = value; } }
            public bool Create { get { return _create; } set { _create = value; } }
            public bool IgnoreIfExists { get { return _ignoreIfExists; } set { _ignoreIfExists = value; } }

            /// <summary>
            /// UpdateConfig compares this with "DOMAIN" and "NODOMAIN"; any other value, null
            /// included, sets no condition.
            /// </summary>
            public string Condition { get; set; }
            /// <summary>
            /// Takes a comma-separated list such as "3,1". Empty items are dropped, and a null or
            /// empty string adds nothing.
            /// </summary>
            public void SetNodeActions(string actions)
            {
                if (!string.IsNullOrEmpty(actions))
                {
                    string[] acts = actions.Split(new[] { @"," }, StringSplitOptions.RemoveEmptyEntries);
                    SetNodeActions(acts);
                }

            }
            /// <summary>
            /// Appends to the existing list rather than replacing it, so calling it twice adds each
            /// action twice. Items that are not integers are skipped. Integers are cast without a
            /// range check, so a number with no matching action is kept and later ignored by
            /// UpdateConfig.
            /// </summary>
            public void SetNodeActions(string[] actions)
            {
                foreach (string act in actions)
                {
                    int actInt;
                    if (int.TryParse(act, out actInt))
                    {
                        _nodeActions.Add((XmlNodeActions)actInt);
                    }
                }
            }
        }
        /// <summary>
        /// UpdateConfig and GetConfigEntry load FileName as the path and apply ConfigEntries in
        /// list order.
        /// </summary>
        public class ConfigUpdateSettings
        {
            private string _fileName;
            private bool _duplicate64;
            private bool _msiForceOverwrite;
            private List<ConfigUpdateEntry> _configEntries;

            public ConfigUpdateSettings(string fileName)
                : this(fileName, false, false) { }
            public ConfigUpdateSettings(string fileName, bool duplicate64, bool msiForceOverwrite)
            {
                _fileName = fileName;
                _duplicate64 = duplicate64;
                _msiForceOverwrite = msiForceOverwrite;
                _configEntries = new List<ConfigUpdateEntry>();
                SC_Trace.Write("Created update setting object for: {0}", fileName);
            }
            public string FileName { get { return _fileName; } set { _fileName = value; } }
            public bool Duplicate64 { get { return _duplicate64; } set { _duplicate64 = value; } }
            public bool MsiForceOverwrite { get { return _msiForceOverwrite; } set { _msiForceOverwrite = value; } }
            public List<ConfigUpdateEntry> ConfigEntries { get { return _configEntries; } set { _configEntries = value; } }
        }
    }
