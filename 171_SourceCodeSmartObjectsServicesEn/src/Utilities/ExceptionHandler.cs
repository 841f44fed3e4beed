namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities
{
    /// <summary>
    /// Referenced by the broker to rethrow the inner exception of reflection calls.
    /// </summary>
    internal class ExceptionHandler
    {
    }
}
