/*
 * Defines the SQL table type name and columns for one row per SmartObject, identified by Guid.
 * Version is a long here, unlike the string versions in the service object arrays.
 * SmartObjectCheckSum holds an integer checksum. The XML columns and default method names are
 * plain strings, and rows are kept by the inherited BaseDataArray.
 */
using System;
using System.Data;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class SmartObjectDataArray : BaseDataArray
    {
        protected override string SubType => "[SmartBroker].[PublishSmartObjectTableType]";

        protected override DataTable GetRepresentativeTable()
        {
            return new DataTable(nameof(SmartObject))
            {
                Columns =
                {
                    { "Guid", typeof(Guid) },
                    { "Name", typeof(string) },
                    { "Version", typeof(long) },
                    { "DisplayName", typeof(string) },
                    { "Description", typeof(string) },
                    { "ServiceKeysXML", typeof(string) },
                    { "IsExtendible", typeof(bool) },
                    { "Mode", typeof(string) },
                    { "CreatedFromLocal", typeof(bool) },
                    { "TypesXML", typeof(string) },
                    { "DefaultMethodList", typeof(string) },
                    { "DefaultMethodRead", typeof(string) },
                    { "DefaultMethodReport", typeof(string) },
                    { "LookupXML", typeof(string) },
                    { "SmartObjectCheckSum", typeof(int) }
                }
            };
        }
    }
}
