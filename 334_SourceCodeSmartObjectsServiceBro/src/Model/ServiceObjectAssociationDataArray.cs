/*
 * Defines the SQL table type name and column layout for rows describing service object
 * associations. The first three columns identify the owning service object by instance GUID, name
 * and version, and Position orders associations within it. This class only fixes the shape; rows
 * are kept by the inherited BaseDataArray.
 */
using System;
using System.Data;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class ServiceObjectAssociationDataArray : BaseDataArray
    {
        protected override string SubType => "[SmartBroker].[PublishServiceObjectAssociationTableType]";

        /// <summary>
        /// Column names such as AssociationType and PropertiesXML match the columns that
        /// ServiceObjectAssociation.Parse reads back.
        /// </summary>
        protected override DataTable GetRepresentativeTable()
        {
            return new DataTable(nameof(ServiceObjectAssociation))
            {
                Columns =
                {
                    { "ServiceInstanceGuid", typeof(Guid) },
                    { "ServiceObjectName", typeof(string) },
                    { "ServiceObjectVersion", typeof(string) },

                    { "Position", typeof(int) },
                    { "Name", typeof(string) },
                    { "AssociatedServiceObjectName", typeof(string) },
                    { "DisplayName", typeof(string) },
                    { "Description", typeof(string) },
                    { "ServiceKeysXML", typeof(string) },
                    { "AssociationDisplayName", typeof(string) },
                    { "AssociationDescription", typeof(string) },
                    { "AssociationType", typeof(string) },
                    { "PropertiesXML", typeof(string) }
                }
            };
        }
    }
}
