namespace SourceCode.Forms.Authoring
{
  using System;
  using System.Collections.Generic;
  using System.Xml;
  using SourceCode.Framework;
  using SourceCode.Framework.Collections;
  using SourceCode.Forms.Authoring;
  using System.Collections;
  using System.Globalization;
  using SourceCode.Forms;
  using SourceCode.Forms.Authoring.Properties;

  /// <summary>
  ///   Parameter in a view </summary>
  public sealed class ViewParameter : BaseObject
  {
    /// <summary>
    /// Names in a ViewParameterCollection are compared ignoring case, but nothing here stops two
    /// parameters from sharing a name.
    /// </summary>
    private string _name;
    private ParameterDataType _dataType;
    private string _defaultValue;
    private ResourceStringsCollection _resourceStrings;

    /// <summary>
    ///   Default constructor for the Parameter object. </summary>
    /// <remarks>
    ///   This default constructor is required for the ViewParameterCollection.</remarks>
    public ViewParameter()
    {
    }

    /// <summary>
    ///   Creates a new instance of the Parameter object. </summary>
    /// <param name="name">This value is set to the copy of the Parameter object.</param>
    /// <param name="dataType">This value is set to the copy of the Parameter object.</param>
    /// <param name="defaultValue">This value is set to the copy of the Parameter object.</param>
    public ViewParameter(string name, ParameterDataType dataType, string defaultValue)
    {
        // Check to see if the value passed in is null or empty and throw an exception if true
      if (name == null)
      {
        // A null name raises ArgumentNullException and an empty one raises ArgumentException.
        // Whitespace is accepted, and defaultValue may be null.
        throw new ArgumentNullException("name");
      }
      if (name.Equals(string.Empty))
      {
        throw new System.ArgumentException(SR.GetString("ErrorArgumentEmpty","name"));
      }

      this.Name = name;
      this.DataType = dataType;
      this.DefaultValue = defaultValue;

      // Reset so a new parameter reports itself as unmodified despite the notifying setters above.
      this.SetModified(false);
    }

    /// <summary>
    /// DisplayName is not checked, and it is stored for the current UI culture only.
    /// </summary>
    public ViewParameter(string name, string displayName, ParameterDataType dataType, string defaultValue) : this(name, dataType, defaultValue)
    {
      this.DisplayName = displayName;

      // Reset again because setting DisplayName marks the object modified.
      this.SetModified(false);
    }

    /// <summary>
    ///   Reads a Parameter object from an XmlReader. </summary>
    /// <param name="reader">The XmlReader to be read.</param>
    /// <exception cref="System.ObjectDisposedException">The object is already disposed.</exception>
    /// <exception cref="System.ArgumentNullException"><paramref name="reader"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).</exception>
    /// <exception cref="System.Xml.XmlException">There is a load or parse error or the reader is in an invalid state in the XML.</exception>
    /// <exception cref="System.InvalidOperationException">The reader is in an invalid state in the XML.</exception>
    internal void ReadXml(XmlReader reader)
    {
      // Check to see if the object has been disposed and throw an exception if true.
      if (this.IsDisposed)
      {
        throw new ObjectDisposedException(this.GetType().Name);
      }

      // Check to see if the value passed in is null.
      if (reader == null)
      {
        throw new System.ArgumentNullException("reader");
      }

      // Read the attributes of the Parameter element
      if (reader.HasAttributes)
      {
        reader.MoveToFirstAttribute();

        while (true)
        {
          switch (reader.Name)
          {
            case "ID":
              this.Guid = new Guid(reader.Value);
              break;
            case "DataType":
              // DataType is parsed ignoring case from the attribute; the parse error for an
              // unknown value is not caught here.
              _dataType = EnumParser<ParameterDataType>.Parse(reader.Value, true);
              break;
            default:
              this.ReadXmlAttribute(reader);
              break;
          }

          if (!reader.MoveToNextAttribute())
          {
            break;
          }
        }

        reader.MoveToElement();
      }

      // Get the name of the node
      string elementName = reader.Name;

      // IsEmptyElement is checked before ReadStartElement, which moves the reader past the start
      // tag.
      bool isEmpty = reader.IsEmptyElement;
      reader.ReadStartElement();

      if (isEmpty)
      {
        return;
      }

      // Read the items
      while (reader.NodeType != XmlNodeType.EndElement || reader.Name != elementName)
      {
        switch (reader.Name)
        {
          case "Name":
            // Name and DefaultValue are set through their fields, so loading raises no change
            // notification. DisplayName goes through the culture-keyed setter.
            _name = reader.ReadElementString();
            break;
          case "DisplayName":
            this.DisplayName = reader.ReadElementString();
            break;
          case "DefaultValue":
            _defaultValue = reader.ReadElementString();
            break;
          default:
            // Unknown elements and non-element nodes are skipped so the loop always moves forward.
            reader.Skip();
            break;
        }
      }

      reader.ReadEndElement();
    }

    /// <summary>
    ///   Writes the Parameter object out as Xml. </summary>
    /// <param name="writer">XmlWriter to write out the Parameter object.</param>
    /// <exception cref="System.ObjectDisposedException">The object is already disposed.</exception>
    /// <exception cref="System.ArgumentNullException"><paramref name="writer"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).</exception>
    /// <exception cref="System.Xml.XmlException">Invalid xml parameters passed. eg. xml = null exception.</exception>
    internal void WriteXml(XmlWriter writer)
    {
      // Check to see if the object has been disposed and throw an exception if true.
      if (this.IsDisposed)
      {
        throw new ObjectDisposedException(this.GetType().Name);
      }

      // Check to see if the value passed into this function is null.
      if (writer == null)
      {
        throw new System.ArgumentNullException("writer");
      }

      // Write the ID Attribute
      writer.WriteAttributeString("ID", this.Guid.ToString());

      // Write the Data Type Attribute
      writer.WriteAttributeString("DataType", _dataType.ToString());

      // Write the remaining attributes
      this.WriteXmlAttributes(writer);

      if (!string.IsNullOrEmpty(_name))
      {
        // Write the Name element
        writer.WriteElementString("Name", _name);
      }

      if (!string.IsNullOrEmpty(this.DisplayName))
      {
        // Write the Display Name
        writer.WriteElementString("DisplayName", this.DisplayName);
      }

      // An empty default value is still written, unlike the empty checks for Name and DisplayName,
      // so "" and null stay distinct in the XML.
      if (_defaultValue != null)
      {
        // Write the Default Value element
        writer.WriteElementString("DefaultValue", _defaultValue);
      }
    }

    /// <summary>
    /// Loads the object from the given content.
    /// </summary>
    /// <param name="content">The content to load the object from.</param>
    protected override void OnLoad(ISerializationInfo content)
    {
      base.OnLoad(content);

      // Name
      if (content.HasProperty("Name"))
      {
        this.Name = content.GetPropertyAsString("Name");
      }

      // DisplayName
      if (content.HasProperty("DisplayName"))
      {
        this.DisplayName = content.GetPropertyAsString("DisplayName");
      }

      // DataType
      if (content.HasProperty("DataType"))
      {
        this.DataType = EnumParser<ParameterDataType>.Parse(content.GetPropertyAsString("DataType"), true);
      }

      // DefaultValue
      if (content.HasProperty("DefaultValue"))
      {
        this.DefaultValue = content.GetPropertyAsString("DefaultValue");
      }
    }

    /// <summary>
    /// Saves the object to the given content.
    /// </summary>
    /// <param name="content">The content to save the object to.</param>
    protected override void OnSave(ISerializationInfo content)
    {
      base.OnSave(content);

      if (!string.IsNullOrEmpty(this.Name))
      {
        content.SetProperty("Name", this.Name);
      }

      if (!string.IsNullOrEmpty(this.DisplayName))
      {
        content.SetProperty("DisplayName", this.DisplayName);
      }

      content.SetProperty("DataType", _dataType.ToString());

      // This path drops an empty default value, so "" saved through content loads back as an
      // unchanged value. The XML path keeps it.
      if (!string.IsNullOrEmpty(_defaultValue))
      {
        content.SetProperty("DefaultValue", _defaultValue, true);
      }
    }

    /// <summary>
    ///   Validate this parameter </summary>
    /// <returns>A collection of validation errors, if any.</returns>
    protected override ValidationErrorCollection Validate()
    {
      if (this.IsDisposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      // Get the errors from the parent
      ValidationErrorCollection errors = base.Validate();

      // No GUID
      if (this.Guid.Equals(Guid.Empty))
      {
        errors.Add(new ValidationError(Properties.Resources.ValidationViewParameterGuidNullOrEmpty, 
                                            false, this, "ValidationViewParameterGuidNullOrEmpty"));
      }

      // No Name
      if (string.IsNullOrEmpty(_name))
      {
        // A missing name is reported as a validation error rather than thrown.
        errors.Add(new ValidationError(Properties.Resources.ValidationViewParameterNameNullOrEmpty, 
                                            false, this, "ValidationViewParameterNameNullOrEmpty"));
      }

      return errors;
    }

    public override T Clone<T>() 
    {
      ViewParameter parameter = base.Clone<ViewParameter>();

      // Fields are copied directly so the clone raises no change notifications.
      parameter._name = _name;
      parameter._dataType = _dataType;
      parameter._defaultValue = _defaultValue;

      if (_resourceStrings != null)
      {
        // The copy is made per culture, so the clone never shares a ResourceStrings instance with
        // the source.
        parameter.ResourceStrings.Clear();

        foreach (PersistableObjectDictionaryEntry entry in _resourceStrings)
        {
          ResourceStrings strings = ((ResourceStrings)entry.Value);
          parameter.ResourceStrings.Add(strings.Culture, strings.Clone<ResourceStrings>());
        }
      }

      return parameter as T;
    }

    /// <summary>
    ///   Name of the parameter </summary>
    public string Name
    {
      get
      {
        return _name;
      }
      set
      {
        this.OnNotifyPropertyChanged("Name", ref _name, value);
      }
    }

    /// <summary>
    ///   DisplayName of the parameter </summary>
    public string DisplayName
    {
      get
      {
        // Text depends on CultureInfo.CurrentUICulture at the moment of access.
        return this.ResourceStrings[CultureInfo.CurrentUICulture.Name, "DisplayName"];
      }
      set
      {
        this.ResourceStrings[CultureInfo.CurrentUICulture.Name, "DisplayName"] = value;
      }
    }

    /// <summary>
    ///   DataType of the parameter </summary>
    public ParameterDataType DataType
    {
      get
      {
        return _dataType;
      }
      set
      {
        this.OnNotifyPropertyChanged("DataType", ref _dataType, value);
      }
    }

    /// <summary>
    ///   Default value of the parameter </summary>
    public string DefaultValue
    {
      get
      {
        return _defaultValue;
      }
      set
      {
        this.OnNotifyPropertyChanged("DefaultValue", ref _defaultValue, value);
      }
    }

    /// <summary>
    /// Created on first access; throws once the parameter is disposed.
    /// </summary>
    internal ResourceStringsCollection ResourceStrings
    {
      get
      {
        if (this.IsDisposed)
        {
          throw new ObjectDisposedException(this.GetType().FullName);
        }

        // Create an empty resource strings collection if it doesnt exist.
        if (_resourceStrings == null)
        {
          _resourceStrings = new ResourceStringsCollection(this);
        }

        return _resourceStrings;
      }
    }

    protected override IEnumerable ContainedList
    {
      get 
      {
        // Only a View container provides the sibling list; otherwise this returns null.
        if (this.Container != null && this.Container is View)
          return (this.Container as View).Parameters;

        return null;
      }
    }

    #region "Methods"

    /// <summary>
    ///   Dispose of the object </summary>
    /// <param name="disposing">bool value indicating if should dispose of the entire object or just internals</param>
    protected override void Dispose(bool disposing)
    {
      // Runs once. The resource strings are disposed only when disposing is true, but the fields
      // are cleared in both cases.
      if (!this.IsDisposed)
      {
        if (disposing)
        {
          if (_resourceStrings != null)
          {
            _resourceStrings.Dispose();
          }
        }

        _resourceStrings = null;
        _name = null;
        _defaultValue = null;
      }

      // Tell parent to do it's cleaning as well
      base.Dispose(disposing);
    }

    #endregion
  }
}
