/*
 * Holds the top-level list of ExtendObject entries for a ServiceExtend and maps it to and from
 * XML. The class is sealed, so unlike the other extend collections here its DeepClone is not
 * virtual and it writes no class attribute for itself. Add and Insert set each object's Parent to
 * this collection, and the int indexer sets it on write or attaches it on first read. Name lookups
 * build a throwaway ExtendObject and rely on its equality. ReadXml picks a serializer per object
 * element from its class attribute, and skips self-closing object elements without adding
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Interfaces;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects.Extend
{
    #region ExtendObjects Class

    [XmlRoot("objects")]
    public sealed class ExtendObjects : IEnumerable<ExtendObject>, IXmlSerializable
    {
        #region Variables

        /// <summary>
        /// Owning service extend. The cloning constructor or the Parent setter assigns it.
        /// </summary>
        ServiceExtend _parent;
        List<ExtendObject> _objects;

        #endregion

        #region Constructors

        public ExtendObjects() : this(new List<ExtendObject>()) { }

        /// <summary>
        /// The list is stored by reference and shared with the caller; null gives an empty list.
        /// </summary>
        public ExtendObjects(List<ExtendObject> objects)
        {
            _objects = objects != null ? objects : new List<ExtendObject>();
        }

        /// <summary>
        /// Internal copy constructor behind DeepClone. Each object is deep-cloned with this
        /// collection as its parent, into a list presized to the source count; a null source list
        /// leaves this one null.
        /// </summary>
        internal ExtendObjects(ExtendObjects progenitor, ServiceExtend parent)
        {
            if (progenitor == null) throw new ArgumentNullException("progenitor");

            _parent = parent;

            if (progenitor._objects != null)
            {
                _objects = new List<ExtendObject>(progenitor._objects.Count);

                foreach (ExtendObject obj in progenitor._objects)
                    _objects.Add(obj.DeepClone(this));
            }
        }

        #endregion

        #region Public Properties

        public ServiceExtend Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        #endregion

        #region Public List Methods and Properties

        public int Capacity
        {
            get { return _objects.Capacity; }
        }

        public int Count
        {
            get { return _objects.Count; }
        }

        public ExtendObject this[int index]
        {
            get
            {
                ExtendObject obj = _objects[index];

                // Attaches the parent lazily for entries that came in without one. The same
                // element is read again and returned.
                if (obj != null && obj.Parent == null)
                    obj.Parent = this;

                return _objects[index];
            }
            set
            {
                if (value != null)
                    value.Parent = this;

                _objects[index] = value;
            }
        }

        /// <summary>
        /// IndexOf returns -1 for an unknown name, so the int indexer then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ExtendObject this[string name]
        {
            get { return this[IndexOf(name)]; }
            set { this[IndexOf(name)] = value; }
        }

        public void Add(string name)
        {
            Add(new ExtendObject(name));
        }

        /// <summary>
        /// Parent is set before the object joins the list. An equal object already present throws
        /// ArgumentException, null is ignored, and a null list is recreated.
        /// </summary>
        public void Add(ExtendObject obj)
        {
            if (_objects == null) _objects = new List<ExtendObject>();
            if (obj != null)
            {
                if (!_objects.Contains(obj))
                {
                    obj.Parent = this;
                    _objects.Add(obj);
                }
                else
                {
                    throw new ArgumentException(string.Format(ServiceResource.ErrorContainsKey, ServiceLookupResource.ExtendObject, obj.Name));
                }
            }
        }

        /// <summary>
        /// Finds an entry only if ExtendObject equality treats the name-only probe as equal to it.
        /// </summary>
        public bool Contains(string name)
        {
            return _objects.Contains(new ExtendObject(name));
        }

        public void Clear()
        {
            _objects.Clear();
        }

        public int IndexOf(string name)
        {
            return IndexOf(new ExtendObject(name));
        }

        public int IndexOf(string name, int startindex)
        {
            return IndexOf(new ExtendObject(name), startindex);
        }

        public int IndexOf(string name, int startindex, int endindex)
        {
            return IndexOf(new ExtendObject(name), startindex, endindex);
        }

        public int IndexOf(ExtendObject obj)
        {
            return _objects.IndexOf(obj);
        }

        public int IndexOf(ExtendObject obj, int startindex)
        {
            return _objects.IndexOf(obj, startindex);
        }

        public int IndexOf(ExtendObject obj, int startindex, int endindex)
        {
            // The inclusive endindex becomes a count. For example, startindex 5 and endindex 9
            // give count 5, which searches indices 5 to 9.
            return _objects.IndexOf(obj, startindex, endindex - startindex + 1);
        }

        public void Insert(int index, string name)
        {
            Insert(index, new ExtendObject(name));
        }

        public void Insert(int index, ExtendObject obj)
        {
            // Parent is assigned with no null check, so obj must not be null.
            obj.Parent = this;
            _objects.Insert(index, obj);
        }

        public void Remove(string name)
        {
            Remove(new ExtendObject(name));
        }

        /// <summary>
        /// Removes only the first matching entry, and does nothing when none matches.
        /// </summary>
        public void Remove(ExtendObject obj)
        {
            _objects.Remove(obj);
        }

        #endregion

        #region Implementation

        internal ExtendObjects DeepClone(ServiceExtend parent)
        {
            return new ExtendObjects(this, parent);
        }

        #endregion

        #region IEnumerable<ExtendObject> Methods

        public IEnumerator<ExtendObject> GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        #endregion

        #region IEnumerable Methods

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return _objects.ToArray().GetEnumerator();
        }

        #endregion

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// If the reader is not on the objects element, nothing is read and the reader does not
        /// move.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.IsStartElement(ServiceLookupResource.Objects))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement(ServiceLookupResource.Objects);

                    // The serializer and its type carry over between elements, so a run of objects
                    // with the same class reuses one serializer.
                    XmlSerializer deserializer = SerializerCache.Instance.GetSerializer<ExtendObject>();
                    Type type = typeof(ExtendObject);

                    while (reader.IsStartElement(ServiceLookupResource.ExtendObject))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            Type newType = null;
                            string val = reader.GetAttribute(ServiceLookupResource.Class);

                            if (val == null)
                                val = typeof(ExtendObject).AssemblyQualifiedName;

                            // An unchanged class name skips type resolution. A missing attribute
                            // is treated as the base ExtendObject name.
                            if (val != type.AssemblyQualifiedName)
                            {
                                // An unknown name gives null rather than an exception, and a type
                                // that is not an ExtendObject is discarded the same way.
                                newType = Type.GetType(val, false);
                                if (newType != null && !typeof(ExtendObject).IsAssignableFrom(newType))
                                    newType = null;

                                // An unresolvable class reverts to the base serializer unless the
                                // base is already current; a resolvable one becomes the current
                                // type.
                                if (type != newType)
                                {
                                    if (newType != null)
                                    {
                                        deserializer = SerializerCache.Instance.GetSerializer(newType.TypeHandle);
                                        type = newType;
                                    }
                                    else if (type != typeof(ExtendObject))
                                    {
                                        deserializer = SerializerCache.Instance.GetSerializer<ExtendObject>();
                                        type = typeof(ExtendObject);
                                    }
                                }
                            }

                            // Deserialize consumes the object element. A duplicate throws from
                            // Add, leaving the objects read so far in place.
                            Add((ExtendObject)deserializer.Deserialize(reader));
                        }
                        else
                            reader.Skip();
                    }

                    reader.ReadEndElement();
                }
                else
                    reader.Skip();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Writes content only, with no class attribute. Null entries are skipped, and each
            // object is written with the base ExtendObject serializer.
            if (_objects != null)
            {
                IEnumerator<ExtendObject> ienum = GetEnumerator();
                XmlSerializer serializer = SerializerCache.Instance.GetSerializer<ExtendObject>();

                while (ienum.MoveNext())
                {
                    if (ienum.Current != null)
                        serializer.Serialize(writer, ienum.Current);
                }
            }
        }

        #endregion
    }

    #endregion
}
