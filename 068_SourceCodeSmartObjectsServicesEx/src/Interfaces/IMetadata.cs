namespace SourceCode.SmartObjects.Services.ExchangeMetadataService.Interfaces
{
    using System;

    /// <summary>
    /// The metadata exposed by both <see cref="IExchangeDatabase"/> and <see cref="IExchangeStorageGroup"/> .
    /// </summary>
    public interface IMetadata
    {
        /// <summary>
        /// Gets or sets the server unique identifier.
        /// </summary>
        /// <value>
        /// The server unique identifier.
        /// </value>
        Guid ServerGuid { get; set; }

        /// <summary>
        /// Gets or sets the name of the server.
        /// </summary>
        /// <value>
        /// The name of the server.
        /// </value>
        string ServerName { get; set; }

        /// <summary>
        /// Gets or sets the server role.
        /// </summary>
        /// <value>
        /// The server role.
        /// </value>
        string ServerRole { get; set; }

        /// <summary>
        /// Gets or sets the mailbox database unique identifier.
        /// </summary>
        /// <value>
        /// The mailbox database unique identifier.
        /// </value>
        Guid MailboxDatabaseGuid { get; set; }

        /// <summary>
        /// Gets or sets the name of the mailbox database.
        /// </summary>
        /// <value>
        /// The name of the mailbox database.
        /// </value>
        string MailboxDatabaseName { get; set; }

        /// <summary>
        /// Gets or sets the identity of the mailbox database (in the format of "domain.tld/Microsoft Exchange Administrative Group (ABCD)/Servers/SERVERNAME/InformationStorage/MailboxDatabaseName".
        /// </summary>
        /// <value>
        /// The mailbox database identity.
        /// </value>
        string MailboxDatabaseIdentity { get; set; }

        /// <summary>
        /// Gets or sets the storage group unique identifier.
        /// </summary>
        /// <value>
        /// The storage group unique identifier.
        /// </value>
        Guid StorageGroupGuid { get; set; }

        /// <summary>
        /// Gets or sets the name of the storage group (in the format of "domain.tld/Microsoft Exchange Administrative Group (ABCD)/Servers/SERVERNAME/InformationStorage/StorageGroupName".
        /// </summary>
        /// <value>
        /// The storage group identity.
        /// </value>
        string StorageGroupIdentity { get; set; }

        /// <summary>
        /// Gets or sets the name of the storage group.
        /// </summary>
        /// <value>
        /// The name of the storage group.
        /// </value>
        string StorageGroupName { get; set; }

        /// <summary>
        /// Gets the available mailbox databases.
        /// </summary>
        IMetadata[] GetAvailableMailboxDatabases();

        /// <summary>
        /// Gets the available storage groups.
        /// </summary>
        IMetadata[] GetAvailableStorageGroups();
    }
}
