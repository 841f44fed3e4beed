/*
 * Resolves groups and users for a role-provider label by querying the group providers that the
 * security manager registers under that label, and refuses every authentication request.
 * IHostableType.Init must run first, because it stores the security manager that every lookup
 * calls and the logger used when a group provider fails. The role and authentication Init calls
 * only record their labels, and the role label picks which group providers are queried. Each
 * lookup runs inside ProviderOperationKey.Guard with an operation name, that label and a key. A
 * failing group provider is logged and skipped, so the remaining ones are still tried.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Services.Protocols;

using K2SPSites = SourceCode.SharePoint.WebServices.K2SPSites;

using Utils = SourceCode.Security.Providers.SharePoint.Shared.Utils;
using SPWebServicesClient = SourceCode.Security.Providers.SharePoint.Shared.SPWebServicesClient;

using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SharePoint.WebServices;
using SourceCode.Security.Providers.SharePoint.Models;

using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;
using Microsoft.SharePoint.Client.UserProfiles;

using SharePointUser = Microsoft.SharePoint.Client.User;
using SharePointGroup = Microsoft.SharePoint.Client.Group;
using System.Web.Services;
using SourceCode.SharePoint15.Client;

namespace SourceCode.Security.Providers.SharePoint
{
  public class RoleProvider : IHostableSecurityProvider, IHostableType, IRoleProvider, IAuthenticationProvider
  {
    /// <summary>
    /// Set by IRoleProvider.Init. It selects the group providers consulted and is passed to each
    /// Guard call.
    /// </summary>
    string _targetRoleProviderLabel;
    string _targetAuthenticationProviderLabel;
    ISecurityManager _securityManager;
    /// <summary>
    /// Stays null when the host does not offer the logging service.
    /// </summary>
    SourceCode.Logging.Logger _logger;
    
    bool IHostableSecurityProvider.RequiresAuthentication()
    {
      return false;
    }

    void IRoleProvider.Init(string label, string roleInit)
    {
      _targetRoleProviderLabel = label;
    }

    Dictionary<string, string> IRoleProvider.QueryGroupProperties()
    {
      // No group properties are advertised; each call returns a new empty dictionary.
      var dictionary = new Dictionary<string, string>();
      return dictionary;
    }

    Dictionary<string, string> IRoleProvider.QueryUserProperties()
    {
      // The advertised user properties are exactly the Properties keys of a freshly built K2User,
      // each paired with the value a new instance holds, converted to text.
      return new K2User().Properties.ToDictionary(prop => prop.Key, prop => prop.Value.ToString());
    }

    IGroupCollection IRoleProvider.FindGroups(string userName, IDictionary<string, object> properties)
    {
      return InternalFindGroups(userName, properties, null);
    }

    IGroupCollection IRoleProvider.FindGroups(string userName, IDictionary<string, object> properties, string extraData)
    {
      return InternalFindGroups(userName, properties, extraData);
    }

    IUserCollection IRoleProvider.FindUsers(string groupName, IDictionary<string, object> properties)
    {
      // User lookup by group is not supported here and answers null rather than an empty
      // collection.
      return null;
    }

    IUserCollection IRoleProvider.FindUsers(string groupName, IDictionary<string, object> properties, string extraData)
    {
      return null;
    }

    string IRoleProvider.FormatItemName(string name)
    {
      // Callers get the FullName of an FQName built from the input, not the raw name.
      var fqname = new FQName(name);
      return fqname.FullName;
    }

    IGroup IRoleProvider.GetGroup(string name)
    {
      return null;
    }

    IGroup IRoleProvider.GetGroup(string name, string extraData)
    {
      return null;
    }

    IUser IRoleProvider.GetUser(string name)
    {
      // extraData is not passed on, so both GetUser overloads run the same getUser search.
      return InternalFindUser(name, null);
    }

    IUser IRoleProvider.GetUser(string name, string extraData)
    {
      return InternalFindUser(name, extraData);
    }

    string IRoleProvider.Login(string connectionString)
    {     
      return String.Empty;
    }

    ArrayList IRoleProvider.ResolveQueue(string data)
    {
      return new ArrayList();
    }

    void IAuthenticationProvider.Init(string label, string authInit)
    {
      _targetAuthenticationProviderLabel = label;
    }

    bool IAuthenticationProvider.AuthenticateUser(string userName, string password, string extraData)
    {
      // Authentication is refused whatever the credentials.
      return false;  
    }

    string IAuthenticationProvider.Login(string connectionString)
    {
      return String.Empty;
    }

    void IHostableType.Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
    {
      // Taken unconditionally. Every group and user lookup below calls through _securityManager,
      // so none of them can work until this Init has run.
      _securityManager = ServerMarshaling.GetSecurityManagerContext();
      // The logger is fetched only when the host reports it as hosted, so _logger can remain null.
      if (ServiceMarshalling.IsServiceHosted(typeof(SourceCode.Logging.Logger).ToString()))
      {
        _logger = (SourceCode.Logging.Logger)ServiceMarshalling.GetHostedService(typeof(SourceCode.Logging.Logger).ToString());
      }
    }

    void IHostableType.Unload()
    {
    }

    /// <summary>
    /// Builds a group list only when userName is null or empty. For any named user the Guard
    /// callback returns a new empty SPGroupCollection, so per-user membership is not resolved here.
    /// extraData is accepted but not read.
    /// </summary>
    internal IGroupCollection InternalFindGroups(string userName, IDictionary<string, object> properties, string extraData)
    {
      return ProviderOperationKey.Guard("ROLEFINDGROUPS", _targetRoleProviderLabel, "<>", () =>
      {
        if (String.IsNullOrEmpty(userName))
        {
          var groups = new SPGroupCollection();
          // Groups from each group provider under the role label are appended in provider order
          // with no de-duplication, so a group returned by two providers appears twice.
          foreach (var label in _securityManager.GetLabelGroupProviders(_targetRoleProviderLabel))
          {
            try
            {
                var groupProvider = _securityManager.GetGroupProviderContext(_targetRoleProviderLabel, label);

                if (groupProvider == null)
                {
                    // Thrown only to reach the catch below, which logs it and moves on to the next
                    // provider label.
                    throw new NullReferenceException($"Could not load Group Provider Context for _targetRoleProviderLabel = {_targetRoleProviderLabel} and groupLabel = {label}");
                }

                // The caller's property filter goes unchanged to each provider; a null result adds
                // nothing.
                var spGroups = groupProvider.GetGroups(properties);
                if (spGroups != null)
                {
                    foreach (IGroup spGroup in spGroups)
                    {
                        groups.Add(spGroup);
                    }
                }
            }
            catch(Exception ex)
            {
              _logger.LogExceptionMsg(nameof(RoleProvider) + ".InternalFindGroups", 0, new[] { $"{nameof(InternalFindGroups)}(string userName, IDictionary<string, object> properties, string extraData)" }, ex);
            }
          }
                    return groups;
        }
                return new SPGroupCollection();
      });
    }

    internal IUser InternalFindUser(string name, string extraData)
    {
      // extraData is dropped; the lookup depends only on the name.
      return getUser(name);
    }

    IUser getUser(string name)
    {
      return ProviderOperationKey.Guard("ROLEGETUSER", _targetRoleProviderLabel, name, () =>
        {
          // Providers are tried in the order the security manager lists them, and the first
          // non-null user is returned without querying the rest. If none returns a user, or all
          // fail, the result is null.
          foreach (var groupLabel in _securityManager.GetLabelGroupProviders(_targetRoleProviderLabel))
          {
            try
            {
              var groupProvider = _securityManager.GetGroupProviderContext(_targetRoleProviderLabel, groupLabel);

              if (groupProvider == null)
              {
                  throw new NullReferenceException(
                      $"Could not load Group Provider Context for _targetRoleProviderLabel = {_targetRoleProviderLabel} and groupLabel = {groupLabel}");
              }

              // The context is cast with as to GroupProvider to reach its SharePoint client. A
              // context of another type yields null here, the next call throws, and the catch logs
              // it and tries the next provider.
              var groupProviderClient = ((groupProvider as GroupProvider).GetSPGroupProviderClient());
              var user = groupProviderClient.GetUser(name);
              if (user != null)
              {
                return user;
              }
            }
            catch(Exception ex)
            {
              _logger.LogExceptionMsg(nameof(RoleProvider) + ".getUser", 0, new[] { $"{nameof(getUser)}(string name, string extraData)" }, ex);
            }
          }
          return null;
        });
    }

    IRoleProvider getRoleProvider(SharePointUser user)
    {
      // A null user returns before Guard is entered; otherwise the user's login name is the Guard
      // key.
      if (user == null) return null;
      return ProviderOperationKey.Guard("ROLEGETROLEPROVIDER", _targetRoleProviderLabel, user.LoginName, () =>
      {
        // The issuer string urn:office:idp:activedirectory becomes Windows, and any other issuer
        // is kept as it stands. The label is then the map value whose key equals that issuer
        // ignoring case, so windows or WINDOWS keys also match.
        var userIssuer = user.UserId.NameIdIssuer == "urn:office:idp:activedirectory" ? "Windows" : user.UserId.NameIdIssuer;
        var SourceCodeSecurityLabel = _securityManager.OriginalIssuerToSecurityLabelMap().SingleOrDefault(m => m.Key.Equals(userIssuer, StringComparison.InvariantCultureIgnoreCase)).Value;
        // Only Windows users fall back to the default security label. Any other issuer without a
        // mapping reaches the exception below.
        if (userIssuer.Equals("Windows") && string.IsNullOrEmpty(SourceCodeSecurityLabel))
        {
          SourceCodeSecurityLabel = _securityManager.GetDefaultSecurityLabel();
        }

        if (string.IsNullOrWhiteSpace(SourceCodeSecurityLabel))
        {
          throw new Exception("Unable to map claims user to a CALRELIO label. Please ensure that the claim mappings have been configured in CALRELIO.");
        }

        return _securityManager.GetRoleProviderContext(SourceCodeSecurityLabel);
      });
    }

    string parseClaimsNameValue(string claimsLoginName)
    {
      // Splits on the pipe character and keeps the last segment when there are two or three parts:
      // a|b gives b, and a|b|c gives c. Any other count, including a name with no pipe, is
      // returned whole.
      var delimiter = Convert.ToChar("|");
      var arrClaimLogin = claimsLoginName.Split(delimiter);

      if (arrClaimLogin.Length.Equals(2))
      {
        //Logic for an AD user. Formatted like 'c:=|\.S-1-343131-3412142134-21341234124-*'
        return arrClaimLogin.GetValue(1).ToString();
      }
      else if (arrClaimLogin.Length.Equals(3))
      {
        //Logic for an FBA or Online user.
        return arrClaimLogin.GetValue(2).ToString();
      }
      else
      {
        return claimsLoginName;
      }
    }
  }
}
