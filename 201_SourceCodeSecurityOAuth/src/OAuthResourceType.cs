using System;

namespace SourceCode.Security.OAuth
{
	/// <summary>
	/// OAuth2 Resource Type Object used by databases and clients.
	/// </summary>
	[Serializable]
	public class OAuthResourceType
	{
		/// <summary>Default Constructor</summary>
		public OAuthResourceType()
		{}

		/// <summary>
		/// Gets or sets the Resource Type Name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the Resource Type Description.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets any Xml Extension data that belongs to the Resource Type.
		/// </summary>
		public string Extension { get; set; }

		/// <summary>
		/// Gets or sets the Refresh Token Expiration (seconds)
		/// </summary>
		public int RefreshTokenExpiration { get; set; }

		/// <summary>
		/// Gets or sets the Resource Usage.
		/// </summary>
		public string Usage { get; set; }

		/// <summary>
		/// Gets or sets the Refresh Token Expiration Warning Days.
		/// </summary>
		public int ExpirationWarningDays { get; set; }

		/// <summary>
		/// Gets or sets the Refresh Token Invalid Message Delay (minutes)
		/// </summary>
		public int InvalidMessageDelayMinutes { get; set; }

		/// <summary>
		/// Gets or sets the Refresh Token Expiration Warning Message.
		/// </summary>
		public string ExpiringMessage { get; set; }

		/// <summary>
		/// Gets or sets the Refresh Token Invalid Message.
		/// </summary>
		public string InvalidMessage { get; set; }
	}
}
