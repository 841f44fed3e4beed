/*
 * Reads and writes Forms style profiles, their variables and view parameters in four forms: an
 * ArchiveX stream, XML, JSON, and database rows or a DataTable. A StyleProfile gets its state only
 * from its readers (ReadXml, ReadJson, FromXml, FromJson or the static Read over an IDataReader)
 * and exposes it through read-only properties. Its variable, file and validation group collections
 * are created lazily, so the writers check for null and for zero items and leave empty collections
 * out. Collections drive the per-item work: each collection writes the count or the wrapper
 * element, and each item writes its own attributes and children. Every XML item reader expects to
 * start on its own start element and leaves the reader past its end tag, which is what lets the
 * collection loops move on to the next sibling.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Json;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
  #region StyleProfile definition

  /// <summary>
  /// Represents a style profile definition (schema) for Forms.
  /// This is an internal class, and its APIs are not intended to be used outside its implementation.
  /// </summary>
  internal sealed class StyleProfile : ISettingsContainer
  {
    /// <summary>
    /// ToXml nests one ITEM_NODE_NAME element inside a COLLECTION_NODE_NAME element, and both
    /// FromXml methods search the text for one of these names.
    /// </summary>
    internal const string COLLECTION_NODE_NAME = "StyleProfiles";
    internal const string ITEM_NODE_NAME = "StyleProfile";

    /// <summary>
    /// Identity of the profile. StyleProfileCollection uses it as the key, and Settings passes it
    /// to the SettingCollection it creates.
    /// </summary>
    private Guid _guid;
    private String _name;
    /// <summary>
    /// Null means there is no preview form. Save, WriteXml and WriteJson all leave the value out
    /// when it is null.
    /// </summary>
    private Guid? _previewFormId;
    private String _displayName;
    private String _description;
    private String _createdBy;
    /// <summary>
    /// The dates are held in local time. Read converts database values with ToLocalTime, and Save
    /// converts them back with ToUniversalTime before it writes them.
    /// </summary>
    private DateTime _createdDate;
    private String _modifiedBy;
    private DateTime _modifiedDate;
    /// <summary>
    /// The writers emit _checkedOutBy only while this is true.
    /// </summary>
    private Boolean _isCheckedOut;
    private String _checkedOutBy;
    /// <summary>
    /// Only Read, from the Version column, and Save use this. WriteJson writes Global.VERSION as
    /// its "Version" value, not this field.
    /// </summary>
    private Int32 _version;
    /// <summary>
    /// Bit flags. IsSystem and IsInternal each test one bit, and Read casts the Flags column
    /// straight to this type.
    /// </summary>
    private StyleProfileFlags _flags;
    /// <summary>
    /// These four stay null until their getter or a reader creates them.
    /// </summary>
    private StyleProfileVariableCollection _variables;
    private CustomFileCollection _files;
    private ValidationGroupCollection _validationGroups;
    private SettingCollection _settings;

    #region Public Properties

    internal Guid Guid
    {
      get { return _guid; }
    }

    internal String Name
    {
      get { return _name; }
    }

    internal Guid? PreviewFormId
    {
      get { return _previewFormId; }
    }

    internal String DisplayName
    {
      get { return _displayName; }
    }

    /// <summary>
    /// This is true whenever the IsSystem bit is set, whatever other bits are set. For example,
    /// IsSystem|IsInternal makes both IsSystem and IsInternal true.
    /// </summary>
    public Boolean IsSystem
    {
      get { return (_flags & StyleProfileFlags.IsSystem) == StyleProfileFlags.IsSystem; }
    }

    public Boolean IsInternal
    {
      get { return (_flags & StyleProfileFlags.IsInternal) == StyleProfileFlags.IsInternal; }
    }

    /// <summary>
    /// Creates an empty collection on first access. WriteJson reads this property, so writing JSON
    /// leaves a non-null collection behind even when there were no variables.
    /// </summary>
    internal StyleProfileVariableCollection Variables
    {
      get
      {
        if (_variables == null)
        {
          _variables = new StyleProfileVariableCollection();
        }
        return _variables;
      }
    }

    internal CustomFileCollection Files
    {
      get
      {
        if (_files == null)
        {
          _files = new CustomFileCollection();
        }
        return _files;
      }
    }

    /// <summary>
    /// The collection is built with the value _guid holds at the moment of first access. Because
    /// Guid is a value type, a later change to _guid is not seen by a SettingCollection that
    /// already exists.
    /// </summary>
    internal SettingCollection Settings
    {
      get
      {
        if (_settings == null)
        {
          _settings = new SettingCollection(SettingType.Form, _guid);
        }
        return _settings;
      }
    }

    internal ValidationGroupCollection ValidationGroups
    {
      get
      {
        if (_validationGroups == null)
        {
          _validationGroups = new ValidationGroupCollection();
        }
        return _validationGroups;
      }
    }

    /// <summary>
    /// Computed on every get by calling Global.GetCreationMethod with fixed arguments. Nothing is
    /// stored.
    /// </summary>
    internal CreationMethod CreationMethod
    {
      get { return Global.GetCreationMethod(false, true); }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Every field keeps its default until one of the readers fills it.
    /// </summary>
    public StyleProfile()
    {
    }

    /// <summary>
    /// Same as Save(ax, null).
    /// </summary>
    internal void Save(ArchiveX ax)
    {
      Save(ax, null);
    }

    /// <summary>
    /// Writes the fields in a fixed order, and whatever reads the archive must take them in that
    /// same order. Variables and files each get a Boolean presence marker in front of them.
    /// CheckedOutBy and the preview id are written only when present.
    /// </summary>
    internal void Save(ArchiveX ax, String stateName)
    {
      if (ax == null)
      {
        throw new ArgumentNullException("ax");
      }

      ax.AddGuid(_guid);
      ax.AddString(_name);
      ax.AddString(_displayName);
      ax.AddString(_description);
      ax.AddString(_createdBy);
      // Converted to UTC, which pairs with the ToLocalTime calls in Read.
      ax.AddDateTime(_createdDate.ToUniversalTime());
      ax.AddString(_modifiedBy);
      ax.AddDateTime(_modifiedDate.ToUniversalTime());
      ax.AddInt32(_version);
      ax.AddBool(_isCheckedOut);
      // This string appears only after a true IsCheckedOut value, so a reader has to branch on the
      // Boolean just written.
      if (_isCheckedOut)
      {
        ax.AddString(_checkedOutBy);
      }
      ax.AddInt32((Int32)_flags);

      // A null or empty collection gives a single false value. A collection with items gives true
      // followed by that collection's own count and items.
      if (_variables != null && _variables.Count > 0)
      {
        ax.AddBool(true);
        _variables.Save(ax);
      }
      else
      {
        ax.AddBool(false);
      }

      if (_files != null && _files.Count > 0)
      {
        ax.AddBool(true);
        _files.Save(ax);
      }
      else
      {
        ax.AddBool(false);
      }

      // Written last, as its string form, and only when the value is set.
      if (_previewFormId != null)
      {
        ax.AddString(_previewFormId.ToString());
      }
    }

    /// <summary>
    /// ReadToFollowing scans forward to the first StyleProfile element at any depth and skips any
    /// wrapper elements. If there is none, the profile is left as it was.
    /// </summary>
    internal void FromXml(String xml)
    {
      using (StringReader sr = new StringReader(xml))
      {
        using (XmlReader xr = XmlHelper.CreateXmlReader(sr))
        {
          if (xr.ReadToFollowing(ITEM_NODE_NAME))
          {
            ReadXml(xr);
          }
        }
      }
    }

    /// <summary>
    /// Produces SourceCode.Forms &gt; StyleProfiles &gt; StyleProfile. Both FromXml here and
    /// StyleProfileCollection.FromXml can read this shape.
    /// </summary>
    internal String ToXml()
    {
      StringBuilder sb = new StringBuilder();
      using (XmlWriter xw = XmlHelper.CreateXmlWriter(sb))
      {
        xw.WriteStartElement("SourceCode.Forms");
        // The "0.#" format keeps at most one decimal and drops a zero fraction, so 4.0 becomes
        // "4".
        xw.WriteAttributeString("Version", Global.VERSION.ToString("0.#"));

        xw.WriteStartElement(COLLECTION_NODE_NAME);
        {
          xw.WriteStartElement(ITEM_NODE_NAME);
          WriteXml(xw);
          xw.WriteEndElement(); // ITEM_NODE_NAME
        }
        xw.WriteEndElement(); // COLLECTION_NODE_NAME

        xw.WriteEndElement(); // SourceCode.Forms
      }

      return sb.ToString();
    }

    /// <summary>
    /// The reader must be on a StyleProfile start element. Attributes are read first, then the
    /// child elements up to the matching end tag, and the reader is left just past that end tag so
    /// a collection loop can continue.
    /// </summary>
    internal void ReadXml(XmlReader reader)
    {
      if (reader == null)
      {
        throw new ArgumentNullException("reader");
      }

      if (reader.HasAttributes)
      {
        reader.MoveToFirstAttribute();
        // The flags are cleared so that only the attributes present decide them. When the element
        // has no attributes at all, this branch is skipped and _flags is not reset.
        _flags = StyleProfileFlags.None;
        do
        {
          String att = reader.Name;
          switch (att)
          {
            case "ID":
              _guid = new Guid(reader.Value);
              break;
            case "IsSystem":
              // XmlConvert.ToBoolean accepts only lowercase "true", "false", "1" and "0". WriteXml
              // writes Boolean.ToString(), which is "True", so the value is lowercased to avoid a
              // FormatException.
              if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
              {
                _flags |= StyleProfileFlags.IsSystem;
              }
              break;
            case "IsInternal":
              if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
              {
                _flags |= StyleProfileFlags.IsInternal;
              }
              break;
            case "IsCheckedOut":
              _isCheckedOut = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
              break;
            case "CheckedOutBy":
              _checkedOutBy = reader.Value;
              break;
          }
        } while (reader.MoveToNextAttribute());
        // Returns from the attribute nodes to the element itself, so that IsEmptyElement and
        // ReadStartElement act on the element.
        reader.MoveToElement();
      }

      // The element's own name is stored so the loop stops at its own end tag and not at the end
      // tag of a nested child.
      String end = reader.Name;
      // This must be captured before ReadStartElement moves the reader. A self-closing
      // <StyleProfile/> has no end tag, so calling ReadEndElement on it would throw.
      Boolean isEmptyElement = reader.IsEmptyElement;
      reader.ReadStartElement();
      if (isEmptyElement)
      {
        return;
      }

      // Each case has to advance the reader or the loop never ends. ReadElementString and Skip
      // both consume the whole child element, and unknown children are skipped.
      while (reader.NodeType != XmlNodeType.EndElement || reader.Name != end)
      {
        switch (reader.Name)
        {
          case "Name":
            _name = reader.ReadElementString();
            break;
          case "PreviewFormId":
            // ReadString returns the element's text. A non-empty value is parsed as a Guid, and
            // for an empty one Skip moves past the element.
            String previewFormIdString = reader.ReadString();
            if (!String.IsNullOrEmpty(previewFormIdString))
            {
              _previewFormId = new Guid(previewFormIdString);
            }
            else
            {
              reader.Skip();
            }
            break;
          case "DisplayName":
            _displayName = reader.ReadElementString();
            break;
          case "Description":
            _description = reader.ReadElementString();
            break;
          case "Variables":
            // A new collection replaces any existing one. Its ReadXml consumes the whole Variables
            // element, including the end tag.
            _variables = new StyleProfileVariableCollection();
            _variables.ReadXml(reader, this);
            break;
          case "Files":
            _files = new CustomFileCollection();
            _files.ReadXml(reader, this);
            break;
          default:
            reader.Skip();
            break;
        }
      }

      reader.ReadEndElement(); // end
    }

    /// <summary>
    /// Writes only attributes and children. The caller opens and closes the StyleProfile element
    /// around this call, as ToXml and StyleProfileCollection.WriteXml do.
    /// </summary>
    internal void WriteXml(XmlWriter writer)
    {
      if (writer == null)
      {
        throw new ArgumentNullException("writer");
      }

      writer.WriteAttributeString("ID", _guid.ToString());
      if (IsSystem)
      {
        // Written only when true, as "True". ReadXml lowercases it before parsing, and an absent
        // attribute reads as a cleared bit.
        writer.WriteAttributeString("IsSystem", IsSystem.ToString());
      }
      if (IsInternal)
      {
        writer.WriteAttributeString("IsInternal", IsInternal.ToString());
      }
      // Always written, unlike the two flag attributes.
      writer.WriteAttributeString("IsCheckedOut", _isCheckedOut.ToString());
      if (_isCheckedOut)
      {
        writer.WriteAttributeString("CheckedOutBy", _checkedOutBy);
      }

      // Null and empty strings are both left out, so an empty name written here reads back as
      // null.
      if (!String.IsNullOrEmpty(_name))
      {
        writer.WriteElementString("Name", _name);
      }
      if (_previewFormId != null)
      {
        writer.WriteElementString("PreviewFormId", _previewFormId.ToString());
      }
      if (!String.IsNullOrEmpty(_displayName))
      {
        writer.WriteElementString("DisplayName", _displayName);
      }
      if (!String.IsNullOrEmpty(_description))
      {
        writer.WriteElementString("Description", _description);
      }

      if (_variables != null && _variables.Count > 0)
      {
        // The wrapper element is written here because the variable collection's WriteXml writes
        // only the Variable items.
        writer.WriteStartElement("Variables");
        _variables.WriteXml(writer);
        writer.WriteEndElement();
      }

      if (_files != null && _files.Count > 0)
      {
        writer.WriteStartElement("Files");
        _files.WriteXml(writer);
        writer.WriteEndElement();
      }
    }

    /// <summary>
    /// A null or empty definition throws ArgumentOutOfRangeException. The reader is disposed once
    /// ReadJson returns.
    /// </summary>
    internal void FromJson(String definition)
    {
      if (String.IsNullOrEmpty(definition))
      {
        throw new ArgumentOutOfRangeException("definition");
      }

      using (JsonReader reader = new JsonReader(definition))
      {
        this.ReadJson(reader);
      }
    }

    internal String ToJson()
    {
      StringBuilder sb = new StringBuilder();
      using (JsonWriter writer = new JsonWriter(sb))
      {
        this.WriteJson(writer);
      }
      return sb.ToString();
    }

    /// <summary>
    /// If the first Read returns false, nothing changes. Property names are uppercased so they
    /// match without regard to case: "displayName" and "DisplayName" both reach DISPLAYNAME.
    /// Unknown names are skipped. Unlike ReadXml, this does not reset _flags, so flag values are
    /// ORed into whatever bits are already set.
    /// </summary>
    internal void ReadJson(JsonReader reader)
    {
      if (reader == null)
      {
        throw new ArgumentNullException("reader");
      }

      if (reader.Read())
      {
        reader.ReadStartObject();
        while (reader.JsonType != JsonReaderTypes.ObjectEnd)
        {
          String item = reader.ReadName().ToUpperInvariant();
          switch (item)
          {
            case "ID":
              _guid = new Guid(reader.ReadString());
              break;
            case "ISSYSTEM":
              // IsSystem and IsInternal arrive as strings because WriteJson writes them with
              // ToString(). IsCheckedOut is a JSON Boolean and is read with ReadBoolean.
              if (Convert.ToBoolean(reader.ReadString().ToLowerInvariant()))
              {
                _flags |= StyleProfileFlags.IsSystem;
              }
              break;
            case "ISINTERNAL":
              if (Convert.ToBoolean(reader.ReadString().ToLowerInvariant()))
              {
                _flags |= StyleProfileFlags.IsInternal;
              }
              break;
            case "NAME":
              _name = reader.ReadString();
              break;
            case "PREVIEWFORMID":
              String previewFormIdString = reader.ReadString();
              if (!String.IsNullOrEmpty(previewFormIdString))
              {
                _previewFormId = new Guid(previewFormIdString);
              }
              break;
            case "DISPLAYNAME":
              _displayName = reader.ReadString();
              break;
            case "DESCRIPTION":
              _description = reader.ReadString();
              break;
            case "ISCHECKEDOUT":
              _isCheckedOut = reader.ReadBoolean();
              break;
            case "CHECKEDOUTBY":
              _checkedOutBy = reader.ReadString();
              break;
            case "VARIABLES":
              // Each StyleProfileVariable.ReadJson call consumes one whole object, including its
              // closing brace, so the loop reaches ArrayEnd. Items are added through Variables, so
              // any existing ones are kept and the list is not cleared.
              reader.ReadStartArray();
              while (reader.JsonType != JsonReaderTypes.ArrayEnd)
              {
                StyleProfileVariable svar = new StyleProfileVariable(this);
                svar.ReadJson(reader);
                this.Variables.Add(svar);
              }
              reader.ReadEndArray();
              break;
            case "FILES":
              reader.ReadStartArray();
              while (reader.JsonType != JsonReaderTypes.ArrayEnd)
              {
                // Same pattern as the variables array. Files creates the collection on first use.
                CustomFile file = new CustomFile(this);
                file.ReadJson(reader);
                this.Files.Add(file);
              }
              reader.ReadEndArray();
              break;
            default:
              reader.Skip();
              break;
          }
        }
      }
    }

    /// <summary>
    /// Writes one JSON object. ID and Version are always present. Strings are written whenever they
    /// are non-null, so an empty string is kept here, while WriteXml drops it.
    /// </summary>
    internal void WriteJson(JsonWriter writer)
    {
      if (writer == null)
      {
        throw new ArgumentNullException("writer");
      }

      writer.WriteStartObject();

      writer.WriteNameValue("ID", this.Guid.ToString());
      writer.WriteNameValue("Version", Global.VERSION.ToString("0.#"));
      if (this.IsSystem)
      {
        writer.WriteNameValue("IsSystem", this.IsSystem.ToString());
      }
      if (this.IsInternal)
      {
        writer.WriteNameValue("IsInternal", this.IsInternal.ToString());
      }
      writer.WriteNameValue("IsCheckedOut", _isCheckedOut);
      if (_isCheckedOut)
      {
        writer.WriteNameValue("CheckedOutBy", _checkedOutBy);
      }
      if (_name != null)
      {
        writer.WriteNameValue("Name", _name);
      }
      if (_previewFormId != null)
      {
        writer.WriteNameValue("PreviewFormId", _previewFormId.ToString());
      }
      if (_displayName != null)
      {
        writer.WriteNameValue("DisplayName", _displayName);
      }
      if (_description != null)
      {
        writer.WriteNameValue("Description", _description);
      }

      // Reading the property creates an empty collection if there was none. Only a collection with
      // at least one item produces a "Variables" array.
      if (this.Variables.Count > 0)
      {
        writer.WriteName("Variables");
        writer.WriteStartArray();
        foreach (StyleProfileVariable item in this.Variables)
        {
          item.WriteJson(writer);
        }
        writer.WriteEndArray();
      }

      if (this.Files.Count > 0)
      {
        writer.WriteName("Files");
        writer.WriteStartArray();
        foreach (CustomFile file in this.Files)
        {
          file.WriteJson(writer);
        }
        writer.WriteEndArray();
      }

      writer.WriteEndObject();
    }
    #endregion

    #region Static Methods

    /// <summary>
    /// Every ordinal is looked up once before the loop, so a missing column makes GetOrdinal throw
    /// before any row is read. Each row is first parsed from its Definition XML, and then any
    /// non-null column overwrites the parsed value. A repeated ID makes Add throw, because the
    /// collection is keyed by Guid.
    /// </summary>
    internal static StyleProfileCollection Read(IDataReader reader)
    {
      if (reader == null)
      {
        throw new ArgumentNullException("reader");
      }

      Int32 ID_Ordinal = reader.GetOrdinal("ID");
      Int32 Name_Ordinal = reader.GetOrdinal("Name");
      Int32 DisplayName_Ordinal = reader.GetOrdinal("DisplayName");
      Int32 Description_Ordinal = reader.GetOrdinal("Description");
      Int32 Definition_Ordinal = reader.GetOrdinal("Definition");
      Int32 CreatedBy_Ordinal = reader.GetOrdinal("CreatedBy");
      Int32 CreatedDate_Ordinal = reader.GetOrdinal("CreatedDate");
      Int32 ModifiedBy_Ordinal = reader.GetOrdinal("ModifiedBy");
      Int32 ModifiedDate_Ordinal = reader.GetOrdinal("ModifiedDate");
      Int32 Version_Ordinal = reader.GetOrdinal("Version");
      Int32 IsCheckedOut_Ordinal = reader.GetOrdinal("IsCheckedOut");
      Int32 CheckedOutBy_Ordinal = reader.GetOrdinal("CheckedOutBy");
      Int32 Flags_Ordinal = reader.GetOrdinal("Flags");

      StyleProfileCollection profiles = new StyleProfileCollection();
      while (reader.Read())
      {
        StyleProfile profile = new StyleProfile();

        // The order matters. The XML goes first so that the columns win: a definition Name of "a"
        // and a Name column of "b" leave "b".
        if (!reader.IsDBNull(Definition_Ordinal))
        {
          profile.FromXml(reader.GetString(Definition_Ordinal));
        }

        if (!reader.IsDBNull(ID_Ordinal))
        {
          // This overwrites the ID attribute parsed from the definition, so the row's key is the
          // one the collection uses.
          profile._guid = reader.GetGuid(ID_Ordinal);
        }
        if (!reader.IsDBNull(Name_Ordinal))
        {
          profile._name = reader.GetString(Name_Ordinal);
        }
        if (!reader.IsDBNull(DisplayName_Ordinal))
        {
          profile._displayName = reader.GetString(DisplayName_Ordinal);
        }
        if (!reader.IsDBNull(Description_Ordinal))
        {
          profile._description = reader.GetString(Description_Ordinal);
        }
        if (!reader.IsDBNull(CreatedBy_Ordinal))
        {
          profile._createdBy = reader.GetString(CreatedBy_Ordinal);
        }
        if (!reader.IsDBNull(CreatedDate_Ordinal))
        {
          // ToLocalTime treats an Unspecified kind as UTC, which matches Save writing
          // ToUniversalTime values.
          profile._createdDate = reader.GetDateTime(CreatedDate_Ordinal).ToLocalTime();
        }
        if (!reader.IsDBNull(ModifiedBy_Ordinal))
        {
          profile._modifiedBy = reader.GetString(ModifiedBy_Ordinal);
        }
        if (!reader.IsDBNull(ModifiedDate_Ordinal))
        {
          profile._modifiedDate = reader.GetDateTime(ModifiedDate_Ordinal).ToLocalTime();
        }
        if (!reader.IsDBNull(Version_Ordinal))
        {
          profile._version = reader.GetInt32(Version_Ordinal);
        }
        if (!reader.IsDBNull(IsCheckedOut_Ordinal))
        {
          profile._isCheckedOut = reader.GetBoolean(IsCheckedOut_Ordinal);
        }
        if (!reader.IsDBNull(CheckedOutBy_Ordinal))
        {
          profile._checkedOutBy = reader.GetString(CheckedOutBy_Ordinal);
        }
        if (!reader.IsDBNull(Flags_Ordinal))
        {
          // Cast without checking, so bits beyond IsSystem and IsInternal are kept.
          profile._flags = (StyleProfileFlags)reader.GetInt32(Flags_Ordinal);
        }

        profiles.Add(profile);
      }

      return profiles;
    }

    /// <summary>
    /// The column order must match the order of the values passed to Rows.Add in AsTable, because
    /// those values are positional.
    /// </summary>
    internal static DataTable CreateTable()
    {
      DataTable table = new DataTable
      {
        Columns =
        {
          { "ID", typeof (Guid) },
          { "Flags", typeof (Int32) },
          { "Name", typeof (String) },
          { "DisplayName", typeof (String) },
          { "Description", typeof (String) },
          { "Definition", typeof (String) },
          { "PreviewFormID", typeof (Guid) },
        }
      };
      return table;
    }

    internal const String DATA_TABLE_TYPE_NAME = "Form.StyleProfileTableType";

    /// <summary>
    /// Appends one row to the given table, or to a new one when the table is null, and returns it.
    /// This allows chaining: AsTable(b, AsTable(a)) gives a table with two rows. Definition is the
    /// full ToXml text, and a null DisplayName is stored as an empty string.
    /// </summary>
    internal static DataTable AsTable(StyleProfile item, DataTable table = null)
    {
      if (table == null)
      {
        table = CreateTable();
      }

      String definition = item.ToXml();
      table.Rows.Add(item.Guid, item._flags, item.Name, item.DisplayName ?? String.Empty, item._description, definition, item.PreviewFormId);
      return table;
    }

    #endregion

    /// <summary>
    /// Explicit interface members that forward to the internal Guid and Settings properties.
    /// </summary>
    Guid ISettingsContainer.Guid
    {
      get { return this.Guid; }
    }

    SettingCollection ISettingsContainer.Settings
    {
      get { return this.Settings; }
    }
  }

  #endregion

  #region StyleProfileCollection definition

  /// <summary>
  /// Items are keyed by StyleProfile.Guid. With a null comparer and a threshold of 7,
  /// KeyedCollection uses the default Guid comparer and builds its lookup dictionary only once the
  /// count passes 7. Up to that point, lookups by key scan the list.
  /// </summary>
  internal sealed class StyleProfileCollection : KeyedCollection<Guid, StyleProfile>, ISettingsContainerCollection
  {
    #region Public Methods
    internal StyleProfileCollection()
      : base(null, 7)
    {
    }

    protected override Guid GetKeyForItem(StyleProfile item)
    {
      return item.Guid;
    }

    /// <summary>
    /// Writes the count first and then each profile in list order, so a reader knows how many to
    /// expect.
    /// </summary>
    internal void Save(ArchiveX ax)
    {
      if (ax == null)
      {
        throw new ArgumentNullException("ax");
      }

      ax.AddInt32(this.Count);
      foreach (StyleProfile profile in Items)
      {
        profile.Save(ax);
      }
    }

    /// <summary>
    /// If no StyleProfiles element is found, the collection is left unchanged. Otherwise ReadXml
    /// clears it first.
    /// </summary>
    public void FromXml(String xml)
    {
      using (StringReader sr = new StringReader(xml))
      {
        using (XmlReader xr = XmlHelper.CreateXmlReader(sr))
        {
          if (xr.ReadToFollowing(StyleProfile.COLLECTION_NODE_NAME))
          {
            ReadXml(xr);
          }
        }
      }
    }

    /// <summary>
    /// Unlike StyleProfile.ToXml, this one writes every profile, and WriteXml supplies the
    /// StyleProfiles wrapper.
    /// </summary>
    public String ToXml()
    {
      StringBuilder sb = new StringBuilder();
      using (XmlWriter xw = XmlHelper.CreateXmlWriter(sb))
      {
        xw.WriteStartElement("SourceCode.Forms");
        xw.WriteAttributeString("Version", Global.VERSION.ToString("0.#"));
        WriteXml(xw);
        xw.WriteEndElement();
      }

      return sb.ToString();
    }

    /// <summary>
    /// The reader must be on the StyleProfiles element. Any existing items are removed first.
    /// </summary>
    internal void ReadXml(XmlReader reader)
    {
      if (reader == null)
      {
        throw new ArgumentNullException("reader");
      }

      this.Clear();

      Boolean isEmptyElement = reader.IsEmptyElement;
      reader.ReadStartElement();
      if (isEmptyElement)
      {
        return;
      }

      // The first EndElement reached at this level is the collection's own, because each profile's
      // ReadXml consumes its end tag and Skip consumes any other element.
      while (reader.NodeType != XmlNodeType.EndElement)
      {
        if (reader.Name.Equals(StyleProfile.ITEM_NODE_NAME))
        {
          StyleProfile node = new StyleProfile();
          node.ReadXml(reader);
          // Add throws if two profiles carry the same ID.
          this.Add(node);
        }
        else
        {
          reader.Skip();
        }
      }

      reader.ReadEndElement(); // collection
    }

    /// <summary>
    /// This writes its own wrapper element, unlike StyleProfileVariableCollection.WriteXml.
    /// </summary>
    internal void WriteXml(XmlWriter writer)
    {
      if (writer == null)
      {
        throw new ArgumentNullException("writer");
      }

      writer.WriteStartElement(StyleProfile.COLLECTION_NODE_NAME);

      foreach (StyleProfile profile in this)
      {
        writer.WriteStartElement(StyleProfile.ITEM_NODE_NAME);
        profile.WriteXml(writer);
        writer.WriteEndElement();
      }

      writer.WriteEndElement();
    }
    #endregion

    int ISettingsContainerCollection.Count
    {
      get { return this.Count; }
    }
    /// <summary>
    /// Exposes the indexers as ISettingsContainer. The Guid lookup throws KeyNotFoundException when
    /// no profile has that key.
    /// </summary>
    ISettingsContainer ISettingsContainerCollection.this[int index]
    {
      get { return this[index]; }
    }
    ISettingsContainer ISettingsContainerCollection.this[Guid guid]
    {
      get { return this[guid]; }
    }
  }
  #endregion

  #region StyleProfileVariable definition

  /// <summary>
  /// Represents a variable in a form style profile.
  /// </summary>
  internal sealed class StyleProfileVariable
  {
    /// <summary>
    /// ToXml can use the collection name as a wrapper, and FromXml searches for the item name.
    /// </summary>
    internal const String COLLECTION_NODE_NAME = "Variables";
    internal const String ITEM_NODE_NAME = "Variable";

    private Guid _guid;
    private String _name;
    private String _displayName;
    private String _value;
    private String _type;

    /// <summary>
    /// The fields start at their defaults and are filled by ReadXml or ReadJson.
    /// </summary>
    internal StyleProfileVariable(StyleProfile styleProfile)
    {
    }

    #region Public Properties

    internal Guid Guid
    {
      get { return _guid; }
    }

    internal String Name
    {
      get { return _name; }
    }

    internal String DisplayName
    {
      get { return _displayName; }
    }

    internal String Value
    {
      get { return _value; }
    }

    internal String Type
    {
      get { return _type; }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Writes only the name, value and type, in that order. The Guid and display name are not part
    /// of the archive form.
    /// </summary>
    internal void Save(ArchiveX ax)
    {
      if (ax == null)
      {
        throw new ArgumentNullException("ax");
      }

      ax.AddString(_name);
      ax.AddString(_value);
      ax.AddString(_type);
    }

    /// <summary>
    /// Follows the same reader protocol as StyleProfile.ReadXml. Only the ID attribute is
    /// recognised, and unknown children are skipped.
    /// </summary>
    internal void ReadXml(XmlReader reader)
    {
      if (reader == null)
      {
        throw new ArgumentNullException("reader");
      }

      if (reader.HasAttributes)
      {
        reader.MoveToFirstAttribute();
        do
        {
          String att = reader.Name;
          switch (att)
          {
            case "ID":
              _guid = new Guid(reader.Value);
              break;
          }
        } while (reader.MoveToNextAttribute());
        reader.MoveToElement();
      }

      // Stored so the loop ends at this variable's own end tag. The empty-element check just below
      // prevents a ReadEndElement call on <Variable/>.
      String end = reader.Name;
      Boolean isEmptyElement = reader.IsEmptyElement;
      reader.ReadStartElement();
      if (isEmptyElement)
      {
        return;
      }

      while (reader.NodeType != XmlNodeType.EndElement || reader.Name != end)
      {
        switch (reader.Name)
        {
          case "Name":
            _name = reader.ReadElementString();
            break;
          case "DisplayName":
            _displayName = reader.ReadElementString();
            break;
          case "Value":
            _value = reader.ReadElementString();
            break;
          case "Type":
            _type = reader.ReadElementString();
            break;
          default:
            reader.Skip();
            break;
        }
      }

      reader.ReadEndElement(); // end
    }

    internal void WriteXml(XmlWriter writer)
    {
      if (writer == null)
      {
        throw new ArgumentNullException("writer");
      }

      // The ID is always written, even when the other values are left out.
      writer.WriteAttributeString("ID", _guid.ToString());

      if (!String.IsNullOrEmpty(this.Name))
      {
        writer.WriteElementString("Name", this.Name);
      }
      if (!String.IsNullOrEmpty(this.DisplayName))
      {
        writer.WriteElementString("DisplayName", this.DisplayName);
      }
      if (!String.IsNullOrEmpty(this.Value))
      {
        writer.WriteElementString("Value", this.Value);
      }
      if (!String.IsNullOrEmpty(this.Type))
      {
        writer.WriteElementString("Type", this.Type);
      }
    }

    /// <summary>
    /// The reader must be at the start of an object. ReadEndObject consumes the closing brace, so
    /// the array loop in StyleProfile.ReadJson sees the next element. WriteJson writes no ID or
    /// display name, so those values do not survive a JSON round trip.
    /// </summary>
    internal void ReadJson(JsonReader reader)
    {
      if (reader == null)
      {
        throw new ArgumentNullException("reader");
      }

      reader.ReadStartObject();
      while (reader.JsonType != JsonReaderTypes.ObjectEnd)
      {
        String item = reader.ReadName().ToUpperInvariant();
        switch (item)
        {
          case "NAME":
            _name = reader.ReadString();
            break;
          case "VALUE":
            _value = reader.ReadString();
            break;
          case "TYPE":
            _type = reader.ReadString();
            break;
          default:
            reader.Skip();
            break;
        }
      }
      reader.ReadEndObject();
    }

    internal void WriteJson(JsonWriter writer)
    {
      if (writer == null)
      {
        throw new ArgumentNullException("writer");
      }

      writer.WriteStartObject();

      // Empty strings are left out here, whereas StyleProfile.WriteJson keeps them.
      if (!String.IsNullOrEmpty(this.Name))
      {
        writer.WriteNameValue("Name", this.Name);
      }
      if (!String.IsNullOrEmpty(this.Value))
      {
        writer.WriteNameValue("Value", this.Value);
      }
      if (!String.IsNullOrEmpty(this.Type))
      {
        writer.WriteNameValue("Type", this.Type);
      }

      writer.WriteEndObject();
    }

    #endregion
  }
  #endregion

  #region StyleProfileVariableCollection definition

  /// <summary>
  /// Represents of collection of StyleProfileVariables used to make up the variables of a StyleProfile.
  /// </summary>
  internal sealed class StyleProfileVariableCollection : Collection<StyleProfileVariable>
  {
    #region Public Methods
    /// <summary>
    /// Writes the count and then each item in order. This is the layout StyleProfile.Save puts
    /// after its true presence marker.
    /// </summary>
    internal void Save(ArchiveX ax)
    {
      ax.AddInt32(this.Count);
      foreach (StyleProfileVariable item in Items)
      {
        item.Save(ax);
      }
    }

    /// <summary>
    /// When writeCollectionNode is false, the Variable elements are written with no enclosing
    /// element.
    /// </summary>
    public String ToXml(Boolean writeCollectionNode = true)
    {
      StringBuilder builder = new StringBuilder();
      using (System.Xml.XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(builder))
      {
        if (writeCollectionNode)
        {
          xmlWriter.WriteStartElement(StyleProfileVariable.COLLECTION_NODE_NAME);
        }
        this.WriteXml(xmlWriter);
        if (writeCollectionNode)
        {
          xmlWriter.WriteEndElement();
        }
      }
      return builder.ToString();
    }

    /// <summary>
    /// Null or empty input returns null, not an empty collection. The scan goes to the first
    /// Variable element, and siblings are read until an EndElement (the parent's closing tag) or
    /// None (end of input). This works with either form ToXml produces. For example,
    /// &lt;Variables&gt;&lt;Variable/&gt;&lt;Variable/&gt;&lt;/Variables&gt; stops on
    /// &lt;/Variables&gt; with 2 items.
    /// </summary>
    internal static StyleProfileVariableCollection FromXml(String definition, StyleProfile parent)
    {
      if (String.IsNullOrEmpty(definition))
      {
        return null;
      }

      StyleProfileVariableCollection collection = new StyleProfileVariableCollection();

      using (StringReader sr = new StringReader(definition))
      using (XmlReader xr = XmlHelper.CreateXmlReader(sr))
      {
        if (xr.ReadToFollowing(StyleProfileVariable.ITEM_NODE_NAME))
        {
          // Each ReadXml call leaves the reader after its item, and Skip passes over other
          // elements, so every pass moves the reader forward.
          while (xr.NodeType != System.Xml.XmlNodeType.EndElement && xr.NodeType != System.Xml.XmlNodeType.None)
          {
            if (xr.Name.Equals(StyleProfileVariable.ITEM_NODE_NAME))
            {
              StyleProfileVariable replacement = new StyleProfileVariable(parent);
              replacement.ReadXml(xr);
              collection.Add(replacement);
            }
            else
            {
              xr.Skip();
            }
          }
        }
      }

      return collection;
    }
    #endregion

    #region Internal Methods
    /// <summary>
    /// The reader must be on the Variables element. The collection is cleared first, and items are
    /// added in document order.
    /// </summary>
    internal void ReadXml(XmlReader reader, StyleProfile parent)
    {
      if (reader == null)
      {
        throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));
      }

      this.Clear();

      Boolean isEmptyElement = reader.IsEmptyElement;
      reader.ReadStartElement();
      if (isEmptyElement)
      {
        return;
      }

      // Stops at the collection's own end tag, because each item read consumes its own end tag.
      while (reader.NodeType != XmlNodeType.EndElement)
      {
        if (reader.Name.Equals(StyleProfileVariable.ITEM_NODE_NAME))
        {
          StyleProfileVariable node = new StyleProfileVariable(parent);
          node.ReadXml(reader);
          this.Add(node);
        }
        else
        {
          reader.Skip();
        }
      }

      reader.ReadEndElement(); // collection
    }

    /// <summary>
    /// Writes only the Variable items. The caller supplies the wrapper, as StyleProfile.WriteXml
    /// and ToXml do.
    /// </summary>
    internal void WriteXml(XmlWriter writer)
    {
      if (writer == null)
      {
        throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));
      }

      foreach (StyleProfileVariable variable in this)
      {
        writer.WriteStartElement(StyleProfileVariable.ITEM_NODE_NAME);
        variable.WriteXml(writer);
        writer.WriteEndElement();
      }
    }
    #endregion
  }
  #endregion

  #region ViewParameter definition

  /// <summary>
  /// Represents a parameter for a view's data source.
  /// </summary>
  internal sealed class ViewParameter
  {
    /// <summary>
    /// Used the same way as the variable names: as the wrapper in ToXml and as the search target in
    /// FromXml.
    /// </summary>
    internal const String COLLECTION_NODE_NAME = "Parameters";
    internal const String ITEM_NODE_NAME = "Parameter";

    private Guid _guid;
    private String _name;
    private String _displayName;
    /// <summary>
    /// Written as the enum name in the XML DataType attribute and as an Int32 in the archive.
    /// </summary>
    private ParameterDataType _dataType;
    private String _defaultValue;

    internal ViewParameter()
    {
    }

    #region Public Properties

    internal Guid Guid
    {
      get { return _guid; }
    }

    internal String Name
    {
      get { return _name; }
    }

    internal String DisplayName
    {
      get { return _displayName; }
    }

    internal ParameterDataType DataType
    {
      get { return _dataType; }
    }

    /// <summary>
    /// This is the only settable property on ViewParameter.
    /// </summary>
    internal String DefaultValue
    {
      get { return _defaultValue; }
      set { _defaultValue = value; }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Writes all five fields in a fixed order: the Guid, the two strings, the data type as an
    /// Int32, and then the default value.
    /// </summary>
    internal void Save(ArchiveX ax)
    {
      if (ax == null)
      {
        throw new ArgumentNullException("ax");
      }

      ax.AddGuid(_guid);
      ax.AddString(_name);
      ax.AddString(_displayName);
      ax.AddInt32((Int32)this.DataType);
      ax.AddString(_defaultValue);
    }

    internal void ReadXml(XmlReader reader)
    {
      if (reader == null)
      {
        throw new ArgumentNullException("reader");
      }

      if (reader.HasAttributes)
      {
        reader.MoveToFirstAttribute();
        do
        {
          String att = reader.Name;
          switch (att)
          {
            case "ID":
              _guid = new Guid(reader.Value);
              break;
            case "DataType":
              // With ignoreCase set to true, "string" and "String" parse alike, and a numeric
              // string is accepted too. A name that matches nothing throws ArgumentException.
              _dataType = (ParameterDataType)Enum.Parse(typeof(ParameterDataType), reader.Value, true);
              break;
          }
        } while (reader.MoveToNextAttribute());
        reader.MoveToElement();
      }

      // This uses the same end-name and empty-element handling as the other ReadXml methods, so a
      // self-closing <Parameter/> returns early.
      String end = reader.Name;
      Boolean isEmptyElement = reader.IsEmptyElement;
      reader.ReadStartElement();
      if (isEmptyElement)
      {
        return;
      }

      while (reader.NodeType != XmlNodeType.EndElement || reader.Name != end)
      {
        switch (reader.Name)
        {
          case "Name":
            _name = reader.ReadElementString();
            break;
          case "DisplayName":
            _displayName = reader.ReadElementString();
            break;
          case "DefaultValue":
            _defaultValue = reader.ReadElementString();
            break;
          default:
            reader.Skip();
            break;
        }
      }

      reader.ReadEndElement(); // end
    }

    internal void WriteXml(XmlWriter writer)
    {
      if (writer == null)
      {
        throw new ArgumentNullException("writer");
      }

      writer.WriteAttributeString("ID", _guid.ToString());
      // Always written, even for the default enum value.
      writer.WriteAttributeString("DataType", _dataType.ToString());

      if (!String.IsNullOrEmpty(this.Name))
      {
        writer.WriteElementString("Name", this.Name);
      }
      if (!String.IsNullOrEmpty(this.DisplayName))
      {
        writer.WriteElementString("DisplayName", this.DisplayName);
      }
      // An empty default value is left out and reads back as null.
      if (!String.IsNullOrEmpty(this.DefaultValue))
      {
        writer.WriteElementString("DefaultValue", this.DefaultValue);
      }
    }

    #endregion
  }
  #endregion

  #region ViewParameterCollection definition

  /// <summary>
  /// Represents of collection of Parameters used to make up the parameters of a View's DataSource.
  /// </summary>
  internal sealed class ViewParameterCollection : Collection<ViewParameter>
  {
    #region Public Methods
    /// <summary>
    /// Writes the count and then each parameter in order, matching ViewParameter.Save for each
    /// item.
    /// </summary>
    internal void Save(ArchiveX ax)
    {
      ax.AddInt32(this.Count);
      foreach (ViewParameter item in Items)
      {
        item.Save(ax);
      }
    }

    /// <summary>
    /// Same shape as StyleProfileVariableCollection.ToXml: Parameter items, with an optional
    /// Parameters wrapper around them.
    /// </summary>
    public String ToXml(Boolean writeCollectionNode = true)
    {
      StringBuilder builder = new StringBuilder();
      using (System.Xml.XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(builder))
      {
        if (writeCollectionNode)
        {
          xmlWriter.WriteStartElement(ViewParameter.COLLECTION_NODE_NAME);
        }
        this.WriteXml(xmlWriter);
        if (writeCollectionNode)
        {
          xmlWriter.WriteEndElement();
        }
      }
      return builder.ToString();
    }

    /// <summary>
    /// Null or empty input returns null. Otherwise the Parameter elements after the first one found
    /// are read until an EndElement or the end of input, so both wrapped and bare fragments load.
    /// </summary>
    internal static ViewParameterCollection FromXml(String definition)
    {
      if (String.IsNullOrEmpty(definition))
      {
        return null;
      }

      ViewParameterCollection collection = new ViewParameterCollection();

      using (StringReader sr = new StringReader(definition))
      using (XmlReader xr = XmlHelper.CreateXmlReader(sr))
      {
        if (xr.ReadToFollowing(ViewParameter.ITEM_NODE_NAME))
        {
          while (xr.NodeType != System.Xml.XmlNodeType.EndElement && xr.NodeType != System.Xml.XmlNodeType.None)
          {
            if (xr.Name.Equals(ViewParameter.ITEM_NODE_NAME))
            {
              ViewParameter replacement = new ViewParameter();
              replacement.ReadXml(xr);
              collection.Add(replacement);
            }
            else
            {
              xr.Skip();
            }
          }
        }
      }

      return collection;
    }
    #endregion

    #region Internal Methods
    /// <summary>
    /// The reader must be on the Parameters element. Existing items are cleared, and items are
    /// added in document order.
    /// </summary>
    internal void ReadXml(XmlReader reader, View parent)
    {
      if (reader == null)
      {
        throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));
      }

      this.Clear();

      Boolean isEmptyElement = reader.IsEmptyElement;
      reader.ReadStartElement();
      if (isEmptyElement)
      {
        return;
      }

      // Each ViewParameter.ReadXml consumes its end tag, so the first EndElement reached here
      // closes the collection.
      while (reader.NodeType != XmlNodeType.EndElement)
      {
        if (reader.Name.Equals(ViewParameter.ITEM_NODE_NAME))
        {
          ViewParameter node = new ViewParameter();
          node.ReadXml(reader);
          this.Add(node);
        }
        else
        {
          reader.Skip();
        }
      }

      reader.ReadEndElement(); // collection
    }

    /// <summary>
    /// Writes only the Parameter items. The caller supplies the wrapper, as ToXml does when
    /// writeCollectionNode is true.
    /// </summary>
    internal void WriteXml(XmlWriter writer)
    {
      if (writer == null)
      {
        throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));
      }

      foreach (ViewParameter variable in this)
      {
        writer.WriteStartElement(ViewParameter.ITEM_NODE_NAME);
        variable.WriteXml(writer);
        writer.WriteEndElement();
      }
    }
    #endregion
  }
  #endregion
}
