/*
 * Holds an ordered list of items that callers see as read-only, while the owning code fills it
 * through the internal Add overloads or the public AddRange. A collection may have a parent item,
 * which is assigned to items added as Item objects, and an optional ItemType that names it in
 * output. ToXml and WriteXml emit each member inside an Item element. ToJson and WriteJson emit an
 * array, named when the collection has a parent, and recurse into each item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Xml;
using SourceCode.Json;

namespace SourceCode.Forms.Utilities
{
    public class ItemCollection : ReadOnlyCollection<Item>
    {
        internal const string COLLECTIONNAME = "Items";
        internal const string ITEMNAME = "Item";
        readonly Item _parent;
        /// <summary>
        /// Set only by the typed constructor; without it CollectionName falls back to "Items".
        /// </summary>
        bool _hasItemType;

        #region Constructor

        internal ItemCollection() : this(null) { }
        internal ItemCollection(Item parent) : base(new List<Item>())
        {
            _parent = parent;
        }

        internal ItemCollection(Item parent, ItemType itemType) : base(new List<Item>())
        {
            _parent = parent;
            ItemType = itemType;
            _hasItemType = true;
        }

        #endregion // Constructor

        #region Methods

        /// <summary>
        /// Add an item to collection
        /// </summary>
        internal void Add(Guid guid, int version, string name, string displayName, string description, Enum subType, ItemType itemType)
        {
            Add(guid, version, name, displayName, description, subType, itemType, null);
        }

        /// <summary>
        /// Add an item to collection
        /// </summary>
        internal void Add(Guid guid, int version, string name, string displayName, string description, Enum subType, ItemType itemType, string data)
        {
            // These field-based overloads build the Item directly and do not assign its Parent.
            Item item = new Item(guid, version, name, displayName, description, subType, itemType, data);
            // Items is the wrapped List, writable from inside the class even though the public
            // surface is read-only.
            Items.Add(item);
        }

        /// <summary>
        /// Add an item to collection
        /// </summary>
        internal void Add(Guid guid, int version, string name, string displayName, string description, Enum subType, ItemType itemType, string data, string value)
        {
            Item item = new Item(guid, version, name, displayName, description, subType, itemType, data, value);
            Items.Add(item);
        }

        /// <summary>
        /// Add an Item to Collection. Used to set Parent
        /// </summary>
        /// <param name="item"></param>
        internal void Add(Item item)
        {
            Items.Add(item);

            // For top level collections, Parent is null
            if (_parent != null)
                item.Parent = _parent;
        }

        /// <summary>
        /// Add a range of items to collection.  Sets parent for each item if present
        /// </summary>
        /// <param name="items"></param>
        public void AddRange(IEnumerable<Item> items)
        {
            // A null sequence is ignored; each item goes through Add(Item), which already assigns
            // the parent.
            if (items != null)
            {
                foreach (Item item in items)
                {
                    Add(item);

                    if (_parent != null)
                        item.Parent = _parent;
                }
            }
        }

        internal void Clear()
        {
            Items.Clear();
        }

        ItemType ItemType { get; set; }

        /// <summary>
        /// Name of items collection = default collection name or plural item type
        /// </summary>
        string CollectionName
        {
            get
            {
                string name = COLLECTIONNAME;
                if (_hasItemType)
                {
                    string itemType = ItemType.ToString();

                    // Forms the plural from the last letter of the enum name, ignoring case. For
                    // example, "Category" becomes "Categories", "Process" becomes "Processes" and
                    // "Form" becomes "Forms".
                    switch (itemType.Substring(itemType.Length - 1, 1).ToUpperInvariant())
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

        public string ToXml()
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
            {
                writer.WriteStartElement(CollectionName);
                WriteXml(writer);
                writer.WriteEndElement();
            }

            return sb.ToString();
        }

        public string ToJson()
        {
            StringBuilder stringBuilder = new StringBuilder();

            using (JsonWriter writer = new JsonWriter(stringBuilder))
            {
                WriteJson(writer);
            }

            return stringBuilder.ToString();
        }

        public void WriteJson(JsonWriter writer)
        {
            // A top-level collection writes a bare array; a nested one is written as a named
            // member of the parent's object, so the caller must already have that object open.
            if (_parent != null)
                writer.WriteName(JsonWriter.ToCamelCase(CollectionName));

            writer.WriteStartArray();
            foreach (Item item in this)
            {
                item.WriteJson(writer);
            }
            writer.WriteEndArray();
        }

        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            // Item.WriteXml writes attributes first, so the Item element has to be opened before
            // calling it.
            foreach (Item item in this)
            {
                writer.WriteStartElement(ITEMNAME);
                item.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion // Methods
    }
}
