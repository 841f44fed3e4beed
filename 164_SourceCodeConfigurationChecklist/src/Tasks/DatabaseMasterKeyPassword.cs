using System;
using System.Drawing;
using System.Xml;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Logging;
using SourceCode.Install.SQL;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;

namespace SourceCode.Configuration.Checklist.Tasks
{
	/// <summary>
	/// A task to validate the database master key password.
	/// </summary>
	public class DatabaseMasterKeyPassword : Task
	{
		internal string DefaultMasterKeyPassword { get; set; } = "<DEFAULT_MASTER_KEY_PASSWORD>";

		/// <summary>
		/// This exposes the success note.
		/// </summary>
		public string SuccessNote { get; set; }

		/// <summary>
		/// This exposes the warning note.
		/// </summary>
		public string WarningNote { get; set; }

		/// <summary>
		/// This validates the Master Key Password.
		/// </summary>
		protected override void OnValidate()
		{
			Log.WriteIndent("Start Validate Database Master Key Password");
			try
			{
				// This uses the same connection string fallback as the encryption check, and saves
				// the default back to the store when it is found.
				string dbServerConnectionString = Store.GetVariable("[HOSTSERVERCONNECTIONSTRING]");
				if (string.IsNullOrWhiteSpace(dbServerConnectionString))
				{
					dbServerConnectionString = DefaultFolderPaths.GetHostServerConnectionString();
					if (!string.IsNullOrWhiteSpace(dbServerConnectionString))
					{
						Store.SetVariable("[HOSTSERVERCONNECTIONSTRING]", dbServerConnectionString, VariableType.InstallerVariable);
					}
				}

				// The default password is registered for redaction before the query runs, so it is
				// masked wherever it might be logged.
				RedactionStore.AddRedaction(DefaultMasterKeyPassword, "*Redacted*");
				// Any single quote in the password is doubled so it cannot end the SQL string
				// literal early.
				DBQuery.RunQuery(string.Format("OPEN MASTER KEY DECRYPTION BY PASSWORD = '{0}';", DefaultMasterKeyPassword.Replace("'", "''")), dbServerConnectionString, 5, true);
				if (DBQuery.LastExecutionFailed)
				{
					// Error message "Msg 15313, Level 16, State 1, Line 1 No query was executed in 5 attempts" means there is no master key created under that password which implies the password is different.
					if (DBQuery.LastException.IndexOf("15313") > 0)
					{
						new MyResult(this, true);
						Log.Write("The default Master Key Password is not being used");
					}
					else
					{
						// Any other database error counts as a failure, because it is not known
						// which password is in use.
						new MyResult(this, false);
						Log.Write("Error occured checking the Master Key Password: " + DBQuery.LastExceptionMessage);
					}
				}
				else
				{
					// The master key opened with the default password, so null is passed to
					// produce a warning rather than a failure.
					new MyResult(this, null);
					Log.Write("The default Master Key Password is being used");
				}
			}
			catch (Exception ex)
			{
				Log.Write("Error checking the master key password: {0}", ex.ToString());
				new MyResult(this, false);
			}
			Log.WriteUnindent("End Validate Database Master Key Password");
		}

		/// <summary>
		/// This repairs the resource.
		/// </summary>
		protected override void OnRepair()
		{
			Validate();
		}

		/// <summary>
		/// This loads my data from the xml element.
		/// </summary>
		/// <param name="element"></param>
		/// <param name="mgr"></param>
		protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
		{
			base.OnLoad(element, mgr);

			// success note
			XmlAttribute resolverSuccessNote = (XmlAttribute)element.SelectSingleNode("@successnote");
			SuccessNote = new Resolver(resolverSuccessNote);

			// warning note
			XmlAttribute resolverWarningNote = (XmlAttribute)element.SelectSingleNode("@warningnote");
			WarningNote = new Resolver(resolverWarningNote);
		}

		class MyResult : Result
		{
			/// <summary>
			/// This constructs the result.
			/// </summary>
			/// <param name="parent"></param>
			/// <param name="success"></param>
			public MyResult(Task parent, bool? success)
				: base(parent, success.HasValue && success.Value)
			{
				IsSuccess = success.HasValue && success.Value;
				IsFailure = success.HasValue && !success.Value;
				IsWarning = !success.HasValue;
				Initialize();
			}

			/// <summary>
			/// This generates the view.
			/// </summary>
			/// <param name="view"></param>
			public override void GenerateView(IDataView view)
			{
				DatabaseMasterKeyPassword task = Parent as DatabaseMasterKeyPassword;

				base.GenerateView(view);

				#region result expressions (ok, failed, other)
				if (IsSuccess)
				{
					IText p1 = view.CreateText(Resources.Line1Pass);
					p1.ForeColor = Color.Green;

					view.CreateText(task.SuccessNote);
				}
				else
				{
					// A warning takes priority over a failure here. The warning note is shown with
					// links, while the failure note is shown as plain text.
					if (IsWarning)
					{
						IText p1 = view.CreateText(Resources.Line1Warning);
						p1.ForeColor = Color.Orange;

						view.CreateTextWithLinks(task.WarningNote);
					}
					else
					{
						IText p1 = view.CreateText(Resources.Line1Fail);
						p1.ForeColor = Color.Red;

						view.CreateText(task.FailureNote);
					}
				}
				#endregion
			}
		}
	}
}
