/*
 * Contract for objects that take dragged data as the mouse moves over, leaves or drops on them;
 * OnDragOver returns an IDragDrop.
 */
using System.Windows.Input;

namespace Sourcecode.WebDesigner.Designer.DragDrop
{
    public interface IDragDrop
    {
        IDragDrop OnDragOver(object dragData, MouseEventArgs e);
        void OnDragLeave(object dragdata, MouseEventArgs e);
        void OnDrop(object dragData, MouseEventArgs e);

        bool IsDisposed { get; }
    }
}
