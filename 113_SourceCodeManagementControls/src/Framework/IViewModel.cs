using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Tree = SourceCode.Management.Controls.Tree;

namespace SourceCode.Management.Controls.Framework
{
    /// <summary>
    /// A tree model that also provides services and must be disposed.
    /// </summary>
    public interface IViewModel : Tree.ITreeModel, IServiceProvider, IDisposable
    {
        /// <summary>
        /// Called when [node inserted].
        /// </summary>
        /// <param name="args">The <see cref="Tree.TreeModelEventArgs"/> instance containing the event data.</param>
        void OnNodeInserted(Tree.TreeModelEventArgs args);
        /// <summary>
        /// Called when [node removed].
        /// </summary>
        /// <param name="args">The <see cref="Tree.TreeModelEventArgs"/> instance containing the event data.</param>
        void OnNodeRemoved(Tree.TreeModelEventArgs args);
        /// <summary>
        /// Called when [structure changed].
        /// </summary>
        /// <param name="args">The <see cref="Tree.TreePathEventArgs"/> instance containing the event data.</param>
        void OnStructureChanged(Tree.TreePathEventArgs args);

        /// <summary>
        /// Called when [nodes changed].
        /// </summary>
        /// <param name="args">The <see cref="Tree.TreeModelEventArgs"/> instance containing the event data.</param>
        void OnNodesChanged(Tree.TreeModelEventArgs args);

        /// <summary>
        /// Runs when nodes get a new check state. It receives all affected nodes together with the
        /// state.
        /// </summary>
        Action<IEnumerable<ViewModelNode>, CheckState> CheckNodeBehaviour { get; set; }
    }
}
