using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

namespace SourceCode.Forms.Runtime.Server.Model
{
    /// <summary>
    /// Describes a view field: its identifiers, context type, the property it maps, and its display
    /// name.
    /// </summary>
    internal class FieldModel
    {
        #region Fields
        private Guid _guid;
        private Guid _objectGuid;
        private Guid _contextGuid;
        private Guid _dataSourceGuid;
        private string _contextType;
        private string _propertyName;
        private string _name;
        #endregion

        #region Constructors

        internal FieldModel()
        {

        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the field ID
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
        /// Gets the ID of the object the property comes from
        /// </summary>
        public Guid ObjectGuid
        {
            get
            {
                return _objectGuid;
            }
            set
            {
                _objectGuid = value;
            }
        }

        /// <summary>
        /// Gets the context ID of which view the property comes from
        /// </summary>
        public Guid ContextGuid
        {
            get
            {
                return _contextGuid;
            }
            set
            {
                _contextGuid = value;
            }
        }

        /// <summary>
        /// Gets the property type the property comes from
        /// </summary>
        public string ContextType
        {
            get
            {
                return _contextType;
            }
            set
            {
                _contextType = value;
            }
        }

        /// <summary>
        /// Gets the name of the property
        /// </summary>
        public string PropertyName
        {
            get
            {
                return _propertyName;
            }
            set
            {
                _propertyName = value;
            }
        }

        /// <summary>
        /// Gets the ID of the data source
        /// </summary>
        public Guid DataSourceGuid
        {
            get
            {
                return _dataSourceGuid;
            }
            set
            {
                _dataSourceGuid = value;
            }
        }

        /// <summary>
        /// Gets the name of the field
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
        #endregion

        #region Methods


        /// <summary>
        /// Loads the field from an XML Node
        /// </summary>
        /// <param name="currentNode">Current position of the XML Node</param>
        /// <exception cref="ArgumentNullException">'currentNode' is a null reference</exception>
        internal void FromXml(XPathNavigator currentNode)
        {
            if (currentNode == null)
            {
                throw new ArgumentNullException("currentNode");
            }

            // Every GUID attribute is optional and falls back to Guid.Empty when it is missing or
            // invalid.
            Guid.TryParse(currentNode.GetAttribute("ID", string.Empty), out _guid);
            Guid.TryParse(currentNode.GetAttribute("ObjectID", string.Empty), out _objectGuid);
            Guid.TryParse(currentNode.GetAttribute("ContextID", string.Empty), out _contextGuid);
            Guid.TryParse(currentNode.GetAttribute("DataSourceID", string.Empty), out _dataSourceGuid);
            _contextType = currentNode.GetAttribute("ContextType", string.Empty);
            // PropertyName and Name are required child elements. If either is missing,
            // SelectSingleNode returns null and .Value throws NullReferenceException.
            _propertyName = currentNode.SelectSingleNode("PropertyName").Value;
            _name = currentNode.SelectSingleNode("Name").Value;
        }

        /// <summary>
        /// Builds one FieldModel for each node. A node missing PropertyName or Name aborts the
        /// whole collection load.
        /// </summary>
        internal static List<FieldModel> FromCollectionXml(XPathNodeIterator nodeIterator)
        {
            List<FieldModel> result = new List<FieldModel>();

            if (nodeIterator == null)
            {
                throw new ArgumentNullException("nodeIterator");
            }

            if (nodeIterator.Count > 0)
            {
                while (nodeIterator.MoveNext())
                {
                    FieldModel iFieldModel = new FieldModel();
                    iFieldModel.FromXml(nodeIterator.Current);
                    result.Add(iFieldModel);
                }
            }

            return result;
        }
        #endregion
    }
}
