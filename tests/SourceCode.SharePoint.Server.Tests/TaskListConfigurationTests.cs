/*
 * Tests TaskListConfigurationProperties. A configuration built from a column layout and a date
 * format, then completed with FillMissingValues, must survive Serialize and Deserialize with its
 * columns and criteria intact. Unknown setup names fall back to Normal, and looking up an absent
 * column throws.
 */
using System;
using System.Linq;
using SourceCode.Workflow.TaskList.Configuration;
using SourceCode.Workflow.TaskList.Tables.Columns;
using Xunit;

namespace SourceCode.SharePoint.Server.Tests
{
    public class TaskListConfigurationTests
    {
        [Fact]
        public void ASavedTaskListConfigurationComesBackWithItsColumnsAndCriteria()
        {
            var configuration = new TaskListConfigurationProperties();
            // The layout name is turned into the ColumnSetup enum, and that layout decides which
            // column set RetrieveColumnSet returns.
            configuration.ColumnLayout = TaskListConfigurationProperties.CalculateColumnSetup("Detail");
            configuration.Columns = TaskListConfigurationProperties.RetrieveColumnSet(configuration.ColumnLayout);
            configuration.DateFormat = TaskListConfigurationProperties.CalculateDateFormatSetup("DateOnly");
            // FillMissingValues fills in whatever the test did not set, such as the criteria.
            configuration.FillMissingValues();

            TaskListConfigurationProperties loaded = TaskListConfigurationProperties.Deserialize(configuration.Serialize());

            Assert.Equal(TaskListConfigurationProperties.ColumnSetup.Detail, loaded.ColumnLayout);
            Assert.Equal(TaskListConfigurationProperties.DateFormatSetup.DateOnly, loaded.DateFormat);
            // Columns come back in the same order with the same concrete types and names.
            Assert.Equal(configuration.Columns.Select(c => c.GetType().Name + ":" + c.Name), loaded.Columns.Select(c => c.GetType().Name + ":" + c.Name));
            // The overdue column comes back as a TrafficLightColumn, not a plain column.
            Assert.IsType<TrafficLightColumn>(loaded.FindColumn("ActivityInstance.Overdue"));
            Assert.Equal("Folio", loaded.FindColumn("ProcessInstance.Folio").FriendlyName);
            // The test never sets Criteria, yet it comes back with platform "ASP".
            Assert.Equal("ASP", loaded.Criteria.Platform);
        }

        [Fact]
        public void UnknownSetupsFallBackToNormalAndAMissingColumnIsAnError()
        {
            // Both an unknown name and null fall back to Normal.
            Assert.Equal(TaskListConfigurationProperties.ColumnSetup.Normal, TaskListConfigurationProperties.CalculateColumnSetup("Wide"));
            Assert.Equal(TaskListConfigurationProperties.DateFormatSetup.Normal, TaskListConfigurationProperties.CalculateDateFormatSetup(null));

            var configuration = new TaskListConfigurationProperties();
            configuration.FillMissingValues();
            // With nothing set, FillMissingValues gives the default set of seven columns.
            Assert.Equal(7, configuration.Columns.Count);
            // An absent column name throws a plain Exception.
            Assert.Throws<Exception>(() => configuration.FindColumn("EventInstance.Name"));
        }
    }
}
