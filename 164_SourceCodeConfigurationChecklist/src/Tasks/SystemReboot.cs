/*
 * Reports whether Windows has restart operations pending. OnValidate asks SystemConfiguration to
 * query pending restarts and then reads its shared pendingRebootOperations collection, so the
 * query has to run before the count is read. Any pending item produces a failed result that is
 * shown as a warning, and repair is turned off.
 */
using System;
using System.Management.Automation;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common.Classes;

namespace SourceCode.Configuration.Checklist.Tasks
{
    class SystemReboot : Task
    {
		public String FeatureName = "System-Reboot";
		protected override void OnValidate()
        {
            SC_Trace.WriteIndent("SystemReboot Validate");
            SC_Trace.Write("Determine if SystemReboot is required...");

            SystemConfiguration.QueryPendingRestarts();

            // One or more pending operations means a reboot is needed, so the result is built with
            // success false. A count of zero gives a passing result.
            if (SystemConfiguration.pendingRebootOperations.Count > 0)
            {
                SC_Trace.Write("System Reboot Required");
                new MyResult(this, false);
            }
            else
            {
                SC_Trace.Write("System Reboot not Required");
                new MyResult(this, true);
            }
           
                
        }

        protected override void OnRepair()
        {
            SC_Trace.Write("No repair for SystemReboot");
            
        }

        public class MyResult : Result
        {
            public MyResult(Task parent, bool success)
                : base(parent, success)
            {
                IsInformation = false;
                IsSuccess = success;
                // A failure is flagged as a warning rather than an error, and repair stays off in
                // both cases.
                IsWarning = !(success);
                CanRepair = false; // disable repair for this task
                CanRepairAll = false; // disable repair for this task
                Initialize();
            }

            public override void GenerateView(IDataView view)
            {
                base.GenerateView(view);
                                
                // IsWarning is cleared here and set again only in the failure branch, so each
                // render recomputes it from IsSuccess.
                IsWarning = false;

				if (IsSuccess)
				{
					// Everything is OK; show green
					view.CreateText(Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
					view.CreateText("No system reboot required.");
					CanRepair = false;
				}
				else
				{
					// Something is wrong; show orange, or indicate a warning
					view.CreateText(Resources.Line1Warning).ForeColor = System.Drawing.Color.Orange;
					view.CreateText("The system must be restarted before configuration can be completed. Restart the system and then run Configuration Analysis again.");
					IsWarning = true;
					CanRepair = false;
				}
			}
        }
    }
}
