using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.ComponentModel.Composition;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Management;
using SourceCode.Text.RegularExpressions;
using SourceCode.Data;
using SourceCode.Data.Sql;
using SourceCode.Logging;

namespace SourceCode.Runtime.Services.Workflow
{
	/// <summary>Contains a collection of methods for working with the database.</summary>
	/// <remarks><note>This type is an internal part of the Runtime.Services.Data feature.</note></remarks>
	[Export(typeof(IWorkflowDataService))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class WorkflowDataAccessLayer : IWorkflowDataService
	{
		private const string _workflowServerDB = "WorkflowServerDB";
		private IDataAccessProvider _provider;

		/// <summary>Creates a new <see cref="T:SourceCode.Runtime.Services.Workflow.WorkflowDataAccessLayer" /> instance.</summary>
		public WorkflowDataAccessLayer()
		{
			_provider = SqlDataAccessProvider.Default;
		}

		/// <summary>Creates a new <see cref="T:SourceCode.Runtime.Services.Workflow.WorkflowDataAccessLayer" /> instance.</summary>
		/// <param name="provider">The data access provider.</param>
		public WorkflowDataAccessLayer(IDataAccessProvider provider)
		{
			if (provider == null) throw new ArgumentNullException("provider");
			_provider = provider;
		}

		private Dac CreateDac()
		{
			return new Dac(_provider, _workflowServerDB);
		}

		/// <summary>Searches for process sets which match the specified parameters.</summary>
		/// <param name="wildcard">The process name to include in the search.</param>
		/// <returns>A list of process sets which match the specified parameters.</returns>
		public IEnumerable<ProcessSet> SearchProcSets(string wildcard)
		{
			using (Dac dac = CreateDac())
			{
				// The wildcard is converted to a SQL LIKE pattern before it is passed to the
				// stored procedure.
				using (IDataReader rdr = dac.ExecuteReader("[Server].[mProcSearchSets]",
					"Like", Wildcard.WildcardToSqlLike(wildcard, WildcardOptions.Posix)))
				{
					while (rdr.Read())
					{
						// Description, Folder, FullName, ID, Name
						yield return PopulateProcessSet(rdr);
					}
				}
			}
		}

		/// <summary>Searches for activities which match the specified parameters.</summary>
		/// <param name="processName">The process name to include in the search.</param>
		/// <param name="activityName">The activity name to include in the search.</param>
		/// <returns>A list of activities which match the specified paramaters.</returns>
		public IEnumerable<Tuple<string, string>> SearchActivities(string processName, string activityName)
		{
			using (Dac dac = CreateDac())
			{
				using (IDataReader rdr = dac.ExecuteReader("[Server].[mProcSearchActivities]",
					"ProcessName", processName, "ActivityName", activityName))
				{
					while (rdr.Read())
					{
						// Results come in column order, two strings per row. A NULL column throws.
						yield return Tuple.Create(rdr.GetString(0), rdr.GetString(1));
					}
				}
			}
		}

		/// <summary>Searches for events which match the specified parameters.</summary>
		/// <param name="processName">The process name to include in the search.</param>
		/// <param name="eventName">The event name to include in the search.</param>
		/// <returns>A list of events which match the specified paramaters.</returns>
		public IEnumerable<Tuple<string, string, string>> SearchEvents(string processName, string eventName)
		{
			using (Dac dac = CreateDac())
			{
				using (IDataReader rdr = dac.ExecuteReader("[Server].[mProcSearchEvents]",
					"ProcessName", processName, "EventName", eventName))
				{
					while (rdr.Read())
					{
						yield return Tuple.Create(rdr.GetString(0), rdr.GetString(1), rdr.GetString(2));
					}
				}
			}
		}

		/// <summary>Gets the process source.</summary>
		/// <param name="procSetFullName">The Process Set FullName.</param>
		public byte[] GetProcessSource(string procSetFullName)
		{
			using (var dac = CreateDac())
			{
				// A null stream means no default source exists, and the method then returns null
				// rather than an empty array.
				using (var stream = dac.ExecuteStream("[Server].[mProcessSourceGetDefault]", "ProcessFullName", procSetFullName))
				{
					if (stream != null)
					{
						using (var memStream = new MemoryStream())
						{
							stream.CopyTo(memStream);
							return memStream.ToArray();
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Column order: 0 Description, 1 Folder, 2 FullName, 3 ProcSetID, 4 Name, 5 ProcID, 6
		/// StringTable. Any NULL in these columns throws.
		/// </summary>
		internal static ProcessSet PopulateProcessSet(IDataReader rdr)
		{
			return new ProcessSet
			{
				Name = rdr.GetString(4),
				FullName = rdr.GetString(2),
				Folder = rdr.GetString(1),
				Description = rdr.GetString(0),

				ProcSetID = rdr.GetInt32(3),
				ProcID = rdr.GetInt32(5),

				StringTable = rdr.GetString(6)
			};
		}
	} // WorkflowDataAccessLayer
}
