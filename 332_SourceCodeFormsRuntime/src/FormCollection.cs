/*
 * Keeps forms keyed by their Guid and moves the whole set through ArchiveX and XML. Saving writes
 * a count followed by each form. The XML methods wrap the forms in the SourceCode.Forms and Forms
 * elements, and each Form element is handed to Form.ReadXml or Form.WriteXml.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Forms.Runtime.Eventing;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	internal sealed class FormCollection : KeyedCollection<Guid, Form>, IStateContainerCollection, ISettingsContainerCollection
	{
		/// <summary>
		/// With a threshold of 7, lookups scan the list until an eighth form is added, after which
		/// an internal dictionary is built. Adding a second form with the same Guid throws.
		/// </summary>
		internal FormCollection()
			: base(EqualityComparer<Guid>.Default, 7)
		{

		}

		protected override Guid GetKeyForItem(Form item)
		{
			return item.Guid;
		}

		internal void Save(ArchiveX ax)
		{
			if (ax == null) throw new ArgumentNullException("ax");

			// The count comes first so a reader knows how many forms follow.
			ax.AddInt32(Count);

			foreach (var item in Items)
			{
				// Each form is saved with a null state name, so its default or base state's events
				// are the ones archived.
				item.Save(ax);
			}
		}

		public void FromXml(String xml)
		{
			using (var sr = new StringReader(xml))
			using (var reader = XmlHelper.CreateXmlReader(sr))
			{
				// If the text has no Forms element, ReadXml is not called and the current items
				// stay untouched.
				if (reader.ReadToFollowing(Form.COLLECTION_NODE_NAME))
				{
					ReadXml(reader);
				}
			}
		}

		public String ToXml()
		{
			var sb = new StringBuilder();

			using (var writer = XmlHelper.CreateXmlWriter(sb))
			{
				writer.WriteStartElement("SourceCode.Forms");
				writer.WriteAttributeString("Version", Global.VERSION.ToString("0.#"));
				writer.WriteStartElement(Form.COLLECTION_NODE_NAME);
				WriteXml(writer);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}

			return sb.ToString();
		}

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null) throw new ArgumentNullException("reader");

			// Existing items are dropped before reading, so the result mirrors the XML alone.
			Clear();
			var parentIsEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();

			if (parentIsEmpty)
			{
				return;
			}

			// Form.ReadXml consumes a whole Form element, and Skip consumes anything else, so each
			// pass advances the reader.
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				if (reader.Name.Equals(Form.ITEM_NODE_NAME))
				{
					var view = new Form();
					view.ReadXml(reader);
					Add(view);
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
			if (writer == null) throw new ArgumentNullException("writer");

			foreach (var item in this)
			{
				writer.WriteStartElement(Form.ITEM_NODE_NAME);
				item.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		#region IStateContainerCollection Members

		IStateContainer IStateContainerCollection.this[Guid guid]
		{
			get { return this[guid]; }
		}

		#endregion IStateContainerCollection Members

		#region ISettingsContainerCollection Members

		int ISettingsContainerCollection.Count { get { return this.Count; } }

		ISettingsContainer ISettingsContainerCollection.this[int index] { get { return this[index]; } }

		ISettingsContainer ISettingsContainerCollection.this[Guid guid] { get { return this[guid]; } }

		#endregion
	}
}
