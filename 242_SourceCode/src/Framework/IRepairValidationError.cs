using System;

namespace SourceCode.Framework
{
	/// <summary>
	/// An object that can repair one of its validation errors, by raising RepairError for a
	/// handler to act on; the result tells whether a handler did.
	/// </summary>
	public interface IRepairValidationError
	{
		event EventHandler<RepairValidationErrorEventArgs> RepairError;

		bool RepairValidationError(ValidationError error);
	}
}
