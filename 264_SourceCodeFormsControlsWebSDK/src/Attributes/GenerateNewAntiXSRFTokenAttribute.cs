using System;

namespace SourceCode.Forms.Controls.Web.SDK.Attributes
{
	/// <summary>
	/// Marks a handler whose responses carry a new anti-XSRF token; with forSessionExtension the token is renewed
	/// even when the request already holds one.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class GenerateNewAntiXSRFTokenAttribute : Attribute
	{
		public GenerateNewAntiXSRFTokenAttribute()
		{
		}

		public GenerateNewAntiXSRFTokenAttribute(bool forSessionExtension)
		{
			ForSessionExtension = forSessionExtension;
		}

		public bool ForSessionExtension { get; }
	}
}
