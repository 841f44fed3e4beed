/*
 * Builds the criteria for a worklist query: paging through StartIndex and Count, a Platform and
 * ManagedUser, a NoData flag, and ordered lists of filters and sorts. Callers add conditions
 * through the Add methods, which wrap them in WCFilter and WCSort objects. The Filters and Sorts
 * arrays are new copies built on each read. Save and Load write and read everything to an ArchiveX
 * in one fixed order, and both must keep that order.
 */
using System;
using System.Collections;
using SourceCode.Workflow;
using SourceCode.Workflow.Client;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Data;

namespace SourceCode.Workflow.Management
{
    [Serializable]
    public class WorklistCriteria
    {
        private bool _NoData;
        private int _StartIndex;
        /// <summary>
        /// The constructor resets this to 0, so a new criteria object reports Count 0.
        /// </summary>
        private int _Count = -1;
        private string _Platform = string.Empty;
        private string _ManagedUser = string.Empty;
        private System.Collections.ArrayList _Filters = new ArrayList();
        private System.Collections.ArrayList _Sort = new ArrayList();

        public WorklistCriteria()
        {
            _NoData = false;
            _Count = 0;
            _StartIndex = 0;
            _Platform = string.Empty;
            _ManagedUser = string.Empty;
            _Filters = new ArrayList();
            _Sort = new ArrayList();
        }
        #region "Worklist Properties"
        public string Platform
        {
            get { return _Platform; }
            set { _Platform = value; }
        }
        public string ManagedUser
        {
            get { return _ManagedUser; }
            set { _ManagedUser = value; }
        }
        public int StartIndex
        {
            get { return _StartIndex; }
            set { _StartIndex = value; }
        }
        public int Count
        {
            get
            {
                return _Count;
            }
            set
            {
                _Count = value;
            }
        }
        public bool NoData
        {
            get { return _NoData; }
            set { _NoData = value; }
        }

        /// <summary>
        /// Each read builds a new array, so changing it does not touch the stored filters.
        /// </summary>
        public WCFilter[] Filters
        {
            get { return (WCFilter[])_Filters.ToArray(typeof(WCFilter)); }
        }
        public WCSort[] Sorts
        {
            get { return (WCSort[])_Sort.ToArray(typeof(WCSort)); }
        }
        #endregion
        /// <summary>
        /// Shorthand that joins with And and leaves the sub-field empty.
        /// </summary>
        public void AddFilterField(WCField Field, WCCompare Compare, object Value)
        {
            AddFilterField(WCLogical.And, Field, string.Empty, Compare, Value);
        }
        public void AddFilterField(WCLogical Logical, WCField Field, WCCompare Compare, object Value)
        {
            AddFilterField(Logical, Field, string.Empty, Compare, Value);
        }
        public void AddFilterField(WCLogical Logical, WCField Field, string SubField, WCCompare Compare, object Value)
        {
            WCFilter wcf = new WCFilter();
            // The first filter always gets And, whatever Logical says, since no earlier filter
            // exists to join it to; later filters keep the value passed in.
            wcf._logical = (_Filters.Count == 0) ? WCLogical.And : Logical;
            wcf._field = Field;
            wcf._subField = SubField;
            wcf._compare = Compare;
            wcf._value = Value;
            _Filters.Add(wcf);
        }
        #region { Serialization Methods (Save/Load) } 
        /// <summary>
        /// Written order: Platform, ManagedUser, StartIndex, Count, filter count, NoData, then each
        /// filter as logical, field, sub-field, compare and value, then the sort count and each
        /// sort as field, sub-field and order.
        /// </summary>
        public void Save(SourceCode.Serialization.ArchiveX ar)
        {
            ar.AddString(_Platform);
            ar.AddString(_ManagedUser);
            ar.AddInt32(_StartIndex);
            ar.AddInt32(_Count);
            ar.AddInt32(_Filters.Count);
            ar.AddBool(_NoData);

            for (int i = 0; i < _Filters.Count; ++i)
            {
                WCFilter wcf = _Filters[i] as WCFilter;
                // Enums travel as single bytes, so their values must lie in 0 to 255; an unchecked
                // cast keeps only the low byte.
                ar.AddByte((byte)wcf._logical);
                ar.AddByte((byte)wcf._field);
                ar.AddString(wcf._subField);
                ar.AddByte((byte)wcf._compare);
                ar.AddObject(wcf._value);
            }

            ar.AddInt32(_Sort.Count);

            for (int i = 0; i < _Sort.Count; ++i)
            {
                WCSort wcs = _Sort[i] as WCSort;
                ar.AddByte((byte)wcs._field);
                ar.AddString(wcs._subField);
                ar.AddByte((byte)wcs._sortOrder);
            }
        }
        public void Load(SourceCode.Serialization.ArchiveX ar)
        {
            _Platform = ar.GetString();
            _ManagedUser = ar.GetString();
            _StartIndex = ar.GetInt32();
            _Count = ar.GetInt32();
            int filterCount = ar.GetInt32();
            // NoData sits between the filter count and the filters; it is read only from archives
            // of version 5 or higher, and on older archives it keeps its current value.
            if (ar.Version >= 5)
            {
                _NoData = ar.GetBool();
            }

            // Loaded filters and sorts are appended to those already held, so Load on a populated
            // object keeps its earlier entries.
            for (int i = 0; i < filterCount; ++i)
            {
                WCFilter wcf = new WCFilter();
                // Bytes are cast back without a range check, so a byte that the enum does not
                // define is kept as that raw number.
                wcf._logical = (WCLogical)ar.GetByte();
                wcf._field = (WCField)ar.GetByte();
                wcf._subField = ar.GetString();
                wcf._compare = (WCCompare)ar.GetByte();
                wcf._value = ar.GetObject();

                _Filters.Add(wcf);
            }

            // filterCount is reused here to hold the number of sort entries.
            filterCount = ar.GetInt32();

            for (int i = 0; i < filterCount; ++i)
            {
                WCSort wcs = new WCSort();
                wcs._field = (WCField)ar.GetByte();
                wcs._subField = ar.GetString();
                wcs._sortOrder = (WCSortOrder)ar.GetByte();

                _Sort.Add(wcs);
            }
        }
        #endregion { Serialization Methods (Save/Load) }

        public void AddSortField(WCField Field, WCSortOrder SortOrder)
        {
            AddSortField(Field, string.Empty, SortOrder);
        }
        /// <summary>
        /// Sorts are kept in the order they are added; unlike filters, the first entry gets no
        /// special treatment.
        /// </summary>
        public void AddSortField(WCField Field, string SubField, WCSortOrder SortOrder)
        {
            WCSort wcs = new WCSort();
            wcs._field = Field;
            wcs._subField = SubField;
            wcs._sortOrder = SortOrder;
            _Sort.Add(wcs);
        }
    }

    /// <summary>
    /// One filter condition. WorklistCriteria writes the public fields directly, while the
    /// properties give other callers read-only access.
    /// </summary>
    [Serializable]
    public class WCFilter
    {
        public WCLogical _logical;
        public WCField _field;
        public string _subField;
        public WCCompare _compare;
        public object _value;

        public WCLogical Logical
        {
            get
            {
                return _logical;
            }
        }
        public WCField Field
        {
            get
            {
                return _field;
            }
        }
        public string SubField
        {
            get
            {
                return _subField;
            }
        }
        public WCCompare Compare
        {
            get
            {
                return _compare;
            }
        }
        public object Value
        {
            get
            {
                return _value;
            }
        }
    }

    /// <summary>
    /// One sort entry, filled the same way as WCFilter: WorklistCriteria writes the fields and
    /// callers read the properties.
    /// </summary>
    [Serializable]
    public class WCSort
    {
        public WCField _field;
        public string _subField;
        public WCSortOrder _sortOrder;

        public WCSortOrder SortOrder
        {
            get
            {
                return _sortOrder;
            }
        }
        public string SubField
        {
            get
            {
                return _subField;
            }
        }
        public WCField Field
        {
            get
            {
                return _field;
            }
        }
    }
}
