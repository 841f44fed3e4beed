/*
 * A named list method that carries a settable Filter object.
 */
using SourceCode.SmartObjects.Client.Filters;

namespace SourceCode.Client.SmartObjects
{
    public interface ISmartListMethod
    {
        string Name { get; }
        Filter Filter { get; set; }
    }
}
