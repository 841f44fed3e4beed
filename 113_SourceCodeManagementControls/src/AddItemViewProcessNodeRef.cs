using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// A reference to a process in the add item view, shown under the web workflow that runs it.
    /// </summary>
    public class AddItemViewProcessNodeRef : AddItemViewComplexTypeNodeRef
    {
        public AddItemViewProcessNodeRef(MemberRefBase memberRef) : base(memberRef) { }
    }
}
