/*
 * Holds an area's items and moves them to and from XML. ReadXml replaces the contents with one new
 * AreaItem per Item element, WriteXml wraps each item's own output in an Item element, and lookup
 * by name matches the text of each Guid.
 */
using System;
using System.Xml;

namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// The items of an area, looked up by the text of their Guid.
    /// </summary>
    public sealed class AreaItemCollection : BaseCollection<Area, AreaItem>
    {
        internal AreaItemCollection(Area parent)
            : base(parent)
        {
        }

        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // Clearing first makes a read replace the contents rather than add to them.
            Clear();
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;

            // Stops at the first end tag, which is the collection's own, because each item's
            // ReadXml consumes its element through its end tag and Skip consumes any other node
            // whole.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.Name.Equals(AreaItem.ITEM_NODE_NAME))
                {
                    var item = new AreaItem();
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
                throw new ArgumentNullException("writer");

            foreach (AreaItem item in this)
            {
                writer.WriteStartElement(AreaItem.ITEM_NODE_NAME);
                item.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < Count; i++)
            {
                // Guid.ToString gives lowercase hyphenated digits, so an uppercase hyphenated Guid
                // matches, but one in braces or without hyphens returns -1.
                if (this[i].Guid.ToString().Equals(name, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
