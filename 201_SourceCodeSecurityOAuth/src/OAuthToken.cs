using System;
using System.Data.SqlTypes;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace SourceCode.Security.OAuth
{
	/// <summary>
	/// OAuth2 Token. Serializes with the JSON Response values from a token request.
	/// </summary>
	[Serializable]
	[DataContract]
	public class OAuthToken
	{
		/// <summary>
		/// Initializes a new instance of the OAuthToken class.
		/// </summary>
		public OAuthToken()
		{
			// SqlDateTime.MaxValue is the upper limit a SQL datetime column accepts and marks the
			// refresh time as not yet set.
			RefreshTokenUpdatedUtc = (DateTime) SqlDateTime.MaxValue;
            RefreshTokenUpdated = false;
		}

		#region Properties

	    /// <summary>
        /// Gets or sets the Primary Credential Identifier.
	    /// </summary>
	    public Guid PrimaryCredentialID { get; set; }

	    /// <summary>
	    /// Gets or sets the Resource Identifier.
	    /// </summary>
	    public Guid ResourceID { get; set; }

		/// <summary>
		/// Gets or sets the OAuth Identity Identifier.
		/// </summary>
		public int OAuthIdentityID { get; set; }

		/// <summary>
		/// Gets or sets the Object ID (User Identifier)
		/// </summary>
		public string ObjectID { get; set; }

		/// <summary>
		/// Gets or sets the resource audience.
		/// </summary>
		public string ResourceAudience { get; set; }

		#region OAuth2 Token Values

		/// <summary>
		/// Gets or sets the access token.
		/// </summary>
		[DataMember(Name = "access_token")]
		public string AccessToken { get; set; }

		/// <summary>
		/// Gets or sets the token type.
		/// </summary>
		[DataMember(Name = "token_type")]
		public string TokenType { get; set; }

		/// <summary>
		/// Gets or sets the expires.
		/// </summary>
		[DataMember(Name = "expires_in")]
		public int ExpiresIn { get; set; }

		/// <summary>
		/// Gets or sets the id token.
		/// </summary>
		[DataMember(Name = "id_token")]
		public string IdToken { get; set; }

		/// <summary>
		/// Gets or sets the refresh token.
		/// </summary>
		[DataMember(Name = "refresh_token")]
		public string RefreshToken { get; set; }

        /// <summary>
        /// Gets or sets the token updated.
        /// </summary>
        public DateTime TokenUpdatedUtc { get; set; }

		/// <summary>
		/// Gets or sets the refresh token updated.
		/// </summary>
		public DateTime RefreshTokenUpdatedUtc { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [refresh token updated].
        /// </summary>
        public bool RefreshTokenUpdated { get; set; }

		#endregion

		#endregion

		/// <summary>
		/// Parses JSON and Writes the Values to the JSON Token.
		/// </summary>
		/// <param name="json"></param>
		/// <returns></returns>
		public static OAuthToken ReadJsonToObject(string json)
		{
			// Only the JSON fields named in DataMember are filled; ExpiresIn stays 0 if expires_in
			// is absent.
			OAuthToken oAuthToken = new OAuthToken();
			MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json));
			DataContractJsonSerializer ser = new DataContractJsonSerializer(oAuthToken.GetType());
			// DataContractJsonSerializer skips the constructor, so the two defaults set there must
			// be set again here.
			oAuthToken = ser.ReadObject(ms) as OAuthToken;
			// Without this line RefreshTokenUpdatedUtc would be DateTime.MinValue, which is below
			// the SQL datetime range.
			oAuthToken.RefreshTokenUpdatedUtc = (DateTime)SqlDateTime.MaxValue;
			oAuthToken.RefreshTokenUpdated = false;
			ms.Close();
			return oAuthToken;
		}
	}
}
