/*
 * Declares one method that returns a deep copy typed as object, so callers must cast the result.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Interfaces
{
    public interface IDeepCopyable
    {
        object DeepCopyObject();
    }
}
