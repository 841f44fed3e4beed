/*
 * A read-only pair of strings: a property name and a property value.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces
{
    public interface IServicePropertyDefinition
    {
        string PropertyName { get; }

        string PropertyValue { get; }
    }
}
