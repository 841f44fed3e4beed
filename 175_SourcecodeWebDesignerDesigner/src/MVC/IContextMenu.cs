/*
 * Declares one query: whether an activity display name is already in use.
 */
namespace Sourcecode.WebDesigner.Designer.MVC
{
    public interface IContextMenu
    {
        bool CheckActivityDisplayNameExists(string activityDisplayName);
    }
}
