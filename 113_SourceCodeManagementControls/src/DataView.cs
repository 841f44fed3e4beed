/*
 * DataView is the view model for the data tree and acts as its node factory. A call without a
 * parent yields the root node wrapping the model, and any other call yields a checkable
 * DataViewNode with a cleared status image. Nodes whose Visible flag is off are reported as
 * hidden.
 */
using System;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Management.Controls.Configuration;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.Controls.Framework.MessageManager;
using System.Windows.Forms;
using System.ComponentModel.Design;

namespace SourceCode.Management.Controls
{
    public class DataView : ViewModel
    {
        public DataView(IServiceProvider provider, IQueryContext context) : base(provider, context, false) { }

        protected override ViewModelNode OnCreateNode(ViewModelNode parentNode, INamedItem underlyingItem)
        {
            // A null parent marks the root request, and the underlying item must then be a Model,
            // or the cast throws.
            if (parentNode == null) return new DataViewRootNode((Model)underlyingItem);
            DataViewNode node = new DataViewNode(underlyingItem);
            if (node != null)
            {
                 node.StatusImage = UIModelConstants.ClearImage;
            }
            return node;
        }

        /// <summary>
        /// Hiding follows only the node's own Visible flag.
        /// </summary>
        public override bool IsHiddenItem(ViewModelNode node)
        {
            return !node.Visible;
        }
    }
}
