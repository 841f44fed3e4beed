using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.Service.Attributes.Reflection;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
using System.Linq;
using System.Globalization;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    /// <summary>
    /// Methods advanced object that is used for querying service objects through ServiceBroker.
    /// </summary>
    [Serializable]
    [XmlRoot("methods")]
    public class Methods : MarshalByRefObject, IEnumerable<Method>, IEnumerable, IXmlSerializable
    {
        #region Private Members

        internal BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        private object _createLock = new object();

        private ServiceObject _parent;
        private List<Method> _methods;

        #endregion

        #region Constructors

        /// <summary>
        /// Methods class constructor.
        /// </summary>
        public Methods()
            : this(new List<Method>())
        {
        }

        /// <summary>
        /// Methods class constructor. Accepting an initial list of methods.
        /// </summary>
        /// <param name="methods">Initial list of methods.</param>
        public Methods(List<Method> methods)
        {
            _methods = methods ?? new List<Method>();
        }

        /// <summary>
        /// Methods class constructor. Accepting an initial type from which to inspect for methods.
        /// </summary>
        /// <param name="type">Type to inspect for attributed methods.</param>
        public Methods(Type type) : this(type, false) { }

        /// <summary>
        /// Methods class constructor. Accepting an initial type from which to inspect for methods, and also Inhert flag.
        /// </summary>
        /// <param name="type">Type to inspect for attributed methods.</param>
        /// <param name="inhert">Inhert flag, that controls whether method attributes are look for on current type or parent type, if current type contains no method attributes.</param>
        public Methods(Type type, Boolean inhert)
        {
            // Only members carrying MethodAttribute are returned, searched with this.flags:
            // instance and static, public and non-public. The inhert flag is passed through to
            // control the lookup on base types.
            IEnumerator<MethodInfo> mi = SourceCode.SmartObjects.Services.Service.Attributes.Reflection.Methods.GetMethods(type, typeof(MethodAttribute), this.flags, inhert);
            _methods = new List<Method>();
            while (mi.MoveNext())
            {
                Method method = new Method(mi.Current);
                // A method is kept if any one of its descriptive parts is non-null. Add then gives
                // it this collection as its parent and throws on duplicates.
                if (method.Name != null || method.MetaData != null || method.Validation != null || method.MethodParameters != null || method.InputProperties != null || method.ReturnProperties != null)
                    this.Add(method);
            }
        }

        #endregion

        #region Factories

        #region: DeepClone

        /// <summary>
        /// Methods class constructor, used by the <see cref="DeepClone"/> feature.
        /// </summary>
        /// <param name="progenitor">The prototype.</param>
        /// <param name="parent">The parent.</param>
        protected Methods(Methods progenitor, ServiceObject parent)
        {
            // A null prototype is rejected. The clone gets the given parent, and each method is
            // cloned against this new collection so that the methods' parent links point here.
            if (progenitor == null) throw new ArgumentNullException("progenitor");

            this._parent = parent;
            if (progenitor._methods != null)
            {
                this._methods = new List<Method>(progenitor._methods.Count);
                foreach (var method in progenitor._methods)
                    _methods.Add(method.DeepClone(this));
            }
        }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the Parent service object.
        /// </summary>
        public ServiceObject Parent { get { return _parent; } set { _parent = value; } }
        /// <summary>
        /// Gets the maximum numbers of elements that the <see cref="Methods"/> can contain without resizing.
        /// </summary>
        public Int32 Capacity { get { return _methods.Capacity; } }
        /// <summary>
        /// Gets the number of <see cref="Method"/> objects contained in the <see cref="Methods"/>.
        /// </summary>
        public Int32 Count { get { return _methods.Count; } }

        #endregion

        #region Indexers

        /// <summary>
        /// Gets or sets the <see cref="Method"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to get or set.</param>
        /// <returns>The <see cref="Method"/> at the specified index.</returns>
        /// <remarks>If the <see cref="Methods"/> element is explicitly set, then you should not set the <see cref="Parent"/> property, as it will be done so for you when accessed by this indexer. The only reason to explicitely set the <see cref="Parent"/> property is if you are accessing the underlying <see cref="Array"/> directly.</remarks>
        public Method this[int index]
        {
            get
            {
                // The parent link is set on read only when it is missing. The setter below always
                // overwrites it, so a stored method always points to this collection.
                Method servicemethodbase = _methods[index];
                if (servicemethodbase != null && servicemethodbase.Parent == null)
                    servicemethodbase.Parent = this;
                return servicemethodbase;
            }
            set
            {
                if (value != null)
                    value.Parent = this;
                _methods[index] = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Method"/> with the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public Method this[string name]
        {
            get
            {
                // An unknown name resolves to -1, and the indexer then throws
                // ArgumentOutOfRangeException.
                return this[IndexOf(name)];
            }
            set
            {
                this[IndexOf(name)] = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a new method to the collection.
        /// </summary>
        /// <param name="name">Name of new method.</param>
        public void Add(String name)
        {
            Add(new Method(name));
        }
        /// <summary>
        /// Adds a new method to the collection.
        /// </summary>
        /// <param name="obj">Method to add.</param>
        public void Add(Method obj)
        {
            // Add and Create share this lock, so they do not interleave with each other. Other
            // list operations such as Insert, Remove and Clear run without the lock.
            lock (_createLock)
            {
                if (_methods == null)
                    _methods = new List<Method>();

                if (obj != null)
                {
                    // The duplicate check uses Method equality. A null method is ignored, and the
                    // parent is set only when the method is actually added.
                    if (!_methods.Contains(obj))
                    {
                        obj.Parent = this;
                        _methods.Add(obj);
                    }
                    else
                        throw new ArgumentException(string.Format(ServiceResource.ErrorContainsKey, ServiceLookupResource.Method, obj.Name));
                }
            }
        }

        /// <summary>
        /// Creates a new Method using a template.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <returns></returns>
        public Method Create(Method template)
        {
            return Create(template.Name, () => template);
        }
        /// <summary>
        /// Creates a new Method using the optional factory, or otherwise by default creates a new empty Method.
        /// </summary>
        /// <param name="name">Name of new Method.</param>
        /// <param name="factory">Factory for creating the Method. Defaults to null.</param>
        /// <returns></returns>
        public Method Create(string name, Func<Method> factory = null)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            lock (_createLock)
            {
                if (_methods == null)
                    _methods = new List<Method>();

                // The factory runs under the lock. When an equal method already exists, it is
                // returned, and with a factory the new data is merged into it first.
                var method = (factory == null) ? new Method(name) : factory();

                foreach (var m in _methods)
                {
                    if (m.Equals(method))
                    {
                        if (factory != null) // factory is specified when you want expicit results
                            m.Merge(method);
                        return m;
                    }
                }

                // Add is re-entered while the lock is held, which a Monitor allows on the same
                // thread.
                Add(method);
                return method;
            }
        }

        /// <summary>
        /// Merges this instance with another.
        /// </summary>
        public void Merge(Methods source)
        {
            if (source == null) return;
            lock (_createLock)
            {
                if (_methods == null)
                    _methods = new List<Method>();

                // The binding flags are taken from the source before the lists are merged, so
                // later reflection on this collection uses the source's settings.
                flags = source.flags;

                // Matching methods are merged pairwise through Method.Merge, which merges their
                // contents rather than replacing the objects.
                _methods.Merge(source._methods, (x, y) =>
                {
                    x.Merge(y);
                });
            }
        }

        /// <summary>
        /// Checks if a method with the supplied name exists in the collection.
        /// </summary>
        /// <param name="name">The name of the method.</param>
        /// <returns>True if the name was found; otherwise, false.</returns>
        public Boolean Contains(String name)
        {
            return _methods.Contains(new Method(name));
        }
        /// <summary>
        /// Removes all methods from the collection.
        /// </summary>
        public void Clear()
        {
            _methods.Clear();
        }

        /// <summary>
        /// Searches for the speficied name and returns the zero-based index of the first occurrence that within the entire collection.
        /// </summary>
        /// <param name="name">The name of the method.</param>
        /// <returns>The zero-based index of the first occurrence of name within the entire collection, if found; otherwise, −1.</returns>
        public Int32 IndexOf(String name)
        {
            return IndexOf(new Method(name));
        }
        /// <summary>
        /// Searches for the speficied name and returns the zero-based index of the first occurrence that within the range of elements in the collection that extends from the specified index to the last element.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="startindex"></param>
        /// <returns>The zero-based index of the first occurrence of name within the range of elements in the collection that extends from index to the last element, if found; otherwise, −1.</returns>
        public Int32 IndexOf(String name, Int32 startindex)
        {
            return IndexOf(new Method(name), startindex);
        }
        /// <summary>
        /// Searches for the speficied name and returns the zero-based index of the first occurrence that within the range of elements in the collection starting at the specified index and contains the specified number of elements.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="startindex"></param>
        /// <param name="endindex"></param>
        /// <returns>The zero-based index of the first occurrence of name within the range of elements in the collection starting at index and contains the specified number of elements.</returns>
        public Int32 IndexOf(String name, Int32 startindex, Int32 endindex)
        {
            return IndexOf(new Method(name), startindex, endindex);
        }
        /// <summary>
        /// Searches for the speficied method and returns the zero-based index of the first occurrence that within the entire collection.
        /// </summary>
        /// <param name="obj">An element to locate in the <see cref="Methods"/>.</param>
        /// <returns>The zero-based index of the first occurrence of method within the entire collection, if found; otherwise, −1.</returns>
        public Int32 IndexOf(Method obj)
        {
            return _methods.IndexOf(obj);
        }
        /// <summary>
        /// Searches for the speficied method and returns the zero-based index of the first occurrence that within the range of elements in the collection that extends from the specified index to the last element.
        /// </summary>
        /// <param name="obj">An element to locate in the <see cref="Methods"/>.</param>
        /// <param name="startindex">The zero-based starting index of the search.</param>
        /// <returns>The zero-based index of the first occurrence of method within the range of elements in the collection that extends from index to the last element, if found; otherwise, −1.</returns>
        public Int32 IndexOf(Method obj, int startindex)
        {
            return _methods.IndexOf(obj, startindex);
        }
        /// <summary>
        /// Searches for the speficied method and returns the zero-based index of the first occurrence that within the range of elements in the collection starting at the specified index and contains the specified number of elements.
        /// </summary>
        /// <param name="obj">An element to locate in the <see cref="Methods"/>.</param>
        /// <param name="startindex">The zero-based starting index of the search.</param>
        /// <param name="endindex">The zero-based ending index of the search.</param>
        /// <returns>The zero-based index of the first occurrence of method within the range of elements in the collection starting at index and contains the specified number of elements.</returns>
        public Int32 IndexOf(Method obj, int startindex, int endindex)
        {
            return _methods.IndexOf(obj, startindex, endindex);
        }
        /// <summary>
        /// Inserts method at the specified index.
        /// </summary>
        /// <param name="index">The location to insert the new method.</param>
        /// <param name="name">Name of the new method.</param>
        public void Insert(Int32 index, String name)
        {
            Insert(index, new Method(name));
        }
        /// <summary>
        /// Inserts a method in the collection at the specified index.
        /// </summary>
        /// <param name="index">The location to insert the new method.</param>
        /// <param name="obj">The method to insert.</param>
        public void Insert(Int32 index, Method obj)
        {
            // The parent is set before insertion, and a null method throws NullReferenceException
            // here. Unlike Add, no duplicate check is made.
            obj.Parent = this;
            _methods.Insert(index, obj);
        }

        /// <summary>
        /// Checks if a method with the supplied name exists in the collection and then removes it.
        /// </summary>
        /// <param name="name">The name of the method.</param>
        public void Remove(String name)
        {
            Remove(new Method(name));
        }
        /// <summary>
        /// Removes the method from the collection.
        /// </summary>
        /// <param name="obj">The method to be removed.</param>
        public void Remove(Method obj)
        {
            _methods.Remove(obj);
        }

        internal virtual Methods DeepClone(ServiceObject parent)
        {
            return new Methods(this, parent);
        }

        /// <summary>
        /// Invokes the current method in the enumerator against the target object.
        /// </summary>
        /// <param name="target">The target object to which the method should be invoked against.</param>
        /// <returns>An object containing the return value of the method invoked.</returns>
        public virtual Object Invoke(Object target)
        {
            // Only the first method in the collection is invoked, and any others are ignored. An
            // empty collection throws InvalidOperationException.
            using (IEnumerator<Method> e = this.GetEnumerator())
            {
                if (e.MoveNext())
                    return e.Current.Invoke(target);
                throw new InvalidOperationException("No method specified");
            }
        }
        public virtual void ApplyFilter()
        {
            ApplyFilter(null);
        }
        public virtual void ApplyFilter(SqlFilter sqlFilter)
        {
            // Filtering is turned off only when the four-level parent chain exists and its top
            // object sets DisableDataTableFiltering to true. A missing link, or a null setting,
            // means filtering goes ahead.
            Boolean disableDataTableFiltering = ((Parent == null) || (Parent.Parent == null) || (Parent.Parent.Parent == null) || (Parent.Parent.Parent.Parent == null)) ? false : Parent.Parent.Parent.Parent.DisableDataTableFiltering ?? false;
            if (disableDataTableFiltering)
                return;

            // The same four-level chain is used here without a null check, so a collection that is
            // not attached that deep throws NullReferenceException.
            DataTable dt = Parent.Parent.Parent.Parent.ServicePackage.ResultTable;
            // An empty or missing result table is left as it is, and no method is needed in that
            // case.
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow[] filteredrows = null;

                using (IEnumerator<Method> e = this.GetEnumerator())
                {
                    if (!e.MoveNext())
                        throw new InvalidOperationException("No method specified");
                    // Only the first method's filter applies. When no SqlFilter is given, the
                    // method's own filter overload is used.
                    filteredrows = (sqlFilter == null) ? e.Current.ApplyFilter(dt) : e.Current.ApplyFilter(dt, sqlFilter);
                }

                // The table is rebuilt only when rows were removed. For example, if 10 rows are
                // filtered down to 10, the original table stays in place.
                if (dt.Rows.Count != filteredrows.Length)
                {
                    // The new table copies only the column names and data types, so constraints,
                    // keys and expressions on the source table are not carried over.
                    DataTable newTable = new DataTable(dt.TableName);
                    // The invariant culture keeps string comparison and sorting on the result
                    // table independent of the thread's culture.
                    newTable.Locale = CultureInfo.InvariantCulture;
                    foreach (DataColumn column in dt.Columns)
                        newTable.Columns.Add(new DataColumn(column.ColumnName, column.DataType));

                    if (filteredrows != null)
                        foreach (DataRow row in filteredrows)
                            newTable.ImportRow(row);

                    // AcceptChanges marks the imported rows as Unchanged, so the replaced result
                    // reads as a clean table.
                    newTable.AcceptChanges();
                    Parent.Parent.Parent.Parent.ServicePackage.ResultTable = newTable;
                }
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        public IEnumerator<Method> GetEnumerator()
        {
            return _methods.GetEnumerator();
        }

        #endregion

        #region interface: IEnumerable

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator walks a snapshot copy, while the generic one walks the
            // live list.
            return _methods.ToArray().GetEnumerator();
        }

        #endregion

        #region interface: IXmlSerializable

        /// <summary>
        /// This method is reserved and should not be used. When implementing the IXmlSerializable interface, you should return null (Nothing in Visual Basic) from this method, and instead, if specifying a custom schema is required, apply the <see cref="XmlSchemaProviderAttribute"/> to the class.
        /// </summary>
        /// <returns> An <see cref="System.Xml.Schema.XmlSchema" /> that describes the XML representation of the object that is produced by the <see cref="IXmlSerializable.WriteXml"/> method and consumed by the <see cref="IXmlSerializable.ReadXml"/> method.</returns>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader"><see cref="XmlReader"/> stream from which the object is deserialized.</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader.IsStartElement(ServiceLookupResource.Methods))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement();

                    XmlSerializer serializer = SerializerCache.Instance.GetSerializer<Method>();
                    Type serializedType = typeof(Method);

                    while (reader.IsStartElement(ServiceLookupResource.Method))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            Type type = null;

                            string className = reader.GetAttribute(ServiceLookupResource.Class);
                            // The class attribute is looked at only when it names something other
                            // than the serializer currently in use. Unresolvable names, and types
                            // that are not Method, fall back to the base Method serializer.
                            if (className != serializedType.AssemblyQualifiedName)
                            {
                                type = className != null ? Type.GetType(className, false) : null;
                                if (type != null && !typeof(Method).IsAssignableFrom(type))
                                    type = null;
                                if (serializedType != type)
                                {
                                    if (type != null)
                                    {
                                        serializer = SerializerCache.Instance.GetSerializer(type.TypeHandle);
                                        serializedType = type;
                                    }
                                    else if (serializedType != typeof(Method))
                                    {
                                        serializer = SerializerCache.Instance.GetSerializer<Method>();
                                        serializedType = typeof(Method);
                                    }
                                }
                            }

                            // Deserialized methods go through Add, which gives them this
                            // collection as their parent and throws on duplicate entries.
                            this.Add((Method)serializer.Deserialize(reader));
                        }
                        else
                            reader.Skip();
                    }
                    // Reading stops at the first element that is not a method element, and the
                    // closing tag of the collection must follow it.
                    reader.ReadEndElement();
                }
                else
                    reader.Skip();
            }
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer">The <see href="XmlWriter"/> stream to which the object is serialized.</param>
        public void WriteXml(XmlWriter writer)
        {
            Type currentType = this.GetType();
            // The class attribute is written only for subclasses, so that ReadXml can pick a
            // matching serializer for them.
            if (currentType != typeof(Methods))
                writer.WriteAttributeString(ServiceLookupResource.Class, currentType.AssemblyQualifiedName);

            if (this._methods != null)
            {
                XmlSerializer serializer = SerializerCache.Instance.GetSerializer<Method>();

                IEnumerator<Method> e = this.GetEnumerator();
                while (e.MoveNext())
                {
                    // Null entries are skipped, so they are lost after a round trip through XML.
                    if (e.Current != null)
                        serializer.Serialize(writer, e.Current);
                }
            }
        }

        #endregion
    }
}
