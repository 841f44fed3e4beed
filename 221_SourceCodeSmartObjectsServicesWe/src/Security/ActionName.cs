/*
 * Lists the two actions that a permission check can name: Read and Write.
 */
namespace SourceCode.SmartObjects.Services.WebApiSettings.Security
{
    public enum ActionName
    {
        Read,
        Write
    }
}
