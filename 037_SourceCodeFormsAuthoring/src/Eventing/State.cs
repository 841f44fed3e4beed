using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;
using SourceCode.Forms.Authoring.Properties;
using SourceCode.Framework;
using SourceCode.Framework.Collections;

namespace SourceCode.Forms.Authoring.Eventing
{
	/// <summary>
	/// Represents an instance of an state.
	/// </summary>
	/// <remarks>
	/// This class supports both serialization via binary stream and XML.
	/// </remarks>
	public sealed class State : BaseObject, IPropertyContainer
	{
		internal const string COLLECTION_NODE_NAME = "States";
		internal const string ITEM_NODE_NAME = "State";

		private Guid _parentGuid;

		private bool _isBase;
		/// <summary>
		/// Only one state among the siblings of a form or view may carry this flag; the IsDefault
		/// setter clears it on the others.
		/// </summary>
		private bool _isDefault;

		// default properties
		private string _name;

		// collections
		private PropertyCollection _properties;
		private PropertyCollection _designProperties;
		private EventCollection _events;
		private StateCollection _states;
		private ResourceStringsCollection _resourceStrings;

		/// <summary>
		/// Creates an instance of the <see cref="State"/> type.
		/// </summary>
		public State()
		{
		}

		/// <summary>
		/// Creates an instance of the <see cref="State"/> type using the specified values.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="name"/> cannot be null reference.</exception>
		/// <exception cref="System.ArgumentException"><paramref name="name"/> cannot be an empty string.</exception>
		public State(string name): this(name, null)
		{
		}

		/// <summary>
		/// Creates an instance of the <see cref="State"/> type using the specified values.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="description">The description.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="name"/> cannot be null reference.</exception>
		/// <exception cref="System.ArgumentException"><paramref name="name"/> cannot be an empty string.</exception>
		public State(string name, string description)
		{
			if (name == null)
			{
				throw new ArgumentNullException(String.Format(CultureInfo.InvariantCulture, Resources.ErrorArgumentNull, "name"));
			}
			if (name.Length == 0)
			{
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, Resources.ErrorArgumentEmpty, "name"));
			}
			// Name and Description go through change notification, so the constructor resets the
			// modified flag afterwards; a new state starts unmodified.
			Name = name;
			Description = description;
			SetModified(false);
		}

		/// <summary>
		/// Creates an instance of the <see cref="State"/> type using the specified values.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="displayName">The display name.</param>
		/// <param name="description">The description.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="name"/> cannot be null reference.</exception>
		/// <exception cref="System.ArgumentException"><paramref name="name"/> cannot be an empty string.</exception>
		public State(string name, string displayName, string description): this(name, description)
		{
			DisplayName = displayName;
			// Setting the display name marks the object modified again, so the flag is reset a
			// second time here.
			SetModified(false);
		}

		#region Properties

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		/// <remarks>The <see cref="Name"/> represents the actual name of the user interface element. This value is not officially supported to be localized. The display name of the element is shown to the user at run-time.</remarks>
		public string Name
		{
			get { return _name; }
			set { OnNotifyPropertyChanged("Name", ref _name, value); }
		}

		/// <summary>
		/// Gets or sets the display name.
		/// </summary>
		/// <value>The display name.</value>
		/// <remarks>The <see cref="DisplayName"/> represents the display name of the user interface element. This value is officially supported to be localized. The display name of the element is shown to the user at run-time.</remarks>
		public string DisplayName
		{
			// Display name and description are stored per UI culture, so the value read depends on
			// the current thread's CultureInfo.CurrentUICulture and may be null under another
			// culture.
			get { return ResourceStrings[CultureInfo.CurrentUICulture.Name, "DisplayName"]; }
			set { ResourceStrings[CultureInfo.CurrentUICulture.Name, "DisplayName"] = value; }
		}

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>The description.</value>
		public string Description
		{
			get { return ResourceStrings[CultureInfo.CurrentUICulture.Name, "Description"]; }
			set { ResourceStrings[CultureInfo.CurrentUICulture.Name, "Description"] = value; }
		}

		/// <summary>
		/// Specifies if this <see cref="State"/> represents the base default state.
		/// </summary>
		/// <value></value>
		/// <remarks>This property is read-only.</remarks>
		public bool IsBase
		{
			get { return _isBase; }
			internal set
			{
				OnNotifyPropertyChanged("IsBase", ref _isBase, value); 
			}
		}

		/// <summary>
		/// Gets the default state value.
		/// </summary>
		/// <value></value>
		public bool IsDefault
		{
			get { return _isDefault; }
			set
			{
				// Setting true clears the flag on every other state in the owning form's or view's
				// collection. Setting false touches only this state. A nested state has no
				// ContainedList, so its siblings are left alone.
				if (value && ContainedList != null)
				{
					foreach (State i in ContainedList)
					{
						if (i.IsDefault && (i != this))
						{
							i.IsDefault = false;
						}
					}
				}
				OnNotifyPropertyChanged("IsDefault", ref _isDefault, value); 
			}
		}

		/// <summary>
		/// Gets or sets the parent state identifier.
		/// </summary>
		/// <value>The parent identifier.</value>
		public Guid ParentGuid
		{
			get { return _parentGuid; }
			set 
			{
				// The change is reported as "ParentID", matching the XML attribute name rather
				// than the property name.
				OnNotifyPropertyChanged("ParentID", ref _parentGuid, value); 
			}
		}

		/// <summary>
		/// Gets the parent form.
		/// </summary>
		public Form Form
		{
			get
			{
				// A nested state walks up through its containing states until it reaches a form;
				// it returns null when the chain ends at a view or nothing.
				if (Container is Form)
				{
					return Container as Form;
				}
				else if (Container is State)
				{
					return ((State)Container).Form;
				}

				return null;
			}
		}

		/// <summary>
		/// Gets the parent view.
		/// </summary>
		public View View
		{ 
			get
			{ 
				if (Container is View)
				{
					return Container as View;
				}
				else if (Container is State)
				{
					return ((State)Container).View;
				}
				return null;
			} 
		}
		
		/// <summary>
		/// Gets the parent state.
		/// </summary>
		public State ParentState
		{
			get
			{
				// A state nested in another state returns that state directly. A top-level state
				// resolves ParentGuid against the sibling collection of its form or view.
				if (Container is State)
				{
					return (State)Container;
				}
				
				// The parent lookup only runs when the parent identifier differs from this state's
				// own Guid, so a state whose ParentGuid is its own Guid never returns itself.
				if (Guid.Equals(this._parentGuid) == false)
				{
					if (Container is View)
					{
						return ((View)Container).States[_parentGuid];
					}
					if (Container is Form)
					{
						return ((Form)Container).States[_parentGuid];
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Gets the property collection.
		/// </summary>
		public PropertyCollection Properties
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}
				if (_properties == null)
				{
					_properties = new PropertyCollection(this);
				}
				return _properties;
			}
		}

		/// <summary>
		/// Gets the design property collection.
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
		/// Gets the event collection.
		/// </summary>
		public EventCollection Events
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}
				if (_events == null)
				{
					_events = new EventCollection(this);
				}
				return _events;
			}
		}

		/// <summary>
		/// Gets the state collection.
		/// </summary>
		public StateCollection States
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}
				if (_states == null)
				{
					_states = new StateCollection(this);
				}
				return _states;
			}
		}

		/// <summary>
		/// Gets the resource string collection.
		/// </summary>
		internal ResourceStringsCollection ResourceStrings
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}
				if (_resourceStrings == null)
				{
					_resourceStrings = new ResourceStringsCollection(this);
				}
				return _resourceStrings;
			}
		}
		#endregion

		/// <summary>
		/// Create a sub instance of this <see cref="State"/>.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException"><paramref name="name"/> is null.</exception>
		/// <exception cref="ArgumentException"><paramref name="name"/> is an empty string.</exception>
		public State CreateSubState(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			if (name == string.Empty)
			{
				throw new ArgumentException("name");
			}

			// The sub-state's ParentGuid points at this state, and the merge copies this state's
			// content into it before it is added to the form or view.
			State subState = new State(name);
			subState.ParentGuid = this.Guid;
			Helper helper = new Helper();
			helper.MergeState(this, subState, Guid.Empty, Guid.Empty, true, false);

			if (this.Form != null)
			{
				// A state whose container is a form has no view, and the reverse, so in practice
				// the sub-state is added to only one collection.
				this.Form.States.Add(subState);
			}
			if (this.View != null)
			{
				this.View.States.Add(subState);
			}

			return subState;
		}

		protected override IEnumerable ContainedList
		{
			get
			{
				if (Container != null)
				{
					if (Container is Form)
					{
						return (Container as Form).States;
					}
					else if (Container is View)
					{
						return (Container as View).States;
					}
				}
				return null;
			}
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			// Each value is applied only when present, so missing entries keep whatever the
			// instance already holds rather than being reset.
			if (content.HasProperty("IsBase"))
				IsBase = content.GetPropertyAsBoolean("IsBase");
			// Loading IsDefault as true runs the setter, which clears the flag on siblings already
			// in the container.
			if (content.HasProperty("IsDefault"))
				IsDefault = content.GetPropertyAsBoolean("IsDefault");
			if (content.HasProperty("Name"))
				Name = content.GetPropertyAsString("Name");
			if (content.HasProperty("DisplayName"))
				DisplayName = content.GetPropertyAsString("DisplayName");
			if (content.HasProperty("Description"))
				Description = content.GetPropertyAsString("Description");
			if (content.HasProperty("Properties"))
				content.GetListProperty("Properties", Properties);
			if (content.HasProperty("DesignProperties"))
				content.GetListProperty("DesignProperties", DesignProperties);
			if (content.HasProperty("Events"))
				content.GetListProperty("Events", Events);
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
			// Empty strings are left out, so on load they come back as absent rather than as an
			// empty value.
			if (Name != null)
			{
				if (Name.Length > 0)
				{
					content.SetProperty("Name", Name);
				}
			}
			if (DisplayName != null)
			{
				if (DisplayName.Length > 0)
				{
					content.SetProperty("DisplayName", DisplayName);
				}
			}
			if (Description != null)
			{
				if (Description.Length > 0)
				{
					content.SetProperty("Description", Description);
				}
			}
			content.SetProperty("IsBase", IsBase);
			content.SetProperty("IsDefault", IsDefault);
			// The private fields are checked so that saving does not create empty collections
			// through the lazy getters.
			if ((_properties != null) && (_properties.Count > 0))
			{
				content.SetListProperty("Properties", Properties);
			}
			if ((_designProperties != null) && (_designProperties.Count > 0))
			{
				content.SetListProperty("DesignProperties", DesignProperties);
			}
			if ((_events != null) && (_events.Count > 0))
			{
				content.SetListProperty("Events", Events);
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			if (IsDisposed == false)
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
					if (_events != null)
					{
						_events.Dispose();
					}
					if (_resourceStrings != null)
					{
						_resourceStrings.Dispose();
					}
					if (_states != null)
					{
						_states.Dispose();
					}
				}
				// Fields are cleared even when disposing is false; the lazy getters throw
				// ObjectDisposedException afterwards rather than recreating them.
				_name = null;
				_properties = null;
				_designProperties = null;
				_events = null;
				_resourceStrings = null;
				_states = null;
			}
			
			base.Dispose(disposing);
		}

		#region IClone
		/// <summary>
		/// Used to create a deep copy of the current <see cref="State"/>.
		/// </summary>
		public override T Clone<T>()
		{
			// Make sure that the Events in now have an asociated DefinitionReference.
			CreateReferences(this.Events);

			// The base clone is done before the collections are copied. UpdateGuids then remaps
			// _parentGuid to the clone of the parent, when that parent has been cloned in the same
			// operation.
			State state = base.Clone<State>();
			state._parentGuid = this._parentGuid;
			state._isBase = this._isBase;
			state._isDefault = this._isDefault;
			state._name = this._name;
			state.UpdateGuids();
			if (_properties != null)
			{
				// Each collection is cleared before copying, so nothing the base clone may have
				// put in it is duplicated.
				state.Properties.Clear();
				foreach (Property item in _properties)
				{
					state.Properties.Add(item.Clone<Property>());
				}
			}
			if (_designProperties != null)
			{
				state.DesignProperties.Clear();
				foreach (Property item in this.DesignProperties)
				{
					state.DesignProperties.Add(item.Clone<Property>());
				}
			}
			if (this._events != null)
			{
				state.Events.Clear();
				foreach (Event item in _events)
				{
					state.Events.Add(item.Clone<Event>());
				}
			}
			if (this._states != null)
			{
				state.States.Clear();
				foreach (State item in _states)
				{
					state.States.Add(item.Clone<State>());
				}
			}
			if (this._resourceStrings != null)
			{
				state.ResourceStrings.Clear();
				// Resource strings are cloned per culture, so display names and descriptions in
				// every culture carry over, not just the current one.
				foreach (PersistableObjectDictionaryEntry item in this._resourceStrings)
				{
					ResourceStrings rs = ((ResourceStrings)item.Value);
					state.ResourceStrings.Add(rs.Culture, rs.Clone<ResourceStrings>());
				}
			}

			return state as T;
		}

		private void CreateReferences(EventCollection events)
		{
			foreach (Event i in events)
			{
				CreateReferences(i);
			}
		}

		private void CreateReferences(Event eventInstance)
		{
			if (eventInstance.IsReference == false)
			{
				// Each non-reference definition gets a DefinitionReference that is cloned; its
				// result is discarded.
				new DefinitionReference(eventInstance.DefinitionGuid).Clone<DefinitionReference>();
			}
			CreateReferences(eventInstance.Handlers);
		}

		private void CreateReferences(HandlerCollection handlers)
		{
			foreach (Handler i in handlers)
			{
				CreateReferences(i);
			}
		}

		private void CreateReferences(Handler handlerInstance)
		{
			if (handlerInstance.IsReference == false)
			{
				new DefinitionReference(handlerInstance.DefinitionGuid).Clone<DefinitionReference>();
			}
			CreateReferences(handlerInstance.Conditions);
			CreateReferences(handlerInstance.Actions);
		}

		private void CreateReferences(ConditionCollection conditions)
		{
			foreach (Condition i in conditions)
			{
				CreateReferences(i);
			}
		}

		private void CreateReferences(Condition conditionInstance)
		{
			if (conditionInstance.IsReference == false)
			{
				new DefinitionReference(conditionInstance.DefinitionGuid).Clone<DefinitionReference>();
			}
		}

		private void CreateReferences(ActionCollection actions)
		{
			foreach (Action i in actions)
			{
				CreateReferences(i);
			}
		}
		
		private void CreateReferences(Action actionInstance)
		{
			if (actionInstance.IsReference == false)
			{
				new DefinitionReference(actionInstance.DefinitionGuid).Clone<DefinitionReference>();
				// Open and Popup actions also refer to a sub-form, so a reference is made for that
				// identifier too.
				if ((actionInstance.ActionType == ActionType.Open) || (actionInstance.ActionType == ActionType.Popup))
				{
					new DefinitionReference(actionInstance.SubFormGuid).Clone<DefinitionReference>();
				}
			}
			CreateReferences(actionInstance.Handlers);
		}
		#endregion
		
		#region IValidationContract Members

		protected override ValidationErrorCollection Validate()
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
			ValidationErrorCollection errors = base.Validate();
			if (Guid.Equals(Guid.Empty))
			{
				errors.Add(new ValidationError(Resources.ValidationStateGuidNullOrEmpty, false, this, "ValidationStateGuidNullOrEmpty"));
			}
			// The base state may have no name; every other state needs one.
			if (IsBase == false && string.IsNullOrEmpty(Name))
			{
				errors.Add(new ValidationError(Resources.ValidationStateNameNullOrEmpty, false, this, "ValidationStateNameNullOrEmpty"));
			}
			return errors;
		}

		#endregion

		#region XML Serialization

		internal void ReadXml(XmlReader reader)
		{
			if (this.IsDisposed)
			{
				throw new ObjectDisposedException(this.GetType().FullName);
			}
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					switch (reader.Name)
					{
						case "ID":
							this.Guid = new Guid(reader.Value);
							break;
						case "ParentID":
							this.ParentGuid = new Guid(reader.Value);
							break;
						case "IsBase":
							// The value is lowered first because XmlConvert accepts only lowercase
							// "true" and "false", while WriteXml writes bool.ToString() ("True").
							this.IsBase = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
							break;
						case "IsDefault":
							this.IsDefault = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
							break;
						default:
							ReadXmlAttribute(reader);
							break;
					}
				}
				while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
			// The element name is captured before reading so the loop stops at this element's own
			// end tag, even when a nested element with the same name ends first.
			string n = reader.Name;
			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmpty)
			{
				return;
			}
			while ((reader.NodeType != XmlNodeType.EndElement) || (reader.Name != n))
			{
				switch (reader.Name)
				{
					case "Name":
						this.Name = reader.ReadElementString("Name");
						break;
					case "DisplayName":
						this.DisplayName = reader.ReadElementString("DisplayName");
						break;
					case "Description":
						this.Description = reader.ReadElementString("Description");
						break;
					case "Properties":
						// Each collection is replaced, not merged, so reading into an existing
						// instance drops the items it held before.
						this._properties = new PropertyCollection(this);
						this._properties.ReadXml(reader);
						break;
					case "DesignProperties":
						this._designProperties = new PropertyCollection(this);
						this._designProperties.ReadXml(reader);
						break;
					case "Events":
						this._events = new EventCollection(this);
						this._events.ReadXml(reader);
						break;
					case "States":
						this._states = new StateCollection(this);
						this._states.ReadXml(reader);
						break;
					default:
						// Unknown child elements are skipped whole, keeping the reader aligned on
						// the next sibling.
						reader.Skip();
						break;
				}
			}
			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (this.IsDisposed)
			{
				throw new ObjectDisposedException(this.GetType().FullName);
			}
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			writer.WriteAttributeString("ID", Guid.ToString());
			// An empty ParentID is omitted; ReadXml then leaves ParentGuid at its current value.
			if (this.ParentGuid.Equals(Guid.Empty) == false)
			{
				writer.WriteAttributeString("ParentID", ParentGuid.ToString());
			}
			if (this.IsBase)
			{
				writer.WriteAttributeString("IsBase", this.IsBase.ToString());
			}
			if (this.IsDefault)
			{
				writer.WriteAttributeString("IsDefault", this.IsDefault.ToString());
			}
			this.WriteXmlAttributes(writer);

			if (this._name != null)
			{
				if (this._name.Length > 0)
				{
					writer.WriteElementString("Name", this._name);
				}
			}
			if (this.DisplayName != null)
			{
				if (this.DisplayName.Length > 0)
				{
					writer.WriteElementString("DisplayName", this.DisplayName);
				}
			}
			if (this.Description != null)
			{
				// Unlike DisplayName, an empty description is still written as an empty element.
				writer.WriteElementString("Description", this.Description);
			}
			if ((this._properties != null) && (this._properties.Count > 0))
			{
				writer.WriteStartElement("Properties");
				this._properties.WriteXml(writer);
				writer.WriteEndElement();
			}
			if ((this._designProperties != null) && (this._designProperties.Count > 0))
			{
				writer.WriteStartElement("DesignProperties");
				this._designProperties.WriteXml(writer);
				writer.WriteEndElement();
			}
			if ((this._events != null) && (this._events.Count > 0))
			{
				writer.WriteStartElement("Events");
				this._events.WriteXml(writer);
				writer.WriteEndElement();
			}
			if ((this._states != null) && (this._states.Count > 0))
			{
				writer.WriteStartElement(COLLECTION_NODE_NAME);
				this._states.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		#endregion
		
		private void UpdateGuids()
		{
			// update GUIDs of cloned objects
			State cloned = this.GetClonedInstance<State>(_parentGuid);
			// When the parent was not part of the same clone, the original parent identifier is
			// kept.
			if (cloned != null)
			{
				_parentGuid = cloned.Guid;
			}
		}

		internal override void UpdateClonedGuids()
		{
			if (_properties != null)
			{
				foreach (Property prop in _properties)
				{
					prop.UpdateClonedGuids();
				}
			}
			if (_designProperties != null)
			{
				foreach (Property prop in DesignProperties)
				{
					prop.UpdateClonedGuids();
				}
			}
			if (_events != null)
			{
				foreach (Event e in _events)
				{
					e.UpdateClonedGuids();
				}
			}
			if (_states != null)
			{
				foreach (State s in _states)
				{
					s.UpdateClonedGuids();
				}
			}

			// Children are remapped before this state's own parent identifier.
			this.UpdateGuids();
		}
	}
}
