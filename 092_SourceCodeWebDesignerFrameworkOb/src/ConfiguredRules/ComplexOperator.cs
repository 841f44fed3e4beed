using System.Diagnostics.CodeAnalysis;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules
{
	/// <summary>
	/// Implicit values are Or=0, Xor=1 and And=2, so reordering members changes their numbers.
	/// </summary>
	public enum ComplexOperator
	{
		// ReSharper disable InconsistentNaming
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Or")]
		Or,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Xor")]
		Xor,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "And")]
		And,

		/// <summary>
		/// No operator joins the expressions.
		/// </summary>
		None,

		/// <summary>
		/// The negation of the expression.
		/// </summary>
		Not,

		Equals

		// ReSharper restore InconsistentNaming
	}
}
