using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Security.Claims;

namespace SourceCode.Hosting.Server.Interfaces
{
	#region Users

	/// <summary>
	/// This class is used to describe a user in the host.
	/// </summary>
	public interface IUser
	{
		/// <summary>
		/// Identifier of the user within its provider.
		/// </summary>
		string UserID { get; set; }

		string UserName { get; set; }

		/// <summary>
		/// Extra user attributes, keyed by name.
		/// </summary>
		System.Collections.Generic.IDictionary<string, object> Properties { get; set; }
	}

	/// <summary>
	/// This class is used to return a collection of IUser objects.
	/// </summary>
	public interface IUserCollection : System.Collections.IEnumerable
	{
		/// <summary>
		/// Read-only positional access. Members are also enumerable through IEnumerable.
		/// </summary>
		IUser this[int index]
		{
			get;
		}
	}

	#endregion

	#region Groups

	/// <summary>
	/// This class is used to describe a group in the host.
	/// </summary>
	public interface IGroup
	{
		/// <summary>
		/// The GroupID is provider dependent and should be unique within the context
		/// of the provider population for which the group exists (i.e. the Provider
		/// specified by the ProviderName parameter).
		/// </summary>
		string GroupID { get; set; }

		/// <summary>
		/// The name of an IGroup.
		/// </summary>
		string GroupName { get; set; }

		/// <summary>
		/// A collection of properties relating to the current identity.
		/// </summary>
		System.Collections.Generic.IDictionary<string, object> Properties { get; set; }
	}

	/// <summary>
	/// This class is used to return a collection of IGroup objects.
	/// </summary>
	public interface IGroupCollection : System.Collections.IEnumerable
	{
		/// <summary>
		/// Read-only positional access. Members are also enumerable through IEnumerable.
		/// </summary>
		IGroup this[int index]
		{
			get;
		}
	}

	#endregion

	#region Identity
	/// <summary>
	/// This interface is used to describe an Identity.
	/// </summary>
	public interface ICachedIdentity : System.Runtime.Serialization.ISerializable
	{
		/// <summary>
		/// The fully qualified name of the Identity.
		/// </summary>
		FQName FullyQualifiedName { get; }

		/// <summary>
		/// The provider specific ID that relates to the Identity.
		/// </summary>
		int ID { get; set; }

		/// <summary>
		/// The display name of the Identity.
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// The email address for the Identity. This is an optional property and
		/// will be empty if the Security Provider does not expose email addresses.
		/// </summary>
		string Email { get; }

		/// <summary>
		/// The time at which point the Identity will expire.
		/// </summary>
		DateTime ExpireOn { get; set; }

		/// <summary>
		/// The time at which point the members of the Identity will expire.
		/// </summary>
		DateTime MembersExpireOn { get; set; }

		/// <summary>
		/// The time at which point the containers for the identity will expire.
		/// </summary>
		DateTime ContainersExpireOn { get; set; }

		/// <summary>
		/// The interval at which the identity will expire.
		/// </summary>
		TimeSpan ExpireInterval { get; set; }

		/// <summary>
		/// The type of Identity.
		/// </summary>
		IdentityType Type { get; set; }

		/// <summary>
		/// A collection of properties relating to the current identity.
		/// </summary>
		System.Collections.Generic.IDictionary<string, object> Properties { get; set; }

		/// <summary>
		/// Indicates whether the identity is enabled (=true) or disabled (=false).
		/// </summary>
		bool Enabled { get; set; }

		/// <summary>
		/// Indicates whether the identity was resolved using a security label or not.
		/// </summary>
		bool Resolved { get; set; }

        /// <summary>
        /// Indicates whether the identity's members have been resolved.
        /// </summary>
        bool MembersResolved { get; set; }

        /// <summary>
        /// Indicates whether the identity's containers have been resolved.
        /// </summary>
        bool ContainersResolved { get; set; }

        /// <summary>
        /// Indicates whether the identity is locally defined (=false) or retrived from a dynamic connection (=true).
        /// </summary>
        bool Dynamic { get; set; }

        /// <summary>
        /// Specifies the provider specific data for this identity.
        /// </summary>
        string ProviderData { get; set; }

        /// <summary>
        /// The cache status of a node.
        /// </summary>
        IdentityCacheStatus CacheStatus { get; }

        /// <summary>
        /// The cache status of a node's containers.
        /// </summary>
        IdentityCacheStatus ContainersCacheStatus { get; } 

        /// <summary>
        /// The cache status of a node's members.
        /// </summary>
        IdentityCacheStatus MembersCacheStatus { get; }
	}

	/// <summary>
	/// This interface is used to describe a Role Identity.
	/// </summary>
	public interface IRole : ICachedIdentity
	{
		/// <summary>
		/// The contents of the Role.
		/// </summary>
		System.Collections.Generic.IList<IRoleItem> RoleItems { get; }
	}

	/// <summary>
	/// This interface is used to describe an item that belongs to a Role.
	/// </summary>
	public interface IRoleItem
	{
		/// <summary>
		/// The ID of this Role Item.
		/// </summary>
		int Id { get; set; }
		
		/// <summary>
		/// The ID of the Role that this Role Item belongs to.
		/// </summary>
		int RoleId { get; set; }
		
		/// <summary>
		/// The type of Role Item.
		/// </summary>
		RoleItemType Type { get; set; }
		
		/// <summary>
		/// The fully qualified name of the Role Item.
		/// </summary>
		FQName FullyQualifiedName { get; set; }
		
		/// <summary>
		/// Any data that is associated with the Role Item. This is usually used
		/// to represent dynamic user identities.
		/// </summary>
		string Data { get; set; }
	}

	#endregion
}
