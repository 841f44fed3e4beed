using SourceCode.ComponentModel;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.Controls.Tree;

namespace SourceCode.Management.Controls
{
	/// <summary>
	/// Represents an AddItemView node that is linked to a StyleProfile.
	/// </summary>
	public class AddItemViewStyleProfileNode : AddItemViewComplexTypeNode
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="AddItemViewStyleProfileNode"/> class.
		/// </summary>
		/// <param name="complexType">A linked <see cref="ComplexType"/>.</param>
		public AddItemViewStyleProfileNode(ComplexType complexType) : base(complexType) {}
	}

}
