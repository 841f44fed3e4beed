/*
 * Distinguishes the two kinds of configured rule; with no explicit values, Outcome is 0 and
 * Destination is 1.
 */
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules
{
	public enum RuleTypes
	{
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Outcome")]
		Outcome,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Destination")]
		Destination,
	}
}
