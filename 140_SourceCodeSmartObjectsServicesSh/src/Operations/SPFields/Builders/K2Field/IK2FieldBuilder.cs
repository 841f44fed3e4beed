using SourceCode.SmartObjects.Services.SharePoint.Factories;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.K2Field
{
    /// <summary>
    /// Builds the fields of one field type; the locators hand builders out under this type.
    /// </summary>
    public interface IK2FieldBuilder<T> : IFactory<T>
    {
    }
}
