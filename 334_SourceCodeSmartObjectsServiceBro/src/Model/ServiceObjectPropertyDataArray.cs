/*
 * Describes the row layout for publishing service object properties. It gives BaseDataArray a
 * schema-qualified table type name through SubType and an empty DataTable that defines each row's
 * columns.
 */
using System.Data;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class ServiceObjectPropertyDataArray : BaseDataArray
    {
        public ServiceObjectPropertyDataArray()
        {
        }

        protected override string SubType
        {
            get { return "[SmartBroker].[PublishServiceObjectPropertyTableType]"; }
        }

        /// <summary>
        /// Returns a fresh empty table on each call with fifteen columns. Unlike the method
        /// parameter layout, it has no MethodName or IsRequired column and ends with a string
        /// ExtendType; Position stays int and ServiceInstanceGuid stays Guid.
        /// </summary>
        protected override DataTable GetRepresentativeTable()
        {
            return new DataTable("ServiceObjectProperty")
            {
                Columns =
                {
                    {"ServiceInstanceGuid", typeof (System.Guid)},
                    {"ServiceObjectName", typeof (string)},
                    {"ServiceObjectVersion", typeof (string)},
                    {"Position", typeof (int)},
                    {"Name", typeof (string)},
                    {"DisplayName", typeof (string)},
                    {"Description", typeof (string)},
                    {"ServiceKeysXML", typeof (string)},
                    {"SoType", typeof (string)},
                    {"Type", typeof (string)},
                    {"Class", typeof (string)},
                    {"XPaths", typeof (string)},
                    {"Schema", typeof (string)},
                    {"XmlDocument", typeof (string)},
                    {"ExtendType", typeof (string)}
                }
            };
        }
    }
}
