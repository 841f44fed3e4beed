/*
 * Defines the SQL table type name and columns for one row per service object, identified by
 * service instance GUID, name and version. ServiceObjectCheckSum holds an integer checksum, and
 * ServiceKeysXML holds the service keys as XML text.
 */
using System;
using System.Data;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class ServiceObjectDataArray : BaseDataArray
    {
        protected override string SubType => "[SmartBroker].[PublishServiceObjectTableType]";

        protected override DataTable GetRepresentativeTable()
        {
            return new DataTable(nameof(ServiceObject))
            {
                Columns =
                {
                    { "ServiceInstanceGuid", typeof(Guid) },
                    { "Name", typeof(string) },
                    { "Version", typeof(string) },
                    { "DisplayName", typeof(string) },
                    { "Description", typeof(string) },
                    { "ServiceKeysXML", typeof(string) },
                    { "Active", typeof(bool) },
                    { "Type", typeof(string) },
                    { "ServiceObjectCheckSum", typeof(int) }
                }
            };
        }
    }
}
