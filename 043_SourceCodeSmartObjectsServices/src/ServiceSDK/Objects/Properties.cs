/*
 * Holds the ordered Property list of a service object together with a case-insensitive map from
 * each name to the list positions that carry it, so lookups by name need not scan the list. Add,
 * Insert, Remove, Merge, Clear and the setters all update the map under a lock on the map's
 * SyncRoot. OnItemNameChanged is attached to a property's OnNameChanged event by Add, Insert,
 * Merge and the index setter, and it moves a position when that property is renamed. Beyond
 * storage, the class builds a System.Data table from the properties and copies values between
 * rows, source objects and properties. It also reads and writes itself as XML, choosing a Property
 * subtype for each element.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.Service.Attributes.Reflection;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    /// <summary>
    /// A collection that keeps list order and allows several properties to share a name; as a
    /// MarshalByRefObject it can be used by reference across application domain boundaries.
    /// </summary>
    [Serializable]
    [XmlRoot("properties")]
    public class Properties : MarshalByRefObject, IEnumerable<Property>, IXmlSerializable
    {
        /// <summary>
        /// Owning service object; ToTable and the result-table methods read its name, its methods
        /// and its parent chain.
        /// </summary>
        private ServiceObject _parent;
        private List<Property> _properties;
        /// <summary>
        /// Maps a name to positions in _properties, comparing names with the current culture and
        /// ignoring case, so "Name" and "NAME" share one entry. Each list holds every position
        /// whose property has that name, in the order the positions were recorded.
        /// </summary>
        private readonly Dictionary<string, List<int>> _names;

        public Properties()
            : this(new List<Property>())
        { }

        /// <summary>
        /// Keeps the given list itself rather than a copy, so changes made through this instance
        /// show in the caller's list; null gives an empty list. Positions are indexed in order, so
        /// a list named a, b, A maps "a" to [0, 2] and "b" to [1].
        /// </summary>
        public Properties(List<Property> properties)
        {
            _properties = properties != null ? properties : new List<Property>();
            _names = new Dictionary<string, List<int>>(StringComparer.CurrentCultureIgnoreCase);
            for (var i = 0; i < _properties.Count; i++)
            {
                var name = _properties[i].Name;
                List<int> idxList;
                if (_names.TryGetValue(name, out idxList) && idxList != null)
                {
                    if (!idxList.Contains(i))
                    {
                        idxList.Add(i);
                    }
                }
                else
                {
                    _names[name] = new List<int> { i };
                }
            }
        }

        public Properties(Type type)
            : this(type, false)
        {}

        /// <summary>
        /// Builds the collection from members of type that carry PropertyAttribute, searching
        /// public and non-public, static and instance members; inhert is passed both to that search
        /// and to each Property.
        /// </summary>
        public Properties(Type type, bool inhert)
        {
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Public |
                                                         System.Reflection.BindingFlags.NonPublic |
                                                         System.Reflection.BindingFlags.Static |
                                                         System.Reflection.BindingFlags.Instance;

            var enumerator = SourceCode.SmartObjects.Services.Service.Attributes.Reflection.Properties.GetProperties(type, typeof(ServiceSDK.Attributes.PropertyAttribute), flags, inhert);
            _properties = new List<Property>();
            _names = new Dictionary<string, List<int>>(StringComparer.CurrentCultureIgnoreCase);
            while (enumerator.MoveNext())
            {
                var temp = new Property(enumerator.Current, inhert);

                // A Property built from a member that yielded no name, no type and no metadata is
                // dropped rather than added.
                if (temp.Name == null && temp.Type == null && temp.MetaData == null)
                    continue;

                Add(temp);
            }
        }

        /// <summary>
        /// Copy used by DeepClone; each property is deep-cloned with this collection as its parent,
        /// so the clone shares no Property instances with the progenitor.
        /// </summary>
        protected Properties(Properties progenitor, ServiceObject parent)
        {
            if (progenitor == null)
                throw new ArgumentNullException(nameof(progenitor));
            _parent = parent;

            if (progenitor._properties != null)
            {
                _properties = new List<Property>(progenitor._properties.Count);
                foreach (var prop in progenitor._properties)
                    _properties.Add(prop.DeepClone(this));
            }
            // The dictionary and its index lists are copied, so changing an index list here
            // leaves the progenitor alone.
            if (progenitor._names != null)
                _names = progenitor._names.ToDictionary(kv => kv.Key, kv => kv.Value == null ? null : new List<int>(kv.Value), StringComparer.CurrentCultureIgnoreCase);
        }

        public ServiceObject Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                _parent = value;
            }
        }

        public int Capacity
        {
            get
            {
                return _properties.Capacity;
            }
        }

        public int Count
        {
            get
            {
                return _properties.Count;
            }
        }

        public Property this[int index]
        {
            // A stored property that has no parent is given this collection as parent on read, so
            // properties placed in the list without Add still get one.
            get
            {
                var value = _properties[index];
                if (value?.Parent == null)
                {
                    if (value != null)
                    {
                        value.Parent = this;
                    }
                }
                return value;
            }
            // Replacing at a position drops that position from the old property's name entry only
            // when the names differ by ordinal comparison, then records it under the new name and
            // subscribes to renames. Assigning null empties the slot and leaves the position out
            // of the map.
            set
            {
                if (value != null)
                {
                    value.Parent = this;
                }

                // Every mutating member locks this same object; Monitor locks are reentrant, so
                // the string indexer can call into this setter while already holding it.
                lock(((System.Collections.ICollection)_names).SyncRoot)
                {
                    var oldValue = _properties[index];
                    if (oldValue != null && (value == null || String.Compare(oldValue.Name, value.Name, StringComparison.Ordinal) != 0))
                    {
                        List<int> idxList;
                        if (_names.TryGetValue(oldValue.Name, out idxList) && idxList != null && idxList.Count > 0)
                        {
                            idxList.Remove(index);
                        }
                    }

                    _properties[index] = value;
                    if (value != null)
                    {
                        var name = value.Name;
                        List<int> idxList;
                        if (_names.TryGetValue(name, out idxList) && idxList != null)
                        {
                            // With the same name, the index is already there and is not added
                            // again.
                            if (!idxList.Contains(index))
                            {
                                idxList.Add(index);
                            }
                        }
                        else
                        {
                            _names[name] = new List<int> { index };
                        }

                        value.OnNameChanged += OnItemNameChanged;
                    }
                }               
            }
        }

        /// <summary>
        /// Both accessors look up the first recorded position for the name (see IndexOf) and
        /// delegate to the integer indexer; a missing name gives -1, which the list indexer rejects
        /// with ArgumentOutOfRangeException.
        /// </summary>
        public Property this[string name]
        {
            get
            {
                lock (((System.Collections.ICollection)_names).SyncRoot)
                {
                    var index = IndexOf(name);
                    return this[index];
                }              
            }

            set
            {
                lock (((System.Collections.ICollection)_names).SyncRoot)
                {
                    var index = IndexOf(name);
                    this[index] = value;
                }
            }
        }

        public void Add(string name)
        {
            Add(new Property(name));
        }

        /// <summary>
        /// Appends the property and records its new last position under its name. Only adding the
        /// very same instance twice is refused with ArgumentException; a different instance with an
        /// equal name gets a second position, e.g. two properties named "Id" at 0 and 3 map "Id" to
        /// [0, 3]. Null is ignored.
        /// </summary>
        public void Add(Property obj)
        {
            lock (((System.Collections.ICollection)_names).SyncRoot)
            {
                if (_properties == null)
                {
                    _properties = new List<Property>();
                }

                if (obj != null)
                {
                    List<int> idxList;
                    if (_names.TryGetValue(obj.Name, out idxList) && idxList != null && idxList.Count > 0)
                    {
                        foreach (var index in idxList)
                        {
                            if (!ReferenceEquals(_properties[index], obj)) continue;
                            throw new ArgumentException(String.Format(ServiceResource.ErrorContainsProperty,
                                                                      obj.Name));
                        }
                    }

                    obj.Parent = this;
                    _properties.Add(obj);
                    // idxList is null here when the name had no entry; an existing list found
                    // under the name is reused, so the new position is appended to it.
                    if (idxList == null)
                    {
                        idxList = new List<int>();
                    }
                    idxList.Add(_properties.Count - 1);
                    _names[obj.Name] = idxList;

                    obj.OnNameChanged += OnItemNameChanged;
                }
            }
        }

        /// <summary>
        /// The template itself is the factory result, so when no equal property exists the template
        /// instance is what gets added and returned.
        /// </summary>
        public Property Create(Property template)
        {
            return Create(template.Name, () => template);
        }

        /// <summary>
        /// Returns the stored property that equals the candidate by Property.Equals, or adds the
        /// candidate. With a factory, a match also has the candidate merged into it. Without one, a
        /// match is returned unchanged and the new Property(name) built for the comparison is
        /// discarded. A null or empty name throws ArgumentNullException before any work.
        /// </summary>
        public Property Create(string name, Func<Property> factory = null)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));
            lock (((System.Collections.ICollection)_names).SyncRoot)
            {

                if (_properties == null)
                {
                    _properties = new List<Property>();
                }

                var property = factory == null ? new Property(name) : factory();

                foreach (var prop in _properties)
                {
                    if (!prop.Equals(property))
                        continue;

                    if (factory != null)
                    {
                        prop.Merge(property);
                    }
                    return prop;
                }

                Add(property);
                return property;
            }
        }

        /// <summary>
        /// Combines source's properties into this list through Extensions.Merge, merging matched
        /// pairs with Property.Merge. It then rebuilds the whole name map from the resulting order,
        /// because positions may have shifted. A null source does nothing.
        /// </summary>
        public void Merge(Properties source)
        {
            if (source == null)
                return;
            lock (((System.Collections.ICollection)_names).SyncRoot)
            {
                Extensions.Merge(_properties, source._properties,
                    (x, y) => x.Merge(y));

                var i = 0;
                _names.Clear();
                foreach (var prop in _properties)
                {
                    List<int> idxs;
                    if (!_names.TryGetValue(prop.Name, out idxs))
                    {
                        _names.Add(prop.Name, idxs = new List<int>());
                    }
                    idxs.Add(i++);
                    // Removing before adding leaves a property that was subscribed once with a
                    // single subscription, while properties new to this list get their first one.
                    prop.OnNameChanged -= OnItemNameChanged;
                    prop.OnNameChanged += OnItemNameChanged;
                }
            }
        }

        /// <summary>
        /// Takes no lock; the lookup ignores case like every map lookup, and a null name throws
        /// ArgumentNullException from the dictionary.
        /// </summary>
        public bool Contains(string name)
        {
            List<int> idxs;
            return _names.TryGetValue(name, out idxs) && idxs != null && idxs.Count > 0;
        }

        /// <summary>
        /// Rename handlers are unhooked first, so properties renamed after the clear no longer
        /// touch this map; the properties keep their Parent.
        /// </summary>
        public void Clear()
        {
            lock (((System.Collections.ICollection)_names).SyncRoot)
            {
                foreach (var prop in _properties)
                {
                    if (prop != null)
                    {
                        prop.OnNameChanged -= OnItemNameChanged;
                    }
                }

                _names.Clear();
                _properties.Clear();
            }
        }

        public int IndexOf(string name)
        {
            return IndexOf(name, 0, 0);
        }

        public int IndexOf(string name, int startindex)
        {
            return IndexOf(name, startindex, 0);
        }

        /// <summary>
        /// Returns the first recorded position for the name that lies in [startindex, endindex], or
        /// -1. An endindex of 0 means no upper bound, so IndexOf(name, 2, 0) accepts any position
        /// from 2 on. Positions are tried in the order they were recorded, which is not always
        /// ascending: after Insert at 0 for a name already at 3, the entry reads [4, 0] and
        /// IndexOf(name) returns 4.
        /// </summary>
        public int IndexOf(string name, int startindex, int endindex)
        {
            lock (((System.Collections.ICollection)_names).SyncRoot)
            {
                List<int> idxs;
                if (_names.TryGetValue(name, out idxs) && idxs != null && idxs.Count > 0)
                {
                    foreach (var index in idxs)
                    {
                        if (index >= startindex)
                        {
                            if ((endindex == 0) || (index <= endindex))
                            {
                                return index;
                            }
                        }
                    }
                }
            }
            return -1;
        }

        public int IndexOf(Property obj)
        {
            return IndexOf(obj, 0, 0);
        }

        public int IndexOf(Property obj, int startindex)
        {
            return IndexOf(obj, startindex, 0);
        }

        /// <summary>
        /// Uses the same range rules as the name overload, but a position counts only if it holds
        /// this exact instance, so a different Property with an equal name is not found. obj must
        /// not be null, because its Name is read first.
        /// </summary>
        public int IndexOf(Property obj, int startindex, int endindex)
        {
            lock (((System.Collections.ICollection)_names).SyncRoot)
            {
                List<int> idxs;
                if (_names.TryGetValue(obj.Name, out idxs) && idxs != null && idxs.Count > 0)
                {
                    foreach (var index in idxs)
                    {
                        if (index >= startindex)
                        {
                            if ((endindex == 0) || (index <= endindex))
                            {
                                if (ReferenceEquals(_properties[index], obj))
                                {
                                    return index;
                                }
                            }
                        }
                    }
                }
            }
            return -1;
        }

        public void Insert(int index, string name)
        {
            Insert(index, new Property(name));
        }

        /// <summary>
        /// Every recorded position at or after index moves up by one before the new position is
        /// added, which keeps the map aligned with the shifted list. Example: with a at 0 and b at
        /// 1, Insert(1, c) gives a [0], b [2], c [1]. A null obj throws when its Parent is set.
        /// </summary>
        public void Insert(int index, Property obj)
        {
            lock (((System.Collections.ICollection)_names).SyncRoot)
            {
                obj.Parent = this;
                _properties.Insert(index, obj);
                foreach (var keyValuePair in _names)
                {
                    if (keyValuePair.Value != null)
                    {
                        for (var x = 0; x < keyValuePair.Value.Count; x++)
                        {
                            if (keyValuePair.Value[x] >= index)
                            {
                                keyValuePair.Value[x] = keyValuePair.Value[x] + 1;
                            }
                        }
                    }
                }

                List<int> keys;
                if (_names.TryGetValue(obj.Name, out keys) && keys != null)
                {
                    if (!keys.Contains(index))
                    {
                        keys.Add(index);
                    }
                }
                else
                {
                    _names[obj.Name] = new List<int>() { index };
                }
                obj.OnNameChanged += OnItemNameChanged;
            }
        }

        /// <summary>
        /// Removes only the property at the first position IndexOf returns for the name, so with
        /// duplicates one call removes one. After RemoveAt, that position leaves the name's entry
        /// and every higher position moves down by one. Example: removing position 1 from a [0], b
        /// [1], c [2] leaves a [0], b [], c [1], and Contains("b") is then false.
        /// </summary>
        public void Remove(string name)
        {
            lock (((System.Collections.ICollection)_names).SyncRoot)
            {
                int index = IndexOf(name);
                if (index > -1)
                {
                    var obj = _properties[index];
                    if (obj != null)
                    {
                        obj.OnNameChanged -= OnItemNameChanged;
                    }

                    _properties.RemoveAt(index);

                    List<int> keys;
                    if (_names.TryGetValue(name, out keys) && keys != null)
                    {
                        keys.Remove(index);
                    }
                    foreach (var keyValuePair in _names)
                    {
                        if (keyValuePair.Value != null)
                        {
                            for (var x = 0; x < keyValuePair.Value.Count; x++)
                            {
                                if (keyValuePair.Value[x] > index)
                                {
                                    keyValuePair.Value[x] = keyValuePair.Value[x] - 1;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same steps as Remove(string), but targets the position holding this
        /// instance, so other properties with its name stay.
        /// </summary>
        public void Remove(Property obj)
        {
            lock (((System.Collections.ICollection)_names).SyncRoot)
            {
                int index = IndexOf(obj);
                if (index > -1)
                {
                    var obj1 = _properties[index];
                    if (obj1 != null)
                    {
                        obj1.OnNameChanged -= OnItemNameChanged;
                    }

                    _properties.RemoveAt(index);

                    List<int> keys;
                    if (_names.TryGetValue(obj.Name, out keys) && keys != null)
                    {
                        keys.Remove(index);
                    }
                    foreach (var keyValuePair in _names)
                    {
                        if (keyValuePair.Value != null)
                        {
                            for (var x = 0; x < keyValuePair.Value.Count; x++)
                            {
                                if (keyValuePair.Value[x] > index)
                                {
                                    keyValuePair.Value[x] = keyValuePair.Value[x] - 1;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reaches the service package by following Parent four times from the owning service
        /// object and stores there a fresh, empty table from ToTable; BindPropertiesToResultTable
        /// reads that table back.
        /// </summary>
        public void InitResultTable()
        {
            Parent.Parent.Parent.Parent.ServicePackage.ResultTable = this.ToTable();
        }

        /// <summary>
        /// Adds one row to the package's result table, built from current property values. A
        /// property whose name has no column, or whose value is null or DBNull, leaves its cell
        /// unset. A property whose Type string names a type that loads (matched ignoring case) is
        /// converted with Convert.ChangeType; any other value is stored as it is.
        /// </summary>
        public void BindPropertiesToResultTable()
        {
            var table = Parent.Parent.Parent.Parent.ServicePackage.ResultTable;
            var row = table.NewRow();
            using (var enumerator = GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    if (!table.Columns.Contains(enumerator.Current.Name) || enumerator.Current == null || enumerator.Current.Value == null || enumerator.Current.Value is DBNull)
                        continue;

                    Type type = null;
                    if (!String.IsNullOrEmpty(enumerator.Current.Type))
                    {
                        type = Type.GetType(enumerator.Current.Type, false, true);
                    }

                    if (type != null)
                    {
                        row[enumerator.Current.Name] = Convert.ChangeType(enumerator.Current.Value, type);
                    }
                    else
                    {
                        row[enumerator.Current.Name] = enumerator.Current.Value;
                    }
                }
            }
            table.Rows.Add(row);
        }

        /// <summary>
        /// Builds an empty table named after the parent service object, with one column for each
        /// property that the parent's first method lists in its ReturnProperties. A later property
        /// repeating a column name is skipped. Column types pass through TestDataType, and
        /// AcceptChanges leaves the new table with no pending changes.
        /// </summary>
        public virtual System.Data.DataTable ToTable()
        {
            var table = new System.Data.DataTable(Parent.Name)
            {
                Locale = System.Globalization.CultureInfo.InvariantCulture
            };
            using (var enumerator = GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    if (table.Columns.Contains(enumerator.Current.Name) || !Parent.Methods[0].ReturnProperties.Contains(enumerator.Current))
                        continue;
                    table.Columns.Add(TestDataType(enumerator.Current.ToColumn));
                }
                table.AcceptChanges();
                return table;
            }
        }

        /// <summary>
        /// Changes the column's type in place: UInt16 becomes Int32, UInt32 and UInt64 become
        /// Int64, and SByte becomes Int16. Any other type is left as is, and the same column object
        /// is returned.
        /// </summary>
        private System.Data.DataColumn TestDataType(System.Data.DataColumn dataColumn)
        {
            switch (dataColumn.DataType.FullName)
            {
                case "System.UInt16":
                    dataColumn.DataType = System.Type.GetType("System.Int32");
                    break;
                case "System.UInt32":
                    dataColumn.DataType = System.Type.GetType("System.Int64");
                    break;
                case "System.UInt64":
                    dataColumn.DataType = System.Type.GetType("System.Int64");
                    break;
                case "System.SByte":
                    dataColumn.DataType = System.Type.GetType("System.Int16");
                    break;
                default:
                    break;
            }
            return dataColumn;
        }

        /// <summary>
        /// Sets each column whose name matches a property to that property's value, read from
        /// source through GetProperty, and writes DBNull where it yields null. Columns with no
        /// matching property keep their values, and the row passed in is returned.
        /// </summary>
        public virtual System.Data.DataRow BindDataRowToSource(object source, System.Data.DataRow row)
        {
            using (var enumerator = GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    if (row.Table.Columns.Contains(enumerator.Current.Name))
                    {
                        row[enumerator.Current.Name] = (enumerator.Current.GetProperty(source) == null ? DBNull.Value : enumerator.Current.GetProperty(source));
                    }
                }
                return row;
            }
        }

        /// <summary>
        /// Writes each property's value onto target through Property.SetProperty, in list order.
        /// </summary>
        public virtual void SetObjectProperties(object target)
        {
            foreach (var prop in this)
            {
                prop.SetProperty(target);
            }
        }

        internal virtual Properties DeepClone(ServiceObject parent)
        {
            return new Properties(this, parent);
        }

        /// <summary>
        /// Asks each property to reformat its own value; the list and the name map are not touched.
        /// </summary>
        public void FormatProperties()
        {
            foreach (var prop in this)
            {
                prop.FormatValue();
            }
        }

        /// <summary>
        /// Moves the sender's position from its old name entry to its new one, leaving positions
        /// held by other properties with the old name alone. A case-only rename such as "id" to
        /// "ID" passes the ordinal check, but both names hit the same case-insensitive entry, so
        /// the position is removed and then added back to that entry.
        /// </summary>
        private void OnItemNameChanged(object sender, Property.NameKeyChangedEventArgs e)
        {
            if (String.Compare(e.OldName, e.NewName, StringComparison.Ordinal) == 0)
                return;

            lock (((System.Collections.ICollection)_names).SyncRoot)
            {
                List<int> oldIdxs;
                if (_names.TryGetValue(e.OldName, out oldIdxs) && oldIdxs != null && oldIdxs.Count > 0)
                {
                    foreach (var index in oldIdxs)
                    {
                        if (!ReferenceEquals(_properties[index], sender))
                            continue;

                        oldIdxs.Remove(index);
                        List<int> newIdxs;
                        if (_names.TryGetValue(e.NewName, out newIdxs) && newIdxs != null)
                        {
                            if (!newIdxs.Contains(index))
                            {
                                newIdxs.Add(index);
                            }
                        }
                        else
                        {
                            _names[e.NewName] = new List<int> { index };
                        }

                        // The loop has to end here because oldIdxs was just modified, and
                        // continuing a foreach over a changed List throws
                        // InvalidOperationException.
                        break;
                    }
                }
            }
        }

        #region IEnumerable<Property> Members
        /// <summary>
        /// Returns the live list enumerator, so changing the collection during a foreach throws
        /// InvalidOperationException.
        /// </summary>
        public IEnumerator<Property> GetEnumerator()
        {
            return _properties.GetEnumerator();
        }

        /// <summary>
        /// The non-generic form enumerates a copy taken at this call, so changes made during that
        /// enumeration are neither seen nor thrown on.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _properties.ToArray().GetEnumerator();
        }
        #endregion

        #region IXmlSerializable Members
        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Reads the element named by ServiceLookupResource.Properties if the reader is on one, and
        /// otherwise reads nothing. Each non-empty property child is deserialized and passed to
        /// Add, which sets its parent and indexes it, while empty property elements are skipped.
        /// The loop stops at the first child that is not a property element, where ReadEndElement
        /// requires the closing tag.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.IsStartElement(ServiceLookupResource.Properties))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement(ServiceLookupResource.Properties);
                    while (reader.IsStartElement(ServiceLookupResource.Property))
                    {
                        if (reader.IsEmptyElement)
                        {
                            reader.Skip();
                            continue;
                        }

                        Type type = null;
                        // A type named by the Class attribute is used only if it loads and derives
                        // from Property; otherwise the base Property serializer is used.
                        var t = reader.GetAttribute(ServiceLookupResource.Class);
                        if (!String.IsNullOrEmpty(t))
                        {
                            type = Type.GetType(t, false);
                            if (type != null && !typeof(Property).IsAssignableFrom(type))
                                type = null;
                        }
                        else
                        {
                            // Check for SOType
                            var type2 = reader.GetAttribute(ServiceLookupResource.SOType);
                            if (!String.IsNullOrEmpty(type2))
                            {
                                // Enum.Parse ignores case here and throws ArgumentException for
                                // text that does not parse as SoType; values other than Image,
                                // File and HyperLink map to plain Property.
                                switch ((ServiceSDK.Types.SoType)Enum.Parse(typeof(ServiceSDK.Types.SoType), type2, true))
                                {
                                    case ServiceSDK.Types.SoType.Image:
                                        type = typeof(ServiceSDK.Objects.ImageProperty);
                                        break;
                                    case ServiceSDK.Types.SoType.File:
                                        type = typeof(ServiceSDK.Objects.FileProperty);
                                        break;
                                    case ServiceSDK.Types.SoType.HyperLink:
                                        type = typeof(ServiceSDK.Objects.HyperlinkProperty);
                                        break;
                                    default:
                                        type = typeof(ServiceSDK.Objects.Property);
                                        break;
                                }
                            }
                        }

                        XmlSerializer s;
                        if (type != null)
                        {
                            s = SerializerCache.Instance.GetSerializer(type.TypeHandle);
                        }
                        else
                        {
                            s = SerializerCache.Instance.GetSerializer<Property>();
                        }
                        // The serializer consumes the whole property element and leaves the reader
                        // on the next sibling.
                        Add((Property)s.Deserialize(reader));
                    }
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
        }

        /// <summary>
        /// Writes the contents of the enclosing element, first the optional Class attribute and
        /// then each non-null property through the serializer for Property. The attribute has to
        /// come first, because XmlWriter accepts attributes only right after a start tag.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            //Get type information from the custom properties class
            var myPropertyType = GetType();

            //Is the type our base Properties type?
            if (myPropertyType != typeof(Properties))
            {
                //Has inherited from the base properties type.
                writer.WriteAttributeString(ServiceLookupResource.Class, myPropertyType.AssemblyQualifiedName);
            }

            if (_properties != null)
            {
                XmlSerializer s  = SerializerCache.Instance.GetSerializer<Property>();
                foreach (var prop in this)
                {
                    if (prop != null)
                    {
                        s.Serialize(writer, prop);
                    }
                }
            }
        }
        #endregion
    }
}
