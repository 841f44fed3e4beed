/*
 * Holds a form's parameters. New parameters are built through constructor overloads, and the list
 * is read or written as a sequence of Parameter elements, with each element handled by the
 * parameter itself.
 */
using System;
using System.Xml;

using SourceCode.Framework;
using SourceCode.Forms.Authoring.Properties;

namespace SourceCode.Forms.Authoring
{
	public sealed class FormParameterCollection : BaseCollection<Form, FormParameter>
	{
		internal FormParameterCollection(Form parent)
			: base(parent)
		{ }

		/// <summary>
		/// The constructor checks the name, so an invalid name throws before anything is added.
		/// </summary>
		public FormParameter Add(string name, ParameterDataType dataType, string defaultValue)
		{
			FormParameter newItem = new FormParameter(name, dataType, defaultValue);
			Add(newItem);
			return newItem;
		}

		public FormParameter Add(string name, string displayName, ParameterDataType dataType, string defaultValue)
		{
			FormParameter newItem = new FormParameter(name, displayName, dataType, defaultValue);
			Add(newItem);
			return newItem;
		}

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			// Existing items are removed first, so reading replaces the list rather than merging
			// into it.
			this.Clear();

			#region Skip Element

			bool isEmptyElement = reader.IsEmptyElement;

			reader.ReadStartElement();

			if (isEmptyElement) return;

			// Any end element stops the loop. Each parameter consumes its own end tag, so the
			// first end tag met here belongs to the collection element.
			while (!(reader.NodeType == XmlNodeType.EndElement))
			{
				if (reader.Name.Equals(FormParameter.ITEM_NODE_NAME))
				{
					FormParameter item = new FormParameter();
					item.ReadXml(reader);
					Add(item);
				}
				else
					reader.Skip();
			}

			#endregion // Skip Element

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			// Writes only the items; the caller writes the enclosing collection element.
			foreach (FormParameter parameter in this)
			{
				writer.WriteStartElement(FormParameter.ITEM_NODE_NAME);
				parameter.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		protected override int GetItemIndexByName(string name)
		{
			// A case-insensitive linear search that returns the first match, so Amount and AMOUNT
			// give the same index; returns -1 when nothing matches.
			for (int i = 0; i < Count; i++)
				if (this[i].Name.Equals(name, StringComparison.OrdinalIgnoreCase))
					return i;

			return -1;
		}
	}
}
