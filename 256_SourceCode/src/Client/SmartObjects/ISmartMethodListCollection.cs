/*
 * An object's list methods, reachable by name or by position.
 */
namespace SourceCode.Client.SmartObjects
{
    public interface ISmartMethodListCollection
    {
        ISmartListMethod this[string index] { get; }
        ISmartListMethod this[int index] { get; }
    }
}
