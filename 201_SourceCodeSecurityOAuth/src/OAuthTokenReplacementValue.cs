using System;

namespace SourceCode.Security.OAuth
{
	/// <summary>
	/// OAuthTokenReplacementValue
	/// </summary>
	[Serializable]
	public class OAuthTokenReplacementValue
	{
		/// <summary>Default Constructor</summary>
		public OAuthTokenReplacementValue()
		{
		}

		/// <summary>
		/// Gets or sets the Resource ID.
		/// </summary>
		public Guid ResourceID { get; set; }

		/// <summary>
		/// Gets or sets the Parameter Name.
		/// </summary>
		public string ParameterName { get; set; }

		/// <summary>
		/// Gets or sets the Value.
		/// </summary>
		public string Value { get; set; }
	}
}
