/*
 * Holds a value format (pattern, type, culture, currency symbol and negative pattern) and carries
 * it through a binary archive, XML, and a merge of two formats. In XML the pattern is the
 * element's text and the other four values are attributes. WriteXml must therefore run right after
 * the element is opened, before any other content. MergeStyles fills each value from a custom
 * format first and from a default second.
 */
using System;
using System.Xml;

namespace SourceCode.Forms.Runtime.Styling
{
	internal sealed class Format
	{
		private String _pattern = null;
		private String _type = null;
		private String _culture = null;
		private String _currencySymbol = null;
		private String _negativePattern = null;

		internal Format()
		{
		}

		public String Pattern
		{
			get { return this._pattern; }
		}

		public String Type
		{
			get { return this._type; }
		}

		public String Culture
		{
			get { return this._culture; }
		}

		public String CurrencySymbol
		{
			get { return this._currencySymbol; }
		}

		public String NegativePattern
		{
			get { return this._negativePattern; }
		}

		/// <summary>
		/// An instance counts as empty when it is null or when all five strings are null or empty.
		/// </summary>
		internal static Boolean IsNullOrEmpty(Format format)
		{
			if (format == null)
				return true;

			return
				String.IsNullOrEmpty(format.Culture) &&
				String.IsNullOrEmpty(format.CurrencySymbol) &&
				String.IsNullOrEmpty(format.NegativePattern) &&
				String.IsNullOrEmpty(format.Pattern) &&
				String.IsNullOrEmpty(format.Type);
		}

		/// <summary>
		/// The order must match Save exactly: pattern, type, culture, currency symbol, negative
		/// pattern. There are no presence flags, so the archive always holds five strings.
		/// </summary>
		internal void Load(SourceCode.Serialization.ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			this._pattern = ax.GetString();
			this._type = ax.GetString();
			this._culture = ax.GetString();
			this._currencySymbol = ax.GetString();
			this._negativePattern = ax.GetString();

			return;
		}

		internal void Save(SourceCode.Serialization.ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			ax.AddString(this._pattern);
			ax.AddString(this._type);
			ax.AddString(this._culture);
			ax.AddString(this._currencySymbol);
			ax.AddString(this._negativePattern);

			return;
		}

		/// <summary>
		/// Builds a standalone Format element, with the attributes and pattern text produced by
		/// WriteXml.
		/// </summary>
		public String ToXml()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			using (XmlWriter xw = XmlHelper.CreateXmlWriter(sb))
			{
				xw.WriteStartElement("Format");
				{
					this.WriteXml(xw);
				}
				xw.WriteEndElement(); // </Format>
			}

			return sb.ToString();
		}

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			// Attributes must be read before ReadStartElement moves past them. MoveToElement
			// returns to the element, so Name and IsEmptyElement below refer to it again. Unknown
			// attributes are ignored.
			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					switch (reader.Name)
					{
						case "Type":
							this._type = reader.Value;
							break;
						case "Culture":
							this._culture = reader.Value;
							break;
						case "CurrencySymbol":
							this._currencySymbol = reader.Value;
							break;
						case "NegativePattern":
							this._negativePattern = reader.Value;
							break;
					}
				} while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}

			String nodeName = reader.Name;
			Boolean isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();

			if (isEmpty)
				return;

			// The text that comes before any child element becomes the pattern. The loop below
			// skips any child elements after it.
			this._pattern = reader.ReadString();

			while (reader.NodeType != XmlNodeType.EndElement || reader.Name != nodeName)
			{
				switch (reader.Name)
				{
					default:
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			
			// Empty strings are left out as well as nulls, so on a fresh instance ReadXml gives
			// null where "" was saved.
			if (!String.IsNullOrEmpty(this._type))
				writer.WriteAttributeString("Type", this._type);

			if (!String.IsNullOrEmpty(this._culture))
				writer.WriteAttributeString("Culture", this._culture);

			if (!String.IsNullOrEmpty(this._currencySymbol))
				writer.WriteAttributeString("CurrencySymbol", this._currencySymbol);

			if (!String.IsNullOrEmpty(this._negativePattern))
				writer.WriteAttributeString("NegativePattern", this._negativePattern);

			// The text goes after all attributes because an XmlWriter cannot add attributes once
			// element content has been written.
			if (!String.IsNullOrEmpty(this._pattern))
				writer.WriteString(this.Pattern);
		}

		/// <summary>
		/// For each field, a non-empty custom value wins, then a non-empty default value; if both
		/// are null or empty, the current value stays. Example: with custom Culture "" and default
		/// Culture "fr-FR", the result is "fr-FR". A custom Type "Number" overrides any default
		/// Type.
		/// </summary>
		internal void MergeStyles(Format defaultFormat, Format customFormat)
		{
			if (customFormat != null && !String.IsNullOrEmpty(customFormat.Culture))
				this._culture = customFormat.Culture;
			else if (defaultFormat != null && !String.IsNullOrEmpty(defaultFormat.Culture))
				this._culture = defaultFormat.Culture;

			if (customFormat != null && !String.IsNullOrEmpty(customFormat.CurrencySymbol))
				this._currencySymbol = customFormat.CurrencySymbol;
			else if (defaultFormat != null && !String.IsNullOrEmpty(defaultFormat.CurrencySymbol))
				this._currencySymbol = defaultFormat.CurrencySymbol;

			if (customFormat != null && !String.IsNullOrEmpty(customFormat.NegativePattern))
				this._negativePattern = customFormat.NegativePattern;
			else if (defaultFormat != null && !String.IsNullOrEmpty(defaultFormat.NegativePattern))
				this._negativePattern = defaultFormat.NegativePattern;

			if (customFormat != null && !String.IsNullOrEmpty(customFormat.Pattern))
				this._pattern = customFormat.Pattern;
			else if (defaultFormat != null && !String.IsNullOrEmpty(defaultFormat.Pattern))
				this._pattern = defaultFormat.Pattern;

			if (customFormat != null && !String.IsNullOrEmpty(customFormat.Type))
				this._type = customFormat.Type;
			else if (defaultFormat != null && !String.IsNullOrEmpty(defaultFormat.Type))
				this._type = defaultFormat.Type;
		}
	}
}
