/*
 * Represents one field of a source: its id, field type, data type, the view and source it belongs
 * to, three names and an optional property collection. The same state moves through four channels.
 * Save writes it to a binary archive, and ReadXml and WriteXml map it to a Field element. The two
 * static Read methods build fields from database rows and attach them to their sources, and
 * CreateTable plus AsTable flatten fields into DataTable rows. Type and data type travel as
 * integers in the archive and database, but as enum names in XML and in tables.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.SqlTypes;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	internal sealed class Field
	{
		/// <summary>
		/// Element names for the list wrapper and for each entry; FieldCollection uses
		/// ITEM_NODE_NAME to pick out entries.
		/// </summary>
		internal const string COLLECTION_NODE_NAME = "Fields";
		internal const string ITEM_NODE_NAME = "Field";

		private Guid _guid;
		private FieldType _type;
		private DataType _dataType;
		private Guid _viewGuid;
		private Guid _sourceGuid;
		private string _name;
		private string _fieldName;
		private string _fieldDisplayName;
		/// <summary>
		/// Created on first use by Properties; Save and WriteXml treat null the same as an empty
		/// collection and write nothing for it.
		/// </summary>
		private PropertyCollection _properties;

		private Source _source;

		/// <summary>
		/// With a null parent the view and source ids stay Guid.Empty and _source stays null;
		/// otherwise both ids are copied from the parent so the field starts out consistent with
		/// it.
		/// </summary>
		internal Field(Source parent)
		{
			if (parent != null)
			{
				_source = parent;
				_sourceGuid = parent.Guid;
				_viewGuid = parent.View.Guid;
			}
		}

		internal Guid Guid
		{
			get
			{
				return _guid;
			}
		}

		internal PropertyCollection Properties
		{
			get
			{
				if (_properties == null)
					_properties = new PropertyCollection();
				return _properties;
			}
		}

		#region Serialization

		/// <summary>
		/// Writes in a fixed order: id, type and data type as Int32, the three names, then a bool
		/// flag followed by the properties only when there is at least one. The view and source ids
		/// are not written. Any reader of this archive must consume the values in exactly this
		/// order.
		/// </summary>
		internal void Save(ArchiveX ax)
		{
			ax.AddGuid(_guid);
			ax.AddInt32((int)_type);
			ax.AddInt32((int)_dataType);
			ax.AddString(_name);
			ax.AddString(_fieldName);
			ax.AddString(_fieldDisplayName);
			if (_properties != null && (_properties.Count > 0))
			{
				ax.AddBool(true);
				_properties.Save(ax);
			}
			else
			{
				ax.AddBool(false);
			}
		}

		/// <summary>
		/// Expects the reader on the Field start element. Attributes are read first and the reader
		/// is moved back to the element, so the name captured next is the one whose end tag stops
		/// the loop. Type and DataType are parsed by enum name, ignoring case; a name that is not a
		/// member makes Enum.Parse throw.
		/// </summary>
		internal void ReadXml(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

			#region Attributes

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					switch (reader.Name)
					{
						case "ID":
							_guid = new Guid(reader.Value);
							break;
						case "Type":
							_type = (FieldType)Enum.Parse(typeof(FieldType), reader.Value, true);
							break;
						case "DataType":
							_dataType = (DataType)Enum.Parse(typeof(DataType), reader.Value, true);
							break;
					}

				} while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}

			#endregion

			string nodeName = reader.Name;

			// A self-closing element has no end tag, so after ReadStartElement the method must
			// return before the loop and before ReadEndElement.
			bool isEmpty = reader.IsEmptyElement;

			reader.ReadStartElement();

			if (isEmpty)
				return;

			#region Elements

			while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == nodeName))
			{
				switch (reader.Name)
				{
					case "Name":
						_name = reader.ReadElementString();
						break;
					case "FieldName":
						_fieldName = reader.ReadElementString();
						break;
					case "FieldDisplayName":
						_fieldDisplayName = reader.ReadElementString();
						break;
					// A Properties element replaces any earlier collection rather than merging
					// into it.
					case "Properties":
						_properties = (new PropertyCollection());
						_properties.ReadXml(reader);
						break;
					// Unknown child elements are skipped whole, so the loop always advances.
					default:
						reader.Skip();
						break;
				}
			}

			#endregion

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

			// The caller opens and closes the Field element; attributes come first because an
			// XmlWriter cannot add them after child content.
			writer.WriteAttributeString("ID", _guid.ToString());
			writer.WriteAttributeString("Type", _type.ToString());
			writer.WriteAttributeString("DataType", _dataType.ToString());

			// A null name produces no element, and ReadXml then leaves the field null, so null
			// survives a round trip; an empty string is written as an empty element and read back
			// as an empty string.
			if (_name != null)
				writer.WriteElementString("Name", _name);

			if (_fieldName != null)
				writer.WriteElementString("FieldName", _fieldName);

			if (_fieldDisplayName != null)
				writer.WriteElementString("FieldDisplayName", _fieldDisplayName);

			// Properties
			if (_properties != null &&
				_properties.Count > 0)
			{
				writer.WriteStartElement("Properties");
				_properties.WriteXml(writer);
				writer.WriteEndElement();	// Properties
			}
		}

		/// <summary>
		/// Reads every remaining row and adds each one as a field of parent. Column ordinals are
		/// looked up once by name, so a missing column fails before any row is read. A DBNull
		/// column leaves the field's default, except Properties, which becomes null. The TypeID and
		/// DataTypeID columns hold integers that are cast straight to the enums.
		/// </summary>
		internal static void Read(Source parent, IDataReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			int guidOrdinal = reader.GetOrdinal("ID");
			int typeOrdinal = reader.GetOrdinal("TypeID");
			int dataTypeOrdinal = reader.GetOrdinal("DataTypeID");
			int viewGuidOrdinal = reader.GetOrdinal("ViewID");
			int sourceGuidOrdinal = reader.GetOrdinal("SourceID");
			int nameOrdinal = reader.GetOrdinal("Name");
			int fieldNameOrdinal = reader.GetOrdinal("FieldName");
			int fieldDisplayNameOrdinal = reader.GetOrdinal("FieldDisplayName");
			int propertiesOrdinal = reader.GetOrdinal("Properties");

			while (reader.Read())
			{
				Field item = new Field(parent);

				if (!reader.IsDBNull(guidOrdinal))
					item._guid = reader.GetGuid(guidOrdinal);

				if (!reader.IsDBNull(typeOrdinal))
					item._type = (FieldType)reader.GetInt32(typeOrdinal);

				if (!reader.IsDBNull(dataTypeOrdinal))
					item._dataType = (DataType)reader.GetInt32(dataTypeOrdinal);

				if (!reader.IsDBNull(viewGuidOrdinal))
					item._viewGuid = reader.GetGuid(viewGuidOrdinal);

				if (!reader.IsDBNull(sourceGuidOrdinal))
					item._sourceGuid = reader.GetGuid(sourceGuidOrdinal);

				if (!reader.IsDBNull(nameOrdinal))
					item._name = reader.GetString(nameOrdinal);

				if (!reader.IsDBNull(fieldNameOrdinal))
					item._fieldName = reader.GetString(fieldNameOrdinal);

				if (!reader.IsDBNull(fieldDisplayNameOrdinal))
					item._fieldDisplayName = reader.GetString(fieldDisplayNameOrdinal);

				if (!reader.IsDBNull(propertiesOrdinal))
					item._properties = PropertyCollection.FromXml(reader.GetString(propertiesOrdinal));
				else
					item._properties = null;

				// Every row must carry the SourceID of parent. A row for another source throws
				// ArgumentException after its values are read, and the rows before it stay added.
				if (item._sourceGuid != item._source.Guid)
					throw new ArgumentException();

				parent.Fields.Add(item);
			}
		}

		/// <summary>
		/// Reads rows for many sources at once and returns all fields in row order, each one also
		/// added to its own source. SourceID is read without a DBNull check, and the source is
		/// found through parents by that id.
		/// </summary>
		internal static FieldCollection Read(SourceCollection parents, IDataReader reader)
		{
			if (parents == null)
				throw new ArgumentNullException("parents");

			if (reader == null)
				throw new ArgumentNullException("reader");

			FieldCollection items = new FieldCollection();

			int guidOrdinal = reader.GetOrdinal("ID");
			int typeOrdinal = reader.GetOrdinal("TypeID");
			int dataTypeOrdinal = reader.GetOrdinal("DataTypeID");
			int viewGuidOrdinal = reader.GetOrdinal("ViewID");
			int sourceGuidOrdinal = reader.GetOrdinal("SourceID");
			int nameOrdinal = reader.GetOrdinal("Name");
			int fieldNameOrdinal = reader.GetOrdinal("FieldName");
			int fieldDisplayNameOrdinal = reader.GetOrdinal("FieldDisplayName");
			int propertiesOrdinal = reader.GetOrdinal("Properties");

			Source parent = null;
			while (reader.Read())
			{
				Guid sourceGuid = reader.GetGuid(sourceGuidOrdinal);
				// The last source found is reused, so rows sorted by SourceID need only one lookup
				// per source; for example, rows for sources A, A, B look up A once and B once.
				if (parent == null || parent.Guid != sourceGuid)
					parent = parents[sourceGuid];

				Field item = new Field(parent);

				if (!reader.IsDBNull(guidOrdinal))
					item._guid = reader.GetGuid(guidOrdinal);

				if (!reader.IsDBNull(typeOrdinal))
					item._type = (FieldType)reader.GetInt32(typeOrdinal);

				if (!reader.IsDBNull(dataTypeOrdinal))
					item._dataType = (DataType)reader.GetInt32(dataTypeOrdinal);

				if (!reader.IsDBNull(viewGuidOrdinal))
					item._viewGuid = reader.GetGuid(viewGuidOrdinal);

				if (!reader.IsDBNull(sourceGuidOrdinal))
					item._sourceGuid = reader.GetGuid(sourceGuidOrdinal);

				if (!reader.IsDBNull(nameOrdinal))
					item._name = reader.GetString(nameOrdinal);

				if (!reader.IsDBNull(fieldNameOrdinal))
					item._fieldName = reader.GetString(fieldNameOrdinal);

				if (!reader.IsDBNull(fieldDisplayNameOrdinal))
					item._fieldDisplayName = reader.GetString(fieldDisplayNameOrdinal);

				if (!reader.IsDBNull(propertiesOrdinal))
					item._properties = PropertyCollection.FromXml(reader.GetString(propertiesOrdinal));
				else
					item._properties = null;

				parent.Fields.Add(item);
				items.Add(item);
			}

			return items;
		}

		#endregion

		#region Table conversion

		/// <summary>
		/// Defines the column order that AsTable fills by position, so adding or moving a column
		/// here needs the same change in the Rows.Add call.
		/// </summary>
		internal static DataTable CreateTable()
		{
			DataTable dataTable = new DataTable() { Columns = { { "ID", typeof(Guid) },
															   { "Type", typeof(string) },
															   { "DataType", typeof(string) },
															   { "ViewID", typeof(Guid) },
															   { "SourceID", typeof(Guid) },
															   { "Order", typeof(int) },
															   { "FieldName", typeof(string) },
															   { "FieldDisplayName", typeof(string) },
															   { "Name", typeof(string) },
															   { "Properties", typeof(string) }
															 }
			};

			return dataTable;
		}

		internal const string DATA_TABLE_TYPE_NAME = "Form.FieldTableType";

		/// <summary>
		/// Appends one row for item to table, or to a new table from CreateTable when table is
		/// null, and returns that table so calls can be chained over many fields. Reading
		/// Properties creates an empty collection on the item if it had none. With no properties,
		/// the Properties column gets null instead of XML.
		/// </summary>
		internal static DataTable AsTable(Field item, int order, DataTable table = null)
		{
			DataTable dataTable = table == null ? CreateTable() : table;

			string properties = item.Properties.Count > 0 ? item.Properties.ToXml(false) : null;

			// Values follow CreateTable's column order, so Name comes after FieldDisplayName here.
			// Type and DataType are stored as enum names, not as the integers the Read methods
			// expect.
			dataTable.Rows.Add(item.Guid, item._type.ToString(), item._dataType.ToString(), item._viewGuid, item._sourceGuid, order, item._fieldName, item._fieldDisplayName, item._name, properties);

			return dataTable;
		}

		#endregion
	}
}
