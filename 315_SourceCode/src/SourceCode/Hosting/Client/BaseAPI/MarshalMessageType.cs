/*
 * Message type codes stored as ushort. Each request type has its own value. They are followed by
 * reply names that reuse those values, so a request and its reply share one code.
 */
using System;

namespace SourceCode.Hosting.Client.BaseAPI
{
    enum MarshalMessageType : ushort
    {
        SingletonCall = 0x0004,
        SessionCall = 0x0008,
        KeyExchange = 0x0010,
        SessionCookie = 0x0020,
        SessionResume = 0x0040,
        DisconnectSession = 0x0041,
        /// <summary>
        /// Because the Obsolete error flag is true, any code that names this member fails to
        /// compile.
        /// </summary>
        [Obsolete("DelegationTicket is no longer supported.", true)]
        DelegationTicket = 0x0080,
        AuthenticationWindows = 0x0400,
        AuthenticationSSPI = 0x0002,
        ServerResponse = 0x0100,
        SessionEnd = 0x0200,
        SessionData = 0x0800,
        /// <summary>
        /// The enum has no Flags attribute, so 0x0A00 is its own type even though its bits are
        /// those of SessionEnd and SessionData.
        /// </summary>
        SessionImpersonate = 0x0A00,
        AuthenticationClaims = 0x0B00,
        GetConnSecCtxt = 0x0C00,
        SetConnSecCtxt = 0x0D00,
        ReleaseConnSecCtxt = 0x0E00,
        Authentication = 0x0001,
        ServerError = 0xFF00,
        Ping = 0xF00,
        ServerInfo = 0xFFBB,
        InvalidMessage = 0xFFFF,

        // The server answers a request with the request's own type, a call with ServerResponse
        // and a failure with ServerError; the client reads them under these names.
        SDK = SingletonCall,
        /// <summary>
        /// Each alias equals its request type, so a switch can list only one of the two names;
        /// listing both is a duplicate-case error.
        /// </summary>
        SDKSession = SessionCall,
        GeneralComplete = ServerResponse,
        GeneralException = ServerError,
        KeyExchangeComplete = KeyExchange,
        SessionCookieComplete = SessionCookie,
        SessionResumeComplete = SessionResume,
        DisconnectSessionComplete = DisconnectSession,
        SessionEndComplete = SessionEnd,
        SessionDataComplete = SessionData,
        SessionImpersonateComplete = SessionImpersonate,
        AuthenticateComplete = AuthenticationWindows,
        AuthenticateSecurityLabelComplete = Authentication,
        AuthenticateClaimsComplete = AuthenticationClaims,
        GetConnectionSecurityContextComplete = GetConnSecCtxt,
        SetConnectionSecurityContextComplete = SetConnSecCtxt,
        ReleaseConnectionSecurityContextComplete = ReleaseConnSecCtxt,
        PingComplete = Ping,
        ServerInfoComplete = ServerInfo,
    }
}
