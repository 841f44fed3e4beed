/*
 * Stores XPath entries built from a value and an xpath string, and supports lookup, insertion and
 * removal by either part. Those lookups use probe XPath objects with the other part null. Create
 * returns an equal existing entry after merging the candidate into it, or else adds the candidate.
 * Add rejects duplicates with ArgumentException, while Insert adds without checking. Cloning
 * copies every entry deeply. For XML, a derived collection writes its type name on the wrapper
 * element, and reading chooses a serializer for each entry from its Class attribute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    [XmlRoot("xpaths")]
    public class XPaths : MarshalByRefObject, IEnumerable<XPath>, IXmlSerializable
    {
        /// <summary>
        /// No constructor leaves this null, yet Add, Create and Merge still recreate it if it is.
        /// </summary>
        private List<XPath> _values;

        public XPaths() : this(new List<XPath>())
        {
        }

        public XPaths(List<XPath> values)
        {
            // A null argument gives an empty list; a supplied list is kept by reference.
            _values = values ?? new List<XPath>();
        }

        /// <summary>
        /// Chaining to the parameterless constructor makes _values an empty list before the clones
        /// are appended, even when the source list is null.
        /// </summary>
        protected XPaths(XPaths progenitor) : this()
        {
            if (progenitor == null)
                throw new System.ArgumentNullException("progenitor");

            if(progenitor._values != null)
                foreach (XPath xpath in progenitor._values)
                    _values.Add(xpath.DeepClone(this));
        }

        public int Capacity
        {
            get { return this._values.Capacity; }
        }

        public int Count
        {
            get { return this._values.Count; }
        }

        public XPath this[int index]
        {
            get
            {
                return this._values[index];
            }
            set
            {
                this._values[index] = value;
            }
        }

        [Obsolete("Add is obsolete, consider using the Create factory instead.")]
        public void Add(string value)
        {
            Add(value, null);
        }

        [Obsolete("Add is obsolete, consider using the Create factory instead.")]
        public void Add(string value, string xpath)
        {
            Add(new XPath(value, xpath));
        }

        [Obsolete("Add is obsolete, consider using the Create factory instead.")]
        public void Add(XPath obj)
        {
            lock (_createLock)
            {
                if (_values == null)
                    _values = new List<XPath>();

                if (obj != null)
                {
                    if (!_values.Contains(obj))
                        _values.Add(obj);
                    else
                        throw new ArgumentException(string.Format(ServiceResource.ErrorContainsKey, ServiceLookupResource.XPath, obj.Path));
                }
            }
        }

        public XPath Create(string value, Func<XPath> factory = null)
        {
            return Create(value, null, factory);
        }

        public XPath Create(string value, string xpath, Func<XPath> factory = null)
        {
            // Only null is rejected; an empty value is allowed. With a factory, the value serves
            // only this check.
            if (value == null)
                throw new System.ArgumentNullException("value");

            lock (_createLock)
            {
                if (_values == null)
                    _values = new List<XPath>();

                // The candidate is built first so that matching uses XPath.Equals on a whole
                // object.
                var xPathValue = (factory == null) ? new XPath(value, xpath) : factory();

                foreach (var test in _values)
                    if (test.Equals(xPathValue))
                    {
                        // Unlike ServiceObjects.Create, the candidate is merged into the existing
                        // entry even when no factory was given.
                        test.Merge(xPathValue);
                        return test;
                    }

                Add(xPathValue);
                return xPathValue;
            }
        }

        public void Merge(XPaths source)
        {
            if (source == null)
                return;

            lock (_createLock)
            {
                if (_values == null)
                    _values = new List<XPath>();

                // Entries from source are folded into their counterparts through XPath.Merge; how
                // pairs are formed is up to the Merge extension on List.
                _values.Merge(source._values, (x, y) => x.Merge(y));
            }
        }

        public bool ContainsXPath(string xpath)
        {
            // The probe has a null value, so whether something matches depends on how XPath.Equals
            // treats the missing part.
            return Contains(new XPath(null, xpath));
        }

        public bool ContainsValue(string value)
        {
            return Contains(new XPath(value, null));
        }

        public bool Contains(XPath value)
        {
            return this._values.Contains(value);
        }

        public void Clear()
        {
            this._values.Clear();
        }

        public int IndexOfXPath(string xpath)
        {
            return IndexOf(new XPath(null, xpath));
        }

        public int IndexOfValue(string value)
        {
            return IndexOf(new XPath(value, null));
        }

        public int IndexOf(XPath value)
        {
            return this._values.IndexOf(value);
        }

        public int IndexOfXPath(string xpath, int startindex)
        {
            return IndexOf(new XPath(null, xpath), startindex);
        }

        public int IndexOfValue(string value, int startindex)
        {
            return IndexOf(new XPath(value, null), startindex);
        }

        public int IndexOf(XPath value, int startindex)
        {
            return this._values.IndexOf(value, startindex);
        }

        public int IndexOfXPath(string xpath, int startindex, int endindex)
        {
            return IndexOf(new XPath(null, xpath), startindex, endindex);
        }

        public int IndexOfValue(string value, int startindex, int endindex)
        {
            return IndexOf(new XPath(value, null), startindex, endindex);
        }

        public int IndexOf(XPath obj, int startindex, int endindex)
        {
            // endindex is exclusive: 1 and 4 search indices 1 to 3. A negative or overlong span
            // throws ArgumentOutOfRangeException.
            return this._values.IndexOf(obj, startindex, endindex - startindex);
        }

        public void InsertXPath(int index, string xpath)
        {
            Insert(index, new XPath(null, xpath));
        }

        public void InsertValue(int index, string value)
        {
            Insert(index, new XPath(value, null));
        }

        public void Insert(int index, string value, string xpath)
        {
            Insert(index, new XPath(value, xpath));
        }

        public void Insert(int index, XPath obj)
        {
            // No duplicate check and no lock, unlike Add.
            this._values.Insert(index, obj);
        }

        public void RemoveXPath(string xpath)
        {
            Remove(new XPath(null, xpath));
        }

        public void RemoveValue(string value)
        {
            Remove(new XPath(value, null));
        }

        public void Remove(XPath obj)
        {
            this._values.Remove(obj);
        }

        /// <summary>
        /// Returns a deep copy; a derived collection can override it to produce its own type.
        /// </summary>
        internal virtual XPaths DeepClone()
        {
            return new XPaths(this);
        }

        public XmlSchema GetSchema()
        {
            throw new Exception("The XPath or operation is not implemented.");
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader.IsStartElement(ServiceLookupResource.XPaths))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement(ServiceLookupResource.XPaths);

                    // Starts with the base XPath serializer and switches for an element whose
                    // Class attribute names a loadable type deriving from XPath.
                    var serializer = SerializerCache.Instance.GetSerializer<XPath>();
                    var serializerType = typeof(XPath);
                    while (reader.IsStartElement(ServiceLookupResource.XPath))
                    {
                        // Empty xpath elements are skipped even when they carry attributes.
                        if (!reader.IsEmptyElement)
                        {
                            Type valueType = null;
                            var typeName = reader.GetAttribute(ServiceLookupResource.Class);
                            // An element without Class never equals a derived serializer's type
                            // name, so it reaches the branch that restores the base serializer.
                            // For example, a derived entry followed by a plain one is read first
                            // with the derived serializer and then with the base one.
                            if (typeName != serializerType.AssemblyQualifiedName)
                            {
                                valueType = typeName == null ? null : Type.GetType(typeName, false);
                                if (valueType != null && !typeof(XPath).IsAssignableFrom(valueType))
                                    valueType = null;
                                if (serializerType != valueType)
                                {
                                    if (valueType != null)
                                    {
                                        serializer = SerializerCache.Instance.GetSerializer(valueType.TypeHandle);
                                        serializerType = valueType;
                                    }
                                    else if (serializerType != typeof(XPath))
                                    {
                                        serializer = SerializerCache.Instance.GetSerializer<XPath>();
                                        serializerType = typeof(XPath);
                                    }
                                }
                            }

                            // Deserialize reads the element through its end tag; Add throws on a
                            // duplicate entry.
                            Add((XPath)serializer.Deserialize(reader));
                        } else
                            reader.Skip();
                    }
                    // Expects the closing xpaths tag once no xpath child remains.
                    reader.ReadEndElement();
                }
                else
                    reader.Skip();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // The Class attribute goes on the wrapper element before any child is written, because
            // attributes must come before content; the base type writes none.
            var type = GetType();
            if (type != typeof(XPaths))
                writer.WriteAttributeString(ServiceLookupResource.Class, type.AssemblyQualifiedName);

            if (_values != null)
            {
                // Entries are written with the base XPath serializer, and null entries are left
                // out.
                var serializer = SerializerCache.Instance.GetSerializer<XPath>();
                var xPaths = GetEnumerator();
                while (xPaths.MoveNext())
                    if (xPaths.Current != null)
                        serializer.Serialize(writer, xPaths.Current);
            }
        }

        public IEnumerator<XPath> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Enumerates an array snapshot, so changes to the collection do not disturb this
            // iteration.
            return ((IEnumerable)_values.ToArray()).GetEnumerator();
        }

        /// <summary>
        /// Shared by Add, Create and Merge. Create calls Add while already holding it, which works
        /// because a lock can be re-entered on the same thread.
        /// </summary>
        private readonly object _createLock = new object();
    }
}
