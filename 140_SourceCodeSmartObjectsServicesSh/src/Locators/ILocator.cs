/*
 * Lookup contract that returns an object of type T for a key.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Locators
{
    public interface ILocator
    {
        T Locate<T>(object key);
    }
}
