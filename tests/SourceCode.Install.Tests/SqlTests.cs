/*
 * Runs SQL helpers against a port where nothing listens. Each helper builds its script, logs it
 * where it does so, and then fails at the connection. The tests check the built SQL text in
 * scratch.Logger, the recorded DBQuery.LastException, a snapshot copy of a transactional script,
 * and the parsing of machine variable XML.
 */
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using SourceCode.Install.Logging;
using SourceCode.Install.SQL;
using Xunit;

namespace SourceCode.Install.Tests
{
    /// <summary>
    /// No SQL Server runs here: each step builds its script and runs it up to the connection, which is refused.
    /// </summary>
    public class SqlTests
    {
        // A local port nothing listens on.
        const string NoServer = "Data Source=127.0.0.1,1;Initial Catalog=K2;Integrated Security=False;User ID=sa;Password=x;Connect Timeout=2";

        [Fact]
        public void SavingAnInstallVariableBuildsItsUpsertAndStopsAtTheConnection()
        {
            using (var scratch = new Scratch())
            {
                // The value's apostrophe is doubled inside an N'' literal. A single "Logged
                // Special: Query: " line holds both the UPDATE and the INSERT of the upsert,
                // logged before the connection fails.
                DatabaseVariableHelper.UpdateHostserverDb("[SITE_OWNER]", "O'Brien", NoServer);

                var query = scratch.Logger.LogList.Single(l => l.StartsWith("Logged Special: Query: "));
                Assert.Contains("UPDATE [Configuration] SET [VariableValue] =  N'O''Brien' WHERE [VariableToken] = '[SITE_OWNER]'", query);
                Assert.Contains("INSERT INTO [Configuration]([VariableToken],[VariableValue])VALUES ('[SITE_OWNER]',N'O''Brien')", query);
                Assert.NotNull(DBQuery.LastException);
            }
        }

        [Fact]
        public void AnUnreadableMachineBlockIsNotOverwritten()
        {
            using (var scratch = new Scratch())
            {
                // For this token, the helper must first read data from the server; when that read
                // fails, it throws, and no UPDATE is ever built.
                Assert.ThrowsAny<System.Exception>(() => DatabaseVariableHelper.UpdateHostserverDb("[PRIMARY_WORKSPACE]", "x", NoServer));

                Assert.DoesNotContain(scratch.Logger.LogList, l => l.Contains("UPDATE [Configuration]"));
            }
        }

        [Fact]
        public void TransactionalScriptKeepsASnapshotBesideTheLogAndFails()
        {
            using (var scratch = new Scratch())
            {
                var trace = new InstallTrace(scratch.Folder);
                Log.ReInstantiate(trace);
                var script = Path.Combine(scratch.Folder, "Upgrade.sql");
                // The script is written as UTF-16 with a trailing GO.
                File.WriteAllText(script, "CREATE TABLE [T] ([Id] INT)\nGO\n", System.Text.Encoding.Unicode);

                // The refused connection makes the call return false.
                Assert.False(DBQuery.ExecuteTransactionalScript(script, NoServer, 0));

                // A copy of the script, with the same text, is placed in a Snapshots folder under
                // the trace folder.
                Assert.Equal("CREATE TABLE [T] ([Id] INT)\nGO\n", File.ReadAllText(Path.Combine(scratch.Folder, @"Snapshots\Upgrade.sql")));
                Assert.NotNull(DBQuery.LastException);
                trace.Finish();
            }
        }

        [Fact]
        public void ParameterisedQueriesThrowOnlyWhenAsked()
        {
            using (new Scratch())
            {
                var parameter = new SqlParameter("@name", "dbo");

                // With the throw flag false, the failed query yields an empty result; with it
                // true, the same failure is thrown.
                Assert.Empty(DBQuery.RunQuery("SELECT 1 WHERE @name = 'dbo'", NoServer, 0, false, CommandType.Text, parameter));
                Assert.ThrowsAny<System.Exception>(() => DBQuery.RunQuery("SELECT 1 WHERE @name = 'dbo'", NoServer, 0, true, CommandType.Text, parameter));
            }
        }

        [Fact]
        public void TokensWithoutBracketsAreNotSaved()
        {
            using (var scratch = new Scratch())
            {
                // A token not wrapped in brackets is rejected before any query is built or logged.
                DatabaseVariableHelper.UpdateHostserverDb("SITE_OWNER", "x", NoServer);

                Assert.DoesNotContain(scratch.Logger.LogList, l => l.Contains("Query:"));
            }
        }

        [Fact]
        public void MachineVariablesAreReadFromTheirXml()
        {
            using (new Scratch())
            {
                // The middle Var has no Name and is skipped; the others convert to "Name: Value"
                // strings, in document order.
                var variables = DatabaseVariableHelper.GetXmlVariables("<Vars><Var Name=\"[A]\" Value=\"1\" /><Var /><Var Name=\"[B]\" Value=\"2\" /></Vars>");

                Assert.Equal(new[] { "[A]: 1", "[B]: 2" }, variables.ConvertAll(v => v.ToString()));
            }
        }
    }
}
