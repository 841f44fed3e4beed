/*
 * Describes one form parameter, with an ID, data type, names and default value, and converts it to
 * ArchiveX fields and to a Parameter XML element. FormParameterCollection creates each instance
 * and drives its reading and writing.
 */
using System;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	internal sealed class FormParameter
	{
		#region Constants

		internal const String COLLECTION_NODE_NAME = "Parameters";
		internal const String ITEM_NODE_NAME = "Parameter";

		#endregion Constants

		#region Members

		private Guid _guid;
		private String _name;
		private String _displayName;
		private ParameterDataType _dataType;
		private String _defaultValue;

		#endregion Members

		#region Constructors

		internal FormParameter(Form form)
		{
		}

		#endregion Constructors

		#region Properties

		internal Guid Guid { get { return _guid; } }

		internal String Name { get { return _name; } }

		internal String DisplayName { get { return _displayName; } }

		internal ParameterDataType DataType { get { return _dataType; } }

		internal String DefaultValue
		{
			get { return _defaultValue; }
			set { _defaultValue = value; }
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Fields go out in a fixed order with no names, so a reader must read them back in the
		/// same sequence.
		/// </summary>
		internal void Save(ArchiveX ax)
		{
			if (ax == null) throw new ArgumentNullException("ax");

			ax.AddGuid(_guid);
			ax.AddString(_name);
			ax.AddString(_displayName);
			ax.AddInt32((Int32)_dataType);
			ax.AddString(_defaultValue);
		}

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null) throw new ArgumentNullException("reader");

			// ID and DataType come from attributes. A missing ID leaves Guid.Empty, and a
			// malformed one makes the Guid constructor throw.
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

						case "DataType":
							// Matching ignores case, so "string" and "String" give the same
							// member. An unknown name throws an ArgumentException.
							_dataType = (ParameterDataType)Enum.Parse(typeof(ParameterDataType), reader.Value, true);
							break;
					}
				}
				while (reader.MoveToNextAttribute());

				reader.MoveToElement();
			}

			var parentNodeName = reader.Name;
			var parentIsEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();

			if (parentIsEmpty)
			{
				return;
			}

			// Child elements are read until the end tag named on entry. Unknown elements are
			// skipped, so every branch moves the reader forward.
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

					case "DefaultValue":
						_defaultValue = reader.ReadElementString();
						break;

					default:
						reader.Skip();
						break;

				}
			}

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null) throw new ArgumentNullException("writer");

			// ID and DataType are always written. The three text elements are skipped when empty,
			// so an empty default value reads back as null.
			writer.WriteAttributeString("ID", _guid.ToString());
			writer.WriteAttributeString("DataType", _dataType.ToString());

			if (!String.IsNullOrEmpty(Name)) writer.WriteElementString("Name", Name);
			if (!String.IsNullOrEmpty(DisplayName)) writer.WriteElementString("DisplayName", DisplayName);
			if (!String.IsNullOrEmpty(DefaultValue)) writer.WriteElementString("DefaultValue", DefaultValue);
		}

		#endregion Methods
	}
}
