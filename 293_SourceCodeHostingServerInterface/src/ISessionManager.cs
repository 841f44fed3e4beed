using System;
using System.Collections.Generic;

namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Tracks host sessions by cookie and the hostable instances enrolled in each.
    /// </summary>
    public interface ISessionManager
    {
        #region Properties

        IEnumerable<IHostSession> ActiveSessions { get; }
        /// <summary>
        /// Current sessionCookie of the calling thread.
        /// </summary>
        string CurrentSessionCookie { get; set; }
        /// <summary>
        /// The user that owns the current session.
        /// </summary>
        FQName CurrentSessionOwner { get; }

        #endregion
        /// <summary>
        /// Returns the cookie that every other method here takes to find the session.
        /// </summary>
        string StartSession(string sessionIdentifier);
        void EndSession(string sessionCookie);
        /// <summary>
        /// Returns whether a disconnect took place; a disconnected session is expected to come back
        /// through ResumeSession.
        /// </summary>
        bool DisconnectSession(string sessionCookie);
        void ResumeSession(string sessionCookie);
        bool IsSessionActive(string sessionCookie);
        /// <summary>
        /// The enrolled instance is tied to the session given by the cookie.
        /// </summary>
        void EnrollSessionHostableTypeInstance(string sessionCookie, IHostableType hostableTypeInstance);
        object GetHostedSessionServer(string sessionCookie, string hostedServerTypeName);
        bool IsSessionServerHosted(string sessionCookie, string hostedServerTypeName);
        string[] ListHostedSessionServers(string sessionCookie);

        int GetActiveSessionCount();
        /// <summary>
        /// Returns the claims version as a UInt16 rather than as the ClaimsVersion type.
        /// </summary>
        UInt16 GetSessionClaimsVersion(string sessionCookie);
        /// <summary>
        /// Retrieves the active session from the cache, by cookie.
        /// </summary>
        /// <param name="sessionCookie">The session cookie to look for in the cache.</param>
        /// <returns>The active session instance.</returns>
        IHostSession GetActiveSession(string sessionCookie);
    }
}
