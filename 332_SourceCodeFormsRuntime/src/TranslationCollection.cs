/*
 * Keeps an ordered list of Translation entries and serializes it three ways. Save writes a
 * count-prefixed binary run, and WriteXml writes XML element by element, with ToXml adding an
 * optional Translations wrapper. ReadXml or the static FromXml read that XML back. Each item's
 * content is written and parsed by Translation itself; this class only opens and closes the
 * Translation elements and steps between them.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	/// <summary>
	/// Represents a collection of <see cref="Translation"/> objects
	/// </summary>
	internal sealed class TranslationCollection : Collection<Translation>
	{
		/// <summary>
		/// Identifies the name of the collection XML node
		/// </summary>
		internal const string COLLECTION_NODE_NAME = "Translations";

		/// <summary>
		/// Identifies the name of the item XML nodes
		/// </summary>
		internal const string ITEM_NODE_NAME = "Translation";

		#region Internal Methods

		/// <summary>
		/// Saves the <see cref="TranslationCollection"/> to the buffer
		/// </summary>
		/// <param name="ax">The buffer to save to</param>
		internal void Save(ArchiveX ax)
		{
			// The count comes first so a reader knows how many records follow; each record is the
			// three strings Translation.Save writes.
			ax.AddInt32(Count);

			foreach (Translation item in this)
				item.Save(ax);
		}

		/// <summary>
		/// Gets the <see cref="TranslationCollection"/> definition in XML format
		/// </summary>
		/// <param name="writeCollectionNode">>A value determining whether to write top-level collection node</param>
		/// <returns>An XML representation of the <see cref="TranslationCollection"/></returns>
		public string ToXml(bool writeCollectionNode = true)
		{
			StringBuilder sb = new StringBuilder();
			using XmlWriter xw = XmlHelper.CreateXmlWriter(sb);
			// With writeCollectionNode false the output is a bare run of Translation elements,
			// which is how View.AsTable stores it.
			if (writeCollectionNode)
				xw.WriteStartElement(COLLECTION_NODE_NAME);

			WriteXml(xw);

			if (writeCollectionNode)
				xw.WriteEndElement();

			xw.Flush();
			return sb.ToString();
		}

		/// <summary>
		/// Loads the <see cref="TranslationCollection"/> from the specified <paramref name="definition"/> string
		/// </summary>
		/// <param name="definition">The <see cref="TranslationCollection"/> definition in XML format to load</param>
		internal static TranslationCollection FromXml(string definition)
		{
			// Null or empty?
			if (string.IsNullOrEmpty(definition))
				return null;

			TranslationCollection collection = new TranslationCollection();

			using StringReader sr = new StringReader(definition);
			using XmlReader xr = XmlHelper.CreateXmlReader(sr);

			// Starts at the first Translation element wherever it sits, so no wrapper is required.
			// When none is found the result is an empty collection, while null or empty input
			// returns null.
			if (xr.ReadToFollowing(ITEM_NODE_NAME))
			{
				// Stops on the end tag of the enclosing element or when the input runs out
				// (NodeType None). Each Translation.ReadXml consumes its whole element and Skip
				// moves past anything else, so every pass advances.
				while (xr.NodeType != XmlNodeType.EndElement && xr.NodeType != XmlNodeType.None)
				{
					if (xr.Name.Equals(ITEM_NODE_NAME))
					{
						Translation item = new Translation();
						item.ReadXml(xr);
						collection.Add(item);
					}
					else
					{
						xr.Skip();
					}
				}
			}

			return collection;
		}

		/// <summary>
		/// Reads the <see cref="TranslationCollection"/> from the specified <paramref name="reader"/>
		/// </summary>
		/// <param name="reader">The <see cref="XmlReader"/> to read the <see cref="TranslationCollection"/> from</param>
		internal void ReadXml(XmlReader reader)
		{
			if (reader is null)
				throw new ArgumentNullException(nameof(reader), SR.GetString("ErrorArgumentNull", nameof(reader)));

			// Clearing first makes a repeated read replace the entries instead of appending to
			// them. The reader must be positioned on the Translations element.
			Clear();

			bool emptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();

			// Empty element (e.g. '<element/>')?
			if (emptyElement)
				return;

			while (reader.NodeType != XmlNodeType.EndElement)
			{
				if (reader.Name.Equals(ITEM_NODE_NAME))
				{
					Translation translation = new Translation();
					translation.ReadXml(reader);
					Add(translation);
				}
				else
				{
					reader.Skip();
				}
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// Gets the XML representation of the <see cref="TranslationCollection"/>
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/> to write the <see cref="TranslationCollection"/> to</param>
		internal void WriteXml(XmlWriter writer)
		{
			if (writer is null)
				throw new ArgumentNullException(nameof(writer), SR.GetString("ErrorArgumentNull", nameof(writer)));

			foreach (Translation translation in this)
			{
				// Each item needs its element opened here because Translation.WriteXml writes only
				// attributes and text into an element that is already open.
				writer.WriteStartElement(ITEM_NODE_NAME);
				translation.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		#endregion
	}
}
