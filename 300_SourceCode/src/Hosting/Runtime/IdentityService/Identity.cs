/*
 * Cached identity state layered over IdentityData: an ID, an enabled flag, provider data, and
 * three separate expiry and resolved pairs, one for the identity itself, one for its containers
 * and one for its members. Each pair feeds a cache status that reads Unknown while ID is 0, Dirty
 * once its expiry time has passed or it is not marked resolved, and Clean otherwise. Derived types
 * supply OnCreateInstance so that Clone can build the right type and copy state into it. The class
 * round-trips its fields through ISerializable under short key names.
 */
namespace SourceCode.Hosting.Runtime.IdentityService
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Runtime.Serialization;
  using System.Text;
  using System.Data;



  using SourceCode.Hosting.Server.Interfaces;

  [Serializable]
  internal abstract class Identity : IdentityData, ICachedIdentity, ISerializable, ICloneable
  {
    /// <summary>
    /// Absolute time after which CacheStatus reports Dirty; the constructor computes it from
    /// ExpireInterval.
    /// </summary>
    private DateTime _expireOn;
    private int _identityId;
    private bool _enabled;
    private bool _resolved;
    private bool _containersResolved;
    private bool _membersResolved;
    private TimeSpan _expireInterval;
    /// <summary>
    /// Opaque string carried with the identity and serialized under the key Data; nothing in this
    /// class reads its content.
    /// </summary>
    private string _providerData;
    private DateTime _containersExpireOn;
    private DateTime _membersExpireOn;
    /// <summary>
    /// Setting this through the Dynamic property also replaces ExpireInterval; see that setter.
    /// </summary>
    private bool _dynamic;

    protected Identity()
    {
    }

    internal Identity(FQName fqn, IdentityType type)
      : base(fqn, type)
    {
      _enabled = true;
      _identityId = 0;
      _resolved = false;
      _containersResolved = false;
      _membersResolved = false;
      // The default lifetime depends on the identity type and on whether the identity is dynamic;
      // a new identity starts as non-dynamic.
      _expireInterval = IdentityService.Default.GetDefaultTimespan(type, false, IdentitySection.IdentityBlock);
      // Expiry falls one second short of the interval: with a ten-minute interval, an identity
      // built at time T expires at T plus 9 minutes 59 seconds.
      _expireOn = DateTime.Now.AddSeconds(-1).Add(_expireInterval);
      // Member and container data are already expired at construction, so their statuses read
      // Dirty (once ID is nonzero) until they are resolved and these times are moved forward.
      _membersExpireOn = DateTime.Now.AddSeconds(-1);
      _containersExpireOn = _membersExpireOn;
      _providerData = null;
      _dynamic = false;
    }

    public string ProviderData
    {
      get { return _providerData; }

      set { _providerData = value; }
    }

    public bool Enabled
    {
      get { return _enabled; }

      set { _enabled = value; }
    }

    public TimeSpan ExpireInterval
    {
      get { return _expireInterval; }

      set { _expireInterval = value; }
    }

    public DateTime ExpireOn
    {
      get { return _expireOn; }

      set { _expireOn = value; }
    }

    public DateTime ContainersExpireOn
    {
      get { return _containersExpireOn; }

      set { _containersExpireOn = value; }
    }

    public DateTime MembersExpireOn
    {
      get { return _membersExpireOn; }

      set { _membersExpireOn = value; }
    }

    public int ID
    {
      get { return _identityId; }

      set { _identityId = value; }
    }

    public string DisplayName
    {
      get
      {
        object val = string.Empty;
        if (Properties.TryGetValue("DisplayName", out val))
        {
          // The stored value must be a string or null, because any other type makes this cast
          // throw; a stored null comes back as null, not as an empty string.
          return (string)val;
        }
        return string.Empty;
      }
    }

    public string Email
    {
      get
      {
        object val = string.Empty;
        if (Properties.TryGetValue("Email", out val))
        {
          return (string)val;
        }
        return string.Empty;
      }
    }

    public bool Dynamic
    {
      get { return _dynamic; }

      set
      {
        _dynamic = value;
        // Changing Dynamic overwrites ExpireInterval with the default for the new setting,
        // replacing any custom interval; ExpireOn itself is not recomputed.
        ExpireInterval = IdentityService.Default.GetDefaultTimespan(Type, value, IdentitySection.IdentityBlock);
      }
    }

    public bool Resolved
    {
      get { return _resolved; }

      set { _resolved = value; }
    }

    public bool ContainersResolved
    {
      get { return _containersResolved; }

      set { _containersResolved = value; }
    }

    public bool MembersResolved
    {
      get { return _membersResolved; }

      set { _membersResolved = value; }
    }

    public IdentityCacheStatus CacheStatus
    {
      get
      {
        // ID 0 takes precedence over expiry and resolution, so such an identity reports Unknown
        // even when it is resolved and unexpired.
        if (ID == 0)
        {
          return IdentityCacheStatus.Unknown;
        }

        // Either condition alone makes the identity Dirty, so an unexpired but unresolved identity
        // still reads Dirty.
        if (ExpireOn < DateTime.Now || !Resolved)
        {
          return IdentityCacheStatus.Dirty;
        }

        return IdentityCacheStatus.Clean;
      }
    }

    public IdentityCacheStatus ContainersCacheStatus
    {
      get
      {
        if (ID == 0)
        {
          return IdentityCacheStatus.Unknown;
        }

        if (ContainersExpireOn < DateTime.Now || !ContainersResolved)
        {
          return IdentityCacheStatus.Dirty;
        }

        return IdentityCacheStatus.Clean;
      }
    }

    public IdentityCacheStatus MembersCacheStatus
    {
      get
      {
        if (ID == 0)
        {
          return IdentityCacheStatus.Unknown;
        }

        if (MembersExpireOn < DateTime.Now || !MembersResolved)
        {
          return IdentityCacheStatus.Dirty;
        }

        return IdentityCacheStatus.Clean;
      }
    }

    public override bool Equals(object obj)
    {
      Identity x = obj as Identity;
      if (x == null)
      {
        return false;
      }

      // The cache statuses are read against DateTime.Now, so comparing the same two instances can
      // give a different result once one of them passes an expiry time. ExpireOn, ExpireInterval,
      // Enabled and ProviderData are not compared directly.
      return base.Equals(obj) && CacheStatus == x.CacheStatus && MembersCacheStatus == x.MembersCacheStatus && ContainersCacheStatus == x.ContainersCacheStatus && Resolved == x.Resolved && MembersResolved == x.MembersResolved && ContainersResolved == x.ContainersResolved && Dynamic == x.Dynamic && ID == x.ID;
    }
    public override int GetHashCode()
    {
      // Built from the same members that Equals compares, so identities that are equal at a given
      // moment also hash alike at that moment.
      return AdvancedMath.CalculateHashCode(base.GetHashCode(), CacheStatus, MembersCacheStatus, ContainersCacheStatus, Resolved, MembersResolved, ContainersResolved, Dynamic, ID);
    }
    #region ISerializable Members

    /// <summary>
    /// Initializes a new instance of the <see cref="Identity"/> class. 
    /// </summary>
    /// <param name="info">
    /// The info. 
    /// </param>
    /// <param name="context">
    /// The context. 
    /// </param>
    internal Identity(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // These key names must match the ones written in GetObjectData; a missing key makes the
      // matching Get call throw.
      _expireOn = info.GetDateTime("ExpireOn");
      _containersExpireOn = info.GetDateTime("CExpireOn");
      _membersExpireOn = info.GetDateTime("MExpireOn");
      _identityId = info.GetInt32("ID");
      _enabled = info.GetBoolean("Enabled");
      _resolved = info.GetBoolean("Resolved");
      _containersResolved = info.GetBoolean("CResolved");
      _membersResolved = info.GetBoolean("MResolved");
      _expireInterval = (TimeSpan)info.GetValue("ExpireInterval", typeof(TimeSpan));
      _providerData = info.GetString("Data");
      // Dynamic is restored into the field rather than through its property, so the deserialized
      // ExpireInterval is kept instead of being reset to the default.
      _dynamic = info.GetBoolean("Dynamic");
    }

    /// <summary>
    /// The populate object data.
    /// </summary>
    /// <param name="info">
    /// The info. 
    /// </param>
    /// <param name="context">
    /// The context. 
    /// </param>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("ExpireOn", _expireOn, typeof(DateTime));
      info.AddValue("CExpireOn", _containersExpireOn, typeof(DateTime));
      info.AddValue("MExpireOn", _membersExpireOn, typeof(DateTime));
      info.AddValue("ID", _identityId, typeof(int));
      info.AddValue("Enabled", _enabled, typeof(bool));
      info.AddValue("Resolved", _resolved, typeof(bool));
      info.AddValue("CResolved", _containersResolved, typeof(bool));
      info.AddValue("MResolved", _membersResolved, typeof(bool));
      info.AddValue("ExpireInterval", _expireInterval, typeof(TimeSpan));
      info.AddValue("Data", _providerData, typeof(string));
      info.AddValue("Dynamic", _dynamic, typeof(bool));

      // The base class adds its own entries to the same info after these.
      base.GetObjectData(info, context);
    }
    #endregion

    /// <summary>
    /// The clone.
    /// </summary>
    /// <returns>
    /// Returns a cloned instance
    /// </returns>
    public Identity Clone()
    {
      // Goes through the explicit ICloneable implementation so that the virtual OnClone, including
      // any derived override, produces the copy.
      return (Identity)(this as ICloneable).Clone();
    }

    #region ICloneable Members

    /// <summary>
    /// The clone.
    /// </summary>
    /// <returns>
    /// Returns a new cloned instance
    /// </returns>
    object ICloneable.Clone()
    {
      return OnClone();
    }

    /// <summary>
    /// Clone instance of identity (or derived instance)
    /// </summary>
    protected virtual Identity OnClone()
    {
      // The derived type supplies an empty instance of itself, and every field below is then set
      // on it.
      Identity x = OnCreateInstance();
      x.FullyQualifiedName = FullyQualifiedName;
      x.Type = Type;
      x.ContainersExpireOn = ContainersExpireOn;
      x.ContainersResolved = ContainersResolved;
      // Dynamic is assigned before ExpireInterval because its setter resets the interval to a
      // default; the ExpireInterval assignment then restores the source's interval.
      x.Dynamic = Dynamic;
      x.Enabled = Enabled;
      x.ExpireInterval = ExpireInterval;
      x.ExpireOn = ExpireOn;
      x.ID = ID;
      x.MembersExpireOn = MembersExpireOn;
      x.MembersResolved = MembersResolved;
      // Together these two calls give the clone every key of the source. IntersectProperties adds
      // each key, using an empty string where the clone lacked it. CopyProperties then overwrites
      // the keys whose stored object is a different reference, so the clone ends with the source
      // values and nulls become empty strings.
      x.IntersectProperties(Properties);
      x.CopyProperties(Properties);
      x.ProviderData = ProviderData;
      x.Resolved = Resolved;
      return x;
    }
    #endregion

    /// <summary>
    /// Creates a new instance of the derived type
    /// </summary>
    protected abstract Identity OnCreateInstance();

    #region ICachedIdentity Members

    /// <summary>
    /// These explicit ICachedIdentity members forward to the inherited IdentityData members, so the
    /// interface and the class expose the same data.
    /// </summary>
    FQName ICachedIdentity.FullyQualifiedName
    {
      get { return FullyQualifiedName; }
    }

    IdentityType ICachedIdentity.Type
    {
      get
      {
        return Type;
      }
      set
      {
        Type = value;
      }
    }

    IDictionary<string, object> ICachedIdentity.Properties
    {
      get
      {
        return Properties;
      }
      set
      {
        Properties = value;
      }
    }

    #endregion
  }
}
