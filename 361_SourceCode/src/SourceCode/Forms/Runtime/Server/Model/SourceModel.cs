using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Forms.Runtime.Server.Model
{
    /// <summary>
    /// One value source for a mapping or condition operand: a literal value, or a reference to a
    /// controller instance and ID.
    /// </summary>
    internal class SourceModel
    {
        #region Fields
        private Guid _sourceInstanceGuid;
        private string _sourceID;
        private SourceCode.Forms.Client.Eventing.MappingSourceType _sourceType;
        private string _sourceValue;
        private SourceCode.Forms.Client.Filters.ExpressionType _dataType;
        #endregion

        public SourceModel()
        {

        }

        /// <summary>
        /// A shortcut for a literal: SourceType is set to Value and the string becomes SourceValue.
        /// </summary>
        public SourceModel(string value)
        {
            _sourceType = SourceCode.Forms.Client.Eventing.MappingSourceType.Value;
            _sourceValue = value;
        }

        #region Public Properties
        /// <summary>
        /// Gets the Instance ID of the controller object on the server
        /// </summary>
        public Guid SourceInstanceGuid
        {
            get
            {
                return _sourceInstanceGuid;
            }
            set
            {
                _sourceInstanceGuid = value;
            }
        }

        /// <summary>
        /// Gets the ID of the object required e.g. Property name or the form object
        /// </summary>
        public string SourceID
        {
            get
            {
                return _sourceID;
            }
            set
            {
                _sourceID = value;
            }
        }

        /// <summary>
        /// Gets the source of the mapping
        /// </summary>
        public SourceCode.Forms.Client.Eventing.MappingSourceType SourceType
        {
            get
            {
                return _sourceType;
            }
            set
            {
                _sourceType = value;
            }
        }

        /// <summary>
        /// Gets the value of variable without the reference to the Controller
        /// </summary>
        public string SourceValue
        {
            get
            {
                return _sourceValue;
            }
        }

        /// <summary>
        /// Gets the type of data the source is
        /// </summary>
        public SourceCode.Forms.Client.Filters.ExpressionType DataType
        {
            get
            {
                return _dataType;
            }
            set
            {
                _dataType = value;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Loads the source from an XML Node
        /// </summary>
        /// <param name="currentNode">Current position of the XML Node</param>
        /// <exception cref="ArgumentNullException">'currentNode' is a null reference</exception>
        internal void FromXml(System.Xml.XPath.XPathNavigator currentNode)
        {
            if (currentNode == null)
            {
                throw new ArgumentNullException("currentNode");
            }

            Guid.TryParse(currentNode.GetAttribute("SourceInstanceID", string.Empty), out _sourceInstanceGuid);
            _sourceID = currentNode.GetAttribute("SourceID", string.Empty);
            // On a parse failure, TryParse leaves the enum at its default value of 0. Parsing is
            // case-sensitive.
            Enum.TryParse<SourceCode.Forms.Client.Eventing.MappingSourceType>(currentNode.GetAttribute("SourceType", string.Empty), out _sourceType);
            // Value is the concatenated text of the node and all its descendants, not only direct
            // text.
            _sourceValue = currentNode.Value;
            Enum.TryParse<SourceCode.Forms.Client.Filters.ExpressionType>(currentNode.GetAttribute("DataType", string.Empty), out _dataType);
        }

        /// <summary>
        /// Unlike the other loaders, this does not check Count first. An empty iterator simply
        /// gives an empty list.
        /// </summary>
        public static List<SourceModel> FromCollectionXml(System.Xml.XPath.XPathNodeIterator nodeIterator)
        {
            List<SourceModel> result = new List<SourceModel>();

            if (nodeIterator == null)
            {
                throw new ArgumentNullException("nodeIterator");
            }

            while (nodeIterator.MoveNext())
            {
                SourceModel iContextItemProperty = new SourceModel();
                iContextItemProperty.FromXml(nodeIterator.Current);
                result.Add(iContextItemProperty);
            }

            return result;
        }
        #endregion
    }
}
