/*
 * Shows a fixed informational note and help link about Kerberos falling back to NTLM; validation
 * always records an information result and repair does nothing.
 */
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Tasks.SharePoint2013AppDeployment;

namespace SourceCode.Configuration.Checklist.Tasks
{
	[Task(Name = "KerberosNtlmTask", Type = TaskType.ManualValidation, Group = "CheatSheet")]
	class KerberosNtlmTask : PowerShellTask
	{
		protected override void OnValidate()
		{
			new KerberosNtlmTask.MyResult(this, true);
		}

		protected override void OnRepair()
		{
			/* NOP */
		}

		private class MyResult : Result
		{
			/// <summary>
			/// Success passes straight to the base, and the result is always marked as information
			/// rather than pass or fail.
			/// </summary>
			public MyResult(Task parent, bool success)
				: base(parent, success)
			{
				IsInformation = true;
				CanRepair = false;
				CanRepairAll = false;

				Initialize();
			}

			public override void GenerateView(Checklist.View.IDataView view)
			{
				base.GenerateView(view);

				view.CreateText(SP2013AppDeploymentTasks.General_InfoHeader).ForeColor = System.Drawing.Color.Blue;
				view.CreateText(SP2013AppDeploymentTasks.KerberosNTLMFallback_Task_Info);
				view.CreateLink(SP2013AppDeploymentTasks.KerberosNTLMFallback_Task_Help1, SP2013AppDeploymentTasks.MoreInfoTechNet);
			}
		}
	}
}
