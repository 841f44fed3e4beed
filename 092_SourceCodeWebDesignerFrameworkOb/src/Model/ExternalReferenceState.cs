/*
 * Marks an external reference as Valid (1) or Missing (2); since values start at 1, a default of 0
 * names neither state.
 */
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.Model
{
	public enum ExternalReferenceState
	{
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Valid")]
		Valid = 1,

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Missing")]
		Missing = 2
	}
}
