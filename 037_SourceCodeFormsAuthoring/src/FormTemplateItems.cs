namespace SourceCode.Forms.Authoring
{
  using System;
  using SourceCode.Forms.Authoring.Properties;
  using System.Collections.Generic;
  using System.Xml;

  /// <summary>
  /// A variable in a style profile
  /// </summary>
  public sealed class StyleProfileVariable : BaseObject
  {
    /// <summary>
    /// Constants name the XML element for the list and for each entry;
    /// StyleProfileVariableCollection matches entries by ITEM_NODE_NAME.
    /// </summary>
    internal const string COLLECTION_NODE_NAME = "Variables";
    internal const string ITEM_NODE_NAME = "Variable";

    private string _name;
    private string _value;
    private StyleProfileVariableType _type;
    private ResourceStringsCollection _resourceStrings;

    /// <summary>
    /// Initializes a new instance of the <see cref="StyleProfileVariable"/> class.
    /// </summary>
    public StyleProfileVariable()
    {
      //
      // empty
      //
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StyleProfileVariable"/> class.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="value">The value.</param>
    /// <param name="type">The type.</param>
    /// <exception cref="ArgumentNullException">
    /// 	<para><paramref name="name"/> is <see langword="null"/> (<b>Nothing</b> in Visual Basic), or</para>
    /// </exception>
    /// <exception cref="ArgumentException">
    /// 	<para><paramref name="name"/> is <see cref="String.Empty"/>.</para>
    /// </exception>
    public StyleProfileVariable(string name, string value, StyleProfileVariableType type)
    {
      // Both name checks run before any property is set, so a rejected name leaves no partly built
      // object.
      if (name == null)
        throw new ArgumentNullException("name");

      if (name.Equals(String.Empty))
        throw new ArgumentException(SR.GetString("ErrorArgumentEmpty", "name"));

      // These setters raise property-changed notifications; SetModified(false) below clears the
      // modified flag they may have set.
      Name = name;
      Value = value;
      Type = type;

      // Note: We do NOT want any of the above sets to mark us as Modified.
      SetModified(false);
    }

    /// <summary>
    /// The variable name.
    /// </summary>
    /// <value>The name.</value>
    public string Name
    {
      get { return _name; }
      set { OnNotifyPropertyChanged("Name", ref _name, value); }
    }

    /// <summary>
    /// The variable value
    /// </summary>
    /// <value>The value.</value>
    public string Value
    {
      get { return _value; }
      set { OnNotifyPropertyChanged("Value", ref _value, value); }
    }

    /// <summary>
    /// The type of the value.
    /// </summary>
    /// <value>The type.</value>
    public StyleProfileVariableType Type
    {
      get { return _type; }
      set { OnNotifyPropertyChanged("Type", ref _type, value); }
    }

    /// <summary>
    /// The resourceStrings for this item.
    /// </summary>
    /// <value>The resource strings.</value>
    /// <exception cref="T:System.ObjectDisposedException">
    /// 	<para>
    /// 		The object has been disposed.
    /// 	</para>
    /// </exception>
    internal ResourceStringsCollection ResourceStrings
    {
      // Created on first use, so a variable that never touches resource strings never allocates
      // the collection. Reading it after Dispose throws rather than recreating it.
      get
      {
        if (IsDisposed)
          throw new ObjectDisposedException(GetType().FullName);
        if (_resourceStrings == null)
          _resourceStrings = new ResourceStringsCollection(this);
        return _resourceStrings;
      }
    }

    /// <summary>
    /// Gets the contained list.
    /// </summary>
    /// <value>The contained list.</value>
    protected override System.Collections.IEnumerable ContainedList
    {
      get
      {
        // Only a StyleProfile container supplies a list; any other container, or none, yields
        // null.
        if (Container != null && Container is StyleProfile)
          return ((StyleProfile)Container).Variables;
        return null;
      }
    }

    /// <summary>
    /// Called when all properties of the current object are loaded from the specified content.
    /// </summary>
    /// <param name="content"></param>
    protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
    {
      base.OnLoad(content);

      // Type is neither loaded here nor saved in OnSave, so through this path it keeps its default
      // or current value.
      if (content.HasProperty("Name"))
        Name = content.GetPropertyAsString("Name");

      if (content.HasProperty("Value"))
        Value = content.GetPropertyAsString("Value");
    }

    /// <summary>
    /// Called when the current object's properties is allowed to be saved to its content.
    /// </summary>
    /// <param name="content"></param>
    protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
    {
      base.OnSave(content);

      if (!string.IsNullOrEmpty(Name))
        content.SetProperty("Name", Name);
      // The third argument to SetProperty is passed only for Value; Name is saved without it. An
      // empty Value is not saved, so it loads back as unset rather than empty.
      if (!string.IsNullOrEmpty(Value))
        content.SetProperty("Value", Value, true);
    }

    /// <summary>
    /// Read the object xml.
    /// </summary>
    /// <parm name="reader">
    ///   The XML reader.
    /// </parm>
    /// <exception cref="T:System.ObjectDisposedException">
    /// 	<para>
    /// 		The object has been disposed.
    /// 	</para>
    /// </exception>
    /// <exception cref="T:System.ArgumentNullException">
    /// 	<para>
    /// 		<paramref name="reader"/> is <see langword="null"/> (<b>Nothing</b> in Visual Basic).
    /// 	</para>
    /// </exception>
    internal void ReadXml(XmlReader reader)
    {
      if (IsDisposed)
        throw new ObjectDisposedException(GetType().Name);
      if (reader == null)
        throw new ArgumentNullException("reader");

      // Read all attributes
      if (reader.HasAttributes)
      {
        // Attributes must be read before ReadStartElement, because that call moves the reader past
        // the element's attributes.
        reader.MoveToFirstAttribute();
        do
        {
          switch (reader.Name)
          {
            case "ID":
              // A malformed ID attribute throws FormatException from the Guid constructor and
              // stops the read.
              Guid = new Guid(reader.Value);
              break;

            default:
              ReadXmlAttribute(reader);
              break;
          }
        }
        while (reader.MoveToNextAttribute());
        // MoveToElement returns from the attribute list to the element node so that IsEmptyElement
        // and ReadStartElement act on the element.
        reader.MoveToElement();
      }

      // The element name is kept so that the loop stops only at this element's own end tag.
      string name = reader.Name;
      // IsEmptyElement must be captured before ReadStartElement moves the reader; for <Variable/>
      // there is no end element to read.
      bool isEmpty = reader.IsEmptyElement;
      reader.ReadStartElement();
      if (isEmpty)
        return;									// there's no content, return early.

      while (reader.NodeType != XmlNodeType.EndElement || reader.Name != name)
      {
        switch (reader.Name)
        {
          case "Name":
            // The fields are set directly, so reading XML raises no change notifications for these
            // values.
            _name = reader.ReadElementString();
            break;
          case "Value":
            _value = reader.ReadElementString();
            break;
          case "Type":
            // Parsing ignores case; an unknown type name throws ArgumentException.
            _type = (StyleProfileVariableType)Enum.Parse(typeof(StyleProfileVariableType), reader.ReadElementString(), true);
            break;
          default:
            // Unknown child elements are skipped, so extra content is tolerated.
            reader.Skip();
            break;
        }
      }
      reader.ReadEndElement();
    }

    /// <summary>
    /// Writes the object xml
    /// </summary>
    /// <parm name="writer">
    ///   The XMLWriter to write to.
    /// </parm>
    /// <exception cref="T:System.ObjectDisposedException">
    /// 	<para>
    /// 		The object has been disposed.
    /// 	</para>
    /// </exception>
    /// <exception cref="T:System.ArgumentNullException">
    /// 	<para>
    /// 		<paramref name="writer"/> is <see langword="null"/> (<b>Nothing</b> in Visual Basic).
    /// 	</para>
    /// </exception>
    internal void WriteXml(XmlWriter writer)
    {
      if (IsDisposed)
        throw new ObjectDisposedException(GetType().Name);
      if (writer == null)
        throw new ArgumentNullException("writer");

      //Write out all attributes

      writer.WriteAttributeString("ID", Guid.ToString());
      // The caller has already opened the element. ID must be written before any child element
      // because attributes cannot follow content.
      WriteXmlAttributes(writer);

      if (!string.IsNullOrEmpty(_name))
        writer.WriteElementString("Name", _name);
      // Unlike Name, an empty Value is still written, so an empty string survives an XML round
      // trip.
      if (Value != null)
        writer.WriteElementString("Value", Value);
      writer.WriteElementString("Type", Type.ToString());
    }

    /// <summary>
    /// Reads the json.
    /// </summary>
    /// <param name="reader">The reader.</param>
    internal void ReadJson(SourceCode.Json.JsonReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      // Names are compared in upper case, so JSON keys match regardless of case.
      reader.ReadStartObject();
      while (reader.JsonType != SourceCode.Json.JsonReaderTypes.EndObject)
      {
        // An unknown name falls through without its value being read.
        switch (reader.ReadName().ToUpperInvariant())
        {
          case "NAME":
            Name = reader.ReadString();
            break;
          case "VALUE":
            Value = reader.ReadString();
            break;
          case "TYPE":
            Type = (StyleProfileVariableType)Enum.Parse(typeof(StyleProfileVariableType), reader.ReadString(), true);
            break;
        }
      }
      reader.ReadEndObject();
    }

    /// <summary>
    /// Writes the json.
    /// </summary>
    /// <param name="writer">The writer.</param>
    internal void WriteJson(SourceCode.Json.JsonWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");

      writer.WriteStartObject();
      if (!string.IsNullOrEmpty(Name))
        writer.WriteNameValue("Name", Name);
      if (!string.IsNullOrEmpty(Value))
        writer.WriteNameValue("Value", Value);
      // An enum's ToString is never empty, so Type is always written.
      if (!string.IsNullOrEmpty(Type.ToString()))
        writer.WriteNameValue("Type", Type.ToString());
      writer.WriteEndObject();
    }

    /// <summary>
    /// Tests this object and its child item, collection, and lists objects to determine if they are valid.
    /// </summary>
    /// <returns>
    /// Returns a <see cref="T:SourceCode.Framework.Collections.ValidationErrorCollection"></see> to retrieve what validation errors was found on the current object and its child item, collection, and lists.
    /// </returns>
    /// <exception cref="T:System.ObjectDisposedException">
    /// 	<para>
    /// 		The object has been disposed.
    /// 	</para>
    /// </exception>
    protected override SourceCode.Framework.Collections.ValidationErrorCollection Validate()
    {
      if (IsDisposed)
        throw new ObjectDisposedException(GetType().FullName);

      SourceCode.Framework.Collections.ValidationErrorCollection errors = base.Validate();
      // Guid.Empty is reported as an error, but the false flag marks it as a different kind from
      // the one flagged true elsewhere.
      if (Guid.Equals(Guid.Empty))
        errors.Add(new SourceCode.Framework.ValidationError(Resources.ValidationStyleProfileVariableGuidNullOrEmpty, false, this, "ValidationStyleProfileVariableGuidNullOrEmpty"));

      // Name can't be null
      if (string.IsNullOrEmpty(Name))
        errors.Add(new SourceCode.Framework.ValidationError(Resources.ValidationStyleProfileVariableNameNullOrEmpty, false, this, "ValidationStyleProfileVariableNameNullOrEmpty"));

      return errors;
    }

    /// <summary>
    /// Create a clone with a new GUID.
    /// </summary>
    /// <returns>A new <see cref="StyleProfileVariable"/> that exactly matches the <see cref="StyleProfileVariable"/>.</returns>
    public override T Clone<T>()
    {
      // The GUID and base state come from the base Clone; only this type's fields are copied here.
      // _type is not copied.
      var clone = base.Clone<StyleProfileVariable>();
      clone._name = _name;
      clone._value = _value;
      if (_resourceStrings != null)
      {
        // Each culture's entry is cloned as well, so the clone does not share ResourceStrings
        // objects with the source.
        clone.ResourceStrings.Clear();
        foreach (SourceCode.Framework.PersistableObjectDictionaryEntry kvp in _resourceStrings)
        {
          ResourceStrings resourceStrings = (ResourceStrings)(object)kvp.Value;
          clone.ResourceStrings.Add(resourceStrings.Culture, resourceStrings.Clone<ResourceStrings>());
        }
      }
      return clone as T;
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing">
    ///   <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
    /// </param>
    protected override void Dispose(bool disposing)
    {
      // Child collections are disposed only on the disposing path; the fields are cleared either
      // way, and base.Dispose always runs.
      if (!IsDisposed)
      {
        if (disposing)
        {
          if (_resourceStrings != null)
            _resourceStrings.Dispose();
        }
        _resourceStrings = null;
        _name = null;
        _value = null;
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Collection class that holds all the Variables that is used in a StyleProfile.
  /// </summary>
  public sealed class StyleProfileVariableCollection : BaseCollection<StyleProfile, StyleProfileVariable>
  {
    internal StyleProfileVariableCollection(StyleProfile parent)
      : base(parent)
    {
      //
      // empty constructor
      //
    }

    internal void ReadXml(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      // Clear runs first, so reading replaces the current contents and does not append to them.
      Clear();
      bool isEmpty = reader.IsEmptyElement;
      reader.ReadStartElement();
      if (isEmpty)
        return;									// there's no content, return early.

      // Any element other than Variable, along with any text or whitespace node, is skipped.
      while (reader.NodeType != XmlNodeType.EndElement)
      {
        if (reader.Name.Equals(StyleProfileVariable.ITEM_NODE_NAME))
        {
          StyleProfileVariable item = new StyleProfileVariable();
          item.ReadXml(reader);
          Add(item);
        }
        else
          reader.Skip();
      }
      reader.ReadEndElement();
    }

    internal void WriteXml(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");

      foreach (StyleProfileVariable item in this)
      {
        // The collection writes each item's wrapping element, and the item fills in attributes and
        // children.
        writer.WriteStartElement(StyleProfileVariable.ITEM_NODE_NAME);
        item.WriteXml(writer);
        writer.WriteEndElement();
      }
    }

    /// <summary>
    /// Gets the index of the item by name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>The index of the item.</returns>
    protected override int GetItemIndexByName(string name)
    {
      for (int i = 0; i < Count; i++)
      {
        // Names are matched ignoring case, and the first match wins. An item whose Name is null
        // throws NullReferenceException.
        if (this[i].Name.Equals(name, StringComparison.OrdinalIgnoreCase))
          return i;
      }
      return -1;
    }
  }

  /// <summary>
  /// A Translation of an English string reference to a culture specific string.
  /// </summary>
  public sealed class Translation : BaseObject
  {
    private string _key;
    private string _value;
    private string _direction;

    /// <summary>
    /// English key to translate
    /// </summary>
    /// <value>The key.</value>
    public string Key
    {
      get { return _key; }
      set { OnNotifyPropertyChanged("Key", ref _key, value); }
    }

    /// <summary>
    /// Translated Value
    /// </summary>
    /// <value>The value.</value>
    public string Value
    {
      get { return _value; }
      set { OnNotifyPropertyChanged("Value", ref _value, value); }
    }

    /// <summary>
    /// Writing direction for the translation
    /// </summary>
    /// <value>The language writing direction.</value>
    public string Direction
    {
      get { return _direction; }
      set { OnNotifyPropertyChanged("Direction", ref _direction, value); }
    }

    /// <summary>
    /// Gets the contained list.
    /// </summary>
    /// <value>The contained list.</value>
    protected override System.Collections.IEnumerable ContainedList
    {
      get
      {
        // Only a Form container supplies a list; a Translation held by any other container gets
        // null.
        if (Container != null && Container is Form)
          return ((Form)Container).Translations as System.Collections.IEnumerable;
        return null;
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="T:Translation"/> class.
    /// </summary>
    public Translation()
    {
      //
      // empty
      //
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="T:Translation"/> class.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    /// <param name="direction">The LanguageWritingDirection.</param>
    /// <exception cref="T:System.ArgumentNullException">
    /// 	<para><paramref name="key"/> is <see langword="null"/> (<b>Nothing</b> in Visual Basic), or</para>
    /// 	<para><paramref name="value"/> is <see langword="null"/> (<b>Nothing</b> in Visual Basic).</para>
    /// </exception>
    public Translation(string key, string value, string direction)
    {
      // Direction may be null; only key and value are required.
      if (key == null)
        throw new ArgumentNullException("key");
      if (value == null)
        throw new ArgumentNullException("value");

      Key = key;
      Value = value;
      Direction = direction;

      // Note: We do NOT want any of the above sets to mark us as Modified.
      SetModified(false);
    }

    internal void ReadXml(XmlReader reader)
    {
      if (IsDisposed)
        throw new ObjectDisposedException(GetType().Name);
      if (reader == null)
        throw new ArgumentNullException("reader");

      if (reader.HasAttributes)
      {
        reader.MoveToFirstAttribute();
        do
        {
          switch (reader.Name)
          {
            // Key and Direction go through the setters, so reading raises change notifications,
            // unlike StyleProfileVariable.ReadXml.
            case "Key":
              Key = reader.Value;
              break;
            case "Direction":
              Direction = reader.Value;
              break;
            default:
              ReadXmlAttribute(reader);
              break;
          }
        }
        while (reader.MoveToNextAttribute());
        reader.MoveToElement();
      }

      bool isEmpty = reader.IsEmptyElement;
      reader.ReadStartElement();
      if (isEmpty)
        return;									// there's no content, return early.

      // The translated text is the element's text content rather than a child element.
      Value = reader.ReadContentAsString();
      reader.ReadEndElement();
    }

    internal void WriteXml(XmlWriter writer)
    {
      if (IsDisposed)
        throw new ObjectDisposedException(GetType().Name);
      if (writer == null)
        throw new ArgumentNullException("writer");

      //Write out all attributes
      WriteXmlAttributes(writer);

      // WriteXmlAttributes must run before WriteString, because no attribute can be written once
      // text content starts.
      if (!string.IsNullOrEmpty(Key))
        writer.WriteAttributeString("Key", Key);
      if (!string.IsNullOrEmpty(Direction))
        writer.WriteAttributeString("Direction", Direction);

      // An empty Value writes no text; on reading, it comes back as an empty element that leaves
      // Value unset.
      if (!string.IsNullOrEmpty(Value))
        writer.WriteString(Value);
    }

    #region OnLoad()

    /// <summary>
    /// Called when load.
    /// </summary>
    /// <param name="content">The content.</param>
    protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
    {
      base.OnLoad(content);

      if (content.HasProperty("Key"))
        Key = content.GetPropertyAsString("Key");
      if (content.HasProperty("Value"))
        Value = content.GetPropertyAsString("Value");
      if (content.HasProperty("Direction"))
        Direction = content.GetPropertyAsString("Direction");
    }

    #endregion

    #region OnSave()

    /// <summary>
    /// Called when save.
    /// </summary>
    /// <param name="content">The content.</param>
    protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
    {
      base.OnSave(content);

      if (!string.IsNullOrEmpty(Key))
        content.SetProperty("Key", Key);
      if (!string.IsNullOrEmpty(Value))
        content.SetProperty("Value", Value);
      if (!string.IsNullOrEmpty(Direction))
        content.SetProperty("Direction", Direction);
    }

    #endregion

    #region Validate()

    /// <summary>
    /// Override to check for validation errors
    /// </summary>
    protected override SourceCode.Framework.Collections.ValidationErrorCollection Validate()
    {
      if (IsDisposed)
        throw new ObjectDisposedException(GetType().FullName);

      SourceCode.Framework.Collections.ValidationErrorCollection errors = base.Validate();

      // Key can't be null
      if (string.IsNullOrEmpty(Key))
        errors.Add(new SourceCode.Framework.ValidationError(Resources.ValidationFormParameterGuidNullOrEmpty, false, this, "ValidationFormTranslationKeyNullOrEmpty"));

      // Value can't be null
      if (string.IsNullOrEmpty(Value))
        errors.Add(new SourceCode.Framework.ValidationError(Resources.ValidationFormParameterNameNullOrEmpty, false, this, "ValidationFormTranslationValueNullOrEmpty"));

      return errors;
    }

    #endregion

    #region Clone

    /// <summary>
    /// Create a clone with a new GUID.
    /// </summary>
    /// <returns>A new Translation that exactly matches the Translation</returns>
    public override T Clone<T>()
    {
      Translation clone = base.Clone<Translation>();
      clone._key = _key;
      clone._value = _value;
      clone._direction = _direction;
      return clone as T;
    }

    #endregion

    #region Dispose

    /// <summary>
    /// There is nothing to dispose here; the string fields are only cleared.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (!IsDisposed)
      {
        _key = null;
        _value = null;
        _direction = null;
      }
      base.Dispose(disposing);
    }

    #endregion
  }

  /// <summary>
  /// Collection containing all the translations for the view.
  /// </summary>
  public sealed class TranslationCollection : BaseCollection<BaseObject, Translation>
  {
    internal const string COLLECTION_NODE_NAME = "Translations";
    internal const string ITEM_NODE_NAME = "Translation";

    internal TranslationCollection(BaseObject parent)
      : base(parent)
    {
      //
      // empty
      //
    }

    /// <summary>
    /// Adds the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    /// <param name="direction">The direction.</param>
    /// <returns></returns>
    public Translation Add(string key, string value, string direction)
    {
      // The Translation constructor throws when key or value is null, before anything is added.
      var item = new Translation(key, value, direction);
      Add(item);
      return item;
    }

    internal void ReadXml(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      Clear();
      bool isEmpty = reader.IsEmptyElement;
      reader.ReadStartElement();
      if (isEmpty)
        return;									// there's no content, return early.

      while (reader.NodeType != XmlNodeType.EndElement)
      {
        // Items count only when they are elements, so whitespace and comment nodes are skipped.
        if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals(ITEM_NODE_NAME))
        {
          Translation item = new Translation();
          item.ReadXml(reader);
          Add(item);
        }
        else
          reader.Skip();
      }
      reader.ReadEndElement();
    }

    internal void FromXml(string xml)
    {
      // The outer wrapper element is consumed first, and then only a Translations child is read.
      // This is the inverse of ToXml only when ToXml's output sits inside another root element.
      using (var stringReader = new System.IO.StringReader(xml))
      using (XmlReader reader = XmlHelper.CreateXmlReader(stringReader))
      {
        bool isEmpty = reader.IsEmptyElement;
        reader.ReadStartElement();
        if (isEmpty)
          return;									// there's no content, return early.

        while (reader.NodeType != XmlNodeType.EndElement)
        {
          if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals(COLLECTION_NODE_NAME))
          {
            ReadXml(reader);
          }
          else
            reader.Skip();
        }
        // The end tag is read only when the reader stands on one; ReadXml has already consumed the
        // Translations end tag.
        if (reader.NodeType == XmlNodeType.EndElement)
          reader.ReadEndElement();
      }
    }

    internal void WriteXml(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");

      foreach (Translation item in this)
      {
        writer.WriteStartElement(ITEM_NODE_NAME);
        item.WriteXml(writer);
        writer.WriteEndElement();
      }
    }

    /// <summary>
    /// Gets as xml string for the translated strings.
    /// </summary>
    /// <returns></returns>
    public string ToXml()
    {
      using (var stringWriter = new System.IO.StringWriter())
      {
        using (XmlWriter writer = XmlHelper.CreateXmlWriter(stringWriter))
        {
          // The Translations root is written here and not in WriteXml, so WriteXml can be used
          // inside a caller's own element.
          writer.WriteStartElement(COLLECTION_NODE_NAME);
          WriteXml(writer);
          writer.WriteEndElement();
        }
        return stringWriter.ToString();
      }
    }

    /// <summary>
    /// Get the index for a specific key in the Collection.
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    protected override int GetItemIndexByName(string key)
    {
      for (int i = 0; i < Count; i++)
      {
        // Keys are matched ignoring case, and the first match wins. A null Key throws.
        if (this[i].Key.Equals(key, StringComparison.OrdinalIgnoreCase))
          return i;
      }
      return -1;
    }
  }
}
