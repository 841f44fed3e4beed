namespace SourceCode.SmartObjects.Services.ServiceSDK.Resources
{
    /// <summary>
    /// Exception message strings of the service SDK. The Extend collections name it; no message is read from it yet.
    /// </summary>
    internal class ExceptionResource
    {
    }
}
