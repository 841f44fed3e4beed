using System;

namespace SourceCode.Security.OAuth
{
	/// <summary>
	/// OAuthToken Extension Object
	/// </summary>
	[Serializable]
	public class OAuthTokenEx
	{
		/// <summary>Default Constructor</summary>
		public OAuthTokenEx()
		{}

		/// <summary>
		/// Gets or sets the Resource ID.
		/// </summary>
		public Guid ResourceID { get; set; }

		/// <summary>
		/// Gets or sets the Primary Credential ID.
		/// </summary>
		public Guid PrimaryCredentialID { get; set; }

		/// <summary>
		/// Gets or sets the Object ID (User's ID)
		/// </summary>
		public string ObjectID { get; set; }

		/// <summary>
		/// Gets or sets the Resource Type.
		/// </summary>
		public string ResourceType { get; set; }

		/// <summary>
		/// Gets or sets the Resource Name.
		/// </summary>
		public string ResourceName { get; set; }

		/// <summary>
		/// Gets or sets the User's Name.
		/// </summary>
		public string UserName { get; set; }

		/// <summary>
		/// Gets or sets the Resource Audience.
		/// </summary>
		public string ResourceAudience { get; set; }

		/// <summary>
		/// Gets or sets how many seconds are left until the Token Expires.
		/// </summary>
		public int ExpiresInSeconds { get; set; }
	}
}
