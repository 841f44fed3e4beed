/*
 * Abstract list of filter expressions shared by collection nodes such as OrFilterCollection. It
 * wraps a List<FilterExp> with indexing, search, insert, remove, reverse and sort methods that
 * forward to the list. ReadXml rebuilds the items from a root element named after the runtime
 * class, then a <filters> wrapper, then a run of <filteritem> elements. Subclasses supply accept
 * and route their IXmlSerializable members to the public methods here.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.Service.Filters
{
    #region FilterCollection Class
    [XmlRoot("filtercollection")]
    public abstract class FilterCollection : FilterExp
    {
        /// <summary>
        /// Starts with an empty array, so the collection begins with no items.
        /// </summary>
        internal FilterCollection() : this(new FilterExp[0])
        {
        }

        /// <summary>
        /// The list must exist before Filters is assigned, because the Filters setter adds through
        /// Add.
        /// </summary>
        internal FilterCollection(FilterExp[] filters)
            : base()
        {
            if (this._innerList == null)
            {
                this._innerList = new List<FilterExp>();
            }

            // Passing null here makes the foreach in the Filters setter throw a
            // NullReferenceException.
            Filters = filters;
        }

        #region Public Members
        /// <summary>
        /// The single store behind every member; Count, indexing and all searches read it directly.
        /// </summary>
        protected List<FilterExp> _innerList;
        #region Properties
        internal int Count
        {
            get { return this._innerList.Count; }
        }

        /// <summary>
        /// The getter returns a new array copied from the list, so changing that array does not
        /// change the collection.
        /// </summary>
        internal FilterExp[] Filters
        {
            get { return this._innerList.ToArray(); }
            // Appends rather than replaces: setting two filters on a collection that already holds
            // three gives five, minus any null entries, which Add drops.
            set
            {
                foreach (FilterExp filter in value)
                {
                    Add(filter);
                }
            }
        }

        /// <summary>
        /// Forwards to the list, so an index outside 0..Count-1 throws ArgumentOutOfRangeException,
        /// and the setter stores null as given.
        /// </summary>
        public FilterExp this[int index]
        {
            get
            {
                return this._innerList[index];
            }
            set
            {
                this._innerList[index] = value;
            }
        }

        #endregion Properties

        #region Methods
        /// <summary>
        /// Nulls are silently ignored; Insert, InsertRange and the indexer setter store values
        /// without this check.
        /// </summary>
        public void Add(FilterExp filter)
        {
            if (filter != null)
                this._innerList.Add(filter);
        }

        public void InsertRange(int index, IEnumerable<FilterExp> collection)
        {
            this._innerList.InsertRange(index, collection);
        }

        public void Insert(int index, FilterExp filter)
        {
            this._innerList.Insert(index, filter);
        }

        public int IndexOf(FilterExp filter)
        {
            return IndexOf(filter, 0);
        }

        /// <summary>
        /// Searches from index to the end: with Count 5 and index 2, items 2 to 4 are checked.
        /// </summary>
        public int IndexOf(FilterExp filter, int index)
        {
            return IndexOf(filter, index, this.Count - index);
        }

        public int IndexOf(FilterExp filter, int index, int count)
        {
            return this._innerList.IndexOf(filter, index, count);
        }

        public void Reverse()
        {
            this._innerList.Reverse(0, this.Count);
        }

        public void Reverse(int index, int count)
        {
            this._innerList.Reverse(index, count);
        }

        /// <summary>
        /// Negative indexes are ignored, so RemoveAt(IndexOf(x)) does nothing when x is absent; an
        /// index at or past Count still throws.
        /// </summary>
        public void RemoveAt(int index)
        {
            if (index > -1)
            {
                this._innerList.RemoveAt(index);
            }
        }

        public int RemoveAll(Predicate<FilterExp> predicate)
        {
            return this._innerList.RemoveAll(predicate);
        }

        /// <summary>
        /// With Count 5 this searches indexes 4 down to 0.
        /// </summary>
        public int LastIndexOf(FilterExp filter)
        {
            // Searches backwards from the last item across all Count items.
            return LastIndexOf(filter, this.Count - 1, this.Count);
        }

        /// <summary>
        /// Count is index + 1, so starting at 3 covers items 3, 2, 1 and 0.
        /// </summary>
        public int LastIndexOf(FilterExp filter, int index)
        {
            // Searches backwards from the given start index to the start of the list.
            return LastIndexOf(filter, index, index + 1);
        }

        public int LastIndexOf(FilterExp filter, int index, int count)
        {
            return this._innerList.LastIndexOf(filter, index, count);
        }

        /// <summary>
        /// Uses the default comparer for FilterExp; List.Sort throws InvalidOperationException if
        /// the items cannot be compared that way.
        /// </summary>
        public void Sort()
        {
            this._innerList.Sort();
        }

        public void Sort(Comparison<FilterExp> comparison)
        {
            this._innerList.Sort(comparison);
        }

        public void Sort(IComparer<FilterExp> comparer)
        {
            Sort(0, this.Count, comparer);
        }

        public void Sort(int index, int count, IComparer<FilterExp> comparer)
        {
            this._innerList.Sort(index, count, comparer);
        }

        #endregion Methods

        #endregion

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void ReadXml(XmlReader reader)
        {
            // The root name is the runtime class name in lower case, so an OrFilterCollection
            // expects <orfiltercollection>.
            string rootName = GetType().Name.ToLowerInvariant();

            // On any other element the reader is left unmoved and the collection is unchanged.
            if (reader.IsStartElement(rootName)) //<or/and>
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement(rootName); //<or/and>

                    if (reader.IsStartElement(ServiceLookupResource.Filters)) //<filters>
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement(ServiceLookupResource.Filters); //<filters>

                            // Loops while the current element is <filteritem>; empty <filteritem/>
                            // elements are skipped and add nothing.
                            while (reader.IsStartElement(ServiceLookupResource.FilterItem))
                            {
                                if (!reader.IsEmptyElement)
                                {
                                    reader.ReadStartElement(ServiceLookupResource.FilterItem); //<filteritem>

                                    // The child element's name, joined to the resource namespace,
                                    // picks the item class, ignoring case; an unknown name throws.
                                    Type t = Type.GetType(string.Format("{0}.{1}", ServiceLookupResource.NameSpace, reader.Name), true, true);
                                    
                                    XmlSerializer xSer = SerializerCache.Instance.GetSerializer(t.TypeHandle);
                                    
                                    // Items are appended after any existing ones, and a null
                                    // result is dropped by Add.
                                    Add((FilterExp) xSer.Deserialize(reader));

                                    reader.ReadEndElement(); //</filteritem>
                                }
                                else
                                    reader.Skip(); //<filteritem />
                            }

                            // The loop stops at the first element that is not <filteritem>; if
                            // that element is not </filters>, this throws an XmlException.
                            reader.ReadEndElement(); //</filters>
                        }
                        else
                            reader.Skip(); //<filters />
                    }

                    reader.ReadEndElement(); //</or/and>
                }
                else
                    reader.Skip(); //<or/and/>
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
    #endregion FilterCollection Class
}
