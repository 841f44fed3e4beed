/*
 * Covers how identity sync instructions reach SQL Server. SyncController buffers written
 * instructions and hands a full page to SqlSyncRepository; the repository's static batch builders
 * turn instruction lists into table-valued parameters on a SqlCommand, collapsing repeats for the
 * same key before rows are made. Build reads those parameters back as plain rows, so column values
 * are checked without a database.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.SqlServer.Server;
using SourceCode.Identity.Storage.Sql;
using SourceCode.Identity.Sync;
using SourceCode.Identity.Sync.Enums;
using SourceCode.Sync;
using SourceCode.Sync.Enums;
using Xunit;

namespace SourceCode.Identity.Storage.Sql.Tests
{
    public class IdentityStorageTests
    {
        private static readonly SyncKey Sue = SyncKey.Create("sue@denallix.com");
        private static readonly SyncKey Bob = SyncKey.Create("bob@denallix.com");
        private static readonly SyncKey Team = SyncKey.Create("team@denallix.com");

        [Fact]
        public async Task AFullPageOfIdentitiesGoesToTheIdentityStorageWhichStopsAtSqlServer()
        {
            // The test only expects writing a full page to this local server to fail with
            // SqlException.
            var storage = new SqlSyncRepository(Guid.NewGuid(), "Data Source=127.0.0.1;Initial Catalog=K2;Integrated Security=True");
            // The last argument is the page size: the third instruction triggers the flush.
            var controller = new SyncController("Denallix", ProviderType.AD, "denallix.com", null, storage, 3);

            await controller.WriteAsync(new IdentityInstruction(Sue, "sue", "sue", "Sue", "sue@denallix.com", IdentityType.User, IdentityStatus.Enabled), CancellationToken.None);
            await controller.WriteAsync(new IdentityInstruction(Bob, "bob", "bob", "Bob", "", "bob@denallix.com", Sue, IdentityType.User, IdentityStatus.Enabled), CancellationToken.None);
            Assert.Equal(2, controller.Instructions.Count);

            // The third instruction fills the page, which the controller hands to the storage.
            await Assert.ThrowsAsync<SqlException>(() => controller.WriteAsync(new LinkInstruction(Team, LinkType.Member, SyncOperation.MergeSet, Sue, Bob), CancellationToken.None));
            // The buffer is emptied even though the flush failed, so the failed page is not sent
            // again on the next write.
            Assert.Empty(controller.Instructions);
        }

        [Fact]
        public void IdentitiesKeepTheLastInstructionOfAKeyAndSendTheManagerInThreeStates()
        {
            var records = Build(command => SqlSyncRepository.BuildIdentityInstructionBatch(command, new List<IdentityInstruction>
            {
                new IdentityInstruction(Sue, "sue", "first", "", "", IdentityType.User, IdentityStatus.Enabled),
                new IdentityInstruction(Sue, "sue", "second", "", "", "", Bob, IdentityType.User, IdentityStatus.Disabled),
                new IdentityInstruction(Bob, "bob", "bob", "", "", "", SyncKey.Empty, IdentityType.User, IdentityStatus.Enabled),
                new IdentityInstruction(Team, "team", "team", "", "", IdentityType.Group, IdentityStatus.Enabled),
            }), "@Identities");

            // Four instructions give three rows: the two for Sue collapse to one, built from the
            // later instruction.
            Assert.Equal(3, records.Count);
            var sue = records[0];
            // Columns 4, 2, 8 and 9 hold the value "second", the Disabled status byte, Bob's key
            // string and its hash, all from Sue's later instruction.
            Assert.Equal(new object[] { "second", (byte)IdentityStatus.Disabled, Bob.StringValue, SqlSyncRepository.GenerateHash(Bob.Value) }, new[] { sue[4], sue[2], sue[8], sue[9] });
            // SyncKey.Empty clears the manager, no key leaves it as it is.
            Assert.Equal(new object[] { DBNull.Value, DBNull.Value }, new[] { records[1][8], records[1][9] });
            // An instruction built with no manager key sends an empty string and no hash, unlike
            // the DBNull pair sent for SyncKey.Empty.
            Assert.Equal(new object[] { string.Empty, DBNull.Value }, new[] { records[2][8], records[2][9] });
        }

        [Fact]
        public void ADeleteWipesWhatCameBeforeItAndIsKeptWhenTheSamePropertyOrLinkFollows()
        {
            var properties = Build(command => SqlSyncRepository.BuildPropertyInstructionBatch(command, new List<PropertyInstruction>
            {
                new PropertyInstruction(Sue, SyncOperation.MergeSet, new IdentityProperty("Title", "Clerk")),
                new PropertyInstruction(Sue, SyncOperation.DeleteSet, new IdentityProperty("Department", "Sales")),
                new PropertyInstruction(Sue, SyncOperation.MergeSet, new IdentityProperty("Department", "Finance")),
            }), "@Properties");

            // The Department delete becomes a row with an empty name and operation 2 that replaces
            // the earlier Title merge; the Department merge after it stays as its own row with
            // operation 0.
            Assert.Equal(new[] { "|2", "Department|0" }, properties.Select(r => $"{r[1]}|{r[5]}"));

            var links = Build(command => SqlSyncRepository.BuildLinkInstructionBatch(command, new List<LinkInstruction>
            {
                new LinkInstruction(Team, LinkType.Member, SyncOperation.MergeSet, Sue),
                new LinkInstruction(Team, LinkType.Member, SyncOperation.DeleteSet, Bob, Team),
            }), "@Links");

            // Sue's earlier link goes with the delete, and the group's link to itself is never sent.
            Assert.Equal(new[] { $"0|{(byte)IdentityLinkType.All}|2", $"{SqlSyncRepository.GenerateHash(Bob.Value)}|0|0" }, links.Select(r => $"{r[1]}|{r[2]}|{r[3]}"));
        }

        private static List<object[]> Build(Action<SqlCommand> build, string parameter)
        {
            using (var command = new SqlCommand())
            {
                build(command);
                // ToList runs inside the using block, so every record is read before the command
                // is disposed.
                return ((IEnumerable<SqlDataRecord>)command.Parameters[parameter].Value).Select(record =>
                {
                    var values = new object[record.FieldCount];
                    record.GetValues(values);
                    return values;
                }).ToList();
            }
        }
    }
}
