/*
 * Tests for criteria filters that turn field, operator and value choices (given either as screen
 * text or as typed field enums) into a SQL WHERE clause, parameter declarations and parameter
 * values. Each test builds one filter kind, adds conditions in order and checks the strings and
 * dictionaries it produces. Some tests round-trip a collection through SerializeQueryCollection
 * and DeserializeQueryCollection and compare the rebuilt output with the original.
 */
using System;
using System.Collections.Generic;
using SourceCode.Workflow.Management.Criteria;
using Xunit;

namespace SourceCode.Workflow.Management.Tests
{
    public class CriteriaFilterTests
    {
        [Fact]
        public void AWorklistFilterBuiltFromScreenTextGivesItsQueryAndSurvivesBeingSaved()
        {
            var filter = new WorklistCriteriaFilter();
            filter.BuildRegularQuery("Folio", "AND", "Like", "PO-%");
            // Each condition's parameter name is its field plus its position: Folio is condition 0
            // and Status is condition 1. The screen value "Open" is expected to come back as the
            // integer 1.
            filter.BuildRegularQuery("Status", "OR", "=", "Open");
            filter.BuildOrderByQuery("Start Date", "DESC");

            // The connector shown comes from the later condition, so the first condition's "AND"
            // never appears and the two are joined by "OR".
            Assert.Equal("[PI].[Folio] LIKE @Folio0 OR [WSL].[Status] = @Status1", filter.BuildWhere());
            Assert.Equal(" @Folio0 NVARCHAR(4000), @Status1 INT ", filter.buildParameterList(true));
            Assert.Equal(new Dictionary<string, object> { { "@Folio0", "PO-%" }, { "@Status1", 1 } }, filter.buildParameterDictionary());
            // The display name "Start Date" resolves to the [WSL].[StartDate] column, with a
            // leading space before ORDER BY.
            Assert.Equal(" ORDER BY [WSL].[StartDate] DESC", Assert.Single(filter.OrderByCollection).OrderString);

            var saved = new WorklistCriteriaCollection { filter };
            // The where clause, values and order by must all survive being saved and read back.
            WorklistCriteriaFilter read = Assert.Single(WorklistCriteriaCollection.DeserializeQueryCollection(saved.SerializeQueryCollection()));
            Assert.Equal(filter.BuildWhere(), read.BuildWhere());
            Assert.Equal(filter.buildParameterDictionary(), read.buildParameterDictionary());
            Assert.Equal(" ORDER BY [WSL].[StartDate] DESC", Assert.Single(read.OrderByCollection).OrderString);
        }

        [Fact]
        public void NotOnADayKeepsBothSidesOfItInOneBracketAndADateRangeStaysWhereItWasAdded()
        {
            var filter = new WorklistCriteriaFilter();
            filter.REGULAR_FILTER(WorklistFields.Folio, "PO-1");
            filter.DATE_FILTER(WorklistFields.StartDate, new DateTime(2024, 1, 1), new DateTime(2024, 1, 31));
            // "<>" against "Today" becomes an OR of two bounds. Because it is condition 2, its
            // parameters are numbered 1 and 2, after the date range.
            filter.BuildRegularQuery("Start Date", "AND", "<>", "Today");

            Assert.Equal("[PI].[Folio] = @Folio0 AND [WSL].[StartDate] BETWEEN @StartStartDate0 AND @EndStartDate0"
                + " AND ([WSL].[StartDate] > @StartDate1 OR [WSL].[StartDate] < @StartDate2)", filter.BuildWhere());
            Dictionary<string, object> values = filter.buildParameterDictionary();
            // The upper bound is one second before tomorrow's midnight, so any time today is
            // excluded.
            Assert.Equal(DateTime.Today.AddDays(1).AddSeconds(-1), values["@StartDate1"]);
            Assert.Equal(DateTime.Today, values["@StartDate2"]);
        }

        [Fact]
        public void ABlankValueIsQueriedAsNullAndDroppedOnlyOnceTheWholeWhereIsBuilt()
        {
            var filter = new ProcessInstanceCriteriaFilter();
            // An Is comparison with DBNull is written as IS NULL with no placeholder, but it still
            // uses index 0, so ProcSetID becomes @ProcSetID1.
            filter.REGULAR_FILTER(ProcessInstanceFields.Originator, Comparison.Is, DBNull.Value);
            filter.REGULAR_FILTER(ProcessInstanceFields.ProcSetID, 7);

            // The worklist query builds its first part with BuildWhere(false), then the second part.
            Assert.Equal("Originator IS NULL AND ProcSetID = @ProcSetID1", filter.BuildWhere(false));
            // After a partial build the null entry is still in the dictionary. It is removed only
            // by the full BuildWhere on the next line.
            Assert.Equal(2, filter.buildParameterDictionary().Count);
            Assert.Equal("Originator IS NULL AND ProcSetID = @ProcSetID1", filter.BuildWhere());
            Assert.Equal(new Dictionary<string, object> { { "@ProcSetID1", 7 } }, filter.buildParameterDictionary());
        }

        [Fact]
        public void AnErrorLogFilterDeclaresOnlyItsValuedParametersAndTakesADateWithA24HourTime()
        {
            var filter = new ErrorLogCriteriaFilter();
            filter.REGULAR_FILTER(ErrorLogFields.Source, Comparison.Is, null);
            // "=" on a date with a time is widened to a BETWEEN covering that whole day. Its
            // parameters use the XDate names.
            filter.BuildRegularQuery("Date", "AND", "=", "2024/01/02 14:30:00");

            Assert.Equal("ErrorLog.Source IS NULL AND ErrorLog.ErrorDate BETWEEN @StartXDate0 AND @EndXDate0", filter.BuildWhere());
            Assert.Equal(" @StartXDate0 DATETIME, @EndXDate0 DATETIME ", filter.buildParameterList(true));
            // The 14:30 time is dropped: the end bound is 23:59:59 of the same day.
            Assert.Equal(new DateTime(2024, 1, 2, 23, 59, 59), filter.buildParameterDictionary()["@EndXDate0"]);
        }

        [Fact]
        public void AFilterWithANullValueIsNotPassedAsAnUndeclaredParameter()
        {
            var filter = new ProcSetPermissionsCriteriaFilter();
            filter.REGULAR_FILTER(ProcSetPermissionsFields.UserGroup, Comparison.Is, null);
            filter.REGULAR_FILTER(ProcSetPermissionsFields.ProcSetID, 7);

            Assert.Equal("[UserGroup] IS NULL AND [ProcSetID] = @ProcSetID1", filter.BuildWhere());
            // Only the valued parameter is declared and passed. The IS NULL condition has neither
            // a declaration nor a value.
            Assert.Equal(" @ProcSetID1 INT ", filter.buildParameterList(true));
            Assert.Equal(new Dictionary<string, object> { { "@ProcSetID1", 7 } }, filter.buildParameterDictionary());
        }

        [Fact]
        public void ASavedQueryCollectionKeepsTheNameTheUserGaveIt()
        {
            var admin = new AdminPermissionCriteriaCollection { new AdminPermissionCriteriaFilter() };
            admin.UserDefinedName = "My admins";
            var saved = new CriteriaCollection { new CriteriaFilter() };
            saved.UserDefinedName = "Open orders";

            Assert.Equal("My admins", AdminPermissionCriteriaCollection.DeserializeQueryCollection(admin.SerializeQueryCollection()).UserDefinedName);
            Assert.Equal("Open orders", CriteriaCollection.DeserializeQueryCollection(saved.SerializeQueryCollection()).UserDefinedName);
        }

        [Fact]
        public void AProcessInstanceFilterAfterADateKeepsTheOrItWasGiven()
        {
            var filter = new ProcessInstanceCriteriaFilter();
            filter.REGULAR_FILTER(ProcessInstanceFields.FolioType, "PO-1");
            filter.BuildRegularQuery("Start Date", "OR", ">", "2024/01/02");

            // The process instance filter writes bare column names, maps FolioType to the Folio
            // column and keeps the "OR" given after the date.
            Assert.Equal("Folio = @FolioType0 OR StartDate > @StartDate1", filter.BuildWhere());
        }
    }
}
