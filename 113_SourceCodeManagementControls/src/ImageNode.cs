using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// A image in the model view.
    /// </summary>
    internal class ImageNode : ComplexTypeNode
    {
        public ImageNode(ComplexType type) : base(type) { }
    }
}
