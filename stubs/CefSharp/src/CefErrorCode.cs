// Stand-in for CefSharp's network error codes: those of Chromium's net errors that a page load reports.
namespace CefSharp
{
    /// <summary>
    /// Holds only some of CefSharp's codes; other reported codes have no name here.
    /// </summary>
    public enum CefErrorCode
    {
        None = 0,
        Failed = -2,
        Aborted = -3,
        InvalidArgument = -4,
        TimedOut = -7,
        FileNotFound = -6,
        AccessDenied = -10,
        BlockedByClient = -20,
        ConnectionClosed = -100,
        ConnectionReset = -101,
        ConnectionRefused = -102,
        ConnectionAborted = -103,
        ConnectionFailed = -104,
        NameNotResolved = -105,
        InternetDisconnected = -106,
        AddressUnreachable = -109,
        CertAuthorityInvalid = -202,
        CertDateInvalid = -201,
        CertCommonNameInvalid = -200,
        InvalidUrl = -300,
        DisallowedUrlScheme = -301,
        UnknownUrlScheme = -302,
        InvalidResponse = -320,
        EmptyResponse = -324
    }
}
