/*
 * Supplies DbUp with the upgrade scripts. It starts from the list built by
 * SqlSyncSchema.UpgradeEngineScripts and fills six bulk-instruction-update entries with contents
 * chosen for the target database. Over a connection managed by DbUp, it checks once whether a
 * schema named syncengine exists. It then replaces each of those entries with a new SqlScript of
 * the same name, built from one of two resources. Because the names stay fixed, DbUp's journal
 * records the same step whichever variant runs.
 */
namespace SourceCode.Identity.Storage.Sql
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    using DbUp.Engine;
    using DbUp.Engine.Transactions;

    using Properties;

    internal class ScriptProvider : IScriptProvider
    {
        public IEnumerable<SqlScript> GetScripts(IConnectionManager connectionManager)
        {
            // The getter builds a fresh list on each read, so replacing entries here does not
            // change what other callers get.
            List<SqlScript> scritps = SqlSyncSchema.UpgradeEngineScripts;

            connectionManager.ExecuteCommandsWithManagedConnection(action: (Func<IDbCommand> dbCommandFactory) =>
            {
                using (IDbCommand command = dbCommandFactory.Invoke())
                {
                    // ExecuteScalar returns null when no row matches, so result is null only when
                    // the syncengine schema is absent; that single value drives every choice
                    // below.
                    command.CommandText = "SELECT 1 FROM sys.schemas WHERE name = 'syncengine'";
                    command.CommandType = CommandType.Text;

                    object result = command.ExecuteScalar();

                    // FindIndex returns -1 for a name not in the list, and the indexer then throws
                    // ArgumentOutOfRangeException, so each name here must exactly match an entry
                    // in UpgradeEngineScripts.
                    scritps[scritps.FindIndex(match: (SqlScript s) => { return s.Name.Equals("181011120000_AlterBulkInstructionUpdate"); })] = result == null ?
                    new SqlScript("181011120000_AlterBulkInstructionUpdate", Resources._181002140000_AlterBulkInstructionUpdate) :
                    new SqlScript("181011120000_AlterBulkInstructionUpdate", Resources._181011120000_AlterBulkInstructionUpdate);

                    scritps[scritps.FindIndex(match: (SqlScript s) => { return s.Name.Equals("181022170000_AlterBulkInstructionUpdate"); })] = result == null ?
                    new SqlScript("181022170000_AlterBulkInstructionUpdate", Resources._181022170000_AlterBulkInstructionUpdate) :
                    new SqlScript("181022170000_AlterBulkInstructionUpdate", Resources._181022170000_SE_AlterBulkInstructionUpdate);

                    // From here on, the branch without the schema reuses the 181022170000 resource
                    // under each new name, while the branch with the schema takes the matching
                    // _SE_ resource.
                    scritps[scritps.FindIndex(match: (SqlScript s) => { return s.Name.Equals("181115210000_AlterBulkInstructionUpdate"); })] = result == null ?
                    new SqlScript("181115210000_AlterBulkInstructionUpdate", Resources._181022170000_AlterBulkInstructionUpdate) :
                    new SqlScript("181115210000_AlterBulkInstructionUpdate", Resources._181115210000_SE_AlterBulkInstructionUpdate);

                    scritps[scritps.FindIndex(match: (SqlScript s) => { return s.Name.Equals("181218120000_AlterBulkInstructionUpdate"); })] = result == null ?
                    new SqlScript("181218120000_AlterBulkInstructionUpdate", Resources._181022170000_AlterBulkInstructionUpdate) :
                    new SqlScript("181218120000_AlterBulkInstructionUpdate", Resources._181218120000_SE_AlterBulkInstructionUpdate);

                    scritps[scritps.FindIndex(match: (SqlScript s) => { return s.Name.Equals("190116120000_AlterBulkInstructionUpdate"); })] = result == null ?
                    new SqlScript("190116120000_AlterBulkInstructionUpdate", Resources._181022170000_AlterBulkInstructionUpdate) :
                    new SqlScript("190116120000_AlterBulkInstructionUpdate", Resources._190116120000_SE_AlterBulkInstructionUpdate);

                    scritps[scritps.FindIndex(match: (SqlScript s) => { return s.Name.Equals("190121100000_AlterBulkInstructionUpdate"); })] = result == null ?
                   new SqlScript("190121100000_AlterBulkInstructionUpdate", Resources._181022170000_AlterBulkInstructionUpdate) :
                   new SqlScript("190121100000_AlterBulkInstructionUpdate", Resources._190121100000_SE_AlterBulkInstructionUpdate);
                }
            });

            // The list is returned only after the managed-connection callback has finished, so
            // every replacement above has been made.
            return scritps;
        }
    }
}
