using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Deployment;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Properties;

namespace SourceCode.Forms.Authoring
{
  public sealed class View : BaseControlObject, IView, IBaseNamedObject, ISourceContainer, IParameterContainer<ViewParameterCollection>, IExpressionContainer, IControlContainer, IValidationGroupContainer, IStateContainer, IXmlSerializableObject, IEventSource, IProjectFileContent, IServiceProvider, IValidationContainer, IDeploymentContainer, IDeployable, IRepairValidationError, ICloneable
  {
    #region Internal members

    internal const string COLLECTION_NODE_NAME = "Views";
    internal const string ITEM_NODE_NAME = "View";

    #endregion

    #region Private members

    private ViewType _type;
    private Canvas _canvas;
    private ControlCollection _controls;
    private SourceCollection _sources;
    private ControlExpressionCollection _expressions;
    private StateCollection _states;
    private ValidationGroupCollection _validationGroups;
    private ResourceStringsCollection _resourceStrings;
    private ViewParameterCollection _parameters;
    private TranslationCollection _translations;
    private ViewFlags _flags;
    private string _name;
    private const string FILE_EXTENSION = ".svdx";
    private EventHandler<RepairValidationErrorEventArgs> _repairError;

    #endregion

    #region Public Properties

    public int RenderVersion { get; set; } = Global.RENDER_VERSION;

    #endregion

    #region Public Constructors

    /// <summary>
    /// Initializes a new instance of the View class.
    /// </summary>
    public View()
    {
    }

    /// <summary>
    /// Initializes a new instance of the View class containing the specified view definition XML.
    /// </summary>
    /// <exception cref="XmlException">Non-valid XML.</exception>
    public View(string definition)
    {
      FromXml(definition);
    }

    internal View(Guid guid)
    {
      Guid = guid;
    }

    /// <summary>
    /// Initializes a new instance of the View class given the specified name and description.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="name"/> is null.</exception>
    /// <exception cref="ArgumentException"><paramref name="name"/> is the empty string ("").</exception>
    public View(string name, string description)
    {
      if (name == null)
      {
        throw new ArgumentNullException("name", String.Format(Resources.ErrorArgumentNull, "name"));
      }
      if (name.Length == 0)
      {
        throw new ArgumentException(String.Format(Resources.ErrorArgumentEmpty, "name"));
      }

      Name = name;
      Description = description;

      // Setting Name and Description marks the view changed, so the flag is cleared to make a new
      // view start unmodified.
      SetModified(false);
    }

    /// <summary>
    /// Initializes a new instance of the View class given the specified name
    /// and description, source type and source ID.
    /// </summary>
    public View(string name, string description, ViewSourceType sourceType, string sourceID) : this(name, description, sourceType, sourceID, 0)
    {
    }

    /// <summary>
    /// Initializes a new instance of the View class given the specified name
    /// and description, source type, source ID and version.
    /// </summary>
    public View(string name, string description, ViewSourceType sourceType, string sourceID, int sourceVersion) : this(name, description)
    {
      if (sourceID == null)
      {
        throw new ArgumentNullException("sourceID", SR.GetString("ErrorArgumentNull", "sourceID"));
      }
      if (sourceID.Length == 0)
      {
        throw new ArgumentException(SR.GetString("ErrorArgumentEmpty", "sourceID"));
      }

      // A version of 0 is allowed and is what the four-argument constructor passes.
      if (sourceVersion < 0)
      {
        throw new ArgumentOutOfRangeException(SR.GetString("ErrorArgumentOutOfRange", "sourceVersion"));
      }

      // The source ID also serves as the last constructor argument, and the new source is the
      // view's primary source.
      Sources.Add(new Source("Primary", sourceType, sourceID, sourceVersion, ViewSourceContextType.Primary, sourceID));

      SetModified(false);
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Gets or sets whether this view is a system view.
    /// </summary>
    public bool IsSystem
    {
      get { return (_flags & ViewFlags.IsSystem) == ViewFlags.IsSystem; }
      set { FlagSetter("IsSystem", ViewFlags.IsSystem, value); }
    }

    /// <summary>
    /// Gets or sets whether this view is an internal view.
    /// </summary>
    public bool IsInternal
    {
      get { return (_flags & ViewFlags.IsInternal) == ViewFlags.IsInternal; }
      set { FlagSetter("IsInternal", ViewFlags.IsInternal, value); }
    }

    /// <summary>
    /// Gets or sets whether this view is an anonymous view.
    /// </summary>
    public bool IsAnonymous
    {
      get { return (_flags & ViewFlags.IsAnonymous) == ViewFlags.IsAnonymous; }
      set { FlagSetter("IsAnonymous", ViewFlags.IsAnonymous, value); }
    }

    /// <summary>
    /// Gets or sets whether this view can be used standalone.
    /// </summary>
    public bool AllowStandalone
    {
      // AllowStandalone is stored inverted: the ViewFlags.AllowStandalone bit set means standalone
      // use is not allowed, so a view with no flags (the default) allows standalone use.
      get { return !((_flags & ViewFlags.AllowStandalone) == ViewFlags.AllowStandalone); }
      // The value is negated before it reaches FlagSetter so that the stored bit keeps the
      // inverted meaning the getter expects.
      set { FlagSetter("AllowStandalone", ViewFlags.AllowStandalone, !value); }
    }

    /// <summary>
    /// Gets or sets whether this view can be taken offline for mobile purposes.
    /// </summary>
    public bool IsOffline
    {
      get { return (_flags & ViewFlags.IsOffline) == ViewFlags.IsOffline; }
      set { FlagSetter("IsOffline", ViewFlags.IsOffline, value); }
    }

    /// <summary>
    /// Gets or sets whether this view was generated.
    /// </summary>
    public bool IsGenerated
    {
      get { return (_flags & ViewFlags.IsGenerated) == ViewFlags.IsGenerated; }
      set { FlagSetter("IsGenerated", ViewFlags.IsGenerated, value); }
    }

    /// <summary>
    /// Gets or sets whether this generated view has been modified for client-side databinding.
    /// </summary>
    public bool IsUserModified
    {
      get { return (_flags & ViewFlags.IsUserModified) == ViewFlags.IsUserModified; }
      set { FlagSetter("IsUserModified", ViewFlags.IsUserModified, value); }
    }

    #region IBaseNamedObject Members

    /// <summary>
    /// Gets or sets the name for the view.
    /// </summary>
    public string Name
    {
      get { return _name; }
      set { OnNotifyPropertyChanged<string>("Name", ref _name, value); }
    }

    /// <summary>
    /// Gets or sets the view display name.
    /// </summary>
    public string DisplayName
    {
      get { return ResourceStrings[CultureInfo.CurrentUICulture.Name, "DisplayName"]; }
      set { ResourceStrings[CultureInfo.CurrentUICulture.Name, "DisplayName"] = value; }
    }

    /// <summary>
    /// Gets or sets the view description.
    /// </summary>
    public string Description
    {
      get { return ResourceStrings[CultureInfo.CurrentUICulture.Name, "Description"]; }
      set { ResourceStrings[CultureInfo.CurrentUICulture.Name, "Description"] = value; }
    }

    #endregion

    /// <summary>
    /// Gets/sets the view type.
    /// </summary>
    public ViewType Type
    {
      get { return _type; }
      set { OnNotifyPropertyChanged<ViewType>("Type", ref _type, value); }
    }

    /// <summary>
    /// Gets or sets the canvas associated with this view. The canvas represents the layout design within the view on the client device.
    /// </summary>
    public Canvas Canvas
    {
      get
      {
        // The canvas is created with a section layout when it is first read, and this raises a
        // Canvas change notice.
        if (_canvas == null)
        {
          var canvas = new Canvas(this);
          canvas.Layout = new SectionLayout(canvas);
          OnNotifyPropertyChanged<Canvas>("Canvas", ref _canvas, canvas);
        }

        return _canvas;
      }
      private set
      {
        OnNotifyPropertyChanged<Canvas>("Canvas", ref _canvas, value);
      }
    }

    #region Collections

    /// <summary>
    /// Gets the collection of controls.
    /// </summary>
    /// <exception cref="ObjectDisposedException">View is disposed.</exception>
    public ControlCollection Controls
    {
      get
      {
        if (IsDisposed)
        {
          throw new ObjectDisposedException(GetType().FullName);
        }

        if (_controls == null)
        {
          _controls = new ControlCollection(this);
        }

        return _controls;
      }
    }

    /// <summary>
    /// Gets or sets the primary source, typically the source that has the
    /// largest amount of elements.
    /// </summary>
    public Source Source
    {
      // The first source marked primary is returned; null when there is none, and Validate reports
      // a view with more than one.
      get
      {
        if (_sources != null)
        {
          foreach (Source source in _sources)
          {
            if (source.IsPrimary)
            {
              return source;
            }
          }
        }

        return null;
      }
      set
      {
        if (IsDisposed)
        {
          throw new ObjectDisposedException(GetType().FullName);
        }

        if (value == null)
        {
          throw new ArgumentNullException("Source");
        }

        // Only the current primary source is removed; the new value is added as given, so it
        // becomes primary only when its own IsPrimary flag is set.
        Source dataSource = Source;
        if (dataSource != null)
        {
          Sources.Remove(dataSource);
        }

        Sources.Add(value);
      }
    }

    /// <summary>
    /// Gets the collection of data sources.
    /// </summary>
    /// <exception cref="ObjectDisposedException">View is disposed.</exception>
    public SourceCollection Sources
    {
      get
      {
        if (IsDisposed)
        {
          throw new ObjectDisposedException(GetType().FullName);
        }

        if (_sources == null)
        {
          _sources = new SourceCollection(this);
        }

        return _sources;
      }
    }

    /// <summary>
    /// Gets the collection of events in the base state.
    /// </summary>
    /// <exception cref="ObjectDisposedException">View is disposed.</exception>
    public EventCollection Events
    {
      get
      {
        if (IsDisposed)
        {
          throw new ObjectDisposedException(GetType().FullName);
        }

        return BaseState.Events;
      }
    }

    /// <summary>
    /// Gets the collection of validation groups.
    /// </summary>
    /// <exception cref="ObjectDisposedException">View is disposed.</exception>
    public ValidationGroupCollection ValidationGroups
    {
      get
      {
        if (IsDisposed)
        {
          throw new ObjectDisposedException(GetType().FullName);
        }

        if (_validationGroups == null)
        {
          _validationGroups = new ValidationGroupCollection(this);
        }

        return _validationGroups;
      }
    }

    /// <summary>
    ///Gets the collection of expression classes assigned to this view.
    /// </summary>
    /// <exception cref="ObjectDisposedException">View is disposed.</exception>
    public ControlExpressionCollection Expressions
    {
      get
      {
        if (IsDisposed)
        {
          throw new ObjectDisposedException(GetType().FullName);
        }

        if (_expressions == null)
        {
          _expressions = new ControlExpressionCollection(this);
        }

        return _expressions;
      }
    }

    /// <summary>
    /// Gets the collection of states.
    /// </summary>
    /// <exception cref="ObjectDisposedException">View is disposed.</exception>
    public StateCollection States
    {
      get
      {
        if (IsDisposed)
        {
          throw new ObjectDisposedException(GetType().FullName);
        }

        if (_states == null)
        {
          _states = new StateCollection(this);
        }

        return _states;
      }
    }

    /// <summary>
    /// Gets the localized resource strings collection.
    /// </summary>
    /// <exception cref="ObjectDisposedException">View is disposed.</exception>
    internal ResourceStringsCollection ResourceStrings
    {
      get
      {
        if (IsDisposed)
        {
          throw new ObjectDisposedException(GetType().FullName);
        }

        if (_resourceStrings == null)
        {
          _resourceStrings = new ResourceStringsCollection(this);
        }

        return _resourceStrings;
      }
    }

    /// <summary>
    /// Gets the collection of parameters.
    /// </summary>
    /// <exception cref="ObjectDisposedException">View is disposed.</exception>
    public ViewParameterCollection Parameters
    {
      get
      {
        if (IsDisposed)
        {
          throw new ObjectDisposedException(GetType().FullName);
        }

        if (_parameters == null)
        {
          _parameters = new ViewParameterCollection(this);
        }

        return _parameters;
      }
    }

    /// <summary>
    /// Gets the collection of all available <see cref="Translation"/> objects for this <see cref="View"/>.
    /// </summary>
    /// <exception cref="ObjectDisposedException">View is disposed.</exception>
    public TranslationCollection Translations
    {
      get
      {
        if (IsDisposed)
        {
          throw new ObjectDisposedException(GetType().FullName);
        }

        if (_translations == null)
        {
          _translations = new TranslationCollection(this);
        }

        return _translations;
      }
    }

    #endregion

    #region View State

    /// <summary>
    /// Gets or sets the default state used for this view.
    /// </summary>
    /// <remarks>
    /// Any sites using this view will always use the contents of this state when a new site is created.
    /// </remarks>
    public State DefaultState
    {
      get
      {
        foreach (State state in States)
        {
          if (state.IsDefault)
          {
            return state;
          }
        }

        // With no state marked default, the base state acts as the default, and reading it may
        // create one.
        return BaseState;
      }
      set
      {
        // A state not yet in the collection is added first, so the default is always one of this
        // view's states.
        if (!States.Contains(value))
        {
          States.Add(value);
        }

        // At most one state stays marked default: any other state that is marked default gets
        // cleared before the new value is marked.
        foreach (State state in States)
        {
          if (state.IsDefault && state != value)
          {
            state.IsDefault = false;
          }
        }

        if (value != null && !value.IsDefault)
        {
          value.IsDefault = true;
        }
      }
    }

    /// <summary>
    /// Gets the base state used by this view.
    /// </summary>
    /// <remarks>
    /// The base state is no different from any other custom state except that it can never be deleted from the view.
    /// The base state is typically used to stored core objects and is usually always expanded (not as the default one).
    /// </remarks>
    public State BaseState
    {
      get
      {
        foreach (State state in States)
        {
          if (state.IsBase)
          {
            return state;
          }
        }

        // The base state is created when it is first asked for, so this getter adds to States the
        // first time it runs.
        return CreateBaseState();
      }
    }

    #endregion

    /// <summary>
    /// Gets the creation method of this view.
    /// </summary>
    public CreationMethod CreationMethod
    {
      get { return Global.GetCreationMethod(IsGenerated, IsUserModified); }
    }

    private State CreateBaseState()
    {
      State state = new State();
      state.IsBase = true;

      States.Add(state);

      return state;
    }

    /// <summary>
    /// Control references to a field are removed before the removal goes on, so no control is left
    /// pointing at a field that is gone.
    /// </summary>
    protected override void OnAnyItemRemoving(ItemChangeEventArgs e)
    {
      // if we are removing a field, we need to remove any references to it
      if (e.Item != null && e.Item is Field)
      {
        Controls.RemoveReferences(e.Item as Field);
      }
      base.OnAnyItemRemoving(e);
    }

    /// <summary>
    /// Sets or clears one bit and reports the change under the given property name; the other flag
    /// bits are kept as they are.
    /// </summary>
    private void FlagSetter(string propertyName, ViewFlags flagType, bool propertyValue)
    {
      ViewFlags newFlags;

      if (propertyValue)
      {
        newFlags = _flags | flagType;
      }
      else
      {
        newFlags = _flags & ~flagType;
      }

      OnNotifyPropertyChanged<ViewFlags>(propertyName, ref _flags, newFlags);
    }

    public void FromXml(string xml)
    {
      int renderVersion;
      FromXml(xml, false, out renderVersion);
    }

    /// <summary>
    /// Sets this view from the contents of the XML.
    /// </summary>
    /// <param name="xml">XML to read from.</param>
    /// <param name="readVersion">Determines if the reader needs to read the version from file.</param>
    internal void FromXml(string xml, bool readVersion, out int version)
    {
      if (IsDisposed)
      {
        throw new ObjectDisposedException(GetType().Name, Resources.ErrorObjectDisposed);
      }

      // Null or empty XML is rejected here, before an XmlReader is made for it.
      if (String.IsNullOrEmpty(xml))
      {
        throw new ArgumentOutOfRangeException("xml");
      }

      using (StringReader stringReader = new StringReader(xml))
      {
        using (XmlReader xmlReader = XmlHelper.CreateXmlReader(stringReader))
        {
          if (readVersion)
          {
            Global.ReadVersion(xmlReader, out version);
          }
          else
          {
            version = 0;
          }

          // The reader may already be on the View element or before it, such as on the wrapping
          // root written by ToXml; a document with no View element leaves this view unchanged.
          if (String.Equals(xmlReader.Name, View.ITEM_NODE_NAME) || xmlReader.ReadToFollowing(View.ITEM_NODE_NAME))
          {
            ReadXml(xmlReader);
          }
        }
      }
    }

    /// <summary>
    /// Creates an XML output of this view.
    /// </summary>
    public string ToXml()
    {
      if (IsDisposed)
      {
        throw new ObjectDisposedException(GetType().Name, Resources.ErrorObjectDisposed);
      }

      StringBuilder sb = new StringBuilder();
      using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
      {
        // The wrapper elements here (root, then Views, then View) are the layout FromXml searches
        // through to find the View element.
        writer.WriteStartElement("SourceCode.Forms");

        writer.WriteAttributeString("Version", Global.VERSION.ToString("0.#"));

        writer.WriteStartElement(COLLECTION_NODE_NAME);
        writer.WriteStartElement(ITEM_NODE_NAME);
        WriteXml(writer);
        writer.WriteEndElement();
        writer.WriteEndElement();

        writer.WriteEndElement();
      }

      return sb.ToString();
    }

    #endregion

    #region Internal Methods

    /// <summary>
    /// Reads the view object as XML from the given <paramref name="reader"/>.
    /// </summary>
    /// <param name="reader"></param>
    /// <exception cref="ObjectDisposedException">View is disposed.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="reader"/> is null.</exception>
    internal void ReadXml(XmlReader reader)
    {
      // Reset first so a definition without a RenderVersion attribute reads as version 0 rather
      // than keeping the current default.
      RenderVersion = 0;

      if (IsDisposed)
      {
        throw new ObjectDisposedException(GetType().Name, Resources.ErrorObjectDisposed);
      }

      if (reader == null)
      {
        throw new ArgumentNullException("reader");
      }

      if (reader.HasAttributes)
      {
        reader.MoveToFirstAttribute();

        // Flags are rebuilt only from the attributes present, so a flag whose attribute is missing
        // stays clear, with AllowStandalone read as allowed.
        _flags = ViewFlags.None;

        do
        {
          switch (reader.Name)
          {
            case "ID":
              ControlGuid = new Guid(reader.Value);
              break;

            case "Type":
              Type = EnumParser<ViewType>.Parse(reader.Value, true);
              break;

            case "IsSystem":
              // ToLowerInvariant is needed because XmlConvert accepts only lowercase
              // "true"/"false", while WriteXml writes bool.ToString(), which gives "True"/"False".
              if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
              {
                _flags |= ViewFlags.IsSystem;
              }
              break;

            case "IsInternal":
              if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
              {
                _flags |= ViewFlags.IsInternal;
              }
              break;

            case "IsAnonymous":
              if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
              {
                _flags |= ViewFlags.IsAnonymous;
              }
              break;

            // The stored bit is inverted, so a "false" attribute sets the flag and a "true"
            // attribute leaves it clear, matching the AllowStandalone getter.
            case "AllowStandalone":
              if (!XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
              {
                _flags |= ViewFlags.AllowStandalone;
              }
              break;

            case "IsOffline":
              if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
              {
                _flags |= ViewFlags.IsOffline;
              }
              break;
            case "IsGenerated":
              if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
              {
                _flags |= ViewFlags.IsGenerated;
              }
              break;
            case "IsUserModified":
              if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
              {
                _flags |= ViewFlags.IsUserModified;
              }
              break;
            case "RenderVersion":
              RenderVersion = int.Parse(reader.Value);
              break;
            default:
              ReadXmlAttribute(reader);
              break;
          }
        }
        while (reader.MoveToNextAttribute());

        reader.MoveToElement();
      }

      // The element name and empty flag have to be taken before ReadStartElement moves the reader
      // past the start tag.
      string elemName = reader.Name;
      bool isEmpty = reader.IsEmptyElement;
      reader.ReadStartElement();

      // A self-closing view element has no end tag, so returning here keeps ReadEndElement from
      // running.
      if (isEmpty)
      {
        return;
      }

      // Each case has to move the reader past its element; unknown elements are skipped, since a
      // case that reads nothing would loop forever.
      while (reader.NodeType != XmlNodeType.EndElement || reader.Name != elemName)
      {
        switch (reader.Name)
        {
          case "Name":
            Name = reader.ReadElementString();
            break;

          case "DisplayName":
            DisplayName = reader.ReadElementString();
            break;

          case "Description":
            Description = reader.ReadElementString();
            break;

          case "Canvas":
            Canvas.ReadXml(reader, LayoutType.Section);
            break;

          case "Styles":
            Styles.ReadXml(reader);
            break;

          case "Properties":
            Properties.ReadXml(reader);
            break;

          case "DesignProperties":
            DesignProperties.ReadXml(reader);
            break;

          case "Controls":
            Controls.ReadXml(reader);
            break;

          case "Sources":
            Sources.ReadXml(reader);
            break;

          case "Expressions":
            Expressions.ReadXml(reader);
            break;

          case "Events":
            Events.ReadXml(reader);
            break;

          case "States":
            States.ReadXml(reader);
            break;

          case "ValidationGroups":
            ValidationGroups.ReadXml(reader);
            break;

          case "Parameters":
            Parameters.ReadXml(reader);
            break;

          case "Translations":
            Translations.ReadXml(reader);
            break;

          default:
            reader.Skip();
            break;
        }
      }

      reader.ReadEndElement();
    }

    /// <summary>
    /// Writes the view object as XML to the given <paramref name="writer"/>.
    /// </summary>
    /// <param name="writer">Writer to write the XML to.</param>
    /// <exception cref="ObjectDisposedException">View is disposed.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="writer"/> is null.</exception>
    internal void WriteXml(XmlWriter writer)
    {
      if (IsDisposed)
      {
        throw new ObjectDisposedException(GetType().Name, Resources.ErrorObjectDisposed);
      }

      if (writer == null)
      {
        throw new ArgumentNullException("writer");
      }

      writer.WriteAttributeString("ID", Guid.ToString());
      writer.WriteAttributeString("Type", Type.ToString());
      writer.WriteAttributeString("RenderVersion", RenderVersion.ToString());

      if (IsSystem)
      {
        writer.WriteAttributeString("IsSystem", IsSystem.ToString());
      }

      if (IsInternal)
      {
        writer.WriteAttributeString("IsInternal", IsInternal.ToString());
      }

      if (IsAnonymous)
      {
        writer.WriteAttributeString("IsAnonymous", IsAnonymous.ToString());
      }

      // The attribute is written only when standalone use is off, so the common case adds nothing
      // to the XML; ReadXml treats a missing attribute as allowed.
      if (!AllowStandalone)
      {
        writer.WriteAttributeString("AllowStandalone", AllowStandalone.ToString());
      }

      if (IsOffline)
      {
        writer.WriteAttributeString("IsOffline", IsOffline.ToString());
      }

      if (IsGenerated)
      {
        writer.WriteAttributeString("IsGenerated", IsGenerated.ToString());
      }

      if (IsUserModified)
      {
        writer.WriteAttributeString("IsUserModified", IsUserModified.ToString());
      }

      WriteXmlAttributes(writer);

      if (!String.IsNullOrEmpty(Name))
      {
        writer.WriteElementString("Name", Name);
      }

      if (!String.IsNullOrEmpty(DisplayName))
      {
        writer.WriteElementString("DisplayName", DisplayName);
      }

      if (!String.IsNullOrEmpty(Description))
      {
        writer.WriteElementString("Description", Description);
      }

      // we only care about the controls that were added
      // the created controls that are in the Controls collection are discarded
      if (_controls != null && _controls.Count > 0)
      {
        writer.WriteStartElement("Controls");
        _controls.WriteXml(writer);
        writer.WriteEndElement();
      }

      if (_canvas != null)
      {
        writer.WriteStartElement("Canvas");
        _canvas.WriteXml(writer, LayoutType.Section);
        writer.WriteEndElement();
      }

      if (_sources != null && _sources.Count > 0)
      {
        writer.WriteStartElement("Sources");
        _sources.WriteXml(writer);
        writer.WriteEndElement();
      }

      if (_expressions != null && _expressions.Count > 0)
      {
        writer.WriteStartElement("Expressions");
        _expressions.WriteXml(writer);
        writer.WriteEndElement();
      }

      if (_parameters != null && _parameters.Count > 0)
      {
        writer.WriteStartElement("Parameters");
        _parameters.WriteXml(writer);
        writer.WriteEndElement();
      }

      if (_translations != null && _translations.Count > 0)
      {
        writer.WriteStartElement("Translations");
        _translations.WriteXml(writer);
        writer.WriteEndElement();
      }

      // BaseState is used instead of a field because it creates the base state when none exists,
      // so writing XML can add a state to the view.
      if (BaseState.Events.Count > 0)
      {
        writer.WriteStartElement("Events");
        BaseState.Events.WriteXml(writer);
        writer.WriteEndElement();
      }

      if (_validationGroups != null && _validationGroups.Count > 0)
      {
        writer.WriteStartElement("ValidationGroups");
        _validationGroups.WriteXml(writer);
        writer.WriteEndElement();
      }
    }

    #endregion

    #region PersistableObject overrides

    protected override PersistableObject CreateNonPublicInstance(string name)
    {
      return base.CreateNonPublicInstance(name);
    }

    protected override IEnumerable ContainedList
    {
      get { return null; }
    }

    protected override void OnLoad(ISerializationInfo content)
    {
      base.OnLoad(content);

      // Flags reset before loading so a file without a "Flags" entry gives the default flags, with
      // standalone use allowed.
      _flags = ViewFlags.None;

      if (content.HasProperty("Name"))
      {
        Name = content.GetPropertyAsString("Name");
      }

      if (content.HasProperty("DisplayName"))
      {
        DisplayName = content.GetPropertyAsString("DisplayName");
      }

      if (content.HasProperty("Description"))
      {
        Description = content.GetPropertyAsString("Description");
      }

      if (content.HasProperty("ViewType"))
      {
        Type = EnumParser<ViewType>.Parse(content.GetPropertyAsString("ViewType"), true);
      }

      if (content.HasProperty("Flags"))
      {
        _flags = (ViewFlags)content.GetPropertyAsInteger("Flags");
      }

      if (content.HasProperty("Sources"))
      {
        content.GetListProperty("Sources", Sources);
      }

      if (content.HasProperty("Controls"))
      {
        content.GetListProperty("Controls", Controls);
      }

      if (content.HasProperty("Parameters"))
      {
        content.GetListProperty("Parameters", Parameters);
      }

      if (content.HasProperty("Expressions"))
      {
        content.GetListProperty("Expressions", Expressions);
      }

      if (content.HasProperty("Events"))
      {
        content.GetListProperty("Events", Events);
      }

      if (content.HasProperty("ValidationGroups"))
      {
        content.GetListProperty("ValidationGroups", ValidationGroups);
      }

      if (content.HasProperty("States"))
      {
        content.GetListProperty("States", States);
      }

      if (content.HasProperty("Canvas"))
      {
        // The canvas is set from the loaded object rather than read into the current one, and this
        // raises a change notice.
        Canvas = (Canvas)content.GetPropertyAsPersistableObject("Canvas");
      }

      if (content.HasProperty("Translations"))
      {
        content.GetListProperty("Translations", Translations);
      }
    }

    protected override void OnSave(ISerializationInfo content)
    {
      base.OnSave(content);

      if (!String.IsNullOrEmpty(Name))
      {
        content.SetProperty("Name", Name);
      }

      if (!String.IsNullOrEmpty(DisplayName))
      {
        content.SetProperty("DisplayName", DisplayName);
      }

      if (!String.IsNullOrEmpty(Description))
      {
        content.SetProperty("Description", Description, true);
      }

      content.SetProperty("ViewType", (int)Type);

      // No flags means the default flags, so nothing is written; OnLoad reads a missing entry as
      // no flags.
      if (_flags != ViewFlags.None)
      {
        content.SetProperty("Flags", (int)_flags);
      }

      if (_sources != null && _sources.Count > 0)
      {
        content.SetListProperty("Sources", Sources);
      }

      // Note: We only save the primitive properties (those not from Base objects)
      // We do not save the values from base components.
      if (_controls != null && _controls.Count > 0)
      {
        content.SetListProperty("Controls", Controls);
      }

      if (_parameters != null && _parameters.Count > 0)
      {
        content.SetListProperty("Parameters", Parameters);
      }

      if (_expressions != null && _expressions.Count > 0)
      {
        content.SetListProperty("Expressions", Expressions);
      }

      if (_validationGroups != null && _validationGroups.Count > 0)
      {
        content.SetListProperty("ValidationGroups", ValidationGroups);
      }

      if (_states != null && _states.Count > 0)
      {
        content.SetListProperty("States", States);
      }

      if (_canvas != null)
      {
        content.SetProperty("Canvas", Canvas);
      }

      if (_translations != null && _translations.Count > 0)
      {
        content.SetListProperty("Translations", Translations);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (!IsDisposed)
      {
        if (disposing)
        {
          if (_controls != null)
          {
            _controls.Dispose();
          }

          if (_expressions != null)
          {
            _expressions.Dispose();
          }

          if (_sources != null)
          {
            _sources.Dispose();
          }

          if (_states != null)
          {
            _states.Dispose();
          }

          if (_resourceStrings != null)
          {
            _resourceStrings.Dispose();
          }

          if (_canvas != null)
          {
            _canvas.Dispose();
          }

          if (_validationGroups != null)
          {
            _validationGroups.Dispose();
          }

          if (_translations != null)
          {
            _translations.Dispose();
          }
        }

        // The collection fields are set to null so that no disposed object stays reachable.
        _name = null;
        _validationGroups = null;
        _canvas = null;
        _resourceStrings = null;
        _states = null;
        _sources = null;
        _expressions = null;
        _controls = null;
      }

      base.Dispose(disposing);
    }

    #endregion

    #region IEventSource Members

    Guid IEventSource.SourceID
    {
      get { return Guid; }
    }

    EventSourceType IEventSource.SourceType
    {
      get { return EventSourceType.View; }
    }

    #endregion

    #region IProjectItem Members

    private IEngineProxy BuildLogger { get; set; }

    DeploymentResults IProjectFileContent.Compile()
    {
      return new DeploymentResults();
    }

    bool IProjectFileContent.ContainedByProjectFile
    {
      // This is true only when no project file holds the view.
      get { return ((IProjectFileContent)this).ProjectFile == null; }
    }

    void IProjectFileContent.Delete()
    {
    }

    void IProjectFileContent.ExcludedChanged(bool excluded)
    {
    }

    string IProjectFileContent.FileName
    {
      get
      {
        if (((IProjectFileContent)this).ProjectFile != null)
        {
          return ((IProjectFileContent)this).ProjectFile.FileName;
        }

        // A view outside a project still gets a file name made from its Name; an unnamed one gets
        // an empty string.
        if (!String.IsNullOrEmpty(Name))
        {
          return Name + FILE_EXTENSION;
        }

        return string.Empty;
      }
    }
    IProjectFolder IProjectFileContent.Folder
    {
      get
      {
        if (((IProjectFileContent)this).ProjectFile != null)
        {
          return ((IProjectFileContent)this).ProjectFile.ParentFolder;
        }

        return null;
      }
    }

    string IProjectFileContent.FolderPath
    {
      get
      {
        if (((IProjectFileContent)this).ProjectFile != null)
        {
          return ((IProjectFileContent)this).ProjectFile.FolderPath;
        }

        return null;
      }
    }

    string IProjectFileContent.FullFileName
    {
      get
      {
        if (((IProjectFileContent)this).ProjectFile != null)
        {
          return ((IProjectFileContent)this).ProjectFile.FullFileName;
        }

        return null;
      }
    }

    string IProjectFileContent.Name
    {
      get
      {
        if (((IProjectFileContent)this).ProjectFile != null)
        {
          return Path.GetFileNameWithoutExtension(((IProjectFileContent)this).ProjectFile.FileName);
        }

        return Name;
      }
      set
      {
        // While in a project the file is renamed together with the view so the file name follows
        // the view name.
        if (((IProjectFileContent)this).ProjectFile != null)
        {
          // rename the file to maintain unique file names
          Name = value;
          ((IProjectFileContent)this).ProjectFile.FileName = value + FILE_EXTENSION;
        }
        else
        {
          Name = value;
        }
      }
    }

    IBuildProject IProjectFileContent.Project
    {
      get
      {
        if (((IProjectFileContent)this).ProjectFile != null)
        {
          return ((IProjectFileContent)this).ProjectFile.Project;
        }

        return null;
      }
    }

    IProjectFile IProjectFileContent.ProjectFile
    {
      get { return Container as IProjectFile; }
      set { Container = value as PersistableContainerObject; }
    }

    void IProjectFileContent.Save()
    {
      ((IProjectFileContent)this).SaveAs(Path.Combine(((IProjectFileContent)this).FolderPath, ((IProjectFileContent)this).FileName));
    }

    void IProjectFileContent.Save(TextWriter writer)
    {
      using (SerializationInfoProvider provider = new SerializationInfoProvider { IncludeVersion = true })
      {
        provider.Save(this, writer, false);
        // Marks the view saved after it has been written.
        SetModified(false); // IProjectFileContent.SaveAs has no way to save the category so modified will be true
      }
    }

    void IProjectFileContent.SaveAs(string fileName)
    {
      if (String.IsNullOrEmpty(fileName))
      {
        throw new ArgumentNullException("fileName");
      }

      // Use the DocumentService to save the file if it is open
      IDocumentService documentService = ((IServiceProvider)this).GetService(typeof(IDocumentService)) as IDocumentService;
      // An open editor window is saved through the document service so the file on disk matches
      // the editor.
      if (documentService != null && documentService.IsWindowOpen(fileName))
      {
        documentService.SaveWindow(fileName);
      }
      else
      {
        using (StreamWriter writer = new StreamWriter(fileName, false, Encoding.UTF8))
        {
          ((IProjectFileContent)this).Save(writer);
        }
      }
    }

    void IProjectFileContent.SetOutputLogger(IEngineProxy logger)
    {
      BuildLogger = logger;
    }

    /// <summary>
    /// The site is tried first, then the owning project; with neither, no service can be found.
    /// </summary>
    object IServiceProvider.GetService(Type serviceType)
    {
      // If we have a site just use that
      if (Site != null)
      {
        return Site.GetService(serviceType);
      }

      // If this view is contained by a project just use that
      IBuildProject project = ((IProjectFileContent)this).Project;
      if (project != null)
      {
        return ((IServiceProvider)project).GetService(serviceType);
      }

      // Fall back to null
      return null;
    }

    #endregion

    #region IDeploymentContainer Members

    void IDeploymentContainer.CreateDeploymentPackage(DeploymentPackage package)
    {
      ((IDeployable)this).PrepareForDeployment(package);
    }

    DeploymentPackage IDeploymentContainer.CreateDeploymentPackage()
    {
      DeploymentPackage package = new DeploymentPackage();
      ((IDeploymentContainer)this).CreateDeploymentPackage(package);
      return package;
    }

    DeploymentResults IDeploymentContainer.Deploy(DeploymentPackage package)
    {
      // A package with no environments gets a "Default" environment that is also selected, so
      // Execute has a target.
      if (package.Environments.Count == 0)
      {
        DeploymentEnvironment jenv = package.AddEnvironment("Default");
        package.SelectedEnvironment = jenv.Name;
      }

      return package.Execute(BuildLogger);
    }

    DeploymentResults IDeploymentContainer.Deploy()
    {
      DeploymentPackage package = ((IDeploymentContainer)this).CreateDeploymentPackage();
      return ((IDeploymentContainer)this).Deploy(package);
    }

    #endregion

    #region IDeployable Members

    void IDeployable.PrepareForDeployment(DeploymentPackage package)
    {
      DeploymentTarget target = null;
      string targetName = Resources.DeploymentViewsTargetName;
      // Target and task are shared by name, so preparing several views for one package adds one
      // target and one task, plus one resource per view.
      if (!package.Targets.Contains(targetName))
      {
        target = new DeploymentTarget(this);
        target.Text = targetName;
        target.Description = Resources.DeploymentViewsTargetDescription;
        target.ExecutionOrder = 15;

        package.Targets.Add(target);
      }
      else
      {
        target = package.Targets[targetName];
      }

      DeploymentTask task = null;
      string taskName = Resources.DeploymentViewsTaskName;
      if (!target.Tasks.Contains(taskName))
      {
        task = new DeploymentTask();
        task.Text = taskName;
        task.Description = Resources.DeploymentViewsTaskDescription;
        task.AssemblyFile = Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Forms.DeploymentTasks.dll");
        task.Type = "SourceCode.Forms.DeploymentTasks.DeployViewsTask";
        task.ExecutionOrder = 15;

        target.Tasks.Add(task);
      }
      else
      {
        task = target.Tasks[taskName];
      }

      package.Resources.Add(new DeploymentPackageResource(View.COLLECTION_NODE_NAME, Name, ToXml()));

      package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.HostClientAPI.dll")));
      package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.Forms.Management.dll")));
    }

    #endregion

    #region IValidationContainer methods

    protected override ValidationErrorCollection Validate()
    {
      if (IsDisposed)
      {
        throw new ObjectDisposedException(GetType().FullName);
      }

      ValidationErrorCollection errors = base.Validate();
      if (Guid.Equals(Guid.Empty))
      {
        errors.Add(new ValidationError(Resources.ValidationViewGuidNullOrEmpty, false, this, "ValidationViewGuidNullOrEmpty"));
      }

      if (string.IsNullOrEmpty(Name))
      {
        errors.Add(new ValidationError(Resources.ValidationViewNameNullOrEmpty, false, this, "ValidationViewNameNullOrEmpty"));
      }

      // We only want to validate the datasources on non-content views
      if (Type != ViewType.Content)
      {
        int primaryCount = 0;
        foreach (Source source in Sources)
        {
          if (source.IsPrimary)
          {
            ++primaryCount;
          }
        }

        // Check that there's only one Primary source
        if (primaryCount > 1)
        {
          errors.Add(new ValidationError(Resources.ValidationViewHasMoreThanOnePrimarySource, false, this, "ValidationViewHasMoreThanOnePrimarySource"));
        }

        // Check that there's atleast one Primary source
        if (primaryCount < 1)
        {
          errors.Add(new ValidationError(Resources.ValidationViewHasNoPrimarySource, false, this, "ValidationViewHasNoPrimarySource"));
        }

        // Check that we have any controls
        if (Controls.Count.Equals(0))
        {
          // The true flag separates this error from the others, which pass false.
          errors.Add(new ValidationError(Resources.ValidationViewHasNoControls, true, this, "ValidationViewHasNoControls"));
        }
      }

      return errors;
    }

    /// <summary>
    /// Occurs when attempting to repair a validation error.
    /// </summary>
    event EventHandler<RepairValidationErrorEventArgs> IRepairValidationError.RepairError
    {
      add { _repairError += value; }
      remove { _repairError -= value; }
    }

    /// <summary>
    /// The owner of the error is selected in the designer before handlers run; the return value
    /// says whether any handler marked the error handled.
    /// </summary>
    bool IRepairValidationError.RepairValidationError(ValidationError error)
    {
      if (Site != null)
      {
        ISelectionService selectionService = Site.GetService(typeof(ISelectionService)) as ISelectionService;
        if (selectionService != null)
        {
          selectionService.SetSelectedComponents(new object[] { error.Owner });
        }
      }

      var eventArgs = new RepairValidationErrorEventArgs(error);
      if (_repairError != null)
      {
        _repairError(this, eventArgs);
      }
      return eventArgs.Handled;
    }
    #endregion

    #region Cloning

    /// <summary>
    /// Each child holding Guids is asked to remap them after a clone; the children are called in
    /// the order the collections were copied.
    /// </summary>
    internal override void UpdateClonedGuids()
    {
      if (_controls != null)
      {
        foreach (Control control in _controls)
        {
          control.UpdateClonedGuids();
        }
      }

      if (_sources != null)
      {
        foreach (Source source in _sources)
        {
          source.UpdateClonedGuids();
        }
      }

      if(_canvas != null)
      {
        _canvas.UpdateClonedGuids();
      }

      if (_expressions != null)
      {
        foreach (ControlExpression expression in _expressions)
        {
          // decypher which new guid this was before and update it
          expression.UpdateClonedGuids();
        }
      }

      if (_validationGroups != null)
      {
        foreach (ValidationGroup validationGroup in ValidationGroups)
        {
          // decypher which new guid this was before and update it
          validationGroup.UpdateClonedGuids();
        }
      }

      if (_states != null)
      {
        foreach (State state in _states)
        {
          // decypher which new guid this was before and update it
          state.UpdateClonedGuids();
        }
      }
    }

    /// <summary>
    /// Clone works by changing this view's Guid for the length of the call, so the base clone and
    /// the child clones pick up the new Guid; this view's Guid is then reset from ControlGuid at
    /// the end.
    /// </summary>
    public override T Clone<T>()
    {
      // after the clone, we change the new objects guid since they belong to the new view
      Guid = Guid.NewGuid();

      // pass the originals guid to the new object
      var clone = base.Clone<View>();

      // Clone the custom data
      clone._flags = _flags;
      clone._type = _type;
      clone._name = _name;

      // Clone the controls
      if (_controls != null)
      {
        clone.Controls.Clear();
        foreach (Control control in _controls)
        {
          // If the origin control's Guid is the same as the origin View's control Guid, clone with the new clone Guid.
          var cloneControl = (control.Guid.Equals(ControlGuid)) ? control.Clone<Control>(clone.Guid) : control.Clone<Control>();
          clone.Controls.Add(cloneControl);
        }
        // Runs after all controls are added, so the clone's control Guid can be mapped from the
        // original ControlGuid onto the cloned controls.
        clone.SetClonedControlGuid(ControlGuid);
      }
      else
      {
        // With no controls there is nothing to map, so the clone's ControlGuid just follows its
        // own Guid.
        clone.ControlGuid = clone.Guid;
      }

      // Clone the sources
      if (_sources != null)
      {
        clone.Sources.Clear();
        foreach (Source source in _sources)
        {
          clone.Sources.Add(source.Clone<Source>());
        }
      }
      
      // Clone the Layout
      if(_canvas != null)
      {
        clone.Canvas = _canvas.Clone<Canvas>();
      }

      // Clone the expressions
      if (_expressions != null)
      {
        clone.Expressions.Clear();
        foreach (ControlExpression expression in _expressions)
        {
          clone.Expressions.Add(expression.Clone<ControlExpression>());
        }
      }

      // Clone the parameters
      if (_parameters != null)
      {
        clone.Parameters.Clear();
        foreach (ViewParameter parameter in Parameters)
        {
          clone.Parameters.Add(parameter.Clone<ViewParameter>());
        }
      }
      
      // Clone the ValidationGroups
      if (_validationGroups != null)
      {
        clone.ValidationGroups.Clear();
        foreach (ValidationGroup validationGroup in ValidationGroups)
        {
          clone.ValidationGroups.Add(validationGroup.Clone<ValidationGroup>());
        }
      }

      // Clone the States
      if (_states != null)
      {
        clone.States.Clear();
        foreach (State state in _states)
        {
          clone.States.Add(state.Clone<State>());
        }
      }

      // Clone the resource strings
      if (_resourceStrings != null)
      {
        clone.ResourceStrings.Clear();
        foreach (PersistableObjectDictionaryEntry entry in _resourceStrings)
        {
          ResourceStrings value = (ResourceStrings)entry.Value;
          clone.ResourceStrings.Add(value.Culture, value.Clone<ResourceStrings>());
        }
      }

      // Clone the translations
      if (_translations != null)
      {
        clone.Translations.Clear();
        foreach (Translation translation in Translations)
        {
          clone.Translations.Add(translation.Clone<Translation>());
        }
      }

      // Must run after every collection has been copied, because the child objects resolve
      // references to Guids that are only final once all clones exist.
      clone.UpdateClonedGuids();

      // Change the View Guid back to the originals
      Guid = ControlGuid;
      return clone as T;
    }

    #endregion

  }
}
