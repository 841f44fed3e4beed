using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// A font in the model view.
    /// </summary>
    internal class FontNode : ComplexTypeNode
    {
        public FontNode(ComplexType type) : base(type) { }
    }
}
