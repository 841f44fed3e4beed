/*
 * Holds the columns of a grid layout and moves them to and from two forms. In a binary archive
 * they are written as a count followed by each column in order; in XML each column is a Column
 * element. ReadXml replaces the current contents and gives every new column the parent layout
 * passed at construction.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
    internal sealed class GridColumnCollection : Collection<GridColumn>
    {
        /// <summary>
        /// Layout handed to each column created while reading XML.
        /// </summary>
        private GridLayout _parent;

        internal GridColumnCollection(GridLayout parent)
        {
            _parent = parent;
        }

        internal void Save(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            // The count comes before the column records, so for three columns the archive holds 3
            // and then three column records.
            ax.AddInt32(Count);
            foreach (var current in Items)
            {
                current.Save(ax);
            }
        }

        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // Reading replaces any columns already present rather than appending to them.
            Clear();

            // Captured before ReadStartElement moves past the element, because an empty Columns
            // element has no end tag to consume.
            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (isEmptyElement)
                return;

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.Name.Equals("Column"))
                {
                    var column = new GridColumn(_parent);
                    column.ReadXml(reader);
                    Add(column);
                }
                else
                {
                    // Unknown elements are skipped whole so the loop keeps advancing toward the
                    // end tag.
                    reader.Skip();
                }
            }

            reader.ReadEndElement();
        }

        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            foreach (GridColumn gridColumn in this)
            {
                writer.WriteStartElement("Column");
                gridColumn.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
