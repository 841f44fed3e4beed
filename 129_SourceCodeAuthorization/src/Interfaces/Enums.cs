using System;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Authorization.Interfaces
{
	/// <summary>
	/// Values start at 2, so None (0) selects no identity kind; combine Users, Groups and Roles
	/// bits to search several kinds at once.
	/// </summary>
	[Flags]
	public enum AuthorizationIdentitySearchOptions
	{
		None = 0,
		Users = 2,
		Groups = 4,
		Roles = 8,
		IncludeDisabledIdentities = 16,
	}

	/// <summary>
	/// Values are grouped by range, with registration at 1-2, rights changes at 4-6, entity updates
	/// at 31-38 and role changes at 51-55, and gaps are left between groups. Keep existing numbers
	/// stable because audit entries store them.
	/// </summary>
	public enum AuditAction
	{
		/// <summary>
		/// Perform no action. Parameterless constructor assumes default AuditAction
		/// </summary>
		None = 0,
		/// <summary>
		/// Register a new class, object or action
		/// </summary>
		Register = 1,
		/// <summary>
		/// Remove a class, object or action from the authorization system
		/// </summary>
		Deregister = 2,
		/// <summary>
		/// Grant specific rights on a class, object or action to a specified identity (user, group or role)
		/// </summary>
		Grant = 4,
		/// <summary>
		/// Deny specific rights on a class, object or action to a specified identity (user, group or role) 
		/// </summary>
		Deny = 5,
		/// <summary>
		/// Remove previously Granted or Denied Rights on a class, object or action for a specified identity (user, group or role)
		/// </summary>
		Revoke = 6,
		/// <summary>
		/// Update the Name of a Class, an Object or an Action
		/// </summary>
		UpdateName = 31,
		/// <summary>
		/// Update the Class property of an Object or an Action 
		/// </summary>
		UpdateClass = 32,
		/// <summary>
		/// Update the Parent property of an Class or an Object 
		/// </summary>
		UpdateParent = 33,
		/// <summary>
		/// Update the Inherit property of an Class or an Object
		/// </summary>
		UpdateInherit = 34,
		/// <summary>
		/// Update the Propagate property of an Class or an Object
		/// </summary>
		UpdatePropagate = 35,
		/// <summary>
		/// Update the Owner property of an Class or an Object
		/// </summary>
		UpdateOwner = 36,
		/// <summary>
		/// Update the Mask property of an Object or an Action
		/// </summary>
		UpdateActionMask = 37,
		/// <summary>
		/// Update the DisplayName of a Class, an Object or an Action
		/// </summary>
		UpdateDisplayName = 38,
		/// <summary>
		/// Role lifecycle and membership events come from role management rather than from class,
		/// object or action changes.
		/// </summary>
		RoleAdded = 51,
		RoleModified = 52,
		RoleRemoved = 53,
		RoleMemberAdded = 54,
		RoleMemberRemoved = 55,
	}

	/// <summary>
	/// Each right is one bit of a 64-bit mask, and the service and ACE members carry these masks as
	/// long. Bits 48 to 50 therefore land in the upper half of that long, and a cast is needed
	/// between the two types.
	/// </summary>
	[Flags]
	public enum GeneralRights : ulong
	{
		/// <summary>
		/// No Rights
		/// </summary>
		None = 0,

		/// <summary>
		/// Create<p>
		/// No Standard meaning. Actions use this bit for the action
		/// specific meaning they are defined to assign.</p>
		/// </summary>
		Create = 1 << 0,
		/// <summary>
		/// Read<p>
		/// Specify that a principal can view the existence of the object or class as well as
		/// view the definition of the class.</p>
		/// </summary>
		Read = 1 << 1,
		/// <summary>
		/// Open<p>
		/// Specify that a principal can open the object or class
		/// specific information (if any) via the API.  Meaning is object and class
		/// specific.</p>
		/// </summary>
		Open = 1 << 2,
		/// <summary>
		/// Delete<p>
		/// Specify that a given principal can delete the object from the system.
		/// To delete an object the principal must have all the actions active for
		/// that object class... as well as both allow rights.</p>
		/// </summary>
		Delete = 1 << 3,
		/// <summary>
		/// Update<p>
		/// Specify that a principal can update the object or class.</p>
		/// </summary>
		Update = 1 << 4,
		/// <summary>
		/// Disable<p>
		/// Specify that a principal can disable or enable the object or class....
		/// This is usually an Execut action that requires no elevation.</p>
		/// </summary>
		Disable = 1 << 5,
		/// <summary>
		/// Special Open<p>
		/// Specify that a principal can open the object or class
		/// specific information (if any) via the API with special or elevated permissions... This is
		/// typically used where a user may want to run an Execute action on the object that
		/// is ... scary.  To Open [Special] you must be an Administrator and have Execute
		/// action rights as well.  This right is on top of the execute so that you gain
		/// the execute right as an admin... We actually Logon => Open and this right will
		/// permit you to Logon => Open + Open(Special) if you have admin + execute. This is
		/// a speadbump so that you can't run scary commands inadvertantly.</p>
		/// </summary>
		OpenSpecial = 1 << 6,
		/// <summary>
		/// Execute<p>
		/// Specifies that a principal can run methods that are marked as Execute
		/// on the object or class.  This action is nothing special and simply will prompt the
		/// UI and SmartObjects to ask whether you are sure you want to do it.  Pretty
		/// Standard.</p>
		/// </summary>
		Execute = 1 << 7,
		/// <summary>
		/// The Principal can run any method on the object or class that he has rights to.
		/// Elevation may be required.. The target class or object decides this based
		/// on their own values.  At registration time the target class or object may
		/// accept a special mask for management by the plugin.  Each ClassPlugin determines
		/// what this means.
		/// </summary>
		RunAnyMethod = Create | Read | Open | Delete | Update | Execute,
		/// <summary>
		/// Meaning Varies from Action to Action... Most link to a ClassCreateObject Right.  This
		/// is equivlent to the ClassCreateObject right but is more fine grained.
		/// </summary>
		Integrate = 1 << 13,
		/// <summary>
		/// Used exclusively on ClassObjectsX to specify that a user may Create a new object of
		/// the class X... etc...
		/// </summary>
		CreateObject = 1 << 24,
		/// <summary>
		/// Specify that some object or class information may be viewed by the principals,</p>
		/// </summary>
		ViewObject = 1 << 25,
		/// <summary>
		/// Specify that the specific object or class maybe altered by the principal.
		/// </summary>
		OpenObject = 1 << 26,
		/// <summary>
		/// Specify that the specific object or class may be deleted either from the
		/// BUILT-IN system or the authorization plugins.
		/// </summary>
		DeleteObject = 1 << 27,
		/// <summary>
		/// Specify that the specific object or class may have some information updates
		/// per the defined rights... This is really a fine grain access method for
		/// object modification or class instance definition modification.
		/// </summary>
		ModifyObject = 1 << 28,
		/// <summary>
		/// Specify that the specific object or class may have some information updates
		/// that must be committed but not until some sort of external condition is met
		/// prior to allowing it... someone must sign off before a modification is made,
		/// for instance.  There is usually a mechanism to view these pending modifies and
		/// to commit or decline them as well as an external mechanism whereby a client
		/// may determine if the commit can be performed or not.  This is really a global
		/// change management system tool.
		/// </summary>
		PendModifyObject = 1 << 29,
		/// <summary>
		/// Specify that a principal can update the seurity model for this class
		/// or object.  This is typically a tool within the AdminUI but would
		/// be sioble through the API too...
		/// </summary>
		UpdateSecurity = 1UL << 48,
		/// <summary>
		/// Specify that a principal can update the ownership for this class
		/// or object.  This is typically a tool within the AdminUI but would
		/// be sioble through the API too...
		/// </summary>
		UpdateOwner = 1UL << 49,
		/// <summary>
		/// This is the highest defined bit. Because it sits at 1UL &lt;&lt; 50, any narrowing below
		/// 64 bits drops it together with UpdateSecurity and UpdateOwner.
		/// </summary>
		ConnectionImpersonate = 1UL << 50,
	}

	/// <summary>
	/// No explicit values are set, so Class is 0, Object is 1 and Action is 2; reordering the
	/// members changes those numbers.
	/// </summary>
	public enum EntityType
	{
		Class,
		Object,
		Action,
	}
}
