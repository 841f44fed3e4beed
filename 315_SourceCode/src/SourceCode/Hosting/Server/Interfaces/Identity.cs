using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Claims;

namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Specifies the status of an identity's related node in the local identity cache.
    /// </summary>
    public enum IdentityCacheStatus
    {
        /// <summary>
        /// The related node of the identity does not exist in the local identity cache.
        /// </summary>
        NotFound,
        /// <summary>
        /// The related node of the identity is outdated.
        /// </summary>
        Outdated,
        /// <summary>
        /// The related node of the identity exists and up to date.
        /// </summary>
        UpToDate,
        Unknown = NotFound,
        NotCached = NotFound,
        Dirty = Outdated,
        Expired = Outdated,
        Clean = UpToDate,
        Cached = UpToDate
    }

    /// <summary>
    /// Specifies which parts of a node to expire.
    /// </summary>
    [Flags]
    public enum IdentityExpireOptions
    {
        /// <summary>
        /// No part of the identity should be expired.
        /// </summary>
        None = 0,
        /// <summary>
        /// A user and it's current properties.
        /// </summary>
        Users = 1,
        /// <summary>
        /// A group and it's current properties.
        /// </summary>
        Groups = 2,
        /// <summary>
        /// A role and it's current properties.
        /// </summary>
        Roles = 4,
        /// <summary>
        /// The identity and it's current properties.
        /// </summary>
        Identity = 8,
        /// <summary>
        /// A containers's members.
        /// </summary>
        Containers = 16,
        /// <summary>
        /// A node's/group's members.
        /// </summary>
        Members = 32
    };

    /// <summary>
    /// Specifies the sections of an identity.
    /// </summary>
    [Flags]
    public enum IdentitySection
    {
        /// <summary>
        /// The identity's properties.
        /// </summary>
        Identity = 1,
        /// <summary>
        /// The identity's containers.
        /// </summary>
        Containers = 2,
        /// <summary>
        /// The identity's members.
        /// </summary>
        Members = 4,
        Default = Identity,
        User = Identity,
        Properties = Identity,
        IdentityBlock = Identity,
        Membership = Members
    }
		/// <summary>
		/// This enumeration is used to qualify each of the Identity types.
		/// </summary>
		public enum IdentityType
		{
			/// <summary>
			/// Identity is a role.
			/// </summary>
			Role = 2,
			
			/// <summary>
			/// Identity is an AD group.
			/// </summary>
			Group = 3,
			
			/// <summary>
			/// Identity is a AD user.
			/// </summary>
			User = 1,
			Users = User,
			Groups = Group,
			Roles = Role,
		}

		/// <summary>
		/// This class is used to qualify the type of an item within a Role Definition.
		/// </summary>
		public enum RoleItemType
		{
			/// <summary>
			/// Item is a value in a Role Definition that isn't an actual user or group.
			/// </summary>
			Value = 0,
			
			/// <summary>
			/// Item is a role in a Role Definition.
			/// </summary>
			Role = 2,
			
			/// <summary>
			/// Item is a group in a Role Definition.
			/// </summary>
			Group = 3,
			
			/// <summary>
			/// Item is a user in a Role Definition.
			/// </summary>
			User = 1,

            /// <summary>
            /// Item is a Smart Object in a Role Definition.
            /// </summary>
            SmartObject = 4,
            Constant = Value,
            SimpleIdentity = User,
            AttachedRole = Role,
            Member = Group,
            Sid = 5,
            K2Group = 6,
            Domain = 7,
            DistributionListName = 8,
            Unknown = -1,
            // The types of the inputs of a SmartObject role item, as its XML stores them.
            xsString = Value,
            xsUser = User,
            xsRole = Role,
            xsGroup = Group,
            xsXml = SmartObject
		}
}
