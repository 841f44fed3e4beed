/*
 * Holds one form view (identity, audit fields, a flag bitmask and a set of child collections) and
 * converts it between four shapes. These are a positional binary buffer in Save, XML through
 * ReadXml and WriteXml with the string wrappers FromXml and ToXml, database rows in Read, and
 * DataTable rows in CreateTable and AsTable. Most child collections are created lazily by their
 * properties, while the serializers test the private fields, so merely reading a property can
 * change what gets written. Events live either in _events or in a base state: ReadXml turns a bare
 * Events element into a base State, and WriteXml takes them back from it.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Forms.Runtime.Eventing;
using SourceCode.Forms.Runtime.Styling;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	/// <summary>
	/// Represents a Form View that is executed by the client runtime
	/// </summary>
	internal sealed class View : BaseControlObject, IStateContainer, IControlContainer, ISettingsContainer
	{
		/// <summary>
		/// Element names shared with ViewCollection, which puts views inside a Views element and
		/// each one in its own View element.
		/// </summary>
		internal const string COLLECTION_NODE_NAME = "Views";
		internal const string ITEM_NODE_NAME = "View";

		private Guid _guid;
		private ViewType _type;
		private string _name;
		private string _displayName;
		private string _description;
		private string _createdBy;
		private DateTime _createdDate;
		private string _modifiedBy;
		private DateTime _modifiedDate;
		private bool _isCheckedOut;
		private string _checkedOutBy;
		private int _version;
		private int _renderVersion;
		/// <summary>
		/// Bitmask behind the Is... properties. The AllowStandalone bit is inverted: when it is
		/// set, standalone display is not allowed.
		/// </summary>
		private ViewFlags _flags;
		private Canvas _canvas;
		private SourceCollection _sources;
		private ControlCollection _controls;
		private ControlExpressionCollection _expressions;
		private SourceCode.Forms.Runtime.Eventing.EventCollection _events;
		private StateCollection _states;
		private ValidationGroupCollection _validationGroups;
		private ViewParameterCollection _parameters;
		private TranslationCollection _translations;
		private PropertyCollection _properties;
		private StyleCollection _styles;
		private SettingCollection _settings;

		/// <summary>
		/// Cache for the control in _controls whose key equals this view's own Guid, filled on
		/// first use of Control.
		/// </summary>
		private Control _control;

		/// <summary>
		/// Initializes a new instance of the View class
		/// </summary>
		public View() { }

		#region Internal Properties

		internal Guid Guid => _guid;

		internal int RenderVersion => _renderVersion;

		internal string Name => _name;

		internal string DisplayName => _displayName;

		/// <summary>
		/// Gets a value specifying whether this View is a system View
		/// </summary>
		public bool IsSystem => (_flags & ViewFlags.IsSystem) == ViewFlags.IsSystem;

		/// <summary>
		/// The designer stores "AllowTranslations" as a property; a view without it allows translation.
		/// </summary>
		internal bool AllowTranslations => Properties.GetBoolean("AllowTranslations", true);

		/// <summary>
		/// Gets a value specifying whether this View is an internal View
		/// </summary>
		public bool IsInternal => (_flags & ViewFlags.IsInternal) == ViewFlags.IsInternal;

		/// <summary>
		/// Gets a value specifying whether this View is a anonymous View
		/// </summary>
		public bool IsAnonymous => (_flags & ViewFlags.IsAnonymous) == ViewFlags.IsAnonymous;

		/// <summary>
		/// Gets a value specifying whether this Form can be displayed as a standalone window
		/// </summary>
		public bool AllowStandalone => !((_flags & ViewFlags.AllowStandalone) == ViewFlags.AllowStandalone);

		/// <summary>
		/// Gets a value specifying whether this Form can be taken offline
		/// </summary>
		public bool IsOffline => (_flags & ViewFlags.IsOffline) == ViewFlags.IsOffline;

		/// <summary>
		/// Gets a value determining whether this View is generated (i.e. not editable) by the form processor
		/// </summary>
		internal bool IsGenerated => (_flags & ViewFlags.IsGenerated) == ViewFlags.IsGenerated;

		/// <summary>
		/// Gets a value determining whether the user has modified this view (i.e. auto-created and then customised)
		/// </summary>
		internal bool IsUserModified => (_flags & ViewFlags.IsUserModified) == ViewFlags.IsUserModified;

		/// <summary>
		/// Gets the collection of settings for this View
		/// </summary>
		internal SettingCollection Settings
		{
			get
			{
				// The settings collection receives _guid as it stands at first access, so an
				// access before the ID is loaded passes Guid.Empty.
				if (_settings is null)
					_settings = new SettingCollection(SettingType.View, _guid);

				return _settings;
			}
		}

		/// <summary>
		/// Gets the collection of Controls for this View
		/// </summary>
		internal ControlCollection Controls
		{
			get
			{
				// Like the other collection properties, this never returns null. First access
				// stores an empty collection in the field, and Save then marks that part as
				// present.
				if (_controls is null)
					_controls = new ControlCollection();

				return _controls;
			}
		}

		/// <summary>
		/// Gets the collection of Sources for this View
		/// </summary>
		internal SourceCollection Sources
		{
			get
			{
				if (_sources is null)
					_sources = new SourceCollection();

				return _sources;
			}
		}

		/// <summary>
		/// Gets the collection of Events for this View
		/// </summary>
		internal SourceCode.Forms.Runtime.Eventing.EventCollection Events
		{
			get
			{
				if (_events is null)
					_events = new SourceCode.Forms.Runtime.Eventing.EventCollection();

				return _events;
			}
		}

		internal ValidationGroupCollection ValidationGroups
		{
			get
			{
				if (_validationGroups is null)
					_validationGroups = new ValidationGroupCollection();

				return _validationGroups;
			}
		}

		/// <summary>
		/// Gets the collection of States for this View
		/// </summary>
		internal StateCollection States
		{
			get
			{
				if (_states is null)
					_states = new StateCollection();

				return _states;
			}
		}

		/// <summary>
		/// Gets the collection of Expressions for this View
		/// </summary>
		internal ControlExpressionCollection Expressions
		{
			get
			{
				if (_expressions is null)
					_expressions = new ControlExpressionCollection();

				return _expressions;
			}
		}

		/// <summary>
		/// Gets the collection of parameters for this View
		/// </summary>
		internal ViewParameterCollection Parameters
		{
			get
			{
				if (_parameters is null)
					_parameters = new ViewParameterCollection();

				return _parameters;
			}
		}

		/// <summary>
		/// Gets the collection of translations for this View
		/// </summary>
		internal TranslationCollection Translations
		{
			get
			{
				if (_translations is null)
					_translations = new TranslationCollection();

				return _translations;
			}
		}

		internal Control Control
		{
			get
			{
				// Checks the field rather than Controls, so a view without controls gains no empty
				// collection. The match is cached once found; while none exists, every call throws
				// InvalidOperationException.
				if (_control is null && _controls is object && _controls.Contains(_guid))
					_control = _controls[_guid];

				return _control ?? throw new InvalidOperationException(SR.GetString("ErrorLinkedControlCouldNotBeFoundInContainer", GetType().Name, Guid));
			}
		}

		/// <summary>
		/// Gets the base state for this View
		/// </summary>
		internal State BaseState
		{
			get
			{
				// Returns the first state marked IsBase, or null. Reading States here creates an
				// empty collection when there is none.
				foreach (State state in States)
					if (state.IsBase)
						return state;

				return null;
			}
		}

		/// <summary>
		/// Gets  a value specifying the method of creation for the view
		/// </summary>
		internal CreationMethod CreationMethod
		{
			get => Global.GetCreationMethod(IsGenerated, IsUserModified);
		}

		#endregion

		#region Internal Methods

		/// <summary>
		///  Saves the view as a buffer stream
		/// </summary>
		internal void Save(ArchiveX ax) => Save(ax, null);

		/// <summary>
		///  Saves the view as a buffer stream
		/// </summary>
		internal void Save(ArchiveX ax, string stateName)
		{
			if (ax is null)
				throw new ArgumentNullException(nameof(ax));

			// The buffer is positional: any reader must take these values in exactly this order
			// and type, so an added field has to go in the same place on both sides.
			ax.AddGuid(_guid);
			ax.AddString(_name);
			ax.AddString(_displayName);
			ax.AddString(_description);
			ax.AddInt32((int)_type);
			ax.AddString(_createdBy);
			// Dates are stored in UTC. Read converts database dates to local time, and
			// ToUniversalTime turns them back here.
			ax.AddDateTime(_createdDate.ToUniversalTime());
			ax.AddString(_modifiedBy);
			ax.AddDateTime(_modifiedDate.ToUniversalTime());
			ax.AddInt32((int)_flags);
			ax.AddInt32(_version);
			ax.AddBool(_isCheckedOut);

			// The checked-out user is written only when the flag is true, so a reader must branch
			// on that bool before reading a string.
			if (_isCheckedOut)
				ax.AddString(_checkedOutBy);

			ax.AddInt32(_renderVersion);

			// Each optional part is preceded by a presence bool. It is true whenever the field is
			// non-null, even when the collection is empty.
			ax.AddBool(_settings is object);
			if (_settings is object)
				_settings.Save(ax);

			ax.AddBool(_sources is object);
			if (_sources is object)
				_sources.Save(ax);

			ax.AddBool(_expressions is object);
			if (_expressions is object)
				_expressions.Save(ax);

			ax.AddBool(_controls is object);
			if (_controls is object)
				_controls.Save(ax);

			ax.AddBool(_canvas is object);
			if (_canvas is object)
				_canvas.Save(ax);

			// Only the events of one state go into the buffer. A state that cannot be found throws
			// ArgumentException, worded as a missing default or base state when stateName is null
			// or empty. By then the fields above are already in the buffer.
			State state = _states.FindState(stateName);
			if (state is null)
			{
				if (string.IsNullOrEmpty(stateName))
					throw new ArgumentException(SR.GetString("ErrorDefaultOrBaseStateNotFound", stateName));

				throw new ArgumentException(SR.GetString("ErrorStateNotFound", stateName));
			}

			// Unlike the other markers, this one depends on the event count, so a state with no
			// events writes false and no collection.
			ax.AddBool(state.Events.Count > 0);
			if (state.Events.Count > 0)
				state.Events.Save(ax);

			ax.AddBool(_validationGroups is object);
			if (_validationGroups is object)
				_validationGroups.Save(ax);

			ax.AddBool(_parameters is object);
			if (_parameters is object)
				_parameters.Save(ax);

			ax.AddBool(_translations is object);
			if (_translations is object)
				_translations.Save(ax);
		}

		/// <summary>
		/// Loads the <see cref="View"/> from the specified <paramref name="xml"/> string
		/// </summary>
		/// <param name="xml">The <see cref="View"/> definition in XML format to load</param>
		internal void FromXml(string xml)
		{
			using StringReader sr = new StringReader(xml);
			using XmlReader xr = XmlHelper.CreateXmlReader(sr);
			// Reads the first View element anywhere in the text, such as the one ToXml nests under
			// SourceCode.Forms and Views. With no View element the view is left unchanged, and a
			// null string makes StringReader throw ArgumentNullException.
			if (xr.ReadToFollowing(ITEM_NODE_NAME))
				ReadXml(xr);
		}

		/// <summary>
		/// Gets the <see cref="View"/> definition in XML format
		/// </summary>
		/// <returns>An XML representation of the View</returns>
		internal string ToXml()
		{
			StringBuilder sb = new StringBuilder();
			using XmlWriter xw = XmlHelper.CreateXmlWriter(sb);
			// The envelope is SourceCode.Forms, then Views, then View, the same nesting
			// ViewCollection.ToXml uses. The custom format 0.# prints at most one decimal place,
			// so 4 prints as 4 and 4.5 as 4.5.
			xw.WriteStartElement("SourceCode.Forms");
			xw.WriteAttributeString("Version", Global.VERSION.ToString("0.#"));

			xw.WriteStartElement(COLLECTION_NODE_NAME);
			xw.WriteStartElement(ITEM_NODE_NAME);
			WriteXml(xw);
			xw.WriteEndElement();
			xw.WriteEndElement();

			xw.WriteEndElement();

			xw.Flush();
			return sb.ToString();
		}

		/// <summary>
		/// Reads the XML definition for the <see cref="View"/> from the specified <paramref name="reader"/>
		/// </summary>
		/// <param name="reader">The <see cref="System.Xml.XmlReader"/> to read the <see cref="View"/> from</param>
		internal void ReadXml(XmlReader reader)
		{
			if (reader is null)
				throw new ArgumentNullException(nameof(reader));

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				// Flags are cleared here and rebuilt from the attributes, so an absent attribute
				// leaves its bit off. An element with no attributes at all keeps the earlier
				// _flags.
				_flags = ViewFlags.None;
				do
				{
					// Read and set attribute values
					switch (reader.Name)
					{
						case "ID":
							// new Guid throws FormatException on text that is not a Guid, and
							// int.Parse does the same for RenderVersion. Type is matched to a
							// ViewType name ignoring case.
							_guid = new Guid(reader.Value);
							break;
						case "RenderVersion":
							_renderVersion = int.Parse(reader.Value);
							break;
						case "Type":
							_type = (ViewType)Enum.Parse(typeof(ViewType), reader.Value, true);
							break;
						case "IsSystem":
							// Values are lowercased because XmlConvert.ToBoolean accepts only
							// true, false, 1 and 0, while WriteXml writes bool.ToString, which
							// gives True or False.
							if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
								_flags |= ViewFlags.IsSystem;
							break;
						case "IsInternal":
							if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
								_flags |= ViewFlags.IsInternal;
							break;
						case "IsAnonymous":
							if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
								_flags |= ViewFlags.IsAnonymous;
							break;
						case "AllowStandalone":
							// The bit is inverted. AllowStandalone="false" sets
							// ViewFlags.AllowStandalone, which makes the AllowStandalone property
							// false, and WriteXml then writes AllowStandalone="False" back.
							if (!XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
								_flags |= ViewFlags.AllowStandalone;
							break;
						case "IsOffline":
							if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
								_flags |= ViewFlags.IsOffline;
							break;
						case "IsGenerated":
							if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
								_flags |= ViewFlags.IsGenerated;
							break;
						case "IsUserModified":
							if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
								_flags |= ViewFlags.IsUserModified;
							break;
					}
				}
				while (reader.MoveToNextAttribute());

				reader.MoveToElement();
			}

			// The element's own name is kept so the loop below ends only at this element's
			// matching end tag, not at the end tag of a child.
			string nodeName = reader.Name;
			bool emptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();

			// Empty element (e.g. '<element/>')?
			if (emptyElement)
				return;

			// Every case must move past its whole child element, or this loop never ends. Unknown
			// elements, text and whitespace (whose Name is empty) fall to Skip.
			while (reader.NodeType != XmlNodeType.EndElement || reader.Name != nodeName)
			{
				// Read element values
				switch (reader.Name)
				{
					case "Name":
						// ReadElementString expects plain text content and leaves the reader after
						// the end tag.
						_name = reader.ReadElementString();
						break;
					case "DisplayName":
						_displayName = reader.ReadElementString();
						break;
					case "Description":
						_description = reader.ReadElementString();
						break;
					// Canvas, Styles, Sources, Expressions, ValidationGroups, Parameters and
					// Translations are replaced by new collections. Controls, Properties and
					// DesignProperties are read into the existing ones through their properties.
					case "Canvas":
						_canvas = new Canvas(this);
						_canvas.ReadXml(reader, LayoutType.Section);
						break;
					case "Styles":
						_styles = new StyleCollection();
						_styles.ReadXml(reader);
						break;
					case "Properties":
						Properties.ReadXml(reader);
						break;
					case "DesignProperties":
						DesignProperties.ReadXml(reader);
						break;
					case "Controls":
						Controls.ReadXml(reader, this);
						break;
					case "Sources":
						_sources = new SourceCollection();
						_sources.ReadXml(reader, this);
						break;
					case "Expressions":
						_expressions = new ControlExpressionCollection();
						_expressions.ReadXml(reader);
						break;
					case "Events":
						// A bare Events element is the single-state form: a fresh StateCollection
						// holding one base state replaces any States read earlier, and its events
						// are also kept in _events for WriteXml. A States element later in the XML
						// replaces this collection in turn, while _events stays set.
						_states = new StateCollection
						{
							new State(this) { IsBase = true }
						};
						_events = new SourceCode.Forms.Runtime.Eventing.EventCollection();
						_events.ReadXml(reader, _states[0]);

						// Set value into the default state
						_states[0].Events = _events;
						break;
					case "States":
						_states = new StateCollection();
						_states.ReadXml(reader, this);
						break;
					case "ValidationGroups":
						_validationGroups = new ValidationGroupCollection();
						_validationGroups.ReadXml(reader);
						break;
					case "Parameters":
						_parameters = new ViewParameterCollection();
						_parameters.ReadXml(reader, this);
						break;
					case "Translations":
						_translations = new TranslationCollection();
						_translations.ReadXml(reader);
						break;
					default:
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// Gets the XML representation of the <see cref="View"/>
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/> to write the View to</param>
		internal void WriteXml(XmlWriter writer)
		{
			if (writer is null)
				throw new ArgumentNullException(nameof(writer));

			// The caller has already opened the View element, and all attributes must come before
			// any child element. ID and Type are always written; the flags only when they differ
			// from the default.
			writer.WriteAttributeString("ID", _guid.ToString());
			writer.WriteAttributeString("Type", _type.ToString());

			if (IsSystem)
				writer.WriteAttributeString("IsSystem", IsSystem.ToString());

			if (IsInternal)
				writer.WriteAttributeString("IsInternal", IsInternal.ToString());

			if (IsAnonymous)
				writer.WriteAttributeString("IsAnonymous", IsAnonymous.ToString());

			if (!AllowStandalone)
				writer.WriteAttributeString("AllowStandalone", AllowStandalone.ToString());

			if (IsOffline)
				writer.WriteAttributeString("IsOffline", IsOffline.ToString());

			if (IsGenerated)
				writer.WriteAttributeString("IsGenerated", IsGenerated.ToString());

			if (IsUserModified)
				writer.WriteAttributeString("IsUserModified", IsUserModified.ToString());

			// RenderVersion is left out when zero or less; a fresh View reads a missing attribute
			// as zero.
			if (RenderVersion > 0)
				writer.WriteAttributeString("RenderVersion", RenderVersion.ToString());

			if (!string.IsNullOrEmpty(_name))
				writer.WriteElementString("Name", _name);

			if (!string.IsNullOrEmpty(_displayName))
				writer.WriteElementString("DisplayName", _displayName);

			if (!string.IsNullOrEmpty(_description))
				writer.WriteElementString("Description", _description);

			// Collections are written only when non-null and non-empty. ReadXml matches child
			// elements by name, so their order here does not affect reading.
			if (_controls is object && _controls.Count > 0)
			{
				writer.WriteStartElement("Controls");
				_controls.WriteXml(writer);
				writer.WriteEndElement();
			}

			if (_canvas is object)
			{
				writer.WriteStartElement("Canvas");
				_canvas.WriteXml(writer, LayoutType.Section);
				writer.WriteEndElement();
			}

			if (_styles is object && _styles.Count > 0)
			{
				writer.WriteStartElement("Styles");
				_styles.WriteXml(writer);
				writer.WriteEndElement();
			}

			if (_properties is object && _properties.Count > 0)
			{
				writer.WriteStartElement("Properties");
				_properties.WriteXml(writer);
				writer.WriteEndElement();
			}

			if (_sources is object && _sources.Count > 0)
			{
				writer.WriteStartElement("Sources");
				_sources.WriteXml(writer);
				writer.WriteEndElement();
			}

			if (_expressions is object && _expressions.Count > 0)
			{
				writer.WriteStartElement("Expressions");
				_expressions.WriteXml(writer);
				writer.WriteEndElement();
			}

			if (_parameters is object && _parameters.Count > 0)
			{
				writer.WriteStartElement("Parameters");
				_parameters.WriteXml(writer);
				writer.WriteEndElement();
			}

			if (_translations is object && _translations.Count > 0)
			{
				writer.WriteStartElement("Translations");
				_translations.WriteXml(writer);
				writer.WriteEndElement();
			}

			// When events came in through States rather than a bare Events element, _events is
			// taken from a base state. The loop does not stop early, so the last base state wins,
			// and the field keeps that collection after this call.
			if (_events is null && _states is object)
			{
				foreach (State state in _states)
					if (state.IsBase)
						_events = state.Events;
			}

			if (_events is object && _events.Count > 0)
			{
				writer.WriteStartElement("Events");
				_events.WriteXml(writer);
				writer.WriteEndElement();
			}

			if (_validationGroups is object && _validationGroups.Count > 0)
			{
				writer.WriteStartElement("ValidationGroups");
				_validationGroups.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Reads views from the specified data reader
		/// </summary>
		/// <param name="reader">The <see cref="IDataReader"/> to read from</param>
		/// <remarks>The data reader can be invalid after use</remarks>
		internal static ViewCollection Read(IDataReader reader)
		{
			if (reader is null)
				throw new ArgumentNullException(nameof(reader));

			// Ordinals are resolved once before the rows, so a result set missing any of these
			// columns fails before the first row is read.
			int idIndex = reader.GetOrdinal("ID");
			int nameIndex = reader.GetOrdinal("Name");
			int displayNameIdex = reader.GetOrdinal("DisplayName");
			int descriptionIndex = reader.GetOrdinal("Description");
			int typeIndex = reader.GetOrdinal("TypeID");
			int canvasIndex = reader.GetOrdinal("Canvas");
			int stylesIndex = reader.GetOrdinal("Styles");
			int propertiesIndex = reader.GetOrdinal("Properties");
			int expressionsIndex = reader.GetOrdinal("Expressions");
			int parametersIndex = reader.GetOrdinal("Parameters");
			int translationsIndex = reader.GetOrdinal("Translations");
			int createdByIndex = reader.GetOrdinal("CreatedBy");
			int createdDateIndex = reader.GetOrdinal("CreatedDate");
			int modifiedByIndex = reader.GetOrdinal("ModifiedBy");
			int modifiedDateIndex = reader.GetOrdinal("ModifiedDate");
			int flagsIndex = reader.GetOrdinal("Flags");
			int versionIndex = reader.GetOrdinal("Version");
			int isCheckedOutIndex = reader.GetOrdinal("IsCheckedOut");
			int checkedOutByIndex = reader.GetOrdinal("CheckedOutBy");
			int renderVersionIndex = reader.GetOrdinal("RenderVersion");

			ViewCollection views = new ViewCollection();

			while (reader.Read())
			{
				// Each row becomes a new View. A DBNull column leaves its field at the default,
				// such as Guid.Empty for a null ID.
				View view = new View();

				if (!reader.IsDBNull(idIndex))
					view._guid = reader.GetGuid(idIndex);

				if (!reader.IsDBNull(nameIndex))
					view._name = reader.GetString(nameIndex);

				if (!reader.IsDBNull(displayNameIdex))
					view._displayName = reader.GetString(displayNameIdex);

				if (!reader.IsDBNull(descriptionIndex))
					view._description = reader.GetString(descriptionIndex);

				if (!reader.IsDBNull(typeIndex))
					view._type = (ViewType)reader.GetInt32(typeIndex);

				// XML columns go through each collection's FromXml. For example,
				// TranslationCollection.FromXml turns an empty string into null, and the
				// Translations property later recreates an empty collection.
				if (!reader.IsDBNull(propertiesIndex))
					view._properties = PropertyCollection.FromXml(reader.GetString(propertiesIndex));

				if (!reader.IsDBNull(canvasIndex))
					view._canvas = Canvas.FromXml(reader.GetString(canvasIndex), view, LayoutType.Section);

				if (!reader.IsDBNull(stylesIndex))
					view._styles = StyleCollection.FromXml(reader.GetString(stylesIndex));

				if (!reader.IsDBNull(expressionsIndex))
					view._expressions = ControlExpressionCollection.FromXml(reader.GetString(expressionsIndex));

				if (!reader.IsDBNull(parametersIndex))
					view._parameters = ViewParameterCollection.FromXml(reader.GetString(parametersIndex));

				if (!reader.IsDBNull(translationsIndex))
					view._translations = TranslationCollection.FromXml(reader.GetString(translationsIndex));

				if (!reader.IsDBNull(createdByIndex))
					view._createdBy = reader.GetString(createdByIndex);

				if (!reader.IsDBNull(createdDateIndex))
					view._createdDate = (DateTime)reader.GetDateTime(createdDateIndex).ToLocalTime();

				if (!reader.IsDBNull(modifiedByIndex))
					view._modifiedBy = reader.GetString(modifiedByIndex);

				if (!reader.IsDBNull(modifiedDateIndex))
					view._modifiedDate = (DateTime)reader.GetDateTime(modifiedDateIndex).ToLocalTime();

				// The Flags column holds the same bitmask as _flags, including the inverted
				// AllowStandalone bit.
				if (!reader.IsDBNull(flagsIndex))
					view._flags = (ViewFlags)reader.GetInt32(flagsIndex);

				if (!reader.IsDBNull(versionIndex))
					view._version = reader.GetInt32(versionIndex);

				if (!reader.IsDBNull(isCheckedOutIndex))
					view._isCheckedOut = reader.GetBoolean(isCheckedOutIndex);

				if (!reader.IsDBNull(checkedOutByIndex))
					view._checkedOutBy = reader.GetString(checkedOutByIndex);

				if (!reader.IsDBNull(renderVersionIndex))
					view._renderVersion = reader.GetInt32(renderVersionIndex);

				// ViewCollection is keyed by Guid, so two rows with the same ID, or two with a
				// null ID, make Add throw ArgumentException.
				views.Add(view);
			}

			return views;
		}

		/// <summary>
		/// Creates a database table 
		/// </summary>
		/// <returns>A <see cref="DataTable"/> representing a view</returns>
		internal static DataTable CreateTable()
		{
			// Rows.Add in AsTable fills these columns by position, so this list and that call must
			// change together. Type holds the enum name here, unlike the integer TypeID column
			// Read expects.
			DataTable table = new DataTable
			{
				Columns =
				{
					{ "ID", typeof(Guid) },
					{ "Type", typeof(string) },
					{ "Flags", typeof(int) },
					{ "Name", typeof(string) },
					{ "DisplayName", typeof(string) },
					{ "Description", typeof(string) },
					{ "Canvas", typeof(string) },
					{ "Properties", typeof(string) },
					{ "Parameters", typeof(string) },
					{ "Expressions", typeof(string) },
					{ "Styles", typeof(string) },
					{ "RenderVersion", typeof(int) },
					{ "Translations", typeof(string) }
				}
			};

			return table;
		}

		/// <summary>
		/// Creates a <see cref="DataTable"/> from the specified <see cref="View"/>
		/// </summary>
		/// <param name="item">The <see cref="View"/> to convert to a DataTable</param>
        /// <param name="table">The optional existing <see cref="DataTable"/></param>
		/// <returns>The <see paramref="item"/> as a <see cref="DataTable"/></returns>
		internal static DataTable AsTable(View item, DataTable table = null)
		{
			// Passing the table returned by an earlier call appends another row, so several views
			// can share one table. Reading Parameters, Translations and Expressions through their
			// properties creates empty collections on the view as a side effect.
			DataTable dt = table ?? CreateTable();
			string canvasXml = item._canvas is object ? Canvas.AsTableXml(item._canvas) : null;
			// Each collection is stored without its wrapper element, and as null when empty, which
			// leaves that cell empty in the row.
			string propertiesXml = item.Properties.Count > 0 ? item.Properties.ToXml(false) : null;
			string parametersXml = item.Parameters.Count > 0 ? item.Parameters.ToXml(false) : null;
			string languagesXml = item.Translations.Count > 0 ? item.Translations.ToXml(false) : null;
			string expressionsXml = item.Expressions.Count > 0 ? item.Expressions.ToXml(false) : null;
			string stylesXml = item.Styles.Count > 0 ? item.Styles.ToXml(false) : null;

			// Values are positional and follow CreateTable's column order. DisplayName is forced
			// to an empty string, while Description may stay null.
			dt.Rows.Add(item.Guid, item._type.ToString(), item._flags,
				item._name, item._displayName ?? string.Empty, item._description,
				canvasXml, propertiesXml, parametersXml, expressionsXml, stylesXml, item._renderVersion, languagesXml);

			return dt;
		}

		#endregion

		#region Constants

		internal const string DATA_TABLE_TYPE_NAME = "Form.ViewTableType";

		#endregion

		#region Interface: IStateContainer

		/// <summary>
		/// Gets the Guid of this container
		/// </summary>
		Guid IStateContainer.Guid => Guid;

		/// <summary>
		/// Gets the collection of states for this container
		/// </summary>
		StateCollection IStateContainer.States => States;

		#endregion

		#region Interface: IControlContainer

		/// <summary>
		/// These explicit members forward to the view's own lazy properties, so callers reaching
		/// the view through IControlContainer or IStateContainer share the same collections and
		/// trigger the same creation.
		/// </summary>
		ControlCollection IControlContainer.Controls => Controls;

		#endregion

		#region Interface: ISettingsContainer

		/// <summary>
		/// Settings reached through ISettingsContainer is the same lazily created collection, built
		/// with the view's Guid at the moment of first access.
		/// </summary>
		Guid ISettingsContainer.Guid => Guid;

		SettingCollection ISettingsContainer.Settings => Settings;

		#endregion
	}
}
