/*
 * Registers a list-only service object for process data values and produces the SQL that lists
 * them. DescribeSchema declares five properties with no display names. It exposes one List method
 * in which DataTypeId is only returned. Execute parses the method name and dispatches to
 * ListProcessData. ListProcessData flags the broker for SQL execution, builds a filter strategy
 * from the inputs, and stores the ListProcessData template's text as the query.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2.Templates;

namespace SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2
{
    class ProcessDataSvc
    {
        public const string serviceType = "processData";
        public const string Name = "ProcessData";
        public const string DisplayName = "Process Data";

        enum ProcessDataMethod
        {
            ListProcessData
        }

        public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders folders)
        {
            // The input and return lists must use the same names passed to WithProperty. A null
            // display argument is passed for each property.
            var peBuilder = new ServiceObjectBuilder<ProcessDataMethod>(Name, DisplayName)
                .WithServiceType(serviceType)
                .WithFolder(Name, parentFolderId: null)
                // Process Data properties
                .WithProperty("ProcessName", SoType.Text, typeof(string), null)
                .WithProperty("ProcessInstanceID", SoType.Number, typeof(int), null)
                .WithProperty("DataName", SoType.Text, typeof(string), null)
                .WithProperty("DataValue", SoType.Text, typeof(string), null)
                .WithProperty("DataTypeId", SoType.Number, typeof(int), null)
                .WithMethodBuilder(ProcessDataMethod.ListProcessData, MethodType.List)
                    .WithInput(false, "ProcessName", "ProcessInstanceID", "DataName", "DataValue")
                    .WithReturn("ProcessName", "ProcessInstanceID", "DataName", "DataValue" , "DataTypeId")
                .EndMethod();

            // The service goes into the folder first, then the folder is created, then the service
            // object is registered on the instance.
            peBuilder.Folder.Add(peBuilder.Service);
            folders.Create(peBuilder.Folder);
            serviceInstance.ServiceObjects.Create(peBuilder.Service);
        }

        public static void Execute(WorkflowReportingService broker, string method)
        {
            // Parsing ignores case. A name that matches no member throws.
            if (!System.Enum.TryParse<ProcessDataMethod>(method, true, out ProcessDataMethod peMethod))
            {
                // This message is a fixed English string and does not come from Resources.
                throw new System.InvalidOperationException($"Method not supported {broker.Service.ServiceObjects[0].Name}.{method}");
            }

            switch (peMethod)
            {
                case ProcessDataMethod.ListProcessData:
                    ListProcessData(broker);
                    return;
            }
        }
        private static void ListProcessData(WorkflowReportingService broker)
        {
            // This flag makes the broker run the query text assigned at the end of this method.
            broker.IsSqlExecute = true;

            // ProcessName and the two text properties DataName and DataValue are handed to the
            // strategy builder.
            var strategy = BrokerSqlExecutionStrategy.BuildStrategy<SimpleSqlExecutionStrategy, string>(broker, "ProcessName", new[]{
                "DataName", "DataValue"
            });

            // Advanced Filter
            strategy.SetFilterParameterList<int>("ProcessInstanceID");

            // The template is built after all filters are set, because it reads them from the
            // strategy.
            Templates.ListProcessData t_ProcessData = new Templates.ListProcessData(strategy);

            // Only the query text is stored here; the broker runs it later.
            broker.SqlQueryExecute.SqlQuery = t_ProcessData.TransformText();
        }
    }
}
