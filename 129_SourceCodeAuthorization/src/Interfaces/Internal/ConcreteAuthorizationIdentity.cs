/*
 * Mutable IIdentityReference describing an identity by ID, fully qualified name and type; its
 * cache, expiry and resolution properties keep default values unless a caller sets them.
 */
using System;
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Authorization.Interfaces.Internal
{
    internal sealed class ConcreteAuthorizationIdentity : IIdentityReference
    {
        /// <summary>
        /// Enabled defaults to false and the display name to null.
        /// </summary>
        public ConcreteAuthorizationIdentity(int id, FQName name, IdentityType identityType, bool enabled = false)
            : this(id, name, identityType, enabled, null)
        {
        }

        public ConcreteAuthorizationIdentity(int id, FQName name, IdentityType identityType, bool enabled, string displayName)
        {
            ID = id;
            FullyQualifiedName = name;
            Type = identityType;
            Enabled = enabled;
            DisplayName = displayName;
        }

        /// <summary>
        /// Each read builds a new instance with ID 0, an empty FQName, user type and Enabled false.
        /// </summary>
        public static ConcreteAuthorizationIdentity Empty
        {
            get { return new ConcreteAuthorizationIdentity(0, new FQName(), IdentityType.User); }
        }

        /// <summary>
        /// Static and fixed at NotFound for every instance; unlike MembersCacheStatus it can't be
        /// set.
        /// </summary>
        public static IdentityCacheStatus CacheStatus
        {
            get { return IdentityCacheStatus.NotFound; }
        }

        public static IdentityCacheStatus ContainersCacheStatus
        {
            get { return IdentityCacheStatus.NotFound; }
        }

        public DateTime ContainersExpireOn { get; set; }

        public Boolean ContainersResolved { get; set; }

        public Boolean Dynamic { get; set; }

        public Boolean Enabled { get; set; }

        public TimeSpan ExpireInterval { get; set; }

        public DateTime ExpireOn { get; set; }

        public FQName FullyQualifiedName { get; set; }

        public IdentityCacheStatus MembersCacheStatus { get; set; }

        public DateTime MembersExpireOn { get; set; }

        public Boolean MembersResolved { get; set; }

        /// <summary>
        /// Stays null until assigned, as no constructor creates the dictionary.
        /// </summary>
        public IDictionary<string, object> Properties { get; set; }

        public string ProviderData { get; set; }

        public Boolean Resolved { get; set; }

        public IdentityType Type { get; set; }

        public int ID { get; set; }

        public string DisplayName { get; set; }
    }
}
