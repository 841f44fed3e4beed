using System.Diagnostics;
using System.IO;
using System.Management.Automation;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;

namespace SourceCode.Configuration.Checklist.Tasks.SharePoint2013AppDeployment
{
	/// <summary>
	/// PowerShell task.
	/// </summary>
	class PowerShellTask : Task
	{
		/// <summary>
		/// Gets or sets the power shell result object.
		/// </summary>
		/// <value>
		/// The power shell result object.
		/// </value>
		public PSObject PowerShellResultObject { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="PowerShellTask"/> class.
		/// </summary>
		public PowerShellTask()
		{
			this.PowerShellResultObject = null;
		}

		/// <summary>
		/// Called when validating.
		/// </summary>
		protected override void OnValidate()
		{
		}

		/// <summary>
		/// Called when repairing.
		/// </summary>
		protected override void OnRepair()
		{
			// The runas verb asks for elevation. WorkingDirectory depends on
			// GetExecutionDir(false), which may copy the Repair folder to temp first, so the
			// relative script path resolves there. The started process is not awaited and its exit
			// code is not checked.
			Process.Start(new ProcessStartInfo()
			{
				Verb = "runas",
				FileName = "Powershell",
                WorkingDirectory = Path.Combine(Common.GetExecutionDir(false), "Repair"),
                Arguments = ".\\SPHealthChecker.ps1",
			});
		}
	}
}
