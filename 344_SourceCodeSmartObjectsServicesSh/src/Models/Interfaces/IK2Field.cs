/*
 * Adds no members to IK2Object, so it only tags the types that implement it.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces
{
    public interface IK2Field : IK2Object
    {
    }
}
