using System;
using System.Data;
using System.Data.Common;
using System.Security.Permissions;

namespace SourceCode.Data.SmartObjectsClient
{
    /// <summary>
    /// Represents a transaction begun on a <see cref="SOConnection"/>.
    /// SmartObject methods are executed by the server as they are called, so there is no pending work
    /// to commit or roll back; like <see cref="SOConnection.EnlistTransaction"/>, the transaction only
    /// ties the commands to their connection.
    /// </summary>
    [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
    public sealed class SOTransaction : DbTransaction
    {
        private readonly SOConnection _connection;

        internal SOTransaction(SOConnection connection)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            _connection = connection;
        }

        /// <summary>
        /// Gets the <see cref="SOConnection"/> the transaction was begun on.
        /// </summary>
        public new SOConnection Connection
        {
            get { return _connection; }
        }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
        }

        public override IsolationLevel IsolationLevel
        {
            get { return IsolationLevel.Unspecified; }
        }

        public override void Commit()
        {
        }

        public override void Rollback()
        {
        }
    }
}
