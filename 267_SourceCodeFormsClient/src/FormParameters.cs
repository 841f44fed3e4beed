/*
 * FormParameter holds one parameter of a form: guid, name, display name, data type and default
 * value, read from an archive. FormParameterCollection stores the parameters in a KeyedCollection
 * keyed by Name, so they can be reached by position or by name. Load replaces the contents with a
 * count-prefixed list of records. The nested debugger proxy copies the items into an array for
 * display.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SourceCode.Forms.Client
{
    [DebuggerDisplay("Parameter, Name={Name}, DataType={DataType}, DefaultValue={DefaultValue}")]
    public sealed class FormParameter
    {
        private Guid _guid;
        private string _name;
        private string _displayName;
        private ParameterDataType _dataType;
        private string _defaultValue;

        private Form _form;

        private FormParameter() { }

        internal FormParameter(Form form)
        {
            _form = form;
        }

        public Guid Guid { get { return _guid; } }
        public string Name { get { return _name; } }
        public string DisplayName { get { return _displayName; } }
        public ParameterDataType DataType { get { return _dataType; } }
        public string DefaultValue { get { return _defaultValue; } }

        public Form Form { get { return _form; } }

        /// <summary>
        /// Reads guid, name, display name, the data type as an Int32, then the default value, in
        /// that order.
        /// </summary>
        internal void Load(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null) throw new ArgumentNullException("ax");

            _guid = ax.GetGuid();
            _name = ax.GetString();
            _displayName = ax.GetString();
            _dataType = (ParameterDataType)ax.GetInt32();
            // The default value is kept as a string whatever DataType says.
            _defaultValue = ax.GetString();
        }
    }

    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(FormParameterCollection.InternalDebuggerProxy))]
    public sealed class FormParameterCollection : IEnumerable<FormParameter>
    {
        private Form _form;
        private InternalCollection _items;

        private FormParameterCollection() { }

        internal FormParameterCollection(Form form)
        {
            _form = form;
            _items = new InternalCollection();
        }

        public int Count { get { return _items.Count; } }
        public FormParameter this[int index] { get { return _items[index]; } }
        /// <summary>
        /// KeyedCollection matches names case-sensitively and throws KeyNotFoundException for a
        /// name it does not hold.
        /// </summary>
        public FormParameter this[string name] { get { return _items[name]; } }

        public IEnumerator<FormParameter> GetEnumerator() { return _items.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal void Load(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null) throw new ArgumentNullException("ax");

            // Clearing first makes a reload replace the parameters.
            _items.Clear();
            int count = ax.GetInt32();
            for (int i = 0; i < count; ++i)
            {
                FormParameter item = new FormParameter(_form);
                item.Load(ax);
                // KeyedCollection throws ArgumentException on a duplicate name, so an archive with
                // two parameters of one name stops Load part way, leaving the earlier items in
                // place.
                _items.Add(item);
            }
        }

        internal class InternalCollection : KeyedCollection<string, FormParameter>
        {
            /// <summary>
            /// Uses the parameter's Name as the key, so keys are fixed once Load has set the name.
            /// </summary>
            protected override string GetKeyForItem(FormParameter item) { return item.Name; }
        }

        internal class InternalDebuggerProxy
        {
            private FormParameterCollection collection;

            public InternalDebuggerProxy(FormParameterCollection collection)
            {
                if (collection == null) throw new ArgumentNullException("collection");
                this.collection = collection;
            }

            /// <summary>
            /// RootHidden shows the array elements directly under the collection in the debugger.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            public FormParameter[] Items
            {
                get
                {
                    // Copies items through the positional indexer, keeping the collection's order.
                    FormParameter[] items = new FormParameter[collection.Count];
                    for (int i = 0; i < items.Length; ++i)
                    {
                        items[i] = collection[i];
                    }
                    return items;
                }
            }
        }
    }
}
