/*
 * Reads a form control definition from XML. FromXml takes the control ID and field GUID from
 * attributes, then LoadProperties rebuilds a name/value collection from every attribute of the
 * element plus each Properties/Property child. A Property child gives its name in one of two
 * forms: a Name attribute with the element's text as the value, or Name and Value child elements.
 * FromCollectionXml builds one ControlModel per node of an iterator, in order.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.XPath;

namespace SourceCode.Forms.Runtime.Server.Model
{
    internal class ControlModel
    {
        #region Fields
        private string _controlId;
        private Guid _fieldGuid;
        /// <summary>
        /// One name can hold several values here; repeated adds join them, and Get returns them
        /// comma-separated.
        /// </summary>
        private NameValueCollection _properties;
        #endregion

        internal ControlModel()
        {
        }

        #region Properties
        /// <summary>
        /// Gets the internal Form ID for the control
        /// </summary>
        public string ControlId
        {
            get
            {
                return _controlId;
            }
            set
            {
                _controlId = value;
            }
        }

        /// <summary>
        /// Gets the reference to the form's field
        /// </summary>
        public Guid FieldGuid
        {
            get
            {
                return _fieldGuid;
            }
            set
            {
                _fieldGuid = value;
            }
        }

        /// <summary>
        /// Gets a collection of properties that have been persisted with the control
        /// </summary>
        public NameValueCollection Properties
        {
            // Created lazily, so callers never get null, even before anything is loaded.
            get
            {
                if (_properties == null)
                {
                    _properties = new NameValueCollection();
                }
                return _properties;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Loads the control from an XML Node
        /// </summary>
        /// <param name="currentNode">Current position of the XML Node</param>
        /// <exception cref="ArgumentNullException">'currentNode' is a null reference</exception>
        internal void FromXml(XPathNavigator currentNode)
        {
            if (currentNode == null)
            {
                throw new ArgumentNullException("currentNode");
            }

            _controlId = currentNode.GetAttribute("ID", string.Empty);
            // A missing or unparsable FieldID leaves the field as Guid.Empty instead of throwing.
            Guid.TryParse(currentNode.GetAttribute("FieldID", string.Empty), out _fieldGuid);

            // Load Properties
            LoadProperties(currentNode);
        }

        internal void LoadProperties(XPathNavigator currentNode)
        {
            // Clearing first makes a reload replace the earlier properties rather than append to
            // them.
            if (_properties == null)
            {
                _properties = new NameValueCollection();
            }
            else
            {
                _properties.Clear();
            }

            // Load the attribute values
            XPathNavigator tempNode = currentNode.Clone();
            tempNode.MoveToFirstAttribute();
            // Attributes such as ID and FieldID are also stored as properties, alongside the typed
            // fields.
            SetProperty(tempNode.Name, tempNode.Value);

            while (tempNode.MoveToNextAttribute())
            {
                SetProperty(tempNode.Name, tempNode.Value);
            }

            XPathNodeIterator iterator = currentNode.Select("Properties/Property");
            while (iterator.MoveNext())
            {
                XPathNavigator temp = iterator.Current;


                string propertyName = temp.GetAttribute("Name", string.Empty);

                // For <Property Name="Width">10</Property> this stores Width=10; the element's
                // Value is its whole text content.
                if (!string.IsNullOrEmpty(propertyName))
                {
                    SetProperty(propertyName, temp.Value);
                }
                else
                {
                    // Falls back to the <Property><Name>Width</Name><Value>10</Value></Property>
                    // form; a property in neither form is skipped.
                    XPathNavigator nameNode = temp.SelectSingleNode("Name");
                    if (nameNode != null)
                    {
                        XPathNavigator valueNode = temp.SelectSingleNode("Value");
                        SetProperty(nameNode.Value, valueNode.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Adds rather than replaces: setting Width to 10 and then to 20 leaves Properties["Width"]
        /// as "10,20".
        /// </summary>
        internal void SetProperty(string name, string value)
        {
            // Add Items to Collection
            if (_properties == null)
            {
                _properties = new NameValueCollection();
            }
            _properties.Add(name, value);
        }

        /// <summary>
        /// A null iterator throws; an iterator with no nodes returns an empty list.
        /// </summary>
        internal static List<ControlModel> FromCollectionXml(XPathNodeIterator nodeIterator)
        {
            List<ControlModel> result = new List<ControlModel>();

            if (nodeIterator == null)
            {
                throw new ArgumentNullException("nodeIterator");
            }

            if (nodeIterator.Count > 0)
            {
                while (nodeIterator.MoveNext())
                {
                    ControlModel iControlModel = new ControlModel();
                    iControlModel.FromXml(nodeIterator.Current);
                    result.Add(iControlModel);
                }
            }

            return result;
        }
        #endregion
    }
}
