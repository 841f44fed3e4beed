/*
 * Checks the setup manager's command-line switch matching, where any synonym matches
 * case-insensitively but only as a whole word. Also checks the legacy database id test, which
 * accepts exactly two ids in lowercase and rejects the uppercase form and null.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.SetupManager.Files;
using Xunit;

namespace SourceCode.SetupManager.Tests
{
    /// <summary>
    /// The setup manager's non-UI pieces in the build: its command-line switches and the legacy
    /// database check.
    /// </summary>
    public class SetupManagerTests
    {
        [Fact]
        public void ASwitchWordInAnyCaseRunsItsActionWithTheValue()
        {
            var received = new List<string>();
            var command = new Command("Logs to the given location", value => received.Add(value), "loglocation", "ll");

            Assert.True(command.MatchesInput("LL"));
            // A prefix of a synonym is not a match.
            Assert.False(command.MatchesInput("l"));
            command.Invoke(@"C:\Logs");

            Assert.Equal(new[] { @"C:\Logs" }, received);
            // GetSynonymns returns the command's other names and leaves out the one passed in.
            Assert.Equal(new[] { "loglocation" }, command.GetSynonymns("ll").ToArray());
        }

        [Theory]
        [InlineData("22943686-dd75-412f-bd61-1adf85bc2c2q", true)]
        [InlineData("33054797-dd75-412f-bd61-1adf85bc2c2q", true)]
        [InlineData("22943686-DD75-412F-BD61-1ADF85BC2C2Q", false)]
        [InlineData(null, false)]
        public void OnlyTheTwoLegacyDatabaseIdsMarkALegacyDatabase(string id, bool legacy)
        {
            Assert.Equal(legacy, LegacyDbCheck.IsLegacyDb(id));
        }
    }
}
