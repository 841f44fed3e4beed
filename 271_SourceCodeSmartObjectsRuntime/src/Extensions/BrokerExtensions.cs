/*
 * Copies reader options onto a Broker before it executes. The list overload copies page number and
 * size. The SQL query overload checks the start/max record window, resets an invalid window to
 * zero, and returns whether any window was set.
 */
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.ServiceBroker;

namespace SourceCode.SmartObjects.Runtime.Extensions
{
    /// <summary>
    /// Broker extensions
    /// </summary>
    public static class BrokerExtensions
    {
        /// <summary>
        /// Set broker options
        /// </summary>
        public static void SetBrokerOptions(this Broker broker, ExecuteListReaderOptions options)
        {
            broker.PageNumber = options.PageNumber;
            broker.PageSize = options.PageSize;
            broker.OmitRecordsAffected = options.OmitRecordsAffected;
            broker.IncludeTotalRecordCount = options.IncludeTotalRecordCount;
        }

        /// <summary>
        /// Set broker options
        /// </summary>
        public static bool SetBrokerOptions(this Broker broker, ExecuteSQLQueryReaderOptions options)
        {
            bool hasNext = false;

            // A window is used only when both values are non-negative; for example, StartRecord 10
            // and MaxRecords 0 gives true, and 0 and 0 gives false.
            if (options.StartRecord >= 0 && options.MaxRecords >= 0)
            {
                hasNext = (options.StartRecord != 0 || options.MaxRecords != 0);
            }
            else
            {
                // If either value is negative, both are reset, which also changes the caller's
                // options object, and the method returns false.
                options.StartRecord = 0;
                options.MaxRecords = 0;
            }

            broker.StartRecord = options.StartRecord;
            broker.MaxRecords = options.MaxRecords;

            broker.OmitRecordsAffected = options.OmitRecordsAffected;
            broker.IncludeTotalRecordCount = options.IncludeTotalRecordCount;

            return hasNext;
        }
    }
}
