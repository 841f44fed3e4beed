using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Xml.Xsl;
using System.Text;
using System.Collections.Generic;

namespace SourceCode.Forms.Authoring
{
	/// <summary>
	/// Represents a XML helper.
	/// </summary>
	internal static class XmlHelper
	{
		#region -- Fields --

		private static XmlReaderSettings _defaultReaderSettings;
		private static XmlReaderSettings _documentReaderSettings;
		private static XmlWriterSettings _defaultWriterSettings;
		private static XmlWriterSettings _documentWriterSettings;

		#endregion

		#region -- (Static) Constructors --

		/// <summary>
		/// Initializes static members of the <see cref="XmlHelper"/> class.
		/// </summary>
		static XmlHelper()
		{
			// Fragment conformance lets these writers emit several top-level elements, or plain
			// text, with no XML declaration.
			_defaultWriterSettings = new XmlWriterSettings()
											 {
												 ConformanceLevel = ConformanceLevel.Fragment,
												 NewLineHandling = NewLineHandling.Replace,
												 OmitXmlDeclaration = true
											 };

			// The document settings are a copy, so changing their conformance level leaves the
			// fragment settings as they were.
			_documentWriterSettings = _defaultWriterSettings.Clone();
			_documentWriterSettings.ConformanceLevel = ConformanceLevel.Document;

			// DTDs are prohibited, there is no resolver, and entity expansion is capped at 1024
			// characters, so input cannot pull in external resources or expand without limit.
			_defaultReaderSettings = new XmlReaderSettings()
											 {
												 CloseInput = false,
												 ConformanceLevel = ConformanceLevel.Fragment,
												 IgnoreComments = true,
												 IgnoreProcessingInstructions = true,
												 IgnoreWhitespace = false,
												 ValidationFlags = XmlSchemaValidationFlags.None,
												 ProhibitDtd = true,
												 MaxCharactersFromEntities = 1024,
												 XmlResolver=null										 
											 };

			// The document variant must have exactly one root element, but it keeps the same DTD
			// and resolver restrictions.
			_documentReaderSettings = _defaultReaderSettings.Clone();
			_documentReaderSettings.ConformanceLevel = ConformanceLevel.Document;
		}

		#endregion

		#region -- Properties --

		/// <summary>
		/// Gets the default reader settings.
		/// </summary>
		/// <value>The default reader settings.</value>
		public static XmlReaderSettings DefaultReaderSettings
		{
			get
			{
				// A copy is returned, so callers can change it, as CreateXmlReader does with
				// CloseInput, without affecting the shared defaults.
				return _defaultReaderSettings.Clone();
			}
		}

		/// <summary>
		/// Gets the default document reader settings.
		/// </summary>
		/// <value>The default document reader settings.</value>
		public static XmlReaderSettings DocumentReaderSettings
		{
			get
			{
				return _documentReaderSettings.Clone();
			}
		}

		/// <summary>
		/// Gets the default writer settings.
		/// </summary>
		/// <value>The default writer settings.</value>
		public static XmlWriterSettings DefaultWriterSettings
		{
			get
			{
				return _defaultWriterSettings.Clone();
			}
		}

		/// <summary>
		/// Gets the default document writer settings.
		/// </summary>
		/// <value>The default document writer settings.</value>
		public static XmlWriterSettings DocumentWriterSettings
		{
			get
			{
				return _documentWriterSettings.Clone();
			}
		}

		#endregion

		#region -- Methods --

		/// <summary>
		/// Encodes the specified value.
		/// </summary>
		/// <param name="value">The value to encode.</param>
		/// <returns>The encoded value.</returns>
		public static string XmlEncode(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}

			// '&' is replaced first; if it came later, the '&' inside the entities just added
			// would be escaped again.
			return value.Replace("&", "&amp;").
							Replace("<", "&lt;").
							Replace(">", "&gt;").
							Replace("\"", "&quot;").
							Replace("'", "&apos;");
		}

		/// <summary>
		/// Decodes the specified value.
		/// </summary>
		/// <param name="value">The value to decode.</param>
		/// <returns>The decoded value.</returns>
		public static string XmlDecode(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}

			// '&amp;' is replaced last, so "&amp;lt;" decodes to "&lt;" and not to "<".
			return value.Replace("&lt;", "<").
							Replace("&gt;", ">").
							Replace("&quot;", "\"").
							Replace("&apos;", "'").
							Replace("&amp;", "&");
		}

		/// <summary>
		/// Writes an XML element with a CDATA section.
		/// </summary>
		/// <param name="writer">The XML writer to use.</param>
		/// <param name="name">The name of the XML element.</param>
		/// <param name="value">The value to write as a CDATA section.</param>
		public static void WriteElementCDataString(XmlWriter writer, string name, string value)
		{
			writer.WriteStartElement(name);
			// The value is entity-encoded even inside the CDATA section, so readers must call
			// XmlDecode to get the original text back.
			writer.WriteCData(XmlEncode(value));
			writer.WriteEndElement();
		}

		/// <summary>
		/// Creates an XML reader from a given string value.
		/// </summary>
		/// <param name="value">The string value.</param>
		/// <returns>The XML reader.</returns>
		public static XmlReader CreateXmlReader(string value)
		{
			return CreateXmlReader(value, null);
		}

		/// <summary>
		/// Creates an XML reader from a given string value.
		/// </summary>
		/// <param name="value">The string value.</param>
		/// <param name="settings">The specific settings to use.</param>
		/// <returns>The XML reader.</returns>
		public static XmlReader CreateXmlReader(string value, XmlReaderSettings settings)
		{
			// Only when the helper supplies its own settings does it close the StringReader it
			// creates; caller settings are used exactly as given.
			if (settings == null)
			{
				settings = DefaultReaderSettings;
				settings.CloseInput = true; // close the StringReader
			}

			return CreateXmlReader(new StringReader(value), settings);
		}

		/// <summary>
		/// Creates an XML reader from a given stream.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <returns>The XML reader.</returns>
		public static XmlReader CreateXmlReader(Stream stream)
		{
			return CreateXmlReader(stream, null);
		}

		/// <summary>
		/// Creates an XML reader from a given stream.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <param name="settings">The specific settings to use.</param>
		/// <returns>The XML reader.</returns>
		public static XmlReader CreateXmlReader(Stream stream, XmlReaderSettings settings)
		{
			ThrowHelper.CheckNull("stream", stream);
			// Caller settings that allow DTDs, processing instructions or more than 1024 entity
			// characters are rejected before the reader is built.
			settings = EnsureXmlReaderSettings(settings);
			return XmlReader.Create(stream, settings);
		}

		/// <summary>
		/// Creates an XML reader from a given text reader.
		/// </summary>
		/// <param name="reader">The text reader.</param>
		/// <returns>The XML reader.</returns>
		public static XmlReader CreateXmlReader(TextReader reader)
		{
			return CreateXmlReader(reader, null);
		}

		/// <summary>
		/// Creates an XML reader from a given text reader.
		/// </summary>
		/// <param name="reader">The text reader.</param>
		/// <param name="settings">The specific settings to use.</param>
		/// <returns>The XML reader.</returns>
		public static XmlReader CreateXmlReader(TextReader reader, XmlReaderSettings settings)
		{
			ThrowHelper.CheckNull("reader", reader);
			settings = EnsureXmlReaderSettings(settings);
			return XmlReader.Create(reader, settings);
		}

		/// <summary>
		/// Creates an XML writer.
		/// </summary>
		/// <param name="builder">The string builder to use.</param>
		/// <returns>The XML writer.</returns>
		public static XmlWriter CreateXmlWriter(StringBuilder builder)
		{
			return CreateXmlWriter(builder, DefaultWriterSettings);
		}

		/// <summary>
		/// Creates an XML writer.
		/// </summary>
		/// <param name="builder">The string builder to use.</param>
		/// <param name="settings">The XML writer settings to use.</param>
		/// <returns>The XML writer.</returns>
		public static XmlWriter CreateXmlWriter(StringBuilder builder, XmlWriterSettings settings)
		{
			ThrowHelper.CheckNull("builder", builder);
			settings = EnsureXmlWriterSettings(settings);
			return XmlWriter.Create(builder, settings);
		}

		/// <summary>
		/// Creates an XML writer.
		/// </summary>
		/// <param name="stream">The stream to use.</param>
		/// <returns>The XML writer.</returns>
		public static XmlWriter CreateXmlWriter(Stream stream)
		{
			return CreateXmlWriter(stream, DefaultWriterSettings);
		}

		/// <summary>
		/// Creates an XML writer.
		/// </summary>
		/// <param name="stream">The stream to use.</param>
		/// <param name="settings">The XML writer settings to use.</param>
		/// <returns>The XML writer.</returns>
		public static XmlWriter CreateXmlWriter(Stream stream, XmlWriterSettings settings)
		{
			ThrowHelper.CheckNull("stream", stream);
			settings = EnsureXmlWriterSettings(settings);
			return XmlWriter.Create(stream, settings);
		}

		/// <summary>
		/// Creates an XML writer.
		/// </summary>
		/// <param name="writer">The text writer to use.</param>
		/// <returns>The XML writer.</returns>
		public static XmlWriter CreateXmlWriter(TextWriter writer)
		{
			return CreateXmlWriter(writer, DefaultWriterSettings);
		}

		/// <summary>
		/// Creates an XML writer.
		/// </summary>
		/// <param name="writer">The text writer to use.</param>
		/// <param name="settings">The XML writer settings to use.</param>
		/// <returns>The XML writer.</returns>
		public static XmlWriter CreateXmlWriter(TextWriter writer, XmlWriterSettings settings)
		{
			ThrowHelper.CheckNull("writer", writer);
			settings = EnsureXmlWriterSettings(settings);
			return XmlWriter.Create(writer, settings);
		}

		/// <summary>
		/// Creates an XML document.
		/// </summary>
		/// <param name="value">The XML formatted string value to use.</param>
		/// <returns>The XML document.</returns>
		public static XmlDocument CreateXmlDocument(string value)
		{
			return CreateXmlDocument(value, null);
		}

		/// <summary>
		/// Creates an XML document.
		/// </summary>
		/// <param name="value">The XML formatted string value to use.</param>
		/// <param name="settings">The XML reader settings to use.</param>
		/// <returns>The XML document.</returns>
		public static XmlDocument CreateXmlDocument(string value, XmlReaderSettings settings)
		{
			ThrowHelper.CheckNullOrEmpty("value", value);

			XmlDocument document = new XmlDocument();

			LoadXmlDocument(document, value, settings);

			return document;
		}

		/// <summary>
		/// Creates an XML document from a given stream.
		/// </summary>
		/// <param name="stream">The stream to load into the document.</param>
		/// <returns>The XML document.</returns>
		public static XmlDocument CreateXmlDocument(Stream stream)
		{
			ThrowHelper.CheckNull("stream", stream);

			XmlDocument document = new XmlDocument();

			LoadXmlDocument(document, stream);

			return document;
		}

		/// <summary>
		/// Creates an XML document from a given stream.
		/// </summary>
		/// <param name="stream">The stream to load into the document.</param>
		/// <param name="settings">The settings to use.</param>
		/// <returns>The XML document.</returns>
		public static XmlDocument CreateXmlDocument(Stream stream, XmlReaderSettings settings)
		{
			ThrowHelper.CheckNull("stream", stream);
			ThrowHelper.CheckNull("settings", settings);

			var document = new XmlDocument();

			LoadXmlDocument(document, stream, settings);

			return document;
		}

		/// <summary>
		/// Creates an XPath document.
		/// </summary>
		/// <param name="value">The XML formatted string value to use.</param>
		/// <returns>The XPath document.</returns>
		public static XPathDocument CreateXPathDocument(string value)
		{
			return CreateXPathDocument(value, null);
		}

		/// <summary>
		/// Creates an XPath document.
		/// </summary>
		/// <param name="value">The XML formatted string value to use.</param>
		/// <param name="settings">The XML reader settings to use.</param>
		/// <returns>The XPath document.</returns>
		public static XPathDocument CreateXPathDocument(string value, XmlReaderSettings settings)
		{
			ThrowHelper.CheckNullOrEmpty("value", value);
			using (StringReader reader = new StringReader(value))
			{
				return CreateXPathDocument(reader, settings);
			}
		}

		/// <summary>
		/// Creates an XPath document.
		/// </summary>
		/// <param name="reader">The text reader to load.</param>
		/// <returns>The XPath document.</returns>
		public static XPathDocument CreateXPathDocument(TextReader reader)
		{
			return CreateXPathDocument(reader, null);
		}

		/// <summary>
		/// Creates an XPath document.
		/// </summary>
		/// <param name="reader">The text reader to load.</param>
		/// <param name="settings">The XML reader settings to use.</param>
		/// <returns>The XPath document.</returns>
		public static XPathDocument CreateXPathDocument(TextReader reader, XmlReaderSettings settings)
		{
			ThrowHelper.CheckNull("reader", reader);
			using (XmlReader xmlReader = CreateXmlReader(reader, settings))
			{
				var whitespace = XmlSpace.Default;
				// Whitespace is kept unless the caller's settings ask to ignore it, which matches
				// the default IgnoreWhitespace = false.
				if (settings == null || !settings.IgnoreWhitespace)
				{
					whitespace = XmlSpace.Preserve;
				}
				return new XPathDocument(xmlReader, whitespace);
			}
		}

		/// <summary>
		/// Creates an XPath document.
		/// </summary>
		/// <param name="stream">The stream to use.</param>
		/// <returns>The XPath document.</returns>
		public static XPathDocument CreateXPathDocument(Stream stream)
		{
			return CreateXPathDocument(stream, null);
		}

		/// <summary>
		/// Creates an XPath document.
		/// </summary>
		/// <param name="stream">The stream to use.</param>
		/// <param name="settings">The XML reader settings to use.</param>
		/// <returns>The XPath document.</returns>
		public static XPathDocument CreateXPathDocument(Stream stream, XmlReaderSettings settings)
		{
			ThrowHelper.CheckNull("stream", stream);
			using (XmlReader xmlReader = CreateXmlReader(stream, settings))
			{
				// Unlike the TextReader overload, this one uses XPathDocument's default whitespace
				// handling.
				return new XPathDocument(xmlReader);
			}
		}

		/// <summary>
		/// Loads an XML formatted string into a document.
		/// </summary>
		/// <param name="document">The document to load into.</param>
		/// <param name="value">The XML formatted string value to use.</param>
		public static void LoadXmlDocument(XmlDocument document, string value)
		{
			LoadXmlDocument(document, value, null);
		}

		/// <summary>
		/// Loads an XML formatted string into a document.
		/// </summary>
		/// <param name="document">The document to load into.</param>
		/// <param name="value">The XML formatted string value to use.</param>
		/// <param name="settings">The XML reader settings to use.</param>
		public static void LoadXmlDocument(XmlDocument document, string value, XmlReaderSettings settings)
		{
			ThrowHelper.CheckNull("document", document);
			ThrowHelper.CheckNullOrEmpty("value", value);
			using (StringReader reader = new StringReader(value))
			{
				using (XmlReader xmlReader = CreateXmlReader(reader, settings))
				{
					document.Load(xmlReader);
				}
			}
		}

		/// <summary>
		/// Loads a stream into a document.
		/// </summary>
		/// <param name="document">The document to load into.</param>
		/// <param name="stream">The stream to use.</param>
		public static void LoadXmlDocument(XmlDocument document, Stream stream)
		{
			LoadXmlDocument(document, stream, null);
		}

		/// <summary>
		/// Loads a stream into a document.
		/// </summary>
		/// <param name="document">The document to load into.</param>
		/// <param name="stream">The stream to use.</param>
		/// <param name="settings">The XML reader settings to use.</param>
		public static void LoadXmlDocument(XmlDocument document, Stream stream, XmlReaderSettings settings)
		{
			ThrowHelper.CheckNull("document", document);
			ThrowHelper.CheckNull("stream", stream);
			// Rewinds first, so the stream must be seekable; the whole stream is loaded, no matter
			// where the caller left it.
			stream.Position=0;
			using (XmlReader xmlReader = CreateXmlReader(stream, settings))
			{
				document.Load(xmlReader);
			}
		}

		/// <summary>
		/// Transforms an XML formatted string value and returns the resulting string.
		/// </summary>
		/// <param name="value">The XML formatted string value to use.</param>
		/// <param name="xsltPath">The XSLT path.</param>
		/// <returns>The resulting string value.</returns>
		public static string TransformToString(string value, string xsltPath)
		{
			return TransformToString(value, xsltPath, null);
		}

		/// <summary>
		/// Transforms an XML formatted string value and returns the resulting string.
		/// </summary>
		/// <param name="value">The XML formatted string value to use.</param>
		/// <param name="xsltPath">The XSLT path.</param>
		/// <param name="xsltArguments">The XSLT arguments to use.</param>
		/// <returns>The resulting string value.</returns>
		public static string TransformToString(string value, string xsltPath, XsltArgumentList xsltArguments)
		{
			using (StringReader reader = new StringReader(value))
			{
				using (XmlReader xmlReader = CreateXmlReader(reader))
				{
					return TransformToString(xmlReader, xsltPath, xsltArguments);
				}
			}
		}

		/// <summary>
		/// Transforms an XML document and returns the resulting string.
		/// </summary>
		/// <param name="input">The XML document to use.</param>
		/// <param name="xsltPath">The XSLT path.</param>
		/// <param name="xsltArguments">The XSLT arguments to use.</param>
		/// <returns>The resulting string value.</returns>
		public static string TransformToString(XmlDocument input, string xsltPath, XsltArgumentList xsltArguments)
		{
			// The stylesheet is loaded from a path on each call; nothing is cached between calls.
			var xslt = new XslCompiledTransform();
			xslt.Load(xsltPath);

			if (xsltArguments == null)
			{
				xsltArguments = new XsltArgumentList();
			}

			var sb = new StringBuilder();

			// The output goes through the fragment writer settings, so results without a single
			// root element are allowed.
			using (XmlWriter writer = CreateXmlWriter(sb))
			{
				xslt.Transform(input, xsltArguments, writer);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Transforms an XML reader and returns the resulting string.
		/// </summary>
		/// <param name="xmlReader">The XML document to use.</param>
		/// <param name="xsltPath">The XSLT path.</param>
		/// <param name="xsltArguments">The XSLT arguments to use.</param>
		/// <returns>The resulting string value.</returns>
		public static string TransformToString(XmlReader xmlReader, string xsltPath, XsltArgumentList xsltArguments)
		{
			var xslt = new XslCompiledTransform();
			xslt.Load(xsltPath);

			if (xsltArguments == null)
			{
				xsltArguments = new XsltArgumentList();
			}

			var sb = new StringBuilder();

			using (XmlWriter writer = CreateXmlWriter(sb))
			{
				// Moves past any leading whitespace or declaration to the first content node
				// before the transform runs.
				xmlReader.MoveToContent();
				xslt.Transform(xmlReader, xsltArguments, writer);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Transforms an XML document and returns the resulting string.
		/// </summary>
		/// <param name="input">The XML document to use.</param>
		/// <param name="xsltPath">The XSLT path.</param>
		/// <returns>The resulting string value.</returns>
		public static XmlDocument TransformToXmlDocument(XmlDocument input, string xsltPath)
		{
			return TransformToXmlDocument(input, xsltPath, null);
		}

		/// <summary>
		/// Transforms an XML document and returns the resulting string.
		/// </summary>
		/// <param name="input">The XML document to use.</param>
		/// <param name="xsltPath">The XSLT path.</param>
		/// <param name="xsltArguments">The XSLT arguments to use.</param>
		/// <returns>The resulting string value.</returns>
		public static XmlDocument TransformToXmlDocument(XmlDocument input, string xsltPath, XsltArgumentList xsltArguments)
		{
			// The transform output is parsed again with fragment settings; an empty result raises
			// ArgumentException from CreateXmlDocument.
			return CreateXmlDocument(TransformToString(input, xsltPath, xsltArguments));
		}

		/// <summary>
		/// Ensures the XML reader settings.
		/// </summary>
		/// <param name="settings">The settings to ensure.</param>
		/// <returns>The XML reader settings.</returns>
		private static XmlReaderSettings EnsureXmlReaderSettings(XmlReaderSettings settings)
		{
			if (settings == null)
			{
				settings = DefaultReaderSettings;
			}
			else
			{
				// Caller settings must keep the same limits as the defaults; a looser setting
				// raises ArgumentException instead of being quietly corrected.
				if (!settings.IgnoreProcessingInstructions)
				{
					throw new ArgumentException(SR.GetString("ErrorArgumentInvalid", "settings.IgnoreProcessingInstructions"));
				}

				if (settings.MaxCharactersFromEntities>1024)
				{
					throw new ArgumentException(SR.GetString("ErrorArgumentInvalid", "settings.MaxCharactersFromEntities"));
				}

				if (!settings.ProhibitDtd)
				{
					throw new ArgumentException(SR.GetString("ErrorArgumentInvalid", "settings.ProhibitDtd"));
				}
				
				// The resolver is cleared on the caller's own settings object, so the caller sees
				// this change after the call.
				settings.XmlResolver = null;			
			}

			return settings;
		}

		/// <summary>
		/// Ensures the XML writer settings.
		/// </summary>
		/// <param name="settings">The settings to ensure.</param>
		/// <returns>The XML writer settings.</returns>
		private static XmlWriterSettings EnsureXmlWriterSettings(XmlWriterSettings settings)
		{
			if (settings == null)
			{
				settings = DefaultWriterSettings;
			}

			return settings;
		}

		/// <summary>
		/// Gets the text from node that is a child of the given reference node based on the specified XPath expression.
		/// </summary>
		/// <param name="referenceNode">The node to get the child node from.</param>
		/// <param name="selectionPath">The XPath used to find the child node.</param>
		/// <param name="valueIfMissing">The value to return if the child node is not found.</param>
		/// <returns>The value found at the specified path, if no value is found <paramref name="valueIfMissing"/> is returned.</returns>
		public static string GetNodeText(XmlNode referenceNode, string selectionPath, string valueIfMissing)
		{
			var value = valueIfMissing;
			if (referenceNode != null)
			{
				XmlNode xmlNode = referenceNode.SelectSingleNode(selectionPath);
				// A node found but with empty text still returns that empty text, not
				// valueIfMissing.
				if (xmlNode != null && xmlNode.InnerText != null)
				{
					value = xmlNode.InnerText;
				}
			}

			return value;
		}

		/// <summary>
		/// Performs encoding of a value used as a XPath parameter.
		/// </summary>
		/// <param name="value">The value to encode.</param>
		/// <returns>The encoded value.</returns>
		/// <remarks>XPath parameters cannot be used with single quotes (') for the sting encapsulation,
		/// so we need to encode the string appropriately.</remarks>
		public static string XPathParameterEncode(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}

			// XPath string literals have no escape sequence, so the value is wrapped in whichever
			// quote it does not contain.
			if (!value.Contains("\""))
			{
				return string.Concat("\"", value, "\"");
			}

			if (!value.Contains("'"))
			{
				return string.Concat("'", value, "'");
			}

			List<string> parts = new List<string>();

			// When both quote kinds appear, each '"' becomes a '"' literal joined with concat;
			// a"b'c gives concat("a",'"',"b'c").
			foreach (string part in value.Split(new char[] { '\"' }))
			{
				if (!string.IsNullOrEmpty(part))
				{
					parts.Add(string.Concat("\"", part, "\""));
				}
				parts.Add("'\"'");
			}
			// The split adds one quote literal after every part, including the last, so the extra
			// trailing one is removed.
			parts.RemoveAt(parts.Count - 1);  // remove the last '"'

			return "concat(" + string.Join(",", parts.ToArray()) + ")";
		}

		#endregion
	}
}
