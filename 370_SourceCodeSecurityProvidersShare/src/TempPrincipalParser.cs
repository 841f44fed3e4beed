/*
 * Turns a SharePoint client User whose login name is a claims string into a TempPrincipal. The
 * principal carries an issuer name, a security label, an identity type and a login name formatted
 * by that label's role provider. GetTempPrincipal splits the login name on the pipe character into
 * _loginNameSplit, which setIssuerName and getLoginName then read, so both depend on running after
 * that split. The issuer selects the label through GroupProvider's issuer-to-label map, and a
 * login name is built only when a label is found. For some role providers the login name is
 * rewritten, either from the user profile service, which needs the site realm and an OAuth
 * resource, or from a SID translated to an account name. Configured login exclusions are kept in
 * static fields shared by all instances.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Text.RegularExpressions;

namespace SourceCode.Security.Providers.SharePoint
{
  internal class TempPrincipalParser
  {
    /// <summary>
    /// Compared in getLoginName with the full type name of the label's role provider to choose a
    /// rewrite. A provider matching neither name gets no rewrite.
    /// </summary>
    private const string azureADUserManagerClassName = "SourceCode.Security.Providers.AzureActiveDirectory.SecurityProvider";
    private const string onpremADUserManagerClassName = "SourceCode.Security.Providers.K2UMProvider.K2UMProvider";

    /// <summary>
    /// getUpnFromUserProfileService can replace this with a token-authenticated context, and the
    /// replacement is kept for later calls on this instance.
    /// </summary>
    private Context _context;
    /// <summary>
    /// Set by GetTempPrincipal for each user and read by setIssuerName and getLoginName. It still
    /// holds the previous user's parts until the next split.
    /// </summary>
    private string[] _loginNameSplit;
    /// <summary>
    /// All three are false unless passed to a longer constructor, and only the five-argument
    /// constructor sets _translateDomainName.
    /// </summary>
    private bool _isSharePointOnline, _useBackwardsSharePointOnlineBehaviour, _translateDomainName;

    private static HashSet<string> _exclusionSet;
    private static GroupProviderConfigurationExclusionElementCollection _loginNameExclusions;
    private GroupProviderConfigurationExclusionElementCollection Exclusions
    {
      get
      {
        // Static, so once the section is found it is read at most once per process. While the
        // section is missing this stays null, and the section is looked up again on the next
        // access.
        if (_loginNameExclusions == null)
        {
          GroupProviderConfigurationExclusionSection section = (GroupProviderConfigurationExclusionSection)ConfigurationManager.GetSection("sourcecode.sharepoint.groupProvider");
          if (section != null)
          {
            _loginNameExclusions = section.Exclusions;
          }
        }
        return _loginNameExclusions;
      }
    }

    private HashSet<string> ExclusionSet
    {
      get
      {
        // Built once from the exclusion values, with duplicate configured values collapsing into
        // one entry. While no section exists the set stays null, and IsLoginExcluded answers
        // false.
        if (_exclusionSet == null && Exclusions != null)
        {
          _exclusionSet = new HashSet<string>();
          foreach (GroupProviderConfigurationExclusionElement exclusion in Exclusions)
          {
            _exclusionSet.Add(exclusion.Value);
          }
        }
        return _exclusionSet;
      }
    }

    /// <summary>
    /// Every constructor overwrites this initializer. The id selects the OAuth resource whose
    /// entity_id is appended to online issuer names.
    /// </summary>
    private Guid _oAuthResourceId = Guid.Empty;

    public TempPrincipalParser(Context context, Guid oAuthResourceId)
    {
      this._context = context;
      this._oAuthResourceId = oAuthResourceId;
    }

    public TempPrincipalParser(Context context, Guid oAuthResourceId, bool isSharePointOnline, bool useBackwardsSharePointOnlineBehaviour)
      : this(context, oAuthResourceId)
    {
      this._isSharePointOnline = isSharePointOnline;
      this._useBackwardsSharePointOnlineBehaviour = useBackwardsSharePointOnlineBehaviour;
    }

    /// <summary>
    /// Sets every field itself instead of chaining, and is the only constructor that enables
    /// domain-name translation.
    /// </summary>
    public TempPrincipalParser(Context context, Guid oAuthResourceId, bool isSharePointOnline, bool useBackwardsSharePointOnlineBehaviour, bool translateDomainName)
    {
      this._context = context;
      this._oAuthResourceId = oAuthResourceId;
      this._isSharePointOnline = isSharePointOnline;
      this._useBackwardsSharePointOnlineBehaviour = useBackwardsSharePointOnlineBehaviour;
      this._translateDomainName = translateDomainName;
    }

    public TempPrincipal GetTempPrincipal(User user)
    {
      TempPrincipal tempPrincipal = new TempPrincipal();
      GroupProvider.logger.LogMessage("PrincipalResolver.GetTempPrincipal", 64014, new[] { user.LoginName, _context.SiteUrl });
      // A login name without a pipe is not parsed, and the returned principal keeps the values of
      // a new TempPrincipal.
      if (user.LoginName.Contains("|"))
      {
        _loginNameSplit = user.LoginName.Split('|');
        setIssuerName(user, ref tempPrincipal);
        // The issuer must be set first because the label is looked up by it. The login name is
        // built only when a label was found, since it needs that label's role provider.
        tempPrincipal.Label = getLabel(user, tempPrincipal.IssuerName);
        tempPrincipal.Type = getIdentityType(user);
        if (!string.IsNullOrEmpty(tempPrincipal.Label))
        {
          tempPrincipal.LoginName = getLoginName(user, tempPrincipal);
        }
      }
      return tempPrincipal;
    }

    public bool IsLoginExcluded( string loginName )
    {
        if (ExclusionSet != null)
          return ExclusionSet.Contains(loginName);
        return false;
    }

        private void setIssuerName(User user, ref TempPrincipal tempPrincipal)
    {
      // Without a UserId the issuer comes from the number of pipe-separated parts. For example,
      // a|membership|c has three parts, so the issuer is membership. Under backwards behaviour
      // that marks the principal external and turns the issuer into the online federation issuer,
      // as rolemanager also does. Two parts give the activedirectory issuer string.
      if (user.UserId == null)
      {
        int noOfItems = _loginNameSplit.Count();
        if (noOfItems > 2)
        {
          tempPrincipal.IssuerName = _loginNameSplit.GetValue(1).ToString();
          // The online flag overrides the parsed issuer for every name with three or more parts,
          // and the backwards flag is then not consulted.
          if (_isSharePointOnline)
          {
            tempPrincipal.IssuerName = "urn:federation:microsoftonline";
          }
          else if (_useBackwardsSharePointOnlineBehaviour)
          {
            tempPrincipal.IsExternal = tempPrincipal.IssuerName.Equals("membership", StringComparison.InvariantCultureIgnoreCase);
            if (tempPrincipal.IssuerName.Equals("rolemanager", StringComparison.InvariantCultureIgnoreCase) || tempPrincipal.IsExternal)
            {
              tempPrincipal.IssuerName = "urn:federation:microsoftonline";
            }
          }
        }
        else if (noOfItems.Equals(2))
        {
          tempPrincipal.IssuerName = "urn:office:idp:activedirectory";
        }
      }
      else
      {
        tempPrincipal.IssuerName = user.UserId.NameIdIssuer;
      }

      // The federation issuer gets @ and the entity_id token value of the configured OAuth
      // resource appended. The label lookup then uses this combined name.
      if (tempPrincipal.IssuerName.Equals("urn:federation:microsoftonline"))
      {
        string entityID = GroupProvider.OAuthService.GetOAuthResource(this._oAuthResourceId).TokenValues["entity_id"].Value;
        tempPrincipal.IssuerName = string.Format("{0}@{1}", tempPrincipal.IssuerName, entityID);
      }
    }

    private string getLabel(User user, string issuerName)
    {
      string returnValue = null;
      // An unknown issuer leaves the label null; the lookup is logged in both cases.
      if (GroupProvider.NameIdentityIssuerToSecurityLabelMap.ContainsKey(issuerName))
      {
        returnValue = GroupProvider.NameIdentityIssuerToSecurityLabelMap[issuerName];
      }
      GroupProvider.logger.LogMessage("PrincipalResolver.GetLabel", 64015, new[] { returnValue, issuerName });
      return returnValue;
    }

    private IdentityType getIdentityType(User user)
    {
      // Only security groups become Group. Every other principal type, SharePoint groups included,
      // is reported as User.
      if (user.PrincipalType == Microsoft.SharePoint.Client.Utilities.PrincipalType.SecurityGroup) return IdentityType.Group;
      return IdentityType.User;
    }

    private string getLoginName(User user, TempPrincipal tempPrincipal)
    {
      // Users start from a segment of the claims name and others from their display title. For
      // users, the activedirectory issuer takes the second segment and any other issuer the third,
      // so a|b|c under an online issuer yields c.
      string loginName = (user.PrincipalType == Microsoft.SharePoint.Client.Utilities.PrincipalType.User) ? user.LoginName : user.Title;
      if (user.PrincipalType == Microsoft.SharePoint.Client.Utilities.PrincipalType.User)
      {
        loginName = (tempPrincipal.IssuerName == "urn:office:idp:activedirectory") ? _loginNameSplit.GetValue(1).ToString() : _loginNameSplit.GetValue(2).ToString();
      }
      IRoleProvider roleProvider = GroupProvider.securityManager.GetRoleProviderContext(tempPrincipal.Label);
      // For the provider type named by azureADUserManagerClassName, and only when the raw login
      // name lacks @, users are replaced by their profile principal name. Non-users lose any
      // domain prefix, so CORP\Sales becomes Sales.
      if ((roleProvider.GetType().FullName.Equals(azureADUserManagerClassName)) && (!user.LoginName.Contains("@")))
      {
        if (user.PrincipalType == Microsoft.SharePoint.Client.Utilities.PrincipalType.User)
        {
          loginName = getUpnFromUserProfileService(user, loginName);
        }
        else
        {
          string[] splitUser = loginName.Split('\\');
          loginName = (splitUser.Length > 1) ? splitUser.GetValue(1).ToString() : loginName;
        }
      }
    
      // For the type named by onpremADUserManagerClassName, with translation enabled, a non-user
      // whose raw login name has exactly two pipe parts has its second part read as a SID and
      // turned into an account name. A part that is not a valid SID, or cannot be translated,
      // throws into the catch, which logs and keeps the earlier login name.
      if (roleProvider.GetType().FullName.Equals(onpremADUserManagerClassName) && _translateDomainName &&
                user.PrincipalType != Microsoft.SharePoint.Client.Utilities.PrincipalType.User)
        {
            var splitUser = user.LoginName.Split('|');
            if (splitUser.Length == 2)
            {
                try
                {
                    var sid = new SecurityIdentifier(splitUser[1]);
                    if (sid != null)
                    {
                        loginName = sid.Translate(typeof(NTAccount))?.Value;
                    }
                    
                }
                catch (Exception e)
                {
                    GroupProvider.logger.LogMessage("PrincipalResolver.GetLoginName", 64019, new[] { user.LoginName, _context.SiteUrl, e.ToString() });
                }
            }
        }

            // Final formatting is left to the label's role provider, so one principal can yield
            // different names under different labels.
            return roleProvider.FormatItemName(loginName);
    }

    private String getUpnFromUserProfileService(User user, String loginName)
    {
      var spuHost = _context.ClientContext.Web.Url;

      // Without a matching OAuth resource, the current context is used as it is.
      var oAuthResource = GetSPUPOAuthResource(_context.ClientContext.Web.Url);
      if (null != oAuthResource)
      {
        var oAuthToken = GroupProvider.OAuthService.GetOAuthTokenBySession(GroupProvider.securityManager.GetDefaultServerSession(), oAuthResource.ResourceID, spuHost, false);
        // This replaces _context for the rest of the instance's life, so later lookups also run
        // with this token.
        _context = new Context(spuHost, oAuthToken.AccessToken, _context.ServiceTimeOut);
      }

      var peopleManager = new PeopleManager(_context.ClientContext);
      var profilePropertyNames = new[] { "SPS-UserPrincipalName" };
      var userProfilePropertiesForUser = new UserProfilePropertiesForUser(_context.ClientContext, user.LoginName,
        profilePropertyNames);
      var profileProperties = peopleManager.GetUserProfilePropertiesFor(userProfilePropertiesForUser);
      // Nothing is fetched until ExecuteQuery sends the batched request; profileProperties holds
      // values only after it returns.
      _context.ClientContext.Load(userProfilePropertiesForUser);
      _context.ClientContext.ExecuteQuery();

      // Falls back to the login name passed in when the profile has no principal name value.
      var upn = loginName;
      if (!string.IsNullOrEmpty(profileProperties.FirstOrDefault()))
      {
        upn = profileProperties.First();
      }

      return upn;
    }

    private OAuth.OAuthResource GetSPUPOAuthResource(string siteUrl)
    {
      var realm = GetSPSiteRealm(siteUrl);

      // The resource is fetched by the name SPUP - followed by the realm, through a marshalled
      // call to the OAuth management service under the default server session. The result is then
      // cast to OAuthResource.
      var spOAuthResult = GroupProvider._serverMarshalling.SessionMarshal("SourceCode.Security.OAuth.OAuthManagement", "GetOAuthResource",
        new object[1] { string.Format("SPUP - {0}", realm) },
          GroupProvider._serverMarshalling.GetSecurityManagerContext().GetDefaultServerSession());

      return (OAuth.OAuthResource)spOAuthResult;
    }


        private static string GetSPSiteRealm(string siteUrl)
        {
            // An empty bearer token is sent so that the service answers with a challenge, and the
            // realm is read from the WWW-Authenticate header of that error response. A successful
            // response leaves the realm empty and ends in the exception below.
            var verificationRequest = WebRequest.Create(siteUrl + "/_vti_bin/client.svc");
            verificationRequest.Headers.Add("Authorization: Bearer ");
            const string bearer = "Bearer realm=\"";

            var realm = String.Empty;

            try
            {
                using (verificationRequest.GetResponse()) { }
            }
            catch (WebException e)
            {
                if (e.Response == null)
                    throw;

                var bearerResponseHeader = e.Response.Headers["WWW-Authenticate"];
                if (!String.IsNullOrEmpty(bearerResponseHeader))
                {
                    const string realmString = bearer;
                    var bearerIndex = bearerResponseHeader.IndexOf(realmString, StringComparison.Ordinal);

                    var realmIndex = bearerIndex + realmString.Length;

                    if (bearerResponseHeader.Length > realmIndex)
                    {
                        // First tries the 36 characters after the realm marker as a GUID, which is
                        // the length of its hyphenated text form. If they do not parse, the regex
                        // below takes the quoted value instead, so realm="abc",client_id=x gives
                        // abc.
                        if (bearerResponseHeader.Length >= realmIndex + 36)
                        {
                            var targetRealmString = bearerResponseHeader.Substring(realmIndex, 36);

                            Guid targetRealmGuid;
                        
                            if (Guid.TryParse(targetRealmString, out targetRealmGuid))
                            {
                                realm = targetRealmString;
                            }
                        }

                        if (string.IsNullOrEmpty(realm))
                        {
                            var pattern = string.Format("{0}(\"[^\"]*\"|[^,\"]*)\"", bearer);
                            var regex = new Regex(pattern);
                            realm = regex.Match(bearerResponseHeader).Groups[1].Value;
                        }
                    }
                }
                else
                {
                    throw;
                }
            }
            catch(Exception ex)
            {
                // Other failures are rethrown as a plain Exception carrying only the message, so
                // the original type and stack trace are not kept.
                throw new Exception(ex.Message);
            }

            // Also reached when the header held no realm the two parses could extract.
            if (string.IsNullOrEmpty(realm))
                throw new Exception("Unable to retrieve realm for SharePoint site: " + siteUrl);

            return realm;
        }
      }
}
