using System;
using System.Security;
using System.ServiceModel;

namespace SourceCode.Services.DataContracts
{
	/// <summary>
	/// If your type requires conversions, have it implement IConvertible</summary>
	public interface IConvertible<TTarget>
	{
		/// <summary>
		/// Provides access to a mechanism for conversions of objects.</summary>
		/// <param name="targetObject">
		/// The target object.</param>
		void ConvertInto(ref TTarget targetObject);
	}

	/// <summary>
	/// Values are explicit and must stay fixed. An uninitialised ProcessStatus reads as Error.
	/// </summary>
	public enum ProcessStatus : int
	{
		Error = 0,

		Running = 1,

		Active = 2,

		Completed = 3,

		Stopped = 4,

		Deleted = 5,

		New = 6
	}

	/// <summary>
	/// Explicit values must stay fixed. default(WorklistStatus) is Available.
	/// </summary>
	public enum WorklistStatus : int
	{
		Available = 0,

		Open = 1,

		Allocated = 2,

		Sleep = 3,

		Completed = 4
	}
}
