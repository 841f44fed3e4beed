using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SourceCode.Management.Controls.Tree.NodeControls
{
    /// <summary>
    /// The check state that the rows at the given paths are about to get. A handler that applies
    /// the state itself sets Cancelled, and the check box then leaves the rows as they are.
    /// </summary>
    public class CheckStateEventArgs : EventArgs
    {
        public CheckStateEventArgs(IEnumerable<TreePath> paths, CheckState state)
        {
            Paths = paths;
            State = state;
        }

        public IEnumerable<TreePath> Paths { get; private set; }

        public CheckState State { get; private set; }

        public bool Cancelled { get; set; }
    }
}
