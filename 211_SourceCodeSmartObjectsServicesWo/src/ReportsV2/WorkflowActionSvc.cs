/*
 * Exposes workflow worklist actions through the workflow client API instead of generating SQL.
 * Three methods are offered: List returns the actions on one worklist item, Execute runs one of
 * those actions by name, and GetAllValidActions lists every action across a user's worklist. List
 * and Execute address a worklist item by a serial number built from the process instance ID and
 * the activity instance destination ID. Each call opens its own connection from the
 * "WorkflowServer" connection string and disposes it within a using block.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.Workflow.Client;
using System;
using System.Data;
using System.Linq;
using Action = SourceCode.Workflow.Client.Action;

namespace SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2
{
    /// <summary>
    /// Member names double as the method names parsed in Execute and the names registered in
    /// DescribeSchema.
    /// </summary>
    enum WorkflowActionMethod
    {
        Execute,
        List,
        GetAllValidActions
    }
    static class WorkflowActionSvc
    {
        public const string Name = "WorkflowAction";

        public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders folders)
        {
            // UserFQN is an input to GetAllValidActions only. List and Execute take
            // ProcessInstanceID and ActivityInstanceDestinationID, and Execute also takes
            // ActionName.
            var peBuilder = new ServiceObjectBuilder<WorkflowActionMethod>(Name)
                .WithServiceType(Name)
                .WithFolder(Name, parentFolderId: null)
                .WithProperty("ActionName", SoType.Text)
                .WithProperty("ActivityInstanceDestinationID", SoType.Number)
                .WithProperty("ActivityName", SoType.Text)
                .WithProperty("ProcessInstanceID", SoType.Number)
                .WithProperty("UserFQN", SoType.Text)
                .WithMethodBuilder(WorkflowActionMethod.List, MethodType.List)
                    .WithInput(true, "ProcessInstanceID", "ActivityInstanceDestinationID")
                    .WithReturn("ActionName")
                .EndMethod()
                .WithMethodBuilder(WorkflowActionMethod.Execute, MethodType.Execute)
                    .WithInput(true, "ProcessInstanceID", "ActivityInstanceDestinationID", "ActionName")
                .EndMethod()
                .WithMethodBuilder(WorkflowActionMethod.GetAllValidActions, MethodType.List)
                    .WithInput(false, "UserFQN")
                    .WithReturn("ActionName", "ProcessInstanceID", "ActivityName", "ActivityInstanceDestinationID")
                .EndMethod();

            peBuilder.Folder.Add(peBuilder.Service);
            folders.Create(peBuilder.Folder);
            serviceInstance.ServiceObjects.Create(peBuilder.Service);
        }

        /// <summary>
        /// Returns null for Execute and a filled table for the two list methods.
        /// </summary>
        public static DataTable Execute(WorkflowReportingService broker, string method)
        {
            if (!Enum.TryParse(method, true, out WorkflowActionMethod enumMethod))
            {
                throw new InvalidOperationException(Resources.exMethodNotSupported + ": " + broker.Service.ServiceObjects[0].Name + "." + method);
            }

            DataTable response = null;
            switch (enumMethod)
            {
                case WorkflowActionMethod.List:
                    response = List(broker);
                    break;
                case WorkflowActionMethod.Execute:
                    Execute(broker);
                    break;
                case WorkflowActionMethod.GetAllValidActions:
                    response = GetAllValidActions(broker);
                    break;
                // Reached when a numeric string parses to a value that is not a declared member,
                // such as "7".
                default:
                    throw new InvalidOperationException(Resources.exMethodNotSupported + ": " + broker.Service.ServiceObjects[0].Name + "." + method);
            }

            return response;
        }
        private static DataTable GetAllValidActions(WorkflowReportingService broker)
        {
            string userFqn = null;

            Property property = broker.Service.ServiceObjects[0].Properties["UserFQN"];
            // A missing, null or whitespace-only UserFQN leaves userFqn null, and that null
            // becomes ManagedUser.
            if (property != null && property.Value != null && !string.IsNullOrWhiteSpace(property.Value.ToString()))
            {
                userFqn = property.Value.ToString();
            }

            // The rows below write columns named after the service object's properties, so this
            // table has to contain those columns.
            var table = broker.Service.ServiceObjects[0].Properties.ToTable();

            using (Connection conn = OpenConnection())
            {
                // Produces one row per action on each worklist item. An item with no actions adds
                // nothing, and OfType skips entries that are not WorklistItem.
                foreach (WorklistItem worklistItem in conn.OpenWorklist(new WorklistCriteria() { ManagedUser = userFqn }).OfType<WorklistItem>())
                {
                    foreach (Action act in worklistItem.Actions)
                    {
                        var row = table.NewRow();
                        row["ActionName"] = act.Name;
                        row["ProcessInstanceID"] = worklistItem.ProcessInstance.ID;
                        row["ActivityName"] = worklistItem.ActivityInstanceDestination.Name;
                        row["ActivityInstanceDestinationID"] = worklistItem.ActivityInstanceDestination.ID;
                        table.Rows.Add(row);
                    }
                }
            }

            return table;
        }
        static Connection OpenConnection()
        {
            ConnectionSetup connectionSetup = new ConnectionSetup();

            // The connection string is read from application configuration on every call, so each
            // method opens a fresh connection.
            string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["WorkflowServer"].ConnectionString;

            connectionSetup.ParseConnectionString(connectionString);

            Connection conn = new Connection();
            
            // The caller owns the opened connection and disposes it through a using block.
            conn.Open(connectionSetup);

            return conn;
        }
        static DataTable List(WorkflowReportingService broker)
        {
            broker.IsSqlExecute = false;

            // Validates both IDs and builds the serial number before any connection is opened.
            string serialNumber = GetSerialNumber(broker);

            WorklistItem workItem;
            using (var conn = OpenConnection())
            {
                workItem = conn.OpenWorklistItem(serialNumber);
            }

            var table = broker.Service.ServiceObjects[0].Properties.ToTable();

            // A missing item or a null action collection returns the empty table, not an error.
            if (workItem == null || workItem.Actions == null)
            {
                return table;
            }

            // Only ActionName is filled, so the other columns stay empty in each row.
            foreach (Action ea in workItem.Actions)
            {
                var row = table.NewRow();

                row["ActionName"] = ea.Name;

                table.Rows.Add(row);
            }

            return table;
        }

        static void Execute(WorkflowReportingService broker)
        {
            // Marks the broker as not running SQL, because the work happens directly through the
            // workflow client.
            broker.IsSqlExecute = false;

            string ActionName = broker.Service.ServiceObjects[0].GetString("ActionName");

            // A blank name is rejected before any connection is opened.
            if (string.IsNullOrWhiteSpace(ActionName))
            {
                throw new ArgumentOutOfRangeException(nameof(ActionName), ActionName, Resources.PropMustNotBeNullOrEmpty);
            }

            var serialNumber = GetSerialNumber(broker);

            WorklistItem work_item;
            using (Connection conn = OpenConnection())
            {
                work_item = conn.OpenWorklistItem(serialNumber);

                // An unknown serial number, or an item without actions, ends the call without
                // executing anything and without an error.
                if (work_item == null || work_item.Actions == null)
                {
                    return;
                }

                // The match is exact and case-sensitive, and the first action with that name wins.
                Action action = work_item.Actions.OfType<Action>().FirstOrDefault(a => { return a.Name == ActionName; });

                if (action == null)
                {
                    return;
                }

                // Runs while the connection is still open inside the using block.
                action.Execute();
            }
        }

        private static string GetSerialNumber(WorkflowReportingService broker)
        {
            // A missing or zero ID throws. The serial number joins the IDs with an underscore, so
            // process 12 and destination 345 give "12_345".
            int activityInstanceID = broker.Service.ServiceObjects[0].GetInt32("ActivityInstanceDestinationID") ?? 0;
            if (activityInstanceID == 0)
            {
                throw new ArgumentOutOfRangeException("ActivityInstanceDestinationID", activityInstanceID, Resources.PropMustBeGreaterThanZero);
            }

            int processInstanceID = broker.Service.ServiceObjects[0].GetInt32("ProcessInstanceID") ?? 0;
            if (processInstanceID == 0)
            {
                throw new ArgumentOutOfRangeException("ProcessInstanceID", processInstanceID, Resources.PropMustBeGreaterThanZero);
            }

            string serialNumber = string.Concat(processInstanceID, "_", activityInstanceID);
            return serialNumber;
        }
    }
}
