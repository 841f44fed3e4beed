using SourceCode.Hosting.Server.Interfaces;
using System;
using System.Configuration;
using System.Web;
using System.Web.UI;

using SourceCode.Hosting.Client.BaseAPI;

/// <summary>
/// Summary description for ConnectionHandling
/// </summary>
public static class ConnectionClass
{
    #region Methods

    /// <summary>
    /// Generates a K2 connection string
    /// </summary>
    /// <param name="HostName">K2 host name</param>
    /// <param name="Port">K2 host port</param>
    /// <param name="UseIntegrated">Use integrated authentication</param>
    /// <returns>A K2 connection string</returns>
    public static string GetConnectionString(string HostName, uint Port, bool UseIntegrated)
    {
        SCConnectionStringBuilder builder = null;

        try
        {
            string host = string.Empty;
            uint port = 0;

            // Initialize a new SCConnectionString object.
            builder = new SCConnectionStringBuilder();

            host = HostName == null ? ConfigurationManager.AppSettings["HostingService"] : HostName;
            // A port of 0 can never be used directly, because 0 always means "use the configured
            // port".
            port = Port == 0 ? uint.Parse(ConfigurationManager.AppSettings["HostingServicePort"]) : Port;

            // Set the connection properties.
            builder.Host = host;
            builder.Port = port;
            //if UseIntegrated is false it will use the client logon to connect
            if (object.Equals(UseIntegrated, false))
            {
                builder.UserID = HttpContext.Current.Profile["CurrentUser"].ToString();
                builder.Password = HttpContext.Current.Profile["Access"].ToString();
                builder.SecurityLabelName = HttpContext.Current.Profile["SecurityLabel"].ToString();
                builder.AuthData = "";
            }
            else
            {
                // Set the UseIntegrated property.
                builder.Integrated = true;
            }
            builder.IsPrimaryLogin = true;
        }
        catch (Exception ex)
        {
            throw ex;
        }

        return builder.ConnectionString;
    }

    /// <summary>
    /// Generates a K2 connection string
    /// </summary>
    /// <param name="HostName">K2 host name</param>
    /// <param name="Port">K2 host port</param>
    /// <returns>A K2 connection string</returns>
    public static string GetConnectionString(string HostName, uint Port)
    {
        SCConnectionStringBuilder builder = null;

        try
        {
            string host = string.Empty;
            uint port = 0;

            // Initialize a new SCConnectionString object.
            builder = new SCConnectionStringBuilder();

            host = HostName == null ? ConfigurationManager.AppSettings["HostingService"] : HostName;
            port = Port == 0 ? uint.Parse(ConfigurationManager.AppSettings["HostingServicePort"]) : Port;

            // Set the connection properties.
            builder.Host = host;
            builder.Port = port;


            if (ConfigurationManager.AppSettings["authenticationMode"] == "Forms")
            {
                builder.UserID = HttpContext.Current.Profile["CurrentUser"].ToString();
                builder.Password = HttpContext.Current.Profile["Access"].ToString();
                builder.SecurityLabelName = HttpContext.Current.Profile["SecurityLabel"].ToString();
                builder.AuthData = "1";
                builder.Integrated = false;
            }
            else
            {
                builder.Integrated = true;
            }
            builder.Authenticate = true;
            builder.IsPrimaryLogin = true;
        }
        catch (Exception ex)
        {
            throw ex;
        }

        return builder.ConnectionString;
    }

    /// <summary>
    /// Generates a K2 connection string builder
    /// </summary>
    /// <param name="HostName">K2 host name</param>
    /// <param name="Port">K2 host port</param>
    /// <returns>A K2 connection string builder</returns>
    public static SCConnectionStringBuilder GetConnectionStringBuilder(string HostName, uint Port)
    {
        SCConnectionStringBuilder builder = null;

        try
        {
            string host = string.Empty;
            uint port = 0;

            // Initialize a new SCConnectionString object.
            builder = new SCConnectionStringBuilder();

            host = HostName == null ? ConfigurationManager.AppSettings["HostingService"] : HostName;
            port = Port == 0 ? uint.Parse(ConfigurationManager.AppSettings["HostingServicePort"]) : Port;

            // Set the connection properties.
            builder.Host = host;
            builder.Port = port;
            
            // This logging reads the session value _globalUser, which may be absent, for example
            // under integrated logon.
            Logging.WriteToLog(Logging.CategoryType.Administration,
                "GetConnectionStringBuilder: _globalUser - " + Convert.ToString(HttpContext.Current.Session["_globalUser"]),
                Logging.LogType.Info);

            if (ConfigurationManager.AppSettings["authenticationMode"] == "Forms")
            {
                Logging.WriteToLog(Logging.CategoryType.Administration,
                    "GetConnectionStringBuilder: profile user - " + HttpContext.Current.Profile["CurrentUser"].ToString(),
                    Logging.LogType.Info);

                builder.UserID = HttpContext.Current.Profile["CurrentUser"].ToString();
                builder.Password = HttpContext.Current.Profile["Access"].ToString();
                builder.SecurityLabelName = HttpContext.Current.Profile["SecurityLabel"].ToString();
                builder.AuthData = "1";
                builder.Integrated = false;
            }
            else
            {
                builder.Integrated = true;
            }
            builder.IsPrimaryLogin = true;
        }
        catch (Exception ex)
        {
            throw ex;
        }

        return builder;
    }

    #endregion

    /// <summary>
    /// Overload expanded
    /// </summary>
    /// <returns></returns>
    public static string GetConnectionString()
    {
        return GetConnectionString(null, 0);
    }

    /// <summary>
    /// Helper method to cleanly shutdown the connection  using the proper design model
    /// as according to http://msdn.microsoft.com/en-us/library/b1yfkh5e.aspx
    /// </summary>
    /// <param name="baseAPI">the current connection object</param>
    public static void DisposeOfBaseApi(BaseAPI baseAPI)
    {
        if (baseAPI != null)
        {
            if (baseAPI.Connection != null)
            {
                // The connection is closed only when open, then always disposed, before the API
                // releases its own connection.
                if (baseAPI.Connection.IsConnected) baseAPI.Connection.Close();
                baseAPI.Connection.Dispose();
            }
            baseAPI.DeleteConnection();
        }
    }

    /// <summary>
    /// Under forms logon the name is built from the profile's label and user ID. Otherwise it comes
    /// from the request identity.
    /// </summary>
    internal static FQName GetCurrentUserFQName()
    {
        SCConnectionStringBuilder connectionStringBuilder = new SCConnectionStringBuilder(GetConnectionString());

        if (!connectionStringBuilder.Integrated)
        {
            return new FQName(connectionStringBuilder.SecurityLabelName, connectionStringBuilder.UserID);
        }
        return new FQName(HttpContext.Current.User.Identity.Name);
    }

}
