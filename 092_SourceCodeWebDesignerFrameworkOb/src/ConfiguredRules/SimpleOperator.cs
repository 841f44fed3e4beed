/*
 * Lists the arithmetic operators for configured rules; add is 0 and subtract 1, then divide is
 * pinned to 3, skipping 2.
 */
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules
{
	public enum SimpleOperator
	{
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "add")]
		add,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "subtract")]
		subtract,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "divide")]
		divide = 3,
		/// <summary>
		/// multiply has no value, so it follows divide and becomes 4.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "multiply")]
		multiply
	}
}
