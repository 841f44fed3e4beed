/*
 * Defines the SQL table type name and columns for SmartObject method parameter rows.
 * SmartObjectMethodName links each row to its method, and Position orders parameters within it.
 * Required is a string column here, whereas SmartObjectPropertyDataArray types Required as bool.
 */
using System.Data;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class SmartObjectMethodParameterDataArray : BaseDataArray
    {
        protected override string SubType => "[SmartBroker].[PublishSmartObjectMethodParameterTableType]";

        protected override DataTable GetRepresentativeTable()
        {
            return new DataTable(nameof(SmartObjectMethodParameter))
            {
                Columns =
                {
                    { "SmartObjectMethodName", typeof(string) },
                    { "Position", typeof(int) },
                    { "Name", typeof(string) },
                    { "DisplayName", typeof(string) },
                    { "Description", typeof(string) },
                    { "ServiceKeysXML", typeof(string) },
                    { "Required", typeof(string) },
                    { "Type", typeof(string) },
                    { "DefaultValue", typeof(string) }
                }
            };
        }
    }
}
