using System.ComponentModel;
using System.Data.Common;
using System.Security.Permissions;
using System.Security;
using SourceCode.Data.Common;

namespace SourceCode.Data.SmartObjectsClient
{
    /// <summary>
    /// Represents a set of methods for creating instances of the SODataProvider implementation of the data source classes.
    /// </summary>
    [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
    public sealed class SOClientFactory : DbProviderFactory
    {
        /// <summary>
        /// Gets an instance of the <see cref="SOClientFactory"/>.
        /// </summary>
        public static readonly SOClientFactory Instance = new SOClientFactory();

        /// <summary>
        /// The constructor is private so Instance is the only factory. ADO.NET's
        /// DbProviderFactories looks up a public static field named Instance when this provider is
        /// registered.
        /// </summary>
        private SOClientFactory()
        {
        }

        /// <summary>
        /// Gets a value indicating that the <see cref="SOClientFactory"/> supports the <see cref="DbDataSourceEnumerator"/> class.
        /// </summary>
        /// <returns>true if the class supports the <see cref="DbDataSourceEnumerator"/> instance; otherwise, false.</returns>
        public override bool CanCreateDataSourceEnumerator
        {
            // Must agree with CreateDataSourceEnumerator, which hands out the shared enumerator.
            get { return true; }
        }

        /// <summary>
        /// Returns a strongly typed <see cref="DbCommand"/> instance.
        /// </summary>
        /// <returns>A new strongly typed instance of <see cref="DbCommand"/>.</returns>
        public override DbCommand CreateCommand()
        {
            return new SOCommand();
        }

        /// <summary>
        /// Returns a strongly typed <see cref="DbCommandBuilder"/> instance.
        /// </summary>
        /// <returns>A new strongly typed instance of <see cref="DbCommandBuilder"/>.</returns>
        public override DbCommandBuilder CreateCommandBuilder()
        {
            return new SOCommandBuilder();
        }

        /// <summary>
        /// Returns a strongly typed <see cref="DbConnection"/> instance.
        /// </summary>
        /// <returns>A new strongly typed instance of <see cref="DbConnection"/>.</returns>
        public override DbConnection CreateConnection()
        {
            return new SOConnection();
        }

        /// <summary>
        /// Returns a strongly typed <see cref="DbConnectionStringBuilder"/> instance.
        /// </summary>
        /// <returns>A new strongly typed instance of <see cref="DbConnectionStringBuilder"/>.</returns>
        public override DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return new SOConnectionStringBuilder();
        }

        /// <summary>
        /// Returns a strongly typed <see cref="DbDataAdapter"/> instance.
        /// </summary>
        /// <returns>A new strongly typed instance of <see cref="DbDataAdapter"/>.</returns>
        public override DbDataAdapter CreateDataAdapter()
        {
            return new SODataAdapter();
        }

        /// <summary>
        /// Returns a strongly typed <see cref="DbDataSourceEnumerator"/> instance.
        /// </summary>
        /// <returns>A new strongly typed instance of <see cref="DbDataSourceEnumerator"/>.</returns>
        public override DbDataSourceEnumerator CreateDataSourceEnumerator()
        {
            // Returns the shared enumerator, so every call yields the same object rather than a
            // new one.
            return SODataSourceEnumerator.Instance;
        }

        /// <summary>
        /// Returns a strongly typed <see cref="DbParameter"/> instance.
        /// </summary>
        /// <returns>A new strongly typed instance of <see cref="DbParameter"/>.</returns>
        public override DbParameter CreateParameter()
        {
            // The new parameter has no type set, so DbType reads String until a type is set or is
            // inferred from the first Value assigned.
            return new SOParameter();
        }

        /// <summary>
        /// Returns a new <see cref="CodeAccessPermission"/> that corresponds to the specified value.
        /// </summary>
        /// <param name="state">One of the <see cref="PermissionState"/> values.</param>
        /// <returns>The new instance of <see cref="CodeAccessPermission"/>.</returns>
        public override CodeAccessPermission CreatePermission(PermissionState state)
        {
            // Only None and Unrestricted, the two PermissionState members, are accepted. Any other
            // value cast to the enum, such as (PermissionState)2, throws
            // InvalidEnumArgumentException.
            if (((PermissionState.None > state) || (PermissionState.Unrestricted < state))) throw new InvalidEnumArgumentException();

            return new SOClientPermission(state);
        }
    }
}
