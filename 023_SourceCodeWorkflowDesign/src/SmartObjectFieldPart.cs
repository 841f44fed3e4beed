namespace SourceCode.Workflow.Design
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Xml;
	using System.Diagnostics;

	using SourceCode.Workflow.Authoring;
	using SourceCode.Framework.Collections;
	using SourceCode.Framework;
	using SourceCode.Framework.Data;

	using SourceCode.Workflow.Design.Associations;
	using SourceCode.Workflow.Design.Filters;
	using SourceCode.SmartObjects.Client;
	using SourceCode.Configuration;
	using SourceCode.SmartObjects.Authoring;
	using SourceCode.Workflow.Design.SmartFormat;

	/// <summary>
	/// Smrt K2Part used for when using the SmartFormat Wizard
	/// </summary>
	public partial class SmartObjectFieldPart : K2FieldPart, ISmartFormat, IWizardConfigurable
	{
		#region Ctors
		/// <summary>
		/// Default Constructor used for deserialization
		/// </summary>
		public SmartObjectFieldPart()
			: base()
		{
			Value = this.GetType();
			IsList = IsListMethod;
		}
		/// <summary>
		/// Constructor used for backwards configuration support
		/// </summary>
		/// <param name="properties"><see cref="SmartFormatProperties"/> for this <see cref="SmartObjectFieldPart"/></param>
		public SmartObjectFieldPart(SmartFormatProperties properties)
			: this()
		{
			this.Properties = properties;
			Value = this.GetType();
			IsList = IsListMethod;
		}
		/// <summary>
		/// Constructor used for initializing this SmartObjectFieldPart
		/// </summary>
		/// <param name="smartObject"><see cref="SmartObject"/> to be used</param>
		/// <param name="methodName">Method to be called</param>
		/// <param name="isListMethod">Method is a List method or not</param>
		public SmartObjectFieldPart(SmartObject smartObject, string methodName, bool isListMethod)
			: this()
		{
			Initialize(smartObject, methodName, isListMethod);
		}
		/// <summary>
		/// Constructor used for initializing this SmartObjectFieldPart
		/// </summary>
		/// <param name="smartObject">SmartObject to be used</param>
		public SmartObjectFieldPart(SmartObject smartObject)
			: this()
		{
			Initialize(smartObject);
		}

		/// <summary>
		/// Serialization Method name
		/// </summary>
		protected override string SerializationName { get { return "SOFieldPart"; } }

		private const string _resolverId = "59F5D9BC-3B14-45ca-9C94-6FCB3C4D862F";
		/// <summary>
		/// Resolver Id
		/// </summary>
		protected override string ResolverId { get { return _resolverId; } }

		private SmartFormatProperties _properties;
		private bool _hideSelectedReturnInText;
		#endregion

		#region Serialization

		/// <summary>
		/// Save K2Part
		/// </summary>
		/// <param name="content"><see cref="ISerializationInfo"/> to save in</param>
		protected override void OnSave(ISerializationInfo content)
		{
			// ValueType is worked out again from the selected returns on every save, so it stays
			// in line with the current selection.
			ValueType = GetValueType();

			base.OnSave(content);
			if (_properties != null)
				content.SetProperty("Properties", _properties);

			if (_hideSelectedReturnInText)
				content.SetProperty("HideSelectedReturnInText", _hideSelectedReturnInText);

			if (Filter != null)
				content.SetProperty("Filter", Filter);

			if (_orderBy.HasValue)
				content.SetProperty("OrderBy", _orderBy.Value);

			if (!string.IsNullOrEmpty(_orderByPropertyName))
				content.SetProperty("OrderByPropertyName", _orderByPropertyName);

			// SingleItemIndex is written only for the Index option. With any other option, a stale
			// index field is not persisted.
			if (_singleItemOption != SingleItemOption.None)
			{
				content.SetProperty("SingleItemOption", _singleItemOption);
				if (_singleItemOption == SingleItemOption.Index)
					content.SetProperty("SingleItemIndex", _singleItemIndex);
			}

			if (_isListOptionsSet)
				content.SetProperty("IsListOptionsSet", _isListOptionsSet);
		}

		/// <summary>
		/// Clone K2Part
		/// </summary>
		/// <returns>Reference to this K2Part</returns>
		public override T Clone<T>()
		{
			SmartObjectFieldPart o = base.Clone<SmartObjectFieldPart>();
			if (_properties != null)
				o.Properties = _properties.Clone<SmartFormatProperties>();
			if (_hideSelectedReturnInText)
				o.HideSelectedReturnInText = _hideSelectedReturnInText;
			if (Filter != null)
				o.Filter = Filter.Clone<MethodFilter>();

			// OrderBy and SingleItemOption are copied without conditions because null and None are
			// also meaningful values that the clone has to keep.
			o.SingleItemOption = this.SingleItemOption;
			o.OrderBy = OrderBy;
			if (!string.IsNullOrEmpty(OrderByPropertyName))
				o.OrderByPropertyName = OrderByPropertyName;

			if (SingleItemIndex != null)
				o.SingleItemIndex = SingleItemIndex.Clone<K2Field>();

			o.IsListOptionsSet = IsListOptionsSet;

			o.ValueType = GetValueType();
			return o as T;
		}

		/// <summary>
		/// Load K2Part
		/// </summary>
		/// <param name="content"><see cref="ISerializationInfo"/> to save in</param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("Properties"))
				Properties = (SmartFormatProperties)content.GetPropertyAsPersistableObject("Properties");
			if (content.HasProperty("HideSelectedReturnInText"))
				HideSelectedReturnInText = content.GetPropertyAsBoolean("HideSelectedReturnInText");

			// Parts saved before serialization version 4 kept list filtering as optional inputs.
			// For those, the inputs are turned into a Filter and the list options are marked as
			// set. This runs before the Filter property is read, so a Filter that was actually
			// saved still replaces the migrated one.
			if (IsListMethod && content.Version < 4)
			{
				MigrateFiltersToInputs();
				IsListOptionsSet = true;
				SingleItemOption = SingleItemOption.None;
			}

			if (content.HasProperty("Filter"))
				Filter = (MethodFilter)content.GetPropertyAsPersistableObject("Filter");

			if (content.HasProperty("OrderBy"))
				OrderBy = (OrderByDirection)content.GetPropertyAsEnum("OrderBy", typeof(OrderByDirection));

			if (content.HasProperty("OrderByPropertyName"))
				OrderByPropertyName = content.GetPropertyAsString("OrderByPropertyName");

			if (content.HasProperty("SingleItemOption"))
				SingleItemOption = (SingleItemOption)content.GetPropertyAsEnum("SingleItemOption", typeof(SingleItemOption));

			if (content.HasProperty("SingleItemIndex"))
				SingleItemIndex = (K2Field)content.GetPropertyAsPersistableObject("SingleItemIndex");

			if (content.HasProperty("IsListOptionsSet"))
				IsListOptionsSet = content.GetPropertyAsBoolean("IsListOptionsSet");

			// Value is reset to this part's type after base.OnLoad, which may have overwritten it
			// with loaded content.
			Value = this.GetType();
		}
		#endregion

		#region Validation
		/// <summary>
		/// Validate K2Part
		/// </summary>
		/// <returns><see cref="ValidationErrorCollection"/> of messages</returns>
		protected override ValidationErrorCollection Validate()
		{
			ValidationErrorCollection errors = base.Validate();

			// An empty Guid means the part has not been configured yet, so only the base
			// validation errors are reported.
			if (SmartObjectGuid.Equals(Guid.Empty)) //not configured, don't do validation
				return errors;

			bool found = false, methodFound = false;
			string methodName = K2Field.IsNullOrEmpty(MethodName) == false ? MethodName.DesignTimeValue : null;

			//only validation for the method used....
			IServiceProvider container = FindContainerOfType<IServiceProvider>();
			if (container == null)
				return errors;

			IEnvironment environment = container.GetService(typeof(IEnvironment)) as IEnvironment;
			if (environment == null)
				return errors;

			//first check local project....
			foreach (IProject project in environment.Projects)
			{
				// Open projects are searched first, and the server is only queried if no local
				// definition has the same Guid. A local definition therefore wins even when the
				// server copy has different methods.
				SmartObjectDefinition[] sos = project.FindFilesOfType<SmartObjectDefinition>(true);
				if (sos != null)
				{
					foreach (SmartObjectDefinition so in sos)
					{
						if (so.Guid == SmartObjectGuid)
						{
							found = true;
							// With no method name, the part is configured for the object only, so
							// finding the object is enough.
							if (string.IsNullOrEmpty(methodName) == false)//validate method
							{
								methodFound = so.Methods.Contains(methodName);
								break;
							}
							else
							{
								methodFound = true;
								break;
							}
						}
					}
				}
				if (found)
					break;
			}

			if (!found)
			{//check the server....
				//Grab information from server
				SmartObjectClientServer service = new SmartObjectClientServer();
				using (SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection connection = service.CreateConnection())
				{
					//open the connection....
					connection.Open(Server.DesignTimeValue);
					// A failed server lookup is swallowed and treated as "not found", so
					// validation reports a missing object instead of throwing. Errors from opening
					// the connection are not caught here.
					SmartObject so = null;
					try
					{
						so = service.GetSmartObject(SmartObjectGuid);
					}
					catch
					{ }
					if (so != null)
					{
						found = true;
						if (string.IsNullOrEmpty(methodName) == false)//validate method
						{
							foreach (SmartMethodBase sm in so.AllMethods)
							{
								if (sm.Name.Equals(methodName))
								{
									methodFound = true;
									break;
								}
							}
						}
						else
							methodFound = true;
					}
				}
			}

			// The object name and activity name used in the error message are only looked up when
			// something is missing. The name is taken from the nearest association alias, then
			// from the owning activity item (prefixed with its default activity name), then from
			// the process dependency. It stays null if none of these is found.
			if (!found || !methodFound)
			{
				string activityItemName = null;

				Associations.Association parentAssociation = Container.FindContainerOfType<Associations.Association>();
				if (parentAssociation != null)
				{
					activityItemName = parentAssociation.AliasName;
				}
				else
				{
					// Find the Default Activity Item that owns this Method Configuration.
					ExecutableItem parentItem = FindContainerOfType<ExecutableItem>();

					if (parentItem != null && parentItem.Parent != null)
					{
						activityItemName = parentItem.Parent.Name;
						if (((PersistableObject)parentItem.Parent).Container != null &&
							((PersistableObject)parentItem.Parent).Container is DefaultActivity)
							activityItemName = ((DefaultActivity)(((PersistableObject)parentItem.Parent).Container)).Name + " - " + activityItemName;
					}
					else
					{
						ProcessDependency parentDependency = FindContainerOfType<ProcessDependency>();
						if (parentDependency != null)
						{
							activityItemName = parentDependency.Name;
						}
					}
				}

				// Because methodFound is only set once found is true, this pair of checks covers
				// every failure case: either the object is missing, or the object exists but the
				// method does not.
				if (!found && !methodFound)
				{
					errors.Add(new ValidationError(string.Format(Resources.SmartObjectFieldPart_SmartObjectNotFoundError, DisplayName.Text, activityItemName), this));
				}
				else if (found && !methodFound)
				{
					errors.Add(new ValidationError(string.Format(Resources.SmartObjectFieldPart_SmartObjectMethodNotFoundError, MethodDisplayName.Text, Name.Text, activityItemName), this));
				}
			}

			return errors;
		}

		private void MigrateFiltersToInputs()
		{
			bool migrated = false;
			SourceCode.Workflow.Design.Filters.MethodFilter filter = new MethodFilter();
			filter.Items = new MethodFilterItemCollection();
			// Only optional inputs whose first value has at least one part become filter
			// conditions. Required or empty inputs are left as inputs.
			foreach (string key in Properties.Inputs.Keys)
			{
				Input input = Properties.Inputs[key];
				if (input.IsRequired == false && input.Values.Count > 0 && input.Values[0] != null && input.Values[0].Parts.Count > 0)
				{
					// The conditions are joined with And operators placed between them, never in
					// front of the first one. For example, inputs A and B produce "A = x And B =
					// y". If no input qualifies, the Filter still gets an empty item collection
					// rather than staying null.
					if (migrated)
						filter.Items.Add(new FilterOperatorItem(FilterOperator.And));
					else
						migrated = true;

					//add property
					SourceCode.Workflow.Design.SmartFormat.Filters.SmartObjectPropertyFieldPart propertyPart = new SourceCode.Workflow.Design.SmartFormat.Filters.SmartObjectPropertyFieldPart();
					propertyPart.Name = input.Name;
					propertyPart.Type = GetPropertyType(input.Type);
					propertyPart.ParentPart = this;

					FilterValue val = new FilterValue();
					val.Left = new K2Field(propertyPart);
					val.Operation = FilterOperation.Equals;
					// The input's first value is cloned so that the filter does not share a
					// K2Field instance with Properties.Inputs.
					val.Right = input.Values[0].Clone<K2Field>();

					filter.Items.Add(val);
				}
			}

			Filter = filter;
		}

		/// <summary>
		/// Maps a stored type name to PropertyType. A null, empty or unparsable name falls back to
		/// Text instead of throwing during the load migration.
		/// </summary>
		private PropertyType GetPropertyType(string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				try
				{
					return (PropertyType)Enum.Parse(typeof(PropertyType), value);
				}
				catch
				{
				}
			}
			return PropertyType.Text;
		}
		#endregion

		#region Overrides

		/// <summary>
		/// SmartObjects are only valid at runtime so do not allow people to put logic in the Process that would require the use of a SmartObject
		/// </summary>
		public override string DesignTimeValue { get { return Resources.lblRuntimeOnly; } }

		/// <summary>
		/// Description of K2Part
		/// </summary>
		public override string Description
		{
			get
			{
				try
				{
					// If no return is selected, the loop leaves selected pointing at the last
					// return it visited, so the description shows that return rather than the
					// empty marker. Any exception while building the text gives a fixed fallback
					// string.
					Return selected = null;

					//find a selected return
					if (this.Properties != null)
					{
						foreach (string key in this.Properties.Returns.Keys)
						{
							selected = this.Properties.Returns[key];
							if (selected.IsSelected)
								break;
						}
					}

					return string.Format(Resources.SmartObjectFieldPartDescription,
						new object[]{
									Environment.NewLine,
									Name == null ? Resources.DesignTimeValueEmpty : Name.DesignTimeValue,
									MethodDisplayName == null ? Resources.DesignTimeValueEmpty : MethodDisplayName.DesignTimeValue,
									selected == null ? Resources.DesignTimeValueEmpty : selected.Name,
									selected == null ? Resources.DesignTimeValueEmpty : selected.Type});
				}
				catch
				{
					return "No Description";
				}
			}
		}
		private string GetFriendlyType(Type type)
		{
			if (type == typeof(string))
				return "Text";
			else if (type == typeof(int) || type == typeof(long))
				return "Number";
			else if (type == typeof(Guid))
				return "Guid";
			else if (type == typeof(decimal))
				return "Decimal";
			else if (type == typeof(System.DateTime))
				return "DateTime";
			else if (type == typeof(bool))
				return "YesNo";
			else if (type == typeof(byte[]))
				return "File";
			return "Text";
		}

		/// <summary>
		/// Text for K2Part
		/// </summary>
		public override string Text
		{
			get
			{
				string text = string.Empty;

				if (!K2Field.IsNullOrEmpty(DisplayName))
					text = DisplayName.DesignTimeValue;
				else if (!K2Field.IsNullOrEmpty(Name))
					text = Name.DesignTimeValue;

				if (!K2Field.IsNullOrEmpty(MethodDisplayName))
					text += "." + MethodDisplayName.DesignTimeValue;
				if (!_hideSelectedReturnInText)
				{
					string delimiter = ".";
					// Selected returns are added after the method name, the first with "." and the
					// rest with " & ". For example, two returns Id and Name give "Obj.Method.Id &
					// Name".
					foreach (var result in GetSelectedReturn)
					{
						if (result != null)
							text += delimiter + result.DisplayName.ToString();
						delimiter = " & ";
					}
				}
				return text;
			}
		}

		#endregion

		#region Run-Time

		/// <summary>
		/// Get RunTime Data
		/// </summary>
		/// <returns>RunTime Data</returns>
		public override string OnGetGetRuntimeData()
		{
			return OnGetGetRuntimeData(string.Empty);
		}

		/// <summary>
		/// Get RunTime Data with the specified client <see cref="SourceCode.SmartObjects.Client.Filter"/>. Typically used for when executing at runtime.
		/// </summary>
		/// <param name="clientFilterXml">Client <see cref="Filter"/> to be used during runtime</param>
		/// <returns>RunTimeData</returns>
		public string OnGetGetRuntimeData(string clientFilterXml)
		{
			// Properties.GetRuntimeData is expected to contain a closing Properties tag. The
			// filter and list-options XML are spliced in just before its last occurrence, so they
			// end up as children of that element. If the tag were missing, LastIndexOf would
			// return -1 and Insert would throw.
			string propertiesData = Properties.GetRuntimeData();
			int postIndex = propertiesData.LastIndexOf("</Properties>");
			if (Filter != null)
			{
				// A configured MethodFilter always takes precedence over the client filter XML
				// passed in, so the caller's filter is ignored whenever Filter is set.
				clientFilterXml = GetFilterRuntimeData(Filter);
			}
			if (!string.IsNullOrEmpty(clientFilterXml))
			{
				propertiesData = propertiesData.Insert(postIndex, clientFilterXml);
			}

			string listOptions = GetListOptionsData();
			if (!string.IsNullOrEmpty(listOptions))
			{
				// The index is taken again because inserting the filter XML moved the closing tag.
				// Reusing the first index would put the list options inside the filter markup.
				postIndex = propertiesData.LastIndexOf("</Properties>");
				propertiesData = propertiesData.Insert(postIndex, listOptions);
			}

			return propertiesData;
		}

		/// <summary>
		/// Get the runtime data for only the List Options as configured
		/// </summary>
		/// <returns>Runtime data</returns>
		public string GetListOptionsData()
		{
			// ConformanceLevel.Auto lets the writer produce a fragment without an XML declaration
			// so that it can be spliced into the properties XML. A ListOptions element is always
			// written, even when empty, so callers always get a non-empty string.
			StringBuilder builder = new StringBuilder();

			XmlWriterSettings settings = new XmlWriterSettings();
			try
			{
				settings.ConformanceLevel = ConformanceLevel.Auto;
				using (XmlWriter writer = XmlWriter.Create(builder, settings))
				{
					writer.WriteStartElement("ListOptions");
					if (OrderBy.HasValue)
						writer.WriteElementString("OrderBy", OrderBy.Value.ToString());
					if (!string.IsNullOrEmpty(OrderByPropertyName))
						writer.WriteElementString("OrderByPropertyName", OrderByPropertyName.ToString());
					if (SingleItemOption != SingleItemOption.None)
						writer.WriteElementString("SingleItemOption", SingleItemOption.ToString());
					if (SingleItemIndex != null)
						writer.WriteElementString("SingleItemIndex", GetFieldRuntimeData(SingleItemIndex));
					writer.WriteEndElement();
					writer.Flush();
				}
				return builder.ToString();
			}
			finally
			{
				builder = null;
				settings = null;
			}
		}

		/// <summary>
		/// Set RunTimeData
		/// </summary>
		public override string OnGetSetRuntimeData()
		{
			return Properties.GetRuntimeData();
		}
		#endregion

		#region Dispose Support

		/// <summary>
		/// Dispose (overridden).
		/// </summary>
		/// <param name="disposing">Whether the instance is disposing.</param>
		protected override void Dispose(bool disposing)
		{
			// Owned objects are disposed only on explicit disposal, but the references are cleared
			// on both paths so that later access finds them null.
			if (disposing)
			{
				if (_properties != null)
					_properties.Dispose();
				if (_definition != null)
					_definition.Dispose();
				if (_filter != null)
					_filter.Dispose();
				if (_singleItemIndex != null)
					_singleItemIndex.Dispose();
			}
			_singleItemIndex = null;
			_properties = null;
			_definition = null;
			_filter = null;
			base.Dispose(disposing);
		}

		#endregion


		private bool _isListOptionsSet = false;
		/// <summary>
		/// Gets or sets whether the List Options have been set or not
		/// </summary>
		public bool IsListOptionsSet
		{
			get
			{
				return _isListOptionsSet;
			}
			set
			{
				OnNotifyPropertyChanged("IsListOptionsSet", ref _isListOptionsSet, value);
			}
		}

		private OrderByDirection? _orderBy = null;
		/// <summary>
		/// Gets or sets the Order By direction (if configured/required)
		/// </summary>
		public OrderByDirection? OrderBy
		{
			get
			{
				return _orderBy;
			}
			set
			{
				OnNotifyPropertyChanged("OrderBy", ref _orderBy, value);
			}
		}

		private string _orderByPropertyName = null;
		/// <summary>
		/// Gets or sets the Order By property (if configured/required)
		/// </summary>
		public string OrderByPropertyName
		{
			get
			{
				return _orderByPropertyName;
			}
			set
			{
				OnNotifyPropertyChanged("OrderByPropertyName", ref _orderByPropertyName, value);
			}
		}

		private SingleItemOption _singleItemOption = SingleItemOption.None;
		/// <summary>
		/// Gets or sets the Single Item option (None, Random, First, Last, Index)
		/// </summary>
		public SingleItemOption SingleItemOption
		{
			get
			{
				return _singleItemOption;
			}
			set
			{
				OnNotifyPropertyChanged("SingleItemOption", ref _singleItemOption, value);
			}
		}

		private K2Field _singleItemIndex = null;
		/// <summary>
		/// Gets or sets the <see cref="K2Field"/> that is used to determine which item will be returned. Only valid if <see cref="SingleItemOption"/> is set to SingleItemOption.Index
		/// </summary>
		public K2Field SingleItemIndex
		{
			get
			{
				return _singleItemIndex;
			}
			set
			{
				OnNotifyPropertyChanged("SingleItemINdex", ref _singleItemIndex, value);
			}
		}

		private MethodFilter _filter;
		/// <summary>
		/// Gets or sets the <see cref="MethodFilter"/> to be used for this <see cref="SmartObjectFieldPart"/> if the method is a List method.
		/// </summary>
		public MethodFilter Filter
		{
			get
			{
				return _filter;
			}
			set
			{
				OnNotifyPropertyChanged("Filter", ref _filter, value);
			}
		}

		/// <summary>
		/// Locals
		/// </summary>
		public Guid SmartObjectGuid
		{
			get
			{
				// A missing Guid local is filled with an empty Guid before it is read, because the
				// indexer and the Guid constructor would otherwise fail. After disposal the local
				// is not recreated.
				if (!IsDisposed && Properties != null && Properties.Locals != null && !Properties.Locals.ContainsKey("Guid")) //This will fix any undo/redo after a dispose....
					SmartObjectGuid = new Guid();
				return Properties != null && Properties.Locals != null ? new Guid(Properties.Locals["Guid"].Value.DesignTimeValue) : Guid.Empty;
			}
			set
			{
				Properties.Locals["Guid"] = new Local("Guid", new K2Field(new ValueTypePart(value.ToString())));
			}
		}

		/// <summary>
		/// Locals
		/// </summary>
		public K2Field Name
		{
			get
			{
				// When Properties or Locals is null, each of these Locals getters returns null,
				// apart from SmartObjectGuid, which returns an empty Guid, and IsListMethod, which
				// returns false. Before that check, though, the ContainsKey call here reads
				// Properties.Locals directly.
				if (!IsDisposed && Properties.Locals.ContainsKey("Name") == false) //This will fix any undo/redo after a dispose....
					Name = new K2Field();
				return Properties != null && localsType != null ? Properties.Locals["Name"].Value : null;
			}
			set
			{
				Properties.Locals["Name"] = new Local("Name", value);
			}
		}
		/// <summary>
		/// Locals
		/// </summary>
		public K2Field DisplayName
		{
			get
			{
				if (!IsDisposed && Properties.Locals.ContainsKey("DisplayName") == false) //This will fix any undo/redo after a dispose....
					DisplayName = new K2Field();
				return Properties != null && Properties.Locals != null ? Properties.Locals["DisplayName"].Value : null;
			}
			set
			{
				Properties.Locals["DisplayName"] = new Local("DisplayName", value);
			}
		}
		/// <summary>
		/// Locals
		/// </summary>
		public K2Field MethodName
		{
			get
			{
				if (!IsDisposed && Properties.Locals.ContainsKey("MethodName") == false) //This will fix any undo/redo after a dispose....
				MethodName = new K2Field();
				return Properties != null && Properties.Locals != null ? Properties.Locals["MethodName"].Value : null;
			}
			set
			{
				Properties.Locals["MethodName"] = new Local("MethodName", value);
			}
		}
		/// <summary>
		/// Locals
		/// </summary>
		public K2Field MethodDisplayName
		{
			get
			{
				if (!IsDisposed && Properties.Locals.ContainsKey("MethodDisplayName") == false) //This will fix any undo/redo after a dispose....
					MethodDisplayName = new K2Field();
				return Properties != null && Properties.Locals != null ? Properties.Locals["MethodDisplayName"].Value : null;
			}
			set
			{
				Properties.Locals["MethodDisplayName"] = new Local("MethodDisplayName", value);
			}
		}
		/// <summary>
		/// Locals
		/// </summary>
		public K2Field MethodType
		{
			get
			{
				if (!IsDisposed && Properties.Locals.ContainsKey("MethodType") == false) //This will fix any undo/redo after a dispose....
					MethodType = new K2Field();
				return Properties != null && Properties.Locals != null ? Properties.Locals["MethodType"].Value : null;
			}
			set
			{
				Properties.Locals["MethodType"] = new Local("MethodType", value);
			}
		}
		/// <summary>
		/// Locals
		/// </summary>
		public bool IsListMethod
		{
			get
			{
				if (!IsDisposed && Properties.Locals.ContainsKey("IsList") == false) //This will fix any undo/redo after a dispose....
					IsListMethod = false;
				return Properties != null && Properties.Locals != null ? Convert.ToBoolean(Properties.Locals["IsList"].Value.DesignTimeValue) : false;
			}
			set
			{
				// The local is replaced only when the value changes or the entry is missing. This
				// keeps the base IsList flag and the stored local in step without raising needless
				// changes.
				if (IsList != value || Properties.Locals["IsList"] == null)
				{
					IsList = value;
					Properties.Locals["IsList"] = new Local("IsList", new K2Field(new ValueTypePart(value)));
				}
			}
		}

		/// <summary>
		/// This is used to determine if this <see cref="SmartObjectFieldPart"/> has been configured for a Method or just for a SmartObject
		/// </summary>
		public bool IsSmartObjectOnly
		{
			get
			{
				if (K2Field.IsNullOrEmpty(MethodName))
					return true;
				return false;
			}
		}

		/// <summary>
		/// Locals
		/// </summary>
		public K2Field Server
		{
			get
			{
				if (!IsDisposed && Properties.Locals.ContainsKey("Server") == false) //This will fix any undo/redo after a dispose....
					Server = new K2Field();
				return Properties != null && Properties.Locals != null ? Properties.Locals["Server"].Value : null;
			}
			set
			{
				Properties.Locals["Server"] = new Local("Server", value);
			}
		}

		/// <summary>
		/// Type defaults to this expression type name whenever the local is missing.
		/// </summary>
		private static readonly string localsType = "SourceCode.SmartFunctions.Syntax.Expressions.SmartObjectExp";
		/// <summary>
		/// Locals
		/// </summary>
		public K2Field Type
		{
			get
			{
				if (!IsDisposed && Properties.Locals.ContainsKey("Type") == false) //This will fix any undo/redo after a dispose....
					Type = new K2Field(new ValueTypePart(localsType));
				return Properties != null && Properties.Locals != null ? Properties.Locals["Type"].Value : null;
			}
			internal set
			{
				Properties.Locals["Type"] = new Local("Type", value);
			}
		}

		/// <summary>
		/// Properties
		/// </summary>
		public SmartFormatProperties Properties
		{
			get
			{
				// Properties is created lazily while the part is alive, so property getters work
				// after undo or redo. Once the part is disposed it stays null.
				if (IsDisposed == false & _properties == null) //This will fix any undo/redo after a dispose....
					Properties = new SmartFormatProperties();
				return _properties;
			}
			set
			{
				OnNotifyPropertyChanged("Properties", ref _properties, value);
			}
		}

		/// <summary>
		/// Hide selected return in configured generated text
		/// </summary>
		public bool HideSelectedReturnInText
		{
			get
			{
				return _hideSelectedReturnInText;
			}
			set
			{
				OnNotifyPropertyChanged("HideSelectedReturnInText", ref _hideSelectedReturnInText, value);
			}
		}

		/// <summary>
		/// When more than one return is selected, the last selected one in dictionary order decides
		/// the type. Returns with no type are skipped, and with nothing selected the type defaults
		/// to string. Enum.Parse here throws on a type name it does not recognise.
		/// </summary>
		private Type GetValueType()
		{
			Type valueType = typeof(string);
			foreach (Return r in Properties.Returns.Values)
			{
				if (r.IsSelected == false || string.IsNullOrEmpty(r.Type))
					continue;
				switch ((PropertyType)Enum.Parse(typeof(PropertyType), r.Type, true))
				{
					case PropertyType.Number:
					case PropertyType.Bigint:
						valueType = typeof(long);
						break;
					case PropertyType.Decimal:
						valueType = typeof(decimal);
						break;
					case PropertyType.YesNo:
						valueType = typeof(bool);
						break;
					case PropertyType.DateTime:
					case PropertyType.Date:
						valueType = typeof(System.DateTime);
						break;
					case PropertyType.Time:
						valueType = typeof(System.TimeSpan);
						break;
					case PropertyType.Guid:
					case PropertyType.AutoGuid:
						valueType = typeof(Guid);
						break;

					// The binary kinds are carried as base64 text, so they map to string.
					case PropertyType.Binary: /// base64 binary
					case PropertyType.Image: /// base64 binary
					case PropertyType.File: /// base64 binary
					case PropertyType.Char:
					case PropertyType.Memo:
					case PropertyType.Text:
					default:
						{
							valueType = typeof(string);
							break;
						}
				}
			}
			return valueType;
		}

		/// <summary>
		/// Gets a <see cref="List&lt;Return&gt;"/> of all the <see cref="Return"/>s that are configured
		/// </summary>
		public List<Return> GetSelectedReturn
		{
			get
			{
				var selected = new List<Return>();

				foreach (PersistableObjectDictionaryEntry property in Properties.Returns)
				{
					if (((Return)property.Value).IsSelected)
						selected.Add((Return)property.Value);
				}

				return selected;
			}
		}

		private WizardDefinition _definition;
		#region Refresh
		/// <summary>
		/// ReInitializes this SmartObjectFieldPart with the values set (intended for when returning to the SmartObject Wizard)
		/// </summary>
		public void Refresh()
		{
			IServiceProvider container = null;
			// Refresh gets the environment from the field's process project when one is available.
			// Otherwise it passes null, and only the server is searched.
			if (K2Field != null && K2Field.Process != null && K2Field.Process.Project != null)
			{
				container = ((IServiceProvider)K2Field.Process.Project).GetService(typeof(IEnvironment)) as IEnvironment;
			}

			Refresh(container);
		}

		/// <summary>
		/// ReInitializes this SmartObjectFieldPart with the values set (intended for when returning to the SmartObject Wizard)
		/// </summary>
		/// <param name="provider">IServiceProvider of <see cref="IEnvironment"/> </param>
		public void Refresh(IServiceProvider provider)
		{
			SmartObject so = null;

			bool found = false;
			//try the local project first
			if (provider != null)
			{
				IEnvironment environment = provider.GetService(typeof(IEnvironment)) as IEnvironment;
				if (environment != null)
				{
					foreach (IProject project in environment.Projects)
					{
						SmartObjectDefinition[] sos = project.FindFilesOfType<SmartObjectDefinition>(true);
						if (sos != null)
						{
							foreach (SmartObjectDefinition item in sos)
							{
								if (item.Guid == SmartObjectGuid)
								{
									// A local definition is turned into a client SmartObject from
									// its XML, so no server connection is needed.
									SmartObjectClientServer service = new SmartObjectClientServer();
									so = service.GetSmartObjectFromDefinition(item.ToXml());
									found = true;
									break;
								}
							}
						}
						if (found)
							break;
					}
				}
			}

			//Grab information from server
			if (!found)
			{
				SmartObjectClientServer service = new SmartObjectClientServer();
				using (SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection connection = service.CreateConnection())
				{
					//open the connection....
					connection.Open(Server.DesignTimeValue);
					// Unlike Validate, this server lookup is not wrapped in a try, so a failure
					// here propagates to the caller.
					so = service.GetSmartObject(SmartObjectGuid);
				}
			}

			// The part is reinitialised with the method only if a method name is set. Otherwise it
			// is reinitialised for the object alone.
			if (!IsSmartObjectOnly)
				Initialize(so, MethodName.DesignTimeValue, IsListMethod);
			else
				Initialize(so);
		}
		/// <summary>
		/// Configures this part for the SmartObject and, when a method name is given, for that
		/// method: the locals name the object and the method, the object's properties become the
		/// properties, and the method's input properties, parameters and return properties become
		/// the inputs and returns, each with an empty value. The server local is kept.
		/// </summary>
		/// <param name="smartObject"><see cref="SmartObject"/> initialized for the Server/Guid selected</param>
		/// <param name="methodName">System name of the method, or empty for the SmartObject only</param>
		/// <param name="isListMethod">Method is a List method or not</param>
		public void Initialize(SmartObject smartObject, string methodName, bool isListMethod)
		{
			if (smartObject == null)
				throw new ArgumentNullException("smartObject");

			SmartObjectGuid = smartObject.Guid;
			Name = new K2Field(new ValueTypePart(smartObject.Name));
			DisplayName = new K2Field(new ValueTypePart(smartObject.Metadata.DisplayName));
			IsListMethod = isListMethod;
			Properties.Properties.Clear();
			Properties.Inputs.Clear();
			Properties.Returns.Clear();
			foreach (SmartProperty property in smartObject.Properties)
				Properties.Properties.Add(property.Name, new Property(property.Name, property.Metadata.DisplayName, new K2Field(), property.Type.ToString(), property.IsUnique));

			SmartMethodBase method = string.IsNullOrEmpty(methodName) ? null : smartObject.GetMethod(methodName);
			if (method == null)
			{
				MethodName = new K2Field();
				MethodDisplayName = new K2Field();
				MethodType = new K2Field();
				return;
			}

			MethodName = new K2Field(new ValueTypePart(method.Name));
			MethodDisplayName = new K2Field(new ValueTypePart(method.Metadata.DisplayName));
			MethodType = new K2Field(new ValueTypePart(method.Type.ToString()));
			foreach (SmartProperty property in method.InputProperties)
				Properties.Inputs.Add(property.Name, new Input(property.Name, property.Metadata.DisplayName, property.Type.ToString(), method.RequiredProperties.Contains(property.Name), false, property.IsUnique, new K2Field()));
			foreach (SmartParameter parameter in method.Parameters)
			{
				Input input = new Input(parameter.Name, parameter.Metadata.DisplayName, parameter.Type.ToString(), parameter.IsRequired, false, false, new K2Field());
				input.IsParameter = true;
				Properties.Inputs.Add(parameter.Name, input);
			}
			foreach (SmartProperty property in method.ReturnProperties)
				Properties.Returns.Add(property.Name, new Return(property.Name, property.Metadata.DisplayName, new K2Field(), property.Type.ToString(), false, isListMethod, property.IsUnique));
		}

		/// <summary>
		/// Initialize for the configuration info set
		/// </summary>
		/// <param name="smartObject"><see cref="SmartObject"/> initialized for the Server/Guid selected</param>
		public void Initialize(SmartObject smartObject)
		{
			Initialize(smartObject, string.Empty, false);
		}
		#endregion

		#region IWizardConfigurable Members

		/// <summary>
		/// The wizard definition to be used when this <see cref="SmartObjectFieldPart"/> is configured from a <see cref="CallSmartObjectActivity"/> or a default SmartObject.
		/// </summary>
		public WizardDefinition WizardDefinition
		{
			get
			{
				// The wizard definition is created lazily, and only if the wizard configuration
				// has an entry with this name. Otherwise the getter returns null.
				if (_definition == null && SourceCode.Configuration.ConfigurationManager.Wizards != null && SourceCode.Configuration.ConfigurationManager.Wizards["SmartObject Event Wizard"] != null)
				{
					_definition = new SourceCode.Workflow.Design.SmartObjects.SmartObjectWizardDefinition(SourceCode.Configuration.ConfigurationManager.Wizards["SmartObject Event Wizard"]);
				}
				return _definition;
			}
			set
			{
				_definition = value;
			}
		}

		#endregion

		/// <summary>
		/// Runtime Support for the <see cref="SmartObjectFieldPart.Filter"/> being configured
		/// </summary>
		/// <param name="filter">The <see cref="SmartObjectFieldPart.Filter"/></param>
		/// <returns>Xml data to be used at runtime</returns>
		private string GetFilterRuntimeData(MethodFilter filter)
		{
			StringBuilder builder = new StringBuilder();

			XmlWriterSettings settings = new XmlWriterSettings();
			try
			{
				settings.ConformanceLevel = ConformanceLevel.Auto;
				using (XmlWriter writer = XmlWriter.Create(builder, settings))
				{
					writer.WriteStartElement("Filter");

					writer.WriteStartElement("Items");
					// The items are written in order as a flat list of Op and Value elements, each
					// with a Level. The runtime rebuilds any grouping from those levels.
					foreach (MethodFilterItem item in Filter.Items)
					{
						if (item is FilterOperatorItem)
						{
							FilterOperatorItem oItem = (FilterOperatorItem)item;
							writer.WriteStartElement("Op");
							writer.WriteElementString("Operator", oItem.Operator.ToString());
							writer.WriteElementString("Level", oItem.Level.ToString());
							writer.WriteEndElement();
						}
						else if (item is FilterValue)
						{
							FilterValue valItem = (FilterValue)item;
							writer.WriteStartElement("Value");

							writer.WriteElementString("Left", GetFieldRuntimeData(valItem.Left));
							writer.WriteElementString("Operation", valItem.Operation.ToString());
							writer.WriteElementString("Right", GetFieldRuntimeData(valItem.Right));
							writer.WriteElementString("Level", valItem.Level.ToString());

							writer.WriteEndElement();
						}
					}
					writer.WriteEndElement();
					writer.WriteEndElement();
					writer.Flush();
				}
				return builder.ToString();
			}
			finally
			{
				builder = null;
				settings = null;
			}
		}

		private void WriteGroups(XmlWriter writer, SourceCode.Workflow.Design.SmartFormat.Filters.GroupData group)
		{
			writer.WriteStartElement("Group");
			writer.WriteElementString("Start", group.Start.ToString());
			writer.WriteElementString("End", group.End.ToString());
			writer.WriteEndElement();
			if (group.Groups.Count > 0)
			{
				writer.WriteStartElement("Groups");
				foreach (SourceCode.Workflow.Design.SmartFormat.Filters.GroupData subGroup in group.Groups)
				{
					WriteGroups(writer, subGroup);
				}
				writer.WriteEndElement();
			}
		}

		private PropertyType GetFromSystemType(Type type)
		{
			// Types that are not listed fall back to GUID. Guid itself maps to SmartObjectGUID.
			PropertyType result = PropertyType.Guid;

			if (type == typeof(Guid))
				result = PropertyType.AutoGuid;
			else if (type == typeof(int) || type == typeof(short) || type == typeof(long))
				result = PropertyType.Number;
			else if (type == typeof(double) || type == typeof(decimal))
				result = PropertyType.Decimal;
			else if (type == typeof(byte[]))
				result = PropertyType.File;
			else if (type == typeof(string))
				result = PropertyType.Text;
			else if (type == typeof(bool))
				result = PropertyType.YesNo;
			else if (type == typeof(DateTime))
				result = PropertyType.DateTime;

			return result;
		}

		private string GetFieldRuntimeData(K2Field field)
		{
			// A null field gives an empty string, so an unset Left, Right or index writes an empty
			// element instead of failing.
			if (field == null)
				return string.Empty;
			StringBuilder builder = new StringBuilder();

			XmlWriterSettings settings = new XmlWriterSettings();
			try
			{
				settings.ConformanceLevel = ConformanceLevel.Auto;
				using (XmlWriter writer = XmlWriter.Create(builder, settings))
				{
					writer.WriteStartElement("Field");
					foreach (K2FieldPart part in field.Parts)
					{
						// Every part of the field has to implement IRuntimeDataProvider, or this
						// cast throws. Each part's runtime data is written as escaped text inside
						// its own PartData element.
						writer.WriteElementString("PartData", ((IRuntimeDataProvider)part).GetGetRuntimeData());
					}
					writer.WriteEndElement();
					writer.Flush();
				}
				return builder.ToString();
			}
			finally
			{
				builder = null;
				settings = null;
			}
		}


	}
}
