/*
 * Creates XmlReader, XmlWriter, XmlDocument and XPathDocument objects from strings, streams and
 * text readers, all built from four settings templates set up once in the static constructor.
 * Reader settings default to fragment conformance, no DTD, no resolver and at most 1024 characters
 * from entity expansion, and EnsureXmlReaderSettings rejects caller settings that loosen these
 * limits. The document, load and transform helpers all route through CreateXmlReader and
 * CreateXmlWriter, so those checks apply on every path. It also offers string-level entity
 * encoding, XSLT transforms loaded from a file path and quoting of values for XPath expressions.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Xml.Schema;
using System.IO;
using System.Collections.Generic;

namespace SourceCode.Forms.Management
{
    static class XmlHelper
    {
        static XmlReaderSettings _defaultReaderSettings;
        static XmlReaderSettings _documentReaderSettings;
        static XmlWriterSettings _defaultWriterSettings;
        static XmlWriterSettings _documentWriterSettings;

        static XmlHelper()
        {
            // Fragment output with no declaration lets a writer emit several top-level nodes or
            // plain text into an existing buffer; NewLineHandling.Replace normalizes line breaks
            // in text content.
            _defaultWriterSettings = new XmlWriterSettings()
            {
                ConformanceLevel = ConformanceLevel.Fragment,
                NewLineHandling = NewLineHandling.Replace,
                OmitXmlDeclaration = true,
            };

            // Document variants are clones of the fragment variants that differ only in
            // ConformanceLevel, so every other option stays in step.
            _documentWriterSettings = _defaultWriterSettings.Clone();
            _documentWriterSettings.ConformanceLevel = ConformanceLevel.Document;

            // CloseInput false leaves the underlying stream or text reader open when the XmlReader
            // is disposed, so whoever created it must close it; whitespace is kept because
            // IgnoreWhitespace is false.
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
                XmlResolver = null,
            };

            _documentReaderSettings = _defaultReaderSettings.Clone();
            _documentReaderSettings.ConformanceLevel = ConformanceLevel.Document;
        }

        public static XmlReaderSettings DefaultReaderSettings
        {
            // Each get returns a fresh clone, so a caller that edits the result, as
            // CreateXmlReader does with CloseInput, cannot alter the template used by later calls.
            get { return _defaultReaderSettings.Clone(); }
        }

        public static XmlReaderSettings DocumentReaderSettings
        {
            get { return _documentReaderSettings.Clone(); }
        }

        public static XmlWriterSettings DefaultWriterSettings
        {
            get { return _defaultWriterSettings.Clone(); }
        }

        public static XmlWriterSettings DocumentWriterSettings
        {
            get { return _documentWriterSettings.Clone(); }
        }

        public static string XmlEncode(string value)
        {
            // Null and the empty string come back unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // The ampersand is replaced first so that entities added later are not escaped twice.
            // Example: "<" becomes "&lt;" and not "&amp;lt;".
            return value
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("'", "&apos;");
        }

        public static string XmlDecode(string value)
        {
            // Only these five named entities are reversed; numeric references such as &#60; stay
            // as written.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // The ampersand is restored last, so "&amp;lt;" decodes to "&lt;" and not "<".
            return value
                .Replace("&lt;", "<")
                .Replace("&gt;", ">")
                .Replace("&quot;", "\"")
                .Replace("&apos;", "'")
                .Replace("&amp;", "&");
        }

        public static void WriteElementCDataString(XmlWriter writer, string name, string value)
        {
            writer.WriteStartElement(name);
            // The text is entity-encoded before going into CDATA, so the stored value holds &lt;
            // rather than <, and since > is encoded the sequence ]]> can never close the section
            // early; XmlDecode gives the original back.
            writer.WriteCData(XmlEncode(value));
            writer.WriteEndElement();
        }

        #region XmlReader
        public static XmlReader CreateXmlReader(string value)
        {
            return CreateXmlReader(value, null);
        }

        public static XmlReader CreateXmlReader(string value, XmlReaderSettings settings)
        {
            if (settings == null)
            {
                // With no caller settings the reader owns the StringReader it creates: CloseInput
                // is set on the clone so disposing the returned XmlReader disposes it too. Caller
                // settings are used as passed, after the checks in EnsureXmlReaderSettings.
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
            // A null stream throws ArgumentNullException; with default settings the stream stays
            // open after the reader is disposed.
            ThrowHelper.CheckNull("stream", stream);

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

        #region XmlWriter
        public static XmlWriter CreateXmlWriter(StringBuilder builder)
        {
            // The overloads without settings pass a fragment-level clone, so output has no XML
            // declaration and may hold several root nodes.
            return CreateXmlWriter(builder, DefaultWriterSettings);
        }

        public static XmlWriter CreateXmlWriter(StringBuilder builder, XmlWriterSettings settings)
        {
            ThrowHelper.CheckNull("builder", builder);

            // Writer settings are not checked; null falls back to the fragment defaults.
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
        public static XmlDocument CreateXmlDocument(string value)
        {
            return CreateXmlDocument(value, null);
        }

        public static XmlDocument CreateXmlDocument(string value, XmlReaderSettings settings)
        {
            // Null or empty text throws ArgumentException before any parsing starts.
            ThrowHelper.CheckNullOrEmpty("value", value);

            var document = new XmlDocument();
            LoadXmlDocument(document, value, settings);
            return document;
        }

        public static XmlDocument CreateXmlDocument(Stream stream)
        {
            ThrowHelper.CheckNull("stream", stream);

            var document = new XmlDocument();
            // Passes no settings, so the defaults apply; the overload below requires explicit
            // settings and throws ArgumentNullException for null.
            LoadXmlDocument(document, stream);
            return document;
        }

        public static XmlDocument CreateXmlDocument(Stream stream, XmlReaderSettings settings)
        {
            ThrowHelper.CheckNull("stream", stream);
            ThrowHelper.CheckNull("settings", settings);

            var document = new XmlDocument();
            LoadXmlDocument(document, stream, settings);
            return document;
        }
        #endregion

        #region XPathDocument
        public static XPathDocument CreateXPathDocument(string value)
        {
            return CreateXPathDocument(value, null);
        }

        public static XPathDocument CreateXPathDocument(string value, XmlReaderSettings settings)
        {
            ThrowHelper.CheckNullOrEmpty("value", value);

            // Disposing the StringReader after construction is fine because XPathDocument reads
            // all input in its constructor.
            using (var reader = new StringReader(value))
            {
                return CreateXPathDocument(reader, settings);
            }
        }

        public static XPathDocument CreateXPathDocument(TextReader reader)
        {
            return CreateXPathDocument(reader, null);
        }

        public static XPathDocument CreateXPathDocument(TextReader reader, XmlReaderSettings settings)
        {
            ThrowHelper.CheckNull("reader", reader);

            using (var xmlReader = CreateXmlReader(reader, settings))
            {
                var xmlSpace = XmlSpace.Default;
                // Whitespace nodes are kept when the reader keeps them: null settings mean the
                // defaults, whose IgnoreWhitespace is false, so both cases pick XmlSpace.Preserve;
                // only settings with IgnoreWhitespace true get XmlSpace.Default.
                if (settings == null || settings.IgnoreWhitespace == false)
                {
                    xmlSpace = XmlSpace.Preserve;
                }

                return new XPathDocument(xmlReader, xmlSpace);
            }
        }

        public static XPathDocument CreateXPathDocument(Stream stream)
        {
            return CreateXPathDocument(stream, null);
        }

        public static XPathDocument CreateXPathDocument(Stream stream, XmlReaderSettings settings)
        {
            ThrowHelper.CheckNull("stream", stream);

            using (var reader = CreateXmlReader(stream, settings))
            {
                // This overload uses the XPathDocument constructor without an XmlSpace argument.
                return new XPathDocument(reader);
            }
        }
        #endregion

        #region Load
        public static void LoadXmlDocument(XmlDocument document, string value)
        {
            LoadXmlDocument(document, value, null);
        }

        public static void LoadXmlDocument(XmlDocument document, string value, XmlReaderSettings settings)
        {
            ThrowHelper.CheckNull("document", document);
            ThrowHelper.CheckNullOrEmpty("value", value);

            // The XmlReader is disposed first, then the StringReader, which default settings would
            // otherwise leave open.
            using (var sr = new StringReader(value))
            {
                using (var xr = CreateXmlReader(sr, settings))
                {
                    document.Load(xr);
                }
            }
        }

        public static void LoadXmlDocument(XmlDocument document, Stream stream)
        {
            LoadXmlDocument(document, stream, null);
        }

        public static void LoadXmlDocument(XmlDocument document, Stream stream, XmlReaderSettings settings)
        {
            ThrowHelper.CheckNull("document", document);
            ThrowHelper.CheckNull("stream", stream);

            // Rewinds so loading always starts at the first byte, whatever the caller read before;
            // setting Position on a non-seekable stream throws NotSupportedException.
            stream.Position = 0;
            using (var reader = CreateXmlReader(stream, settings))
            {
                document.Load(reader);
            }
        }
        #endregion

        #region Transforms
        public static string TransformToString(string value, string xsltPath)
        {
            return TransformToString(value, xsltPath, null);
        }

        public static string TransformToString(string value, string xsltPath, XsltArgumentList xsltArguments)
        {
            using (var reader = new StringReader(value))
            {
                // The string is read with the default fragment-level reader settings.
                using (var xmlReader = CreateXmlReader(reader))
                {
                    return TransformToString(xmlReader, xsltPath, xsltArguments);
                }
            }
        }

        public static string TransformToString(XmlDocument input, string xsltPath, XsltArgumentList xsltArguments)
        {
            // The stylesheet is loaded and compiled from xsltPath on every call, and null
            // arguments are replaced by an empty list.
            var transform = new XslCompiledTransform();
            transform.Load(xsltPath);

            if (xsltArguments == null)
            {
                xsltArguments = new XsltArgumentList();
            }

            var output = new StringBuilder();
            // The writer is disposed before the builder is read, so all buffered content is
            // flushed into it.
            using (var writer = CreateXmlWriter(output))
            {
                transform.Transform(input, xsltArguments, writer);
            }

            return output.ToString();
        }

        public static string TransformToString(XmlReader xmlReader, string xsltPath, XsltArgumentList xsltArguments)
        {
            var transform = new XslCompiledTransform();
            transform.Load(xsltPath);

            if (xsltArguments == null)
            {
                xsltArguments = new XsltArgumentList();
            }

            var output = new StringBuilder();
            using (var writer = CreateXmlWriter(output))
            {
                // MoveToContent skips leading whitespace, comments, processing instructions and a
                // doctype, so the transform starts on the first content node.
                xmlReader.MoveToContent();
                transform.Transform(xmlReader, xsltArguments, writer);
            }

            return output.ToString();
        }

        public static XmlDocument TransformToXmlDocument(XmlDocument input, string xsltPath)
        {
            return TransformToXmlDocument(input, xsltPath, null);
        }

        public static XmlDocument TransformToXmlDocument(XmlDocument input, string xsltPath, XsltArgumentList xsltArguments)
        {
            // Round-trips through a string; an empty transform result makes CreateXmlDocument
            // throw ArgumentException.
            var output = TransformToString(input, xsltPath, xsltArguments);
            return CreateXmlDocument(output);
        }
        #endregion

        #region Private Methods
        static XmlReaderSettings EnsureXmlReaderSettings(XmlReaderSettings settings)
        {
            if (settings == null)
            {
                // Null gets a fresh clone of the defaults, which pass every check below.
                settings = DefaultReaderSettings;
            }
            else
            {
                // Caller settings are checked, not copied: allowing processing instructions, DTDs
                // or more than 1024 characters from entities throws ArgumentException, so 1024
                // passes and 1025 throws.
                if (settings.IgnoreProcessingInstructions == false)
                {
                    throw new ArgumentException(SR.GetString("ErrorArgumentInvalid", "settings.IgnoreProcessingInstructions"));
                }

                if (settings.MaxCharactersFromEntities > 1024)
                {
                    throw new ArgumentException(SR.GetString("ErrorArgumentInvalid", "settings.MaxCharactersFromEntities"));
                }

                if (settings.ProhibitDtd == false)
                {
                    throw new ArgumentException(SR.GetString("ErrorArgumentInvalid", "settings.ProhibitDtd"));
                }

                // Reset
                settings.XmlResolver = null;
            }

            // By this point a caller's own settings object has had its XmlResolver set to null, a
            // change the caller keeps.
            return settings;
        }

        static XmlWriterSettings EnsureXmlWriterSettings(XmlWriterSettings settings)
        {
            if (settings == null)
            {
                settings = DefaultWriterSettings;
            }

            return settings;
        }

        /// <summary>
        /// gets the nodes inner text from a reference node
        /// </summary>
        /// <param name="referenceNode">The reference node</param>
        /// <param name="selectionPath">the path for an XmlDocument.SelectSingleNode call</param>
        /// <param name="valueIfMissing">the value to be returned if the node, based on the 
        /// selectionPath is not found or the Innertext Value is null.  If the return value is Null
        /// the method will still return the valueIfMissing</param>
        /// <returns>the value of the nodes inner text</returns>
        public static string GetNodeText(XmlNode referenceNode, string selectionPath, string valueIfMissing)
        {
            // Starts from valueIfMissing and replaces it only when a node matches; a matched but
            // empty element returns its empty InnerText, not valueIfMissing, and selectionPath is
            // used only when referenceNode is not null.
            string value = valueIfMissing;
            if (referenceNode != null)
            {
                XmlNode node = referenceNode.SelectSingleNode(selectionPath);
                if ((node != null) && (node.InnerText != null))
                    value = node.InnerText;
            }
            return value;
        }
                
        /// <summary>
        /// Encodes a value for use in XPath.
        /// </summary>
        /// <param name="value">The value to encode.</param>
        /// <returns>The encoded value.</returns>
        public static string XPathParameterEncode(string value)
        {
            // Check for empty references and just return the value, 
            // since there won't be anything to tokenize
            if(String.IsNullOrEmpty(value))
            {
                // Null and empty come back unchanged, not as a quoted empty literal.
                return value;
            }

            // Check to see if we can just quote it
            if (!value.Contains("\""))
            {
                // Values without a double quote are wrapped in double quotes, e.g. abc becomes
                // "abc"; otherwise values without a single quote are wrapped in single quotes.
                return "\"" + value + "\"";
            }
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }

            // We got here because we can't wrap it in single or double quotes
            var tokens = new List<String>();
            // Both quote kinds occur, so the value is split on the double quote and rebuilt as a
            // concat of double-quoted pieces, with each double quote given as '"'. Example: a"b'c
            // splits into a and b'c, giving tokens "a", '"', "b'c", '"', and after removing the
            // trailing separator concat("a",'"',"b'c").
            string[] quoted = value.Split('"');
            // Because the value holds a single quote and at least one double quote, at least one
            // piece and one separator remain after the trailing one is removed, so concat always
            // gets two or more arguments.
            foreach (string quote in quoted)
            {
                // Empty pieces from leading, trailing or adjacent double quotes add no token, only
                // their separator.
                if (!String.IsNullOrEmpty(quote))
                {
                    tokens.Add("\"" + quote + "\"");
                }

                // We just need to single quote it, to avoid the double quoting
                tokens.Add("'\"'");
            }

            // Remove the end
            tokens.RemoveAt(tokens.Count - 1);

            // Concatenation
            return "concat(" + String.Join(",", tokens.ToArray()) + ")";
        }
        #endregion
    }
}
