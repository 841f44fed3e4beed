namespace SourceCode.Framework
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Collections;
    using System.Text;

    /// <summary>
    ///   This class provides ability to serialize and deserialize PersistableObjects into and out of streams. This class must be used everywhere that PersistableObjects need to be saved or loaded. 
    /// </summary>
    /// <example>
    /// <code>
    ////// * Saving an object. * //
    ///using (SerializationInfoProvider provider = new SerializationInfoProvider())
    ///{
    ///	provider.Save(persistableObject, stream);
    ///}
    /// 
    ////// * Loading (replacing contents) an exsiting object. * //
    ///using (SerializationInfoProvider provider = new SerializationInfoProvider())
    ///{
    ///	using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream))
    ///	{
    ///		provider.Load( persistableObject, stream);
    ///	}
    ///}
    /// 
    ////// * Creating (inserting) a new object. * //
    ///using (SerializationInfoProvider provider = new SerializationInfoProvider())
    ///{
    ///	using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream))
    ///	{
    ///		PersistableObject obj = provider.CreateInstance(stream)
    ///	}
    ///}
    /// </code>
    /// </example>
    public sealed class SerializationInfoProvider : IDisposable
    {
		/// <summary>
		/// Holds ObjectLoadException entries gathered since the last Reset; Dispose disposes each
		/// one and then drops the list.
		/// </summary>
		internal ArrayList _exceptions;
        
		string _currentDirectory;
		/// <summary>
		/// Only set by the constructor that takes a container; the parameterless constructor leaves
		/// it null.
		/// </summary>
		PersistableContainerObject _currentContainer;

		/// <summary>
		/// The current version that is save/loaded by SerializationInfoProvider.
		/// </summary>
		internal const int CURRENT_VERSION = 4;

		/// <summary>
		/// Defaults to true, so a newly built provider writes the version unless a caller turns it
		/// off.
		/// </summary>
		private bool _includeVersion = true;

        /// <summary>
        /// 	The provider that is used for saving and loading persistable objects. 
        /// </summary>
        public SerializationInfoProvider()
        {
			// Captured once at construction, so a later change to the process working directory
			// does not affect this provider.
			this._currentDirectory = Directory.GetCurrentDirectory();
			// Creates the error list, so Errors works before any load runs.
			Reset();
        }

        /// <summary>
        ///   The provider that is used for saving and loading persistable objects. 
        /// </summary>
        public SerializationInfoProvider(PersistableContainerObject currentContainer) : this()
        {
			this._currentContainer = currentContainer;
        }

		#region Properties

		/// <summary>
		/// Allows the developers to specify a base directory to be used when looking up versions.
		/// </summary>
		public string CurrentDirectory
		{
			get { return _currentDirectory; }
			set { _currentDirectory = value; }
		}

		/// <summary>
		/// Gets the container object that is currently being parsed/loaded in this context.
		/// </summary>
		public PersistableContainerObject CurrentContainer
		{
			get { return _currentContainer; }
		}

		/// <summary>
		/// Gets the list of errors that were encountered since the last Reset().
		/// </summary>
		public ObjectLoadException[] Errors
		{
			// Returns a copy, so callers can keep the array after a later Reset. This throws if
			// the provider has been disposed, because Dispose sets the list to null.
			get { return (ObjectLoadException[])_exceptions.ToArray(typeof(ObjectLoadException)); }
		}

		/// <summary>
		/// Determines wether or not we should include the version number into the XML
		/// </summary>
		public bool IncludeVersion
		{
			get { return this._includeVersion; }
			set { this._includeVersion = value; }
		}
		#endregion



		/// <summary>
		/// Clears the Error list.
		/// </summary>
		public void Reset()
		{
			// Replaces the list instead of clearing it, so an array already returned by Errors is
			// left as it was.
			_exceptions = new ArrayList();
		}


		private ISerializationInfo CreateSerializationInfo()
		{
			// Saving always goes through SerializationInfo2, so any file saved here is written in
			// the newer format whatever version it was loaded from.
			return new SerializationInfo2(this);
		}

		private ISerializationInfo CreateSerializationInfo(XmlReader reader)
		{
			// Moves to the root element first so that the Version attribute is read from the
			// document element and not from a declaration or whitespace.
			reader.MoveToContent();

			// A missing Version attribute counts as version 0, so such files are read by the old
			// reader.
			int version = 0;
			if (reader.MoveToAttribute("Version"))
			{
				// Throws if the attribute is not an integer; that error is not added to the Errors
				// list.
				version = reader.ReadContentAsInt();
			}

			// A file newer than CURRENT_VERSION is rejected outright instead of being read
			// partially.
			if (version > CURRENT_VERSION)
			{
				throw new Exception(string.Format(Resources.ErrorInvalidVersion, new object[0]));
			}

			// Versions 0 and 1 use the old reader; versions 2 up to CURRENT_VERSION share
			// SerializationInfo2. For example, a file with Version 3 is read by
			// SerializationInfo2.
			if (version <= 1)
			{
				// old version
				return new SerializationInfo(this);
			}
			else
			{
				// New Version
				return new SerializationInfo2(this);
			}
		}

		#region Saving an Object to stream


		/// <summary>
		/// Saves the object given to the stream. This overload should only be used when outputting another XML document,
		/// such as when embedding stream in your own file.
		/// </summary>
		/// <param name="persistableObject">The object to save.</param>
		/// <param name="writer">The XML Writer to save object to.</param>
		/// <param name="keepModified">True if modified flags should stay as there were when calling Save;
		/// False if all modified flags should be cleared. (Usually you want this false as, once you save
		/// I expcect you to write the stream to a file and thus wanted un modified.)</param>
		public void Save(PersistableObject persistableObject, XmlWriter writer, bool keepModified)
		{
			// A fresh serialization info is made for each call and disposed right after, so no
			// state carries over between saves.
			using (ISerializationInfo info = this.CreateSerializationInfo())
			{
				info.Save(persistableObject, writer, keepModified);
			}
		}

		/// <summary>
		/// Saves the object given to the stream.
		/// </summary>
		/// <param name="persistableObject">The object to save.</param>
		/// <param name="stream">Where to save the BOM Stream to.</param>
		/// <param name="keepModified">True if modified flags should stay as there were when calling Save;
		/// False if all modified flags should be cleared. (Usually you want this false as, once you save
		/// I expcect you to write the stream to a file and thus wanted un modified.)</param>
		public void Save(PersistableObject persistableObject, Stream stream, bool keepModified)
		{
			// CloseOutput is false in the writer settings, so the caller's stream stays open after
			// the writer is disposed.
			using (XmlWriter writer = XmlWriter.Create(stream, this.CreateWriterSettings(Encoding.UTF8)))
			{
				this.Save(persistableObject, writer, keepModified);
			}
		}

		/// <summary>
		/// Saves the object given to the stream. Clears all modified flags from object so you can modify it again.
		/// This version of save is usually used when saving stream to a file, when the file is saved and the item is
		/// no longer modified (since all change information is stored on the item), you'll want ClearModified(bool false) on
		/// your object. If you are using Save on an object and just throwing the stream away and then doing another
		/// modifications you'll want ClearModified(bool true), so the object doesn't loose track of what has been modified.
		/// </summary>
		/// <param name="persistableObject">The stream to save.</param>
		/// <param name="stream">Where to save the BOM Stream to.</param>
		public void Save(PersistableObject persistableObject, Stream stream)
		{
			this.Save(persistableObject, stream, false);
		}

		/// <summary>
		/// Saves the object given to the stream. Clears all modified flags from object so you can modify it again.
		/// This version of save is usually used when saving stream to a file, when the file is saved and the item is
		/// no longer modified (since all change information is stored on the item), you'll want ClearModified(bool false) on
		/// your object. If you are using Save on an object and just throwing the stream away and then doing another
		/// modifications you'll want ClearModified(bool true), so the object doesn't loose track of what has been modified.
		/// </summary>
		/// <param name="persistableObject">The stream to save.</param>
		/// <param name="writer">Where to save the stream to.</param>
		public void Save(PersistableObject persistableObject, XmlWriter writer)
		{
			this.Save(persistableObject, writer, false);
		}

		/// <summary>
		/// Saves the object given to the stream. Clears all modified flags from object so you can modify it again.
		/// This version of save is usually used when saving stream to a file, when the file is saved and the item is
		/// no longer modified (since all change information is stored on the item), you'll want ClearModified(bool false) on
		/// your object. If you are using Save on an object and just throwing the stream away and then doing another
		/// modifications you'll want ClearModified(bool true), so the object doesn't loose track of what has been modified.
		/// </summary>
		/// <param name="persistableObject">The stream to save.</param>
		/// <param name="writer">Where to save the stream to.</param>
		public void Save(PersistableObject persistableObject, TextWriter writer)
		{
			this.Save(persistableObject, writer, false);
		}


		/// <summary>
		/// Saves the object given to the stream. Clears all modified flags from object so you can modify it again.
		/// This version of save is usually used when saving stream to a file, when the file is saved and the item is
		/// no longer modified (since all change information is stored on the item), you'll want ClearModified(bool false) on
		/// your object. If you are using Save on an object and just throwing the stream away and then doing another
		/// modifications you'll want ClearModified(bool true), so the object doesn't loose track of what has been modified.
		/// </summary>
		/// <param name="persistableObject">The stream to save.</param>
		/// <param name="writer">Where to save the stream to.</param>
		/// <param name="keepModified">True if modified flags should stay as there were when calling Save;
		/// False if all modified flags should be cleared. (Usually you want this false as, once you save
		/// I expcect you to write the stream to a file and thus wanted un modified.)</param>
		public void Save(PersistableObject persistableObject, TextWriter writer, bool keepModified)
		{
			// The XML declaration takes the encoding of the TextWriter, so it matches the
			// characters that are actually written.
			using (XmlWriter xwriter = XmlWriter.Create(writer, this.CreateWriterSettings(writer.Encoding)))
			{
				this.Save(persistableObject, xwriter, keepModified);
			}
		}

		#endregion


		#region Loading Object From Stream



		/// <summary>
		/// Replaces the object given with a new object from the stream.
		/// </summary>
		/// <param name="instance">The existing object to replace with the stream.</param>
		/// <param name="reader">The Reader containing the stream to load.</param>
		public PersistableObject Load(PersistableObject instance, XmlReader reader)
		{
			// Looking for the version moves the reader to the root element and onto its Version
			// attribute; the reader is handed to the info object from that position.
			using (ISerializationInfo info = this.CreateSerializationInfo(reader))
			{
				return info.Load(instance, reader);
			}
		}


		/// <summary>
		/// Replaces the object given with a new object from the stream.
		/// This overload of load should be used when the user wants to load
		/// stream into a textfile.
		/// </summary>
		/// <param name="persistableObject">The object to load.</param>
		/// <param name="stream">The stream containing the stream to load.</param>
		public PersistableObject Load(PersistableObject persistableObject, Stream stream)
		{
            
		
			// Rewinds first, so the stream must be seekable, and anything already read from it is
			// read again.
			stream.Seek(0, SeekOrigin.Begin);

			// closeOutput is false here, so the caller still owns the stream and must close it.
			using (XmlReader reader = XmlReader.Create(stream, this.CreateReaderSettings(false)))
			{
				return this.Load(persistableObject, reader);
			}
		}

		/// <summary>
		/// Loads a new object from the stream. This version is used when
		/// loading stream from a file.
		/// </summary>
		/// <param name="stream">The stream to load.</param>
		public PersistableObject Load(Stream stream)
		{
			// A null instance makes the loader create the object instead of filling an existing
			// one.
			return Load(null, stream);
		}

		/// <summary>
		/// Replaces the object given with a new object from the stream.
		/// </summary>
		/// <param name="instance">The existing object to replace with the stream.</param>
		/// <param name="persistableObject">The node to load.</param>
		public PersistableObject Load(PersistableObject instance, XmlNode persistableObject)
		{
			// The node reader only reads the given node and what lies under it, not the rest of
			// its document.
			using (XmlNodeReader reader = new XmlNodeReader(persistableObject))
			{
				return this.Load(instance, reader);
			}
		}

		private XmlWriterSettings CreateWriterSettings(Encoding encoding)
		{
			// Indent is false, so IndentChars has no effect. A declaration is always written, and
			// writing a character that is not valid in XML throws.
			return new XmlWriterSettings()
			{   Indent = false,
				IndentChars = "	",
				OmitXmlDeclaration = false,
				Encoding = encoding,
				CloseOutput = false,
				ConformanceLevel = ConformanceLevel.Document,
				CheckCharacters = true
			};
		}

		private XmlReaderSettings CreateReaderSettings(bool closeOutput)
		{
			// CheckCharacters is false so that characters outside the valid XML range still load.
			// Comments, processing instructions and whitespace are kept as reader nodes, so the
			// loader must step past them.
			return new XmlReaderSettings()
			{
				CheckCharacters = false,
				CloseInput = closeOutput,
				IgnoreComments = false,
				IgnoreProcessingInstructions = false,
				IgnoreWhitespace = false
			};
		}

		

		/// <summary>
		/// Replaces the object given with a new object from the stream.
		/// This overload of load should be used when the user wants to load
		/// stream into a textfile.
		/// </summary>
		/// <param name="reader">The TextReader containing the stream to load.</param>
		public PersistableObject Load(TextReader reader)
		{
			// closeOutput is true, so the TextReader is closed once loading ends.
			using (XmlReader xreader = XmlReader.Create(reader, this.CreateReaderSettings(true)))
			{
				return this.Load(xreader);
			}
		}

		/// <summary>
		/// Replaces the object given with a new object from the stream.
		/// </summary>
		/// <param name="reader">The XML Reader to load object from.</param>
		public PersistableObject Load(XmlReader reader)
		{
			return Load(null, reader);
		}




		#endregion

		#region Creating an Object From Stream

		/// <summary>
		/// Creates a new object from the stream given.
		/// </summary>
		/// <param name="persistableObject">The object to load.</param>
		/// <param name="reader">The Reader containing the stream to load.</param>
		public PersistableObject CreateInstance(PersistableContainerObject persistableObject, XmlReader reader)
		{
			// The version check also runs here, so a file that is too new cannot be inserted
			// either.
			using (ISerializationInfo info = this.CreateSerializationInfo(reader))
			{
				return info.CreateInstance(persistableObject, reader);
			}
		}

		/// <summary>
		/// Creates a new object from the stream given.
		/// This overload of CreateInstance should be used when the user wants to read the
		/// stream from reader instead of StringReader.
		/// </summary>
		/// <param name="stream">The stream containing the stream to load.</param>
		public PersistableObject CreateInstance(Stream stream)
		{
			// Unlike the overload that takes a parent, this one does not rewind and reads from the
			// stream's current position.
			using (XmlReader reader = XmlReader.Create(stream, this.CreateReaderSettings(false)))
			{
				return this.CreateInstance(null, reader);
			}
		}

		/// <summary>
		/// Creates a new object from the stream given.
		/// This overload of CreateInstance should be used when the user wants to read the
		/// stream from reader instead of StringReader.
		/// </summary>
		/// <param name="parent">The Parent that will own the new instance.</param>
		/// <param name="stream">The stream of the new object to create.</param>
		public PersistableObject CreateInstance(PersistableContainerObject parent, Stream stream)
		{
			// Rewinds before reading, so the stream must be seekable.
			stream.Seek(0, SeekOrigin.Begin);

			using (XmlReader reader = XmlReader.Create(stream, this.CreateReaderSettings(false)))
			{
				return this.CreateInstance(parent, reader);
			}
		}


        /// <summary>
        /// Creates a new object from the node given.
        /// </summary>
        /// <param name="parent">The Parent that will own the new instance.</param>
        /// <param name="persistableObject">The node of the object to load.</param>
        public PersistableObject CreateInstance(PersistableContainerObject parent, XmlNode persistableObject)
		{
			using (var reader = new XmlNodeReader(persistableObject))
			{
				return this.CreateInstance(parent, reader);
			}
		}

		/// <summary>
		/// Creates a new object from the stream given.
		/// This overload of CreateInstance should be used when the user wants to read the
		/// stream from reader instead of StringReader.
		/// </summary>
		/// <param name="reader">The XmlReader containing the stream to load.</param>
		public PersistableObject CreateInstance(XmlReader reader)
		{
			return CreateInstance(null, reader);
		}

		/// <summary>
		/// Creates a new object from the stream given.
		/// This overload of CreateInstance should be used when the user wants to read the
		/// stream from reader instead of StringReader.
		/// </summary>
		/// <param name="reader">The TextReader containing the stream to load.</param>
		public PersistableObject CreateInstance(TextReader reader)
		{
			// Resolves to the overload that takes a parent and a TextReader, which closes the
			// reader.
			return CreateInstance(null, reader);
		}

		/// <summary>
		/// Creates a new object from the stream given.
		/// This overload of CreateInstance should be used when the user wants to read the
		/// stream from reader instead of StringReader.
		/// </summary>
		/// <param name="reader">The TextReader containing the stream to load.</param>
		public PersistableObject CreateInstance(PersistableContainerObject parent, TextReader reader)
		{
			// The TextReader is closed when this call ends.
			using (XmlReader xreader = XmlReader.Create(reader, this.CreateReaderSettings(true)))
			{
				return this.CreateInstance(parent, xreader);
			}
		}

		#endregion

		#region Dispose Implementation	

		#region Dispose Logic
        
		/// <summary>
		/// Disposes of this object instance.  One should not attempt to use this object instance
		/// after calling dispose.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}


		void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Skipped on a second call, because the first call already set the list to null.
				if (_exceptions != null)
				{
					foreach (ObjectLoadException exception in _exceptions)
					{
						// Each collected error is disposed here, so arrays returned by Errors
						// earlier hold disposed exceptions afterwards.
						exception.Dispose();
					}
					_exceptions.Clear();
				}

			}
			// Set large fields to null;
			this._exceptions = null;
			// Runs even when disposing is false; after this the provider must not be used again.
			this._currentDirectory = null;
			this._currentContainer = null;
		}
		#endregion

		#endregion
	}
}
