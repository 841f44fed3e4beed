using System;
using System.Xml;
using SourceCode.Framework;

namespace SourceCode.Forms.Authoring
{
	/// <summary>
	/// Represents a collection of <see cref="Field"/>
	/// </summary>
	public sealed class FieldCollection
		: BaseCollection<Source, Field>
	{
		/// <summary>
		/// Construct a new instance of the <see cref="FieldCollection"/> class.
		/// </summary>
		/// <param name="parent">The <see cref="Source"/> that owns this collection.</param>
		internal FieldCollection(Source parent) : base(parent) { }

		/// <summary>
		/// Add a new <see cref="Field"/> to the collection and set the name to <paramref name="fieldName"/>.
		/// </summary>
		/// <param name="fieldType">The <see cref="FieldType"/> to set the field as.</param>
		/// <param name="fieldName">
		/// The datadescription field name to add the field as and to set the name of the field as.
		/// </param>
		/// <param name="dataType">The <see cref="DataType"/> of this field.</param>
		public Field Add(FieldType fieldType, string fieldName, DataType dataType)
		{
			// Constructor validation applies: a null or empty fieldName throws before anything is
			// added to the collection.
			Field field = new Field(fieldType, fieldName, dataType);
			this.Add(field);
			return field;
		}

		/// <summary>
		/// Add a new <see cref="Field"/> to the collection and set the name to <paramref name="fieldName"/>.
		/// </summary>
		/// <param name="fieldType">The <see cref="FieldType"/> to set the field as.</param>
		/// <param name="fieldName">
		/// The datadescription field name to add the field as and to set the name of the field as.
		/// </param>
		/// <param name="fieldDisplayName">The FieldDisplayName of the field.</param>
		/// <param name="dataType">The <see cref="DataType"/> of this field.</param>
		public Field Add(FieldType fieldType, string fieldName, string fieldDisplayName, DataType dataType)
		{
			Field field = new Field(fieldType, fieldName, fieldDisplayName, dataType);
			this.Add(field);
			return field;
		}

		/// <summary>
		/// Gets the item within the collection by datadescription fieldname
		/// </summary>
		public Field GetItemByFieldName(string fieldName)
		{
			// The first match wins, ignoring case, so if two fields differ only in case, only the
			// earlier one is found. A field whose FieldName is null makes this throw
			// NullReferenceException. Returns null when nothing matches.
			foreach (Field field in this)
			{
				if (field.FieldName.Equals(fieldName, StringComparison.OrdinalIgnoreCase))
					return field;
			}

			return null;
		}

		/// <summary>
		/// Reads the XML string back into the current field collection.
		/// </summary>
		/// <param name="reader">The <see cref="XmlReader"/> to read from.</param>
		/// <exception cref="ArgumentNullException">Occurs if <paramref name="reader"/> is null.</exception>
		internal void ReadXml(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader", SourceCode.Forms.Authoring.SR.GetString("ErrorArgumentNull", "reader"));

			//Clear the current field list
			Clear();

			//end of the parent node element
			bool isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();

			if (isEmptyElement)
				return;

			// Any end tag stops the loop. Each Field read and each skipped node must consume its
			// own end tag.
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				if (reader.Name.Equals("Field"))
				{
					Field field = new Field();
					field.ReadXml(reader);

					// The field is added only after it has been fully read, so a field that failed
					// to parse is never added.
					this.Add(field);
				}
				else
				{
					reader.Skip();
				}
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// Writes the current field list as an XML string.
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/> to write the XML to.</param>
		/// <exception cref="ArgumentNullException">Occurs if <paramref name="writer"/> is null.</exception>
		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer", SourceCode.Forms.Authoring.SR.GetString("ErrorArgumentNull", "writer"));

			foreach (Field field in this)
			{
				// This wrapping matches ReadXml, which expects a Field start tag that the field
				// itself then consumes.
				writer.WriteStartElement("Field");
				field.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		#region Overrides
		/// <summary>
		/// Returns the 0 based index of the field whose <see cref="Field.Name"/> property matches
		/// <paramref name="name"/>. Returns -1 if not found.
		/// </summary>
		protected override int GetItemIndexByName(string name)
		{
			for (int i = 0; i < this.Count; i++)
			{
				// Comparison ignores case and the first match wins. A field whose Name is null
				// makes this throw NullReferenceException.
				if (this[i].Name.Equals(name, StringComparison.OrdinalIgnoreCase))
					return i;
			}

			return -1;
		}
		#endregion Overrides
	}
}
