using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// A reference to a category in the model view.
    /// </summary>
    internal class CategoryNodeRef : ComplexTypeNodeRef
    {
        public CategoryNodeRef(TypeRef typeRef) : base(typeRef) { }
    }
}
