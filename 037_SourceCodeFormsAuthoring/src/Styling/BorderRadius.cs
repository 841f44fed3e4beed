/*
 * Holds the eight radii of a box's corners, one horizontal and one vertical Unit for each of
 * top-left, top-right, bottom-right and bottom-left. It converts them to and from a
 * space-separated text form, XML attributes and the framework's property-bag persistence. Only the
 * eight backing fields hold state. Every other property (All, Top, Left, TopLeft and so on) is
 * worked out from them on read and writes through to them on set. The text form lists the
 * horizontal radii clockwise from top-left, then optionally a slash and the vertical radii in the
 * same order. FromString parses that text, ToString emits the most compact form it can, and Value
 * joins the two with lenient error handling.
 */
using System;
using System.Xml;
using SourceCode.Framework;

namespace SourceCode.Forms.Authoring.Styling
{
    /// <summary>
    /// Derives from BaseObject, so each raw radius change goes through OnNotifyPropertyChanged and
    /// the object takes part in the base class's load, save, clone and dispose cycle.
    /// </summary>
    public sealed class BorderRadius : BaseObject
    {
        /// <summary>
        /// Backing store for the eight radii, where null means the radius is not set. Composite
        /// properties keep no state of their own, so these fields are the only data saved, cloned
        /// and disposed.
        /// </summary>
        private Unit _topLeftHorizontal, _topLeftVertical;
        private Unit _topRightHorizontal, _topRightVertical;
        private Unit _bottomLeftHorizontal, _bottomLeftVertical;
        private Unit _bottomRightHorizontal, _bottomRightVertical;

        public BorderRadius() { }
        /// <summary>
        /// Parses through FromString directly. Unlike the Value setter, any FormatException raised
        /// while parsing reaches the caller, and a null text fails in string.Split.
        /// </summary>
        public BorderRadius(string text)
            : this()
        {
            FromString(text);
        }

        #region Simplified

        /// <summary>
        /// Reads as the single shared radius when every corner agrees, otherwise as the full
        /// ToString form, which is null when no radius is set.
        /// </summary>
        public string Value
        {
            get
            {
                return All != null ? All.ToString() : ToString();
            }
            set
            {
                // Null or empty text clears all eight radii through the All setter.
                if (string.IsNullOrEmpty(value))
                {
                    All = null;
                }
                else
                {
                    // If parsing throws FormatException partway through, any fields FromString had
                    // already assigned are cleared along with the rest, so no half-parsed value
                    // remains.
                    try
                    {
                        FromString(value);
                    }
                    catch (FormatException)
                    {
                        All = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns TopLeftHorizontal only when all four sides read as equal non-null Units, which
        /// requires every corner to be uniform; otherwise it returns null. Setting goes through
        /// Top, Bottom, Left and Right, so each corner is assigned twice and all eight fields end
        /// up referring to the same Unit instance. A null value clears them all.
        /// </summary>
        public Unit All
        {
            get
            {
                if (Top != null && Top == Bottom && Left == Right && Top == Left) return TopLeftHorizontal;
                return null;
            }
            set
            {
                Top = value;
                Bottom = value;
                Left = value;
                Right = value;
            }
        }

        /// <summary>
        /// Reads as the shared vertical radius of the two left corners when both corners are
        /// uniform and compare equal with Unit's == operator. Setting assigns both radii of both
        /// left corners.
        /// </summary>
        public Unit Left
        {
            get
            {
                if (TopLeft != null && TopLeft == BottomLeft) return TopLeftVertical;
                return null;
            }
            set
            {
                TopLeft = value;
                BottomLeft = value;
            }
        }

        /// <summary>
        /// Same rule as Left, applied to the top-right and bottom-right corners.
        /// </summary>
        public Unit Right
        {
            get
            {
                if (TopRight != null && TopRight == BottomRight) return TopRightVertical;
                return null;
            }
            set
            {
                TopRight = value;
                BottomRight = value;
            }
        }

        /// <summary>
        /// Reads as the top-left vertical radius when both top corners are uniform and compare
        /// equal with Unit's == operator. Setting assigns both radii of both top corners.
        /// </summary>
        public Unit Top
        {
            get
            {
                if (TopLeft != null && TopLeft == TopRight) return TopLeftVertical;
                return null;
            }
            set
            {
                TopLeft = value;
                TopRight = value;
            }
        }

        /// <summary>
        /// A corner reads as one value only when its horizontal radius is non-null and Equals its
        /// vertical radius. For example, a horizontal a with a different vertical b reads as null,
        /// which tells WriteXml and ToString to emit the two radii separately.
        /// </summary>
        public Unit TopLeft
        {
            get
            {
                if (TopLeftHorizontal != null && TopLeftHorizontal.Equals(TopLeftVertical)) return TopLeftVertical;
                return null;
            }
            set
            {
                TopLeftHorizontal = value;
                TopLeftVertical = value;
            }
        }

        /// <summary>
        /// Every write to a corner, a side or All ends in one of these raw setters, which route the
        /// change through OnNotifyPropertyChanged under their own property name.
        /// </summary>
        public Unit TopLeftHorizontal
        {
            get { return _topLeftHorizontal; }
            set { OnNotifyPropertyChanged("TopLeftHorizontal", ref _topLeftHorizontal, value); }
        }

        public Unit TopLeftVertical
        {
            get { return _topLeftVertical; }
            set { OnNotifyPropertyChanged("TopLeftVertical", ref _topLeftVertical, value); }
        }

        public Unit TopRight
        {
            get
            {
                if (TopRightHorizontal != null && TopRightHorizontal.Equals(TopRightVertical)) return TopRightVertical;
                return null;
            }
            set
            {
                TopRightHorizontal = value;
                TopRightVertical = value;
            }
        }

        public Unit TopRightHorizontal
        {
            get { return _topRightHorizontal; }
            set { OnNotifyPropertyChanged("TopRightHorizontal", ref _topRightHorizontal, value); }
        }

        public Unit TopRightVertical
        {
            get { return _topRightVertical; }
            set { OnNotifyPropertyChanged("TopRightVertical", ref _topRightVertical, value); }
        }

        /// <summary>
        /// Same rule as Top, applied to the two bottom corners and reading the bottom-left vertical
        /// radius.
        /// </summary>
        public Unit Bottom
        {
            get
            {
                if (BottomLeft != null && BottomLeft == BottomRight) return BottomLeftVertical;
                return null;
            }
            set
            {
                BottomLeft = value;
                BottomRight = value;
            }
        }

        public Unit BottomLeft
        {
            get
            {
                if (BottomLeftHorizontal != null && BottomLeftHorizontal.Equals(BottomLeftVertical)) return BottomLeftVertical;
                return null;
            }
            set
            {
                BottomLeftHorizontal = value;
                BottomLeftVertical = value;
            }
        }

        public Unit BottomLeftHorizontal
        {
            get { return _bottomLeftHorizontal; }
            set { OnNotifyPropertyChanged("BottomLeftHorizontal", ref _bottomLeftHorizontal, value); }
        }

        public Unit BottomLeftVertical
        {
            get { return _bottomLeftVertical; }
            set { OnNotifyPropertyChanged("BottomLeftVertical", ref _bottomLeftVertical, value); }
        }

        public Unit BottomRight
        {
            get
            {
                if (BottomRightHorizontal != null && BottomRightHorizontal.Equals(BottomRightVertical)) return BottomRightVertical;
                return null;
            }
            set
            {
                BottomRightHorizontal = value;
                BottomRightVertical = value;
            }
        }

        public Unit BottomRightHorizontal
        {
            get { return _bottomRightHorizontal; }
            set { OnNotifyPropertyChanged("BottomRightHorizontal", ref _bottomRightHorizontal, value); }
        }

        public Unit BottomRightVertical
        {
            get { return _bottomRightVertical; }
            set { OnNotifyPropertyChanged("BottomRightVertical", ref _bottomRightVertical, value); }
        }

        #endregion

        /// <summary>
        /// True when each of the eight fields is either unset or a Unit that reports IsEmpty, so an
        /// object with every radius null counts as empty.
        /// </summary>
        internal bool IsEmpty
        {
            get
            {
                return
                    (_topLeftHorizontal == null || _topLeftHorizontal.IsEmpty) &&
                    (_topLeftVertical == null || _topLeftVertical.IsEmpty) &&
                    (_topRightHorizontal == null || _topRightHorizontal.IsEmpty) &&
                    (_topRightVertical == null || _topRightVertical.IsEmpty) &&
                    (_bottomLeftHorizontal == null || _bottomLeftHorizontal.IsEmpty) &&
                    (_bottomLeftVertical == null || _bottomLeftVertical.IsEmpty) &&
                    (_bottomRightHorizontal == null || _bottomRightHorizontal.IsEmpty) &&
                    (_bottomRightVertical == null || _bottomRightVertical.IsEmpty);
            }
        }

        #region XML Serialization

        /// <summary>
        /// Reads the attributes first, then any text content of the element. Text is applied after
        /// the attributes, so the radii it sets take precedence over attribute values.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
            if (reader == null) throw new ArgumentNullException("reader");

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    // Attributes apply in document order, and composite names write several
                    // fields, so a later attribute wins where two overlap. For example, All
                    // followed by TopLeftVertical leaves every radius at the All value except the
                    // top-left vertical one.
                    switch (reader.Name)
                    {
                        // Simplified
                        case "All": All = new Unit(reader.Value); break;
                        case "Top": Top = new Unit(reader.Value); break;
                        case "Bottom": Bottom = new Unit(reader.Value); break;
                        case "Left": Left = new Unit(reader.Value); break;
                        case "Right": Right = new Unit(reader.Value); break;

                        case "TopLeft": TopLeft = new Unit(reader.Value); break;
                        case "TopRight": TopRight = new Unit(reader.Value); break;
                        case "BottomLeft": BottomLeft = new Unit(reader.Value); break;
                        case "BottomRight": BottomRight = new Unit(reader.Value); break;

                        case "TopLeftHorizontal": TopLeftHorizontal = new Unit(reader.Value); break;
                        case "TopLeftVertical": TopLeftVertical = new Unit(reader.Value); break;

                        case "TopRightHorizontal": TopRightHorizontal = new Unit(reader.Value); break;
                        case "TopRightVertical": TopRightVertical = new Unit(reader.Value); break;

                        case "BottomLeftHorizontal": BottomLeftHorizontal = new Unit(reader.Value); break;
                        case "BottomLeftVertical": BottomLeftVertical = new Unit(reader.Value); break;

                        case "BottomRightHorizontal": BottomRightHorizontal = new Unit(reader.Value); break;
                        case "BottomRightVertical": BottomRightVertical = new Unit(reader.Value); break;

                        // Names not listed above are passed to the base class's ReadXmlAttribute.
                        default: ReadXmlAttribute(reader); break;
                    }
                }
                while (reader.MoveToNextAttribute());
                // Returns from the attribute list to the element node, so the name and empty flag
                // below describe the element itself.
                reader.MoveToElement();
            }

            // Captured before ReadStartElement, which moves the reader past the element and
            // changes both Name and IsEmptyElement.
            var xmlElement = reader.Name;
            var xmlIsElementEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();

            // A self-closing element has no content or end tag, so its attributes are the whole
            // value.
            if (xmlIsElementEmpty) return;
            var xmlText = reader.ReadString();

            // An element with separate start and end tags but no text yields an empty string here.
            // The Value setter treats that as clearing all eight radii, including those set from
            // attributes, and unparsable text likewise clears them.
            Value = xmlText;

            // Skips any remaining child nodes up to this element's own end tag, so the reader is
            // left just after that tag.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != xmlElement)
            {
                reader.Skip();
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only attributes, onto an element the caller has already opened. It writes All
        /// when everything is uniform; otherwise, for each corner, it writes either one corner
        /// attribute or that corner's separate horizontal and vertical attributes. Side attributes
        /// such as Top are never written, although ReadXml accepts them, and unset radii produce no
        /// attribute.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
            if (writer == null) throw new ArgumentNullException("writer");

            // Simplified properties
            if (All != null)
            {
                writer.WriteAttributeString("All", All.ToString());
            }
            else
            {
                // Headers
                if (TopLeft != null) writer.WriteAttributeString("TopLeft", TopLeft.ToString());
                else
                {
                    if (TopLeftHorizontal != null) writer.WriteAttributeString("TopLeftHorizontal", TopLeftHorizontal.ToString());
                    if (TopLeftVertical != null) writer.WriteAttributeString("TopLeftVertical", TopLeftVertical.ToString());
                }

                if (TopRight != null) writer.WriteAttributeString("TopRight", TopRight.ToString());
                else
                {
                    if (TopRightHorizontal != null) writer.WriteAttributeString("TopRightHorizontal", TopRightHorizontal.ToString());
                    if (TopRightVertical != null) writer.WriteAttributeString("TopRightVertical", TopRightVertical.ToString());
                }

                // Footers
                if (BottomLeft != null) writer.WriteAttributeString("BottomLeft", BottomLeft.ToString());
                else
                {
                    if (BottomLeftHorizontal != null) writer.WriteAttributeString("BottomLeftHorizontal", BottomLeftHorizontal.ToString());
                    if (BottomLeftVertical != null) writer.WriteAttributeString("BottomLeftVertical", BottomLeftVertical.ToString());
                }

                if (BottomRight != null) writer.WriteAttributeString("BottomRight", BottomRight.ToString());
                else
                {
                    if (BottomRightHorizontal != null) writer.WriteAttributeString("BottomRightHorizontal", BottomRightHorizontal.ToString());
                    if (BottomRightVertical != null) writer.WriteAttributeString("BottomRightVertical", BottomRightVertical.ToString());
                }
            }

            WriteXmlAttributes(writer);
        }

        #endregion

        #region PesistableObject

        protected override System.Collections.IEnumerable ContainedList => null;

        /// <summary>
        /// Restores only the eight raw radii, each only when it was saved, so radii absent from
        /// content keep their current values.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("TopLeftHorizontal")) TopLeftHorizontal = (Unit)content.GetPropertyAsPersistableObject("TopLeftHorizontal");
            if (content.HasProperty("TopLeftVertical")) TopLeftVertical = (Unit)content.GetPropertyAsPersistableObject("TopLeftVertical");

            if (content.HasProperty("TopRightHorizontal")) TopRightHorizontal = (Unit)content.GetPropertyAsPersistableObject("TopRightHorizontal");
            if (content.HasProperty("TopRightVertical")) TopRightVertical = (Unit)content.GetPropertyAsPersistableObject("TopRightVertical");

            if (content.HasProperty("BottomLeftHorizontal")) BottomLeftHorizontal = (Unit)content.GetPropertyAsPersistableObject("BottomLeftHorizontal");
            if (content.HasProperty("BottomLeftVertical")) BottomLeftVertical = (Unit)content.GetPropertyAsPersistableObject("BottomLeftVertical");

            if (content.HasProperty("BottomRightHorizontal")) BottomRightHorizontal = (Unit)content.GetPropertyAsPersistableObject("BottomRightHorizontal");
            if (content.HasProperty("BottomRightVertical")) BottomRightVertical = (Unit)content.GetPropertyAsPersistableObject("BottomRightVertical");
        }

        /// <summary>
        /// Saves the raw radii rather than composite forms and skips null ones, so OnLoad can
        /// restore any mix of uniform and elliptical corners.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (TopLeftHorizontal != null) content.SetProperty("TopLeftHorizontal", TopLeftHorizontal);
            if (TopLeftVertical != null) content.SetProperty("TopLeftVertical", TopLeftVertical);

            if (TopRightHorizontal != null) content.SetProperty("TopRightHorizontal", TopRightHorizontal);
            if (TopRightVertical != null) content.SetProperty("TopRightVertical", TopRightVertical);

            if (BottomLeftHorizontal != null) content.SetProperty("BottomLeftHorizontal", BottomLeftHorizontal);
            if (BottomLeftVertical != null) content.SetProperty("BottomLeftVertical", BottomLeftVertical);

            if (BottomRightHorizontal != null) content.SetProperty("BottomRightHorizontal", BottomRightHorizontal);
            if (BottomRightVertical != null) content.SetProperty("BottomRightVertical", BottomRightVertical);
        }

        /// <summary>
        /// Each radius set here is replaced in the copy by its own clone. Radii that share one Unit
        /// instance here, for example after an All assignment, get separate instances in the clone.
        /// </summary>
        public override T Clone<T>()
        {
            var clone = base.Clone<BorderRadius>();

            if (TopLeftHorizontal != null) clone.TopLeftHorizontal = TopLeftHorizontal.Clone<Unit>();
            if (TopLeftVertical != null) clone.TopLeftVertical = TopLeftVertical.Clone<Unit>();

            if (TopRightHorizontal != null) clone.TopRightHorizontal = TopRightHorizontal.Clone<Unit>();
            if (TopRightVertical != null) clone.TopRightVertical = TopRightVertical.Clone<Unit>();

            if (BottomLeftHorizontal != null) clone.BottomLeftHorizontal = BottomLeftHorizontal.Clone<Unit>();
            if (BottomLeftVertical != null) clone.BottomLeftVertical = BottomLeftVertical.Clone<Unit>();

            if (BottomRightHorizontal != null) clone.BottomRightHorizontal = BottomRightHorizontal.Clone<Unit>();
            if (BottomRightVertical != null) clone.BottomRightVertical = BottomRightVertical.Clone<Unit>();

            return clone as T;
        }

        /// <summary>
        /// When disposing, each set Unit is disposed. In either case all eight fields are then
        /// cleared and the base class runs last, while the IsDisposed guard keeps a repeat call
        /// from redoing the field work.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    if (_topLeftHorizontal != null) _topLeftHorizontal.Dispose();
                    if (_bottomRightVertical != null) _bottomRightVertical.Dispose();
                    if (_bottomRightHorizontal != null) _bottomRightHorizontal.Dispose();
                    if (_bottomLeftVertical != null) _bottomLeftVertical.Dispose();
                    if (_bottomLeftHorizontal != null) _bottomLeftHorizontal.Dispose();
                    if (_topRightVertical != null) _topRightVertical.Dispose();
                    if (_topRightHorizontal != null) _topRightHorizontal.Dispose();
                    if (_topLeftVertical != null) _topLeftVertical.Dispose();
                }

                // Properties
                _topLeftHorizontal = null;
                _topLeftVertical = null;

                _topRightHorizontal = null;
                _topRightVertical = null;

                _bottomLeftHorizontal = null;
                _bottomLeftVertical = null;

                _bottomRightHorizontal = null;
                _bottomRightVertical = null;
            }

            base.Dispose(disposing);
        }

        #endregion

        #region String Serialization

        /// <summary>
        /// Formats using the current culture, through the two private overloads below.
        /// </summary>
        public override string ToString()
        {
            return ToString(System.Globalization.CultureInfo.CurrentCulture);
        }

        string ToString(System.Globalization.CultureInfo culture)
        {
            return ToString((IFormatProvider)culture);
        }

        /// <summary>
        /// Builds the most compact text it can: the All value, or else a clockwise list of uniform
        /// corners, or else the horizontal list followed by a slash and the vertical list. Each
        /// list stops at its first unset radius, and the result is null when no radius is set.
        /// </summary>
        string ToString(IFormatProvider formatProvider)
        {
            string result = null;

            // Simplified properties
            if (All != null) result = All.ToString();

            // All is null unless every corner agrees, so this branch handles mixed radii.
            if (string.IsNullOrEmpty(result))
            {
                // Headers
                if (TopLeft != null && object.Equals(TopRightHorizontal, TopRightVertical)
                    && object.Equals(BottomRightHorizontal, BottomRightVertical)
                    && object.Equals(BottomLeftHorizontal, BottomLeftVertical))
                {
                    // Corners are listed clockwise from top-left: TopLeft, TopRight, BottomRight,
                    // BottomLeft. Used only when every set corner is uniform; the chain stops at the
                    // first unset corner. For example, four uniform corners a, b, c, d give "a b c d".
                    result = TopLeft.ToString();

                    if (TopRight != null)
                    {
                        result += string.Format(" {0}", TopRight);

                        if (BottomRight != null)
                        {
                            result += string.Format(" {0}", BottomRight);

                            if (BottomLeft != null)
                            {
                                result += string.Format(" {0}", BottomLeft);
                            }
                        }
                    }
                }

                // Reached when the top-left corner is not uniform or another corner's two radii
                // differ. With top-left a/b, top-right c/d and the rest unset, the horizontal pass
                // gives "a c" and the vertical pass appends "/ b d", giving "a c/ b d". FromString
                // reads that back because it trims both halves.
                if (string.IsNullOrEmpty(result))
                {
                    // Horizontal
                    if (TopLeftHorizontal != null)
                    {
                        result = TopLeftHorizontal.ToString();

                        if (TopRightHorizontal != null)
                        {
                            result += string.Format(" {0}", TopRightHorizontal);

                            if (BottomRightHorizontal != null)
                            {
                                result += string.Format(" {0}", BottomRightHorizontal);

                                if (BottomLeftHorizontal != null)
                                {
                                    result += string.Format(" {0}", BottomLeftHorizontal);
                                }
                            }
                        }
                    }

                    // Vertical
                    if (TopLeftVertical != null)
                    {
                        // The slash has no leading space. If TopLeftHorizontal is unset, result is
                        // still null at this point, so the text starts with the slash.
                        result += string.Format("/ {0}", TopLeftVertical.ToString());

                        if (TopRightVertical != null)
                        {
                            result += string.Format(" {0}", TopRightVertical);

                            if (BottomRightVertical != null)
                            {
                                result += string.Format(" {0}", BottomRightVertical);

                                if (BottomLeftVertical != null)
                                {
                                    result += string.Format(" {0}", BottomLeftVertical);
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Behaves exactly like the string constructor, so parse errors are not caught here.
        /// </summary>
        public static BorderRadius Parse(string value)
        {
            return new BorderRadius(value);
        }

        /// <summary>
        /// Splits on '/' into a horizontal half and an optional vertical half, then splits each
        /// half on single spaces and assigns the values clockwise from top-left. Horizontal radii
        /// beyond the values given keep their current values. The caller must pass a non-null
        /// string, and the Value setter filters out null and empty text before calling this.
        /// </summary>
        void FromString(string str)
        {
            var headerFooters = str.Split('/');

            if (headerFooters.Length >= 1)
            {
                var horizontalBorders = headerFooters[0].Trim().Split(' ');

                if (horizontalBorders.Length >= 1) TopLeftHorizontal = new Unit(horizontalBorders[0]);
                if (horizontalBorders.Length >= 2) TopRightHorizontal = new Unit(horizontalBorders[1]);
                if (horizontalBorders.Length >= 3) BottomRightHorizontal = new Unit(horizontalBorders[2]);
                if (horizontalBorders.Length >= 4) BottomLeftHorizontal = new Unit(horizontalBorders[3]);
            }

            // With a slash, the vertical radii come from the second half in the same clockwise
            // order, and any text after a second slash is ignored.
            if (headerFooters.Length >= 2)
            {
                var verticalBorders = headerFooters[1].Trim().Split(' ');

                if (verticalBorders.Length >= 1) TopLeftVertical = new Unit(verticalBorders[0]);
                if (verticalBorders.Length >= 2) TopRightVertical = new Unit(verticalBorders[1]);
                if (verticalBorders.Length >= 3) BottomRightVertical = new Unit(verticalBorders[2]);
                if (verticalBorders.Length >= 4) BottomLeftVertical = new Unit(verticalBorders[3]);
            }
            else
            {
                // Without a slash, each vertical radius is set to the same Unit instance as its
                // horizontal one, including corners this text did not name. For "a b", the
                // top-left and top-right corners become a and b in both directions, while the
                // bottom corners copy whatever horizontal radii they already had.
                TopLeftVertical = TopLeftHorizontal;
                TopRightVertical = TopRightHorizontal;
                BottomRightVertical = BottomRightHorizontal;
                BottomLeftVertical = BottomLeftHorizontal;
            }
        }

        #endregion
    }
}
