using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// A category in the model view.
    /// </summary>
    internal class CategoryNode : ComplexTypeNode
    {
        public CategoryNode(ComplexType type) : base(type) { }
    }
}
