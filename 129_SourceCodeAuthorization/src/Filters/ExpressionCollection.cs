/*
 * Holds a list of expressions and reads and writes it in the same two formats as Expression. In
 * the archive, a count is followed by each tagged node. In XML, a root element wraps the nodes.
 * Expression.Create, Save, FromXml and ToXml handle each node, so the collection adds only the
 * count and the wrapper.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Authorization.Filters
{
    /// <summary>
    /// ExpressionCollection
    /// </summary>
    public class ExpressionCollection : Collection<Expression>
    {
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new System.ArgumentNullException("ax");

            // Existing items are cleared without being disposed. Items is the inner list, so
            // adding through it bypasses the InsertItem hook of Collection.
            Items.Clear();
            // The count that Save wrote comes first. A count of zero or less reads no nodes.
            int count = ax.GetInt32();
            for (int i = 0; i < count; i++)
            {
                Expression expression = null;
                try
                {
                    expression = Expression.Create(ax);
                    Items.Add(expression);
                }
                catch
                {
                    // If a node fails to load, the exception propagates and the items read so far
                    // stay in the collection.
                    if (expression != null) expression.Dispose();
                    throw;
                }
            }
        }

        internal void Save(ArchiveX ax)
        {
            if (ax == null)
                throw new System.ArgumentNullException("ax");

            // Writes the count that Load reads first, followed by each node with its own tag.
            ax.AddInt32(this.Count);
            foreach (Expression item in Items)
            {
                item.Save(ax);
            }
        }

        /// <summary>
        /// XML Deserialize
        /// </summary>
        /// <param name="xml">The XML text.</param>
        public static ExpressionCollection FromXml(string xml)
        {
            // An empty string gives an empty collection, because Read finds no node and ReadXml is
            // never called.
            var instance = new ExpressionCollection();
            using (var stringReader = new StringReader(xml))
            {
                using (var reader = new XmlTextReader(stringReader))
                {
                    reader.XmlResolver = null;
                    if (reader.Read())
                    {
                        instance.ReadXml(reader);
                    }
                }
            }
            return instance;
        }

        /// <summary>
        /// XML Serialize
        /// </summary>
        public string ToXml()
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.NewLineHandling = NewLineHandling.Entitize;
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                // Wraps the nodes in an Expressions root so the text forms one element that
                // FromXml can read.
                writer.WriteStartElement("Expressions");
                this.WriteXml(writer);
                writer.WriteEndElement();
            }
            return sb.ToString();
        }

        internal void ReadXml(XmlReader reader)
        {
            this.Clear();

            string name = reader.Name;
            // IsEmptyElement must be captured before ReadStartElement moves past the start tag. An
            // empty element such as <Expressions/> has no end tag to consume.
            bool empty = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (empty) return;

            // Each FromXml call consumes one child element, and nulls from unknown or empty
            // elements are dropped. The loop stops at an end element or at a node bearing the
            // root's name.
            while (reader.NodeType != XmlNodeType.EndElement
                && reader.Name != name)
            {
                Expression item = Expression.FromXml(reader);
                if (item != null) this.Add(item);
            }
            reader.ReadEndElement();
        }

        internal void WriteXml(XmlWriter writer)
        {
            // Writes only the child nodes and skips nulls. ToXml supplies the enclosing element.
            if (this.Count > 0)
            {
                foreach (Expression item in this)
                {
                    if (item != null)
                        item.ToXml(writer);
                }
            }
        }
    }
}
