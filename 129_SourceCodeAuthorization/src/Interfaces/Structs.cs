using System;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Authorization.Interfaces
{
	/// <summary>
	/// None (0) breaks or restores inheritance without copying; Copy is bit 2 and carries the
	/// inherited entries over.
	/// </summary>
	[Flags]
	public enum InheritanceRightOption
	{
		None = 0,
		/// <summary>
		/// The inherited entries are neither copied nor cleared: the service keeps them, as for Copy.
		/// </summary>
		Ignore = 1,
		Copy = 2,
	}

	/// <summary>
	/// Each action is a mask built from GeneralRights bits, and View combines three of them:
	/// Integrate, OpenObject and ViewObject.
	/// </summary>
	public enum GeneralAction : ulong
	{
		/// <summary>
		/// Unknown entity uses this mask.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// This works out to (1&lt;&lt;13)|(1&lt;&lt;26)|(1&lt;&lt;25), which equals 0x6002000.
		/// </summary>
		View = (ulong)(GeneralRights.Integrate
				| GeneralRights.OpenObject
				| GeneralRights.ViewObject),

		Create = (ulong)GeneralRights.CreateObject,

		Modify = (ulong)GeneralRights.ModifyObject,

		Delete = (ulong)GeneralRights.DeleteObject,

		Execute = (ulong)GeneralRights.Execute,

		Security = (ulong)GeneralRights.UpdateSecurity,

		ChangeOwner = (ulong)GeneralRights.UpdateOwner,

		Impersonate = (ulong)GeneralRights.ConnectionImpersonate
	}
}
