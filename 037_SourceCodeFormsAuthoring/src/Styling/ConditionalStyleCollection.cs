/*
 * Holds the conditional styles of a parent object and reads and writes them as a sequence of
 * ConditionalStyle elements. Add wraps a condition in a new item tied to the collection's parent,
 * and ReadXml replaces the whole content from XML. Lookup by name matches an item's Guid text, not
 * its Name property.
 */
using System;
using System.Xml;
using SourceCode.Forms.Authoring.Filters;

namespace SourceCode.Forms.Authoring.Styling
{
    public sealed class ConditionalStyleCollection : BaseCollection<BaseObject, ConditionalStyle>
    {
        internal ConditionalStyleCollection(BaseObject parent)
            : base(parent)
        {

        }

        #region Add

        /// <summary>
        /// Deprecated, use Add(Expression condition) which doesn't require casting
        /// </summary>
        [Obsolete]
        public ConditionalStyle Add(LogicalExpression condition)
        {
            // Does the same as the Expression overload.
            var item = new ConditionalStyle(Parent) { Condition = condition };
            Add(item);
            return item;
        }

        public ConditionalStyle Add(Expression condition)
        {
            // The new item gets the collection's Parent as its container before it is added. It is
            // returned so the caller can fill in its styles.
            var item = new ConditionalStyle(Parent) { Condition = condition };
            Add(item);
            return item;
        }
        #endregion

        internal void ReadXml(XmlReader reader)
        {
            if (reader == null) throw new ArgumentNullException("reader");
            // Cleared first, so reading replaces the content rather than merging into it.
            Clear();

            var xmlIsEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (xmlIsEmptyElement) return;

            // Stops at the first end tag, which is the collection's own because each item's
            // ReadXml consumes its own end tag. Other child elements are skipped whole.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.Name.Equals(ConditionalStyle.ITEM_NODE_NAME))
                {
                    var item = new ConditionalStyle();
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
            if (writer == null) throw new ArgumentNullException("writer");

            foreach (ConditionalStyle item in this)
            {
                // The wrapper element is written here because ConditionalStyle.WriteXml emits only
                // the item's attributes and children.
                writer.WriteStartElement(ConditionalStyle.ITEM_NODE_NAME);
                item.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Compares case-insensitively against the string form of each item's Guid and returns the
        /// first match, or -1 when none matches.
        /// </summary>
        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < Count; i++)
                if (this[i].Guid.ToString().Equals(name, StringComparison.OrdinalIgnoreCase))
                    return i;

            return -1;
        }
    }
}
