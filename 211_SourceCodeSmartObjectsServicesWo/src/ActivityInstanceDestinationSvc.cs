/*
 * Registers a list report service object for activity instance destinations and, when it is
 * called, turns the call into a SQL query for the broker. DescribeSchema declares the object's
 * properties and its single Destinations method through a fluent builder, then registers the
 * folder and the object. Execute maps the requested method name onto the private enum and hands
 * off to GetActivityInstanceDestinations. That method collects the broker's inputs into an
 * execution strategy and a task status filter, then renders the ActivityInstanceDestinationV2
 * template. The query text is left on broker.SqlQueryExecute rather than run here.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2;
using SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2.Templates;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    internal static class ActivityInstanceDestinationSvc
    {
        #region Fields

        /// <summary>
        /// One value serves as the service object name, its service type and its folder name, so
        /// changing it changes all three together.
        /// </summary>
        internal const String Name = "ActivityInstanceDestinationReport";

        #endregion Fields

        #region Internal members

        /// <summary>
        /// Every name passed to WithInput, WithReturn or WithOrderBy in this chain matches a
        /// property declared earlier with WithProperty. All ten inputs pass false, so a caller may
        /// leave any of them out. ProcessIdList, ActivityIDList and ActivityNameList are Text, so
        /// each list arrives as a single string. StartDate and FinishDate also pass
        /// typeof(DateTime), which the Date range properties do not.
        /// </summary>
        internal static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders folders)
        {
            var service = new ServiceObjectBuilder<ActivityInstanceDestinationMethod>(Name)
                                .WithServiceType(Name)
                                .WithFolder(Name)
                                .WithProperty("ProcessIdList", SoType.Text)
                                .WithProperty("ActivityIDList", SoType.Text)
                                .WithProperty("ActivityNameList", SoType.Text)
                                .WithProperty("IncludeSystemActivities", SoType.YesNo)
                                .WithProperty("ActivityInstanceDestinationID", SoType.Number)
                                .WithProperty("ActivityName", SoType.Text)
                                .WithProperty("ActivityInstanceID", SoType.Number)
                                .WithProperty("ProcessInstanceID", SoType.Number)
                                .WithProperty("DestinationUser", SoType.Text)
                                .WithProperty("DestinationUserDisplay", SoType.Text)
                                .WithProperty("RangeStartDate", SoType.Date)
                                .WithProperty("RangeEndDate", SoType.Date)
                                .WithProperty("StartDate", SoType.DateTime, typeof(DateTime))
                                .WithProperty("FinishDate", SoType.DateTime, typeof(DateTime))
                                .WithProperty("Status", SoType.Text)
                                .WithProperty("Duration", SoType.Number)
                                .WithProperty("ProcessSetName", SoType.Text)
                                .WithProperty("ProcessSetFolder", SoType.Text)
                                .WithProperty("ProcessInstanceFolio", SoType.Text)
                                .WithProperty("ExpectedDuration", SoType.Number)
                                .WithProperty("ActivityID", SoType.Number)
                                .WithProperty("FinalAction", SoType.Text)
                                .WithProperty("TaskStatusFilter", SoType.Text)
                                .WithMethodBuilder(ActivityInstanceDestinationMethod.Destinations, MethodType.List)
                                    .WithInput(false, "ProcessIdList")
                                    .WithInput(false, "ProcessInstanceID")
                                    .WithInput(false, "ActivityIDList")
                                    .WithInput(false, "ActivityNameList")
                                    .WithInput(false, "IncludeSystemActivities")
                                    .WithInput(false, "ActivityInstanceID")
                                    .WithInput(false, "ActivityInstanceDestinationID")
                                    .WithInput(false, "RangeStartDate")
                                    .WithInput(false, "RangeEndDate")
                                    .WithInput(false, "TaskStatusFilter")
                                    .WithReturn("ProcessInstanceID")
                                    .WithReturn("ActivityInstanceID")
                                    .WithOrderBy("ActivityInstanceDestinationID")
                                    .WithReturn("ActivityName")
                                    .WithReturn("DestinationUser")
                                    .WithReturn("DestinationUserDisplay")
                                    .WithReturn("StartDate")
                                    .WithReturn("FinishDate")
                                    .WithReturn("Status")
                                    .WithReturn("Duration")
                                    .WithReturn("ProcessSetName")
                                    .WithReturn("ProcessSetFolder")
                                    .WithReturn("ProcessInstanceFolio")
                                    .WithReturn("ExpectedDuration")
                                    .WithReturn("ActivityID")
                                    .WithReturn("FinalAction")
                                .EndMethod();
            // The object is added to its folder before the folder is created, and only then is the
            // object registered with the service instance.
            service.Folder.Add(service.Service);
            folders.Create(service.Folder);
            serviceInstance.ServiceObjects.Create(service.Service);
        }

        internal static void Execute(WorkflowReportingService broker, String method)
        {
            // Parsing ignores case, so "destinations" selects Destinations. A name matching no
            // member throws, using the first service object's name joined to the method as the
            // parameter name, e.g. "X.Foo" for service object X and method Foo.
            if (!Enum.TryParse(method, true, out ActivityInstanceDestinationMethod methodType))
            {
                throw new ArgumentOutOfRangeException($"{broker.Service.ServiceObjects[0].Name}.{method}", Resources.exMethodNotSupported);
            }

            // Destinations is the only member of the enum, so it is the only case.
            switch (methodType)
            {
                case ActivityInstanceDestinationMethod.Destinations:
                    GetActivityInstanceDestinations(broker);
                    break;
            }
        }
        #endregion Internal members

        #region Private members

        /// <summary>
        /// Member names double as the method names callers pass to Execute; Destinations is also
        /// the method registered in DescribeSchema.
        /// </summary>
        private enum ActivityInstanceDestinationMethod { Destinations }

        /// <summary>
        /// Builds the query but does not run it; the only result is the text assigned to
        /// broker.SqlQueryExecute.SqlQuery.
        /// </summary>
        private static void GetActivityInstanceDestinations(WorkflowReportingService broker)
        {
            // ProcessIdList is handed over on its own with int as the type argument, and
            // ProcessInstanceID, ActivityIDList and ActivityInstanceID are handed over as a
            // separate list of input names.
            var executionStrategy = BrokerSqlExecutionStrategy.BuildStrategy<SimpleSqlExecutionStrategy, int>(broker, "ProcessIdList", new[] { "ProcessInstanceID", "ActivityIDList", "ActivityInstanceID" });

            // Task Status Filter
            var taskStatusFilter = ValueFilter<TaskStatusFilterEnum>.BuildStrategy(broker, new[] { "TaskStatusFilter" });

            // Both extra filters are added to the strategy before the template reads it, so they
            // have to stay ahead of TransformText.
            executionStrategy.AddBoolFilters("IncludeSystemActivities");
            executionStrategy.BuildPropertyListFilter<string>("ActivityNameList", null);

            // The template receives the strategy and the status filter and produces the final SQL
            // text in a single call.
            var query = new ActivityInstanceDestinationV2(executionStrategy, taskStatusFilter, false, 0, 0).TransformText();

            broker.SqlQueryExecute.SqlQuery = query;
        }

        #endregion Private members
    }
}
