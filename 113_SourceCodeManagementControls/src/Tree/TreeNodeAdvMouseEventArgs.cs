using System.Drawing;
using System.Windows.Forms;
using SourceCode.Management.Controls.Tree.NodeControls;

namespace SourceCode.Management.Controls.Tree
{
    /// <summary>
    /// A mouse event on a row of a tree view: the node of the row, the node control under the
    /// pointer, and whether a handler has dealt with it.
    /// </summary>
    public class TreeNodeAdvMouseEventArgs : MouseEventArgs
    {
        public TreeNodeAdvMouseEventArgs(MouseEventArgs args)
            : base(args.Button, args.Clicks, args.X, args.Y, args.Delta)
        {
        }

        public TreeNodeAdv Node { get; internal set; }

        public NodeControl Control { get; internal set; }

        public Point ViewLocation { get; internal set; }

        public bool Handled { get; set; }
    }
}
