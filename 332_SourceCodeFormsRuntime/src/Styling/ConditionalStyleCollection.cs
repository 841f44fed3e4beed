/*
 * A list of conditional styles that serializes to a binary archive as a count followed by each
 * item. In XML it becomes one ConditionalStyle element per item, optionally wrapped in a
 * ConditionalStyles element. FromXml parses a standalone XML string, while ReadXml reads from a
 * reader positioned on the wrapping element.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Collections.ObjectModel;
using System.IO;
using SourceCode.Serialization;


namespace SourceCode.Forms.Runtime.Styling
{
    internal sealed class ConditionalStyleCollection : Collection<ConditionalStyle>
    {
        #region [ Constructors ]

        internal ConditionalStyleCollection()
        {
        }

        #endregion

        #region [ Serialization ]

        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));

            // Loading replaces the current contents rather than appending to them.
            Clear();

            // This is the count written by Save, and a zero or negative count leaves the
            // collection empty.
            int count = ax.GetInt32();
            for (int i = 0; i < count; i++)
            {
                ConditionalStyle conditionalStyle = new ConditionalStyle();
                conditionalStyle.Load(ax);
                Add(conditionalStyle);
            }
        }

        internal void Save(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));

            ax.AddInt32(Count);
            foreach (ConditionalStyle item in this)
                item.Save(ax);
        }

        /// <summary>
        /// Without the collection node, the text is a sequence of ConditionalStyle elements with no
        /// common parent.
        /// </summary>
        public string ToXml(bool writeCollectionNode = true)
        {
            StringBuilder sb = new StringBuilder();
            using (var writer = XmlHelper.CreateXmlWriter(sb))
            {
                if (writeCollectionNode)
                    writer.WriteStartElement(ConditionalStyle.COLLECTION_NODE_NAME);

                WriteXml(writer);

                if (writeCollectionNode)
                    writer.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns null, not an empty collection, for null or empty text. Otherwise every
        /// ConditionalStyle element at any depth is read, whatever encloses it.
        /// </summary>
        public static ConditionalStyleCollection FromXml(string definition)
        {
            if (string.IsNullOrEmpty(definition))
                return null;

            ConditionalStyleCollection conditionalStyleCollection = new ConditionalStyleCollection();
            using (TextReader textReader = new StringReader(definition))
            {
                using (XmlReader reader = XmlHelper.CreateXmlReader(textReader))
                {
                    reader.Read();
                    while (reader.NodeType != XmlNodeType.None)
                    {
                        if (reader.Name.Equals(ConditionalStyle.ITEM_NODE_NAME))
                        {
                            ConditionalStyle conditionalStyle = new ConditionalStyle();
                            conditionalStyle.ReadXml(reader);
                            conditionalStyleCollection.Add(conditionalStyle);
                            // ReadXml has already moved the reader past the item, so the extra
                            // Read is skipped.
                            continue;
                        }
                        reader.Read();
                    }
                }
            }

            return conditionalStyleCollection;
        }

        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));
            
            // Clears the list first, so the XML replaces the existing items.
            Clear();
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;

            // Stops at the first end tag at this level. That tag is the wrapping element's own,
            // because each item's end tag is consumed by its ReadXml and other nodes are skipped
            // whole.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.Name.Equals(ConditionalStyle.ITEM_NODE_NAME))
                {
                    ConditionalStyle conditionalStyle = new ConditionalStyle();
                    conditionalStyle.ReadXml(reader);
                    Add(conditionalStyle);
                    continue;
                }
                reader.Skip();
            }
            
            reader.ReadEndElement();
        }

        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

            foreach (ConditionalStyle conditionalStyle in this)
            {
                // ConditionalStyle.WriteXml writes only attributes and children, so each item
                // element is opened and closed here.
                writer.WriteStartElement(ConditionalStyle.ITEM_NODE_NAME);
                conditionalStyle.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
