using System;

namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Host session information.
    /// </summary>
    public interface IHostSession
    {
        /// <summary>
        /// Gets a value indicating whether the current credential set represents an authenticated credential context.<br/>
        /// </summary>
        /// <value><c>true</c> if authenticated; otherwise, <c>false</c>.</value>
        bool Authenticated { get; }

        /// <summary>
        /// Gets the date this session expires.
        /// </summary>
        /// <value
        /// >The expiry date/time.</value>
        DateTime ExpiryDate { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IHostSession"/> is impersonating.
        /// </summary>
        /// <value><c>true</c> if impersonating; otherwise, <c>false</c>.</value>
        bool Impersonating { get; }

        /// <summary>
        /// Gets a value indicating whether connection is passed through.
        /// </summary>
        /// <value><c>true</c> if this instance is pass through; otherwise, <c>false</c>.</value>
        bool IsPassThroughActive { get; }

        /// <summary>
        /// Gets the credential this session is owned by.
        /// </summary>
        /// <value
        /// >A reference to a credential context object.</value>
        ICredentialSet Owner { get; }

        ///<summary>
        ///Flag to determine if the session is disconnected
        ///</summary>
        bool Disconnected { get; }

        ///<summary>
        ///Change the credential set that the session is owned by.
        ///</summary>
        ///<param name="credentialSet"></param>
        void ChangeOwnership(ICredentialSet credentialSet);
    }
}
