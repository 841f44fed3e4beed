// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
namespace Microsoft.SharePoint.Client
{
    /// <summary>A property was read that no load has asked for.</summary>
    public class PropertyOrFieldNotInitializedException : ClientRequestException
    {
        public PropertyOrFieldNotInitializedException()
            : base("The property or field has not been initialized. It has not been requested or the request has not been executed.")
        {
        }

        public PropertyOrFieldNotInitializedException(string message)
            : base(message)
        {
        }
    }
}
