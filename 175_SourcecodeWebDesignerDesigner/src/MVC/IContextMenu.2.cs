/*
 * Contract for objects that react to a context-menu event carried in ContextMenuEventArgs.
 */
namespace Sourcecode.WebDesigner.Designer.MVC
{
    public interface IContextMenu
    {
        void OnContextMenu(ContextMenuEventArgs e);
    }
}
