/*
 * Checks that filter expressions reject wrong operand types and counts, and that a user's own
 * version date takes priority over the shared one. It also checks that a long Guid list is split
 * into requests of at most a thousand.
 */
using System;
using System.Linq;
using SourceCode.Clients.Tests;
using SourceCode.Forms.Management.Caching;
using SourceCode.Forms.Management.Filters;
using SourceCode.Serialization;
using Xunit;

// The definition cache and the user versions are static: the tests that use them run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.Forms.Management.Tests
{
    public class RulesTests
    {
        [Fact]
        public void FilterOperandsAreCheckedForTypeAndCount()
        {
            // Assigning a number to Contains.Text throws at once, before anything is saved.
            var e = Assert.Throws<FilterException>(() => new Contains().Text = new ValueExpression(5));
            Assert.Equal("The rights filter must reference a column that represent a text value.", e.Message);

            // An Equals with one operand, as a damaged archive would hold it.
            var ax = new ArchiveX();
            // Values are written by hand in the order Expression.Create reads them, and they are
            // followed by a single ValueExpression. The Equals that results has one operand, and
            // Create rejects it.
            ax.AddInt32(3);
            ax.AddInt32((int)OperatorExpression.OperatorType.Equals);
            ax.AddInt32((int)ExpressionType.Boolean);
            ax.AddInt32(0);
            ax.AddInt32(1);
            new ValueExpression("Leave").Save(ax);
            ax.Update();
            e = Assert.Throws<FilterException>(() => Expression.Create(new ArchiveX(ax.GetBytes())));
            Assert.Equal("The rights filter has an invalid number of operands.", e.Message);
        }

        [Fact]
        public void AUsersOwnVersionWinsOverTheSharedOne()
        {
            DateTime shared = new DateTime(2021, 1, 1, 0, 0, 0, DateTimeKind.Utc), bobs = shared.AddDays(1);
            // Every call gets the same answer: two user-version entries. The first has an empty
            // name, and the second is for one user and dated a day later.
            var manager = FakeHostServer.Connect<FormsManager>((method, args) => FakeHostServer.Answer(ax =>
            {
                ax.AddInt32(2);
                ax.AddString("");
                ax.AddDateTime(shared);
                ax.AddString("K2:DENALLIX\\bob");
                ax.AddDateTime(bobs);
            }), out FakeHostServer host);

            // Expiring first drops versions left in the static cache by other tests, so this
            // test's one call is what fills it.
            Cache.ExpireUserVersions();
            // The user name is given in a different case and still matches, and the date comes
            // back in local time. specific is true because the user's own entry was found, while
            // another user falls back to the shared date.
            Assert.Equal(bobs.ToLocalTime(), Cache.GetVersion(manager, "k2:denallix\\BOB", out bool specific));
            Assert.True(specific);
            Assert.Equal(shared.ToLocalTime(), Cache.GetVersion(manager, "K2:DENALLIX\\alice", out specific));
            Assert.False(specific);
            // Both lookups are served from a single server call.
            Assert.Single(host.Calls);
        }

        [Fact]
        public void FormsAreAskedForByGuidInPagesOfAThousand()
        {
            var pages = new System.Collections.Generic.List<int>();
            var manager = FakeHostServer.Connect<FormsManager>((method, args) =>
            {
                var criteria = new Criteria();
                criteria.Load(new ArchiveX((byte[])args[1]));
                pages.Add(((Or)criteria.Filter).Operands.Count);
                return FakeHostServer.Answer(ax => { ax.AddInt32(0); ax.AddInt32(0); ax.AddInt32(0); });
            }, out FakeHostServer host);

            // 2500 Guids go out as Or filters of 1000, 1000 and 500 operands. Each answer is three
            // zero integers, read as no forms.
            Assert.Empty(manager.GetForms(Enumerable.Range(0, 2500).Select(i => Guid.NewGuid())).Forms);
            Assert.Equal(new[] { 1000, 1000, 500 }, pages);
            // An empty list makes no call, so the count stays at three.
            manager.GetForms(new Guid[0]);
            Assert.Equal(3, host.Calls.Count);
        }
    }
}
