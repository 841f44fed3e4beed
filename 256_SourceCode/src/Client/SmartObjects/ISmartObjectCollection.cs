/*
 * An enumerable sequence of ISmartObject items under its own interface.
 */
using System.Collections.Generic;

namespace SourceCode.Client.SmartObjects
{
    public interface ISmartObjectCollection : IEnumerable<ISmartObject>
    {
    }
}
