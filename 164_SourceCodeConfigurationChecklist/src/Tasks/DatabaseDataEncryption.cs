using System.Collections.Generic;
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
	/// A task to determine if sensitive data is encrypted in the database.
	/// </summary>
	public class DatabaseDataEncryption : Task
	{
		/// <summary>
		/// This exposes the success note.
		/// </summary>
		public string SuccessNote { get; set; }

		/// <summary>
		/// This validates the resource.
		/// </summary>
		protected override void OnValidate()
		{
			Log.WriteIndent("Start Database data encryption check");

			// The connection string comes from the variable store first; if that is blank, the
			// default host server connection string is used and saved back so later tasks read the
			// same value.
			string consString = Store.GetVariable("[HOSTSERVERCONNECTIONSTRING]");
			if (string.IsNullOrWhiteSpace(consString))
			{
				consString = DefaultFolderPaths.GetHostServerConnectionString();
				if (!string.IsNullOrWhiteSpace(consString))
				{
					Store.SetVariable("[HOSTSERVERCONNECTIONSTRING]", consString, VariableType.InstallerVariable);
				}
			}

			// Encryption counts as valid only if this check passes and every encrypted install
			// variable can also be decrypted.
			bool isEncrypted = SqlEncryptionManager.IsEncryptionValid(consString);
			Log.Write("IsEncryptionValid returned: '{0}'", isEncrypted);

			if (isEncrypted)
			{
				List<string> undecryptableInstallVariables = SqlEncryptionManager.GetUndecryptableVariables(consString);

				// Encryption that is valid but leaves even one variable unreadable is reported as
				// a failure, and each such variable name is logged.
				if (undecryptableInstallVariables.Count > 0)
				{
					isEncrypted = false;
					Log.Write("The following install variables could not be decrypted: ");
					undecryptableInstallVariables.ForEach(delegate (string m) { Log.Write(m); });
				}
			}

			// The result is created but not stored here, so its constructor must attach it to this
			// task.
			new MyResult(this, isEncrypted);

			if (isEncrypted)
			{
				Log.Write("Database encryption check successful");
			}
			else
			{
				Log.Write("Database encryption check failed");
			}
			Log.WriteUnindent("End Database data encryption check");
		}

		/// <summary>
		/// This repairs the resource.
		/// </summary>
		protected override void OnRepair()
		{
			// Repair changes nothing and only runs the check again.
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
		}

		class MyResult : Result
		{
			/// <summary>
			/// This constructs the result.
			/// </summary>
			/// <param name="parent"></param>
			/// <param name="success"></param>
			public MyResult(Task parent, bool success)
				: base(parent, success)
			{
				IsSuccess = success;
				IsFailure = !success;

				Initialize();
			}

			/// <summary>
			/// This generates the view.
			/// </summary>
			/// <param name="view"></param>
			public override void GenerateView(IDataView view)
			{
				DatabaseDataEncryption task = Parent as DatabaseDataEncryption;

				base.GenerateView(view);

				#region result expressions (ok, failed, other)
				if (IsSuccess)
				{
					IText p1 = view.CreateText(Resources.Line1Pass);
					p1.ForeColor = Color.Green;

					// A pass shows the success note as plain text; a failure shows the failure
					// note with links.
					view.CreateText(task.SuccessNote);
				}
				else
				{
					IText p1 = view.CreateText(Resources.Line1Fail);
					p1.ForeColor = Color.Red;

					view.CreateTextWithLinks(task.FailureNote);
				}
				#endregion
			}
		}
	}
}
