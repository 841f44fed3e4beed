/*
 * Checks whether the SQL Server behind the host server connection string can start a distributed
 * transaction, but only when that server is another machine and not Azure. OnValidate asks
 * ThisInstallationNeedsDTC first, probes with CanBeginDistributedTransaction only if needed, and
 * records a success or warning result; repair does nothing. MyResult reads
 * ThisInstallationNeedsDTC again when drawing, and the property is worked out afresh on every
 * read.
 */
using System;
using System.Drawing;

using System.Data.SqlClient;
using System.Text.RegularExpressions;

using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Common;
using System.Data.OleDb;
namespace SourceCode.Configuration.Checklist.Tasks
{
	[Task(Name = "DatabaseDTC", Type = TaskType.AutomaticValidateOnly)]
	public class DatabaseDTC : Task
	{
		protected override void OnRepair()
		{
			SC_Trace.Write("No repair for Database DTC");
		}

		protected override void OnValidate()
		{
			SC_Trace.Write("Start Validate Database DTC");

			if (ThisInstallationNeedsDTC)
			{
				SC_Trace.Write("This installation needs the Distributed Transaction Coordinator service for SQL Server.");
				if (CanBeginDistributedTransaction(Instances.ConfigVariables["[HOSTSERVERCONNECTIONSTRING]"]))
				{
					SC_Trace.Write("Distributed Transaction Coordinator service is enabled for SQL Server.");
					new MyResult(this, true);
				}
				else
				{
					SC_Trace.Write("Distributed Transaction Coordinator service is not enabled for SQL Server.");
					new MyResult(this, false);
				}
			}
			else
			{
				SC_Trace.Write("This installation does not need the Distributed Transaction Coordinator service for SQL Server.");
				new MyResult(this, true);
			}

			SC_Trace.WriteUnindent("End Validate DatabaseHealth");
		}

		private sealed class MyResult : Result
		{
			/// <summary>
			/// Base always gets true; the outcome lives in IsSuccess and IsWarning, so a failed
			/// probe shows as a warning, not a failure.
			/// </summary>
			public MyResult(Task parent, bool success)
				: base(parent, true)
			{
				IsSuccess = success;
				IsWarning = !success;
				CanRepair = false;
				CanRepairAll = false;
				Initialize();
			}

			public override void GenerateView(IDataView view)
			{
				base.GenerateView(view);

				DatabaseDTC dtc = (DatabaseDTC)Parent;
				if (!dtc.ThisInstallationNeedsDTC)
				{
					view.CreateText(TaskResources.SQL_server_DTC_not_neede);
				}
				if (dtc.ThisInstallationNeedsDTC && IsSuccess)
				{
					view.CreateText(TaskResources.SQL_server_DTC_enabled).ForeColor = Color.Green;
				}
				if (dtc.ThisInstallationNeedsDTC && IsWarning)
				{
					view.CreateText(TaskResources.SQL_server_DTC_not_enabled).ForeColor = Color.Red;
				}
			}
		}

		/// <summary>
		/// Returns false instead of throwing: the outer catch covers a connection that cannot open,
		/// the inner one a server that rejects BEGIN DISTRIBUTED TRANSACTION, and each reason goes
		/// to the trace.
		/// </summary>
		private bool CanBeginDistributedTransaction(string connectionString)
		{
			using (var sqlConnection = new SqlConnection(connectionString))
			{
				try
				{
					sqlConnection.Open();

					//Try something here to make the DC initialize
					var cmd = sqlConnection.CreateCommand();
					cmd.Connection = sqlConnection;
					cmd.CommandText = "BEGIN DISTRIBUTED TRANSACTION";

					try
					{
						cmd.ExecuteNonQuery();
						return true;
					}
					catch (Exception ex)
					{
						SC_Trace.Write("CanBeginDistributedTransaction test failed: {0}", ex.Message);
						return false;
					}
				}
				catch (Exception ex)
				{
					SC_Trace.Write("connection failed: {0}", ex.Message);
					return false;
				}

			}
		}

		public bool ThisInstallationNeedsDTC
		{
			get
			{
				// The connection is only built to parse the connection string and is never opened.
				var conn = new SqlConnection(Instances.ConfigVariables["[HOSTSERVERCONNECTIONSTRING]"]);
				// Keeps the text before the first backslash, dropping any named instance:
				// "SQL01\INST" gives "SQL01", and a data source with no backslash is kept whole.
				string sqlServerInstanceName = Regex.Match(conn.DataSource, @"^[^\\]+").Value;


				// The server name must equal Environment.MachineName exactly, case included; any
				// other name counts as a remote server that needs the check.
				if (DatabaseFunctions.IsAzure(conn.ConnectionString, false) || sqlServerInstanceName == System.Environment.MachineName)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}
	}
}
