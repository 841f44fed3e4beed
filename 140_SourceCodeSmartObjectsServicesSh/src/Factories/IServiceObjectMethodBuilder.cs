namespace SourceCode.SmartObjects.Services.SharePoint.Factories
{
    /// <summary>
    /// Builds the methods of a service object; the locators hand builders out under this type.
    /// </summary>
    public interface IServiceObjectMethodBuilder<T> : IFactory<T>
    {
    }
}
