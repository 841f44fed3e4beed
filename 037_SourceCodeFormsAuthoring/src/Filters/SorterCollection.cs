using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;


namespace SourceCode.Forms.Authoring.Filters
{
    /// <summary>
    /// Represents a collection of sorters.
    /// </summary>
    public sealed class SorterCollection : BaseList<Sorter>
    {
        /// <summary>
        /// The parent may be null, as in FromXml, for a collection with no owner.
        /// </summary>
        internal SorterCollection(BaseObject parent) : base(parent) { }

        internal SorterCollection(BaseObject parent, IEnumerable<Sorter> items)
            : base(parent)
        {
            foreach (var item in items)
                this.Add(item);
        }

        /// <summary>
        /// Gets the <see cref="SorterCollection"/> represented by its XML representation.
        /// </summary>
        /// <param name="xml">XML that represents the SorterCollection.</param>
        /// <returns>The <see cref="SorterCollection"/> represented by the XML.</returns>
        public static SorterCollection FromXml(string xml)
        {
            var sorters = new SorterCollection(null);

            using (var sr = new StringReader(xml))
            using (var xw = XmlHelper.CreateXmlReader(sr))
            {
                // Skips ahead to the first Sorters element wherever it lies. Without one, an empty
                // collection is returned.
                if (xw.ReadToFollowing(Sorter.COLLECTION_NODE_NAME))
                    sorters.ReadXml(xw);
            }

            return sorters;
        }

        /// <summary>
        /// Gets the XML representation of the value of this instance of the <see cref="SorterCollection"/> class.
        /// </summary>
        /// <returns>A string that contains the XML representation of the value of this instance of the <see cref="SorterCollection"/> class.</returns>
        public string ToXml()
        {
            var sb = new StringBuilder();

            using (var writer = XmlHelper.CreateXmlWriter(sb))
            {
                writer.WriteStartElement(Sorter.COLLECTION_NODE_NAME);

                WriteXml(writer);

                writer.WriteEndElement();
            }

            return sb.ToString();
        }

        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new System.ArgumentNullException("reader");
            if (IsDisposed)
                throw new System.ObjectDisposedException(this.GetType().FullName);

            // Existing sorters are removed first, so reading replaces the contents.
            this.Clear();

            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;

            // Stops at the first end element, which must be the closing Sorters tag once every
            // Sorter has consumed its own end.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                // The comparison is case-sensitive and ordinal; other nodes are skipped.
                if (reader.Name.Equals(Sorter.ITEM_NODE_NAME))
                {
                    var sorter = new Sorter();
                    sorter.ReadXml(reader);
                    this.Add(sorter);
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
                throw new System.ArgumentNullException("writer");
            if (IsDisposed)
                throw new System.ObjectDisposedException(this.GetType().FullName);

            foreach (var sorter in this)
            {
                writer.WriteStartElement(Sorter.ITEM_NODE_NAME);

                sorter.WriteXml(writer);

                writer.WriteEndElement();
            }
        }
    }
}
