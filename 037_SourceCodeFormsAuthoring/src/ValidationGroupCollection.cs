using System;

using SourceCode.Forms;
using SourceCode.Framework;

namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// Represents a collection of <see cref="ValidationGroup"/> objects.
    /// </summary>
    public sealed class ValidationGroupCollection : BaseCollection<BaseObject, ValidationGroup>
    {

        internal ValidationGroupCollection(BaseObject parent) : base(parent) { }

        #region BaseCollection Implementation

        /// <summary>
        /// Gets the index of an item in the current collection.
        /// </summary>
        /// <param name="name">The name of the <see cref="BaseObject"/> instance.</param>
        /// <returns>The index of the item.</returns>
        protected override int GetItemIndexByName(string name)
        {
            for (var i = 0; i < Count; i++)
            {
                // Names match ignoring case and the first match wins; -1 means none. A group with
                // a null Name does not match a named lookup.
                if (string.Equals(this[i].Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion

        #region IPersistableList Members

        /// <summary>
        /// Adds a new <see cref="ValidationGroup"/> instance to the collection.
        /// </summary>
        public ValidationGroup Add()
        {
            // The new group has no name or controls, so Validate reports both until they are set.
            var output = new ValidationGroup();
            Add(output);
            return output;
        }

        internal void ReadXml(System.Xml.XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));
            // Clearing first makes a load replace the contents; each ValidationGroup child is read
            // in order and other nodes are skipped. A self-closing element leaves the collection
            // empty.
            Clear();
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty) return;
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                if (reader.Name.Equals(ValidationGroup.ITEM_NODE_NAME))
                {
                    var item = new ValidationGroup();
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

        internal void WriteXml(System.Xml.XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

            // Each group is wrapped in its own element; the caller writes the enclosing one.
            foreach (var item in this)
            {
                writer.WriteStartElement(ValidationGroup.ITEM_NODE_NAME);
                item.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
