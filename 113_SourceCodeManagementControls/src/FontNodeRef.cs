using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// A reference to a font in the model view.
    /// </summary>
    internal class FontNodeRef : ComplexTypeNodeRef
    {
        public FontNodeRef(TypeRef typeRef) : base(typeRef) { }
    }
}
