namespace SourceCode.Forms.Authoring
{
  using System;
  using SourceCode.Forms.Authoring.Properties;
  using SourceCode.Forms.Authoring.Filters;
  using System.Xml;
  using System.Collections;
  using System.Globalization;

  /// <summary>
  /// Object that represents a group of controls that is validated as a group.
  /// </summary>
  public sealed class ValidationGroup : BaseObject
  {
    /// <summary>
    /// These constants name the XML elements for the list and for each validation group.
    /// </summary>
    internal const string COLLECTION_NODE_NAME = "ValidationGroups";
    internal const string ITEM_NODE_NAME = "ValidationGroup";

    private LogicalExpressionCollection _conditions;
    private ValidationGroupControlCollection _controls;
    private ResourceStringsCollection _resourceStrings;

    private string _name;

    /// <summary>
    /// Initializes a new instance of the <see cref="ValidationGroup" /> class.
    /// </summary>
    public ValidationGroup()
    {
      //
      // empty
      //
    }

    #region Properties

    /// <summary>
    /// The name of the Validation Group as defined by the user.
    /// </summary>
    /// <value>The name.</value>
    public string Name
    {
      get { return _name; }
      set { OnNotifyPropertyChanged("Name", ref _name, value); }
    }

    /// <summary>
    /// The displayed Message for the current view language.
    /// </summary>
    /// <value>The message.</value>
    public string Message
    {
      // Message is stored per UI culture: reading or setting it under different cultures uses
      // different entries. The getter creates the ResourceStrings collection and throws after
      // disposal.
      get { return ResourceStrings[CultureInfo.CurrentUICulture.Name, "Message"]; }
      set { ResourceStrings[CultureInfo.CurrentUICulture.Name, "Message"] = value; }
    }

    /// <summary>
    /// Gets the trigger conditions.
    /// </summary>
    /// <value>The trigger conditions.</value>
    public LogicalExpressionCollection Conditions
    {
      get
      {
        if (_conditions == null)
          _conditions = new LogicalExpressionCollection(this);
        return _conditions;
      }
    }

    /// <summary>
    /// Gets the controls contained in this validation group.
    /// </summary>
    /// <value>The controls.</value>
    public ValidationGroupControlCollection Controls
    {
      get
      {
        if (_controls == null)
          _controls = new ValidationGroupControlCollection(this);
        return _controls;
      }
    }

    /// <summary>
    /// Returns the current container object as a Form.
    /// </summary>
    public Form Form
    {
      // Container is either a Form or a View; the property for the other kind returns null.
      get { return Container == null ? null : Container as Form; }
    }

    /// <summary>
    /// Returns the current container object as a View.
    /// </summary>
    public View View
    {
      get { return Container == null ? null : Container as View; }
    }

    /// <summary>
    /// The resourceStrings for this item.
    /// </summary>
    /// <value>The resource strings.</value>
    internal ResourceStringsCollection ResourceStrings
    {
      get
      {
        if (IsDisposed)
          throw new ObjectDisposedException(GetType().FullName);
        if (_resourceStrings == null)
          _resourceStrings = new ResourceStringsCollection(this);
        return _resourceStrings;
      }
    }
    #endregion

    /// <summary>
    /// Create a new instance of a nonpublic type.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns></returns>
    protected override SourceCode.Framework.PersistableObject CreateNonPublicInstance(string name)
    {
      return base.CreateNonPublicInstance(name);
    }

    /// <summary>
    /// Gets the contained list.
    /// </summary>
    /// <value>The contained list.</value>
    protected override IEnumerable ContainedList
    {
      get
      {
        // Form is checked first, then View. Any other container has no list.
        if (Container != null)
        {
          Form f = Container as Form;
          if (f != null)
            return f.ValidationGroups;

          View v = Container as View;
          if (v != null)
            return v.ValidationGroups;
        }
        return null;
      }
    }

    #region OnLoad()

    /// <summary>
    /// Called when all properties of the current object are loaded from the specified content.
    /// </summary>
    /// <param name="content">The serialization info to query when getting property values.</param>
    protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
    {
      base.OnLoad(content);

      if (content.HasProperty("Name"))
        Name = content.GetPropertyAsString("Name");
      // Message is loaded into the current UI culture only, so other cultures are untouched by
      // this path.
      if (content.HasProperty("Message"))
        Message = content.GetPropertyAsString("Message");

      if (content.HasProperty("Conditions"))
        content.GetListProperty("Conditions", Conditions);

      if (content.HasProperty("Controls"))
        content.GetListProperty("Controls", Controls);
    }

    #endregion

    #region OnSave()

    /// <summary>
    /// Called when the current object's properties is allowed to be saved to its content.
    /// </summary>
    /// <param name="content"></param>
    protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
    {
      base.OnSave(content);

      if (!string.IsNullOrEmpty(Name))
        content.SetProperty("Name", Name);
      if (!string.IsNullOrEmpty(Message))
        content.SetProperty("Message", Message);

      // Empty or never-created lists are not saved. Checking the fields avoids creating a
      // collection just to save it.
      if (_conditions != null && _conditions.Count > 0)
        content.SetListProperty("Conditions", Conditions);

      if (_controls != null && _controls.Count > 0)
        content.SetListProperty("Controls", Controls);
    }

    #endregion

    #region ReadXml()

    /// <summary>
    /// Loads the object from the specified XmlReader.
    /// </summary>
    /// <param name="reader">The XmlReader used to load data.</param>
    internal void ReadXml(XmlReader reader)
    {
      if (IsDisposed)
        throw new ObjectDisposedException(GetType().Name);
      if (reader == null)
        throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

      if (reader.HasAttributes)
      {
        reader.MoveToFirstAttribute();
        do
        {
          string attr = reader.Name;
          // A malformed ID throws FormatException.
          if (attr == "ID")
            Guid = new Guid(reader.Value);
          else
            ReadXmlAttribute(reader);
        }
        while (reader.MoveToNextAttribute());
        reader.MoveToElement();
      }

      // IsEmptyElement is read before ReadStartElement, because an empty group has no end element
      // to consume.
      bool isEmpty = reader.IsEmptyElement;
      reader.ReadStartElement();
      if (isEmpty)
        return;									// there's no content, return early.

      // The loop exits at the first EndElement and then consumes it; each child reader must leave
      // the reader just past its own element.
      while (reader.NodeType != XmlNodeType.EndElement)
      {
        switch (reader.Name)
        {
          case "Name":
            Name = reader.ReadElementString();
            break;
          case "Message":
            Message = reader.ReadElementString();
            break;
          case "Conditions":
            // A fresh collection replaces any existing one without disposing it. The XML element
            // is named ValidationGroupControls, not Controls.
            _conditions = new LogicalExpressionCollection(this);
            _conditions.ReadXml(reader);
            break;
          case "ValidationGroupControls":
            _controls = new ValidationGroupControlCollection(this);
            _controls.ReadXml(reader);
            break;
          default:
            reader.Skip();
            break;
        }
      }
      reader.ReadEndElement();
    }
    #endregion

    #region WriteXml()

    /// <summary>
    /// Writes the object to the specified Xml.
    /// </summary>
    /// <param name="writer">The XmlWriter used to receive data.</param>
    internal void WriteXml(XmlWriter writer)
    {
      if (IsDisposed)
        throw new ObjectDisposedException(GetType().Name);
      if (writer == null)
        throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

      // Write out all attributes
      writer.WriteAttributeString("ID", Guid.ToString());
      WriteXmlAttributes(writer);

      // An empty Name is still written here, though OnSave drops it.
      if (Name != null)
        writer.WriteElementString("Name", Name);
      // Reading Message creates the ResourceStrings collection if it is not there yet.
      if (Message != null)
        writer.WriteElementString("Message", Message);

      // Empty lists are left out, and reading treats a missing element as no entries.
      if (_conditions != null && _conditions.Count > 0)
      {
        writer.WriteStartElement("Conditions");
        _conditions.WriteXml(writer);
        writer.WriteEndElement();
      }
      if (_controls != null && _controls.Count > 0)
      {
        writer.WriteStartElement("ValidationGroupControls");
        _controls.WriteXml(writer);
        writer.WriteEndElement();
      }
    }

    #endregion

    #region Dispose

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing">
    ///   <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
    /// </param>
    protected override void Dispose(bool disposing)
    {
      if (!IsDisposed)
      {
        if (disposing)
        {
          if (_conditions != null)
            _conditions.Dispose();
          if (_controls != null)
            _controls.Dispose();
          if (_resourceStrings != null)
            _resourceStrings.Dispose();
        }
        _name = null;
        _resourceStrings = null;
        _controls = null;
        _conditions = null;
      }
      base.Dispose(disposing);
    }
    #endregion

    #region Validate()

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
      if (Guid.Equals(Guid.Empty))
        errors.Add(new SourceCode.Framework.ValidationError(Resources.ValidationValidationGroupGuidNullOrEmpty, false, this, "ValidationValidationGroupGuidNullOrEmpty"));

      // Name can't be null
      if (string.IsNullOrEmpty(Name))
        errors.Add(new SourceCode.Framework.ValidationError(Resources.ValidationValidationGroupNameNullOrEmpty, false, this, "ValidationValidationGroupNameNullOrEmpty"));

      // ValidationGroup should contain Controls as this is what actually links to the controls on the form, and as importantly how it 
      // determines if there are sub-Controls for validation.
      if (Controls.Count == 0)
        errors.Add(new SourceCode.Framework.ValidationError(Resources.ValidationValidationGroupHasNoControls, true, this, "ValidationValidationGroupHasNoControls"));

      return errors;
    }
    #endregion

    /// <summary>
    /// The GUIDs of child conditions and controls are updated after cloning; the group's own GUID
    /// is left to the base Clone.
    /// </summary>
    internal override void UpdateClonedGuids()
    {
      if (_conditions != null)
      {
        foreach (LogicalExpression expr in _conditions)
        {
          expr.UpdateClonedGuids();
        }
      }

      if (_controls != null)
      {
        foreach (ValidationGroupControl valctrl in _controls)
        {
          valctrl.UpdateClonedGuids();
        }
      }

    }

    #region Clone

    /// <summary>
    /// Create a clone with a new GUID.
    /// </summary>
    /// <returns>A new ValidationGroup that exactly matches the ValidationGroup</returns>
    public override T Clone<T>()
    {
      ValidationGroup clone = base.Clone<ValidationGroup>();
      clone._name = _name;
      if (_conditions != null)
      {
        // Clear comes first, in case the base Clone has already filled in children. Deep clones
        // keep the two groups independent.
        clone.Conditions.Clear();
        foreach (LogicalExpression exp in _conditions)
        {
          clone.Conditions.Add(exp.Clone<LogicalExpression>());
        }
      }

      if (_controls != null)
      {
        clone.Controls.Clear();
        foreach (ValidationGroupControl control in _controls)
        {
          clone.Controls.Add(control.Clone<ValidationGroupControl>());
        }
      }

      if (_resourceStrings != null)
      {
        clone.ResourceStrings.Clear();
        foreach (SourceCode.Framework.PersistableObjectDictionaryEntry kvp in _resourceStrings)
        {
          ResourceStrings resourceStrings = (ResourceStrings)(object)kvp.Value;
          clone.ResourceStrings.Add(resourceStrings.Culture, resourceStrings.Clone<ResourceStrings>());
        }
      }

      return clone as T;
    }

    #endregion
  }

  /// <summary>
  /// A collection that holds all the ValidationGroups for the Controls on a Form.
  /// </summary>
  public sealed class ValidationGroupCollection : BaseCollection<BaseObject, ValidationGroup>
  {
    internal ValidationGroupCollection(BaseObject parent)
      : base(parent)
    {
      //
      // empty constructor
      //
    }

    protected override int GetItemIndexByName(string name)
    {
      for (int i = 0; i < Count; i++)
      {
        // Names are matched ignoring case; a group with a null Name does not match a named lookup.
        if (string.Equals(this[i].Name, name, StringComparison.OrdinalIgnoreCase))
          return i;
      }
      return -1;
    }

    /// <summary>
    /// Adds the specified new specified validationGroup.
    /// </summary>
    /// <returns></returns>
    public ValidationGroup Add()
    {
      ValidationGroup validationGroup = new ValidationGroup();
      Add(validationGroup);
      return validationGroup;
    }

    internal void ReadXml(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

      // Existing groups are cleared before reading, so the XML replaces the collection.
      Clear();
      bool isEmpty = reader.IsEmptyElement;
      reader.ReadStartElement();
      if (isEmpty)
        return;									// there's no content, return early.

      while (reader.NodeType != XmlNodeType.EndElement)
      {
        // The name is compared without checking the node type, so text nodes, whose name is empty,
        // fall through to Skip.
        if (reader.Name.Equals(ValidationGroup.ITEM_NODE_NAME))
        {
          ValidationGroup validationGroup = new ValidationGroup();
          validationGroup.ReadXml(reader);
          Add(validationGroup);
        }
        else
          reader.Skip();
      }
      reader.ReadEndElement();
    }

    internal void WriteXml(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

      foreach (ValidationGroup validationGroup in this)
      {
        writer.WriteStartElement(ValidationGroup.ITEM_NODE_NAME);
        validationGroup.WriteXml(writer);
        writer.WriteEndElement();
      }
    }
  }
}
