/*
 * Holds one set of visual settings (colors, font, text alignment, box spacing, sizes, format and
 * background image) and moves it between three forms. A binary archive is read and written through
 * Load and Save, an XML fragment through ReadXml and WriteXml (with FromXml and ToXml as string
 * wrappers), and a combined result is built through MergeStyles. Fields are assigned only by those
 * methods and by the lazy getters; every property is read-only. Load must read fields in exactly
 * the order Save writes them, while ReadXml accepts child elements in any order. A null Name marks
 * the default style.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime.Styling
{
    internal sealed class Style
    {
        #region Class Variables

        /// <summary>
        /// Element names shared with StyleCollection: the collection wraps its items in
        /// COLLECTION_NODE_NAME, and each item, including a single Style written by ToXml, is an
        /// ITEM_NODE_NAME element. The same name is also used by a child of the grouped Font
        /// element that ReadXml handles.
        /// </summary>
        internal const string COLLECTION_NODE_NAME = "Styles";
        internal const string ITEM_NODE_NAME = "Style";

        /// <summary>
        /// Null means this is the default style (see IsDefault); StyleCollection also uses this
        /// value as the item key.
        /// </summary>
        private string _name;
        private Borders _border;
        /// <summary>
        /// String values are stored as given, with no parsing or validation; null means unset, and
        /// MergeStyles treats null and empty alike as unset.
        /// </summary>
        private string _backgroundColor;
        /// <summary>
        /// Nullable enums: null means unset, Save writes only a false flag for it, and MergeStyles
        /// falls back to the other style.
        /// </summary>
        private FontStyle? _fontStyle;
        private string _fontFamily;
        private string _fontSize;
        private FontWeight? _fontWeight;
        private TextDecoration? _textDecoration;
        private TextAlign? _textAlign;
        private VerticalAlign? _verticalAlign;
        private string _color;
        /// <summary>
        /// Borders, Paddings, Margins and BackgroundImage are created lazily by their getters,
        /// while Format stays null until it is loaded, read or merged.
        /// </summary>
        private Paddings _padding;
        private Margins _margin;
        private string _columnSpacing;
        private Format _format;
        private BackgroundImage _backgroundImage;
        private string _height;
        private string _width;
        private string _minWidth;
        private string _maxWidth;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every field null, so a new Style reports IsDefault true until a name is loaded,
        /// read or merged in.
        /// </summary>
        internal Style()
        {
            // Internal constructor
        }

        #endregion

        #region Runtime Properties

        public bool IsDefault
        {
            // True only when Name is null; a style whose name is the empty string does not count
            // as default here, though StyleCollection.DefaultStyle matches either.
            get { return Name == null; }
        }

        public string Name
        {
            get { return _name; }
        }

        public Borders Border
        {
            // Never returns null: a missing Borders is created on first read and kept, so after
            // any read Save writes the border as present. WriteXml tests the field instead, which
            // avoids creating one.
            get
            {
                if (_border == null)
                {
                    _border = new Borders();
                }
                return _border;
            }
        }

        public string BackgroundColor
        {
            get { return _backgroundColor; }
        }

        public FontStyle? FontStyle
        {
            get { return _fontStyle; }
        }

        public string FontFamily
        {
            get { return _fontFamily; }
        }

        public string FontSize
        {
            get { return _fontSize; }
        }

        public FontWeight? FontWeight
        {
            get { return _fontWeight; }
        }

        public TextDecoration? TextDecoration
        {
            get { return _textDecoration; }
        }

        public TextAlign? TextAlign
        {
            get { return _textAlign; }
        }

        public VerticalAlign? VerticalAlign
        {
            get { return _verticalAlign; }
        }

        public string Color
        {
            get { return _color; }
        }

        /// <summary>
        /// Same lazy creation as Border; Padding and BackgroundImage work the same way.
        /// </summary>
        public Margins Margin
        {
            get
            {
                if (_margin == null)
                {
                    _margin = new Margins();
                }
                return _margin;
            }
        }

        public Paddings Padding
        {
            get
            {
                if (_padding == null)
                {
                    _padding = new Paddings();
                }
                return _padding;
            }
        }

        public string ColumnSpacing
        {
            get { return _columnSpacing; }
        }

        /// <summary>
        /// Unlike the box parts, this has no lazy creation and returns null when no format was
        /// loaded, read or merged.
        /// </summary>
        public Format Format
        {
            get { return _format; }
        }

        /// <summary>
        /// Lazily created like Border; MergeStyles passes this same instance on to the merged style
        /// instead of building a new one.
        /// </summary>
        public BackgroundImage BackgroundImage
        {
            get 
            {
                if (_backgroundImage == null)
                {
                    _backgroundImage = new BackgroundImage();
                }
                return _backgroundImage; 
            }
        }

        public string Height
        {
            get { return _height; }
        }

        public string Width
        {
            get { return _width; }
        }

        public string MinWidth 
        {
            get { return _minWidth; } 
        }

        public string MaxWidth
        {
            get { return _maxWidth; } 
        }
        #endregion

        #region Save/Load

        /// <summary>
        /// Reads in the fixed archive order Save writes: name, background color, font style, font
        /// family, font size, font weight, text decoration, text align, vertical align, color,
        /// column spacing, format, background image, height, width, min width, max width, then
        /// border, margin and padding. Any change of order or added field has to be made in both
        /// methods together, otherwise every later value is read from the wrong position.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
            {
                throw new ArgumentNullException("ax");
            }

            this._name = ax.GetString();
            this._backgroundColor = ax.GetString();

            // Font Style
            if (ax.GetBool())
            {
                // A true flag means Save followed it with the enum's Int32 value; a false flag has
                // nothing after it, and the field is reset to null so values from an earlier load
                // do not survive.
                this._fontStyle = (FontStyle)ax.GetInt32();
            }
            else
            {
                this._fontStyle = null;
            }

            this._fontFamily = ax.GetString();
            this._fontSize = ax.GetString();

            // Font Weight
            if (ax.GetBool())
            {
                this._fontWeight = (FontWeight)ax.GetInt32();
            }
            else
            {
                this._fontWeight = null;
            }

            if (ax.GetBool())
            {
                this._textDecoration = (TextDecoration)ax.GetInt32();
            }
            else
            {
                this._textDecoration = null;
            }

            if (ax.GetBool())
            {
                this._textAlign = (TextAlign)ax.GetInt32();
            }
            else
            {
                this._textAlign = null;
            }

            if (ax.GetBool())
            {
                this._verticalAlign = (VerticalAlign)ax.GetInt32();
            }
            else
            {
                this._verticalAlign = null;
            }

            this._color = ax.GetString();
            this._columnSpacing = ax.GetString();

            if (ax.GetBool())
            {
                // The Format record starts right after its flag and is consumed by Format.Load
                // from the same archive.
                this._format = new Format();
                this._format.Load(ax);
            }

            if (ax.GetBool())
            {
                this._backgroundImage = new BackgroundImage();
                this._backgroundImage.Load(ax);
            }
            else
            {
                this._backgroundImage = null;
            }

            // The four size strings sit between the background image and the border in the
            // archive.
            this._height = ax.GetString();
            this._width = ax.GetString();
            this._minWidth = ax.GetString();
            this._maxWidth = ax.GetString();

            // Border, margin and padding come last, each behind a presence flag; a false flag
            // leaves the field null, so the getter will create an empty part on demand.
            if (ax.GetBool())
            {
                this._border = new Borders();
                this._border.Load(ax);
            }
            else
            {
                this._border = null;
            }

            if (ax.GetBool())
            {
                this._margin = new Margins();
                this._margin.Load(ax);
            }
            else
            {
                this._margin = null;
            }

            if (ax.GetBool())
            {
                this._padding = new Paddings();
                this._padding.Load(ax);
            }
            else
            {
                this._padding = null;
            }
        }

        /// <summary>
        /// Writes the same sequence Load reads; each nullable enum and compound part is preceded by
        /// a boolean saying whether a value follows.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            if (ax == null)
            {
                throw new ArgumentNullException("ax");
            }

            ax.AddString(this._name);
            ax.AddString(this._backgroundColor);

            // Flag first, then value: a set font style writes true and then its Int32, while an
            // unset one writes only false.
            ax.AddBool(this._fontStyle != null);
            if (this._fontStyle != null)
            {
                ax.AddInt32((int)this._fontStyle.Value);
            }

            ax.AddString(this._fontFamily);
            ax.AddString(this._fontSize);

            // Font Weight
            ax.AddBool(this._fontWeight != null);
            if (this._fontWeight != null)
            {
                ax.AddInt32((int)this._fontWeight.Value);
            }

            ax.AddBool(this._textDecoration != null);
            if (this._textDecoration != null)
            {
                ax.AddInt32((int)this._textDecoration.Value);
            }

            ax.AddBool(this._textAlign != null);
            if (this._textAlign != null)
            {
                ax.AddInt32((int)this._textAlign.Value);
            }

            ax.AddBool(this._verticalAlign != null);
            if (this._verticalAlign != null)
            {
                ax.AddInt32((int)this._verticalAlign.Value);
            }

            ax.AddString(this._color);
            ax.AddString(this._columnSpacing);

            // The test is for null only, so a Format or BackgroundImage that exists but holds
            // nothing is still written behind a true flag.
            ax.AddBool(this._format != null);
            if (this._format != null)
            {
                this._format.Save(ax);
            }

            ax.AddBool(this._backgroundImage != null);
            if (this._backgroundImage != null)
            {
                this._backgroundImage.Save(ax);
            }

            ax.AddString(this._height);
            ax.AddString(this._width);
            ax.AddString(this._minWidth);
            ax.AddString(this._maxWidth);
            
            // Tests the fields, not the lazy getters, so saving does not itself create empty
            // parts; a part already created by an earlier getter read is still written.
            if (this._border != null)
            {
                ax.AddBool(true);
                this._border.Save(ax);
            }
            else
            {
                ax.AddBool(false);
            }

            if (this._margin != null)
            {
                ax.AddBool(true);
                this._margin.Save(ax);
            }
            else
            {
                ax.AddBool(false);
            }

            if (this._padding != null)
            {
                ax.AddBool(true);
                this._padding.Save(ax);
            }
            else
            {
                ax.AddBool(false);
            }
        }

        #endregion

        #region Xml

        /// <summary>
        /// Returns null for null or empty text. Otherwise it returns a Style even when no Style
        /// element is found; that Style has every field null and counts as default. Only the first
        /// element named Style in document order is read, wherever it is nested.
        /// </summary>
        public static Style FromXml(string definition)
        {
            if (String.IsNullOrEmpty(definition))
                return null;

            Style styleCollection = new Style();

            using (System.IO.StringReader stringReader = new System.IO.StringReader(definition))
            using (XmlReader xmlReader = XmlHelper.CreateXmlReader(stringReader))
            {
                // ReadToFollowing leaves the reader on the Style start tag, the position ReadXml
                // expects.
                if (xmlReader.ReadToFollowing(ITEM_NODE_NAME))
                    styleCollection.ReadXml(xmlReader);
            }

            return styleCollection;
        }

        /// <summary>
        /// WriteXml is called right after the start tag because it may add the IsDefault attribute
        /// to that element.
        /// </summary>
        public string ToXml()
        {
            StringBuilder sb = new StringBuilder();

            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
            {
                writer.WriteStartElement(ITEM_NODE_NAME);
                this.WriteXml(writer);
                writer.WriteEndElement();
            }

            // Read after the using block, once disposing the writer has flushed its output into
            // the builder.
            return sb.ToString();
        }

        #endregion

        /// <summary>
        /// Expects the reader on a Style start tag and leaves it just past the matching end tag.
        /// Children may come in any order, and each one overwrites the field it names, so a
        /// repeated element's last occurrence wins. Fields with no element keep their current
        /// values. The IsDefault attribute is not read; IsDefault follows from whether a Name
        /// element was present.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // The element's own name is kept so the loop below stops at this element's end tag and
            // not at a child's.
            String formatString = reader.Name;
            // Taken before ReadStartElement moves off the tag; an empty element such as <Style/>
            // has no end tag to consume, so the method returns right after the start.
            bool isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();

            string value = string.Empty;

            if (isEmpty)
                return;

            // Every branch must advance the reader past the current node, through
            // ReadElementString, a nested ReadXml, ReadStartElement with ReadEndElement, or Skip;
            // a branch that did not would loop forever on the same node.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != formatString)
            {
                switch (reader.Name)
                {
                    case "Name":
                        this._name = reader.ReadElementString();
                        break;
                    case "Border":
                        // Each nested part is handed the reader on its own start tag and, for this
                        // loop to go on, must leave it past the matching end tag.
                        this._border = new Borders();
                        this._border.ReadXml(reader);
                        break;
                    case "BackgroundColor":
                        this._backgroundColor = reader.ReadElementString();
                        break;
                    // Grouped form written by WriteXml, with Family, Size, Color, Style and Weight
                    // inside one Font element; an empty <Font/> is simply consumed.
                    case "Font":
                        if (reader.IsEmptyElement)
                        {
                            reader.ReadStartElement();
                        }
                        else
                        {
                            reader.ReadStartElement();
                            // Runs until the first end tag, expected to be </Font> once each child
                            // has been consumed below; ReadEndElement then steps past it.
                            while (reader.NodeType != XmlNodeType.EndElement && reader.Name != "Font")
                            {
                                switch (reader.Name)
                                {
                                    case "Style":
                                        // An empty value leaves the field unchanged. Enum.Parse
                                        // ignores case here, so any casing of a member name is
                                        // accepted, and it throws ArgumentException for text that
                                        // names no member.
                                        value = reader.ReadElementString();
                                        if (!string.IsNullOrEmpty(value))
                                        {
                                            this._fontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), value, true);
                                        }
                                        break;
                                    case "Family":
                                        this._fontFamily = reader.ReadElementString();
                                        break;
                                    case "Size":
                                        this._fontSize = reader.ReadElementString();
                                        break;
                                    case "Weight":
                                        value = reader.ReadElementString();
                                        if (!string.IsNullOrEmpty(value))
                                        {
                                            this._fontWeight = (FontWeight)Enum.Parse(typeof(FontWeight), value, true);
                                        }
                                        break;
                                    // Font color shares the _color field with the top-level Color
                                    // element; whichever comes later in the document wins.
                                    case "Color":
                                        this._color = reader.ReadElementString();
                                        break;
                                    default:
                                        reader.Skip();
                                        break;
                                }
                            }
                            reader.ReadEndElement();
                        }
                        break;
                    // Flat, ungrouped forms of the font fields fill the same fields as the Font
                    // children; WriteXml never writes these flat forms.
                    case "FontStyle":
                        value = reader.ReadElementString();
                        if (!string.IsNullOrEmpty(value))
                        {
                            this._fontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), value, true);
                        }
                        break;
                    case "FontFamily":
                        this._fontFamily = reader.ReadElementString();
                        break;
                    case "FontSize":
                        this._fontSize = reader.ReadElementString();
                        break;
                    case "FontWeight":
                        value = reader.ReadElementString();
                        if (!string.IsNullOrEmpty(value))
                        {
                            this._fontWeight = (FontWeight)Enum.Parse(typeof(FontWeight), value, true);
                        }
                        break;
                    // Grouped form that WriteXml still writes for decoration and alignment;
                    // handled like Font, with unknown children skipped.
                    case "Text":
                        if (reader.IsEmptyElement)
                        {
                            reader.ReadStartElement();
                        }
                        else
                        {
                            reader.ReadStartElement();
                            while (reader.NodeType != XmlNodeType.EndElement && reader.Name != "Text")
                            {
                                switch (reader.Name)
                                {
                                    // Text was previsously stored in a node called "Text" that contained 2 nodes, "Decoration" and "Align".
                                    // Try to read those into the style.
                                    case "Decoration":
                                        value = reader.ReadElementString();
                                        if (!string.IsNullOrEmpty(value))
                                        {
                                            this._textDecoration = (TextDecoration)Enum.Parse(typeof(TextDecoration), value, true);
                                        }
                                        break;
                                    case "Align":
                                        value = reader.ReadElementString();
                                        if (!string.IsNullOrEmpty(value))
                                        {
                                            this._textAlign = (TextAlign)Enum.Parse(typeof(TextAlign), value, true);
                                        }
                                        break;
                                    default:
                                        reader.Skip();
                                        break;
                                }
                            }
                            reader.ReadEndElement();
                        }
                        break;
                    // The flat forms are accepted only when reading; WriteXml writes the grouped
                    // Text form instead.
                    case "TextDecoration":
                        value = reader.ReadElementString();
                        if (!string.IsNullOrEmpty(value))
                        {
                            this._textDecoration = (TextDecoration)Enum.Parse(typeof(TextDecoration), value, true);
                        }
                        break;
                    case "TextAlign":
                        value = reader.ReadElementString();
                        if (!string.IsNullOrEmpty(value))
                        {
                            this._textAlign = (TextAlign)Enum.Parse(typeof(TextAlign), value, true);
                        }
                        break;
                    // Vertical alignment has no group and is read and written as a single flat
                    // element.
                    case "VerticalAlign":
                        value = reader.ReadElementString();
                        if (!string.IsNullOrEmpty(value))
                        {
                            this._verticalAlign = (VerticalAlign)Enum.Parse(typeof(VerticalAlign), value, true);
                        }
                        break;
                    // Top-level color sets the same field as the Font group's Color; WriteXml
                    // writes it only inside Font.
                    case "Color":
                        this._color = reader.ReadElementString();
                        break;
                    // Padding, Margin, Format and BackgroundImage each replace the field with a
                    // fresh instance, dropping any values it held before.
                    case "Padding":
                        this._padding = new Paddings();
                        this._padding.ReadXml(reader);
                        break;
                    case "Margin":
                        this._margin = new Margins();
                        this._margin.ReadXml(reader);
                        break;
                    case "ColumnSpacing":
                        this._columnSpacing = reader.ReadElementString();
                        break;
                    case "Format":
                        this._format = new Format();
                        this._format.ReadXml(reader);
                        break;
                    case "BackgroundImage":
                        this._backgroundImage = new BackgroundImage();
                        this._backgroundImage.ReadXml(reader);
                        break;
                    case "Height":
                        this._height = reader.ReadElementString();
                        break;
                    case "Width":
                        this._width = reader.ReadElementString();
                        break;
                    case "MinWidth":
                        this._minWidth = reader.ReadElementString();
                        break;
                    case "MaxWidth":
                        this._maxWidth = reader.ReadElementString();
                        break;
                    // Unknown elements are skipped whole, and so are non-element nodes such as
                    // whitespace when the reader reports them, because their name matches no case.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Consumes this element's own end tag, leaving the reader on whatever follows it.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes the attribute and child elements into an element the caller has already opened,
        /// and leaves closing it to the caller. Only set values are written: null strings and
        /// enums, and compound parts that the static IsNullOrEmpty helpers reject, are left out.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // The attribute has to come before any child element, which is why it is written
            // first; bool.ToString makes it IsDefault="True".
            if (this.IsDefault)
            {
                writer.WriteAttributeString("IsDefault", this.IsDefault.ToString());
            }
            // An empty name is not written, so reading the output back gives a null name: a style
            // with Name "" has IsDefault false here but true after a round trip through ReadXml.
            if (!string.IsNullOrEmpty(_name))
            {
                writer.WriteElementString("Name", this.Name);
            }
            // Tests the field through the static helper, not the Border getter, so writing does
            // not create an empty Borders.
            if (!Styling.Borders.IsNullOrEmpty(_border))
            {
                writer.WriteStartElement("Border");
                this.Border.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (this.BackgroundColor != null)
            {
                writer.WriteElementString("BackgroundColor", this.BackgroundColor);
            }
            // Color is written inside Font, so the Font element appears even when only a color is
            // set: Color "red" alone gives a Font element holding just <Color>red</Color>.
            if (_fontFamily != null || _fontSize != null || _fontStyle != null || _fontWeight != null || _color != null)
            {
                writer.WriteStartElement("Font");
                if (this.FontFamily != null)
                {
                    writer.WriteElementString("Family", this.FontFamily);
                }
                if (this.FontSize != null)
                {
                    writer.WriteElementString("Size", this.FontSize);
                }
                if (this.Color != null)
                {
                    writer.WriteElementString("Color", this.Color);
                }
                if (this.FontStyle != null)
                {
                    // Nullable ToString gives the enum's text form, which ReadXml turns back into
                    // the value with Enum.Parse.
                    writer.WriteElementString("Style", this.FontStyle.ToString());
                }
                if (this.FontWeight != null)
                {
                    writer.WriteElementString("Weight", this.FontWeight.ToString());
                }
                writer.WriteEndElement();
            }
            // Decoration and alignment share one Text element, matching the grouped form ReadXml
            // accepts.
            if (this.TextAlign != null || this.TextDecoration != null)
            {
                writer.WriteStartElement("Text");
                if (this.TextDecoration != null)
                {
                    writer.WriteElementString("Decoration", this.TextDecoration.ToString());
                }
                if (this.TextAlign != null)
                {
                    writer.WriteElementString("Align", this.TextAlign.ToString());
                }
                writer.WriteEndElement();
            }

            if (this.VerticalAlign != null)
            {
                writer.WriteElementString("VerticalAlign", this.VerticalAlign.ToString());
            }

            if (!Styling.Paddings.IsNullOrEmpty(_padding))
            {
                writer.WriteStartElement("Padding");
                this.Padding.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (!Styling.Margins.IsNullOrEmpty(_margin))
            {
                writer.WriteStartElement("Margin");
                this.Margin.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (this.ColumnSpacing != null)
            {
                writer.WriteElementString("ColumnSpacing", this.ColumnSpacing);
            }
            // Tests and writes the fields directly; this avoids the BackgroundImage getter's lazy
            // creation.
            if (!Styling.Format.IsNullOrEmpty(_format))
            {
                writer.WriteStartElement("Format");
                this._format.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (!Styling.BackgroundImage.IsNullOrEmpty(_backgroundImage))
            {
                writer.WriteStartElement("BackgroundImage");
                this._backgroundImage.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (this.Height != null)
            {
                writer.WriteElementString("Height", this.Height);
            }
            if (this.Width != null)
            {
                writer.WriteElementString("Width", this.Width);
            }
            if (this.MinWidth != null)
            {
                writer.WriteElementString("MinWidth", this.MinWidth);
            }
            if (this.MaxWidth != null)
            {
                writer.WriteElementString("MaxWidth", this.MaxWidth);
            }

        }

        /// <summary>
        /// Fills this style field by field from two sources: the custom value when set, otherwise
        /// the default value, and when neither is set the field keeps what this instance already
        /// held. Set means non-null and non-empty for strings and non-null for enums. Either
        /// argument may be null. Borders, margins, paddings and formats are combined through their
        /// own MergeStyles into new instances.
        /// </summary>
        internal void MergeStyles(Style defaultStyle, Style customStyle)
        {
            // For example, custom BackgroundColor "" with default "white" yields "white", while
            // null on both sides leaves the current value in place.
            if (customStyle != null && !string.IsNullOrEmpty(customStyle.BackgroundColor))
            {
                this._backgroundColor = customStyle.BackgroundColor;
            }
            else if (defaultStyle != null && !string.IsNullOrEmpty(defaultStyle.BackgroundColor))
            {
                this._backgroundColor = defaultStyle.BackgroundColor;
            }

            // When both sides have a border, the new Borders is merged with the default first and
            // the custom second, the same order as this method; with only one side, that side goes
            // first and null second. Border is the lazy getter, so this check also gives each
            // input style an empty Borders if it had none.
            if (customStyle != null && defaultStyle != null && !Styling.Borders.IsNullOrEmpty(customStyle.Border) && !Styling.Borders.IsNullOrEmpty(defaultStyle.Border))
            {
                this._border = new Borders();
                this._border.MergeStyles(defaultStyle.Border, customStyle.Border);
            }
            else if (customStyle != null && !Styling.Borders.IsNullOrEmpty(customStyle.Border))
            {
                this._border = new Borders();
                this._border.MergeStyles(customStyle.Border, null);
            }
            else if (defaultStyle != null && !Styling.Borders.IsNullOrEmpty(defaultStyle.Border))
            {
                this._border = new Borders();
                this._border.MergeStyles(defaultStyle.Border, null);
            }

            if (customStyle != null && !string.IsNullOrEmpty(customStyle.Color))
            {
                this._color = customStyle.Color;
            }
            else if (defaultStyle != null && !string.IsNullOrEmpty(defaultStyle.Color))
            {
                this._color = defaultStyle.Color;
            }

            if (customStyle != null && !string.IsNullOrEmpty(customStyle.ColumnSpacing))
            {
                this._columnSpacing = customStyle.ColumnSpacing;
            }
            else if (defaultStyle != null && !string.IsNullOrEmpty(defaultStyle.ColumnSpacing))
            {
                this._columnSpacing = defaultStyle.ColumnSpacing;
            }

            if (customStyle != null && !string.IsNullOrEmpty(customStyle.FontFamily))
            {
                this._fontFamily = customStyle.FontFamily;
            }
            else if (defaultStyle != null && !string.IsNullOrEmpty(defaultStyle.FontFamily))
            {
                this._fontFamily = defaultStyle.FontFamily;
            }

            if (customStyle != null && !string.IsNullOrEmpty(customStyle.FontSize))
            {
                this._fontSize = customStyle.FontSize;
            }
            else if (defaultStyle != null && !string.IsNullOrEmpty(defaultStyle.FontSize))
            {
                this._fontSize = defaultStyle.FontSize;
            }

            // Enums have no empty case, so any non-null custom value wins over the default.
            if (customStyle != null && customStyle.FontStyle != null)
            {
                this._fontStyle = customStyle.FontStyle;
            }
            else if (defaultStyle != null && defaultStyle.FontStyle != null)
            {
                this._fontStyle = defaultStyle.FontStyle;
            }

            if (customStyle != null && customStyle.FontWeight != null)
            {
                this._fontWeight = customStyle.FontWeight;
            }
            else if (defaultStyle != null && defaultStyle.FontWeight != null)
            {
                this._fontWeight = defaultStyle.FontWeight;
            }

            // Format has no lazy getter, so these reads can yield null and create nothing on the
            // input styles.
            if (customStyle != null && defaultStyle != null && !Styling.Format.IsNullOrEmpty(customStyle.Format) && !Styling.Format.IsNullOrEmpty(defaultStyle.Format))
            {
                this._format = new Format();
                this._format.MergeStyles(defaultStyle.Format, customStyle.Format);
            }
            else if (customStyle != null && !Styling.Format.IsNullOrEmpty(customStyle.Format))
            {
                this._format = new Format();
                this._format.MergeStyles(customStyle.Format, null);
            }
            else if (defaultStyle != null && !Styling.Format.IsNullOrEmpty(defaultStyle.Format))
            {
                this._format = new Format();
                this._format.MergeStyles(defaultStyle.Format, null);
            }

            if (customStyle != null && !string.IsNullOrEmpty(customStyle.Height))
            {
                this._height = customStyle.Height;
            }
            else if (defaultStyle != null && !string.IsNullOrEmpty(defaultStyle.Height))
            {
                this._height = defaultStyle.Height;
            }

            if (customStyle != null && defaultStyle != null && !Styling.Margins.IsNullOrEmpty(customStyle.Margin) && !Styling.Margins.IsNullOrEmpty(defaultStyle.Margin))
            {
                this._margin = new Margins();
                this._margin.MergeStyles(defaultStyle.Margin, customStyle.Margin);
            }
            else if (customStyle != null && !Styling.Margins.IsNullOrEmpty(customStyle.Margin))
            {
                this._margin = new Margins();
                this._margin.MergeStyles(customStyle.Margin, null);
            }
            else if (defaultStyle != null && !Styling.Margins.IsNullOrEmpty(defaultStyle.Margin))
            {
                this._margin = new Margins();
                this._margin.MergeStyles(defaultStyle.Margin, null);
            }

            if (customStyle != null && !string.IsNullOrEmpty(customStyle.MaxWidth))
            {
                this._maxWidth = customStyle.MaxWidth;
            }
            else if (defaultStyle != null && !string.IsNullOrEmpty(defaultStyle.MaxWidth))
            {
                this._maxWidth = defaultStyle.MaxWidth;
            }

            if (customStyle != null && !string.IsNullOrEmpty(customStyle.MinWidth))
            {
                this._minWidth = customStyle.MinWidth;
            }
            else if (defaultStyle != null && !string.IsNullOrEmpty(defaultStyle.MinWidth))
            {
                this._minWidth = defaultStyle.MinWidth;
            }


            if (customStyle != null && defaultStyle != null && !Styling.Paddings.IsNullOrEmpty(customStyle.Padding) && !Styling.Paddings.IsNullOrEmpty(defaultStyle.Padding))
            {
                this._padding = new Paddings();
                this._padding.MergeStyles(defaultStyle.Padding, customStyle.Padding);
            }
            else if (customStyle != null && !Styling.Paddings.IsNullOrEmpty(customStyle.Padding))
            {
                this._padding = new Paddings();
                this._padding.MergeStyles(customStyle.Padding, null);
            }
            else if (defaultStyle != null && !Styling.Paddings.IsNullOrEmpty(defaultStyle.Padding))
            {
                this._padding = new Paddings();
                this._padding.MergeStyles(defaultStyle.Padding, null);
            }

            if (customStyle != null && customStyle.TextAlign != null)
            {
                this._textAlign = customStyle.TextAlign;
            }
            else if (defaultStyle != null && defaultStyle.TextAlign != null)
            {
                this._textAlign = defaultStyle.TextAlign;
            }

            if (customStyle != null && customStyle.TextDecoration != null)
            {
                this._textDecoration = customStyle.TextDecoration;
            }
            else if (defaultStyle != null && defaultStyle.TextDecoration != null)
            {
                this._textDecoration = defaultStyle.TextDecoration;
            }

            if (customStyle != null && customStyle.VerticalAlign != null)
            {
                this._verticalAlign = customStyle.VerticalAlign;
            }
            else if (defaultStyle != null && defaultStyle.VerticalAlign != null)
            {
                this._verticalAlign = defaultStyle.VerticalAlign;
            }


            if (customStyle != null && !string.IsNullOrEmpty(customStyle.Width))
            {
                this._width = customStyle.Width;
            }
            else if (defaultStyle != null && !string.IsNullOrEmpty(defaultStyle.Width))
            {
                this._width = defaultStyle.Width;
            }

            // The name comes from the custom style whenever one is given, even a null name, which
            // would make the result default. StyleCollection passes only a custom style found
            // under the same name, so the two names agree there.
            if (customStyle != null)
            {
                this._name = customStyle.Name;
            }
            else if (defaultStyle != null)
            {
                this._name = defaultStyle.Name;
            }

            // Unlike the other parts, the background image is not copied into a new instance: the
            // merged style holds the same object as its source, so later changes to that object
            // show in both styles.
            if (customStyle != null && !Styling.BackgroundImage.IsNullOrEmpty(customStyle.BackgroundImage))
            {
                this._backgroundImage = customStyle.BackgroundImage;
            }
            else if (defaultStyle != null && !Styling.BackgroundImage.IsNullOrEmpty(defaultStyle.BackgroundImage))
            {
                this._backgroundImage = defaultStyle.BackgroundImage;
            }
            
        }
    }
}
