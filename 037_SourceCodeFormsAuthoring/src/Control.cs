using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Styling;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Forms.Authoring.Properties;
using SourceCode.Framework.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Forms.Authoring
{
	/// <summary>
	/// Represents a control element of a view.
	/// </summary>
	public sealed class Control : BaseObject, IEventSource, IPropertyContainer
	{
		/// <summary>The collection node name in Xml representation.</summary>
		internal const string COLLECTION_NODE_NAME = "Controls";
		/// <summary>The item node name in Xml representation.</summary>
		internal const string ITEM_NODE_NAME = "Control";

		/// <summary>
		/// Setting Name on a control inside a collection checks uniqueness against the sibling
		/// controls, and a clash throws ArgumentException. ReadXml and Clone write this field
		/// directly, so they skip that check.
		/// </summary>
		private string _name;
		private string _type;
		private Guid? _fieldGuid;
		private Field _field;
		private Guid? _expressionGuid;
		private StyleCollection _styles;
		private ConditionalStyleCollection _conditionalStyles;
		private PropertyCollection _properties;
		private PropertyCollection _designProperties;
		private ResourceStringsCollection _resourceStrings;

		/// <summary>
		/// Initializes a new instance of the <see cref="Control"/> class.
		/// </summary>
		public Control()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Control"/> class.
		/// </summary>
		/// <param name="guid">The global unique identifier.</param>
		internal Control(Guid guid)
			: base()
		{
			// This sets only the identifier. Name and Type stay null until they are assigned or
			// loaded.
			Guid = guid;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Control"/> class.
		/// </summary>
		public Control(string type, Field field)
			: this()
		{
			if (type == null)
			{
				throw new ArgumentNullException("type", String.Format(Resources.ErrorArgumentNull, "type"));
			}
			if (type.Length == 0)
			{
				throw new ArgumentException(String.Format(Resources.ErrorArgumentEmpty, "type"));
			}
			if (field == null)
			{
				throw new ArgumentNullException("field", String.Format(Resources.ErrorArgumentNull, "field"));
			}
			// The default name is the field name followed by the type. For example, field
			// "Surname" with type "TextBox" gives "SurnameTextBox".
			Name = field.Name + type;
			Type = type;
			Field = field;

			// This clears the modified flag that the property setters above raised, so a newly
			// built control does not count as edited.
			SetModified(false);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Control"/> class.
		/// </summary>
		public Control(string name, string type)
			: this()
		{
			if (name == null)
			{
				throw new ArgumentNullException("name", String.Format(Resources.ErrorArgumentNull, "name"));
			}
			if (name.Length == 0)
			{
				throw new ArgumentException(String.Format(Resources.ErrorArgumentEmpty, "name"));
			}
			if (type == null)
			{
				throw new ArgumentNullException("type", String.Format(Resources.ErrorArgumentNull, "type"));
			}
			if (type.Length == 0)
			{
				throw new ArgumentException(String.Format(Resources.ErrorArgumentEmpty, "type"));
			}
			Name = name;
			Type = type;
			
			// The setters for Name and Type mark the object modified, so the flag is reset here.
			SetModified(false);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Control"/> class.
		/// </summary>
		public Control(string name, string type, Field field)
			: this()
		{
			if (name == null)
			{
				throw new ArgumentNullException("name", String.Format(Resources.ErrorArgumentNull, "name"));
			}
			if (name.Length == 0)
			{
				throw new ArgumentException(String.Format(Resources.ErrorArgumentEmpty, "name"));
			}
			if (type == null)
			{
				throw new ArgumentNullException("type", String.Format(Resources.ErrorArgumentNull, "type"));
			}
			if (type.Length == 0)
			{
				throw new ArgumentException(String.Format(Resources.ErrorArgumentEmpty, "type"));
			}
			if (field == null)
			{
				throw new ArgumentNullException("field", String.Format(Resources.ErrorArgumentNull, "field"));
			}
			Name = name;
			Type = type;
			Field = field;

			// The flag is reset so that initial values set during construction do not count as
			// user edits.
			SetModified(false);
		}

		/// <summary>
		/// Gets or sets the name of the control. The <see cref="Name"/> is
		/// used when resolving this <see cref="Control"/> from a <see cref="ControlCollection"/>.
		/// </summary>
		/// <value>The name of the control.</value>
		public string Name
		{
			get { return _name; }
			set
			{
				// Get the controls collection and ensure that the name is unique...
				if (!string.Equals(_name, value, StringComparison.InvariantCultureIgnoreCase))
					(ContainedList as ControlCollection)?.EnsureUniqueControlName(value);

				OnNotifyPropertyChanged("Name", ref _name, value);
			}
		}

		/// <summary>
		/// Gets or sets the display name of the control. This property's value is persisted
		/// in the control's resource strings for the current UI culture.
		/// </summary>
		/// <value>The display name of the control.</value>
		public string DisplayName
		{
			// The value is stored per UI culture, so reading under a different CurrentUICulture
			// returns that culture's entry, not the one written earlier.
			get { return ResourceStrings[System.Threading.Thread.CurrentThread.CurrentUICulture.Name, "DisplayName"]; }
			set { ResourceStrings[System.Threading.Thread.CurrentThread.CurrentUICulture.Name, "DisplayName"] = value; }
		}


		/// <summary>
		/// Gets or sets the type of the control.
		/// </summary>
		/// <value>The type.</value>
		public string Type
		{
			get { return _type; }
			set
			{
				OnNotifyPropertyChanged("Type", ref _type, value);
			}
		}

		/// <summary>
		/// Gets or sets the unique identifier of the recordset field of which the value is represented by this control.
		/// </summary>
		/// <value>The unique identifier of the recordset field, or <see langword="null"/>
		/// when it's not referencing a recordset field.</value>
		internal Guid? FieldGuid
		{
			get { return _fieldGuid; }
			set { OnNotifyPropertyChanged("FieldGuid", ref _fieldGuid, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="Field"/> of which the value is represented by this control.
		/// </summary>
		/// <value>The <see cref="Field"/>, or null if this control is not bound to a recordset.</value>
		public Field Field
		{
			get
			{
				// The cached field is refreshed when it is missing or its Guid no longer matches
				// _fieldGuid. The lookup searches the view's sources in order and keeps the first
				// match.
				if (_fieldGuid.HasValue)
				{
					if (_field == null || !_fieldGuid.Value.Equals(_field.Guid))
					{
						if (View != null)
						{
							var collection = View.Sources;

							foreach (Source source in collection)
							{
								 // _field is overwritten on every pass. When no source has the
								 // field, it ends as whatever the last source returned.
								 _field = source.Fields[_fieldGuid.Value];
								if (_field != null)
								{
									break;
								}
							}
							
						}
					}
					// A control held by a Form, or not yet contained anywhere, has no View to
					// search. In that case this returns the cached field, which may be null.
					return _field;
				}
				return null;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value", String.Format(Resources.ErrorArgumentNull, "value"));
				}
				// A field that belongs to another view is rejected. A control or field not yet
				// attached to any view passes this check.
				if (this.View != null && value.Source.View != null && value.Source.View != this.View)
				{
					throw new ArgumentException("Field not of the same View");
				}
				// Only the identifier is stored. The getter resolves the Field object lazily
				// through the view's sources.
				FieldGuid = value.Guid;
			}
		}

		/// <summary>
		/// Gets or sets the identifier of the expression on this control.
		/// </summary>
		/// <value>The expression identifier.</value>
		internal Guid? ExpressionGuid
		{
			get { return _expressionGuid; }
			set { OnNotifyPropertyChanged("ExpressionGuid", ref _expressionGuid, value); }
		}

		/// <summary>
		/// Gets or sets the expression on this control.
		/// </summary>
		/// <value>The expression.</value>
		public ControlExpression Expression
		{
			get
			{
				// The view takes priority over the form. A control not yet placed in a container
				// returns null even when ExpressionGuid is set.
				if (_expressionGuid.HasValue)
				{
					// Retrieve from view's expressions...
					if (View != null)
					{
						return View.Expressions[_expressionGuid.Value];
					}
					// Retrieve from form's expressions...
					if (Form != null)
					{
						return Form.Expressions[_expressionGuid.Value];
					}
				}
				return null;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value", String.Format(Resources.ErrorArgumentNull, "value"));
				}
				
				// If the containing form/view doesn't contain this expression then add it...
				if (this.View != null && !this.View.Expressions.Contains(value))
				{
					// The expression is registered with the container so that the getter, which
					// looks it up by Guid, can find it again.
					this.View.Expressions.Add(value);
				}
				if (this.Form != null && !this.Form.Expressions.Contains(value))
				{
					this.Form.Expressions.Add(value);
				}
				ExpressionGuid = value.Guid;
			}
		}

		/// <summary>
		/// Gets the collection representing the styling properties.
		/// </summary>
		/// <value>The styles.</value>
		public StyleCollection Styles
		{
			get
			{
				// All of the lazy collection getters throw after disposal instead of re-creating a
				// collection on a disposed control.
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}
				if (_styles == null)
				{
					_styles = new StyleCollection(this);
				}
				return _styles;
			}
		}

		/// <summary>
		/// Gets the collection representing conditional styling properties.
		/// </summary>
		/// <value>The conditional styles.</value>
		public ConditionalStyleCollection ConditionalStyles
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}
				if (_conditionalStyles == null)
				{
					_conditionalStyles = new ConditionalStyleCollection(this);
				}
				return _conditionalStyles;
			}
		}

		/// <summary>
		/// Gets the collection containing user-defined properties.
		/// </summary>
		/// <value>The properties.</value>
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
		/// Gets the collection containing internal design properties. This collection does not contain user-defined properties.
		/// </summary>
		/// <value>The design properties.</value>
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
		/// Gets the View object that contains this Control object.
		/// </summary>
		/// <value></value>
		public View View
		{
			get { return Container as View; }
		}

		/// <summary>
		/// Gets the <see cref="SourceCode.Forms.Authoring.Form"/> that contains this Control.
		/// </summary>
		/// <value>The form.</value>
		public Form Form
		{
			get { return Container as Form; }
		}

		/// <summary>
		/// The resource strings...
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

		/// <summary>
		/// Gets the controls collection of the view or form containing this instance.
		/// </summary>
		protected override System.Collections.IEnumerable ContainedList
		{
			get
			{
                        // Controls can live in either a View or a Form. Any other container gives
                        // null, which turns off the name uniqueness check.
                        if (Container == null) return null;
                        View view = Container as View;
                        if (view != null) return view.Controls;
                        var form = Container as Form;
                        return form?.Controls;
                    }
        }

		/// <summary>
		/// Loads the specified ISerializationInfo object content.
		/// </summary>
		/// <param name="content">The ISerializationInfo object containing the information this object will be initialized from.</param>
		/// <exception cref="ArgumentNullException">Thrown when content is <see langword="null"/>.</exception>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			// Each member is optional in the content, and missing ones keep their current values.
			// Name goes through its setter, so it is checked for uniqueness against the current
			// collection.
			if (content.HasProperty("ControlType"))
			{
				Type = content.GetPropertyAsString("ControlType");
			}
			if (content.HasProperty("Name"))
			{
				Name = content.GetPropertyAsString("Name");
			}
			if (content.HasProperty("DisplayName"))
			{
				// The display name is stored under the current UI culture at load time.
				DisplayName = content.GetPropertyAsString("DisplayName");
			}
			if (content.HasProperty("FieldID"))
			{
				FieldGuid = content.GetPropertyAsGuid("FieldID");
			}
			if (content.HasProperty("ExpressionID"))
			{
				ExpressionGuid = content.GetPropertyAsGuid("ExpressionID");
			}
			if (content.HasProperty("Styles"))
			{
				content.GetListProperty("Styles", Styles);
			}
			if (content.HasProperty("ConditionalStyles"))
			{
				content.GetListProperty("ConditionalStyles", ConditionalStyles);
			}
			if (content.HasProperty("Properties"))
			{
				content.GetListProperty("Properties", Properties);
			}
			if (content.HasProperty("DesignProperties"))
			{
				content.GetListProperty("DesignProperties", DesignProperties);
			}
		}

		/// <summary>
		/// Saves this instance to the specified ISerializationInfo object.
		/// </summary>
		/// <param name="content">The ISerializationInfo object this instance will save itself to.</param>
		/// <exception cref="ArgumentNullException">Thrown when content is <see langword="null"/>.</exception>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			content.SetProperty("ControlType", Type);
			if (!String.IsNullOrEmpty("Name"))
			{
				content.SetProperty("Name", Name);
			}
			if (!String.IsNullOrEmpty(DisplayName))
			{
				content.SetProperty("DisplayName", DisplayName);
			}
			// An empty Guid is treated the same as no reference and is not saved.
			if (_fieldGuid.HasValue && _fieldGuid != Guid.Empty)
			{
				content.SetProperty("FieldID", _fieldGuid.Value);
			}
			if (_expressionGuid.HasValue && _expressionGuid != Guid.Empty)
			{
				content.SetProperty("ExpressionID", _expressionGuid.Value);
			}
			// The check uses the backing fields so that saving does not create empty collections
			// through the lazy getters.
			if (_styles != null && _styles.Count > 0)
			{
				content.SetListProperty("Styles", Styles);
			}
			if (_conditionalStyles != null && _conditionalStyles.Count > 0)
			{
				content.SetListProperty("ConditionalStyles", ConditionalStyles);
			}
			if (_properties != null && _properties.Count > 0)
			{
				content.SetListProperty("Properties", Properties);
			}
			if (_designProperties != null && _designProperties.Count > 0)
			{
				content.SetListProperty("DesignProperties", DesignProperties);
			}
		}

		/// <summary>
		/// Reads the XML representation of this object.
		/// </summary>
		/// <param name="reader">The <see cref="XmlReader"/> from which this object gets its state from.</param>
		/// <exception cref="ObjectDisposedException">The instance was disposed.</exception>
		/// <exception cref="ArgumentNullException">reader is <see langword="null"/>.</exception>
		internal void ReadXml(XmlReader reader)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(GetType().Name, Resources.ErrorObjectDisposed);
			}
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}


			// Attributes
			if (reader.HasAttributes)
			{
				// Attributes are read before the element is consumed. Unknown attributes go to
				// ReadXmlAttribute so the base class can handle them.
				reader.MoveToFirstAttribute();
				do
				{
					switch (reader.Name)
					{
						case "ID":
							// new Guid throws FormatException when an ID, FieldID or ExpressionID
							// value is malformed.
							Guid = new Guid(reader.Value);
							break;
						case "FieldID":
							_fieldGuid = new Guid(reader.Value);
							break;
						case "ExpressionID":
							_expressionGuid = new Guid(reader.Value);
							break;
						case "Type":
							_type = reader.Value;
							break;
						default:
							ReadXmlAttribute(reader);
							break;
					}
				}
				while (reader.MoveToNextAttribute());
				// The reader must be back on the element before IsEmptyElement and
				// ReadStartElement are used.
				reader.MoveToElement();
			}
			// Members
			String name = reader.Name;
			// This flag has to be captured before ReadStartElement. After that call, the reader
			// has moved past the element.
			Boolean isEmpty = reader.IsEmptyElement;

			reader.ReadStartElement();
			// Check if it's an empty element...
			if (isEmpty)
			{
				return;
			}
			// The loop stops only at this element's own end tag. Child elements are consumed by
			// their readers, and unknown ones are skipped whole.
			while (reader.NodeType != XmlNodeType.EndElement || reader.Name != name)
			{
				switch (reader.Name)
				{
					case "Name":
						// The name is written straight to the field, so no uniqueness check runs
						// here. ControlCollection.Add checks it when the control is added.
						_name = reader.ReadElementString();
						break;
					case "DisplayName":
						DisplayName = reader.ReadElementString();
						break;
					case "Styles":
						_styles = new StyleCollection(this);
						_styles.ReadXml(reader);
						break;
					case "ConditionalStyles":
						_conditionalStyles = new ConditionalStyleCollection(this);
						_conditionalStyles.ReadXml(reader);
						break;
					case "Properties":
						_properties = new PropertyCollection(this);
						_properties.ReadXml(reader);
						break;
					case "DesignProperties":
						_designProperties = new PropertyCollection(this);
						_designProperties.ReadXml(reader);
						break;
					default:
						reader.Skip();
						break;
				}
			}
			reader.ReadEndElement();
		}

		/// <summary>
		/// Writes the XML representation of this instance.
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/> to write this instance's serialized state to.</param>
		/// <exception cref="ObjectDisposedException">The instance was disposed.</exception>
		/// <exception cref="ArgumentNullException">writer is <see langword="null"/>.</exception>
		internal void WriteXml(XmlWriter writer)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(GetType().Name, Resources.ErrorObjectDisposed);
			}
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}
			writer.WriteAttributeString("ID", Guid.ToString());
			if (_fieldGuid.HasValue)
			{
				// The Guid value is written in its default string form, which ReadXml parses back
				// with new Guid.
				writer.WriteAttributeString("FieldID", _fieldGuid.ToString());
			}
			if (_expressionGuid.HasValue)
			{
				writer.WriteAttributeString("ExpressionID", _expressionGuid.ToString());
			}
			if (_type != null)
			{
				writer.WriteAttributeString("Type", _type);
			}
			// Extra attributes from the base class must be written before the first child element,
			// because XmlWriter does not allow attributes after content.
			WriteXmlAttributes(writer);

			if (!String.IsNullOrEmpty(Name))
			{
				writer.WriteElementString("Name", Name);
			}
			if (!String.IsNullOrEmpty(DisplayName))
			{
				writer.WriteElementString("DisplayName", DisplayName);
			}

			// Styles are written only when the collection has items and does not report itself
			// empty.
			if (_styles != null && _styles.Count > 0
				&& !_styles.IsEmpty
				)
			{
				writer.WriteStartElement("Styles");
				_styles.WriteXml(writer);
				writer.WriteEndElement();
			}
			if (_conditionalStyles != null && _conditionalStyles.Count > 0)
			{
				writer.WriteStartElement("ConditionalStyles");
				_conditionalStyles.WriteXml(writer);
				writer.WriteEndElement();
			}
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
		}

		/// <summary>
		/// Releases the unmanaged resources used by this <see cref="Control"/> and optionally releases the managed resources as well.
		/// </summary>
		/// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// This block runs only once. The base Dispose is still called every time.
			if (!IsDisposed)
			{
				_name = null;
				_expressionGuid = null;
				_type = null;

				// Owned collections are disposed only on an explicit dispose, not during
				// finalization.
				if (disposing)
				{
					if (_styles != null)
					{
						_styles.Dispose();
					}
					if (_conditionalStyles != null)
					{
						_conditionalStyles.Dispose();
					}
					if (_properties != null)
					{
						_properties.Dispose();
					}
					if (_designProperties != null)
					{
						_designProperties.Dispose();
					}
					if (_resourceStrings != null)
					{
						_resourceStrings.Dispose();
					}
				}
				_designProperties = null;
				_properties = null;
				_conditionalStyles = null;
				_styles = null;
			}
			base.Dispose(disposing);
		}

		Guid IEventSource.SourceID
		{
			get { return Guid; }
		}

		EventSourceType IEventSource.SourceType
		{
			get { return EventSourceType.Control; }
		}

		/// <summary>
		/// Checks whether this <see cref="Control"/> contains valid information.
		/// </summary>
		/// <returns>The collection of validation errors found.</returns>
		/// <exception cref="ObjectDisposedException">
		/// This instance is disposed.</exception>
		protected override ValidationErrorCollection Validate()
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
			// Get the base errors collection...
			ValidationErrorCollection errors = base.Validate();

			// GUID...
			if (Guid.Equals(Guid.Empty))
			{
				errors.Add(new ValidationError(Resources.ValidationControlGuidNullOrEmpty,
					false, this, "ValidationControlGuidNullOrEmpty"));
			}

			// Name...
			if (String.IsNullOrEmpty(Name))
			{
				errors.Add(new ValidationError(Resources.ValidationControlNameNullOrEmpty,
					false, this, "ValidationControlNameNullOrEmpty"));
			}
			return errors;
		}

		/// <summary>
		/// Updates the field and expression references with the identifiers of their cloned instances.
		/// </summary>
		private void UpdateGuids()
		{
			// This remaps references to any field or expression that was cloned in the same
			// operation. A reference with no cloned counterpart keeps its original Guid.
			if (_fieldGuid.HasValue && _fieldGuid != Guid.Empty)
			{
				Field clonedInstance = GetClonedInstance<Field>(_fieldGuid.Value);
				if (clonedInstance != null)
				{
					_fieldGuid = clonedInstance.Guid;
				}
			}
			if (_expressionGuid.HasValue && _expressionGuid != Guid.Empty)
			{
				ControlExpression clonedInstance = GetClonedInstance<ControlExpression>(_expressionGuid.Value);
				if (clonedInstance != null)
				{
					_expressionGuid = clonedInstance.Guid;
				}
			}
		}

		internal override void UpdateClonedGuids()
		{
			if (_styles != null)
			{
				foreach (Style style in _styles)
				{
					style.UpdateClonedGuids();
				}
			}
			if (_conditionalStyles != null)
			{
				foreach (ConditionalStyle conditionalStyle in _conditionalStyles)
				{
					conditionalStyle.UpdateClonedGuids();
				}
			}
			if (_properties != null)
			{
				foreach (Property property in _properties)
				{
					property.UpdateClonedGuids();
				}
			}
			// This goes through the getter, so it creates an empty DesignProperties collection
			// when none exists, and it throws if the control is disposed.
			if (DesignProperties != null)
			{
				foreach (Property property in DesignProperties)
				{
					property.UpdateClonedGuids();
				}
			}

			// The nested items are remapped first, then this control's own field and expression
			// references.
			UpdateGuids();
		}

		/// <summary>
		/// Returns a copy of this object.
		/// </summary>
		/// <typeparam name="T">The type of the object to return.</typeparam>
		/// <returns>The duplicate copy of this object.</returns>
		public override T Clone<T>()
		{
			Control clone = base.Clone<Control>();

			// The fields are copied directly, so the clone keeps the same name without a
			// uniqueness check. Adding it to the same collection will then throw.
			clone._name = _name;
			clone._type = _type;
			clone._fieldGuid = _fieldGuid;
			clone._expressionGuid = _expressionGuid;

			// This remaps references that were already cloned at this point. UpdateClonedGuids can
			// run again after all clones exist.
			clone.UpdateGuids();

			if (_styles != null)
			{
				// Each child collection is rebuilt from clones of the items, so editing the copy
				// never changes this control's items.
				clone.Styles.Clear();
				foreach (Style styleSetting in _styles)
				{
					clone.Styles.Add(styleSetting.Clone<Style>());
				}
			}
			if (_conditionalStyles != null)
			{
				clone.ConditionalStyles.Clear();
				foreach (ConditionalStyle conditionalStyleSetting in _conditionalStyles)
				{
					clone.ConditionalStyles.Add(conditionalStyleSetting.Clone<ConditionalStyle>());
				}
			}
			if (_properties != null)
			{
				clone.Properties.Clear();
				foreach (Property property in _properties)
				{
					clone.Properties.Add(property.Clone<Property>());
				}
			}
			if (_designProperties != null)
			{
				clone.DesignProperties.Clear();
				foreach (Property property in DesignProperties)
				{
					clone.DesignProperties.Add(property.Clone<Property>());
				}
			}
			if (_resourceStrings != null)
			{
				clone.ResourceStrings.Clear();
				foreach (object entry in _resourceStrings)
				{
					// The resource strings collection enumerates dictionary entries, and each
					// value is one culture's ResourceStrings, keyed by its culture.
					ResourceStrings resourceString = (ResourceStrings)((PersistableObjectDictionaryEntry)entry).Value;
					clone.ResourceStrings.Add(resourceString.Culture, resourceString.Clone<ResourceStrings>());
				}
			}
			return clone as T;
		}
	}
}
