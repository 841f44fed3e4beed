/*
 * Turns execution block mappings into rows for the table type named by SubType. AddRange appends
 * one object array per mapping, and each array's values line up with the ten columns that
 * GetRepresentativeTable declares. It can be called for several blocks, so the rows of many
 * methods accumulate before being used.
 */
using System;
using System.Data;
using System.Linq;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class MappingDataArray : BaseDataArray
    {
        public MappingDataArray()
        {
            
        }

        protected override string SubType { get { return "[SmartBroker].[PublishMappingTableType]"; } }

        public void AddRange(SmartObjectMethod method, ExecutionBlock executionBlock)
        {
            // EmptyIfNull makes a null list count as zero, so no indexing happens in that case.
            // Count() is evaluated again on each pass.
            for (var i = 0; i < executionBlock.Mappings.EmptyIfNull().Count(); i++)
            {
                var mapping = executionBlock.Mappings[i];
                // The values must stay in the column order declared below. Position is 1-based and
                // restarts for each block, so the third mapping gets 3. Enums are written as their
                // names, and XPathXmlMappingType is written only when XPathValue is non-empty;
                // otherwise it is null.
                _objects.Add(new object[]
                {
                    method.Name,
                    executionBlock.ExecutionBlockNumber,
                    i + 1,
                    mapping.ServiceObjectElementName,
                    mapping.ServiceObjectElementType.ToString(),
                    mapping.SmartObjectElementName,
                    mapping.MappingType.ToString(),
                    mapping.MappedValue,
                    mapping.XPathValue,
                    !string.IsNullOrEmpty(mapping.XPathValue) ? mapping.XPathXmlMappingType.ToString() : null
                });
            }
        }

        protected override DataTable GetRepresentativeTable()
        {
            // The column names, types and order define the row layout that AddRange fills.
            return new DataTable("Mapping")
                   {
                       Columns =
                       {
                           {"SmartObjectMethodName", typeof(string)},
                           {"ExecutionBlockNumber", typeof(int)},
                           {"Position", typeof(int)},
                           {"ServiceObjectElementName", typeof(string)},
                           {"ServiceObjectElementType", typeof(string)},
                           {"SmartObjectElementName", typeof(string)},
                           {"MappingType", typeof(string)},
                           {"MappedValue", typeof(string)},
                           {"XPathValue", typeof(string)},
                           {"XPathXmlMappingType", typeof(string)},
                       }
                   };
        }
    }
}
