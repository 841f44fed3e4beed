/*
 * Holds the ordered sections of one SectionLayout without keys, so sections with equal identifiers
 * can coexist. Each section read from XML is built for the owning layout. Save writes a count
 * followed by each section, and WriteXml wraps every section in a Section element inside the
 * caller's Sections element.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <exclude />
    internal class SectionCollection : Collection<Section>
    {
        private SectionLayout _parent;

        private SectionCollection()
        { }

        internal SectionCollection(SectionLayout parent)
        {
            _parent = parent;
        }

        internal void Save(ArchiveX ax)
        {
            if (ax == null)
            {
                throw new ArgumentNullException(nameof(ax));
            }

            ax.AddInt32(Count);
            foreach (Section section in Items)
            {
                section.Save(ax);
            }
        }

        /// <summary>
        /// Expects the reader on the Sections element. Existing sections are cleared, other child
        /// elements are skipped, and reading ends at the first end tag at this level.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            Clear();

            Boolean isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (isEmpty)
            {
                return;
            }

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.Name.Equals(Section.ITEM_NODE_NAME))
                {
                    Section item = new Section(_parent);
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
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            foreach (Section item in this)
            {
                writer.WriteStartElement("Section");
                item.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
