/*
 * Holds an ordered list of logical filter expressions and moves it between two formats: a binary
 * archive, written as a count followed by each item, and XML, written as a run of sibling item
 * elements. Each item writes and reads its own content; this collection only frames the items, so
 * its paired read and write methods must agree on that framing.
 */
using System.Collections.ObjectModel;
using System.Text;
using System.Xml;
using System.IO;

namespace SourceCode.Forms.Runtime.Filters {
    /// <summary>
    /// Represents a collection of <see cref="LogicalExpression"/> objects.
    /// </summary>
    public class LogicalExpressionCollection : Collection<LogicalExpression> {
        /// <summary>
        /// Replaces the current contents. The count read first sets how many items follow, and each
        /// item is cast to LogicalExpression, so an archived expression of another kind throws
        /// InvalidCastException.
        /// </summary>
        internal void Load(SourceCode.Serialization.ArchiveX ax) {
            ThrowHelper.CheckNull("ax", ax);
            base.Items.Clear();

            int count = ax.GetInt32();
            for (int i = 0; i < count; i++) {
                var item = (LogicalExpression)Expression.Create(ax);
                base.Items.Add(item);
            }
        }

        internal void Save(SourceCode.Serialization.ArchiveX ax) {
            ThrowHelper.CheckNull("ax", ax);

            // The count goes first because Load reads it to know how many items to create.
            ax.AddInt32(this.Count);

            foreach (var item in base.Items)
                item.Save(ax);
        }

        /// <summary>
        /// Returns a <see cref="LogicalExpressionCollection"/> corresponding to an XML representation.
        /// </summary>
        /// <param name="xml">The XML to process.</param>
        /// <returns>A collection representing the XML, or <c>null</c> (Nothing in Visual Basic) if no corresponding collection exists.</returns>
        public static LogicalExpressionCollection FromXml(string xml) {
            // Null or empty input gives null, but non-empty XML that holds no items gives an empty
            // collection.
            if (string.IsNullOrEmpty(xml))
                return null;

            var result = new LogicalExpressionCollection();
            using (var sr = new StringReader(xml)) {
                using (var reader = XmlHelper.CreateXmlReader(sr)) {
                    if (reader.Read()) {
                        LogicalExpression item;
                        // Items are read one after another until Expression.FromXml returns null.
                        do {
                            item = (LogicalExpression)Expression.FromXml(reader);
                            if (item != null)
                                result.Add(item);
                        } while (item != null);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the XML representation of this collection.
        /// </summary>
        /// <returns>An XML representation of this collection.</returns>
        public string ToXml() {
            StringBuilder sb = new StringBuilder();
            // No enclosing element is written, so the text is a run of sibling items that FromXml
            // reads back one by one.
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
                this.WriteXml(writer);

            return sb.ToString();
        }

        /// <summary>
        /// Unlike WriteXml, this expects the reader to be on an enclosing element and consumes its
        /// start and end tags; an empty element leaves the collection empty.
        /// </summary>
        internal void ReadXml(XmlReader reader) {
            base.Clear();

            var nodeName = reader.Name;
            bool isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();
            if (isEmpty)
                return;

            while (reader.NodeType != System.Xml.XmlNodeType.EndElement || reader.Name != nodeName) {
                var item = (LogicalExpression)Expression.FromXml(reader);
                if (item != null)
                    base.Add(item);
            }
            reader.ReadEndElement();
        }

        internal void WriteXml(XmlWriter writer) {
            if (base.Count > 0) {
                foreach (var item in this) {
                    // Null entries are skipped, so they are lost on a round trip through XML.
                    if (item != null)
                        item.ToXml(writer);
                }
            }
        }
    }
}
