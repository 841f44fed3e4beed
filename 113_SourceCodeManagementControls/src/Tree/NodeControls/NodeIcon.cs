using System.Drawing;

namespace SourceCode.Management.Controls.Tree.NodeControls
{
    /// <summary>
    /// A cell that shows the image the node holds under DataPropertyName.
    /// </summary>
    public class NodeIcon : NodeControl
    {
        public ImageScaleMode ScaleMode { get; set; }

        public virtual Image GetIcon(TreeNodeAdv node)
        {
            return GetValue(node) as Image;
        }
    }
}
