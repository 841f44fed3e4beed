namespace SourceCode.Client;

using System;
using System.Configuration;

using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Security.Web;
using SourceCode.Workflow.Client;

/// <summary>Container class that contains the base information required to establish a connection to the SmartBox and HostServer.</summary>
public class WebServerBinding : IServerBinding, IDisposable
{
    private Connection _connection;

    /// <summary>Gets the workflow connection string.</summary>
    /// <value>The workflow connection string.</value>
    public string WorkflowConnectionString { get; set; }

    /// <summary>Gets the host server connection string.</summary>
    /// <value>The host server connection string.</value>
    public string HostServerConnectionString { get; set; }

    /// <summary>Gets the user information extracted from the identity of the current user.</summary>
    public Identities.ICurrentUser UserInfo { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="WebServerBinding" /> class.  If <paramref name="workflowConnectionString" /> or <paramref name="hostServerConnectionString" /> are not specified the default connection string are loaded from the applications configuration file with the associated connection string names.
    /// </summary>
    /// <param name="workflowConnectionString">The workflow connection string.</param>
    /// <param name="hostServerConnectionString">The host server connection string.</param>
    /// <exception cref="System.ArgumentOutOfRangeException">If the connection strings are not found or not specified on construction</exception>
    public WebServerBinding(Identities.ICurrentUser currentUser, string workflowConnectionString = null, string hostServerConnectionString = null)
    {
        UserInfo = currentUser;
        WorkflowConnectionString = workflowConnectionString;
        HostServerConnectionString = hostServerConnectionString;
        // When the workflow string is null or empty, the "K2.Workflow" connection string from
        // configuration is used, and it must be present and non-empty.
        if (string.IsNullOrEmpty(WorkflowConnectionString))
        {
            var defaultConnection = ConfigurationManager.ConnectionStrings["K2.Workflow"];
            if (defaultConnection is null || string.IsNullOrEmpty(defaultConnection.ConnectionString))
            {
                throw new ArgumentOutOfRangeException("serverBinding", string.Format(Properties.Resources.ArgumentOutOfRange_NoDefaultConnectionString, "WorkflowConnectionString", "K2.Workflow"));
            }
            WorkflowConnectionString = defaultConnection.ConnectionString;
        }

        // This checks the constructor argument rather than the property; both hold the same value
        // at this point.
        if (string.IsNullOrEmpty(hostServerConnectionString))
        {
            var defaultConnection = ConfigurationManager.ConnectionStrings["K2.HostServer"];
            if (defaultConnection is null || string.IsNullOrEmpty(defaultConnection.ConnectionString))
            {
                throw new ArgumentOutOfRangeException("serverBinding", string.Format(Properties.Resources.ArgumentOutOfRange_NoDefaultConnectionString, "HostServerConnectionString", "K2.HostServer"));
            }
            HostServerConnectionString = defaultConnection.ConnectionString;
        }
    }

    /// <summary>Returns the <see cref="SourceCode.Workflow.Client.Connection" />, creating and opening it on first use.</summary>
    /// <returns></returns>
    public virtual Connection CreateWorkflowConnection()
    {
        // The workflow connection is created once per binding and reused; Dispose releases it and
        // clears the field so a later call opens a new one.
        if (_connection is null)
        {
            var connection = new Connection();
            try
            {
                Impersonate(WorkflowConnectionString, (connectionString, impersonated) =>
                {
                    connection.Open(new ConnectionSetup() { ConnectionString = connectionString });
                    // Explicit user impersonation is used only when no identity reached the
                    // connection string, that is, when Impersonate passed false.
                    if (!impersonated)
                        connection.ImpersonateUser(UserInfo.Username);
                }
                );
            }
            catch
            {
                connection.Dispose();
                throw;
            }
            _connection = connection;
        }
        return _connection;
    }

    /// <summary>
    /// The identity sources are tried in a fixed order: K2 credentials, then a non-anonymous
    /// Windows identity, then an authenticated claims identity. Only the last fallback runs the
    /// action with the plain string and false.
    /// </summary>
    private void Impersonate(string connectionString, Action<string, bool> action)
    {
        if (UserInfo.K2Identity is not null)
            action(AlterConnectionString(UserInfo.K2Identity, connectionString), true);
        else if (UserInfo.WindowsIdentity is { IsAnonymous: false } windowsIdentity)
        {
            // The Windows impersonation context stays active for the whole action, including Open,
            // and is undone when the using scope ends.
            using var context = windowsIdentity.Impersonate();
            action(ModifyForIntegratedAuthentication(connectionString), true);
        }
        else if (UserInfo.ClaimsIdentity is { IsAuthenticated: true })
            action(ModifyForIntegratedAuthentication(connectionString), true);
        else
            action(connectionString, false);
    }

    /// <summary>Returns a new opened <see cref="SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection" />.</summary>
    /// <returns></returns>
    public virtual BaseAPIConnection CreateHostServerConnection()
    {
        var bapi = new WebBaseAPI();
        bapi.CreateConnection();
        Impersonate(HostServerConnectionString, (connectionString, impersonated) =>
            {
                bapi.Connection.Open(connectionString);
                // Unlike the workflow path, a null Username skips impersonation here, so the
                // connection stays under the service's own identity.
                if (!impersonated && UserInfo.Username is not null)
                    bapi.ImpersonateUser(UserInfo.Username);
            }
        );

        return bapi.Connection;
    }

    /// <summary>Test the authentication for a given user within the Host Server.</summary>
    /// <param name="identity">The K2 autentication identity.</param>
    /// <returns><code>true</code> if the credentials are valid; otherwise <code>false</code>.</returns>
    public bool TestUserAuthentication(K2AuthenticationIdentity identity)
    {
        WebBaseAPI bapi = null;
        bool result = false;

        try
        {
            bapi = new WebBaseAPI();
            bapi.CreateConnection();

            // The supplied identity replaces the credentials in the host string; a null identity
            // leaves the string as it is.
            var connectionString = this.AlterConnectionString(identity, HostServerConnectionString);
            bapi.Connection.Open(connectionString);
        }
        catch
        {
            // Any failure to create or open the connection reports false, but the finally block
            // still runs first and cleans up.
            return false;
        }
        finally
        {
            try
            {
                // IsAuthenticated is read before Close, because once the connection is closed it
                // no longer reflects the result of the login.
                if (bapi is not null && bapi.Connection is not null)
                {
                    result = bapi.Connection.IsAuthenticated;
                    if (bapi.Connection.IsConnected)
                        bapi.Connection.Close();

                    // Cleanup errors are swallowed, so a failure while closing never changes the
                    // result that was already read.
                    bapi.DeleteConnection();
                }
            }
            catch
            {
                // Silently fail. 
            }
        }

        return result;
    }

    /// <summary>
    /// Integrated mode clears the user ID, label and password, so no explicit credential from the
    /// configured string is sent along.
    /// </summary>
    private string ModifyForIntegratedAuthentication(string connectionString) =>
        new SCConnectionStringBuilder(connectionString)
        {
            UserID = null,
            SecurityLabelName = null,
            Password = null,
            Integrated = true
        }.ToString();

    private string AlterConnectionString(K2AuthenticationIdentity identity, string connectionString)
    {
        var builder = new SCConnectionStringBuilder(connectionString);
        if (identity is not null)
        {
            builder.UserID = identity.K2UserID;
            builder.SecurityLabelName = identity.Label;
            builder.Password = identity.Password;
            builder.Integrated = false;
        }
        return builder.ToString();
    }

    /// <summary>
    /// Returns the current connection string for the Base API.
    /// </summary>
    public string BaseAPIConnectionString() =>
        UserInfo.K2Identity is not null
            ? AlterConnectionString(UserInfo.K2Identity, HostServerConnectionString)
            : UserInfo.WindowsIdentity is not null and { IsAnonymous: false } windowsIdentity
                ? new Func<string>(() =>
                {
                    // The integrated string is built while the caller is impersonated, in the same
                    // order as Impersonate.
                    using (windowsIdentity.Impersonate())
                        return ModifyForIntegratedAuthentication(HostServerConnectionString);
                })()
                : HostServerConnectionString;

    #region IDisposable Members

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Disposes the object resources.
    /// </summary>
    /// <param name="disposing">Indiciating that we are disposing.</param>
    protected virtual void Dispose(bool disposing)
    {
        // Release the connection
        if (disposing && _connection is not null)
        {
            _connection.Dispose();
            // The field is cleared so that repeated Dispose calls do not dispose the connection
            // twice.
            _connection = null;
        }
    }
    #endregion
}
