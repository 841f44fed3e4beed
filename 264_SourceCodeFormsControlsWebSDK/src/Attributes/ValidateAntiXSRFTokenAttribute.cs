using System;

namespace SourceCode.Forms.Controls.Web.SDK.Attributes
{
	/// <summary>
	/// Marks a handler whose requests the anti-XSRF check validates (a handler that changes state).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ValidateAntiXSRFTokenAttribute : Attribute
	{
	}
}
