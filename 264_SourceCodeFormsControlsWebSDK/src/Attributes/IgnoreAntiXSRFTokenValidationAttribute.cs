using System;

namespace SourceCode.Forms.Controls.Web.SDK.Attributes
{
	/// <summary>
	/// Marks a handler whose requests the anti-XSRF check lets through without a token (a script or image request, or
	/// one that changes no state).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class IgnoreAntiXSRFTokenValidationAttribute : Attribute
	{
	}
}
