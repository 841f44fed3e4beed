/*
 * Represents one section of a section layout: an identifier, a section type, and the layout that
 * holds its content, read and written through LayoutUtil. The SectionLayout constructor ties a
 * section to its parent, whose container and the parent itself are handed to any layout the
 * section reads or creates. ReadXml reads the LayoutType attribute before the child layout element
 * so that the element can be parsed as that type. WriteXml writes the attribute only for non-flow
 * layouts, because Flow is the default assumed on reading.
 */
using System;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <exclude />
    internal sealed class Section
    {
        internal const String COLLECTION_NODE_NAME = "Sections";

        internal const String ITEM_NODE_NAME = "Section";

        private Guid _guid;
        private SectionLayout _parentLayout;
        private SectionType _sectionType;
        /// <summary>
        /// The section's layout, of any type; it stays null until it is read from XML or created by
        /// the Layout getter.
        /// </summary>
        private ILayout _layout;
        /// <summary>
        /// The same object as _layout when that layout is a FlowLayout; this is what Items reads
        /// from.
        /// </summary>
        private FlowLayout _defaultLayout;

        private Section()
        { }

        internal Section(SectionLayout parentLayout)
        {
            _parentLayout = parentLayout;
        }

        /// <summary>
        /// Writes guid, section type as Int32, and a flag for whether a layout exists, followed by
        /// the layout through LayoutUtil when it does.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            if (ax == null)
            {
                throw new ArgumentNullException(nameof(ax));
            }

            ax.AddGuid(_guid);
            ax.AddInt32((Int32)_sectionType);

            if (_layout != null)
            {
                ax.AddBool(true);
                LayoutUtil.Save(ax, _layout);
            }
            else
            {
                ax.AddBool(false);
            }
        }

        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // Flow is assumed when the element carries no LayoutType attribute.
            LayoutType layoutType = LayoutType.Flow;
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "ID":
                            _guid = new Guid(reader.Value);
                            break;

                        case "Type":
                            _sectionType = (SectionType)Enum.Parse(typeof(SectionType), reader.Value, true);
                            break;

                        // remember the Layout type
                        case "LayoutType":
                            layoutType = (LayoutType)Enum.Parse(typeof(LayoutType), reader.Value, true);
                            break;
                    }
                } while (reader.MoveToNextAttribute());

                reader.MoveToElement();
            }

            String name = reader.Name;
            Boolean isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (isEmpty)
            {
                return;
            }

            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != name)
            {
                // If several layout elements appear, each replaces the previous one in _layout,
                // and the last one wins.
                if (LayoutUtil.IsLayoutElement(reader.Name))
                {
                    // use ReadLayoutXml rather than just lookup reader name in layout mapping so the definition is set on the layout
                    _layout = LayoutUtil.ReadLayoutXml(reader, _parentLayout.Container, _parentLayout, false, false, layoutType);
                    if (_layout is FlowLayout)
                    {
                        _defaultLayout = _layout as FlowLayout;
                    }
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

            writer.WriteAttributeString("ID", _guid.ToString());
            writer.WriteAttributeString("Type", _sectionType.ToString());
            if (_layout != null && _layout.LayoutType != LayoutType.Flow)
            {
                writer.WriteAttributeString("LayoutType", _layout.LayoutType.ToString());
            }

            if (_layout != null)
            {
                LayoutUtil.WriteLayoutXml(writer, _layout);
            }
        }

        public Guid Guid
        {
            get
            {
                return _guid;
            }
        }

        public SectionLayout ParentLayout
        {
            get
            {
                return _parentLayout;
            }
        }

        public SectionType SectionType
        {
            get
            {
                return _sectionType;
            }
        }

        /// <summary>
        /// Creates an empty FlowLayout on first access when none was read, which also makes Items
        /// non-null from then on. This needs the parent layout, so it works only on sections built
        /// with the SectionLayout constructor.
        /// </summary>
        public ILayout Layout
        {
            get
            {
                if (_layout == null)
                {
                    _defaultLayout = new FlowLayout(_parentLayout.Container, _parentLayout);
                    _layout = _defaultLayout;
                }

                return _layout;
            }
        }

        /// <summary>
        /// Returns the flow items only when a FlowLayout has been read or created. Before any
        /// layout exists, or when only another layout type has been read, it returns null.
        /// </summary>
        public FlowItemCollection Items
        {
            get
            {
                return _defaultLayout != null ? _defaultLayout.Items : null;
            }
        }
    }
}
