using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// A reference to a complex type in the model view; the kinds of reference with their own
    /// behaviour derive from it.
    /// </summary>
    internal class ComplexTypeNodeRef : MemberRefNode
    {
        public ComplexTypeNodeRef(TypeRef typeRef) : base(typeRef) { }
    }
}
