/*
 * Read-only lookup of an object's properties by property name.
 */
namespace SourceCode.Client.SmartObjects
{
    public interface ISmartPropertyCollection
    {
        ISmartProperty this[string index] { get; }
    }
}
