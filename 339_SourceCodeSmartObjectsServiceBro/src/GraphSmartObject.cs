/*
 * Turns smart object descriptions in XML into GraphSmartObject instances holding name, guid,
 * version, display text, types and associations, and writes one back out. There are three read
 * paths. ReadXml reads identity from attributes and associations with mapped properties;
 * ReadGraphXml reads child elements in the layout that WriteXml produces; ReadAssociationXml reads
 * an attribute-only form with a single association. Create runs ReadXml over an XML string. The
 * Clone methods copy an object so that the copy's association list and type list can change
 * without touching the source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace SourceCode.SmartObjects.ServiceBroker
{
    #region Public Types

    /// <summary>
    /// A single property mapping inside an association, holding a name and the value it maps to;
    /// both stay null until ReadXml fills them.
    /// </summary>
    public class GraphAssociationProperty : ICloneable
    {
        #region Instance Fields

        private string _mapTo;
        private string _name;

        #endregion

        #region Instance Properties

        public string MapTo
        {
            get
            {
                return _mapTo;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// A shallow copy is enough because the only state is two string fields, and strings are
        /// immutable.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// XPathNavigator.GetAttribute returns an empty string for a missing attribute, so absent
        /// name or mapto values become "" rather than null.
        /// </summary>
        internal void ReadXml(XPathNavigator associationPropertyNav)
        {
            _name = associationPropertyNav.GetAttribute("name", string.Empty);
            _mapTo = associationPropertyNav.GetAttribute("mapto", string.Empty);
        }

        #endregion
    }

    public class GraphAssociationCollection : List<GraphAssociation>, ICloneable
    {
        #region Instance Properties

        /// <summary>
        /// Matching ignores case by comparing invariant upper-case forms, so "orders" finds an
        /// entry named "Orders". The first match in list order wins, and null means no entry
        /// matched.
        /// </summary>
        public GraphAssociation this[string name]
        {
            get
            {
                foreach (var association in this)
                {
                    if (association.Name.ToUpperInvariant() == name.ToUpperInvariant())
                        return association;
                }

                return null;
            }
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// Builds a new list of cloned associations, so adding to or removing from the copy leaves
        /// this collection unchanged.
        /// </summary>
        public object Clone()
        {
            var associations = new GraphAssociationCollection();

            foreach (var association in this)
                associations.Add((GraphAssociation)association.Clone());

            return associations;
        }

        #endregion
    }

    /// <summary>
    /// One association of a smart object, loaded by whichever Read method matches the XML form in
    /// hand; SoName and AssociatedProperties are only filled by ReadXml.
    /// </summary>
    public class GraphAssociation : ICloneable
    {
        #region Fields

        private GraphAssociationPropertyCollection _associatedProperties;
        private string _description;
        private string _displayName;
        private string _name;
        private string _soName;
        private string _type;

        #endregion

        #region Constructors

        /// <summary>
        /// Starts with an empty property collection so AssociatedProperties is non-null even when
        /// only ReadAssociationXml or ReadGraphXml is used.
        /// </summary>
        public GraphAssociation()
        {
            _associatedProperties = new GraphAssociationPropertyCollection();
        }

        #endregion

        #region Public Properties

        public GraphAssociationPropertyCollection AssociatedProperties
        {
            get
            {
                return _associatedProperties;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string SoName
        {
            get
            {
                return _soName;
            }
        }

        public string Type
        {
            get
            {
                return _type;
            }
        }

        #endregion

        #region Public Methods

        public object Clone()
        {
            // MemberwiseClone copies the string fields; the property collection is then replaced
            // by its own clone so the two objects do not share one collection instance.
            var assocation = (GraphAssociation)MemberwiseClone();

            if (_associatedProperties != null)
                assocation._associatedProperties = (GraphAssociationPropertyCollection)_associatedProperties.Clone();

            return assocation;
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// Reads the attribute-only form. It does not touch soname or the associated properties, so
        /// those keep their previous values.
        /// </summary>
        public void ReadAssociationXml(XPathNavigator associationNav)
        {
            _name = associationNav.GetAttribute("name", string.Empty);
            _type = associationNav.GetAttribute("associationtype", string.Empty);
            _displayName = associationNav.GetAttribute("displayname", string.Empty);
            _description = associationNav.GetAttribute("description", string.Empty);
        }

        /// <summary>
        /// Reads the element form that GraphSmartObject.WriteXml emits. A null navigator leaves
        /// every field as it was, but a missing child element makes SelectSingleNode return null
        /// and the Value access throws.
        /// </summary>
        public void ReadGraphXml(XPathNavigator associationNav)
        {
            if (associationNav != null)
            {
                _name = associationNav.SelectSingleNode("name").Value;
                _type = associationNav.SelectSingleNode("type").Value;
                _displayName = associationNav.SelectSingleNode("displayname").Value;
                _description = associationNav.SelectSingleNode("description").Value;
            }
        }

        /// <summary>
        /// Reads the full form: identity comes from attributes, display text from the display child
        /// element, and mappings from properties/property.
        /// </summary>
        public void ReadXml(XPathNavigator assocationNav)
        {
            _name = assocationNav.GetAttribute("name", string.Empty);
            _type = assocationNav.GetAttribute("associationtype", string.Empty);
            _soName = assocationNav.GetAttribute("soname", string.Empty);
            _displayName = assocationNav.SelectSingleNode("display/displayname").Value;
            _description = assocationNav.SelectSingleNode("display/description").Value;

            // A fresh collection is assigned before the loop so that reading again replaces
            // earlier mappings instead of appending duplicates.
            _associatedProperties = new GraphAssociationPropertyCollection();

            foreach (XPathNavigator associationPropertyNav in assocationNav.Select("properties/property"))
            {
                var property = new GraphAssociationProperty();
                property.ReadXml(associationPropertyNav);
                _associatedProperties.Add(property);
            }
        }

        #endregion
    }

    /// <summary>
    /// A smart object's descriptive data, with its associations and its list of SmartObjectType
    /// values.
    /// </summary>
    public class GraphSmartObject : ICloneable
    {
        #region Fields

        private GraphAssociationCollection _associations;
        private string _description;
        private string _displayName;
        private Guid _guid;
        private bool _isAssociationSmartObject;
        private string _name;
        private List<SmartObjectType> _types;
        private long _version;

        #endregion

        #region Constructor

        /// <summary>
        /// Both collections start empty, so Read methods and WriteXml can add to them or enumerate
        /// them without null checks.
        /// </summary>
        public GraphSmartObject()
        {
            _types = new List<SmartObjectType>();
            _associations = new GraphAssociationCollection();
        }

        #endregion

        #region Public Properties

        public GraphAssociationCollection Associations
        {
            get
            {
                return _associations;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
        }

        public Guid Guid
        {
            get
            {
                return _guid;
            }
        }

        public bool IsAssociationSmartObject
        {
            get
            {
                return _isAssociationSmartObject;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public List<SmartObjectType> Types
        {
            get
            {
                return _types;
            }
        }

        public long Version
        {
            get
            {
                return _version;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Associations are cloned element by element through GraphAssociationCollection.Clone.
        /// Types are copied into a new list, and because the elements are enum values the two lists
        /// are fully independent.
        /// </summary>
        public object Clone()
        {
            var smartObject = new GraphSmartObject();
            smartObject = (GraphSmartObject)MemberwiseClone();

            if (_associations != null)
                smartObject._associations = (GraphAssociationCollection)Associations.Clone();

            if (_types != null)
            {
                smartObject._types = new List<SmartObjectType>();

                foreach (SmartObjectType smartObjectType in Types)
                    smartObject._types.Add(smartObjectType);
            }

            return smartObject;
        }

        /// <summary>
        /// Wraps the string in a reader and delegates to ReadXml, so the string must hold the
        /// attribute-based form with metadata/display children.
        /// </summary>
        public static GraphSmartObject Create(string graphSmartObjectXml)
        {
            GraphSmartObject graphSmartObject = new GraphSmartObject();

            using (var strReader = new StringReader(graphSmartObjectXml))
            using (var reader = new XmlTextReader(strReader))
            {
                // With no resolver, external resources referenced from the XML, such as DTDs, are
                // not fetched while parsing.
                reader.XmlResolver = null;
                graphSmartObject.ReadXml(reader);
            }

            return graphSmartObject;
        }

        /// <summary>
        /// Loads the attribute-only form and marks the object as an association smart object; this
        /// is the only method that sets that flag.
        /// </summary>
        public void ReadAssociationXml(XmlReader reader)
        {
            var xmlDoc = new XPathDocument(reader);
            var nav = xmlDoc.CreateNavigator();
            // Moves from the document node to the root element so the attribute reads that follow
            // see the root's attributes.
            nav.MoveToFirstChild();

            _name = nav.GetAttribute("name", string.Empty);
            // A missing guid attribute yields an empty string, which the Guid constructor rejects
            // with FormatException; a missing version fails the same way in Int64.Parse.
            _guid = new Guid(nav.GetAttribute("guid", string.Empty));
            _version = Int64.Parse(nav.GetAttribute("version", string.Empty));
            _isAssociationSmartObject = true;

            _displayName = nav.GetAttribute("displayname", string.Empty);
            _description = nav.GetAttribute("description", string.Empty);

            // If there is no association child, this is null and
            // GraphAssociation.ReadAssociationXml fails when it calls GetAttribute on it.
            var assocationNav = nav.SelectSingleNode("association");

            var association = new GraphAssociation();
            association.ReadAssociationXml(assocationNav);
            // The association is appended, so calling this method twice on one instance leaves two
            // entries.
            _associations.Add(association);
        }

        /// <summary>
        /// The counterpart of WriteXml: it reads name, guid and version from child elements, and
        /// the association is optional.
        /// </summary>
        public void ReadGraphXml(XmlReader reader)
        {
            var xmlDoc = new XPathDocument(reader);
            var nav = xmlDoc.CreateNavigator();
            nav.MoveToFirstChild();

            _name = nav.SelectSingleNode("name").Value;
            _guid = new Guid(nav.SelectSingleNode("guid").Value);
            _version = Int64.Parse(nav.SelectSingleNode("version").Value);
            _displayName = nav.SelectSingleNode("metadata/display/displayname").Value;
            _description = nav.SelectSingleNode("metadata/display/description").Value;

            var assocationNav = nav.SelectSingleNode("association");

            if (assocationNav != null)
            {
                var association = new GraphAssociation();
                association.ReadGraphXml(assocationNav);
                _associations.Add(association);
            }

            // The type list is replaced rather than appended to, unlike associations, which
            // accumulate across calls.
            _types = new List<SmartObjectType>();

            foreach (XPathNavigator typeNav in nav.Select("types/type"))
            {
                // This parse is case-sensitive, and a name that is not a SmartObjectType member
                // throws ArgumentException; WriteXml emits names with ToString, so its own output
                // parses back.
                var type = (SmartObjectType) Enum.Parse(typeof (SmartObjectType), typeNav.GetAttribute("name", string.Empty));
                _types.Add(type);
            }
        }

        /// <summary>
        /// Reads the attribute-based form used by Create; the display child element is required, or
        /// the calls on displayNav throw.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            var xmlDoc = new XPathDocument(reader);
            var nav = xmlDoc.CreateNavigator();
            nav.MoveToFirstChild();

            _name = nav.GetAttribute("name", string.Empty);
            _guid = new Guid(nav.GetAttribute("guid", string.Empty));
            _version = Int64.Parse(nav.GetAttribute("version", string.Empty));

            var displayNav = nav.SelectSingleNode("metadata/display");
            _displayName = displayNav.SelectSingleNode("displayname").Value;
            _description = displayNav.SelectSingleNode("description").Value;

            _types = new List<SmartObjectType>();

            foreach (XPathNavigator typeNav in nav.Select("types/type"))
            {
                // Passing true makes the parse ignore case, so a type name that differs from the
                // enum member only in letter case still parses, unlike in ReadGraphXml.
                var type = (SmartObjectType) Enum.Parse(typeof (SmartObjectType), typeNav.GetAttribute("name", string.Empty), true);
                _types.Add(type);
            }

            // Each association is read with its mapped properties and appended to the existing
            // collection, which is not cleared first.
            foreach (XPathNavigator assocationNav in nav.Select("associations/association"))
            {
                var association = new GraphAssociation();
                association.ReadXml(assocationNav);
                _associations.Add(association);
            }
        }

        /// <summary>
        /// Writes the element layout that ReadGraphXml reads back: identity, then metadata/display,
        /// an optional association, then types.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteStartElement("smartobject");

            writer.WriteStartElement("name");
            writer.WriteValue(this._name);
            writer.WriteEndElement();

            writer.WriteStartElement("guid");
            // Guid.ToString with no format gives the hyphenated 32-digit form, which the Guid
            // constructor in ReadGraphXml accepts.
            writer.WriteValue(this._guid.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("version");
            writer.WriteValue(this._version);
            writer.WriteEndElement();

            writer.WriteStartElement("metadata");

            writer.WriteStartElement("display");

            writer.WriteStartElement("displayname");
            writer.WriteValue(this._displayName);
            writer.WriteEndElement();

            writer.WriteStartElement("description");
            writer.WriteValue(this._description);
            writer.WriteEndElement();

            writer.WriteEndElement(); // Display

            writer.WriteEndElement(); // Metadata

            // Currently there can only be one association
            if (this._associations.Count == 1)
            {
                // Written only when exactly one association exists; with zero or two or more, the
                // association element is left out altogether.
                writer.WriteStartElement("association");

                writer.WriteStartElement("name");
                writer.WriteValue(_associations[0].Name);
                writer.WriteEndElement();

                writer.WriteStartElement("displayname");
                writer.WriteValue(_associations[0].DisplayName);
                writer.WriteEndElement();

                writer.WriteStartElement("description");
                writer.WriteValue(_associations[0].Description);
                writer.WriteEndElement();

                writer.WriteStartElement("type");
                writer.WriteValue(_associations[0].Type.ToString());
                writer.WriteEndElement();

                writer.WriteEndElement();
            }

            // The types element is always written, and is empty when the list has no entries.
            writer.WriteStartElement("types");

            foreach (SmartObjectType type in this._types)
            {
                writer.WriteStartElement("type");
                writer.WriteAttributeString("name", type.ToString());
                writer.WriteEndElement(); // Type
            }

            writer.WriteEndElement();

            // Closes the smartobject element, leaving the writer at the level where the call
            // began.
            writer.WriteEndElement();
        }

        #endregion
    }

    #endregion
}
