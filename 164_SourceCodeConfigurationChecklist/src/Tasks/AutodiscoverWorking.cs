/*
 * Checks that Exchange autodiscovery returns an EWS URL for the configured mailbox. Validation
 * reads the email, a decrypted password and the online flag from Instances.ConfigVariables, asks
 * ExchangeManagedApi for the EWS URL, and keeps email and URL in public fields that MyResult
 * displays. Results are informational and never repairable, and OnRepair does nothing.
 */
using System;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.Presentation;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Common;

namespace SourceCode.Configuration.Checklist.Tasks
{
	public class AutodiscoverWorking: Task
	{
		public string ewsUrl;
        public string email;

		#region Overrides
		protected override void OnValidate()
		{
			SC_Trace.WriteIndent("Start Validate AutoDiscover Working");

			// The password variable is decrypted with the host server connection string variable
			// passed as the second argument.
			var pwd = Encryption.DecryptVariable("[EXCHANGEPASS]", Instances.ConfigVariables["[HOSTSERVERCONNECTIONSTRING]"]);
			email = Instances.ConfigVariables["[EXCHANGEEMAIL]"];
			// Boolean.Parse accepts only "true" or "false" in any letter case and throws on
			// anything else, so the online flag must hold one of these.
			ExchangeManagedApi api = new ExchangeManagedApi(email, pwd, Boolean.Parse(Instances.ConfigVariables["[EXCHANGEONLINE]"]));
			ewsUrl = api.GetEws();
			// A null or empty EWS URL counts as a failed check.
			new MyResult(this, !string.IsNullOrEmpty(ewsUrl));
			SC_Trace.WriteUnindent("End Validate  AutoDiscover Working");
		}

		protected override void OnRepair()
		{
			//Not applicable since we don't know how to fix it.
		}
		#endregion
		
		#region MyResult
		class MyResult : Result
		{
			public MyResult(Task parent, bool success)
                : base(parent, true)
			{
				IsInformation = true;
				IsSuccess = success;
				IsWarning = !success;
				CanRepair = false;
				CanRepairAll = false;
				Initialize();
			}
			public override void GenerateView(IDataView view)
			{
				base.GenerateView(view);
				var task = (AutodiscoverWorking)Parent;
				if (this.IsWarning)
				{	
					view.CreateText(Properties.Resources.Line1Warning).ForeColor = System.Drawing.Color.OrangeRed;
					view.CreateText(String.Format("Unable to validate Exchange autodiscovery for the given email: {0}", task.email));
				}
				else
				{
					view.CreateText(Properties.Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
					view.CreateText(String.Format("Exchange Autodiscovery validated correctly for email: {0}.\n\nDiscovered EWS URL:\n{1}", task.email, task.ewsUrl));
				}
			}
		}
		#endregion
	}
}
