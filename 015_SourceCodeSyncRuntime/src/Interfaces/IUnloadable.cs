/*
 * Lets a component be told to unload through a single parameterless call.
 */
namespace SourceCode.Sync.Runtime.Interfaces
{
    public interface IUnloadable
    {
        void Unload();
    }
}
