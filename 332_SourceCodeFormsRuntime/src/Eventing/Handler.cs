using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Data;

using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime.Eventing
{
	/// <summary>
	/// Internal class that holds all the information about a Handler.
	/// </summary>
	internal sealed class Handler : IPredecessorSortable<Handler>
	{
		/// <summary>
		/// Constant value
		/// </summary>
		internal const string COLLECTION_NODE_NAME = "Handlers";
		/// <summary>
		/// Constant value
		/// </summary>
		internal const string ITEM_NODE_NAME = "Handler";

		private PropertyCollection _properties;
		private ConditionCollection _conditions;
		private ActionCollection _actions;
		internal const string DATA_TABLE_TYPE_NAME = "Form.HandlerTableType";

		/// <summary>
		/// Constructor.
		/// </summary>
		private Handler()
		{
			// Handlers start enabled, the same default that WriteXml leaves out and ReadXml keeps
			// when IsEnabled is missing.
			IsEnabled = true;
		}

		#region Internal Properties

		/// <summary>
		/// The Parent Event for this Handler.
		/// </summary>
		internal Event Event
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the ActionGUID for this Handler.
		/// </summary>
		internal Guid ActionGuid
		{
			get;
			private set;
		}
		/// <summary>
		/// The parent Action for this Handler, if this handler is used
		/// as part of an Actions collection.
		/// <para>Note that a Handler cannot be both an Action Handler
		/// and an Event Handler at the same time.</para>
		/// <para>Check either Action or Event for null to determine handler type.</para>
		/// </summary>
		internal Action Action
		{
			get;
			set;
		}

		/// <summary>
		/// Gets and sets the Guid for this Handler.
		/// </summary>
		internal Guid Guid
		{
			get;
			set;
		}

		/// <summary>
		/// Gets and sets the DefinitionGuid for this Handler.
		/// </summary>
		public Guid DefinitionGuid
		{
			get;
			internal set;
		}

		/// <summary>
		/// Gets or sets if the Handler is enabled.
		/// </summary>
		public Boolean IsEnabled
		{
			get;
			internal set;
		}

		/// <summary>
		/// Gets or sets if the Handler is a reference.
		/// </summary>
		public Boolean IsReference
		{
			get;
			internal set;
		}

		/// <summary>
		/// Gets or sets if the Handler has been inherited from the base form.
		/// </summary>
		public Boolean IsInherited
		{
			get;
			internal set;
		}

		/// <summary>
		/// Gets or sets if the handler is external.
		/// </summary>
		internal Boolean IsExternal
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the Predecessor GUID for this Handler.
		/// </summary>
		public Guid PredecessorGuid
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets the order index of this handler for whatever sorting collection it's part of.
		/// </summary>
		internal Int32 Order
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the type of this Handler.
		/// </summary>
		internal HandlerType HandlerType
		{
			get;
			set;
		}

		/// <summary>
		/// Returns the Properties of this Handler.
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
		/// Returns the Conditions of this Handler.
		/// </summary>
		internal ConditionCollection Conditions
		{
			get
			{
				if (_conditions == null)
					_conditions = new ConditionCollection();
				return _conditions;
			}
		}

		/// <summary>
		/// Gets the actions of this Handler.
		/// </summary>
		internal ActionCollection Actions
		{
			get
			{
				if (_actions == null)
					_actions = new ActionCollection();
				return _actions;
			}
		}

		/// <summary>
		/// Gets or sets the handler function.
		/// </summary>
		public HandlerFunction Function
		{
			get;
			internal set;
		}

		#endregion

		#region Public Overrides

		/// <summary>
		/// String representation of this object.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return String.Format("DefinitionGuid={0}, IsEnabled={1}, IsReference={2}, IsInherited={3}, HandlerType={4}",
				DefinitionGuid, IsEnabled, IsReference, IsInherited, HandlerType);
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Constructor.  Not thread-safe.
		/// </summary>
		/// <param name="eventParent"></param>
		internal Handler(Event eventParent) : this()
		{
			Event = eventParent;
		}

		/// <summary>
		/// Constructor.  Not thread-safe.
		/// </summary>
		/// <param name="actionParent"></param>
		internal Handler(Action actionParent)
			: this()
		{
			Action = actionParent;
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

			ax.AddGuid(Guid);
			ax.AddGuid(DefinitionGuid);
			ax.AddBool(IsEnabled);
			ax.AddBool(IsReference);
			ax.AddBool(IsInherited);
			ax.AddBool(IsExternal);
			ax.AddInt32((int)HandlerType);
			Properties.Save(ax);
			Conditions.Save(ax);
			Actions.Save(ax);
			// A flag goes before the function so a reader knows whether function data follows.
			if (Function == null)
				ax.AddBool(false);
			else
			{
				ax.AddBool(true);
				Function.Save(ax);
			}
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
				reader.MoveToFirstAttribute();
				do
				{
					switch (reader.Name)
					{
						case "ID":
							Guid = new Guid(reader.Value);
							break;
						case "DefinitionID":
							DefinitionGuid = new Guid(reader.Value);
							break;
						case "IsEnabled":
							IsEnabled = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
							break;
						case "IsReference":
							IsReference = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
							break;
						case "IsInherited":
							IsInherited = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
							break;
						case "Type":
							HandlerType = (HandlerType)Enum.Parse(typeof(HandlerType), reader.Value, true);
							break;
						// Any attribute that is not one of the names above is kept as a property,
						// so new attribute names added here stop becoming properties.
						default:
							// If it's not a named system property, assume it's an action/condition property.
							Properties.Set(reader.Name, reader.Value);
							break;
					}
				}
				while (reader.MoveToNextAttribute());
				// Moving back to the element is needed before reading IsEmptyElement and
				// ReadStartElement, which work on the element and not an attribute.
				reader.MoveToElement();
			}

			String tag = reader.Name;
			Boolean isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmpty)
				return;

			// The loop stops only at an end tag with this handler's own name and skips other end
			// elements; that name must be read before ReadStartElement moves past the start tag.
			while (reader.NodeType != XmlNodeType.EndElement || (reader.NodeType == XmlNodeType.EndElement && reader.Name != tag))
			{
				switch (reader.Name)
				{
					case "Properties":
						if (_properties == null)
							_properties = new PropertyCollection();
						_properties.ReadXml(reader);
						break;
					case "Conditions":
						_conditions = new ConditionCollection();
						_conditions.ReadXml(reader, this);
						break;
					case "Actions":
						_actions = new ActionCollection();
						_actions.ReadXml(reader, this);
						break;
					case "Function":
						Function = new HandlerFunction();
						Function.ReadXml(reader);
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

			writer.WriteAttributeString("ID", Guid.ToString());
			writer.WriteAttributeString("DefinitionID", DefinitionGuid.ToString());
			if (!IsEnabled)
				writer.WriteAttributeString("IsEnabled", IsEnabled.ToString());
			if (IsReference)
				writer.WriteAttributeString("IsReference", IsReference.ToString());
			if (IsInherited)
				writer.WriteAttributeString("IsInherited", IsInherited.ToString());
			// Type is left out when it is If, and a missing Type reads back as the enum's
			// default value.
			if (HandlerType != HandlerType.If)
				writer.WriteAttributeString("Type", HandlerType.ToString());

			if (_properties != null && _properties.Count > 0)
			{
				writer.WriteStartElement("Properties");
				_properties.WriteXml(writer);
				writer.WriteEndElement();
			}
			if (_conditions != null && _conditions.Count > 0)
			{
				writer.WriteStartElement("Conditions");
				_conditions.WriteXml(writer);
				writer.WriteEndElement();
			}
			if (_actions != null && _actions.Count > 0)
			{
				writer.WriteStartElement("Actions");
				_actions.WriteXml(writer);
				writer.WriteEndElement();
			}
			if (Function != null)
			{
				writer.WriteStartElement("Function");
				Function.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		#endregion

		#region Table Methods

		/// <summary>
		/// Loads and returns handler items from a datareader.
		/// </summary>
		/// <param name="parents">Event parent</param>
		/// <param name="reader"></param>
		/// <returns></returns>
		internal static HandlerCollection Read(EventCollection parents, IDataReader reader)
		{
			if (parents == null)
				throw new ArgumentNullException("parents");
			if (reader == null)
				throw new ArgumentNullException("reader");

			int guid = reader.GetOrdinal("ID");
			int definitionID = reader.GetOrdinal("HandlerID");
			int eventInstanceID = reader.GetOrdinal("EventInstanceID");
			int actionInstanceID = reader.GetOrdinal("ActionInstanceID");
			int isEnabled = reader.GetOrdinal("IsEnabled");
			int isReference = reader.GetOrdinal("IsReference");
			int isInherited = reader.GetOrdinal("IsInherited");
			int predGuid = reader.GetOrdinal("PredecessorID");
			int order = reader.GetOrdinal("Order");
			int type = reader.GetOrdinal("TypeID");
			int properties = reader.GetOrdinal("Properties");
			int funcs = reader.GetOrdinal("Functions");

			HandlerCollection items = new HandlerCollection();
			Event currentEvent = null;
			while (reader.Read())
			{
				if (!reader.IsDBNull(eventInstanceID))
				{
					Guid eventGuid = reader.GetGuid(eventInstanceID);
					if (currentEvent == null || currentEvent.Guid != eventGuid)
					{
						// A handler whose event is missing from parents, or whose EventInstanceID
						// is null, gets no parent event and is only added to the returned
						// collection.
						if (parents.Contains(eventGuid))
							currentEvent = parents[eventGuid];
						else
							currentEvent = null;
					}
				}
				else
					currentEvent = null;

				Handler item = new Handler(currentEvent);
				if (!reader.IsDBNull(guid))
					item.Guid = reader.GetGuid(guid);
				if (!reader.IsDBNull(definitionID))
					item.DefinitionGuid = reader.GetGuid(definitionID);
				// A null IsEnabled column reads as false, not the constructor default of true.
				if (!reader.IsDBNull(isEnabled))
					item.IsEnabled = reader.GetBoolean(isEnabled);
				else
					item.IsEnabled = false;
				if (!reader.IsDBNull(isReference))
					item.IsReference = reader.GetBoolean(isReference);
				else
					item.IsReference = false;
				if (!reader.IsDBNull(isInherited))
					item.IsInherited = reader.GetBoolean(isInherited);
				else
					item.IsInherited = false;
				if (!reader.IsDBNull(predGuid))
					item.PredecessorGuid = reader.GetGuid(predGuid);
				if (!reader.IsDBNull(order))
					item.Order = reader.GetInt32(order);
				if (!reader.IsDBNull(type))
					item.HandlerType = (HandlerType)reader.GetInt32(type);
				if (!reader.IsDBNull(properties))
					item._properties = PropertyCollection.FromXml(reader.GetString(properties));
				if (!reader.IsDBNull(funcs))
					item.Function = HandlerFunction.FromXml(reader.GetString(funcs));

				// Only the action instance GUID is kept; the Action parent is not set here.
				if (!reader.IsDBNull(actionInstanceID))
					item.ActionGuid = reader.GetGuid(actionInstanceID);

				if (currentEvent != null)
					currentEvent.Handlers.Add(item);
				items.Add(item);
			}

			return items;
		}

		/// <summary>
		/// Creates the Handler DataTable schema object.
		/// </summary>
		/// <returns></returns>
		internal static DataTable CreateTable()
		{
			return new DataTable
			{
				Columns =
				{
					{ "ID", typeof(Guid) },
					{ "ContextID", typeof(Guid) }, //Effectively a "Rule" guid.
					{ "StateID", typeof(Guid) },
					{ "EventInstanceID", typeof(Guid) },
					{ "ActionInstanceID", typeof(Guid) },
					{ "HandlerID", typeof(Guid) },
					{ "Type", typeof(String) },
					{ "IsEnabled", typeof(Boolean) },
					{ "IsReference", typeof(Boolean) },
					{ "IsInherited", typeof(Boolean) },
					{ "PredecessorID", typeof(Guid) },
					{ "Order", typeof(Int32) },
					{ "Properties", typeof(String) },
					{ "Functions", typeof(String) }
				}
			};
		}

		/// <summary>
		/// Writes this handler to a DataTable based on the schema of <see cref="CreateTable"/>.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="contextGuid"></param>
		/// <param name="stateGuid"></param>
		/// <param name="order"></param>
		/// <param name="table">Optional table to add it to, if not provided, one will be created.</param>
		/// <returns></returns>
		internal static DataTable AsTable(Handler item, Guid contextGuid, Guid stateGuid, Int32 order, DataTable table = null)
		{
			DataTable t = (table ?? CreateTable());

			String props;
			// Reference and inherited handlers store no properties; functions are stored in any
			// case.
			if (!item.IsReference && !item.IsInherited)
				props = (item.Properties.Count > 0 ? item.Properties.ToXml(false) : null);
			else
				props = null;

			String funcs;
			if (item.Function != null)
				funcs = item.Function.ToXml();
			else
				funcs = null;

			Guid eventGuid = (item.Event == null ? Guid.Empty : item.Event.Guid);
			Guid actionGuid = (item.Action == null ? Guid.Empty : item.Action.Guid);
			// With no predecessor set, the DefinitionGuid is written as the PredecessorID, so the
			// column is only null when both are empty.
			Guid pred = (item.PredecessorGuid == Guid.Empty ? item.DefinitionGuid : item.PredecessorGuid);

			t.Rows.Add(item.Guid,
				contextGuid,
				stateGuid,
				(eventGuid == Guid.Empty ? null : (Guid?)eventGuid),
				(actionGuid == Guid.Empty ? null : (Guid?)actionGuid),
				item.DefinitionGuid,
				item.HandlerType.ToString(),
				item.IsEnabled,
				item.IsReference,
				item.IsInherited,
				(pred == Guid.Empty ? null : (Guid?)pred),
				order,
				props,
				funcs
			);

			return t;
		}

		/// <summary>
		/// Creates a reference of this handler using the specified Instance GUIDs.
		/// </summary>
		/// <param name="viewInstanceGuid"></param>
		/// <param name="subFormGuid"></param>
		/// <returns></returns>
		public Handler AsReference(Guid viewInstanceGuid, Guid subFormGuid)
		{
			Handler item;
			// An event handler refers back to its event, otherwise to its parent action; with both
			// null, the action overload is called with null.
			if (Event != null)
				item = Helper.CreateHandlerReference(Event, this, viewInstanceGuid, subFormGuid);
			else
				item = Helper.CreateHandlerReference(Action, this, viewInstanceGuid, subFormGuid);
			return item;
		}

		/// <summary>
		/// Updates this handler using the given reference handler.  Ignores view guids.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="viewInstanceGuid"></param>
		/// <param name="subFormGuid"></param>
		/// <returns></returns>
		public Handler MergeReference(Handler source, Guid viewInstanceGuid, Guid subFormGuid)
		{
			Helper.MergeHandler(source, this, viewInstanceGuid, subFormGuid);
			return this;
		}

		#endregion

		#endregion

		#endregion
	}
}
