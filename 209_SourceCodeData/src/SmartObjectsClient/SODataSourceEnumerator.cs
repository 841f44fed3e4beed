using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Data.SmartObjectsClient
{
	/// <summary>Provides a mechanism for enumerating all available instances of the SourceCode.SmartObjects.Clients..</summary>
	/// <remarks>
	/// <para>The <see cref="SODataSourceEnumerator">SODataSourceEnumerator</see> class exposes the <see cref="SODataSourceEnumerator.GetDataSources">GetDataSources</see> method to return information about available database servers to which the user has access. You can use this enumerated list to populate the list of available servers and databases.</para>
	/// </remarks>
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	public sealed class SODataSourceEnumerator : DbDataSourceEnumerator
	{
		/// <summary>The single instance of the enumerator.</summary>
		public static readonly SODataSourceEnumerator Instance = new SODataSourceEnumerator();

		/// <summary>
		/// Private, so Instance is the only instance.
		/// </summary>
		private SODataSourceEnumerator()
		{ }

		/// <summary>Retrieves a DataTable containing information about the SmartObject Server instances that are available on the network.</summary>
		/// <returns>A DataTable containing information about the SmartObject Server instances that can be seen by a data source enumerator.</returns>
		public override DataTable GetDataSources()
		{
			DataTable dataTable = new DataTable("DataSources");

			dataTable.Locale = CultureInfo.CurrentCulture;

			// ServerName is the primary key, so each host appears once even if it answers on both
			// ports.
			DataColumn[] serverName = new DataColumn[] { dataTable.Columns.Add("ServerName", typeof(string)) };

			dataTable.Columns.Add("InstanceName", typeof(string));
			dataTable.Columns.Add("IsClustered", typeof(string));
			dataTable.Columns.Add("Version", typeof(string));
			dataTable.Columns.Add("FactoryName", typeof(string));
			dataTable.Columns.Add("PortNumber", typeof(string));

			dataTable.PrimaryKey = serverName;

			List<string> servers = new List<string>();

			// Probes two ports with a 1000 timeout each. The same host may answer on both, so
			// duplicates are dropped here.
			foreach (string server in DiscoverHost.Seek(49599, 1000))
			{
				if (!servers.Contains(server))
				{
					servers.Add(server);
				}
			}

			foreach (string server in DiscoverHost.Seek(49600, 1000))
			{
				if (!servers.Contains(server))
				{
					servers.Add(server);
				}
			}

			if ((servers != null) && (servers.Count > 0))
			{
				servers.Sort();

				foreach (string server in servers)
				{
					// Each entry is expected as "host|port". Entries with fewer parts are skipped.
					string[] address = Regex.Split(server, @"\|");

					if (address.Length >= 2)
					{
						DataRow row = null;

						try
						{
							// A port that will not parse or a host that will not connect is caught
							// below, and that host is left out of the list.
							SOConnection connection = new SOConnection(address[0], int.Parse(address[1], null));

							connection.Open();

							// A host is listed only when all three server objects are present
							// after the connection opens.
							if ((connection.SOCategoryServer != null) && (connection.SOClientServer != null) && (connection.SOManagementServer != null))
							{
								row = dataTable.NewRow();
								row[0] = address[0];
								row[1] = "SmartObjects Server";
								row[2] = "No";
								row[3] = "1";
								row[4] = "SOClientFactory";
								row[5] = address[1];
							}
						}
						catch
						{
							row = null;
						}
						finally
						{
							// The sorted order means the first working entry for a host is kept;
							// later ones with the same name are not added.
							if ((row != null) && !dataTable.Rows.Contains(address[0]))
							{
								dataTable.Rows.Add(row);
							}
						}
					}
				}
			}

			// Columns are made read-only only after all rows are added; from then on, callers
			// cannot edit the values.
			foreach (DataColumn column in dataTable.Columns)
			{
				column.ReadOnly = true;
			}

			return dataTable;
		}
	}
}
