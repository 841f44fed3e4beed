/*
 * Discovery packet commands, starting at Null = 0 and sent as 32-bit ints.
 */
namespace SourceCode.Hosting.Client.BaseAPI
{
    public enum DiscoveryCommand
    {
        Null,
        Search,
        Discovered,
        Ping,
        PingReply
    }
}
