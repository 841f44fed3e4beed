using System;
using System.Runtime.InteropServices;

namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// A Credential interface provides access to a persistable set of data that represents a single login 
    /// against a security provider.
    /// </summary>
    /// <remarks>
    /// This is an important point to remember when sandboxing, as a security label can be shared between CALRELIO and other programs.<br/>
    /// OR - credentialContext - is maintained by the Framework, and thus used to control access to that particular Credential, while Session uses the Key to access the credential that
    /// was created for it.
    /// </remarks>
    public interface ICredential : ISupportSerialization
    {
        /// <summary>
        /// Gets the authentication data.
        /// </summary>
        string AuthData { get; }

        /// <summary>
        /// Gets a value indicating whether the credential has been authenticated or not.  Defaults to <see langword="false"/> on the creation of the instance of this object.
        /// </summary>
        /// <value><see langword="true"/> or <see langword="false"/></value>
        bool Authenticated { get; }

        /// <summary>
        /// Gets the request source.
        /// </summary>
        string AuthenticationRequestSource { get; }

        /// <summary>
        /// Gets the authentication time.
        /// </summary>
        DateTime AuthenticationTime { get; }

        /// <summary>
        /// Gets the authentication state.
        /// <see cref="AuthResult"/>
        /// </summary>
        AuthResult AuthState { get; }

        /// <summary>
        /// Gets the type of the authentication.
        /// </summary>
        ushort AuthType { get; }

        /// <summary>
        /// Gets the connection string used to log onto the Security Provider.
        /// </summary>
        string ConnectionString { get; }

        /// <summary>
        /// Gets the credential expiration in UTC.
        /// </summary>
        DateTime CredentialExpirationUtc { get; }

        /// <summary>
        /// Gets the credential last access in UTC.
        /// </summary>
        DateTime CredentialLastAccessUtc { get; }

        /// <summary>
        /// Gets or sets the custom user ID.
        /// </summary>
        /// <value>The custom user ID.</value>
        string CustomUserID { get; }

        /// <summary>
        /// Gets the fully qualified name.
        /// </summary>
        FQName FullyQualifiedName { get; }

        /// <summary>
        /// Gets or sets an unique GUID for this Credential.
        /// </summary>
        /// <value>A valid GUID</value>
        Guid ID { get; }

        /// <summary>
        /// Gets a value indicating whether the current credential set represents an anonymous (as in not logged in) context.
        /// </summary>
        bool IsAnonymous { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is the primary.
        /// </summary>
        /// <value><c>true</c> if this instance is primary; otherwise, <c>false</c>.</value>
        bool IsPrimary { get; }

        /// <summary>
        /// Gets the parent of this credential.
        /// </summary>
        ICredential Parent { get; }

        /// <summary>
        /// Gets the password.
        /// </summary>
        /// <value>The password.</value>
        string Password { get; }

        /// <summary>
        /// Gets a value indicating whether [save password].
        /// </summary>
        /// <value><c>true</c> if [save password]; otherwise, <c>false</c>.</value>
        bool SavePassword { [return: MarshalAs(UnmanagedType.U1)] get; }

        /// <summary>
        /// Gets the token expiration.
        /// </summary>
        DateTime TokenExpiration { get; }

        /// <summary>
        /// Gets the type of the token.
        /// </summary>
        ClaimsTokenType TokenType { get; }

        /// <summary>
        /// Gets the token XML.
        /// </summary>
        string TokenXml { get; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        ClaimsVersion Version { get; }

        /// <summary>
        /// Updates the last access date.
        /// </summary>
        void UpdateLastAccessDate();
    }
}
