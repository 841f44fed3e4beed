using System;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    /// <summary>
    /// MethodParameters advanced object.
    /// </summary>
    [Serializable]
    [XmlRoot("parameters")]
    public class MethodParameters : MarshalByRefObject, IEnumerable<MethodParameter>, IEnumerable, IXmlSerializable
    {
        #region Private Members

        private object _createLock = new object();

        private Method _parent;
        private List<MethodParameter> _parameters;

        #endregion

        #region Constructors

        /// <summary>
        /// MethodParameters class constructor.
        /// </summary>
        public MethodParameters()
            : this(new List<MethodParameter>())
        {
        }

        /// <summary>
        /// MethodParameters class constructor. Accepting an initial list of paramters.
        /// </summary>
        /// <param name="parameters">Initial list of parameters.</param>
        public MethodParameters(List<MethodParameter> parameters)
        {
            _parameters = parameters ?? new List<MethodParameter>();
        }

        /// <summary>
        /// MethodParameters class constructor. Accepting an initial method info list of paramters.
        /// </summary>
        /// <param name="method">Initial list of parameters based on a method info.</param>
        public MethodParameters(MethodInfo method) : this(method, false) { }

        /// <summary>
        /// MethodParameters class constructor. Accepting an initial method info list of paramters, and flag for inheriting from base classes.
        /// </summary>
        /// <param name="method">Initial list of parameters based on a method info.</param>
        /// <param name="inhert">Inhert flag, that controls whether method attributes are look for on current type or parent type, if current type contains no method attributes.</param>
        public MethodParameters(MethodInfo method, bool inhert)
        {
            ParameterInfo[] parameters = method.GetParameters();
            _parameters = new List<MethodParameter>();

            foreach (ParameterInfo parameter in parameters)
            {
                MethodParameter param = new MethodParameter(parameter);
                // A parameter is kept if any one of its name, type or metadata is set; only
                // parameters where all three are null are dropped. Duplicates that compare equal
                // make Add throw.
                if (param.Name != null || param.Type != null || param.MetaData != null)
                    Add(param);
            }
        }

        #endregion

        #region Factories

        #region: DeepClone

        /// <summary>
        /// MethodParameters class constructor, used by the <see cref="DeepClone"/> feature.
        /// </summary>
        /// <param name="progenitor">The prototype.</param>
        /// <param name="parent">The parent.</param>
        protected MethodParameters(MethodParameters progenitor, Method parent)
        {
            // A null prototype is rejected. A null parent is allowed and is stored as given.
            if (progenitor == null) throw new ArgumentNullException("progenitor");

            this._parent = parent;
            // If the prototype has no list, the clone's list also stays null, and the members that
            // use the list without a check fail until Add or Create creates one.
            if (progenitor._parameters != null)
            {
                // Each parameter is cloned with this new collection passed in, so the clones do
                // not share parameter objects with the prototype.
                this._parameters = new List<MethodParameter>(progenitor._parameters.Count);
                foreach (var parameter in progenitor._parameters)
                    _parameters.Add(parameter.DeepClone(this));
            }
        }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the Parent method.
        /// </summary>
        public Method Parent { get { return _parent; } set { _parent = value; } }
        /// <summary>
        /// Gets the maximum numbers of elements that the <see cref="MethodParameters"/> can contain without resizing.
        /// </summary>
        public Int32 Capacity { get { return _parameters.Capacity; } }
        /// <summary>
        /// Gets the number of <see cref="MethodParameter"/> objects contained in the <see cref="MethodParameters"/>.
        /// </summary>
        public Int32 Count { get { return _parameters.Count; } }

        #endregion

        #region Indexers

        /// <summary>
        /// Gets or sets the <see cref="MethodParameter"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to get or set.</param>
        /// <returns>The <see cref="MethodParameter"/> at the specified index.</returns>
        /// <remarks>If the <see cref="MethodParameters"/> element is explicitly set, then you should not set the <see cref="Parent"/> property, as it will be done so for you when accessed by this indexer. The only reason to explicitely set the <see cref="Parent"/> property is if you are accessing the underlying <see cref="Array"/> directly.</remarks>
        public MethodParameter this[int index]
        {
            get
            {
                // The parent link is filled in lazily on read and only when it is empty. A
                // parameter that already has a parent keeps it.
                MethodParameter methodParameter = _parameters[index];
                if (methodParameter != null && methodParameter.Parent == null)
                    methodParameter.Parent = this;
                return methodParameter;
            }
            set
            {
                _parameters[index] = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="MethodParameter"/> with the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public MethodParameter this[string name]
        {
            // An unknown name gives an index of -1, and the list indexer then throws
            // ArgumentOutOfRangeException rather than returning null.
            get { return this[IndexOf(name)]; }
            set { this[IndexOf(name)] = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a new parameter to the collection.
        /// </summary>
        /// <param name="name">Name of new parameter.</param>
        [Obsolete("Add is obsolete, consider using the Create factory instead.")]
        public void Add(String name)
        {
            Add(new MethodParameter(name));
        }
        /// <summary>
        /// Adds a new parameter to the collection.
        /// </summary>
        /// <param name="obj">Parameter to add.</param>
        [Obsolete("Add is obsolete, consider using the Create factory instead.")]
        public void Add(MethodParameter obj)
        {
            lock (_createLock)
            {
                // The list can be null after a deep clone of an empty prototype, so it is created
                // here on demand.
                if (_parameters == null)
                    _parameters = new List<MethodParameter>();

                // A null parameter is ignored without error. Duplicates are found through the
                // parameter's Equals, so equality, not reference identity, decides the conflict.
                if (obj != null)
                {
                    if (!_parameters.Contains(obj))
                        _parameters.Add(obj);
                    else
                        throw new ArgumentException(string.Format(ServiceResource.ErrorContainsKey, ServiceLookupResource.Method, obj.Name));
                }
            }
        }

        /// <summary>
        /// Creates a new parameter using a template.
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        public MethodParameter Create(MethodParameter template)
        {
            return Create(template.Name, () => template);
        }
        /// <summary>
        /// Creates a new parameter using the optional factory, or otherwise by default creates a new empty parameter.
        /// </summary>
        /// <param name="name">Name of new parameter.</param>
        /// <param name="factory">Factory for creating the parameter. Defaults to null.</param>
        /// <returns></returns>
        public MethodParameter Create(string name, Func<MethodParameter> factory = null)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");

            lock (_createLock)
            {
                if (_parameters == null)
                    _parameters = new List<MethodParameter>();

                // The factory runs inside the lock, so it must not call back into this collection
                // from another thread, or it will wait on this lock.
                var parameter = (factory == null) ? new MethodParameter(name) : factory();

                foreach (var p in _parameters)
                {
                    // An existing equal entry wins, and the new instance is discarded. With a
                    // factory, the new instance's data is merged into the existing one. Without a
                    // factory, the existing entry is returned unchanged.
                    if (p.Equals(parameter))
                    {
                        if (factory != null) // factory is specified when you want expicit results
                            p.Merge(parameter);
                        return p;
                    }
                }

                // Add takes the same lock again, which works because Monitor locks are re-entrant
                // on the same thread.
                Add(parameter);
                return parameter;
            }
        }

        /// <summary>
        /// Merges this instance with another.
        /// </summary>
        public void Merge(MethodParameters source)
        {
            if (source == null) return;
            lock (_createLock)
            {
                // Entries that match are merged pairwise through the parameter's own Merge. The
                // list extension decides how unmatched entries are handled.
                _parameters.Merge(source._parameters, (x, y) =>
                {
                    x.Merge(y);
                });
            }
        }

        /// <summary>
        /// Checks if a parameter with the supplied name exists in the collection.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <returns>True if the name was found; otherwize, false.</returns>
        public Boolean Contains(String name)
        {
            // Lookups by name build a probe parameter with only that name, so this relies on
            // parameter equality comparing names.
            return _parameters.Contains(new MethodParameter(name));
        }
        /// <summary>
        /// Removes all parameters from the collection.
        /// </summary>
        public void Clear()
        {
            _parameters.Clear();
        }

        /// <summary>
        /// Searches for the speficied name and returns the zero-based index of the first occurrence that within the entire collection.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <returns>The zero-based index of the first occurrence of item within the entire collection, if found; otherwise, −1.</returns>
        public Int32 IndexOf(String name)
        {
            return IndexOf(new MethodParameter(name));
        }
        /// <summary>
        /// Searches for the speficied name and returns the zero-based index of the first occurrence that within the range of elements in the collection that extends from the specified index to the last element.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="startindex"></param>
        /// <returns>The zero-based index of the first occurrence of item within the range of elements in the collection that extends from index to the last element, if found; otherwise, −1.</returns>
        public Int32 IndexOf(String name, Int32 startindex)
        {
            return IndexOf(new MethodParameter(name), startindex);
        }
        /// <summary>
        /// Searches for the speficied name and returns the zero-based index of the first occurrence that within the range of elements in the collection starting at the specified index and contains the specified number of elements.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="startindex"></param>
        /// <param name="endindex"></param>
        /// <returns>The zero-based index of the first occurrence of item within the range of elements in the collection starting at index and contains the specified number of elements.</returns>
        public Int32 IndexOf(String name, Int32 startindex, Int32 endindex)
        {
            return IndexOf(new MethodParameter(name), startindex, endindex);
        }
        /// <summary>
        /// Searches for the speficied parameter and returns the zero-based index of the first occurrence that within the entire collection.
        /// </summary>
        /// <param name="obj">An element to locate in the <see cref="MethodParameters"/>.</param>
        /// <returns>The zero-based index of the first occurrence of item within the entire collection, if found; otherwise, −1.</returns>
        public Int32 IndexOf(MethodParameter obj)
        {
            return _parameters.IndexOf(obj);
        }
        /// <summary>
        /// Searches for the speficied parameter and returns the zero-based index of the first occurrence that within the range of elements in the collection that extends from the specified index to the last element.
        /// </summary>
        /// <param name="obj">An element to locate in the <see cref="MethodParameters"/>.</param>
        /// <param name="startindex">The zero-based starting index of the search.</param>
        /// <returns>The zero-based index of the first occurrence of item within the range of elements in the collection that extends from index to the last element, if found; otherwise, −1.</returns>
        public Int32 IndexOf(MethodParameter obj, int startindex)
        {
            return _parameters.IndexOf(obj, startindex);
        }
        /// <summary>
        /// Searches for the speficied parameter and returns the zero-based index of the first occurrence that within the range of elements in the collection starting at the specified index and contains the specified number of elements.
        /// </summary>
        /// <param name="obj">An element to locate in the <see cref="MethodParameters"/>.</param>
        /// <param name="startindex">The zero-based starting index of the search.</param>
        /// <param name="endindex">The zero-based ending index of the search.</param>
        /// <returns>The zero-based index of the first occurrence of item within the range of elements in the collection starting at index and contains the specified number of elements.</returns>
        public Int32 IndexOf(MethodParameter obj, int startindex, int endindex)
        {
            return _parameters.IndexOf(obj, startindex, endindex);
        }
        /// <summary>
        /// Inserts a new parameter at the specified index.
        /// </summary>
        /// <param name="index">The location to insert the new parameter.</param>
        /// <param name="name">Name of the new parameter.</param>
        public void Insert(Int32 index, String name)
        {
            Insert(index, new MethodParameter(name));
        }
        /// <summary>
        /// Inserts a parameter in the collection at the specified index.
        /// </summary>
        /// <param name="index">The location to insert the new parameter.</param>
        /// <param name="obj">The parameter to insert.</param>
        public void Insert(Int32 index, MethodParameter obj)
        {
            _parameters.Insert(index, obj);
        }

        /// <summary>
        /// Checks if a parameter with the supplied name exists in the collection and then removes it.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        public void Remove(String name)
        {
            Remove(new MethodParameter(name));
        }
        /// <summary>
        /// Removes the parameter from the collection.
        /// </summary>
        /// <param name="obj">The parameter to be removed.</param>
        public void Remove(MethodParameter obj)
        {
            _parameters.Remove(obj);
        }

        internal virtual MethodParameters DeepClone(Method parent)
        {
            return new MethodParameters(this, parent);
        }

        /// <summary>
        /// Gets an array of the parameters types found in this instance.
        /// </summary>
        public virtual Type[] Types
        {
            get
            {
                Int32 i = 0;
                Type[] result = new Type[_parameters.Count];

                IEnumerator<MethodParameter> e = this.GetEnumerator();
                while (e.MoveNext())
                {
                    // Type.GetType resolves the stored type name, and the result is used both as
                    // the reported type and as the target of conversion. Each value whose runtime
                    // type differs is converted in place, so reading this property changes the
                    // parameters it reads.
                    Type paramterType = Type.GetType(e.Current.Type);
                    if (e.Current.Value != null)
                    {
                        Type valueType = e.Current.Value.GetType();
                        if (valueType != paramterType)
                        {
                            // When the value's type differs from the declared type, the declared
                            // type is reported, so the array lines up with the converted values
                            // rather than the raw ones.
                            result[i] = paramterType;

                            // String values first go through the parameter's own text parsing, and
                            // then Convert.ChangeType runs on the result. For example, the text
                            // "5" on a parameter of type Int32 is parsed to 5, and ChangeType then
                            // leaves it as Int32.
                            if (valueType == typeof(string))
                                e.Current.Value = e.Current.GetValueAsObject(paramterType, (string)e.Current.Value);
                            try
                            {
                                e.Current.Value = Convert.ChangeType(e.Current.Value, paramterType);
                            }
                            catch (Exception ex)
                            {
                                // The message is rethrown with the parameter name and its current
                                // value added, so a failed conversion points to the parameter that
                                // caused it. The original exception is not attached as the inner
                                // exception.
                                throw new Exception(string.Format("{0} Parameter Name: '{1}' Value: '{2}'", ex.Message, e.Current.Name, e.Current.Value));
                            }
                        }
                        else
                            result[i] = valueType;
                    }
                    else
                        result[i] = paramterType;
                    // The index advances for every parameter, including those without a value, so
                    // position i here always matches position i in ToObjectArray.
                    i++;
                }

                return result;
            }
        }
        /// <summary>
        /// Gets an array of the parameters objects found in this instance.
        /// </summary>
        public virtual Object[] ToObjectArray
        {
            get
            {
                // Values are read in list order and are not converted here. Read Types first if
                // the values must match the declared types.
                Int32 i = 0;
                Object[] result = new Object[_parameters.Count];

                IEnumerator<MethodParameter> e = this.GetEnumerator();
                while (e.MoveNext())
                {
                    result[i] = e.Current.Value;
                    i++;
                }

                return result;
            }
        }

        #endregion

        #region interface: IEnumerable<T>

        /// <summary>
        /// Returns an enumerator that can iterate through the collection.
        /// </summary>
        /// <returns>A <see cref="IEnumerator{T}"/> that can be used to iterate through the collection.</returns>
        public IEnumerator<MethodParameter> GetEnumerator()
        {
            return _parameters.GetEnumerator();
        }

        #endregion

        #region interface: IEnumerable

        /// <summary>
        /// Returns an enumerator that can iterate through a collection.
        /// </summary>
        /// <returns>An <see cref="IEnumerator"/> that can be used to iterate through the collection.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator walks a snapshot array, so changes made during that loop
            // do not affect it. The generic enumerator walks the live list and throws if the list
            // changes.
            return _parameters.ToArray().GetEnumerator();
        }

        #endregion

        #region interface: IXmlSerializable

        /// <summary>
        /// This method is reserved and should not be used. When implementing the IXmlSerializable interface, you should return null (Nothing in Visual Basic) from this method, and instead, if specifying a custom schema is required, apply the <see cref="XmlSchemaProviderAttribute"/> to the class.
        /// </summary>
        /// <returns> An <see cref="XmlSchema"/> that describes the XML representation of the object that is produced by the <see cref="IXmlSerializable.WriteXml"/> method and consumed by the <see cref="IXmlSerializable.ReadXml"/> method.</returns>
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
            // Nothing is consumed unless the reader sits on the expected start element. An empty
            // element is skipped, leaving the collection unchanged.
            if (reader.IsStartElement(ServiceLookupResource.Parameters))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement();

                    XmlSerializer serializer = SerializerCache.Instance.GetSerializer<MethodParameter>();
                    Type serializedType = typeof(MethodParameter);

                    while (reader.IsStartElement(ServiceLookupResource.Parameter))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            Type type = null;

                            // The optional class attribute selects a subtype serializer. A name
                            // that cannot be resolved, or that resolves to a type which is not a
                            // MethodParameter, is treated as absent.
                            string className = reader.GetAttribute(ServiceLookupResource.Class);
                            if (className != serializedType.AssemblyQualifiedName)
                            {
                                type = className != null ? Type.GetType(className, false) : null;
                                if (type != null && !typeof(MethodParameter).IsAssignableFrom(type))
                                    type = null;
                                // The serializer is replaced only when the resolved type changes,
                                // so runs of the same subtype reuse one cached serializer.
                                if (serializedType != type)
                                {
                                    if (type != null)
                                    {
                                        serializer = SerializerCache.Instance.GetSerializer(type.TypeHandle);
                                        serializedType = type;
                                    }
                                    else if (serializedType != typeof(Property))
                                    {
                                        serializer = SerializerCache.Instance.GetSerializer<MethodParameter>();
                                        serializedType = typeof(MethodParameter);
                                    }
                                }
                            }

                            // Each read item goes through Add, so a duplicate in the XML throws
                            // ArgumentException partway through reading, and the items already
                            // read stay in the collection.
                            this.Add((MethodParameter)serializer.Deserialize(reader));
                        }
                        else
                            reader.Skip();
                    }
                    // The loop stops at the first element that is not a parameter element, and
                    // ReadEndElement then expects the closing tag of the collection.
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
            if (currentType != typeof(MethodParameters))
                writer.WriteAttributeString(ServiceLookupResource.Class, currentType.AssemblyQualifiedName);

            if (this._parameters != null)
            {
                XmlSerializer serializer = SerializerCache.Instance.GetSerializer<MethodParameter>();

                IEnumerator<MethodParameter> e = this.GetEnumerator();
                while (e.MoveNext())
                {
                    // Null entries are written as nothing, so they are gone after a round trip.
                    if (e.Current != null)
                        serializer.Serialize(writer, e.Current);
                }
            }
        }

        #endregion
    }
}
