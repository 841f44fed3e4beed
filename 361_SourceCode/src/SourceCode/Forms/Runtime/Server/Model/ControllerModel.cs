/*
 * Reads a view-level controller definition from XML. FromXml parses the view ID, instance ID and
 * view type from attributes, then builds the associations, fields and controls from their child
 * collections through each model's FromCollectionXml. Finally it gathers every attribute and each
 * Properties/Property child into a name/value collection. FromCollectionXml repeats this for each
 * node of an iterator. The list properties are created empty on first read, so callers can add to
 * them with or without loading.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.XPath;

namespace SourceCode.Forms.Runtime.Server.Model
{
    internal class ControllerModel
    {
        #region Fields

        /// <summary>
        /// Parsed from the ID attribute; stays Guid.Empty when that attribute is missing or not a
        /// GUID.
        /// </summary>
        private Guid _guid;
        private Guid _instanceGuid;
        private string _viewType;
        private List<AssociationModel> _associations;
        private List<FieldModel> _fields;
        private List<ControlModel> _controls;
        /// <summary>
        /// Holds attributes and named properties; names may repeat, and their values then
        /// accumulate.
        /// </summary>
        private NameValueCollection _properties;

        #endregion

        #region Constructors

        internal ControllerModel()
        {

        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Get the view GUID
        /// </summary>
        public Guid Guid
        {
            get
            {
                return _guid;
            }
            set
            {
                _guid = value;
            }
        }

        /// <summary>
        /// Get the Instance GUID for the view
        /// </summary>
        public Guid InstanceGuid
        {
            get
            {
                return _instanceGuid;
            }
            set
            {
                _instanceGuid = value;
            }
        }

        /// <summary>
        /// Get the view type
        /// </summary>
        public string ViewType
        {
            get
            {
                return _viewType;
            }
            set
            {
                _viewType = value;
            }
        }

        /// <summary>
        /// Gets a list of Associations
        /// </summary>
        public List<AssociationModel> Associations
        {
            get
            {
                if (_associations == null)
                {
                    _associations = new List<AssociationModel>();
                }
                return _associations;
            }
            // Setting null is allowed; the next read replaces it with a new empty list.
            set
            {
                _associations = value;
            }
        }

        /// <summary>
        /// Gets the list of View Fields
        /// </summary>
        public List<FieldModel> Fields
        {
            get
            {
                if (_fields == null)
                {
                    _fields = new List<FieldModel>();
                }
                return _fields;
            }
            set
            {
                _fields = value;
            }
        }

        /// <summary>
        /// Gets the list of View Controls
        /// </summary>
        public List<ControlModel> Controls
        {
            get
            {
                if (_controls == null)
                {
                    _controls = new List<ControlModel>();
                }
                return _controls;
            }
            set
            {
                _controls = value;
            }
        }

        /// <summary>
        /// Gets a collection of Properties
        /// </summary>
        public NameValueCollection Properties
        {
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
        /// Loads the View from an XML Node
        /// </summary>
        /// <param name="currentNode">Current position of the XML Node</param>
        /// <exception cref="ArgumentNullException">'currentNode' is a null reference</exception>
        internal void FromXml(XPathNavigator currentNode)
        {
            if (currentNode == null)
            {
                throw new ArgumentNullException("currentNode");
            }

            // TryParse failures are silent and leave Guid.Empty, so a malformed ID does not stop
            // the view from loading.
            Guid.TryParse(currentNode.GetAttribute("ID", string.Empty), out _guid);
            Guid.TryParse(currentNode.GetAttribute("InstanceID", string.Empty), out _instanceGuid);
            // Read from the TypeView attribute; GetAttribute returns an empty string when the
            // attribute is absent.
            _viewType = currentNode.GetAttribute("TypeView", string.Empty);

            // Each child collection replaces the previous list outright, so calling FromXml twice
            // does not merge results; a view with no Associations element gets an empty list.
            _associations = AssociationModel.FromCollectionXml(currentNode.Select("Associations/Association"));
            _fields = FieldModel.FromCollectionXml(currentNode.Select("Fields/Field"));
            // Each control keeps its own attribute and property collection, built by ControlModel.
            _controls = ControlModel.FromCollectionXml(currentNode.Select("Controls/Control"));

            // Runs after the typed fields are set, and also stores ID, InstanceID and TypeView as
            // properties.
            LoadProperties(currentNode);
        }

        internal void LoadProperties(XPathNavigator currentNode)
        {
            if (_properties == null)
            {
                _properties = new NameValueCollection();
            }
            else
            {
                // Clearing makes repeated loads replace old properties instead of appending
                // duplicate values.
                _properties.Clear();
            }

            // Load the attribute values
            XPathNavigator tempNode = currentNode.Clone();
            tempNode.MoveToFirstAttribute();
            SetProperty(tempNode.Name, tempNode.Value);

            while (tempNode.MoveToNextAttribute())
            {
                SetProperty(tempNode.Name, tempNode.Value);
            }

            // Only the Properties/Property children directly under this element are read;
            // properties of individual controls are loaded by ControlModel.
            XPathNodeIterator iterator = currentNode.Select("Properties/Property");
            while (iterator.MoveNext())
            {
                XPathNavigator temp = iterator.Current;

                // Only the Name attribute form is read here, and the value is the element's full
                // text, e.g. <Property Name="Title">Orders</Property> stores Title=Orders.
                string propertyName = temp.GetAttribute("Name", string.Empty);

                SetProperty(propertyName, temp.Value);
            }
        }

        /// <summary>
        /// A null iterator throws and an empty one returns an empty list; each controller is fully
        /// loaded before the next node is read.
        /// </summary>
        internal static List<ControllerModel> FromCollectionXml(XPathNodeIterator nodeIterator)
        {
            List<ControllerModel> result = new List<ControllerModel>();

            if (nodeIterator == null)
            {
                throw new ArgumentNullException("nodeIterator");
            }

            if (nodeIterator.Count > 0)
            {
                while (nodeIterator.MoveNext())
                {
                    ControllerModel iControllerModel = new ControllerModel();
                    iControllerModel.FromXml(nodeIterator.Current);
                    result.Add(iControllerModel);
                }
            }

            return result;
        }

        internal void SetProperty(string name, string value)
        {
            // Add Items to Collection
            if (_properties == null)
            {
                _properties = new NameValueCollection();
            }
            // Appends: two properties named Title with values A and B make Properties["Title"]
            // return "A,B".
            _properties.Add(name, value);
        }

        #endregion
    }
}
