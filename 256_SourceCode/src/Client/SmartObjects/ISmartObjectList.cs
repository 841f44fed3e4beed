/*
 * Holds the collection of objects returned by a list execution.
 */
namespace SourceCode.Client.SmartObjects
{
    public interface ISmartObjectList 
    {
        ISmartObjectCollection SmartObjectsList { get; }
    }
}
