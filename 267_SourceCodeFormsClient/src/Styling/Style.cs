/*
 * Carries a control's styling values, converts them to and from the archive format and XML, and
 * builds a merged style from a default and a custom one. Scalar values are strings or nullable
 * enums. The border, margin, padding and background image parts are created on demand by their
 * getters, but serialization and merging read the backing fields, so parts nobody touched stay
 * null and are not written. Load and Save must keep the same field order and presence flags.
 * ReadXml accepts both the grouped Font and Text form and flat element names; WriteXml emits the
 * grouped form.
 */
using System;
using System.Xml;

using SourceCode.Serialization;

namespace SourceCode.Forms.Client.Styling
{
	/// <summary>
	/// The styling of a control, in the forms server's archive and XML formats. Unset values stay
	/// null, so a merge takes only what is set. A style with no name is the default style.
	/// </summary>
	public sealed class Style : IClientObjectWithName
	{
		/// <summary>
		/// These stay null until a getter, Load, ReadXml or MergeStyles creates them. Merely
		/// reading Border, Margin, Padding or BackgroundImage sets the field, and Save then writes
		/// that empty part with a true presence flag.
		/// </summary>
		private Borders _border;
		private Margins _margin;
		private Paddings _padding;
		private BackgroundImage _backgroundImage;

		internal Style()
		{
		}

		public string Name { get; private set; }

		public bool IsDefault
		{
			// Only null counts as default; a style whose name is an empty string is not default.
			get { return Name == null; }
		}

		public string BackgroundColor { get; private set; }

		public FontStyle? FontStyle { get; private set; }

		public string FontFamily { get; private set; }

		public string FontSize { get; private set; }

		public FontWeight? FontWeight { get; private set; }

		public TextDecoration? TextDecoration { get; private set; }

		public TextAlign? TextAlign { get; private set; }

		public VerticalAlign? VerticalAlign { get; private set; }

		public string Color { get; private set; }

		public string ColumnSpacing { get; private set; }

		public Format Format { get; private set; }

		public string Height { get; private set; }

		public string Width { get; private set; }

		public string MinWidth { get; private set; }

		public string MaxWidth { get; private set; }

		public Borders Border
		{
			get { return _border ?? (_border = new Borders()); }
		}

		public Margins Margin
		{
			get { return _margin ?? (_margin = new Margins()); }
		}

		public Paddings Padding
		{
			get { return _padding ?? (_padding = new Paddings()); }
		}

		public BackgroundImage BackgroundImage
		{
			get { return _backgroundImage ?? (_backgroundImage = new BackgroundImage()); }
		}

		#region ArchiveX Serialization

		/// <summary>
		/// Reads the fields in the order Save writes them; each optional value follows a presence
		/// flag.
		/// </summary>
		internal void Load(ArchiveX ax)
		{
			if (ax == null) throw new ArgumentNullException("ax");

			Name = ax.GetString();
			BackgroundColor = ax.GetString();
			FontStyle = ax.GetBool() ? (FontStyle?)ax.GetInt32() : null;
			FontFamily = ax.GetString();
			FontSize = ax.GetString();
			FontWeight = ax.GetBool() ? (FontWeight?)ax.GetInt32() : null;
			TextDecoration = ax.GetBool() ? (TextDecoration?)ax.GetInt32() : null;
			TextAlign = ax.GetBool() ? (TextAlign?)ax.GetInt32() : null;
			VerticalAlign = ax.GetBool() ? (VerticalAlign?)ax.GetInt32() : null;
			Color = ax.GetString();
			ColumnSpacing = ax.GetString();

			// When the flag is false, Format is left as it was, unlike the parts below, which are
			// reset.
			if (ax.GetBool())
			{
				Format = new Format();
				Format.Load(ax);
			}

			// Cleared first so that the getter on the next line builds a new instance to load
			// into; when the flag is false the field stays null.
			_backgroundImage = null;
			if (ax.GetBool())
				BackgroundImage.Load(ax);

			Height = ax.GetString();
			Width = ax.GetString();
			MinWidth = ax.GetString();
			MaxWidth = ax.GetString();

			// Each part is either replaced by a new instance or set to null according to its flag,
			// and the null-conditional call loads only when one was created.
			_border = ax.GetBool() ? new Borders() : null;
			_border?.Load(ax);
			_margin = ax.GetBool() ? new Margins() : null;
			_margin?.Load(ax);
			_padding = ax.GetBool() ? new Paddings() : null;
			_padding?.Load(ax);
		}

		internal void Save(ArchiveX ax)
		{
			if (ax == null) throw new ArgumentNullException("ax");

			ax.AddString(Name);
			ax.AddString(BackgroundColor);
			AddEnum(ax, FontStyle);
			ax.AddString(FontFamily);
			ax.AddString(FontSize);
			AddEnum(ax, FontWeight);
			AddEnum(ax, TextDecoration);
			AddEnum(ax, TextAlign);
			AddEnum(ax, VerticalAlign);
			ax.AddString(Color);
			ax.AddString(ColumnSpacing);

			ax.AddBool(Format != null);
			if (Format != null)
				Format.Save(ax);

			// Uses the field, not the property, so saving does not itself create an empty image.
			ax.AddBool(_backgroundImage != null);
			if (_backgroundImage != null)
				_backgroundImage.Save(ax);

			ax.AddString(Height);
			ax.AddString(Width);
			ax.AddString(MinWidth);
			ax.AddString(MaxWidth);

			ax.AddBool(_border != null);
			if (_border != null)
				_border.Save(ax);
			ax.AddBool(_margin != null);
			if (_margin != null)
				_margin.Save(ax);
			ax.AddBool(_padding != null);
			if (_padding != null)
				_padding.Save(ax);
		}

		/// <summary>
		/// Writes a presence flag and, when set, the enum's underlying integer via Convert.ToInt32,
		/// which Load casts back. For example, an unset TextAlign writes just false.
		/// </summary>
		private static void AddEnum<TEnum>(ArchiveX ax, TEnum? value) where TEnum : struct
		{
			ax.AddBool(value.HasValue);
			if (value.HasValue)
				ax.AddInt32(Convert.ToInt32(value.Value));
		}

		#endregion

		#region Xml Serialization

		/// <summary>
		/// Reads the style element the reader is on, through its end tag. Font and Text group their
		/// values; the flat FontStyle, FontFamily, FontSize, FontWeight, TextDecoration and
		/// TextAlign elements are read as well. Unknown elements are skipped.
		/// </summary>
		internal void ReadXml(XmlReader reader)
		{
			if (reader == null) throw new ArgumentNullException("reader");

			// Captured before ReadStartElement. An empty element has no content and no end tag, so
			// reading stops at once.
			string name = reader.Name;
			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmpty) return;

			while (reader.NodeType != XmlNodeType.EndElement || reader.Name != name)
			{
				if (reader.Name == "Font" || reader.Name == "Text")
				{
					string group = reader.Name;
					bool isEmptyGroup = reader.IsEmptyElement;
					reader.ReadStartElement();
					// An empty group such as <Font/> has no end tag, so control returns to the
					// outer loop without ReadEndElement.
					if (isEmptyGroup) continue;

					// Each ReadValue call consumes one whole child element, so this loop stops at
					// the group's end tag.
					while (reader.NodeType != XmlNodeType.EndElement)
						ReadValue(reader, group);
					reader.ReadEndElement();
				}
				else
				{
					// Outside a group, the element name is the key itself.
					ReadValue(reader, String.Empty);
				}
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// Reads one value element; inside Font and Text the element names are short forms of the
		/// flat ones ("Size" for "FontSize", "Align" for "TextAlign"), and a Font's Color is the
		/// style's Color.
		/// </summary>
		private void ReadValue(XmlReader reader, string group)
		{
			// Examples: Size inside Font gives FontSize, Align inside Text gives TextAlign, a flat
			// FontSize stays FontSize, and Color inside Font stays Color. Color inside Text
			// becomes TextColor, which matches no case and is skipped.
			string key = (group == "Font" && reader.Name == "Color") ? reader.Name : group + reader.Name;
			switch (key)
			{
				case "Name": Name = reader.ReadElementString(); break;
				case "BackgroundColor": BackgroundColor = reader.ReadElementString(); break;
				// An empty element parses to null, and the null-coalescing operator keeps the
				// value already held.
				case "FontStyle": FontStyle = ParseEnum<FontStyle>(reader.ReadElementString()) ?? FontStyle; break;
				case "FontFamily": FontFamily = reader.ReadElementString(); break;
				case "FontSize": FontSize = reader.ReadElementString(); break;
				case "FontWeight": FontWeight = ParseEnum<FontWeight>(reader.ReadElementString()) ?? FontWeight; break;
				case "Color": Color = reader.ReadElementString(); break;
				case "TextDecoration": TextDecoration = ParseEnum<TextDecoration>(reader.ReadElementString()) ?? TextDecoration; break;
				case "TextAlign": TextAlign = ParseEnum<TextAlign>(reader.ReadElementString()) ?? TextAlign; break;
				case "VerticalAlign": VerticalAlign = ParseEnum<VerticalAlign>(reader.ReadElementString()) ?? VerticalAlign; break;
				case "ColumnSpacing": ColumnSpacing = reader.ReadElementString(); break;
				case "Height": Height = reader.ReadElementString(); break;
				case "Width": Width = reader.ReadElementString(); break;
				case "MinWidth": MinWidth = reader.ReadElementString(); break;
				case "MaxWidth": MaxWidth = reader.ReadElementString(); break;
				// A new part replaces any earlier one, so when the element appears twice the last
				// one wins.
				case "Border": (_border = new Borders()).ReadXml(reader); break;
				case "Margin": (_margin = new Margins()).ReadXml(reader); break;
				case "Padding": (_padding = new Paddings()).ReadXml(reader); break;
				case "Format": (Format = new Format()).ReadXml(reader); break;
				case "BackgroundImage": (_backgroundImage = new BackgroundImage()).ReadXml(reader); break;
				default: reader.Skip(); break;
			}
		}

		/// <summary>
		/// Enum names match without regard to case; an empty value gives null.
		/// </summary>
		private static TEnum? ParseEnum<TEnum>(string value) where TEnum : struct
		{
			// A string naming no member makes Enum.Parse throw ArgumentException; a numeric string
			// is accepted as the underlying value.
			return String.IsNullOrEmpty(value) ? (TEnum?)null : (TEnum)Enum.Parse(typeof(TEnum), value, true);
		}

		/// <summary>
		/// Writes the content of the style element, which the caller opens and closes.
		/// </summary>
		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null) throw new ArgumentNullException("writer");

			// The attribute must be written before any child element. ReadXml does not read it
			// back; a reloaded style is default again because no Name element is written when Name
			// is null.
			if (IsDefault)
				writer.WriteAttributeString("IsDefault", IsDefault.ToString());
			if (!String.IsNullOrEmpty(Name))
				writer.WriteElementString("Name", Name);
			if (!Borders.IsNullOrEmpty(_border))
				WriteElement(writer, "Border", _border.WriteXml);
			WriteString(writer, "BackgroundColor", BackgroundColor);

			// The Font group is written only when one of its values is set. It holds the style's
			// Color, which ReadValue maps back without the Font prefix.
			if (FontFamily != null || FontSize != null || FontStyle != null || FontWeight != null || Color != null)
			{
				writer.WriteStartElement("Font");
				WriteString(writer, "Family", FontFamily);
				WriteString(writer, "Size", FontSize);
				WriteString(writer, "Color", Color);
				// Enum members are written by name, which ParseEnum reads back.
				WriteString(writer, "Style", FontStyle?.ToString());
				WriteString(writer, "Weight", FontWeight?.ToString());
				writer.WriteEndElement();
			}
			if (TextAlign != null || TextDecoration != null)
			{
				writer.WriteStartElement("Text");
				WriteString(writer, "Decoration", TextDecoration?.ToString());
				WriteString(writer, "Align", TextAlign?.ToString());
				writer.WriteEndElement();
			}
			WriteString(writer, "VerticalAlign", VerticalAlign?.ToString());

			if (!Paddings.IsNullOrEmpty(_padding))
				WriteElement(writer, "Padding", _padding.WriteXml);
			if (!Margins.IsNullOrEmpty(_margin))
				WriteElement(writer, "Margin", _margin.WriteXml);
			WriteString(writer, "ColumnSpacing", ColumnSpacing);
			if (!Format.IsNullOrEmpty(Format))
				WriteElement(writer, "Format", Format.WriteXml);
			if (!BackgroundImage.IsNullOrEmpty(_backgroundImage))
				WriteElement(writer, "BackgroundImage", _backgroundImage.WriteXml);
			WriteString(writer, "Height", Height);
			WriteString(writer, "Width", Width);
			WriteString(writer, "MinWidth", MinWidth);
			WriteString(writer, "MaxWidth", MaxWidth);
		}

		/// <summary>
		/// Null values are left out, but an empty string still produces an empty element, which
		/// reads back as an empty string.
		/// </summary>
		private static void WriteString(XmlWriter writer, string name, string value)
		{
			if (value != null)
				writer.WriteElementString(name, value);
		}

		private static void WriteElement(XmlWriter writer, string name, Action<XmlWriter> writeContent)
		{
			writer.WriteStartElement(name);
			writeContent(writer);
			writer.WriteEndElement();
		}

		#endregion

		/// <summary>
		/// Each value comes from the custom style where it is set, else from the default style,
		/// else it stays; borders, margins, paddings and formats are merged part by part. The name
		/// is the custom style's whenever there is one.
		/// </summary>
		internal void MergeStyles(Style defaultStyle, Style customStyle)
		{
			// Pick takes the default first and the custom second. For example, default "red",
			// custom "" and current "blue" give "red"; with both sources empty, the current "blue"
			// stays.
			BackgroundColor = Pick(defaultStyle?.BackgroundColor, customStyle?.BackgroundColor, BackgroundColor);
			Color = Pick(defaultStyle?.Color, customStyle?.Color, Color);
			ColumnSpacing = Pick(defaultStyle?.ColumnSpacing, customStyle?.ColumnSpacing, ColumnSpacing);
			FontFamily = Pick(defaultStyle?.FontFamily, customStyle?.FontFamily, FontFamily);
			FontSize = Pick(defaultStyle?.FontSize, customStyle?.FontSize, FontSize);
			Height = Pick(defaultStyle?.Height, customStyle?.Height, Height);
			Width = Pick(defaultStyle?.Width, customStyle?.Width, Width);
			MinWidth = Pick(defaultStyle?.MinWidth, customStyle?.MinWidth, MinWidth);
			MaxWidth = Pick(defaultStyle?.MaxWidth, customStyle?.MaxWidth, MaxWidth);
			// For the nullable enums, the custom value wins, then the default, then the current
			// value.
			FontStyle = customStyle?.FontStyle ?? defaultStyle?.FontStyle ?? FontStyle;
			FontWeight = customStyle?.FontWeight ?? defaultStyle?.FontWeight ?? FontWeight;
			TextAlign = customStyle?.TextAlign ?? defaultStyle?.TextAlign ?? TextAlign;
			TextDecoration = customStyle?.TextDecoration ?? defaultStyle?.TextDecoration ?? TextDecoration;
			VerticalAlign = customStyle?.VerticalAlign ?? defaultStyle?.VerticalAlign ?? VerticalAlign;

			// A part is rebuilt only when either source has content, and the rebuilt part merges
			// only the two sources, so this style's own earlier part is replaced. When neither
			// source has content, the current part stays.
			if (!Borders.IsNullOrEmpty(customStyle?._border) || !Borders.IsNullOrEmpty(defaultStyle?._border))
				(_border = new Borders()).MergeStyles(defaultStyle?._border, customStyle?._border);
			if (!Margins.IsNullOrEmpty(customStyle?._margin) || !Margins.IsNullOrEmpty(defaultStyle?._margin))
				(_margin = new Margins()).MergeStyles(defaultStyle?._margin, customStyle?._margin);
			if (!Paddings.IsNullOrEmpty(customStyle?._padding) || !Paddings.IsNullOrEmpty(defaultStyle?._padding))
				(_padding = new Paddings()).MergeStyles(defaultStyle?._padding, customStyle?._padding);
			if (!Format.IsNullOrEmpty(customStyle?.Format) || !Format.IsNullOrEmpty(defaultStyle?.Format))
				(Format = new Format()).MergeStyles(defaultStyle?.Format, customStyle?.Format);

			// The background image is shared with the style it comes from.
			if (!BackgroundImage.IsNullOrEmpty(customStyle?._backgroundImage))
				_backgroundImage = customStyle._backgroundImage;
			else if (!BackgroundImage.IsNullOrEmpty(defaultStyle?._backgroundImage))
				_backgroundImage = defaultStyle._backgroundImage;

			// The custom style's name is taken even when it is null, which makes this style
			// default.
			if (customStyle != null)
				Name = customStyle.Name;
			else if (defaultStyle != null)
				Name = defaultStyle.Name;
		}

		/// <summary>
		/// Empty strings count as unset on both sources, so the current value survives only when
		/// neither source has a non-empty value.
		/// </summary>
		private static string Pick(string defaultValue, string customValue, string currentValue)
		{
			if (!String.IsNullOrEmpty(customValue))
				return customValue;
			return String.IsNullOrEmpty(defaultValue) ? currentValue : defaultValue;
		}
	}
}
