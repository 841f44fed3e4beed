/*
 * Holds a border's optional style, color and width and carries them through two serialized forms:
 * a binary ArchiveX stream (Load/Save) and XML child elements (ReadXml/WriteXml). Load must read
 * exactly what Save writes: a flag and an int for the style, a string for the color, then a flag
 * and a Unit for the width. WriteXml writes only child elements, while ReadXml consumes the
 * surrounding element too, so the caller writes the wrapper. MergeStyles fills each property from
 * a custom border first and a default border second. IsNullOrEmpty treats a border with none of
 * the three set as empty.
 */
using System;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime.Styling
{
    internal sealed class Border
    {
        /// <summary>
        /// Null means the style was never set, distinct from every enum value.
        /// </summary>
        private BorderStyle? _style;
        private Unit _width;
        private string _color;

        internal Border()
        {
        }

        public BorderStyle? Style { get { return _style; } }

        public string Color { get { return _color; } }

        public Unit Width { get { return _width; } }

        /// <summary>
        /// True for a null border or one with no style, an empty width and a null or empty color;
        /// an empty color string counts as unset.
        /// </summary>
        internal static bool IsNullOrEmpty(Border border)
        {
            if (border == null) return true;

            return !border.Style.HasValue && Unit.IsNullOrEmpty(border.Width) && string.IsNullOrEmpty(border.Color);
        }

        internal void Load(ArchiveX ax)
        {
            if (ax == null)
            {
                throw new ArgumentNullException("ax");
            }

            // A false flag sets the style to null, and a true flag reads the int written by Save
            // and casts it to the enum.
            _style = ax.GetBool() ? (BorderStyle?)ax.GetInt32() : null;
            // The color is read unconditionally because Save always writes it.
            _color = ax.GetString();
            // When the flag is false the existing _width is left untouched, so loading into a
            // reused Border keeps its earlier width.
            if (ax.GetBool())
            {
                _width = new Unit();
                _width.Load(ax);
            }
        }

        internal void Save(ArchiveX ax)
        {
            if (ax == null)
            {
                throw new ArgumentNullException("ax");
            }

            // The flag tells Load whether an int follows, which keeps the two methods reading and
            // writing the same number of values.
            if (_style.HasValue)
            {
                ax.AddBool(true);
                ax.AddInt32((int)_style.Value);
            }
            else
            {
                ax.AddBool(false);
            }
            // Written even when null, matching the unconditional read in Load.
            ax.AddString(_color);
            if (_width != null)
            {
                ax.AddBool(true);
                _width.Save(ax);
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
                throw new ArgumentNullException("reader");
            }

            // The element's own name is remembered so the loop stops at its matching end tag.
            string parentName = reader.Name;
            bool isEmpty = reader.IsEmptyElement;

            // This moves past the start tag; an empty element has no end tag, so it must return
            // before ReadEndElement, leaving all fields unchanged.
            reader.ReadStartElement();

            if (isEmpty)
            {
                // if empty return the default version of this type
                return;
            }

            // Every branch advances the reader, either through ReadElementString or Skip; a branch
            // that did not would loop forever on the same node.
            while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == parentName))
            {
                string propertyName = reader.Name;
                switch (propertyName)
                {
                    case "Style":
                        string style = reader.ReadElementString();
                        // An empty Style element leaves the current style as it was instead of
                        // clearing it.
                        if (string.IsNullOrEmpty(style)) break;
                        // Parsing ignores case, so text in any casing matches the member name;
                        // text matching no member makes Enum.Parse throw ArgumentException.
                        _style = (BorderStyle)Enum.Parse(typeof(BorderStyle), style, true);
                        break;
                    case "Color":
                        _color = reader.ReadElementString();
                        break;
                    case "Width":
                        // The width text is handed to Unit's string constructor for parsing.
                        _width = new Unit(reader.ReadElementString());
                        break;
                    default:
                        // Unknown elements are skipped together with their content, so extra
                        // properties in the XML do not stop the read.
                        reader.Skip();
                        break;
                }
            }

            // Consumes the parent's end tag so the caller's reader sits just after this element.
            reader.ReadEndElement();
        }

        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (_style.HasValue)
            {
                // Writes the enum member name, which the case-insensitive parse in ReadXml reads
                // back.
                writer.WriteElementString("Style", _style.ToString());
            }
            // An empty color string is still written, and only a null color is omitted.
            if (_color != null)
            {
                writer.WriteElementString("Color", _color);
            }
            if (_width != null)
            {
                writer.WriteElementString("Width", _width.ToString());
            }
        }

        /// <summary>
        /// Each property is taken from the custom border if set there, otherwise from the default
        /// border, otherwise the current value stays. For example, custom color "" with default
        /// color "Red" gives "Red", and a style unset on both is left unchanged. The chosen Unit
        /// object is shared by reference with the source border, not copied.
        /// </summary>
        internal void MergeStyles(Border defaultBorder, Border customBorder)
        {
            if (customBorder != null && !String.IsNullOrEmpty(customBorder.Color))
                _color = customBorder.Color;
            else if (defaultBorder != null && !String.IsNullOrEmpty(defaultBorder.Color))
                _color = defaultBorder.Color;

            if (customBorder != null && customBorder.Style.HasValue)
                _style = customBorder.Style;
            else if (defaultBorder != null && defaultBorder.Style.HasValue)
                _style = defaultBorder.Style;

            if (customBorder != null && !Unit.IsNullOrEmpty(customBorder.Width))
                _width = customBorder.Width;
            else if (defaultBorder != null && !Unit.IsNullOrEmpty(defaultBorder.Width))
                _width = defaultBorder.Width;
        }
    }
}
