/*
 * Lays out a container's content as a list of sections and reports its layout type as Section
 * through ILayout. It owns the section collection, which is created only when ReadXml meets a
 * Sections element. It passes itself to each section as the parent whose container the section's
 * layout uses.
 */
using System;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <exclude />
    internal sealed class SectionLayout : ILayoutInternal, ILayout
    {
        private IControlContainer _container;
        private ILayout _parentLayout;

        private SectionCollection _sections;

        private SectionLayout()
        { }

        internal SectionLayout(IControlContainer container, ILayout parentLayout)
        {
            _container = container;
            _parentLayout = parentLayout;
        }

        /// <summary>
        /// A missing collection and an empty one both write false, so the two cannot be told apart
        /// after a round trip.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            if (ax == null)
            {
                throw new ArgumentNullException(nameof(ax));
            }

            if (_sections != null && _sections.Count > 0)
            {
                ax.AddBool(true);
                _sections.Save(ax);
            }
            else
            {
                ax.AddBool(false);
            }
        }

        /// <summary>
        /// When the current node, after any skipped white space, is not a Sections element, the
        /// reader is left there and any earlier collection is kept.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            // pass thru any whitespace prior to the sections node
            while (reader.NodeType == XmlNodeType.Whitespace)
            {
                reader.Read();
            }

            if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Sections", StringComparison.Ordinal))
            {
                _sections = new SectionCollection(this);
                _sections.ReadXml(reader);
            }

            return;
        }

        /// <summary>
        /// Writes nothing when there are no sections, matching the false flag Save writes in that
        /// case.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (_sections != null && _sections.Count > 0)
            {
                writer.WriteStartElement("Sections");
                _sections.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        internal IControlContainer Container
        {
            get
            {
                return _container;
            }
        }

        internal ILayout ParentLayout
        {
            get
            {
                return _parentLayout;
            }
        }

        /// <summary>
        /// Null until ReadXml meets a Sections element.
        /// </summary>
        internal SectionCollection Sections
        {
            get
            {
                return _sections;
            }
        }

        #region Implementation of ILayout

        LayoutType ILayout.LayoutType
        {
            get
            {
                return LayoutType.Section;
            }
        }

        #endregion

        #region Implementation of ILayoutInternal

        IControlContainer ILayoutInternal.Container
        {
            get
            {
                return _container;
            }
        }

        #endregion
    }
}
