#region Namespaces

using System.Windows;

#endregion

namespace SourceCode.Workflow.WizardFramework.Controls
{
	/// <summary>
	/// No explicit values are given, so NullOp is 0 and the default.
	/// </summary>
	public enum ConnectionTestResult
	{
		NullOp, InvalidString, PingFailed, PingSucceeded
	}
}
