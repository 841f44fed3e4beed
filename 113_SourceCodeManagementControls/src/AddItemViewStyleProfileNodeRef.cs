using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{

    /// <summary>
    /// Represents an AddItemView node reference that is linked to a StyleProfile.
    /// </summary>
    public class AddItemViewStyleProfileNodeRef : AddItemViewComplexTypeNodeRef
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="AddItemViewStyleProfileNodeRef"/> class.
		/// </summary>
		/// <param name="memberRef">A linked reference <see cref="MemberRefBase"/></param>
		public AddItemViewStyleProfileNodeRef(MemberRefBase memberRef) : base(memberRef) {}
	}
}
