namespace SourceCode.Client
{
  using System;
  using System.Configuration;

  /// <summary>
  /// Connection strings left null or empty in the constructor are filled from the connectionStrings
  /// section; a missing or empty entry there throws rather than leaving the binding half
  /// configured.
  /// </summary>
  public class ServerBinding :
    IServerBinding,
    IDisposable
  {
    /// <summary>
    /// Created lazily by CreateWorkflowConnection and shared by every caller of this binding until
    /// Dispose clears it.
    /// </summary>
    private SourceCode.Workflow.Client.Connection _connection;

    /// <summary>
    /// CALRELIO Workflow server connection string for the server.
    /// </summary>
    public string WorkflowConnectionString { get; set; }

    /// <summary>
    /// CALRELIO Host server connection string for host server.
    /// </summary>
    public string HostServerConnectionString { get; set; }

    /// <summary>
    /// Gets base api string with the configured connection.
    /// </summary>
    /// <returns>A connection string.</returns>
    public string BaseAPIConnectionString()
    {
      // Returns the stored string itself, so it reflects any later assignment to
      // HostServerConnectionString.
      return HostServerConnectionString;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SourceCode.Client.ServerBinding" /> class.
    /// </summary>
    /// <param name="workflowConnectionString">The connection string for the workflow server.</param>
    /// <param name="hostServerConnectionString">The host server connection string.</param>
    /// <exception cref="System.ArgumentOutOfRangeException">workflowConnectionString
    /// or
    /// hostServerConnectionString</exception>
    public ServerBinding(string workflowConnectionString = null, string hostServerConnectionString = null)
    {
      WorkflowConnectionString = workflowConnectionString;
      HostServerConnectionString = hostServerConnectionString;

      // Apply and validate the Workflow Server ConnectionString
      if (string.IsNullOrEmpty(WorkflowConnectionString))
      {
        ConnectionStringSettings connectionStringSetting = ConfigurationManager.ConnectionStrings["CALRELIO.Workflow"];

        // Both a missing entry and an entry with an empty value are rejected, so
        // WorkflowConnectionString is never left empty after construction.
        if (connectionStringSetting == null || string.IsNullOrEmpty(connectionStringSetting.ConnectionString))
          throw new ArgumentOutOfRangeException("serverBinding", string.Format(Properties.Resources.ArgumentOutOfRange_NoDefaultConnectionString, nameof(WorkflowConnectionString), "CALRELIO.Workflow"));

        WorkflowConnectionString = connectionStringSetting.ConnectionString;
      }

      // Apply and validate the Host Server ConnectionString
      if (string.IsNullOrEmpty(hostServerConnectionString))
      {
        ConnectionStringSettings connectionStringSetting = ConfigurationManager.ConnectionStrings["CALRELIO.HostServer"];

        if (connectionStringSetting == null || string.IsNullOrEmpty(connectionStringSetting.ConnectionString))
          throw new ArgumentOutOfRangeException("serverBinding", string.Format(Properties.Resources.ArgumentOutOfRange_NoDefaultConnectionString, nameof(HostServerConnectionString), "CALRELIO.HostServer"));

        HostServerConnectionString = connectionStringSetting.ConnectionString;
      }
    }

    /// <summary>
    /// Creates a Workflow server connection to the server configured in this binding.
    /// </summary>
    /// <returns>An open connection to the Workflow Server.</returns>
    public virtual SourceCode.Workflow.Client.Connection CreateWorkflowConnection()
    {
      // Only the first call opens a connection; later calls return that same open instance, so
      // callers must not dispose it themselves.
      if (_connection == null)
      {
        _connection = new SourceCode.Workflow.Client.Connection();
        _connection.Open(new SourceCode.Workflow.Client.ConnectionSetup { ConnectionString = WorkflowConnectionString });
      }
      return _connection;
    }

    /// <summary>
    /// Creates a Host Server connection to the server configured in this binding.
    /// </summary>
    /// <returns>An open connection to the Host Server.</returns>
    public virtual SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection CreateHostServerConnection()
    {
      // Unlike the workflow connection, each call opens a new host server connection that this
      // binding does not track, so the caller owns and must release it.
      var api = new SourceCode.Hosting.Client.BaseAPI.BaseAPI();
      api.CreateConnection();
      api.Connection.Open(HostServerConnectionString);
      return api.Connection;
    }

    #region IDisposable

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing"><code>true</code> to release both managed and unmanaged resources;
    /// <code>false</code> to release only unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
      // Setting the field to null makes repeated Dispose calls harmless and lets a later
      // CreateWorkflowConnection open a fresh connection.
      if (disposing && _connection != null)
      {
        _connection.Dispose();
        _connection = null;
      }
    }

    #endregion
  }
}
