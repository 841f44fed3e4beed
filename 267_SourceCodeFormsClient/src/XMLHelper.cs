/*
 * Static XML utilities built around four cached reader and writer settings objects, which the
 * static constructor creates once. Readers made by the CreateXmlReader overloads pass through
 * EnsureXmlReaderSettings. It either supplies a fresh copy of the defaults (DTDs prohibited, at
 * most 1024 characters from entities, no resolver, comments and processing instructions skipped)
 * or rejects caller settings that loosen those limits. XmlDocument, XPathDocument and XSLT helpers
 * are layered on these reader and writer factories. The settings properties return clones, so
 * callers can change them without touching the shared defaults.
 */
namespace SourceCode.Forms.Client
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Xsl;
	using System.Xml.XPath;

	/// <summary>Class containing useful XML functions.</summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1057:StringUriOverloadsCallSystemUriOverloads")]
	internal static class XmlHelper
	{
		/// <summary>
		/// Master copies that are never handed out directly; the properties below and the internal
		/// helpers only ever use clones of them.
		/// </summary>
		private static XmlReaderSettings _defaultReaderSettings;
		private static XmlReaderSettings _documentReaderSettings;
		private static XmlWriterSettings _defaultWriterSettings;
		private static XmlWriterSettings _documentWriterSettings;

		#region Default Settings

		static XmlHelper()
		{
			// Fragment conformance lets a writer emit bare text or several top-level elements, and
			// OmitXmlDeclaration keeps an XML declaration out of the output.
			_defaultWriterSettings = new XmlWriterSettings
			{
				ConformanceLevel = ConformanceLevel.Fragment,
				NewLineHandling = NewLineHandling.Replace,
				OmitXmlDeclaration = true
			};
			// The document variants differ only in ConformanceLevel.Document, which requires a
			// single root element.
			_documentWriterSettings = _defaultWriterSettings.Clone();
			_documentWriterSettings.ConformanceLevel = ConformanceLevel.Document;

			// ProhibitDtd, the 1024-character entity cap and the null resolver are the same limits
			// that EnsureXmlReaderSettings enforces on caller-supplied settings; CloseInput false
			// leaves the underlying stream or reader open when the XmlReader is disposed.
			_defaultReaderSettings = new XmlReaderSettings
			{
				CloseInput = false,
				ConformanceLevel = ConformanceLevel.Fragment,
				IgnoreComments = true,
				IgnoreProcessingInstructions = true,
				IgnoreWhitespace = false,
				ValidationFlags = XmlSchemaValidationFlags.None,

				ProhibitDtd = true,
				MaxCharactersFromEntities = 1024,
				XmlResolver = null
			};
			_documentReaderSettings = _defaultReaderSettings.Clone();
			_documentReaderSettings.ConformanceLevel = ConformanceLevel.Document;
		}

		/// <summary>Gets the default XmlReaderSettings.</summary>
		public static XmlReaderSettings DefaultReaderSettings { get { return _defaultReaderSettings.Clone(); } }

		/// <summary>Gets the default XmlReaderSettings for documents.</summary>
		public static XmlReaderSettings DocumentReaderSettings { get { return _documentReaderSettings.Clone(); } }

		/// <summary>Gets the default XmlWriterSettings.</summary>
		public static XmlWriterSettings DefaultWriterSettings { get { return _defaultWriterSettings.Clone(); } }

		/// <summary>Gets the default XmlWriterSettings for documents.</summary>
		public static XmlWriterSettings DocumentWriterSettings { get { return _documentWriterSettings.Clone(); } }

		#endregion

		#region Conversion

		/// <summary>Encodes a string as XML.</summary>
		/// <param name="value">The value to encode.</param>
		/// <returns>Encoded string.</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings")]
		public static string XmlEncode(string value)
		{
			// Null or empty input comes back unchanged. The ampersand is replaced first so that
			// the entities produced by later steps are not escaped again: "a<b" becomes "a&lt;b",
			// whereas replacing the ampersand last would give "a&amp;lt;b".
			if (String.IsNullOrEmpty(value)) return value;
			return value
				.Replace("&", "&amp;")
				.Replace("<", "&lt;")
				.Replace(">", "&gt;")
				.Replace("\"", "&quot;")
				.Replace("'", "&apos;");
		}

		/// <summary>Decodes a string from XML.</summary>
		/// <param name="value">A string to decode.</param>
		/// <returns>Decoded string or the original if no escape sequences are recognized.</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings")]
		public static string XmlDecode(string value)
		{
			if (String.IsNullOrEmpty(value)) return value;
			// The ampersand is restored last, so "&amp;lt;" decodes to "&lt;" and not to "<".
			return value
				.Replace("&lt;", "<")
				.Replace("&gt;", ">")
				.Replace("&quot;", "\"")
				.Replace("&apos;", "'")
				.Replace("&amp;", "&");
		}

		#endregion

		#region XmlWriterEx

		public static void WriteElementCDataString(XmlWriter writer, string name, string value)
		{
			writer.WriteStartElement(name);
			// The value is entity-encoded before it is wrapped in CDATA, so the section holds
			// "a&amp;b" for "a&b", and a reader must pass the text through XmlDecode to get the
			// original back.
			writer.WriteCData(XmlHelper.XmlEncode(value));
			writer.WriteEndElement();
		}

		#endregion

		#region XmlReader

		public static XmlReader CreateXmlReader(string value)
		{
			return CreateXmlReader(value, null);
		}

		public static XmlReader CreateXmlReader(string value, XmlReaderSettings settings)
		{
			// Without caller settings the defaults are copied and CloseInput is turned on, so
			// disposing the returned reader also disposes the StringReader created here; caller
			// settings leave that StringReader open unless they set CloseInput themselves.
			if (settings == null)
			{
				settings = DefaultReaderSettings;
				settings.CloseInput = true;
			}
			return CreateXmlReader(new StringReader(value), settings);
		}

		public static XmlReader CreateXmlReader(Stream stream)
		{
			return CreateXmlReader(stream, null);
		}

		public static XmlReader CreateXmlReader(Stream stream, XmlReaderSettings settings)
		{
			ThrowHelper.CheckNull("stream", stream);
			// Null settings become a fresh default copy; non-null settings are validated and have
			// their XmlResolver cleared in place, which changes the caller's object.
			settings = EnsureXmlReaderSettings(settings);
			return XmlReader.Create(stream, settings);
		}

		public static XmlReader CreateXmlReader(TextReader reader)
		{
			return CreateXmlReader(reader, null);
		}

		public static XmlReader CreateXmlReader(TextReader reader, XmlReaderSettings settings)
		{
			ThrowHelper.CheckNull("reader", reader);
			settings = EnsureXmlReaderSettings(settings);
			return XmlReader.Create(reader, settings);
		}

		#endregion

		#region Xmlwriter

		public static XmlWriter CreateXmlWriter(StringBuilder builder)
		{
			return CreateXmlWriter(builder, DefaultWriterSettings);
		}

		public static XmlWriter CreateXmlWriter(StringBuilder builder, XmlWriterSettings settings)
		{
			ThrowHelper.CheckNull("builder", builder);
			// Writer settings are not validated; only null is replaced with the fragment defaults.
			settings = EnsureXmlWriterSettings(settings);
			return XmlWriter.Create(builder, settings);
		}

		public static XmlWriter CreateXmlWriter(Stream stream)
		{
			return CreateXmlWriter(stream, DefaultWriterSettings);
		}

		public static XmlWriter CreateXmlWriter(Stream stream, XmlWriterSettings settings)
		{
			ThrowHelper.CheckNull("stream", stream);
			settings = EnsureXmlWriterSettings(settings);
			return XmlWriter.Create(stream, settings);
		}

		public static XmlWriter CreateXmlWriter(TextWriter writer)
		{
			return CreateXmlWriter(writer, DefaultWriterSettings);
		}

		public static XmlWriter CreateXmlWriter(TextWriter writer, XmlWriterSettings settings)
		{
			ThrowHelper.CheckNull("writer", writer);
			settings = EnsureXmlWriterSettings(settings);
			return XmlWriter.Create(writer, settings);
		}

		#endregion

		#region XmlDocument

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings")]
		public static XmlDocument CreateXmlDocument(string value)
		{
			return CreateXmlDocument(value, null);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings")]
		public static XmlDocument CreateXmlDocument(string value, XmlReaderSettings settings)
		{
			ThrowHelper.CheckNullOrEmpty("value", value);
			XmlDocument result = new XmlDocument();
			LoadXmlDocument(result, value, settings);
			return result;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		public static XmlDocument CreateXmlDocument(Stream stream)
		{
			ThrowHelper.CheckNull("stream", stream);
			XmlDocument result = new XmlDocument();
			LoadXmlDocument(result, stream);
			return result;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		public static XmlDocument CreateXmlDocument(Stream stream, XmlReaderSettings settings)
		{
			ThrowHelper.CheckNull("stream", stream);
			ThrowHelper.CheckNull("settings", settings);
			XmlDocument result = new XmlDocument();
			LoadXmlDocument(result, stream, settings);
			return result;
		}

		#endregion

		#region XPathDocument

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings")]
		public static XPathDocument CreateXPathDocument(string value)
		{
			return CreateXPathDocument(value, null);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		public static XPathDocument CreateXPathDocument(string value, XmlReaderSettings settings)
		{
			ThrowHelper.CheckNullOrEmpty("value", value);
			using (StringReader reader = new StringReader(value))
			{
				return CreateXPathDocument(reader, settings);
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		public static XPathDocument CreateXPathDocument(TextReader reader)
		{
			return CreateXPathDocument(reader, null);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		public static XPathDocument CreateXPathDocument(TextReader reader, XmlReaderSettings settings)
		{
			ThrowHelper.CheckNull("reader", reader);
			// The reader is disposed when this block exits, after XPathDocument has read the whole
			// input in its constructor.
			using (XmlReader innerReader = CreateXmlReader(reader, settings))
			{
				XmlSpace space = XmlSpace.Default;
				// Whitespace is preserved unless the caller's settings ignore it; the defaults
				// keep whitespace (IgnoreWhitespace false), so null settings also give
				// XmlSpace.Preserve.
				if (settings == null || !settings.IgnoreWhitespace) space = XmlSpace.Preserve;
				return new XPathDocument(innerReader, space);
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		public static XPathDocument CreateXPathDocument(Stream stream)
		{
			return CreateXPathDocument(stream, null);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		public static XPathDocument CreateXPathDocument(Stream stream, XmlReaderSettings settings)
		{
			ThrowHelper.CheckNull("stream", stream);
			using (XmlReader reader = CreateXmlReader(stream, settings))
			{
				// Unlike the TextReader overload, this passes no XmlSpace and leaves whitespace
				// handling to the default of the XPathDocument(XmlReader) constructor.
				return new XPathDocument(reader);
			}
		}

		#endregion

		#region Load Xml Document

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings")]
		public static void LoadXmlDocument(XmlDocument document, string value)
		{
			LoadXmlDocument(document, value, (XmlReaderSettings)null);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		public static void LoadXmlDocument(XmlDocument document, string value, XmlReaderSettings settings)
		{
			ThrowHelper.CheckNull("document", document);
			ThrowHelper.CheckNullOrEmpty("value", value);
			// The nested using disposes the XmlReader and then the StringReader, after Load has
			// consumed all of the input.
			using (StringReader reader = new StringReader(value))
			using (XmlReader xmlReader = CreateXmlReader(reader, settings))
				document.Load(xmlReader);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		public static void LoadXmlDocument(XmlDocument document, Stream stream)
		{
			LoadXmlDocument(document, stream, null);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		public static void LoadXmlDocument(XmlDocument document, Stream stream, XmlReaderSettings settings)
		{
			ThrowHelper.CheckNull("document", document);
			ThrowHelper.CheckNull("stream", stream);
			// Rewinds so that the whole stream is loaded even if it was just written or partly
			// read; setting Position requires a seekable stream.
			stream.Position = 0;
			using (XmlReader reader = CreateXmlReader(stream, settings))
				document.Load(reader);
		}

		#endregion

		#region Xsl Transform

		public static string TransformToString(string value, string xsltPath)
		{
			return TransformToString(value, xsltPath, null);
		}

		public static string TransformToString(string value, string xsltPath, XsltArgumentList xsltArguments)
		{
			// The string is read with the default reader settings, fragment conformance included.
			using (StringReader stringReader = new StringReader(value))
			using (XmlReader reader = CreateXmlReader(stringReader))
			{
				return TransformToString(reader, xsltPath, xsltArguments);
			}
		}

		public static string TransformToString(XmlDocument input, string xsltPath, XsltArgumentList xsltArguments)
		{
			XslCompiledTransform transformer = new XslCompiledTransform();
			// The stylesheet is loaded and compiled from xsltPath on every call; nothing is cached
			// between transforms.
			transformer.Load(xsltPath);
			if (xsltArguments == null) xsltArguments = new XsltArgumentList();
			StringBuilder output = new StringBuilder();
			using (XmlWriter writer = CreateXmlWriter(output))
				transformer.Transform(input, xsltArguments, writer);
			// The using block has already disposed the writer, which flushes its buffered output
			// into the StringBuilder before it is read.
			return output.ToString();
		}

		public static string TransformToString(XmlReader xmlReader, string xsltPath, XsltArgumentList xsltArguments)
		{
			XslCompiledTransform transformer = new XslCompiledTransform();
			transformer.Load(xsltPath);
			if (xsltArguments == null) xsltArguments = new XsltArgumentList();
			StringBuilder output = new StringBuilder();
			using (XmlWriter writer = CreateXmlWriter(output))
			{
				// Moves the caller's reader past any declaration, whitespace or comments to the
				// first content node before the transform reads it.
				xmlReader.MoveToContent();
				transformer.Transform(xmlReader, xsltArguments, writer);
			}
			return output.ToString();
		}

		public static XmlDocument TransformToXmlDocument(XmlDocument input, string xsltPath)
		{
			return TransformToXmlDocument(input, xsltPath, null);
		}

		public static XmlDocument TransformToXmlDocument(XmlDocument input, string xsltPath, XsltArgumentList xsltArguments)
		{
			// Round-trips through a string: the transform output is serialised with the fragment
			// writer settings and parsed back with the default reader settings.
			return CreateXmlDocument(TransformToString(input, xsltPath, xsltArguments));
		}

		#endregion

		#region Private helper methods

		private static XmlReaderSettings EnsureXmlReaderSettings(XmlReaderSettings settings)
		{
			// Null gets a fresh default copy. Caller settings that allow processing instructions,
			// allow more than 1024 characters from entities, or allow DTDs are rejected with
			// ArgumentException; otherwise the resolver is cleared on the caller's own object.
			if (settings == null) settings = DefaultReaderSettings;
			else
			{
				if (!settings.IgnoreProcessingInstructions) throw new ArgumentException(SR.GetString("ErrorArgumentInvalid", "settings.IgnoreProcessingInstructions"));
				if (settings.MaxCharactersFromEntities > 1024) throw new ArgumentException(SR.GetString("ErrorArgumentInvalid", "settings.MaxCharactersFromEntities"));
				if (!settings.ProhibitDtd) throw new ArgumentException(SR.GetString("ErrorArgumentInvalid", "settings.ProhibitDtd"));
				settings.XmlResolver = null;
			}
			return settings;
		}

		private static XmlWriterSettings EnsureXmlWriterSettings(XmlWriterSettings settings)
		{
			if (settings == null) settings = DefaultWriterSettings;
			return settings;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		public static string GetNodeText(XmlNode referenceNode, string selectionPath, string valueIfMissing)
		{
			// valueIfMissing is returned when referenceNode is null or selectionPath selects no
			// node.
			string result = valueIfMissing;
			if (referenceNode != null)
			{
				XmlNode node = referenceNode.SelectSingleNode(selectionPath);
				if (node != null && node.InnerText != null)
					result = node.InnerText;
			}
			return result;
		}

		#endregion

		/// <summary>
		/// Encodes the value so that it can be used as a value in an XPath expression.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>The encoded value.</returns>
		public static string XPathParameterEncode(string value)
		{
			// Null or empty input is returned as it is, without quotes.
			if (string.IsNullOrEmpty(value)) return value;

			// XPath string literals have no escape for quotes, so the value is wrapped in
			// whichever quote it does not contain; it's becomes "it's".
			if (!value.Contains("\"")) return "\"" + value + "\"";
			if (!value.Contains("'")) return "'" + value + "'";

			// When both quote kinds occur, the value is split on double quotes and rebuilt with
			// concat: a single-quoted '"' goes between the parts, and empty parts are skipped. For
			// example, a"b'c splits into a and b'c and gives concat("a",'"',"b'c").
			List<string> result = new List<string>();
			string[] splitter = value.Split(new char[] { '"' });
			foreach (string part in splitter)
			{
				if (!string.IsNullOrEmpty(part)) result.Add("\"" + part + "\"");
				result.Add("'\"'");
			}

			// Each part is followed by a separator, so the trailing one is dropped. Because the
			// value contains a single quote, at least one part is non-empty, and concat always
			// receives two or more arguments.
			result.RemoveAt(result.Count - 1);

			return "concat(" + string.Join(",", result.ToArray()) + ")";
		}
	}
}
