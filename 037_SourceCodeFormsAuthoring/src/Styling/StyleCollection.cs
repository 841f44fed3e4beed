/*
 * Keeps the Style items of a parent object, reads and writes them as repeated item elements inside
 * a wrapping element written by the caller, and finds items by name without regard to case.
 * ReadXml replaces the whole contents, while WriteXml writes the items in collection order.
 */
using System;
using System.Xml;

namespace SourceCode.Forms.Authoring.Styling
{
    /// <summary>
    /// The styles of a control or of a conditional style, looked up by name; the default style has none.
    /// </summary>
    public sealed class StyleCollection : BaseCollection<BaseObject, Style>
    {
        internal StyleCollection(BaseObject parent)
            : base(parent)
        {
        }

        /// <summary>
        /// True when no style in the collection holds a value.
        /// </summary>
        internal bool IsEmpty
        {
            get
            {
                // A collection with no styles also counts as empty.
                foreach (Style style in this)
                {
                    if (!style.IsEmpty)
                        return false;
                }
                return true;
            }
        }

        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // Clearing first means the collection ends up holding only the styles in the XML being
            // read.
            Clear();
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;

            // The loop stops at the first end tag. Each Style reads its own element through to its
            // end tag, so that end tag belongs to the wrapper.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                // The element name is compared ordinally and case-sensitively, and any other
                // element is skipped with its contents.
                if (reader.Name.Equals(Style.ITEM_NODE_NAME))
                {
                    var style = new Style();
                    style.ReadXml(reader);
                    Add(style);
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

            foreach (Style style in this)
            {
                writer.WriteStartElement(Style.ITEM_NODE_NAME);
                style.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < Count; i++)
            {
                // Returns the first match and ignores case, so "Header" finds a style named
                // "HEADER". A null name matches a style whose Name is null. The result is -1 when
                // nothing matches.
                if (string.Equals(this[i].Name, name, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
