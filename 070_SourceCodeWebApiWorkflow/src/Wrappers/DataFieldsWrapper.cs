/*
 * Adapts a client DataFields collection to IDataFields and each DataField to IDataField.
 * DataFieldsWrapper wraps every field once at construction so DataFieldEnum can walk them, while
 * its indexers and Count go back to the client collection on every call. DataFieldWrapper forwards
 * each property, with Value both readable and writable.
 */
using Newtonsoft.Json;
using SourceCode.Web.Api.Workflow.Interfaces;
using System;
using SMO = SourceCode.Workflow.Client;

namespace SourceCode.Web.Api.Workflow.Wrappers
{
    public class DataFieldsWrapper : IDataFields
    {
        #region Internal Properties

        internal SMO.DataFields DataFields { get; set; }

        #endregion Internal Properties

        #region Constructors

        public DataFieldsWrapper()
        { }

        /// <summary>
        /// For four fields the loop fills dataField[0] to dataField[3] through the int indexer.
        /// Later enumeration sees this fixed set of fields, though each wrapper still reads its
        /// client field live.
        /// </summary>
        public DataFieldsWrapper(SMO.DataFields dataFields)
        {
            this.DataFields = dataFields;
            dataField = new DataFieldWrapper[DataFields.Count];

            for (int item = 0; item < DataFields.Count; item++)
            {
                dataField[item] = this[item];
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Declared after the constructor, but as a field it exists before any constructor runs.
        /// </summary>
        private IDataField[] dataField;

        /// <summary>
        /// Each read creates a new DataFieldWrapper; the string overload looks the field up by name
        /// in the client collection.
        /// </summary>
        public IDataField this[int Index]
        {
            get
            {
                return new DataFieldWrapper(DataFields[Index]);
            }
        }

        public IDataField this[string Index]
        {
            get
            {
                return new DataFieldWrapper(DataFields[Index]);
            }
        }

        /// <summary>
        /// The client count at call time, not the snapshot length.
        /// </summary>
        public int Count
        {
            get
            {
                return DataFields.Count;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// A fresh DataFieldEnum on each call keeps separate loops independent.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return new DataFieldEnum(dataField);
        }

        #endregion Methods
    }

    /// <summary>
    /// position starts at -1, and MoveNext returns false once position reaches the array length.
    /// Current throws IndexOutOfRangeException outside 0 to length minus one.
    /// </summary>
    public class DataFieldEnum : System.Collections.IEnumerator
    {
        public IDataField[] _dataField;


        // Enumerators are positioned before the first element
        // until the first MoveNext() call.
        int position = -1;

        public DataFieldEnum(IDataField[] list)
        {
            _dataField = list;
        }

        public bool MoveNext()
        {
            position++;
            return (position < _dataField.Length);
        }

        public void Reset()
        {
            position = -1;
        }

        object System.Collections.IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }

        public IDataField Current
        {
            get
            {
                return _dataField[position];
            }
        }
    }

    public class DataFieldWrapper : IDataField
    {
        #region Constructors

        public DataFieldWrapper()
        { }

        public DataFieldWrapper(SMO.DataField dataField)
        {
            this.DataField = dataField;
        }

        #endregion Constructors

        #region Internal Properties

        internal SMO.DataField DataField { get; set; }

        #endregion Internal Properties

        #region Properties

        public string Category
        {
            get
            {
                return DataField.Category;
            }
        }

        public bool Hidden
        {
            get
            {
                return DataField.Hidden;
            }
        }

        public string MetaData
        {
            get
            {
                return DataField.MetaData;
            }
        }

        public string Name
        {
            get
            {
                return DataField.Name;
            }
        }

        /// <summary>
        /// The setter writes to the client field object; no save happens here.
        /// </summary>
        public object Value
        {
            get
            {
                return DataField.Value;
            }
            set
            {
                DataField.Value = value;
            }
        }

        public SMO.DataType ValueType
        {
            get
            {
                return DataField.ValueType;
            }
        }
        #endregion Properties
    }
}
