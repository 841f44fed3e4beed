/*
 * The three states a menu item can take: enabled, disabled or hidden.
 */
namespace Sourcecode.WebDesigner.Designer
{
    public enum MenuItemState
    {
        Enable,
        Disable,
        Hidden
    }
}
