namespace SourceCode.Xml
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.XPath;

    /// <summary>
    /// Container for <see cref="XmlReader"/>, <see cref="XmlWriter"/>, and
    /// <see cref="XmlDocument"/> extensions.
    /// </summary>
    public static partial class XmlExtensions
    {
        #region Basic XmlReader Methods

        /// <summary>
        /// Provides extension methods that are available on all types that implement <see cref="string"/>.
        /// Creates a new <see cref="XmlReader"/> from the provided fragment.
        /// </summary>
        /// <param name="xml">The source fragment <see cref="string"/>.</param>
        /// <param name="preserveWhitespace">A flag specifying whether to allow preservation of whitespace.</param>
        /// <returns>A fully formed and configured <see cref="XmlReader"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="xml"/> is null or empty.</exception>
        public static XmlReader CreateXmlReader(this string xml, bool preserveWhitespace = false)
        {
            // An empty string is rejected with ArgumentNullException rather than
            // ArgumentException, treating empty the same as null.
            if (string.IsNullOrEmpty(xml))
            {
                throw new ArgumentNullException("xml");
            }

            // A fresh settings object per call, so hardening applied further down never leaks into
            // shared state.
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.IgnoreWhitespace = !preserveWhitespace;

            return xml.CreateXmlReader(readerSettings);
        }

        /// <summary>
        /// Provides extension methods that are available on all types that implement <see cref="string"/>.
        /// Creates a new <see cref="XmlReader"/> from the provided fragment.
        /// </summary>
        /// <param name="xml">The source fragment <see cref="string"/>.</param>
        /// <param name="settings">The configuration settings to use in building the <see cref="XmlReader"/>.</param>
        /// <returns>A fully formed and configured <see cref="XmlReader"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="xml"/> is null or empty.</exception>
        /// <exception cref="ArgumentNullException">When <paramref name="settings"/> is null.</exception>
        public static XmlReader CreateXmlReader(this string xml, XmlReaderSettings settings)
        {
            // Empty input is rejected before any reader is built, since an empty document is not
            // valid XML.
            if (string.IsNullOrEmpty(xml))
            {
                throw new ArgumentNullException("xml");
            }
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            // The StringReader is created here and never escapes, so the XmlReader must own it;
            // CloseInput makes disposing the returned reader also close the StringReader. This
            // mutates the caller's settings object.
            settings.CloseInput = true;
            return new StringReader(xml).CreateXmlReader(settings);
        }

        /// <summary>
        /// Provides extension methods that are available on all types that implement <see cref="Stream"/>.
        /// Creates a new <see cref="XmlReader"/> from the provided stream.
        /// </summary>
        /// <param name="stream">The source <see cref="Stream"/>.</param>
        /// <param name="preserveWhitespace">A flag specifying whether to allow preservation of whitespace.</param>
        /// <returns>A fully formed and configured <see cref="XmlReader"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="stream"/> is null.</exception>
        public static XmlReader CreateXmlReader(this Stream stream, bool preserveWhitespace = false)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.IgnoreWhitespace = !preserveWhitespace;

            return stream.CreateXmlReader(readerSettings);
        }

        /// <summary>
        /// Provides extension methods that are available on all types that implement <see cref="Stream"/>.
        /// Creates a new <see cref="XmlReader"/> from the provided stream.
        /// </summary>
        /// <param name="stream">The source <see cref="Stream"/>.</param>
        /// <param name="settings">The configuration settings to use in building the <see cref="XmlReader"/>.</param>
        /// <returns>A fully formed and configured <see cref="XmlReader"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="stream"/> is null.</exception>
        /// <exception cref="ArgumentNullException">When <paramref name="settings"/> is null.</exception>
        public static XmlReader CreateXmlReader(this Stream stream, XmlReaderSettings settings)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            // Pass settings along to everyone else to adjust DTD values.
            settings = EnsureSecureXmlReaderSettings(settings);

            // The settings object has already been hardened in place, so the caller's instance is
            // changed too; callers that reuse one settings object across readers will see these
            // flags afterwards.
            return XmlReader.Create(stream, settings);
        }

        /// <summary>
        /// Provides extension methods that are available on all types that implement <see cref="TextReader"/>.
        /// Creates a new <see cref="XmlReader"/> from the provided <see cref="TextReader"/>.
        /// </summary>
        /// <param name="reader">The source <see cref="TextReader"/>.</param>
        /// <param name="preserveWhitespace">A flag specifying whether to allow preservation of whitespace.</param>
        /// <returns>A fully formed and configured <see cref="XmlReader"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="reader"/> is null.</exception>
        public static XmlReader CreateXmlReader(this TextReader reader, bool preserveWhitespace = false)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.IgnoreWhitespace = !preserveWhitespace;

            return reader.CreateXmlReader(readerSettings);
        }

        /// <summary>
        /// Provides extension methods that are available on all types that implement <see cref="TextReader"/>.
        /// Creates a new <see cref="XmlReader"/> from the provided <see cref="TextReader"/>.
        /// </summary>
        /// <param name="reader">The source <see cref="TextReader"/>.</param>
        /// <param name="settings">The configuration settings to use in building the <see cref="XmlReader"/>.</param>
        /// <returns>A fully formed and configured <see cref="XmlReader"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="reader"/> is null.</exception>
        /// <exception cref="ArgumentNullException">When <paramref name="settings"/> is null.</exception>
        public static XmlReader CreateXmlReader(this TextReader reader, XmlReaderSettings settings)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            // Pass settings along to everyone else to adjust DTD values.
            settings = EnsureSecureXmlReaderSettings(settings);

            // No CloseInput is set on this path, so whether the caller's TextReader is closed with
            // the XmlReader follows whatever the settings already say.
            return XmlReader.Create(reader, settings);
        }

        #endregion Basic XmlReader Methods

        #region Basic XmlWriter Methods

        /// <summary>
        /// Provides extension methods that are available on all types that implement <see cref="StringBuilder"/>.
        /// Creates a new <see cref="XmlWriter"/> from the provided <paramref name="builder"/>.
        /// </summary>
        /// <param name="builder">The <see cref="StringBuilder"/> containing the XML to write.</param>
        /// <param name="settings">The configuration settings to use in building the <see cref="XmlWriter"/>.</param>
        /// <returns>A fully formed and configured <see cref="XmlWriter"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="builder"/> is null.</exception>
        public static XmlWriter CreateXmlWriter(this StringBuilder builder, XmlWriterSettings settings = null)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            // A null settings argument means library defaults; a new object is created so no
            // shared instance is ever mutated.
            if (settings == null)
            {
                settings = new XmlWriterSettings();
            }

            // A StringBuilder is UTF-16 in memory, so no encoding is forced here, unlike the
            // Stream overload.
            return XmlWriter.Create(builder, settings);
        }

        /// <summary>
        /// Provides extension methods that are available on all types that implement <see cref="Stream"/>.
        /// Creates a new <see cref="XmlWriter"/> from the provided <paramref name="stream"/>.
        /// </summary>
        /// <param name="stream">The <see cref="Stream"/> containing the XML to write.</param>
        /// <param name="settings">The configuration settings to use in building the <see cref="XmlWriter"/>.</param>
        /// <returns>A fully formed and configured <see cref="XmlWriter"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="stream"/> is null.</exception>
        public static XmlWriter CreateXmlWriter(this Stream stream, XmlWriterSettings settings = null)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // A new settings object is created when none is given, so the encoding override below
            // only touches the caller's object when they supplied one.
            if (settings == null)
            {
                settings = new XmlWriterSettings();
            }

            // Always overrides any encoding the caller passed, so stream output is UTF-8 without a
            // byte order mark regardless of the supplied settings.
            settings.Encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
            return XmlWriter.Create(stream, settings);
        }

        /// <summary>
        /// Provides extension methods that are available on all types that implement <see cref="TextWriter"/>.
        /// Creates a new <see cref="XmlWriter"/> from the provided <paramref name="writer"/>.
        /// </summary>
        /// <param name="writer">The <see cref="TextWriter"/> containing the XML to write.</param>
        /// <param name="settings">The configuration settings to use in building the <see cref="XmlWriter"/>.</param>
        /// <returns>A fully formed and configured <see cref="XmlWriter"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="writer"/> is null.</exception>
        public static XmlWriter CreateXmlWriter(this TextWriter writer, XmlWriterSettings settings = null)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (settings == null)
            {
                settings = new XmlWriterSettings();
            }

            return XmlWriter.Create(writer, settings);
        }

        #endregion Basic XmlWriter Methods

        #region Basic XmlDocument Methods

        /// <summary>
        /// Provides extension methods which are available on all types that implement <see cref="string"/>.
        /// Creates a new <see cref="XmlDocument"/> based on the provided fragment.
        /// </summary>
        /// <param name="xml">The source fragment <see cref="string"/>.</param>
        /// <param name="preserveWhitespace">A flag specifying whether to allow preservation of whitespace.</param>
        /// <returns>A fully formed and initialized <see cref="XmlDocument"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="xml"/> is null or empty.</exception>
        public static XmlDocument CreateXmlDocument(this string xml, bool preserveWhitespace = false)
        {
            if (string.IsNullOrEmpty(xml))
            {
                throw new ArgumentNullException("xml");
            }

            XmlDocument document = new XmlDocument()
            {
                PreserveWhitespace = preserveWhitespace
            };

            // Setting PreserveWhitespace here is repeated inside LoadXmlDocument, which overwrites
            // it from the reader settings built from the same flag, so the two always match.
            document.LoadXmlDocument(xml, preserveWhitespace);
            return document;
        }

        /// <summary>
        /// Provides extension methods which are available on all types that implement <see cref="string"/>.
        /// Creates a new <see cref="XmlDocument"/> based on the provided fragment.
        /// </summary>
        /// <param name="xml">The source fragment <see cref="string"/>.</param>
        /// <param name="settings">The configuration settings to use in building the <see cref="XmlDocument"/>.</param>
        /// <returns>A fully formed and initialized <see cref="XmlDocument"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="xml"/> is null or empty.</exception>
        /// <exception cref="ArgumentNullException">When <paramref name="settings"/> is null.</exception>
        public static XmlDocument CreateXmlDocument(this string xml, XmlReaderSettings settings)
        {
            if (string.IsNullOrEmpty(xml))
            {
                throw new ArgumentNullException("xml");
            }
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            XmlDocument document = new XmlDocument()
            {
                PreserveWhitespace = !settings.IgnoreWhitespace
            };

            // LoadXmlDocument sets PreserveWhitespace again from these settings, so the
            // initializer above has no lasting effect of its own.
            document.LoadXmlDocument(xml, settings);
            return document;
        }

        /// <summary>
        /// Provides extension methods which are available on all types that implement <see cref="Stream"/>.
        /// Creates a new <see cref="XmlDocument"/> based on the provided fragment.
        /// </summary>
        /// <param name="stream">The source <see cref="Stream"/>.</param>
        /// <param name="preserveWhitespace">A flag specifying whether to allow preservation of whitespace.</param>
        /// <returns>A fully formed and initialized <see cref="XmlDocument"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="stream"/> is null.</exception>
        public static XmlDocument CreateXmlDocument(this Stream stream, bool preserveWhitespace = false)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            XmlDocument document = new XmlDocument()
            {
                PreserveWhitespace = preserveWhitespace
            };

            document.LoadXmlDocument(stream, preserveWhitespace);
            return document;
        }

        /// <summary>
        /// Provides extension methods which are available on all types that implement <see cref="Stream"/>.
        /// Creates a new <see cref="XmlDocument"/> based on the provided fragment.
        /// </summary>
        /// <param name="stream">The source <see cref="Stream"/>.</param>
        /// <param name="settings">The configuration settings to use in building the <see cref="XmlDocument"/>.</param>
        /// <returns>A fully formed and initialized <see cref="XmlDocument"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="stream"/> is null.</exception>
        /// <exception cref="ArgumentNullException">When <paramref name="settings"/> is null.</exception>
        public static XmlDocument CreateXmlDocument(this Stream stream, XmlReaderSettings settings)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            XmlDocument document = new XmlDocument()
            {
                PreserveWhitespace = !settings.IgnoreWhitespace
            };

            document.LoadXmlDocument(stream, settings);
            return document;
        }

        /// <summary>
        /// Provides extension methods which are available on all types that implement <see cref="TextReader"/>.
        /// Creates a new <see cref="XmlDocument"/> based on the provided fragment.
        /// </summary>
        /// <param name="reader">The source <see cref="TextReader"/>.</param>
        /// <param name="preserveWhitespace">A flag specifying whether to allow preservation of whitespace.</param>
        /// <returns>A fully formed and initialized <see cref="XmlDocument"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="reader"/> is null.</exception>
        public static XmlDocument CreateXmlDocument(this TextReader reader, bool preserveWhitespace = false)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            XmlDocument document = new XmlDocument()
            {
                PreserveWhitespace = preserveWhitespace
            };

            document.LoadXmlDocument(reader, preserveWhitespace);
            return document;
        }

        /// <summary>
        /// Provides extension methods which are available on all types that implement <see cref="TextReader"/>.
        /// Creates a new <see cref="XmlDocument"/> based on the provided fragment.
        /// </summary>
        /// <param name="reader">The source <see cref="TextReader"/>.</param>
        /// <param name="settings">The configuration settings to use in building the <see cref="XmlDocument"/>.</param>
        /// <returns>A fully formed and initialized <see cref="XmlDocument"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="reader"/> is null.</exception>
        /// <exception cref="ArgumentNullException">When <paramref name="settings"/> is null.</exception>
        public static XmlDocument CreateXmlDocument(this TextReader reader, XmlReaderSettings settings)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            XmlDocument document = new XmlDocument()
            {
                PreserveWhitespace = !settings.IgnoreWhitespace
            };

            document.LoadXmlDocument(reader, settings);
            return document;
        }

        #endregion Basic XmlDocument Methods

        #region Basic XPathDocument Methods

        /// <summary>
        /// Provides extension methods which are available on all types that implement <see cref="string"/>.
        /// Creates a new <see cref="XPathDocument"/> based on the provided fragment.
        /// </summary>
        /// <param name="xml">The source fragment <see cref="string"/>.</param>
        /// <param name="preserveWhiteSpace">A flag specifying whether to allow preservation of whitespace.</param>
        /// <returns>A fully formed and initialized <see cref="XPathDocument"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="xml"/> is null or empty.</exception>
        public static XPathDocument CreateXPathDocument(this string xml, bool preserveWhiteSpace = false)
        {
            if (string.IsNullOrEmpty(xml))
            {
                throw new ArgumentNullException("xml");
            }

            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.IgnoreWhitespace = !preserveWhiteSpace;

            return xml.CreateXPathDocument(readerSettings);
        }

        /// <summary>
        /// Provides extension methods which are available on all types that implement <see cref="string"/>.
        /// Creates a new <see cref="XPathDocument"/> based on the provided fragment.
        /// </summary>
        /// <param name="xml">The source fragment <see cref="string"/>.</param>
        /// <param name="settings">The configuration settings to use in building the <see cref="XPathDocument"/>.</param>
        /// <returns>A fully formed and initialized <see cref="XPathDocument"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="xml"/> is null or empty.</exception>
        /// <exception cref="ArgumentNullException">When <paramref name="settings"/> is null.</exception>
        public static XPathDocument CreateXPathDocument(this string xml, XmlReaderSettings settings)
        {
            if (string.IsNullOrEmpty(xml))
            {
                throw new ArgumentNullException("xml");
            }
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            // Disposing the StringReader after the XPathDocument is built is fine because
            // XPathDocument reads the whole input into memory during construction.
            using (StringReader reader = new StringReader(xml))
            {
                return reader.CreateXPathDocument(settings);
            }
        }

        /// <summary>
        /// Provides extension methods which are available on all types that implement <see cref="TextReader"/>.
        /// Creates a new <see cref="XPathDocument"/> based on the provided fragment.
        /// </summary>
        /// <param name="reader">The source <see cref="TextReader"/>.</param>
        /// <param name="preserveWhitespace">A flag specifying whether to allow preservation of whitespace.</param>
        /// <returns>A fully formed and initialized <see cref="XPathDocument"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="reader"/> is null.</exception>
        public static XPathDocument CreateXPathDocument(this TextReader reader, bool preserveWhitespace = false)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.IgnoreWhitespace = !preserveWhitespace;

            return reader.CreateXPathDocument(readerSettings);
        }

        /// <summary>
        /// Provides extension methods which are available on all types that implement <see cref="TextReader"/>.
        /// Creates a new <see cref="XPathDocument"/> based on the provided fragment.
        /// </summary>
        /// <param name="reader">The source <see cref="TextReader"/>.</param>
        /// <param name="settings">The configuration settings to use in building the <see cref="XPathDocument"/>.</param>
        /// <returns>A fully formed and initialized <see cref="XPathDocument"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="reader"/> is null.</exception>
        /// <exception cref="ArgumentNullException">When <paramref name="settings"/> is null.</exception>
        public static XPathDocument CreateXPathDocument(this TextReader reader, XmlReaderSettings settings)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            // XPathDocument loads everything in the constructor, so the XmlReader can be disposed
            // as soon as the document is returned.
            using (XmlReader xmlReader = reader.CreateXmlReader(settings))
            {
                // Default lets the reader's IgnoreWhitespace decide; Preserve keeps
                // whitespace-only text nodes, matching the case where the settings do not ignore
                // whitespace.
                XmlSpace space = XmlSpace.Default;
                if (!settings.IgnoreWhitespace)
                {
                    space = XmlSpace.Preserve;
                }

                return new XPathDocument(xmlReader, space);
            }
        }

        /// <summary>
        /// Provides extension methods which are available on all types that implement <see cref="Stream"/>.
        /// Creates a new <see cref="XPathDocument"/> based on the provided fragment.
        /// </summary>
        /// <param name="stream">The source <see cref="Stream"/>.</param>
        /// <param name="preserveWhitespace">A flag specifying whether to allow preservation of whitespace.</param>
        /// <returns>A fully formed and initialized <see cref="XPathDocument"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="stream"/> is null.</exception>
        public static XPathDocument CreateXPathDocument(this Stream stream, bool preserveWhitespace = false)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.IgnoreWhitespace = !preserveWhitespace;

            return stream.CreateXPathDocument(readerSettings);
        }

        /// <summary>
        /// Provides extension methods which are available on all types that implement <see cref="Stream"/>.
        /// Creates a new <see cref="XPathDocument"/> based on the provided fragment.
        /// </summary>
        /// <param name="stream">The source <see cref="Stream"/>.</param>
        /// <param name="settings">The configuration settings to use in building the <see cref="XPathDocument"/>.</param>
        /// <returns>A fully formed and initialized <see cref="XPathDocument"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="stream"/> is null.</exception>
        /// <exception cref="ArgumentNullException">When <paramref name="settings"/> is null.</exception>
        public static XPathDocument CreateXPathDocument(this Stream stream, XmlReaderSettings settings)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            // The stream path hardens the settings inside CreateXmlReader before the XPathDocument
            // sees any input.
            using (XmlReader xmlReader = stream.CreateXmlReader(settings))
            {
                XmlSpace space = XmlSpace.Default;
                if (!settings.IgnoreWhitespace)
                {
                    space = XmlSpace.Preserve;
                }

                return new XPathDocument(xmlReader, space);
            }
        }

        #endregion Basic XPathDocument Methods

        #region Specific XmlDocument Methods

        /// <summary>
        /// Provides extension methods which are available on all types that implement <see cref="XmlDocument"/>.
        /// Loads the provided fragment into the existing <see cref="XmlDocument"/>.
        /// </summary>
        /// <param name="document">The <see cref="XmlDocument"/> to populate.</param>
        /// <param name="xml">The source fragment <see cref="string"/>.</param>
        /// <param name="preserveWhitespace">A flag specifying whether to allow preservation of whitespace.</param>
        /// <exception cref="ArgumentNullException">When <paramref name="document"/> is null.</exception>
        /// <exception cref="ArgumentNullException">When <paramref name="xml"/> is null or empty.</exception>
        public static void LoadXmlDocument(this XmlDocument document, string xml, bool preserveWhitespace = false)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            // Empty input is reported as a null argument, consistent with the other string
            // overloads.
            if (string.IsNullOrEmpty(xml))
            {
                throw new ArgumentNullException("xml");
            }

            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.IgnoreWhitespace = !preserveWhitespace;

            // Routes through the settings overload, which creates the hardened reader, so the
            // string path gets the same protections as the others.
            document.LoadXmlDocument(xml, readerSettings);
        }

        /// <summary>
        /// Provides extension methods which are available on all types that implement <see cref="XmlDocument"/>.
        /// Loads the provided fragment into the existing <see cref="XmlDocument"/>.
        /// </summary>
        /// <param name="document">The <see cref="XmlDocument"/> to populate.</param>
        /// <param name="xml">The source fragment <see cref="string"/>.</param>
        /// <param name="settings">The configuration settings to use in building the <see cref="XmlDocument"/>.</param>
        /// <exception cref="ArgumentNullException">When <paramref name="document"/> is null.</exception>
        /// <exception cref="ArgumentNullException">When <paramref name="xml"/> is null or empty.</exception>
        /// <exception cref="ArgumentNullException">When <paramref name="settings"/> is null.</exception>
        public static void LoadXmlDocument(this XmlDocument document, string xml, XmlReaderSettings settings)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            if (string.IsNullOrEmpty(xml))
            {
                throw new ArgumentNullException("xml");
            }
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            // Set before Load so the document keeps or drops whitespace nodes in step with the
            // reader settings.
            document.PreserveWhitespace = !settings.IgnoreWhitespace;
            using (StringReader reader = new StringReader(xml))
            {
                using (XmlReader xmlReader = reader.CreateXmlReader(settings))
                {
                    document.Load(xmlReader);
                }
            }
        }

        /// <summary>
        /// Provides extension methods which are available on all types that implement <see cref="XmlDocument"/>.
        /// Loads the provided fragment into the existing <see cref="XmlDocument"/>.
        /// </summary>
        /// <param name="document">The <see cref="XmlDocument"/> to populate.</param>
        /// <param name="stream">The source <see cref="Stream"/>.</param>
        /// <param name="preserveWhitespace">A flag specifying whether to allow preservation of whitespace.</param>
        /// <exception cref="ArgumentNullException">When <paramref name="document"/> is null.</exception>
        /// <exception cref="ArgumentNullException">When <paramref name="stream"/> is null.</exception>
        public static void LoadXmlDocument(this XmlDocument document, Stream stream, bool preserveWhitespace = false)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.IgnoreWhitespace = !preserveWhitespace;

            // The settings overload rewinds a seekable stream before loading, so any prior read
            // position is lost.
            document.LoadXmlDocument(stream, readerSettings);
        }

        /// <summary>
        /// Provides extension methods which are available on all types that implement <see cref="XmlDocument"/>.
        /// Loads the provided fragment into the existing <see cref="XmlDocument"/>.
        /// </summary>
        /// <param name="document">The <see cref="XmlDocument"/> to populate.</param>
        /// <param name="stream">The source <see cref="Stream"/>.</param>
        /// <param name="settings">The configuration settings to use in building the <see cref="XmlDocument"/>.</param>
        /// <exception cref="ArgumentNullException">When <paramref name="document"/> is null.</exception>
        /// <exception cref="ArgumentNullException">When <paramref name="stream"/> is null.</exception>
        /// <exception cref="ArgumentNullException">When <paramref name="settings"/> is null.</exception>
        public static void LoadXmlDocument(this XmlDocument document, Stream stream, XmlReaderSettings settings)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            // Reset the position.
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }

            document.PreserveWhitespace = !settings.IgnoreWhitespace;
            using (XmlReader reader = stream.CreateXmlReader(settings))
            {
                document.Load(reader);
            }
        }

        /// <summary>
        /// Provides extension methods which are available on all types that implement <see cref="XmlDocument"/>.
        /// Loads the provided fragment into the existing <see cref="XmlDocument"/>.
        /// </summary>
        /// <param name="document">The <see cref="XmlDocument"/> to populate.</param>
        /// <param name="reader">The source <see cref="TextReader"/>.</param>
        /// <param name="preserveWhitespace">A flag specifying whether to allow preservation of whitespace.</param>
        /// <exception cref="ArgumentNullException">When <paramref name="document"/> is null.</exception>
        /// <exception cref="ArgumentNullException">When <paramref name="reader"/> is null.</exception>
        public static void LoadXmlDocument(this XmlDocument document, TextReader reader, bool preserveWhitespace = false)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.IgnoreWhitespace = !preserveWhitespace;

            // The settings overload hardens these freshly built settings before reading.
            document.LoadXmlDocument(reader, readerSettings);
        }

        /// <summary>
        /// Provides extension methods which are available on all types that implement <see cref="XmlDocument"/>.
        /// Loads the provided fragment into the existing <see cref="XmlDocument"/>.
        /// </summary>
        /// <param name="document">The <see cref="XmlDocument"/> to populate.</param>
        /// <param name="reader">The source <see cref="TextReader"/>.</param>
        /// <param name="settings">The configuration settings to use in building the <see cref="XmlDocument"/>.</param>
        /// <exception cref="ArgumentNullException">When <paramref name="document"/> is null.</exception>
        /// <exception cref="ArgumentNullException">When <paramref name="reader"/> is null.</exception>
        /// <exception cref="ArgumentNullException">When <paramref name="settings"/> is null.</exception>
        public static void LoadXmlDocument(this XmlDocument document, TextReader reader, XmlReaderSettings settings)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            // Pass settings along to everyone else to adjust DTD values.
            settings = EnsureSecureXmlReaderSettings(settings);

            // Must be set before Load, because XmlDocument decides during loading whether
            // whitespace nodes are kept; the value mirrors IgnoreWhitespace so the document and
            // the reader agree.
            document.PreserveWhitespace = !settings.IgnoreWhitespace;
            using (XmlReader xmlReader = reader.CreateXmlReader(settings))
            {
                document.Load(xmlReader);
            }
        }

        #endregion Specific XmlDocument Methods

        #region Helper Methods

        /// <summary>
        /// Return an <see cref="XmlReaderSettings"/> object with XxE identification flags.
        /// </summary>
        /// <returns>An <see cref="XmlReaderSettings"/> object.</returns>
        /// <remarks>
        /// The Fortify recommendation is to set the resolver to null to protect against external entity attacks (XXE).
        /// Semmle identified the settings below. Somewhat surprisingly, DTD Processing, not XXE,
        /// was the chief culprit by Semmle's reckoning.
        /// </remarks>
        private static XmlReaderSettings EnsureSecureXmlReaderSettings(XmlReaderSettings settings)
        {
            // Prevent reading embedded processing instructions
            settings.IgnoreProcessingInstructions = true;

            // Limit the number of characters produced by entity expansion.
            settings.MaxCharactersFromEntities = 1024;

            // Prevent DTD processing
            settings.ProhibitDtd = true;

            // Prevent reading external resources
            settings.XmlResolver = null;

            // Returns the same instance it was given, modified in place; no copy is made, so
            // callers and the caller's caller share these changes.
            return settings;
        }

        #endregion Helper Methods
    }
}
