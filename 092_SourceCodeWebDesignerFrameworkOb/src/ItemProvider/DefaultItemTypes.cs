/*
 * Defines one item kind, unknown, with value 1, so a default value of 0 matches no member.
 */
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider
{
	public enum DefaultItemTypes
	{
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "unknown")]
		unknown = 1
	}
}
