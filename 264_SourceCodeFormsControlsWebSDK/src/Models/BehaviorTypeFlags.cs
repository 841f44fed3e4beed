using System;

namespace SourceCode.Forms.Controls.Web.SDK.Models
{
	/// <summary>
	/// The values are distinct bits, so Empty | Inverted (3) sets both behaviors at once.
	/// </summary>
	[Flags]
	public enum BehaviorTypeFlags
	{
		/// <summary>
		/// Specify this flag if the behavior empties the current element instead of applying behavior to its children
		/// </summary>
		Empty = 1,
		/// <summary>
		/// Specify this flag if the behavior applies conditions for when it shouldn't be executed
		/// instead of executing the behavior on a certain condition
		/// </summary>
		Inverted = 2
	}
}
