/*
 * Wraps a user or group from the security manager as a sync identity. The constructor copies the
 * ID and name, turns every returned property into a string-valued property, and reads description,
 * email, display name and manager from properties of those names. ManagerKey starts empty and
 * changes only when SetManager finds an identity whose Name equals the stored manager value.
 */
namespace SourceCode.Sync.Providers.Legacy
{
  using System;
  using System.Collections.Generic;
  using SourceCode.Hosting.Server.Interfaces;
  using SourceCode.Sync.Interfaces;

  internal class SyncIdentity : ISyncIdentity
  {
    private readonly string _name;
    private readonly string _id;
    private readonly string _description;
    private readonly string _email;
    private readonly string _displayName;
    /// <summary>
    /// Not readonly, because SetManager assigns the key after construction.
    /// </summary>
    private SyncKey _managerKey;
    private readonly string _managerID;

    readonly Dictionary<string, ISyncIdentityProperty> _mappedProperties = new Dictionary<string, ISyncIdentityProperty>();

    public IEnumerable<ISyncIdentityProperty> Properties => this._mappedProperties.Values;

    public string Name => this._name;

    public string ID => this._id;

    public string Description => this._description;

    public string Email => this._email;

    public string DisplayName => this._displayName;

    public SyncKey ManagerKey => this._managerKey;

    /// <summary>
    /// A null user yields an identity with null ID and name and no properties.
    /// </summary>
    public SyncIdentity(IUser user)
                : this(user?.UserID, user?.UserName, user?.Properties)
    {
    }

    public SyncIdentity(IGroup group)
                : this(group?.GroupID, group?.GroupName, group?.Properties)
    {
    }

    public SyncIdentity(string id, string name, IDictionary<string, object> properties)
    {
      this._id = id;
      this._name = name;

      SetMappedProperties(properties);

      // Lookups use the dictionary's default case-sensitive comparer, and a missing property
      // yields an empty string, never null.
      this._description = TryGetPropertyValue("Description");
      this._email = TryGetPropertyValue("Email");
      this._displayName = TryGetPropertyValue("DisplayName");
      this._managerID = TryGetPropertyValue("Manager");
      this._managerKey = SyncKey.Empty;
    }

    internal void SetMappedProperties(IDictionary<string, object> properties)
    {
      if (properties != null)
      {
        // Map all returned properties for sync-instructions.
        foreach (KeyValuePair<string, object> keyValuePair in properties)
        {
          // Null values become empty strings and other values use ToString(); keys from a
          // dictionary are distinct, so Add does not throw here.
          this._mappedProperties.Add(keyValuePair.Key, new SyncIdentityProperty(keyValuePair.Key, keyValuePair.Value == null ? string.Empty : keyValuePair.Value.ToString()));
        }
      }
    }

    internal string TryGetPropertyValue(string propertyName)
    {
      if (string.IsNullOrEmpty(propertyName))
      {
        return string.Empty;
      }

      ISyncIdentityProperty property = null;
      this._mappedProperties?.TryGetValue(propertyName, out property);
      if (property != null)
      {
        return property.Value;
      }

      return string.Empty;
    }

    public void SetManager(ICollection<ISyncIdentity> identities)
    {
      // With no manager value, this identity's ManagerKey stays SyncKey.Empty.
      if (string.IsNullOrEmpty(this._managerID) || identities == null)
      {
        return;
      }

      // Find again sync-instructions to set the managers key.
      foreach (ISyncIdentity identity in identities)
      {
        // The manager value is compared with identity names, culture-sensitively and
        // case-sensitively, and the first match decides. For example, Manager "mgr1" matching Name
        // "mgr1" with ID "42" gives SyncKey.Create("42").
        if (!string.IsNullOrEmpty(identity?.Name) && identity.Name.Equals(this._managerID, StringComparison.CurrentCulture))
        {
          if (string.IsNullOrEmpty(identity.ID))
          {
            // A match with an empty ID ends the search, so ManagerKey stays empty even if a later
            // identity has the same name.
            break;
          }

          this._managerKey = SyncKey.Create(identity.ID);
          return;
        }
      }
    }
  }
}
