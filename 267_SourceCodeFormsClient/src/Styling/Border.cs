/*
 * Holds one side of a border and round-trips it through the binary archive and XML; it can also
 * merge a default side with a custom side. In the archive, Style and Width each follow a presence
 * flag, and Load must read in the same order that Save writes. ReadXml consumes the whole element
 * through its end tag. WriteXml writes only the child elements and leaves the caller to open and
 * close the element.
 */
using System;
using System.Xml;

using SourceCode.Serialization;

namespace SourceCode.Forms.Client.Styling
{
	/// <summary>
	/// The style, color and width of one side of a border; unset values stay null.
	/// </summary>
	public sealed class Border
	{
		internal Border()
		{
		}

		public BorderStyle? Style { get; private set; }

		public string Color { get; private set; }

		public Unit Width { get; private set; }

		internal static bool IsNullOrEmpty(Border border)
		{
			return border == null || (!border.Style.HasValue && Unit.IsNullOrEmpty(border.Width) && String.IsNullOrEmpty(border.Color));
		}

		internal void Load(ArchiveX ax)
		{
			if (ax == null) throw new ArgumentNullException("ax");

			Style = ax.GetBool() ? (BorderStyle?)ax.GetInt32() : null;
			Color = ax.GetString();
			// When the flag is false, Width is not touched and keeps whatever it held before.
			if (ax.GetBool())
			{
				Width = new Unit();
				Width.Load(ax);
			}
		}

		internal void Save(ArchiveX ax)
		{
			if (ax == null) throw new ArgumentNullException("ax");

			ax.AddBool(Style.HasValue);
			if (Style.HasValue)
				ax.AddInt32((int)Style.Value);
			ax.AddString(Color);
			ax.AddBool(Width != null);
			if (Width != null)
				Width.Save(ax);
		}

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null) throw new ArgumentNullException("reader");

			string name = reader.Name;
			// Captured before ReadStartElement moves the reader. An empty element such as
			// <Border/> has no end tag, so the method must return without calling ReadEndElement.
			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmpty) return;

			while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == name))
			{
				switch (reader.Name)
				{
					case "Style":
						string style = reader.ReadElementString();
						// An empty Style element leaves Style unchanged; a name that matches no
						// member makes Enum.Parse throw.
						if (!String.IsNullOrEmpty(style))
							Style = (BorderStyle)Enum.Parse(typeof(BorderStyle), style, true);
						break;
					case "Color":
						Color = reader.ReadElementString();
						break;
					case "Width":
						Width = new Unit(reader.ReadElementString());
						break;
					default:
						// Skip moves past the unknown element and its children, so the loop always
						// advances.
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null) throw new ArgumentNullException("writer");

			if (Style.HasValue)
				writer.WriteElementString("Style", Style.ToString());
			if (Color != null)
				writer.WriteElementString("Color", Color);
			if (Width != null)
				writer.WriteElementString("Width", Width.ToString());
		}

		/// <summary>
		/// Each value comes from the custom border where it is set, else from the default.
		/// </summary>
		internal void MergeStyles(Border defaultBorder, Border customBorder)
		{
			// Empty strings and unset widths count as unset. A value set in neither border leaves
			// this border's value as it was; for example, custom Color "" with default "red" gives
			// "red".
			if (customBorder != null && !String.IsNullOrEmpty(customBorder.Color))
				Color = customBorder.Color;
			else if (defaultBorder != null && !String.IsNullOrEmpty(defaultBorder.Color))
				Color = defaultBorder.Color;

			if (customBorder != null && customBorder.Style.HasValue)
				Style = customBorder.Style;
			else if (defaultBorder != null && defaultBorder.Style.HasValue)
				Style = defaultBorder.Style;

			if (customBorder != null && !Unit.IsNullOrEmpty(customBorder.Width))
				Width = customBorder.Width;
			else if (defaultBorder != null && !Unit.IsNullOrEmpty(defaultBorder.Width))
				Width = defaultBorder.Width;
		}
	}
}
