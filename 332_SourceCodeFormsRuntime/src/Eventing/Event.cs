using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Data;

using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime.Eventing
{
	/// <summary>
	/// Internal class that holds all the information about an Event. 
	/// </summary>
	internal sealed class Event
	{
		/// <summary>
		/// Element names used for the event collection and each event when reading and writing XML.
		/// </summary>
		internal const string COLLECTION_NODE_NAME = "Events";
		internal const string ITEM_NODE_NAME = "Event";

		private State _state;
		private Guid _guid;
		private Guid _definitionGuid;
		private EventType _type;
		private Guid _sourceGuid;
		private string _sourceName;
		private string _sourceDisplayName;
		private EventSourceType _sourceType;
		private Guid _stateGuid;
		private Guid _instanceGuid;
		private Guid _subFormGuid;
		private Guid _subFormInstanceGuid;
		private bool _isEnabled = true;
		private bool _isReference;
		private bool _isInherited;
		private bool _isExternal;
		private bool _isExtended;
		private bool _isSubView;
		private bool _isSubForm;
		private string _name;
		private string _displayName; 
		private PropertyCollection _properties;
		private HandlerCollection _handlers;

		internal const string DATA_TABLE_TYPE_NAME = "Form.EventTableType";

		#region Internal Properties

		/// <summary>
		/// Returns the parent State object.
		/// </summary>
		internal State State
		{
			get { return _state; }
		}

		/// <summary>
		/// Gets and sets the Guid.
		/// For custom Events, the Guid must also be set to the InstanceGuid.
		/// </summary>
		internal Guid Guid
		{
			get { return _guid; }
			set { _guid = value; }
		}

		/// <summary>
		/// Gets and sets the DefinitionGuid.
		/// For custom Events, the DefinitionGuid must also be set to the InstanceGuid.
		/// </summary>
		internal Guid DefinitionGuid
		{
			get { return _definitionGuid; }
			set { _definitionGuid = value; }
		}

		/// <summary>
		/// Gets or sets the EventType.
		/// </summary>
		internal EventType EventType
		{
			get { return _type; }
			set { _type = value; }
		}

		/// <summary>
		/// Gets or sets the SourceGuid.
		/// </summary>
		internal Guid SourceGuid
		{
			get { return _sourceGuid; }
			set { _sourceGuid = value; }
		}

		/// <summary>
		/// Gets or sets the SourceName.
		/// </summary>
		internal string SourceName
		{
			get { return _sourceName; }
			set { _sourceName = value; }
		}

		/// <summary>
		/// Gets or sets the SourceDisplayName.
		/// </summary>
		internal string SourceDisplayName
		{
			get { return _sourceDisplayName; }
			set { _sourceDisplayName = value; }
		}
		/// <summary>
		/// Gets or sets the SourceType.
		/// </summary>
		internal EventSourceType SourceType
		{
			get { return _sourceType; }
			set { _sourceType = value; }
		}

		/// <summary>
		/// Gets and sets the instance GUID.
		/// </summary>
		internal Guid InstanceGuid
		{
			get { return _instanceGuid; }
			set { _instanceGuid = value; }
		}

		/// <summary>
		/// Gets and sets the type GUID of the SubView or child Form object that's parenting this object.
		/// </summary>
		internal Guid SubFormGuid
		{
			get { return _subFormGuid; }
			set { _subFormGuid = value; }
		}

		/// <summary>
		/// Gets and sets the instance GUID of the SubView or child Form object that's parenting this object.
		/// </summary>
		internal Guid SubFormInstanceGuid
		{
			get { return _subFormInstanceGuid; }
			set { _subFormInstanceGuid = value; }
		}

		/// <summary>
		/// Gets or sets if the event is enabled.
		/// </summary>
		internal bool IsEnabled
		{
			get { return _isEnabled; }
			set { _isEnabled = value; }
		}

		/// <summary>
		/// Gets or sets if the event is a reference.
		/// </summary>
		internal bool IsReference
		{
			get { return _isReference; }
			set { _isReference = value; }
		}

		/// <summary>
		/// Gets or sets if the event is inherited.
		/// </summary>
		public bool IsInherited
		{
			get { return _isInherited; }
			internal set { _isInherited = value; }
		}

		/// <summary>
		/// Gets or sets if the event is external.
		/// </summary>
		internal bool IsExternal
		{
			get { return _isExternal; }
			set { _isExternal = value; }
		}

		/// <summary>
		/// Gets or sets if the event is extended.
		/// </summary>
		public bool IsExtended
		{
			get { return _isExtended; }
			set { _isExtended = value; }
		}

		/// <summary>
		/// Gets or sets if the event is within a sub view.
		/// </summary>
		public bool IsSubView
		{
			get { return _isSubView; }
			set { _isSubView = value; }
		}

		/// <summary>
		/// Gets or sets if the event is within a sub form.
		/// </summary>
		public bool IsSubForm
		{
			get { return _isSubForm; }
			set { _isSubForm = value; }
		}

		/// <summary>
		/// Gets or sets the Name.
		/// </summary>
		internal string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Gets or sets the DisplayName.
		/// </summary>
		internal string DisplayName
		{
			get { return _displayName; }
			set { _displayName = value; }
		}

		/// <summary>
		/// Returns the Properties of this object.
		/// </summary>
		internal PropertyCollection Properties
		{
			get
			{
				if (_properties == null)
					_properties = new PropertyCollection();
				return _properties;
			}
		}

		/// <summary>
		/// Returns the Handlers of this object.
		/// </summary>
		internal HandlerCollection Handlers
		{
			get
			{
				if (_handlers == null)
					_handlers = new HandlerCollection();
				return _handlers;
			}
		}

		#endregion

		#region Public Overrides

		/// <summary>
		/// Returns a string representation of this object.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return String.Format("EventType={0}, SourceType={1}, SourceGuid={2}, Name={3}, DisplayName={4}, DefinitionGuid={5}, InstanceGuid={6}, "
				+ "SubFormGuid={7}, SubFormInstanceID={8}, IsEnabled={9}, IsReference={10}, IsInherited={11}",
				EventType, SourceType, SourceGuid, Name, DisplayName, DefinitionGuid, InstanceGuid, SubFormGuid, SubFormInstanceGuid, IsEnabled, IsReference, IsInherited);
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Constructor.  Not thread-safe.
		/// </summary>
		/// <param name="state"></param>
		internal Event(State state)
		{
			_state = state;
		}

		#region Helper Methods

		#region Archive Methods

		/// <summary>
		/// Serializes this object to an ArchiveX object.
		/// </summary>
		internal void Save(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			ax.AddGuid(_guid);
			ax.AddGuid(_definitionGuid);
			ax.AddInt32((int)_type);
			ax.AddGuid(_sourceGuid);
			ax.AddString(_sourceName);
			ax.AddString(_sourceDisplayName);
			ax.AddInt32((int)_sourceType);
			ax.AddGuid(_instanceGuid);
			ax.AddGuid(_subFormGuid);
			ax.AddGuid(_subFormInstanceGuid);
			ax.AddBool(_isEnabled);
			ax.AddBool(_isReference);
			ax.AddBool(_isInherited);
			ax.AddBool(_isExternal);
			ax.AddBool(_isExtended);
			ax.AddBool(_isSubView);
			ax.AddBool(_isSubForm);
			ax.AddString(_name);
			ax.AddString(_displayName);
			// Properties and handlers are written through the lazy getters, so an event with none
			// still writes their empty collections.
			this.Properties.Save(ax);
			this.Handlers.Save(ax);
		}

		#endregion

		#region Loader Methods

		/// <summary>
		/// Reads an xml reader and populates this object.
		/// </summary>
		internal void ReadXml(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			if (reader.HasAttributes)
			{
				// Attributes are read in any order; unknown attribute names are ignored, and a bad
				// GUID or enum text throws.
				reader.MoveToFirstAttribute();
				do
				{
					switch (reader.Name)
					{
						case "ID":
							_guid = new Guid(reader.Value);
							break;
						case "DefinitionID":
							_definitionGuid = new Guid(reader.Value);
							break;
						case "Type":
							// Enum parsing ignores case, so "click" and "Click" both read.
							_type = (EventType)Enum.Parse(typeof(EventType), reader.Value, true);
							break;
						case "SourceID":
							_sourceGuid = new Guid(reader.Value);
							break;
						case "SourceType":
							_sourceType = (EventSourceType)Enum.Parse(typeof(EventSourceType), reader.Value, true);
							break;
						case "SourceName":
							_sourceName = reader.Value;
							break;
						case "SourceDisplayName":
							_sourceDisplayName = reader.Value;
							break;
						case "IsEnabled":
							// The value is lower-cased first because WriteXml writes
							// bool.ToString(), which gives "True" or "False", and XmlConvert only
							// accepts lower-case "true", "false", "1" or "0".
							_isEnabled = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
							break;
						case "IsReference":
							_isReference = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
							break;
						case "IsInherited":
							_isInherited = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
							break;
						case "IsExtended":
							IsExtended = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
							break;
						case "IsSubView":
							IsSubView = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
							break;
						case "IsSubForm":
							IsSubForm = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
							break;
						case "InstanceID":
							_instanceGuid = new Guid(reader.Value);
							break;
						case "SubFormID":
							_subFormGuid = new Guid(reader.Value);
							break;
						case "SubFormInstanceID":
							_subFormInstanceGuid = new Guid(reader.Value);
							break;
					}
				}
				while (reader.MoveToNextAttribute());
			}

			// IsEmptyElement must be read before ReadStartElement moves past the element; for an
			// empty element there is no end tag to read.
			reader.MoveToElement();
			Boolean isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmpty)
				return;

			// Each branch must consume its whole element, or this loop never reaches the end
			// element and does not end.
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				switch (reader.Name)
				{
					case "Name":
						_name = reader.ReadElementString();
							break;
					case "DisplayName":
						_displayName = reader.ReadElementString();
						break;
					case "Properties":
						if (_properties == null)
							_properties = new PropertyCollection();
						_properties.ReadXml(reader);
						break;
					// A Handlers element replaces any handlers read before, while Properties adds
					// to the existing collection.
					case "Handlers":
						_handlers = new HandlerCollection();
						_handlers.ReadXml(reader, this);
						break;
					default:
						reader.Skip();
						break;
				}
			}

			// Read off the end element.
			reader.ReadEndElement();
		}

		#endregion

		#region Writer Methods

		/// <summary>
		/// Writes the content of this object to an xml writer.
		/// </summary>
		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			writer.WriteAttributeString("ID", _guid.ToString());
			writer.WriteAttributeString("DefinitionID", _definitionGuid.ToString());
			writer.WriteAttributeString("Type", _type.ToString());
			writer.WriteAttributeString("SourceID", _sourceGuid.ToString());
			writer.WriteAttributeString("SourceType", _sourceType.ToString());
			if (!String.IsNullOrEmpty(SourceName))
				writer.WriteAttributeString("SourceName", SourceName);
			if (!String.IsNullOrEmpty(SourceDisplayName))
				writer.WriteAttributeString("SourceDisplayName", SourceDisplayName);
			// Only values that differ from the defaults are written, so IsEnabled appears only
			// when false and the other flags only when true; ReadXml keeps the defaults when an
			// attribute is missing.
			if (!_isEnabled)
				writer.WriteAttributeString("IsEnabled", _isEnabled.ToString());
			if (_isReference)
				writer.WriteAttributeString("IsReference", _isReference.ToString());
			if (_isInherited)
				writer.WriteAttributeString("IsInherited", _isInherited.ToString());
			if (IsExtended)
				writer.WriteAttributeString("IsExtended", IsExtended.ToString());
			if (IsSubView)
				writer.WriteAttributeString("IsSubView", IsSubView.ToString());
			if (IsSubForm)
				writer.WriteAttributeString("IsSubForm", IsSubForm.ToString());

			// Empty GUIDs are left out, and a missing attribute reads back as Guid.Empty.
			if (!_instanceGuid.Equals(Guid.Empty))
				writer.WriteAttributeString("InstanceID", _instanceGuid.ToString());
			if (!_subFormGuid.Equals(Guid.Empty))
				writer.WriteAttributeString("SubFormID", _subFormGuid.ToString());
			if (!_subFormInstanceGuid.Equals(Guid.Empty))
				writer.WriteAttributeString("SubFormInstanceID", _subFormInstanceGuid.ToString());

			if (!String.IsNullOrEmpty(Name))
				writer.WriteElementString("Name", Name);
			if (!String.IsNullOrEmpty(DisplayName))
				writer.WriteElementString("DisplayName", DisplayName);
			if (_properties != null && _properties.Count > 0)
			{
				writer.WriteStartElement("Properties");
				_properties.WriteXml(writer);
				writer.WriteEndElement();
			}
			if (_handlers != null && _handlers.Count > 0)
			{
				writer.WriteStartElement("Handlers");
				_handlers.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		#endregion

		#region Table Methods

		/// <summary>
		/// Loads and returns event items from a datareader.
		/// </summary>
		/// <param name="states">State parents</param>
		/// <param name="reader"></param>
		/// <returns></returns>
		internal static EventCollection Read(StateCollection states, IDataReader reader)
		{
			if (states == null)
				throw new ArgumentNullException("states");
			if (reader == null)
				throw new ArgumentNullException("reader");

			int guid = reader.GetOrdinal("ID");
			int definitionID = reader.GetOrdinal("EventID");
			int type = reader.GetOrdinal("TypeID");
			int sourceID = reader.GetOrdinal("SourceID");
			int sourceName = reader.GetOrdinal("SourceName");
			int sourceDisplayName = reader.GetOrdinal("SourceDisplayName");
			int sourceType = reader.GetOrdinal("SourceTypeID");
			int instanceID = reader.GetOrdinal("InstanceID");
			int subFormID = reader.GetOrdinal("SubFormID");
			int subFormInstanceID = reader.GetOrdinal("SubFormInstanceID");
			int enabled = reader.GetOrdinal("IsEnabled");
			int isReference = reader.GetOrdinal("IsReference");
			int isInherited = reader.GetOrdinal("IsInherited");
			int name = reader.GetOrdinal("Name");
			int displayName = reader.GetOrdinal("DisplayName");
			int stateID = reader.GetOrdinal("StateID");
			int props = reader.GetOrdinal("Properties");

			EventCollection items = new EventCollection();
			State currentState = null;
			while (reader.Read())
			{
				// StateID is read with GetGuid before any DBNull check, so a null StateID throws
				// here, and a StateID not in the states collection fails in the lookup.
				Guid stateGuid = reader.GetGuid(stateID);
				if (currentState == null || currentState.Guid != stateGuid)
					currentState = states[stateGuid];

				Event item = new Event(currentState);
				if (!reader.IsDBNull(guid))
					item._guid = reader.GetGuid(guid);
				if (!reader.IsDBNull(definitionID))
					item._definitionGuid = reader.GetGuid(definitionID);
				if (!reader.IsDBNull(type))
					item._type = (EventType)reader.GetInt32(type);
				if (!reader.IsDBNull(sourceID))
					item._sourceGuid = reader.GetGuid(sourceID);
				if (!reader.IsDBNull(sourceName))
					item._sourceName = reader.GetString(sourceName);
				if (!reader.IsDBNull(sourceDisplayName))
					item._sourceDisplayName = reader.GetString(sourceDisplayName);
				if (!reader.IsDBNull(sourceType))
					item._sourceType = (EventSourceType)reader.GetInt32(sourceType);
				if (!reader.IsDBNull(stateID))
					item._stateGuid = stateGuid;
				if (!reader.IsDBNull(instanceID))
					item._instanceGuid = reader.GetGuid(instanceID);
				else
					item._instanceGuid = Guid.Empty;
				if (!reader.IsDBNull(subFormID))
					item._subFormGuid = reader.GetGuid(subFormID);
				else
					item._subFormGuid = Guid.Empty;
				if (!reader.IsDBNull(subFormInstanceID))
					item._subFormInstanceGuid = reader.GetGuid(subFormInstanceID);
				else
					item._subFormInstanceGuid = Guid.Empty;
				// A null IsEnabled column reads as false, unlike a new event or XML, where the
				// default is true.
				if (!reader.IsDBNull(enabled))
					item._isEnabled = reader.GetBoolean(enabled);
				else
					item._isEnabled = false;
				if (!reader.IsDBNull(isReference))
					item._isReference = reader.GetBoolean(isReference);
				else
					item._isReference = false;
				if (!reader.IsDBNull(isInherited))
					item._isInherited = reader.GetBoolean(isInherited);
				else
					item._isInherited = false;
				if (!reader.IsDBNull(name))
					item._name = reader.GetString(name);
				if (!reader.IsDBNull(displayName))
					item._displayName = reader.GetString(displayName);
				if (!reader.IsDBNull(props))
					item._properties = PropertyCollection.FromXml(reader.GetString(props));

				// Each event is added both to its state's events and to the returned collection; a
				// repeated ID makes the keyed collection throw.
				currentState.Events.Add(item);
				items.Add(item);
			}

			return items;
		}

		/// <summary>
		/// Creates the Event DataTable schema object.
		/// </summary>
		/// <returns></returns>
		internal static DataTable CreateTable()
		{
			// Column order must match the values in AsTable, because Rows.Add fills columns by
			// position.
			return new DataTable
			{
				Columns =
				{
					{ "ID", typeof(Guid) },
					{ "ContextID", typeof(Guid) },
					{ "InstanceID", typeof(Guid) },
					{ "SubFormID", typeof(Guid) },
					{ "SubFormInstanceID", typeof(Guid) },
					{ "StateID", typeof(Guid) },
					{ "EventID", typeof(Guid) },
					{ "Type", typeof (String) },
					{ "SourceID", typeof(Guid) },
					{ "SourceName", typeof(String) },
					{ "SourceDisplayName", typeof(String) },
					{ "SourceType", typeof(String) },
					{ "IsEnabled", typeof (Boolean) },
					{ "IsReference", typeof (Boolean) },
					{ "IsInherited", typeof (Boolean) },
					{ "Order", typeof(Int32) },
					{ "Name", typeof(String) },
					{ "DisplayName", typeof(String) },
					{ "Properties", typeof(String) }
				}
			};
		}

		/// <summary>
		/// Writes this event to a DataTable based on the schema of <see cref="CreateTable"/>.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="contextGuid"></param>
		/// <param name="stateGuid"></param>
		/// <param name="order"></param>
		/// <param name="table">Optional table to add it to, if not provided, one will be created.</param>
		/// <returns></returns>
		internal static DataTable AsTable(Event item, Guid contextGuid, Guid stateGuid, Int32 order, DataTable table = null)
		{
			DataTable t = (table ?? CreateTable());

			String props;
			if (!item.IsReference && !item.IsInherited)
				props = (item.Properties.Count > 0 ? item.Properties.ToXml(false) : null);
			else
				props = null;

			// Empty instance and sub-form GUIDs are stored as DB nulls, not as all-zero GUIDs.
			t.Rows.Add(item.Guid,
				contextGuid,
				(item.InstanceGuid == Guid.Empty) ? null : (Guid?)item.InstanceGuid,
				(item.SubFormGuid == Guid.Empty) ? null : (Guid?)item.SubFormGuid,
				(item.SubFormInstanceGuid == Guid.Empty) ? null : (Guid?)item.SubFormInstanceGuid,
				stateGuid,
				item.DefinitionGuid,
				item.EventType.ToString(), //NOTE: This is used as the hash / event name for even lookups.
				item.SourceGuid,
				item.SourceName,
				item.SourceDisplayName,
				item.SourceType.ToString(),
				item.IsEnabled,
				item.IsReference,
				item.IsInherited,
				order,
				item.Name,
				item.DisplayName,
				props
			);
			return t;
		}

		#endregion

		#endregion

		#endregion
	}
}
