/*
 * Models one form definition for an authoring tool. It holds the form's scalar settings, a bit set
 * of flags and a set of child collections that are created on first access. The form is persisted
 * in two ways: OnLoad and OnSave write property lists through ISerializationInfo, which is what
 * the project-file Save path uses, while ReadXml and WriteXml handle raw XML, which ToXml and
 * FromXml wrap and which deployment embeds as a package resource. The States collection is
 * expected to hold one base state and one default state; BaseState creates the base state on
 * demand and Validate reports wrong counts. After Dispose, every collection getter throws instead
 * of recreating its collection.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.ComponentModel;

using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Serialization;
using SourceCode.Framework.Deployment;
using SourceCode.Configuration;

using SourceCode.Forms.Authoring.Properties;
using SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.Forms.Authoring
{
	#region Form

	/// <summary>
	/// Represents a form definition.
	/// </summary>
	[Serializable]
	public sealed class Form : BaseControlObject, IForm, IBaseNamedObject, IParameterContainer<FormParameterCollection>, IExpressionContainer, IControlContainer, IValidationGroupContainer, IStateContainer, IPanelContainer, IXmlSerializableObject, IEventSource, IProjectFileContent, IServiceProvider, IValidationContainer, IDeploymentContainer, IDeployable, IRepairValidationError, ICloneable
	{
		#region Constants

		/// <summary>
		/// Element names used by ToXml and FromXml. COLLECTION_NODE_NAME is also the resource
		/// category under which PrepareForDeployment stores the form's XML.
		/// </summary>
		internal const string COLLECTION_NODE_NAME = "Forms";
		internal const string ITEM_NODE_NAME = "Form";
		/// <summary>
		/// Appended to Name to form a file name when the form is not inside a project file, and
		/// whenever the name is changed through IProjectFileContent.Name.
		/// </summary>
		private const string FILE_EXTENSION = ".spdx";

		#endregion

		#region Fields (Private)

		private FormLayout _layout;
		private FormType _type;
		private string _theme;
		private string _name;
		private FormParameterCollection _parameters;
		private ControlExpressionCollection _expressions;
		private ControlCollection _controls;
		private PanelCollection _panels;
		private StateCollection _states;
		private ValidationGroupCollection _validationGroups;
		private ResourceStringsCollection _resourceStrings;
		private TranslationCollection _translations;
		/// <summary>
		/// Bit set behind IsSystem, IsInternal, IsAnonymous, IsApplication, IsOffline, IsGenerated
		/// and IsUserModified. Each of those properties reads or changes only its own bit.
		/// </summary>
		private FormFlags _flags;
		/// <summary>
		/// Set only through IProjectFileContent.SetOutputLogger and passed to
		/// DeploymentPackage.Execute. If SetOutputLogger was never called, Deploy passes null.
		/// </summary>
		private IEngineProxy _buildLogger;

		#endregion

		#region Events

		/// <summary>
		/// NonSerialized keeps subscribed handlers out of binary serialization, so a deserialized
		/// form starts with no RepairError subscribers.
		/// </summary>
		[NonSerialized]
		private EventHandler<RepairValidationErrorEventArgs> RepairError;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new instance of the <see cref="Form"/> class.
		/// </summary>
		public Form()
		{
			// A new form always starts with a base state in States.
			CreateBaseState();
		}

		/// <summary>
		/// Creates a new instance of the <see cref="Form"/> class with the specified XML
		/// definition.
		/// </summary>
		/// <param name="definition"></param>
		public Form(string definition)
		{
			// No base state is created here. One comes from the XML's States element, or BaseState
			// creates it later when first read.
			FromXml(definition);
		}

		/// <summary>
		/// Creates a new instance of the <see cref="Form"/> class with the specified name
		/// and description.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="description"></param>
		public Form(string name, string description)
		{
			// A null name and an empty name raise different exception types.
			if (name == null)
			{
				throw new ArgumentNullException("name", string.Format(CultureInfo.CurrentCulture, Resources.ErrorArgumentNull, "name"));
			}
			else if (name.Length == 0)
			{
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.ErrorArgumentEmpty, "name"));
			}

			this.Name = name;
			// Description is stored in ResourceStrings under the current UI culture, not in a
			// field.
			this.Description = description;

			CreateBaseState();
			// Runs after all of the assignments above, so it has the final word on the modified
			// mark of the new form.
			SetModified(false);
		}

		/// <summary>
		/// Creates a new instance of the <see cref="Form"/> class with the specified type, name,
		/// and description.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="description"></param>
		/// <param name="type"></param>
		public Form(string name, string description, FormType type) : this(name, description)
		{
			this.Type = type;
			// Repeated because the Type assignment runs after the chained constructor has already
			// called SetModified(false).
			SetModified(false);
		}

		/// <summary>
		/// Creates a new instance of the <see cref="Form"/> class with the specified name,
		/// description and layout.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="description"></param>
		/// <param name="layout"></param>
		public Form(string name, string description, FormLayout layout): this(name, description)
		{
			this.Layout = layout;
			SetModified(false);
		}

		/// <summary>
		/// Creates a new instance of the <see cref="Form"/> class with the specified name,
		/// description, type and layout.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="description"></param>
		/// <param name="type"></param>
		/// <param name="layout"></param>
		public Form(string name, string description, FormType type, FormLayout layout) : this(name, description)
		{
			this.Type = type;
			this.Layout = layout;
			SetModified(false);
		}

		#endregion

		#region Properties (Public)

		/// <summary>
		/// Gets or sets the version that is written in the rendered output.
		/// </summary>
		[Browsable(false)]
		public int RenderVersion { get; set; } = Global.RENDER_VERSION;

		/// <summary>
		/// Gets or sets the <see cref="FormType"/> of the <see cref="Form"/>.
		/// </summary>
		public FormType Type
		{
			get { return _type; }
			set { OnNotifyPropertyChanged<FormType>("Type", ref _type, value); }
		}

		[Browsable(false)]
		public bool IsSystem
		{
			// True only when the IsSystem bit is set in _flags, whatever the other bits hold. The
			// other Is* getters test their own bits the same way.
			get { return (_flags & FormFlags.IsSystem) == FormFlags.IsSystem; }
			set { FlagSetter("IsSystem", FormFlags.IsSystem, value); }
		}

		[Browsable(false)]
		public bool IsInternal
		{
			get { return (_flags & FormFlags.IsInternal) == FormFlags.IsInternal; }
			set { FlagSetter("IsInternal", FormFlags.IsInternal, value); }
		}

		/// <summary>
		/// Gets or sets whether the form is anonymous.
		/// </summary>
		[Browsable(false)]
		public bool IsAnonymous
		{
			get { return (_flags & FormFlags.IsAnonymous) == FormFlags.IsAnonymous; }
			set { FlagSetter("IsAnonymous", FormFlags.IsAnonymous, value); }
		}

		[Browsable(false)]
		public bool IsApplication
		{
			get { return (_flags & FormFlags.IsApplication) == FormFlags.IsApplication; }
			set { FlagSetter("IsApplication", FormFlags.IsApplication, value); }
		}

		[Browsable(false)]
		public bool IsOffline
		{
			get { return (_flags & FormFlags.IsOffline) == FormFlags.IsOffline; }
			set { FlagSetter("IsOffline", FormFlags.IsOffline, value); }
		}

		/// <summary>
		/// Gets or sets whether the displayed form is generated or user designed.
		/// </summary>
		[Browsable(false)]
		public bool IsGenerated
		{
			get { return (_flags & FormFlags.IsGenerated) == FormFlags.IsGenerated; }
			set { FlagSetter("IsGenerated", FormFlags.IsGenerated, value); }
		}

		/// <summary>
		/// Gets or sets whether the displayed form is generated but has been modified by the user designer.
		/// </summary>
		[Browsable(false)]
		public bool IsUserModified
		{
			get { return (_flags & FormFlags.IsUserModified) == FormFlags.IsUserModified; }
			set { FlagSetter("IsUserModified", FormFlags.IsUserModified, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="Form"/> name.
		/// </summary>
		public string Name
		{
			get { return _name; }
			set { OnNotifyPropertyChanged<string>("Name", ref _name, value); }
		}

		/// <summary>
		/// Gets or sets the display name.
		/// </summary>
		public string DisplayName
		{
			// The key is the current UI culture name. A value set under "en-US" is not returned
			// when the form is read under "fr-FR", because that read looks up the "fr-FR" entry.
			get { return ResourceStrings[CultureInfo.CurrentUICulture.Name, "DisplayName"]; }
			set { ResourceStrings[CultureInfo.CurrentUICulture.Name, "DisplayName"] = value; }
		}

		/// <summary>
		/// Gets or sets the <see cref="Form"/> description.
		/// </summary>
		public string Description
		{
			get { return ResourceStrings[CultureInfo.CurrentUICulture.Name, "Description"]; }
			set { ResourceStrings[CultureInfo.CurrentUICulture.Name, "Description"] = value; }
		}

		/// <summary>
		/// Gets or sets the <see cref="FormLayout"/> of the <see cref="Form"/>.
		/// </summary>
		public FormLayout Layout
		{
			get { return _layout; }
			set { OnNotifyPropertyChanged<FormLayout>("Layout", ref _layout, value); }
		}

		/// <summary>
		/// Gets or sets the name of the theme that this form uses.
		/// </summary>
		public string Theme
		{
			get { return _theme; }
			set { OnNotifyPropertyChanged<string>("Theme", ref _theme, value); }
		}

		/// <summary>
		/// Gets the <see cref="FormParameter"/>s collection for the current <see cref="Form"/>.
		/// </summary>
		[Browsable(false)]
		public FormParameterCollection Parameters
		{
			get
			{
				// This lazy pattern repeats for every collection getter: throw once the form is
				// disposed, otherwise create the collection on first access with this form as its
				// owner.
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}
				else if (_parameters == null)
				{
					_parameters = new FormParameterCollection(this);
				}

				return _parameters;
			}
		}

		/// <summary>
		/// Gets the <see cref="Translation"/> items defined for this <see cref="Form"/> object.
		/// </summary>
		[Browsable(false)]
		public TranslationCollection Translations
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}
				else if (_translations == null)
				{
					_translations = new TranslationCollection(this);
				}

				return _translations;
			}
		}

		/// <summary>
		/// Gets the <see cref="Control"/> <see cref="Expression"/>s collection for the
		/// current <see cref="Form"/>.
		/// </summary>
		[Browsable(false)]
		public ControlExpressionCollection Expressions
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}
				else if (_expressions == null)
				{
					_expressions = new ControlExpressionCollection(this);
				}

				return _expressions;
			}
		}

		/// <summary>
		/// Gets the <see cref="SourceCode.Forms.Authoring.Eventing.Event"/>s defined for the
		/// current <see cref="Form"/> instance.
		/// </summary>
		[Browsable(false)]
		public EventCollection Events
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}

				// Events are not kept by the form itself but belong to the base state. Reading
				// this property can therefore create a base state through BaseState.
				return this.BaseState.Events;
			}
		}

		/// <summary>
		/// Gets the <see cref="ValidationGroup"/>s defined for the 
		/// current <see cref="Form"/> instance.
		/// </summary>
		[Browsable(false)]
		public ValidationGroupCollection ValidationGroups
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}
				else if (_validationGroups == null)
				{
					_validationGroups = new ValidationGroupCollection(this);
				}

				return _validationGroups;
			}
		}

		/// <summary>
		/// Gets the <see cref="Control"/> list for the current <see cref="Form"/>.
		/// </summary>
		[Browsable(false)]
		public ControlCollection Controls
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}
				else if (_controls == null)
				{
					_controls = new ControlCollection(this);
				}

				return _controls;
			}
		}

		/// <summary>
		/// Gets the <see cref="Panel"/> list for the <see cref="Form"/>.
		/// </summary>
		[Browsable(false)]
		public PanelCollection Panels
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}
				else if (_panels == null)
				{
					_panels = new PanelCollection(this);
				}
				
				return _panels;
			}
		}

		/// <summary>
		/// Gets the list of <see cref="Eventing.State"/>s for this <see cref="Form"/> object.
		/// </summary>
		[Browsable(false)]
		public StateCollection States
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}
				else if (_states == null)
				{
					_states = new StateCollection(this);
				}

				return _states;
			}
		}

		/// <summary>
		/// Gets the default <see cref="Eventing.State"/>, or, if no default is specified, the base
		/// <see cref="Eventing.State"/>.
		/// </summary>
		[Browsable(false)]
		public State DefaultState
		{
			get
			{
				// Returns the first state flagged IsDefault in collection order. If no state is
				// flagged, it falls back to the base state, which may be created at that point.
				foreach (State state in this.States)
				{
					if (state.IsDefault)
					{
						return state;
					}
				}

				return this.BaseState;
			}
			set
			{
				// A value that is not yet in States is added first. Then every other default flag
				// is cleared and the value's own flag is set. Example: with states A (default) and
				// B, setting B leaves only B as default, and A becomes non-default.
				if (!this.States.Contains(value))
				{
					this.States.Add(value);
				}

				foreach (State state in this.States)
				{
					if ((state.IsDefault) && (state != value))
					{
						state.IsDefault = false;
					}
				}

				if ((value != null) && !value.IsDefault)
				{
					value.IsDefault = true;
				}
			}
		}

		/// <summary>
		/// Gets the base state, or creates a new base state if one does not exist.
		/// </summary>
		[Browsable(false)]
		public State BaseState
		{
			get
			{
				// Returns the first state flagged IsBase. If none exists, a new base state is
				// created and added, so this getter never returns null and may change States.
				foreach (State state in this.States)
				{
					if (state.IsBase)
					{
						return state;
					}
				}

				return this.CreateBaseState();
			}
		}

		[Browsable(false)]
		internal ResourceStringsCollection ResourceStrings
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}
				else if (_resourceStrings == null)
				{
					_resourceStrings = new ResourceStringsCollection(this);
				}
				
				return _resourceStrings;
			}
		}

		[Browsable(false)]
		public CreationMethod CreationMethod => Global.GetCreationMethod(this.IsGenerated, this.IsUserModified);

		#endregion

		#region Methods (Private)

		/// <summary>
		/// Adds the state through the States getter, which creates the collection if it does not
		/// exist yet and throws on a disposed form.
		/// </summary>
		private State CreateBaseState()
		{
			State state = new State();
			state.IsBase = true;
			this.States.Add(state);
			return state;
		}

		private void FlagSetter(string propertyName, FormFlags flagType, bool propertyValue)
		{
			FormFlags flagValue;
			// Example: with _flags = IsSystem, setting IsOffline to true gives IsSystem |
			// IsOffline, and setting it back to false masks out only IsOffline, leaving IsSystem.
			if (propertyValue)
			{
				flagValue = _flags | flagType;
			}
			else 
			{
				flagValue = _flags & ~flagType;
			}

			// The whole combined flag set is passed along, under the name of the single property
			// that changed.
			OnNotifyPropertyChanged<FormFlags>(propertyName, ref _flags, flagValue);
		}

		#endregion

		#region Methods (Protected)

		protected override IEnumerable ContainedList
		{
			get { return null; }
		}

		/// <summary>
		/// Reads the ISerializationInfo form of the definition that OnSave produces. Each property
		/// is applied only if it is present, so missing entries leave the current values as they
		/// are.
		/// </summary>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			// Flags are cleared first, so a saved form with no "Flags" entry, which OnSave omits
			// for None, loads with every flag off.
			_flags = FormFlags.None;

			if (content.HasProperty("Name"))
			{
				this.Name = content.GetPropertyAsString("Name");
			}

			if (content.HasProperty("DisplayName"))
			{
				this.DisplayName = content.GetPropertyAsString("DisplayName");
			}

			if (content.HasProperty("Description"))
			{
				this.Description = content.GetPropertyAsString("Description");
			}

			if (content.HasProperty("FormType"))
			{
				// FormType and FormLayout are stored as enum names. The true argument is passed to
				// EnumParser along with the text.
				this.Type = EnumParser<FormType>.Parse(content.GetPropertyAsString("FormType"), true);
			}

			if (content.HasProperty("FormLayout"))
			{
				this.Layout = EnumParser<FormLayout>.Parse(content.GetPropertyAsString("FormLayout"), true);
			}

			if (content.HasProperty("Theme"))
			{
				this.Theme = content.GetPropertyAsString("Theme");
			}

			if (content.HasProperty("Flags"))
			{
				_flags = (FormFlags)content.GetPropertyAsInteger("Flags");
			}

			if (content.HasProperty("Parameters"))
			{
				// Lists are read into the collections returned by the lazy getters, which creates
				// each collection if needed.
				content.GetListProperty("Parameters", this.Parameters);
			}

			if (content.HasProperty("Expressions"))
			{
				content.GetListProperty("Expressions", this.Expressions);
			}

			if (content.HasProperty("Controls"))
			{
				content.GetListProperty("Controls", this.Controls);
			}

			if (content.HasProperty("Panels"))
			{
				content.GetListProperty("Panels", this.Panels);
			}

			if (content.HasProperty("ValidationGroups"))
			{
				content.GetListProperty("ValidationGroups", this.ValidationGroups);
			}

			if (content.HasProperty("States"))
			{
				content.GetListProperty("States", this.States);
			}

			if (content.HasProperty("Translations"))
			{
				content.GetListProperty("Translations", this.Translations);
			}
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// Empty strings, a flag set of None and collections that are empty or were never
			// created are all left out, so OnLoad keeps its current values for them. FormType and
			// FormLayout are always written.
			if (!string.IsNullOrEmpty(this.Name))
			{
				content.SetProperty("Name", this.Name);
			}

			if (!string.IsNullOrEmpty(this.DisplayName))
			{
				content.SetProperty("DisplayName", this.DisplayName);
			}

			if (!string.IsNullOrEmpty(this.Description))
			{
				content.SetProperty("Description", this.Description, true);
			}

			content.SetProperty("FormType", this.Type.ToString());
			content.SetProperty("FormLayout", this.Layout.ToString());

			if (!string.IsNullOrEmpty(this.Theme))
			{
				content.SetProperty("Theme", this.Theme);
			}

			if (_flags != FormFlags.None)
			{
				content.SetProperty("Flags", (int)_flags);
			}

			// The null check uses the fields, so saving does not create collections that were
			// never accessed.
			if ((_parameters != null) && (_parameters.Count > 0))
			{
				content.SetListProperty("Parameters", this.Parameters);
			}

			if ((_expressions != null) && (_expressions.Count > 0))
			{
				content.SetListProperty("Expressions", this.Expressions);
			}

			if ((_controls != null) && (_controls.Count > 0))
			{
				content.SetListProperty("Controls", this.Controls);
			}

			if ((_panels != null) && (_panels.Count > 0))
			{
				content.SetListProperty("Panels", this.Panels);
			}

			if ((_validationGroups != null) && (_validationGroups.Count > 0))
			{
				content.SetListProperty("ValidationGroups", this.ValidationGroups);
			}

			if ((_states) != null && (_states.Count > 0))
			{
				content.SetListProperty("States", this.States);
			}

			if ((_translations != null) && (_translations.Count > 0))
			{
				content.SetListProperty("Translations", this.Translations);
			}
		}

		/// <summary>
		/// Reads a bare definition without a version header. The version output is discarded.
		/// </summary>
		public void FromXml(string xml)
		{
			int version;
			this.FromXml(xml, false, out version);
		}

		internal void FromXml(string xml, bool readVersion, out int version)
		{
			if (this.IsDisposed)
			{
				throw new ObjectDisposedException(GetType().Name, SourceCode.Forms.Authoring.Properties.Resources.ErrorObjectDisposed);
			}
			else if (string.IsNullOrEmpty(xml))
			{
				// Both null and empty input raise ArgumentOutOfRangeException.
				throw new ArgumentOutOfRangeException("xml");
			}

			using (StringReader stringReader = new StringReader(xml))
			{
				using (XmlReader reader = XmlHelper.CreateXmlReader(stringReader))
				{
					if (readVersion)
					{
						// When requested, the version header is read before the form element is
						// searched for.
						Global.ReadVersion(reader, out version);
					}
					else
					{
						version = 0;
					}

					// Reading starts at the current node if it is already a Form element, or else
					// at the next Form element. If no Form element exists, nothing is read and no
					// error is raised.
					if (String.Equals(reader.Name, ITEM_NODE_NAME) || reader.ReadToFollowing(ITEM_NODE_NAME))
					{
						this.ReadXml(reader);
					}
				}
			}
		}

		public string ToXml()
		{
			StringBuilder buffer = new StringBuilder();
			using (XmlWriter writer = XmlHelper.CreateXmlWriter(buffer))
			{
				// Wraps the form as SourceCode.Forms > Forms > Form, which is the shape FromXml
				// can locate again through ReadToFollowing.
				writer.WriteStartElement("SourceCode.Forms");
				// The "0.#" format writes a whole-number version without a decimal point and any
				// other value with one decimal place.
				writer.WriteAttributeString("Version", Global.VERSION.ToString("0.#"));
				writer.WriteStartElement(COLLECTION_NODE_NAME);
				writer.WriteStartElement(ITEM_NODE_NAME);
				this.WriteXml(writer);
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			return buffer.ToString();
		}

		internal void ReadXml(XmlReader reader)
		{
			// Reset before any checks, so even a call that throws leaves RenderVersion at 0.
			this.RenderVersion = 0;

			if (this.IsDisposed)
			{
				throw new ObjectDisposedException(GetType().Name, SourceCode.Forms.Authoring.Properties.Resources.ErrorObjectDisposed);
			}
			else if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			// Flags are cleared only when the element has attributes. An element with no
			// attributes keeps whatever flags the form already had.
			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				_flags = FormFlags.None;

				do
				{
					switch (reader.Name)
					{
						case "ID":
						{
							// The ID attribute sets ControlGuid, while WriteXml writes it from
							// Guid.
							this.ControlGuid = new Guid(reader.Value);
							break;
						}
						case "Type":
						{
							// Type, Layout and Theme are stored straight into their fields, unlike
							// Name and the other child elements, which go through property
							// setters.
							_type = EnumParser<FormType>.Parse(reader.Value, true);
							break;
						}
						case "IsSystem":
						{
							// WriteXml writes these booleans with bool.ToString(), which gives
							// "True". XmlConvert.ToBoolean accepts only lowercase "true"/"false"
							// or "1"/"0", so lowercasing is what makes the round trip work.
							if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
							{
								_flags |= FormFlags.IsSystem;
							}
							break;
						}
						case "IsInternal":
						{
							if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
							{
								_flags |= FormFlags.IsInternal;
							}
							break;
						}
						case "IsAnonymous":
						{
							if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
							{
								_flags |= FormFlags.IsAnonymous;
							}
							break;
						}
						case "IsApplication":
						{
							if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
							{
								_flags |= FormFlags.IsApplication;
							}
							break;
						}
						case "IsOffline":
						{
							if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
							{
								_flags |= FormFlags.IsOffline;
							}
							break;
						}
						case "IsGenerated":
						{
							if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
							{
								_flags |= FormFlags.IsGenerated;
							}
							break;
						}
						case "IsUserModified":
						{
							if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
							{
								_flags |= FormFlags.IsUserModified;
							}
							break;
						}
						case "Layout":
						{
							_layout = EnumParser<FormLayout>.Parse(reader.Value, true);
							break;
						}
						case "Theme":
						{
							_theme = reader.Value;
							break;
						}
						case "RenderVersion":
							   this.RenderVersion = int.Parse(reader.Value);
							break;
						default:
						{
							// Unrecognised attributes go to the base class reader.
							this.ReadXmlAttribute(reader);
							break;
						}
					}
				} while (reader.MoveToNextAttribute());

				// Moves back from the attribute to the element so that ReadStartElement can
				// consume it.
				reader.MoveToElement();
			}

			string elementName = reader.Name;
			bool isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();

			// A self-closing Form element has no children and no end tag, so reading stops right
			// after the start tag.
			if (isEmptyElement)
			{
				return;
			}

			// Loops until the end tag of the element that was opened, so nested elements with
			// other names do not end the loop early. Unknown children are skipped whole.
			while ((reader.NodeType != XmlNodeType.EndElement) || (reader.Name != elementName))
			{
				switch (reader.Name)
				{
					case "Name":
					{
						this.Name = reader.ReadElementString();
						break;
					}
					case "DisplayName":
					{
						this.DisplayName = reader.ReadElementString();
						break;
					}
					case "Description":
					{
						this.Description = reader.ReadElementString();
						break;
					}
					case "Parameters":
					{
						// Each collection case builds a fresh collection, so a later or repeated
						// element replaces whatever the form held before, including items added
						// earlier in the same read.
						_parameters = new FormParameterCollection(this);
						_parameters.ReadXml(reader);
						break;
					}
					case "Expressions":
					{
						_expressions = new ControlExpressionCollection(this);
						_expressions.ReadXml(reader);
						break;
					}
					case "Events":
					{
						// Events are read into the base state's existing event list rather than
						// into a new collection.
						this.Events.ReadXml(reader);
						break;
					}
					case "Controls":
					{
						_controls = new ControlCollection(this);
						_controls.ReadXml(reader);
						break;
					}
					case "Panels":
					{
						_panels = new PanelCollection(this);
						_panels.ReadXml(reader);
						break;
					}
					case "States":
					{
						_states = new StateCollection(this);
						_states.ReadXml(reader);
						break;
					}
					case "ValidationGroups":
					{
						_validationGroups = new ValidationGroupCollection(this);
						_validationGroups.ReadXml(reader);
						break;
					}
					case "Translations":
						{
						_translations = new TranslationCollection(this);
						_translations.ReadXml(reader);
						break;
						}
					default:
					{
						// Skip moves past the whole unknown element, including its children, so
						// the loop always makes progress.
						reader.Skip();
						break;
					}
				}
			}

			// Consumes the end tag matched by the loop condition.
			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (this.IsDisposed)
			{
				throw new ObjectDisposedException(GetType().Name, SourceCode.Forms.Authoring.Properties.Resources.ErrorObjectDisposed);
			}
			else if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			// Attributes must all be written before any child element, which is why
			// WriteXmlAttributes is called before the first WriteElementString.
			writer.WriteAttributeString("ID", this.Guid.ToString());
			writer.WriteAttributeString("Type", _type.ToString());
			// Type, RenderVersion and Layout are always written. The flag attributes appear only
			// when they are true, and Theme only when it is non-empty.
			writer.WriteAttributeString("RenderVersion", this.RenderVersion.ToString());

			if (this.IsSystem)
			{
				writer.WriteAttributeString("IsSystem", this.IsSystem.ToString());
			}
			if (this.IsInternal)
			{
				writer.WriteAttributeString("IsInternal", this.IsInternal.ToString());
			}
			if (this.IsAnonymous)
			{
				writer.WriteAttributeString("IsAnonymous", this.IsAnonymous.ToString());
			}
			if (this.IsApplication)
			{
				writer.WriteAttributeString("IsApplication", this.IsApplication.ToString());
			}
			if (this.IsOffline)
			{
				writer.WriteAttributeString("IsOffline", this.IsOffline.ToString());
			}
			if (this.IsGenerated)
			{
				writer.WriteAttributeString("IsGenerated", this.IsGenerated.ToString());
			}
			if (this.IsUserModified)
			{
				writer.WriteAttributeString("IsUserModified", this.IsUserModified.ToString());
			}

			writer.WriteAttributeString("Layout", _layout.ToString());

			if (!string.IsNullOrEmpty(_theme))
			{
				writer.WriteAttributeString("Theme", _theme);
			}

			this.WriteXmlAttributes(writer);

			if (!string.IsNullOrEmpty(this.Name))
			{
				writer.WriteElementString("Name", this.Name);
			}

			if (!string.IsNullOrEmpty(this.DisplayName))
			{
				writer.WriteElementString("DisplayName", this.DisplayName);
			}

			if (!string.IsNullOrEmpty(this.Description))
			{
				writer.WriteElementString("Description", this.Description);
			}

			// Children are written in this order. ReadXml dispatches on element name, so the order
			// does not matter when reading back.
			if ((_controls != null) && (_controls.Count > 0))
			{
				writer.WriteStartElement("Controls");
				_controls.WriteXml(writer);
				writer.WriteEndElement();
			}

			if ((_panels != null) && (_panels.Count > 0))
			{
				writer.WriteStartElement("Panels");
				_panels.WriteXml(writer);
				writer.WriteEndElement();
			}

			if ((_parameters != null) && (_parameters.Count > 0))
			{
				writer.WriteStartElement("Parameters");
				_parameters.WriteXml(writer);
				writer.WriteEndElement();
			}

			if ((_expressions != null) && (_expressions.Count > 0))
			{
				writer.WriteStartElement("Expressions");
				_expressions.WriteXml(writer);
				writer.WriteEndElement();
			}

			if ((_states != null) && (_states.Count > 0)) 
			{
				writer.WriteStartElement("States");
				_states.WriteXml(writer);
				writer.WriteEndElement();

				// After the States element, the child-state collections of every state are written
				// directly under the form element, walking recursively through all nesting levels.
				foreach (State state in _states)
				{
					this.WriteFlatStateXml(state, writer);
				}
			}
			
			if ((_translations != null) && (_translations.Count > 0))
			{
				writer.WriteStartElement("Translations");
				_translations.WriteXml(writer);
				writer.WriteEndElement();
			}

			if ((_validationGroups != null) && (_validationGroups.Count > 0))
			{
				writer.WriteStartElement("ValidationGroups");
				_validationGroups.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		private void WriteFlatStateXml(State state, XmlWriter writer)
		{
			// Each state's collection is written even when it is empty, and then the method
			// recurses into each child state.
			state.States.WriteXml(writer);
            foreach (State containedstate in state.States)
			{
				this.WriteFlatStateXml(containedstate, writer);
			}
		}

		#endregion

		#region Methods (Public)

		protected override void Dispose(bool disposing)
		{
			if (!this.IsDisposed)
			{
				// The strings are cleared whatever the value of disposing. Child collections are
				// disposed only on an explicit Dispose, but their references are dropped in both
				// cases.
				_theme = null;
				_name = null;

				if (disposing)
				{
					if (_parameters != null)
					{
						_parameters.Dispose();
					}
					if (_controls != null)
					{
						_controls.Dispose();
					}
					if (_expressions != null)
					{
						_expressions.Dispose();
					}
					if (_panels != null)
					{
						_panels.Dispose();
					}
					if (_states != null)
					{
						_states.Dispose();
					}
					if (_validationGroups != null)
					{
						_validationGroups.Dispose();
					}
					if (_resourceStrings != null)
					{
						_resourceStrings.Dispose();
					}
					if (_translations != null)
					{
						_translations.Dispose();
					}
				}

				_resourceStrings = null;
				_validationGroups = null;
				_states = null;
				_panels = null;
				_expressions = null;
				_controls = null;
				_parameters = null;
				_translations = null;
			}

			// Runs even when the form was already disposed.
			base.Dispose(disposing);
		}

		#endregion
		
		#region Interfaces

		#region IEventSource Members

		Guid IEventSource.SourceID
		{
			get { return this.Guid; }
		}

		EventSourceType IEventSource.SourceType
		{
			get { return EventSourceType.Form; }
		}

		#endregion

		#region IProjectFileContent Members

		private IEngineProxy BuildLogger
		{
			get { return _buildLogger; }
			set { _buildLogger = value; }
		}

		DeploymentResults IProjectFileContent.Compile()
		{
			DeploymentResults results = new DeploymentResults();
			return results;
		}

		bool IProjectFileContent.ContainedByProjectFile
		{
			// Derived only from whether ProjectFile, the form's Container seen as IProjectFile, is
			// null.
			get { return ((this as IProjectFileContent).ProjectFile == null); }
		}

		void IProjectFileContent.Delete()
		{
		}

		void IProjectFileContent.ExcludedChanged(bool excluded)
		{
		}

		string IProjectFileContent.FileName
		{
			get 
			{
				IProjectFile file = (this as IProjectFileContent).ProjectFile;

				if (file != null)
				{
					return file.FileName;
				}
				
				if (!String.IsNullOrEmpty(this.Name))
				{
					return this.Name + FILE_EXTENSION;
				}

				return string.Empty;
			}
		}

		IProjectFolder IProjectFileContent.Folder
		{
			get
			{
				IProjectFile file = (this as IProjectFileContent).ProjectFile;

				if (file != null)
				{
					return file.ParentFolder;
				}

				return null;
			}
		}

		string IProjectFileContent.FolderPath
		{
			get 
			{
				IProjectFile file = (this as IProjectFileContent).ProjectFile;

				if (file != null)
				{
					return file.FolderPath;
				}

				return null;
			}
		}

		string IProjectFileContent.FullFileName
		{
			get
			{
				IProjectFile file = (this as IProjectFileContent).ProjectFile;

				if (file != null)
				{
					return file.FullFileName;
				}

				return null;
			}
		}

		string IProjectFileContent.Name
		{
			get 
			{ 
				// Inside a project file the name comes from the file name without its extension,
				// so it can differ from the Name property.
				if ((this as IProjectFileContent).ProjectFile != null)
				{
					return Path.GetFileNameWithoutExtension((this as IProjectFileContent).ProjectFile.FileName);
				}

				return this.Name;
			}
			set 
			{
				if ((this as IProjectFileContent).ProjectFile != null)
				{
					this.Name = value;
					(this as IProjectFileContent).ProjectFile.FileName = value + FILE_EXTENSION;
				}
				else
				{
					this.Name = value;
				}
			}
		}

		IBuildProject IProjectFileContent.Project
		{
			get
			{
				IProjectFile file = (this as IProjectFileContent).ProjectFile;

				if (file != null)
				{
					return file.Project;
				}

				return null;
			}
		}

		IProjectFile IProjectFileContent.ProjectFile
		{
			// The project file is whatever Container holds. Setting a value that is not a
			// PersistableContainerObject stores null.
			get { return this.Container as IProjectFile; }
			set { this.Container = value as PersistableContainerObject; }
		}

		/// <summary>
		/// Builds the path from FolderPath and FileName. Without a project file, FolderPath is null
		/// and Path.Combine throws ArgumentNullException.
		/// </summary>
		void IProjectFileContent.Save()
		{
			(this as IProjectFileContent).SaveAs(Path.Combine((this as IProjectFileContent).FolderPath, (this as IProjectFileContent).FileName));
		}

		void IProjectFileContent.Save(TextWriter writer)
		{
			using (SerializationInfoProvider saver = new SerializationInfoProvider())
			{
				// The version header is included in the output. The modified mark is cleared only
				// after Save returns, so a failed save leaves it unchanged.
				saver.IncludeVersion = true;
				saver.Save(this, writer, false);
				this.SetModified(false);
			}
		}

		void IProjectFileContent.SaveAs(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				// An empty file name also raises ArgumentNullException.
				throw new ArgumentNullException("fileName");
			}

			IDocumentService docManager = (this as IServiceProvider).GetService(typeof(IDocumentService)) as IDocumentService;
			// If a document window is open for this file, the window does the saving. Otherwise
			// the form is written as UTF-8, replacing any existing file.
			if ((docManager != null) && (docManager.IsWindowOpen(fileName)))
			{
				docManager.SaveWindow(fileName);
			}
			else
			{
				using (StreamWriter writer = new StreamWriter(fileName, false, System.Text.Encoding.UTF8))
				{
					(this as IProjectFileContent).Save(writer);
				}
			}
		}

		void IProjectFileContent.SetOutputLogger(IEngineProxy logger)
		{
			this.BuildLogger = logger;
		}

		#endregion

		#region IServiceProvider Members

		object IServiceProvider.GetService(Type serviceType)
		{
			// The site, when present, answers alone, even with null. The owning project is asked
			// only when there is no site.
			if (this.Site != null)
			{
				return this.Site.GetService(serviceType);
			}

			IBuildProject project = ((IProjectFileContent)this).Project;
			if (project != null)
			{
				return ((IServiceProvider)project).GetService(serviceType);
			}            

			return null;
		}

		#endregion

		#region IDeploymentContainer Members

		void IDeploymentContainer.CreateDeploymentPackage(DeploymentPackage package)
		{
			(this as IDeployable).PrepareForDeployment(package);
		}

		DeploymentPackage IDeploymentContainer.CreateDeploymentPackage()
		{
			// Builds a new package and fills it through IDeployable.PrepareForDeployment.
			DeploymentPackage package = new DeploymentPackage();
			(this as IDeploymentContainer).CreateDeploymentPackage(package);
			return package;
		}

		DeploymentResults IDeploymentContainer.Deploy(DeploymentPackage package)
		{
			// A package with no environments gets one named "Default", which is also selected,
			// before it runs.
			if (package.Environments.Count == 0)
			{
				DeploymentEnvironment environment = package.AddEnvironment("Default");
				package.SelectedEnvironment = environment.Name;
			}

			return package.Execute(this.BuildLogger);
		}

		DeploymentResults IDeploymentContainer.Deploy()
		{
			DeploymentPackage package = (this as IDeploymentContainer).CreateDeploymentPackage();
			return (this as IDeploymentContainer).Deploy(package);
		}

		#endregion

		#region IDeployable Members

		/// <summary>
		/// Finds or creates the forms target and its task by their resource names, so calling this
		/// for several forms shares one target and one task, both with execution order 15. Each
		/// call then adds this form's ToXml output as a resource under "Forms" keyed by Name, and
		/// adds two assembly dependencies from the configuration folder.
		/// </summary>
		void IDeployable.PrepareForDeployment(DeploymentPackage package)
		{
			#region Targets

			DeploymentTarget target = null;
			string targetName = Resources.DeploymentFormsTargetName;

			if (!package.Targets.Contains(targetName))
			{
				target = new DeploymentTarget(this);
				target.Text = targetName;
				target.Description = Resources.DeploymentFormsTargetDescription;
				target.ExecutionOrder = 15;

				package.Targets.Add(target);
			}
			else
			{
				// Looked up by the same resource name held in targetName.
				target = package.Targets[Resources.DeploymentFormsTargetName];
			}

			#endregion

			#region Tasks

			DeploymentTask task = null;
			string taskName = Resources.DeploymentFormsTaskName;

			if (!target.Tasks.Contains(taskName))
			{
				task = new DeploymentTask();
				task.Text = taskName;
				task.Description = Resources.DeploymentFormsTaskDescription;
				// The task runs a type loaded from an assembly in the configuration folder.
				task.AssemblyFile = Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Forms.DeploymentTasks.dll");
				task.Type = "SourceCode.Forms.DeploymentTasks.DeployFormsTask";
				task.ExecutionOrder = 15;

				target.Tasks.Add(task);
			}
			else
			{
				task = target.Tasks[taskName];
			}

			#endregion
			
			#region Resources

			package.Resources.Add(new DeploymentPackageResource(COLLECTION_NODE_NAME, this.Name, this.ToXml()));

			#endregion

			#region Dependencies

			package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.HostClientAPI.dll")));
			package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Forms.Management.dll")));

			#endregion
		}

		#endregion

		#region IValidationContainer Members

		protected override ValidationErrorCollection Validate()
		{
			if (this.IsDisposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
			
			// Form checks are added to the errors from the base class. A missing or empty name is
			// reported.
			ValidationErrorCollection errors = base.Validate();

			if (string.IsNullOrEmpty(this.Name))
			{
				errors.Add(new ValidationError(Resources.ValidationFormNameNullOrEmpty, false, this, "ValidationFormNameNullOrEmpty"));
			}

			int baseCount = 0;
			int defaultCount = 0;

			// Counts base and default states. Example: two base states and no default produce the
			// "multiple base states" and "no default state" errors. Iterating States creates an
			// empty collection, but unlike BaseState it never adds a state.
			foreach (State state in this.States)
			{
				if (state.IsBase)
				{
					baseCount++;
				}

				if (state.IsDefault)
				{
					defaultCount++;
				}
			}

			if (baseCount == 0)
			{
				errors.Add(new ValidationError(Resources.ValidationFormNoBaseState, true, this, "ValidationFormNoBaseState"));
			}

			if (baseCount > 1)
			{
				errors.Add(new ValidationError(Resources.ValidationFormMultipleBaseStates, false, this, "ValidationFormMultipleBaseStates"));
			}

			if (defaultCount == 0)
			{
				errors.Add(new ValidationError(Resources.ValidationFormNoDefaultState, true, this, "ValidationFormNoDefaultState"));
			}

			if (defaultCount > 1)
			{
				errors.Add(new ValidationError(Resources.ValidationFormMultipleDefaultStates, false, this, "ValidationFormMultipleDefaultStates"));
			}

			return errors;
		}

		#endregion

		#region IRepairValidationError Members

		event EventHandler<RepairValidationErrorEventArgs> IRepairValidationError.RepairError
		{
			add { this.RepairError += value; }
			remove { this.RepairError -= value; }
		}

		bool IRepairValidationError.RepairValidationError(ValidationError error)
		{
			// When a designer site provides a selection service, the component that owns the error
			// is selected before handlers run.
			if (this.Site != null)
			{
				ISelectionService service = this.Site.GetService(typeof(ISelectionService)) as ISelectionService;
				if (service != null)
				{
					service.SetSelectedComponents(new object[1] { error.Owner });
				}
			}

			RepairValidationErrorEventArgs eventArgs = new RepairValidationErrorEventArgs(error);

			if (this.RepairError != null)
			{
				this.RepairError.Invoke(this, eventArgs);
			}

			// Returns whatever Handled holds after the handlers ran. With no subscribers, that is
			// the value a new RepairValidationErrorEventArgs starts with.
			return eventArgs.Handled;
		}

		#endregion

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Asks every item in the controls, panels, parameters, expressions, validation groups and
		/// states collections to refresh its cloned identifiers. Collections that were never
		/// created are skipped.
		/// </summary>
		internal override void UpdateClonedGuids()
		{
			if (_controls != null)
			{
				foreach (Control control in _controls)
				{
					control.UpdateClonedGuids();
				}	
			}

			if (_panels != null)
			{
				foreach (Panel panel in _panels)
				{
					panel.UpdateClonedGuids();
				}
			}

			if (_parameters != null)
			{
				foreach (FormParameter parameter in _parameters)
				{
					parameter.UpdateClonedGuids();
				}
			}

			if (_expressions != null)
			{
				foreach (ControlExpression expression in _expressions)
				{
					expression.UpdateClonedGuids();
				}
			}

			if (_validationGroups != null)
			{
				foreach (ValidationGroup group in this.ValidationGroups)
				{
					group.UpdateClonedGuids();
				}
			}

			if (_states != null)
			{
				foreach (State state in _states)
				{
					state.UpdateClonedGuids();
				}
			}
		}

		/// <summary>
		/// Returns a strongly typed clone of the current <see cref="Form"/>.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public override T Clone<T>() 
		{
			// The form's Guid is replaced with a fresh value before base.Clone runs, and it is set
			// back to ControlGuid at the end.
			this.Guid = Guid.NewGuid();
			Form clone = base.Clone<Form>();

			// The scalar fields are copied directly, which bypasses change notification on the
			// clone.
			clone._flags = _flags;
			clone._layout = _layout;
			clone._type = _type;
			clone._theme = _theme;
			clone._name = _name;
			
			if (_controls != null)
			{
				// Cleared first so that the clone holds only the copies added here.
				clone.Controls.Clear();
				foreach (Control control in _controls)
				{
					// The control whose Guid equals this form's ControlGuid is cloned with the
					// clone's Guid passed in. After the loop, SetClonedControlGuid receives the
					// original ControlGuid.
					Control cloned = control.Guid.Equals(this.ControlGuid) ? control.Clone<Control>(clone.Guid) : control.Clone<Control>();
					clone.Controls.Add(cloned);
				}
				clone.SetClonedControlGuid(this.ControlGuid);
			}
			else 
			{
				// With no controls collection, the clone's ControlGuid simply equals its Guid.
				clone.ControlGuid = clone.Guid;
			}

			if (_panels != null)
			{
				clone.Panels.Clear();
				foreach (Panel panel in _panels)
				{
					clone.Panels.Add(panel.Clone<Panel>());
				}
			}

			if (_parameters != null)
			{
				clone.Parameters.Clear();
				foreach (FormParameter parameter in _parameters)
				{
					clone.Parameters.Add(parameter.Clone<FormParameter>());
				}
			}

			if (_expressions != null) 
			{
				clone.Expressions.Clear();
				foreach (ControlExpression expression in _expressions)
				{
					clone.Expressions.Add(expression.Clone<ControlExpression>());
				}
			}

			if (_states != null)
			{
				clone.States.Clear();
				foreach (State state in _states)
				{
					clone.States.Add(state.Clone<State>());
				}
			}

			if (_validationGroups != null)
			{
				clone.ValidationGroups.Clear();
				foreach (ValidationGroup validationGroup in this.ValidationGroups)
				{
					clone.ValidationGroups.Add(validationGroup.Clone<ValidationGroup>());
				}
			}

			if (_resourceStrings != null)
			{
				clone.ResourceStrings.Clear();
				foreach (PersistableObjectDictionaryEntry entry in _resourceStrings)
				{
					ResourceStrings original = (ResourceStrings)entry.Value;
					// Resource strings are re-keyed by each entry's culture, so per-culture
					// display names and descriptions carry over.
					clone.ResourceStrings.Add(original.Culture, original.Clone<ResourceStrings>());
				}
			}

			if (_translations != null)
			{
				clone.Translations.Clear();
				foreach (Translation translation in _translations)
				{
					clone.Translations.Add(translation.Clone<Translation>());
				}
			}

			// Runs only after every collection has been copied, so the refresh covers all of the
			// cloned items.
			clone.UpdateClonedGuids();

			this.Guid = this.ControlGuid;

			// The as cast yields null when T is not compatible with Form.
			return clone as T;
		}

		#endregion
	}

	#endregion

}
