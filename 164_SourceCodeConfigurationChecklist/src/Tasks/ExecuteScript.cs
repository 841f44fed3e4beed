using System.Drawing;
using System.Xml;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Install.Logging;
using SourceCode.Install.Package;
using SourceCode.Install.SQL;
using SourceCode.Install.VariableStore;

namespace SourceCode.Configuration.Checklist.Tasks
{
	/// <summary>
	/// Checklist item that passes when its package condition holds and, on repair, runs a SQL
	/// script and then validates again.
	/// </summary>
	public class ExecuteScript : Task
	{
		#region Public Fields
		public string ConditionString;
		public string ConnectionString;
		public string FailMessage;
		public string PassMessage;
		public string Script;
		#endregion Public Fields

		/// <summary>
		/// Triggered when the Task it being Loaded from the Package File.
		/// </summary>
		protected override void OnLoad(System.Xml.XmlElement element, XmlNamespaceManager mgr)
		{
			base.OnLoad(element, mgr);

			// The condition is stored unresolved and evaluated on every validate, unlike the
			// script and connection string.
			ConditionString = new Resolver((XmlAttribute)element.SelectSingleNode("@condition")).ToString();
			// Variables in the script and connection string are replaced once at load time, so
			// later changes to the store are not seen by repair.
			Script = Store.Variables.ReplaceVariables(new Resolver((XmlAttribute)element.SelectSingleNode("@script")).ToString(), false);
			ConnectionString = Store.Variables.ReplaceVariables(new Resolver((XmlAttribute)element.SelectSingleNode("@connectionString")).ToString(), false);
			PassMessage = new Resolver((XmlAttribute)element.SelectSingleNode("@passmessage")).ToString();
			FailMessage = new Resolver((XmlAttribute)element.SelectSingleNode("@failmessage")).ToString();
		}

		/// <summary>
		/// Triggers from the UI when a Quick Repair is requested from the UI
		/// this causes the code to execute the script
		/// </summary>
        protected override void OnRepair()
		{
			// The script has no effect on the result by itself; success still depends only on the
			// condition checked by the validate that follows.
			DBQuery.RunQuery(Script, ConnectionString, 5);
			// This calls OnValidate directly rather than Validate, unlike TargetAction's repair.
			OnValidate();
		}
        
		/// <summary>
		/// Triggers when a validate is triggered from the UI or the repair is called.
		/// </summary>
		protected override void OnValidate()
		{
			Log.Write("Start Validate Script");
			// Run the check, create a result object with the correct statuses
			new MyResult(this, PackageHelper.ConditionValid(ConditionString));
			Log.WriteUnindent("End Validate Script");
		}

		/// <summary>
		/// This object is returned when the validation has completed
		/// </summary>
		private sealed class MyResult : Result
		{
			private readonly ExecuteScript _parent;

			#region Construction
			public MyResult(ExecuteScript parent, bool success): base(parent, true)
			{
				// Setup the MyResult properties based on the passed in args
				_parent = parent;

				// A failed condition is shown as a warning, never a failure, so repair stays
				// offered.
				IsSuccess = success;
				IsWarning = !success;
				IsFailure = false;
				CanRepair = true;
				CanRepairAll = false;

				// Add this result to the list of results to render in the UI
				Initialize();
			}
			#endregion Construction

			#region GenerateView
			public override void GenerateView(SourceCode.Configuration.Checklist.View.IDataView view)
			{
				base.GenerateView(view);

				// The message is chosen from IsSuccess, so pass and warning texts stay in step
				// with the flags set in the constructor.
				if(!IsSuccess)
				{
					view.CreateText(Resources.Line1Warning).ForeColor = Color.OrangeRed;
					view.CreateText(_parent.FailMessage);
				}
				else
				{
					view.CreateText(Resources.Line1Pass).ForeColor = Color.Green;
					view.CreateText(_parent.PassMessage);
				}
			}
			#endregion GenerateView
		}
	}
}
