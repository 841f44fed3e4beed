/*
 * Models a tree of items that carry identity fields, optional name/value properties and child
 * items, and serializes that tree to XML and JSON. An Item creates its child ItemCollection and
 * PropertyCollection lazily, on first access, and Add(Item) on a collection with an owner sets the
 * child's Parent. XML output goes through Item.WriteXml, which writes attributes, then element
 * values, then properties, and then recurses into children through ItemCollection.WriteXml. JSON
 * output groups an item's children by ItemType into typed collections. Each collection is named
 * with the plural of its type and written as an array inside the parent object. StaticItem is an
 * unrelated holder of display text, a value and a default flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Xml;

using SourceCode.Json;

namespace SourceCode.Forms.Utilities
{
    #region Item

    /// <summary>
    /// A node in the item tree: the internal constructors fill the descriptive fields, and the
    /// public constructors only wrap a target object or XML element with a type.
    /// </summary>
    public class Item
    {
        private Guid _guid;
        private int _version;
        private string _name;
        private string _displayName;
        private string _description;
        /// <summary>
        /// Holds the Enum passed to the constructors; output uses only its ToString.
        /// </summary>
        private object _subType;
        private ItemType _itemType;
        /// <summary>
        /// Filled from the constructors' context argument and exposed as Data.
        /// </summary>
        private string _data;
        private string _value;

        private PropertyCollection _properties;

        private Item _parent;
        private ItemCollection _items;
        /// <summary>
        /// Scratch map from child ItemType to a per-type collection; WriteJson clears and refills
        /// it on every call, so it reflects only the children present at that call.
        /// </summary>
        private Dictionary<ItemType, ItemCollection> _itemsList;

        internal Item()
        { }

        internal Item(Guid guid, int version, string name, string displayName, string description, Enum subType, ItemType itemType)
            : this(guid, version, name, displayName, description, subType, itemType, null)
        { }

        internal Item(Guid guid, int version, string name, string displayName, string description, Enum subType, ItemType itemType, string context)
            : this(guid, version, name, displayName, description, subType, itemType, context, null)
        { }

        internal Item(Guid guid, int version, string name, string displayName, string description, Enum subType, ItemType itemType, string context, string value)
        {
            _guid = guid;
            _version = version;
            _name = name;
            // An empty or null display name falls back to the name, e.g. name "Foo" with
            // displayName "" stores "Foo".
            _displayName = String.IsNullOrEmpty(displayName) ? name : displayName;
            _description = description;
            _subType = subType;
            _itemType = itemType;
            _data = context;
            _value = value;
        }

        /// <summary>
        /// The private constructor runs before this body, so fields are already set when the null
        /// check runs.
        /// </summary>
        public Item(object targetObject, ItemType itemType)
            : this(targetObject, null, itemType)
        {
            ThrowHelper.CheckNull<object>("targetObject", targetObject);
        }

        /// <summary>
        /// Passes null for the object, so TargetObject stays null for items built from XML.
        /// </summary>
        public Item(System.Xml.XmlElement targetElement, ItemType itemType)
            : this(null, targetElement, itemType)
        {
            ThrowHelper.CheckNull<System.Xml.XmlElement>("targetElement", targetElement);
        }

        /// <summary>
        /// Identity fields stay at their defaults here: Guid.Empty, version 0 and a null name, so
        /// ToString and both writers omit them.
        /// </summary>
        private Item(Object targetObject, System.Xml.XmlElement targetElement, ItemType itemType)
        {
            _itemType = itemType;

            TargetObject = targetObject;
            TargetElement = targetElement;
        }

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

        public string DisplayName
        {
            // Also falls back to Name, which covers a display name cleared through the internal
            // setter or never set by the parameterless constructor.
            get { return String.IsNullOrEmpty(_displayName) ? Name : _displayName; }
            internal set { _displayName = value; }
        }

        public string Description
        {
            get { return _description; }
            internal set { _description = value; }
        }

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

        public string Data
        {
            get { return _data; }
            internal set { _data = value; }
        }

        public Item Parent
        {
            get { return _parent; }
            internal set { _parent = value; }
        }

        public string Value
        {
            get { return _value; }
            internal set { _value = value; }
        }

        /// <summary>
        /// Created with this item as owner, so items added through Add(Item) get their Parent set.
        /// Merely reading this property makes the collection non-null, but HasChildren stays false
        /// until something is added.
        /// </summary>
        public ItemCollection Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new ItemCollection(this);
                }

                return _items;
            }
        }

        public bool HasChildren
        {
            // Reads the field rather than Items, so checking for children never allocates a
            // collection.
            get { return _items != null && _items.Count > 0; }
        }

        public PropertyCollection Properties
        {
            get
            {
                if (_properties == null)
                {
                    _properties = new PropertyCollection();
                }

                return _properties;
            }
        }

        public object TargetObject { get; internal set; }

        public XmlElement TargetElement { get; internal set; }

        /// <summary>
        /// The type is always written first, and each other part is written only when non-null (the
        /// Guid only when not empty). For example, an item named A with no display name yields ",
        /// Name=A, DisplayName=A" after the type.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(ItemType);

            if (Name != null)
            {
                builder.Append(", Name=");
                builder.Append(Name);
            }

            // DisplayName is null only when the stored display name is empty and Name is null.
            if (DisplayName != null)
            {
                builder.Append(", DisplayName=");
                builder.Append(DisplayName);
            }

            if (SubType != null)
            {
                builder.Append(", SubType=");
                builder.Append(SubType);
            }

            if (!Guid.Equals(Guid.Empty))
            {
                builder.Append(", Guid=");
                builder.Append(Guid);
            }

            if (Data != null)
            {
                builder.Append(", Data=");
                builder.Append(Data);
            }

            if (Value != null)
            {
                builder.Append(", Value=");
                builder.Append(Value);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Wraps the single item in Items and Item elements, the same shape a collection produces,
        /// so WriteXml's attributes land on the Item element.
        /// </summary>
        public string ToXml()
        {
            StringBuilder builder = new StringBuilder();

            using (XmlWriter writer = XmlHelper.CreateXmlWriter(builder))
            {
                writer.WriteStartElement("Items");

                // Add Item
                writer.WriteStartElement("Item");

                // Must follow WriteStartElement directly, because WriteXml writes attributes first
                // and XmlWriter cannot add attributes after element content.
                WriteXml(writer);

                writer.WriteEndElement();

                writer.WriteEndElement();
            }

            return builder.ToString();
        }

        public string ToJson()
        {
            StringBuilder sb = new StringBuilder();

            using (JsonWriter writer = new JsonWriter(sb))
            {
                WriteJson(writer);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes one JSON object: scalar members first, then one named array per child type, then
        /// the properties as plain members.
        /// </summary>
        internal void WriteJson(JsonWriter writer)
        {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            writer.WriteStartObject();

            if (!_guid.Equals(Guid.Empty))
                writer.WriteNameValue("id", _guid.ToString());

            writer.WriteNameValue("itemType", _itemType.ToString());

            if (_subType != null)
                writer.WriteNameValue("subType", _subType.ToString());

            if (!String.IsNullOrEmpty(_name))
                writer.WriteNameValue("name", _name);

            // Tests the stored field but writes the DisplayName getter; both give the same text
            // whenever the field is non-empty.
            if (!String.IsNullOrEmpty(_displayName))
                writer.WriteNameValue("displayName", DisplayName);

            if (!String.IsNullOrEmpty(_description))
                writer.WriteNameValue("description", _description);

            if (!String.IsNullOrEmpty(_data))
                writer.WriteNameValue("data", _data);

            if (!String.IsNullOrEmpty(_value))
                writer.WriteNameValue("value", _value);

            // Partitions the children by ItemType. For example, two children of one type and one
            // of another produce two arrays, each named from its own type.
            if (_items != null)
            {
                if (_itemsList == null)
                    _itemsList = new Dictionary<ItemType, ItemCollection>();
                else
                    _itemsList.Clear();

                foreach (Item item in _items)
                {
                    ItemCollection itemType = null;
                    if (!_itemsList.ContainsKey(item.ItemType))
                    {
                        // Created with this item as owner, so the collection writes a named array
                        // and Add resets each child's Parent to this item.
                        itemType = new ItemCollection(this, item.ItemType);
                        _itemsList.Add(item.ItemType, itemType);
                    }
                    else
                    {
                        itemType = _itemsList[item.ItemType];
                    }

                    itemType.Add(item);
                }
            }

            if (_itemsList != null)
            {
                foreach (ItemType itemType in _itemsList.Keys)
                {
                    _itemsList[itemType].WriteJson(writer);
                }
            }

            if (_properties != null)
            {
                _properties.WriteJson(writer);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Assumes the caller has already opened the element for this item; it writes the
        /// attributes before any child element for the same XmlWriter reason.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            // Add item Guid.
            if (!_guid.Equals(Guid.Empty))
                writer.WriteAttributeString("Guid", _guid.ToString());

            // Item Type.
            writer.WriteAttributeString("ItemType", _itemType.ToString());

            // Item SubType.
            if (_subType != null)
                writer.WriteAttributeString("SubType", _subType.ToString());

            // Item Name.
            if (!String.IsNullOrEmpty(_name))
                writer.WriteElementString("Name", _name);

            // Item DisplayName.
            if (!String.IsNullOrEmpty(_displayName))
                writer.WriteElementString("DisplayName", DisplayName);

            // Item Description.
            if (!String.IsNullOrEmpty(_description))
                writer.WriteElementString("Description", _description);

            // Item Data.
            if (!String.IsNullOrEmpty(_data))
                writer.WriteElementString("Data", _data);

            // Item Value.
            if (!String.IsNullOrEmpty(_value))
                writer.WriteElementString("Value", _value);

            if (_properties != null)
            {
                foreach (Property property in _properties)
                {
                    // Each property becomes an element named after the property, so property names
                    // must be valid XML element names.
                    writer.WriteElementString(property.Name, property.Value);
                }
            }

            // Children are nested in an Items element with one Item element each; an empty
            // collection produces no element at all.
            if (_items != null && _items.Count > 0)
            {
                writer.WriteStartElement("Items");

                _items.WriteXml(writer);

                writer.WriteEndElement();
            }
        }
    }
    #endregion

    #region ItemCollection

    /// <summary>
    /// Read-only to outside callers; the internal Add methods change the contents through the
    /// protected Items list of ReadOnlyCollection.
    /// </summary>
    public class ItemCollection : ReadOnlyCollection<Item>
    {
        internal const string COLLECTIONNAME = "Items";
        internal const string ITEMNAME = "Item";

        /// <summary>
        /// The owning item, or null for a standalone collection; it decides whether Add sets Parent
        /// and whether WriteJson names the array.
        /// </summary>
        private readonly Item _parent;
        /// <summary>
        /// True only for the typed constructor; it makes CollectionName pluralise the type instead
        /// of using "Items".
        /// </summary>
        private bool _hasItemType;

        internal ItemCollection()
            : this(null)
        {
        }

        internal ItemCollection(Item parent)
            : base(new List<Item>())
        {
            _parent = parent;
        }

        internal ItemCollection(Item parent, ItemType itemType)
            : base(new List<Item>())
        {
            _parent = parent;

            ItemType = itemType;

            _hasItemType = true;
        }

        private ItemType ItemType { get; set; }

        #region Private Property ItemsName

        /// <summary>
        /// The last letter is compared case-insensitively: a type named Category would give
        /// "Categories", Class would give "Classes" and View would give "Views".
        /// </summary>
        private string CollectionName
        {
            get
            {
                string name = COLLECTIONNAME;
                // use the plural of the ItemType if there is one
                if (_hasItemType)
                {
                    string itemType = ItemType.ToString();
                    string lastChar = itemType.Substring(itemType.Length - 1, 1);
                    switch (lastChar.ToUpperInvariant())
                    {
                        case "Y":
                            name = itemType.Substring(0, itemType.Length - 1) + "ies";
                            break;
                        case "S":
                            name = itemType + "es";
                            break;
                        default:
                            name = itemType + "s";
                            break;
                    }
                }
                return name;
            }
        }
        #endregion

        /// <summary>
        /// These overloads build new items but do not set Parent; only Add(Item) does that.
        /// </summary>
        internal void Add(Guid guid, int version, string name, string displayName, string description, Enum subType, ItemType itemType)
        {
            Add(guid, version, name, displayName, description, subType, itemType, null);
        }

        internal void Add(Guid guid, int version, string name, string displayName, string description, Enum subType, ItemType itemType, string context)
        {
            Item item = new Item(guid, version, name, displayName, description, subType, itemType, context);
            // Items here is ReadOnlyCollection's protected wrapped list, the only way the contents
            // can change.
            Items.Add(item);
        }

        internal void Add(Guid guid, int version, string name, string displayName, string description, Enum subType, ItemType itemType, string context, string value)
        {
            Item item = new Item(guid, version, name, displayName, description, subType, itemType, context, value);
            Items.Add(item);
        }

        internal void Add(Item item)
        {
            Items.Add(item);

            if (_parent != null)
                item.Parent = _parent;
        }

        /// <summary>
        /// A null sequence is ignored; each element goes through Add(Item), so it gets the same
        /// Parent handling.
        /// </summary>
        public void AddRange(IEnumerable<Item> items)
        {
            if (items != null)
                foreach (Item item in items)
                {
                    Add(item);

                    if (_parent != null)
                        item.Parent = _parent;
                }
        }

        internal void Clear()
        {
            Items.Clear();
        }

        #region XML Serialization

        /// <summary>
        /// Wraps each child in an Item element; the enclosing collection element belongs to the
        /// caller.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            foreach (Item item in this)
            {
                // Add Item
                writer.WriteStartElement(ITEMNAME);

                item.WriteXml(writer);

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Uses CollectionName as the root element, so a typed collection gets its pluralised name
        /// and an untyped one gets "Items".
        /// </summary>
        public string ToXml()
        {
            var xmlBuilder = new StringBuilder();

            using (XmlWriter writer = XmlHelper.CreateXmlWriter(xmlBuilder))
            {
                // Add Items
                writer.WriteStartElement(CollectionName);

                WriteXml(writer);

                writer.WriteEndElement();
            }

            return xmlBuilder.ToString();
        }
        #endregion

        #region JSON Serialization
        public string ToJson()
        {
            StringBuilder sb = new StringBuilder();

            using (JsonWriter writer = new JsonWriter(sb))
            {
                WriteJson(writer);
            }

            return sb.ToString();
        }

        public void WriteJson(JsonWriter writer)
        {
            // If the parent is null, then this is a standalone Items collection,
            // which isn't named.
            if (_parent != null)
                writer.WriteName(JsonWriter.ToCamelCase(CollectionName));
            // Opening the array right after the name keeps the pair valid inside the parent item's
            // object.
            writer.WriteStartArray();

            foreach (Item item in this)
                item.WriteJson(writer);

            writer.WriteEndArray();
        }
        #endregion
    }
    #endregion

    #region Property

    /// <summary>
    /// An immutable name/value pair; only the internal constructor can create one with data.
    /// </summary>
    public class Property
    {
        private string _name;
        private string _value;

        private Property()
        { }

        internal Property(string name, string value)
        {
            _name = name;
            _value = value;
        }

        public string Name
        {
            get { return _name; }
        }

        public string Value
        {
            get { return _value; }
        }

        /// <summary>
        /// Writes a bare member, so it must be called while an object is open, as
        /// PropertyCollection.WriteJson is from Item.WriteJson.
        /// </summary>
        internal void WriteJson(JsonWriter writer)
        {
            writer.WriteNameValue(Name, Value);
        }
    }
    #endregion

    #region PropertyCollection

    /// <summary>
    /// Wraps a keyed collection so that lookup by name is available while enumeration keeps
    /// insertion order.
    /// </summary>
    public class PropertyCollection : System.Collections.Generic.IEnumerable<Property>
    {
        #region Inner Classes

        private class PropertyCollectionInternal : KeyedCollection<string, Property>
        {
            /// <summary>
            /// The property name is the key, so KeyedCollection rejects a second property with the
            /// same name by throwing ArgumentException.
            /// </summary>
            protected override string GetKeyForItem(Property item)
            {
                return item.Name;
            }
        }
        #endregion

        private PropertyCollectionInternal _items;

        internal PropertyCollection()
        {
            _items = new PropertyCollectionInternal();
        }
        /// <summary>
        /// Adding a name that is already present throws rather than replacing it; use the indexer
        /// to replace.
        /// </summary>
        public void Add(string name, string value)
        {
            _items.Add(new Property(name, value));
        }

        internal void Clear()
        {
            _items.Clear();
        }

        public string this[string name]
        {
            get
            {
                // A missing name reads as null instead of throwing.
                if (_items.Contains(name))
                    return _items[name].Value;
                return null;
            }
            set
            {
                // The setter only acts on names that already exist: setting an absent name does
                // nothing, and setting null removes the property. Replacing a value removes and
                // re-adds it, so after Add("a","1") and Add("b","2"), setting this["a"]="3" leaves
                // the order b, a.
                if (_items.Contains(name))
                {
                    _items.Remove(name);
                    if (value != null) _items.Add(new Property(name, value));
                }
            }
        }

        public IEnumerator<Property> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        /// <summary>
        /// Writes every property as a member of the object that is currently open, in insertion
        /// order.
        /// </summary>
        internal void WriteJson(JsonWriter writer)
        {
            foreach (Property property in this)
                property.WriteJson(writer);
        }
    }
    #endregion

    #region StaticItem

    /// <summary>
    /// A plain settable holder with no link to Item or its serialization.
    /// </summary>
    public class StaticItem
    {
        public StaticItem()
        {
        }

        public string Display { get; set; }

        public string Value { get; set; }

        public bool IsDefault { get; set; }
    }
    #endregion
}
