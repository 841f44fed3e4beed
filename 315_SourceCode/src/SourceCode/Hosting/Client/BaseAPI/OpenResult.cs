/*
 * Connection open states; Open is an alias of Connected, sharing value 1.
 */
namespace SourceCode.Hosting.Client.BaseAPI
{
    public enum OpenResult : short
    {
        Unknown = 0,
        Connected = 1,
        Authenticated = 2,
        Open = Connected
    }
}
