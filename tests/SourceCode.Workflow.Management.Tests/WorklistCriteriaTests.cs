/*
 * Checks that worklist criteria written to a versioned archive read back with the same filters,
 * sort, platform and count, and that the first filter's logical operator becomes And.
 */
using System.Linq;
using SourceCode.Serialization;
using SourceCode.Workflow.Client;
using Xunit;

namespace SourceCode.Workflow.Management.Tests
{
    public class WorklistCriteriaTests
    {
        [Fact]
        public void AWorkTypesCriteriaJoinsItsFirstFilterWithAndAndReadsBackAsSaved()
        {
            var criteria = new WorklistCriteria { Platform = "ASP", Count = 5 };
            criteria.AddFilterField(WCLogical.Or, WCField.ProcessFolio, WCCompare.Like, "PO%");
            criteria.AddFilterField(WCLogical.Or, WCField.ActivityName, WCCompare.Equal, "Approve");
            criteria.AddSortField(WCField.EventStartDate, WCSortOrder.Descending);

            var archive = new ArchiveX();
            // The archive is stamped with version 13 before the criteria are written into it.
            archive.AddVersion(13);
            criteria.Save(archive);
            var read = new WorklistCriteria();
            read.Load(new ArchiveX(archive.GetBytes()));

            // The Or given for the first filter comes back as And, because a first filter has
            // nothing before it to join.
            Assert.Equal(new[] { WCLogical.And, WCLogical.Or }, read.Filters.Select(f => f.Logical).ToArray());
            Assert.Equal(new[] { WCField.ProcessFolio, WCField.ActivityName }, read.Filters.Select(f => f.Field).ToArray());
            Assert.Equal(new object[] { "PO%", "Approve" }, read.Filters.Select(f => f.Value).ToArray());
            WCSort sort = Assert.Single(read.Sorts);
            Assert.Equal((WCField.EventStartDate, WCSortOrder.Descending), (sort.Field, sort.SortOrder));
            Assert.Equal(("ASP", 5), (read.Platform, read.Count));
        }
    }
}
