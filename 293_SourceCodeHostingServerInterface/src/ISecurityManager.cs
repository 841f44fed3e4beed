/*
 * Declares the server's security contract: it registers and looks up authentication, role and
 * group providers per security label, authenticates sessions named by a cookie, manages
 * credentials, impersonation and delegation, authorizes actions, and encrypts data per context.
 * Most members key on a session cookie, a security label name or a credential ID. The result of
 * one call fits as the argument of another, such as the label name from GetSecurityLabelName
 * passed to GetAuthenticationProviderContext. Object-typed parameters and results leave the
 * concrete provider, claim-mapping and salted-item types to the implementation.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections;

namespace SourceCode.Hosting.Server.Interfaces
{
    public interface ISecurityManager
    {
        /// <summary>
        /// Typed as object, which matches the object-typed claimTypeMappings parameter of
        /// ISecurityClaims.ResolveClaimsToUserFullyQualifiedName.
        /// </summary>
        object ClaimTypeMappings { get; }

        string GetPublicKey();

        /// <summary>
        /// These listings return plain name arrays; reaching an actual provider instance takes one
        /// of the Get...Context methods below.
        /// </summary>
        string[] ListAllSecurityProviders();
        string[] ListAllAuthenticationProviderLabels();
        string[] ListAllRoleProviderLabels();
        /// <summary>
        /// Provider instances come in as plain object, so any type check falls to the
        /// implementation. Authentication and role providers take a single name, while group
        /// providers are keyed by a label plus a provider name.
        /// </summary>
        void AddAuthenticationProvider(string authProvider, object authInstance);
        void AddRoleProvider(string roleProvider, object roleInstance);
        void AddGroupProvider(string securityLabelName, string providerName, object groupInstance);
        object GetGroupProviderItem(string securityLabelName, string providerName, string itemName);
        /// <summary>
        /// Reload calls use the same keys as the matching Add and Remove calls: a label alone for
        /// authentication and role providers, and a label with a provider name for group providers.
        /// </summary>
        void ReloadAuthenticationProvider(string securityLabelName);
        void ReloadRoleProvider(string securityLabelName);
        void ReloadGroupProvider(string securityLabelName, string providerName);
        /// <summary>
        /// Unlike the single-label removal calls, this one takes several labels at once as an
        /// IEnumerable and reports the outcome as a bool.
        /// </summary>
        bool RemoveCredentialPassword(FQName fqn, IEnumerable<string> labels);
        void RemoveAuthenticationProvider(string authProvider);
        void RemoveRoleProvider(string roleProvider);
        void RemoveGroupProvider(string securityLabelName, string providerName);
        /// <summary>
        /// The plural form is keyed only by label, whereas RemoveGroupProvider also needs the
        /// provider name.
        /// </summary>
        void RemoveGroupProviders(string securityLabelName);
        bool IsProviderHosted(string SecurityProviderTypeName);

        /// <summary>
        /// The context getters return typed provider interfaces, while the Add methods took plain
        /// objects; the same label and provider-name keys select the instance.
        /// </summary>
        IHostableSecurityProvider GetSecurityProviderContext(string SecurityProvider);
        IAuthenticationProvider GetAuthenticationProviderContext(string securityLabelName);
        IRoleProvider GetRoleProviderContext(string securityLabelName);
        IGroupProvider GetGroupProviderContext(string securityLabelName, string providerName);
        /// <summary>
        /// GetSecProviderID maps a provider class name to an ID string, and GetSecProviderName maps
        /// an ID back to a name.
        /// </summary>
        string GetSecProviderID(string providerClassName);
        string GetSecProviderName(string securityProviderID);
        object GetSecurityLabelItem(string ItemName, string SecurityLabelName);
        string GetSecurityLabelName(string credentialID);
        string GetSecurityLabelID(string securityLabelName);

        List<string> GetLabelGroupProviders(string securityLabelName);
        List<string> GetAvailableGroupProviders();
        string GetGroupProviderInit(string securityLabelName, string providerName);
        /// <summary>
        /// Init data travels as a string. The update takes only the label, provider name and init
        /// data, so the provider type name given when adding is not part of an update.
        /// </summary>
        void AddLabelSecurityProvider(string securityLabelName, string providerName, string securityProviderTypeName, string initData);
        void UpdateLabelSecurityProvider(string securityLabelName, string providerName, string initData);
        void RemoveLabelSecurityProvider(string securityLabelName, string providerName);
        /// <summary>
        /// Passes a label's provider init data on to the identity sync runtime; the security
        /// management server calls it with an empty provider name for the label's role provider,
        /// and with reset when the init data is taken away.
        /// </summary>
        void UpdateSyncRuntimeConfig(string securityLabelName, string providerName, string initData, bool reset);
        string GetAuthenticationProviderID(string securityLabelName);
        string GetRoleProviderID(string securityLabelName);
        List<string> GetAuthenticationProviderLabels(string securityProviderTypeName);
        List<string> GetRoleProviderLabels(string securityProviderTypeName);
        /// <summary>
        /// Group providers come back as GroupProviderKey values rather than strings, because
        /// elsewhere in this interface a group provider is identified by a label and a provider
        /// name together.
        /// </summary>
        List<GroupProviderKey> GetGroupProviderLabels(string securityProviderTypeName);

        string GetDefaultSecurityLabel();
        /// <summary>
        /// Both session lookups key on the same session cookie string that every
        /// Authenticate...Session call below takes.
        /// </summary>
        string GetSessionSecurityLabelName(string sessionCookie);
        string GetSessionConnectionString(string sessionCookie);
        /// <summary>
        /// The current overloads take a connection string, where the obsolete ones took
        /// EncryptedCredentials plus an isPrimaryLogin flag; authReqSource appears in every
        /// variant.
        /// </summary>
        AuthResult AuthenticateSession(string sessionCookie, string connectionString, string authReqSource);
        #region Deprecated
        /// <summary>
        /// Marked Obsolete, so calls still compile but raise a warning that names the replacement
        /// overload.
        /// </summary>
        [Obsolete("Use AuthenticateSession(string, string, string) instead.")]
        AuthResult AuthenticateSession(string sessionCookie, EncryptedCredentials authCredentials, bool isPrimaryLogin, string authReqSource);
        #endregion
        AuthResult AuthenticateWindowsSession(string sessionCookie, string connectionString, string authReqSource);
        #region Deprecated
        [Obsolete("Use AuthenticateWindowsSession(string, string, string) instead.")]
        AuthResult AuthenticateWindowsSession(string sessionCookie, EncryptedCredentials authCredentials, bool isPrimaryLogin, string authReqSource);
        #endregion
        /// <summary>
        /// outBufferPtr is passed by ref, so a response byte buffer can come back to the caller
        /// alongside the AuthResult.
        /// </summary>
        AuthResult AuthenticateNativeSession(string sessionCookie, byte[] inBuffer, ref byte[] outBufferPtr, string connectionString, string authReqSource);
        #region Deprecated
        /// <summary>
        /// The obsolete native overload takes a securityLabelName and isPrimaryLogin in place of
        /// the connection string.
        /// </summary>
        [Obsolete("Use AuthenticateNativeSession(string, byte[], ref byte[], string, string) instead.")]
        AuthResult AuthenticateNativeSession(string sessionCookie, byte[] inBuffer, ref byte[] outBufferPtr, string securityLabelName, bool isPrimaryLogin, string AuthReqSource);
        #endregion
        /// <summary>
        /// A claims session carries the token XML with its ClaimsTokenType and a ClaimsVersion, the
        /// same type-and-XML pair the ISecurityClaims methods take.
        /// </summary>
        AuthResult AuthenticateIIdentitySession(string sessionCookie, string tokenXml, ClaimsTokenType tokenType, string connectionString, string authReqSource, ClaimsVersion claimsVersion);
        #region Deprecated
        [Obsolete("Use AuthenticateIIdentitySession(string, string, ClaimsTokenType, string, string, ClaimsVersion) instead.")]
        AuthResult AuthenticateIIdentitySession(string sessionCookie, string tokenXml, ClaimsTokenType tokenType, bool isPrimaryLogin, string authReqSource, ClaimsVersion claimsVersion);
        #endregion
        string GetClaimsUserName(string tokenXml, ClaimsTokenType tokenType, ClaimsVersion claimsVersion);
        /// <summary>
        /// These two calls key on a credential Guid, while most other credential calls use a string
        /// credentialID; GetCredentialGuid and GetCredentialID give the two forms.
        /// </summary>
        ClaimTokenXmlAndType GetClaimsTokenXml(Guid credentialID);
        string GetCustomUserID(Guid credentialID);
        bool IsSessionAuthenticatedByAny(string SessionCookie);
        bool IsSessionAuthenticatedByProvider(string SessionCookie, string SecurityProvider);

        /// <summary>
        /// The primary credential of a session comes back as an ICredential, whereas
        /// GetPrimaryCredentialID works on ID strings only.
        /// </summary>
        ICredential GetSessionPrimaryCredentials(string sessionCookie);
        string GetPrimaryCredentialID(string credentialID);

        Guid GetCredentialGuid(FQName fqn);
        string GetCredentialID(string fqUserName);
        Guid GetAdminUserCredentialID();

        DelegationContext GetDelegationContextValue();
        /// <summary>
        /// The by-name variant takes the user name and an ImpersonationType. ImpersonateSessionUser
        /// and RevertSessionUserToSelf take only the cookie and return a bool, so the same cookie
        /// both starts and ends the impersonation.
        /// </summary>
        bool ImpersonateSessionUserByName(string sessionCookie, string impersonateUser, ImpersonationType impType, bool isAuthenticated);
        bool ImpersonateSessionUser(string sessionCookie);
        bool RevertSessionUserToSelf(string sessionCookie);

        /// <summary>
        /// A ticket is bounded by an expiry time and a use count; the returned string is what the
        /// two-argument GetEncryptedCredentials overload takes as delegationTicket.
        /// </summary>
        string GetDelegationTicket(
    string sessionCookie,
    EncryptedCredentials authCredentials,
    DateTime expiry,
    int uses);

        /// <summary>
        /// The three overloads reach encrypted credentials by credential Guid, by session cookie
        /// and provider, or by delegation ticket; the last two also take an RSAKeyHash string.
        /// </summary>
        EncryptedCredentials GetEncryptedCredentials(Guid CredentialUID);
        EncryptedCredentials GetEncryptedCredentials(string sessionCookie, string securityProvider, string RSAKeyHash);
        EncryptedCredentials GetEncryptedCredentials(string delegationTicket, string RSAKeyHash);
        /// <summary>
        /// This one takes an RSACryptoServiceProvider object directly instead of a key hash string.
        /// </summary>
        EncryptedCredentials GetEncryptedSecondaryCredential(ICredentialSet sessionOwner, string securityLabelName, System.Security.Cryptography.RSACryptoServiceProvider cryptoProvider);

        /// <summary>
        /// Creating and registering are separate calls here: CreateCredential returns an
        /// ICredential and RegisterCredential accepts one.
        /// </summary>
        ICredential CreateCredential(bool isPrimary);
        void RegisterCredential(ICredential credential);
        Guid FindCredentialUID(string userName, string securityLabel, string password);

        /// <summary>
        /// Removal by credential ID or by fully qualified user name returns a list of strings,
        /// while removal by FQName plus a single label returns nothing.
        /// </summary>
        List<string> RemoveCredential(string credentialID);
        void RemoveCredentialByName(FQName fqName, string label);
        List<string> RemoveCredentialByName(string fqUserName);

        /// <summary>
        /// The three overloads narrow the count by label and primary-only flag, by the flag alone,
        /// or not at all.
        /// </summary>
        int GetUserCount(string securityLabel, bool primaryOnly);
        int GetUserCount(bool primaryOnly);
        int GetUserCount();

        /// <summary>
        /// The four Authorize overloads differ only by an optional domain and an optional
        /// isDefaultTrue flag.
        /// </summary>
        bool Authorize(string username, string objectUID, string action, string application, string actionType, bool isDefaultTrue, string securityProviderName);
        bool Authorize(string username, string objectUID, string action, string application, string domain, string actionType, bool isDefaultTrue, string securityProviderName);
        bool Authorize(string username, string objectUID, string action, string application, string actionType, string securityProviderName);
        bool Authorize(string username, string objectUID, string action, string application, string domain, string actionType, string securityProviderName);

        string GetDefaultServerSession();
        /// <summary>
        /// The getter returns a string context for a cookie and credential token; the setter takes
        /// the same pair and reports success as a bool.
        /// </summary>
        string GetConnectionSecurityContext(string sessionCookie, string credentialToken);
        bool SetConnectionSecurityContext(string sessionCookie, string credentialToken);
        /// <summary>
        /// Builds an FQName either from a separate label and name or from one already-combined
        /// string.
        /// </summary>
        FQName GetFullyQualifiedName(string label, string name);
        FQName GetFullyQualifiedName(string fullyQualifiedName);

        /// <summary>
        /// Returns a Dictionary of Issuer(key) to Security Labels(value)  
        /// </summary>
        /// <returns></returns>
        Dictionary<string, string> OriginalIssuerToSecurityLabelMap();

        /// <summary>
        /// Returns a Dictionary of NameIdentityIssuer(key) to Security Labels(value)
        /// </summary>
        /// <returns></returns>
        Dictionary<string, string> NameIdentityIssuerToSecurityLabelMap();

        /// <summary>
        /// Returns a Dictionary of SecurityLabel(key) to GroupResolver SP URLs(value)
        /// </summary>
        /// <returns></returns>
        Dictionary<string, string> LabelToGroupSPStsRstrMap();

        /// <summary>
        /// Returns a Dictionary of SecurityLabel(key) to UserResolver SP URLs(value)
        /// </summary>
        /// <returns></returns>
        Dictionary<string, string> LabelToUserSPStsRstrMap();
        /// <summary>
        /// Returns nothing, so loaded claims configuration is read back through the map methods
        /// above and GetClaimTypeInformation.
        /// </summary>
        void LoadClaimsConfigFromDB();
        List<ClaimTypeInfo> GetClaimTypeInformation(string value, ClaimInfo claimInfo);
        List<ClaimTypeInfo> GetClaimTypeInformation();
        /// <summary>
        /// Adding a ClaimMappingType narrows the result to a single ClaimTypeInfo, where the
        /// two-argument form returns a list.
        /// </summary>
        ClaimTypeInfo GetClaimTypeInformation(string value, ClaimInfo claimInfo, ClaimMappingType claimMapType);
        /// <summary>
        /// Selects an ISecurityClaims by ClaimsVersion, the same type the claims authentication
        /// calls take.
        /// </summary>
        ISecurityClaims GetSecurityClaimsContext(ClaimsVersion claimsVersion);


        #region Tokens Related
        
        object GetOAuthExtension(string extensionName);
        /// <summary>
        /// Values are addressed by a variable token string; only the setter takes an encrypted
        /// flag, and the getter returns a plain string with no such flag.
        /// </summary>
        string GetHostServerConfigurationValue(string variableToken);
        void SetHostServerConfigurationValue(string variableToken, string variableValue, bool encrypted);
        void DeleteHostServerConfigurationValue(string variableToken);

        #endregion

        #region AutoDiscover Related
        IDictionary<string, string> GetProductVersionsForAutoDiscover();
        #endregion

        #region Data Encryption Related

        /// <summary>
        /// Returns a bool on its own, since the encrypt, decrypt and HMAC calls take no flag of
        /// their own.
        /// </summary>
        bool UseHostServerEncryption();

        /// <summary>
        /// Either bytes or a string go in, and the result comes back as an object. DecryptToString
        /// and DecryptToByteArray take that object with an encryptionContextType Guid and can read
        /// it back in either form.
        /// </summary>
        object EncryptToSaltedItem(byte[] data, Guid encryptionContextType);
        object EncryptToSaltedItem(string data, Guid encryptionContextType);

        string DecryptToString(object saltedItem, Guid encryptionContextType);
        byte[] DecryptToByteArray(object saltedItem, Guid encryptionContextType);

        /// <summary>
        /// The two HMAC overloads differ only by an extra auth byte array.
        /// </summary>
        byte[] GetHMAC(Guid encryptionContextType, byte[] data, byte[] auth);
        byte[] GetHMAC(Guid encryptionContextType, byte[] data);

        #endregion
    }
}
