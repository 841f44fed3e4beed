/*
 * Describes one edit to an XML configuration file: where to apply it (XPath), which attribute or
 * node value to use, and which XmlNodeActions to perform. The constructor overloads chain down to
 * the nine-argument one, which stores the values, parses the action strings and logs the result.
 * Action strings must be numeric; each one that parses is appended as a separate XmlNodeActions
 * entry rather than merged into a single flags value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Install.Logging;

namespace SourceCode.Install.IO.ConfigFunctions
{
    public class ConfigUpdateEntry
    {        
        private bool _skipIfExists;
        private string _xPath;
        private string _attribute;
        private string _newAttribute;
        private string _attributeValue;
        private string _nodeValue;
        /// <summary>
        /// Created by the parameterless constructor, which every other constructor chains to, so
        /// SetNodeActions always has a list to append to during construction.
        /// </summary>
        private List<XmlNodeActions> _nodeActions;
        private bool _create;
        private bool _ignoreIfExists;

        public ConfigUpdateEntry()
        {
            _nodeActions = new List<XmlNodeActions>();
        }

        public ConfigUpdateEntry(string xPath, string attributeName, string attributeValue, string newAttributeName, string nodeValue, string[] actions, bool create)
            : this(xPath, attributeName, attributeValue, newAttributeName, nodeValue, actions, create, false)
        {
        }

        /// <summary>
        /// The short form passes empty strings for all attribute and value fields, and false for
        /// create, ignoreIfExists and skipIfExists.
        /// </summary>
        public ConfigUpdateEntry(string xPath, string[] actions)
            : this(xPath, string.Empty, string.Empty, string.Empty, string.Empty, actions, false)
        {
        }

        public ConfigUpdateEntry(string xPath, string attributeName, string attributeValue, string newAttributeName, string nodeValue, string[] actions, bool create, bool ignoreIfExists)
            : this(xPath, attributeName, attributeValue, newAttributeName, nodeValue, actions, create, ignoreIfExists, false)
        {
        }

        public ConfigUpdateEntry(string xPath, string attributeName, string attributeValue, string newAttributeName, string nodeValue, string[] actions, bool create, bool ignoreIfExists, bool skipIfExists)
            : this()
        {
            Log.WriteIndent("Start Create Update Entry Object");

            _xPath = xPath;
            _attribute = attributeName;
            _attributeValue = attributeValue;
            _newAttribute = newAttributeName;
            _nodeValue = nodeValue;
            _create = create;
            _ignoreIfExists = ignoreIfExists;
            // Parsed actions are appended to the list created by this(), so this call depends on
            // the constructor chain having run first.
            SetNodeActions(actions);
            _skipIfExists = skipIfExists;

            Log.Write("XPath: '{0}'", _xPath);
            Log.Write("Actions: '{0}'", actions[0]);
            Log.Write("Attribute: '{0}'", _attribute);
            Log.Write("New Attribute: '{0}'", _newAttribute);
            Log.Write("Attribute value: '{0}'", _attributeValue);

            Log.WriteUnindent("End Create Update Entry Object");
        }

        public bool SkipIfExists
        {
            get { return _skipIfExists; }
            set { _skipIfExists = value; }
        }

        public string XPath
        {
            get
            {
                // The constructor stores the raw path, so normalisation happens here on first read
                // and is written back to the field, e.g. "configuration\appSettings" becomes
                // "configuration/appSettings".
                if (_xPath.Contains("\\"))
                    _xPath = _xPath.Replace("\\", "/");

                return _xPath;
            }
            set { _xPath = value.Replace("\\", "/"); }
        }

        public string Attribute
        {
            get { return _attribute; }
            set { _attribute = value; }
        }

        public string NewAttribute
        {
            get { return _newAttribute; }
            set { _newAttribute = value; }
        }

        public string AttributeValue
        {
            get { return _attributeValue; }
            set { _attributeValue = value; }
        }

        public string NodeValue
        {
            get { return _nodeValue; }
            set { _nodeValue = value; }
        }

        public List<XmlNodeActions> NodeActions
        {
            get { return _nodeActions; }
            set { _nodeActions = value; }
        }

        public bool Create
        {
            get { return _create; }
            set { _create = value; }
        }

        public bool IgnoreIfExists
        {
            get { return _ignoreIfExists; }
            set { _ignoreIfExists = value; }
        }

        public string Condition { get; set; }

        /// <summary>
        /// A null or empty string adds nothing, and RemoveEmptyEntries drops blank pieces, so
        /// "512,,8" yields two actions: ChangeAttributeValue and DeleteNode.
        /// </summary>
        public void SetNodeActions(string actions)
        {
            if (!string.IsNullOrEmpty(actions))
            {
                string[] actionValues = actions.Split(new string[] { "," },
                    StringSplitOptions.RemoveEmptyEntries);

                SetNodeActions(actionValues);
            }
        }

        public void SetNodeActions(string[] actions)
        {
            foreach (string action in actions)
            {
                int actionValue;

                // Entries that are not integers are silently skipped. Parsed values are cast
                // without a range check, and each call appends, so calling this twice adds the
                // same actions again.
                if (int.TryParse(action, out actionValue))
                {
                    _nodeActions.Add((XmlNodeActions)actionValue);
                }
            }
        }
    }
}
