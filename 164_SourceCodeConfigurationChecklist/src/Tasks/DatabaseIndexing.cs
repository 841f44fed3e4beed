/*
 * Checks whether the log, server and smart broker databases are missing indexes and, on repair,
 * rebuilds them through SQL Server Agent jobs while the product service is stopped. Validation
 * first makes sure an agent runs on each distinct SQL host. It then calls each database's check
 * stored procedure and records every returned row as a missing index. Where indexes are missing
 * and no rebuild job exists yet, it creates one. Repair asks the user before stopping the service,
 * drops keys that block the rebuild, starts the jobs and validates again. Repair and the nested
 * result class read the state that validation leaves in the fields, so validation must run first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using Services = SourceCode.Install.Common.Helpers.Services;

namespace SourceCode.Configuration.Checklist.Tasks
{
	public class DatabaseIndexing : Task
	{
		/// <summary>
		/// Hosts whose agent could not be started or was not found. OnValidate does not reset it,
		/// so the view lists every host it holds.
		/// </summary>
		private readonly List<string> _notRunnigAgents = new List<string>();
		/// <summary>
		/// Distinct SQL host names taken from configuration. OnRepair reuses them to retry starting
		/// agents.
		/// </summary>
		private List<string> _databases = new List<string>();
		/// <summary>
		/// Set when an agent cannot be started or found, or when a job cannot be created or
		/// started. While set, the index checks and the job starts are skipped, and the view shows
		/// the agent-error text.
		/// </summary>
		private bool _agentError;
		/// <summary>
		/// Set only when a host has no agent at all. The view then reports just the first host in
		/// _notRunnigAgents.
		/// </summary>
		private bool _agentNotFound;
		/// <summary>
		/// One entry per database, rebuilt on every validation. It stays empty after an agent
		/// error, so repair has no jobs to start.
		/// </summary>
		private List<DBIndex> _indexes = new List<DBIndex>();
		/// <summary>
		/// Stays true until the first repair and selects the first-run wording in the view.
		/// </summary>
		private bool _unrun = true;

		protected override void OnValidate()
		{
			bool success = true;

			try
			{
				// Reset so that flags and index results from a previous validation do not carry
				// over.
				_agentError = false;
				_agentNotFound = false;
				_indexes = new List<DBIndex>();

				SC_Trace.WriteIndent("Start Validate DatabaseIndexing");

				_databases = new List<string>
						{
							Instances.ConfigVariables["[SMARTBROKERDBSQLSERVER]"],
							Instances.ConfigVariables["[K2DBSQLSERVER]"],
							Instances.ConfigVariables["[K2LOGDBSQLSERVER]"]
						};
				// Checks a shared host only once. For example, all three databases on "SQL01" give
				// one entry. The comparison is case-sensitive, so "SQL01" and "sql01" stay as two
				// entries.
				_databases = _databases.Distinct().ToList();

				foreach (var sqlServerMachine in _databases)
				{
					if (!SqlAgent.IsRunning(sqlServerMachine))
					{
						SC_Trace.Write("SQL agent is not running on {0}, attempting to start.", sqlServerMachine);

						if (SqlAgent.Exists(sqlServerMachine))
						{
							if (!SqlAgent.Start(sqlServerMachine))
							{
								SC_Trace.Write("SQL agent is not running on {0}", sqlServerMachine);
								_notRunnigAgents.Add(sqlServerMachine);
								_agentError = true;
								success = false;
							}
						}
						else
						{
							_notRunnigAgents.Add(sqlServerMachine);
							_agentNotFound = true;
							_agentError = true;
						}
					}
				}

				// Indexes are checked only when no agent problem was found above.
				if (!_agentError)
				{
					// Log
					_indexes.Add(new DBIndex(Instances.ConfigVariables["[K2LOGDBNAME]"], Instances.ConfigVariables["[K2LOGCONNECTIONSTRING]"], Instances.ConfigVariables["[K2LOGDBSQLSERVER]"], "ServerLog"));

					// Entry 0 is the log database added just above. These statements are run only
					// by OnRepair, before its rebuild job starts.
					_indexes[0].KeysToDrop.Add("ALTER TABLE [ServerLog].[ProcInst] DROP CONSTRAINT [PK_ServerLog_ProcInst]");
					_indexes[0].KeysToDrop.Add("DROP INDEX [UX_ServerLog_ProcInst_ProcID_ID] ON [ServerLog].[ProcInst]");
					_indexes[0].KeysToDrop.Add("DROP INDEX [IX_ServerLog_ActInstData_ProcInstID_ActInstID_Name] ON [ServerLog].[ActInstData]");
					_indexes[0].KeysToDrop.Add("DROP INDEX [IX_ServerLog_IPC_SrcEventInstID_SrcProcInstID_DstProcInstID] ON [ServerLog].[IPC]");

					// Server
					_indexes.Add(new DBIndex(Instances.ConfigVariables["[K2DBNAME]"], Instances.ConfigVariables["[K2CONNECTIONSTRING]"], Instances.ConfigVariables["[K2DBSQLSERVER]"], "Server"));
					// Smart
					_indexes.Add(new DBIndex(Instances.ConfigVariables["[SMARTBROKERDBNAME]"], Instances.ConfigVariables["[SMARTBROKERCONNECTIONSTRING]"], Instances.ConfigVariables["[SMARTBROKERDBSQLSERVER]"], "SmartBroker"));

					// Each database is queried through its own connection string.
					foreach (var index in _indexes)
					{
						SC_Trace.Write("{0} SQL server: '{1}'.", index.DbName, index.HostName);
						var connection = new SqlConnection(index.ConnectionString);

						try
						{
							var query = index.GetCheckName();
							var command = new SqlCommand(query, connection) {CommandType = CommandType.StoredProcedure};

							connection.Open();
							SC_Trace.Write("Execute '{0}' stored procedure.", query);

							var reader = command.ExecuteReader();
							// Each returned row describes one missing index, and any row marks the
							// validation as failed.
							while (reader.Read())
							{
								var values = new object[reader.FieldCount];
								reader.GetValues(values);

								index.AddIndex(values);
								success = false;
							}
						}
						catch (Exception ex)
						{
							// A failed query is only logged, so that database then shows no
							// missing indexes.
							SC_Trace.Write("Exception occured while querying database: {0}", ex);
						}
						finally
						{
							// Closing in finally releases the connection even when the query
							// throws.
							connection.Close();
						}
					}

					// Stays true only when no database reported a missing index, and only then is
					// the service started.
					var hasIndexes = true;
					if (!success)
					{
						foreach (var index in _indexes)
						{
							if (index.MissingIndexes.Count <= 0) continue;

							hasIndexes = false;
							// A job is created only when none exists yet (status NotExist); an
							// existing job is reused, not recreated.
							if (index.JobStatus == SqlAgent.JobStatus.NotExist)
							{
								// The job runs the database's rebuild script, for example "EXECUTE
								// [Server].[DatabaseRebuildIndexes]", on that database's SQL host.
								if (!SqlAgent.CreateJobSimple(index.JobName, index.HostName, index.GetRepairScript(), index.DbName))
								{
									SC_Trace.Write("Unable to create jobs. Agent error.");
									_agentError = true;
								}

								// Skips the "already exists" trace, which applies only to jobs
								// that were found.
								continue;
							}

							SC_Trace.Write("Job already exists.");
						}
					}

					if (hasIndexes)
					{
						// ServiceControl does nothing if the service is already running.
						ServiceControl(true);
					}
				}
			}
			catch (Exception ex)
			{
				// Any unexpected error is reported as a failed validation.
				success = false;
				SC_Trace.Write("Could not validate database indexing. Exception: {0}", ex);
			}

			// Building the result reads this task's fields, so it must come after they are all
			// set.
			new MyResult(this, success);
			SC_Trace.WriteUnindent("End Validate DatabaseIndexing");
		}

		protected override void OnRepair()
		{
			try
			{
				// From now on the view uses the non-first-run wording.
				_unrun = false;
				SC_Trace.WriteIndent("Start Repair DatabaseIndexing");

				// Agents are retried only after an agent error. Unlike validation, this path does
				// not check Exists before calling Start.
				if (_agentError)
				{
					foreach (var sqlServerMachine in _databases)
					{
						if (!SqlAgent.IsRunning(sqlServerMachine))
						{
							SC_Trace.Write("SQL agent is not running on {0}, attempting to start.", sqlServerMachine);
							if (!SqlAgent.Start(sqlServerMachine))
							{
								SC_Trace.Write("SQL agent is not running on {0}", sqlServerMachine);
								_notRunnigAgents.Add(sqlServerMachine);
								_agentError = true;
							}
						}
					}
				}

				// This line does not clear _agentError, so after an agent error this call only
				// tries to start agents. The Validate call at the end then rebuilds the index
				// list.
				if (!_agentError)
				{
					var dialogResult = ShowMessage(string.Concat(TaskResources.dbi_running_indexes_server_warning, "\nAre you sure you want to continue?"), "Warning – Stopping CALRELIO belbera Server", SourceCode.Configuration.Checklist.Properties.Resources.Warning64x64);
					// Nothing is stopped or started unless the user answers Yes.
					if (dialogResult != DialogResult.Yes)
					{
						SC_Trace.Write("User selected not to stop service.  Task will not repair.");
					}
					else
					{
						// The service stays stopped while the jobs run; a later validation that
						// finds every index present starts it again, or below when a job fails to start.
						ServiceControl(false);

						foreach (var index in _indexes)
						{
							// Skips databases with nothing missing and those whose job is already
							// running, so a running job is not started twice.
							if (index.MissingIndexes.Count > 0 && index.JobStatus != SqlAgent.JobStatus.Running)
							{
								//Drop indexes that keep the rebuild database jobs from dropping and recreating database indexes.
								var sqlExecuter = new SQLExecuter();

								// Each drop runs in its own try, so one statement failing (for
								// example, a constraint already dropped) does not stop the rest.
								foreach (var script in index.KeysToDrop)
								{
									try
									{
										SC_Trace.Write("Drop index script: {0}", script);
										sqlExecuter.ExecuteSQLScript(script, index.ConnectionString);
									}
									catch (Exception ex)
									{
										SC_Trace.Write("Could not drop index: {0}", ex);
									}
								}

								// The job is found by name, so JobName must match the name used
								// when the job was created.
								if (!SqlAgent.StartJob(index.JobName, index.ConnectionString))
								{
									SC_Trace.Write("Unable to start jobs.  Agent error.");
									_agentError = true;
								}
							}
						}

						if (_agentError)
						{
							ServiceControl(true);
						}
					}
				}
				else
				{
					SC_Trace.Write("Unable to start jobs. Agent error.");
				}
			}
			catch (Exception ex)
			{
				SC_Trace.Write("Could not repair indexing. Exception: {0}", ex);
				// The error is rethrown to the caller, and the Validate call below is skipped.
				throw;
			}

			// Revalidation refreshes the result. Jobs that are still running turn the result into
			// information only.
			Validate();

			SC_Trace.WriteUnindent("End Repair DatabaseIndexing");
		}

		/// <summary>
		/// Starts or stops the local product service and does nothing when it is already in the
		/// requested state. Starting waits up to 30 seconds. Every error is logged and swallowed.
		/// </summary>
		private void ServiceControl(bool start)
		{
			SC_Trace.WriteIndent("Start Service Control. Start Service: {0}", start);
			try
			{
				// The service name depends on the licensed product; any value other than
				// K2BELBERA maps to the blackpoint service.
				var serviceName = Instances.ConfigVariables["[LICENSEDPRODUCT]"].Equals("K2BELBERA", StringComparison.OrdinalIgnoreCase) ? "CALRELIO belbera Server" : "CALRELIO blackpoint Server";

				if (Services.Exists(Environment.MachineName, serviceName))
				{
					if (start)
					{
						if (!Services.IsServiceRunning(Environment.MachineName, serviceName))
						{
							if (Services.StartService(Environment.MachineName, serviceName, new TimeSpan(0, 0, 30)))
								SC_Trace.Write("{0} Service started", serviceName);
						}
					}
					else if (Services.IsServiceRunning(Environment.MachineName, serviceName))
					{
						if (Services.StopService(Environment.MachineName, serviceName, 30))
							SC_Trace.Write("{0} Service stopped", serviceName);
					}
				}
				else
				{
					SC_Trace.Write("Cannot start service: {0}, service does not exist.", serviceName);
				}
			}
			catch (Exception ex)
			{
				SC_Trace.Write("Error starting service, exception: {0}", ex);
			}
			SC_Trace.WriteUnindent("Stop Service Control.");
		}

		/// <summary>
		/// Holds the state for one database: its identity, its connection, the rows of missing
		/// indexes and the statements to drop before a rebuild.
		/// </summary>
		private class DBIndex
		{
			public readonly string DbName;
			public readonly string ConnectionString;
			public readonly List<string> MissingIndexes;
			public readonly string HostName;
			/// <summary>
			/// Overwritten through the out parameters every time JobStatus is read.
			/// </summary>
			public TimeSpan LastJobDuration;
			public DateTime LastJobRequest;
			/// <summary>
			/// Schema name inserted into both stored procedure names.
			/// </summary>
			public readonly string Type;
			public List<string> KeysToDrop;

			public string JobName
			{
				// For example, DbName "CALRELIO" gives the job name "CALRELIO Rebuild Indexes";
				// creating, querying and starting the job must all use this same name.
				get { return String.Concat(DbName, " Rebuild Indexes"); }
			}

			public SqlAgent.JobStatus JobStatus
			{
				get
				{
					// Not cached: each read queries the agent again, so repeated reads follow the
					// job's progress.
					return SqlAgent.QueryJobStatus(ConnectionString, JobName, out LastJobDuration, out LastJobRequest);
				}
			}

			public DBIndex(string dbName, string connectionString, string agentName, string type)
			{
				DbName = dbName;
				ConnectionString = connectionString;
				MissingIndexes = new List<string>();
				// The SQL host on which the rebuild job is created.
				HostName = agentName;
				Type = type;
				KeysToDrop = new List<string>();
			}

			/// <summary>
			/// Joins one row's values with tabs. For example, values {"ProcInst", "IX_A"} build
			/// "\tProcInst\tIX_A", and Trim turns that into "ProcInst\tIX_A".
			/// </summary>
			public void AddIndex(IEnumerable<object> values)
			{
				string index = string.Empty;
				foreach (var value in values)
				{
					index = String.Concat(index, "\t", value);
				}
				MissingIndexes.Add(index.Trim());
			}

			public string GetCheckName()
			{
				// For example, Type "ServerLog" gives "[ServerLog].[DatabaseCheckIndexes]". The
				// invariant culture keeps the name the same under any locale.
				return String.Format(CultureInfo.InvariantCulture, "[{0}].[DatabaseCheckIndexes]", Type);
			}

			public string GetRepairScript()
			{
				// GenerateView strips the "EXECUTE " prefix to show just the procedure name.
				return String.Format(CultureInfo.InvariantCulture, "EXECUTE [{0}].[DatabaseRebuildIndexes]", Type);
			}
		}

		private sealed class MyResult : Result
		{
			/// <summary>
			/// The base is always given true. The flags below decide the outcome.
			/// </summary>
			public MyResult(Task parent, bool success)
				 : base(parent, true)
			{
				IsInformation = false;

				foreach (var index in ((DatabaseIndexing)Parent)._indexes)
				{
					// If any job is running, the result is information only, and the success and
					// repair flags are left as the base set them.
					if (index.JobStatus != SqlAgent.JobStatus.Running) continue;

					IsInformation = true;
					break;
				}

				if (!IsInformation)
				{
					IsSuccess = success;
					IsWarning = !success;
					CanRepair = IsWarning;
				}

				// Repair is offered only for this task, never through repair-all.
				CanRepairAll = false;
				Initialize();
			}

			public override void GenerateView(IDataView view)
			{
				base.GenerateView(view);
				var parent = Parent as DatabaseIndexing;

				// The checks run in this order: agent not found, then agent error, then the normal
				// report. The first two return early.
				if (parent._agentNotFound)
				{
					view
						 .CreateText(SourceCode.Configuration.Checklist.Properties.Resources.Line1Warning)
						 .ForeColor = Color.OrangeRed;
					view.CreateText(String.Format(TaskResources.dbi_agent_not_found, parent._notRunnigAgents[0]));
					return;
				}

				if (parent._agentError)
				{
					view
						 .CreateText(SourceCode.Configuration.Checklist.Properties.Resources.Line1Warning)
						 .ForeColor = Color.OrangeRed;
					view.CreateText(TaskResources.dbi_agent_error);

					foreach (var index in parent._indexes)
					{
						view.CreateText(String.Format(TaskResources.dbi_missing_indexes_append, index.GetRepairScript().Replace("EXECUTE ", string.Empty)));
					}
					// Repair stays available so the user can retry starting the agents.
					CanRepair = true;
					return;
				}
				if (!IsInformation)
				{
					if (IsSuccess)
					{
						view.CreateText(SourceCode.Configuration.Checklist.Properties.Resources.Line1Pass).ForeColor = Color.Green;
						view.CreateText(TaskResources.dbi_no_missing_indexes);
					}
					else
					{
						view
							 .CreateText(SourceCode.Configuration.Checklist.Properties.Resources.Line1Warning)
							 .ForeColor = Color.OrangeRed;
						view.CreateText(TaskResources.dbi_repair_start);
						view.CreateText(TaskResources.dbi_running_indexes_server_warning);
						CanRepair = true;
					}
				}
				else
				{
					view.CreateText(SourceCode.Configuration.Checklist.Properties.Resources.Line1Information).ForeColor = Color.Blue;
				}

				var correct = new List<DBIndex>();
				var incorrect = new List<DBIndex>();

				// Sorts the databases by whether any index is missing.
				foreach (var index in parent._indexes)
				{
					if (index.MissingIndexes.Count == 0)
					{
						correct.Add(index);
						continue;
					}
					incorrect.Add(index);
				}

				if (correct.Count > 0)
				{
					view.CreateText(TaskResources.dbi_no_missing_indexes_2);
					foreach (var index in correct)
					{
						view.CreateText(String.Format(TaskResources.dbi_missing_indexes_append, index.DbName));
					}
				}

				if (incorrect.Count > 0)
				{
					view.CreateText();
					view.CreateText(parent._unrun ? TaskResources.dbi_missing_indexes_first_run : TaskResources.dbi_missing_indexes);

					foreach (var index in incorrect)
					{
						view.CreateText(String.Format(TaskResources.dbi_no_missing_indexes_append, index.DbName, index.MissingIndexes.Count));

					}

					view.CreateText();
					view.CreateText(TaskResources.dbi_running_indexes_warning);
				}

				// Listed last, after any index report.
				if (parent._notRunnigAgents.Count > 0)
				{
					view.CreateText();
					view.CreateText("The following SQL agent(s) are not running:");
					foreach (var agent in parent._notRunnigAgents)
					{
						view.CreateText(agent).ForeColor = Color.OrangeRed;
					}
				}
			}
		}
	}
}
