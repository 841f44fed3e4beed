/*
 * Holds five optional Border entries, a default one and one per side, and moves them through a
 * binary archive, XML child elements and a style merge. Load and Save put a presence flag before
 * each entry, in the order default, left, right, top, bottom. ReadXml and WriteXml use child
 * elements named after the entries. Those elements are matched by name, so their order does not
 * matter when reading. MergeStyles builds a new Border for each entry from a default set and a
 * custom set.
 */
using System;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime.Styling
{
    /// <summary>
    /// A collection of border definitions.
    /// </summary>
    internal sealed class Borders
    {
        /// <summary>
        /// Each entry is null when absent, and the getters return the fields as they are without
        /// creating anything.
        /// </summary>
        private Border _default;
        private Border _left;
        private Border _right;
        private Border _top;
        private Border _bottom;

        internal Borders()
        { }

        /// <summary>
        /// Gets the default <see cref="Border"/> information.
        /// </summary>
        public Border Default
        {
            get { return _default; }
        }

        /// <summary>
        /// Gets the left <see cref="Border"/> information.
        /// </summary>
        public Border Left
        {
            get { return _left; }
        }

        /// <summary>
        /// Gets the right <see cref="Border"/> information.
        /// </summary>
        public Border Right
        {
            get { return _right; }
        }

        /// <summary>
        /// Gets the top <see cref="Border"/> information.
        /// </summary>
        public Border Top
        {
            get { return _top; }
        }

        /// <summary>
        /// Gets the bottom <see cref="Border"/> information.
        /// </summary>
        public Border Bottom
        {
            get { return _bottom; }
        }

        /// <summary>
        /// Returns true for a null set, or when each of the five entries is empty by
        /// Border.IsNullOrEmpty. A set whose entries exist but carry nothing therefore still counts
        /// as empty.
        /// </summary>
        internal static bool IsNullOrEmpty(Borders borders)
        {
            if (borders == null) return true;
            return Border.IsNullOrEmpty(borders.Default) &&
                   Border.IsNullOrEmpty(borders.Bottom) &&
                   Border.IsNullOrEmpty(borders.Top) &&
                   Border.IsNullOrEmpty(borders.Left) &&
                   Border.IsNullOrEmpty(borders.Right);
        }

        #region [ Serialization ]

        /// <summary>
        /// Replaces every entry, setting it to null when its presence flag is false. The read order
        /// must match Save exactly, or later entries are read from the wrong bytes.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));

            if (ax.GetBool())
            {
                _default = new Border();
                _default.Load(ax);
            }
            else
                _default = null;

            if (ax.GetBool())
            {
                _left = new Border();
                _left.Load(ax);
            }
            else
                _left = null;

            if (ax.GetBool())
            {
                _right = new Border();
                _right.Load(ax);
            }
            else
                _right = null;

            if (ax.GetBool())
            {
                _top = new Border();
                _top.Load(ax);
            }
            else
                _top = null;

            if (ax.GetBool())
            {
                _bottom = new Border();
                _bottom.Load(ax);
            }
            else
                _bottom = null;
        }

        /// <summary>
        /// For each entry this writes either a true flag followed by the entry, or a false flag
        /// alone, in the same order Load reads them.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));

            if (_default != null)
            {
                ax.AddBool(true);
                _default.Save(ax);
            }
            else
                ax.AddBool(false);

            if (_left != null)
            {
                ax.AddBool(true);
                _left.Save(ax);
            }
            else
                ax.AddBool(false);

            if (_right != null)
            {
                ax.AddBool(true);
                _right.Save(ax);
            }
            else
                ax.AddBool(false);

            if (_top != null)
            {
                ax.AddBool(true);
                _top.Save(ax);
            }
            else
                ax.AddBool(false);

            if (_bottom != null)
            {
                ax.AddBool(true);
                _bottom.Save(ax);
            }
            else
                ax.AddBool(false);
        }

        /// <summary>
        /// Reads the child elements of the current element until its own end tag, which is found by
        /// comparing against the saved name. A known child replaces its entry with a new Border
        /// read from that child. Entries with no matching child keep their earlier value, unlike in
        /// Load. Unknown children are skipped.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            string name = reader.Name;
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            // An empty element has no end tag to read, so the method returns right after consuming
            // it.
            if (isEmpty)
                return;

            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != name)
            {
                // Each Border.ReadXml call must move the reader past its own element, otherwise
                // the loop would meet the same node again.
                switch (reader.Name)
                {
                    case "Default":
                        _default = new Border();
                        _default.ReadXml(reader);
                        break;
                    case "Top":
                        _top = new Border();
                        _top.ReadXml(reader);
                        break;
                    case "Bottom":
                        _bottom = new Border();
                        _bottom.ReadXml(reader);
                        break;
                    case "Left":
                        _left = new Border();
                        _left.ReadXml(reader);
                        break;
                    case "Right":
                        _right = new Border();
                        _right.ReadXml(reader);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only child elements, so the caller opens and closes the enclosing element. An
        /// absent entry produces no element, and ReadXml then leaves that entry as it was.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            if (_default != null)
            {
                writer.WriteStartElement("Default");
                _default.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (_top != null)
            {
                writer.WriteStartElement("Top");
                _top.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (_bottom != null)
            {
                writer.WriteStartElement("Bottom");
                _bottom.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (_left != null)
            {
                writer.WriteStartElement("Left");
                _left.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (_right != null)
            {
                writer.WriteStartElement("Right");
                _right.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion

        /// <summary>
        /// Each entry goes through one of three branches. When both sets have a non-empty value, a
        /// new Border merges the default first and the custom second. When only one set has a
        /// value, that one is passed as the first argument with null as the second. When neither
        /// has one, the entry keeps its current value. For example, a set default Bottom with an
        /// empty custom Bottom fails the first two tests and builds Bottom from the default alone.
        /// </summary>
        internal void MergeStyles(Borders defaultBorders, Borders customBorders)
        {
            // bottom
            if (customBorders != null && defaultBorders != null && !Border.IsNullOrEmpty(defaultBorders.Bottom) && !Border.IsNullOrEmpty(customBorders.Bottom))
            {
                _bottom = new Border();
                _bottom.MergeStyles(defaultBorders.Bottom, customBorders.Bottom);
            }
            else if (customBorders != null && !Border.IsNullOrEmpty(customBorders.Bottom))
            {
                _bottom = new Border();
                _bottom.MergeStyles(customBorders.Bottom, null);
            }
            else if (defaultBorders != null && !Border.IsNullOrEmpty(defaultBorders.Bottom))
            {
                _bottom = new Border();
                _bottom.MergeStyles(defaultBorders.Bottom, null);
            }

            // default
            if (customBorders != null && defaultBorders != null && !Border.IsNullOrEmpty(defaultBorders.Default) && !Border.IsNullOrEmpty(customBorders.Default))
            {
                _default = new Border();
                _default.MergeStyles(defaultBorders.Default, customBorders.Default);
            }
            else if (customBorders != null && !Border.IsNullOrEmpty(customBorders.Default))
            {
                _default = new Border();
                _default.MergeStyles(customBorders.Default, null);
            }
            else if (defaultBorders != null && !Border.IsNullOrEmpty(defaultBorders.Default))
            {
                _default = new Border();
                _default.MergeStyles(defaultBorders.Default, null);
            }

            // left
            if (customBorders != null && defaultBorders != null && !Border.IsNullOrEmpty(defaultBorders.Left) && !Border.IsNullOrEmpty(customBorders.Left))
            {
                _left = new Border();
                _left.MergeStyles(defaultBorders.Left, customBorders.Left);
            }
            else if (customBorders != null && !Border.IsNullOrEmpty(customBorders.Left))
            {
                _left = new Border();
                _left.MergeStyles(customBorders.Left, null);
            }
            else if (defaultBorders != null && !Border.IsNullOrEmpty(defaultBorders.Left))
            {
                _left = new Border();
                _left.MergeStyles(defaultBorders.Left, null);
            }

            // right
            if (customBorders != null && defaultBorders != null && !Border.IsNullOrEmpty(defaultBorders.Right) && !Border.IsNullOrEmpty(customBorders.Right))
            {
                _right = new Border();
                _right.MergeStyles(defaultBorders.Right, customBorders.Right);
            }
            else if (customBorders != null && !Border.IsNullOrEmpty(customBorders.Right))
            {
                _right = new Border();
                _right.MergeStyles(customBorders.Right, null);
            }
            else if (defaultBorders != null && !Border.IsNullOrEmpty(defaultBorders.Right))
            {
                _right = new Border();
                _right.MergeStyles(defaultBorders.Right, null);
            }

            // top
            if (customBorders != null && defaultBorders != null && !Border.IsNullOrEmpty(defaultBorders.Top) && !Border.IsNullOrEmpty(customBorders.Top))
            {
                _top = new Border();
                _top.MergeStyles(defaultBorders.Top, customBorders.Top);
            }
            else if (customBorders != null && !Border.IsNullOrEmpty(customBorders.Top))
            {
                _top = new Border();
                _top.MergeStyles(customBorders.Top, null);
            }
            else if (defaultBorders != null && !Border.IsNullOrEmpty(defaultBorders.Top))
            {
                _top = new Border();
                _top.MergeStyles(defaultBorders.Top, null);
            }
        }
    }
}
