/*
 * Keeps an ordered list of logical filter expressions and converts it to and from a binary
 * ArchiveX stream and XML. The binary form is a count followed by each expression, read back
 * through Expression.Create. The XML form is a run of sibling expression elements with no wrapper
 * of its own. FromXml and ToXml work on standalone strings, while ReadXml and WriteXml work inside
 * a larger document whose enclosing element the caller handles.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Text;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client.Filters
{
    public class LogicalExpressionCollection : Collection<LogicalExpression>
    {
        #region Serialization
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            // Cleared first so that a reload replaces the contents instead of appending to them.
            Items.Clear();
            // The count comes first because Save writes Count before the items, and both methods
            // must keep this order.
            var count = ax.GetInt32();
            for(int i = 0; i < count; i++)
            {
                // The cast throws if an archived expression is not a LogicalExpression.
                var expr = (LogicalExpression)Expression.Create(ax);
                Items.Add(expr);
            }
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            ax.AddInt32(Count);
            foreach(var expr in Items)
            {
                expr.Save(ax);
            }
        }
        #endregion

        #region Xml
        /// <summary>Loads a node from an XML string.</summary>
        /// <param name="xml">An XML string from which to load the node.</param>
        /// <returns>The node loaded from the specified XML input.</returns>
        public static LogicalExpressionCollection FromXml(string xml)
        {
            // Null or empty input yields null rather than an empty collection.
            if(string.IsNullOrEmpty(xml))
            {
                return null;
            }

            var filter = new LogicalExpressionCollection();
            using(var reader = new StringReader(xml))
            {
                using(var xmlReader = XmlHelper.CreateXmlReader(reader))
                {
                    // If Read finds no node, an empty collection is returned.
                    if(xmlReader.Read())
                    {
                        LogicalExpression expression;
                        do
                        {
                            // Reading stops at the first element for which Expression.FromXml
                            // returns null.
                            expression = (LogicalExpression) Expression.FromXml(xmlReader);
                            if(expression != null)
                            {
                                filter.Add(expression);
                            }
                        } while(expression != null);
                    }
                }
            }

            return filter;
        }

        /// <summary>Serializes a node to an XML string.</summary>
        /// <returns>An XML string representation of the node.</returns>
        public string ToXml()
        {
            var sb = new StringBuilder();
            using(var writer = XmlHelper.CreateXmlWriter(sb))
            {
                WriteXml(writer);
            }
            return sb.ToString();
        }

        internal void ReadXml(XmlReader reader)
        {
            Clear();
            // The start element's name is kept so the loop can find its own end tag, because
            // nested expressions close other elements first.
            var name = reader.Name;
            var isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();

            // A self-closing element has no end tag, so ReadEndElement must not be called.
            if(isEmptyElement)
            {
                return;
            }

            while(reader.NodeType != XmlNodeType.EndElement || reader.Name != name)
            {
                var expression = (LogicalExpression) Expression.FromXml(reader);

                if(expression != null)
                {
                    Add(expression);
                }
            }
            reader.ReadEndElement();
        }

        internal void WriteXml(XmlWriter writer)
        {
            if(Count > 0)
            {
                foreach(var expression in this)
                {
                    // Null entries are skipped rather than written.
                    expression?.ToXml(writer);
                }
            }
        }
        #endregion
    }
}
