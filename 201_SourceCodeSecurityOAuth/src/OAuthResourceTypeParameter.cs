using System;

namespace SourceCode.Security.OAuth
{
	/// <summary>
	/// OAuthResourceTypeParameter Object for Parameters associated with Oauth2 Resources.
	/// </summary>
	[Serializable]
	public class OAuthResourceTypeParameter
	{
		/// <summary>
		/// Initializes a new instance of the OAuthResourceTypeParameter class.
		/// </summary>
		public OAuthResourceTypeParameter()
		{
			// Each new parameter gets a fresh ID; deserializers or callers loading stored rows
			// must overwrite it.
			TypeParameterID = Guid.NewGuid();
		}

		/// <summary>
		/// Gets or sets the Type Parameter Guid.
		/// </summary>
		public Guid TypeParameterID { get; set; }


		/// <summary>
		/// Gets or sets the Resource Type the Parameter belongs to.
		/// </summary>
		public string ResourceType { get; set; }

		/// <summary>
		/// Gets or sets name of the Resource Parameter.
		/// </summary>
		public string ParameterName { get; set; }

		/// <summary>
		/// Gets or sets description of the Resource Parameter.
		/// </summary>
		public string ParameterDescription { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the Resource Value should be Url Encoded.
		/// </summary>
		public bool UrlEncode { get; set; }

		/// <summary>
		/// Gets or sets the default value for a authorization parameter.
		/// </summary>
		public string AuthorizationDefaultValue { get; set; }

		/// <summary>
		/// Gets or sets the default value for a toke parameter.
		/// </summary>
		public string TokenDefaultValue { get; set; }

		/// <summary>
		/// Gets or sets the default value for a refresh parameter.
		/// </summary>
		public string RefreshDefaultValue { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the Resource Parameter should be added to the Authorization Request.
		/// </summary>
		public bool AuthorizationRequest { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the Resource Parameter should be added when handling an Authorization Response.
		/// </summary>
		public bool AuthorizationResponse { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the Resource Parameter should be added to the Token Request.
		/// </summary>
		public bool TokenRequest { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the Resource Parameter should be added when handling a Token Response.
		/// </summary>
		public bool TokenResponse { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the Resource Parameter should be added to the Refresh Token Request.
		/// </summary>
		public bool RefreshRequest { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the Resource Parameter value should be Encrypted in storage.
		/// </summary>
		public bool Encrypted { get; set; }
	}
}
