/*
 * Holds one set of visual settings (border, background, font, text alignment, spacing, formatting
 * and sizes) and converts it to and from two forms. The first is a flat property list, read and
 * written through the ISerializationInfo overrides OnLoad and OnSave. The second is an XML
 * element, read and written by ReadXml and WriteXml, which group the font and text values into
 * nested Font and Text elements; FromXml, ToXml and the string constructor wrap this pair around a
 * standalone Style element. Every public setter goes through OnNotifyPropertyChanged, and the
 * composite values Border, BackgroundImage, Padding, Margin and Format are created on the first
 * read of their getters. A null field means the value is unset, and the writers, IsEmpty and Clone
 * all test the fields on that basis.
 */
namespace SourceCode.Forms.Authoring.Styling
{
	using System;
	using System.Collections;
	using System.Diagnostics.CodeAnalysis;
	using System.IO;
	using System.Text;
	using System.Xml;

	/// <summary>
	/// This class represents a Style element.
	/// </summary>
	public sealed class Style : BaseObject
	{
		#region Constants

		/// <summary>
		/// The name of the parent collection node in Xml.
		/// </summary>
		internal const string COLLECTION_NODE_NAME = "Styles";

		/// <summary>
		/// The name of the child item node in Xml.
		/// </summary>
		internal const string ITEM_NODE_NAME = "Style";

		#endregion

		#region Members

		/// <summary>
		/// Each field stays null until it is set, or, for the composite objects, until a lazy
		/// getter creates it. OnSave, WriteXml, IsEmpty and Clone test these fields directly and
		/// treat null as "not set", so nothing is emitted or copied for them.
		/// </summary>
		private string _name;
		private Borders _border;
		private string _backgroundColor;
		private BackgroundImage _backgroundImage;
		/// <summary>
		/// The enum settings are nullable so that "not set" stays distinct from every enum member;
		/// the writers emit them only when HasValue is true.
		/// </summary>
		private FontStyle? _fontStyle = null;
		private string _fontFamily;
		private Unit _fontSize;
		private FontWeight? _fontWeight = null;
		private TextDecoration? _textDecoration = null;
		private TextAlign? _textAlign = null;
		private VerticalAlign? _verticalAlign = null;
		private string _color;
		private Paddings _padding;
		private Margins _margin;
		private string _columnSpacing;
		private Format _format;
		private Unit _height;
		private Unit _width;
		private Unit _minWidth;
		private Unit _maxWidth;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Style"/> class.
		/// </summary>
		public Style()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Style"/> class.
		/// </summary>
		/// <param name="parent">The parent object.</param>
		internal Style(BaseObject parent)
		{
			// The explicit cast throws InvalidCastException if parent is not a
			// PersistableContainerObject. A null parent passes through and leaves Container null.
			this.Container = (SourceCode.Framework.PersistableContainerObject)parent;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Style"/> class.
		/// </summary>
		/// <param name="definition">The xml definition.</param>
		public Style(string definition)
		{
			// An empty definition, or one with no Style element, returns without change and leaves
			// every setting unset.
			this.FromXml(definition);
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return _name; }

			set { this.OnNotifyPropertyChanged("Name", ref _name, value); }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is default.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is default; otherwise, <c>false</c>.
		/// </value>
		public bool IsDefault
		{
			// Only a null name counts as default; an empty string does not. OnSave and WriteXml
			// both skip a name that is null or empty, so a style named "" that is written and read
			// into a new instance comes back with a null name and IsDefault true.
			get { return this.Name == null; }
		}

		#endregion

		#region Internal Properties

		internal bool IsEmpty
		{
			get
			{
				// Strings count as unset when null or empty, enums when they have no value, and
				// composite objects when they are null or report their own IsEmpty. A style that
				// holds only empty nested objects is therefore still empty here.
				if (string.IsNullOrEmpty(_name) &&
					(_border == null || _border.IsEmpty) &&
					string.IsNullOrEmpty(_backgroundColor) &&
					!_fontStyle.HasValue &&
					(_fontSize == null || _fontSize.IsEmpty) &&
					string.IsNullOrEmpty(_fontFamily) &&
					!_fontWeight.HasValue &&
					!_textDecoration.HasValue &&
					!_textAlign.HasValue &&
					!_verticalAlign.HasValue &&
					string.IsNullOrEmpty(_color) &&
					(_padding == null || _padding.IsEmpty) &&
					(_margin == null || _margin.IsEmpty) &&
					string.IsNullOrEmpty(_columnSpacing) &&
					(_format == null || _format.IsEmpty) &&
					(_backgroundImage == null || _backgroundImage.IsEmpty) &&
					(_height == null || _height.IsEmpty) &&
					(_width == null || _width.IsEmpty) &&
					(_minWidth == null || _minWidth.IsEmpty) &&
					(_maxWidth == null || _maxWidth.IsEmpty))
				{
					return true;
				}

				return false;
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the border.
		/// </summary>
		/// <value>The border.</value>
		public Borders Border
		{
			get
			{
				// Reading this getter has side effects: it creates a Borders instance, raises a
				// change notification and leaves _border non-null. From then on OnSave and
				// WriteXml emit a Border entry. Those writers test _border rather than this getter
				// so that they do not create one themselves.
				if (_border == null)
				{
					Borders newValue = new Borders();
					this.OnNotifyPropertyChanged("Border", ref _border, newValue);
				}

				return _border;
			}

			// The setter is private; within this class only OnLoad assigns through it, while
			// ReadXml fills the existing instance through the getter.
			private set
			{
				this.OnNotifyPropertyChanged("Border", ref _border, value);
			}
		}

		/// <summary>
		/// Gets or sets the background color.
		/// </summary>
		/// <value>The background color.</value>
		public string BackgroundColor
		{
			get { return _backgroundColor; }

			set { this.OnNotifyPropertyChanged("BackgroundColor", ref _backgroundColor, value); }
		}

		/// <summary>
		/// Gets or sets the background image.
		/// </summary>
		/// <value>The background image.</value>
		public BackgroundImage BackgroundImage
		{
			get
			{
				// Created lazily like Border, but the setter is public. ReadXml replaces this
				// object with a fresh instance instead of reading into the current one.
				if (_backgroundImage == null)
				{
					BackgroundImage newValue = new BackgroundImage();
					this.OnNotifyPropertyChanged("BackgroundImage", ref _backgroundImage, newValue);
				}

				return _backgroundImage;
			}

			set { this.OnNotifyPropertyChanged("BackgroundImage", ref _backgroundImage, value); }
		}

		/// <summary>
		/// Indicates the style of the font.
		/// </summary>
		public FontStyle? FontStyle
		{
			get { return _fontStyle; }

			set { this.OnNotifyPropertyChanged("FontStyle", ref _fontStyle, value); }
		}

		/// <summary>
		/// Gets or sets the font family.
		/// </summary>
		/// <value>The font family.</value>
		public string FontFamily
		{
			get { return _fontFamily; }

			set { this.OnNotifyPropertyChanged("FontFamily", ref _fontFamily, value); }
		}

		/// <summary>
		/// Gets or sets the size of the font.
		/// </summary>
		/// <value>The size of the font.</value>
		public Unit FontSize
		{
			get { return _fontSize; }

			set { this.OnNotifyPropertyChanged("FontSize", ref _fontSize, value); }
		}

		/// <summary>
		/// Gets or sets the font weight.
		/// </summary>
		/// <value>The font weight.</value>
		public FontWeight? FontWeight
		{
			get { return _fontWeight; }

			set { this.OnNotifyPropertyChanged("FontWeight", ref _fontWeight, value); }
		}

		/// <summary>
		/// Gets or sets the text decoration.
		/// </summary>
		/// <value>The text decoration.</value>
		public TextDecoration? TextDecoration
		{
			get { return _textDecoration; }

			set { this.OnNotifyPropertyChanged("TextDecoration", ref _textDecoration, value); }
		}

		/// <summary>
		/// Gets or sets the text align.
		/// </summary>
		/// <value>The text align.</value>
		public TextAlign? TextAlign
		{
			get { return _textAlign; }

			set { this.OnNotifyPropertyChanged("TextAlign", ref _textAlign, value); }
		}

		/// <summary>
		/// Gets or sets the vertical align of content.
		/// </summary>
		/// <value>The vertical align.</value>
		public VerticalAlign? VerticalAlign
		{
			get { return _verticalAlign; }

			set { this.OnNotifyPropertyChanged("VerticalAlign", ref _verticalAlign, value); }
		}

		/// <summary>
		/// Gets or sets the color.
		/// </summary>
		/// <value>The color.</value>
		public string Color
		{
			get { return _color; }

			set { this.OnNotifyPropertyChanged("Color", ref _color, value); }
		}

		/// <summary>
		/// Gets or sets the padding.
		/// </summary>
		/// <value>The padding.</value>
		public Paddings Padding
		{
			get
			{
				// Same lazy pattern as Border: reading Padding is enough to make the writers emit
				// a Padding entry afterwards.
				if (_padding == null)
				{
					Paddings newValue = new Paddings();
					this.OnNotifyPropertyChanged("Padding", ref _padding, newValue);
				}

				return _padding;
			}

			private set
			{
				this.OnNotifyPropertyChanged("Padding", ref _padding, value);
			}
		}

		/// <summary>
		/// Gets or sets the margin.
		/// </summary>
		/// <value>The margin.</value>
		public Margins Margin
		{
			get
			{
				if (_margin == null)
				{
					Margins newValue = new Margins();
					this.OnNotifyPropertyChanged("Margin", ref _margin, newValue);
				}

				return _margin;
			}

			private set
			{
				this.OnNotifyPropertyChanged("Margin", ref _margin, value);
			}
		}

		/// <summary>
		/// Gets or sets the amount of white space inserted between columns in a tabular layout.
		/// </summary>
		/// <value>The column spacing.</value>
		/// <remarks>This can be in the form of percentage, pixel or other number specified as x in "x%" for percentage, "x" for pixel in string format.</remarks>
		public string ColumnSpacing
		{
			get { return _columnSpacing; }

			set { this.OnNotifyPropertyChanged("ColumnSpacing", ref _columnSpacing, value); }
		}

		/// <summary>
		/// Gets or sets the object that determines the formatting of text and number values.
		/// </summary>
		/// <value>Contains formatting settings for text.</value>
		public Format Format
		{
			get
			{
				// Lazily created like the others. ReadXml assigns a new Format before reading, so
				// the contents of any earlier Format are dropped.
				if (_format == null)
				{
					Format newValue = new Format();
					this.OnNotifyPropertyChanged("Format", ref _format, newValue);
				}

				return _format;
			}

			set { this.OnNotifyPropertyChanged("Format", ref _format, value); }
		}

		/// <summary>
		/// Gets or sets the height.
		/// </summary>
		/// <value>The height.</value>
		public Unit Height
		{
			get { return _height; }

			set { this.OnNotifyPropertyChanged("Height", ref _height, value); }
		}

		/// <summary>
		/// Gets or sets the width.
		/// </summary>
		/// <value>The width.</value>
		public Unit Width
		{
			get { return _width; }

			set { this.OnNotifyPropertyChanged("Width", ref _width, value); }
		}

		/// <summary>
		/// Gets or sets the minimum width.
		/// </summary>
		/// <value>The minimum width.</value>
		public Unit MinWidth
		{
			get { return _minWidth; }

			set { this.OnNotifyPropertyChanged("MinWidth", ref _minWidth, value); }
		}

		/// <summary>
		/// Gets or sets the maximum width.
		/// </summary>
		/// <value>The maximum width.</value>
		public Unit MaxWidth
		{
			get { return _maxWidth; }

			set { this.OnNotifyPropertyChanged("MaxWidth", ref _maxWidth, value); }
		}

		#endregion

		#region BaseObject Members

		/// <summary>
		/// Overridden by derived classes to provide a list of BaseObjects
		/// on which Clean should be called. Returning null prevents cascading.
		/// </summary>
		protected override IEnumerable ContainedList
		{
			get
			{
				// Cleaning cascades over the owning control's Styles collection only when the
				// container is a Control. Any other container yields null, which stops the
				// cascade.
				var control = this.Container as Control;
				return control != null ? control.Styles : null;
			}
		}

		/// <summary>
		/// Called after the object is loaded.
		/// </summary>
		/// <param name="content">The serialization info that represents the class.</param>
		protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
		{
			// The base class loads first. Each property is then assigned only when its key is
			// present, so missing keys keep their current values, and every assignment goes
			// through a setter and raises a change notification.
			base.OnLoad(content);

			if (content.HasProperty("Name"))
			{
				this.Name = content.GetPropertyAsString("Name");
			}

			if (content.HasProperty("BackgroundColor"))
			{
				this.BackgroundColor = content.GetPropertyAsString("BackgroundColor");
			}

			if (content.HasProperty("Border"))
			{
				// The cast throws InvalidCastException if the stored object is not a Borders. The
				// same applies to the other composite and Unit casts below.
				this.Border = (Borders)content.GetPropertyAsPersistableObject("Border");
			}

			if (content.HasProperty("Color"))
			{
				this.Color = content.GetPropertyAsString("Color");
			}

			if (content.HasProperty("ColumnSpacing"))
			{
				this.ColumnSpacing = content.GetPropertyAsString("ColumnSpacing");
			}

			if (content.HasProperty("FontFamily"))
			{
				this.FontFamily = content.GetPropertyAsString("FontFamily");
			}

			if (content.HasProperty("FontSize"))
			{
				this.FontSize = (Unit)content.GetPropertyAsPersistableObject("FontSize");
			}

			if (content.HasProperty("FontStyle"))
			{
				// Enum values are stored as strings and turned back into members by EnumParser.
				this.FontStyle = EnumParser<FontStyle>.Parse(content.GetPropertyAsString("FontStyle"), true);
			}

			if (content.HasProperty("FontWeight"))
			{
				this.FontWeight = EnumParser<FontWeight>.Parse(content.GetPropertyAsString("FontWeight"), true);
			}

			if (content.HasProperty("Format"))
			{
				this.Format = (Format)content.GetPropertyAsPersistableObject("Format");
			}

			if (content.HasProperty("BackgroundImage"))
			{
				this.BackgroundImage = (BackgroundImage)content.GetPropertyAsPersistableObject("BackgroundImage");
			}

			if (content.HasProperty("Height"))
			{
				this.Height = (Unit)content.GetPropertyAsPersistableObject("Height");
			}

			if (content.HasProperty("Padding"))
			{
				this.Padding = (Paddings)content.GetPropertyAsPersistableObject("Padding");
			}

			if (content.HasProperty("Margin"))
			{
				this.Margin = (Margins)content.GetPropertyAsPersistableObject("Margin");
			}

			if (content.HasProperty("TextAlign"))
			{
				this.TextAlign = EnumParser<TextAlign>.Parse(content.GetPropertyAsString("TextAlign"), true);
			}

			if (content.HasProperty("TextDecoration"))
			{
				this.TextDecoration = EnumParser<TextDecoration>.Parse(content.GetPropertyAsString("TextDecoration"), true);
			}

			if (content.HasProperty("VerticalAlign"))
			{
				this.VerticalAlign = EnumParser<VerticalAlign>.Parse(content.GetPropertyAsString("VerticalAlign"), true);
			}
			
			if (content.HasProperty("Width"))
			{
				this.Width = (Unit)content.GetPropertyAsPersistableObject("Width");
			}

			if (content.HasProperty("MinWidth"))
			{
				this.MinWidth = (Unit)content.GetPropertyAsPersistableObject("MinWidth");
			}

			if (content.HasProperty("MaxWidth"))
			{
				this.MaxWidth = (Unit)content.GetPropertyAsPersistableObject("MaxWidth");
			}
		}

		/// <summary>
		/// Performs the custom serialization of the class using the supplied serialization info.
		/// </summary>
		/// <param name="content">The serialization info that represents the class.</param>
		protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
		{
			// The base class saves first. Strings are written only when non-empty, and enums and
			// objects only when set; keys match the names that OnLoad looks for.
			base.OnSave(content);

			if (!string.IsNullOrEmpty(_name))
			{
				content.SetProperty("Name", this.Name);
			}

			if (!string.IsNullOrEmpty(_backgroundColor))
			{
				content.SetProperty("BackgroundColor", this.BackgroundColor);
			}

			// The field is tested so that saving never creates an empty Borders. A Borders created
			// earlier by a read of the getter is still saved.
			if (_border != null)
			{
				content.SetProperty("Border", this.Border);
			}

			if (!string.IsNullOrEmpty(_color))
			{
				content.SetProperty("Color", this.Color);
			}

			if (!string.IsNullOrEmpty(_columnSpacing))
			{
				content.SetProperty("ColumnSpacing", this.ColumnSpacing);
			}

			if (!string.IsNullOrEmpty(_fontFamily))
			{
				content.SetProperty("FontFamily", this.FontFamily);
			}

			if (_fontSize != null)
			{
				content.SetProperty("FontSize", this.FontSize);
			}

			if (_fontStyle.HasValue)
			{
				content.SetProperty("FontStyle", this.FontStyle);
			}

			if (_fontWeight.HasValue)
			{
				// On a nullable enum that has a value, ToString gives the member's name; OnLoad
				// parses that name back.
				content.SetProperty("FontWeight", this.FontWeight.ToString());
			}

			if (_format != null)
			{
				content.SetProperty("Format", this.Format);
			}

			if (_backgroundImage != null)
			{
				content.SetProperty("BackgroundImage", this.BackgroundImage);
			}

			if (_height != null)
			{
				content.SetProperty("Height", this.Height);
			}

			if (_padding != null)
			{
				content.SetProperty("Padding", this.Padding);
			}

			if (_margin != null)
			{
				content.SetProperty("Margin", this.Margin);
			}

			if (_textAlign.HasValue)
			{
				content.SetProperty("TextAlign", this.TextAlign.ToString());
			}

			if (_textDecoration.HasValue)
			{
				content.SetProperty("TextDecoration", this.TextDecoration.ToString());
			}

			if (_verticalAlign.HasValue)
			{
				content.SetProperty("VerticalAlign", this.VerticalAlign.ToString());
			}

			if (_width != null)
			{
				content.SetProperty("Width", this.Width);
			}

			if (_minWidth != null)
			{
				content.SetProperty("MinWidth", this.MinWidth);
			}

			if (_maxWidth != null)
			{
				content.SetProperty("MaxWidth", this.MaxWidth);
			}
		}

		/// <summary>
		/// Disposes the object.
		/// </summary>
		/// <param name="disposing">
		/// 	<c>true</c> if explicitly disposing, otherwise <c>false</c> when finalizing.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			// The guard makes repeated Dispose calls skip the clean-up. base.Dispose is still
			// called on every call.
			if (!this.IsDisposed)
			{
				_name = null;
				_backgroundColor = null;
				_fontStyle = null;
				_fontFamily = null;
				_fontWeight = null;
				_textDecoration = null;
				_textAlign = null;
				_verticalAlign = null;
				_color = null;
				_columnSpacing = null;

				// Nested objects are disposed only on an explicit dispose, not when finalizing. In
				// both cases their references are cleared below.
				if (disposing)
				{
					if (_border != null)
					{
						_border.Dispose();
					}

					if (_padding != null)
					{
						_padding.Dispose();
					}

					if (_margin != null)
					{
						_margin.Dispose();
					}

					if (_fontSize != null)
					{
						_fontSize.Dispose();
					}

					if (_height != null)
					{
						_height.Dispose();
					}

					if (_width != null)
					{
						_width.Dispose();
					}

					if (_minWidth != null)
					{
						_minWidth.Dispose();
					}

					if (_maxWidth != null)
					{
						_maxWidth.Dispose();
					}

					if (_format != null)
					{
						_format.Dispose();
					}

					if (_backgroundImage != null)
					{
						_backgroundImage.Dispose();
					}
				}

				// Clearing the references lets the writers and IsEmpty see these values as unset
				// after disposal.
				_format = null;
				_backgroundImage = null;
				_maxWidth = null;
				_minWidth = null;
				_width = null;
				_height = null;
				_fontSize = null;
				_margin = null;
				_border = null;
				_padding = null;
			}

			base.Dispose(disposing);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Loads the object from the specified xml.
		/// </summary>
		/// <param name="definition">An xml string containing the object definition.</param>
		public void FromXml(string definition)
		{
			// Null or empty input is a no-op rather than an error.
			if (string.IsNullOrEmpty(definition))
			{
				return;
			}

			using (var stringReader = new StringReader(definition))
			using (XmlReader reader = XmlHelper.CreateXmlReader(stringReader))
			{
				// ReadToFollowing moves to the first Style element at any depth. If none exists,
				// the object is left unchanged.
				if (reader.ReadToFollowing(Style.ITEM_NODE_NAME))
				{
					this.ReadXml(reader);
				}
			}
		}

		/// <summary>
		/// Dumps an xml string containing the object definition.
		/// </summary>
		/// <returns>The object definition.</returns>
		public string ToXml()
		{
			var stringBuilder = new StringBuilder();
			using (XmlWriter writer = XmlHelper.CreateXmlWriter(stringBuilder))
			{
				// WriteXml writes only attributes and children, so the Style wrapper element is
				// opened and closed here.
				writer.WriteStartElement(Style.ITEM_NODE_NAME);
				this.WriteXml(writer);
				writer.WriteEndElement();
			}

			return stringBuilder.ToString();
		}

		internal void ReadXml(XmlReader reader)
		{
			// After Dispose the nested objects are gone, so reading is refused.
			if (this.IsDisposed)
			{
				throw new ObjectDisposedException(this.GetType().FullName);
			}

			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			#region reader.ReadAttributes

			// The ID attribute becomes the Guid; new Guid throws FormatException on a malformed
			// value. Every other attribute, including the IsDefault flag that WriteXml writes,
			// goes to the base ReadXmlAttribute. IsDefault itself is always recomputed from Name.
			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();

				do
				{
					switch (reader.Name)
					{
						case "ID":
							this.Guid = new Guid(reader.Value);
							break;

						default:
							this.ReadXmlAttribute(reader);
							break;
					}
				} while (reader.MoveToNextAttribute());

				// Returns from the attribute nodes to the element, which ReadStartElement
				// requires.
				reader.MoveToElement();
			}

			#endregion

			#region reader.Read

			string elementName = reader.Name;
			// IsEmptyElement must be captured before ReadStartElement moves past the start tag.
			// For <Style/> there is no end element, so the early return avoids a failing
			// ReadEndElement.
			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();

			if (isEmpty)
			{
				// no more work to do
				return;
			}

			// Loops until the end tag that matches this element's name. Each case must advance the
			// reader, or the loop never ends; unknown nodes are passed over with Skip together
			// with their content.
			while (reader.NodeType != XmlNodeType.EndElement || (reader.NodeType == XmlNodeType.EndElement && reader.Name != elementName))
			{
				switch (reader.Name)
				{
					case "Name":
						this.Name = reader.ReadElementString();
						break;

					case "Border":
						this.Border.ReadXml(reader);
						break;

					case "BackgroundColor":
						this.BackgroundColor = reader.ReadElementString();
						break;

					// The Font group holds Family, Size, Weight, Color and a child named Style
					// that carries the font style, matching what WriteXml writes.
					case "Font":
					{
						if (reader.IsEmptyElement)
						{
							reader.ReadStartElement();
						}
						else
						{
							reader.ReadStartElement();

							// The inner loop stops at the first end element, which is Font's own
							// end tag; ReadEndElement below consumes it.
							while (reader.NodeType != XmlNodeType.EndElement && reader.Name != "Font")
							{
								switch (reader.Name)
								{
									// Inside Font, the element named by ITEM_NODE_NAME carries
									// FontStyle, not a nested Style.
									case Styling.Style.ITEM_NODE_NAME:
										this.FontStyle = EnumParser<FontStyle>.Parse(reader.ReadElementString(), true);
										break;

									case "Family":
										this.FontFamily = reader.ReadElementString();
										break;

									case "Size":
										// Unit parses with the invariant culture. For example,
										// "10.5pt" gives Point 10.5, while "12.7" has no suffix,
										// becomes Pixel and is truncated to 12. An unknown suffix,
										// or a value outside the short range, throws
										// ArgumentOutOfRangeException.
										this.FontSize = new Unit(reader.ReadElementString());
										break;

									case "Weight":
										this.FontWeight = EnumParser<FontWeight>.Parse(reader.ReadElementString(), true);
										break;

									case "Color":
										this.Color = reader.ReadElementString();
										break;

									default:
										reader.Skip();
										break;
								}
							}

							reader.ReadEndElement();
						}
					}
					break;

					// These flat element names are also accepted at the top level, although
					// WriteXml only writes these values inside the Font and Text groups.
					case "FontFamily":
						this.FontFamily = reader.ReadElementString();
						break;

					case "FontSize":
						this.FontSize = new Unit(reader.ReadElementString());
						break;

					case "FontWeight":
						this.FontWeight = EnumParser<FontWeight>.Parse(reader.ReadElementString(), true);
						break;

					case "Text":
					{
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
									case "Decoration":
										this.TextDecoration = EnumParser<TextDecoration>.Parse(reader.ReadElementString(), true);
										break;

									case "Align":
										this.TextAlign = EnumParser<TextAlign>.Parse(reader.ReadElementString(), true);
										break;

									default:
										reader.Skip();
										break;
								}
							}

							reader.ReadEndElement();
						}
					}
					break;

					case "TextDecoration":
						this.TextDecoration = EnumParser<TextDecoration>.Parse(reader.ReadElementString(), true);
						break;

					case "TextAlign":
						this.TextAlign = EnumParser<TextAlign>.Parse(reader.ReadElementString(), true);
						break;

					case "VerticalAlign":
						this.VerticalAlign = EnumParser<VerticalAlign>.Parse(reader.ReadElementString(), true);
						break;

					case "Color":
						this.Color = reader.ReadElementString();
						break;

					case "Padding":
						// Padding and Margin are read into the existing object, which the getter
						// creates if needed. Format and BackgroundImage below are replaced with
						// new instances before reading.
						this.Padding.ReadXml(reader);
						break;

					case "Margin":
						this.Margin.ReadXml(reader);
						break;

					case "ColumnSpacing":
						this.ColumnSpacing = reader.ReadElementString();
						break;

					case "Format":
						this.Format = new Format();
						this.Format.ReadXml(reader);
						break;

					case "BackgroundImage":
						this.BackgroundImage = new BackgroundImage();
						this.BackgroundImage.ReadXml(reader);
						break;

					case "Height":
						this.Height = new Unit(reader.ReadElementString());
						break;

					case "Width":
						this.Width = new Unit(reader.ReadElementString());
						break;

					case "MinWidth":
						this.MinWidth = new Unit(reader.ReadElementString());
						break;

					case "MaxWidth":
						this.MaxWidth = new Unit(reader.ReadElementString());
						break;

					default:
						reader.Skip();
						break;
				}
			}

			// Consumes this style's own end tag, leaving the reader on the node after it.
			reader.ReadEndElement();

			#endregion
		}

		internal void WriteXml(XmlWriter writer)
		{
			// Disposal clears the fields, so writing a disposed style is refused.
			if (this.IsDisposed)
			{
				throw new ObjectDisposedException(this.GetType().FullName);
			}

			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			// The IsDefault attribute is written only when Name is null. All attributes, including
			// those from WriteXmlAttributes, must come before the first child element, because
			// XmlWriter refuses attributes once element content has started.
			if (this.IsDefault)
			{
				writer.WriteAttributeString("IsDefault", this.IsDefault.ToString());
			}

			this.WriteXmlAttributes(writer);

			if (!string.IsNullOrEmpty(_name))
			{
				writer.WriteElementString("Name", this.Name);
			}

			// Composite values are tested through their fields so that writing does not create
			// empty objects through the lazy getters.
			if (_border != null)
			{
				writer.WriteStartElement("Border");
				this.Border.WriteXml(writer);
				writer.WriteEndElement();
			}

			// Unlike OnSave, this tests only for null, so an empty string is written as an empty
			// element.
			if (this.BackgroundColor != null)
			{
				writer.WriteElementString("BackgroundColor", this.BackgroundColor);
			}

			// Color is grouped inside Font in XML, although OnSave stores it as a top-level
			// property. The Font element is written if any of the five font values is set.
			if (this.FontFamily != null || this.FontSize != null || this.FontStyle.HasValue || this.FontWeight.HasValue || this.Color != null)
			{
				writer.WriteStartElement("Font");

				if (this.FontFamily != null)
				{
					writer.WriteElementString("Family", this.FontFamily);
				}

				if (this.FontSize != null)
				{
					writer.WriteElementString("Size", this.FontSize.ToString());
				}

				if (this.Color != null)
				{
					writer.WriteElementString("Color", this.Color);
				}

				if (this.FontStyle.HasValue)
				{
					// The font style is written under the element name Style, which ReadXml's Font
					// loop reads back.
					writer.WriteElementString(Styling.Style.ITEM_NODE_NAME, this.FontStyle.ToString());
				}

				if (this.FontWeight.HasValue)
				{
					writer.WriteElementString("Weight", this.FontWeight.ToString());
				}

				writer.WriteEndElement();
			}

			// Decoration and Align share one Text element; it is written only if at least one of
			// them is set.
			if (this.TextAlign.HasValue || this.TextDecoration.HasValue)
			{
				writer.WriteStartElement("Text");

				if (this.TextDecoration.HasValue)
				{
					writer.WriteElementString("Decoration", this.TextDecoration.ToString());
				}

				if (this.TextAlign.HasValue)
				{
					writer.WriteElementString("Align", this.TextAlign.ToString());
				}

				writer.WriteEndElement();
			}

			if (this.VerticalAlign.HasValue)
			{
				writer.WriteElementString("VerticalAlign", this.VerticalAlign.ToString());
			}

			if (_padding != null)
			{
				writer.WriteStartElement("Padding");
				this.Padding.WriteXml(writer);
				writer.WriteEndElement();
			}

			if (_margin != null)
			{
				writer.WriteStartElement("Margin");
				this.Margin.WriteXml(writer);
				writer.WriteEndElement();
			}

			if (this.ColumnSpacing != null)
			{
				writer.WriteElementString("ColumnSpacing", this.ColumnSpacing);
			}

			if (_format != null)
			{
				writer.WriteStartElement("Format");
				this.Format.WriteXml(writer);
				writer.WriteEndElement();
			}

			if (_backgroundImage != null)
			{
				writer.WriteStartElement("BackgroundImage");
				this.BackgroundImage.WriteXml(writer);
				writer.WriteEndElement();
			}

			// The Unit properties have no lazy getter, so calling the getter here creates nothing.
			// A Unit of type Zero writes an empty string, which new Unit("") reads back as Zero.
			if (this.Height != null)
			{
				writer.WriteElementString("Height", this.Height.ToString());
			}

			if (this.Width != null)
			{
				writer.WriteElementString("Width", this.Width.ToString());
			}

			if (this.MinWidth != null)
			{
				writer.WriteElementString("MinWidth", this.MinWidth.ToString());
			}

			if (this.MaxWidth != null)
			{
				writer.WriteElementString("MaxWidth", this.MaxWidth.ToString());
			}
		}

		/// <summary>
		/// Creates a deep copy of this instance.
		/// </summary>
		/// <typeparam name="T">The subtype of PersistableObject to clone.</typeparam>
		/// <returns>A copy of this instance.</returns>
		public override T Clone<T>()
		{
			// The base clone supplies the new instance. Fields are then copied directly, so no
			// change notifications are raised on the copy.
			var instance = base.Clone<Style>();

			instance._name = _name;
			instance._backgroundColor = _backgroundColor;
			instance._fontStyle = _fontStyle;
			instance._fontFamily = _fontFamily;
			instance._fontWeight = _fontWeight;
			instance._textDecoration = _textDecoration;
			instance._textAlign = _textAlign;
			instance._verticalAlign = _verticalAlign;
			instance._color = _color;
			instance._columnSpacing = _columnSpacing;

			// Each non-null nested object gets its own Clone call, so the copy does not hold the
			// same instances as the source.
			if (_format != null)
			{
				instance._format = _format.Clone<Format>();
			}

			if (_backgroundImage != null)
			{
				instance._backgroundImage = _backgroundImage.Clone<BackgroundImage>();
			}

			if (_border != null)
			{
				instance._border = _border.Clone<Borders>();
			}

			if (_fontSize != null)
			{
				instance._fontSize = _fontSize.Clone<Unit>();
			}

			if (_padding != null)
			{
				instance._padding = _padding.Clone<Paddings>();
			}

			if (_margin != null)
			{
				instance._margin = _margin.Clone<Margins>();
			}

			if (_height != null)
			{
				instance._height = _height.Clone<Unit>();
			}

			if (_width != null)
			{
				instance._width = _width.Clone<Unit>();
			}

			if (_minWidth != null)
			{
				instance._minWidth = _minWidth.Clone<Unit>();
			}

			if (_maxWidth != null)
			{
				instance._maxWidth = _maxWidth.Clone<Unit>();
			}

			// The as cast returns null if T cannot hold a Style.
			return instance as T;
		}

		#endregion
	}
}
