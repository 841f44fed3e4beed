/*
 * Holds the definition of a control type: its identity and names, category and flags, the names of
 * the methods a control exposes, its properties XML, and lazily created collections of data types,
 * events, methods and implementations. Instances are filled either from a binary archive or from
 * database result sets. The archive path goes through Create and Load, which read fields in
 * exactly the order Save writes them and check the archive version before later fields. On the
 * database path, Read builds the collection of control types from the main rows. ReadDataTypes,
 * ReadEvents, ReadDataTypeControlTypes, ReadImplementations and ReadControlTypeFiles then attach
 * child rows to that collection by Guid or name, so Read runs first and ReadImplementations runs
 * before ReadControlTypeFiles. GetMethodsTable and GetMethodParametersTable turn the methods back
 * into DataTables and assign Guids where they are missing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using SCM = SourceCode.Serialization;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.Forms.Management
{
  /// <summary>        
  /// <para>
  /// Encapsulates the definition of a control type, including it's category, name and its 
  /// properties.
  /// </para>
  /// 
  /// <threadsafety static="false" instance="false" />
  /// </summary>
  [DebuggerDisplay("{DisplayName}, Category={Category}, FullName={FullName}")]
  public class ControlTypeInfo : IControlTypeInfo
  {
    internal const string COLLECTION_NODE_NAME = "ControlTypes";
    internal const string ITEM_NODE_NAME = "ControlType";
    
    /// <summary>
    /// Backing field for DefaultEvent. Load and Read write it directly, which skips the Events
    /// membership check in the setter while events are not yet loaded.
    /// </summary>
    private string _defaultEvent;
    /// <summary>
    /// These four collection fields stay null until their property is first read or until Load or
    /// Read fills them. Save treats a null field differently from an empty collection.
    /// </summary>
    private ControlTypeDataTypeInfoCollection _dataTypes;
    private ControlTypeEventInfoCollection _events;
    private ControlTypeMethodCollection _methods;
    private ControlTypeImplementationCollection _implementations;

    /// <summary>
    /// Parsed form of _properties. ControlTypeProperties builds it on demand, and it is discarded
    /// whenever Properties is set.
    /// </summary>
    private ControlTypePropertyCollection _controlTypeProperties;
    private string _properties;
    /// <summary>
    /// Lock object used only while ControlTypeProperties builds the parsed collection.
    /// </summary>
    private object _syncPropertiesExpansion = new object();
    
    /// <summary>        
    /// <para>
    /// Initializes a new instance of the <see cref="ControlTypeInfo" /> class.
    /// </para>
    /// </summary>
    public ControlTypeInfo()
    {
      // Every new instance starts with a random Guid. Load and Read overwrite it, but Read keeps
      // it when the ID column is NULL.
      Guid = Guid.NewGuid();
    }

    #region Properties

    /// <summary>
    /// Gets or sets the db-assigned guid value.
    /// </summary>
    /// <value>The db-assigned guid value.</value>
    public Guid Guid
    {
      get;
      set;
    }

    /// <summary>        
    /// <para>
    /// Gets or sets the CategoryID for the control.
    /// </para>
    /// </summary>      
    public ControlTypeCategory Category
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the flags for the control.
    /// </summary>
    /// <value>The flags for the control.</value>
    public ControlTypeFlags Flags
    {
      get;
      set;
    }

    /// <summary>        
    /// <para>
    /// Gets or sets the name of the control.
    /// </para>
    /// </summary>            
    public string Name
    {
      get;
      set;
    }

    /// <summary>        
    /// <para>
    /// Gets or sets the display name of the control.
    /// </para>
    /// </summary>
    public string DisplayName
    {
      get;
      set;
    }

    /// <summary>        
    /// <para>
    /// Gets or sets the assembly-qualified name of the control.
    /// </para>
    /// </summary>
    public string FullName
    {
      // Reads the first entry of Implementations, which creates an empty collection if none
      // existed. With no implementations the result is null.
      get
      {
        // hack: return the first implementation
        if (Implementations.Count == 0)
          return null;

        return Implementations[0].FullName;
      }
      set
      {
        // A null value is ignored, so this setter cannot clear FullName.
        if (value == null)
          return;

        // Example: with two implementations, only the first one's FullName changes. With none, a
        // single new implementation for the ASP.NET platform is added, so a later get returns the
        // same value.
        var fullName = value;

        // hack: set the first full name
        if (Implementations.Count > 0)
        {
          Implementations[0].FullName = fullName;
        }
        else
        {
          var codeImpl = new ControlTypeImplementation() { FullName = fullName };
          codeImpl.Platform = "ASP.NET";
          Implementations.Add(codeImpl);
        }
      }
    }

    /// <summary>
    /// Gets or sets the group in which the control is grouped under in the composer's toolbox.
    /// </summary>
    /// <value>The group the control type belongs to.</value>
    public string Group
    {
      get;
      set;
    }

    /// <summary>        
    /// <para>
    /// Gets or sets the XML definition of the properties supported by this control. 
    /// </para>
    /// </summary>
    public string Properties
    {
      get
      {
        return this._properties;
      }
      set
      {
        // Setting new XML drops the parsed collection, so the next ControlTypeProperties access
        // parses the new value instead of returning properties built from the old text.
        this._properties = value;
        this._controlTypeProperties = null;
      }
    }

    /// <summary>        
    /// <para>
    /// Gets or sets the style (for default property Styles) of the control. 
    /// </para>
    /// </summary>      
    public string Styles
    {
      get;
      set;
    }

    /// <summary>        
    /// <para>
    /// Gets or sets the default event for the control.
    /// </para>
    /// </summary>
    public string DefaultEvent
    {
      get
      {
        return this._defaultEvent;
      }
      set
      {
        // Events must already contain the name before it can be set. For example, with Events
        // holding only Click, setting Change throws while setting Click succeeds. A freshly
        // created empty Events rejects every value.
        if (!this.Events.Contains(value))
        {
          throw new ArgumentOutOfRangeException("value", SR.GetString("ErrorDefaultEventNotInEventCollection", new object[] { value }));
        }
        this._defaultEvent = value;
      }
    }

    /// <summary>
    /// Gets or sets the execute method of the control.
    /// </summary>
    public string ExecuteMethod
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the get value method of the control.
    /// </summary>
    public string GetValueMethod
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the get default value method of the control.
    /// </summary>
    public string GetDefaultValueMethod
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the get items method of the control.
    /// </summary>
    public string GetItemsMethod
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the set value method of the control.
    /// </summary>
    public string SetValueMethod
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the set items method of the control.
    /// </summary>
    public string SetItemsMethod
    {
      get;
      set;
    }

    /// <summary>        
    /// <para>
    /// Gets or sets the setting items method of the control.
    /// </para>
    /// </summary>
    public string SettingItemsMethod
    {
      get;
      set;
    }

    /// <summary>        
    /// <para>
    /// Gets or sets the get property method of the control.
    /// </para>
    /// </summary>
    public string GetPropertyMethod
    {
      get;
      set;
    }

    /// <summary>        
    /// <para>
    /// Gets or sets the set property method of the control.
    /// </para>
    /// </summary>
    public string SetPropertyMethod
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the set rules method of the control.
    /// </summary>
    /// <value>The set rules method of the control.</value>
    public string SetRulesMethod
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the validation method of the control.
    /// </summary>
    /// <value>The validation method of the control.</value>
    public string ValidationMethod
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the analyzer full name.
    /// </summary>
    /// <value>The analyzer full name.</value>
    public string AnalyzerFullName
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the save state method of the control.
    /// </summary>
    /// <value>The save state method of the control.</value>
    public string SaveStateMethod
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the load state method of the control.
    /// </summary>
    /// <value>The load state method of the control.</value>
    public string LoadStateMethod
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the created by.
    /// </summary>
    /// <value>The created by.</value>
    public string CreatedBy
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the modified by.
    /// </summary>
    /// <value>The modified by.</value>
    public string ModifiedBy
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the created date.
    /// </summary>
    /// <value>The created date.</value>
    public DateTime CreatedDate
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the modified date.
    /// </summary>
    /// <value>The modified date.</value>
    public DateTime ModifiedDate
    {
      get;
      set;
    }

    /// <summary>        
    /// <para>
    /// Gets the supported data types for this control.
    /// </para>
    /// </summary>
    public ControlTypeDataTypeInfoCollection DataTypes
    {
      // Reading this creates an empty collection, which changes what Save writes: the presence
      // flag becomes true with a count of zero instead of false.
      get
      {
        if (this._dataTypes == null)
        {
          this._dataTypes = new ControlTypeDataTypeInfoCollection();
        }
        return this._dataTypes;
      }

    }

    /// <summary>
    /// Gets a list of string defining the control type event
    /// </summary>
    public ControlTypeEventInfoCollection Events
    {
      // Same lazy creation as DataTypes, with the same effect on Save. The DefaultEvent setter
      // reads this collection too, so it can create it.
      get
      {
        if (this._events == null)
        {
          this._events = new ControlTypeEventInfoCollection();
        }
        return this._events;
      }
    }

    /// <summary>
    /// Gets a list of methods defining the control type methods
    /// </summary>
    public ControlTypeMethodCollection Methods
    {
      // Same lazy creation as DataTypes. Load replaces this field or sets it to null directly,
      // without going through this getter.
      get
      {
        if (this._methods == null)
        {
          this._methods = new ControlTypeMethodCollection();
        }

        return this._methods;
      }
    }

    /// <summary>
    /// Gets a list of implementations that support this control for a
    /// certain platform.
    /// </summary>
    public ControlTypeImplementationCollection Implementations
    {
      // Same lazy creation as DataTypes. FullName and IsCustomControl read through here, so
      // calling either can create an empty collection.
      get
      {
        if (this._implementations == null)
        {
          this._implementations = new ControlTypeImplementationCollection();
        }

        return this._implementations;
      }
    }

    /// <summary>
    /// Parses the Properties XML on first access. The outer null check skips the lock once the
    /// collection is built, and the inner check under the lock stops a second thread from parsing
    /// again after the first has finished.
    /// </summary>
    internal ControlTypePropertyCollection ControlTypeProperties
    {
      get
      {
        if (this._controlTypeProperties == null)
        {
          lock (this._syncPropertiesExpansion)
          {
            if (this._controlTypeProperties == null)
            {
              this._controlTypeProperties = new ControlTypePropertyCollection();
              // FromXml runs only for non-empty text, so null or empty XML yields an empty
              // collection without calling the parser.
              if (!string.IsNullOrEmpty(this._properties))
              {
                this._controlTypeProperties.FromXml(this._properties);
              }
            }
          }
        }
        return this._controlTypeProperties;
      }
    }

    /// <summary>
    /// Gets whether or not the control type has an implementation for the
    /// custom control platform.
    /// </summary>
    public bool IsCustomControl
    {
      [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1",
        Justification = "LINQ to Objects with enumeration of null collection returns empty.")]
      get
      {
        // Returns true when at least one implementation has Platform equal to CustomControl, using
        // case-sensitive ordinal string equality. Reading it creates an empty Implementations
        // collection if none existed.
        if (Implementations != null)
          return Implementations.Where(x => (x.Platform == "CustomControl")).Any();

        return false;
      }
    }

    #endregion

    #region Methods

    #region Shared

    /// <summary>
    /// Builds a new instance and fills it from the archive's current position. The archive advances
    /// past this control type, so ControlTypeInfoCollection.Load can call this repeatedly for
    /// consecutive items.
    /// </summary>
    internal static ControlTypeInfo Create(SCM.ArchiveX ax)
    {
      ThrowHelper.CheckNull("ax", ax);

      var instance = new ControlTypeInfo();
      instance.Load(ax);
      return instance;
    }
    #endregion

    #region Member

    /// <summary>
    /// Each Get call consumes the next value in the archive. Adding, removing or reordering a field
    /// here without the same change in Save misaligns every later read.
    /// </summary>
    internal void Load(SCM.ArchiveX ax)
    {
      ThrowHelper.CheckNull("ax", ax);

      this.Guid = ax.GetGuid();
      this.Category = (ControlTypeCategory)ax.GetInt32();
      this.Flags = (ControlTypeFlags)ax.GetInt32();
      this.Name = ax.GetString();
      this.DisplayName = ax.GetString();
      this.Group = ax.GetString();
      // Goes through the Properties setter, so any properties parsed earlier on this instance are
      // discarded.
      this.Properties = ax.GetString();
      this.Styles = ax.GetString();
      // Written to the field rather than DefaultEvent because events come later in the stream. The
      // setter would check against the Events the instance had before loading and could throw.
      this._defaultEvent = ax.GetString();
      this.ExecuteMethod = ax.GetString();
      this.GetValueMethod = ax.GetString();
      this.GetDefaultValueMethod = ax.GetString();
      this.GetItemsMethod = ax.GetString();
      this.SetValueMethod = ax.GetString();
      this.SetItemsMethod = ax.GetString();
      this.SettingItemsMethod = ax.GetString();
      this.GetPropertyMethod = ax.GetString();
      this.SetPropertyMethod = ax.GetString();
      this.SetRulesMethod = ax.GetString();
      this.ValidationMethod = ax.GetString();

      // Later fields exist only in newer archive versions. A version 1 archive ends the scalar
      // part after ValidationMethod; version 2 adds AnalyzerFullName, version 3 adds the two state
      // methods and version 4 adds the audit fields. Skipped fields keep whatever value the
      // instance already had.
      if (ax.Version >= 2)
        this.AnalyzerFullName = ax.GetString();

      if (ax.Version >= 3)
      {
        this.SaveStateMethod = ax.GetString();
        this.LoadStateMethod = ax.GetString();
      }

      if (ax.Version >= 4)
      {
        this.CreatedBy = ax.GetString();
        this.CreatedDate = ax.GetDateTime();
        this.ModifiedBy = ax.GetString();
        // Save stores ModifiedDate in UTC, so it is converted back to local time here. CreatedDate
        // is read and written without conversion.
        this.ModifiedDate = ax.GetDateTime().ToLocalTime();
      }

      // Each collection is preceded by a presence flag. When the flag is false the field is set to
      // null, so the next Save writes false again and the flag stays stable across round trips.
      if(ax.GetBool())
      {
        this._dataTypes = new ControlTypeDataTypeInfoCollection();
        int count = ax.GetInt32();
        // count-- > 0 runs exactly count times: for 3 it tests 3, 2 and 1, then stops at 0. A zero
        // or negative count adds nothing.
        while(count-- > 0)
          this._dataTypes.Add((ControlDataType)ax.GetInt32());
      }
      else
      {
        this._dataTypes = null;
      }

      if(ax.GetBool())
      {
        this._events = new ControlTypeEventInfoCollection();
        int count = ax.GetInt32();
        while(count-- > 0)
          this._events.Add(ax.GetString());
      }
      else
      {
        this._events = null;
      }
      
      if (ax.GetBool())
      {
        this._methods = new ControlTypeMethodCollection();
        // The methods and implementations collections read their own layout, which must start
        // right after the flag.
        this._methods.Load(ax);
      }
      else
      {
        this._methods = null;
      }

      if (ax.GetBool())
      {
        this._implementations = new ControlTypeImplementationCollection();
        this._implementations.Load(ax);
      }
      else
      {
        this._implementations = null;
      }
    }


    /// <summary>
    /// Writes the same sequence that Load reads, with the same checks on ax.Version, so an archive
    /// of a given version round-trips field for field.
    /// </summary>
    internal void Save(SCM.ArchiveX ax)
    {
      ThrowHelper.CheckNull("ax", ax);

      ax.AddGuid(this.Guid);
      ax.AddInt32((int)this.Category);
      ax.AddInt32((int)this.Flags);
      ax.AddString(this.Name);
      ax.AddString(this.DisplayName);
      ax.AddString(this.Group);
      // Writes the Properties XML string as held; the parsed ControlTypeProperties collection is
      // not consulted.
      ax.AddString(this.Properties);
      ax.AddString(this.Styles);
      ax.AddString(this._defaultEvent);
      ax.AddString(this.ExecuteMethod);
      ax.AddString(this.GetValueMethod);
      ax.AddString(this.GetDefaultValueMethod);
      ax.AddString(this.GetItemsMethod);
      ax.AddString(this.SetValueMethod);
      ax.AddString(this.SetItemsMethod);
      ax.AddString(this.SettingItemsMethod);
      ax.AddString(this.GetPropertyMethod);
      ax.AddString(this.SetPropertyMethod);
      ax.AddString(this.SetRulesMethod);
      ax.AddString(this.ValidationMethod);

      if (ax.Version >= 2)
        ax.AddString(this.AnalyzerFullName);

      if (ax.Version >= 3)
      {
        ax.AddString(this.SaveStateMethod);
        ax.AddString(this.LoadStateMethod);
      }

      if (ax.Version >= 4)
      {
        ax.AddString(this.CreatedBy);
        ax.AddDateTime(this.CreatedDate);
        ax.AddString(this.ModifiedBy);
        // ModifiedDate is converted to UTC before writing, matching the ToLocalTime call in Load.
        ax.AddDateTime(this.ModifiedDate.ToUniversalTime());
      }

      // Checks the field rather than DataTypes so that saving does not create an empty collection.
      // A collection that was read but left empty still writes true followed by a count of 0.
      if(this._dataTypes != null)
      {
        ax.AddBool(true);
        ax.AddInt32(this._dataTypes.Count);
        foreach(ControlDataType dataType in this._dataTypes)
          ax.AddInt32((int)dataType);
      }
      else
      {
        ax.AddBool(false);
      }

      if(this._events != null)
      {
        ax.AddBool(true);
        ax.AddInt32(this._events.Count);
        foreach(string e in this._events)
          ax.AddString(e);
      }
      else
      {
        ax.AddBool(false);
      }

      // The methods and implementations collections write their own contents after the flag, which
      // is the layout their Load expects.
      if (_methods != null)
      {
        ax.AddBool(true);
        _methods.Save(ax);
      }
      else
      {
        ax.AddBool(false);
      }

      if (_implementations != null)
      {
        ax.AddBool(true);
        _implementations.Save(ax);
      }
      else
      {
        ax.AddBool(false);
      }
    }
    #endregion

    #region IDataReader

    /// <summary>
    /// Creates one ControlTypeInfo per row of the current result set, filling only its scalar
    /// fields. Data types, events, implementations and files come from the other Read methods,
    /// which take the returned collection. That collection is the ControlTypes of a new
    /// ControlTypeExplorer.
    /// </summary>
    internal static ControlTypeInfoCollection Read(IDataReader reader)
    {
      ThrowHelper.CheckNull("reader", reader);

      // Ordinals are looked up once before the loop. GetOrdinal fails if any of these columns is
      // absent from the result set, even a column that is often NULL.
      var idOrdinal = reader.GetOrdinal("ID");
      var categoryIdOrdinal = reader.GetOrdinal("CategoryID");
      var flagsOrdinal = reader.GetOrdinal("Flags");
      var nameOrdinal = reader.GetOrdinal("Name");
      var displayNameOrdinal = reader.GetOrdinal("DisplayName");
      var groupOrdinal = reader.GetOrdinal("Group");
      var propertiesOrdinal = reader.GetOrdinal("Properties");
      var stylesOrdinal = reader.GetOrdinal("Styles");
      var defaultEventOrdinal = reader.GetOrdinal("DefaultEventName");
      var execOrdinal = reader.GetOrdinal("ExecuteMethod");
      var getValOrdinal = reader.GetOrdinal("GetValueMethod");
      var getDefValOrdinal = reader.GetOrdinal("GetDefaultValueMethod");
      var getItemsOrdinal = reader.GetOrdinal("GetItemsMethod");
      var setValOrdinal = reader.GetOrdinal("SetValueMethod");
      var setItemsOrdinal = reader.GetOrdinal("SetItemsMethod");
      var settingItemsOrdinal = reader.GetOrdinal("SettingItemsMethod");
      var getPropOrdinal = reader.GetOrdinal("GetPropertyMethod");
      var setPropOrdinal = reader.GetOrdinal("SetPropertyMethod");
      var setRulesOrdindal = reader.GetOrdinal("SetRulesMethod");
      var validationOrdinal = reader.GetOrdinal("ValidationMethod");
      var analyzerFullNameOrdinal = reader.GetOrdinal("AnalyzerFullName");
      var saveStateOrdinal = reader.GetOrdinal("SaveStateMethod");
      var loadStateOrdinal = reader.GetOrdinal("LoadStateMethod");
      var createdDataOrdinal = reader.GetOrdinal("CreatedDate");
      var modifiedDateOrdinal = reader.GetOrdinal("ModifiedDate");
      var createdByOrdinal = reader.GetOrdinal("CreatedBy");
      var modifiedByOrdinal = reader.GetOrdinal("ModifiedBy");

      ControlTypeInfo controlType;
      var explorer = new ControlTypeExplorer();
      var collection = explorer.ControlTypes;
      while (reader.Read())
      {
        controlType = new ControlTypeInfo();
        // Each column is copied only when it is not NULL. A NULL leaves the default: the random
        // Guid from the constructor, zero-valued enums, null strings or DateTime.MinValue.
        if (!reader.IsDBNull(idOrdinal))
          controlType.Guid = reader.GetGuid(idOrdinal);

        if (!reader.IsDBNull(categoryIdOrdinal))
          controlType.Category = (ControlTypeCategory)reader.GetInt32(categoryIdOrdinal);

        if (!reader.IsDBNull(flagsOrdinal))
          controlType.Flags = (ControlTypeFlags)reader.GetInt32(flagsOrdinal);

        if (!reader.IsDBNull(nameOrdinal))
          controlType.Name = reader.GetString(nameOrdinal);

        if (!reader.IsDBNull(displayNameOrdinal))
          controlType.DisplayName = reader.GetString(displayNameOrdinal);

        if (!reader.IsDBNull(groupOrdinal))
          controlType.Group = reader.GetString(groupOrdinal);

        if (!reader.IsDBNull(propertiesOrdinal))
          controlType.Properties = reader.GetString(propertiesOrdinal);

        if (!reader.IsDBNull(stylesOrdinal))
          controlType.Styles = reader.GetString(stylesOrdinal);

        // Assigned to the field because Events is still empty for this row, so the DefaultEvent
        // setter would throw.
        if (!reader.IsDBNull(defaultEventOrdinal))
          controlType._defaultEvent = reader.GetString(defaultEventOrdinal);

        if (!reader.IsDBNull(execOrdinal))
          controlType.ExecuteMethod = reader.GetString(execOrdinal);

        if (!reader.IsDBNull(getValOrdinal))
          controlType.GetValueMethod = reader.GetString(getValOrdinal);

        if (!reader.IsDBNull(getDefValOrdinal))
          controlType.GetDefaultValueMethod = reader.GetString(getDefValOrdinal);

        if (!reader.IsDBNull(getItemsOrdinal))
          controlType.GetItemsMethod = reader.GetString(getItemsOrdinal);

        if (!reader.IsDBNull(setValOrdinal))
          controlType.SetValueMethod = reader.GetString(setValOrdinal);

        if (!reader.IsDBNull(setItemsOrdinal))
          controlType.SetItemsMethod = reader.GetString(setItemsOrdinal);

        if (!reader.IsDBNull(settingItemsOrdinal))
          controlType.SettingItemsMethod = reader.GetString(settingItemsOrdinal);

        if (!reader.IsDBNull(getPropOrdinal))
          controlType.GetPropertyMethod = reader.GetString(getPropOrdinal);

        if (!reader.IsDBNull(setPropOrdinal))
          controlType.SetPropertyMethod = reader.GetString(setPropOrdinal);

        if (!reader.IsDBNull(setRulesOrdindal))
          controlType.SetRulesMethod = reader.GetString(setRulesOrdindal);

        if (!reader.IsDBNull(validationOrdinal))
          controlType.ValidationMethod = reader.GetString(validationOrdinal);

        if (!reader.IsDBNull(analyzerFullNameOrdinal))
          controlType.AnalyzerFullName = reader.GetString(analyzerFullNameOrdinal);

        if (!reader.IsDBNull(saveStateOrdinal))
          controlType.SaveStateMethod = reader.GetString(saveStateOrdinal);

        if (!reader.IsDBNull(loadStateOrdinal))
          controlType.LoadStateMethod = reader.GetString(loadStateOrdinal);

        if (!reader.IsDBNull(createdDataOrdinal))
          controlType.CreatedDate = reader.GetDateTime(createdDataOrdinal);

        // ModifiedDate is converted to local time, as in Load; CreatedDate is taken as returned.
        if (!reader.IsDBNull(modifiedDateOrdinal))
          controlType.ModifiedDate = reader.GetDateTime(modifiedDateOrdinal).ToLocalTime();

        if (!reader.IsDBNull(createdByOrdinal))
          controlType.CreatedBy = reader.GetString(createdByOrdinal);

        if (!reader.IsDBNull(modifiedByOrdinal))
          controlType.ModifiedBy = reader.GetString(modifiedByOrdinal);

        collection.Add(controlType);
      }

      return collection;
    }

    /// <summary>
    /// Each row adds one data type to the control type found by the row's ControlTypeID Guid in
    /// items. The name is parsed case-insensitively, so any casing of a member's name gives the
    /// same value. A name that matches no member makes Enum.Parse throw.
    /// </summary>
    internal static void ReadDataTypes(ControlTypeInfoCollection items, IDataReader reader)
    {
      ThrowHelper.CheckNull("items", items);
      ThrowHelper.CheckNull("reader", reader);

      var controlTypeIdOrdinal = reader.GetOrdinal("ControlTypeID");
      var nameOrdinal = reader.GetOrdinal("Name");

      var controlTypeId = Guid.Empty;
      string controlDataType = null;

      while (reader.Read())
      {
        if (!reader.IsDBNull(controlTypeIdOrdinal))
          controlTypeId = reader.GetGuid(controlTypeIdOrdinal);

        if (!reader.IsDBNull(nameOrdinal))
          controlDataType = reader.GetString(nameOrdinal);

        items[controlTypeId].DataTypes.Add((ControlDataType)Enum.Parse(typeof(ControlDataType), controlDataType, true));
      }
    }

    /// <summary>
    /// Appends each event name to the Events of the control type found by ControlTypeID in items.
    /// Once this has run, the DefaultEvent setter accepts the names added here.
    /// </summary>
    internal static void ReadEvents(ControlTypeInfoCollection items, IDataReader reader)
    {
      ThrowHelper.CheckNull("items", items);
      ThrowHelper.CheckNull("reader", reader);

      var controlTypeIdOrdinal = reader.GetOrdinal("ControlTypeID");
      var nameOrdinal = reader.GetOrdinal("Name");

      var controlTypeId = Guid.Empty;
      string eventName = null;

      while (reader.Read())
      {
        if (!reader.IsDBNull(controlTypeIdOrdinal))
          controlTypeId = reader.GetGuid(controlTypeIdOrdinal);

        if (!reader.IsDBNull(nameOrdinal))
          eventName = reader.GetString(nameOrdinal);

        items[controlTypeId].Events.Add(eventName);
      }
    }

    /// <summary>
    /// Links data types and control types in both directions. Each row's data type is added to the
    /// control type's DataTypes, and the control type is added to the list kept for that data type
    /// in the explorer's SupportedControls. Rows flagged IsDefault or IsReadOnly also register the
    /// control type under that data type in DefaultControls or ReadOnlyControls. items must have an
    /// Explorer for the three map lookups.
    /// </summary>
    internal static void ReadDataTypeControlTypes(ControlTypeInfoCollection items, IDataReader reader)
    {
      ThrowHelper.CheckNull("items", items);
      ThrowHelper.CheckNull("reader", reader);

      var dataTypeOrdinal = reader.GetOrdinal("DataType");
      var controlNameOrdinal = reader.GetOrdinal("ControlName");
      var isDefaultOrdinal = reader.GetOrdinal("IsDefault");
      var isReadOnlyOrdinal = reader.GetOrdinal("IsReadOnly");

      var defaultControls = items.Explorer.DefaultControls;
      var readOnlyControls = items.Explorer.ReadOnlyControls;
      var supportedControls = items.Explorer.SupportedControls;

      string currentControlName = null;
      List<ControlTypeInfo> controlTypeList = null;

      while (reader.Read())
      {
        string dataType = !reader.IsDBNull(dataTypeOrdinal) ? reader.GetString(dataTypeOrdinal) : null;
        string controlName = !reader.IsDBNull(controlNameOrdinal) ? reader.GetString(controlNameOrdinal) : null;
        // IsDefault and IsReadOnly are read as integers. Convert.ToBoolean maps 0 to false and any
        // other value to true, and NULL counts as false.
        bool isDefault = !reader.IsDBNull(isDefaultOrdinal) ? Convert.ToBoolean(reader.GetInt32(isDefaultOrdinal)) : false;
        bool isReadOnly = !reader.IsDBNull(isReadOnlyOrdinal) ? Convert.ToBoolean(reader.GetInt32(isReadOnlyOrdinal)) : false;

        // Rows with a missing or empty control name or data type are skipped entirely. Here the
        // control type is looked up by Name, not by Guid.
        if (!string.IsNullOrEmpty(controlName) && !string.IsNullOrEmpty(dataType))
        {
          var controlType = items[controlName];
          var controlDataType = (ControlDataType)Enum.Parse(typeof(ControlDataType), dataType, true);

          if (isDefault)
            defaultControls.Add(controlDataType, controlType);

          if (isReadOnly)
            readOnlyControls.Add(controlDataType, controlType);

          if (string.IsNullOrEmpty(currentControlName) || !currentControlName.Equals(dataType))
          {
            // Creates the list for a data type the first time it appears and reuses it afterwards,
            // so all control types for one data type share one list.
            if (!supportedControls.TryGetValue(controlDataType, out controlTypeList))
            {
              controlTypeList = new List<ControlTypeInfo>();
              supportedControls.Add(controlDataType, controlTypeList);
            }
          }

          controlType.DataTypes.Add(controlDataType);
          controlTypeList.Add(controlType);
        }
      }
    }

    /// <summary>
    /// Builds one ControlTypeImplementation per row and attaches it to the control type with the
    /// row's ControlTypeID. Unlike ReadDataTypes and ReadEvents, this method first checks items
    /// with Contains and drops rows whose control type is not present.
    /// </summary>
    internal static void ReadImplementations(ControlTypeInfoCollection items, IDataReader reader)
    {
      ThrowHelper.CheckNull("items", items);
      ThrowHelper.CheckNull("reader", reader);

      var idOrdinal = reader.GetOrdinal("ID");
      var controlTypeIdOrdinal = reader.GetOrdinal("ControlTypeID");
      var fullNameOrdinal = reader.GetOrdinal("FullName");
      var platformOrdinal = reader.GetOrdinal("Platform");
      var isSystemOrdinal = reader.GetOrdinal("IsSystem");

      var implId = Guid.Empty;
      var controlTypeId = Guid.Empty;
      string fullName = null;
      string platform = null;
      bool isSystem = false;

      while (reader.Read())
      {
        if (!reader.IsDBNull(idOrdinal))
          implId = reader.GetGuid(idOrdinal);

        if (!reader.IsDBNull(controlTypeIdOrdinal))
          controlTypeId = reader.GetGuid(controlTypeIdOrdinal);

        if (!reader.IsDBNull(fullNameOrdinal))
          fullName = reader.GetString(fullNameOrdinal);

        if (!reader.IsDBNull(platformOrdinal))
          platform = reader.GetString(platformOrdinal);

        // IsSystem is read with GetBoolean, while ReadDataTypeControlTypes reads its flags as
        // integers.
        if (!reader.IsDBNull(isSystemOrdinal))
          isSystem = reader.GetBoolean(isSystemOrdinal);

        var impl = new ControlTypeImplementation();
        impl.FullName = fullName;
        impl.Guid = implId;
        impl.Platform = platform;
        impl.IsSystem = isSystem;

        if (items.Contains(controlTypeId))
          items[controlTypeId].Implementations.Add(impl);
      }
    }

    /// <summary>
    /// Attaches file records to implementations by ImplementationID, so ReadImplementations must
    /// have run first; otherwise no implementation matches and the rows are dropped. Each row scans
    /// every control type, so the work grows with the number of rows times the number of control
    /// types.
    /// </summary>
    internal static void ReadControlTypeFiles(ControlTypeInfoCollection items, IDataReader reader)
    {
      ThrowHelper.CheckNull("items", items);
      ThrowHelper.CheckNull("reader", reader);

      var idOrdinal = reader.GetOrdinal("ID");
      var implIdOrdinal = reader.GetOrdinal("ImplementationID");
      var hashOrdinal = reader.GetOrdinal("Hash");
      var orderOrdinal = reader.GetOrdinal("Order");

      var fileId = Guid.Empty;
      var implId = Guid.Empty;
      string hash = null;
      int order = 0;

      while (reader.Read())
      {
        if (!reader.IsDBNull(idOrdinal))
          fileId = reader.GetGuid(idOrdinal);

        if (!reader.IsDBNull(implIdOrdinal))
          implId = reader.GetGuid(implIdOrdinal);

        if (!reader.IsDBNull(hashOrdinal))
          hash = reader.GetString(hashOrdinal);

        if (!reader.IsDBNull(orderOrdinal))
          order = reader.GetInt32(orderOrdinal);

        // One ControlTypeFile is made per row. If the same implementation Guid appears under
        // several control types, the same file object is added to each of them.
        var file = new ControlTypeFile();
        file.Hash = hash;
        file.Guid = fileId;
        file.Order = order;

        foreach (var controlType in items)
        {
          if (controlType.Implementations.Contains(implId))
          {
            controlType.Implementations[implId].Files.Add(file);
          }
        }
      }
    }
    #endregion

    /// <summary>
    /// Produces one row per method, each carrying this control type's Guid as ControlTypeID. A
    /// method with an empty Guid is given a new one that stays on the method, so
    /// GetMethodParametersTable produces the same MethodID values whichever of the two runs first.
    /// </summary>
    internal DataTable GetMethodsTable()
    {
      var table = new DataTable();

      table.Columns.Add("ID", typeof(Guid));
      table.Columns.Add("ControlTypeID", typeof(Guid));
      table.Columns.Add("ReturnTypeID", typeof(string));
      table.Columns.Add("Name", typeof(string));
      table.Columns.Add("DisplayName", typeof(string));
      table.Columns.Add("Description", typeof(string));

      foreach (var method in Methods)
      {
        DataRow row = table.NewRow();
        if (method.Guid == Guid.Empty)
        {
          method.Guid = Guid.NewGuid();
        }

        row["ID"] = method.Guid;
        row["ControlTypeID"] = this.Guid;
        // The return type enum is stored as its integer value.
        row["ReturnTypeID"] = (int)method.ReturnType;
        row["Name"] = method.Name;
        row["DisplayName"] = method.DisplayName;
        row["Description"] = method.Description;

        table.Rows.Add(row);
      }

      return table;
    }

    /// <summary>
    /// Puts all parameters of all methods into one table, linked to their method through MethodID
    /// and to this control type through ControlTypeID. Empty method and parameter Guids are
    /// replaced, and the new values are stored back on the objects.
    /// </summary>
    internal DataTable GetMethodParametersTable()
    {
      var table = new DataTable();

      table.Columns.Add("ID", typeof(Guid));
      table.Columns.Add("ControlTypeID", typeof(Guid));
      table.Columns.Add("MethodID", typeof(Guid));
      table.Columns.Add("DataTypeID", typeof(int));
      table.Columns.Add("Order", typeof(string));
      table.Columns.Add("Name", typeof(string));
      table.Columns.Add("DisplayName", typeof(string));
      table.Columns.Add("Description", typeof(string));
      table.Columns.Add("IsRequired", typeof(bool));

      foreach (var method in Methods)
      {
        if (method.Guid == Guid.Empty)
        {
          method.Guid = Guid.NewGuid();
        }

        // Order restarts at zero for each method and follows the order of Parameters. For example,
        // a method with three parameters gives 0, 1 and 2, and the next method starts again at 0.
        var order = 0;
        foreach (var parameter in method.Parameters)
        {
          DataRow row = table.NewRow();
          if (parameter.Guid == Guid.Empty)
          {
            parameter.Guid = Guid.NewGuid();
          }

          row["ID"] = parameter.Guid;
          row["ControlTypeID"] = this.Guid;
          row["MethodID"] = method.Guid;
          // Parameter data types are stored as their integer enum values.
          row["DataTypeID"] = (int)parameter.DataType;
          row["Order"] = order++;
          row["Name"] = parameter.Name;
          row["DisplayName"] = parameter.DisplayName;
          row["Description"] = parameter.Description;
          row["IsRequired"] = parameter.IsRequired;

          table.Rows.Add(row);
        }
      }

      return table;
    }
    #endregion
  }
}
