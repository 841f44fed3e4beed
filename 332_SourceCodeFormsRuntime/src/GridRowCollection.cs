/*
 * Holds a grid layout's rows and saves or loads them. The binary archive gets a count and then
 * each row in order. ReadXml consumes the enclosing element's start and end tags itself, while
 * WriteXml emits only the Row elements and relies on the caller to write the enclosing element.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
    internal sealed class GridRowCollection : Collection<GridRow>
    {
        private GridLayout _parent;

        internal GridRowCollection(GridLayout parent)
        {
            _parent = parent;
        }

        #region Serialization

        internal void Save(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            ax.AddInt32(Count);
            foreach (var current in Items)
            {
                current.Save(ax);
            }
        }

        #endregion

        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // Existing rows are dropped before reading.
            Clear();

            // Read before the start tag is consumed, since an empty element has no end tag to
            // read.
            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (isEmptyElement)
                return;

            // GridRow.ReadXml consumes each Row's end tag, so after each pass the reader sits on
            // the next sibling or on the enclosing end tag.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.Name.Equals("Row"))
                {
                    var row = new GridRow(_parent);
                    row.ReadXml(reader);
                    Add(row);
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
                throw new ArgumentNullException("writer");

            foreach (GridRow row in this)
            {
                // The row writes only its attribute and content, so the Row element itself is
                // opened and closed here.
                writer.WriteStartElement("Row");
                row.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
