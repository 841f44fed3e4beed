using System;

namespace SourceCode.Forms.Controls.Web.SDK.Attributes
{
	/// <summary>
	/// The runtime modes in which a control property applies: an editable form, a view, and a read-only form.
	/// </summary>
	[Flags]
	public enum SupportedRuntimeModes
	{
		None = 0,
		FormEdit = 1,
		View = 2,
		ReadOnly = 4
	}
}
