/*
 * Registers a list report service object about IPC counts and durations per process, and turns a
 * call to it into SQL for the broker to run. DescribeSchema declares the properties and the single
 * List method. Execute maps the method name onto the private enum and calls GetIPCProcesses.
 * GetIPCProcesses renders the IPC template from an execution strategy and stores the text on
 * broker.SqlQueryExecute.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2;
using SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2.Templates;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    internal static class IPCSvc
    {
        #region Fields

        /// <summary>
        /// Used as the service object name, the service type and the folder name alike.
        /// </summary>
        internal const String Name = "IPCReport";

        #endregion Fields

        #region Internal members

        /// <summary>
        /// ProcessIdList and ProcessSetName take their display names and descriptions from
        /// resources, while the other properties appear under their own names. The four inputs of
        /// List all pass false, so each one is optional.
        /// </summary>
        internal static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders folders)
        {
            // setup the service wide properties first
            var service = new ServiceObjectBuilder<IPCMethods>(Name)
                                .WithServiceType(Name)
                                .WithFolder(Name)
                                .WithProperty("AverageDuration", SoType.Number)
                                .WithProperty("IPCCount", SoType.Number)
                                .WithProperty("ProcessIdList", SoType.Text, Resources.ProcessIdList_DisplayName, Resources.ProcessIdList_Description)
                                .WithProperty("ProcessInstanceID", SoType.Number)
                                .WithProperty("ProcessSetID", SoType.Text)
                                .WithProperty("ProcessSetName", SoType.Text, Resources.ProcessNameDisplayName, Resources.ProcessNameDescription)
                                .WithProperty("RangeStartDate", SoType.DateTime, typeof(DateTime))
                                .WithProperty("RangeEndDate", SoType.DateTime, typeof(DateTime))
                                .WithMethodBuilder(IPCMethods.List, MethodType.List)
                                    .WithInput(false, "ProcessIdList")
                                    .WithInput(false, "ProcessInstanceID")
                                    .WithInput(false, "RangeStartDate")
                                    .WithInput(false, "RangeEndDate")
                                    .WithReturn("ProcessInstanceID")
                                    .WithOrderBy("ProcessSetName")
                                    .WithReturn("ProcessSetID")
                                    .WithReturn("IPCCount")
                                    .WithReturn("AverageDuration")
                                .EndMethod();
            // The object is added to the folder first, then the folder is created, then the object
            // is registered with the service instance.
            service.Folder.Add(service.Service);
            folders.Create(service.Folder);
            serviceInstance.ServiceObjects.Create(service.Service);
        }

        internal static void Execute(WorkflowReportingService broker, String method)
        {
            // Parsing ignores case, so "list" selects List. An unknown name throws, naming the
            // first service object and the method, e.g. "X.Foo".
            if (!Enum.TryParse(method, true, out IPCMethods methodType))
            {
                throw new ArgumentOutOfRangeException($"{broker.Service.ServiceObjects[0].Name}.{method}", Resources.exMethodNotSupported);
            }

            // List is the enum's only member, so this is the only case.
            switch (methodType)
            {
                case IPCMethods.List:
                    GetIPCProcesses(broker);
                    break;
            }
        }
        #endregion Internal members

        #region Private members

        /// <summary>
        /// Member names are the method names callers pass to Execute; List is also the method
        /// registered in DescribeSchema.
        /// </summary>
        private enum IPCMethods { List }

        /// <summary>
        /// Produces no data itself; its only result is the SQL text stored on the broker.
        /// </summary>
        private static void GetIPCProcesses(WorkflowReportingService broker)
        {
            // ProcessIdList is passed on its own with int as the type argument, and
            // ProcessInstanceID is the only other input name given.
            var executionStrategy = BrokerSqlExecutionStrategy.BuildStrategy<SimpleSqlExecutionStrategy, int>(broker, "ProcessIdList", new[] { "ProcessInstanceID" });
            var query = new IPC(executionStrategy).TransformText();
            broker.SqlQueryExecute.SqlQuery = query;
        }

        #endregion Private members
    }
}
