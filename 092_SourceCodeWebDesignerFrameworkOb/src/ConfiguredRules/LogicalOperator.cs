/*
 * Lists the comparison operators a configured rule can apply between two values, with each member
 * carrying a suppression of the CA1709 casing warning.
 */
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules
{
	public enum LogicalOperator
	{
		/// <summary>
		/// Members take implicit values, Equal 0 through GreaterThanOrEqual 5, so reordering them
		/// changes each stored number.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Equal")]
		Equal,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "NotEqual")]
		NotEqual,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "LessThan")]
		LessThan,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "LessThanOrEqual")]
		LessThanOrEqual,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "GreaterThan")]
		GreaterThan,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "GreaterThanOrEqual")]
		GreaterThanOrEqual,
	}
}
