/*
 * Lists Exchange servers, storage groups and mailbox databases as read methods of a service object
 * whose property values are the inputs and outputs. Each method reads the "Exchange Version"
 * setting (the key the service's config section adds with default "Exchange2007"), matches it by
 * lowercase substring, and picks the Exchange2007 ShellHelper, the Exchange2010 ShellHelper for
 * 2010, 2013 and 2016 values, or throws. The helper returns rows as dictionaries, and each row
 * becomes a new Metadata with only the fields that method returns. ServiceConfiguration must be
 * assigned before any method runs, because every method indexes it first.
 */
using SourceCode.SmartObjects.Services.ExchangeMetadataService.Exchange2007;
using SourceCode.SmartObjects.Services.ExchangeMetadataService.Interfaces;
using SourceCode.SmartObjects.Services.ExchangeMetadataService.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.ExchangeMetadataService
{
    /// <summary>
    /// Metadata Service Object
    /// </summary>
    [ServiceObject("ExchangeMetadata", "Exchange Metadata", "Metadata Object")]
    public class Metadata : IMetadata
    {
        /// <summary>
        /// Metadata Service Object Configuration
        /// </summary>
        public ServiceConfiguration ServiceConfiguration { get; set; }

        #region ServerName
        /// <summary>
        /// The first attribute argument is the name that the Method attributes below use in their
        /// input and return lists, so renaming it here means changing those lists too.
        /// </summary>
        [Property("ServerName", SoType.Text, "Exchange Server Name", "Exchange Server Name of the Management object")]
        public string ServerName { get; set; }
        #endregion

        #region ServerGuid
        /// <summary>
        /// Filled from the row's "Guid" value through new Guid(string), so text not in a Guid
        /// format throws FormatException.
        /// </summary>
        [Property("ServerGuid", SoType.Guid, "Exchange Server Guid", "Exchange Server Guid of the Management object")]
        public Guid ServerGuid { get; set; }
        #endregion

        #region ServerRole
        [Property("ServerRole", SoType.Text, "Exchange Server Role", "Exchange Server Role of the Management object")]
        public string ServerRole { get; set; }
        #endregion

        #region MailboxDatabaseGuid
        [Property("MailboxDatabaseGuid", SoType.Guid, "Mailbox Database Guid", "Mailbox Database Guid of the Management object")]
        public Guid MailboxDatabaseGuid { get; set; }
        #endregion

        #region MailboxDatabaseName
        [Property("MailboxDatabaseName", SoType.Text, "Mailbox Database Name", "Mailbox Database Name of the Management object")]
        public string MailboxDatabaseName { get; set; }
        #endregion

        #region MailboxDatabaseIdentity
        [Property("MailboxDatabaseIdentity", SoType.Text, "Mailbox Database Identity", "Mailbox Database Identity of the Management object")]
        public string MailboxDatabaseIdentity { get; set; }
        #endregion

        #region StorageGroupGuid
        [Property("StorageGroupGuid", SoType.Guid, "Storage Group Guid", "Storage Group Guid of the Management object")]
        public Guid StorageGroupGuid { get; set; }
        #endregion

        #region StorageGroupIdentity
        [Property("StorageGroupIdentity", SoType.Text, "Storage Group Identity", "Storage Group Identity of the Management object")]
        public string StorageGroupIdentity { get; set; }
        #endregion

        #region StorageGroupName
        [Property("StorageGroupName", SoType.Text, "Storage Group Name", "Storage Group Name of the Management object")]
        public string StorageGroupName { get; set; }
        #endregion

        #region Method Get Available Exchange Servers
        /// <summary>
        /// Get Available Exchange Servers
        /// </summary>
        /// <returns></returns>
        [Method("GetAvailableExchangeServers", MethodType.Read, "Get Available Exchange Servers", "Get Available Exchange Servers for Management", new string[] { }, new string[] { }, new string[] { "ServerGuid", "ServerName", "ServerRole" })]
        public IMetadata[] GetAvailableExchangeServers()
        {
            // Left unassigned on purpose: every branch below either assigns it or throws, which
            // the compiler accepts.
            List<Dictionary<string, object>> result;

            // The match is a case-insensitive substring test, so "Exchange2007" and
            // "EXCHANGE2007_SP1" both lower to text containing "exchange2007" and take this
            // branch.
            if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2007"))
            {
                // The 2007 helper is disposed when this block ends, after GetExchangeServer has
                // already returned its list.
                using (ShellHelper helper = new ShellHelper(ServiceConfiguration))
                {
                    result = helper.GetExchangeServer();
                }
            }
            else if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2010") || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2013") || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2016"))
            {
                // A single helper serves all three newer versions; a setting such as
                // "Exchange2016" lowers to "exchange2016" and lands here.
                Exchange2010.ShellHelper helper = new Exchange2010.ShellHelper(ServiceConfiguration);
                result = helper.GetExchangeServer();
            }
            else
            {
                throw new Exception(string.Format(Resources.errorVersionNotSupported));
            }

            List<Metadata> collection = new List<Metadata>();
            // An empty result from the helper falls through the loop and returns an empty array.
            foreach (Dictionary<string, object> item in result)
            {
                Metadata metadata = new Metadata();

                // Each row must carry Guid, Name and ServerRole; the first missing key throws and
                // drops every row already built, naming the cmdlet and the key in the message.
                if (item.ContainsKey("Guid"))
                {
                    // A key that is present but holds null throws NullReferenceException on
                    // ToString rather than the KeyNotFoundException below.
                    metadata.ServerGuid = new Guid(item["Guid"].ToString());
                }
                else
                {
                    throw new KeyNotFoundException(string.Format(Resources.errorPowerShellUnexpectedResult, "Get-ExchangeServer", "Guid"));
                }

                if (item.ContainsKey("Name"))
                {
                    metadata.ServerName = item["Name"].ToString();
                }
                else
                {
                    throw new KeyNotFoundException(string.Format(Resources.errorPowerShellUnexpectedResult, "Get-ExchangeServer", "Name"));
                }

                if (item.ContainsKey("ServerRole"))
                {
                    metadata.ServerRole = item["ServerRole"].ToString();
                }
                else
                {
                    throw new KeyNotFoundException(string.Format(Resources.errorPowerShellUnexpectedResult, "Get-ExchangeServer", "ServerRole"));
                }
                collection.Add(metadata);
            }

            // A Metadata[] converts to the declared IMetadata[] through array covariance.
            return collection.ToArray();
        }
        #endregion

        #region Method Get Available Storage Groups
        /// <summary>
        /// Get Available Storage Groups
        /// </summary>
        /// <returns></returns>
        [Method("GetAvailableStorageGroups", MethodType.Read, "Get Available Storage Groups", "Get Available Storage Groups for Management", new string[] { "ServerName" }, new string[] { "ServerName" }, new string[] { "StorageGroupName" })]
        public IMetadata[] GetAvailableStorageGroups()
        {
            // Starts as null, yet only the 2007 branch assigns it; the other two branches throw
            // before the loop reads it.
            List<Dictionary<string, object>> result = null;

            if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2007"))
            {
                using (ShellHelper helper = new ShellHelper(ServiceConfiguration))
                {
                    // ServerName is this instance's own property, filled from the caller's input
                    // before the method runs, as the Method attribute lists it.
                    result = helper.GetStorageGroup(ServerName);
                }
            }
            else if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2010") || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2013") || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2016"))
            {
                // Configured 2010, 2013 and 2016 versions get the same unsupported-version error
                // as unknown values, so storage groups are only listed for Exchange 2007.
                throw new Exception(string.Format(Resources.errorVersionNotSupported));
            }
            else
            {
                throw new Exception(string.Format(Resources.errorVersionNotSupported));
            }

            List<Metadata> collection = new List<Metadata>();
            foreach (Dictionary<string, object> item in result)
            {
                Metadata metadata = new Metadata();

                // A storage group row needs only its "Name"; StorageGroupName is the sole field
                // set on each result.
                if (item.ContainsKey("Name"))
                {
                    metadata.StorageGroupName = item["Name"].ToString();
                }
                else
                {
                    throw new KeyNotFoundException(string.Format(Resources.errorPowerShellUnexpectedResult, "Get-StorageGroup", "Name"));
                }

                collection.Add(metadata);
            }

            return collection.ToArray();
        }
        #endregion

        #region Method Get Available Mailbox Databases
        /// <summary>
        /// Get Available Mailbox Databases
        /// </summary>
        /// <returns></returns>
        [Method("GetAvailableMailboxDatabases", MethodType.Read, "Get Available Mailbox Databases", "Get Available Mailbox Databases for Management", new string[] { "ServerName" }, new string[] { "ServerName", "StorageGroupName" }, new string[] { "MailboxDatabaseName" })]
        public IMetadata[] GetAvailableMailboxDatabases()
        {
            List<Dictionary<string, object>> result = null;

            if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2007"))
            {
                using (ShellHelper helper = new ShellHelper(ServiceConfiguration))
                {
                    // The 2007 helper receives both the server and the storage group, so
                    // StorageGroupName narrows the query for that version.
                    result = helper.GetMailboxDatabase(ServerName, StorageGroupName);
                }
            }
            else if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2010") || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2013") || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2016"))
            {
                Exchange2010.ShellHelper helper = new Exchange2010.ShellHelper(ServiceConfiguration);
                // The newer helper takes only ServerName, so any StorageGroupName supplied by the
                // caller has no effect for 2010, 2013 and 2016.
                result = helper.GetMailboxDatabase(ServerName);
            }
            else
            {
                throw new Exception(string.Format(Resources.errorVersionNotSupported));
            }

            List<Metadata> collection = new List<Metadata>();
            foreach (Dictionary<string, object> item in result)
            {
                Metadata metadata = new Metadata();

                // Only "Name" is required per database row; its absence throws and discards rows
                // gathered so far.
                if (item.ContainsKey("Name"))
                {
                    metadata.MailboxDatabaseName = item["Name"].ToString();
                }
                else
                {
                    throw new KeyNotFoundException(string.Format(Resources.errorPowerShellUnexpectedResult, "Get-MailboxDatabase", "Name"));
                }

                collection.Add(metadata);
            }

            // Each returned object holds only MailboxDatabaseName, leaving its other properties at
            // their defaults.
            return collection.ToArray();
        }
        #endregion
    }
}
