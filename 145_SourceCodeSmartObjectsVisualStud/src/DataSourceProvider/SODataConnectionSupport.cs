/*
 * Plugs the SmartObjects client into the Visual Studio data connection model. GetServiceImpl hands
 * out per-instance services, each created on first request and cached in a field. The DataCommand
 * service is a nested wrapper that routes every call back into this object, so these overrides
 * govern command work. DeriveParameters asks the SmartObjects command builder for stored-procedure
 * parameters and sends other command kinds to the base. Open adds a step that repairs the
 * underlying provider connection after the base has opened it.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.AdoDotNet;
using SourceCode.Data.SmartObjectsClient;

namespace SourceCode.SmartObjects.VisualStudio.DataSourceProvider
{
  internal sealed class SODataConnectionSupport : AdoDotNetConnectionSupport
  {
    /// <summary>
    /// Services cached by GetServiceImpl. Each stays null until its service type is first requested
    /// and is then reused for the life of this object.
    /// </summary>
    private DataCommand _dataCommand;
    private DataViewSupport _viewSupport;
    private DataObjectSupport _objectSupport;
    private DataObjectIdentifierResolver _objectIdentifierResolver;

    /// <summary>
    /// Forwards each member to the owning connection support, so DataCommand requests get its
    /// parameter type and its parameter derivation.
    /// </summary>
    private class SODataCommand : DataCommand
    {
      private SODataConnectionSupport _connectionSupport;

      public SODataCommand(SODataConnectionSupport connectionSupport)
      {
        _connectionSupport = connectionSupport;
      }

      public override DataParameter CreateParameter()
      {
        return _connectionSupport.CreateParameter();
      }

      public override DataReader DeriveSchema(string command, int commandType, DataParameter[] parameters, int commandTimeout)
      {
        return _connectionSupport.DeriveSchema(command, commandType, parameters, commandTimeout);
      }

      public override DataParameter[] DeriveParameters(string command, int commandType, int commandTimeout)
      {
        return _connectionSupport.DeriveParameters(command, commandType, commandTimeout);
      }

      public override DataReader Execute(string command, int commandType, DataParameter[] parameters, int commandTimeout)
      {
        return _connectionSupport.Execute(command, commandType, parameters, commandTimeout);
      }

      public override int ExecuteWithoutResults(string command, int commandType, DataParameter[] parameters, int commandTimeout)
      {
        return _connectionSupport.ExecuteWithoutResults(command, commandType, parameters, commandTimeout);
      }

      public override string Prepare(string command, int commandType, int commandTimeout)
      {
        return _connectionSupport.Prepare(command, commandType, commandTimeout);
      }
    }

    public SODataConnectionSupport()
      : base("SourceCode.Data.SmartObjectsClient")
    { }

    protected override DataSourceInformation CreateDataSourceInformation()
    {
      return new SODataSourceInformation(Site as DataConnection);
    }

    protected override DataObjectIdentifierConverter CreateObjectIdentifierConverter()
    {
      return new SODataObjectIdentifierConverter(Site as DataConnection);
    }

    protected override DataObjectItemComparer CreateObjectItemComparer()
    {
      return new SODataObjectItemComparer(Site as DataConnection);
    }

    public override DataParameter CreateParameter()
    {
      return new SODataParameter();
    }

    public override DataParameter[] DeriveParameters(string command, int commandType, int commandTimeout)
    {
      // A null command goes straight to the base, before GetCommandType can throw.
      if (command == null)
        return base.DeriveParameters(command, commandType, commandTimeout);

      // Throws NotSupportedException for any value other than Text, Table or StoredProcedure.
      var type = GetCommandType(commandType);

      // Text and Table (mapped to TableDirect) use the base behaviour; only stored procedures take
      // the custom path.
      if (type == CommandType.Text)
      {
        return base.DeriveParameters(command, commandType, commandTimeout);
      }
      if (type == CommandType.StoredProcedure)
      {
        // Builds a temporary command on the current connection so SOCommandBuilder can fill its
        // Parameters collection.
        var dbc = new SOCommand(command, SOConnection) { CommandType = CommandType.StoredProcedure };
        SOCommandBuilder.DeriveParameters(dbc);

        if (dbc.Parameters.Count > 0)
        {
          var dataParameters = new DataParameter[dbc.Parameters.Count];
          for (int index = 0; index < dataParameters.Length; index++)
            dataParameters[index] = new SODataParameter(dbc.Parameters[index], true);

          dbc.Parameters.Clear();
          return dataParameters;
        }

        // A procedure without parameters yields an empty array, never null.
        return new DataParameter[0];
      }

      return base.DeriveParameters(command, commandType, commandTimeout);
    }

    public override DataReader DeriveSchema(string command, int commandType, DataParameter[] parameters, int commandTimeout)
    {
      return base.DeriveSchema(command, commandType, parameters, commandTimeout);
    }

    public override DataReader Execute(string command, int commandType, DataParameter[] parameters, int commandTimeout)
    {
      return base.Execute(command, commandType, parameters, commandTimeout);
    }

    public override int ExecuteWithoutResults(string command, int commandType, DataParameter[] parameters, int commandTimeout)
    {
      return base.ExecuteWithoutResults(command, commandType, parameters, commandTimeout);
    }

    protected override object GetServiceImpl(Type serviceType)
    {
      if (serviceType == typeof(DataCommand))
      {
        if (_dataCommand == null)
          _dataCommand = new SODataCommand(this);
        return _dataCommand;
      }
      if (serviceType == typeof(DataViewSupport))
      {
        if (_viewSupport == null)
          _viewSupport = new SODataViewSupport();
        return _viewSupport;
      }
      if (serviceType == typeof(DataObjectSupport))
      {
        if (_objectSupport == null)
          _objectSupport = new SODataObjectSupport();
        return _objectSupport;
      }
      if (serviceType == typeof(DataObjectIdentifierResolver))
      {
        // Site as DataConnection yields null when the site is not a DataConnection, and that null
        // is passed to the resolver. Service types not matched above fall to the base.
        if (_objectIdentifierResolver == null)
          _objectIdentifierResolver = new SODataObjectIdentifierResolver(Site as DataConnection);
        return _objectIdentifierResolver;
      }

      return base.GetServiceImpl(serviceType);
    }

    public override bool Open(bool doPromptCheck)
    {
      // The base result is returned unchanged. The repair below runs only when the base reports
      // success and the provider object is an SOConnection.
      bool isOpen = base.Open(doPromptCheck);
      if (isOpen)
      {
        var connection = ProviderObject as SOConnection;
        if (connection != null)
        {
          // Order matters: a Broken connection is closed first, so the next check sees Closed and
          // reopens it. An already Open connection is left alone.
          if (connection.State == ConnectionState.Broken)
            connection.Close();
          if (connection.State == ConnectionState.Closed)
            connection.Open();
        }
      }

      return isOpen;
    }

    public override string Prepare(string command, int commandType, int commandTimeout)
    {
      return base.Prepare(command, commandType, commandTimeout);
    }

    /// <summary>
    /// Maps the designer's DataCommandType onto ADO.NET CommandType, with Table becoming
    /// TableDirect.
    /// </summary>
    private static CommandType GetCommandType(int commandType)
    {
      switch ((DataCommandType)commandType)
      {
        case DataCommandType.Text: return CommandType.Text;
        case DataCommandType.Table: return CommandType.TableDirect;
        case DataCommandType.StoredProcedure: return CommandType.StoredProcedure;
        default: throw new System.NotSupportedException();
      }
    }

    private SOConnection SOConnection
    {
      // A hard cast, so it throws InvalidCastException if Connection holds anything other than an
      // SOConnection.
      get { return (SOConnection)Connection; }
    }
  }
}
