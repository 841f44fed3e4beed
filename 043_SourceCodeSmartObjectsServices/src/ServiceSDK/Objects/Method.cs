/*
 * Describes one service method: its name, MethodType, metadata, validation rules, filter text,
 * parameters, and input and return property lists. It can also call the CLR method it was
 * reflected from. Instances come from plain constructors, from a MethodInfo carrying a
 * MethodAttribute, from a deep clone, or from XML through ReadXml, and WriteXml writes the same
 * parts back. The reflection constructor records the method name and whether it is static in
 * MetaData.ServiceProperties, and Invoke later reads those entries, so a Method built any other
 * way needs them supplied before Invoke. Child parts keep a Parent back-reference to the owning
 * Method, which the setters assign or the getters fill in lazily.
 */
using System;
using System.Data;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Reflection;

using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
using commonAttrs = SourceCode.SmartObjects.Services.ServiceSDK.Attributes;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
	/// <summary>
	/// A service method
	/// </summary>
	[Serializable, XmlRoot("method")]
	public class Method : MarshalByRefObject, IXmlSerializable
	{
		/// <summary>
		/// Owning collection; only the deep-clone constructor and the Parent property assign it,
		/// and the other constructors leave it null.
		/// </summary>
		private Methods _parent;
		private string _name;
		private MethodType _type;
		private MetaData _metadata;
		private Validation _validation;
		/// <summary>
		/// Raw filter text; ApplyFilter(DataTable) clears it after one use, and ReadXml stores the
		/// whole filter element's markup here.
		/// </summary>
		private string _filter;
		private MethodParameters _parameters;
		private InputProperties _input;
		private ReturnProperties _return;

		#region constructor and factory methods

		/// <summary>
		/// Initializes a new instance of the <see cref="Method"/> class.
		/// </summary>
		public Method() : this(String.Empty)
		{
		}
        /// <summary>
        /// Initializes a new instance of the <see cref="Method"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public Method(string name)
            : this(name, MethodType.Read, new MetaData(), new Validation(), new MethodParameters(), new InputProperties(), new ReturnProperties())
		{
		}

		/// <summary>
		/// Binding flags used when doing reflection
		/// </summary>
		internal BindingFlags flags = BindingFlags.Instance | BindingFlags.Static |
									  BindingFlags.Public | BindingFlags.NonPublic;


        /// <summary>
        /// Initializes a new instance of the <see cref="Method"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <param name="metadata">The metadata.</param>
        /// <param name="validation">The validation.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="inputs">The inputs.</param>
        /// <param name="returns">The returns.</param>
        public Method(string name, MethodType type, MetaData metadata, Validation validation, MethodParameters parameters,
					InputProperties inputs, ReturnProperties returns)
		{
			// Example: new Method("GetItems") reaches here with Type MethodType.Read and five
			// fresh empty parts.
			Name = name;
			Type = type;

            // Null parts are replaced with empty instances, so every part is non-null after this
            // constructor. The Validation, MethodParameters and InputProperties setters also point
            // their part's Parent at this method.
            MetaData = metadata ?? new MetaData();
            Validation = validation ?? new Validation();
            MethodParameters = parameters ?? new MethodParameters();
            InputProperties = inputs ?? new InputProperties();
            ReturnProperties = returns ?? new ReturnProperties();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Method"/> class.
		/// </summary>
		/// <param name="method">The method.</param>
		public Method(MethodInfo method)
			: this(method, false)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Method"/> class.
		/// </summary>
		/// <param name="method">The method.</param>
		/// <param name="inhert">if set to <c>true</c> 
		/// inherit <see cref="MethodAttribute">attributes</see> 
		/// if not found in <paramref name="method"/>.</param>
		public Method(MethodInfo method, bool inhert)
		{
			// Only the first MethodAttribute found is used; with inhert true, attributes inherited
			// from base declarations of the method are included in the search.
			object[] mAttrs = method.GetCustomAttributes(typeof(MethodAttribute), inhert);
			if (mAttrs != null && mAttrs.Length > 0)
			{
				MethodAttribute mAttr = mAttrs[0] as MethodAttribute;
                Name = mAttr.Name;
                Type = mAttr.Type;

				MetaData = new MetaData(mAttr.DisplayName, mAttr.Description);
				// Invoke reads these entries later: "methname" names the method to look up, and
				// "static" decides whether it is called without a target. Example: a static method
				// Load yields methname "Load" and static true.
				MetaData.ServiceProperties.Add("methtype", method.DeclaringType.AssemblyQualifiedName);
				MetaData.ServiceProperties.Add("methname", method.Name);
				MetaData.ServiceProperties.Add("static", method.IsStatic);

				Validation = new Validation();
				// Each name in the attribute's RequiredProperties, Input and Return lists is
				// copied into the matching collection in the same order.
				foreach(string required in mAttr.RequiredProperties)
				{
					Validation.RequiredProperties.Add(required);
				}

				// The parameter collection is built from the same reflected method, passing on the
				// same inherit choice.
				MethodParameters = new MethodParameters(method, inhert);

				InputProperties = new InputProperties();
				foreach(string input in mAttr.Input)
				{
					InputProperties.Add(input);
				}

				ReturnProperties = new ReturnProperties();
				foreach(string ret in mAttr.Return)
				{
					ReturnProperties.Add(ret);
				}
			}
            else
            {
                // Without the attribute, the method is left with a null name and null parts, and
                // Type stays at its default value, so a null Name marks a method that carried no
                // attribute.
                Name = null;
                MetaData = null;
                Validation = null;
                MethodParameters = null;
                InputProperties = null;
                ReturnProperties = null;
            }
		}
        #region DeepClone Helpers

        /// <summary>
        /// Initializes a new instance of the <see cref="Method"/> class.
        /// </summary>
        /// <param name="progenitor">The progenitor to deep clone.</param>
        /// <param name="parent">The parent.</param>
        protected Method(Method progenitor, Methods parent)
        {
            // A null progenitor is rejected before any field is assigned.
            if (progenitor == null)
            {
                throw new ArgumentNullException(nameof(progenitor));
            }
            // The parent passed in becomes the clone's owner, not the progenitor's parent.
            _parent = parent;
            // copy property reference types deep

            _name = progenitor._name;
            _type = progenitor._type;
            _filter = progenitor._filter;
            // Metadata is cloned without a parent. Parameters, input, return and validation are
            // cloned with this new instance as parent, so their back-references point to the clone
            // rather than to the progenitor.
            if (progenitor._metadata != null)
            {
                _metadata = progenitor._metadata.DeepClone();
            }
            if (progenitor._parameters != null)
            {
                _parameters = progenitor._parameters.DeepClone(this);
            }
            if (progenitor._input != null)
            {
                _input = progenitor._input.DeepClone(this);
            }
            if (progenitor._return != null)
            {
                _return = progenitor._return.DeepClone(this);
            }
            if (progenitor._validation != null)
            {
                _validation = progenitor._validation.DeepClone(this);
            }
        }
        #endregion

		#endregion constructor and factory methods

		#region Properties
		/// <summary>
		/// The Methods class that this method belongs to
		/// </summary>
		public Methods Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}

		/// <summary>
		/// The name of the method
		/// </summary>
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// The type of method (whether it is read or write for example)
		/// </summary>
		public MethodType Type
		{
			get { return _type; }
			set { _type = value; }
		}

		/// <summary>
		/// Defines the meta data for <see cref="Method"/>
		/// </summary>
		public MetaData MetaData
		{
			get { return _metadata; }
			set { _metadata = value; }
		}

		/// <summary>
		/// A list of properties that must be mapped for this method to function correctly
		/// </summary>
		public Validation Validation
		{
			get
			{
				// The getter repairs a missing back-reference on first read, for a part that was
				// built without a parent.
				if (_validation != null && _validation.Parent == null) { _validation.Parent = this; }
				return _validation;
			}
			set
			{
				// Assigning null clears the part without touching any parent.
				if (value != null) { value.Parent = this; }
				_validation = value;
			}
		}

        /// <summary>
        /// Gets or sets the method parameters.
        /// </summary>
        /// <value>The method parameters.</value>
        public MethodParameters MethodParameters
		{
			get
			{
				if (_parameters != null && _parameters.Parent == null) { _parameters.Parent = this; }
				return _parameters;
			}
			set
			{
				if (value != null) { value.Parent = this; }
				_parameters = value;
			}
		}

		/// <summary>
		/// Defines the filter that can be applied to a method.
		/// </summary>
		public string Filter
		{
			get { return _filter; }
			set { _filter = value; }
		}

		/// <summary>
		/// Defines the properties which will be returned indirectly in a return.
		/// </summary>
		public InputProperties InputProperties
		{
			get
			{
				if (_input != null && _input.Parent == null) { _input.Parent = this; }
				return _input;
			}
			set
			{
				if (value != null) { value.Parent = this; }
				_input = value;
			}
		}

		/// <summary>
		/// Defines the properties which will be returned.
		/// </summary>
		public ReturnProperties ReturnProperties
		{
			get
			{
				if (_return != null && _return.Parent == null) { _return.Parent = this; }
				return _return;
			}
			// Unlike the other part setters, this one leaves the assigned object's Parent alone;
			// the getter fills it in on first read if it is still null.
			set { _return = value; }
		}
		#endregion Properties

		#region Internal methods
		internal string Class
		{
			get
			{
				// Returns null for a plain Method, so WriteXml omits the class attribute; a
				// subclass reports its assembly-qualified name.
				Type t = GetType();
				return t == typeof(Method) ? null : t.AssemblyQualifiedName;
			}
		}

		internal void Merge(Method source)
		{
			// Merging from null does nothing.
			if (source == null) { return; }

			// The source wins for the reflection flags, for the name when it is set, and always
			// for the type. MetaData and Validation are merged into the existing parts, with empty
			// ones created first. Parameters, input and return lists and the filter are left as
			// they were.
			flags = source.flags;
			if (source._name != null) { _name = source._name; }
			_type = source._type;
			if (source._metadata != null)
			{
				if (_metadata == null) { _metadata = new MetaData(); }

				MetaData.Merge(source._metadata);
			}
			if (source.Validation != null)
			{
				if (_validation == null) { _validation = new Validation(); }
				Validation.Merge(source._validation);
			}
		}
		#endregion Internal methods

		#region object overrides
		/// <summary>
		/// Serves as a hash function for a particular type. 
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		public override int GetHashCode()
		{
			// Identity is the name alone, so two methods with the same name hash and compare equal
			// whatever their other parts hold.
			return Name.GetHashCode();
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> 
		/// is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object"/>
		/// to compare with the current <see cref="T:System.Object"/>.</param>
		/// <returns>
		/// true if the specified <see cref="T:System.Object"/> is 
		/// equal to the current <see cref="T:System.Object"/>; 
		/// otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			// Against a non-Method, the name is compared with that object, so a method named
			// "GetItems" equals the string "GetItems".
			return (obj is Method) ? Name.Equals(((Method) obj).Name) : Name.Equals(obj);
		}

		#endregion object overrides

		#region public methods

		/// <summary>
		/// Gets the sql filter.
		/// </summary>
		public SqlFilter SqlFilter => string.IsNullOrEmpty(Filter) ? null : new SqlFilter(Filter);

        /// <summary>
        /// Applies the filter.
        /// </summary>
        /// <param name="tbl">The TBL.</param>
        public virtual DataRow[] ApplyFilter(DataTable tbl)
		{
			// The stored filter is used once and then cleared, so a second call on the same method
			// returns every row.
			DataRow[] ds = ApplyFilter(tbl, SqlFilter);
			_filter = null;
			return ds;
		}

        /// <summary>
        /// Applies the filter.
        /// </summary>
        /// <param name="tbl">The TBL.</param>
        /// <param name="sqlFilter">The sql filter.</param>
        public virtual DataRow[] ApplyFilter(DataTable tbl, SqlFilter sqlFilter)
		{
			// With no filter, DataTable.Select() returns all rows; otherwise the filter's text is
			// used as the Select expression.
			return sqlFilter == null ? tbl.Select() : tbl.Select(sqlFilter.ToString());
		}

        /// <summary>
        /// Data binds the specified source TBL.
        /// </summary>
        /// <param name="sourceTbl">The source TBL.</param>
        public void DataBind(DataTable sourceTbl)
		{
			// Each parameter receives the same source table, in collection order.
			foreach(MethodParameter mp in MethodParameters)
			{
				mp.BindProperty(sourceTbl);
			}
		}

        /// <summary>
        /// Sets the filter.
        /// </summary>
        /// <param name="target">The target.</param>
        public virtual Type SetFilter(object target)
		{
			// The runtime type is returned so that Invoke can reuse it for its method lookup.
			Type t = target.GetType();
			if (!String.IsNullOrEmpty(Filter))
			{
				// Because of flags, the property may be public or non-public and instance or
				// static; a type without that property is skipped silently by the null-conditional
				// call.
				PropertyInfo p = t.GetProperty(ServiceLookupResource.TargetFilter, flags);
				p?.SetValue(target, Filter, null);
			}
			return t;
		}

        /// <summary>
        /// Invokes the specified target.
        /// </summary>
        /// <param name="target">The target.</param>
        public virtual object Invoke(object target)
		{
			// The filter is pushed onto the target first, so the invoked method can see it.
			Type t = SetFilter(target);

			var methtype = (string)MetaData.ServiceProperties["methtype"];
			var methname = (string)MetaData.ServiceProperties["methname"];
			// The overload is chosen by the stored name and the parameter types, and is looked up
			// on the target's runtime type.
			MethodInfo m = t.GetMethod(methname, MethodParameters.Types);
			// For a static method, null is passed as the target; the arguments come from
			// MethodParameters.ToObjectArray.
			return (bool)MetaData.ServiceProperties["static"]
							? m.Invoke(null, MethodParameters.ToObjectArray)
							: m.Invoke(target, MethodParameters.ToObjectArray);
		}
		#endregion public methods

		#region internal methods
		internal virtual Method DeepClone(Methods parent)
		{
			// The clone gets the given parent, and the protected constructor deep-copies every
			// part.
			return new Method(this, parent);
		}
		#endregion internal methods

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			throw new Exception("The method or operation is not implemented.");
		}

        /// <summary>
        /// Reads the XML.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void ReadXml(XmlReader reader)
		{
			// Only a method element is read. Anything else is left unread, and an empty method
			// element is skipped whole, leaving this instance unchanged.
			if (reader.IsStartElement(ServiceLookupResource.Method))
			{
				if (!reader.IsEmptyElement)
				{
					Name = reader.GetAttribute(ServiceLookupResource.Name);

					// The type attribute is parsed ignoring case, which accepts the lower-case
					// form WriteXml emits; when the attribute is missing, the current Type is
					// kept.
					string type = reader.GetAttribute(ServiceLookupResource.Type);
					if (!String.IsNullOrEmpty(type))
					{
						Type = (MethodType) Enum.Parse(typeof(MethodType), type, true);
					}
					reader.ReadStartElement(ServiceLookupResource.Method);

					// Children are expected in the order metadata, validation, filter, parameters,
					// input, return, and each check looks only at the current node. A missing
					// metadata, validation or parameters element sets that part to null, while a
					// missing input or return element keeps the current value.
					if (reader.IsStartElement(ServiceLookupResource.MetaData))
					{
						XmlSerializer meta = SerializerCache.Instance.GetSerializer<MetaData>();
						MetaData = (MetaData) meta.Deserialize(reader);
					}
					else { MetaData = null; }
					if (reader.IsStartElement(ServiceLookupResource.Validation))
					{
						XmlSerializer valid = SerializerCache.Instance.GetSerializer<Validation>();
						Validation = (Validation) valid.Deserialize(reader);
					}
					else { Validation = null; }
					if (reader.IsStartElement(ServiceLookupResource.Filter))
					{
						if (!reader.IsEmptyElement)
						{
							// ReadOuterXml keeps the filter element's own tags in the stored
							// string and moves the reader past the element.
							_filter = reader.ReadOuterXml();
						}
						else
						{
							reader.Skip();
						}
					}

					if (reader.IsStartElement(ServiceLookupResource.Parameters))
					{
						Type objType = null;
						// A class attribute naming a loadable type selects that type's serializer;
						// an unknown or missing class falls back to MethodParameters.
						string className = reader.GetAttribute(ServiceLookupResource.Class);
						if (className != null) { objType = System.Type.GetType(className, false); }

						XmlSerializer pameters = SerializerCache.Instance.GetSerializer(objType?.TypeHandle ?? typeof(MethodParameters).TypeHandle);
						MethodParameters = (MethodParameters) pameters.Deserialize(reader);
					}
					else { MethodParameters = null; }

					if (reader.IsStartElement(ServiceLookupResource.Input))
					{
						XmlSerializer input = SerializerCache.Instance.GetSerializer<InputProperties>();
						InputProperties = (InputProperties) input.Deserialize(reader);
					}

					if (reader.IsStartElement(ServiceLookupResource.Return))
					{
						XmlSerializer p = SerializerCache.Instance.GetSerializer<ReturnProperties>();
						ReturnProperties = (ReturnProperties) p.Deserialize(reader);
					}

					// Consumes the closing method tag, so the reader ends up positioned after this
					// element.
					reader.ReadEndElement();
				}
				else { reader.Skip(); }
			}
		}

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void WriteXml(XmlWriter writer)
		{
			// The writer is already inside the method element, so the attributes come first,
			// followed by the child elements in the order ReadXml looks for them.
			string cls = Class;
			if (cls != null)
			{
				writer.WriteAttributeString(ServiceLookupResource.Class, cls);
			}
			writer.WriteAttributeString(ServiceLookupResource.Name, Name);
			// Example: MethodType.Read is written as "read".
			writer.WriteAttributeString(ServiceLookupResource.Type, 
                Enum.GetName(typeof(MethodType), Type).ToLowerInvariant());

			if (MetaData != null)
			{
				XmlSerializer meta = SerializerCache.Instance.GetSerializer<MetaData>();
				meta.Serialize(writer, MetaData);
			}
			if (Validation != null)
			{
				XmlSerializer valid = SerializerCache.Instance.GetSerializer<Validation>();
				valid.Serialize(writer, Validation);
			}
			if (MethodParameters != null)
			{
				// Parameters are always written with the MethodParameters serializer, whatever
				// their runtime type.
				XmlSerializer p = SerializerCache.Instance.GetSerializer<MethodParameters>();
				p.Serialize(writer, MethodParameters);
			}
			if (InputProperties != null)
			{
				XmlSerializer input = SerializerCache.Instance.GetSerializer<InputProperties>();
				input.Serialize(writer, InputProperties);
			}
			if (ReturnProperties != null)
			{
				XmlSerializer p = SerializerCache.Instance.GetSerializer<ReturnProperties>();
				p.Serialize(writer, ReturnProperties);
			}
		}
		#endregion IXmlSerializable Members
	}
}
