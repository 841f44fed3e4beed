using System;
using System.IO;
using System.Text;
using System.Xml;

using SourceCode.Framework;

namespace SourceCode.Forms.Authoring.Eventing
{
	public class SourceMappingCollection : BaseCollection<Mapping, SourceMapping>
	{
		internal SourceMappingCollection()
			: this(new Mapping())
		{ }

		/// <summary>
		/// Constructor for internal use only.
		/// </summary>
		public SourceMappingCollection(Mapping parent)
			: base(parent)
		{ }

		public void FromXml(string xml)
		{
			// The wrapper lets a fragment of several sibling Source elements, or an empty string,
			// be parsed as one document. An empty string gives an empty wrapper and so an empty
			// collection.
			using (var stringReader = new StringReader(string.Format("<Wrapper>{0}</Wrapper>", xml)))
			using (var xmlReader = XmlHelper.CreateXmlReader(stringReader))
			{
				// Read moves onto the wrapper element, which ReadXml expects as the current node.
				if (xmlReader.Read())
					ReadXml(xmlReader);
			}
		}

		/// <summary>
		/// Converts the <see cref="SourceMappingCollection"/> to an XML stream.
		/// </summary>
		/// <returns><see cref="String"/> XML representation of the <see cref="SourceMappingCollection"/>.</returns>
		internal string ToXml()
		{
			return ToXml("Source");
		}

		/// <summary>
		/// Converts the <see cref="SourceMappingCollection"/> to an XML stream.
		/// </summary>
		/// <param name="itemName">Name of the XML item.</param>
		/// <returns><see cref="String"/> XML representation of the <see cref="SourceMappingCollection"/>.</returns>
		internal string ToXml(string itemName)
		{
			var stringBuilder = new StringBuilder();
			using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(stringBuilder))
			{
				WriteXml(xmlWriter, itemName);
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Converts an XML stream into a <see cref="SourceMappingCollection"/> instance.
		/// </summary>
		/// <param name="reader">XML reader.</param>
		/// <exception cref="T:System.ArgumentNullException">Thrown if the <paramref name="reader"/> parameter content is null.</exception>
		internal void ReadXml(XmlReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));
			}

			// The collection is cleared before any reading, so a failed read leaves it empty
			// rather than holding the old items.
			Clear();
			var isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmpty)
			{
				return;
			}

			while (reader.NodeType != XmlNodeType.EndElement)
			{
				// Only elements named exactly "Source" are loaded, even though ToXml can write
				// other item names. Anything else, including whitespace and text nodes, is
				// skipped, which also keeps the loop moving forward.
				if (reader.Name.Equals("Source"))
				{
					var mappingSource = new SourceMapping();
					mappingSource.ReadXml(reader);
					Add(mappingSource);
				}
				else
				{
					reader.Skip();
				}
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// Serializes all <see cref="SourceMapping"/> objects contained in this <see cref="SourceMappingCollection"/> to XML.
		/// </summary>
		/// <param name="writer">XML stream.</param>
		/// <exception cref="T:System.ArgumentNullException">Thrown if the <paramref name="writer"/> parameter content is null.</exception>
		internal void WriteXml(XmlWriter writer, string itemName)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));
			}

			foreach (SourceMapping mappingSource in this)
			{
				writer.WriteStartElement(itemName);
				mappingSource.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		protected override int GetItemIndexByName(string name)
		{
			for (var i = 0; i < Count; i++)
			{
				// Items are looked up by their Guid text, compared without regard to case, and -1
				// means no match.
				if (this[i].Guid.ToString().Equals(name, StringComparison.OrdinalIgnoreCase))
				{
					return i;
				}
			}
			return -1;
		}
	}
}
