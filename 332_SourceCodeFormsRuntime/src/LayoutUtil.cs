/*
 * Builds and stores layouts of three kinds, flow, grid and section, by dispatching on the layout
 * type to the matching class. FromXml parses a definition string and passes the reader to
 * ReadLayoutXml. That method picks the type from a LayoutType attribute or the supplied default,
 * lets the chosen layout read its content, and then consumes the containing element's end.
 * WriteLayoutXml and Save dispatch the same way for output, and Save also writes the type as an
 * integer ahead of the layout's own data.
 */
using System;
using System.IO;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
    internal class LayoutUtil
    {
        ///<summary>Turns the layout XML into an ILayout-object.</summary>
        internal static ILayout FromXml(string definition, IControlContainer container, ILayout parent, LayoutType defaultLayoutType)
        {
            // A null or empty definition yields no layout rather than an error.
            if (String.IsNullOrEmpty(definition))
                return null;

            ILayout result = null;

            using (var sr = new StringReader(definition))
            using (XmlReader xr = XmlHelper.CreateXmlReader(sr))
            {
                // Positions the reader on the first node before the layout is read.
                xr.Read();
                result = ReadLayoutXml(xr, container, parent, true, true, defaultLayoutType);
            }

            return result;
        }

        internal static ILayout ReadLayoutXml(XmlReader reader, IControlContainer container, ILayout parent, bool readContainingElement, bool readLayoutAttribute, LayoutType defaultLayoutType)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            while (reader.NodeType == XmlNodeType.Whitespace)
                reader.Read();

            ILayout layout;
            LayoutType layoutType = defaultLayoutType;

            if (readLayoutAttribute)
            {
                // The attribute is read while the reader is still on the element, before
                // ReadStartElement moves it off.
                string layoutTypeAttribute = reader.GetAttribute("LayoutType");
                if (!String.IsNullOrEmpty(layoutTypeAttribute))
                    layoutType = (LayoutType)Enum.Parse(typeof(LayoutType), layoutTypeAttribute, true);
            }

            // Recorded before the start tag is consumed, because afterwards the reader sits on the
            // element's content.
            bool isEmptyElement = reader.IsEmptyElement;
            string elementName = reader.Name;

            // Callers pass false when the reader is already positioned on the layout's content.
            if (readContainingElement)
                reader.ReadStartElement();

            switch (layoutType)
            {
                // Any type other than Grid or Section, including Flow, is read as a flow layout.
                default://Flow

                    FlowLayout _flowLayout = new FlowLayout(container, parent);
                    _flowLayout.ReadXml(reader);
                    layout = _flowLayout;
                    break;

                case LayoutType.Grid:

                    var _gridLayout = new GridLayout(container, parent);
                    _gridLayout.ReadXml(reader);
                    layout = _gridLayout;
                    break;

                case LayoutType.Section:

                    var _sectionLayout = new SectionLayout(container, parent);
                    _sectionLayout.ReadXml(reader);
                    layout = _sectionLayout;
                    break;
            }

            // The end tag is consumed only when this call read the start tag and the element had
            // content.
            if (readContainingElement && !isEmptyElement)
            {
                while (reader.NodeType != XmlNodeType.EndElement && reader.Name != elementName)
                    reader.Skip();

                reader.ReadEndElement();
            }

            return layout;
        }

        internal static void WriteLayoutXml(XmlWriter writer, ILayout instance)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            switch (instance.LayoutType)
            {
                default://Flow

                    (instance as FlowLayout).WriteXml(writer);
                    break;

                case LayoutType.Grid:

                    (instance as GridLayout).WriteXml(writer);
                    break;

                case LayoutType.Section:

                    (instance as SectionLayout).WriteXml(writer);
                    break;
            }
        }

        /// <summary>
        /// The match is case-sensitive for the fixed names and for FlowItemType names alike, so
        /// "rows" returns false.
        /// </summary>
        internal static bool IsLayoutElement(string name)
        {
            if (name.Equals("Columns"))
                return true;

            if (name.Equals("Rows"))
                return true;

            if (name.Equals("Sections"))
                return true;

            if (name.Equals("Style"))
                return true;

            if (Enum.IsDefined(typeof(FlowItemType), name))
                return true;

            return false;
        }

        #region Serialization

        internal static void Save(ArchiveX ax, ILayout instance)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            // The type is written as its integer value ahead of the layout data.
            ax.AddInt32((int)instance.LayoutType);

            switch (instance.LayoutType)
            {
                case LayoutType.Flow:

                    (instance as FlowLayout).Save(ax);
                    break;

                case LayoutType.Grid:

                    (instance as GridLayout).Save(ax);
                    break;

                case LayoutType.Section:

                    (instance as SectionLayout).Save(ax);
                    break;
            }
        }

        #endregion
    }
}
