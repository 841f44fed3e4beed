/*
 * Registers a list-only service object for process data audit entries and turns each call into SQL
 * text instead of running it directly. DescribeSchema declares seven properties and one List
 * method. DataTypeId is only returned and cannot be used as an input filter. Execute parses the
 * method name and dispatches to ListProcessDataAudit. That method marks the broker for SQL
 * execution and builds a filter strategy from the first service object's inputs. It narrows
 * DateChanged to a one-day window, then stores the ProcessDataAudit template's TransformText
 * output as the broker's query.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2.Templates;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2
{
    class ProcessDataAuditSvc
    {
        public const string serviceType = "processDataAudit";
        public const string Name = "ProcessDataAudit";
        public const string DisplayName = "Process Data Audit";

        enum ProcessDataAuditMethod
        {
            ListProcessDataAudit
        }

        public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders folders)
        {
            // The method builder's input and return lists refer to properties by the names given
            // in WithProperty, so a renamed property must change in all three places.
            var peBuilder = new ServiceObjectBuilder<ProcessDataAuditMethod>(Name, DisplayName)
                .WithServiceType(serviceType)
                .WithFolder(Name, parentFolderId: null)
                // Process Data Audit Log properties
                .WithProperty("ProcessName", SoType.Text, typeof(string), "Process Name")
                .WithProperty("ProcInstID", SoType.Number, typeof(int), "Process Instance ID")
                .WithProperty("DataName", SoType.Text, typeof(string), "Data Name")
                .WithProperty("Destination", SoType.Text, typeof(string), "Destination")
                .WithProperty("CurrentValue", SoType.Text, typeof(string), "Current Value")
                .WithProperty("DateChanged", SoType.DateTime, typeof(DateTime), "Date Changed")
                .WithProperty("DataTypeId", SoType.Number, typeof(int), Resources.DataTypeId_DisplayName, Resources.DataTypeId_Description)
                .WithMethodBuilder(ProcessDataAuditMethod.ListProcessDataAudit, MethodType.List)
                    .WithInput(false, "ProcessName", "ProcInstID", "DataName", "Destination", "CurrentValue", "DateChanged")
                    .WithReturn("ProcessName", "ProcInstID", "DataName", "Destination", "CurrentValue", "DateChanged", "DataTypeId")
                .EndMethod();

            // The service is placed in the folder before the folder is created, and only then is
            // the service object registered on the instance.
            peBuilder.Folder.Add(peBuilder.Service);
            folders.Create(peBuilder.Folder);
            serviceInstance.ServiceObjects.Create(peBuilder.Service);
        }

        public static void Execute(WorkflowReportingService broker, string method)
        {
            // Parsing ignores case, so "listprocessdataaudit" is accepted. An unknown name throws,
            // and the message includes the first service object's name.
            if (!Enum.TryParse(method, true, out ProcessDataAuditMethod peMethod))
            {
                throw new InvalidOperationException($"{Resources.exMethodNotSupported} {broker.Service.ServiceObjects[0].Name}.{method}");
            }

            switch (peMethod)
            {
                case ProcessDataAuditMethod.ListProcessDataAudit:
                    ListProcessDataAudit(broker);
                    return;
            }
        }

        private static void ListProcessDataAudit(WorkflowReportingService broker)
        {
            // This flag tells the broker to run the query text assigned to
            // SqlQueryExecute.SqlQuery at the end of this method.
            broker.IsSqlExecute = true;

            // ProcessName and the three text properties are handed to the strategy builder
            // together with the broker.
            var strategy = BrokerSqlExecutionStrategy.BuildStrategy<SimpleSqlExecutionStrategy, string>(broker, "ProcessName", new[]{
                "DataName", "Destination", "CurrentValue"
            });

            // The date filter is read separately from the other inputs so that it can become a
            // range instead of an equality test.
            var updatedDate = broker.Service.ServiceObjects[0].GetDateTime("DateChanged");

            if (updatedDate.HasValue)
            {
                // this is required to ensure that only this date is received
                // as Date is an alias for DateTime, and t-sql convert from DateTime to date uses rounding
                var rangeStartDate = updatedDate.Value.Date;

                strategy.AddFilter("RangeStartDate");
                strategy.SetParameter("RangeStartDate", rangeStartDate, SoType.DateTime);

                // The end is midnight of the next day, so the window spans exactly 24 hours from
                // rangeStartDate.
                var rangeEndDate = rangeStartDate.AddDays(1);

                strategy.AddFilter("RangeEndDate");
                strategy.SetParameter("RangeEndDate", rangeEndDate, SoType.DateTime);
            }

            // Advanced filter
            strategy.SetFilterParameterList<int>("ProcInstID");

            // The template receives the strategy with all filters and parameters already set, so
            // every AddFilter and SetParameter call must come before this line.
            var t_ProcessDataTransformation = new SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2.Templates.ProcessDataAudit(strategy);

            // Only the query text is stored here; the broker runs it later because IsSqlExecute
            // was set.
            broker.SqlQueryExecute.SqlQuery = t_ProcessDataTransformation.TransformText();
        }
    }
}
