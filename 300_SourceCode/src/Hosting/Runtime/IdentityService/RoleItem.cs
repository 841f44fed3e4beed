namespace SourceCode.Hosting.Runtime.IdentityService
{
  using System;
  using System.Text;
  using System.Data;



  using SourceCode.Hosting.Server.Interfaces;

  /// <summary>
  /// Represents a definition item in a role
  /// </summary>
  public class RoleItem : IRoleItem
  {
    private int _id;
    private int _roleId;
    private RoleItemType _type;
    private string _data;
    private FQName _fqn;

    /// <summary>
    /// Initializes and returns a new instance of <see cref="RoleItem"/>
    /// </summary>
    public RoleItem(FQName fqn, RoleItemType type)
    {
      _fqn = fqn;
      _type = type;
    }

    /// <summary>
    /// Initializes and returns a new instance of <see cref="RoleItem"/>
    /// </summary>
    public RoleItem(FQName fqn, RoleItemType type, string data)
      : this(fqn, type)
    {
      _data = data;
    }

    /// <summary>
    /// Creates a new RoleItem from the provided SmartObjectRoleItem
    /// </summary>
    public RoleItem(FQName fqn, SmartObjectRoleItem smartObject) : this(fqn, RoleItemType.SmartObject, smartObject == null ? null : smartObject.GetProviderData())
    {
    }

    public int Id
    {
      get { return _id; }

      set { _id = value; }
    }

    public int RoleId
    {
      get { return _roleId; }

      set { _roleId = value; }
    }

    public RoleItemType Type
    {
      get { return _type; }

      set { _type = value; }
    }

    public string Data
    {
      get { return _data; }

      set { _data = value; }
    }

    public FQName FullyQualifiedName
    {
      get { return _fqn; }

      set { _fqn = value; }
    }

    /// <summary>
    /// The reader columns are read by position: 0 = Id, 1 = RoleId, 2 = FQN text, 3 = type as a
    /// byte, 4 = nullable data. A reordered query breaks this. The method always returns true.
    /// </summary>
    internal static bool FromReader(IDataReader reader, ref IRoleItem item)
    {
      if (item == null)
      {
        // When there is no item to reuse, a new one is built. Id and RoleId are not constructor
        // arguments, so they are set straight after.
        item = new RoleItem(new FQName(reader.GetString(2)), (RoleItemType)reader.GetByte(3), reader.IsDBNull(4) ? null : reader.GetString(4));
        item.Id = reader.GetInt32(0);
        item.RoleId = reader.GetInt32(1);
      }
      else
      {
        item.Id = reader.GetInt32(0);
        item.RoleId = reader.GetInt32(1);

        item.FullyQualifiedName = new FQName(reader.GetString(2));
        item.Type = (RoleItemType)reader.GetByte(3);
        item.Data = reader.IsDBNull(4) ? null : reader.GetString(4);
      }

      return true;
    }

    /// <summary>
    /// Determins whether the current object is equal to another specific object
    /// </summary>
    public override bool Equals(object obj)
    {
      RoleItem x = obj as RoleItem;
      if (x == null)
      {
        return false;
      }

      // The name compares case-insensitively, but Data compares by exact string equality. A null
      // _fqn throws here.
      return StringComparer.OrdinalIgnoreCase.Compare(_fqn.FQN, x.FullyQualifiedName.FQN) == 0 && Type == x.Type && Id == x.Id && RoleId == x.RoleId && Data == x.Data;
    }

    /// <summary>
    /// Returns a hash code for this instance
    /// </summary>
    public override int GetHashCode()
    {
      // The name hash is passed twice. Case-insensitive hashing keeps this consistent with the
      // case-insensitive name match in Equals.
      return AdvancedMath.CalculateHashCode(StringComparer.OrdinalIgnoreCase.GetHashCode(_fqn.FQN), 
        StringComparer.OrdinalIgnoreCase.GetHashCode(_fqn.FQN),
        Type, 
        Id, 
        RoleId, 
        Data);
    }
  }
}
