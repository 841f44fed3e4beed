/*
 * Holds one form definition and converts it between four forms: a data-reader row (Read), an XML
 * element (ReadXml and WriteXml, wrapped by FromXml and ToXml), a binary ArchiveX stream (Save)
 * and a DataTable row (CreateTable and AsTable). Child collections are created lazily by their
 * properties, so those properties never return null. Save and WriteXml test the backing fields
 * instead, which lets them tell an absent collection from an empty one and keeps them from
 * creating empty collections. The form's own properties and styles live on a control in Controls
 * whose Guid equals the form's Guid, so Controls must be loaded before Properties, Styles,
 * AllowTranslations or AsTable are used.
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
	/// The three container interfaces are implemented explicitly at the end and forward to the
	/// internal members, so interface callers get the same lazily created collections.
	/// </summary>
	internal sealed class Form : IStateContainer, IControlContainer, ISettingsContainer
	{
		#region Constants

		/// <summary>
		/// FormCollection.FromXml searches for COLLECTION_NODE_NAME and wraps each form in
		/// ITEM_NODE_NAME, and ToXml writes the same pair, so renaming either constant changes the
		/// XML format in both directions.
		/// </summary>
		internal const String COLLECTION_NODE_NAME = "Forms";
		internal const String ITEM_NODE_NAME = "Form";
		internal const String DATA_TABLE_TYPE_NAME = "Form.FormTableType";

		#endregion Constants

		#region Members

		private Guid _guid;
		private FormType _type;
		private FormLayout _layout;
		private Guid _themeGuid;
		private String _themeName;
		private String _name;
		private String _displayName;
		private String _description;
		private String _createdBy;
		private DateTime _createdDate;
		private String _modifiedBy;
		private DateTime _modifiedDate;
		private Boolean _isCheckedOut;
		private String _checkedOutBy;
		private Int32 _version;
		private Int32 _renderVersion;
		/// <summary>
		/// One bit set behind the Is* properties. Read and the archive move it as a raw Int32,
		/// while ReadXml and WriteXml move it as one boolean attribute per bit.
		/// </summary>
		private FormFlags _flags;
		private FormParameterCollection _parameters;
		private ControlExpressionCollection _expressions;
		private ControlCollection _controls;
		private PanelCollection _panels;
		private StateCollection _states;
		private ViewCollection _views;
		private ValidationGroupCollection _validationGroups;
		private TranslationCollection _translations;
		private SettingCollection _settings;

		/// <summary>
		/// Caches the control from _controls whose key is this form's Guid; the Control getter
		/// fills it on first successful access.
		/// </summary>
		private Control _control;

		#endregion Members

		#region Properties

		internal Guid Guid { get { return _guid; } }

		internal Int32 RenderVersion { get { return _renderVersion; } }

		/// <summary>
		/// Each Is* property tests a single bit of _flags, so several can be true at once.
		/// </summary>
		public Boolean IsSystem { get { return ((_flags & FormFlags.IsSystem) == FormFlags.IsSystem); } }

		public Boolean IsInternal { get { return ((_flags & FormFlags.IsInternal) == FormFlags.IsInternal); } }

		public Boolean IsAnonymous { get { return ((_flags & FormFlags.IsAnonymous) == FormFlags.IsAnonymous); } }

		public Boolean IsApplication { get { return ((_flags & FormFlags.IsApplication) == FormFlags.IsApplication); } }

		public Boolean IsOffline { get { return ((_flags & FormFlags.IsOffline) == FormFlags.IsOffline); } }

		internal Boolean IsGenerated { get { return ((_flags & FormFlags.IsGenerated) == FormFlags.IsGenerated); } }

		internal Boolean IsUserModified { get { return ((_flags & FormFlags.IsUserModified) == FormFlags.IsUserModified); } }

		internal String Name { get { return _name; } }

		internal String DisplayName { get { return _displayName; } }

		internal Guid ThemeGuid { get { return _themeGuid; } }

		internal String ThemeName { get { return _themeName; } }

		internal PropertyCollection Properties { get { return Control.Properties; } }

		/// <summary>
		/// The designer stores "AllowTranslations" as a property; a form without it allows translation.
		/// </summary>
		internal bool AllowTranslations { get { return Properties.GetBoolean("AllowTranslations", true); } }

		internal StyleCollection Styles { get { return Control.Styles; } }

		internal FormParameterCollection Parameters
		{
			// The getter creates an empty collection on first read, and every lazy property below
			// follows the same pattern.
			get { return _parameters ?? (_parameters = new FormParameterCollection()); }
		}

		internal TranslationCollection Translations
		{
			get { return _translations ?? (_translations = new TranslationCollection()); }
		}

		internal ControlExpressionCollection Expressions
		{
			get { return _expressions ?? (_expressions = new ControlExpressionCollection()); }
		}

		internal ControlCollection Controls
		{
			get { return _controls ?? (_controls = new ControlCollection()); }
		}

		internal PanelCollection Panels
		{
			get { return _panels ?? (_panels = new PanelCollection()); }
		}

		internal SettingCollection Settings
		{
			// The new collection takes whatever _guid holds when Settings is first read, so
			// reading it before the form's ID is loaded ties it to Guid.Empty.
			get { return _settings ?? (_settings = new SettingCollection(SettingType.Form, _guid)); }
		}

		internal StateCollection States
		{
			get { return _states ?? (_states = new StateCollection()); }
		}

		internal ValidationGroupCollection ValidationGroups
		{
			get { return _validationGroups ?? (_validationGroups = new ValidationGroupCollection()); }
		}

		internal Control Control
		{
			get
			{
				// The lookup reads the _controls field, not Controls, so a failed call does not
				// create an empty collection. The result is cached only once a match is found, so
				// later calls can still succeed after controls are loaded.
				if (_control == null && _controls != null && _controls.Contains(_guid))
				{
					_control = _controls[_guid];
				}

				if (_control == null)
				{
					// Properties, Styles and AllowTranslations all go through this getter, so they
					// raise this exception as well when no control shares the form's Guid.
					throw new InvalidOperationException(SR.GetString("ErrorLinkedControlCouldNotBeFoundInContainer", GetType().Name, Guid));
				}

				return _control;
			}
		}

		internal ViewCollection Views
		{
			get { return _views ?? (_views = new ViewCollection()); }
		}

		internal State BaseState
		{
			get
			{
				// Only top-level states are searched, and the first state with IsBase wins. If
				// there are none, or none is marked base, the result is null, after States has
				// created an empty collection.
				foreach (var s in States)
				{
					if (s.IsBase)
					{
						return s;
					}
				}

				return null;
			}
		}

		internal CreationMethod CreationMethod { get { return Global.GetCreationMethod(IsGenerated, IsUserModified); } }

		#endregion Properties

		#region Methods

		/// <summary>
		/// A null state name makes the overload below pick the default or base state, whose events
		/// are then archived.
		/// </summary>
		internal void Save(ArchiveX ax)
		{
			Save(ax, null);
		}

		/// <summary>
		/// The archive has no field names, so a reader must take values back in exactly this order.
		/// Each optional section is preceded by a bool marker: true means the section follows,
		/// false means it was skipped.
		/// </summary>
		internal void Save(ArchiveX ax, String stateName)
		{
			if (ax == null) throw new ArgumentNullException("ax");

			ax.AddGuid(_guid);
			ax.AddInt32((Int32)_type);
			ax.AddInt32((Int32)_layout);
			ax.AddGuid(_themeGuid);
			ax.AddString(_name);
			ax.AddString(_displayName);
			ax.AddString(_description);
			ax.AddString(_createdBy);
			// Dates are archived in UTC, while Read converts database dates to local time when
			// loading.
			ax.AddDateTime(_createdDate.ToUniversalTime());
			ax.AddString(_modifiedBy);
			ax.AddDateTime(_modifiedDate.ToUniversalTime());
			ax.AddInt32((Int32)_flags);
			ax.AddInt32(_version);
			ax.AddBool(_isCheckedOut);
			// _checkedOutBy is present only after a true _isCheckedOut, so a reader must check
			// that flag before reading the name.
			if (_isCheckedOut) ax.AddString(_checkedOutBy);
			ax.AddInt32(_renderVersion);

			// Unlike the sections below, settings are archived whenever the field exists, even
			// with zero items, so the marker is true for an empty but created collection.
			if (_settings != null)
			{
				ax.AddBool(true);
				_settings.Save(ax);
			}
			else
			{
				ax.AddBool(false);
			}

			if (_parameters != null && _parameters.Count > 0)
			{
				ax.AddBool(true);
				_parameters.Save(ax);
			}
			else
			{
				ax.AddBool(false);
			}

			if (_expressions != null && _expressions.Count > 0)
			{
				ax.AddBool(true);
				_expressions.Save(ax);
			}
			else
			{
				ax.AddBool(false);
			}

			if (_controls != null && _controls.Count > 0)
			{
				ax.AddBool(true);
				_controls.Save(ax);
			}
			else
			{
				ax.AddBool(false);
			}

			if (_panels != null && _panels.Count > 0)
			{
				ax.AddBool(true);
				_panels.Save(ax);
			}
			else
			{
				ax.AddBool(false);
			}

			// When no state matches, an empty or null name raises the default-or-base error and
			// any other name raises the state-not-found error, so Save never writes a partial
			// archive without events.
			var state = _states.FindState(stateName);

			if (state == null)
			{
				if (String.IsNullOrEmpty(stateName))
				{
					throw new ArgumentException(SR.GetString("ErrorDefaultOrBaseStateNotFound", stateName));
				}

				throw new ArgumentException(SR.GetString("ErrorStateNotFound", stateName));
			}

			// Only the chosen state's events are archived, not those of every state.
			if (state.Events.Count > 0)
			{
				ax.AddBool(true);
				state.Events.Save(ax);
			}
			else
			{
				ax.AddBool(false);
			}

			if (_validationGroups != null && _validationGroups.Count > 0)
			{
				ax.AddBool(true);
				_validationGroups.Save(ax);
			}
			else
			{
				ax.AddBool(false);
			}

			if (_translations != null && _translations.Count > 0)
			{
				ax.AddBool(true);
				_translations.Save(ax);
			}
			else
			{
				ax.AddBool(false);
			}

			if (_views != null && _views.Count > 0)
			{
				ax.AddBool(true);
				_views.Save(ax);
			}
			else
			{
				ax.AddBool(false);
			}
		}

		private State FindState(String stateName, StateCollection states)
		{
			State state = null;

			foreach (var s in states)
			{
				if (String.IsNullOrEmpty(stateName))
				{
					if (s.IsBase && String.IsNullOrEmpty(stateName) && state == null)
					{
						state = s;
					}

					if (s.IsDefault && String.IsNullOrEmpty(stateName))
					{
						state = s;
						break;
					}
				}
				else
				{
					if (!String.IsNullOrEmpty(s.Name) && s.Name.Equals(stateName, StringComparison.OrdinalIgnoreCase))
					{
						state = s;
						break;
					}
				}

				if (state == null || (state.IsBase && !state.IsDefault))
				{
					if (s.States.Count > 0)
					{
						var fstate = FindState(stateName, s.States);
						if (fstate != null)
						{
							state = fstate;
							break;
						}
					}
				}
			}

			return state;
		}

		/// <summary>
		/// Only the first Form element found anywhere in the text is read. If there is none, the
		/// form keeps its current values.
		/// </summary>
		internal void FromXml(String xml)
		{
			using (var sr = new StringReader(xml))
			using (var reader = XmlHelper.CreateXmlReader(sr))
			{
				if (reader.ReadToFollowing(ITEM_NODE_NAME))
				{
					ReadXml(reader);
				}
			}
		}

		/// <summary>
		/// The output nests the form as SourceCode.Forms, then Forms, then Form, so FromXml above
		/// and FormCollection.FromXml can both read it back.
		/// </summary>
		internal String ToXml()
		{
			var sb = new StringBuilder();

			using (var writer = XmlHelper.CreateXmlWriter(sb))
			{
				writer.WriteStartElement("SourceCode.Forms");
				// The "0.#" format keeps at most one decimal place and drops a trailing zero: 4.0
				// becomes "4" and 4.5 becomes "4.5".
				writer.WriteAttributeString("Version", Global.VERSION.ToString("0.#"));
				writer.WriteStartElement(COLLECTION_NODE_NAME);
				writer.WriteStartElement(ITEM_NODE_NAME);
				WriteXml(writer);
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndElement();
			}

			return sb.ToString();
		}

		/// <summary>
		/// Expects the reader on the Form start element and leaves it just past the matching end
		/// element, so collection readers can call this in a loop.
		/// </summary>
		internal void ReadXml(XmlReader reader)
		{
			if (reader == null) throw new ArgumentNullException("reader");

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				// The flags are cleared only when the element has attributes. Each true boolean
				// attribute then adds its bit, and missing attributes leave their bits off.
				_flags = FormFlags.None;

				do
				{
					switch (reader.Name)
					{
						case "ID":
							_guid = new Guid(reader.Value);
							break;

						case "RenderVersion":
							_renderVersion = Int32.Parse(reader.Value);
							break;

						case "Type":
							_type = (FormType)Enum.Parse(typeof(FormType), reader.Value, true);
							break;

						case "IsSystem":
							// XmlConvert.ToBoolean accepts only lowercase "true" and "false" (or
							// "1" and "0"), while WriteXml writes Boolean.ToString(). Lowercasing
							// lets "True" round-trip; without it, "True" would throw a
							// FormatException.
							if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
							{
								_flags |= FormFlags.IsSystem;
							}
							break;

						case "IsInternal":
							if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
							{
								_flags |= FormFlags.IsInternal;
							}
							break;

						case "IsAnonymous":
							if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
							{
								_flags |= FormFlags.IsAnonymous;
							}
							break;

						case "IsApplication":
							if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
							{
								_flags |= FormFlags.IsApplication;
							}
							break;

						case "IsOffline":
							if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
							{
								_flags |= FormFlags.IsOffline;
							}
							break;

						case "IsGenerated":
							if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
							{
								_flags |= FormFlags.IsGenerated;
							}
							break;

						case "IsUserModified":
							if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
							{
								_flags |= FormFlags.IsUserModified;
							}
							break;

						case "Layout":
							_layout = (FormLayout)Enum.Parse(typeof(FormLayout), reader.Value, true);
							break;

						// The Guid is resolved from the theme name through Theme.Get at read time,
						// so the theme must be known when the XML is loaded.
						case "Theme":
							_themeName = reader.Value;
							_themeGuid = Theme.Get(_themeName).Guid;
							break;
					}
				}
				while (reader.MoveToNextAttribute());

				reader.MoveToElement();
			}

			// The name and the empty flag must be taken before ReadStartElement moves the reader
			// off the element. The loop below stops at the end tag with this name.
			var parentNodeName = reader.Name;
			var parentIsEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();

			if (parentIsEmpty)
			{
				return;
			}

			// Every branch must consume its whole element, through ReadElementString, a
			// collection's ReadXml or Skip. A branch that leaves the reader in place would spin
			// this loop forever.
			while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == parentNodeName))
			{
				switch (reader.Name)
				{
					case "Name":
						_name = reader.ReadElementString();
						break;

					case "DisplayName":
						_displayName = reader.ReadElementString();
						break;

					case "Description":
						_description = reader.ReadElementString();
						break;

					// Each collection element replaces any earlier collection rather than merging
					// into it, so a repeated element keeps only its last occurrence.
					case "Parameters":
						_parameters = new FormParameterCollection();
						_parameters.ReadXml(reader, this);
						break;

					case "Translations":
						_translations = new TranslationCollection();
						_translations.ReadXml(reader);
						break;

					case "Expressions":
						_expressions = new ControlExpressionCollection();
						_expressions.ReadXml(reader);
						break;

					case "Controls":
						_controls = new ControlCollection();
						_controls.ReadXml(reader, this);
						break;

					case "Panels":
						_panels = new PanelCollection();
						_panels.ReadXml(reader, this);
						break;

					case "States":
						_states = new StateCollection();
						_states.ReadXml(reader, this);
						break;

					case "ValidationGroups":
						_validationGroups = new ValidationGroupCollection();
						_validationGroups.ReadXml(reader);
						break;

					default:
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// Expects the writer inside an open Form element. All attributes are written before any
		/// child element, because XmlWriter cannot add attributes once content has started.
		/// </summary>
		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null) throw new ArgumentNullException("writer");

			writer.WriteAttributeString("ID", _guid.ToString());
			writer.WriteAttributeString("Type", _type.ToString());

			// Boolean attributes appear only when true, with the value "True", so a missing
			// attribute means false on reading.
			if (IsSystem) writer.WriteAttributeString("IsSystem", IsSystem.ToString());
			if (IsInternal) writer.WriteAttributeString("IsInternal", IsInternal.ToString());
			if (IsAnonymous) writer.WriteAttributeString("IsAnonymous", IsAnonymous.ToString());
			if (IsApplication) writer.WriteAttributeString("IsApplication", IsApplication.ToString());
			if (IsOffline) writer.WriteAttributeString("IsOffline", IsOffline.ToString());
			if (IsGenerated) writer.WriteAttributeString("IsGenerated", IsGenerated.ToString());
			if (IsUserModified) writer.WriteAttributeString("IsUserModified", IsUserModified.ToString());
			// RenderVersion is omitted when it is zero or negative, so ReadXml leaves it at its
			// default of 0 in that case.
			if (RenderVersion > 0) writer.WriteAttributeString("RenderVersion", RenderVersion.ToString());

			writer.WriteAttributeString("Layout", _layout.ToString());
			// Name, DisplayName and Description are skipped when empty, so an empty string written
			// here reads back as null.
			if (!String.IsNullOrEmpty(_themeName)) writer.WriteAttributeString("Theme", _themeName);

			if (!String.IsNullOrEmpty(_name)) writer.WriteElementString("Name", _name);
			if (!String.IsNullOrEmpty(_displayName)) writer.WriteElementString("DisplayName", _displayName);
			if (!String.IsNullOrEmpty(_description)) writer.WriteElementString("Description", _description);

			if (_controls != null && _controls.Count > 0)
			{
				writer.WriteStartElement("Controls");
				_controls.WriteXml(writer);
				writer.WriteEndElement();
			}

			if (_panels != null && _panels.Count > 0)
			{
				writer.WriteStartElement("Panels");
				_panels.WriteXml(writer);
				writer.WriteEndElement();
			}

			if (_parameters != null && _parameters.Count > 0)
			{
				writer.WriteStartElement("Parameters");
				_parameters.WriteXml(writer);
				writer.WriteEndElement();
			}

			if (_translations != null && _translations.Count > 0)
			{
				writer.WriteStartElement("Translations");
				_translations.WriteXml(writer);
				writer.WriteEndElement();
			}

			if (_expressions != null && _expressions.Count > 0)
			{
				writer.WriteStartElement("Expressions");
				_expressions.WriteXml(writer);
				writer.WriteEndElement();
			}

			if (_states != null && _states.Count > 0)
			{
				writer.WriteStartElement("States");
				_states.WriteXml(writer);
				// After the top-level states, each state's nested collection is appended into the
				// same States element, depth first. For a base state with child A, and A with
				// child B, the output is the top-level list, then [A], then [B].
				foreach (var state in _states)
				{
					WriteFlatStateXml(state, writer);
				}
				writer.WriteEndElement();
			}

			if (_validationGroups != null && _validationGroups.Count > 0)
			{
				writer.WriteStartElement("ValidationGroups");
				_validationGroups.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Writes only the child collections beneath the given state, recursing into each child in
		/// turn. The caller writes the state itself.
		/// </summary>
		private void WriteFlatStateXml(State state, XmlWriter writer)
		{
			state.States.WriteXml(writer);

			foreach (var childState in state.States)
			{
				WriteFlatStateXml(childState, writer);
			}
		}

		/// <summary>
		/// Column ordinals are resolved once, before the rows are read, so every named column must
		/// exist even if its values are null. A null cell leaves the field at its default; for
		/// example, a null ThemeID keeps Guid.Empty and no theme name is looked up.
		/// </summary>
		internal static FormCollection Read(IDataReader reader)
		{
			if (reader == null) throw new ArgumentNullException("reader");

			var idOrdinal = reader.GetOrdinal("ID");
			var typeIDOrdinal = reader.GetOrdinal("TypeID");
			var themeIDOrdinal = reader.GetOrdinal("ThemeID");
			var nameOrdinal = reader.GetOrdinal("Name");
			var displayNameOrdinal = reader.GetOrdinal("DisplayName");
			var descriptionOrdinal = reader.GetOrdinal("Description");
			var layoutIDOrdinal = reader.GetOrdinal("LayoutID");
			var parametersOrdinal = reader.GetOrdinal("Parameters");
			var translationsOrdinal = reader.GetOrdinal("Translations");
			var expressionsOrdinal = reader.GetOrdinal("Expressions");
			var createdByOrdinal = reader.GetOrdinal("CreatedBy");
			var createdDateOrdinal = reader.GetOrdinal("CreatedDate");
			var modifiedByOrdinal = reader.GetOrdinal("ModifiedBy");
			var modifiedDateOrdinal = reader.GetOrdinal("ModifiedDate");
			var flagsOrdinal = reader.GetOrdinal("Flags");
			var versionOrdinal = reader.GetOrdinal("Version");
			var isCheckedOutOrdinal = reader.GetOrdinal("IsCheckedOut");
			var checkedOutByOrdinal = reader.GetOrdinal("CheckedOutBy");
			var renderVersionOrdinal = reader.GetOrdinal("RenderVersion");

			var items = new FormCollection();

			while (reader.Read())
			{
				var item = new Form();

				if (!reader.IsDBNull(idOrdinal)) item._guid = reader.GetGuid(idOrdinal);
				if (!reader.IsDBNull(typeIDOrdinal)) item._type = (FormType)reader.GetInt32(typeIDOrdinal);
				if (!reader.IsDBNull(themeIDOrdinal)) item._themeGuid = reader.GetGuid(themeIDOrdinal);
				if (!reader.IsDBNull(nameOrdinal)) item._name = reader.GetString(nameOrdinal);
				if (!reader.IsDBNull(displayNameOrdinal)) item._displayName = reader.GetString(displayNameOrdinal);
				if (!reader.IsDBNull(descriptionOrdinal)) item._description = reader.GetString(descriptionOrdinal);
				if (!reader.IsDBNull(layoutIDOrdinal)) item._layout = (FormLayout)reader.GetInt32(layoutIDOrdinal);
				// Parameters, translations and expressions are stored as XML text per row and
				// parsed into collections here. An empty parameter string yields null, which
				// leaves the collection to be created lazily.
				if (!reader.IsDBNull(parametersOrdinal)) item._parameters = FormParameterCollection.FromXml(reader.GetString(parametersOrdinal), item);
				if (!reader.IsDBNull(translationsOrdinal)) item._translations = TranslationCollection.FromXml(reader.GetString(translationsOrdinal));
				if (!reader.IsDBNull(expressionsOrdinal)) item._expressions = ControlExpressionCollection.FromXml(reader.GetString(expressionsOrdinal));
				if (!reader.IsDBNull(createdByOrdinal)) item._createdBy = reader.GetString(createdByOrdinal);
				// The archive and database keep UTC; the in-memory value is local time until Save
				// converts it back.
				if (!reader.IsDBNull(createdDateOrdinal)) item._createdDate = reader.GetDateTime(createdDateOrdinal).ToLocalTime();
				if (!reader.IsDBNull(modifiedByOrdinal)) item._modifiedBy = reader.GetString(modifiedByOrdinal);
				if (!reader.IsDBNull(modifiedDateOrdinal)) item._modifiedDate = reader.GetDateTime(modifiedDateOrdinal).ToLocalTime();
				if (!reader.IsDBNull(flagsOrdinal)) item._flags = (FormFlags)reader.GetInt32(flagsOrdinal);
				if (!reader.IsDBNull(versionOrdinal)) item._version = reader.GetInt32(versionOrdinal);
				if (!reader.IsDBNull(isCheckedOutOrdinal)) item._isCheckedOut = reader.GetBoolean(isCheckedOutOrdinal);
				if (!reader.IsDBNull(checkedOutByOrdinal)) item._checkedOutBy = reader.GetString(checkedOutByOrdinal);
				if (!reader.IsDBNull(renderVersionOrdinal)) item._renderVersion = reader.GetInt32(renderVersionOrdinal);

				// Only the theme Guid is stored in the row, so the name is looked up here. A form
				// with no theme keeps a null name.
				if (item._themeGuid != Guid.Empty) item._themeName = Runtime.Theme.Get(item._themeGuid).Name;

				items.Add(item);
			}

			return items;
		}

		/// <summary>
		/// AsTable fills rows positionally, so the column order here must match its argument order.
		/// </summary>
		internal static DataTable CreateTable()
		{
			return new DataTable
			{
				Columns =
				{
					{"ID", typeof(Guid)},
					{"Type", typeof (String)},
					{"Flags", typeof (Int32)},
					{"Layout", typeof (String)},
					{"Theme", typeof (String)},
					{"Name", typeof (String)},
					{"DisplayName", typeof (String)},
					{"Description", typeof (String)},
					{"Styles", typeof (String)},
					{"Properties", typeof (String)},
					{"Parameters", typeof (String)},
					{"Expressions", typeof (String)},
					{"RenderVersion", typeof (Int32)},
					{"Translations", typeof (String)}
				}
			};
		}

		/// <summary>
		/// Passing an existing table appends one more row, which lets callers collect many forms
		/// into one table. With a null table, a new one is built by CreateTable.
		/// </summary>
		internal static DataTable AsTable(Form item, DataTable table = null)
		{
			var t = table ?? CreateTable();

			// Reading Properties goes through Control and throws when the linked control is
			// missing. The other collection properties create empty collections on read. Each
			// empty collection becomes null instead of an empty XML fragment.
			var props = item.Properties.Count > 0 ? item.Properties.ToXml(false) : null;
			var param = item.Parameters.Count > 0 ? item.Parameters.ToXml(false) : null;
			var resources = item.Translations.Count > 0 ? item.Translations.ToXml(false) : null;
			var expressions = item.Expressions.Count > 0 ? item.Expressions.ToXml(false) : null;

			// Values follow CreateTable's column order: ID, Type, Flags, Layout, Theme, Name,
			// DisplayName, Description, Styles, Properties, Parameters, Expressions,
			// RenderVersion, Translations. Styles is always null, and a null DisplayName becomes
			// an empty string.
			t.Rows.Add(item.Guid, item._type.ToString(), item._flags, item._layout.ToString(), item.ThemeName, item.Name, item.DisplayName ?? String.Empty, item._description, null, props, param, expressions, item._renderVersion, resources);

			return t;
		}

		#endregion Methods

		#region IStateContainer Members

		Guid IStateContainer.Guid
		{
			get { return Guid; }
		}

		StateCollection IStateContainer.States
		{
			get { return States; }
		}

		#endregion IStateContainer Members

		#region IControlContainer Members

		ControlCollection IControlContainer.Controls
		{
			get { return Controls; }
		}

		#endregion IControlContainer Members

		#region ISettingsContainer Members

		Guid ISettingsContainer.Guid
		{
			get { return Guid; }
		}

		SettingCollection ISettingsContainer.Settings
		{
			get { return Settings; }
		}

		#endregion ISettingsContainer Members
	}
}
