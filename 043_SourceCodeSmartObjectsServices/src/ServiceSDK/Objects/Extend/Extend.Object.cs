/*
 * Keeps an extend object's ordered methods as a list of ExtendMethod objects, with lookup by name,
 * cloning and XML mapping. Add and Insert set each method's Parent to this collection. The int
 * indexer also sets it on write and attaches it on first read, while the collection itself records
 * its owning ExtendObject. Name lookups build a throwaway ExtendMethod from the name and rely on
 * its equality. ReadXml picks a serializer per method element from its class attribute, and turns
 * a self-closing method element into a method from its name attribute alone.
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
    #region ExtendMethods Class

    [XmlRoot("methods")]
    public class ExtendMethods : IEnumerable<ExtendMethod>, IXmlSerializable
    {
        #region Variables

        /// <summary>
        /// Owning object. The cloning constructor or the Parent setter assigns it.
        /// </summary>
        ExtendObject _parent;
        List<ExtendMethod> _methods;

        #endregion

        #region Constructors

        public ExtendMethods() : this(new List<ExtendMethod>()) { }

        /// <summary>
        /// The list is stored by reference and shared with the caller; null gives an empty list.
        /// Parent is not set on entries already in the given list.
        /// </summary>
        public ExtendMethods(List<ExtendMethod> methods)
        {
            _methods = methods != null ? methods : new List<ExtendMethod>();
        }

        /// <summary>
        /// Copy constructor behind DeepClone. Each method is deep-cloned with this collection as
        /// its parent, into a list presized to the source count.
        /// </summary>
        protected ExtendMethods(ExtendMethods progenitor, ExtendObject parent)
        {
            if (progenitor == null) throw new ArgumentNullException("progenitor");

            _parent = parent;

            if (progenitor._methods != null)
            {
                _methods = new List<ExtendMethod>(progenitor._methods.Count);

                foreach (ExtendMethod method in progenitor._methods)
                    _methods.Add(method.DeepClone(this));
            }
        }

        #endregion

        #region Public Properties

        public ExtendObject Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        #endregion

        #region Public List Methods and Properties

        public int Capacity
        {
            get { return _methods.Capacity; }
        }

        public int Count
        {
            get { return _methods.Count; }
        }

        public ExtendMethod this[int index]
        {
            get
            {
                ExtendMethod meth = _methods[index];

                // Covers entries that came in through the constructor's list, whose Parent this
                // collection never set.
                if (meth != null && meth.Parent == null)
                    meth.Parent = this;

                return meth;
            }
            set
            {
                if (value != null)
                    value.Parent = this;

                _methods[index] = value;
            }
        }

        /// <summary>
        /// IndexOf returns -1 for an unknown name, so the int indexer then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ExtendMethod this[string name]
        {
            get { return this[IndexOf(name)]; }
            set { this[IndexOf(name)] = value; }
        }

        public void Add(string name)
        {
            Add(new ExtendMethod(name));
        }

        /// <summary>
        /// Parent is set before adding, so the method is linked even when it is later reached
        /// through the enumerator, which bypasses the indexer. A duplicate throws
        /// ArgumentException, and null is ignored.
        /// </summary>
        public void Add(ExtendMethod obj)
        {
            if (_methods == null) _methods = new List<ExtendMethod>();
            if (obj != null)
            {
                if (!_methods.Contains(obj))
                {
                    obj.Parent = this;
                    _methods.Add(obj);
                }
                else
                {
                    throw new ArgumentException(string.Format(ServiceResource.ErrorContainsKey, ServiceLookupResource.ExtendMethod, obj.Name));
                }
            }
        }

        /// <summary>
        /// Finds an entry only if ExtendMethod equality treats the name-only probe as equal to it.
        /// </summary>
        public bool Contains(string name)
        {
            return _methods.Contains(new ExtendMethod(name));
        }

        public void Clear()
        {
            _methods.Clear();
        }

        public int IndexOf(string name)
        {
            return IndexOf(new ExtendMethod(name));
        }

        public int IndexOf(string name, int startindex)
        {
            return IndexOf(new ExtendMethod(name), startindex);
        }

        public int IndexOf(string name, int startindex, int endindex)
        {
            return IndexOf(new ExtendMethod(name), startindex, endindex);
        }

        public int IndexOf(ExtendMethod obj)
        {
            return _methods.IndexOf(obj);
        }

        public int IndexOf(ExtendMethod obj, int startindex)
        {
            return _methods.IndexOf(obj, startindex);
        }

        public int IndexOf(ExtendMethod obj, int startindex, int endindex)
        {
            // The inclusive endindex becomes a count. For example, startindex 0 and endindex 0
            // give count 1, which checks only index 0.
            return _methods.IndexOf(obj, startindex, endindex - startindex + 1);
        }

        public void Insert(int index, string name)
        {
            Insert(index, new ExtendMethod(name));
        }

        public void Insert(int index, ExtendMethod obj)
        {
            // Parent is assigned before the insert with no null check, so obj must not be null.
            obj.Parent = this;
            _methods.Insert(index, obj);
        }

        public void Remove(string name)
        {
            Remove(new ExtendMethod(name));
        }

        public void Remove(ExtendMethod obj)
        {
            _methods.Remove(obj);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Returns an independent copy owned by the given object, which a subclass in the assembly
        /// can override.
        /// </summary>
        virtual internal ExtendMethods DeepClone(ExtendObject parent)
        {
            return new ExtendMethods(this, parent);
        }

        #endregion

        #region IEnumerable<ExtendMethod> Methods

        public IEnumerator<ExtendMethod> GetEnumerator()
        {
            return _methods.GetEnumerator();
        }

        #endregion

        #region IEnumerable Methods

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _methods.ToArray().GetEnumerator();
        }

        #endregion

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader.IsStartElement(ServiceLookupResource.ExtendMethods))
            {
                if (!reader.IsEmptyElement)
                {
                    // If the reader is not on the methods element, nothing is read and the reader
                    // stays where it was.
                    reader.ReadStartElement(ServiceLookupResource.ExtendMethods);

                    // The serializer and its type persist across loop passes, so runs of elements
                    // with the same class share one serializer.
                    XmlSerializer deserializer = SerializerCache.Instance.GetSerializer<ExtendMethod>();
                    Type type = typeof(ExtendMethod);

                    while (reader.IsStartElement(ServiceLookupResource.ExtendMethod))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            Type newType = null;
                            string val = reader.GetAttribute(ServiceLookupResource.Class);

                            // A missing class attribute means the base ExtendMethod type.
                            if (val == null)
                                val = typeof(ExtendMethod).AssemblyQualifiedName;

                            if (val != type.AssemblyQualifiedName)
                            {
                                // An unknown name yields null instead of throwing, and a type
                                // outside the ExtendMethod hierarchy is treated the same way.
                                newType = Type.GetType(val, false);
                                if (newType != null && !typeof(ExtendMethod).IsAssignableFrom(newType))
                                    newType = null;

                                // Example, where B is a loadable subclass and the class attributes
                                // run B, an unknown name, then B. The first element resolves B,
                                // the second falls back to the base serializer, and the third
                                // resolves B again because it differs from the current type.
                                if (type != newType)
                                {
                                    if (newType != null)
                                    {
                                        deserializer = SerializerCache.Instance.GetSerializer(newType.TypeHandle);
                                        type = newType;
                                    }
                                    else if (type != typeof(ExtendMethod))
                                    {
                                        deserializer = SerializerCache.Instance.GetSerializer<ExtendMethod>();
                                        type = typeof(ExtendMethod);
                                    }
                                }
                            }

                            // Deserialize consumes the whole method element. A duplicate throws
                            // from Add and ends the read, with the earlier methods kept.
                            Add((ExtendMethod)deserializer.Deserialize(reader));
                        }
                        else
                        {
                            // A self-closing method element becomes a plain ExtendMethod built
                            // from its name attribute. This goes through Add(string), so the same
                            // duplicate check applies.
                            Add(reader.GetAttribute(ServiceLookupResource.Name));
                            reader.Skip();
                        }
                    }

                    reader.ReadEndElement();
                }
                else
                    reader.Skip();
            }
        }

        /// <summary>
        /// Writes content only. When this collection is a subclass, its assembly-qualified name
        /// goes into a class attribute on the wrapper before any child is written; the plain class
        /// writes no attribute.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            Type type = GetType();

            if (type != typeof(ExtendMethods))
                writer.WriteAttributeString(ServiceLookupResource.Class, type.AssemblyQualifiedName);

            if (_methods != null)
            {
                // Null entries are skipped. Every method is written with the base ExtendMethod
                // serializer.
                XmlSerializer serializer = SerializerCache.Instance.GetSerializer<ExtendMethod>();
                IEnumerator<ExtendMethod> ienum = GetEnumerator();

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
