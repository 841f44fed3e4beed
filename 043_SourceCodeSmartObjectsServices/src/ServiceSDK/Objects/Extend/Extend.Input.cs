/*
 * Holds the ordered input property names of an extend method, together with an attached
 * ExtendTypes object, and maps both to and from XML. Names can be added directly or taken from a
 * Property's Name. Add rejects duplicates and ignores null. Parent links run both ways: this
 * object records its owning ExtendMethod, and it sets itself as Parent on its ExtendTypes when
 * that is assigned, or when it is first read without a parent. DeepClone copies the name list and
 * deep-clones the types under the new instance. ReadXml and WriteXml exchange the names as
 * property elements with a name attribute, followed by the serialized types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Interfaces;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects.Extend
{
    #region ExtendInputProperties Class

    [XmlRoot("input")]
    public class ExtendInputProperties : IEnumerable<string>, IXmlSerializable
    {
        #region Variables

        /// <summary>
        /// Owning method. Only the cloning constructor or the Parent setter assigns it, so the
        /// public constructors leave it null.
        /// </summary>
        ExtendMethod _parent;
        /// <summary>
        /// Input names in insertion order. Only entries that pass through Add are checked for
        /// duplicates, because Insert and the indexer setter store values unchecked.
        /// </summary>
        List<string> _input;
        /// <summary>
        /// Backing field for ExtendTypes. Read it through the property so the parent link gets
        /// attached.
        /// </summary>
        ExtendTypes _types;

        #endregion

        #region Constructors

        public ExtendInputProperties() : this(new List<string>()) { }

        public ExtendInputProperties(List<string> input) : this(input, new ExtendTypes())
        {
            _input = input ?? new List<string>();
        }

        /// <summary>
        /// A null argument gives an empty list or a new ExtendTypes. The caller's list is stored by
        /// reference, not copied, so later changes to it show through this object.
        /// </summary>
        public ExtendInputProperties(List<string> input, ExtendTypes types)
        {
            _input = input ?? new List<string>();
            ExtendTypes = types ?? new ExtendTypes();
        }

        /// <summary>
        /// Copy constructor used by DeepClone. The names are copied into a new list so the two
        /// instances stop sharing it, and the types are deep-cloned with this instance as their
        /// parent. A field whose source is null stays null.
        /// </summary>
        protected ExtendInputProperties(ExtendInputProperties progenitor, ExtendMethod parent)
        {
            if (progenitor == null) throw new ArgumentNullException("progenitor");

            _parent = parent;

            if (progenitor._input != null)
                _input = new List<string>(progenitor._input);

            if (progenitor._types != null)
                _types = progenitor._types.DeepClone(this);
        }

        #endregion

        #region Public Properties

        public ExtendMethod Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public ExtendTypes ExtendTypes
        {
            get
            {
                // Attaches this instance as parent on first read when the field was assigned
                // directly rather than through the setter, as the cloning constructor does.
                if (_types != null && _types.Parent == null)
                    _types.Parent = this;

                return _types;
            }
            set
            {
                if (value != null)
                    value.Parent = this;

                _types = value;
            }
        }

        #endregion

        #region Public List Methods and Properties

        public int Capacity
        {
            get { return _input.Capacity; }
        }

        public int Count
        {
            get { return _input.Count; }
        }

        public string this[int index]
        {
            get { return _input[index]; }
            set { _input[index] = value; }
        }

        /// <summary>
        /// A null name is ignored. A name already present throws ArgumentException, built from the
        /// ErrorContainsKey resource. The list is recreated if it is null, which can follow cloning
        /// a source whose list was null.
        /// </summary>
        public void Add(string input)
        {
            if (_input == null) _input = new List<string>();
            if (input != null)
            {
                if (!Contains(input))
                {
                    _input.Add(input);
                }
                else
                {
                    throw new ArgumentException(string.Format(ServiceResource.ErrorContainsKey, ServiceLookupResource.Input, input));
                }
            }
        }

        public void Add(Property property)
        {
            if (property != null)
                Add(property.Name);
        }

        /// <summary>
        /// obj must not be null, because its Name is read without a check.
        /// </summary>
        public bool Contains(Property obj)
        {
            return Contains(obj.Name);
        }

        public bool Contains(string name)
        {
            return _input.Contains(name);
        }

        public void Clear()
        {
            _input.Clear();
        }

        public int IndexOf(string obj)
        {
            return _input.IndexOf(obj);
        }

        public int IndexOf(string obj, int startindex)
        {
            return _input.IndexOf(obj, startindex);
        }

        /// <summary>
        /// endindex is inclusive and is turned into a count. For example, startindex 2 and endindex
        /// 4 give count 3, which searches indices 2, 3 and 4.
        /// </summary>
        public int IndexOf(string obj, int startindex, int endindex)
        {
            return _input.IndexOf(obj, startindex, endindex - startindex + 1);
        }

        public int IndexOf(Property obj)
        {
            return IndexOf(obj.Name);
        }

        public int IndexOf(Property obj, int startindex)
        {
            return IndexOf(obj.Name, startindex);
        }

        public int IndexOf(Property obj, int startindex, int endindex)
        {
            return IndexOf(obj.Name, startindex, endindex);
        }

        public void Insert(int index, Property obj)
        {
            Insert(index, obj.Name);
        }

        public void Insert(int index, string obj)
        {
            _input.Insert(index, obj);
        }

        public void Remove(Property obj)
        {
            Remove(obj.Name);
        }

        public void Remove(string obj)
        {
            _input.Remove(obj);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Returns an independent copy whose parent is the given method. Being virtual, a subclass
        /// in the assembly can return its own type.
        /// </summary>
        virtual internal ExtendInputProperties DeepClone(ExtendMethod parent)
        {
            return new ExtendInputProperties(this, parent);
        }

        #endregion

        #region IEnumerable<string> Methods

        /// <summary>
        /// Enumerates the live list, so changing the list during a foreach makes the next MoveNext
        /// throw InvalidOperationException.
        /// </summary>
        public IEnumerator<string> GetEnumerator()
        {
            return _input.GetEnumerator();
        }

        #endregion

        #region IEnumerable Methods

        /// <summary>
        /// Enumerates an array snapshot, so this non-generic path is unaffected by later changes to
        /// the list.
        /// </summary>
        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return _input.ToArray().GetEnumerator();
        }

        #endregion

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Consumes its own wrapper element, as IXmlSerializable requires of ReadXml. If the reader
        /// is not positioned on that element, nothing is read and the reader does not move.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.IsStartElement(ServiceLookupResource.ExtendInputProperties))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement(ServiceLookupResource.ExtendInputProperties);

                    if (reader.IsStartElement(ServiceLookupResource.Properties))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement(ServiceLookupResource.Properties);

                            string value = null;

                            while (reader.IsStartElement(ServiceLookupResource.Property))
                            {
                                if (reader.IsEmptyElement)
                                {
                                    // The name attribute wins and the extend-type attribute is the
                                    // fallback. If neither is present, value is null and the Add
                                    // below ignores it.
                                    value = reader.GetAttribute(ServiceLookupResource.Name);
                                    value = value ?? reader.GetAttribute(ServiceLookupResource.ExtendType);

                                    reader.Skip();
                                }
                                else
                                {
                                    value = reader.GetAttribute(ServiceLookupResource.Name);
                                    value = value ?? reader.GetAttribute(ServiceLookupResource.ExtendType);

                                    // ReadEndElement directly follows ReadStartElement, so a
                                    // non-empty property element must contain only whitespace;
                                    // child elements or text make the reader throw.
                                    reader.ReadStartElement();
                                    reader.ReadEndElement();
                                }

                                // A repeated name throws here and stops the read part way, with
                                // the earlier names already added.
                                Add(value);
                            }

                            reader.ReadEndElement();
                        }
                        else
                            reader.Skip();
                    }

                    // If the types element is absent, ExtendTypes is set to null, replacing
                    // whatever the constructor created.
                    if (reader.IsStartElement(ServiceLookupResource.ExtendTypes))
                    {
                        Type type = null;
                        // The class attribute may name a subclass of ExtendTypes. Type.GetType
                        // with throwOnError false returns null for an unknown name, and a type
                        // that is not an ExtendTypes is also discarded. Both cases fall back to
                        // the base serializer.
                        string val = reader.GetAttribute(ServiceLookupResource.Class);

                        if (val != null)
                            type = Type.GetType(val, false);

                        if (type != null && !typeof(ExtendTypes).IsAssignableFrom(type))
                            type = null;

                        XmlSerializer serializer = SerializerCache.Instance.GetSerializer(type == null ? typeof(ExtendTypes).TypeHandle : type.TypeHandle);
                        ExtendTypes = (ExtendTypes)serializer.Deserialize(reader);
                    }
                    else ExtendTypes = null;

                    // Consumes the wrapper's end tag. Any element left unread after the properties
                    // and types elements makes this throw.
                    reader.ReadEndElement();
                }
                else
                    reader.Skip();
            }
        }

        /// <summary>
        /// Writes content only, because the caller writes the wrapper element. Names always go
        /// under the name attribute, never under the extend-type attribute that ReadXml also
        /// accepts.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (_input != null)
            {
                writer.WriteStartElement(ServiceLookupResource.Properties);

                IEnumerator<string> ienum = GetEnumerator();

                while (ienum.MoveNext())
                {
                    writer.WriteStartElement(ServiceLookupResource.Property);
                    writer.WriteAttributeString(ServiceLookupResource.Name, ienum.Current);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            if (ExtendTypes != null)
            {
                // The serializer is fetched for the base ExtendTypes type. Reading through the
                // property attaches this instance as parent first.
                SerializerCache.Instance.GetSerializer<ExtendTypes>().Serialize(writer, ExtendTypes);
            }
        }

        #endregion
    }

    #endregion
}
