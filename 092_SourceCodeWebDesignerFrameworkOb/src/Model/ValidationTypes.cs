/*
 * Enumerates kinds of validation, from general field checks such as Required, Unique, Regex and
 * MaxLength to checks on outcomes, loops, recursion and collections. Only Required has an explicit
 * value, 1; each later member takes the previous value plus one, so SpecialCharactersForbidden is
 * 2 and Regex is 4. Because values follow position, inserting or reordering a member renumbers
 * every member after it, which would change any value kept or compared as a number. A default of 0
 * names no member.
 */
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.Model
{
	public enum ValidationTypes
	{
		/// <summary>
		/// Each SuppressMessage attribute only silences code-analysis rule CA1709 for its member
		/// name and has no effect on the value.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Required")]
		Required = 1,

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SpecialCharactersForbidden")]
		SpecialCharactersForbidden,

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Unique")]
		Unique,

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Regex")]
		Regex,

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "MaxLength")]
		MaxLength,

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Reference")]
		Reference,

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "DataField")]
		DataField,

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ValidationByService")]
		ValidationByService,

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizard")]
		SmartWizard,

		/// <summary>
		/// Counting on from Required = 1, LegacyPropertyValidator is 10.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "LegacyPropertyValidator")]
		LegacyPropertyValidator,

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "AlwaysFalseValidator")]
		AlwaysFalseValidator,

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "RemindersValidator")]
		RemindersValidator,

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ActionLinksValidator")]
		ActionLinksValidator,

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "MultiStepValidator")]
		MultiStepValidator,

		/// <summary>
		/// MathematicalValidator is 15, and OutcomesRule, the next member, is 16.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "MathematicalValidator")]
		MathematicalValidator,

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "OutcomesRule")]
		OutcomesRule,

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "OutcomeLink")]
		OutcomeLink,

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "InfiniteLoop")]
		InfiniteLoop,

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "WorkflowRecursion")]
		WorkflowRecursion,

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "RestrictListFields")]
		RestrictListFields,

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "CollectionValidator")]
		CollectionValidator,

		/// <summary>
		/// DeadlineOutcomes is last, at 22; a member added after it would become 23 without
		/// shifting any earlier value.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "DeadlineOutcomes")]
		DeadlineOutcomes
	}
}
