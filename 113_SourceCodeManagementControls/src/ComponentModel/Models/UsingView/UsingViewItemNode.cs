/*
 * A concrete using-view node that wraps one named item and adds no behaviour of its own.
 */
namespace SourceCode.Management.Controls.ComponentModel.Models.UsingView
{
    using SourceCode.ComponentModel;

    internal sealed class UsingViewItemNode : UsingViewModelNode
    {
        public UsingViewItemNode(INamedItem item)
            : base(item)
        {
        }
    }
}
