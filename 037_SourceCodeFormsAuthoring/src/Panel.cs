/*
 * Models one panel of a form: a name, a layout kind, a per-culture display name and a set of areas
 * that is created on first use. It persists itself in two ways: through OnLoad/OnSave with an
 * ISerializationInfo, and through ReadXml/WriteXml using attributes and child elements, which
 * PanelCollection calls for each Panel element. The display name lives in a
 * ResourceStringsCollection keyed by the current UI culture, so reading and writing it depends on
 * the calling thread's culture. Clone copies the layout, name, areas and resource strings into a
 * new panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Xml;
using System.Resources;

using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Serialization;
using SourceCode.Forms.Authoring.Properties;

namespace SourceCode.Forms.Authoring
{
  public sealed class Panel : BaseControlObject
  {
    #region Internal Constants

    internal const string COLLECTION_NODE_NAME = "Panels";
    internal const string ITEM_NODE_NAME = "Panel";

    #endregion

    #region Private Fields

    private PanelLayout _layout = default(PanelLayout);
    /// <summary>
    /// _areas and _resourceStrings stay null until first use; saving and XML writing test these
    /// fields directly, so writing a panel does not create them.
    /// </summary>
    private AreaCollection _areas = null;
    private ResourceStringsCollection _resourceStrings;
    private string _name;
    #endregion

    #region Public Constructors

    /// <summary>
    /// Leaves every field at its default; PanelCollection.ReadXml uses it before the XML fills the
    /// panel in.
    /// </summary>
    public Panel()
    {
    }

    public Panel(string name)
      : this(name, PanelLayout.Rows)
    {
    }

    public Panel(string name, string displayName)
      : this(name, displayName, PanelLayout.Rows)
    {
    }

    /// <summary>
    /// Rejects a null or empty name, so every panel built through a named constructor starts with a
    /// non-empty Name.
    /// </summary>
    public Panel(string name, PanelLayout layout)
    {
      if (name == null)
        throw new ArgumentNullException(String.Format(CultureInfo.InvariantCulture, Resources.ErrorArgumentNull, "name"));
      if (name.Length == 0)
        throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, Resources.ErrorArgumentEmpty, "name"));

      Name = name;
      Layout = layout;

      // Runs after the setters so that the new panel is left in an unmodified state.
      SetModified(false);
    }

    public Panel(string name, string displayName, PanelLayout layout)
      : this(name, layout)
    {
      DisplayName = displayName;

      // Repeated because the DisplayName setter runs after the chained constructor has already
      // reset the state.
      SetModified(false);
    }

    #endregion

    #region Public Properties

    public PanelLayout Layout
    {
      get { return _layout; }
      set { OnNotifyPropertyChanged("Layout", ref _layout, value); }
    }

    public string Name
    {
      get { return _name; }
      set { OnNotifyPropertyChanged<string>("Name", ref _name, value); }
    }

    public string DisplayName
    {
      // Keyed by the current UI culture name, so the value returned depends on the calling
      // thread's culture.
      get { return ResourceStrings[Thread.CurrentThread.CurrentUICulture.Name, "DisplayName"]; }
      set
      {
        ResourceStrings[Thread.CurrentThread.CurrentUICulture.Name, "DisplayName"] = value;
      }
    }

    public Form Form
    {
      // Null when there is no container or the container is not a Form.
      get { return Container as Form; }
    }

    public AreaCollection Areas
    {
      get
      {
        if (IsDisposed)
          throw new ObjectDisposedException(GetType().FullName);

        // Created on first access; any access after disposal throws.
        if (_areas == null)
          _areas = new AreaCollection(this);

        return _areas;
      }
    }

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

    protected override IEnumerable ContainedList
    {
      get
      {
        // Gives the owning form's Panels collection, or null when the panel is not inside a Form.
        if (Container != null && Container is SourceCode.Forms.Authoring.Form)
          return (Container as SourceCode.Forms.Authoring.Form).Panels;
        return null;
      }
    }

    #region Public methods

    protected override void OnLoad(ISerializationInfo content)
    {
      base.OnLoad(content);

      if (content.HasProperty("Name"))
        Name = content.GetPropertyAsString("Name");

      if (content.HasProperty("DisplayName"))
        DisplayName = content.GetPropertyAsString("DisplayName");

      // Properties missing from content keep their current values; the layout text is parsed with
      // the true flag passed to EnumParser.
      if (content.HasProperty("PanelLayout"))
        Layout = EnumParser<PanelLayout>.Parse(content.GetPropertyAsString("PanelLayout"), true);

      // Going through Areas creates the collection if needed before the stored list fills it.
      if (content.HasProperty("Areas"))
        content.GetListProperty("Areas", Areas);
    }

    protected override void OnSave(ISerializationInfo content)
    {
      base.OnSave(content);

      // Name and DisplayName are skipped when null or empty, while PanelLayout is always written.
      if (!String.IsNullOrEmpty(Name))
        content.SetProperty("Name", Name);

      if (!String.IsNullOrEmpty(DisplayName))
        content.SetProperty("DisplayName", DisplayName);

      content.SetProperty("PanelLayout", Layout.ToString());

      // Tests the field rather than the property, so saving a panel whose areas were never touched
      // does not create an empty collection.
      if (_areas != null && _areas.Count > 0)
        content.SetListProperty("Areas", Areas);
    }

    protected override void Dispose(bool disposing)
    {
      if (!IsDisposed)
      {
        if (disposing)
        {
          // dispose all managed resources
          if (_areas != null)
            _areas.Dispose();
          if (_resourceStrings != null)
            _resourceStrings.Dispose();
        }

        // The fields are cleared even when disposing is false, and base.Dispose runs in every
        // case.
        _name = null;
        _resourceStrings = null;
        _areas = null;
      }
      base.Dispose(disposing);
    }

    #endregion

    #region Internal Methods

    internal void ReadXml(XmlReader reader)
    {
      if (IsDisposed)
        throw new ObjectDisposedException(GetType().FullName);

      if (reader == null)
        throw new ArgumentNullException("reader");

      // Attributes are read first and the reader is then returned to the element, since
      // ReadStartElement must start from the element node.
      if (reader.HasAttributes)
      {
        reader.MoveToFirstAttribute();

        do
        {
          switch (reader.Name)
          {
            case "ID":
              // The ID attribute fills ControlGuid; unrecognised attributes go to
              // ReadXmlAttribute.
              ControlGuid = new Guid(reader.Value);
              break;
            case "DisplayName":
              DisplayName = reader.Value;
              break;
            case "Layout":
              // Assigned straight to the field, so the Layout setter's change notification is not
              // raised.
              _layout = EnumParser<PanelLayout>.Parse(reader.Value, true);
              break;
            default:
              ReadXmlAttribute(reader);
              break;
          }
        } while (reader.MoveToNextAttribute());

        reader.MoveToElement();
      }

      // The element's own name is captured so that the loop below stops only at an end element
      // with that same name.
      var atrElementName = reader.Name;

      bool empty = reader.IsEmptyElement;
      reader.ReadStartElement();
      if (empty)
        return;

      // Read sub elements.
      while ((reader.NodeType != XmlNodeType.EndElement) || reader.Name.Equals(atrElementName) == false)
      {
        switch (reader.Name)
        {
          case "Name":
            _name = reader.ReadElementString();
            break;
          case "DisplayName":
            DisplayName = reader.ReadElementString();
            break;
          case "Areas":
            // A new AreaCollection replaces any earlier one, and its ReadXml consumes the whole
            // Areas element.
            _areas = new AreaCollection(this);
            _areas.ReadXml(reader);
            break;
          default:
            reader.Skip();
            break;
        }
      }
      reader.ReadEndElement();
    }

    internal void WriteXml(XmlWriter writer)
    {
      if (IsDisposed)
        throw new ObjectDisposedException(GetType().FullName);

      if (writer == null)
        throw new ArgumentNullException("writer");

      // Atttributes
      writer.WriteAttributeString("ID", Guid.ToString());
      if (DisplayName != null)
        writer.WriteAttributeString("DisplayName", DisplayName);
      // Layout is always written; DisplayName appears as an attribute when non-null and again as
      // an element when non-empty.
      writer.WriteAttributeString("Layout", _layout.ToString());


      WriteXmlAttributes(writer);

      // Elements.
      if (!String.IsNullOrEmpty(_name))
        writer.WriteElementString("Name", _name);
      if (!String.IsNullOrEmpty(DisplayName))
        writer.WriteElementString("DisplayName", DisplayName);

      // The Areas element is written only when areas exist and are non-empty, matching the Areas
      // case in ReadXml.
      if (_areas != null && _areas.Count > 0)
      {
        writer.WriteStartElement("Areas");
        _areas.WriteXml(writer);
        writer.WriteEndElement();
      }
    }

    #endregion

    #region Protected Methods

    protected override ValidationErrorCollection Validate()
    {
      if (IsDisposed)
        throw new ObjectDisposedException(GetType().FullName);

      ValidationErrorCollection errors = base.Validate();

      if (Guid.Equals(Guid.Empty))
        errors.Add(new ValidationError(Resources.ValidationPanelGuidNullOrEmpty, false, this, "ValidationPanelGuidNullOrEmpty"));
      if (String.IsNullOrEmpty(Name))
        errors.Add(new ValidationError(Resources.ValidationPanelNameNullOrEmpty, false, this, "ValidationPanelNameNullOrEmpty"));
      // Reading Areas here creates the collection if it was null; an empty panel produces this
      // error with true as its second argument.
      if (Areas.Count == 0)
        errors.Add(new ValidationError(Resources.ValidationPanelHasNoAreas, true, this, "ValidationPanelHasNoAreas"));

      return errors;
    }

    #endregion

    /// <summary>
    /// Only areas are forwarded; a panel whose areas were never created has nothing to update.
    /// </summary>
    internal override void UpdateClonedGuids()
    {

      // update the areas.
      if (_areas != null)
        foreach (Area area in _areas)
          area.UpdateClonedGuids();

    }

    public override T Clone<T>()
    {
      // keep a nwe GUID.
      this.Guid = Guid.NewGuid();

      Panel result = base.Clone<Panel>();

      result._layout = _layout;
      result._name = _name;

      // The source's ControlGuid is handed to the clone through SetClonedControlGuid.
      result.SetClonedControlGuid(ControlGuid);

      // clone areas.
      if (_areas != null)
      {
        // Areas are cloned one by one, so the clone holds its own Area objects and not the
        // source's.
        result.Areas.Clear();
        foreach (Area area in _areas)
          result.Areas.Add(area.Clone<Area>());
      }

      // clone resource strings.
      if (_resourceStrings != null)
      {
        result.ResourceStrings.Clear();
        foreach (PersistableObjectDictionaryEntry de in _resourceStrings)
        {
          ResourceStrings r = (ResourceStrings)de.Value;
          // Each culture's entry is cloned and added again under the same culture key.
          result.ResourceStrings.Add(r.Culture, r.Clone<ResourceStrings>());
        }
      }

      Guid = ControlGuid;
      return result as T;
    }
  }
}
