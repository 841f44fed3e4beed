/*
 * Models a border radius as eight optional lengths, a horizontal and a vertical radius for each
 * corner, and converts it to and from slash-separated shorthand text, XML attributes and a binary
 * archive. The corner, side and All properties are views over those eight values. Their setters
 * write every half they cover, and their getters return a value only when the halves they cover
 * agree. FromString and ToString handle the shorthand. Load and Save keep a fixed field order with
 * presence flags. MergeStyles fills each half from a custom instance first and a default instance
 * second.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime.Styling
{
    internal sealed class BorderRadius
    {
        /// <summary>
        /// These are the eight backing fields, one per corner half, and null means that half was
        /// never given. MergeStyles and the ReadXml attributes overwrite only the halves their
        /// input covers, so earlier values survive those calls. Load, by contrast, replaces all
        /// eight.
        /// </summary>
        private Unit _topLeftHorizontal;
        private Unit _topLeftVertical;

        private Unit _topRightHorizontal;
        private Unit _topRightVertical;

        private Unit _bottomLeftHorizontal;
        private Unit _bottomLeftVertical;

        private Unit _bottomRightHorizontal;
        private Unit _bottomRightVertical;

        internal BorderRadius() { }

        /// <summary>
        /// Parses text as border-radius shorthand. The text must not be null, since FromString
        /// splits it directly.
        /// </summary>
        internal BorderRadius(string text) : this()
        {
            FromString(text);
        }

        #region [ Properties ]

        /// <summary>
        /// The getter returns the shared radius when All is set, otherwise the full shorthand from
        /// ToString, which is null when no half is set. Setting null or empty clears all eight
        /// halves through All. Any other text is parsed on top of the current values.
        /// </summary>
        public string Value
        {
            get { return All != null ? All.ToString() : ToString(); }
            set
            {
                if (string.IsNullOrEmpty(value))
                    All = null;
                else
                    FromString(value);
            }
        }

        /// <summary>
        /// Gives the single radius shared by every corner, or null when any corner differs or is
        /// unset. It is built from the side getters, which in turn compare corners, so it is
        /// non-null only when all four corners match.
        /// </summary>
        public Unit All
        {
            // Returns TopLeftHorizontal as the shared value. A non-null Top implies TopLeft's two
            // halves are equal, so the horizontal half stands for the whole corner.
            get
            {
                // Each side getter is already null unless its two corners agree, so a null Top
                // means the corners differ or are unset.
                if (Top != null && Top == Bottom && Left == Right && Top == Left)
                    return TopLeftHorizontal;
                return null;
            }
            // Stores the same Unit object in all eight halves by way of the four side setters. A
            // null value clears every half, which is how Value's setter resets the radius.
            private set
            {
                Top = value;
                Bottom = value;
                Left = value;
                Right = value;
            }
        }

        /// <summary>
        /// Gives the shared radius of the two left corners. It is non-null only when TopLeft is set
        /// and compares equal to BottomLeft. The setter writes both halves of both left corners.
        /// </summary>
        public Unit Left
        {
            get
            {
                if (TopLeft != null && TopLeft == BottomLeft)
                    return TopLeftVertical;
                return null;
            }
            private set
            {
                TopLeft = value;
                BottomLeft = value;
            }
        }

        /// <summary>
        /// Follows the same rule as Left, applied to the top-right and bottom-right corners.
        /// </summary>
        public Unit Right
        {
            get
            {
                if (TopRight != null && TopRight == BottomRight)
                    return TopRightVertical;
                return null;
            }
            private set
            {
                TopRight = value;
                BottomRight = value;
            }
        }

        /// <summary>
        /// Follows the same rule as Left, applied to the top-left and top-right corners.
        /// </summary>
        public Unit Top
        {
            get
            {
                if (TopLeft != null && TopLeft == TopRight)
                    return TopLeftVertical;
                return null;
            }
            private set
            {
                TopLeft = value;
                TopRight = value;
            }
        }

        /// <summary>
        /// Gives a corner's single radius by calling object.Equals on its two halves: it returns
        /// the vertical half when they are equal and null when they differ. When both halves are
        /// null, Equals is true and the getter returns that null vertical half, so an unset corner
        /// also reads as null. The setter assigns one Unit to both halves.
        /// </summary>
        public Unit TopLeft
        {
            get
            {
                if (object.Equals(TopLeftHorizontal, TopLeftVertical))
                    return TopLeftVertical;
                return null;
            }
            private set
            {
                TopLeftHorizontal = value;
                TopLeftVertical = value;
            }
        }

        /// <summary>
        /// These are the raw half-radius accessors. FromString and ReadXml go through the private
        /// setters, while Load and MergeStyles write the backing fields directly.
        /// </summary>
        public Unit TopLeftHorizontal
        {
            get { return _topLeftHorizontal; }
            private set { _topLeftHorizontal = value; }
        }

        public Unit TopLeftVertical
        {
            get { return _topLeftVertical; }
            private set { _topLeftVertical = value; }
        }

        /// <summary>
        /// Follows the same rule as TopLeft, applied to the top-right corner.
        /// </summary>
        public Unit TopRight
        {
            get
            {
                if (object.Equals(TopRightHorizontal, TopRightVertical))
                    return TopRightVertical;
                return null;
            }
            private set
            {
                TopRightHorizontal = value;
                TopRightVertical = value;
            }
        }

        public Unit TopRightHorizontal
        {
            get { return _topRightHorizontal; }
            private set { _topRightHorizontal = value; }
        }

        public Unit TopRightVertical
        {
            get { return _topRightVertical; }
            private set { _topRightVertical = value; }
        }

        /// <summary>
        /// Follows the same rule as Left, applied to the bottom-left and bottom-right corners.
        /// </summary>
        public Unit Bottom
        {
            get
            {
                if (BottomLeft != null && BottomLeft == BottomRight)
                    return BottomLeftVertical;
                return null;
            }
            private set
            {
                BottomLeft = value;
                BottomRight = value;
            }
        }

        /// <summary>
        /// Follows the same rule as TopLeft, applied to the bottom-left corner.
        /// </summary>
        public Unit BottomLeft
        {
            get
            {
                if (object.Equals(BottomLeftHorizontal, BottomLeftVertical))
                    return BottomLeftVertical;
                return null;
            }
            private set
            {
                BottomLeftHorizontal = value;
                BottomLeftVertical = value;
            }
        }

        public Unit BottomLeftHorizontal
        {
            get { return _bottomLeftHorizontal; }
            private set { _bottomLeftHorizontal = value; }
        }

        public Unit BottomLeftVertical
        {
            get { return _bottomLeftVertical; }
            private set { _bottomLeftVertical = value; }
        }

        /// <summary>
        /// Follows the same rule as TopLeft, applied to the bottom-right corner.
        /// </summary>
        public Unit BottomRight
        {
            get
            {
                if (object.Equals(BottomRightHorizontal, BottomRightVertical))
                    return BottomRightVertical;
                return null;
            }
            private set
            {
                BottomRightHorizontal = value;
                BottomRightVertical = value;
            }
        }

        public Unit BottomRightHorizontal
        {
            get { return _bottomRightHorizontal; }
            private set { _bottomRightHorizontal = value; }
        }

        public Unit BottomRightVertical
        {
            get { return _bottomRightVertical; }
            private set { _bottomRightVertical = value; }
        }

        #endregion

        #region [ Serialization ]

        /// <summary>
        /// Restores the eight halves in the exact order Save writes them: top-left, top-right,
        /// bottom-left, bottom-right, with horizontal before vertical. Every field is replaced, and
        /// it is set to null wherever the archive's presence flag is false. Changing this order
        /// breaks reading of archives written by Save.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));

            _topLeftHorizontal = LoadArchiveXUnitItem(ax);
            _topLeftVertical = LoadArchiveXUnitItem(ax);

            _topRightHorizontal = LoadArchiveXUnitItem(ax);
            _topRightVertical = LoadArchiveXUnitItem(ax);

            _bottomLeftHorizontal = LoadArchiveXUnitItem(ax);
            _bottomLeftVertical = LoadArchiveXUnitItem(ax);

            _bottomRightHorizontal = LoadArchiveXUnitItem(ax);
            _bottomRightVertical = LoadArchiveXUnitItem(ax);
        }

        /// <summary>
        /// Reads one presence flag, and a Unit follows in the archive only when that flag is true.
        /// A null half therefore occupies a single boolean.
        /// </summary>
        private Unit LoadArchiveXUnitItem(ArchiveX ax)
        {
            Unit unit = null;
            if (ax.GetBool())
            {
                unit = new Unit();
                unit.Load(ax);
            }

            return unit;
        }

        /// <summary>
        /// Writes the halves in the same order Load reads them, so the two methods must change
        /// together.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));

            SaveArchiveXUnitItem(ax, _topLeftHorizontal);
            SaveArchiveXUnitItem(ax, _topLeftVertical);

            SaveArchiveXUnitItem(ax, _topRightHorizontal);
            SaveArchiveXUnitItem(ax, _topRightVertical);

            SaveArchiveXUnitItem(ax, _bottomLeftHorizontal);
            SaveArchiveXUnitItem(ax, _bottomLeftVertical);

            SaveArchiveXUnitItem(ax, _bottomRightHorizontal);
            SaveArchiveXUnitItem(ax, _bottomRightVertical);
        }

        /// <summary>
        /// For a null half this writes false and nothing more. Otherwise it writes true followed by
        /// the Unit's own data, matching LoadArchiveXUnitItem.
        /// </summary>
        private void SaveArchiveXUnitItem(ArchiveX ax, Unit unit)
        {
            if (unit != null)
            {
                ax.AddBool(true);
                unit.Save(ax);
            }
            else
                ax.AddBool(false);
        }

        /// <summary>
        /// Reads radius attributes from the current element, then an optional shorthand from its
        /// first child element. Attributes are applied in document order through the property
        /// setters, so a later attribute overrides the halves an earlier one covered. For example,
        /// All followed by TopLeft gives the top-left corner the TopLeft value and the other three
        /// corners the All value. Unknown attributes are ignored.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "All":
                            // Each attribute gets its own new Unit. A side or All setter stores
                            // that one object in every half it covers.
                            All = new Unit(reader.Value);
                            break;
                        case "Top":
                            Top = new Unit(reader.Value);
                            break;
                        case "Bottom":
                            Bottom = new Unit(reader.Value);
                            break;
                        case "Left":
                            Left = new Unit(reader.Value);
                            break;
                        case "Right":
                            Right = new Unit(reader.Value);
                            break;
                        case "TopLeft":
                            TopLeft = new Unit(reader.Value);
                            break;
                        case "TopRight":
                            TopRight = new Unit(reader.Value);
                            break;
                        case "BottomLeft":
                            BottomLeft = new Unit(reader.Value);
                            break;
                        case "BottomRight":
                            BottomRight = new Unit(reader.Value);
                            break;
                        case "TopLeftHorizontal":
                            TopLeftHorizontal = new Unit(reader.Value);
                            break;
                        case "TopLeftVertical":
                            TopLeftVertical = new Unit(reader.Value);
                            break;
                        case "TopRightHorizontal":
                            TopRightHorizontal = new Unit(reader.Value);
                            break;
                        case "TopRightVertical":
                            TopRightVertical = new Unit(reader.Value);
                            break;
                        case "BottomLeftHorizontal":
                            BottomLeftHorizontal = new Unit(reader.Value);
                            break;
                        case "BottomLeftVertical":
                            BottomLeftVertical = new Unit(reader.Value);
                            break;
                        case "BottomRightHorizontal":
                            BottomRightHorizontal = new Unit(reader.Value);
                            break;
                        case "BottomRightVertical":
                            BottomRightVertical = new Unit(reader.Value);
                            break;
                    }
                } while (reader.MoveToNextAttribute());

                // Moves the reader back to the element, so that Name and IsEmptyElement below
                // describe the element rather than the last attribute read.
                reader.MoveToElement();
            }

            // The element's name is kept so the skip loop below can recognise this element's own
            // end tag.
            string name = reader.Name;
            // An empty element has no end tag, so ReadStartElement alone consumes it and the
            // method must return before looking for content.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (isEmpty)
                return;

            // Takes the text of the first child element and parses it as shorthand over whatever
            // the attributes set. An empty child yields an empty string, which through Value
            // clears all eight halves, including those set by attributes.
            string style = reader.ReadElementString();
            Value = style;

            // Skips any further children until the end tag whose name matches this element.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != name)
            {
                reader.Skip();
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes attributes only, so the caller must already have opened the element and not yet
        /// written any child content. It chooses the shortest form ReadXml accepts: All when the
        /// radius is uniform, otherwise for each corner either its single value or whichever of its
        /// halves are set. Side attributes are never written. For example, top-left halves both 4,
        /// top-right horizontal 4 and vertical 2, and bottom corners unset produce only the
        /// TopLeft, TopRightHorizontal and TopRightVertical attributes.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            if (All != null)
                writer.WriteAttributeString("All", All.ToString());
            else
            {
                if (TopLeft != null)
                    writer.WriteAttributeString("TopLeft", TopLeft.ToString());
                else
                {
                    if (TopLeftHorizontal != null)
                        writer.WriteAttributeString("TopLeftHorizontal", TopLeftHorizontal.ToString());
                    if (TopLeftVertical != null)
                        writer.WriteAttributeString("TopLeftVertical", TopLeftVertical.ToString());
                }

                if (TopRight != null)
                    writer.WriteAttributeString("TopRight", TopRight.ToString());
                else
                {
                    if (TopRightHorizontal != null)
                        writer.WriteAttributeString("TopRightHorizontal", TopRightHorizontal.ToString());
                    if (TopRightVertical != null)
                        writer.WriteAttributeString("TopRightVertical", TopRightVertical.ToString());
                }

                if (BottomLeft != null)
                    writer.WriteAttributeString("BottomLeft", BottomLeft.ToString());
                else
                {
                    if (BottomLeftHorizontal != null)
                        writer.WriteAttributeString("BottomLeftHorizontal", BottomLeftHorizontal.ToString());
                    if (BottomLeftVertical != null)
                        writer.WriteAttributeString("BottomLeftVertical", BottomLeftVertical.ToString());
                }

                if (BottomRight != null)
                    writer.WriteAttributeString("BottomRight", BottomRight.ToString());
                else
                {
                    if (BottomRightHorizontal != null)
                        writer.WriteAttributeString("BottomRightHorizontal", BottomRightHorizontal.ToString());
                    if (BottomRightVertical != null)
                        writer.WriteAttributeString("BottomRightVertical", BottomRightVertical.ToString());
                }
            }
        }

        #endregion

        /// <summary>
        /// Fills each of the eight halves from customBorderRadius when it has a value by
        /// Unit.IsNullOrEmpty, else from defaultBorderRadius, else leaves the current field
        /// unchanged. Either argument may be null. For example, a custom top-left horizontal of 6
        /// with a default of 4 gives 6, while an empty custom value with a default of 4 gives 4.
        /// </summary>
        internal void MergeStyles(BorderRadius defaultBorderRadius, BorderRadius customBorderRadius)
        {
            if (customBorderRadius != null && !Unit.IsNullOrEmpty(customBorderRadius.TopLeftHorizontal))
                _topLeftHorizontal = customBorderRadius.TopLeftHorizontal;
            else if (defaultBorderRadius != null && !Unit.IsNullOrEmpty(defaultBorderRadius.TopLeftHorizontal))
                _topLeftHorizontal = defaultBorderRadius.TopLeftHorizontal;

            if (customBorderRadius != null && !Unit.IsNullOrEmpty(customBorderRadius.TopLeftVertical))
                _topLeftVertical = customBorderRadius.TopLeftVertical;
            else if (defaultBorderRadius != null && !Unit.IsNullOrEmpty(defaultBorderRadius.TopLeftVertical))
                _topLeftVertical = defaultBorderRadius.TopLeftVertical;

            if (customBorderRadius != null && !Unit.IsNullOrEmpty(customBorderRadius.TopRightVertical))
                _topRightVertical = customBorderRadius.TopRightVertical;
            else if (defaultBorderRadius != null && !Unit.IsNullOrEmpty(defaultBorderRadius.TopRightVertical))
                _topRightVertical = defaultBorderRadius.TopRightVertical;

            if (customBorderRadius != null && !Unit.IsNullOrEmpty(customBorderRadius.TopRightHorizontal))
                _topRightHorizontal = customBorderRadius.TopRightHorizontal;
            else if (defaultBorderRadius != null && !Unit.IsNullOrEmpty(defaultBorderRadius.TopRightHorizontal))
                _topRightHorizontal = defaultBorderRadius.TopRightHorizontal;

            if (customBorderRadius != null && !Unit.IsNullOrEmpty(customBorderRadius.BottomLeftHorizontal))
                _bottomLeftHorizontal = customBorderRadius.BottomLeftHorizontal;
            else if (defaultBorderRadius != null && !Unit.IsNullOrEmpty(defaultBorderRadius.BottomLeftHorizontal))
                _bottomLeftHorizontal = defaultBorderRadius.BottomLeftHorizontal;

            if (customBorderRadius != null && !Unit.IsNullOrEmpty(customBorderRadius.BottomLeftVertical))
                _bottomLeftVertical = customBorderRadius.BottomLeftVertical;
            else if (defaultBorderRadius != null && !Unit.IsNullOrEmpty(defaultBorderRadius.BottomLeftVertical))
                _bottomLeftVertical = defaultBorderRadius.BottomLeftVertical;

            if (customBorderRadius != null && !Unit.IsNullOrEmpty(customBorderRadius.BottomRightVertical))
                _bottomRightVertical = customBorderRadius.BottomRightVertical;
            else if (defaultBorderRadius != null && !Unit.IsNullOrEmpty(defaultBorderRadius.BottomRightVertical))
                _bottomRightVertical = defaultBorderRadius.BottomRightVertical;

            if (customBorderRadius != null && !Unit.IsNullOrEmpty(customBorderRadius.BottomRightHorizontal))
                _bottomRightHorizontal = customBorderRadius.BottomRightHorizontal;
            else if (defaultBorderRadius != null && !Unit.IsNullOrEmpty(defaultBorderRadius.BottomRightHorizontal))
                _bottomRightHorizontal = defaultBorderRadius.BottomRightHorizontal;
        }

        public override string ToString()
        {
            return ToString(CultureInfo.CurrentCulture);
        }


        private string ToString(CultureInfo culture)
        {
            return ToString(culture as IFormatProvider);
        }

        /// <summary>
        /// Builds the shorthand in three stages and keeps the first that yields text. The first
        /// stage is All alone. The second is one value per corner when every corner's halves are
        /// equal. The third is the horizontal list, a slash, and then the vertical list. The result
        /// is null when no half is set.
        /// </summary>
        private string ToString(IFormatProvider formatProvider)
        {
            string value = null;

            if (All != null)
                value = All.ToString();

            // The per-corner form needs TopLeft to be set and every other corner to have equal
            // halves. A corner with both halves null counts as equal and ends the list. For
            // example, top-left both 4, top-right both 8 and bottom corners unset give the 4 and 8
            // values separated by a space, and the null bottom-right stops the list there.
            if (string.IsNullOrEmpty(value) && TopLeft != null
                && object.Equals(TopRightHorizontal, TopRightVertical)
                && object.Equals(BottomRightHorizontal, BottomRightVertical)
                && object.Equals(BottomLeftHorizontal, BottomLeftVertical))
            {
                value = TopLeft.ToString();

                // Values run from top-left through top-right and bottom-right to bottom-left, and
                // they stop at the first unset corner. FromString assigns values by position, so
                // any value after a gap would land on the wrong corner.
                if (TopRight != null)
                {
                    value += string.Format(" {0}", TopRight);
                    if (BottomRight != null)
                    {
                        value += string.Format(" {0}", BottomRight);
                        if (BottomLeft != null)
                            value += string.Format(" {0}", BottomLeft);
                    }
                }
            }

            // This fallback applies when halves differ. It lists the horizontal values, then the
            // vertical values after a slash, each list in corner order and cut off at its first
            // null. For example, top-left horizontal 4 and vertical 2 with the other corners unset
            // give the 4, then the slash, then the 2.
            if (string.IsNullOrEmpty(value))
            {
                if (TopLeftHorizontal != null)
                {
                    value = TopLeftHorizontal.ToString();

                    if (TopRightHorizontal != null)
                    {
                        value += string.Format(" {0}", TopRightHorizontal);
                        if (BottomRightHorizontal != null)
                        {
                            value += string.Format(" {0}", BottomRightHorizontal);
                            if (BottomLeftHorizontal != null)
                                value += string.Format(" {0}", BottomLeftHorizontal);
                        }
                    }
                }

                if (TopLeftVertical != null)
                {
                    // The slash is appended to whatever the horizontal list produced, so if
                    // TopLeftHorizontal is null the result begins with the slash.
                    value += string.Format("/ {0}", TopLeftVertical.ToString());

                    if (TopRightVertical != null)
                    {
                        value += string.Format(" {0}", TopRightVertical);
                        if (BottomRightVertical != null)
                        {
                            value += string.Format(" {0}", BottomRightVertical);
                            if (BottomLeftVertical != null)
                                value += string.Format(" {0}", BottomLeftVertical);
                        }
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Creates a new instance from shorthand text, and value must not be null.
        /// </summary>
        public static BorderRadius Parse(string value)
        {
            return new BorderRadius(value);
        }

        /// <summary>
        /// Splits the text on the slash into a horizontal list and an optional vertical list. Each
        /// list is then split on single spaces into positional values for top-left, top-right,
        /// bottom-right and bottom-left. Halves beyond a list's length keep their earlier values.
        /// </summary>
        private void FromString(string str)
        {
            var v = str.Split('/');
            if (v.Length >= 1)
            {
                // Trim removes the spaces around the slash, so they do not become empty leading or
                // trailing entries.
                var h = v[0].Trim().Split(' ');

                if (h.Length >= 1)
                    TopLeftHorizontal = new Unit(h[0]);

                if (h.Length >= 2)
                    TopRightHorizontal = new Unit(h[1]);

                if (h.Length >= 3)
                    BottomRightHorizontal = new Unit(h[2]);

                if (h.Length >= 4)
                    BottomLeftHorizontal = new Unit(h[3]);
            }

            if (v.Length >= 2)
            {
                var vv = v[1].Trim().Split(' ');

                if (vv.Length >= 1)
                    TopLeftVertical = new Unit(vv[0]);

                if (vv.Length >= 2)
                    TopRightVertical = new Unit(vv[1]);

                if (vv.Length >= 3)
                    BottomRightVertical = new Unit(vv[2]);

                if (vv.Length >= 4)
                    BottomLeftVertical = new Unit(vv[3]);
            }
            else
            {
                // Without a slash, each vertical half takes the same Unit object as its horizontal
                // half, so the corner getters see equal halves. For example, text of "4px 8px"
                // sets the top-left halves to 4px and the top-right halves to 8px. The bottom
                // verticals are copied from whatever bottom horizontals were already there.
                TopLeftVertical = TopLeftHorizontal;
                TopRightVertical = TopRightHorizontal;
                BottomRightVertical = BottomRightHorizontal;
                BottomLeftVertical = BottomLeftHorizontal;
            }
        }
    }
}
