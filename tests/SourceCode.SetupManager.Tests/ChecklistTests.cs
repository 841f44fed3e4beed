using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using SourceCode.Configuration.Checklist.Controller;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Storage;
using SourceCode.Configuration.Checklist.View;
using Xunit;

namespace SourceCode.SetupManager.Tests
{
    /// <summary>
    /// The configuration checklist: tasks read from a task file, run in the order of their dependencies.
    /// </summary>
    public class ChecklistTests : IDisposable
    {
        private const string Tasks = "SourceCode.Configuration.Checklist.Tasks, SourceCode.Configuration.Checklist";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "checklist-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string _directory = Environment.CurrentDirectory;
        private readonly string _config;

        public ChecklistTests()
        {
            Directory.CreateDirectory(_folder);
            Environment.CurrentDirectory = _folder;
            _config = Path.Combine(_folder, "web.config");
            File.WriteAllText(_config, "<configuration mode=\"Off\" />");
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _directory;
            Directory.Delete(_folder, true);
        }

        private void WriteTasks(string tasks)
        {
            File.WriteAllText(Path.Combine(_folder, TaskLoader.DefaultTaskFile), $"<tasks xmlns=\"{Tasks}\">{tasks}</tasks>");
        }

        private string Setting => new Func<XmlDocument>(() => { var d = new XmlDocument(); d.Load(_config); return d; })().DocumentElement.GetAttribute("mode");

        [Fact]
        public void AComponentsTasksReportTheSettingItLacksUntilTheRepairWritesIt()
        {
            WriteTasks($"<xml-updates id=\"mode\" comp=\"Server\" inError=\"false\" filePath=\"{_config}\" xPaths=\"/configuration/@mode\" values=\"On\" />"
                + "<information id=\"designer\" comp=\"Designer\" /><information id=\"left-out\" comp=\"Server\" include=\"false\" />");
            var queue = new QueuedExecution();
            queue.Add("Server");
            Assert.False(queue.WaitForResult());

            var view = new RecordingView();
            var loader = new TaskLoader { Components = { "Server" } };
            var execution = new Execution(view) { ExecuteAction = t => t.ValidateAndRepair(true) };
            loader.EndLoad(loader.BeginLoad(execution, null, null));
            execution.Execute();

            Assert.True(view.Done.WaitOne(30000));
            Assert.Equal("mode", view.Added.Single().Identifier);
            Assert.True(view.Added.Single().Result.IsSuccess);
            Assert.Equal("On", Setting);
        }

        [Fact]
        public void ATaskWaitsForItsDependencyAndIsNotRunWhenThatFails()
        {
            WriteTasks($"<information id=\"after\" dep=\"settings\" /><xml-updates id=\"settings\" inError=\"true\" filePath=\"{_config}\" xPaths=\"/configuration/@mode\" values=\"On\" />");
            var view = new RecordingView();
            var execution = new Execution(view);
            execution.Add(new TaskLoader().Load());
            execution.Execute();

            Assert.True(view.Done.WaitOne(30000));
            Assert.Equal(new[] { "settings" }, view.Started.Select(t => t.Identifier));
            Assert.Equal("after", view.DependencyFailed.Single().Identifier);
            Assert.Equal("Off", Setting);
        }

        [Fact]
        public void ATaskFileThatNamesNoTaskClassIsRefused()
        {
            WriteTasks("<no-such-task id=\"x\" />");

            Assert.Throws<TypeLoadException>(() => new TaskLoader().Load());
            Assert.Equal("XmlUpdates", TaskLoader.PrepName("xml-updates"));
        }

        [Fact]
        public void ATaskThatDependsOnlyOnASkippedTaskIsPlacedOnTheFirstLevel()
        {
            WriteTasks("<information id=\"after\" dep=\"skipped\" />");
            var tree = new DependencyTree();
            tree.Add(new TaskLoader().Load());
            tree.SkipDependancy("skipped");
            tree.Resolve();

            Assert.Equal("after", tree.Single().Single().Identifier);
        }

        [Fact]
        public void ASettingsTaskWithoutTheInErrorAttributeLoadsAndChecksTheFile()
        {
            WriteTasks($"<xml-updates id=\"mode\" filePath=\"{_config}\" xPaths=\"/configuration/@mode\" values=\"Off\" />");
            var task = new TaskLoader().Load().Single();
            task.Validate();

            Assert.True(task.Result.IsSuccess);
        }

        [Fact]
        public void ATaskWhoseActionThrowsFailsItsDependentsAndTheRunCompletes()
        {
            WriteTasks("<information id=\"first\" /><information id=\"after\" dep=\"first\" />");
            var view = new RecordingView();
            var execution = new Execution(view) { ExecuteAction = t => throw new InvalidOperationException(t.Identifier) };
            execution.Add(new TaskLoader().Load());
            execution.Execute();

            Assert.True(view.Done.WaitOne(30000));
            Assert.Equal("after", view.DependencyFailed.Single().Identifier);
        }

        [Fact]
        public void AGroupNamedByTheSidOfAnExistingGroupIsFound()
        {
            WriteTasks("<group-exists id=\"admins\" name=\"S-1-5-32-544\" />");
            var task = new TaskLoader().Load().Single();
            task.Validate();

            Assert.True(task.Result.IsSuccess);
        }

        private class RecordingView : ITaskView
        {
            public readonly List<Task> Added = new List<Task>();
            public readonly List<Task> Started = new List<Task>();
            public readonly List<Task> DependencyFailed = new List<Task>();
            public readonly ManualResetEvent Done = new ManualResetEvent(false);

            public void TaskAdded(Task task) => Added.Add(task);

            public void TaskStarted(Task task) { lock (Started) Started.Add(task); }

            public void TaskUpdated(Task task) { }

            public void TaskDependencyFailed(Task task) { lock (DependencyFailed) DependencyFailed.Add(task); }

            public void Completed(Execution execution) => Done.Set();

            public void SingleCompleted(Execution execution) => Done.Set();
        }
    }
}
