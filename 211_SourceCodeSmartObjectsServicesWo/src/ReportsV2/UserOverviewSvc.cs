/*
 * Describes and runs the "UserOverviewReport" service object, which reports workflow task
 * statistics for users. DescribeSchema declares its properties and seven methods, places the
 * object in a folder of the same name, and registers it with the service instance. Execute matches
 * the requested method name to a handler. Six handlers render a text template into SQL and store
 * it on broker.SqlQueryExecute.SqlQuery, so Execute returns null and the caller runs that query.
 * AggregateStats instead runs its query itself and returns the resulting DataTable; every handler
 * first builds a strategy that filters on the UserFQNList and ProcessIdList inputs.
 */
using System;
using System.Collections.Generic;
using System.Data;

using SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2.Templates;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2
{
    internal static class UserOverviewSvc
    {
        /// <summary>
        /// The same string is used as the service object name, its service type and its folder name
        /// in DescribeSchema.
        /// </summary>
        public const string Name = "UserOverviewReport";

        public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders folders)
        {
            // Every name passed to WithInput and WithReturn below must be one of the properties
            // declared here. The first argument of WithInput is true only for PeriodGrouping in
            // AssignedTasks and AverageTaskDuration. AggregateStats is the only method built as
            // MethodType.Read; the others are List methods.
            var builder = new ServiceObjectBuilder<UserOverviewMethod>(Name, Resources.UserOverview_DisplayName, Resources.UserOverview_Description)
                .WithServiceType(Name)
                .WithFolder(Name)
                .WithProperty("ActivityID", SoType.Number)
                .WithProperty("ActivityInstanceDestinationID", SoType.Number)
                .WithProperty("ActivityInstanceID", SoType.Number)
                .WithProperty("ActivityName", SoType.Text)
                .WithProperty("ActiveTasks", SoType.Number, Resources.ActiveTasks_DisplayName, Resources.ActiveTasks_Description)
                .WithProperty("AssignedTasks", SoType.Number, Resources.AssignedTasks_DisplayName, Resources.AssignedTasks_Description)
                .WithProperty("AverageDuration", SoType.Number)
                .WithProperty("CompletedTasks", SoType.Number, Resources.CompletedTasks_DisplayName, Resources.CompletedTasks_Description)
                .WithProperty("EscalatedTasks", SoType.Number, Resources.EscalatedTasks_DisplayName, Resources.EscalatedTasks_Description)
                .WithProperty("Period", SoType.Text)
                .WithProperty("PeriodGrouping", SoType.Text, Resources.PeriodGroupingDisplayName, Resources.PeriodGroupingDescription)
                .WithProperty("PriorityID", SoType.Number)
                .WithProperty("PriorityName", SoType.Text)
                .WithProperty("ProcessID", SoType.Number, Resources.ProcID, Resources.ProcID)
                .WithProperty("ProcessIdList", SoType.Text, Resources.ProcessIdList_DisplayName, Resources.ProcessIdList_Description)
                .WithProperty("ProcessInstanceFolio", SoType.Text, Resources.ProcessInstanceFolioDisplayName, Resources.ProcessInstanceFolioDescription)
                .WithProperty("ProcessInstanceID", SoType.Number)
                .WithProperty("ProcessInstanceOriginator", SoType.Text)
                .WithProperty("ProcessSetID", SoType.Number)
                .WithProperty("ProcessSetName", SoType.Text, Resources.ProcessNameDisplayName, Resources.ProcessNameDescription)
                .WithProperty("RangeEndDate", SoType.DateTime, Resources.RangeEndDate, Resources.RangeEndDateDescription)
                .WithProperty("RangeStartDate", SoType.DateTime, Resources.RangeStartDate, Resources.RangeStartDateDescription)
                .WithProperty("TimeSinceAssigned", SoType.Number)
                .WithProperty("UserFQNList", SoType.Text, Resources.UserFQNListDisplayName, Resources.UserFQNListDescription)

                .WithMethodBuilder(UserOverviewMethod.ActiveTasksByActivity, MethodType.List, Resources.UserOverview_ActiveTasksByActivity_DisplayName, Resources.UserOverview_ActiveTasksByActivity_Description)
                    .WithInput(false, "UserFQNList", "RangeStartDate", "RangeEndDate", "ProcessIdList")
                    .WithReturn("ProcessSetID", "ActivityName", "ActiveTasks")
                    .EndMethod()

                .WithMethodBuilder(UserOverviewMethod.ActiveTasksByPriority, MethodType.List, Resources.UserOverview_ActiveTasksByPriority_DisplayName, Resources.UserOverview_ActiveTasksByPriority_Description)
                    .WithInput(false, "UserFQNList", "RangeStartDate", "RangeEndDate", "ProcessIdList")
                    .WithReturn("PriorityID", "PriorityName", "ActiveTasks")
                    .EndMethod()

                .WithMethodBuilder(UserOverviewMethod.ActiveTasksByProcessType, MethodType.List, Resources.UserOverview_ActiveTasksByProcessType_DisplayName, Resources.UserOverview_ActiveTasksByProcessType_Description)
                    .WithInput(false, "UserFQNList", "RangeStartDate", "RangeEndDate", "ProcessIdList")
                    .WithReturn("ProcessSetID", "ProcessSetName", "ActiveTasks")
                    .EndMethod()

                .WithMethodBuilder(UserOverviewMethod.ActiveTasksList, MethodType.List, Resources.UserOverview_ActiveTasksList_DisplayName, Resources.UserOverview_ActiveTasksList_Description)
                    .WithInput(false, "UserFQNList", "RangeStartDate", "RangeEndDate", "ProcessIdList")
                    .WithReturn("ProcessSetID", "ProcessID", "ProcessInstanceID", "ActivityID", "ActivityInstanceID", "ActivityInstanceDestinationID", "ProcessSetName", "ProcessInstanceFolio", "ProcessInstanceOriginator", "ActivityName", "TimeSinceAssigned")
                    .EndMethod()

                .WithMethodBuilder(UserOverviewMethod.AggregateStats, MethodType.Read, Resources.UserOverview_AggregateStats_DisplayName, Resources.UserOverview_AggregateStats_Description)
                    .WithInput(false, "UserFQNList", "RangeStartDate", "RangeEndDate", "ProcessIdList")
                    .WithReturn("ActiveTasks", "CompletedTasks", "EscalatedTasks")
                    .EndMethod()

                .WithMethodBuilder(UserOverviewMethod.AssignedTasks, MethodType.List, Resources.UserOverview_AssignedTasks_DisplayName, Resources.UserOverview_AssignedTasks_Description)
                    .WithInput(true, "PeriodGrouping")
                    .WithInput(false, "UserFQNList", "RangeStartDate", "RangeEndDate", "ProcessIdList")
                    .WithReturn("AssignedTasks", "Period")
                    .EndMethod()

                .WithMethodBuilder(UserOverviewMethod.AverageTaskDuration, MethodType.List, Resources.UserOverview_AverageTaskDuration_DisplayName, Resources.UserOverview_AverageTaskDuration_Description)
                    .WithInput(true, "PeriodGrouping")
                    .WithInput(false, "UserFQNList", "RangeStartDate", "RangeEndDate", "ProcessIdList")
                    .WithReturn("AverageDuration", "Period")
                    .EndMethod();

            // The service object is added to the folder before the folder is created, so the
            // folder is created with the object already inside it.
            builder.Folder.Add(builder.Service);
            folders.Create(builder.Folder);

            // Registration with the service instance is what makes the object and its methods
            // available; creating the folder alone does not do this.
            serviceInstance.ServiceObjects.Create(builder.Service);
        }

        /// <summary>
        /// Returns a DataTable only for AggregateStats and null for every other supported method.
        /// For those, the result of the call is the SQL text left on
        /// broker.SqlQueryExecute.SqlQuery. Unknown names throw InvalidOperationException, with a
        /// message built from the first service object's name and the method string.
        /// </summary>
        public static DataTable Execute(WorkflowReportingService broker, string method)
        {
            // The match ignores case, so "activetaskslist" selects ActiveTasksList. Enum.TryParse
            // also accepts numeric strings, including numbers that the enum does not define. Such
            // values parse successfully and then fall through to the default branch below.
            if (Enum.TryParse(method, true, out UserOverviewMethod parsedMethod))
            {
                // Stays null unless the AggregateStats branch assigns it.
                DataTable result = null;

                switch (parsedMethod)
                {
                    case UserOverviewMethod.ActiveTasksByActivity: ActiveTasksByActivity(broker); break;
                    case UserOverviewMethod.ActiveTasksByPriority: ActiveTasksByPriority(broker); break;
                    case UserOverviewMethod.ActiveTasksByProcessType: ActiveTasksByProcessType(broker); break;
                    case UserOverviewMethod.ActiveTasksList: ActiveTasksList(broker); break;
                    case UserOverviewMethod.AggregateStats: result = AggregateStats(broker); break;
                    case UserOverviewMethod.AssignedTasks: AssignedTasks(broker); break;
                    case UserOverviewMethod.AverageTaskDuration: AverageTaskDuration(broker); break;

                    // Reached by numeric strings that parse to a value not listed above. It throws
                    // the same message as a failed parse.
                    default: throw new InvalidOperationException(Resources.exMethodNotSupported + ": " + broker.Service.ServiceObjects[0].Name + "." + method);
                }

                return result;
            }
            else
                throw new InvalidOperationException(Resources.exMethodNotSupported + ": " + broker.Service.ServiceObjects[0].Name + "." + method);
        }

        /// <summary>
        /// This handler and the next three follow the same pattern. A SimpleSqlExecutionStrategy
        /// carries the user and process filters into the template, and TransformText produces the
        /// SQL. The query is not run here; it is only assigned to the broker's SqlQueryExecute.
        /// </summary>
        private static void ActiveTasksByActivity(WorkflowReportingService broker)
        {
            var strategy = BuildStrategy<SimpleSqlExecutionStrategy>(broker);
            var template = new UserOverviewActiveTasksByActivity(strategy);

            broker.SqlQueryExecute.SqlQuery = template.TransformText();
        }

        private static void ActiveTasksByPriority(WorkflowReportingService broker)
        {
            var strategy = BuildStrategy<SimpleSqlExecutionStrategy>(broker);
            var template = new UserOverviewActiveTasksByPriority(strategy);

            broker.SqlQueryExecute.SqlQuery = template.TransformText();
        }

        private static void ActiveTasksByProcessType(WorkflowReportingService broker)
        {
            var strategy = BuildStrategy<SimpleSqlExecutionStrategy>(broker);
            var template = new UserOverviewActiveTasksByProcessType(strategy);

            broker.SqlQueryExecute.SqlQuery = template.TransformText();
        }

        private static void ActiveTasksList(WorkflowReportingService broker)
        {
            var strategy = BuildStrategy<SimpleSqlExecutionStrategy>(broker);
            var template = new UserOverviewActiveTasksList(strategy);

            broker.SqlQueryExecute.SqlQuery = template.TransformText();
        }

        /// <summary>
        /// Unlike the other handlers, this one passes the DataTableExecutionStrategy both to the
        /// template and to Read. The strategy that supplied the filters while the SQL was rendered
        /// is therefore also the one that executes the query and returns the rows.
        /// </summary>
        private static DataTable AggregateStats(WorkflowReportingService broker)
        {
            var strategy = BuildStrategy<DataTableExecutionStrategy>(broker);
            var template = new UserOverviewAggregateStats(strategy);

            var query = template.TransformText();
            return strategy.Read(query);
        }

        /// <summary>
        /// Needs two strategies. The outer one carries the same user and process filters as the
        /// other handlers. The inner one comes from ValueFilter over PeriodGroupingEnum, reads the
        /// PeriodGrouping property, and lets the template group the AssignedTasks counts by period.
        /// </summary>
        private static void AssignedTasks(WorkflowReportingService broker)
        {
            // The variable names keep the "outter" spelling used throughout this file.
            var outterStrategy = BuildStrategy<SimpleSqlExecutionStrategy>(broker);
            var innerStrategy = ValueFilter<PeriodGroupingEnum>.BuildStrategy(broker, "PeriodGrouping");
            var template = new UserOverviewAssignedTasks(outterStrategy, innerStrategy);

            broker.SqlQueryExecute.SqlQuery = template.TransformText();
        }

        /// <summary>
        /// Built the same way as AssignedTasks. Only the template class differs, and it returns
        /// AverageDuration per Period instead of a count.
        /// </summary>
        private static void AverageTaskDuration(WorkflowReportingService broker)
        {
            var outterStrategy = BuildStrategy<SimpleSqlExecutionStrategy>(broker);
            var innerStrategy = ValueFilter<PeriodGroupingEnum>.BuildStrategy(broker, "PeriodGrouping");
            var template = new UserOverviewAverageTaskDuration(outterStrategy, innerStrategy);

            broker.SqlQueryExecute.SqlQuery = template.TransformText();
        }

        /// <summary>
        /// Shared by all seven handlers. The generic parameter lets each caller choose the concrete
        /// strategy type, for example SimpleSqlExecutionStrategy for deferred SQL or
        /// DataTableExecutionStrategy for AggregateStats, while the filter setup stays in one
        /// place.
        /// </summary>
        private static TExecutionStrategy BuildStrategy<TExecutionStrategy>(WorkflowReportingService broker)
            where TExecutionStrategy : BrokerSqlExecutionStrategy
        {
            // The UserFQNList input is read as string values, and each value is resolved through
            // broker.GetIdentityContainersForUserFqns rather than used as-is.
            var strategy = BrokerSqlExecutionStrategy.BuildStrategy<TExecutionStrategy, string>(broker, "UserFQNList", (p) => broker.GetIdentityContainersForUserFqns(p));
            // ProcessIdList is treated as a list of int values. This filter is added before the
            // strategy is returned, so every template receives both the user filter and the
            // process filter.
            strategy.BuildPropertyListFilter<int>("ProcessIdList");

            return strategy;
        }
    }
}
