using System;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package
{
	/// <summary>
	/// Thrown when a failed target stops the whole install.
	/// </summary>
	public class TerminateInstallException : Exception
	{
		public TerminateInstallException(string message, Target failedTarget)
			: base(string.IsNullOrEmpty(message) ? $"Target failed to execute: {failedTarget?.ID}" : message)
		{
			FailedTarget = failedTarget;
		}

		public Target FailedTarget { get; }
	}
}
