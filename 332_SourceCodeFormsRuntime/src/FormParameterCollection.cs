/*
 * Holds a form's parameters in order and serialises them as a count-prefixed ArchiveX list or as
 * Parameter XML elements. FromXml parses text stored per database row, and ReadXml reads a
 * Parameters element inside a form's XML; both hand each Parameter element to
 * FormParameter.ReadXml.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	internal sealed class FormParameterCollection : Collection<FormParameter>
	{
		internal void Save(ArchiveX ax)
		{
			// The count precedes the items so a reader knows how many parameters follow.
			ax.AddInt32(Count);

			foreach (var item in this)
			{
				item.Save(ax);
			}
		}

		public String ToXml(Boolean writeCollectionNode = true)
		{
			var sb = new StringBuilder();

			using (var writer = XmlHelper.CreateXmlWriter(sb))
			{
				// With false, only the bare Parameter elements are written; AsTable stores this
				// form, and FromXml reads it back.
				if (writeCollectionNode) writer.WriteStartElement(FormParameter.COLLECTION_NODE_NAME);
				WriteXml(writer);
				if (writeCollectionNode) writer.WriteEndElement();
			}

			return sb.ToString();
		}

		internal static FormParameterCollection FromXml(String definition, Form parent)
		{
			// Empty text gives null, not an empty collection, so Form.Read then leaves the form's
			// parameters to be created lazily.
			if (String.IsNullOrEmpty(definition))
			{
				return null;
			}

			var items = new FormParameterCollection();

			using (var sr = new StringReader(definition))
			using (var reader = XmlHelper.CreateXmlReader(sr))
			{
				// Jumping straight to the first Parameter element works whether or not a
				// Parameters wrapper is present.
				if (reader.ReadToFollowing(FormParameter.ITEM_NODE_NAME))
				{
					// The loop ends at an enclosing end tag or, for unwrapped text, at the end of
					// input, where NodeType becomes None.
					while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
					{
						if (reader.Name.Equals(FormParameter.ITEM_NODE_NAME))
						{
							var item = new FormParameter(parent);
							item.ReadXml(reader);
							items.Add(item);
						}
						else
						{
							reader.Skip();
						}
					}
				}
			}

			return items;
		}

		internal void ReadXml(XmlReader reader, Form parent)
		{
			if (reader == null) throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

			// Existing parameters are removed before reading, so the collection reflects only the
			// XML just read.
			Clear();
			var parentIsEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();

			if (parentIsEmpty)
			{
				return;
			}

			while (reader.NodeType != XmlNodeType.EndElement)
			{
				if (reader.Name.Equals(FormParameter.ITEM_NODE_NAME))
				{
					var parameter = new FormParameter(parent);
					parameter.ReadXml(reader);
					Add(parameter);
				}
				else
				{
					reader.Skip();
				}
			}

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null) throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

			foreach (var item in this)
			{
				writer.WriteStartElement(FormParameter.ITEM_NODE_NAME);
				item.WriteXml(writer);
				writer.WriteEndElement();
			}
		}
	}
}
