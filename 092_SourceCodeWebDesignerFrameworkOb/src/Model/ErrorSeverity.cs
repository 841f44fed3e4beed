/*
 * Two severities with implicit values Error = 0 and Warning = 1, so an unset ErrorSeverity reads
 * as Error.
 */
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.Model
{
	public enum ErrorSeverity
	{
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Error")]
		Error,

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Warning")]
		Warning
	}
}
