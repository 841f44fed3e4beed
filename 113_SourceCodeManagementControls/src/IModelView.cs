using System.Collections.Generic;
using ComponentModel = SourceCode.ComponentModel;
using COM = System.ComponentModel;
using Lib = SourceCode.ComponentModel.Services;
using TreeModel = SourceCode.Management.Controls.Tree;
using ViewModel = SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Defines the interface for a component model view.
    /// </summary>
    public interface IModelView : Framework.IViewModel
    {
        /// <summary>
        /// Gets a model which may be used to operate services against.
        /// </summary>
        Lib.IQueryContext CompareContext { get; }

        /// <summary>
        /// Gets or sets the default node.
        /// </summary>
        ViewModelNode DefaultNode { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IModelView"/> has errors.
        /// </summary>
        bool HasErrors { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IModelView"/> is loading.
        /// </summary>
        bool IsLoading { get; }

        /// <summary>
        /// Gets a model which may be used to operate services against.
        /// </summary>
        Lib.IQueryContext QueryContext { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IModelView"/> instance requires an analysis or not.
        /// </summary>
        bool RequireAnalysis { get; }

        /// <summary>
        /// Gets the root node.
        /// </summary>
        ViewModelNode RootNode { get; }

        /// <summary>
        /// Gets a model which may be used to operate services against.
        /// </summary>
        global::SourceCode.ComponentModel.Model UnderlyingModel { get; }

        /// <summary>
        /// Creates a node.
        /// </summary>
        /// <param name="parentNode">The parent node.</param>
        /// <param name="underlyingItem">The underlying item.</param>
        ViewModelNode CreateNode(ViewModelNode parentNode, global::SourceCode.ComponentModel.INamedItem underlyingItem);

        /// <summary>
        /// Finds the nodes from the underlying item's identifier. Multiple nodes share the same underlying items.
        /// </summary>
        /// <param name="itemId">The item identifier.</param>
        IEnumerable<ViewModelNode> FindNodesFromUnderlyingItemId(uint itemId);

        /// <summary>
        /// Gets the node ids that are subscribed to the specified <paramref name="nodeId"/>.
        /// </summary>
        /// <param name="nodeId">The node identifier.</param>
        IEnumerable<uint> GetNodeIdsSubscribedToNodeId(uint nodeId);

        /// <summary>
        /// Gets the nodes that are subscribed to the specified <paramref name="nodeId"/>.
        /// </summary>
        /// <param name="nodeId">The node identifier.</param>
        IEnumerable<ViewModelNode> GetNodesSubscribedToNodeId(uint nodeId);

        /// <summary>
        /// Determines whether the supplied <paramref name="node"/> is a hidden item or not.
        /// </summary>
        /// <param name="node">The node.</param>
        bool IsHiddenItem(ViewModelNode node);

        /// <summary>
        /// Sets the node check state.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="state">The state.</param>
        void SetNodeCheckState(ViewModelNode node, System.Windows.Forms.CheckState state);
    }
}
