using System;

namespace SourceCode.Security.OAuth
{
	/// <summary>
	/// OAuthIdentity Class
	/// </summary>
	public class OAuthIdentity
	{
		/// <summary>
		/// Gets or sets the ID for the saved credential.
		/// </summary>
		public int ID { get; set; }

		/// <summary>
		/// Gets or sets the Primary Credential ID for the Identity.
		/// </summary>
		public Guid PrimaryCredentialID { get; set; }

		/// <summary>
		/// Gets or sets the ID of the associated resource.
		/// </summary>
		public Guid ResourceID { get; set; }

		/// <summary>
		/// Gets or sets the related Object ID in AD that represents the user.
		/// </summary>
		public string ObjectID { get; set; }

		/// <summary>
		/// Gets or sets the Current Refresh Token value for this Identity.
		/// </summary>
		public string RefreshToken { get; set; }

		/// <summary>
		/// Gets or sets the amount of time (UTC) since the last time the Refresh Token was updated.
		/// </summary>
		public DateTime RefreshTokenUpdatedUtc { get; set; }

		/// <summary>
		/// Gets or sets the amount of time (UTC) until the Refresh Token is invalid.
		/// </summary>
		public DateTime RefreshTokenInvalidUtc { get; set; }
	}
}
