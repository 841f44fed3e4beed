using static SourceCode.SmartObjects.Services.K2Management.Extensions.IDataReaderExtensions;
namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client
{
    public class ServerUsageItem
    {
        internal static System.Collections.Generic.IEnumerable<ServerUsageItem> GetEnumerable()
        {
            // This is an iterator, so the command and reader stay open until enumeration finishes
            // or the enumerator is disposed.
            using (var command = Data.DatabaseContext.CreateCommand())
            {
                command.CommandText = "[HostServer].[GetServerUsage]";
                command.CommandType = System.Data.CommandType.StoredProcedure;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Month comes back as a string and is parsed with the current culture. A
                        // null or unparsable value throws while enumerating.
                        yield return new ServerUsageItem
                        {
                            Month = System.DateTime.Parse(reader.GetValueOrDefault<string>("Month")),
                            WorkflowDefinitionCount = reader.GetValueOrDefault<int>("WorkflowDefinitionCount"),
                            ProcessInstanceCount = reader.GetValueOrDefault<int>("ProcessInstanceCount"),
                            ActivityInstanceCount = reader.GetValueOrDefault<int>("ActivityInstanceCount"),
                            EventInstanceCount = reader.GetValueOrDefault<int>("EventInstanceCount"),
                            SmartObjectCount = reader.GetValueOrDefault<int>("SmartObjectCount"),
                            FormCount = reader.GetValueOrDefault<int>("FormCount"),
                            ViewCount = reader.GetValueOrDefault<int>("ViewCount")
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the Month.
        /// </summary>
        public System.DateTime Month { get; set; }

        /// <summary>
        /// Gets or sets the WorkflowDefinitionCount.
        /// </summary>
        public int WorkflowDefinitionCount { get; set; }

        /// <summary>
        /// Gets or sets the ProcessInstanceCount.
        /// </summary>
        public int ProcessInstanceCount { get; set; }

        /// <summary>
        /// Gets or sets the ActivityInstanceCount.
        /// </summary>
        public int ActivityInstanceCount { get; set; }

        /// <summary>
        /// Gets or sets the EventInstanceCount.
        /// </summary>
        public int EventInstanceCount { get; set; }

        /// <summary>
        /// Gets or sets the SmartObjectCount.
        /// </summary>
        public int SmartObjectCount { get; set; }

        /// <summary>
        /// Gets or sets the FormCount.
        /// </summary>
        public int FormCount { get; set; }

        /// <summary>
        /// Gets or sets the ViewCount.
        /// </summary>
        public int ViewCount { get; set; }
    }
}
