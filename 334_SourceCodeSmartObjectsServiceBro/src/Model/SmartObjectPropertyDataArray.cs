/*
 * Defines the SQL table type name and columns for SmartObject property rows, ordered by Position.
 * Required, System and Unique are bool columns, DefaultValue is text, and ServiceKeysXML holds the
 * service keys as XML text. Rows are kept by the inherited BaseDataArray.
 */
using System;
using System.Data;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class SmartObjectPropertyDataArray : BaseDataArray
    {
        protected override string SubType => "[SmartBroker].[PublishSmartObjectPropertyTableType]";

        protected override DataTable GetRepresentativeTable()
        {
            return new DataTable(nameof(SmartObjectProperty))
            {
                Columns =
                {
                    { "Position", typeof(int) },
                    { "Name", typeof(string) },
                    { "DisplayName", typeof(string) },
                    { "Description", typeof(string) },
                    { "ServiceKeysXML", typeof(string) },
                    { "Type", typeof(string) },
                    { "Required", typeof(bool) },
                    { "System", typeof(bool) },
                    { "Unique", typeof(bool) },
                    { "DefaultValue", typeof(string) }
                }
            };
        }
    }
}
