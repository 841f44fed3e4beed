/*
 * Fluent builder: choose the object with ForSmartObject, chain WithPropertyValueIn conditions,
 * then finish by calling Build.
 */
using System.Collections;

namespace SourceCode.Client.SmartObjects
{
    public interface ISmartObjectFilterBuilder
    {
        ISmartObjectFilterBuilder ForSmartObject(ISmartObject smartObject);
        ISmartObjectFilterBuilder WithPropertyValueIn(string propertyName, IEnumerable possibleValues);

        void Build();
    }
}
