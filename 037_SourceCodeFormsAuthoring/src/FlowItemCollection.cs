using System;
using System.Xml;

using SourceCode.Framework;

namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// A collection of items that are arranged within a <see cref="FlowLayout"/>.
    /// </summary>
    public sealed class FlowItemCollection : BaseList<FlowItem>
    {
        // This is only used so that reflection can create an instance
        private FlowItemCollection()
        { }

        internal FlowItemCollection(FlowLayout layout) : base(layout)
        { }

        #region Add
        /// <summary>
        /// Creates a <see cref="FlowItem"/> for an horizontal or vertical space and adds that item to this collection.
        /// </summary>
        /// <returns>The <see cref="FlowItem"/> that had been added to this collection.</returns>
        public FlowItem AddSpace()
        {
            FlowItem item = new FlowItem(FlowItemType.Space);
            Add(item);
            return item;
        }

        /// <summary>
        /// Creates a <see cref="FlowItem"/> to mark a break from the last vertically oriented item and adds that item to this collection.
        /// </summary>
        /// <returns>The <see cref="FlowItem"/> that had been added to this collection.</returns>
        public FlowItem AddBreak()
        {
            FlowItem item = new FlowItem(FlowItemType.Break);
            Add(item);
            return item;
        }

        /// <summary>
        /// Adds the specified <see cref="Control"/> to this collection.
        /// </summary>
        /// <param name="control">A <see cref="Control"/> instance.</param>
        /// <returns>The <see cref="FlowItem"/> that was created to hold the control.</returns>
        public FlowItem AddControl(Control control)
        {
            FlowItem item = new FlowItem(control);
            Add(item);
            return item;
        }
        #endregion

        #region IXmlSerializable

        /// <summary>
        /// Reads sibling item elements up to the first end tag and leaves that tag for the caller.
        /// Element names must match a FlowItemType name exactly, because Enum.IsDefined is
        /// case-sensitive even though parsing ignores case.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            Clear();

            while (!reader.NodeType.Equals(XmlNodeType.EndElement))
            {
                if (Enum.IsDefined(typeof(FlowItemType), reader.Name))
                {
                    FlowItem item = new FlowItem(EnumParser<FlowItemType>.Parse(reader.Name, true));

                    // The item is added to the collection before its element is read
                    Add(item);
                    item.ReadXml(reader);
                }
                else
                {
                    reader.Skip();
                }
            }
        }

        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            foreach (FlowItem item in this)
            {
                // The element name is the item type. ReadXml uses that name to recreate the item.
                writer.WriteStartElement(item.ItemType.ToString());
                item.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
