/*
 * Declares a property bag keyed by name. Values can be read untyped or typed, read with a try
 * method that reports success as a bool, set, or removed.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces
{
    public interface IK2Object
    {
        object GetProperty(string propertyName);

        T GetProperty<T>(string propertyName);

        bool TryGetProperty<T>(string propertyName, out T propertyValue);

        void SetProperty(string propertyName, object value);

        void RemoveProperty(string propertyName);
    }
}
