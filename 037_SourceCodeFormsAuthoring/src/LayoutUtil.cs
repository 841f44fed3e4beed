/*
 * Turns layout XML into a layout object and tells layout element names apart. ReadLayoutXml takes
 * the layout kind from an optional LayoutType attribute or a caller-supplied default and can
 * consume the wrapping element. It then builds a FlowLayout, GridLayout or SectionLayout owned by
 * the given object, and that layout reads its own content.
 */
using System;
using System.Reflection;
using System.Xml;

using SourceCode.Framework;

namespace SourceCode.Forms.Authoring
{
    internal static class LayoutUtil
    {
        #region Load
        internal static ILayoutInternal ReadLayoutXml(BaseObject baseObject, XmlReader reader, bool readContainingElement, bool readLayoutAttribute, LayoutType defaultLayoutType)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // The default stays in effect when the attribute is not read, is missing or is empty.
            LayoutType layoutType = defaultLayoutType;
            if (readLayoutAttribute)
            {
                string typeName = reader.GetAttribute("LayoutType");
                if (!String.IsNullOrEmpty(typeName))
                    layoutType = EnumParser<LayoutType>.Parse(typeName, true);
            }

            // Captured before ReadStartElement, because an empty element such as <Layout/> has no
            // end tag to read afterwards; the end check below relies on this flag.
            bool alreadyAtEndElement = reader.IsEmptyElement;
            if (readContainingElement)
                reader.ReadStartElement();

            ILayoutInternal layout;
            switch (layoutType)
            {
                case LayoutType.Flow:
                    layout = new FlowLayout(baseObject);
                    layout.ReadXml(reader);
                    break;
                case LayoutType.Grid:
                    layout = new GridLayout(baseObject);
                    layout.ReadXml(reader);
                    break;
                case LayoutType.Section:
                    layout = new SectionLayout(baseObject);
                    layout.ReadXml(reader);
                    break;
                default:
                    // Any other layout type falls back to a flow layout
                    layout = new FlowLayout(baseObject);
                    layout.ReadXml(reader);
                    break;
            }
            if (readContainingElement && !alreadyAtEndElement)
                reader.ReadEndElement();
            return layout;
        }
        #endregion

        /// <summary>
        /// Matches exactly and case-sensitively against "Columns", "Rows", "Sections", "Style" or
        /// any FlowItemType member name.
        /// </summary>
        internal static bool IsLayoutElement(String name)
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
    }
}
