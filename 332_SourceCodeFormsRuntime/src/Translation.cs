/*
 * Holds one translation entry (a key, its text, a direction and optional template text and
 * description) and moves it in and out of two forms. One is a positional binary buffer through
 * Load and Save. The other is an XML element whose attributes carry the named fields and whose
 * text content carries Value. TranslationCollection drives both paths for a list of entries and
 * opens and closes each Translation element around the calls here.
 */
using System;
using System.Text;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	/// <summary>
	/// Object representing a translation for all our late binding and static values.
	/// </summary>
	internal sealed class Translation
	{
		public string Key { get; internal set; }

		public string Value { get; internal set; }

		public string Direction { get; internal set; }

		/// <summary>
		/// The template text and description of a template translation, as the designer writes
		/// them; empty for a plain text translation.
		/// </summary>
		public string TemplateValue { get; internal set; }

		public string TemplateDescription { get; internal set; }

		#region Internal Methods

		/// <summary>
		/// Loads the <see cref="Translation"/> from the specified <paramref name="ax"/> buffer
		/// </summary>
		/// <param name="ax">The buffer to read from</param>
		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull(nameof(ax), ax);

			// Load must read the three strings in exactly the order Save writes them, because the
			// buffer holds no field names; the template fields are not part of this form.
			Key = ax.GetString();
			Value = ax.GetString();
			Direction = ax.GetString();
		}

		/// <summary>
		/// Saves the <see cref="Translation"/> to the buffer
		/// </summary>
		/// <param name="ax">The buffer to save to</param>
		internal void Save(ArchiveX ax)
		{
			if (ax is null)
				throw new ArgumentNullException(nameof(ax));

			ax.AddString(Key);
			ax.AddString(Value);
			ax.AddString(Direction);
		}

		/// <summary>
		/// Reads the Translation from the specified <paramref name="reader"/>
		/// </summary>
		/// <param name="reader">The <see cref="XmlReader"/> to read the Translation from</param>
		internal void ReadXml(XmlReader reader)
		{
			if (reader is null)
				throw new ArgumentNullException(nameof(reader));

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					// Read and set attribute values
					switch (reader.Name)
					{
						case "Key":
							Key = reader.Value;
							break;
						case "Direction":
							Direction = reader.Value;
							break;
						case "TemplateValue":
							TemplateValue = reader.Value;
							break;
						case "TemplateDescription":
							TemplateDescription = reader.Value;
							break;
						default:
							break;
					}
				}
				while (reader.MoveToNextAttribute());
				// Moves back from the last attribute to the element itself, because IsEmptyElement
				// and ReadStartElement below need the reader on the element node.
				reader.MoveToElement();
			}

			// Taken before ReadStartElement moves the reader on. A self-closing element leaves
			// Value as it was, which is null on a fresh Translation.
			bool emptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();

			// Empty element (e.g. '<element/>')?
			if (emptyElement)
				return;

			// Reads the text up to the end tag. ReadEndElement then moves past this element, so
			// the collection loop sees the next sibling.
			Value = reader.ReadContentAsString();

			reader.ReadEndElement();
		}

		/// <summary>
		/// Gets the XML representation of the <see cref="Translation"/>
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/> to write the Translation to</param>
		internal void WriteXml(XmlWriter writer)
		{
			if (writer is null)
				throw new ArgumentNullException(nameof(writer));

			// The caller has already opened the element, and attributes must come before the text.
			// Empty fields are left out, so on reading back a missing attribute leaves its
			// property null rather than empty.
			if (!string.IsNullOrEmpty(Key))
				writer.WriteAttributeString("Key", Key);

			if (!string.IsNullOrEmpty(Direction))
				writer.WriteAttributeString("Direction", Direction);

			if (!string.IsNullOrEmpty(TemplateValue))
				writer.WriteAttributeString("TemplateValue", TemplateValue);

			if (!string.IsNullOrEmpty(TemplateDescription))
				writer.WriteAttributeString("TemplateDescription", TemplateDescription);

			if (!string.IsNullOrEmpty(Value))
				writer.WriteString(Value);
		}

		#endregion
	}
}
