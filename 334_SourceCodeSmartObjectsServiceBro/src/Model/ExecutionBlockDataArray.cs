/*
 * Collects one row per execution block of a SmartObject method into the inherited _objects list,
 * for the SQL table type named by SubType. AddRange supplies the values and GetRepresentativeTable
 * the column layout, so both must keep the same seven-column order.
 */
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using System;
using System.Data;
using System.Linq;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class ExecutionBlockDataArray : BaseDataArray
    {
        protected override string SubType => "[SmartBroker].[PublishExecutionBlockTableType]";

        public void AddRange(SmartObjectMethod method)
        {
            // EmptyIfNull makes a null block list count as zero, so the indexer below is never
            // reached when ExecutionBlocks is null. Position is ii + 1, so the first block gets
            // Position 1 and the third gets 3.
            for (int ii = 0; ii < method.ExecutionBlocks.EmptyIfNull().Count(); ii++)
            {
                var block = method.ExecutionBlocks[ii];
                _objects.Add(new object[] { method.Name, ii + 1, block.ExecutionBlockNumber, block.MethodName, block.ServiceInstanceGuid, block.ServiceObjectName, block.ServiceObjectVersion });
            }
        }

        protected override DataTable GetRepresentativeTable()
        {
            return new DataTable(nameof(ExecutionBlock))
            {
                Columns =
                {
                    { "SmartObjectMethodName", typeof(string) },
                    { "Position", typeof(int) },
                    { "ExecutionBlockNumber", typeof(int) },
                    { "MethodName", typeof(string) },
                    { "ServiceInstanceGuid", typeof(Guid) },
                    { "ServiceObjectName", typeof(string) },
                    { "ServiceObjectVersion", typeof(string) }
                }
            };
        }
    }
}
