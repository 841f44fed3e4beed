using System;
using System.Xml;

using SourceCode.Framework;
using SourceCode.Forms.Authoring.Properties;

namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// A collection of sources (<see cref="Source"/> objects) that inherit views (<see cref="View"/> objects).
    /// </summary>
    public sealed class SourceCollection : BaseCollection<View, Source>
    {
        internal SourceCollection(View parent) : base(parent)
        { }

        /// <summary>
        /// Gets a source with the specified contextType and contextID.
        /// </summary>
        /// <param name="contextType">The type of context that the source is associated with.</param>
        /// <param name="contextID">The id of the context that the source is associated with. This can be a view, or control instance.</param>
        /// <returns>A <see cref="Source"/> if one is found; otherwise, null.</returns>
        public Source GetByContext(ViewSourceContextType contextType, String contextID)
        {
            // Returns the first match. ContextID is read through its getter, so a source whose
            // context id is an empty GUID matches a null contextID. The string comparison is
            // ordinal and case-sensitive.
            foreach (Source source in this)
                if (source.ContextType == contextType && source.ContextID == contextID)
                    return source;
            return null;
        }

        /// <summary>
        /// Gets a source with the specified sourceType and sourceID.
        /// </summary>
        /// <param name="sourceType">The type of source.</param>
        /// <param name="sourceID">The id of the source. This can be the id of a business entity or system, or name of a view.</param>
        /// <returns>A <see cref="Source"/> if one is found; otherwise, null.</returns>
        public Source GetBySource(ViewSourceType sourceType, String sourceID)
        {
            // Returns the first match. The sourceID comparison is ordinal and case-sensitive.
            foreach (Source source in this)
                if (source.SourceType == sourceType && source.SourceID == sourceID)
                    return source;
            return null;
        }

        #region IXmlSerializable

        /// <summary>
        /// Expects the reader on the Sources element. Existing sources are removed first, so
        /// reading replaces the list, and child elements other than Source are skipped.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            Clear();

            // Captured before ReadStartElement. An empty Sources element leaves the collection
            // empty and has no end tag.
            bool alreadyAtEndElement = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (alreadyAtEndElement)
                return;

            while (!reader.NodeType.Equals(XmlNodeType.EndElement))
            {
                if (reader.Name.Equals(Source.ITEM_NODE_NAME))
                {
                    Source source = new Source();
                    source.ReadXml(reader);
                    Add(source);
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

            // Each source is wrapped in its own Source element. Source.WriteXml writes only the
            // attributes and children.
            foreach (Source source in this)
            {
                writer.WriteStartElement(Source.ITEM_NODE_NAME);
                source.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
        #endregion

        /// <summary>
        /// Gets the index of a source that has the specified name.
        /// </summary>
        /// <param name="name">The name of a source.</param>
        /// <returns>The index if a source is found, or -1 if not found.</returns>
        protected override int GetItemIndexByName(String name)
        {
            // Ordinal, case-insensitive match, so "Customer" and "customer" count as the same
            // name.
            for (int i = 0; i < Count; i++)
                if (this[i].Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    return i;
            return -1;
        }
    }
}
