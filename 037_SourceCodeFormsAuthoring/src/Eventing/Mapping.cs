/*
 * Holds one source-to-target mapping of an eventing action and moves it between memory and two
 * persisted forms. Its data is source and target identifiers, paths and types, an optional source
 * value, and display names kept per culture. OnLoad and OnSave go through the framework's
 * ISerializationInfo, while ReadXml and WriteXml handle the attributes and child element of the
 * XML element that MappingCollection writes for each item. Display names live in a lazily created
 * ResourceStringsCollection rather than in fields. When a mapping is cloned with new Guids,
 * UpdateGuids replaces each stored reference with the Guid of the matching cloned object.
 * UpdateClonedGuids first does the same inside the nested source mappings held as XML in the
 * source value.
 */
using System;
using System.Globalization;
using System.Xml;

using SourceCode.Framework;
using SourceCode.Framework.Serialization;
using SourceCode.Framework.Data;
using SourceCode.Forms.Authoring.Properties;
using sscf = SourceCode.Forms.Authoring;

namespace SourceCode.Forms.Authoring.Eventing
{
  /// <summary>
  /// Represents a parameter to a view
  /// </summary>
  public sealed class Mapping
    : BaseObject, ISource<MappingSourceType>, ITarget<MappingTargetType>
  {
    #region Private Fields

    /// <summary>
    /// Source-side references; the three source Guids are persisted only when the source ID is
    /// non-empty and the Guid itself is not Guid.Empty (see OnSave and WriteXml).
    /// </summary>
    private Guid _sourceSubFormGuid;
    private Guid _sourceInstanceGuid;
    private Guid _sourceSubFormInstanceGuid;
    /// <summary>
    /// Held as a string; UpdateGuids remaps it only when it parses as a Guid.
    /// </summary>
    private string _sourceID;
    private string _sourceName;
    /// <summary>
    /// Raw XML fragment: ReadXml fills it with ReadInnerXml, WriteXml emits it with WriteRaw, and
    /// UpdateClonedGuids parses it as a SourceMappingCollection.
    /// </summary>
    private string _sourceValue;
    private MappingSourceType _sourceType;
    private string _sourcePath;
    private string _sourcePathName;

    /// <summary>
    /// Target-side references, persisted on the same rule as the source side: only with a non-empty
    /// target ID and a non-empty Guid.
    /// </summary>
    private Guid _targetSubFormGuid;
    private Guid _targetInstanceGuid;
    private Guid _targetSubFormInstanceGuid;
    private string _targetID;
    private string _targetName;
    private string _targetPathType;
    private MappingTargetType _targetType;
    private string _targetPath;
    private string _targetPathName;

    private bool _isRequired;

    /// <summary>
    /// Scratch collection, filled only inside UpdateClonedGuids from the source value and turned
    /// back into XML there.
    /// </summary>
    private sscf.Eventing.SourceMappingCollection _sourceMappings;
    /// <summary>
    /// Created on first use by the ResourceStrings property; holds the display names for each
    /// culture.
    /// </summary>
    private sscf.ResourceStringsCollection _resourceStrings;
    
    #endregion Private Fields

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="Mapping"/> class.
    /// </summary>
    public Mapping()
    {
    }

    #endregion Constructors

    #region Public Properties

    /// <summary>
    /// The guid of the source sub form.
    /// </summary>
    /// <value>The source sub form guid.</value>
    public Guid SourceSubFormGuid
    {
      get { return _sourceSubFormGuid; }
      // Setters pass the backing field by reference to OnNotifyPropertyChanged. ReadXml and Clone
      // assign the fields directly and so do not go through this path.
      set { OnNotifyPropertyChanged("SourceSubFormGuid", ref _sourceSubFormGuid, value); }
    }

    /// <summary>
    /// The configuration guid of the source control.
    /// </summary>
    /// <value>The source instance guid.</value>
    public Guid SourceInstanceGuid
    {
      get { return _sourceInstanceGuid; }
      set { OnNotifyPropertyChanged("SourceInstanceGuid", ref _sourceInstanceGuid, value); }
    }

    /// <summary>
    /// The configuration guid of the source sub form object.
    /// </summary>
    /// <value>The source sub form instance guid.</value>
    public Guid SourceSubFormInstanceGuid
    {
      get { return _sourceSubFormInstanceGuid; }
      set { OnNotifyPropertyChanged("SourceSubFormInstanceGuid", ref _sourceSubFormInstanceGuid, value); }
    }
    
    /// <summary>
    /// Gets or sets the source ID
    /// </summary>
    public string SourceID
    {
      get { return _sourceID; }
      set { OnNotifyPropertyChanged("SourceID", ref _sourceID, value); }
    }

    /// <summary>
    /// Gets or sets the source name
    /// </summary>
    public string SourceName
    {
      get { return _sourceName; }
      set { OnNotifyPropertyChanged("SourceName", ref _sourceName, value); }
    }

    /// <summary>
    /// Gets or sets the source display name
    /// </summary>
    public string SourceDisplayName
    {
      // Stored in ResourceStrings under the current UI culture's name (for example "en-US") and
      // the key "SourceDisplayName", so each culture keeps its own text instead of sharing a
      // field.
      get { return ResourceStrings[CultureInfo.CurrentUICulture.Name, "SourceDisplayName"]; }
      set { ResourceStrings[CultureInfo.CurrentUICulture.Name, "SourceDisplayName"] = value; }
    }

    /// <summary>
    /// Gets or sets the source value
    /// </summary>
    public string SourceValue
    {
      get { return _sourceValue; }
      set { OnNotifyPropertyChanged("SourceValue", ref _sourceValue, value); }
    }

    /// <summary>
    /// Gets or sets the type of the data source
    /// </summary>
    public MappingSourceType SourceType
    {
      get { return _sourceType; }
      set { OnNotifyPropertyChanged("SourceType", ref _sourceType, value); }
    }

    /// <summary>
    /// Gets or sets the path to the source item
    /// </summary>
    public string SourcePath
    {
      get { return _sourcePath; }
      set { OnNotifyPropertyChanged("SourcePath", ref _sourcePath, value); }
    }

    /// <summary>
    /// Gets or sets the name of the source path
    /// </summary>
    public string SourcePathName
    {
      get { return _sourcePathName; }
      set { OnNotifyPropertyChanged("SourcePathName", ref _sourcePathName, value); }
    }

    /// <summary>
    /// Gets or sets the source path display name
    /// </summary>
    public string SourcePathDisplayName
    {
      get { return ResourceStrings[CultureInfo.CurrentUICulture.Name, "SourcePathDisplayName"]; }
      set { ResourceStrings[CultureInfo.CurrentUICulture.Name, "SourcePathDisplayName"] = value; }
    }

    /// <summary>
    /// Gets the guid of the target sub form
    /// </summary>
    public Guid TargetSubFormGuid
    {
      get { return _targetSubFormGuid; }
      set { OnNotifyPropertyChanged("TargetSubFormGuid", ref _targetSubFormGuid, value); }
    }

    /// <summary>
    /// Gets the guid of the target instance
    /// </summary>
    public Guid TargetInstanceGuid
    {
      get { return _targetInstanceGuid; }
      set { OnNotifyPropertyChanged("TargetInstanceGuid", ref _targetInstanceGuid, value); }
    }

    /// <summary>
    /// Gets the guid of the target sub form instance
    /// </summary>
    public Guid TargetSubFormInstanceGuid
    {
      get { return _targetSubFormInstanceGuid; }
      set { OnNotifyPropertyChanged("TargetSubFormInstanceGuid", ref _targetSubFormInstanceGuid, value); }
    }

    /// <summary>
    /// Gets or sets the target ID
    /// </summary>
    public string TargetID
    {
      get { return _targetID; }
      set { OnNotifyPropertyChanged("TargetID", ref _targetID, value); }
    }

    /// <summary>
    /// Gets or sets the target name of the Mapping
    /// </summary>
    public string TargetName
    {
      get { return _targetName; }
      set { OnNotifyPropertyChanged("TargetName", ref _targetName, value); }
    }

    /// <summary>
    /// Gets or sets the target display name of the Mapping
    /// </summary>
    public string TargetDisplayName
    {
      get { return ResourceStrings[CultureInfo.CurrentUICulture.Name, "TargetDisplayName"]; }
      set { ResourceStrings[CultureInfo.CurrentUICulture.Name, "TargetDisplayName"] = value; }
    }

    /// <summary>
    /// Gets or sets the target type
    /// </summary>
    public MappingTargetType TargetType
    {
      get { return _targetType; }
      set { OnNotifyPropertyChanged("TargetType", ref _targetType, value); }
    }

    /// <summary>
    /// Gets or sets the target Path of the Mapping
    /// </summary>
    public string TargetPath
    {
      get { return _targetPath; }
      set { OnNotifyPropertyChanged("TargetPath", ref _targetPath, value); }
    }

    /// <summary>
    /// Gets or sets the target Path Name of the Mapping
    /// </summary>
    public string TargetPathName
    {
      get { return _targetPathName; }
      set { OnNotifyPropertyChanged("TargetPathName", ref _targetPathName, value); }
    }

    /// <summary>
    /// Gets or sets the target Path display name of the Mapping
    /// </summary>
    public string TargetPathDisplayName
    {
      get { return ResourceStrings[CultureInfo.CurrentUICulture.Name, "TargetPathDisplayName"]; }
      set { ResourceStrings[CultureInfo.CurrentUICulture.Name, "TargetPathDisplayName"] = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this Mapping is required.
    /// </summary>
    public bool IsRequired
    {
      get { return _isRequired; }
      set { OnNotifyPropertyChanged("IsRequired", ref _isRequired, value); }
    }

    /// <summary>
    /// Gets the action, parent of the parameter as an object
    /// </summary>
    public Action Action
    {
      // Null when the container is not an Action or there is no container.
      get { return this.Container as Action; }
    }

    /// <summary>
    /// Gets or sets the target Path Type of the Mapping
    /// </summary>
    public string TargetPathType
    {
      get { return _targetPathType; }
      set { OnNotifyPropertyChanged("TargetPathType", ref _targetPathType, value); }
    }
    #endregion Public Properties

    #region Internal Properties

    /// <summary>
    /// Lazily creates the per-culture string store that backs every *DisplayName property.
    /// </summary>
    internal sscf.ResourceStringsCollection ResourceStrings
    {
      get
      {
        // Because of this check, the display-name properties throw once the mapping is disposed,
        // while the field-backed properties keep returning values.
        if (IsDisposed)
          throw new ObjectDisposedException(this.GetType().FullName);

        if (_resourceStrings == null)
        {
          // The collection is given this mapping as its owner and is reused on every later access
          // until Dispose clears it.
          _resourceStrings = new ResourceStringsCollection(this);
        }
        return _resourceStrings;
      }
    }
    
    #endregion Internal Properties

    #region Protected Properties

    /// <summary>
    /// Gets the list of objects contained by the object.
    /// </summary>
    /// <returns>
    /// Always null.
    /// </returns>
    protected override System.Collections.IEnumerable ContainedList
    {
      get
      {
        // A mapping has no child persistable objects.
        return null;
      }
    }
    #endregion Protected Properties

    #region Protected Methods

    /// <summary>
    /// Called when the object is being loaded.
    /// </summary>
    /// <param name="content"></param>
    protected override void OnLoad(ISerializationInfo content)
    {
      // The base content is loaded before this mapping's own properties.
      base.OnLoad(content);

      // Each value is applied only when its key is present, so missing keys leave the current
      // value in place. Unlike ReadXml, values go through the property setters.
      if (content.HasProperty("IsRequired")) IsRequired = content.GetPropertyAsBoolean("IsRequired");
      if (content.HasProperty("SourceSubFormGuid")) SourceSubFormGuid = content.GetPropertyAsGuid("SourceSubFormGuid");
      if (content.HasProperty("SourceInstanceGuid")) SourceInstanceGuid = content.GetPropertyAsGuid("SourceInstanceGuid");
      if (content.HasProperty("SourceSubFormInstanceGuid")) SourceSubFormInstanceGuid = content.GetPropertyAsGuid("SourceSubFormInstanceGuid");
      // The enum is stored by member name (see OnSave), so it is parsed back from that string.
      if (content.HasProperty("SourceType")) SourceType = EnumParser<MappingSourceType>.Parse(content.GetPropertyAsString("SourceType"), true);
      if (content.HasProperty("SourceID")) SourceID = content.GetPropertyAsString("SourceID");
      if (content.HasProperty("SourceName")) SourceName = content.GetPropertyAsString("SourceName");
      // Goes to the current UI culture's entry in ResourceStrings, the same slot the getter reads.
      if (content.HasProperty("SourceDisplayName")) SourceDisplayName = content.GetPropertyAsString("SourceDisplayName");
      if (content.HasProperty("SourcePath")) SourcePath = content.GetPropertyAsString("SourcePath");
      if (content.HasProperty("SourcePathName")) SourcePathName = content.GetPropertyAsString("SourcePathName");
      if (content.HasProperty("SourcePathDisplayName")) SourcePathDisplayName = content.GetPropertyAsString("SourcePathDisplayName");
      if (content.HasProperty("SourceValue")) SourceValue = content.GetPropertyAsString("SourceValue");
      if (content.HasProperty("TargetSubFormGuid")) TargetSubFormGuid = content.GetPropertyAsGuid("TargetSubFormGuid");
      if (content.HasProperty("TargetInstanceGuid")) TargetInstanceGuid = content.GetPropertyAsGuid("TargetInstanceGuid");
      if (content.HasProperty("TargetSubFormInstanceGuid")) TargetSubFormInstanceGuid = content.GetPropertyAsGuid("TargetSubFormInstanceGuid");
      if (content.HasProperty("TargetType")) TargetType = EnumParser<MappingTargetType>.Parse(content.GetPropertyAsString("TargetType"), true);
      if (content.HasProperty("TargetID")) TargetID = content.GetPropertyAsString("TargetID");
      if (content.HasProperty("TargetName")) TargetName = content.GetPropertyAsString("TargetName");
      if (content.HasProperty("TargetDisplayName")) TargetDisplayName = content.GetPropertyAsString("TargetDisplayName");
      if (content.HasProperty("TargetPathType")) TargetPathType = content.GetPropertyAsString("TargetPathType");
      if (content.HasProperty("TargetPath")) TargetPath = content.GetPropertyAsString("TargetPath");
      if (content.HasProperty("TargetPathName")) TargetPathName = content.GetPropertyAsString("TargetPathName");
      if (content.HasProperty("TargetPathDisplayName")) TargetPathDisplayName = content.GetPropertyAsString("TargetPathDisplayName");
    }

    /// <summary>
    /// Called when the object is being saved.
    /// </summary>
    /// <param name="content"></param>
    protected override void OnSave(ISerializationInfo content)
    {
      base.OnSave(content);

      // IsRequired and both type names are written on every save; the other values are written
      // only when they are set.
      content.SetProperty("IsRequired", IsRequired);
      content.SetProperty("SourceType", SourceType.ToString());
      // The source Guids are only saved alongside a non-empty SourceID. For example, with SourceID
      // empty and SourceSubFormGuid set, no source Guid is written, so after a reload all three
      // source Guids are Guid.Empty.
      if (!string.IsNullOrEmpty(SourceID))
      {
        if (!Guid.Empty.Equals(SourceSubFormGuid))
          content.SetProperty("SourceSubFormGuid", SourceSubFormGuid);

        if (!Guid.Empty.Equals(SourceInstanceGuid))
          content.SetProperty("SourceInstanceGuid", SourceInstanceGuid);

        if (!Guid.Empty.Equals(SourceSubFormInstanceGuid))
          content.SetProperty("SourceSubFormInstanceGuid", SourceSubFormInstanceGuid);

        content.SetProperty("SourceID", SourceID);
      }

      // Null and empty strings are left out, so a reload leaves those properties at whatever value
      // they already had.
      if (!string.IsNullOrEmpty(SourceName))
        content.SetProperty("SourceName", SourceName);

      if (!string.IsNullOrEmpty(SourceDisplayName))
        content.SetProperty("SourceDisplayName", SourceDisplayName);

      if (!string.IsNullOrEmpty(SourcePath))
        content.SetProperty("SourcePath", SourcePath);

      if (!string.IsNullOrEmpty(SourcePathName))
        content.SetProperty("SourcePathName", SourcePathName);

      if (!string.IsNullOrEmpty(SourcePathDisplayName))
        content.SetProperty("SourcePathDisplayName", SourcePathDisplayName);

      if (!string.IsNullOrEmpty(SourceValue))
        content.SetProperty("SourceValue", SourceValue);

      // Targets follow the same rule as sources: the type is always written, and the Guids are
      // written only with a non-empty TargetID.
      content.SetProperty("TargetType", TargetType.ToString());
      if (!string.IsNullOrEmpty(TargetID))
      {
        if (!Guid.Empty.Equals(TargetSubFormGuid))
          content.SetProperty("TargetSubFormGuid", TargetSubFormGuid);

        if (!Guid.Empty.Equals(TargetInstanceGuid))
          content.SetProperty("TargetInstanceGuid", TargetInstanceGuid);

        if (!Guid.Empty.Equals(TargetSubFormInstanceGuid))
          content.SetProperty("TargetSubFormInstanceGuid", TargetSubFormInstanceGuid);

        content.SetProperty("TargetID", TargetID);
      }

      if (!string.IsNullOrEmpty(TargetName))
        content.SetProperty("TargetName", TargetName);

      if (!string.IsNullOrEmpty(TargetDisplayName))
        content.SetProperty("TargetDisplayName", TargetDisplayName);

      if (!string.IsNullOrEmpty(TargetPath))
        content.SetProperty("TargetPath", TargetPath);

      if (!string.IsNullOrEmpty(TargetPathType))
        content.SetProperty("TargetPathType", TargetPathType);

      if (!string.IsNullOrEmpty(TargetPathName))
        content.SetProperty("TargetPathName", TargetPathName);

      if (!string.IsNullOrEmpty(TargetPathDisplayName))
        content.SetProperty("TargetPathDisplayName", TargetPathDisplayName);
    }
    
    /// <summary>
    /// Disposes of all managed resources.
    /// </summary>
    /// <param name="disposing">True if the managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      // Field cleanup runs only on the first call, but base.Dispose is called every time.
      if (!IsDisposed)
      {
        if (disposing)
        {
          // The resource strings are disposed only on an explicit dispose, not from a finalizer
          // path.
          if (_resourceStrings != null)
            _resourceStrings.Dispose();
        }

        _sourceID = null;
        _sourceName = null;
        _sourcePath = null;
        _sourcePathName = null;
        _sourceValue = null;

        _targetID = null;
        _targetName = null;
        _targetPath = null;
        _targetPathType = null;
        _targetPathName = null;

        _resourceStrings = null;
      }
      // Runs after the fields are cleared, so IsDisposed turns true only once this class's cleanup
      // is done.
      base.Dispose(disposing);
    }
    
    #endregion Protected Methods

    #region Internal Methods

    /// <summary>
    /// Reads the current element: attributes first, then its content up to and including the
    /// matching end tag. The reader is left just past this element, which lets
    /// MappingCollection.ReadXml move on to the next sibling.
    /// </summary>
    internal void ReadXml(XmlReader reader)
    {
      if (IsDisposed)
        throw new ObjectDisposedException(this.GetType().FullName);

      if (reader == null) throw new ArgumentNullException("reader");

      // Each attribute is read by name and written straight into its field, with no change
      // notification, except the display names, which go through ResourceStrings.
      if (reader.HasAttributes)
      {
        reader.MoveToFirstAttribute();
        do
        {
          switch (reader.Name)
          {
            case "ID":
              // Sets the inherited object Guid; a value that is not in Guid format throws
              // FormatException here, and the same holds for each Guid attribute below.
              Guid = new Guid(reader.Value); break;
            case "SourceSubFormID":
              _sourceSubFormGuid = new Guid(reader.Value); break;
            case "SourceInstanceID":
              _sourceInstanceGuid = new Guid(reader.Value);
              break;
            case "SourceSubFormInstanceID":
              _sourceSubFormInstanceGuid = new Guid(reader.Value);
              break;
            case "SourceID":
              _sourceID = reader.Value; break;
            case "SourceName":
              _sourceName = reader.Value; break;
            case "SourceDisplayName":
              // Uses the property so the text is stored under the current UI culture.
              SourceDisplayName = reader.Value; break;
            case "SourceType":
              _sourceType = EnumParser<MappingSourceType>.Parse(reader.Value, true);
              break;
            case "SourcePath":
              _sourcePath = reader.Value; break;
            case "SourcePathName":
              _sourcePathName = reader.Value; break;
            case "SourcePathDisplayName":
              SourcePathDisplayName = reader.Value; break;

            case "TargetSubFormID":
              _targetSubFormGuid = new Guid(reader.Value);
              break;
            case "TargetInstanceID":
              _targetInstanceGuid = new Guid(reader.Value);
              break;
            case "TargetSubFormInstanceID":
              _targetSubFormInstanceGuid = new Guid(reader.Value);
              break;
            case "TargetID":
              _targetID = reader.Value; break;
            case "TargetName":
              _targetName = reader.Value; break;
            case "TargetDisplayName":
              TargetDisplayName = reader.Value; break;
            case "TargetType":
              _targetType = EnumParser<MappingTargetType>.Parse(reader.Value, true);
              break;
            case "TargetPath":
              _targetPath = reader.Value; break;
            case "TargetPathName":
              _targetPathName = reader.Value; break;
            case "TargetPathDisplayName":
              TargetPathDisplayName = reader.Value; break;
            case "TargetPathType":
              _targetPathType = reader.Value; break;
            
            case "IsRequired":
              // WriteXml emits bool.ToString(), i.e. "True", which XmlConvert.ToBoolean rejects;
              // lowercasing turns "True" into "true", which parses to true.
              _isRequired = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
              break;

            default:
              // Attributes not named above are handed to ReadXmlAttribute, the counterpart of
              // WriteXmlAttributes in WriteXml.
              ReadXmlAttribute(reader); break;
          }
        } while (reader.MoveToNextAttribute());
        // Returns from the attribute nodes to the element so that its name and IsEmptyElement can
        // be read and ReadStartElement can consume it.
        reader.MoveToElement();
      }

      // The name is captured so the loop below stops only at this element's own end tag, not at a
      // nested one.
      string name = reader.Name;
      bool isEmptyElement = reader.IsEmptyElement;
      reader.ReadStartElement();
      // A self-closing element has no end tag, so there is nothing more to read.
      if (isEmptyElement)
        return;
      // Walks the child nodes, keeping only SourceValue and skipping everything else.
      while (reader.NodeType != XmlNodeType.EndElement || reader.Name != name)
      {
        if (reader.Name == "SourceValue")
        {
          // ReadInnerXml already moves the reader past the SourceValue element, so the loop
          // continues without calling Skip.
          _sourceValue = reader.ReadInnerXml();
          continue;
        }
        // Skip steps over the whole child node, including any nested content.
        reader.Skip();
      }
      // Consumes this element's end tag.
      reader.ReadEndElement();
    }

    /// <summary>
    /// Writes only attributes and an optional SourceValue child; the caller opens and closes the
    /// element (MappingCollection.WriteXml uses "Parameter" or a similar item name).
    /// </summary>
    internal void WriteXml(XmlWriter writer)
    {
      if (IsDisposed)
        throw new ObjectDisposedException(this.GetType().FullName);

      if (writer == null) throw new ArgumentNullException("writer");

      // Guid attributes are written only together with a non-empty SourceID, matching OnSave.
      if (!string.IsNullOrEmpty(_sourceID))
      {
        if (_sourceSubFormGuid != Guid.Empty)
          writer.WriteAttributeString("SourceSubFormID", _sourceSubFormGuid.ToString());

        if (_sourceInstanceGuid != Guid.Empty)
          writer.WriteAttributeString("SourceInstanceID", _sourceInstanceGuid.ToString());

        if (_sourceSubFormInstanceGuid != Guid.Empty)
          writer.WriteAttributeString("SourceSubFormInstanceID", _sourceSubFormInstanceGuid.ToString());

        if (!string.IsNullOrEmpty(_sourceID))
          writer.WriteAttributeString("SourceID", _sourceID);
      }

      if (!string.IsNullOrEmpty(_sourceName))
        writer.WriteAttributeString("SourceName", _sourceName);

      if (!string.IsNullOrEmpty(SourceDisplayName))
        writer.WriteAttributeString("SourceDisplayName", SourceDisplayName);

      // The type is always written as its enum member name, which ReadXml parses back.
      writer.WriteAttributeString("SourceType", _sourceType.ToString());

      if (!string.IsNullOrEmpty(_sourcePath))
        writer.WriteAttributeString("SourcePath", _sourcePath);

      if (!string.IsNullOrEmpty(_sourcePathName))
        writer.WriteAttributeString("SourcePathName", _sourcePathName);

      if (!string.IsNullOrEmpty(SourcePathDisplayName))
        writer.WriteAttributeString("SourcePathDisplayName", SourcePathDisplayName);

      // Target attributes follow the same rule as the source ones.
      if (!string.IsNullOrEmpty(_targetID))
      {
        if (_targetSubFormGuid != Guid.Empty)
          writer.WriteAttributeString("TargetSubFormID", _targetSubFormGuid.ToString());
        if (_targetInstanceGuid != Guid.Empty)
          writer.WriteAttributeString("TargetInstanceID", _targetInstanceGuid.ToString());
        if (_targetSubFormInstanceGuid != Guid.Empty)
          writer.WriteAttributeString("TargetSubFormInstanceID", _targetSubFormInstanceGuid.ToString());

        if (!string.IsNullOrEmpty(_targetID))
          writer.WriteAttributeString("TargetID", _targetID);
      }

      if (!string.IsNullOrEmpty(_targetName))
        writer.WriteAttributeString("TargetName", _targetName);

      if (!string.IsNullOrEmpty(TargetDisplayName))
        writer.WriteAttributeString("TargetDisplayName", TargetDisplayName);

      writer.WriteAttributeString("TargetType", _targetType.ToString());

      if (!string.IsNullOrEmpty(_targetPath))
        writer.WriteAttributeString("TargetPath", _targetPath);

      if (!string.IsNullOrEmpty(_targetPathName))
        writer.WriteAttributeString("TargetPathName", _targetPathName);

      if (!string.IsNullOrEmpty(TargetPathDisplayName))
        writer.WriteAttributeString("TargetPathDisplayName", TargetPathDisplayName);

      if (!string.IsNullOrEmpty(_targetPathType))
        writer.WriteAttributeString("TargetPathType", _targetPathType);

      // Written only when true, as "True"; on reading, a missing attribute leaves the field false.
      if (_isRequired)
        writer.WriteAttributeString("IsRequired", _isRequired.ToString());

      // Any extra attributes must be written before the child element, because XmlWriter accepts
      // attributes only before element content.
      WriteXmlAttributes(writer);

      if (!string.IsNullOrEmpty(_sourceValue))
      {
        writer.WriteStartElement("SourceValue");
        writer.WriteAttributeString("xml", "space", null, "preserve");  //Ensure that additional whitespace is preserved for xml    
        // Written unescaped, so the value must be well-formed XML for ReadInnerXml to read it
        // back.
        writer.WriteRaw(_sourceValue);
        writer.WriteEndElement();
      }
    }
    
    #endregion Internal Methods

    #region Public Overrides

    /// <summary>
    /// Gets a collection of <see cref="T:SourceCode.Framework.Collections.ValidationError">ValidationError</see>, representing validation errors encountered during design time validation.
    /// </summary>
    /// <returns>
    /// A <see cref="T:SourceCode.Framework.Collections.ValidationErrorCollection">ValidationErrorCollection</see> containing the validation errors, or an empty collection if no validations errors exist.
    /// </returns>
    protected override SourceCode.Framework.Collections.ValidationErrorCollection Validate()
    {
      if (IsDisposed)
        throw new ObjectDisposedException(this.GetType().FullName);

      // Adds to the base results an error when this mapping's own Guid is Guid.Empty.
      var results = base.Validate();
      if (Guid.Equals(Guid.Empty))
        results.Add(new ValidationError(Resources.ValidationMappingGuidNullOrEmpty, false, this, "ValidationMappingGuidNullOrEmpty"));
      return results;
    }
    #endregion Public Overrides

    #region Private methods

    /// <summary>
    /// Method to update all the guids on the form when refreshed from the server using all the old Guids as Keys
    /// </summary>
    private void UpdateGuids()
    {
      // For each reference that still holds an old Guid, GetClonedInstance is asked for the clone
      // of that object. When a clone comes back, the reference is replaced with the clone's Guid;
      // otherwise the old value is kept.
      Guid sourceGuid;
      Guid targetGuid;
      if (!string.IsNullOrEmpty(_sourceID) && GuidHelper.TryParse(_sourceID, out sourceGuid))
      {
        var item = default(SourceCode.Framework.PersistableObject);
        // Only these source types remap the ID; other types leave item null and SourceID
        // unchanged.
        switch (_sourceType)
        {
          case MappingSourceType.ViewField:
            item = GetClonedInstance<Field>(sourceGuid); break;
          case MappingSourceType.Control:
            item = GetClonedInstance<Control>(sourceGuid); break;
          case MappingSourceType.Expression:
            item = GetClonedInstance<ControlExpression>(sourceGuid); break;
          case MappingSourceType.ViewParameter:
            item = GetClonedInstance<ViewParameter>(sourceGuid); break;
          case MappingSourceType.FormParameter:
            item = GetClonedInstance<FormParameter>(sourceGuid); break;
        }
        if (item != null)
          _sourceID = item.Guid.ToString();
      }

      //set the updated guid on the source path
      if (!string.IsNullOrEmpty(_sourcePath))
      {
        // The source path is remapped only when it is a Guid string and the source type is
        // ControlProperty or ControlField, where the path names a control.
        if (GuidHelper.TryParse(_sourcePath, out sourceGuid))
        {
          var item = default(SourceCode.Framework.PersistableObject);
          switch (_sourceType)
          {
            case MappingSourceType.ControlProperty:
            case MappingSourceType.ControlField:
              item = GetClonedInstance<Control>(sourceGuid); break;
          }
          if (item != null)
            _sourcePath = item.Guid.ToString();
        }
      }
      // The sub-form Guid points to a DefinitionReference, while the instance Guids point to
      // controls.
      if (_sourceSubFormGuid != Guid.Empty)
      {
        var clone = GetClonedInstance<DefinitionReference>(_sourceSubFormGuid);
        if (clone != null)
        {
          _sourceSubFormGuid = clone.Guid;
        }
      }
      if (_sourceInstanceGuid != Guid.Empty)
      {
        var clone = GetClonedInstance<Control>(_sourceInstanceGuid);
        if (clone != null)
        {
          _sourceInstanceGuid = clone.Guid;
        }
      }
      if (_sourceSubFormInstanceGuid != Guid.Empty)
      {
        var clone = GetClonedInstance<Control>(_sourceSubFormInstanceGuid);
        if (clone != null)
        {
          _sourceSubFormInstanceGuid = clone.Guid;
        }
      }

      //set the target guid
      if (!string.IsNullOrEmpty(_targetID) && GuidHelper.TryParse(_targetID, out targetGuid))
      {
        var item = default(SourceCode.Framework.PersistableObject);
        // The target types accepted here are the same as for the source, except that Expression is
        // absent.
        switch (_targetType)
        {
          case MappingTargetType.ViewField:
            item = GetClonedInstance<Field>(targetGuid); break;
          case MappingTargetType.Control:
            item = GetClonedInstance<Control>(targetGuid); break;
          case MappingTargetType.ViewParameter:
            item = GetClonedInstance<ViewParameter>(targetGuid); break;
          case MappingTargetType.FormParameter:
            item = GetClonedInstance<FormParameter>(targetGuid); break;
        }
        if (item != null)
          _targetID = item.Guid.ToString();
      }

      //set the updated guid on the targetpath
      if (!string.IsNullOrEmpty(_targetPath))
      {
        // The path is parsed once up front; only the ControlProperty case below uses the result.
        bool guidSet = GuidHelper.TryParse(_targetPath, out targetGuid);
        var item = default(SourceCode.Framework.PersistableObject);
        switch (_targetType)
        {
          case MappingTargetType.ControlProperty:
            if (guidSet)
              item = GetClonedInstance<Control>(targetGuid);
            if (item != null)
              _targetPath = item.Guid.ToString();
            break;
        }

        // Nothing happens here when the target type is not ControlProperty, because item stays
        // null.
        if (item != null)
          _targetPath = item.Guid.ToString();
      }

      if (_targetInstanceGuid != Guid.Empty)
      {
        var clone = GetClonedInstance<Control>(_targetInstanceGuid);
        if (clone != null)
        {
          _targetInstanceGuid = clone.Guid;
        }
      }

      if (_targetSubFormGuid != Guid.Empty)
      {
        var clone = GetClonedInstance<DefinitionReference>(_targetSubFormGuid);
        if (clone != null)
        {
          _targetSubFormGuid = clone.Guid;
        }
      }

      if (_targetSubFormInstanceGuid != Guid.Empty)
      {
        var clone = GetClonedInstance<Control>(_targetSubFormInstanceGuid);
        if (clone != null)
        {
          _targetSubFormInstanceGuid = clone.Guid;
        }
      }
    }
    #endregion Private methods

    #region Internal Method
    /// <summary>
    /// Overrides the framework hook for guid remapping after a clone: nested source mappings first,
    /// then this mapping's own references.
    /// </summary>
    internal override void UpdateClonedGuids()
    {
      //First update source mapping as we might be updating a source mapping and 
      //may break or inconsistent if control mapping is changed first
      _sourceMappings = new SourceMappingCollection(this);
      // Rebuilds the nested mappings from the raw XML each time, with this mapping as their owner.
      _sourceMappings.FromXml(_sourceValue);

      // The source value is re-serialized only when it held at least one mapping, so a value with
      // no mappings stays as it was.
      if (_sourceMappings != null && _sourceMappings.Count > 0)
      {
        foreach (SourceMapping sourceMap in _sourceMappings)
        {
          sourceMap.UpdateClonedGuids();
        }
        _sourceValue = _sourceMappings.ToXml();
      }

      //Then Update the Mapping
      UpdateGuids();
    }
    #endregion Internal Method

    #region Public Method
    /// <summary>
    /// The parameterless overload always asks for fresh Guids and remapped references.
    /// </summary>
    public override T Clone<T>()
    {
      return Clone<T>(true);
    }
    
    /// <summary>
    /// With cloneGuids false the copy keeps this mapping's Guid and every reference as it is. With
    /// true it gets the base clone's Guid and then runs UpdateGuids.
    /// </summary>
    public T Clone<T>(bool cloneGuids) where T : PersistableObject
    {
      var clone = base.Clone<Mapping>();

      //Use the existing Guid rather than clone
      if (!cloneGuids) clone.SetGuid(this.Guid);
      // Fields are copied directly, bypassing the setters; strings and Guids are immutable, so
      // sharing them is fine.
      clone._sourceType = _sourceType;
      clone._sourcePath = _sourcePath;
      clone._sourcePathName = _sourcePathName;
      clone._sourceID = _sourceID;
      clone._sourceName = _sourceName;
      clone._sourceSubFormGuid = _sourceSubFormGuid;
      clone._sourceInstanceGuid = _sourceInstanceGuid;
      clone._sourceSubFormInstanceGuid = _sourceSubFormInstanceGuid;
      clone._sourceValue = _sourceValue;
      clone._targetType = _targetType;
      clone._targetPath = _targetPath;
      clone._targetPathName = _targetPathName;
      clone._targetID = _targetID;
      clone._targetName = _targetName;
      clone._targetPathType = _targetPathType;
      clone._targetSubFormGuid = _targetSubFormGuid;
      clone._targetInstanceGuid = _targetInstanceGuid;
      clone._targetSubFormInstanceGuid = _targetSubFormInstanceGuid;
      clone._isRequired = _isRequired;

      //Clone the resources
      if (_resourceStrings != null)
      {
        // Clearing first means the clone ends up with exactly this mapping's cultures.
        clone.ResourceStrings.Clear();
        foreach (PersistableObjectDictionaryEntry entry in _resourceStrings)
        {
          // Each culture's strings are cloned, so editing the clone's display names does not
          // change this mapping.
          var strings = (ResourceStrings)entry.Value;
          clone.ResourceStrings.Add(strings.Culture, strings.Clone<ResourceStrings>());
        }
      }

      // Runs after every field has been copied, because it remaps the copied values in place.
      if (cloneGuids)
        clone.UpdateGuids();
      // Returns null when T is not a type that a Mapping can be cast to.
      return clone as T;
    }
    #endregion Internal Method
  }
}
