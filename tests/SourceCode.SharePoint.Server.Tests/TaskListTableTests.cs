/*
 * Tests pieces of the task-list page. These are the status cell image, how custom action names are
 * merged into a comma list, and how a delegate name goes into an HTML row and is read back.
 */
using System.Collections.Generic;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SourceCode.Workflow.TaskList.Configuration;
using SourceCode.Workflow.TaskList.PageCodeBehind;
using SourceCode.Workflow.TaskList.Tables.Columns;
using SourceCode.Workflow.TaskList.Tables.Menu;
using Xunit;

namespace SourceCode.SharePoint.Server.Tests
{
    public class TaskListTableTests
    {
        [Fact]
        public void AStatusCellShowsTheStatusOfItsItem()
        {
            TableCell cell = new TableCell();

            // The configuration is a fresh default instance, and "Allocated" is the status the
            // cell must show.
            new StatusColumn("Status").AddContentToCell(ref cell, new TaskListConfigurationProperties(), "Status", "Allocated", "", "Status");

            // The status image is the cell's second control. Its alternate text carries the
            // status.
            Image image = Assert.IsType<Image>(cell.Controls[1]);
            Assert.Equal("Allocated", image.AlternateText);
        }

        [Fact]
        public void AnActionWhoseNameStartsAnotherActionIsStillListed()
        {
            // "Approve" is a prefix of "Approve Request" but still counts as a separate action and
            // is added after a comma.
            Assert.Equal("Approve Request,Approve", ActionMenu.AddCustomActions("Approve Request", "Approve"));
        }

        [Fact]
        public void ADelegateNameIsShownAsTextAndReadBackUnchanged()
        {
            HtmlTable table = new HtmlTable();
            string addedUser;

            // The input ends with a pipe and contains '&', so the row must strip the pipe and
            // encode the name.
            SharepointManager.AddNewRow(ref table, "K2:DENALLIX\\R&D Team|", "User", out addedUser, new List<string> { "Approve" }, 0);

            // The name is shown HTML-encoded inside a label, with '&' written as &amp;.
            Assert.Contains("<label>K2:DENALLIX\\R&amp;D Team</label>", addedUser);
            // GetNameFromString decodes the label text back to the name exactly as it was given.
            Assert.Equal("K2:DENALLIX\\R&D Team", SharepointManager.GetNameFromString(addedUser));
        }
    }
}
