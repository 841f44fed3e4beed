/*
 * The HTTP verbs a request may use. Get is the default value, 0.
 */
namespace SourceCode.SmartObjects.Services.DocuSign.Messaging
{
    public enum RequestMethod
    {
        Get,
        Post,
        Put,
        Delete,
        Options
    }
}
