/*
 * Describes the row layout for publishing service object method parameters. It gives BaseDataArray
 * a schema-qualified table type name through SubType and an empty DataTable whose columns define
 * each row.
 */
using System.Data;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class ServiceObjectMethodParameterDataArray : BaseDataArray
    {
        public ServiceObjectMethodParameterDataArray()
        {
        }

        protected override string SubType
        {
            get { return "[SmartBroker].[PublishServiceObjectMethodParameterTableType]"; }
        }

        /// <summary>
        /// Builds a new, empty table on every call, so callers never share rows. Its sixteen
        /// columns are typed Guid for ServiceInstanceGuid, int for Position, bool for IsRequired
        /// and string for all the rest.
        /// </summary>
        protected override DataTable GetRepresentativeTable()
        {
            return new System.Data.DataTable("ServiceObjectMethodParameter")
            {
                Columns =
                {
                    {"ServiceInstanceGuid", typeof (System.Guid)},
                    {"ServiceObjectName", typeof (string)},
                    {"ServiceObjectVersion", typeof (string)},
                    {"MethodName", typeof (string)},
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
                    {"IsRequired", typeof (bool)}
                }
            };
        }
    }
}
