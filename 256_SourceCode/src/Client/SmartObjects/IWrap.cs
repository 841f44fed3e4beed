/*
 * Exposes the object a wrapper holds; it is covariant, so a wrapper of a derived type converts to
 * a wrapper of its base.
 */
namespace SourceCode.Client.SmartObjects
{
    public interface IWrap<out T>
    {
        T WrappedObject { get; }
    }
}
