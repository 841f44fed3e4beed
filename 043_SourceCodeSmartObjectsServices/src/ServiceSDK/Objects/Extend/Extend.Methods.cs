/*
 * Keeps the ordered parameters of an extend method as a list of ExtendMethodParameter objects and
 * maps them to and from XML. Lookups by name build a throwaway parameter from the name and pass it
 * to List methods, so matching rests on the parameter type's equality. The indexer ties entries
 * back to this collection through their Parent, setting it on write and attaching it on first
 * read. DeepClone clones each parameter with the new collection as parent. ReadXml picks a
 * serializer per parameter element and reuses it across consecutive elements, and WriteXml
 * serializes each non-null parameter with the base serializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects.Extend
{
    #region ExtendMethodParameters Class

    [XmlRoot("parameters")]
    public class ExtendMethodParameters : IEnumerable<ExtendMethodParameter>, IXmlSerializable
    {
        #region Variables

        /// <summary>
        /// Owning method. Only the cloning constructor or the Parent setter assigns it.
        /// </summary>
        ExtendMethod _parent;
        List<ExtendMethodParameter> _parameters;

        #endregion

        #region Constructors

        public ExtendMethodParameters() : this(new List<ExtendMethodParameter>()) { }

        /// <summary>
        /// The given list is stored by reference, so the caller and this collection share it. Null
        /// gives an empty list.
        /// </summary>
        public ExtendMethodParameters(List<ExtendMethodParameter> parameters)
        {
            _parameters = parameters ?? new List<ExtendMethodParameter>();
        }

        /// <summary>
        /// Builds a fresh list presized to the source count, and deep-clones each entry with this
        /// collection as its parent. A null source list leaves this one null.
        /// </summary>
        protected ExtendMethodParameters(ExtendMethodParameters progenitor, ExtendMethod parent)
        {
            if (progenitor == null) throw new ArgumentNullException("progenitor");

            _parent = parent;

            if (progenitor._parameters != null)
            {
                _parameters = new List<ExtendMethodParameter>(progenitor._parameters.Count);

                foreach (ExtendMethodParameter parameter in progenitor._parameters)
                    _parameters.Add(parameter.DeepClone(this));
            }
        }

        #endregion

        #region Public Properties

        public ExtendMethod Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        #endregion

        #region Public List Methods and Properties

        public int Capacity
        {
            get { return _parameters.Capacity; }
        }

        public int Count
        {
            get { return _parameters.Count; }
        }

        public ExtendMethodParameter this[int index]
        {
            get
            {
                ExtendMethodParameter parameter = _parameters[index];

                // Add and Insert do not set Parent on the parameter, so the link is attached
                // lazily on first read through the indexer.
                if (parameter != null && parameter.Parent == null)
                    parameter.Parent = this;

                return parameter;
            }
            set
            {
                if (value != null)
                    value.Parent = this;

                _parameters[index] = value;
            }
        }

        /// <summary>
        /// IndexOf returns -1 for an unknown name, so both accessors then throw
        /// ArgumentOutOfRangeException from the list.
        /// </summary>
        public ExtendMethodParameter this[string name]
        {
            get { return this[IndexOf(name)]; }
            set { this[IndexOf(name)] = value; }
        }

        public void Add(string name)
        {
            Add(new ExtendMethodParameter(name));
        }

        /// <summary>
        /// A parameter equal to one already present throws ArgumentException, with the message
        /// built from the method lookup resource and the parameter's Name. Null is ignored, and a
        /// null list is recreated first.
        /// </summary>
        public void Add(ExtendMethodParameter obj)
        {
            if (_parameters == null) _parameters = new List<ExtendMethodParameter>();
            if (obj != null)
            {
                if (!_parameters.Contains(obj))
                {
                    _parameters.Add(obj);
                }
                else
                {
                    throw new ArgumentException(string.Format(ServiceResource.ErrorContainsKey, ServiceLookupResource.Method, obj.Name));
                }
            }
        }

        /// <summary>
        /// List.Contains compares with Equals, so this finds an entry only if ExtendMethodParameter
        /// equality treats the name-only probe as equal to it.
        /// </summary>
        public bool Contains(string name)
        {
            return _parameters.Contains(new ExtendMethodParameter(name));
        }

        public void Clear()
        {
            _parameters.Clear();
        }

        public int IndexOf(string name)
        {
            return IndexOf(new ExtendMethodParameter(name));
        }

        public int IndexOf(string name, int startindex)
        {
            return IndexOf(new ExtendMethodParameter(name), startindex);
        }

        public int IndexOf(string name, int startindex, int endindex)
        {
            return IndexOf(new ExtendMethodParameter(name), startindex, endindex);
        }

        public int IndexOf(ExtendMethodParameter obj)
        {
            return _parameters.IndexOf(obj);
        }

        public int IndexOf(ExtendMethodParameter obj, int startindex)
        {
            return _parameters.IndexOf(obj, startindex);
        }

        public int IndexOf(ExtendMethodParameter obj, int startindex, int endindex)
        {
            // The inclusive endindex becomes a count. For example, startindex 1 and endindex 3
            // give count 3, which searches indices 1 to 3.
            return _parameters.IndexOf(obj, startindex, endindex - startindex + 1);
        }

        public void Insert(int index, string name)
        {
            Insert(index, new ExtendMethodParameter(name));
        }

        public void Insert(int index, ExtendMethodParameter obj)
        {
            _parameters.Insert(index, obj);
        }

        public void Remove(string name)
        {
            Remove(new ExtendMethodParameter(name));
        }

        /// <summary>
        /// Removes at most the first matching entry. When nothing matches, List.Remove returns
        /// false, and that result is discarded.
        /// </summary>
        public void Remove(ExtendMethodParameter obj)
        {
            _parameters.Remove(obj);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Returns an independent copy owned by the given method, which a subclass in the assembly
        /// can override.
        /// </summary>
        virtual internal ExtendMethodParameters DeepClone(ExtendMethod parent)
        {
            return new ExtendMethodParameters(this, parent);
        }

        #endregion

        #region IEnumerable<ExtendMethodParameter> Methods

        /// <summary>
        /// Enumerates the live list. The non-generic version below enumerates an array snapshot
        /// instead.
        /// </summary>
        public IEnumerator<ExtendMethodParameter> GetEnumerator()
        {
            return _parameters.GetEnumerator();
        }

        #endregion

        #region IEnumerable Methods

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _parameters.ToArray().GetEnumerator();
        }

        #endregion

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Deserializer switching: the current serializer is kept until a class attribute names a
        /// different type; a missing one names the base type. A resolvable type becomes current.
        /// An unresolvable one reverts to the base type, except while the current type is
        /// Property. Empty parameter elements are skipped and produce nothing.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.IsStartElement(ServiceLookupResource.ExtendParameters))
            {
                if (!reader.IsEmptyElement)
                {
                    // The wrapper is read without a name check because IsStartElement above has
                    // already matched it.
                    reader.ReadStartElement();

                    // The serializer and its type carry over between loop passes, so consecutive
                    // elements with the same class reuse one serializer without resolving the type
                    // again.
                    XmlSerializer deserializer = SerializerCache.Instance.GetSerializer<ExtendMethodParameter>();
                    Type type = typeof(ExtendMethodParameter);

                    while (reader.IsStartElement(ServiceLookupResource.ExtendParameter))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            Type newType = null;
                            string val = reader.GetAttribute(ServiceLookupResource.Class);

                            if (val == null)
                                val = typeof(ExtendMethodParameter).AssemblyQualifiedName;

                            // Comparing against the current type's assembly-qualified name skips
                            // Type.GetType when the class is unchanged. With no class attribute
                            // while the base type is current, nothing is resolved.
                            if (val != type.AssemblyQualifiedName)
                            {
                                // throwOnError false makes an unknown name yield null. A type
                                // outside the ExtendMethodParameter hierarchy is also set to null,
                                // so it never reaches the cast below.
                                newType = Type.GetType(val, false);
                                if (newType != null && !typeof(ExtendMethodParameter).IsAssignableFrom(newType))
                                    newType = null;

                                // Example, where A is a loadable subclass and the class attributes
                                // run A, A, then missing. The first element resolves A, the second
                                // reuses it, and the third switches back to the base serializer.
                                if (type != newType)
                                {
                                    if (newType != null)
                                    {
                                        deserializer = SerializerCache.Instance.GetSerializer(newType.TypeHandle);
                                        type = newType;
                                    }
                                    else if (type != typeof(Property))
                                    {
                                        deserializer = SerializerCache.Instance.GetSerializer<ExtendMethodParameter>();
                                        type = typeof(ExtendMethodParameter);
                                    }
                                }
                            }

                            // Deserialize consumes the whole parameter element. A duplicate throws
                            // from Add and ends the read, with the earlier parameters already
                            // added.
                            Add((ExtendMethodParameter)deserializer.Deserialize(reader));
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

        /// <summary>
        /// Writes content only; the caller writes the wrapper element.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            Type type = GetType();

            if (type != typeof(Methods))
                writer.WriteAttributeString(ServiceLookupResource.Class, type.AssemblyQualifiedName);

            if (_parameters != null)
            {
                // Null entries are skipped. Every parameter is written with the base-type
                // serializer whatever its runtime type.
                XmlSerializer serializer = SerializerCache.Instance.GetSerializer<ExtendMethodParameter>();
                IEnumerator<ExtendMethodParameter> ienum = GetEnumerator();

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
