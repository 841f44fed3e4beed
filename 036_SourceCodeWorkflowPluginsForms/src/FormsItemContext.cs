/*
 * Holds one server connection, built from a connection string, and the clients that share it: a
 * forms manager, a forms client, a SmartObject client, a category server and a categories helper.
 * Each one is created on first access and bound to Connection at that moment. Without a connection
 * string, Connection stays null and the clients are bound to null. Dispose tears down the
 * connection first and then detaches the forms and category clients it has created.
 */
using System;

using SourceCode.Workflow.Common.HostedServers;
using SourceCode.Forms.Management;
using SourceCode.Forms.Client;
using SourceCode.SmartObjects.Client;

using SourceCode.Categories;
using SourceCode.Categories.Client;
using SourceCode.Workflow.Plugins.Forms.Environment;

using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Workflow.Plugins.Forms
{
  public class FormsItemContext : IDisposable
  {
    BaseAPIConnection _connection = null;
    string _connectionString = null;
    FormsManager _workspaceManager;
    FormsClient _workspaceClient;
    CategoryServer _categoryServer;
    SourceCode.Workflow.Common.HostedServers.Categories _categories;
    /// <summary>
    /// Set on the first Dispose call so that later calls do nothing.
    /// </summary>
    bool _isDisposing = false;
    SmartObjectClientServer _smoClient;

    public FormsItemContext(string connectionString)
    {
      this._connectionString = connectionString;
    }

    public FormsItemContext()
    {
      this._connectionString = null;
    }

    /// <summary>
    /// Server context whose flags and limit path drive the IsAvailableInContext and IsInContextPath
    /// checks on the tree nodes.
    /// </summary>
    public FormsServerContext PluginContext { get; set; }

    #region Properties
    public BaseAPIConnection Connection
    {
      get
      {
        // The connection is created only once, on first read; a null or empty connection string
        // leaves it null.
        if (this._connection == null && !string.IsNullOrEmpty(this._connectionString))
        {
          this._connection = SourceCode.Workflow.Common.HostedServers.Common.GetConnection(this._connectionString);
        }
        return this._connection;
      }
    }

    public FormsManager FormsManager
    {
      get
      {
        if (this._workspaceManager == null)
        {
          this._workspaceManager = new FormsManager();
          this._workspaceManager.Connection = this.Connection;
        }
        return this._workspaceManager;
      }
    }

    public SmartObjectClientServer SmartObjectClient
    {
      get
      {
        if (this._smoClient == null)
        {
          this._smoClient = new SmartObjectClientServer();
          this._smoClient.Connection = this.Connection;
        }
        return this._smoClient;
      }
    }

    public FormsClient FormsClient
    {
      get
      {
        if (this._workspaceClient == null)
        {
          this._workspaceClient = new FormsClient();
          this._workspaceClient.Connection = this.Connection;
        }
        return this._workspaceClient;
      }
    }

    public SourceCode.Workflow.Common.HostedServers.Categories Categories
    {
      get
      {
        if (this._categories == null)
        {
          // Built with the same "SmartObject Categories" name that the category nodes use for
          // their manager.
          this._categories = new SourceCode.Workflow.Common.HostedServers.Categories(this.Connection, "SmartObject Categories");
        }
        return this._categories;
      }
    }

    public CategoryServer CategoryServer
    {
      get
      {
        if (this._categoryServer == null)
        {
          this._categoryServer = new CategoryServer();
          this._categoryServer.Connection = this.Connection;
        }
        return this._categoryServer;
      }
    }
    #endregion

    public void Dispose()
    {
      if (!_isDisposing)
      {
        _isDisposing = true;
        // The shared connection is handled first. The clients below are then detached with
        // DeleteConnection and their Connection is set to null before they are disposed.
        if (this._connection != null)
        {
          if (this._connection.IsConnected)
          {
            this._connection.Close();
          }
          this._connection.Dispose();
          this._connection = null;
        }
        if (this._workspaceClient != null)
        {
          this._workspaceClient.DeleteConnection();
          this._workspaceClient.Connection = null;
          this._workspaceClient.Dispose();
        }
        if (this._workspaceManager != null)
        {
          this._workspaceManager.DeleteConnection();
          this._workspaceManager.Connection = null;
          this._workspaceManager.Dispose();
        }

        // The category server is detached and its reference dropped, but it is not disposed.
        if (this._categoryServer != null)
        {
          this._categoryServer.DeleteConnection();
          this._categoryServer.Connection = null;
          this._categoryServer = null;
        }

        if (this._categories != null)
        {
          this._categories.Dispose();
        }
      }
    }
  }
}
