/*
 * Gives each legacy marshalled message a 16-bit code that tells what the message carries, from
 * authentication and session control to server responses, errors and pings.
 */
namespace SourceCode.SocketService.Legacy
{
    internal enum MarshalMessageType : ushort
    {
        None = 0,
        Authentication = 1,
        AuthenticationSSPI = 2,
        SingletonCall = 4,
        SessionCall = 8,
        KeyExchange = 0x10,
        SessionCookie = 0x20,
        SessionResume = 0x40,
        DisconnectSession = 0x41,
        DelegationTicket = 0x80,
        ServerResponse = 0x100,
        SessionEnd = 0x200,
        AuthenticationWindows = 0x400,
        SessionData = 0x800,
        /// <summary>
        /// Members are not independent bits: 0x800 | 0x200 gives 0xA00, which is
        /// SessionImpersonate, so OR-ing members can produce a different member.
        /// </summary>
        SessionImpersonate = 0xA00,
        AuthenticationClaims = 0xB00,
        ServerError = 0xff00,
        InvalidMessage = 0xffff,

        GetConnSecCtxt = 0xC00,
        SetConnSecCtxt = 0xD00,
        ReleaseConnSecCtxt = 0xE00,

        Ping = 0xF00,

        ServerInfo = 0xffbb
    }
}
