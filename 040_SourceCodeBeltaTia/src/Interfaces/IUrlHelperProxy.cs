/*
 * Wraps a URL helper's Content call, which turns a path into a string.
 */
namespace SourceCode.BeltaTia.Interfaces
{
    internal interface IUrlHelperProxy
    {
        string Content(string path);
    }
}
