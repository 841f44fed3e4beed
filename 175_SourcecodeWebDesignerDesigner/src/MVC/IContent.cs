/*
 * Content that handles context menus and key up/down events, and reports whether smart messages
 * show.
 */
using System.Windows.Input;

namespace Sourcecode.WebDesigner.Designer.MVC
{
    public interface IContent : IContextMenu
    {
        bool ShowSmartMessages { get; }
        void OnKeyUp(KeyEventArgs e);
        void OnKeyDown(KeyEventArgs e);
    }
}
