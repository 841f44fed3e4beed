/*
 * Checks three pieces of the workspace's filtering and reporting code: the error log grid built
 * from the WorkspaceTable criteria, the UserRoleAccess table built from a Role's items, and
 * DateFunctions.ThisWeek. They run in process and need neither the site nor a server.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using ReportFunctions;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.WorkSpace.Web.BOL;
using SourceCode.WorkSpace.Web.Filtering;
using Xunit;

namespace SourceCode.WorkSpace.Tests
{
    public class FilteringTests
    {
        [Fact]
        public void TheErrorLogGridTakesItsColumnsFromTheServersFilterXml()
        {
            // The grid has a leading Selected checkbox column plus one column per criteria column,
            // hence the count plus one.
            DataTable grid = ErrorLogAccess.GenerateWorklistItemsDataTable();

            Assert.Equal("Selected", grid.Columns[0].ColumnName);
            Assert.Equal(typeof(bool), grid.Columns[0].DataType);
            Assert.Equal(ErrorLogAccess.WorkspaceTable.Columns.Count + 1, grid.Columns.Count);
            CriteriaColumn folio = ErrorLogAccess.WorkspaceTable.Columns.Find(column => column.Actual == "Folio");
            Assert.Equal(DbType.String, folio.DataType);
            Assert.Equal("ErrorLog_Folio", folio.ResourceName);
            Assert.Contains(folio.Operators, op => op.Name == "Not Like");
            // Two reads of WorkspaceTable return the same object, so it is built once and kept.
            Assert.Same(ErrorLogAccess.WorkspaceTable, ErrorLogAccess.WorkspaceTable);
        }

        [Fact]
        public void EachRoleListKeepsItsOwnRows()
        {
            Role first = new Role("a"), second = new Role("b");
            first.RoleItems.Add(new UserItem("u1"));
            second.RoleItems.Add(new UserItem("u2"));

            // Two accessors built one after the other each list only their own role's user, so no
            // rows carry over between instances.
            DataTable firstRows = new UserRoleAccess(first, "User", "", "", "Group").GetDataTable();
            DataTable secondRows = new UserRoleAccess(second, "User", "", "", "Group").GetDataTable();

            Assert.Equal("u1", Assert.Single(firstRows.Rows.Cast<DataRow>())["userName"]);
            Assert.Equal("u2", Assert.Single(secondRows.Rows.Cast<DataRow>())["userName"]);
        }

        [Fact]
        public void AThisWeekReportFilterRunsFromMondayToTheLastSecondOfSunday()
        {
            // A mid-week afternoon yields a two-item ArrayList: the Monday of that week at
            // midnight and the following Sunday at 23:59:59.
            ArrayList week = new DateFunctions().ThisWeek(new DateTime(2024, 3, 13, 15, 30, 0));

            Assert.Equal(new DateTime(2024, 3, 11), week[0]);
            Assert.Equal(new DateTime(2024, 3, 17, 23, 59, 59), week[1]);
        }
    }
}
