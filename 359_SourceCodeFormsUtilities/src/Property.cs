/*
 * Stores string name/value pairs for an item, keyed by name, and writes them as JSON members. A
 * Property cannot be changed once built. PropertyCollection wraps a KeyedCollection, so lookups by
 * name use its dictionary while enumeration keeps insertion order.
 */
using SourceCode.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SourceCode.Forms.Utilities
{
    public class Property
    {
        string _name;
        string _value;


        #region Constructor

        Property() { }

        internal Property(string name, string value)
        {
            _name = name;
            _value = value;
        }
        #endregion // Constructor

        #region Properties

        public string Name
        {
            get { return _name; }
        }

        public string Value
        {
            get { return _value; }
        }

        internal void WriteJson(JsonWriter writer)
        {
            writer.WriteNameValue(this.Name, this.Value);
        }

        #endregion // Properties
    }

    public class PropertyCollection : IEnumerable<Property>
    {
        PropertyCollectionInternal _items;

        class PropertyCollectionInternal : KeyedCollection<string, Property>
        {
            /// <summary>
            /// The name is the key, so names must be unique within one collection.
            /// </summary>
            protected override string GetKeyForItem(Property item)
            {
                return item.Name;
            }
        }

        internal PropertyCollection()
        {
            _items = new PropertyCollectionInternal();
        }

        /// <summary>
        /// Add a new properly to the collection
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void Add(string name, string value)
        {
            // KeyedCollection rejects a second property with an existing name by throwing
            // ArgumentException.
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
                // A missing name reads as null, the same as a property stored with a null value.
                if (_items.Contains(name))
                    return _items[name].Value;
                else
                    return null;
            }
            set
            {
                // Only existing names change: assigning to a missing name does nothing, and
                // assigning null removes the property. A replaced property moves to the end, so
                // with a then b, setting a gives the order b, a.
                if (_items.Contains(name))
                {
                    _items.Remove(name);
                    if (value != null)
                        _items.Add(new Property(name, value));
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

        internal void WriteJson(JsonWriter writer)
        {
            // Writes members into the JSON object the caller has open; no braces are written here.
            foreach (Property property in this)
            {
                property.WriteJson(writer);
            }
        }
    }
}
