using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Web.Administration;
using SourceCode.Configuration.Checklist.Controller;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Storage;
using SourceCode.Configuration.Checklist.View;
using Xunit;

namespace SourceCode.SetupManager.Tests
{
    /// <summary>
    /// The checklist's IIS tasks, against this process's IIS configuration.
    /// </summary>
    public class ChecklistIisTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "checklist-iis-" + Guid.NewGuid().ToString("N"));
        private readonly string _directory = Environment.CurrentDirectory;

        public ChecklistIisTests()
        {
            Directory.CreateDirectory(_folder);
            Environment.CurrentDirectory = _folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _directory;
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void APoolInAnotherPipelineModeIsRepairedToTheExpectedMode()
        {
            using (var mgr = new ServerManager())
            {
                mgr.ApplicationPools.Add("Checklist Pool").ManagedPipelineMode = ManagedPipelineMode.Integrated;
                mgr.CommitChanges();
            }
            File.WriteAllText(Path.Combine(_folder, TaskLoader.DefaultTaskFile),
                "<tasks xmlns=\"SourceCode.Configuration.Checklist.Tasks, SourceCode.Configuration.Checklist\">"
                + "<application-pool-pipeline-mode id=\"pipeline\" pool=\"Checklist Pool\" pipelinemode=\"Classic\" /></tasks>");

            var done = new ManualResetEvent(false);
            var view = new DoneView(done);
            var execution = new Execution(view) { ExecuteAction = t => t.ValidateAndRepair(true) };
            execution.Add(new TaskLoader().Load());
            execution.Execute();

            Assert.True(done.WaitOne(30000));
            using (var mgr = new ServerManager())
                Assert.Equal(ManagedPipelineMode.Classic, mgr.ApplicationPools["Checklist Pool"].ManagedPipelineMode);
        }

        [Fact]
        public void AnAuthenticationEntryOfASiteIisDoesNotHoldFailsAndStaysFailedAfterRepair()
        {
            File.WriteAllText(Path.Combine(_folder, TaskLoader.DefaultTaskFile),
                "<tasks xmlns=\"SourceCode.Configuration.Checklist.Tasks, SourceCode.Configuration.Checklist\">"
                + "<directory-entry-value id=\"forms\" entry=\"No Such Site\" virtualdirectory=\"Runtime\" property=\"formsauthentication\" showwarning=\"false\" /></tasks>");

            var done = new ManualResetEvent(false);
            var execution = new Execution(new DoneView(done)) { ExecuteAction = t => t.ValidateAndRepair(true) };
            var task = new TaskLoader().Load().Single();
            execution.Add(task);
            execution.Execute();

            Assert.True(done.WaitOne(30000));
            Assert.False(task.Result.IsSuccess);
            Assert.True(task.Result.CanRepairAll);
        }

        private class DoneView : ITaskView
        {
            private readonly ManualResetEvent _done;

            public DoneView(ManualResetEvent done) { _done = done; }

            public void TaskAdded(Task task) { }

            public void TaskStarted(Task task) { }

            public void TaskUpdated(Task task) { }

            public void TaskDependencyFailed(Task task) { }

            public void Completed(Execution execution) => _done.Set();

            public void SingleCompleted(Execution execution) => _done.Set();
        }
    }
}
