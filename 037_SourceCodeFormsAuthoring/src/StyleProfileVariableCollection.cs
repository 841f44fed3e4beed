/*
 * Holds the variables of a StyleProfile and moves them to and from XML. Each item is a Variable
 * element inside a wrapper element that the caller opens and closes, and lookups by name ignore
 * case.
 */
using System;
using System.Xml;
using SourceCode.Framework;

namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// Represents a collection of <see cref="StyleProfileVariable"/> objects that are part of a style profile.
    /// </summary>
    public sealed class StyleProfileVariableCollection : BaseCollection<StyleProfile, StyleProfileVariable>
    {
        internal StyleProfileVariableCollection(StyleProfile parent)
            : base(parent) { }

        #region IPersistableList Members

        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            // Reading replaces the contents, so existing items are removed before any element is
            // read.
            Clear();
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty) return;
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                // The new item reads its whole Variable element, end tag included, so the loop
                // then sees the next sibling. Any other node, whitespace included, is skipped.
                if (reader.Name.Equals(StyleProfileVariable.ITEM_NODE_NAME))
                {
                    var styles = new StyleProfileVariable();
                    styles.ReadXml(reader);

                    Add(styles);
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
            foreach (var variable in this)
            {
                // The item writes its ID attribute first, so its element must be open and still
                // empty when WriteXml is called.
                writer.WriteStartElement(StyleProfileVariable.ITEM_NODE_NAME);
                variable.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion

        #region BaseObject Membership

        /// <summary>
        /// Gets the index of an item in the current collection.
        /// </summary>
        /// <param name="name">The name of the <see cref="BaseObject"/> instance.</param>
        /// <returns>The index of the item.</returns>
        protected override int GetItemIndexByName(string name)
        {
            for (var i = 0; i < Count; i++)
            {
                // The match is ordinal, ignores case and the first one wins, so "Primary" finds
                // "PRIMARY". Each Name checked must be non-null, since Equals is called on it.
                if (this[i].Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion
    }
}
