// Stand-in for the data tools' AdoDotNetConnectionSupport: an ADO.NET provider's connection, made
// by the factory registered under the provider's invariant name, with the commands that the data
// tools run over it.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace Microsoft.VisualStudio.Data.AdoDotNet
{
    public class AdoDotNetConnectionSupport : DataConnectionSupport
    {
        private readonly DbProviderFactory _factory;
        private DbConnection _connection;
        private DataSourceInformation _sourceInformation;
        private DataObjectIdentifierConverter _identifierConverter;
        private DataObjectItemComparer _itemComparer;

        public AdoDotNetConnectionSupport(string providerInvariantName)
        {
            _factory = DbProviderFactories.GetFactory(providerInvariantName);
        }

        protected DbConnection Connection
        {
            get
            {
                if (_connection == null)
                    _connection = _factory.CreateConnection();
                return _connection;
            }
        }

        public override object ProviderObject
        {
            get { return Connection; }
        }

        public override void Initialize(object providerObj)
        {
            _connection = (DbConnection)providerObj;
        }

        public override string ConnectionString
        {
            get { return Connection.ConnectionString; }
            set { Connection.ConnectionString = value; }
        }

        /// <summary>
        /// doPromptCheck is ignored and true is always returned, so a failed open surfaces only as
        /// the provider's exception; in the data tools a prompt check can make Open return false
        /// when connection information is missing.
        /// </summary>
        public override bool Open(bool doPromptCheck)
        {
            if (Connection.State != ConnectionState.Open)
                Connection.Open();
            return true;
        }

        public override void Close()
        {
            Connection.Close();
        }

        protected virtual DataSourceInformation CreateDataSourceInformation()
        {
            return new AdoDotNetDataSourceInformation(Site);
        }

        /// <summary>
        /// Gives null in this stub, where the data tools' AdoDotNetConnectionSupport supplies an
        /// ADO.NET identifier converter; because the cached field stays null, GetServiceImpl calls
        /// this again on every request and still returns null.
        /// </summary>
        protected virtual DataObjectIdentifierConverter CreateObjectIdentifierConverter()
        {
            return null;
        }

        protected virtual DataObjectItemComparer CreateObjectItemComparer()
        {
            return null;
        }

        protected override object GetServiceImpl(Type serviceType)
        {
            if (serviceType == typeof(DataSourceInformation))
                return _sourceInformation ?? (_sourceInformation = CreateDataSourceInformation());
            if (serviceType == typeof(DataObjectIdentifierConverter))
                return _identifierConverter ?? (_identifierConverter = CreateObjectIdentifierConverter());
            if (serviceType == typeof(DataObjectItemComparer))
                return _itemComparer ?? (_itemComparer = CreateObjectItemComparer());
            return base.GetServiceImpl(serviceType);
        }

        public virtual DataParameter CreateParameter()
        {
            return null;
        }

        /// <summary>Text commands: one parameter for each "@name" that the text holds.</summary>
        public virtual DataParameter[] DeriveParameters(string command, int commandType, int commandTimeout)
        {
            List<DataParameter> parameters = new List<DataParameter>();
            if (command == null || (DataCommandType)commandType != DataCommandType.Text)
                return parameters.ToArray();
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match match in Regex.Matches(command, @"@\w+"))
            {
                if (!names.Add(match.Value))
                    continue;
                AdoDotNetParameter parameter = CreateParameter() as AdoDotNetParameter;
                if (parameter == null)
                    break;
                parameter.Parameter.ParameterName = match.Value;
                parameters.Add(parameter);
            }
            return parameters.ToArray();
        }

        public virtual DataReader DeriveSchema(string command, int commandType, DataParameter[] parameters, int commandTimeout)
        {
            using (DbCommand cmd = CreateCommand(command, commandType, parameters, commandTimeout))
            using (DbDataReader reader = cmd.ExecuteReader(CommandBehavior.SchemaOnly))
            {
                return new AdoDotNetDataTableReader(reader.GetSchemaTable() ?? new DataTable());
            }
        }

        public virtual DataReader Execute(string command, int commandType, DataParameter[] parameters, int commandTimeout)
        {
            return new AdoDotNetDataReader(CreateCommand(command, commandType, parameters, commandTimeout).ExecuteReader());
        }

        public virtual int ExecuteWithoutResults(string command, int commandType, DataParameter[] parameters, int commandTimeout)
        {
            using (DbCommand cmd = CreateCommand(command, commandType, parameters, commandTimeout))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public virtual string Prepare(string command, int commandType, int commandTimeout)
        {
            using (DbCommand cmd = CreateCommand(command, commandType, null, commandTimeout))
            {
                cmd.Prepare();
                return cmd.CommandText;
            }
        }

        private DbCommand CreateCommand(string command, int commandType, DataParameter[] parameters, int commandTimeout)
        {
            DbCommand cmd = Connection.CreateCommand();
            cmd.CommandText = command;
            switch ((DataCommandType)commandType)
            {
                case DataCommandType.Text: cmd.CommandType = CommandType.Text; break;
                case DataCommandType.Table: cmd.CommandType = CommandType.TableDirect; break;
                case DataCommandType.StoredProcedure: cmd.CommandType = CommandType.StoredProcedure; break;
                default: throw new NotSupportedException();
            }
            if (commandTimeout >= 0)
                cmd.CommandTimeout = commandTimeout;
            if (parameters != null)
            {
                foreach (DataParameter parameter in parameters)
                    cmd.Parameters.Add(((AdoDotNetParameter)parameter).Parameter);
            }
            return cmd;
        }
    }
}
