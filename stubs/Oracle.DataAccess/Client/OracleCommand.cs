// Stand-in: the Oracle data provider's command, written from the Oracle service's calls.
namespace Oracle.DataAccess.Client
{
    using System;
    using System.Data;

    /// <summary>
    /// A command over an open connection. No connection of the stand-in opens, so running one
    /// fails as it does on a closed connection.
    /// </summary>
    public sealed class OracleCommand : IDisposable
    {
        public OracleCommand()
        {
        }

        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }

        public CommandType CommandType { get; set; } = CommandType.Text;

        public OracleConnection Connection { get; set; }

        public bool BindByName { get; set; }

        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        public OracleDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public OracleDataReader ExecuteReader(CommandBehavior behavior)
        {
            EnsureOpen();
            return null;
        }

        public object ExecuteScalar()
        {
            EnsureOpen();
            return null;
        }

        public int ExecuteNonQuery()
        {
            EnsureOpen();
            return 0;
        }

        void EnsureOpen()
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException("The connection is not open.");
        }

        public void Dispose()
        {
        }
    }
}
