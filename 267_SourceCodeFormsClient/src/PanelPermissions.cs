using System;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Flag values that represent permissions to view the layout of a panel or to customize a panel.
	/// </summary>
	[Flags]
	[Obsolete("Security based on Permissions is obsolete", false)]
	public enum PanelPermissions
	{
		/// <summary>
		/// Represents no permission to view the layout of a panel or to customize the layout of a panel.
		/// </summary>
		None = 0,

		/// <summary>
		/// Flag value that represent permission to view the layout of a panel.
		/// </summary>
		View = 2,

		/// <summary>
		/// Flag value that represent permission to customize the layout of a panel.
		/// </summary>
		Customize = 512,
	}
}
