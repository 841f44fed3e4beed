namespace SourceCode.SmartObjects.Services.SharePoint.Factories
{
    /// <summary>
    /// Builds the operation context of a describe or execute call; the locators hand builders out under this type.
    /// </summary>
    public interface IOperationContextBuilder<T> : IFactory<T>
    {
    }
}
