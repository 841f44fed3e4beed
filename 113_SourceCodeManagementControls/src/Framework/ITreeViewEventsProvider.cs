/*
 * Raises the mouse, node-click and key events of a tree view. Each event matches one
 * CommandEventBinding value, which ICommandHandler.BindToEvent takes to bind a command to that
 * event.
 */
using System;
using System.Windows.Forms;
using Tree = SourceCode.Management.Controls.Tree;

namespace SourceCode.Management.Controls.Framework
{
    public interface ITreeViewEventsProvider
    {
        event MouseEventHandler MouseClick;
        event MouseEventHandler MouseDoubleClick;

        event EventHandler<Tree.TreeNodeAdvMouseEventArgs> NodeMouseClick;
        event EventHandler<Tree.TreeNodeAdvMouseEventArgs> NodeMouseDoubleClick;

        event KeyEventHandler KeyDown;
        event KeyPressEventHandler KeyPress;
        event KeyEventHandler KeyUp;
    }
}
