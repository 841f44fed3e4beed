/*
 * Covers SyncController batching against an InMemoryRepository and the identity checks
 * IdentityRepository applies before taking stored identities. The controller buffers written
 * instructions and hands the repository a page, tagged with the state set at that moment, once the
 * page size given as its last constructor argument is reached; FlushSyncStateAsync sends the state
 * on its own. IsValidIdentity and TryParseFQN are called directly on built provider, instance and
 * identity objects.
 */
using System;
using System.Linq;
using System.Threading;
using SourceCode.Sync.Enums;
using SourceCode.Sync.Identity;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Repository;
using SourceCode.Sync.Storage.Sql.Models;
using SourceCode.Sync.Storage.Sql.Repositories;
using Xunit;
using StoredIdentity = SourceCode.Sync.Storage.Sql.Models.Identity;

namespace SourceCode.Sync.Tests
{
    public class SyncRulesTests
    {
        [Fact]
        public void TheControllerHandsAPageToItsRepositoryOnceItIsFullAndTheStateOnItsOwn()
        {
            var repository = new InMemoryRepository();
            // The last argument, 2, is the page size: the first write stays buffered and the
            // second fills the page.
            var controller = new SyncController("Denallix", Enums.ProviderType.AD, "denallix.com", null, repository, 2);
            controller.SetState("delta-1");

            controller.WriteAsync(new IdentityInstruction(SyncKey.Create("sue"), "sue"), CancellationToken.None).GetAwaiter().GetResult();
            Assert.Empty(repository.Pages);
            controller.WriteAsync(new IdentityInstruction(SyncKey.Create("bob"), "bob"), CancellationToken.None).GetAwaiter().GetResult();
            var page = Assert.Single(repository.Pages);
            Assert.Equal(new[] { "sue", "bob" }, page.Instructions.Select(i => i.Key.StringValue));
            // The page carries the state in effect when it filled, so a stored page and its delta
            // position travel together.
            Assert.Equal("delta-1", page.State);

            controller.SetState("delta-2");
            // The newer state is stored on its own and read from SyncState, not from a page.
            controller.FlushSyncStateAsync(CancellationToken.None).GetAwaiter().GetResult();
            Assert.Equal("delta-2", repository.SyncState);
        }

        [Fact]
        public void EachFullPageReachesTheRepositoryWithItsOwnInstructions()
        {
            var repository = new InMemoryRepository();
            // With a page size of 1 every write fills a page by itself.
            var controller = new SyncController("Denallix", Enums.ProviderType.AD, "denallix.com", null, repository, 1);

            controller.WriteAsync(new IdentityInstruction(SyncKey.Create("sue"), "sue"), CancellationToken.None).GetAwaiter().GetResult();
            controller.WriteAsync(new IdentityInstruction(SyncKey.Create("bob"), "bob"), CancellationToken.None).GetAwaiter().GetResult();

            // Keys are sorted before comparing, so pages may arrive in either order, but each must
            // hold exactly its own single instruction.
            Assert.Equal(new[] { "bob", "sue" }, repository.Pages.Select(p => p.Instructions.Single().Key.StringValue).OrderBy(k => k));
        }

        [Fact]
        public void TheIdentityETLTakesOnlyIdentitiesOfEnabledProvidersWithAUsableName()
        {
            var repository = new IdentityRepository(Guid.NewGuid(), "Data Source=127.0.0.1;Initial Catalog=K2;Integrated Security=True");
            var provider = new Provider { Name = "Denallix", Enabled = true, Type = new Storage.Sql.Models.ProviderType { Type = "AD" } };
            var instance = new ProviderInstance { Name = "DENALLIX", Enabled = true, Provider = provider };
            // The name part has a leading backslash and a trailing space; the expected result
            // shows both removed before the instance name and a backslash are put in front, so "\x
            // " becomes "INSTANCE\x".
            var bob = new StoredIdentity { Type = IdentityType.User, Status = IdentityStatus.Enabled, IdentifierNamePart = "\\bob " };

            Assert.True(repository.IsValidIdentity(instance, bob, out string name, out ValidationCode code, out _));
            Assert.Equal(("DENALLIX\\bob", ValidationCode.Success), (name, code));
            // The fully qualified form then puts the provider name and a colon in front, giving
            // "Provider:INSTANCE\x".
            Assert.True(repository.TryParseFQN(instance, bob.IdentifierNamePart, out string fqn));
            Assert.Equal("Denallix:DENALLIX\\bob", fqn);

            // Each case changes one thing from a valid identity: an Fsp type is a system type, a
            // status left at its default fails the status check, and a control character in the
            // name part fails the name check with a message.
            Assert.Equal(ValidationCode.SystemIdentityType, Check(repository, instance, new StoredIdentity { Type = IdentityType.Fsp, Status = IdentityStatus.Enabled, IdentifierNamePart = "x" }, out _));
            Assert.Equal(ValidationCode.IdentityStatus, Check(repository, instance, new StoredIdentity { Type = IdentityType.User, IdentifierNamePart = "x" }, out _));
            Assert.Equal(ValidationCode.IdentifierNamePart, Check(repository, instance, new StoredIdentity { Type = IdentityType.Group, Status = IdentityStatus.Enabled, IdentifierNamePart = "a\u0001b" }, out string message));
            Assert.False(string.IsNullOrEmpty(message));

            provider.Type.Type = "SharePoint";
            // The identity that passed above is refused once the provider type is SharePoint, as a
            // tenant user.
            Assert.Equal(ValidationCode.TenantUserInSharePoint, Check(repository, instance, bob, out _));
            provider.Enabled = false;
            // With the provider also disabled the code is Provider, not the SharePoint reason, so
            // the provider check comes first.
            Assert.Equal(ValidationCode.Provider, Check(repository, instance, bob, out _));
        }

        /// <summary>
        /// Requires the identity to be refused and returns only its reason code, handing the
        /// message out for tests that check it.
        /// </summary>
        private static ValidationCode Check(IdentityRepository repository, ProviderInstance instance, StoredIdentity identity, out string message)
        {
            Assert.False(repository.IsValidIdentity(instance, identity, out _, out ValidationCode code, out message));
            return code;
        }
    }
}
