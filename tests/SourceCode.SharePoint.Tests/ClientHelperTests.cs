/*
 * Checks the client library's helpers with xUnit facts: CAML queries built from plan fields, how
 * negated filters are translated, the paging start position, recurrence end dates under two
 * cultures, URL joining, role filter expressions and connection pooling. Each fact builds its
 * inputs directly, calls one helper, and compares the resulting string, XML or object identity.
 * The recurrence fact changes the thread culture and restores it in a finally block. The pool fact
 * runs its contexts on new threads and joins them before asserting, so no fact leaves state behind
 * for the next.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SharePoint15.Client.Shared;
using SourceCode.SharePoint15.Client.Shared.Paging;
using SourceCode.SharePoint15.Client.Shared.RecurrenceDates;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.Web.Utilities;
using Xunit;

namespace SourceCode.SharePoint.Tests
{
    /// <summary>
    /// The client library's query, paging, recurrence and address helpers, and its connection pool.
    /// </summary>
    public class ClientHelperTests
    {
        [Fact]
        public void ListQueryGivesEachFieldItsOwnComparisonAndStaysWellFormed()
        {
            // The plan has no context; the fact relies on CreateCamlQuery reading only PlanData.
            var plan = new ClientExecutionPlanContext(null, null);
            plan.PlanData.List = null;
            plan.PlanData.RecursiveAll = false;
            plan.PlanData.ListBaseType = Microsoft.SharePoint.Client.BaseType.GenericList;
            // The expected Where holds three comparisons for four fields. The trailing asterisk on
            // Title becomes BeginsWith, the null Notes value yields no comparison, and Status and
            // AssignedTo each become Eq.
            plan.PlanData.QueryFields = new List<RuntimeField>
            {
                new RuntimeField("Title", "Text", "abc*"),
                new RuntimeField("Notes", "Note", null),
                new RuntimeField("Status", "Text", "Open"),
                new RuntimeField("AssignedTo", "User", "7"),
            };

            // Parsing the ViewXml also proves the generated CAML is well-formed, and Single
            // demands exactly one Where element.
            var where = XElement.Parse(CamlQueryFunctions.CreateCamlQuery(plan).ViewXml).Descendants("Where").Single();

            // The parent of each FieldRef, in document order, names that field's operator.
            Assert.Equal(new[] { "BeginsWith", "Eq", "Eq" }, where.Descendants("FieldRef").Select(f => f.Parent.Name.LocalName));
            // The last comparison belongs to the User field, which must match by lookup id rather
            // than by display text.
            Assert.Equal("true", (string)where.Descendants("FieldRef").Last().Attribute("LookupId"));
        }

        [Fact]
        public void NegatedFiltersKeepTheBoundOrAreNotSupported()
        {
            var count = new PropertyExpression("Count", PropertyType.Number);
            // Not over LessThan must turn into the opposite bound, Geq. Not over an And has no
            // single operator to invert into, so it must come back as the text NotSupported.
            var notLess = new Not(new LessThan(count, new ValueExpression(5, PropertyType.Number)));
            var notAnd = new Not(new And(new Equals(count, new ValueExpression(1, PropertyType.Number)), new Equals(count, new ValueExpression(2, PropertyType.Number))));

            // Only the opening element is checked, so the field and value markup inside it may
            // vary.
            Assert.StartsWith("<Geq>", new CamlFilters(new CAMLLogicalFilter(notLess, new List<RuntimeField>())).GetCamlQueryFilter());
            Assert.Equal("NotSupported", new CamlFilters(new CAMLLogicalFilter(notAnd, new List<RuntimeField>())).GetCamlQueryFilter());
        }

        [Fact]
        public void PageStartsJustBeforeItsFirstItemUpToTheLastItem()
        {
            // Positions 1 to 11 map to item ids 101 to 111.
            var index = new PagingIndex { ItemPositionIndex = Enumerable.Range(1, 11).ToDictionary(i => (uint)i, i => (uint)i + 100) };

            // Page 2 of size 10 covers positions 11 to 20. Its start vector sits one position
            // earlier, at 10, whose id is 110.
            PagingStartingVector.CalculatePagingStartIdPosition(2, 10, ref index);

            Assert.Equal(110u, index.PagingStartingVector.PagingIdStartingPosition);
        }

        [Fact]
        public void RecurrenceEndDatesFollowTheInterval()
        {
            // The culture is saved because the weekly calculation follows the culture's first day
            // of the week, and the thread may run other facts afterwards.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                // Every second week on Monday and Wednesday from Monday 3 June 2024: 3, 5, 17 and 19 June.
                var weekly = new WeeklyRecurrenceSettings(new DateTime(2024, 6, 3), 4, 2, new ChosenDayOfWeekValues { Monday = true, Wednesday = true });
                // The second argument counts occurrences and the third is the interval in weeks,
                // so the end date is the fourth occurrence.
                Assert.Equal(new DateTime(2024, 6, 19), weekly.GetRecurrenceEndDate());
                // Weeks from Monday: every second week on Saturday from 3 June 2024 gives 8 and 22 June.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
                // With weeks starting on Monday, the starting Monday shares a week with the
                // following Saturday, so that Saturday is the first of the two occurrences.
                var saturdays = new WeeklyRecurrenceSettings(new DateTime(2024, 6, 3), 2, 2, new ChosenDayOfWeekValues { Saturday = true });
                Assert.Equal(new DateTime(2024, 6, 22), saturdays.GetRecurrenceEndDate());
            }
            finally
            {
                // Restored even when an assertion throws, so later facts see the original culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }

            // Every second year on 5 March from June 2024: 2025, 2027 and 2029.
            var yearly = new YearlyRecurrenceSettings(new DateTime(2024, 6, 1), 3, 2, 5, 3);
            // The start date is already past the chosen day in its own year, so the first of the
            // three occurrences falls in the following year.
            Assert.Equal(new DateTime(2029, 3, 5), yearly.GetRecurrenceEndDate());
            // The second Tuesday of November, every third year, from that very day at noon.
            var custom = new YearlyRecurrenceSettings(new DateTime(2024, 11, 12, 12, 0, 0), 2, 3, SpecificDateNumericPosition.Second, SpecificDateDayOfWeek.Tuesday, SpecificDateMonthOfYear.November);
            // A start on the matching day counts as the first of the two occurrences, and the end
            // date comes back at midnight even though the start is at noon.
            Assert.Equal(new DateTime(2027, 11, 9), custom.GetRecurrenceEndDate());
        }

        [Fact]
        public void CombineRemovesOnlyTheOverlapAndKeepsASinglePart()
        {
            // The last segment of the base, docs, equals the first segment of the relative part,
            // so one copy is dropped. The trailing docs stays because only the overlap at the join
            // is removed.
            Assert.Equal("http://server/site/docs/folder/docs", UrlFunctions.Combine("http://server/site/docs", "docs/folder/docs"));
            // With a single part, only the trailing slash is trimmed.
            Assert.Equal("http://server/site", UrlFunctions.Combine("http://server/site/"));
        }

        [Fact]
        public void RoleFilterOnOrderAndNameFiltersOnOrder()
        {
            // The expected expression keeps only the Order equality, so the Name condition adds
            // nothing to the built filter.
            var filter = RoleFunctions.BuildGroupBinaryExpressionForQueryFields(new List<QueryField> { new QueryField("Order", 1), new QueryField("Name", "Read") });

            Assert.Equal("(Parameter Expression.Order == 1)", filter.ToString());
        }

        [Fact]
        public void APooledConnectionServesOnlyItsPasswordAndOneUserAtATime()
        {
            const string url = "http://localhost/sites/team";
            // Same URL and user, but two different passwords.
            using (var right = new Context(url, @"team\ann", K2SecureString.FromString("right"), 10000))
            using (var wrong = new Context(url, @"team\ann", K2SecureString.FromString("wrong"), 10000))
            {
                // Each password gets its own ClientContext, so a pooled connection is never handed
                // to a different password.
                Assert.NotSame(right.ClientContext, wrong.ClientContext);
            }

            // On fresh threads, so that the first Context takes a pool of its own and hands it on
            // when disposed while the second still uses its connection.
            Microsoft.SharePoint.Client.ClientContext inUse = null, other = null;
            OnNewThread(() =>
            {
                var first = new Context(url, 10000);
                var second = new Context(url, 10000);
                // first is disposed while second still holds its connection.
                first.Dispose();
                // The Context on the inner thread must not receive second's connection, because
                // second is still using it.
                OnNewThread(() => { using (var context = new Context(url, 10000)) other = context.ClientContext; });
                // Captured before second is disposed, so the comparison sees the connection that
                // was in use.
                inUse = second.ClientContext;
                second.Dispose();
            });

            Assert.NotSame(inUse, other);
        }

        /// <summary>
        /// Blocks until start finishes, so captured variables are set before the caller reads them,
        /// and each call begins with fresh per-thread state.
        /// </summary>
        private static void OnNewThread(ThreadStart start)
        {
            var thread = new Thread(start);
            thread.Start();
            thread.Join();
        }
    }
}
