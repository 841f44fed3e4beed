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
		NullOp, InvalidString, PingFailed, PingSucceeded,

		// The names the environment canvases read the builder's results under.
		InvalidConnection = InvalidString,
		ConnctionTestFailure = PingFailed,
		NoConnection = PingFailed,
		CompleteSuccess = PingSucceeded,
		ValidConnection = PingSucceeded,
		// The names the studio's connection test reads them under.
		Null = NullOp,
		InvalidConnectionString = InvalidString,
		ConnectionTestFailed = PingFailed,
		ConnectionTestSuccessful = PingSucceeded,
		InvalidConnectionDetails,
		NoDiscoveryService,
		NoSecurityLabelName
	}
}
