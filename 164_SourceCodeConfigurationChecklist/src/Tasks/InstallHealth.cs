/*
 * Reports whether the install trace or the installer log recorded any warnings or errors, and
 * lists the traced ones. In ToolOnly mode the constructor parses the last trace file in the setup
 * folder, so the result reflects that earlier install. OnValidate only creates MyResult, which
 * takes its state from the logged flags of SC_Trace and Log.
 */
using System;
using System.Drawing;
using System.IO;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Logging;

namespace SourceCode.Configuration.Checklist.Tasks
{
	[Task(Name = "InstallHealth", Type = TaskType.AutomaticValidateOnly)]
	public class InstallHealth : Task
	{
		#region Result

		private sealed class MyResult : Result
		{
			public MyResult(Task parent, bool success)
				: base(parent, true)
			{
				// An error in either log gives a failure, and a warning in one log with no error
				// in that same log gives a warning; e.g. a traced warning with a clean Log sets
				// only IsWarning.
				IsSuccess = !SC_Trace.HasLoggedWarning && !SC_Trace.HasLoggedError && !Log.HasLoggedWarning && !Log.HasLoggedError;
				IsWarning = (SC_Trace.HasLoggedWarning && !SC_Trace.HasLoggedError) || (Log.HasLoggedWarning && !Log.HasLoggedError);
				IsFailure = (SC_Trace.HasLoggedError || Log.HasLoggedError);
				CanRepair = false;
				CanRepairAll = false;

				Initialize();
			}


			public override void GenerateView(IDataView view)
			{
				base.GenerateView(view);

				if (Instances.ToolOnly)
				{
					FileInfo fi = new FileInfo(SC_Trace.FindLastTrace(Instances.SC_Product.SetupDir));
					view.CreateText("Results are based on install done on: " + fi.CreationTime).ForeColor = Color.Blue;
				}

				if (!IsSuccess)
				{
					view.CreateText(Resources.Line1Fail).ForeColor = Color.Red;
					view.CreateText(string.Empty);
					// Only SC_Trace entries are listed; Log affects the flags but its messages are
					// not shown.
					if (SC_Trace.HasLoggedError)
					{
						view.CreateText("The following errors were logged as part of the install: ").IsBold = true; ;
						foreach (string error in SC_Trace.LoggedErrors)
						{
							view.CreateText(error.Replace("Logged Error: ", string.Empty).Trim());
							view.CreateText(string.Empty);
						}
					}
					if (SC_Trace.HasLoggedWarning)
					{
						foreach (string warning in SC_Trace.LoggedWarnings)
						{
							view.CreateText("The following warnings were logged as part of the install: ").IsBold = true; ;
							view.CreateText(warning.Replace("Logged Warning: ", string.Empty).Trim());
							view.CreateText(string.Empty);
						}
					}
					view.CreateLink("file://" + SC_Trace.FindLastTrace(Instances.SC_Product.SetupDir).Replace("\\", "/"), "Click here to open trace log");
				}
				else
				{
					view.CreateText(Resources.Line1Pass).ForeColor = Color.Green;
					view.CreateText("No install errors or warnings detected.");
				}
			}
		}
		#endregion

		protected override void OnRepair()
		{
			SC_Trace.Write("No repair for InstallHealth");
		}

		protected override void OnValidate()
		{
			SC_Trace.Write("Start Validate InstallHealth");
			new MyResult(this, true);
			SC_Trace.WriteUnindent("End Validate InstallHealth");
		}

		public InstallHealth()
		{
			if (Instances.ToolOnly)
			{
                SC_Trace.ParseTrace(SC_Trace.FindLastTrace(Instances.SC_Product.SetupDir));
			}
		}
	}
}
