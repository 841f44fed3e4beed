namespace SourceCode.Forms.Client
{
	using System;
	/// <summary>
	/// The flags values that represent how a control type should be used.
	/// </summary>
	[Flags]
	public enum ControlTypeFlags
	{
		/// <summary>
		/// Represents a control type that has no special status.
		/// </summary>
		None = 0,

		/// <summary>
		/// Represents a control type that should not be usable at the Form level.
		/// </summary>
		UnavailableOnFormLevel = 1,

		/// <summary>
		/// Represents a control type that should not be externally usable.
		/// </summary>
		IsInternal = 2,
	}
}
