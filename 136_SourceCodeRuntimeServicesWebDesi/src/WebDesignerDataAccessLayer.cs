/*
 * Reads and writes web designer process records through stored procedures in the "WebDesignerDB"
 * database. Each public method builds a fresh Dac from the shared provider, runs one procedure
 * with name/value parameter pairs, and disposes the Dac before returning. Results come back either
 * as a single scalar or by reading rows from a reader.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.Data;
using SourceCode.Data.Sql;
using SourceCode.Text.RegularExpressions;

namespace SourceCode.Runtime.Services.WebDesigner
{
    public class WebDesignerDataAccessLayer : IWebDesignerDataService
    {
        /// <summary>
        /// Set once in a constructor and shared by every Dac this instance creates.
        /// </summary>
        private IDataAccessProvider _provider;
        private const string _webDesignerflowDB = "WebDesignerDB";

        /// <summary>
        /// Falls back to the default SQL provider when none is supplied.
        /// </summary>
        public WebDesignerDataAccessLayer()
        {
            _provider = SqlDataAccessProvider.Default;
        }
        public WebDesignerDataAccessLayer(IDataAccessProvider provider)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");
            _provider = provider;
        }

        /// <summary>
        /// Every call returns a new Dac bound to the same database name; callers own it and wrap it
        /// in using.
        /// </summary>
        private Dac CreateDac()
        {
            return new Dac(_provider, _webDesignerflowDB);
        }

        /// <summary>
        /// Passes the arguments as named procedure parameters and returns the procedure's scalar
        /// result as a long.
        /// </summary>
        public long SaveProcess(string processName, string processId, string userName, string status, string listType, string processXml)
        {
            using (var dac = CreateDac())
            {
                return dac.ExecuteScalar<long>("[Designer].[ProcessSaveXML]",
                    "UserName", userName,
                    "ProcessId", processId,
                    "ProcessName", processName,
                    "ProcessXml", processXml,
                    "Status", status,
                    "ListType", listType);
            }
        }

        public string GetLatestDeployedProcessXMlByProcessName(string processName, out string listType)
        {
            // Assigned first so the out parameter holds an empty string when no row is found.
            listType = string.Empty;

            using (var dac = CreateDac())
            {
                using (var rdr = dac.ExecuteReader("[Designer].[ProcessGetLatestDeployedXMLByName]",
                    "ProcessName", processName))
                {
                    // Only the first row is read: column 0 holds the XML returned and column 1 the
                    // list type.
                    if (rdr.Read())
                    {
                        listType = rdr.GetString(1);
                        return rdr.GetString(0);
                    }
                }
            }
            // An empty string, not null, signals that no deployed process matched.
            return string.Empty;
        }

        /// <summary>
        /// The process name is passed under the parameter name "Like" and the scalar result is
        /// returned as a long.
        /// </summary>
        public long GetLatestDeployedProcessByProcessName(string processName)
        {
            using (var dac = CreateDac())
            {
                return dac.ExecuteScalar<long>("[Designer].[ProcessGetDeployedProcessesIDByName]",
                    "Like", processName);
            }
        }

        public string GetLatestDeployedProcessById(int id)
        {
            using (var dac = CreateDac())
            {
                return dac.ExecuteScalar<string>("[Designer].[ProcessGetDeployedProcessesByID]",
                    "Id", id);
            }
        }

        /// <summary>
        /// Because this is an iterator, the Dac and reader are opened only once enumeration starts
        /// and stay open until it finishes or the enumerator is disposed; enumerating twice runs
        /// the procedure twice.
        /// </summary>
        public IEnumerable<string> GetLatestDeployedProcessesByWildcardName(string wildcard)
        {
            using (var dac = CreateDac())
            {
                // The caller's wildcard is converted to a SQL LIKE pattern with explicit wildcard
                // handling before it is sent.
                using (var reader = dac.ExecuteReader("[Designer].[ProcessGetDeployedProcesses]",
                    "Like", Wildcard.WildcardToSqlLike(wildcard, WildcardOptions.ExplicitWildcard)))
                {
                    while (reader.Read())
                    {
                        yield return reader.GetString(0);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the SmartObject guid and returns the procedure's scalar result as a string.
        /// </summary>
        public string ProcessIsSmartObjectLinkedIgnoreScope(Guid smartObjectGuid)
        {
            using (var dac = CreateDac())
            {
                return dac.ExecuteScalar<string>("[Designer].[ProcessIsSmartObjectLinkedIgnoreScope]",
                    "SmartObjectId", smartObjectGuid);
            }
        }
    }
}
