using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Globalization;
using System.IdentityModel.Tokens;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.OAuth.Common;
using ISecurityManager = SourceCode.Hosting.Server.Interfaces.ISecurityManager;
using ISessionManager = SourceCode.Hosting.Server.Interfaces.ISessionManager;
using X509SigningCredentials = Microsoft.IdentityModel.SecurityTokenService.X509SigningCredentials;
using Microsoft.IdentityModel.S2S.Tokens;
using Microsoft.IdentityModel.SecurityTokenService;
using Microsoft.IdentityModel.Tokens.JWT;
using SourceCode.HostClientAPI;
using System.Xml;

namespace SourceCode.Security.OAuth.Extensions
{
  ///<summary>
  /// The sharepoint s2s security provider class
  ///</summary>
  public sealed class SharePointS2S : OAuthExtensionBase, SourceCode.Hosting.Server.Interfaces.IHostableType
  {
    #region Constants and Fields

    /// <summary>
    /// The sc sspi provider.
    /// </summary>
    private const string SC_SSPI_PROVIDER = "SourceCode.Hosting.SecurityProviders.SSPI";

    /// <summary>
    ///   The logger
    /// </summary>
    private ILogger logger;

    /// <summary>
    /// The m_ security manager.
    /// </summary>
    private ISecurityManager m_SecurityManager;

    /// <summary>
    /// The m_ session manager.
    /// </summary>
    private ISessionManager m_SessionManager;

    /// <summary>
    /// The token lifetime seconds.
    /// </summary>
    private const int TokenLifetimeSeconds = 86400;

    #endregion Constants and Fields

    #region Public Methods

    /// <summary>
    /// Generates the issuer to be used in an Actor Token.
    /// </summary>
    /// <param name="oAuthResource">
    /// The o Auth Resource.
    /// </param>
    /// <returns>
    /// The issuer.
    /// </returns>
    private string GenerateIssuer(OAuthResource oAuthResource)
    {
      string clientID = OAuthResource.GetResourceValue<string>(oAuthResource.TokenValues, "client_id");
      string realm = OAuthResource.GetResourceValue<string>(oAuthResource.TokenValues, "sharepoint_site_realm");

      string issuerPrefix = m_SecurityManager.GetHostServerConfigurationValue("[SHAREPOINT_HIGHTRUST_ISSUER_ID]");
      // A configured issuer id is lower-cased. When it is blank, the client id is used with its
      // case unchanged. For example, "ABC" with realm "R" gives "abc@R".
      issuerPrefix = string.IsNullOrWhiteSpace(issuerPrefix) ? clientID : issuerPrefix.ToLower();

      if (!string.IsNullOrEmpty(realm))
      {
        return string.Format(CultureInfo.InvariantCulture, "{0}@{1}", issuerPrefix, realm);
      }
      return issuerPrefix;
    }

    /// <summary>
    /// Generates the NameId to be used in an Actor Token
    /// </summary>
    /// <param name="oAuthResource">
    /// The o Auth Resource.
    /// </param>
    /// <returns>
    /// The NameId.
    /// </returns>
    private string GenerateNameId(OAuthResource oAuthResource)
    {
      string clientID = OAuthResource.GetResourceValue<string>(oAuthResource.TokenValues, "client_id");
      string realm = OAuthResource.GetResourceValue<string>(oAuthResource.TokenValues, "sharepoint_site_realm");

      if (!string.IsNullOrEmpty(realm))
      {
        // Unlike the issuer prefix, the client id is never lower-cased here. When the realm is
        // empty, the bare client id is returned.
        return String.Format(CultureInfo.InvariantCulture, "{0}@{1}", clientID, realm);
      }
      return clientID;
    }

    /// <summary>
    /// Builds a resource audience, appending the sharepoint principal ID and site realm
    /// to ensure that the application only acts on the current site.
    /// If a resource audience has already been defined and contains the required parts,
    /// then it is returned unmodified.
    /// If the resource audience contains a valid uri,
    /// then that uri is used as the target url portion of the Sharepoint resource audience string.
    /// In all other cases the target url will default to the Sharepoint hostname.
    /// </summary>
    /// <param name="oAuthResource">
    /// The o Auth Resource.
    /// </param>
    /// <param name="resourceAudience">
    /// The resource Audience.
    /// </param>
    /// <returns>
    /// The resource audience.
    /// </returns>
    public override string BuildResourceAudience(OAuthResource oAuthResource, string resourceAudience)
    {
      // Retrieve resource audience constituents.
      string sharepointPrincipalID = OAuthResource.GetResourceValue<string>(oAuthResource.TokenValues, "sharepoint_pid");
      string sharepointSiteRealm = OAuthResource.GetResourceValue<string>(oAuthResource.TokenValues, "sharepoint_site_realm");
      // The Uri constructor throws when sharepoint_uri is missing or is not an absolute uri.
      // Authority keeps a non-default port, for example "server:8443".
      string sharepointBaseHostUrl = new Uri(OAuthResource.GetResourceValue<string>(oAuthResource.TokenValues, "sharepoint_uri")).Authority;
      // Analyse the provided resource audience.
      if (!string.IsNullOrEmpty(resourceAudience))
      {
        // An audience that already contains both the principal id and the realm is returned
        // unchanged. This is a substring test, so the two values may appear anywhere in the
        // string.
        if (resourceAudience.Contains(sharepointPrincipalID) && resourceAudience.Contains(sharepointSiteRealm))
        {
          return resourceAudience;
        }
        Uri uri;
        if (Uri.TryCreate(resourceAudience, UriKind.Absolute, out uri))
        {
          resourceAudience = uri.Authority;
        }
        else
        {
          // A value that is not a uri is only logged. It stays in resourceAudience and is still
          // used as the host part of the result.
          logger.LogErrorMessage(GetType() + ".BuildResourceAudience", string.Format(CultureInfo.InvariantCulture, Resources.InvalidAudienceUri, resourceAudience));
        }
      }

      // Return the constructed resource audience
      return string.Format(CultureInfo.InvariantCulture, "{0}/{1}@{2}", sharepointPrincipalID, string.IsNullOrEmpty(resourceAudience) ? sharepointBaseHostUrl : resourceAudience, sharepointSiteRealm);
    }

    /// <summary>
    /// Generates the actor token.
    /// </summary>
    /// <param name="oAuthResource">
    /// The o Auth Resource.
    /// </param>
    /// <param name="audience">
    /// The resource audience.
    /// </param>
    /// <param name="appOnly">
    /// The app Only.
    /// </param>
    /// <returns>
    /// The actor token.
    /// </returns>
    private string GenerateActorToken(OAuthResource oAuthResource, string audience, bool appOnly)
    {
      string logmsg = null;
      // Get Issuer/NameId/Signing Certificate from h2 repository
      string issuer = null;
      string nameID = null;
      string trustedForImpersonationClaimType = null;
      bool trustedForDelegation = true;
      byte[] signingCertContent = null;
      string signingCertPassword = null;
      
      try
      {
        issuer = GenerateIssuer(oAuthResource);
        nameID = GenerateNameId(oAuthResource);

        trustedForImpersonationClaimType = OAuthResource.GetResourceValue<string>(oAuthResource.TokenValues, "trusted_for_impersonation_claim_type");
        trustedForDelegation = OAuthResource.GetResourceValue<bool>(oAuthResource.TokenValues, "trusted_for_delegation",false,true);
        
        var signingCertStr = m_SecurityManager.GetHostServerConfigurationValue("[K2_SIGNING_CERTIFICATE_PRIVATE]");
        if (String.IsNullOrEmpty(signingCertStr))
        {
            throw new Exception("HostServer.ConfigurationValue('[K2_SIGNING_CERTIFICATE_PRIVATE]') is empty.");
        }
        
        signingCertContent = Convert.FromBase64String(signingCertStr);
        signingCertPassword = m_SecurityManager.GetHostServerConfigurationValue("[K2_SIGNING_PASSWORD]");
      }
      catch (Exception ex)
      {
        logger.LogErrorMessage(GetType() + "GenerateActorToken", ex.Message);
        // The error is logged, and the original exception is then rethrown to the caller.
        throw;
      }
      
      // Read X509 certificate for signing
      X509Certificate2 signingCert = null;
      // The certificate is loaded only when both the content and the password are present.
      // Otherwise certCredentials stays null, and the check below throws
      // InvalidOperationException.
      if (signingCertContent != null && signingCertContent.Length > 0 && !String.IsNullOrEmpty( signingCertPassword))
      {
        // The Guid keeps concurrent calls from sharing a file name. The finally block removes the
        // file even when loading the certificate throws.
        var tempFile = Path.Combine(Path.GetTempPath(), "temp-" + Guid.NewGuid());
        try
        {
          File.WriteAllBytes(tempFile, signingCertContent);
          signingCert = new X509Certificate2(tempFile, signingCertPassword, X509KeyStorageFlags.Exportable);
        }
        finally
        {
          File.Delete(tempFile);
        }
      }
      

      // Get signing credentials.
      X509SigningCredentials certCredentials = null;
      if (signingCert != null)
      {
        logger.LogDebugMessage(GetType() + ".GenerateActorToken", "Get SigningCredentials");
        certCredentials = new X509SigningCredentials(signingCert, SecurityAlgorithms.RsaSha256Signature, SecurityAlgorithms.Sha256Digest);
        logger.LogDebugMessage(GetType() + ".GenerateActorToken", "Got SigningCredentials");
        logger.LogDebugMessage(GetType() + ".GenerateActorToken", "Certificate Subject: " + signingCert.Subject);
        logger.LogDebugMessage(GetType() + ".GenerateActorToken", "Certificate Thumbprint: " + signingCert.Thumbprint);
      }

      // This replaces the process-wide ServicePointManager callback, so it affects every outgoing
      // TLS connection in the AppDomain, not just this provider. Only certificates with no policy
      // errors pass.
      TrustAllCertificates();

      if (certCredentials == null)
      {
        throw new InvalidOperationException("SigningCredentials was not initialized");
      }

      logmsg = string.Format(CultureInfo.InstalledUICulture, @"issuer: {0} | audience: {1}", issuer, audience);
      logger.LogDebugMessage(GetType() + ".GenerateActorToken", logmsg);


      // Create Actor token.
      logger.LogDebugMessage(GetType() + ".GenerateActorToken", "Get Actor Claims");
      var actorTokenClaims = new List<JsonWebTokenClaim>();
      actorTokenClaims.Add(new JsonWebTokenClaim("nameid", nameID));
    
      // The impersonation claim is added only for user tokens when delegation is enabled. App-only
      // tokens carry just nameid.
      if (trustedForDelegation && !appOnly)
        actorTokenClaims.Add(new JsonWebTokenClaim(trustedForImpersonationClaimType, "true"));
      logger.LogDebugMessage(GetType() + ".GenerateActorToken", string.Format(CultureInfo.InvariantCulture, @"Got Actor Claims: Count({0})", actorTokenClaims.Count));
      logger.LogDebugMessage(GetType() + ".GenerateActorToken", "Try Create Actor Token");
      // Only the actor token is signed with the certificate. It expires 86400 seconds (24 hours)
      // after it is issued.
      var actorToken = new JsonWebSecurityToken(
                    issuer, // issuer
                    audience, // audience
                    DateTime.UtcNow, // notbefore
                    DateTime.UtcNow.AddSeconds(TokenLifetimeSeconds), // expires
                    actorTokenClaims, // claims
                    certCredentials); // signing credentials

      logger.LogDebugMessage(GetType() + ".GenerateActorToken", "Actor Token Created");
      var actorTokenHandler = new JsonWebSecurityTokenHandler();
      logger.LogDebugMessage(GetType() + ".GenerateActorToken", "Try WriteTokenAsString");
      var actorTokenString = actorTokenHandler.WriteTokenAsString(actorToken);
      // DecodeAccessToken returns null if the string cannot be parsed, so the log line may show no
      // token body.
      logger.LogDebugMessage(GetType() + ".GenerateActorToken", "Actor Token written: " + this.DecodeAccessToken(actorTokenString));
      return actorTokenString;
    }

    /// <summary>
    /// The generate outer token.
    /// </summary>
    /// <param name="primaryCredentialID">
    /// The primary Credential ID.
    /// </param>
    /// <param name="oAuthResource">
    /// The o Auth Resource.
    /// </param>
    /// <param name="audience">
    /// The audience.
    /// </param>
    /// <param name="actorToken">
    /// The actor Token.
    /// </param>
    /// <returns>
    /// The outer token.
    /// </returns>
    private string GenerateOuterToken(Guid primaryCredentialID, OAuthResource oAuthResource, string audience, string actorToken)
    {
      // Get Issuer/NameId from h2 repository
      string issuer = GenerateIssuer(oAuthResource);
      string nameID = GenerateNameId(oAuthResource);

      // Construct the claims.
      var outerTokenClaims = new List<JsonWebTokenClaim>();

      // Get the required user information.

      string userChainNameIdentifier = null;
      string userChainNameIDIssuer = null;
      string userPrincipalName = null;
      string userSmtpAddress = null;
      string userSipAddress = null;

      var cred = m_SecurityManager.GetSessionPrimaryCredentials(m_SessionManager.CurrentSessionCookie);
      string logmsg = null;
      // The credential's security label decides which provider issued it. Only the SSPI provider
      // takes the Windows path. Every other provider is read as a claims token.
      if (m_SecurityManager.GetSecProviderName(m_SecurityManager.GetSecurityLabelItem("AuthSecurityProviderID", m_SecurityManager.GetSecurityLabelName(primaryCredentialID.ToString())).ToString()) == SC_SSPI_PROVIDER)
      {
        logger.LogDebugMessage(GetType() + ".GenerateOuterToken", "Get windows info for user");
        userChainNameIdentifier = GetSid(cred);
        // The Windows path supplies only a SID and a fixed issuer. upn, smtp and sip stay null.
        userChainNameIDIssuer = "urn:office:idp:activedirectory";
        logmsg = String.Format(CultureInfo.InvariantCulture, @"nameIdentifier: {0} | nii: {1}", userChainNameIdentifier, userChainNameIDIssuer);
        logger.LogDebugMessage(GetType() + ".GenerateOuterToken", logmsg);
      }
      else
      {
        // get user info for security provider which provides a ClaimToken like token. This a call thru to HostServer.
        var claimToken = new ClaimTokenXmlAndType();
        claimToken.TokenType = cred.TokenType;
        claimToken.TokenXml = cred.TokenXml;
        // With empty token xml or an unknown token type, every identifier stays null, and the
        // check below returns null.
        if (!string.IsNullOrEmpty(claimToken.TokenXml) && claimToken.TokenType != default(ClaimsTokenType))
        {
          logger.LogDebugMessage(GetType() + ".GenerateOuterToken", "Get claim info for user");
          userChainNameIdentifier = GetAttributeValueFromClaimToken(claimToken, "nameid");
          userChainNameIDIssuer = GetAttributeValueFromClaimToken(claimToken, "nameidissuer");
          userPrincipalName = GetAttributeValueFromClaimToken(claimToken, "upn");
          userSmtpAddress = GetAttributeValueFromClaimToken(claimToken, "emailaddress");
          userSipAddress = GetAttributeValueFromClaimToken(claimToken, "sip");
          logmsg = string.Format(CultureInfo.InstalledUICulture, @"nameIdentifier: {0} | nameidissuer: {1} | upn: {2} | emailaddress: {3} | sip: {4}", new object[] { userChainNameIdentifier, userChainNameIDIssuer, userPrincipalName, userSmtpAddress, userSipAddress });
          logger.LogDebugMessage(GetType() + ".GenerateOuterToken", logmsg);
        }
      }

      // At least one of nameid, upn, smtp or sip must be present. If not, null is returned rather
      // than an exception thrown.
      if (string.IsNullOrEmpty(userChainNameIdentifier) && string.IsNullOrEmpty(userPrincipalName) && string.IsNullOrEmpty(userSmtpAddress) && string.IsNullOrEmpty(userSipAddress))
      {
        logger.LogErrorMessage(GetType() + ".GenerateOuterToken", "Error issuing High Trust token. No valid identifier claim found.");
        return null;
      }

      logger.LogDebugMessage(GetType() + ".GenerateOuterToken", "Create JSON claims");
      // Only non-empty values become claims, so the claim set changes with the identity source.
      if (!string.IsNullOrEmpty(userChainNameIDIssuer)) { outerTokenClaims.Add(new JsonWebTokenClaim("nii", userChainNameIDIssuer)); }
      if (!string.IsNullOrEmpty(userChainNameIdentifier)) { outerTokenClaims.Add(new JsonWebTokenClaim("nameid", userChainNameIdentifier)); }
      if (!string.IsNullOrEmpty(userPrincipalName)) { outerTokenClaims.Add(new JsonWebTokenClaim("upn", userPrincipalName)); }
      if (!string.IsNullOrEmpty(userSmtpAddress)) { outerTokenClaims.Add(new JsonWebTokenClaim("smtp", userSmtpAddress)); }
      if (!string.IsNullOrEmpty(userSipAddress)) { outerTokenClaims.Add(new JsonWebTokenClaim("sip", userSipAddress)); }
      logmsg = string.Format(CultureInfo.InstalledUICulture, @"issuer: {0} | audience: {1}", issuer, audience);
      logger.LogDebugMessage(GetType() + ".GenerateOuterToken", logmsg);

      // The signed actor token travels inside the outer token as a claim.
      outerTokenClaims.Add(new JsonWebTokenClaim("actortoken", actorToken));

      logger.LogDebugMessage(GetType() + ".GenerateOuterToken", "JSON claims created");

      // Create a new Json Web Token (JWT).
      logger.LogDebugMessage(GetType() + ".GenerateOuterToken", "Try Create Outer Token");
      // The outer token is built without signing credentials. Its issuer is the nameID value, not
      // the actor token's issuer.
      var outerToken = new JsonWebSecurityToken(
                       nameID, // issuer
                       audience, // audience
                       DateTime.UtcNow, // notbefore
                       DateTime.UtcNow.AddSeconds(TokenLifetimeSeconds), // expires
                       outerTokenClaims); // claims

      logger.LogDebugMessage(GetType() + ".GenerateOuterToken", "Outer Token Created");
      var outerTokenhandler = new JsonWebSecurityTokenHandler();

      var outerTokenString = outerTokenhandler.WriteTokenAsString(outerToken);
      logger.LogDebugMessage(GetType() + ".GenerateOuterToken", "Outer Token written");
      return outerTokenString;
    }

    private string GetSid(ICredential primaryCredentials)
    {      
      // A CustomUserID on the credential takes priority, and no directory lookup is done.
      string sid = primaryCredentials.CustomUserID;

      // Try domain
      if (string.IsNullOrEmpty(sid))
      {
        try
        {
          string username = primaryCredentials.FullyQualifiedName.FullName; // format: DOMAIN\\user.name
          string domainName = null;
          // GetCurrentDomain throws on a machine that is not joined to a domain. The catch below
          // logs this, and the lookup falls through to the machine store.
          using (var domain = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain())
          {
            if (domain != null)
            {
              domainName = domain.Name;
            }
          }
          if (username.Contains(@"\"))
          {
            domainName = username.Split(new char[] { '\\' })[0];
          }

          using (var context = new PrincipalContext(ContextType.Domain, domainName))
          {
            if (context != null)
            {
              using (var userPrincipal = UserPrincipal.FindByIdentity(context, username))
              {
                if (userPrincipal != null)
                {
                  sid = userPrincipal.Sid.ToString();
                }
              }
            }
          }
        }
        catch (Exception ex)
        {
          logger.LogWarningMessage(GetType() + ".GetSid", "Warning could not get user sid from domain store: {0}", ex.Message);
        }
      }

      // Try machine
      if (string.IsNullOrEmpty(sid))
      {
        try
        {
          string username = primaryCredentials.FullyQualifiedName.FullName; // format: machine\\user.name

          // The local machine store is tried only when the domain lookup gave no SID. If both
          // fail, null is returned.
          using (var context = new PrincipalContext(ContextType.Machine))
          {
            if (context != null)
            {
              using (var userPrincipal = UserPrincipal.FindByIdentity(context, username))
              {
                if (userPrincipal != null)
                {
                  sid = userPrincipal.Sid.ToString();
                }
              }
            }
          }
        }
        catch (Exception ex)
        {
          logger.LogWarningMessage(GetType() + ".GetSid", "Warning: could not get user sid from machine store: {0}", ex.Message);
        }
      }

      return sid;
    }

    /// <summary>
    /// The get attribute value from claim token.
    /// </summary>
    /// <param name="claimsToken">
    /// The claims token.
    /// </param>
    /// <param name="attributeName">
    /// The attribute name.
    /// </param>
    /// <returns>
    /// The attribute value from claim token.
    /// </returns>
    private string GetAttributeValueFromClaimToken(ClaimTokenXmlAndType claimsToken, string attributeName)
    {
      XmlDocument doc = new XmlDocument();
      // The xml is parsed again on every call, so one outer token parses it up to five times.
      // Malformed xml throws from here.
      doc.LoadXml(claimsToken.TokenXml);
      XmlNamespaceManager xmlnsmgr = new XmlNamespaceManager(doc.NameTable);
      XmlElement root = doc.DocumentElement;
      XmlNode valueNode = null;
      
      switch (claimsToken.TokenType)
      {
        case ClaimsTokenType.SAML11:
          xmlnsmgr.AddNamespace("saml", "urn:oasis:names:tc:SAML:1.0:assertion");
          // SAML 1.0 attributes are matched on AttributeName with the bare name, for example
          // "upn".
          valueNode = root.SelectSingleNode(string.Format("//saml:Attribute[@AttributeName='{0}']/saml:AttributeValue", attributeName), xmlnsmgr);
          break;

        case ClaimsTokenType.SAML2:
          xmlnsmgr.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
          // SAML 2.0 attributes are matched on Name with the identity claims namespace prefixed to
          // the bare name.
          valueNode = root.SelectSingleNode(string.Format("//saml:Attribute[@Name='{0}']/saml:AttributeValue", @"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/" + attributeName), xmlnsmgr);
          break;
      }

      // Any other token type leaves valueNode null and returns null. When several attributes
      // match, only the first one is read.
      if (valueNode != null)
      {
        return valueNode.InnerText;
      }
      return null;
    }

    #endregion

    #region IHostableType Members

    /// <summary>
    /// IHostableType Init
    /// </summary>
    /// <param name="ServiceMarshalling">
    /// The IServiceMarshaling object that the service can use to make calls to the ServiceHost
    /// </param>
    /// <param name="ServerMarshaling">
    /// The IHostableMarshaling object that the service can use to make calls to the ServerHost
    /// </param>
    public void Init(SourceCode.Hosting.Server.Interfaces.IServiceMarshalling ServiceMarshalling, SourceCode.Hosting.Server.Interfaces.IServerMarshaling ServerMarshaling)
    {
      m_SecurityManager = ServerMarshaling.GetSecurityManagerContext();
      m_SessionManager = ServerMarshaling.GetSessionManagerContext();
      logger = (ILogger)ServiceMarshalling.GetHostedService(typeof(Logger).ToString());
    }
    /// <summary>
    /// IHostableType Unload
    /// </summary>
    public void Unload()
    {
    }

    #endregion

    #region OAuthExtensionBase Members

    /// <summary>
    /// The issues user token.
    /// </summary>
    public override bool IssuesUserToken
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// The issues app only token.
    /// </summary>
    public override bool IssuesAppOnlyToken
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// The issue app only token.
    /// </summary>
    /// <param name="oAuthResource">
    /// The o Auth Resource.
    /// </param>
    /// <param name="resourceAudience">
    /// The resource audience.
    /// </param>
    /// <returns>
    /// The OAuth Token.
    /// </returns>
    public override OAuthToken IssueAppOnlyToken(OAuthResource oAuthResource, string resourceAudience)
    {
      // ExpiresIn uses the same 86400 seconds (24 hours) that GenerateActorToken writes into the
      // token's expiry, so the reported lifetime matches the JWT.
      var oAuthToken = new OAuthToken() { ExpiresIn = TokenLifetimeSeconds, TokenUpdatedUtc = DateTime.UtcNow };

      string logData = string.Format("oAuthResource: {0} | resourceAudience: {1}", oAuthResource.ResourceID.ToString(), resourceAudience);
      logger.LogDebugMessage(GetType() + ".IssueAppOnlyToken", logData);

      oAuthToken.AccessToken = GenerateActorToken(oAuthResource, resourceAudience, true);

      return oAuthToken;
    }

    /// <summary>
    /// The issue user token.
    /// </summary>
    /// <param name="primaryCredentialID">
    /// The primary Credential ID.
    /// </param>
    /// <param name="oAuthResource">
    /// The o Auth Resource.
    /// </param>
    /// <param name="resourceAudience">
    /// The resource audience.
    /// </param>
    /// <param name="refreshToken">
    /// The refresh Token.
    /// </param>
    /// <returns>
    /// The OAuth Token.
    /// </returns>
    public override OAuthToken IssueUserToken(Guid primaryCredentialID, OAuthResource oAuthResource, string resourceAudience, string refreshToken)
    {
      // The lifetime here matches the 86400-second expiry set on both the actor token and the
      // outer token.
      var oAuthToken = new OAuthToken() { ExpiresIn = TokenLifetimeSeconds, TokenUpdatedUtc = DateTime.UtcNow };

      string logData = string.Format("primaryCredentialID: {0} | oAuthResource: {1} | resourceAudience: {2}", primaryCredentialID.ToString(), oAuthResource.ResourceID.ToString(), resourceAudience);
      logger.LogDebugMessage(GetType() + ".IssueUserToken", logData);

      var actorToken = GenerateActorToken(oAuthResource, resourceAudience, false);
      // GenerateOuterToken returns null when no user identifier is found, so this can return an
      // OAuthToken whose AccessToken is null.
      oAuthToken.AccessToken = GenerateOuterToken(primaryCredentialID, oAuthResource, resourceAudience, actorToken);

      return oAuthToken;
    }

    /// <summary>
    /// The get object id.
    /// </summary>
    /// <param name="accessToken">
    /// The access token.
    /// </param>
    /// <returns>
    /// The Object id
    /// </returns>
    public override string GetObjectID(string accessToken)
    {
      // This provider never resolves an object id, so the result is always null.
      return null;
    }

    /// <summary>
    /// The decode access token.
    /// </summary>
    /// <param name="accessToken">
    /// The access token.
    /// </param>
    /// <returns>
    /// The Access token string
    /// </returns>
    public override string DecodeAccessToken(string accessToken)
    {
      string jwt = null;
      JWTSecurityToken jwtIn = null;
      if (!string.IsNullOrWhiteSpace(accessToken))
      {
        try
        {
          jwtIn = new JWTSecurityToken(accessToken);
        }
        catch (Exception)
        {
        }
      }
      if (jwtIn != null)
      {
        jwt = jwtIn.ToString();
      }

      return jwt;
    }

    /// <summary>
    /// The deserialize token response.
    /// </summary>
    /// <param name="response">
    /// The response.
    /// </param>
    /// <returns>
    /// The OAuth Token.
    /// </returns>
    public override OAuthToken DeserializeTokenResponse(WebResponse response)
    {
      // Tokens are built locally, so there is no token endpoint response to read.
      throw new NotSupportedException();
    }

    /// <summary>
    /// Sets the server certificate validation to accept only certificates without policy errors.
    /// </summary>
    public static void TrustAllCertificates()
    {
      // Accept only valid certificates
      System.Net.ServicePointManager.ServerCertificateValidationCallback =
          ((sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None);
    }

    #endregion
  }
}
