/*
 * Holds one media file entry of a style profile (a Url, a CustomFileType and a disabled flag) and
 * converts it to and from three formats: framework content through OnLoad/OnSave, XML through
 * ReadXml/WriteXml, and JSON through ReadJson/WriteJson. Each writer leaves out an empty Url and a
 * false IsDisabled. Each reader leaves a value unchanged when its entry is missing. The XML pair
 * works only on the inside of a File element, whose start and end tags CustomFileCollection writes
 * around it.
 */
using System;
using System.Xml;
using SourceCode.Framework;
using SourceCode.Json;

namespace SourceCode.Forms.Authoring
{
	/// <summary>
	/// <para><see cref="CustomFile.Url"/> to reference any or all media files within forms.</para>
	/// <para><see cref="CustomFile.IsDisabled"/> disabled files will not be included within the forms package</para></summary>
	public sealed class CustomFile : BaseObject
	{
		/// <summary>
		/// ITEM_NODE_NAME is the element name that CustomFileCollection reads and writes around
		/// each file.
		/// </summary>
		internal const string COLLECTION_NODE_NAME = "Files";
		internal const string ITEM_NODE_NAME = "File";

		#region Private members

		private string _url;
	  CustomFileType _type;
		private bool _isDisabled;
		#endregion

		#region Public Properties

		/// <summary>
		/// The media file url
		/// </summary>
		public string Url
		{
			get
			{
				return _url;
			}

			set
			{
				// The setter never assigns _url itself; the backing field is passed by ref to
				// OnNotifyPropertyChanged together with the property name.
				OnNotifyPropertyChanged("Url", ref _url, value);
			}
		}

    /// <summary>
    /// The media file type
    /// </summary>
    public CustomFileType Type
    {
      get
      {
        return _type;
      }

      set
      {
        OnNotifyPropertyChanged("Type", ref _type, value);
      }
    }

		/// <summary>
		/// Boolean flag for whether to include the file within the published package.
		/// </summary>
		public bool IsDisabled
		{
			get
			{
				return _isDisabled;
			}

			set
			{
				OnNotifyPropertyChanged("IsDisabled", ref _isDisabled, value);
			}
		}
		#endregion

		#region Serialization Methods

    #region Content

    protected override System.Collections.IEnumerable ContainedList
    {
      get
      {
        // Only a StyleProfile container yields a list (its Files); with no container or any other
        // container type the result is null.
        if (Container != null && Container is StyleProfile)
          return ((StyleProfile)Container).Files;
        return null;
      }
    }

    protected override void OnLoad(ISerializationInfo content)
    {
      base.OnLoad(content);

			// Each property is optional in the content, and an absent one keeps its current value.
			if (content.HasProperty("Url"))
				Url = content.GetPropertyAsString("Url");

			if (content.HasProperty("IsDisabled"))
				IsDisabled = content.GetPropertyAsBoolean("IsDisabled");

			// The string is parsed ignoring case; a string that names no CustomFileType member
			// makes Enum.Parse throw ArgumentException.
			if (content.HasProperty("Type"))
				Type = (CustomFileType) Enum.Parse(typeof (CustomFileType), content.GetPropertyAsString("Type"), true);
    }

    protected override void OnSave(ISerializationInfo content)
    {
      base.OnSave(content);

			// Url and IsDisabled are stored only when they carry information, while Type is always
			// stored.
			if (!string.IsNullOrEmpty(Url))
				content.SetProperty("Url", Url);

			if (IsDisabled)
				content.SetProperty("IsDisabled", IsDisabled.ToString(), true);

			content.SetProperty("Type", Type.ToString());
    }

    #endregion

    #region XML Serialization

    internal void ReadXml(XmlReader reader)
    {
      if (IsDisposed)
        throw new ObjectDisposedException(GetType().Name);
      if (reader == null)
        throw new ArgumentNullException("reader");

      if (reader.HasAttributes)
      {
        // Attributes are walked before any child element is read: ID becomes the object's Guid and
        // every other attribute goes to ReadXmlAttribute.
        reader.MoveToFirstAttribute();
        do
        {
          switch (reader.Name)
          {
            case "ID":
              Guid = new Guid(reader.Value);
              break;

            default:
              ReadXmlAttribute(reader);
              break;
          }
        }
        while (reader.MoveToNextAttribute());

        // Moves the reader back to the element node.
        reader.MoveToElement();
      }

      // The name and emptiness must be read while the reader is on the element, because
      // ReadStartElement moves past it; an empty File element has no end tag, so returning early
      // avoids consuming the parent's end tag.
      string elementName = reader.Name;

      bool isEmpty = reader.IsEmptyElement;
      reader.ReadStartElement();

      if (isEmpty)
        return;

      // Checks whether the current node is the end tag of our element.
      // To exit the loop and prevent reading past this element.
			while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == elementName))
			{
				switch (reader.Name)
				{
					case "Url":
						// Fields are set directly here, so reading XML makes no
						// OnNotifyPropertyChanged calls, unlike the property setters.
						_url = reader.ReadElementString();
						break;

					case "IsDisabled":
						// Only a case-insensitive "true" sets the flag; any other text leaves
						// _isDisabled as it was.
						if (reader.ReadElementString().ToUpperInvariant() == "TRUE")
							_isDisabled = true;
						break;

          case "Type":
            _type = (CustomFileType) Enum.Parse(typeof (CustomFileType), reader.ReadElementString(), true);
				    break;

					default:
						// Unknown child elements are skipped whole, including their content.
						reader.Skip();
						break;
				}
			}

      // Consumes this element's end tag so the reader stops on the next sibling, where the
      // collection's loop expects it.
      reader.ReadEndElement();
    }

    /// <summary>
    /// Writes only attributes and child elements into an element the caller has already opened; the
    /// attributes come first because XmlWriter accepts none after child content.
    /// </summary>
    internal void WriteXml(XmlWriter writer)
    {
      if (IsDisposed)
        throw new ObjectDisposedException(GetType().Name);
      if (writer == null)
        throw new ArgumentNullException("writer");

      writer.WriteAttributeString("ID", Guid.ToString());
      WriteXmlAttributes(writer);

      if (!string.IsNullOrEmpty(_url))
        writer.WriteElementString("Url", _url);

      // The flag is written as "True" only when set, which ReadXml matches case-insensitively
      // against TRUE.
      if (_isDisabled)
        writer.WriteElementString("IsDisabled", _isDisabled.ToString());
      writer.WriteElementString("Type", Type.ToString());
    }

    #endregion

    #region JSON Serialization

    internal void ReadJson(JsonReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      reader.ReadStartObject();

      while (reader.JsonType != JsonReaderTypes.ObjectEnd)
      {
        // Names are upper-cased before matching, so "url" and "Url" both set Url.
        switch (reader.ReadName().ToUpperInvariant())
        {
          case "URL":
            Url = reader.ReadString();
            break;
          case "ISDISABLED":
						IsDisabled = reader.ReadBoolean();
						break;
          case "TYPE":
            Type = (CustomFileType) Enum.Parse(typeof (CustomFileType), reader.ReadString(), true);
                break;
        }
      }

      reader.ReadEndObject();
    }

    internal void WriteJson(JsonWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");

      writer.WriteStartObject();

      if (!string.IsNullOrEmpty(Url))
        writer.WriteNameValue("Url", Url);

			if (IsDisabled)
				writer.WriteNameValue("IsDisabled", IsDisabled);

      // An enum's ToString never returns an empty string, so Type is always written.
      if (!string.IsNullOrEmpty(Type.ToString()))
        writer.WriteNameValue("Type", Type.ToString());

      writer.WriteEndObject();
    }

    #endregion

    #endregion

		#region Clone Methods

		public override T Clone<T>()
		{
			// The base clone is made as a CustomFile, and the Url and IsDisabled backing fields
			// are then copied across; the as-cast yields null if T is not compatible with
			// CustomFile.
			var file = base.Clone<CustomFile>();

			// Private Members.
			file._url = _url;
			file._isDisabled = _isDisabled;

			return file as T;
		}

		#endregion

		#region Dispose methods

		protected override void Dispose(bool disposing)
		{
			// The IsDisposed check clears _url only on the first call, while base.Dispose runs on
			// every call.
			if (!IsDisposed)
			{
				// Managed Members.
				_url = null;
			}

			base.Dispose(disposing);
		}

		#endregion
	}
}
