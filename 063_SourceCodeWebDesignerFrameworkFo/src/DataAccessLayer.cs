/*
 * Reads and updates wizard (process event) restriction records through stored procedures in the
 * Designer schema of the database named by the constant. Each method makes its own Dac from the
 * injected provider and disposes it when the operation ends. Reader methods map rows by column
 * name into ProcessWizardExtended or ProcessWizardUser objects. GetWizards and GetAllWizards are
 * lazy iterators, so their connection stays open while the caller enumerates. The user queries are
 * read into lists before their reader closes.
 */
using SourceCode.Data;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.WebDesigner.Framework.Forms
{
    using System;

    [Serializable]
    internal class DataAccessLayer
	{
        /// <summary>
        /// Database name passed to every Dac this class creates.
        /// </summary>
        const string _webDesignerDb = "WebDesignerDB";
        IDataAccessProvider _provider;

        
        /// <summary>
        /// Uses the default SQL provider when none is supplied.
        /// </summary>
        public DataAccessLayer()
            : this(SourceCode.Data.Sql.SqlDataAccessProvider.Default)
        {
        }
        public DataAccessLayer(IDataAccessProvider provider)
        {
            if(provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }
            this._provider = provider;
        }

        /// <summary>
        /// A new Dac is created per call; every caller wraps it in using, so no connection outlives
        /// a single operation.
        /// </summary>
        Dac CreateDac() => new Dac(_provider, _webDesignerDb);
       
        /// <summary>
        /// The procedure's scalar result is returned as a bool, and deleteExcludedEntries is sent
        /// as the DeleteSrcNotMatched argument.
        /// </summary>
        internal bool SaveWizardRestrictionPermissions(DataTable tvp, bool deleteExcludedEntries)
		{
            if(tvp == null)
            {
                throw new ArgumentNullException(nameof(tvp));
            }

            using (Dac dac = CreateDac()) {
                SqlParameter param = new SqlParameter("@ProcessEventAccess", tvp);
                // Structured is required for ADO.NET to send the DataTable as a table-valued
                // parameter rather than a plain value.
                param.SqlDbType = SqlDbType.Structured;
                return dac.ExecuteScalar<bool>(
                    "[Designer].[SaveEventRestrictions]",
                    param,
                    "DeleteSrcNotMatched", deleteExcludedEntries);
            }
        }
        /// <summary>
        /// This is an iterator, so the procedure runs only when enumeration starts and runs again
        /// on each new enumeration. The Dac and reader stay open until the loop finishes or the
        /// enumerator is disposed.
        /// </summary>
        internal IEnumerable<ProcessWizardExtended> GetWizards(bool excluded) {
            using (Dac dac = CreateDac()) {
                using (IDataReader reader = dac.ExecuteReader(
                    "[Designer].[GetEventRestrictions]",
                    "Excluded", excluded)) {
                    while(reader.Read()) {
                        // The Type column fills Category. A NULL in any of these columns makes the
                        // typed getter throw.
                        ProcessWizardExtended item = new ProcessWizardExtended() {
                            Id = reader.GetInt32(reader.GetOrdinal("Id")),
                            Name = reader.GetString(reader.GetOrdinal("Name")),
                            Category = reader.GetString(reader.GetOrdinal("Type")),
                            Excluded = reader.GetBoolean(reader.GetOrdinal("Excluded")),
                            UserCount = reader.GetInt32(reader.GetOrdinal("UserCount"))
                        };
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Same mapping as GetWizards, but no Excluded argument is passed to the procedure.
        /// </summary>
        internal IEnumerable<ProcessWizardExtended> GetAllWizards() {
            using (Dac dac = CreateDac()) {
                using (IDataReader reader = dac.ExecuteReader(
                    "[Designer].[GetEventRestrictions]")) {
                    while(reader.Read()) {
                        ProcessWizardExtended item = new ProcessWizardExtended() {
                            Id = reader.GetInt32(reader.GetOrdinal("Id")),
                            Name = reader.GetString(reader.GetOrdinal("Name")),
                            Category = reader.GetString(reader.GetOrdinal("Type")),
                            Excluded = reader.GetBoolean(reader.GetOrdinal("Excluded")),
                            UserCount = reader.GetInt32(reader.GetOrdinal("UserCount"))
                        };
                        yield return item;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the row count reported by ExecuteNonQuery.
        /// </summary>
        internal int UpdateWizardRestrictionStatus(int id, bool exclude)
        {
            using (Dac dac = CreateDac())
            {
                return dac.ExecuteNonQuery(
                    "[Designer].[UpdateEventRestrictionStatus]",
                    "ProcessEventId", id,
                    "Exclude", exclude);
            }
        }
        internal int DeleteEventRestrictionUser(int id, string fqn)
        {
            // Empty or whitespace names are rejected as well as null, all with
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(fqn))
            {
                throw new ArgumentNullException(nameof(fqn));
            }
            using (Dac dac = CreateDac())
            {
                return dac.ExecuteNonQuery(
                    "[Designer].[DeleteEventRestrictionUser]",
                    "ProcessEventId", id,
                    "UserName", fqn);
            }
        }

        internal IEnumerable<ProcessWizardUser> GetWizardUsers(int id) {
            using (Dac dac = CreateDac()) {
                using (IDataReader reader = dac.ExecuteReader(
                    "[Designer].[GetEventRestrictionUsers]",
                    "Id", id)) {
                    // ToList drains the lazy iterator while the reader is still open. Returning
                    // the iterator itself would leave it reading after the using blocks had
                    // disposed the reader.
                    return GetWizardUsersFromDataReader(reader).ToList();
                }
            }
        }
        internal IEnumerable<ProcessWizardUser> GetAllWizardUsers() {
            // The wizards are read in full first so their connection is closed before each
            // wizard's users are read.
            return GetAllWizards().ToList()
                .SelectMany(wizard => GetWizardUsers(wizard.Id))
                .ToList();
        }

        /// <summary>
        /// The caller owns the reader and must dispose it. Being an iterator, the null check runs
        /// on the first MoveNext, not when the method is called.
        /// </summary>
        IEnumerable<ProcessWizardUser> GetWizardUsersFromDataReader(IDataReader reader) {
            if(reader == null) {
                throw new ArgumentNullException(nameof(reader));
            }
            while(reader.Read()) {
                ProcessWizardUser item = new ProcessWizardUser() {
                    Id = reader.GetInt32(reader.GetOrdinal("Id")),
                    Name = reader.GetString(reader.GetOrdinal("Name")),
                    FQN = reader.GetString(reader.GetOrdinal("FQN")),
                    DisplayName = reader.GetString(reader.GetOrdinal("DisplayName")),
                };
                yield return item;
            }
        }

    }
}
