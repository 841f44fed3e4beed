/*
 * Represents a reference to a source property inside a filter, identified by a source type, an ID,
 * an optional path, instance and sub-form GUIDs and an optional literal value, together with the
 * data type the property yields. The FilterProperty constructor maps a well-known property to
 * these fields through three lookup helpers. The fields go to a binary archive in a fixed order
 * and to XML as attributes on the expression element, with the value as a SourceValue child
 * element holding raw XML. Reading either form overwrites every field, and the value can only be
 * set by reading.
 */
using System;
using SourceCode.Serialization;
using System.Xml;
using System.Diagnostics;

namespace SourceCode.WebDesigner.Management.Filters
{
  [DebuggerDisplay("{SourceType} {SourceID} ({ExpressionType})")]
  public class PropertyExpression : Expression
  {
    #region Fields (6)

    private string _sourceID;
    private string _sourcePath;
    private string _sourceType;
    private Guid _sourceInstanceGuid;
    private Guid _sourceSubFormGuid;
    private string _sourceValue;

    #endregion

    #region Constructors (3)

    public PropertyExpression()
      : base()
    { }

    /// <summary>
    /// Example: FilterProperty.PageModifiedDate gives source type PageMember, ID ModifiedDate and
    /// type DateTime. A property that matches no case gets a null source type and ID and type Text.
    /// </summary>
    public PropertyExpression(FilterProperty property)
      : base()
    {
      this.ExpressionType = GetExpressionType(property);
      _sourceID = GetSourceID(property);
      _sourceType = GetSourceType(property);
    }

    /// <summary>
    /// Sets only type, source type and ID; path, GUIDs and value stay at their defaults.
    /// </summary>
    internal PropertyExpression(string sourceType, string sourceID, ExpressionType expressionType)
      : base(expressionType)
    {
      _sourceID = sourceID;
      _sourceType = sourceType;
    }

    #endregion

    #region Methods (5)

    /// <summary>
    /// Drops the string references; the GUIDs are value types and are left as they are.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        _sourceID = null;
        _sourcePath = null;
        _sourceType = null;
        _sourceValue = null;
      }
    }

    internal override void Load(ArchiveX ax)
    {
      if (ax == null)
        throw new ArgumentNullException("ax");

      // Must read in exactly the order Save writes after its tag of 2; a change to either side has
      // to be made to the other as well.
      this.ExpressionType = (ExpressionType)ax.GetInt32();
      _sourceType = ax.GetString();
      _sourceID = ax.GetString();
      _sourcePath = ax.GetString();
      _sourceInstanceGuid = ax.GetGuid();
      _sourceSubFormGuid = ax.GetGuid();
      _sourceValue = ax.GetString();
    }

    internal override void Save(ArchiveX ax)
    {
      if (ax == null)
        throw new ArgumentNullException("ax");

      // Type tag for a property expression. Both GUIDs are written even when empty.
      ax.AddInt32(2);
      ax.AddInt32((int)this.ExpressionType);
      ax.AddString(_sourceType);
      ax.AddString(_sourceID);
      ax.AddString(_sourcePath);
      ax.AddGuid(_sourceInstanceGuid);
      ax.AddGuid(_sourceSubFormGuid);
      ax.AddString(_sourceValue);
    }

    internal override void ReadXml(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      // Every field is reset first, so attributes missing from the element leave defaults rather
      // than earlier values.
      _sourceType = null;
      _sourceID = null;
      _sourcePath = null;
      _sourceInstanceGuid = Guid.Empty;
      _sourceSubFormGuid = Guid.Empty;
      _sourceValue = null;

      // Unknown attributes are ignored. A malformed GUID makes new Guid throw FormatException, and
      // a DataType naming no ExpressionType member makes Enum.Parse throw; the parse ignores case,
      // so boolean matches Boolean.
      if (reader.HasAttributes)
      {
        reader.MoveToFirstAttribute();
        do
        {
          switch (reader.Name)
          {
            case "SourceID":
              _sourceID = reader.Value;
              break;
            case "SourceType":
              _sourceType = reader.Value;
              break;
            case "SourcePath":
              _sourcePath = reader.Value;
              break;
            case "SourceInstanceID":
              _sourceInstanceGuid = new Guid(reader.Value);
              break;
            case "SourceSubFormID":
              _sourceSubFormGuid = new Guid(reader.Value);
              break;
            // A SourceValue attribute is accepted here, though WriteXml writes the value as a
            // child element; when the element is not empty, the content read below replaces it.
            case "SourceValue":
              _sourceValue = reader.Value;
              break;
            case "DataType":
              this.ExpressionType = (ExpressionType)Enum.Parse(typeof(ExpressionType), reader.Value, true);
              break;
          }

        } while (reader.MoveToNextAttribute());
        // Returns to the element node so Name and IsEmptyElement below describe the element, not
        // its last attribute.
        reader.MoveToElement();
      }

      string name = reader.Name;
      bool empty = reader.IsEmptyElement;

      reader.ReadStartElement();

      if (empty)
        return;

      _sourceValue = reader.ReadString();

      // Child elements other than SourceValue are skipped; ReadInnerXml keeps any markup inside
      // SourceValue, matching the raw write in WriteXml.
      while (reader.NodeType != XmlNodeType.EndElement && reader.Name != name)
      {
        string nodeName = reader.Name;
        switch (nodeName)
        {
          case "SourceValue":
            _sourceValue = reader.ReadInnerXml();
            break;
          default:
            reader.Skip();
            break;
        }
      }

      reader.ReadEndElement();
    }

    internal override void WriteXml(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");

      // SourceType and DataType are written every time; the other attributes only when they hold a
      // value.
      writer.WriteAttributeString("SourceType", _sourceType);
      // The GUIDs are written only alongside a SourceID, so an expression with a GUID but no
      // SourceID comes back from XML with Guid.Empty.
      if (!String.IsNullOrEmpty(_sourceID))
      {
        if (_sourceSubFormGuid != Guid.Empty)
          writer.WriteAttributeString("SourceSubFormID", _sourceSubFormGuid.ToString());
        if (_sourceInstanceGuid != Guid.Empty)
          writer.WriteAttributeString("SourceInstanceID", _sourceInstanceGuid.ToString());
        writer.WriteAttributeString("SourceID", _sourceID);
      }
      if (!String.IsNullOrEmpty(_sourcePath))
        writer.WriteAttributeString("SourcePath", _sourcePath);
      // Written as the enum member name, which ReadXml parses back.
      writer.WriteAttributeString("DataType", this.ExpressionType.ToString());
      if (!String.IsNullOrEmpty(_sourceValue))
      {
        writer.WriteStartElement("SourceValue");
        // xml:space preserve marks the value's whitespace as significant, and WriteRaw adds no
        // escaping, so the value is expected to be valid XML content already.
        writer.WriteAttributeString("xml", "space", null, "preserve");
        writer.WriteRaw(_sourceValue);
        writer.WriteEndElement();
      }
    }

    #endregion

    #region Properties (6)

    public string SourceID
    {
      get { return _sourceID; }
      set { _sourceID = value; }
    }

    public string SourceType
    {
      get { return _sourceType; }
      set { _sourceType = value; }
    }

    public string SourcePath
    {
      get { return _sourcePath; }
      set { _sourcePath = value; }
    }

    public Guid SourceInstanceGuid
    {
      get { return _sourceInstanceGuid; }
      set { _sourceInstanceGuid = value; }
    }

    public Guid SourceSubFormGuid
    {
      get { return _sourceSubFormGuid; }
      set { _sourceSubFormGuid = value; }
    }

    /// <summary>
    /// Read-only; set only by Load or ReadXml.
    /// </summary>
    public string Value
    {
      get { return _sourceValue; }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Groups properties by the kind of item they belong to; a property with no case here gives
    /// null.
    /// </summary>
    private static string GetSourceType(FilterProperty property)
    {
      switch (property)
      {
        case FilterProperty.ApplicationGuid:
        case FilterProperty.ApplicationIsSystem:
        case FilterProperty.ApplicationType:
        case FilterProperty.ApplicationName:
        case FilterProperty.ApplicationDescription:
        case FilterProperty.ApplicationVersion:
        case FilterProperty.ApplicationCreatedBy:
        case FilterProperty.ApplicationCreatedDate:
        case FilterProperty.ApplicationModifiedBy:
        case FilterProperty.ApplicationModifiedDate:
        case FilterProperty.ApplicationIsCheckedOut:
        case FilterProperty.ApplicationCheckedOutBy:
          return "ApplicationMember";
        case FilterProperty.PageGuid:
        case FilterProperty.PageIsSystem:
        case FilterProperty.PageType:
        case FilterProperty.PageName:
        case FilterProperty.PageDescription:
        case FilterProperty.PageVersion:
        case FilterProperty.PageCreatedBy:
        case FilterProperty.PageCreatedDate:
        case FilterProperty.PageModifiedBy:
        case FilterProperty.PageModifiedDate:
        case FilterProperty.PageIsCheckedOut:
        case FilterProperty.PageCheckedOutBy:
          return "PageMember";
        case FilterProperty.ViewGuid:
        case FilterProperty.ViewIsSystem:
        case FilterProperty.ViewType:
        case FilterProperty.ViewName:
        case FilterProperty.ViewDescription:
        case FilterProperty.ViewVersion:
        case FilterProperty.ViewCreatedBy:
        case FilterProperty.ViewCreatedDate:
        case FilterProperty.ViewModifiedBy:
        case FilterProperty.ViewModifiedDate:
        case FilterProperty.ViewIsCheckedOut:
        case FilterProperty.ViewCheckedOutBy:
          return "ViewMember";
        case FilterProperty.ReportGuid:
        case FilterProperty.ReportIsSystem:
        case FilterProperty.ReportName:
        case FilterProperty.ReportDescription:
        case FilterProperty.ReportVersion:
        case FilterProperty.ReportCreatedBy:
        case FilterProperty.ReportCreatedDate:
        case FilterProperty.ReportModifiedBy:
        case FilterProperty.ReportModifiedDate:
        case FilterProperty.ReportIsCheckedOut:
        case FilterProperty.ReportCheckedOutBy:
        case FilterProperty.ReportExternalUrl:
        case FilterProperty.ReportIsExternal:
          return "ReportMember";
        case FilterProperty.ProcessCreatedBy:
        case FilterProperty.ProcessCreatedDate:
        case FilterProperty.ProcessId:
        case FilterProperty.ProcessModifiedBy:
        case FilterProperty.ProcessModifiedDate:
        case FilterProperty.ProcessName:
        case FilterProperty.ProcessType:
        case FilterProperty.ProcessVersion:
          return "ProcessInfo";
        default:
          return null;
      }
    }

    /// <summary>
    /// Gives the property's name within its source, mostly by dropping the item prefix, e.g.
    /// ViewCheckedOutBy gives CheckedOutBy; a property with no case gives null.
    /// </summary>
    private static string GetSourceID(FilterProperty property)
    {
      switch (property)
      {
        case FilterProperty.ApplicationGuid:
        case FilterProperty.PageGuid:
        case FilterProperty.ViewGuid:
        case FilterProperty.ReportGuid:
          return "Guid";
        case FilterProperty.ApplicationIsSystem:
        case FilterProperty.PageIsSystem:
        case FilterProperty.ViewIsSystem:
        case FilterProperty.ReportIsSystem:
          return "IsSystem";
        case FilterProperty.ApplicationType:
        case FilterProperty.PageType:
        case FilterProperty.ViewType:
          return "TypeID";
        case FilterProperty.ApplicationVersion:
        case FilterProperty.PageVersion:
        case FilterProperty.ViewVersion:
        case FilterProperty.ReportVersion:
          return "Version";
        case FilterProperty.ApplicationCreatedDate:
        case FilterProperty.PageCreatedDate:
        case FilterProperty.ViewCreatedDate:
        case FilterProperty.ReportCreatedDate:
          return "CreatedDate";
        case FilterProperty.ApplicationModifiedDate:
        case FilterProperty.PageModifiedDate:
        case FilterProperty.ViewModifiedDate:
        case FilterProperty.ReportModifiedDate:
          return "ModifiedDate";
        case FilterProperty.ApplicationIsCheckedOut:
        case FilterProperty.PageIsCheckedOut:
        case FilterProperty.ViewIsCheckedOut:
        case FilterProperty.ReportIsCheckedOut:
          return "IsCheckedOut";
        case FilterProperty.ApplicationName:
        case FilterProperty.PageName:
        case FilterProperty.ViewName:
        case FilterProperty.ReportName:
          return "Name";
        case FilterProperty.ApplicationDescription:
        case FilterProperty.PageDescription:
        case FilterProperty.ViewDescription:
        case FilterProperty.ReportDescription:
          return "Description";
        case FilterProperty.ApplicationCreatedBy:
        case FilterProperty.PageCreatedBy:
        case FilterProperty.ViewCreatedBy:
        case FilterProperty.ReportCreatedBy:
          return "CreatedBy";
        case FilterProperty.ApplicationModifiedBy:
        case FilterProperty.PageModifiedBy:
        case FilterProperty.ViewModifiedBy:
        case FilterProperty.ReportModifiedBy:
          return "ModifiedBy";
        case FilterProperty.ApplicationCheckedOutBy:
        case FilterProperty.PageCheckedOutBy:
        case FilterProperty.ViewCheckedOutBy:
        case FilterProperty.ReportCheckedOutBy:
          return "CheckedOutBy";
        case FilterProperty.ReportExternalUrl:
          return "ExternalUrl";
        case FilterProperty.ReportIsExternal:
          return "IsExternal";
        // ProcessName is the one process property renamed rather than stripped.
        case FilterProperty.ProcessName:
          return "WorkflowName";
        case FilterProperty.ProcessCreatedBy:
        case FilterProperty.ProcessCreatedDate:
        case FilterProperty.ProcessId:
        case FilterProperty.ProcessModifiedBy:
        case FilterProperty.ProcessModifiedDate:
        case FilterProperty.ProcessType:
        case FilterProperty.ProcessVersion:
          // Every occurrence of Process is removed from the enum name, e.g. ProcessModifiedDate
          // gives ModifiedDate and ProcessId gives Id.
          return property.ToString().Replace("Process", String.Empty);
        default:
          return null;
      }
    }

    /// <summary>
    /// Anything not listed falls to Text, e.g. ApplicationName, ApplicationType, ProcessType and
    /// ReportExternalUrl.
    /// </summary>
    private static ExpressionType GetExpressionType(FilterProperty property)
    {
      switch (property)
      {
        case FilterProperty.ApplicationGuid:
        case FilterProperty.PageGuid:
        case FilterProperty.ViewGuid:
        case FilterProperty.ReportGuid:
          return ExpressionType.Guid;
        case FilterProperty.ApplicationCreatedDate:
        case FilterProperty.ApplicationModifiedDate:
        case FilterProperty.PageCreatedDate:
        case FilterProperty.PageModifiedDate:
        case FilterProperty.ViewCreatedDate:
        case FilterProperty.ViewModifiedDate:
        case FilterProperty.ReportCreatedDate:
        case FilterProperty.ReportModifiedDate:
        case FilterProperty.ProcessCreatedDate:
        case FilterProperty.ProcessModifiedDate:
          return ExpressionType.DateTime;
        case FilterProperty.ApplicationVersion:
        case FilterProperty.PageVersion:
        case FilterProperty.ViewVersion:
        case FilterProperty.ReportVersion:
        // ProcessId is typed as a number, unlike the item Guid properties, which are typed Guid.
        case FilterProperty.ProcessId:
        case FilterProperty.ProcessVersion:
          return ExpressionType.Number;
        case FilterProperty.ApplicationIsSystem:
        case FilterProperty.ApplicationIsCheckedOut:
        case FilterProperty.PageIsSystem:
        case FilterProperty.PageIsCheckedOut:
        case FilterProperty.ViewIsSystem:
        case FilterProperty.ViewIsCheckedOut:
        case FilterProperty.ReportIsSystem:
        case FilterProperty.ReportIsCheckedOut:
        case FilterProperty.ReportIsExternal:
          return ExpressionType.Boolean;
        default:
          return ExpressionType.Text;
      }
    }

    #endregion
  }
}
