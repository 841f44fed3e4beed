/*
 * Pairs a control container with an optional layout and moves that layout between XML, a binary
 * archive and a standalone XML string. The LayoutType attribute is written only when it differs
 * from a default the caller passes, so the same default has to be supplied when reading for the
 * type to round-trip. The layout work itself is delegated to LayoutUtil.
 */
using System.Text;

namespace SourceCode.Forms.Runtime
{
    using System;
    using System.Xml;

    using SourceCode.Serialization;

    /// <summary>
    /// </summary>
    internal sealed class Canvas
    {
        private IControlContainer _container;
        private ILayout _layout;

        /// <summary>
        /// </summary>
        /// <param name="container"></param>
        internal Canvas(IControlContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// </summary>
        internal IControlContainer Container
        {
            get { return _container; }
        }

        /// <summary>
        /// </summary>
        /// <param name="definition"></param>
        /// <param name="container"></param>
        /// <param name="defaultLayoutType"></param>
        /// <returns></returns>
        internal static Canvas FromXml(String definition, IControlContainer container, LayoutType defaultLayoutType)
        {
            // Null or empty input yields no canvas at all, rather than a canvas without a layout.
            if (String.IsNullOrEmpty(definition))
            {
                return null;
            }

            var canvas = new Canvas(container);
            canvas._layout = LayoutUtil.FromXml(definition, canvas.Container, null, defaultLayoutType);

            return canvas;
        }

        /// <summary>
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="defaultLayoutType"></param>
        /// <exception cref="System.ArgumentNullException"></exception>
        internal void ReadXml(XmlReader reader, LayoutType defaultLayoutType)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Used when the element has no LayoutType attribute.
            LayoutType layoutType = defaultLayoutType;

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();

                // Process the attributes first
                do
                {
                    switch (reader.Name)
                    {
                        case "LayoutType":
                            // Parsed case-insensitively; a name that is not a LayoutType member
                            // makes Enum.Parse throw.
                            layoutType = (LayoutType)Enum.Parse(typeof(LayoutType), reader.Value, true);
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());

                // Returns to the element so its name, empty flag and ReadStartElement apply to it.
                reader.MoveToElement(); // Moves from the attribute to the containing element
            }

            var elementName = reader.Name;
            var isEmptyElement = reader.IsEmptyElement;

            // Start processing elements
            reader.ReadStartElement(); // start after the current element

            // We will exit here if the current node is self-closing (empty)
            if (isEmptyElement)
            {
                return;
            }

            // Only layout elements are kept; if several appear, each replaces the previous
            // _layout, so the last one wins. Other children are skipped whole.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != elementName)
            {
                if (LayoutUtil.IsLayoutElement(reader.Name))
                {
                    _layout = LayoutUtil.ReadLayoutXml(reader, _container, null, false, false, layoutType);
                }
                else
                {
                    reader.Skip();
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="defaultLayoutType"></param>
        /// <exception cref="System.ArgumentNullException"></exception>
        internal void WriteXml(XmlWriter writer, LayoutType defaultLayoutType)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The attribute comes first because XmlWriter cannot add attributes after child
            // content. It is omitted when it equals the default, so a Flow layout written with
            // Flow as the default has no attribute.
            if (_layout != null && _layout.LayoutType != defaultLayoutType)
            {
                writer.WriteAttributeString("LayoutType", _layout.LayoutType.ToString());
            }

            if (_layout != null)
            {
                LayoutUtil.WriteLayoutXml(writer, _layout);
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="ax"></param>
        /// <exception cref="System.ArgumentNullException"></exception>
        internal void Save(ArchiveX ax)
        {
            if (ax == null)
            {
                throw new ArgumentNullException("ax");
            }

            // The flag tells the reader whether layout data follows.
            ax.AddBool(_layout != null);

            if (_layout != null)
            {
                LayoutUtil.Save(ax, _layout);
            }
        }

        internal static string AsTableXml(Canvas item)
        {
            if (item == null)
                return null;

            // Builds a standalone fragment with its own Canvas element, using Section as the
            // default layout type, so only non-Section layouts record their type.
            var sb = new StringBuilder();
            using (var writer = XmlHelper.CreateXmlWriter(sb))
            {
                writer.WriteStartElement("Canvas");
                item.WriteXml(writer, LayoutType.Section);
                writer.WriteEndElement();
            }

            // The writer has been disposed by this point, so its buffered output has reached the
            // builder.
            return sb.ToString();
        }
    }
}
