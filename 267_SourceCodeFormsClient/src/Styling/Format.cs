using System;
using System.Text;
using System.Xml;

namespace SourceCode.Forms.Client.Styling
{
	using Serialization;

	/// <summary>
	/// Represents the format information for a style.
	/// </summary>
	public sealed class Format
	{
		#region Fields
		private string _pattern;
		private string _type;
		private string _culture;
		private string _currencySymbol;
		private string _negativePattern;
		#endregion

		#region Constructors
		internal Format()
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the format pattern when formatting values.
		/// </summary>
		/// <value>
		/// The format pattern so StyleHelper can do formatting works.
		/// 
		/// This is complicated because of .NET, if the type is set to the .NET type DateTime, then the 
		/// 	default ability is to pass patterns to the String.Format(string,object) method to format the
		/// 	values.
		/// 
		/// However, if the type is something like FormatStyle="Number", then it falls to Culture, then 
		/// 	CurrenySymbol, then Pattern patterns so the below CheckBox.Text value of 7,777.3 is formatted
		/// 	according to the en-US culture info.
		/// 
		/// Example 1::  string.Format("{0:N}", (object)7777.3) > value === "7,777.30"
		/// 
		///	<![CDATA[
		///	<Style Target="CheckBox">
		///	  <Text>7777.3</Text>
		///	  <Format Type="Number" Culture="en-US" />
		///	</Style>
		///	]]>
		///	
		/// Example 2::  (7777.3).ToString("#,##0.00", CultureInfo.GetCultureInfo("en-US"))
		/// 
		///	<![CDATA[
		///	<Style Target="CheckBox">
		///	  <Text>7777.3</Text>
		///	  <Format Type="Number" Culture="en-US" Pattern="#,##0.00" />
		///	</Style>
		///	]]>
		/// 
		/// </value>
		public string Pattern
		{
			get { return _pattern; }
		}

		/// <summary>
		/// Gets the <see cref="Type"/> to which the information should be formatted.
		/// </summary>
		public string Type
		{
			get { return _type; }
		}

		/// <summary>
		/// Gets the Culture to use when formatting the text.
		/// </summary>
		public string Culture
		{
			get { return _culture; }
		}

		/// <summary>
		/// Gets the text to use when formatting currency values.
		/// </summary>
		public string CurrencySymbol
		{
			get { return _currencySymbol; }
		}

		/// <summary>
		/// Gets the number format pattern to use for negative values.
		/// </summary>
		public string NegativePattern
		{
			get { return _negativePattern; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// A null format and a format whose five strings are all null or empty are treated the
		/// same.
		/// </summary>
		internal static bool IsNullOrEmpty(Format format)
		{
			return ((format == null) || (
				String.IsNullOrEmpty(format.Culture)
				&& String.IsNullOrEmpty(format.CurrencySymbol)
				&& String.IsNullOrEmpty(format.NegativePattern)
				&& String.IsNullOrEmpty(format.Pattern)
				&& String.IsNullOrEmpty(format.Type)
			));
		}
		#endregion

		#region ArchiveX Serialization
		internal void Load(ArchiveX ax)
		{
			if (ax == null) throw new ArgumentNullException("ax");

			// The archive has no field names, so fields are read in the fixed order pattern, type,
			// culture, currency symbol, negative pattern. This order must match Save exactly, or
			// every later value shifts into the wrong field.
			_pattern = ax.GetString();
			_type = ax.GetString();
			_culture = ax.GetString();
			_currencySymbol = ax.GetString();
			_negativePattern = ax.GetString();
		}

		internal void Save(ArchiveX ax)
		{
			if (ax == null) throw new ArgumentNullException("ax");

			// Keep this order identical to Load, which reads the values back by position.
			ax.AddString(_pattern);
			ax.AddString(_type);
			ax.AddString(_culture);
			ax.AddString(_currencySymbol);
			ax.AddString(_negativePattern);
		}
		#endregion

		#region Xml Serialization
		/// <summary>
		/// Gets a string representation of the <see cref="Format"/>.
		/// </summary>
		public string ToXml()
		{
			var sb = new StringBuilder();

			// Wraps the attributes and text in a Format element, so the output has the same shape
			// that ReadXml expects.
			using (var writer = XmlHelper.CreateXmlWriter(sb))
			{
				writer.WriteStartElement("Format");
				WriteXml(writer);
				writer.WriteEndElement();
			}

			return sb.ToString();
		}

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null) throw new ArgumentNullException("reader");

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					switch (reader.Name)
					{
						// Attribute names are matched case-sensitively, and unknown attributes are
						// ignored. A Pattern attribute is not read here, because the pattern comes
						// from the element text.
						case "Type":
							_type = reader.Value;
							break;
						case "Culture":
							_culture = reader.Value;
							break;
						case "CurrencySymbol":
							_currencySymbol = reader.Value;
							break;
						case "NegativePattern":
							_negativePattern = reader.Value;
							break;
						default:
							break;
					}
				}
				while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}

			string elementName = reader.Name;
			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();

			// A self-closing element has no text, so the pattern keeps whatever value it held
			// before.
			if (isEmpty) return;

			// Only the leading text becomes the pattern. Any child elements after it are skipped
			// until the matching end tag.
			_pattern = reader.ReadString();
			while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == elementName))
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

		/// <summary>
		/// Writes only attributes and text. The caller must already have opened the element and
		/// must close it afterwards, as ToXml does.
		/// </summary>
		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null) throw new ArgumentNullException("writer");

			if (!String.IsNullOrEmpty(_type)) writer.WriteAttributeString("Type", _type);
			if (!String.IsNullOrEmpty(_culture)) writer.WriteAttributeString("Culture", _culture);
			if (!String.IsNullOrEmpty(_currencySymbol)) writer.WriteAttributeString("CurrencySymbol", _currencySymbol);
			if (!String.IsNullOrEmpty(_negativePattern)) writer.WriteAttributeString("NegativePattern", _negativePattern);

			// The pattern goes out as element text, not as an attribute, because ReadXml takes it
			// from the text content. It is written after the attributes, since an XmlWriter cannot
			// add attributes once content has started.
			if (!String.IsNullOrEmpty(_pattern)) writer.WriteString(Pattern);
		}
		#endregion

		/// <summary>
		/// Each field is chosen on its own: a non-empty custom value wins, and otherwise a
		/// non-empty default is used. An empty custom string does not clear a default. If both
		/// values are empty, the field keeps its current value.
		/// </summary>
		internal void MergeStyles(Format defaultFormat, Format customFormat)
		{
			if (customFormat != null && !String.IsNullOrEmpty(customFormat.Culture))
				_culture = customFormat.Culture;
			else if (defaultFormat != null && !String.IsNullOrEmpty(defaultFormat.Culture))
				_culture = defaultFormat.Culture;

			if (customFormat != null && !String.IsNullOrEmpty(customFormat.CurrencySymbol))
				_currencySymbol = customFormat.CurrencySymbol;
			else if (defaultFormat != null && !String.IsNullOrEmpty(defaultFormat.CurrencySymbol))
				_currencySymbol = defaultFormat.CurrencySymbol;

			if (customFormat != null && !String.IsNullOrEmpty(customFormat.NegativePattern))
				_negativePattern = customFormat.NegativePattern;
			else if (defaultFormat != null && !String.IsNullOrEmpty(defaultFormat.NegativePattern))
				_negativePattern = defaultFormat.NegativePattern;

			if (customFormat != null && !String.IsNullOrEmpty(customFormat.Pattern))
				_pattern = customFormat.Pattern;
			else if (defaultFormat != null && !String.IsNullOrEmpty(defaultFormat.Pattern))
				_pattern = defaultFormat.Pattern;

			if (customFormat != null && !String.IsNullOrEmpty(customFormat.Type))
				_type = customFormat.Type;
			else if (defaultFormat != null && !String.IsNullOrEmpty(defaultFormat.Type))
				_type = defaultFormat.Type;
		}
	}
}
