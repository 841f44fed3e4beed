using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System.Xml.Schema;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// XML Field Structure
    /// </summary>
    public class XMLField
    {
        /// <summary>
        /// Plain holder with no validation, so every property may be null until set; XMLFields
        /// compares on Name and calls ToLower on it, which throws for a field whose Name is null.
        /// </summary>
        private string _displayName;
        private string _name;
        private string _value;
        private XmlSchema _schema;
        /// <summary>
        /// XPaths holds the paths that relate to this field's begin and end XML.
        /// </summary>
        private XPaths _paths;

        /// <summary>
        /// Display Name of the XML Field
        /// </summary>
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;
            }
        }
        /// <summary>
        /// Name of the XML Field
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
        /// <summary>
        /// Value from the log for this Particular Field
        /// </summary>
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }
        /// <summary>
        /// Schema of the XML for this Field
        /// </summary>
        public XmlSchema Schema
        {
            get
            {
                return _schema;
            }
            set
            {
                _schema = value;
            }
        }
        /// <summary>
        /// XMLPaths related to this Begin / End XML
        /// </summary>
        public XPaths XPaths
        {
            get
            {
                return _paths;
            }
            set
            {
                _paths = value;
            }
        }
    }
}
