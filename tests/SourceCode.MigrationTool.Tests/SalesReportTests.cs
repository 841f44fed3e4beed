/*
 * Runs K2SalesReportGenerate.exe under mono in a fresh temporary folder, feeds the connection
 * string on standard input, and checks the console output and the files left behind. Run owns the
 * process and its pipes, NewFolder gives each test a working folder of its own, and each test
 * deletes that folder at its end.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SourceCode.MigrationTool.Tests
{
    /// <summary>
    /// The sales report program started as the README starts it, in a working folder of its own,
    /// answering its connection string prompt. No SQL Server listens on this machine, so a run
    /// goes up to opening the connection.
    /// </summary>
    public class SalesReportTests
    {
        /// <summary>
        /// Port 1 on the loopback address and a two-second connect timeout make the open fail
        /// quickly with a SqlException.
        /// </summary>
        private const string Connection = "Server=127.0.0.1,1;Database=K2;User Id=report;Password=report;Connect Timeout=2";

        private static string Run(string folder, string arguments)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "K2SalesReportGenerate.exe") + "\" " + arguments)
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (var program = Process.Start(start))
            {
                program.StandardInput.WriteLine(Connection);
                // The empty line, together with the closed input, lets any later prompt finish its
                // read instead of blocking the run.
                program.StandardInput.WriteLine();
                program.StandardInput.Close();
                // Reading all output before waiting stops a full output pipe from stalling the
                // program.
                string output = program.StandardOutput.ReadToEnd();
                // Fails the test if the program has not exited within a minute.
                Assert.True(program.WaitForExit(60000));
                return output;
            }
        }

        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "salesreport-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void QueryFileIsKeptForTheReportAndRunUpToTheDatabase()
        {
            string folder = NewFolder();
            File.WriteAllText(Path.Combine(folder, "licences.sql"), "SELECT COUNT(*) AS [Users] FROM [Identity].[Identity] WHERE @ShowUsers = 0");

            // The query file's name as the only argument makes the report use that query.
            string output = Run(folder, "licences.sql");

            Assert.Contains("Enter SQL connection string", output);
            Assert.Contains("An error occurred: System.Data.SqlClient.SqlException", output);
            Assert.EndsWith("Press any key to exit..." + Environment.NewLine, output);
            // The query is copied for the zip before the connection opens; a failed run zips nothing.
            Assert.Equal(File.ReadAllText(Path.Combine(folder, "licences.sql")), File.ReadAllText(Path.Combine(folder, "CustomQuery.sql")));
            Assert.False(File.Exists(Path.Combine(folder, "K2EnvReport.zip")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void WithoutAQueryFileTheShippedReportRuns()
        {
            string folder = NewFolder();

            // Only the flag is given and no query file is named, so the output must not report a
            // missing file.
            string output = Run(folder, "/showusers");

            Assert.Contains("ShowUsers flag is set to: True", output);
            Assert.Contains("An error occurred: System.Data.SqlClient.SqlException", output);
            Assert.DoesNotContain("not found", output);
            // Without a query file, no CustomQuery.sql copy is made.
            Assert.False(File.Exists(Path.Combine(folder, "CustomQuery.sql")));
            Directory.Delete(folder, true);
        }
    }
}
