/*
 * Ordered list of area items that writes them to a binary archive as a count followed by each
 * item, and reads and writes them as Item children of an Items element, handing the per-item work
 * to AreaItem.
 */
namespace SourceCode.Forms.Runtime
{
    using System;
    using System.Collections.ObjectModel;
    using System.Xml;

    using SourceCode.Serialization;

    /// <summary>
    /// </summary>
    internal sealed class AreaItemCollection : Collection<AreaItem>
    {
        /// <summary>
        /// </summary>
        internal AreaItemCollection()
        {
        }

        /// <summary>
        /// </summary>
        /// <param name="ax"></param>
        /// <exception cref="System.ArgumentNullException"></exception>
        internal void Save(ArchiveX ax)
        {
            if (ax == null)
            {
                throw new ArgumentNullException("ax");
            }

            // The count precedes the items so a reader knows how many item records follow.
            ax.AddInt32(Count);

            foreach (AreaItem item in Items)
            {
                item.Save(ax);
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="parent"></param>
        /// <exception cref="System.ArgumentNullException"></exception>
        internal void ReadXml(XmlReader reader, Area parent)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));
            }

            // Clearing first makes reading replace the current contents rather than append to
            // them.
            Clear();

            // Read before ReadStartElement moves off the Items start tag; a self-closing Items
            // element leaves the collection empty.
            var isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement(); // Start at 'Items' element.

            if (isEmpty)
            {
                return;
            }

            // Stops at the first end tag, which is the Items end tag because each AreaItem.ReadXml
            // consumes its own end tag and Skip consumes whole non-Item elements.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.Name.Equals(AreaItem.ITEM_NODE_NAME))
                {
                    // Each item gets the parent area so its canvas and control lookup can reach
                    // the form.
                    var item = new AreaItem(parent);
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

        /// <summary>
        /// </summary>
        /// <param name="writer"></param>
        /// <exception cref="System.ArgumentNullException"></exception>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));
            }

            // Only the Item elements are written; the caller opens and closes the enclosing Items
            // element.
            foreach (AreaItem item in this)
            {
                writer.WriteStartElement(AreaItem.ITEM_NODE_NAME);
                item.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
