/*
 * Checks a user name and password through an online credential check, and answers the rest of the
 * role-provider contract with fixed results that consult no source. The host first calls the
 * marshalling Init, which fetches the shared logger. AuthenticateUser then hands each check to
 * Authenticate.IsValidOnlineCredentials and logs through that logger when one was obtained. The
 * label-based Init and Unload do nothing. The group, user and property queries return values built
 * in place rather than looked up.
 */
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SharePoint15.Client.Authentication;
using System;
using System.Collections;
using System.Collections.Generic;

namespace SourceCode.Security.Providers.SharePoint
{
  public class OnlineProvider : IHostableSecurityProvider, IHostableType, IAuthenticationProvider, IRoleProvider
  {
    SourceCode.Logging.Logger _logger;

    public bool RequiresAuthentication()
    {
        return true;
    }

    public void Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
    {
      // The logger is looked up by its type's full name string. Until this runs, _logger is null
      // and AuthenticateUser writes no log lines. A returned object of another type makes the
      // explicit cast throw.
      _logger = (SourceCode.Logging.Logger)ServiceMarshalling.GetHostedService(typeof(SourceCode.Logging.Logger).ToString());
    }
    
    public void Unload()
    {

    }

    /// <summary>
    /// Returns the result of Authenticate.IsValidOnlineCredentials and passes extraData through
    /// unchanged. The user name is logged at debug level before the check; the password is not
    /// logged here.
    /// </summary>
    public bool AuthenticateUser(string userName, string password, string extraData)
    {
      if (_logger != null)
      {
        _logger.LogDebugMessage("OfficeOnlineProvider", "Authenticating user : " + userName);
      }
      try
      {
        return Authenticate.IsValidOnlineCredentials(userName, password, extraData);
      }
      catch (Exception ex)
      {
        if (_logger != null)
        {
          _logger.LogErrorMessage("OfficeOnlineProvider", ex.Message);
        }
        // Any exception from the credential check is logged by its message only and reported as a
        // rejected login instead of being propagated to the caller.
        return false;
      }
    }

    public void Init(string label, string authInit)
    {
     
    }

    public string Login(string connectionString)
    {
      return "";
    }

    public IGroupCollection FindGroups(string userName, IDictionary<string, object> properties)
    {
      return new ArrayList() as IGroupCollection;
    }

    public IGroupCollection FindGroups(string userName, IDictionary<string, object> properties, string extraData)
    {
      return new ArrayList() as IGroupCollection;
    }

    public IUserCollection FindUsers(string groupName, IDictionary<string, object> properties)
    {
      return new ArrayList() as IUserCollection;
    }

    public IUserCollection FindUsers(string groupName, IDictionary<string, object> properties, string extraData)
    {
      return new ArrayList() as IUserCollection;
    }

    /// <summary>
    /// Names pass through unchanged, so this provider applies no normalisation to user or group
    /// names.
    /// </summary>
    public string FormatItemName(string name)
    {
      return name;
    }

    public IGroup GetGroup(string name)
    {
      return null;
    }

    public IGroup GetGroup(string name, string extraData)
    {
      return null;
    }

    public IUser GetUser(string name)
    {
      return null;
    }

    public IUser GetUser(string name, string extraData)
    {
      return null;
    }

    public Dictionary<string, string> QueryGroupProperties()
    {
      return new Dictionary<string, string>();
    }

    public Dictionary<string, string> QueryUserProperties()
    {
      return new Dictionary<string, string>();
    }

    public ArrayList ResolveQueue(string data)
    {
      return new ArrayList();
    }
  }
}
