namespace SourceCode.SmartObjects.Services.SharePoint.Factories
{
    /// <summary>
    /// Builds the service property of one field; the locators hand builders out under this type.
    /// </summary>
    public interface IServicePropertyBuilder<T> : IFactory<T>
    {
    }
}
