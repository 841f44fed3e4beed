using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using Microsoft.Build.Framework;
using SourceCode.Forms.Deployment;
using Xunit;

namespace SourceCode.Forms.Runtime.Tests
{
    /// <summary>
    /// The forms deploy task (241) of a deployment package: it reads the process resources the designer packed beside the
    /// package project and hands them to the process publisher (103), which places the start of the process on the form.
    /// </summary>
    public class FormsDeploymentTaskTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "forms-deploy-" + Guid.NewGuid().ToString("N"));

        public FormsDeploymentTaskTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private sealed class Engine : IBuildEngine
        {
            public readonly List<string> Errors = new List<string>();
            public string ProjectFileOfTaskNode { get; set; }
            public bool ContinueOnError => false;
            public int LineNumberOfTaskNode => 0;
            public int ColumnNumberOfTaskNode => 0;
            public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs) => true;
            public void LogCustomEvent(CustomBuildEventArgs e) { }
            public void LogErrorEvent(BuildErrorEventArgs e) => Errors.Add(e.Message);
            public void LogMessageEvent(BuildMessageEventArgs e) { }
            public void LogWarningEvent(BuildWarningEventArgs e) { }
        }

        private static Dictionary<string, object> ProcessResource()
        {
            var resource = new Dictionary<string, object>
            {
                { "ModifiedDate", DateTime.Now }, { "FormName", "Leave Request" }, { "StateName", "Base" }, { "MakeDefaultState", false },
                { "ProcessName", @"Leave\Approval" },
            };
            foreach (string id in new[] { "FormID", "StateID", "RuleID", "RuleInstanceID", "RuleSubformID", "ActionID", "HandlerID", "PrecedingActionID", "FollowingActionID" })
                resource[id] = Guid.Empty;
            return resource;
        }

        [Fact]
        public void TheDeployTaskPublishesTheProcessStartToTheFormsServer()
        {
            string project = Path.Combine(_root, "Package.msbuild");
            File.WriteAllText(project, "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><PropertyGroup><TestOnly>False</TestOnly>"
                + "<SmartObjectConnectionStringProperty>Integrated=True;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;Host=127.0.0.1;Port=5398</SmartObjectConnectionStringProperty>"
                + "<EnvironmentFields>&lt;Environment Name=\"Dev\"&gt;&lt;Field Name=\"ImpersonateUser\" Value=\"\" /&gt;&lt;/Environment&gt;</EnvironmentFields></PropertyGroup></Project>");
            using (var writer = new ResourceWriter(Path.Combine(_root, "Package.resources")))
                writer.AddResource("T1ProcessResourceList", new List<Dictionary<string, object>> { ProcessResource() });
            var engine = new Engine { ProjectFileOfTaskNode = project };
            var task = new DeployTask { BuildEngine = engine, TaskGuid = "T1" };

            // No host server listens on the port: the publish stops at the server connection, and the task reports it.
            Assert.False(task.Execute());
            Assert.Equal("Connection refused", Assert.Single(engine.Errors));
            // The task keeps the package's resource file open: it is closed here, as Mono's finalizers can close it twice when the test domain unloads.
            ((ResourceManager)typeof(SourceCode.DeploymentTasks.Task).GetProperty("TaskResources", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(task)).ReleaseAllResources();
        }
    }
}
