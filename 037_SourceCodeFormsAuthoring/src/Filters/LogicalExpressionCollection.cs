using System;
using System.Xml;


namespace SourceCode.Forms.Authoring.Filters
{
    /// <summary>
    /// Represents a collection of logical expressions.
    /// </summary>
    public sealed class LogicalExpressionCollection : BaseCollection<BaseObject, LogicalExpression>
    {
        #region Construction

        internal LogicalExpressionCollection(BaseObject parent)
            : base(parent)
        {
        }

        #endregion Construction

        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            Clear();

            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;

            while (XmlNodeType.EndElement != reader.NodeType)
            {
                // The cast throws InvalidCastException if a child is not a logical expression; a
                // null result is not added.
                LogicalExpression item = (LogicalExpression)(Expression.FromXml(reader));
                if (item != null) Add(item);
            }

            // Consumes the parent element's end tag, which the caller wrote.
            reader.ReadEndElement();//LogicalExpressionCollection
        }

        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            foreach (LogicalExpression item in this)
            {
                item.ToXml(writer);
            }
        }

        /// <summary>
        /// Retrieve the index of the item that corresponds to the supplied name
        /// </summary>
        /// <param name="name">The name of the item whose index should be returned.</param>
        /// <returns>The index of the item who's name is <paramref name="name"/>, if no items match returns <c>-1</c>.</returns>
        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < Count; i++)
            {
                // Items are looked up by GUID string, ignoring case, rather than by any name
                // property.
                if (this[i].Guid.ToString().Equals(name, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
