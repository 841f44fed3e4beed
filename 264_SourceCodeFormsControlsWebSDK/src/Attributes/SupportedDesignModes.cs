using System;

namespace SourceCode.Forms.Controls.Web.SDK.Attributes
{
	/// <summary>
	/// The designers in which a control property is shown: on the view's canvas and in the property panel.
	/// </summary>
	[Flags]
	public enum SupportedDesignModes
	{
		None = 0,
		View = 1,
		Properties = 2
	}
}
