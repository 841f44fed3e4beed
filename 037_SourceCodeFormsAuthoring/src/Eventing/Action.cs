using System;
using System.Diagnostics;
using System.Xml;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Forms.Authoring.Properties;
using GuidConverter = SourceCode.Forms.Authoring.GuidHelper;

namespace SourceCode.Forms.Authoring.Eventing
{
	/// <summary>
	/// Action to define the call to a specified method.
	/// </summary>
	[DebuggerDisplay("ActionType={ActionType}, DefintionGuid={DefinitionGuid}, Method={Method}, Container={Container}")]
	public sealed class Action : HandlerParent, IPredecessorSortable<Action>, IPropertyContainer
	{
		internal const string COLLECTION_NODE_NAME = "Actions";
		internal const string ITEM_NODE_NAME = "Action";

		/// initialize local data
		private Guid _definitionGuid = Guid.NewGuid();
		private ActionType _actionType;
		private ActionExecutionType _executionType;
		private ActionItemState _itemState;
		private bool _isEnabled = true;
		private bool _isReference;
		private bool _isInherited;
		private bool _isExternal;
		private Guid _instanceGuid;
		private Guid _subFormGuid;
		private Guid _subFormInstanceGuid;

		private PropertyCollection _properties;
		private PropertyCollection _designProperties;
		private MappingCollection _parameters;
		private MappingCollection _results;
		private HandlerCollection _handlers;

		/// <summary>
		/// initialize the object using the default constructor
		/// </summary>
		public Action()
		{
		}

		/// <summary>
		/// initialize the object using a Guid.
		/// </summary>
		/// <param name="guid">parameter specifies the guid of the object</param>
		public Action(Guid guid)
		{
			// The Guid is set on the base object; DefinitionGuid still gets its own fresh value
			// from the field initializer.
			base.Guid = guid;
		}

		#region Action properties

		/// <summary>
		/// Null when the container is not a Handler, including while the action is detached.
		/// </summary>
		public Handler Handler
		{
			get { return Container as Handler; }
		}

		/// <summary>
		/// Gets/sets reference guid pointing to the assoziated <see cref="DefinitionReference"/> which contains the method.
		/// </summary>
		public Guid DefinitionGuid
		{
			get { return _definitionGuid; }
			// The change notification carries the name "DefinitionID", which is the key used in
			// the serialized store, not the property name.
			set { OnNotifyPropertyChanged("DefinitionID", ref _definitionGuid, value); }
		}

		///<summary>
		/// Gets the guid of the predecessor action (in the list of actions) or <see cref="Guid.Empty"/>
		///</summary>
		public Guid PredecessorGuid
		{
			// Empty when the action is detached, because ContainedList then returns null.
			get { return Helper.FindPredecessorGuid(ContainedList as BaseCollection<Handler, Action>, this); }
		}

		/// <summary>
		/// Gets/sets the type of the action.
		/// </summary>
		public ActionType ActionType
		{
			get { return _actionType; }
			set { OnNotifyPropertyChanged("ActionType", ref _actionType, value); }
		}

		public ActionExecutionType ExecutionType
		{
			get { return _executionType; }
			set { OnNotifyPropertyChanged("ExecutionType", ref _executionType, value); }
		}

		public ActionItemState ItemState
		{
			get { return _itemState; }
			set { OnNotifyPropertyChanged("ItemState", ref _itemState, value); }
		}

		public bool IsEnabled
		{
			get { return _isEnabled; }
			set { OnNotifyPropertyChanged("IsEnabled", ref _isEnabled, value); }
		}

		/// <summary>
		/// Determines if the action is a hard reference.
		/// </summary>
		public bool IsReference
		{
			get { return _isReference; }
			set { OnNotifyPropertyChanged("IsReference", ref _isReference, value); }
		}

		public bool IsInherited
		{
			get { return _isInherited; }
			set { OnNotifyPropertyChanged("IsInherited", ref _isInherited, value); }
		}

        internal bool IsExternal
        {
            get { return _isExternal; }
            set
            { OnNotifyPropertyChanged("IsExternal", ref _isExternal, value); }
        }

		/// <summary>
		/// Gets/sets the guid of the control.
		/// </summary>
		public Guid ControlGuid
		{
		    get
			{
				Guid guid = Guid.Empty;
				// A missing or unparseable "ControlID" entry yields Guid.Empty rather than
				// throwing. The value lives in Properties, so it is saved with that collection and
				// not as its own attribute.
				GuidConverter.TryParse(Properties["ControlID"], out guid);
				return guid;
			}
			// Reading this back gives the same Guid, because the getter parses the string that
			// ToString writes here.
			set { Properties["ControlID"] = value.ToString(); }
		}

		/// <summary>
		/// Gets/sets the instance guid of the current control.
		/// </summary>
		public Guid InstanceGuid
		{
			get { return _instanceGuid; }
			set { OnNotifyPropertyChanged("InstanceID", ref _instanceGuid, value); }
		}

		/// <summary>
		/// Gets/sets the guid of the subform form or <see cref="Guid.Empty"/> if the does not have a subform link.
		/// </summary>
		public Guid SubFormGuid
		{
			get { return _subFormGuid; }
			set { OnNotifyPropertyChanged("SubFormID", ref _subFormGuid, value); }
		}

		/// <summary>
		/// Gets/sets the guid of the subform control instance or <see cref="Guid.Empty"/> if the does not have a subform link.
		/// </summary>
		public Guid SubFormInstanceGuid
		{
			get { return _subFormInstanceGuid; }
			set { OnNotifyPropertyChanged("SubFormInstanceID", ref _subFormInstanceGuid, value); }
		}

		/// <summary>
		/// Gets/sets the name of the method.
		/// </summary>
		public string Method
		{
			get { return Properties["Method"]; }
			set { Properties["Method"] = value; }
		}

		/// <summary>
		/// Gets/sets the guid of the object.
		/// </summary>
		public Guid ObjectGuid
		{
			get
			{
				Guid guid = Guid.Empty;
				GuidConverter.TryParse(Properties["ObjectID"], out guid);
				return guid;
			}
			set { Properties["ObjectID"] = value.ToString(); }
		}

		/// <summary>
		/// Gets/sets the guid of the form.
		/// </summary>
		public Guid FormGuid
		{
			get
			{
				Guid guid = Guid.Empty;
				GuidConverter.TryParse(Properties["FormID"], out guid);
				return guid;
			}
			set { Properties["FormID"] = value.ToString(); }
		}

		/// <summary>
		/// Gets/sets the guid of the panel.
		/// </summary>
		public Guid PanelGuid
		{
			get
			{
				Guid guid = Guid.Empty;
				GuidConverter.TryParse(Properties["PanelID"], out guid);
				return guid;
			}
			set { Properties["PanelID"] = value.ToString(); }
		}

		/// <summary>
		/// Gets/sets the guid of the view.
		/// </summary>
		public Guid ViewGuid
		{
			get
			{
				Guid guid = Guid.Empty;
				GuidConverter.TryParse(Properties["ViewID"], out guid);
				return guid;
			}
			set { Properties["ViewID"] = value.ToString(); }
		}

		#endregion

		#region Subordinate Collections

		/// <summary>
		/// Gets the collection of <see cref="Property"/>'s defining the properties of the <see cref="Action"/> instance.
		/// </summary>
		public PropertyCollection Properties
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}

				// Created lazily on first access. Code that only checks whether content exists
				// should test the field, because this getter always allocates.
				if (_properties == null)
				{
                    _properties = new PropertyCollection(this);
				}
				return _properties;
			}
		}

		/// <summary>
		/// Gets the collection of <see cref="Property"/>'s defining the design properties of the <see cref="Action"/> instance.
		/// </summary>
		public PropertyCollection DesignProperties
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}

				if (_designProperties == null)
				{
                    _designProperties = new PropertyCollection(this);
				}
				return _designProperties;
			}
		}

		/// <summary>
		/// Gets the collection of parameters.
		/// </summary>
		public MappingCollection Parameters
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}

				if (_parameters == null)
				{
					_parameters = new MappingCollection(this);
				}
				return _parameters;
			}
		}

		/// <summary>
		/// Gets the collection of results to be returned.
		/// </summary>
		public MappingCollection Results
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}

				if (_results == null)
				{
					_results = new MappingCollection(this);
				}
				return _results;
			}
		}
		
		/// <summary>
		/// Gets the collection of handlers used by this action when the Action is executed, the handlers will be executed in ascending order.
		/// </summary>
		public override HandlerCollection Handlers
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}

				if (_handlers == null)
				{
					_handlers = new HandlerCollection(this);
				}
				return _handlers;
			}
		}

		#endregion

		#region Parent/Child conventions

		/// <summary>
		/// returns the collection of actions of the parent handler.
		/// </summary>
		protected override System.Collections.IEnumerable ContainedList
		{
		    get
			{
				if (Container != null)
				{
					var handler = Container as Handler;
					if (handler != null)
					{
						return handler.Actions;
					}
				}

			    return null;
			}
		}

		#endregion

		#region IPersistableObject implementation

		/// <summary>
		/// Loads the value of the instance properties from the values in the <see cref="IPersistable"/> object.
		/// </summary>
		/// <param name="content">parameter specifies an encapsulated container of information to initialize the object</param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			// A missing DefinitionID leaves the value set by the constructor, which is a new
			// random Guid, unlike the flags below that are reset to defaults.
			if (content.HasProperty("DefinitionID"))
			{
				DefinitionGuid = content.GetPropertyAsGuid("DefinitionID");
			}

			// If ActionType, ExecutionType or ItemState is absent, the current value is kept
			// rather than reset.
			if (content.HasProperty("ActionType"))
			{
				ActionType = EnumParser<ActionType>.Parse(content.GetPropertyAsString("ActionType"), true);
			}

			if (content.HasProperty("ExecutionType"))
			{
				ExecutionType = EnumParser<ActionExecutionType>.Parse(content.GetPropertyAsString("ExecutionType"), true);
			}

			if (content.HasProperty("ItemState"))
			{
				ItemState = EnumParser<ActionItemState>.Parse(content.GetPropertyAsString("ItemState"), true);
			}

			// IsEnabled is written only when it is false, so a missing entry must mean true.
			if (content.HasProperty("IsEnabled"))
			{
				IsEnabled = content.GetPropertyAsBoolean("IsEnabled");
			}
			else
			{
				IsEnabled = true;
			}

			// IsReference, IsInherited and IsExternal are written only when true, so a missing
			// entry means false.
			if (content.HasProperty("IsReference"))
			{
				IsReference = content.GetPropertyAsBoolean("IsReference");
			}
			else
			{
				IsReference = false;
			}

			if (content.HasProperty("IsInherited"))
			{
				IsInherited = content.GetPropertyAsBoolean("IsInherited");
			}
			else
			{
				IsInherited = false;
			}

            if (content.HasProperty("IsExternal"))
            {
                IsExternal = content.GetPropertyAsBoolean("IsExternal");
            }
            else
            {
                IsExternal = false;
            }

			// The Guids are written only when they are not empty, so a missing entry means
			// Guid.Empty.
			if (content.HasProperty("InstanceID"))
			{
				InstanceGuid = content.GetPropertyAsGuid("InstanceID");
			}
			else
			{
				InstanceGuid = Guid.Empty;
			}

			if (content.HasProperty("SubFormID"))
			{
				SubFormGuid = content.GetPropertyAsGuid("SubFormID");
			}
			else
			{
				SubFormGuid = Guid.Empty;
			}

			if (content.HasProperty("SubFormInstanceID"))
			{
				SubFormInstanceGuid = content.GetPropertyAsGuid("SubFormInstanceID");
			}
			else
			{
				SubFormInstanceGuid = Guid.Empty;
			}

			// The lists are read into the existing lazily created collections. Any items already
			// present are kept unless GetListProperty clears them.
			if (content.HasProperty("Properties"))
			{
				content.GetListProperty("Properties", Properties);
			}

			if (content.HasProperty("DesignProperties"))
			{
				content.GetListProperty("DesignProperties", DesignProperties);
			}

			if (content.HasProperty("Parameters"))
			{
				content.GetListProperty("Parameters", Parameters);
			}

			if (content.HasProperty("Results"))
			{
				content.GetListProperty("Results", Results);
			}

			if (content.HasProperty("Handlers"))
			{
				content.GetListProperty("Handlers", Handlers);
			}
		}

		/// <summary>
		/// Stores the value of the instance properties in the values in the <see cref="IPersistable"/> object.
		/// </summary>
		/// <param name="content">parameter specifies an encapsulated container of information to initialize the object</param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			content.SetProperty("DefinitionID", DefinitionGuid);

			// The enums are always stored by name; OnLoad parses them back case-insensitively.
			content.SetProperty("ActionType", ActionType.ToString());
			content.SetProperty("ExecutionType", ExecutionType.ToString());
			content.SetProperty("ItemState", ItemState.ToString());

			if (!IsEnabled)
			{
				content.SetProperty("IsEnabled", IsEnabled);
			}

			if (IsReference)
			{
				content.SetProperty("IsReference", IsReference);
			}

			if (IsInherited)
			{
				content.SetProperty("IsInherited", IsInherited);
			}

            if (IsExternal)
            {
                content.SetProperty("IsExternal", IsExternal);
            }

			if (!InstanceGuid.Equals(Guid.Empty))
			{
				content.SetProperty("InstanceID", InstanceGuid);
			}

			if (!SubFormGuid.Equals(Guid.Empty))
			{
				content.SetProperty("SubFormID", SubFormGuid);
			}

			if (!SubFormInstanceGuid.Equals(Guid.Empty))
			{
				content.SetProperty("SubFormInstanceID", SubFormInstanceGuid);
			}

			if (_properties != null && _properties.Count > 0)
			{
				content.SetListProperty("Properties", Properties);
			}

			if (_designProperties != null && _designProperties.Count > 0)
			{
				content.SetListProperty("DesignProperties", DesignProperties);
			}

			// Parameters is saved whenever it has been created, even when empty. Results and
			// Handlers are skipped when empty.
			if (_parameters != null)
			{
				content.SetListProperty("Parameters", Parameters);
			}

            if (_results != null && _results.Count > 0)
			{
				content.SetListProperty("Results", Results);
			}

			if (_handlers != null && _handlers.Count > 0)
			{
				content.SetListProperty("Handlers", Handlers);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				if (disposing)
				{
					if (_properties != null)
					{
						_properties.Dispose();
					}

					if (_designProperties != null)
					{
						_designProperties.Dispose();
					}

					if (_parameters != null)
					{
						_parameters.Dispose();
					}

					if (_results != null)
					{
						_results.Dispose();
					}

					if (_handlers != null)
					{
						_handlers.Dispose();
					}
				}

				// The fields are nulled even when disposing is false. After this the collection
				// getters throw rather than recreate them.
				_properties = null;
				_designProperties = null;
				_parameters = null;
				_results = null;
				_handlers = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Loads the object from the Xml
		/// </summary>
		/// <param name="reader"></param>
		internal void ReadXml(XmlReader reader)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			// The attribute names here, such as "ID" and "Type", differ from the OnLoad keys, such
			// as "ActionType". The XML and store formats are not interchangeable.
			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();

				do
				{
					switch (reader.Name)
					{
						case "ID":
							{
								// new Guid throws FormatException on a malformed value, which
								// aborts the whole read.
								Guid = new Guid(reader.Value);
								break;
							}

						case "DefinitionID":
							{
								DefinitionGuid = new Guid(reader.Value);
								break;
							}

						case "Type":
							{
								// The enum and Guid attributes are assigned to the fields
								// directly, so no change notification is raised while loading. The
								// boolean attributes go through the properties and do notify.
								_actionType = EnumParser<ActionType>.Parse(reader.Value, true);
								break;
							}

						case "ExecutionType":
							{
								_executionType = EnumParser<ActionExecutionType>.Parse(reader.Value, true);
								break;
							}

						case "ItemState":
							{
								_itemState = EnumParser<ActionItemState>.Parse(reader.Value, true);
								break;
							}

						case "IsEnabled":
							{
								// XmlConvert accepts only lowercase "true" and "false". WriteXml
								// emits bool.ToString(), which gives "False" or "True", hence the
								// ToLowerInvariant. For example, "False" becomes "false", which
								// parses to false.
								IsEnabled = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());

								break;
							}

						case "IsReference":
							{
								IsReference = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
								break;
							}

						case "IsInherited":
							{
								IsInherited = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
								break;
							}

						case "InstanceID":
							{
								_instanceGuid = new Guid(reader.Value);
								break;
							}

						case "SubFormID":
							{
								_subFormGuid = new Guid(reader.Value);
								break;
							}

						case "SubFormInstanceID":
							{
								_subFormInstanceGuid = new Guid(reader.Value);
								break;
							}

						default:
							{
								// Attributes that neither this switch nor ReadXmlAttribute
								// recognise are kept as named properties. This is how "ControlID",
								// "Method" and the other Properties-backed values round-trip.
								if (!ReadXmlAttribute(reader))
								{
									Properties[reader.Name] = reader.Value;
								}
								break;
							}
					}
				} while (reader.MoveToNextAttribute());
				// The reader must return to the element before IsEmptyElement and ReadStartElement
				// can be used.
				reader.MoveToElement();
			}

			// The element name is captured so the loop stops at this element's own end tag. A
			// nested end tag with another name would otherwise end the parse early.
			string elementName = reader.Name;
			bool isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();

			// End processing if only attributes are provided
			if (isEmptyElement)
			{
				return;
			}

			//Parse sub elements until end element is found
			while (reader.NodeType != XmlNodeType.EndElement || reader.Name != elementName)
			{
				switch (reader.Name)
				{
					case "Properties":
						{
							// Each child collection is replaced outright, so a repeated element
							// keeps only the last one.
							_properties = new PropertyCollection(this);
							_properties.ReadXml(reader);
							break;
						}

					case "DesignProperties":
						{
							_designProperties = new PropertyCollection(this);
							_designProperties.ReadXml(reader);
							break;
						}

					case "Parameters":
						{
							_parameters = new MappingCollection(this);
							_parameters.ReadXml(reader);
							break;
						}

					case "Results":
						{
							_results = new MappingCollection(this);
							_results.ReadXml(reader);
							break;
						}

					case "Handlers":
						{
							_handlers = new HandlerCollection(this);
							_handlers.ReadXml(reader);
							break;
						}

					default:
						{
							// Unknown child elements are skipped whole, which also keeps the loop
							// advancing.
							reader.Skip();
							break;
						}
				}
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// Writes the object as XML
		/// </summary>
		/// <param name="writer"></param>
		internal void WriteXml(XmlWriter writer)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			//Double check mandatory elements to make sure valid xml is generated
			writer.WriteAttributeString("ID", Guid.ToString());

			if (_definitionGuid != Guid.Empty)
			{
				writer.WriteAttributeString("DefinitionID", _definitionGuid.ToString());
			}

			writer.WriteAttributeString("Type", _actionType.ToString());
			writer.WriteAttributeString("ExecutionType", _executionType.ToString());

			// ItemState None is omitted; on read, a missing attribute leaves the field at its
			// default.
			if (_itemState != ActionItemState.None)
			{
				writer.WriteAttributeString("ItemState", _itemState.ToString());
			}

			if (!_isEnabled)
			{
				// This writes "False" in title case; ReadXml lowercases it before parsing.
				writer.WriteAttributeString("IsEnabled", _isEnabled.ToString());
			}

			if (_isReference)
			{
				writer.WriteAttributeString("IsReference", _isReference.ToString());
			}

			if (_isInherited)
			{
				writer.WriteAttributeString("IsInherited", _isInherited.ToString());
			}

			if (!_instanceGuid.Equals(Guid.Empty))
			{
				writer.WriteAttributeString("InstanceID", _instanceGuid.ToString());
			}

			if (!_subFormGuid.Equals(Guid.Empty))
			{
				writer.WriteAttributeString("SubFormID", _subFormGuid.ToString());
			}

			if (!_subFormInstanceGuid.Equals(Guid.Empty))
			{
				writer.WriteAttributeString("SubFormInstanceID", _subFormInstanceGuid.ToString());
			}

			// Extra attributes from the base are written after the built-in ones. All attributes
			// must be written before the first child element starts.
			WriteXmlAttributes(writer);

			if (_properties != null && _properties.Count > 0)
			{
				writer.WriteStartElement("Properties");
				_properties.WriteXml(writer);
				writer.WriteEndElement();
			}

			if (_designProperties != null && _designProperties.Count > 0)
			{
				writer.WriteStartElement("DesignProperties");
				_designProperties.WriteXml(writer);
				writer.WriteEndElement();
			}

			// A reference action writes no Parameters or Results. After a round-trip through XML
			// these come back empty.
			if (!_isReference)
			{
				if (_parameters != null && _parameters.Count > 0)
				{
					writer.WriteStartElement("Parameters");
					_parameters.WriteXml(writer, "Parameter");
					writer.WriteEndElement();
				}

				if (_results != null && _results.Count > 0)
				{
					writer.WriteStartElement("Results");
					_results.WriteXml(writer, "Result");
					writer.WriteEndElement();
				}
			}

			if (_handlers != null && _handlers.Count > 0)
			{
				writer.WriteStartElement("Handlers");
				_handlers.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// checks the message, if it is valid.
		/// </summary>
		protected override ValidationErrorCollection Validate()
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			var errors = base.Validate();

			// Only an empty Guid is reported here; any further checks come from base.Validate.
			if (Guid.Equals(Guid.Empty))
			{
				errors.Add(new ValidationError(Resources.ValidationActionGuidNullOrEmpty, false, this, "ValidationActionGuidNullOrEmpty"));
			}

			return errors;

		}
		#endregion

		///<summary>
		/// Creates a clone of this action and marks it as a 'reference' to this action.
		///</summary>
		///<param name="viewInstanceGuid">The id of the view of the instance (if any)</param>
		///<param name="subFormGuid">The id of the subform (if any)</param>
		public Action AsReference(Guid viewInstanceGuid, Guid subFormGuid)
		{
			return Helper.CreateActionReference(Handler, this, viewInstanceGuid, subFormGuid);
		}

		///<summary>
		/// Merges this with <paramref name="source"/> as reference.
		///</summary>
		///<param name="source"></param>
		public Action MergeReference(Action source, Guid viewInstanceGuid, Guid subFormGuid)
		{
			Helper.MergeAction(source, this, viewInstanceGuid, subFormGuid);
			return this;
		}

		/// <summary>
		/// Remaps each linked Guid to the Guid of its cloned counterpart. Links whose target was
		/// not cloned keep their original value.
		/// </summary>
		private void UpdateGuids()
		{
			if (_definitionGuid != Guid.Empty)
			{
				var action = GetClonedInstance<DefinitionReference>(_definitionGuid);
				if (action != null)
				{
					_definitionGuid = action.Guid;
				}
			}

			if (_subFormGuid != Guid.Empty)
			{
				var action = GetClonedInstance<DefinitionReference>(_subFormGuid);
				if (action != null)
				{
					_subFormGuid = action.Guid;
				}
			}

			if (_instanceGuid != Guid.Empty)
			{
				var action = GetClonedInstance<Control>(_instanceGuid);

				if (action != null)
				{
					_instanceGuid = action.Guid;
				}
			}

			if (_subFormInstanceGuid != Guid.Empty)
			{
                var action = GetClonedInstance<Control>(_subFormInstanceGuid);

				if (action != null)
				{
					_subFormInstanceGuid = action.Guid;
				}
			}
		        
		}

	    /// <summary>
	    /// Child objects are remapped first, then this action's own links.
	    /// </summary>
	    internal override void UpdateClonedGuids()
	    {
            if (_properties != null)
	        {
	            foreach (Property property in _properties)
                {
	                property.UpdateClonedGuids();
	            }
            }

            if (_designProperties != null)
            {
                foreach (Property property in DesignProperties)
                {
                    property.UpdateClonedGuids();
                }
	        }

            if (_parameters != null)
            {
                foreach (Mapping parameter in _parameters)
                {
                    parameter.UpdateClonedGuids();
                }
            }

            if (_results != null)
            {
                foreach (Mapping result in _results)
                {
                    result.UpdateClonedGuids();
                }
            }

            if (_handlers != null)
            {
                foreach (Handler handler in _handlers)
                {
                    handler.UpdateClonedGuids();
                }
            }

            UpdateGuids();
	    }

	    /// <summary>
	    /// Creates a deep copy of the object.
	    /// </summary>
	    /// <typeparam name="T">The type of the object to clone.</typeparam>
	    public override T Clone<T>()
	    {
	        return Clone<T>(true);
	    }

        /// <summary>
        /// Creates a deep copy of the object.
        /// </summary>
        /// <typeparam name="T">The type of the object to clone.</typeparam>
        /// <param name="cloneGuids">The value indicating whether to clone the unique identifiers in the cloned object.</param>
        public T Clone<T>(bool cloneGuids) where T : PersistableObject
        {
            // base.Clone gives the clone a new Guid; when cloneGuids is false it is set back to
            // the source Guid below.
            var clone = base.Clone<Action>();

            if (cloneGuids == false)
            {
                clone.SetGuid(Guid); //restore Guid
            }

            clone._actionType = _actionType;
            clone._executionType = _executionType;
            clone._itemState = _itemState;
            clone._isEnabled = _isEnabled;
            clone._isReference = _isReference;
            clone._isInherited = _isInherited;
            clone._isExternal = _isExternal;
            clone._definitionGuid = _definitionGuid;
            clone._subFormGuid = _subFormGuid;
            clone._instanceGuid = _instanceGuid;
            clone._subFormInstanceGuid = _subFormInstanceGuid;

            // UpdateGuids must run after the fields are copied, because it rewrites those copied
            // values.
            if (cloneGuids)
            {
                clone.UpdateGuids(); //update the cloned guids to new ones
            }

            if (_properties != null)
            {
                // Clear runs first so that anything base.Clone already put into the collections is
                // not duplicated.
                clone.Properties.Clear();
                foreach (Property element in _properties)
                {
                    clone.Properties.Add(element.Clone<Property>(cloneGuids));
                }
            }

            if (_designProperties != null)
            {
                clone.DesignProperties.Clear();
                foreach (Property element in DesignProperties)
                {
                    clone.DesignProperties.Add(element.Clone<Property>(cloneGuids));
                }
            }

            if (_parameters != null)
            {
                clone.Parameters.Clear();
                foreach (Mapping element in _parameters)
                {
                    clone.Parameters.Add(element.Clone<Mapping>(cloneGuids));
                }
            }

            if (_results != null)
            {
                clone.Results.Clear();
                foreach (Mapping element in _results)
                {
                    clone.Results.Add(element.Clone<Mapping>(cloneGuids));
                }
            }

            if (_handlers != null)
            {
                clone.Handlers.Clear();
                foreach (Handler element in _handlers)
                {
                    clone.Handlers.Add(element.Clone<Handler>(cloneGuids));
                }
            }

            // Null when T is not assignable from Action.
            return (clone as T);
        }
	}
}
