namespace SourceCode.Security.OAuth.Extensions
{
  using System;
  using System.Net;
  using SourceCode.Hosting.Server.Interfaces;

  /// <summary>
  /// Base abstract class that all SmartObject-based OAuth extenstions inherit from.
  /// </summary>
  /// <remarks>This base class just provides default methods for IOAuthExtension.
  /// </remarks>
  public abstract class OAuthExtensionBase : IOAuthExtension2
  {
    /// <summary>
    /// Gets a value indicating whether [high trust].
    /// </summary>
    /// <value>
    /// <c>true</c> if [high trust]; otherwise, <c>false</c>.
    /// </value>
    public bool HighTrust => false;

    /// <summary>
    /// Gets a value indicating whether [application ONLY for low trust]
    /// </summary>
    /// <value>
    /// <c>true</c> if [application ONLY for low trust]; otherwise, <c>false</c>.
    /// </value>
    public bool UseLowTrustForAppOnly => true;


    /// <summary>
    /// Decodes the access token.
    /// </summary>
    /// <param name="accessToken">The access token.</param>
    /// <returns></returns>
    public abstract string DecodeAccessToken(string accessToken);

    /// <summary>
    /// Deserializes a response from a specific OAuth Provider into an OAuthToken.
    /// </summary>
    /// <param name="response">The response.</param>
    /// <returns>OAuthToken</returns>
    public abstract OAuthToken DeserializeTokenResponse(WebResponse response);

    /// <summary>
    /// Gets the object ID. (Optional Implementation: the OAuth service leaves the token's object id
    /// unset when an extension does not implement it.)
    /// </summary>
    /// <param name="accessToken">The access token.</param>
    /// <returns></returns>
    public virtual string GetObjectID(string accessToken) => throw new NotImplementedException();

    /// <summary>
    /// Issues the token
    /// </summary>
    /// <param name="primaryCredentialID">The primary credential identifier.</param>
    /// <param name="oAuthResource">The OAuth resource.</param>
    /// <param name="resourceAudience">The Resource audience also known as Resource Identifier.</param>
    /// <param name="primaryOAuthToken">The primary o authentication token.</param>
    /// <param name="appOnly">if set to <c>true</c> app-only </param>
    /// <returns></returns>
    public virtual OAuthToken IssueToken(Guid primaryCredentialID, OAuthResource oAuthResource, string resourceAudience, bool appOnly, OAuthToken primaryOAuthToken = null) => null;


    /// <summary>(Optional Implementation)
    /// Called to build up the authorization endpoint prior to redirecting the user for authorization. This will give the provider
    /// provider access to customize the endpoint before redirecting the user.
    /// </summary>
    /// <param name="oAuthResource">The o authentication resource.</param>
    /// <param name="oAuthState">State of the o authentication.</param>
    /// <param name="authorizationEndpoint">The authorization endpoint.</param>
    /// <returns>System.String.</returns>
    public string GetAppOnlyAuthorizationEndpoint(OAuthResource oAuthResource, OAuthState oAuthState, string authorizationEndpoint) => $"{authorizationEndpoint}&prompt=admin_consent";


    /// <summary> (Optional Implementation)
    /// Issuing App-Only tokens are only supported by web services such as SalesforceOAuth.
    /// Does this instance support issuing OAuth App-Only tokens without user authentication/authorization interaction.
    /// </summary>
    /// <value><c>true</c> if [issues application only token] otherwise, <c>false</c>.</value>
    public virtual bool IssuesAppOnlyToken => false;

    /// <summary> (Optional Implementation)
    /// Some services like salesforce issue tokens that are per user. These do not rely on refresh tokens.
    /// </summary>
    public virtual bool IssuesUserToken => false;

    /// <summary>(Optional Implementation)
    /// Customize Authorization Request that is being sent to the portal.
    /// </summary>
    /// <param name="authorizationRequest">The authorization request.</param>
    /// <param name="oAuthResource">The o authentication resource.</param>
    /// <returns>System.String.</returns>
    public virtual string CustomizeAuthorizationRequest(string authorizationRequest, OAuthResource oAuthResource) => authorizationRequest;

    /// <summary>
    /// (Optional Implementation)
    /// Customizes the refresh request before completing a refresh operation.
    /// </summary>
    /// <param name="refreshRequest">The refresh request.</param>
    /// <param name="oAuthResource">The o authentication resource.</param>
    /// <returns>WebRequest.</returns>
    public virtual WebRequest CustomizeRefreshWebRequest(WebRequest refreshRequest, OAuthResource oAuthResource) => refreshRequest;

    /// <summary>(Optional Implementation)
    /// Customizes the refresh request data, client, secret, scope, etc.
    /// </summary>
    /// <param name="refreshData">The refresh data.</param>
    /// <param name="oAuthResource">The o authentication resource.</param>
    /// <returns>System.String.</returns>
    public virtual string CustomizeRefreshData(string refreshData, OAuthResource oAuthResource) => refreshData;


    /// <summary> (Optional Implementation)  
    /// Used to customize the WebRequest used to get a token after succesfull OAuth Callback authorization.
    /// </summary>
    /// <param name="tokenRequest">The token request.</param>
    /// <param name="oAuthResource">The o authentication resource.</param>
    /// <returns>WebRequest.</returns>
    public virtual WebRequest CustomizeTokenWebRequest(WebRequest tokenRequest, OAuthResource oAuthResource) => tokenRequest;

    /// <summary> (Optional Implementation) 
    /// Used to customize the Request Data (client, secret, scope, etc) after succesfull OAuth Callback authorization.
    /// </summary>
    /// <param name="tokenData">The token data.</param>
    /// <param name="oAuthResource">The o authentication resource.</param>
    /// <returns>System.String.</returns>
    public virtual string CustomizeTokenData(string tokenData, OAuthResource oAuthResource) => tokenData;

    /// <summary> (Optional Implementation)
    /// Gets an app-only token for the IOAuthExtension Instance. This only works with services that allow it.
    /// </summary>
    /// <param name="oAuthResource">The o authentication resource.</param>
    /// <param name="resourceAudience">The resource audience</param>
    /// <returns>OAuthToken.</returns>
    /// <exception cref="NotSupportedException">The extension does not support it.</exception>
    public virtual OAuthToken IssueAppOnlyToken(OAuthResource oAuthResource, string resourceAudience) => throw new NotSupportedException();

    /// <summary>
    /// Issues a user token for the IOAuthExtension Instance. This only works with services that allow it.
    /// </summary>
    /// <param name="primaryCredentialID"></param>
    /// <param name="oAuthResource">The o authentication resource.</param>
    /// <param name="resourceAudience">The resource audience</param>
    /// <param name="refreshToken">The refresh token</param>
    /// <returns>OAuthToken.</returns>
    /// <exception cref="NotSupportedException">The extension does not support it.</exception>
    public virtual OAuthToken IssueUserToken(Guid primaryCredentialID, OAuthResource oAuthResource, string resourceAudience, string refreshToken) => throw new NotSupportedException();

    /// <summary>
    /// Validates the refreshed access token.
    /// </summary>
    /// <param name="oAuthResource">The o authentication resource.</param>
    /// <param name="oldAccessToken">The old access token.</param>
    /// <param name="refreshedAccessToken">The refreshed access token.</param>
    /// <returns>System.Boolean.</returns>
    public virtual bool ValidateRefreshedAccessToken(OAuthResource oAuthResource, string oldAccessToken, string refreshedAccessToken) => true;

    /// <summary>
    /// Builds the resource audience.
    /// </summary>
    /// <param name="oAuthResource">The o authentication resource.</param>
    /// <param name="resourceAudience">The resource audience.</param>
    /// <returns>System.String.</returns>
    public virtual string BuildResourceAudience(OAuthResource oAuthResource, string resourceAudience) => resourceAudience;

    /// <summary>(Optional Implementation)
    /// Deserializes the token response of the authorization with the given state; by default as one without it.
    /// </summary>
    public virtual OAuthToken DeserializeTokenResponse(WebResponse response, OAuthState oAuthState) => DeserializeTokenResponse(response);

    /// <summary>(Optional Implementation)
    /// Customizes the token WebRequest of the authorization with the given state; by default as one without it.
    /// </summary>
    public virtual WebRequest CustomizeTokenWebRequest(WebRequest tokenRequest, OAuthResource oAuthResource, OAuthState state) => CustomizeTokenWebRequest(tokenRequest, oAuthResource);

    /// <summary>(Optional Implementation)
    /// Customizes the authorization endpoint that the user is sent to.
    /// </summary>
    public virtual string CustomizeAuthorizationEndpoint(string authEndpoint, OAuthResource oAuthResource) => authEndpoint;

    /// <summary>(Optional Implementation)
    /// Customizes the token endpoint that the authorization code is exchanged at.
    /// </summary>
    public virtual string CustomizeTokenEndpoint(string tokenEndpoint, OAuthResource oAuthResource) => tokenEndpoint;
  }
}
