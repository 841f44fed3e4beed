/*
 * Describes one mapping owned by an Action. It has a source side (sub-form and instance Guids, id,
 * names, type, path and a literal value), a target side of the same shape and a required flag.
 * Save appends every field in a fixed order to an ArchiveX. ReadXml fills the fields from the
 * attributes of the current element and from its "SourceValue" child. WriteXml writes them back as
 * attributes onto an element the caller has already opened. The archive carries every field. The
 * XML leaves out empty strings, and writes the sub-form and instance Guids only when the matching
 * ID is set.
 */
using SourceCode.Serialization;
using System;
using System.Xml;

namespace SourceCode.Forms.Runtime.Eventing
{
  internal sealed class Mapping
  {
    /// <summary>
    /// Wrapper element name that MappingCollection.ToXml writes around the items.
    /// </summary>
    internal const string COLLECTION_NODE_NAME = "Mappings";
    internal const string ITEM_NODE_NAME = "Mapping";

    #region Members
    /// <summary>
    /// Owning action, set once by the constructor and exposed read-only.
    /// </summary>
    private Action _action;

    /// <summary>
    /// Identity of this mapping. A new Guid is assigned at construction and replaced when ReadXml
    /// finds an "ID" attribute.
    /// </summary>
    private Guid _guid;

    private Guid _sourceSubFormGuid;
    private Guid _sourceInstanceGuid;
    private Guid _sourceSubFormInstanceGuid;

    private string _sourceID;
    private string _sourceName;
    private string _sourceDisplayName;
    private MappingSourceType _sourceType;
    private string _sourcePath;
    private string _sourcePathName;
    private string _sourcePathDisplayName;
    /// <summary>
    /// Literal source value held as raw XML markup. ReadXml takes it with ReadInnerXml and WriteXml
    /// emits it with WriteRaw, so no escaping is applied in either direction.
    /// </summary>
    private string _sourceValue;

    private Guid _targetSubFormGuid;
    private Guid _targetInstanceGuid;
    private Guid _targetSubFormInstanceGuid;

    private string _targetID;
    private string _targetName;
    private string _targetDisplayName;
    private MappingTargetType _targetType;
    private string _targetPath;
    private string _targetPathName;
    private string _targetPathDisplayName;
    private string _targetPathType;

    private bool _isRequired;


    #endregion

    #region Constructors

    internal Mapping(Action action)
    {
      _action = action;
      // A new mapping gets its own Guid, so it is distinct from other mappings before any ID is
      // read.
      _guid = System.Guid.NewGuid();
    }

    #endregion

    #region Internal properties

    internal Action Action
    {
      get { return this._action; }
    }

    internal Guid Guid
    {
      get { return this._guid; }
      set { this._guid = value; }
    }

    internal Guid SourceSubFormGuid
    {
      get { return this._sourceSubFormGuid; }
      set { this._sourceSubFormGuid = value; }
    }

    internal Guid SourceInstanceGuid
    {
      get { return this._sourceInstanceGuid; }
      set { this._sourceInstanceGuid = value; }
    }

    internal Guid SourceSubFormInstanceGuid
    {
      get { return this._sourceSubFormInstanceGuid; }
      set { this._sourceSubFormInstanceGuid = value; }
    }

    internal string SourceID
    {
      get { return this._sourceID; }
      set { this._sourceID = value; }
    }

    internal string SourceName
    {
      get { return this._sourceName; }
      set { this._sourceName = value; }
    }

    internal string SourceDisplayName
    {
      get { return this._sourceDisplayName; }
      set { this._sourceDisplayName = value; }
    }

    internal MappingSourceType SourceType
    {
      get { return this._sourceType; }
      set { this._sourceType = value; }
    }

    internal string SourcePath
    {
      get { return this._sourcePath; }
      set { this._sourcePath = value; }
    }

    internal string SourcePathName
    {
      get { return this._sourcePathName; }
      set { this._sourcePathName = value; }
    }

    internal string SourcePathDisplayName
    {
      get { return this._sourcePathDisplayName; }
      set { this._sourcePathDisplayName = value; }
    }

    internal string SourceValue
    {
      get { return this._sourceValue; }
      set { this._sourceValue = value; }
    }

    internal Guid TargetSubFormGuid
    {
      get { return this._targetSubFormGuid; }
      set { this._targetSubFormGuid = value; }
    }

    internal Guid TargetInstanceGuid
    {
      get { return this._targetInstanceGuid; }
      set { this._targetInstanceGuid = value; }
    }

    internal Guid TargetSubFormInstanceGuid
    {
      get { return this._targetSubFormInstanceGuid; }
      set { this._targetSubFormInstanceGuid = value; }
    }

    internal string TargetID
    {
      get { return this._targetID; }
      set { this._targetID = value; }
    }

    internal string TargetName
    {
      get { return this._targetName; }
      set { this._targetName = value; }
    }

    internal string TargetDisplayName
    {
      get { return this._targetDisplayName; }
      set { this._targetDisplayName = value; }
    }

    internal MappingTargetType TargetType
    {
      get { return this._targetType; }
      set { this._targetType = value; }
    }

    internal string TargetPath
    {
      get { return this._targetPath; }
      set { this._targetPath = value; }
    }

    internal string TargetPathName
    {
      get { return this._targetPathName; }
      set { this._targetPathName = value; }
    }

    internal string TargetPathDisplayName
    {
      get { return this._targetPathDisplayName; }
      set { this._targetPathDisplayName = value; }
    }

    internal string TargetPathType
    {
      get { return this._targetPathType; }
      set { this._targetPathType = value; }
    }

    internal bool IsRequired
    {
      get { return this._isRequired; }
      set { this._isRequired = value; }
    }


    #endregion

    #region Internal methods

    /// <summary>
    /// The order of these writes is the archive layout, and a reader must consume the fields in
    /// exactly this order. Inserting or reordering a field changes the format. The enums are stored
    /// as their int values, so renumbering MappingSourceType or MappingTargetType changes what
    /// stored archives mean.
    /// </summary>
    internal void Save(ArchiveX ax)
    {
      if (ax == null)
        throw new ArgumentNullException("ax");

      ax.AddGuid(_guid);
      ax.AddGuid(_sourceSubFormGuid);
      ax.AddGuid(_sourceInstanceGuid);
      ax.AddGuid(_sourceSubFormInstanceGuid);
      ax.AddString(_sourceID);
      ax.AddString(_sourceName);
      ax.AddString(_sourceDisplayName);
      ax.AddInt32((int)_sourceType);
      ax.AddString(_sourcePath);
      ax.AddString(_sourcePathName);
      ax.AddString(_sourcePathDisplayName);
      ax.AddString(_sourceValue);
      ax.AddGuid(_targetSubFormGuid);
      ax.AddGuid(_targetInstanceGuid);
      ax.AddGuid(_targetSubFormInstanceGuid);
      ax.AddString(_targetID);
      ax.AddString(_targetName);
      ax.AddString(_targetDisplayName);
      ax.AddInt32((int)_targetType);
      ax.AddString(_targetPath);
      ax.AddString(_targetPathName);
      ax.AddString(_targetPathDisplayName);
      ax.AddString(_targetPathType);
      ax.AddBool(_isRequired);


    }

    internal void ReadXml(XmlReader reader)
    {
      if (reader == null) throw new ArgumentNullException("reader");

      // Walks the attributes one at a time and ignores any name not listed. A malformed Guid
      // string makes new Guid throw FormatException. Enum.Parse ignores letter case but throws
      // ArgumentException for a name the enum lacks.
      if (reader.HasAttributes)
      {
        reader.MoveToFirstAttribute();
        do
        {
          switch (reader.Name)
          {
            case "ID":
              _guid = new Guid(reader.Value);
              break;

            #region Source

            case "SourceSubFormID":
              _sourceSubFormGuid = new Guid(reader.Value);
              break;
            case "SourceInstanceID":
              _sourceInstanceGuid = new Guid(reader.Value);
              break;
            case "SourceSubFormInstanceID":
              _sourceSubFormInstanceGuid = new Guid(reader.Value);
              break;
            case "SourceID":
              _sourceID = reader.Value;
              break;
            case "SourceName":
              _sourceName = reader.Value;
              break;
            case "SourceDisplayName":
              _sourceDisplayName = reader.Value;
              break;
            case "SourceType":
              _sourceType = (MappingSourceType)Enum.Parse(typeof(MappingSourceType), reader.Value, true);
              break;
            case "SourcePath":
              _sourcePath = reader.Value;
              break;
            case "SourcePathName":
              _sourcePathName = reader.Value;
              break;
            case "SourcePathDisplayName":
              _sourcePathDisplayName = reader.Value;
              break;

            #endregion

            #region Target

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
              _targetID = reader.Value;
              break;
            case "TargetName":
              _targetName = reader.Value;
              break;
            case "TargetDisplayName":
              _targetDisplayName = reader.Value;
              break;
            case "TargetType":
              _targetType = (MappingTargetType)Enum.Parse(typeof(MappingTargetType), reader.Value, true);
              break;
            case "TargetPath":
              _targetPath = reader.Value;
              break;
            case "TargetPathName":
              _targetPathName = reader.Value;
              break;
            case "TargetPathDisplayName":
              _targetPathDisplayName = reader.Value;
              break;
            case "TargetPathType":
              _targetPathType = reader.Value;
              break;

            #endregion

            case "IsRequired":
              // WriteXml writes bool.ToString, which gives "True". XmlConvert.ToBoolean accepts
              // only "true", "false", "1" and "0", so the value is lowercased first.
              _isRequired = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
              break;
          }
        } while (reader.MoveToNextAttribute());

        // Returns the reader from the last attribute to the element node, so the element's name
        // and IsEmptyElement can be read next.
        reader.MoveToElement();
      }

      // The element's own name is kept, so the loop stops at this element's end tag whatever item
      // name the caller used.
      string ownerName = reader.Name;
      bool isEmpty = reader.IsEmptyElement;
      reader.ReadStartElement();

      if (isEmpty) return;

      // Every branch must move the reader forward; ReadInnerXml and Skip both move past the
      // current node, so the loop always progresses.
      while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == ownerName))
      {
        switch (reader.Name)
        {
          case "SourceValue":
            // ReadInnerXml returns the child markup and not just its text, so nested elements
            // inside SourceValue are kept verbatim.
            _sourceValue = reader.ReadInnerXml();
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
      if (writer == null)
        throw new ArgumentNullException("writer");

      // Source
      if (!string.IsNullOrEmpty(_sourceID))
      {
        // The sub-form and instance Guids appear in XML only when SourceID is set, and an empty
        // Guid is never written.
        if (_sourceSubFormGuid != Guid.Empty)
          writer.WriteAttributeString("SourceSubFormID", _sourceSubFormGuid.ToString());

        if (_sourceInstanceGuid != Guid.Empty)
          writer.WriteAttributeString("SourceInstanceID", _sourceInstanceGuid.ToString());

        if (_sourceSubFormInstanceGuid != Guid.Empty)
          writer.WriteAttributeString("SourceSubFormInstanceID", _sourceSubFormInstanceGuid.ToString());

        if (!string.IsNullOrEmpty(_sourceID))
          writer.WriteAttributeString("SourceID", _sourceID);
      }

      // Null or empty strings are omitted rather than written as empty attributes. When the XML is
      // read into a new Mapping, those fields stay null.
      if (!string.IsNullOrEmpty(_sourceName))
        writer.WriteAttributeString("SourceName", _sourceName);

      if (!string.IsNullOrEmpty(_sourceDisplayName))
        writer.WriteAttributeString("SourceDisplayName", _sourceDisplayName);

      // SourceType is always written, so ReadXml can always parse it back by name.
      writer.WriteAttributeString("SourceType", _sourceType.ToString());

      if (!string.IsNullOrEmpty(_sourcePath))
        writer.WriteAttributeString("SourcePath", _sourcePath);

      if (!string.IsNullOrEmpty(_sourcePathName))
        writer.WriteAttributeString("SourcePathName", _sourcePathName);

      if (!string.IsNullOrEmpty(_sourcePathDisplayName))
        writer.WriteAttributeString("SourcePathDisplayName", _sourcePathDisplayName);

      // Target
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

      if (!string.IsNullOrEmpty(_targetDisplayName))
        writer.WriteAttributeString("TargetDisplayName", _targetDisplayName);

      // TargetType is always written, just as SourceType is.
      writer.WriteAttributeString("TargetType", _targetType.ToString());

      if (!string.IsNullOrEmpty(_targetPath))
        writer.WriteAttributeString("TargetPath", _targetPath);

      if (!string.IsNullOrEmpty(_targetPathName))
        writer.WriteAttributeString("TargetPathName", _targetPathName);

      if (!string.IsNullOrEmpty(_targetPathDisplayName))
        writer.WriteAttributeString("TargetPathDisplayName", _targetPathDisplayName);

      if (!string.IsNullOrEmpty(_targetPathType))
        writer.WriteAttributeString("TargetPathType", _targetPathType);

      // IsRequired appears only when true, so a missing attribute reads back as false.
      if (_isRequired)
        writer.WriteAttributeString("IsRequired", _isRequired.ToString());


      // SourceValue goes into a child element written after all attributes, because an XmlWriter
      // cannot add attributes to an element once its content has started.
      if (!string.IsNullOrEmpty(_sourceValue))
      {
        writer.WriteStartElement("SourceValue");
        // xml:space="preserve" marks whitespace in the value as significant. WriteRaw then inserts
        // _sourceValue unescaped, so it must already be well-formed markup for the output to
        // parse.
        writer.WriteAttributeString("xml", "space", null, "preserve");
        writer.WriteRaw(_sourceValue);
        writer.WriteEndElement();
      }
    }
    #endregion
  }
}
