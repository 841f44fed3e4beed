/*
 * Defines the EscalationsReport service object and answers calls to it. DescribeSchema declares
 * shared and output properties, builds the Escalations method with its inputs, returns and
 * ordering, and registers the object in a folder of the same name. Execute maps a method name to
 * EscalationsMethod and, for Escalations, renders SQL text from a template given a
 * SimpleSqlExecutionStrategy, then stores it on broker.SqlQueryExecute.SqlQuery beside the
 * parameters the strategy added.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2.Templates;

namespace SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2
{
    /// <summary>
    ///     Service that provides the Escalations report
    /// </summary>
    internal static class EscalationsSvc
    {
        public const string Name = "EscalationsReport";

        public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders folders)
        {
            // ProcessInstanceID is the only input passed true; ActivityInstanceID and
            // EscalationType are passed false. WithOrderBy names ActivityInstanceID, placed among
            // the return declarations.
            var builder = new ServiceObjectBuilder<EscalationsMethod>(Name)
                .WithServiceType(Name)

                .WithFolder(Name)

                // ---------- Shared
                .WithProperty("ProcessInstanceID", SoType.Number)
                .WithProperty("ActivityInstanceID", SoType.Number)
  
                // Output Properties
                .WithProperty("ActivityInstanceDestinationID", SoType.Number)
                .WithProperty("EscalationID", SoType.Number)
                .WithProperty("EscalationType", SoType.Text)
                .WithProperty("DestinationUser", SoType.Text)
                .WithProperty("DestinationUserDisplay", SoType.Text)
                .WithProperty("EscalationName", SoType.Text)
                .WithProperty("EscalationDate", SoType.DateTime, typeof(DateTime))

                // ---------- Escalations
                .WithMethodBuilder(EscalationsMethod.Escalations)

                // Input Properties
                .WithInput(true, "ProcessInstanceID")
                .WithInput(false, "ActivityInstanceID")
                .WithInput(false, "EscalationType")

                // Output Properties
                .WithReturn("ProcessInstanceID")
                .WithOrderBy("ActivityInstanceID")
                .WithReturn("ActivityInstanceDestinationID")
                .WithReturn("EscalationID")
                .WithReturn("EscalationType")
                .WithReturn("DestinationUser")
                .WithReturn("DestinationUserDisplay")
                .WithReturn("EscalationName")
                .WithReturn("EscalationDate")
                .EndMethod();

            // The service object goes into its folder before the folder is created, and only then
            // is the object registered on the instance.
            builder.Folder.Add(builder.Service);
            folders.Create(builder.Folder);
            serviceInstance.ServiceObjects.Create(builder.Service);
        }

        public static void Execute(WorkflowReportingService broker, string method)
        {
            EscalationsMethod methodType;
            // Parsing ignores case, so "escalations" matches; a name outside the enum throws
            // ArgumentOutOfRangeException naming the object and method.
            if (!Enum.TryParse(method, true, out methodType))
                throw new ArgumentOutOfRangeException(broker.Service.ServiceObjects[0].Name + "." + method, Resources.exMethodNotSupported);

            switch (methodType)
            {
                case EscalationsMethod.Escalations: GetEscalations(broker); break;
                case EscalationsMethod.ProcessEscalations: break;
                case EscalationsMethod.ActivityEscalataions: break;
                case EscalationsMethod.EventEscalations: break;
            }
        }

        /// <summary>
        /// ActivityInstanceID and ProcessInstanceID become int table parameters with flags, and
        /// EscalationType a string one. The overload used also adds user parameters and tries the
        /// RangeStartDate and RangeEndDate range, which is set only if the executing object carries
        /// those properties, not declared in the schema above. All parameters and flags are in
        /// place before the template renders.
        /// </summary>
        private static void GetEscalations(WorkflowReportingService broker)
        {
            var excutionStrategy = BrokerSqlExecutionStrategy.BuildStrategy
                <SimpleSqlExecutionStrategy, int>(broker, "ProcessInstanceID", "ActivityInstanceID");
            excutionStrategy.SetFilterParameterList<string>("EscalationType");
            var query = new Escalations(excutionStrategy).TransformText();
            broker.SqlQueryExecute.SqlQuery = query;
        }

        private enum EscalationsMethod
        {
            Escalations,
            ProcessEscalations,
            ActivityEscalataions,
            EventEscalations
        }
    }
}
