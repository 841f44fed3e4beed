using Microsoft.Win32;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Presentation;
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common.Classes;

namespace SourceCode.Configuration.Checklist.Tasks
{
	/// <summary>
	/// Task that checks for the LoopbackDns problem in Nlb/Cluster systems
	/// </summary>
	/// <seealso cref="SourceCode.Configuration.Checklist.Model.Task"/>
	public class LoopbackDns : Task
	{
		private const string regKeyA = @"SYSTEM\CurrentControlSet\Control\Lsa\MSV1_0";
		private const string regKeyB = @"SYSTEM\CurrentControlSet\Control\Lsa";

		/// <summary>
		/// Called when Validating.
		/// </summary>
		protected override void OnValidate()
		{
			// Passes if either registry condition holds, so one setting alone clears the warning.
			bool result = false;
			SC_Trace.WriteIndent("Start LoopbackDns Validate");
			//1.	Open RegEdit.exe
			//2.	Navigate to the following key :   HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Lsa\MSV1_0
			//3.	If the value:  BackConnectionHostNames does NOT exist, create it.

			try
			{
				SC_Trace.Write(@"Opening regestry Key '{0}' to check for sub key 'BackConnectionHostNames'.", regKeyA);
				using (RegistryKey a = Registry.LocalMachine.OpenSubKey(regKeyA, false))
				{
					// A missing key makes OpenSubKey return null; the exception is caught below
					// and the check counts as false.
					result = result | Contains(a.GetValueNames(), @"BackConnectionHostNames");
					SC_Trace.Write(@"Check if registry key '{0}' contains sub key 'BackConnectionHostNames'. Result: '{1}'.", regKeyA, result);
				}
			}
			catch (System.Exception ex)
			{
				SC_Trace.Write(@"An error occurred trying to open registry key '{0}'.", regKeyA);
				SC_Trace.Write(@"Exception Message: '{0}'.", ex.Message);
			}
			//4.	Open RegEdit.exe
			//5.	Navigate to the following key : 	HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Lsa
			//6.	If the value:  DisableLoopbackCheck does NOT exist, create it(edit NEW DWORD)
			//7.	Set its value to 1 

			try
			{
				SC_Trace.Write(@"Opening Regestry Key '{0}' to check for sub key 'DisableLoopbackCheck'.", regKeyB);
				using (RegistryKey b = Registry.LocalMachine.OpenSubKey(regKeyB, false))
				{
					if (Contains(b.GetValueNames(), @"DisableLoopbackCheck"))
					{
						// Only a stored integer 1 passes; a string "1" or any other value does
						// not.
						result = result | b.GetValue("DisableLoopbackCheck").Equals(1);
						SC_Trace.Write("Sub key 'DisableLoopbackCheck' exists = {0}", result);
						SC_Trace.Write(@"Check if registry key '{0}' contains sub key 'DisableLoopbackCheck'. Result: '{1}'.", regKeyB, result);
					}
				}
			}
			catch (System.Exception ex)
			{
				SC_Trace.Write(@"An error occurred trying to open registry key '{0}'.", regKeyB);
				SC_Trace.Write("Exception Message: {0}", ex.Message);
			}

			new MyResult(this, result);
			SC_Trace.WriteUnindent("End LoopbackDns Validate");
		}

		/// <summary>
		/// Checks if a given string is contained within an array of strings.
		/// </summary>
		/// <param name="values">The string array.</param>
		/// <param name="test">The test string.</param>
		/// <returns><c>true</c> if the value is contained within the <see cref="string"/> array;
		/// otherwise <c>false</c>.</returns>
		private static bool Contains(string[] values
		                           , string test)
		{
			foreach (string s in values)
			{
				if (test == s)
					return true;
			}
			return false;
		}

		/// <summary>
		/// This method is called when repairing.
		/// </summary>
		protected override void OnRepair()
		{
			SC_Trace.WriteIndent("Start LoopbackDnsCluster Repair");
			try
			{
				SC_Trace.Write(@"Opening regestry Key '{0}' to check for sub key 'BackConnectionHostNames'.", regKeyA);
				using (RegistryKey a = Registry.LocalMachine.OpenSubKey(regKeyA, true))
				{
					if (!Contains(a.GetValueNames(), @"BackConnectionHostNames"))
					{
						SC_Trace.Write(@"Regestry key '{0}' does not contain sub key 'BackConnectionHostNames'", regKeyA);
						SC_Trace.Write(@"Create 'BackConnectionHostNames' sub key under '{0}'.", regKeyA);
						a.SetValue(@"BackConnectionHostNames", new string[0], RegistryValueKind.MultiString);
					}
					else
					{
						SC_Trace.Write(@"Regestry Key '{0}' allready contains sub key 'BackConnectionHostNames'", regKeyA);
					}
				}
			}
			catch (System.Exception ex)
			{
				SC_Trace.Write(@"An error occurred trying to open registry key '{0}'.", regKeyA);
				SC_Trace.Write("Exception Message: {0}", ex.Message);
			}
			try
			{
				SC_Trace.Write(@"Opening regestry Key '{0}' to check for sub key 'DisableLoopbackCheck'.", regKeyB);
				using (RegistryKey b = Registry.LocalMachine.OpenSubKey(regKeyB, true))
				{
					SC_Trace.Write(@"Creating 'DisableLoopbackCheck' sub key under '{0}'.", regKeyB);
					// Written unconditionally, overwriting any existing value with 1.
					b.SetValue(@"DisableLoopbackCheck", 1);
				}
			}
			catch (System.Exception ex)
			{
				SC_Trace.Write(@"An error occurred trying to open registry key '{0}'.", regKeyB);
				SC_Trace.Write("Exception Message: {0}", ex.Message);
			}
			// Repair failures are only traced; the fresh validation decides the reported result.
			Validate();
			SC_Trace.WriteUnindent("End LoopbackDns Repair");
		}

		/// <summary>
		/// Result class for <see cref="LoopbackDns"/> tasks
		/// </summary>
		/// <seealso cref="SourceCode.Configuration.Checklist.Model.Result" />
		private class MyResult : Result
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="MyResult"/> class.
			/// </summary>
			/// <param name="parent">The parent.</param>
			/// <param name="success">if set to <c>true</c> [success].</param>
			public MyResult(Task parent, bool success) : base(parent, true)
			{
				// A failed check is reported as a warning rather than a failure, and is always
				// repairable.
				IsInformation = false;
				base.IsSuccess = success;
				IsWarning = !success;
				CanRepair = true;
				CanRepairAll = true;
				Initialize();
			}

			/// <summary>
			/// Method called to generate the view.
			/// </summary>
			/// <param name="view">The view.</param>
			public override void GenerateView (IDataView view)
			{
				base.GenerateView (view);

				if (IsWarning)
				{
					view.CreateText (Resources.Line1Warning).ForeColor = System.Drawing.Color.OrangeRed;
					view.CreateText (TaskResources.LoopbackDns_Failure);
					view.CreateText (TaskResources.LoopbackDns_Disclaimer).ForeColor = System.Drawing.Color.Red;
					// Repair is offered only while the warning stands.
					CanRepair = true;
				}
				else
				{
					view.CreateText (Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
					view.CreateText (TaskResources.LoopbackDns_Success);
					CanRepair = false;
				}
			}
		}
	}
}
