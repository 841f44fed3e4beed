// Stand-in for the OData client library (see Microsoft.OData.Client.csproj): the attributes the
// generated proxy types carry.
using System;
using System.Collections.ObjectModel;
using System.Linq;

#if ODATA_V3
namespace System.Data.Services.Common
#else
namespace Microsoft.OData.Client
#endif
{
    /// <summary>
    /// The key properties of an entity type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
#if ODATA_V3
    public sealed class DataServiceKeyAttribute : Attribute
    {
        public DataServiceKeyAttribute(string keyName) : this(new[] { keyName })
        {
        }

        public DataServiceKeyAttribute(params string[] keyNames)
#else
    public sealed class KeyAttribute : Attribute
    {
        public KeyAttribute(string keyName) : this(new[] { keyName })
        {
        }

        public KeyAttribute(params string[] keyNames)
#endif
        {
            if (keyNames == null || keyNames.Length == 0 || keyNames.Any(string.IsNullOrEmpty))
                throw new ArgumentException("An entity key names at least one property.", "keyNames");
            KeyNames = new ReadOnlyCollection<string>(keyNames);
        }

        public ReadOnlyCollection<string> KeyNames { get; private set; }
    }

    /// <summary>
    /// An entity type whose entities have a media stream.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class HasStreamAttribute : Attribute
    {
    }

    /// <summary>
    /// The entity set an entity type is kept in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class EntitySetAttribute : Attribute
    {
        public EntitySetAttribute(string entitySet)
        {
            EntitySet = entitySet;
        }

        public string EntitySet { get; private set; }
    }
#if ODATA_V3

    public enum DataServiceProtocolVersion
    {
        V1,
        V2,
        V3
    }
#endif
}
