/*
 * Reads and writes load-balancing state in the database reached through the "HostServerDB"
 * connection, calling stored procedures in the HostServer schema through a new Dac per operation.
 * Poll returns the update procedure's data reader to the caller and sends the ids of down servers
 * as a table-valued IntArray parameter. DeleteMessage, WriteMessage and Stop each dispose their
 * Dac and log any exception instead of rethrowing it. The logger, security manager and
 * load-balanced server manager are taken from the framework lazily, on first use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SourceCode.Data;
using SourceCode.Data.Sql;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;

namespace SourceCode.Hosting.Server.Runtime
{
    /// <summary>
    ///Database specific implementation of <see cref="IK2SqlHostLoadBalancedServerManager"/>.
    /// </summary>
    public class K2SqlHostLoadBalancedServerManager : IK2SqlHostLoadBalancedServerManager
    {
        /// <summary>
        /// CreateDac pairs this connection name with the provider for every database call.
        /// </summary>
        const string ConnectionName = "HostServerDB";

        /// <summary>
        /// These caches start null and are filled by the property getters below. While the
        /// framework returns null, the getter asks it again on each access.
        /// </summary>
        private ISecurityManager _secManager;
        private ILoadBalancedServerManager _loadBalancedServerManager;
        private IFramework _framework;
        private IDataAccessProvider _provider;
        private ILogger _logger;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="K2SqlHostLoadBalancedServerManager"/> class.
        /// </summary>
        /// <param name="frameworkContext">The framework context.</param>
        public K2SqlHostLoadBalancedServerManager(IFramework frameworkContext)
            : this(frameworkContext, SqlDataAccessProvider.Default)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="K2SqlHostLoadBalancedServerManager"/> class.
        /// </summary>
        /// <param name="frameworkContext">The framework context.</param>
        /// <param name="provider">The provider.</param>
        internal K2SqlHostLoadBalancedServerManager(IFramework frameworkContext, IDataAccessProvider provider)
        {
            // Neither argument is checked here. A null frameworkContext only fails later, when
            // Poll, Stop or a lazy getter calls into it.
            _framework = frameworkContext;
            _provider = provider;
        }

        #endregion

        #region DataMembers

        /// <summary>
        /// Gets the load balanced server manager.
        /// </summary>
        /// <value>The load balanced server manager.</value>
        internal ILoadBalancedServerManager LoadBalancedServerManager
        {
            get
            {
                // This is fetched on first access rather than in the constructor. Stop reads
                // CurrentServerId through it.
                if (_loadBalancedServerManager == null)
                {
                    _loadBalancedServerManager = _framework.GetLoadBalancedServerManagerContext();
                }
                return _loadBalancedServerManager;
            }
        }

        /// <summary>
        /// Gets the security manager.
        /// </summary>
        /// <value>The security manager.</value>
        internal ISecurityManager SecurityManager
        {
            get
            {
                if (_secManager == null)
                {
                    _secManager = _framework.GetSecurityManagerContext();
                }
                return _secManager;
            }
        }

        /// <summary>
        /// Gets this classes logger.
        /// </summary>
        /// <value>The error logger.</value>
        internal ILogger Logger
        {
            get
            {
                if (_logger == null)
                {
                    // A hosted service that is not an ILogger makes this cast throw. A null result
                    // stays uncached, so the lookup repeats next time.
                    _logger = (ILogger)_framework.GetHostedService(typeof(ILogger));
                }
                return _logger;
            }
        }

        #endregion

        /// <summary>
        /// Each call builds a fresh Dac. DeleteMessage, WriteMessage and Stop wrap theirs in a
        /// using block.
        /// </summary>
        internal Dac CreateDac() => new Dac(_provider, ConnectionName);

        #region IK2SqlHostLoadBalancedServerManager Implementation

        /// <summary>
        /// Poll for updates
        /// </summary>
        /// <param name="serverId"></param>
        /// <param name="hostName"></param>
        /// <param name="environmentId"></param>
        /// <param name="startup"></param>
        /// <param name="serverDownIds"></param>
        /// <returns></returns>
        public IDataReader Poll(int serverId, string hostName, Guid environmentId, bool startup, IEnumerable<int> serverDownIds)
        {
            // Until the server knows its id (serverId 0), it identifies itself by host name and
            // sends a null ID. After that it sends the ID and a null host name. Example: serverId
            // 0 with host "web1" gives HostName "web1" and ID null, while serverId 7 gives
            // HostName null and ID 7. EnvironmentGUID is DBNull unless startup is true. HostPort
            // comes from the framework and LastUpdate from the local clock.
            return this.CreateDac().ExecuteReader(
                "[HostServer].[hServerUpdate]",
                "HostName", serverId == 0 ? hostName : null,
                "HostPort", this._framework.GetPort(),
                "LastUpdate", DateTime.Now,
                "NLBTokenName", "[LBHOSTSERVERNAME]",
                "ID", serverId == 0 ? (object)null : serverId,
                "EnvironmentGUID", startup ? environmentId : (object)DBNull.Value,
                "StartUp", startup,
                "ServersDown", new IntArray(serverDownIds));
        }

        /// <summary>
        /// Deletes the message.
        /// </summary>
        /// <param name="messageId"></param>
        public void DeleteMessage(int messageId)
        {
            // Failures are logged, not thrown, so the caller cannot tell whether the message row
            // was removed.
            try
            {
                using (Dac dac = this.CreateDac())
                {
                    dac.ExecuteNonQuery("[HostServer].[hServerDeleteMessage]",
                        "MessageID", messageId);
                }
            }
            catch (Exception ex)
            {
                this.Logger.LogErrorMessage($"{GetType().ToString()}.DeleteMessage", ex.ToString(), new MessageIdentityObject("system", System.Net.IPAddress.Loopback.ToString()));
            }
        }

        /// <summary>
        /// Write Message
        /// </summary>
        /// <param name="serverId"></param>
        /// <param name="effectiveDate"></param>
        /// <param name="message"></param>
        /// <param name="priority"></param>
        /// <param name="persisted"></param>
        /// <param name="encrypted"></param>
        public void WriteMessage(int serverId, DateTime effectiveDate, byte[] message, int priority, bool persisted, bool encrypted)
        {
            // The bytes and flags pass to the procedure as given. Nothing here transforms the
            // message, and a failure is only logged.
            try
            {
                using (Dac dac = this.CreateDac())
                {
                    dac.ExecuteNonQuery("[HostServer].[hServerWriteMessage]",
                        "ServerID", serverId,
                        "EffectiveDate", effectiveDate,
                        "Message", message,
                        "Priority", priority,
                        "Persisted", persisted,
                        "Encrypted", encrypted);
                }
            }
            catch (Exception ex)
            {
                this.Logger.LogErrorMessage($"{GetType().ToString()}.WriteMessage", ex.ToString(), new MessageIdentityObject("system", System.Net.IPAddress.Loopback.ToString()));
            }
        }

        /// <summary>
        /// Marks the current server as stopped.
        /// </summary>
        public void Stop()
        {
            try
            {
                using (Dac dac = this.CreateDac())
                {
                    // The id comes through the lazily fetched manager. LastUpdate uses local time
                    // via DateTime.Now, the same clock Poll sends.
                    dac.ExecuteNonQuery("[HostServer].[hServerStop]",
                        "ID", LoadBalancedServerManager.CurrentServerId,
                        "LastUpdate", DateTime.Now);
                }
            }
            catch (Exception ex)
            {
                this.Logger.LogErrorMessage($"{GetType().ToString()}.Stop", ex.ToString(), new MessageIdentityObject("system", System.Net.IPAddress.Loopback.ToString()));
            }
        }

        #endregion

    }

    /// <summary>
    /// A wrapper class for int table types.
    /// </summary>
    public class IntArray : DbArrayValue
    {
        /// <summary>
        /// The sequence is kept as given and enumerated again each time GetEnumerator runs.
        /// </summary>
        readonly IEnumerable<int> _values;

        public IntArray(IEnumerable<int> values)
        {
            _values = values;
        }

        /// <summary>
        /// This is the database table type the rows are sent as.
        /// </summary>
        protected override string SubType => "[HostServer].[IntArray]";

        public override IEnumerator<object[]> GetEnumerator()
        {
            // One array is reused for every row. Each step overwrites slot 0 and returns the same
            // instance, so a row must be read before advancing. Example: values {3, 8} yield that
            // array holding 3, then 8.
            var values = new object[4];
            return _values
                .Select(x =>
                        {
                            values[0] = x;
                            return values;
                        })
                .GetEnumerator();
        }

        protected override DataTable GetRepresentativeTable()
        {
            // Describes the table shape as a single int column named Value, which matches slot 0
            // of each enumerated row.
            return new DataTable
            {
                Columns =
                {
                    {"Value", typeof(int)},
                }
            };
        }
    }
}
