/*
 * Authentication states, each value a distinct single bit of a short.
 */
namespace SourceCode.Hosting.Client.BaseAPI
{
    enum AuthResult : short
    {
        Begin = 0x0001,
        Busy = 0x0002,
        Authenticated = 0x0004,
        AccessDenied = 0x0008
    }
}
