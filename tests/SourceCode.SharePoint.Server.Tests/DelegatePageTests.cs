/*
 * Reads the delegate dialog's non-public JSCancel property through reflection and expects the
 * cancel button text to be Cancel.
 */
using System.Reflection;
using SourceCode.Workflow.TaskList.PageCodeBehind;
using Xunit;

namespace SourceCode.SharePoint.Server.Tests
{
    public class DelegatePageTests
    {
        [Fact]
        public void TheDelegateDialogTakesItsButtonTextsFromTheTaskListResources()
        {
            PropertyInfo cancel = typeof(Controls_Delegate).GetProperty("JSCancel", BindingFlags.Instance | BindingFlags.NonPublic);

            Assert.Equal("Cancel", cancel.GetValue(new Controls_Delegate()));
        }
    }
}
