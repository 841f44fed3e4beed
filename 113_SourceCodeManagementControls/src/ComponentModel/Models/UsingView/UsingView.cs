/*
 * Builds tree nodes for a "using" view over a model. It also decides which nodes are hidden, using
 * only each node's Visible flag.
 */
using System;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Management.Controls.ComponentModel.Framework;

namespace SourceCode.Management.Controls.ComponentModel.Models.UsingView
{
  internal sealed class UsingView : ViewModel
  {
    public UsingViewMode Mode { get; private set; }

    public UsingView(UsingViewMode mode, IServiceProvider provider, IQueryContext context)
      : base(provider, context, false)
    {
      this.Mode = mode;
    }

    /// <summary>
    /// A node with no parent becomes the root and its item is cast to Model. Every other node is an
    /// item node whose status image starts cleared.
    /// </summary>
    protected override ViewModelNode OnCreateNode(ViewModelNode parentNode, INamedItem underlyingItem)
    {
      if (parentNode == null)
      {
        return new UsingViewRootNode((Model)underlyingItem);
      }

      var node = new UsingViewItemNode(underlyingItem);
      if (node != null)
      {
        node.StatusImage = UIModelConstants.ClearImage;
      }

      return node;
    }

    /// <summary>
    /// A node is hidden exactly when it is not visible. Nothing else is checked.
    /// </summary>
    public override bool IsHiddenItem(ViewModelNode node)
    {
      return !node.Visible;
    }
  }
}
