using System;
using System.Xml.Linq;

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess
{
    /// <summary>
    /// Container for Smartbox into
    /// </summary>
    internal class SmartBoxInfo
    {
        private XElement _smartBoxXml;
        private string _smartBoxXmlString;

        /// <summary>
        /// Gets/sets the SO guid
        /// </summary>
        internal Guid SmartBoxObjectGuid { get; set; }

        /// <summary>
        /// Gets/sets the target table name
        /// </summary>
        internal string TableName { get; set; }

        /// <summary>
        /// Gets/sets the target table schema name
        /// </summary>
        internal string SchemaName { get; set; }

        /// <summary>
        /// Get the underlying Xml as a convenience
        /// </summary>
        internal XElement SmartBoxXml
        {
            get
            {
                // Whitespace-only text counts as unset, so this throws instead of letting
                // XElement.Parse fail on it.
                if (String.IsNullOrWhiteSpace(_smartBoxXmlString))
                {
                    throw new InvalidOperationException(String.Format("{0} must be set before calling {1}", nameof(SmartBoxXmlString), nameof(SmartBoxXml)));
                }

                // The parsed element is cached, so later changes made to it persist until
                // SmartBoxXmlString is set again.
                if (_smartBoxXml == null)
                {
                    _smartBoxXml = XElement.Parse(_smartBoxXmlString);
                }

                return _smartBoxXml;
            }
        }

        /// <summary>
        /// Gets/sets the underlying XML as a string
        /// </summary>
        internal string SmartBoxXmlString
        {
            get { return _smartBoxXmlString; }
            set 
            { 
                _smartBoxXmlString = value;
                // Dropping the cached element makes the next SmartBoxXml read parse the new text
                // rather than return the old tree.
                _smartBoxXml = null;
            }
        }
    }
}
