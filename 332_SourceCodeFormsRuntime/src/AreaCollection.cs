/*
 * Keeps a panel's areas in insertion order and makes them retrievable by Guid. It serializes them
 * to ArchiveX as a count followed by each area, and reads and writes them as repeated Area XML
 * elements.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <summary>
    /// The key is taken when an item is added, so an area needs its final Guid before Add; adding a
    /// second area with the same Guid throws.
    /// </summary>
    internal sealed class AreaCollection : KeyedCollection<Guid, Area>
    {
        internal AreaCollection() { }

        protected override Guid GetKeyForItem(Area item)
        {
            return item.Guid;
        }

        internal void Save(ArchiveX ax)
        {
            #region Sanity Checks

            if(ax == null)
            {
                throw new ArgumentNullException("ax");
            }

            #endregion

            // The count comes first so the reader knows how many area records follow.
            ax.AddInt32(this.Count);
            foreach(Area item in this.Items)
            {
                item.Save(ax);
            }
        }

        internal void ReadXml(XmlReader reader, Panel parent)
        {
            #region Sanity Checks

            if(reader == null)
            {
                throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));
            }

            #endregion

            // Reading replaces the contents rather than merging into them.
            this.Clear();
            Boolean isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if(isEmpty)
            {
                return;  // Guard for an empty element
            }

            // The loop ends at the first end tag, which is this collection's own because each
            // Area.ReadXml consumes its element completely.
            while(reader.NodeType != XmlNodeType.EndElement)
            {
                if(reader.Name.Equals(Area.ITEM_NODE_NAME))
                {
                    Area item = new Area(parent);
                    // The area is read before it is added, so the key is its loaded Guid rather
                    // than Guid.Empty.
                    item.ReadXml(reader);
                    this.Add(item);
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
            #region Sanity Checks

            if(writer == null)
            {
                throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));
            }

            #endregion

            // Only the Area elements are written; the caller writes the enclosing start and end
            // tags.
            foreach(Area item in this)
            {
                writer.WriteStartElement(Area.ITEM_NODE_NAME);
                item.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
