/*
 * Keeps an ordered list of the property names a method returns. Names can be added, found,
 * inserted and removed either as strings or through a Property's Name. A protected copy
 * constructor builds a deep clone bound to a new parent Method, and ToDataTable turns the names
 * into table columns. Add skips null names and names already present. For XML, the object reads
 * its own wrapper element but writes only the child property elements, so the wrapper comes from
 * the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    [Serializable]
    [XmlRoot("return")]
    public class ReturnProperties : MarshalByRefObject, IEnumerable<string>, IXmlSerializable
    {
        /// <summary>
        /// Owning method; it is set by the cloning constructor or through Parent, never by Add.
        /// </summary>
        private Method _parent;
        /// <summary>
        /// Backing list of names. Only Add and Merge recreate it when it is null; the other members
        /// use it directly.
        /// </summary>
        private List<string> _return;

        public ReturnProperties() : this(new List<string>())
        {
        }

        public ReturnProperties(List<string> returns)
        {
            // A null argument gives an empty list. A supplied list is kept by reference rather
            // than copied, so later changes by the caller show up here.
            _return = returns ?? new List<string>();
        }

        protected ReturnProperties(ReturnProperties progenitor, Method parent)
        {
            if (progenitor == null)
                throw new System.ArgumentNullException("progenitor");

            this._parent = parent;

            // The names are copied into a new list so the clone and the source can change
            // independently. Strings cannot change, so copying the list is enough. If the source
            // list is null, this one stays null.
            if (progenitor._return != null)
                _return = new List<string>(progenitor._return);
        }

        public Method Parent
        {
            get { return this._parent; }
            set { this._parent = value; }
        }

        public int Capacity
        {
            get { return this._return.Capacity; }
        }

        public int Count
        {
            get { return this._return.Count; }
        }

        public string this[int index]
        {
            get
            {
                return this._return[index];
            }
            set
            {
                this._return[index] = value;
            }
        }

        public void Add(string returns)
        {
            // Add and Merge hold this instance's lock while they check and change the list; the
            // other mutators do not take it.
            lock (_createLock)
            {
                if (_return == null)
                    _return = new List<string>();

                // Contains uses ordinary string equality, so "Name" and "name" are both kept here,
                // although IndexOf treats them as the same.
                if (returns != null && !Contains(returns))
                    this._return.Add(returns);
            }
        }

        public void Add(Property property)
        {
            if (property != null)
                Add(property.Name);
        }

        public void Merge(ReturnProperties source)
        {
            lock (_createLock)
            {
                if (_return == null)
                    _return = new List<string>();

                // Combining the two name lists is left to the Merge extension on List<string>.
                // Source must not be null, because its field is read directly.
                _return.Merge(source._return);
            }
        }

        public bool Contains(Property obj)
        {
            return Contains(obj.Name);
        }

        public bool Contains(string name)
        {
            return this._return.Contains(name);
        }

        public void Clear()
        {
            this._return.Clear();
        }

        /// <summary>
        /// Unlike Contains, the IndexOf overloads compare with the current culture and ignore case.
        /// They return -1 when nothing matches.
        /// </summary>
        public int IndexOf(string obj)
        {
            return this._return.FindIndex(x => x.Equals(obj, StringComparison.CurrentCultureIgnoreCase));
        }

        public int IndexOf(string obj, int startindex)
        {
            return this._return.FindIndex(startindex, x => x.Equals(obj, StringComparison.CurrentCultureIgnoreCase));
        }

        public int IndexOf(string obj, int startindex, int endindex)
        {
            // endindex is exclusive: start 2 and end 5 give a count of 3 and search indices 2, 3
            // and 4. FindIndex throws ArgumentOutOfRangeException when the range runs past the
            // list.
            int count = endindex- startindex;
            return this._return.FindIndex(startindex, count, (x => x.Equals(obj, StringComparison.CurrentCultureIgnoreCase)));
        }

        public int IndexOf(Property obj)
        {
            return this._return.FindIndex(x => x.Equals(obj.Name, StringComparison.CurrentCultureIgnoreCase));
        }

        public int IndexOf(Property obj, int startindex)
        {
            return this._return.FindIndex(startindex, x => x.Equals(obj.Name, StringComparison.CurrentCultureIgnoreCase));
        }

        public int IndexOf(Property obj, int startindex, int endindex)
        {
            int count = endindex - startindex;
            return this._return.FindIndex(startindex, count, (x => x.Equals(obj.Name, StringComparison.CurrentCultureIgnoreCase)));
        }

        public void Insert(int index, string obj)
        {
            this._return.Insert(index, obj);
        }

        public void Insert(int index, Property obj)
        {
            Insert(index, obj.Name);
        }

        public void Remove(Property obj)
        {
            Remove(obj.Name);
        }

        public void Remove(string obj)
        {
            this._return.Remove(obj);
        }

        /// <summary>
        /// Virtual so a derived collection can return its own type; the base version builds a copy
        /// bound to the given parent.
        /// </summary>
        internal virtual ReturnProperties DeepClone(Method parent)
        {
            return new ReturnProperties(this, parent);
        }

        public DataTable ToDataTable()
        {
            // Each name becomes one column of a table with no rows; AcceptChanges leaves the table
            // with no pending changes.
            DataTable tbl = new DataTable("ReturnTbl");
            foreach (string returns in this)
                tbl.Columns.Add(new DataColumn(returns));
            tbl.AcceptChanges();

            return tbl;
        }

        public IEnumerator<string> GetEnumerator()
        {
            return _return.GetEnumerator();
        }

        /// <summary>
        /// The non-generic enumerator walks an array snapshot, so it keeps working if the list
        /// changes during iteration; the generic one walks the live list.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)_return.ToArray()).GetEnumerator();
        }

        private readonly object _createLock = new object();

        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void ReadXml(XmlReader reader)
        {
            // Anything other than a non-empty return element is skipped as a whole.
            if (reader.IsStartElement(ServiceLookupResource.Return) && !reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                string propName = null;
                while (reader.IsStartElement(ServiceLookupResource.Property))
                {
                    if (reader.IsEmptyElement)
                    {
                        // The name comes from the Name attribute, falling back to ExtendType. When
                        // both are missing, Add receives null and ignores it.
                        propName = reader.GetAttribute(ServiceLookupResource.Name);
                        propName = propName == null ? reader.GetAttribute(ServiceLookupResource.ExtendType) : propName;

                        reader.Skip();
                    }
                    else
                    {
                        propName = reader.GetAttribute(ServiceLookupResource.Name);
                        propName = propName == null ? reader.GetAttribute(ServiceLookupResource.ExtendType) : propName;

                        // A non-empty property element is read as a start tag followed directly by
                        // an end tag, so it must hold no child elements.
                        reader.ReadStartElement();
                        reader.ReadEndElement();
                    }
                    Add(propName);
                }
                reader.ReadEndElement();
            }
            else
                reader.Skip();
        }

        /// <summary>
        /// Only the child property elements are written, each with its name in the Name attribute;
        /// the enclosing return element is written by the caller.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            foreach (string returns in this)
            {
                writer.WriteStartElement(ServiceLookupResource.Property);
                writer.WriteAttributeString(ServiceLookupResource.Name, returns);
                writer.WriteEndElement();
            }
        }
    }
}
