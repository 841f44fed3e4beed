// ReSharper disable InconsistentNaming

namespace SourceCode.Forms.Authoring.Eventing
{
  #region Namespaces

  using System;
  using System.Xml;

  using SourceCode.Framework;
  using SourceCode.Framework.Collections;
  using SourceCode.Forms.Authoring.Properties;
  using View = SourceCode.Forms.Authoring.View;

  #endregion Namespaces

  #region Nested type: Event

  /// <summary>
  /// The Event implements the event definition object.<br/>
  /// The event hold information about a specific client side event in a view or control within the view.
  /// </summary>
  public sealed class Event : HandlerParent, IPropertyContainer
  {
    #region Constants

    internal const string COLLECTION_NODE_NAME = "Events";
    internal const string ITEM_NODE_NAME = "Event";

    #endregion Constants

    #region Fields

    /// <summary>
    /// Defaults to a fresh identifier so a new event always has a definition ID, which WriteXml
    /// emits whenever it is not Guid.Empty; loading or cloning can overwrite it.
    /// </summary>
    private Guid _definitionGuid = Guid.NewGuid();

    private EventType _eventType;

    private Guid _sourceGuid;

    private EventSourceType _sourceType;
    /// <summary>
    /// Events start enabled; OnSave and WriteXml only write IsEnabled when it is false, so this
    /// default must match the value assumed when the key is absent.
    /// </summary>
    private bool _isEnabled = true;
    private bool _isReference;
    private bool _isInherited;
    private bool _isExternal;
    private bool _isExtended;

    private bool _isSubForm;
    private bool _isSubView;

    private string _name;
    private string _sourceName;

    private Guid _instanceGuid;

    private Guid _subFormGuid;
    private Guid _subFormInstanceGuid;

    private PropertyCollection _properties;
    private PropertyCollection _designProperties;
    private HandlerCollection _handlers;
    private ResourceStringsCollection _resourceStrings;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="Event"/> class.
    /// </summary>
    public Event()
    {
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="Event"/> class.
    /// </summary>
    /// <param name="guid">The unique identifier of the event.</param>
    public Event(Guid guid)
    {
      base.Guid = guid;
    }

    #endregion Constructors

    #region Properties

    #region Public

    /// <summary>
    /// Gets or sets the unique identifier of the event definition.
    /// </summary>
    /// <value>The unique identifier of the event definition.</value>
    public Guid DefinitionGuid
    {
      get { return _definitionGuid; }
      // The change notification uses the serialized key "DefinitionID", not the property name, so
      // listeners see the same key used in OnLoad and OnSave.
      set { base.OnNotifyPropertyChanged("DefinitionID", ref _definitionGuid, value); }
    }

    /// <summary>
    /// Gets or sets the type of the event.
    /// </summary>
    /// <value>The type of the event.</value>
    public EventType EventType
    {
      get { return _eventType; }
      set { OnNotifyPropertyChanged("EventType", ref _eventType, value); }
    }

    /// <summary>
    /// Gets or sets the unique identifier of the object the event originate, for example a button.
    /// </summary>
    /// <value>The unique identifier of the object the event originate, for example a <see cref="Button"/>.</value>
    public Guid SourceGuid
    {
      get { return _sourceGuid; }
      set { OnNotifyPropertyChanged("SourceID", ref _sourceGuid, value); }
    }

    /// <summary>
    /// Gets or sets the name of the object the event originate, for example a button.
    /// </summary>
    /// <value>The name of the object the event originate, for example a <see cref="Button"/>.</value>
    public string SourceName
    {
      get { return _sourceName; }
      set { OnNotifyPropertyChanged("SourceName", ref _sourceName, value); }
    }

    /// <summary>
    /// Gets or sets the display name of the object the event originate, for example a button.
    /// </summary>
    /// <value>The display name of the object the event originate, for example a <see cref="Button"/>.</value>
    public string SourceDisplayName
    {
      // Display strings are kept per UI culture of the current thread, so the same event can
      // return different text on threads with different cultures, and a culture with no entry gets
      // whatever the collection returns for a missing key.
      get { return ResourceStrings[System.Threading.Thread.CurrentThread.CurrentUICulture.Name, "SourceDisplayName"]; }
      set { ResourceStrings[System.Threading.Thread.CurrentThread.CurrentUICulture.Name, "SourceDisplayName"] = value; }
    }

    /// <summary>
    /// Gets or sets the type of the event source, specified whether the source object is a <see cref="Form"/>, a <see cref="View"/> or a <see cref="Control"/>.
    /// </summary>
    /// <value>The type of the event source.</value>
    public EventSourceType SourceType
    {
      get { return _sourceType; }
      set { OnNotifyPropertyChanged("SourceType", ref _sourceType, value); }
    }

    /// <summary>
    /// Gets or sets a value that specifies whether the event is enabled.
    /// </summary>
    /// <value><b>true</b> if the event is enabled; otherwise, <b>false</b>.</value>
    public bool IsEnabled
    {
      get { return _isEnabled; }
      set { OnNotifyPropertyChanged("IsEnabled", ref _isEnabled, value); }
    }

    /// <summary>
    /// Gets or sets a value that specifies whether the event is a reference to the <see cref="Form"/>, or <see cref="Control"/>.
    /// </summary>
    /// <value>
    /// 	<b>true</b> if the event is a reference to the <see cref="Form"/>, or <see cref="Control"/>; otherwise, <b>false</b>.
    /// </value>
    public bool IsReference
    {
      get { return _isReference; }
      set { OnNotifyPropertyChanged("IsReference", ref _isReference, value); }
    }

    /// <summary>
    /// Gets or sets a value that indicates whether the event is inherited.
    /// </summary>
    /// <value>
    /// 	<b>true</b> if the event is inherited; otherwise, <b>false</b>.
    /// </value>
    public bool IsInherited
    {
      get { return _isInherited; }
      set { OnNotifyPropertyChanged("IsInherited", ref _isInherited, value); }
    }

    /// <summary>
    /// Gets or sets a value that indicates whether the event is an external event declared by a form.
    /// </summary>
    /// <value>
    /// 	<b>true</b> if the event is an external event declared by a form; otherwise, <b>false</b>.
    /// </value>
    public bool IsExternal
    {
      get { return _isExternal; }
      set { OnNotifyPropertyChanged("IsExternal", ref _isExternal, value); }
    }

    /// <summary>
    /// Gets or sets a value that indicates whether the event is an extended event.
    /// </summary>
    /// <value>
    /// 	<b>true</b> if the event is an extended event; otherwise, <b>false</b>.
    /// </value>
    public bool IsExtended
    {
      get { return _isExtended; }
      // Unlike most setters here, this one raises no change notification, so listeners are not
      // told when IsExtended changes; the same holds for IsSubView and IsSubForm.
      set { _isExtended = value; }
    }


    /// <summary>
    /// Gets or sets a value indicating whether this instance is sub view.
    /// </summary>
    /// <value><c>true</c> if this instance is sub view; otherwise, <c>false</c>.</value>
    public bool IsSubView
    {
      get { return _isSubView; }
      set { _isSubView = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is sub form.
    /// </summary>
    /// <value><c>true</c> if this instance is sub form; otherwise, <c>false</c>.</value>
    public bool IsSubForm
    {
      get { return _isSubForm; }
      set { _isSubForm = value; }
    }

    /// <summary>
    /// Gets or sets a guid specifying the object instance the event is defined on. This value will only be set of <see cref="Control"/>
    /// </summary>
    /// <value>The instance unique identifier.</value>
    public Guid InstanceGuid
    {
      get { return _instanceGuid; }
      set { OnNotifyPropertyChanged("InstanceID", ref _instanceGuid, value); }
    }


    /// <summary>
    /// Gets or sets a guid specifying the Sub-form the event is defined on. This value will only be set of it was added by a Sub-form relationship.
    /// </summary>
    /// <value>The instance unique identifier.</value>
    public Guid SubFormGuid
    {
      get { return _subFormGuid; }
      set { OnNotifyPropertyChanged("SubFormID", ref _subFormGuid, value); }
    }

    /// <summary>
    /// Gets or sets a guid specifying the object instance the event is defined on. This value will only be set if the form that this relationship event is on, was added as a Subview to another form.
    /// </summary>
    /// <value>The instance unique identifier.</value>
    public Guid SubFormInstanceGuid
    {
      get { return _subFormInstanceGuid; }
      set { OnNotifyPropertyChanged("SubFormInstanceID", ref _subFormInstanceGuid, value); }
    }

    /// <summary>
    /// Gets or sets the name of the event.
    /// </summary>
    /// <value>The name of the event.</value>
    public string Name
    {
      get { return _name; }
      set { OnNotifyPropertyChanged("Name", ref _name, value); }
    }

    /// <summary>
    /// Gets or sets the display name of the event.
    /// </summary>
    /// <value>The display name of the event.</value>
    public string DisplayName
    {
      get { return ResourceStrings[System.Threading.Thread.CurrentThread.CurrentUICulture.Name, "DisplayName"]; }
      set { ResourceStrings[System.Threading.Thread.CurrentThread.CurrentUICulture.Name, "DisplayName"] = value; }
    }

    /// <summary>
    /// Gets the collection of properties used by the event.
    /// </summary>
    /// <value>The collection of properties used by the event.</value>
    public PropertyCollection Properties
    {
      get
      {
        if (IsDisposed)
          throw new ObjectDisposedException(GetType().FullName);

        // Created lazily so that events without properties carry no collection; the save paths
        // test the field rather than this property so they do not create an empty collection as a
        // side effect.
        return _properties ?? (_properties = new PropertyCollection(this));
      }
    }

    /// <summary>
    /// Gets the collection of properties used by the event.
    /// </summary>
    /// <value>The collection of properties used by the event.</value>
    public PropertyCollection DesignProperties
    {
      get
      {
        if (IsDisposed)
          throw new ObjectDisposedException(GetType().FullName);

        return _designProperties ?? (_designProperties = new PropertyCollection(this));
      }
    }

    /// <summary>
    /// Gets the collection of handlers available in the event.
    /// </summary>
    /// <value>The collection of handlers available in the event.</value>
    public override HandlerCollection Handlers
    {
      get
      {
        if (IsDisposed)
          throw new ObjectDisposedException(GetType().FullName);

        return _handlers ?? (_handlers = new HandlerCollection(this));
      }
    }

    /// <summary>
    /// Gets the parent form of the event.
    /// </summary>
    /// <value>The parent form of the event.</value>
    public Form Form
    {
      // A Form is found either as the direct container or through a State container; any other
      // container, or none, gives null.
      get
      {
        if (Container != null)
        {
          var form = Container as Form;

          if (form != null)
            return form;

          var state = Container as State;

          if (state != null)
            return state.Form;
        }

        return null;
      }
    }

    /// <summary>
    /// Gets the parent view of the event.
    /// </summary>
    /// <value>The parent view of the event.</value>
    public View View
    {
      get
      {
        // Container is not null-checked here; "as" on a null reference gives null, so a detached
        // event returns null.
        var view = Container as View;

        if (view != null)
          return view;

        var state = Container as State;

        if (state != null)
          return state.View;

        return null;
      }
    }

    /// <summary>
    /// Gets the parent state of the event.
    /// </summary>
    /// <value>The parent state of the event.</value>
    public State State
    {
      get
      {
        var state = Container as State;

        if (state != null)
          return state;

        return null;
      }
    }

    internal ResourceStringsCollection ResourceStrings
    {
      get
      {
        if (IsDisposed)
          throw new ObjectDisposedException(GetType().FullName);

        return _resourceStrings ?? (_resourceStrings = new ResourceStringsCollection(this));
      }
    }

    #endregion Public

    #region Protected

    /// <summary>
    /// A null value means the event context has not been built yet, and reading it then throws
    /// instead of guessing a default.
    /// </summary>
    private bool GetContextValue(bool? value)
    {
      if (!value.HasValue)
        throw new InvalidOperationException("The buildEventContext needs to be called before use of this property");

      return value.Value;
    }

    /// <summary>
    /// The ContainedList is the list that the framework use to check if an obj already is added to the collection.
    /// </summary>
    protected override System.Collections.IEnumerable ContainedList
    {
      // Used by the framework to check for duplicates, so it must return the same Events
      // collection the event belongs to; for any container other than a State, Form or View it
      // returns null.
      get
      {
        if (Container != null)
        {
          var state = Container as State;
          if (state != null)
            return state.Events;

          var frm = Container as Form;

          if (frm != null)
            return frm.Events;

          var vw = Container as View;

          if (vw != null)
            return vw.Events;
        }

        return null;   // Should only be used for Form, View and State
      }
    }

    #endregion Protected

    #endregion Properties

    #region Methods

    #region Protected

    /// <summary>
    /// Called when the object has been loaded with data.
    /// </summary>
    /// <param name="content">The object instance to save the state to.</param>
    protected override void OnLoad(ISerializationInfo content)
    {
      base.OnLoad(content);

      // Keys that are absent leave the current value for DefinitionID, EventType, names and
      // sources, but the flags and instance IDs further down are reset to their defaults so a
      // reloaded event does not keep stale values.
      if (content.HasProperty("DefinitionID"))
        DefinitionGuid = content.GetPropertyAsGuid("DefinitionID");

      if (content.HasProperty("EventType"))
        EventType = EnumParser<EventType>.Parse(content.GetPropertyAsString("EventType"), true);

      if (content.HasProperty("Name"))
        Name = content.GetPropertyAsString("Name");

      if (content.HasProperty("DisplayName"))
        DisplayName = content.GetPropertyAsString("DisplayName");

      if (content.HasProperty("SourceType"))
        SourceType = EnumParser<EventSourceType>.Parse(content.GetPropertyAsString("SourceType"), true);

      if (content.HasProperty("SourceID"))
        SourceGuid = content.GetPropertyAsGuid("SourceID");

      if (content.HasProperty("SourceName"))
        SourceName = content.GetPropertyAsString("SourceName");

      if (content.HasProperty("SourceDisplayName"))
        SourceDisplayName = content.GetPropertyAsString("SourceDisplayName");

      if (content.HasProperty("IsEnabled"))
        IsEnabled = content.GetPropertyAsBoolean("IsEnabled");
      else
        IsEnabled = true;

      if (content.HasProperty("IsReference"))
        IsReference = content.GetPropertyAsBoolean("IsReference");
      else
        IsReference = false;

      if (content.HasProperty("IsInherited"))
        IsInherited = content.GetPropertyAsBoolean("IsInherited");
      else
        IsInherited = false;

      if (content.HasProperty("IsExternal"))
        IsExternal = content.GetPropertyAsBoolean("IsExternal");
      else
        IsExternal = false;

      // IsExtended, IsSubForm and IsSubView are only read when present and are not reset
      // otherwise, so a reused instance keeps earlier values for them.
      if (content.HasProperty("IsExtended"))
        IsExtended = content.GetPropertyAsBoolean("IsExtended");

      if (content.HasProperty("IsSubForm"))
        IsSubForm = content.GetPropertyAsBoolean("IsSubForm");

      if (content.HasProperty("IsSubView"))
        IsSubView = content.GetPropertyAsBoolean("IsSubView");

      if (content.HasProperty("InstanceID"))
        InstanceGuid = content.GetPropertyAsGuid("InstanceID");
      else
        InstanceGuid = Guid.Empty;

      if (content.HasProperty("SubFormID"))
        SubFormGuid = content.GetPropertyAsGuid("SubFormID");
      else
        SubFormGuid = Guid.Empty;

      if (content.HasProperty("SubFormInstanceID"))
        SubFormInstanceGuid = content.GetPropertyAsGuid("SubFormInstanceID");
      else
        SubFormInstanceGuid = Guid.Empty;

      if (content.HasProperty("Properties"))
        content.GetListProperty("Properties", Properties);

      if (content.HasProperty("DesignProperties"))
        content.GetListProperty("DesignProperties", DesignProperties);

      if (content.HasProperty("Handlers"))
        content.GetListProperty("Handlers", Handlers);
    }

    /// <summary>
    /// Called when the object needs to save data to an object.
    /// </summary>
    /// <param name="content">The object instance to save the state to.</param>
    protected override void OnSave(ISerializationInfo content)
    {
      base.OnSave(content);
      // EventType, SourceType and SourceID are always written; everything else is written only
      // when it differs from the default OnLoad assumes, which keeps a save and load round trip
      // lossless.
      content.SetProperty("EventType", EventType.ToString());

      if (!string.IsNullOrEmpty(Name))
        content.SetProperty("Name", Name);

      if (!string.IsNullOrEmpty(DisplayName))
        content.SetProperty("DisplayName", DisplayName);

      content.SetProperty("SourceType", SourceType.ToString());
      content.SetProperty("SourceID", SourceGuid);

      if (!string.IsNullOrEmpty(SourceName))
        content.SetProperty("SourceName", SourceName);

      if (!string.IsNullOrEmpty(SourceDisplayName))
        content.SetProperty("SourceDisplayName", SourceDisplayName);

      if (!IsEnabled)
        content.SetProperty("IsEnabled", IsEnabled);

      if (IsReference)
        content.SetProperty("IsReference", IsReference);

      if (IsInherited)
        content.SetProperty("IsInherited", IsInherited);

      if (IsExternal)
        content.SetProperty("IsExternal", IsExternal);

      if (IsExtended)
        content.SetProperty("IsExtended", IsExtended);

      if (IsSubForm)
        content.SetProperty("IsSubForm", IsSubForm);

      if (IsSubView)
        content.SetProperty("IsSubView", IsSubView);

      if (!InstanceGuid.Equals(Guid.Empty))
        content.SetProperty("InstanceID", InstanceGuid);

      if (!SubFormGuid.Equals(Guid.Empty))
        content.SetProperty("SubFormID", SubFormGuid);

      if (!SubFormInstanceGuid.Equals(Guid.Empty))
        content.SetProperty("SubFormInstanceID", SubFormInstanceGuid);

      // The field is tested instead of the property so that saving never creates an empty
      // collection; an empty collection is not written at all.
      if (_properties != null && _properties.Count > 0)
        content.SetListProperty("Properties", Properties);

      if (_designProperties != null && _designProperties.Count > 0)
        content.SetListProperty("DesignProperties", DesignProperties);

      if (_handlers != null && _handlers.Count > 0)
        content.SetListProperty("Handlers", Handlers);
    }

    /// <summary>
    /// Releases all resources used by the instance.
    /// </summary>
    /// <param name="disposing">true if the method is called by the Dispose() implementation; false if called from the destructor.</param>
    protected override void Dispose(bool disposing)
    {
      // The IsDisposed guard makes a second Dispose call a no-op for this class, though
      // base.Dispose still runs each time.
      if (!IsDisposed)
      {
        if (disposing)
        {
          // Dispose of any managed resources in this scope.
          if (_properties != null)
            _properties.Dispose();

          if (_designProperties != null)
            _designProperties.Dispose();

          if (_handlers != null)
            _handlers.Dispose();

          if (_resourceStrings != null)
            _resourceStrings.Dispose();
        }

        // Dispose of any directly owned unmanaged resources in this scope.
        _name = null;
        _sourceName = null;
        _properties = null;
        _designProperties = null;
        _handlers = null;
        _resourceStrings = null;
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Read the object state from xml.
    /// </summary>
    /// <param name="reader">The xmlreader to read the xml content from.</param>
    /// <exception cref="System.ArgumentNullException">The reader cannot be null.</exception>
    internal void ReadXml(XmlReader reader)
    {
      if (IsDisposed)
        throw new ObjectDisposedException(GetType().Name);

      if (reader == null)
        throw new ArgumentNullException("reader");

      // Read attributes
      if (reader.HasAttributes)
      {
        // Known attributes are mapped to fields; any attribute the base class does not take
        // becomes an entry in Properties, so unknown attributes are kept as properties instead of
        // being dropped.
        reader.MoveToFirstAttribute();

        do
        {
          switch (reader.Name)
          {
            case "ID":
              // new Guid throws FormatException on a malformed value, which aborts the whole read.
              base.Guid = new Guid(reader.Value);
              break;

            case "DefinitionID":
              DefinitionGuid = new Guid(reader.Value);
              break;

            case "Type":
              // Type, SourceID, SourceType and the instance IDs are set straight into fields, so
              // they raise no change notification while reading.
              _eventType = EnumParser<EventType>.Parse(reader.Value, true);
              break;

            case "SourceID":
              _sourceGuid = new Guid(reader.Value);
              break;

            case "SourceType":
              _sourceType = EnumParser<EventSourceType>.Parse(reader.Value, true);
              break;

            case "SourceName":
              SourceName = reader.Value;
              break;

            case "SourceDisplayName":
              SourceDisplayName = reader.Value;
              break;

            case "IsEnabled":
              // Lower-cased first because XmlConvert.ToBoolean only accepts "true", "false", "1"
              // and "0", while WriteXml writes bool.ToString(), which gives "True" or "False".
              IsEnabled = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
              break;

            case "IsReference":
              IsReference = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
              break;

            case "IsInherited":
              IsInherited = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
              break;

            case "IsExtended":
              IsExtended = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
              break;

            case "IsSubView":
              IsSubView = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
              break;

            case "IsSubForm":
              IsSubForm = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
              break;

            case "InstanceID":
              _instanceGuid = new Guid(reader.Value);
              break;

            case "SubFormID":
              _subFormGuid = new Guid(reader.Value);
              break;

            case "SubFormInstanceID":
              _subFormInstanceGuid = new Guid(reader.Value);
              break;

            default:
              if (!base.ReadXmlAttribute(reader))
                Properties[reader.Name] = reader.Value;

              break;
          }
        } while (reader.MoveToNextAttribute());

        reader.MoveToElement();
      }

      // Must be read before ReadStartElement, which moves past the element; for <Event/> there is
      // no end element, and calling ReadEndElement would fail.
      bool isEmptyElement = reader.IsEmptyElement;

      // Read elements (start element)
      reader.ReadStartElement();

      if (isEmptyElement)
        return;

      // Read elements (content)
      while (reader.NodeType != XmlNodeType.EndElement)
      {
        switch (reader.Name)
        {
          case "Name":
            // Assigned to the field, so reading Name raises no change notification, unlike
            // DisplayName on the next case.
            _name = reader.ReadElementString();
            break;

          case "DisplayName":
            DisplayName = reader.ReadElementString();
            break;

          case "Properties":
            // A fresh collection replaces any existing one, so a repeated element keeps only its
            // last occurrence.
            _properties = new PropertyCollection(this);
            _properties.ReadXml(reader);
            break;

          case "DesignProperties":
            _designProperties = new PropertyCollection(this);
            _designProperties.ReadXml(reader);
            break;

          case "Handlers":
            _handlers = new HandlerCollection(this);
            _handlers.ReadXml(reader);
            break;

          default:
            // Unknown child elements are skipped so that newer content does not stop the read.
            reader.Skip();
            break;
        }
      }

      // Read elements (end element)
      reader.ReadEndElement();
    }

    /// <summary>
    /// Writes the object state to xml.
    /// </summary>
    /// <param name="writer">The xmlwriter to write the xml content to.</param>
    /// <exception cref="System.ArgumentNullException">The writer cannot be null.</exception>
    internal void WriteXml(XmlWriter writer)
    {
      if (IsDisposed)
        throw new ObjectDisposedException(GetType().Name);

      if (writer == null)
        throw new ArgumentNullException("writer");

      // Write attributes
      writer.WriteAttributeString("ID", Guid.ToString());

      // An empty DefinitionID is left out; ReadXml then keeps the identifier created at
      // construction, so an empty value does not survive a round trip.
      if (_definitionGuid != Guid.Empty)
        writer.WriteAttributeString("DefinitionID", _definitionGuid.ToString());

      writer.WriteAttributeString("Type", _eventType.ToString());
      writer.WriteAttributeString("SourceID", _sourceGuid.ToString());
      writer.WriteAttributeString("SourceType", _sourceType.ToString());

      if (!string.IsNullOrEmpty(SourceName))
        writer.WriteAttributeString("SourceName", SourceName);

      if (!string.IsNullOrEmpty(SourceDisplayName))
        writer.WriteAttributeString("SourceDisplayName", SourceDisplayName);

      if (!_isEnabled)
        writer.WriteAttributeString("IsEnabled", _isEnabled.ToString());

      if (_isReference)
        writer.WriteAttributeString("IsReference", _isReference.ToString());

      if (_isInherited)
        writer.WriteAttributeString("IsInherited", _isInherited.ToString());

      if (IsExtended)
        writer.WriteAttributeString("IsExtended", IsExtended.ToString());

      if (IsSubView)
        writer.WriteAttributeString("IsSubView", IsSubView.ToString());

      if (IsSubForm)
        writer.WriteAttributeString("IsSubForm", IsSubForm.ToString());

      if (!_instanceGuid.Equals(Guid.Empty))
        writer.WriteAttributeString("InstanceID", _instanceGuid.ToString());

      if (!_subFormGuid.Equals(Guid.Empty))
        writer.WriteAttributeString("SubFormID", _subFormGuid.ToString());

      if (!_subFormInstanceGuid.Equals(Guid.Empty))
        writer.WriteAttributeString("SubFormInstanceID", _subFormInstanceGuid.ToString());

      // Base attributes come after the event's own; ReadXml hands any name it does not recognise
      // to the base class, so the order is not needed for reading.
      base.WriteXmlAttributes(writer);

      // Write elements
      if (!string.IsNullOrEmpty(_name))
        writer.WriteElementString("Name", _name);

      if (!string.IsNullOrEmpty(DisplayName))
        writer.WriteElementString("DisplayName", DisplayName);

      if (_properties != null && _properties.Count > 0)
      {
        writer.WriteStartElement("Properties");
        _properties.WriteXml(writer);
        writer.WriteEndElement();
      }

      if (_designProperties != null && _designProperties.Count > 0)
      {
        writer.WriteStartElement("DesignProperties");
        _designProperties.WriteXml(writer);
        writer.WriteEndElement();
      }

      if (_handlers != null && _handlers.Count > 0)
      {
        writer.WriteStartElement("Handlers");
        _handlers.WriteXml(writer);
        writer.WriteEndElement();
      }
    }

    #region Validation

    /// <summary>
    /// Validates the object.
    /// </summary>
    /// <returns>A <see cref="ValidationErrorCollection"/> containing the errors encountered.</returns>
    protected override ValidationErrorCollection Validate()
    {
      if (IsDisposed)
        throw new ObjectDisposedException(GetType().FullName);

      var err = base.Validate();

      // Each check adds a non-blocking error (second argument false) instead of throwing, so all
      // problems are reported together.
      if (Guid.Equals(Guid.Empty))
        err.Add(new ValidationError(Resources.ValidationEventGuidNullOrEmpty, false, this, "ValidationEventGuidNullOrEmpty"));

      if (string.IsNullOrEmpty(Name))
        err.Add(new ValidationError(Resources.ValidationEventNameNullOrEmpty, false, this, "ValidationEventNameNullOrEmpty"));

      if (SourceGuid.Equals(Guid.Empty))
        err.Add(new ValidationError(Resources.ValidationEventSourceIDNullOrEmpty, false, this, "ValidationEventSourceIDNullOrEmpty"));

      return err;
    }

    #endregion Validation

    #region Clone

    /// <summary>
    /// Repoints references to their clones when the referenced object was cloned in the same
    /// operation; if no clone is found the original identifier is kept, so references to objects
    /// outside the cloned set stay valid.
    /// </summary>
    private void UpdateGuids()
    {
      if (_sourceGuid != Guid.Empty)
      {
        BaseObject source = null;

        switch (_sourceType)
        {
          // Form, View, Control and Rule sources are all looked up as Control clones.
          case EventSourceType.Form:
          case EventSourceType.View:
          case EventSourceType.Control:
          case EventSourceType.Rule:
            source = GetClonedInstance<Control>(_sourceGuid);
            break;

          case EventSourceType.ViewParameter:
            source = GetClonedInstance<ViewParameter>(_sourceGuid);
            break;

          case EventSourceType.FormParameter:
            source = GetClonedInstance<FormParameter>(_sourceGuid);
            break;
        }

        if (source != null)
          _sourceGuid = source.Guid;
      }

      if (_definitionGuid != Guid.Empty)
      {
        DefinitionReference definition = GetClonedInstance<DefinitionReference>(_definitionGuid);

        if (definition != null)
          _definitionGuid = definition.Guid;
      }

      if (_subFormGuid != Guid.Empty)
      {
        DefinitionReference subform = GetClonedInstance<DefinitionReference>(_subFormGuid);

        if (subform != null)
          _subFormGuid = subform.Guid;
      }

      if (_instanceGuid != Guid.Empty)
      {
        Control instance = GetClonedInstance<Control>(_instanceGuid);

        if (instance != null)
          _instanceGuid = instance.Guid;
      }

      if (_subFormInstanceGuid != Guid.Empty)
      {
        Control instance = GetClonedInstance<Control>(_subFormInstanceGuid);

        if (instance != null)
          _subFormInstanceGuid = instance.Guid;
      }

    }

    /// <summary>
    /// Children are updated before the event's own references; the order does not matter because
    /// each only rewrites its own identifiers.
    /// </summary>
    internal override void UpdateClonedGuids()
    {
      if (_properties != null)
      {
        foreach (Property property in _properties)
        {
          property.UpdateClonedGuids();
        }
      }

      if (_designProperties != null)
      {
        foreach (Property property in DesignProperties)
        {
          property.UpdateClonedGuids();
        }
      }

      if (_handlers != null)
      {
        foreach (Handler handler in _handlers)
        {
          handler.UpdateClonedGuids();
        }
      }

      UpdateGuids();
    }

    /// <summary>
    /// Creates a new object that is a copy of the current instance.
    /// </summary>
    /// <returns>A new object that is a copy of this instance.</returns>
    public override T Clone<T>()
    {
      return Clone<T>(true);
    }

    /// <summary>
    /// Creates a new object that is a copy of the current instance.
    /// </summary>
    /// <returns>A new object that is a copy of this instance.</returns>
    public T Clone<T>(bool cloneGuids) where T : PersistableObject
    {
      // The base clone gives the copy a new Guid; with cloneGuids false the original Guid is put
      // back so the copy keeps the same identity.
      var e = base.Clone<Event>();
      if (!cloneGuids)
        e.SetGuid(Guid);

      // Copy values
      e._eventType = _eventType;
      e._isEnabled = _isEnabled;
      e._isReference = _isReference;
      e._isInherited = _isInherited;
      e._isExternal = _isExternal;
      e._isSubView = _isSubView;
      e._isSubForm = _isSubForm;
      e._isExtended = _isExtended;
      e._sourceGuid = _sourceGuid;
      e._definitionGuid = _definitionGuid;
      e._subFormGuid = _subFormGuid;
      e._instanceGuid = _instanceGuid;
      e._subFormInstanceGuid = _subFormInstanceGuid;
      e._name = _name;
      e._sourceName = _sourceName;
      e._sourceType = _sourceType;

      // Only done when new Guids are wanted; otherwise references must keep pointing at the
      // originals.
      if (cloneGuids)
        e.UpdateGuids();

      // Clone child objects
      if (_properties != null)
      {
        // Cleared first so the copy does not end up with both entries from the base clone and the
        // freshly cloned ones.
        e.Properties.Clear();

        foreach (Property prop in _properties)
        {
          e.Properties.Add(prop.Clone<Property>(cloneGuids));
        }
      }

      if (_designProperties != null)
      {
        e.DesignProperties.Clear();

        foreach (Property prop in DesignProperties)
        {
          e.DesignProperties.Add(prop.Clone<Property>(cloneGuids));
        }
      }

      if (_handlers != null)
      {
        e.Handlers.Clear();

        foreach (Handler handler in _handlers)
        {
          e.Handlers.Add(handler.Clone<Handler>(cloneGuids));
        }
      }

      if (_resourceStrings != null)
      {
        e.ResourceStrings.Clear();

        foreach (var kp in _resourceStrings)
        {
          var rs = (ResourceStrings)((PersistableObjectDictionaryEntry)kp).Value;
          // Resource strings are cloned per culture, so changing display text on the copy does not
          // affect the original.
          e.ResourceStrings.Add(rs.Culture, rs.Clone<ResourceStrings>());
        }
      }

      // The result is cast with "as", so a T that Event cannot be cast to returns null instead of
      // throwing.
      return e as T;
    }

    #endregion Clone

    #endregion Protected

    #endregion Methods
  }

  #endregion Nested type: Event

  #region Nested type: EventCollection

  /// <summary>
  /// The EventCollection implements a <see cref="Event"/> collection.
  /// </summary>
  public sealed class EventCollection : BaseCollection<BaseObject, Event>
  {
    internal EventCollection(BaseObject parent) : base(parent)
    {
    }

    #region Methods

    #region Public

    /// <summary>
    /// Adds a new event to the collection.
    /// </summary>
    /// <param name="eventType">Type of the event.</param>
    /// <param name="eventName">Name of the event.</param>
    /// <param name="sourceGuid">The unique identifier of the event source object.</param>
    /// <param name="sourceType">Type of the event source object.</param>
    /// <returns>A <see cref="Event"/> object.</returns>
    public Event Add(EventType eventType, string eventName, Guid sourceGuid, EventSourceType sourceType)
    {
      var item = new Event();

      item.EventType = eventType;
      item.Name = eventName;
      item.SourceGuid = sourceGuid;
      item.SourceType = sourceType;
      Add(item);

      return item;
    }

    /// <summary>
    /// Puts the new event in the place of the old one.
    /// </summary>
    public void Replace(Event oldEvent, Event newEvent)
    {
      int index = IndexOf(oldEvent);
      RemoveAt(index);
      Insert(index, newEvent);
    }

    #endregion Public

    #region Internal

    internal void ReadXml(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

      // Existing items are removed first, so reading replaces the collection instead of merging
      // into it.
      Clear();

      bool isEmptyElement = reader.IsEmptyElement;

      // Read start element
      reader.ReadStartElement();

      if (isEmptyElement)
        return;

      // Read collection items
      while (reader.NodeType != XmlNodeType.EndElement)
      {
        // Only elements named "Event" become items; other siblings are skipped.
        if (reader.Name.Equals(Event.ITEM_NODE_NAME))
        {
          var item = new Event();
          item.ReadXml(reader);

          Add(item);
        }
        else
        {
          reader.Skip();
        }
      }

      // Read end element
      reader.ReadEndElement();
    }

    /// <summary>
    /// Writes the object state to xml.
    /// </summary>
    /// <param name="writer">The xmlwriter to write the xml content to.</param>
    /// <exception cref="ArgumentNullException">The writer cannot be null.</exception>
    internal void WriteXml(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

      // Write collection items
      foreach (Event item in this)
      {
        writer.WriteStartElement(Event.ITEM_NODE_NAME);
        item.WriteXml(writer);
        writer.WriteEndElement();
      }
    }

    #endregion Internal

    #region Protected

    /// <summary>
    /// Gets the index of the form event with the specified name, if the item does not exist -1 is returned.
    /// </summary>
    /// <param name="name">The form event name.</param>
    /// <returns>The index of the form event with the specified name, if the form event does not exist -1 is returned.</returns>
    protected override int GetItemIndexByName(string name)
    {
      for (int i = 0; i < Count; i++)
      {
        // Names are compared ignoring case, so "Click" and "click" count as the same event; an
        // item with a null Name throws NullReferenceException here.
        if (this[i].Name.Equals(name, StringComparison.OrdinalIgnoreCase))
          return i;
      }

      return -1;
    }

    #endregion Protected

    #endregion Methods
  }

  #endregion
}
