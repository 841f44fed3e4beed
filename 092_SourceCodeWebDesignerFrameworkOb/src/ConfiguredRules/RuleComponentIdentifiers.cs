/*
 * Gives each kind of rule component a fixed numeric identifier, split into two bands: statement
 * and outcome pieces from 1001, and expression pieces from 2001. Every member states its value
 * explicitly, so reordering or inserting members leaves existing numbers unchanged.
 */
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules
{
	public enum RuleComponentIdentifiers
	{
		/// <summary>
		/// The 1000 band holds IfThenElseStatement, Outcome, OutcomeItem, DestinationSet and
		/// DestinationSetItem, numbered 1001 to 1005 with no gaps.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "IfThenElseStatement")]
		IfThenElseStatement = 1001,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Outcome")]
		Outcome = 1002,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "OutcomeItem")]
		OutcomeItem = 1003,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "DestinationSet")]
		DestinationSet = 1004,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "DestinationSetItem")]
		DestinationSetItem = 1005,
		/// <summary>
		/// The 2000 band starts again at 2001 rather than following on from 1005, so a new
		/// component in the first band can take 1006 without colliding with LogicalExpression.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "LogicalExpression")]
		LogicalExpression = 2001,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ComplexOperatorExpression")]
		ComplexOperatorExpression = 2002,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ComplexLogicalGroupExpression")]
		ComplexLogicalGroupExpression = 2003,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Endpoint")]
		Endpoint = 2004,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "TaskExpression")]
		TaskExpression = 2005,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ThisResponseExpression")]
		ThisResponseExpression = 2006,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "VotingResponseExpression")]
		VotingResponseExpression = 2007,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "MergeExpression")]
		MergeExpression = 2008,
	}
}
