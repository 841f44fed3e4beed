/*
 * Declares the logging hooks that report packet handling, session lifetime and the several
 * authentication paths, each keyed by the session cookie so events from one session can be
 * correlated.
 */
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SocketService.Legacy;

namespace SourceCode.SocketService.Logging
{
    internal interface ISocketLogger
    {
        /// <summary>
        /// Start and Stop methods come in pairs per cookie; only the Start side receives the header
        /// or requested message type.
        /// </summary>
        void HandlePacketAsyncStart(string sessionCookie, LegacyHeader header);
        void HandlePacketAsyncStop(string sessionCookie);
        void SessionStart(string sessionCookie, string ipAddress);
        void SessionStop(string sessionCookie);

        void AuthenticateStart(string sessionCookie, MarshalMessageType messageMarshalType);
        /// <summary>
        /// Reports the result of the authentication begun by AuthenticateStart.
        /// </summary>
        void AuthenticateStop(string sessionCookie, AuthResult authResult);
        void AuthenticateWindowsSession(string sessionCookie, bool isWindows, string connectionString, string ipAddress);
        void AuthenticateNativeSession(string sessionCookie, string connectionString, string ipAddress);
        void AuthenticateIIdentitySession(string sessionCookie, string tokenXml, ClaimsTokenType tokenType, string connectionString, string ipAddress, ClaimsVersion claimsVersion);
    }
}
