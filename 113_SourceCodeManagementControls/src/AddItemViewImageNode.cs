using SourceCode.ComponentModel;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.Controls.Tree;

namespace SourceCode.Management.Controls
{
	/// <summary>
	/// Represents an AddItemView node that is linked to an Image.
	/// </summary>
	public class AddItemViewImageNode : AddItemViewComplexTypeNode
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="AddItemViewImageNode"/> class.
		/// </summary>
		/// <param name="complexType">A linked <see cref="ComplexType"/>.</param>
		public AddItemViewImageNode(ComplexType complexType) : base(complexType) { }
	}
}
