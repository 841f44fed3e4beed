/*
 * Keeps an ordered list of property names owned by a Validation, and reads and writes it as XML as
 * a sequence of property elements that carry only a name attribute. Add and Merge are serialized
 * by a private lock, while the other members work on the list without locking. Names compare
 * exactly, with case, unlike the case-insensitive lookups of Properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    /// <summary>
    /// Only Add keeps repeated names out of the list; Insert and the index setter store whatever
    /// they are given.
    /// </summary>
    [Serializable]
    [XmlRoot("requiredproperties")]
    public class RequiredProperties : IEnumerable<string>, IXmlSerializable
    {
        private Validation _parent;
        private List<string> _required;
        private readonly object _createLock = new object();

        public RequiredProperties()
            : this(new List<string>())
        {
        }

        /// <summary>
        /// Keeps the given list itself rather than a copy; null gives an empty list.
        /// </summary>
        public RequiredProperties(List<string> required)
        {
            _required = required ?? new List<string>();
        }

        /// <summary>
        /// Copy used by DeepClone; the names go into a new list, so the clone can change without
        /// touching the progenitor.
        /// </summary>
        protected RequiredProperties(RequiredProperties progenitor, Validation parent)
        {
            if (progenitor == null)
                throw new ArgumentNullException(nameof(progenitor));

            _parent = parent;

            if (progenitor._required != null)
                _required = new List<string>(progenitor._required);
        }

        public Validation Parent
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
                return _required.Capacity;
            }
        }

        public int Count
        {
            get
            {
                return _required.Count;
            }
        }

        public string this[int index]
        {
            get
            {
                return _required[index];
            }
            set
            {
                _required[index] = value;
            }
        }

        /// <summary>
        /// Ignores null and any name already present by exact, case-sensitive match, so adding "Id"
        /// twice keeps one entry while "ID" adds another.
        /// </summary>
        public void Add(string input)
        {
            lock (_createLock)
            {
                if (_required == null)
                {
                    _required = new List<string>();
                }

                if (input != null)
                {
                    if (!Contains(input))
                    {
                        _required.Add(input);
                    }
                }
            }
        }

        /// <summary>
        /// Adds only the property's name; the Property object itself is not kept, and a null
        /// property is ignored.
        /// </summary>
        public void Add(Property property)
        {
            if (property != null)
                Add(property.Name);
        }

        /// <summary>
        /// Combines source's names into this list through Extensions.Merge, under the same lock as
        /// Add; a null source does nothing.
        /// </summary>
        public void Merge(RequiredProperties source)
        {
            if (source == null)
                return;
            lock (_createLock)
            {
                if (_required == null)
                {
                    _required = new List<string>();
                }

                Extensions.Merge(_required, source._required);
            }
        }

        public bool Contains(Property obj)
        {
            return Contains(obj.Name);
        }

        /// <summary>
        /// List&lt;string&gt;.Contains compares with ordinal, case-sensitive string equality.
        /// </summary>
        public bool Contains(string name)
        {
            return _required.Contains(name);
        }

        public void Clear()
        {
            _required.Clear();
        }

        public int IndexOf(string obj)
        {
            return _required.IndexOf(obj);
        }

        public int IndexOf(string obj, int startindex)
        {
            return _required.IndexOf(obj, startindex);
        }

        public int IndexOf(string obj, int startindex, int endindex)
        {
            return _required.IndexOf(obj, startindex, endindex);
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
            _required.Insert(index, obj);
        }

        public void Remove(Property obj)
        {
            Remove(obj.Name);
        }

        public void Remove(string obj)
        {
            _required.Remove(obj);
        }

        internal virtual RequiredProperties DeepClone(Validation parent)
        {
            return new RequiredProperties(this, parent);
        }

        #region IEnumerable<string> Members
        public IEnumerator<string> GetEnumerator()
        {
            return _required.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _required.ToArray().GetEnumerator();
        }
        #endregion

        #region IXmlSerializable Members
        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Reads the element named by ServiceLookupResource.RequiredProperties if the reader is on
        /// one, adding the name attribute of each property child; Add drops names that are missing
        /// or already present. A non-empty property element may hold only whitespace, because
        /// ReadStartElement is followed directly by ReadEndElement.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.IsStartElement(ServiceLookupResource.RequiredProperties))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement(ServiceLookupResource.RequiredProperties);
                    while (reader.IsStartElement(ServiceLookupResource.Property))
                    {
                        string t = null;
                        if (reader.IsEmptyElement)
                        {
                            t = reader.GetAttribute(ServiceLookupResource.Name);
                            reader.Skip();
                        }
                        else
                        {
                            t = reader.GetAttribute(ServiceLookupResource.Name);
                            reader.ReadStartElement();
                            reader.ReadEndElement();
                        }

                        Add(t);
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
        /// Writes one empty property element per non-null name, with the name as its attribute and
        /// in list order, which is the shape ReadXml reads back; the enclosing element is left to
        /// the caller.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            foreach(var property in this)
            {
                if (property == null)
                    continue;
                
                writer.WriteStartElement(ServiceLookupResource.Property);
                writer.WriteAttributeString(ServiceLookupResource.Name, property);
                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
