/*
 * Describes one mapping of an action, used for both its parameters and its results. The source and
 * target sides each have subform and instance Guids, an ID, name, display name, type, path, path
 * name and path display name. There is also a literal source value, a target path type and a
 * required flag. Values are read from an ArchiveX stream by Load and exposed through getters; only
 * TargetPathType can be changed afterwards, and only from inside the assembly.
 */
using System;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Forms.Client.Eventing
{
  public sealed class Mapping : IClientObjectWithGuid
  {
    Guid _guid = Guid.Empty;
    Guid _sourceSubFormGuid = Guid.Empty;
    Guid _sourceInstanceGuid = Guid.Empty;
    Guid _sourceSubFormInstanceGuid = Guid.Empty;
    string _sourceID;
    string _sourceName;
    string _sourceDisplayName;
    string _sourcePathName;
    string _sourcePathDisplayName;
    MappingSourceType _sourceType;
    string _sourceValue;
    string _sourcePath;
    Guid _targetSubFormGuid = Guid.Empty;
    Guid _targetInstanceGuid = Guid.Empty;
    Guid _targetSubFormInstanceGuid = Guid.Empty;
    string _targetID;
    string _targetName;
    string _targetDisplayName;
    string _targetPathType;
    string _targetPathName;
    string _targetPathDisplayName;
    MappingTargetType _targetType;
    string _targetPath;
    bool _isRequired;
    readonly Action _action;

    private Mapping() { }

    /// <summary>
    /// The action is stored as given; MappingCollection checks it for null before calling this.
    /// </summary>
    internal Mapping(Action action)
    {
      this._action = action;
    }

    public Guid Guid { get { return this._guid; } }
    public Guid SourceSubFormGuid { get { return this._sourceSubFormGuid; } }
    public Guid SourceInstanceGuid { get { return this._sourceInstanceGuid; } }
    public Guid SourceSubFormInstanceGuid { get { return this._sourceSubFormInstanceGuid; } }
    public string SourceID { get { return this._sourceID; } }
    public string SourceName { get { return this._sourceName; } }
    public string SourceDisplayName { get { return this._sourceDisplayName; } }
    public MappingSourceType SourceType { get { return this._sourceType; } }
    public string SourceValue { get { return this._sourceValue; } }
    public string SourcePath { get { return this._sourcePath; } }
    public string SourcePathName { get { return this._sourcePathName; } }
    public string SourcePathDisplayName { get { return this._sourcePathDisplayName; } }
    public Guid TargetSubFormGuid { get { return this._targetSubFormGuid; } }
    public Guid TargetInstanceGuid { get { return this._targetInstanceGuid; } }
    public Guid TargetSubFormInstanceGuid { get { return this._targetSubFormInstanceGuid; } }
    public string TargetID { get { return this._targetID; } }
    public string TargetName { get { return this._targetName; } }
    public string TargetDisplayName { get { return this._targetDisplayName; } }
    public string TargetPath { get { return this._targetPath; } }
    public string TargetPathName { get { return this._targetPathName; } }
    public string TargetPathDisplayName { get { return this._targetPathDisplayName; } }
    public string TargetPathType { get { return this._targetPathType; } internal set { this._targetPathType = value; } }
    public MappingTargetType TargetType { get { return this._targetType; } }
    public bool IsRequired { get { return this._isRequired; } }
    public Action Action { get { return this._action; } }

    /// <summary>
    /// Reads the mapping's own Guid, then the source side, then the target side. Each side is three
    /// Guids, ID, name and display name strings, its type as Int32, then path strings. The stream
    /// order differs from the field layout: the source value follows the three source path strings,
    /// and the target path type comes after the target path strings, just before the required flag.
    /// The writer must follow this exact order, since each Get takes the next value.
    /// </summary>
    internal void Load(Serialization.ArchiveX ax)
    {
      if(ax == null) throw new ArgumentNullException("ax");
      this._guid = ax.GetGuid();
      this._sourceSubFormGuid = ax.GetGuid();
      this._sourceInstanceGuid = ax.GetGuid();
      this._sourceSubFormInstanceGuid = ax.GetGuid();
      this._sourceID = ax.GetString();
      this._sourceName = ax.GetString();
      this._sourceDisplayName = ax.GetString();
      this._sourceType = (MappingSourceType)ax.GetInt32();
      this._sourcePath = ax.GetString();
      this._sourcePathName = ax.GetString();
      this._sourcePathDisplayName = ax.GetString();
      this._sourceValue = ax.GetString();
      this._targetSubFormGuid = ax.GetGuid();
      this._targetInstanceGuid = ax.GetGuid();
      this._targetSubFormInstanceGuid = ax.GetGuid();
      this._targetID = ax.GetString();
      this._targetName = ax.GetString();
      this._targetDisplayName = ax.GetString();
      this._targetType = (MappingTargetType)ax.GetInt32();
      this._targetPath = ax.GetString();
      this._targetPathName = ax.GetString();
      this._targetPathDisplayName = ax.GetString();
      this._targetPathType = ax.GetString();
      this._isRequired = ax.GetBool();
    }
  }
}
