using System;

namespace SourceCode.Forms.Controls.Web.SDK.Attributes
{
	/// <summary>
	/// Marks a handler whose requests the anti-XSRF check lets through without a token (a script or image request, or
	/// one that changes no state). Without criteria every request is let through; with criteria only the requests that
	/// match them (query string parameter value and HTTP method, empty parts matching any).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class IgnoreAntiXSRFTokenValidationAttribute : Attribute
	{
		public IgnoreAntiXSRFTokenValidationAttribute()
		{
		}

		public IgnoreAntiXSRFTokenValidationAttribute(string queryStringParameterName, string queryStringParameterValue, string httpMethod)
		{
			IgnoreItemCriteria = new IgnoreItemCriteria(queryStringParameterName, queryStringParameterValue, httpMethod);
		}

		public IgnoreItemCriteria IgnoreItemCriteria { get; }
	}
}
