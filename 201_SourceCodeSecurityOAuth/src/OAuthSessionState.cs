using System;

namespace SourceCode.Security.OAuth
{
	/// <summary>
	/// OAuthSessionState Object
	/// </summary>
	[Serializable]
	public class OAuthSessionState
	{
		/// <summary>
		/// Initializes a new instance of the OAuthSessionState class.
		/// </summary>
		public OAuthSessionState()
		{
			// OAuthState is created up front so ReadOAuthStateAsString works on a freshly built
			// session.
			OAuthState = new OAuthState();
		}

		/// <summary>
		/// Gets or sets the Session Id associated with this session.
		/// </summary>
		public Guid SessionId { get; set; }

		/// <summary>
		/// Gets or sets the OAuth State reference.
		/// </summary>
		public OAuthState OAuthState { get; set; }

		/// <summary>
		/// Gets or sets when the state was created.
		/// </summary>
		public DateTime CreatedUtc { get; set; }

		/// <summary>
		/// Gets or sets how long the state is good for in seconds.
		/// </summary>
		public int ExpiresInSeconds { get; set; }

		/// <summary>
		/// Gets a value indicating whether the OAuth Session has expired.
		/// </summary>
		public bool Expired => CreatedUtc.AddSeconds(ExpiresInSeconds) <= DateTime.UtcNow;

	    /// <summary>
	    /// Reads the OAuth State as a string.
	    /// </summary>
	    /// <returns>OAuth State String.</returns>
	    public string ReadOAuthStateAsString()
        {
            // If OAuthState was set to null, the serializer writes an empty nil element rather
            // than throwing.
            return OAuthState.WriteToXmlString(OAuthState);
        }
	}
}
