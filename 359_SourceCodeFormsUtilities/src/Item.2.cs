/*
 * Models one node of an item tree and turns it into XML or JSON. An item either carries
 * descriptive fields set through the internal constructors or wraps a target object or XML
 * element. It lazily owns an ItemCollection of children and a PropertyCollection of name/value
 * pairs. ToXml and ToJson set up a writer and hand off to WriteXml and WriteJson, which write this
 * item's own fields and then recurse through ItemCollection into each child. Empty or unset fields
 * are skipped in both formats, so the output shows only what was given.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using SourceCode.Json;
using SourceCode.Sdk.SelfDevelopment;

namespace SourceCode.Forms.Utilities
{
    public class Item
    {
        Guid _guid;
        int _version;
        string _name;
        string _displayName;
        string _description;
        Object _subType;
        ItemType _itemType;
        string _data; // Executable
        string _value; // Email colleciton, Form or record id
        PropertyCollection _properties;

        /// <summary>
        /// Assigned by ItemCollection.Add(Item) when this item joins a collection that has a parent
        /// item.
        /// </summary>
        Item _parent;
        ItemCollection _items;
        /// <summary>
        /// Scratch map that WriteJson rebuilds on each call to group the children by ItemType; it
        /// is only read inside that method.
        /// </summary>
        Dictionary<ItemType, ItemCollection> _itemsList;

        /// <summary>
        ///Default constructor
        /// </summary>
        internal Item()
        {

        }

        /// <summary>
        /// Constructor for item without data
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="name"></param>
        /// <param name="displayName"></param>
        /// <param name="description"></param>
        /// <param name="subType"></param>
        /// <param name="itemType"></param>
        internal Item(Guid guid, int version, string name, string displayName, string description, Enum subType, ItemType itemType) :
            this(guid, version, name, displayName, description, subType, itemType, null) { }

        /// <summary>
        /// Constructor for item without value but with data
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="name"></param>
        /// <param name="displayName"></param>
        /// <param name="description"></param>
        /// <param name="subType"></param>
        /// <param name="itemType"></param>
        /// <param name="data"></param>
        internal Item(Guid guid, int version, string name, string displayName, string description, Enum subType, ItemType itemType, string data) :
            this(guid, version, name, displayName, description, subType, itemType, data, null) { }

        /// <summary>
        /// Constructor for item with value and data
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="name"></param>
        /// <param name="displayName"></param>
        /// <param name="description"></param>
        /// <param name="subType"></param>
        /// <param name="itemType"></param>
        /// <param name="value"></param>
        /// <param name="data"></param>
        internal Item(Guid guid, int version, string name, string displayName, string description, Enum subType, ItemType itemType, string data, string value)
        {
            _guid = guid;
            _version = version;
            _name = name;
            // The name is copied in when no display name is given, so later changes to Name do not
            // reach DisplayName. For example, name "Orders" with display name "" stores "Orders",
            // and WriteJson then also emits displayName "Orders".
            _displayName = String.IsNullOrEmpty(displayName) ? name : displayName;
            _description = description;
            _subType = subType;
            _itemType = itemType;
            _data = data;
            _value = value;
        }

        public Item(object targetObject, ItemType itemType) : this(targetObject, null, itemType)
        {
            // The chained constructor has already stored both targets by the time this check runs.
            ThrowHelper.CheckNull(nameof(targetObject), targetObject);
        }
        
        public Item(XmlElement targetElement, ItemType itemType) : this(null, targetElement, itemType)
        {
            ThrowHelper.CheckNull(nameof(targetElement), targetElement);
        }

        /// <summary>
        /// Shared by both public constructors, which pass one target and null for the other; the
        /// descriptive fields keep their defaults until the internal setters fill them.
        /// </summary>
        Item(object targetObject, XmlElement targetElement, ItemType itemType)
        {
            _itemType = itemType;
            TargetObject = targetObject;
            TargetElement = targetElement;
        }

        #region Properties

        public Guid Guid
        {
            get { return _guid; }
            internal set { _guid = value; }
        }

        public int Version
        {
            get { return _version; }
            internal set { _version = value; }
        }

        public string Name
        {
            get { return _name; }
            internal set { _name = value; }
        }

        /// <summary>
        /// Display name defaults to name if not set
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Tests the field, not the name, so an explicit display name wins; an empty string
                // counts as unset.
                if (!String.IsNullOrEmpty(_displayName))
                    return _displayName;
                else
                    return Name;
            }
            internal set
            {
                _displayName = value;
            }
        }

        public string Description
        {
            get { return _description; }
            internal set { _description = value; }
        }

        /// <summary>
        /// Item sub type, or null if the item has none
        /// </summary>
        public object SubType
        {
            get { return _subType; }
            internal set { _subType = value; }
        }

        public ItemType ItemType
        {
            get { return _itemType; }
            internal set { _itemType = value; }
        }

        /// <summary>
        /// Data of item if any (or null).
        /// </summary>
        public string Data
        {
            get { return _data; }
            internal set { _data = value; }
        }

        /// <summary>
        /// Parent of this item, or null if root or unknown
        /// </summary>
        public Item Parent
        {
            get { return _parent; }
            internal set { _parent = value; }
        }

        public string Value
        {
            get { return _value; }
            internal set
            {
                _value = value;
            }
        }

        public ItemCollection Items
        {
            get
            {
                // Created on first read with this item as parent, so reading Items allocates;
                // HasChildren tests the field directly to avoid that.
                if (_items == null)
                    _items = new ItemCollection(this);
                return _items;
            }
        }

        public bool HasChildren
        {
            get
            {
                return _items != null && _items.Count > 0;
            }
        }

        public PropertyCollection Properties
        {
            get
            {
                // Created on first read, like Items; WriteJson and WriteXml test the field so that
                // unused properties cost nothing.
                if (_properties == null)
                    _properties = new PropertyCollection();
                return _properties;
            }
        }

        public object TargetObject { get; internal set; }
        public System.Xml.XmlElement TargetElement { get; internal set; }

        #endregion // Properties

        #region Methods

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ItemType);
            if (Name != null) { sb.Append(", Name="); sb.Append(Name); }
            // DisplayName falls back to Name, so whenever a name is set this part appears. For
            // example, Name "A" with no display name gives ", Name=A, DisplayName=A".
            if (DisplayName != null) { sb.Append(", DisplayName="); sb.Append(DisplayName); }
            if (SubType != null) { sb.Append(", SubType="); sb.Append(SubType); }
            // An empty Guid means the item has no identity and is left out.
            if (!Guid.Equals(Guid.Empty)) { sb.Append(", Guid="); sb.Append(Guid); }
            if (Data != null) { sb.Append(", Data="); sb.Append(Data); }
            if (Value != null) { sb.Append(", Value="); sb.Append(Value); }
            return sb.ToString();
        }

        /// <summary>
        /// Given an item instance create XML element.
        /// </summary>
        /// <returns></returns>
        public string ToXml()
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
            {
                // Wraps the single item in Items and Item elements, the same nesting WriteXml uses
                // for children, so one item reads like a one-element list.
                writer.WriteStartElement("Items");
                writer.WriteStartElement("Item");
                WriteXml(writer);
                writer.WriteEndElement(); // Item
                writer.WriteEndElement(); // Items
            }

            return sb.ToString();
        }

        public string ToJson()
        {
            StringBuilder stringBuilder = new StringBuilder();

            using (JsonWriter writer = new JsonWriter(stringBuilder))
            {
                // WriteJson opens and closes its own object, so the result is a single JSON
                // object.
                WriteJson(writer);
            }

            return stringBuilder.ToString();
        }

        internal void WriteJson(JsonWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            writer.WriteStartObject();

            // As in ToString, an empty Guid is omitted rather than written as zeros.
            if (!_guid.Equals(Guid.Empty))
                writer.WriteNameValue("id", _guid.ToString());

            writer.WriteNameValue("itemType", _itemType.ToString());

            if (_subType != null)
                writer.WriteNameValue("subType", _subType.ToString());

            if (!String.IsNullOrEmpty(_name))
                writer.WriteNameValue("name", _name);

            // Tests the raw field but writes through the getter, so displayName appears only when
            // it was set or copied from the name at construction.
            if (!String.IsNullOrEmpty(_displayName))
                writer.WriteNameValue("displayName", DisplayName);

            if (!String.IsNullOrEmpty(_description))
                writer.WriteNameValue("description", _description);

            if (!String.IsNullOrEmpty(_data))
                writer.WriteNameValue("data", _data);

            if (!String.IsNullOrEmpty(_value))
                writer.WriteNameValue("value", _value);

            if (_items != null)
            {
                // The grouping dictionary is kept on the item and emptied on each WriteJson call,
                // so each group lists its children once.
                if (_itemsList == null)
                    _itemsList = new Dictionary<ItemType, ItemCollection>();
                else
                    _itemsList.Clear();
                // Each child goes into the collection for its ItemType, created with this item as
                // parent so that it writes as a named property. Adding it also sets the child's
                // Parent to this item. For example, two children of one type and one of another
                // give two arrays, holding two and one items.
                foreach (Item item in _items)
                {
                    ItemCollection items = null;
                    if (!_itemsList.ContainsKey(item.ItemType))
                    {
                        items = new ItemCollection(this, item.ItemType);
                        _itemsList.Add(item.ItemType, items);
                    }
                    else
                    {
                        items = _itemsList[item.ItemType];
                    }

                    items.Add(item);
                }
            }

            // Each group is written by ItemCollection.WriteJson as a property named after the
            // plural of its ItemType.
            if (_itemsList != null)
            {
                foreach (ItemType itemType in _itemsList.Keys)
                {
                    _itemsList[itemType].WriteJson(writer);
                }
            }

            // Properties become plain name/value members of this object, written after the child
            // arrays.
            if (_properties != null)
            {
                _properties.WriteJson(writer);
            }

            writer.WriteEndObject();
        }

        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            // XmlWriter requires attributes before any child content of the open element, so Guid,
            // ItemType and SubType must come before the Name element; moving them later would make
            // the writer throw.
            if (!_guid.Equals(Guid.Empty))
                writer.WriteAttributeString("Guid", _guid.ToString());

            writer.WriteAttributeString("ItemType", _itemType.ToString());

            if (_subType != null)
                writer.WriteAttributeString("SubType", _subType.ToString());

            if (!String.IsNullOrEmpty(_name))
                writer.WriteElementString("Name", _name);

            if (!String.IsNullOrEmpty(_displayName))
                writer.WriteElementString("DisplayName", DisplayName);

            if (!String.IsNullOrEmpty(_description))
                writer.WriteElementString("Description", _description);

            if (!String.IsNullOrEmpty(_data))
                writer.WriteElementString("Data", _data);

            if (!String.IsNullOrEmpty(_value))
                writer.WriteElementString("Value", _value);

            if (_properties != null)
            {
                // Each property becomes an element named after the property, so every property
                // name must be a valid XML name.
                foreach (Property property in _properties)
                {
                    writer.WriteElementString(property.Name, property.Value);
                }
            }

            // The Items wrapper is written only when there is at least one child, so an empty,
            // lazily created collection leaves no trace.
            if (_items != null && _items.Count > 0)
            {
                writer.WriteStartElement("Items");
                _items.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion // Methods
    }
}
