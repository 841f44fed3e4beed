using System;
using SourceCode.Workflow.ReferenceEvent;
using Xunit;

namespace SourceCode.Workflow.Wizards.Tests
{
    public class ReferenceEventTests
    {
        [Fact]
        public void InstanceStorageInheritsFromAssignableOrUnresolvedTypesOnly()
        {
            var stored = new InstanceStorageInfo("ex", new RuntimeTypeInformation(typeof(ArgumentException)));

            Assert.True(stored.InheritsFrom(new RuntimeTypeInformation(typeof(Exception))));
            Assert.False(stored.InheritsFrom(new RuntimeTypeInformation(typeof(string))));
            Assert.True(stored.InheritsFrom(new RuntimeTypeInformation("No.Such.Type", "No.Such.Assembly")));
        }
    }
}
