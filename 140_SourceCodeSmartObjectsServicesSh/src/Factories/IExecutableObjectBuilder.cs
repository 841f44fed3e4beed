namespace SourceCode.SmartObjects.Services.SharePoint.Factories
{
    /// <summary>
    /// Builds an executable object for one service object method; the locators hand builders out under this type.
    /// </summary>
    public interface IExecutableObjectBuilder<T> : IFactory<T>
    {
    }
}
