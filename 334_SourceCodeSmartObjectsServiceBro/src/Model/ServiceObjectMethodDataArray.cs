/*
 * Defines the SQL table type name and column layout for service object method rows. The first
 * three columns tie each method to its service object, and Position orders methods within it.
 * InputXML, ReturnXML and RequiredXML carry their data as XML text. Rows are kept by the inherited
 * BaseDataArray.
 */
using System;
using System.Data;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class ServiceObjectMethodDataArray : BaseDataArray
    {
        protected override string SubType => "[SmartBroker].[PublishServiceObjectMethodTableType]";

        protected override DataTable GetRepresentativeTable()
        {
            return new DataTable(nameof(ServiceObjectMethod))
            {
                Columns =
                {
                    { "ServiceInstanceGuid", typeof(Guid) },
                    { "ServiceObjectName", typeof(string) },
                    { "ServiceObjectVersion", typeof(string) },

                    { "Position", typeof(int) },
                    { "Name", typeof(string) },
                    { "DisplayName", typeof(string) },
                    { "Description", typeof(string) },
                    { "ServiceKeysXML", typeof(string) },
                    { "Class", typeof(string) },
                    { "Type", typeof(string) },
                    { "InputXML", typeof(string) },
                    { "ReturnXML", typeof(string) },
                    { "RequiredXML", typeof(string) }
                }
            };
        }
    }
}
