/*
 * Defines the SQL table type name and columns for SmartObject method rows, ordered by Position.
 * ExecutionBlockNumber is an integer, and ServiceKeysXML and ServiceJoinDetailsXML hold XML as
 * text.
 */
using System.Data;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class SmartObjectMethodDataArray : BaseDataArray
    {
        protected override string SubType => "[SmartBroker].[PublishSmartObjectMethodTableType]";

        protected override DataTable GetRepresentativeTable()
        {
            return new DataTable(nameof(SmartObjectMethod))
            {
                Columns =
                {
                    { "Position", typeof(int) },
                    { "Name", typeof(string) },
                    { "DisplayName", typeof(string) },
                    { "Description", typeof(string) },
                    { "ServiceKeysXML", typeof(string) },
                    { "ExecutionBlockNumber", typeof(int) },
                    { "Transaction", typeof(string) },
                    { "Type", typeof(string) },
                    { "ServiceJoinDetailsXML", typeof(string) }
                }
            };
        }
    }
}
