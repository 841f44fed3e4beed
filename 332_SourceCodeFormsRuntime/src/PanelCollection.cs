/*
 * Keeps a form's panels keyed by their Guid and reads or writes them as a group. Save writes a
 * count followed by each panel's archive data, ReadXml replaces the contents from a Panels
 * element, and WriteXml emits one Panel element per item inside the caller's enclosing element.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <exclude />
    internal sealed class PanelCollection : KeyedCollection<Guid, Panel>
    {
        internal PanelCollection()
        { }

        #region Overrides of KeyedCollection<Guid,Panel>

        /// <summary>
        /// The key is taken when a panel is added, so adding a second panel with the same Guid
        /// throws ArgumentException; this includes two panels both still at Guid.Empty.
        /// </summary>
        protected override Guid GetKeyForItem(Panel item)
        {
            return item.Guid;
        }

        #endregion

        #region Methods (Internal)

        internal void Save(ArchiveX ax)
        {
            if (ax == null)
            {
                throw new ArgumentNullException(nameof(ax));
            }

            ax.AddInt32(Count);
            foreach (Panel item in Items)
            {
                item.Save(ax);
            }
        }

        /// <summary>
        /// Expects the reader on the collection element. Existing items are removed first. Each
        /// Panel child is created for parent and reads its own attributes and content, other
        /// children are skipped, and the loop ends at the first end tag at this level.
        /// </summary>
        internal void ReadXml(XmlReader reader, Form parent)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));
            }

            Clear();

            Boolean isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (isEmpty)
            {
                return;
            }

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.Name.Equals(Panel.ITEM_NODE_NAME))
                {
                    Panel item = new Panel(parent);
                    item.ReadXml(reader);
                    Add(item);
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
            if (writer == null)
            {
                throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));
            }

            foreach (Panel item in this)
            {
                writer.WriteStartElement(Panel.ITEM_NODE_NAME);
                item.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
