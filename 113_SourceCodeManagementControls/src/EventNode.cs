using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// A event in the model view.
    /// </summary>
    internal class EventNode : ComplexTypeNode
    {
        public EventNode(ComplexType type) : base(type) { }
    }
}
