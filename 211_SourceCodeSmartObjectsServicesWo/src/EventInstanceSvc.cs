/*
 * Registers an event-instance report as a service object and turns calls to its one method into
 * SQL text. DescribeSchema declares the object's properties and the Events method, places the
 * object in a folder of the same name, and registers both with the service instance. Execute maps
 * the incoming method name onto the private enum and sends Events to GetEventInstancesList. That
 * method reads the input properties of the first service object on the broker and copies them into
 * an EventInstanceList template. It then stores the generated text on broker.SqlQueryExecute; it
 * does not run the query itself.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Data;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2;
using SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2.Templates;
using ServiceObject = SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    internal static class EventInstanceSvc
    {
        /// <summary>
        /// Used three times in DescribeSchema: as the service object name, its service type and its
        /// folder name.
        /// </summary>
        public const string Name = "EventInstanceReport";

        public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders folders)
        {
            // Properties must be declared with WithProperty before the method builder refers to
            // them by name in WithInput, WithReturn and WithOrderBy. All six inputs are passed as
            // false in the first argument.
            ServiceObjectBuilder<EventInstanceMethods> builder = new ServiceObjectBuilder<EventInstanceMethods>(Name)
                                                                     .WithServiceType(Name)
                                                                     .WithFolder(Name)
                                                                     .WithProperty("ProcessInstanceID", SoType.Number)
                                                                     .WithProperty("ActivityInstanceID", SoType.Number)
                                                                     .WithProperty("EventInstanceId", SoType.Number)
                                                                     .WithProperty("ActivityName")
                                                                     .WithProperty("EventName")
                                                                     .WithProperty("EventDescription")
                                                                     .WithProperty("EventType")
                                                                     .WithProperty("Status")
                                                                     .WithProperty("Priority")
                                                                     .WithProperty("DestinationUser")
                                                                     .WithProperty("DestinationUserDisplay")
                                                                     .WithProperty("RangeStartDate", SoType.Date)
                                                                     .WithProperty("RangeEndDate", SoType.Date)
                                                                     .WithProperty("StartDate", SoType.DateTime)
                                                                     .WithProperty("FinishDate", SoType.DateTime)
                                                                     .WithProperty("Duration", SoType.Number)
                                                                     .WithProperty("IPCCount", SoType.Number)
                                                                     .WithProperty("EscalationCount", SoType.Number)
                                                                     .WithProperty("IncludeServerEvents", SoType.YesNo)
                                                                     .WithMethodBuilder(EventInstanceMethods.Events)
                .WithInput(false, "ProcessInstanceID")
                .WithInput(false, "ActivityInstanceID")
                .WithInput(false, "EventInstanceId")
                .WithInput(false, "RangeStartDate")
                .WithInput(false, "RangeEndDate")
                .WithInput(false, "IncludeServerEvents")
                .WithReturn("ProcessInstanceID")
                .WithReturn("ActivityInstanceID")
                .WithOrderBy("EventInstanceId")
                .WithReturn("ActivityName")
                .WithReturn("EventName")
                .WithReturn("EventDescription")
                .WithReturn("EventType")
                .WithReturn("Status")
                .WithReturn("Priority")
                .WithReturn("DestinationUser")
                .WithReturn("DestinationUserDisplay")
                .WithReturn("StartDate")
                .WithReturn("FinishDate")
                .WithReturn("Duration")
                .WithReturn("IPCCount")
                .WithReturn("EscalationCount")
                .EndMethod();

            // The service object is added to the folder before the folder is created, so the
            // folder is created already holding it; the object is then registered separately on
            // the service instance.
            builder.Folder.Add(builder.Service);
            folders.Create(builder.Folder);
            serviceInstance.ServiceObjects.Create(builder.Service);
        }

        /// <summary>
        /// Member names are matched case-insensitively against the method name passed to Execute,
        /// so the name "Events" here must match the name given to WithMethodBuilder in
        /// DescribeSchema.
        /// </summary>
        private enum EventInstanceMethods
        {
            Events = 1
        }

        public static void Execute(WorkflowReportingService broker, string method)
        {
            EventInstanceMethods processInstancesMethods;
            // Enum.TryParse with ignoreCase true accepts "events" or "EVENTS", and also a numeric
            // string such as "1", which parses to Events.
            if (!Enum.TryParse(method, true, out processInstancesMethods))
                throw new ArgumentOutOfRangeException(broker.Service.ServiceObjects[0].Name + "." + method, Resources.exMethodNotSupported);
            switch (processInstancesMethods)
            {
                case EventInstanceMethods.Events:
                    GetEventInstancesList(broker);
                    break;
            }
        }

        /// <summary>
        /// Each numeric input is parsed from its string form, and a null value becomes 0. Only IDs
        /// greater than 0 are registered as SQL parameters, so 0 or a negative ID leaves that
        /// filter unset. A non-numeric value makes int.Parse throw FormatException.
        /// </summary>
        private static void GetEventInstancesList(WorkflowReportingService broker)
        {
            ServiceObject svcObj = broker.Service.ServiceObjects[0];
            SimpleSqlExecutionStrategy excStrategy = new SimpleSqlExecutionStrategy(broker);
            // User parameters are set on the strategy before the template is built from it, and
            // before any per-ID SetSqlParameter call.
            excStrategy.SetUserParameters();
            EventInstanceList template = new EventInstanceList(excStrategy);
            template.SetDateRange();
            // Example: a Value of 42 gives "42", then 42, so "ProcessInstanceID" is registered; a
            // null Value gives "0", then 0, and no parameter is registered.
            template.ProcessInstanceID = int.Parse(svcObj.Properties["ProcessInstanceID"].Value?.ToString() ?? "0");
            if (template.ProcessInstanceID > 0)
                excStrategy.SetSqlParameter("ProcessInstanceID");
            template.ActivityInstanceID = int.Parse(svcObj.Properties["ActivityInstanceID"].Value?.ToString() ?? "0");
            if (template.ActivityInstanceID > 0)
                excStrategy.SetSqlParameter("ActivityInstanceID");
            template.EventInstanceID = int.Parse(svcObj.Properties["EventInstanceId"].Value?.ToString() ?? "0");
            if (template.EventInstanceID > 0)
                excStrategy.SetSqlParameter("EventInstanceId");
            // A null value gives false without parsing. Otherwise bool.Parse accepts only "True"
            // or "False" in any case, so a value such as "1" or "yes" throws FormatException.
            template.IncludeServerEvents = svcObj.Properties["IncludeServerEvents"].Value != null &&
                                           bool.Parse(svcObj.Properties["IncludeServerEvents"].Value.ToString());
            // TransformText runs after every template property is set, so the generated text
            // reflects the date range, the IDs and the server-event flag.
            var results = template.TransformText();
            broker.SqlQueryExecute.SqlQuery = results;
        }
    }
}
