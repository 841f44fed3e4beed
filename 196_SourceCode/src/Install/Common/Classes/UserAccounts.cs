using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using SourceCode.Install.Security;

namespace SourceCode.Install.Common.Classes
{
  public static class UserAccounts
  {
    [DllImport("advapi32.dll", SetLastError = false)]
    private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

    /// <summary>
    /// Asks the directory for the domain with this name and returns its Name; any failure, such as
    /// no reachable domain, returns the input unchanged.
    /// </summary>
    public static string FriendlyDomainToLdapDomain(string friendlyDomainName)
    {
      string domainName = null;

      try
      {
        var dc = new DirectoryContext(DirectoryContextType.Domain, friendlyDomainName);
        var domain = Domain.GetDomain(dc);

        domainName = domain.Name;
      }
      catch
      {
        domainName = friendlyDomainName;
      }

      return domainName;
    }

    public static DirectoryEntry GetAdItem(IdentityReference idref)
    {
      // Translate throws when the reference cannot be mapped to a SID, and that exception is not
      // caught here.
      var group = (SecurityIdentifier) idref.Translate(typeof (SecurityIdentifier));

      // if no domain, the CMC will fail! Will always return a local machine ad item!
      try
      {
        // A null domain result, or any exception such as the one thrown when the machine is not
        // joined to a domain, falls through to the local WinNT lookup.
        return GetDomainAdItem(group) ?? GetLocalAdItem(group);
      }
      catch {}

      return GetLocalAdItem(group);
    }

    public static DirectoryEntry GetDomainAdItem(SecurityIdentifier group)
    {
      // GetComputerDomain throws when the computer is not joined to a domain; the public GetAdItem
      // catches that.
      var domain = Domain.GetComputerDomain();
      if(domain != null)
      {
        var dirEntry = domain.GetDirectoryEntry();
        if(dirEntry != null)
        {
          // Searches the whole domain beneath its root entry for an object whose objectSid equals
          // this SID.
          return GetAdItem(group, dirEntry);
        }
      }

      return null;
    }

    /// <summary>
    /// Resolves the account to its distinguished name, binds to that object and reads its first
    /// mail value; a missing account, a missing mail attribute or any directory error yields an
    /// empty string.
    /// </summary>
    public static string GetEmailAddress(string user)
    {
      try
      {
        var dn = Secur32.TranslateNameToDN(user);
        var root = new DirectoryEntry("LDAP://" + dn);
        var search = new DirectorySearcher(root);
        search.PropertiesToLoad.AddRange(new[] { "mail" });
        var r = search.FindOne();
        var email = r.Properties["mail"][0].ToString();
        return email;
      }
      catch
      {
        return string.Empty;
      }
    }

    public static List<string> GetEmailAliases(string user)
    {
      // The primary address is lower-cased and added first, so the list always starts with it;
      // when no mail is found that first entry is an empty string.
      var emails = new List<string> { GetEmailAddress(user).ToLower() };

      try
      {
        var dn = Secur32.TranslateNameToDN(user);
        var root = new DirectoryEntry("LDAP://" + dn);
        var search = new DirectorySearcher(root);
        search.PropertiesToLoad.AddRange(new[] { "proxyAddresses" });
        var r = search.FindOne();
        foreach(var proxyAddress in r.Properties["proxyAddresses"])
        {
          // Each proxyAddresses value is split on colons, and only values with exactly two parts
          // and an sip or smtp prefix in any case are kept, so a value with a second colon is
          // skipped.
          var eSegs = ((string)proxyAddress).Split(new[] { ":" }, StringSplitOptions.None);
          if(eSegs.Length == 2)
          {
            if(eSegs[0].Equals("sip", StringComparison.OrdinalIgnoreCase) || eSegs[0].Equals("smtp", StringComparison.OrdinalIgnoreCase))
            {
              // Addresses are compared lower-cased, so one that appears both as mail and as a
              // proxy value is listed once.
              if(!emails.Contains(eSegs[1].ToLower()))
              {
                emails.Add(eSegs[1].ToLower());
              }
            }
          }
        }
      }
      catch
      {
      }

      // A lookup error part way through keeps whatever addresses were collected before it.
      return emails;
    }

    /// <summary>
    /// Gets the list of group memebrship items for the given user.
    /// </summary>
    /// <param name="idref">the user to check</param>
    /// <param name="includeSelf">include itself in the results</param>
    /// <param name="recursive">recurse or not</param>
    public static List<SecurityIdentifier> GetGroupMemberships(IdentityReference idref, bool includeSelf, bool recursive)
    {
      var user = (SecurityIdentifier) idref.Translate(typeof (SecurityIdentifier));

      var ids = new List<SecurityIdentifier>();

      if (includeSelf)
      {
        ids.Add(user);
      }

      // Uses the domain entry if found, else the local WinNT one; when neither exists the result
      // holds only the user, and only if includeSelf is set.
      var userEntry = GetAdItem(user);

      if (userEntry != null)
      {
        // Build an Uri variable to get the path with a different prefix, so we can determine which search root(s) support ('<SID=' + SIDstring + '>'), if any
        var url = new Uri(userEntry.Path);

        var names = new List<string>();  // list of groups we've already checked (to avoid looping)
        var toCheck = new Stack<PropertyValueCollection>();  // stack of groups we still need to check

        // memberOf holds the distinguished names of the groups the user belongs to directly.
        var memberOf = userEntry.Properties["memberOf"];
        // get the direct memberships
        if (memberOf.Count > 0)
        {
          toCheck.Push(memberOf);
        }

        // Works depth-first: each popped collection is one memberOf list, and further lists are
        // pushed only when recursive is set.
        while (toCheck.Count > 0)
        {
          // Retrieve the group entry, get its SID, the add it to the list of groups
          var members = toCheck.Pop();

          foreach (string member in members)
          {
            // we don't know that the memberOf value was a group name, could be an OU, . but we try anyway

            var path = new Uri(url, "/" + member).ToString();

            var portIndex = path.IndexOf(':');
            path = path.Substring(0, portIndex).ToUpperInvariant() + path.Substring(portIndex);

            var group = new DirectoryEntry(path);
            // Entries without an objectSid, such as containers, give null here and are skipped.
            var sid = (byte[])group.Properties["objectSid"].Value;

            if (sid == null)
              continue; // we have something other than a group? (probably a Container)

            var memberid = new SecurityIdentifier(sid, 0);
            // Duplicates are dropped, so a group reached along several nesting paths is listed
            // once.
            if (!ids.Contains(memberid))
              ids.Add(memberid);
            
            if (recursive)
            {
              memberOf = group.Properties["memberOf"];
              // names records the Name of every group whose memberOf list has been queued, which
              // stops nested groups that refer back to each other from looping forever.
              if (memberOf.Count > 0 && !names.Contains(group.Name))
              {
                names.Add(group.Name);
                toCheck.Push(memberOf);
              }
            }
          }
        }
      }

      return ids;

    }

    public static string GetValidUser(string userName)
    {

      string[] userSplit;
      if (userName.Contains("@"))
      {
        userSplit = userName.Split(new[] { "@" }, StringSplitOptions.None);
        if (userSplit.Length == 2)
        {
          return userSplit[1] + "\\" + userSplit[0];
        }
      }
      if (userName.Contains(@"\"))
      {
        return userName;
      }
      return Environment.UserDomainName + "\\" + userName;
    }

    /// <summary>
    /// True when the current forest can be read and lists at least one domain; any error, such as
    /// not being joined to a domain, gives false.
    /// </summary>
    public static bool IsOnDomain()
    {
      try
      {
        return Forest.GetCurrentForest().Domains.Count > 0;
      }
      catch (Exception)
      {
        return false;
      }
    }

    static readonly List<string> ValidatedDomainUsers = new List<string>();

    public static bool IsValidDomainUser(string user)
    {

      if (ValidatedDomainUsers.Contains(user))
      {
        SC_Trace.Write("Found cached user: {0}", user);
        return true;
      }

      var usersList = new List<string>();
      // Without a backslash the machine name serves as the domain, so a bare name is checked as a
      // local account.
      var domain = Environment.MachineName;
      {
        var userSplit = user.Split(new[] { '\\' });
        if (userSplit.Length > 1)
        {
          domain = userSplit[0];
          user = userSplit[1];
        }
      }
      // Both values are escaped for the single-quoted WQL literals before WMI is queried for
      // Win32_UserAccount.
      var selectQuery = new SelectQuery("Win32_UserAccount", "Domain='" + EscapeWql(domain) + "' And Name = '" + EscapeWql(user) + "'");
      var objSearcher = new ManagementObjectSearcher(selectQuery);

      foreach (ManagementObject wmiObj in objSearcher.Get())
      {
        usersList.Add(wmiObj["Name"].ToString());
      }

      foreach (var u in usersList)
      {
        // Only an exact name match ignoring case counts, and the cached key keeps the domain as
        // the caller wrote it.
        if (u.Equals(user, StringComparison.OrdinalIgnoreCase))
        {
          ValidatedDomainUsers.Add(domain + "\\" + user);
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Tries the credentials in several ways and returns true when any attempt produced a non-empty
    /// result string.
    /// </summary>
    public static bool IsValidPassword(string userName, string password)
    {
      var userSplit = new string[1];
      var options = StringSplitOptions.None;
      
      var sDomain = string.Empty;

      if (userName.Contains("@"))
      {
        userSplit[0] = "@";
        var split = userName.Split(userSplit, options);
        if (split.Length == 2)
        {
          // For user@domain, ValidateLogin runs with the domain as written and, if that fails,
          // with the name from FriendlyDomainToLdapDomain.
          var username = ValidateLogin(split[0], password, split[1]);
          if (string.IsNullOrEmpty(username))
          {
            sDomain = ValidateLogin(split[0], password, FriendlyDomainToLdapDomain(split[1]));
          }
          else
          {
            sDomain = username;
          }
        }
        else if (split.Length == 1)
        {
          sDomain = ValidateLogin(userName, password, Environment.UserDomainName);
        }
      }
      else if (userName.Contains(@"\"))
      {
        userSplit[0] = @"\";
        var split = userName.Split(userSplit, options);
        if (split.Length == 2)
        {
          var valid = ValidateWinLogin(split[1], password, split[0]);
          if (valid)
          {
            sDomain = userName;
          }
          else 
          {
            string freindlyName = FriendlyDomainToLdapDomain(split[0]);
            valid = ValidateWinLogin(split[1], password, freindlyName);
            if (valid)
            {
              sDomain = freindlyName + @"\" + split[1];
            }
          }
        }
        else if (split.Length == 1)
        {
          sDomain = ValidateLogin(userName, password, Environment.UserDomainName);
        }

      }
      else
      {

        // A bare name on a domain is first tried against the current user's domain; off a domain,
        // or when that fails, a LogonUser call against the machine name decides.
        if (IsOnDomain())
        {
          sDomain = ValidateLogin(userName, password, Environment.UserDomainName);
        }

        if (!IsOnDomain() || string.IsNullOrEmpty(sDomain))
        {
          if (ValidateWinLogin(userName, password, Environment.MachineName))
          {
            sDomain = userName;
          }
        }

      }
      // Every failing path leaves sDomain empty, so this reports whether any attempt succeeded.
      return !sDomain.Equals(string.Empty);
    }

    /// <summary>
    /// Parses names the same way as IsValidPassword but only checks that the account exists,
    /// through GetValidUsername's directory search, the resolved domain name and, for bare names, a
    /// local WMI account; any exception returns false.
    /// </summary>
    public static bool IsValidUserName(string userName)
    {
      var sUsername = string.Empty;
      var userSplit = new string[1];
      var options = StringSplitOptions.None;
      try
      {
        if (userName.Contains("@"))
        {
          userSplit[0] = "@";
          var split2 = userName.Split(userSplit, options);
          if (split2.Length == 2)
          {
            var username = GetValidUsername(split2[0], split2[1]);
            if (string.IsNullOrEmpty(username))
            {
              sUsername = GetValidUsername(split2[0], FriendlyDomainToLdapDomain(split2[1]));
            }
            else
            {
              sUsername = username;
            }
          }
          else if (split2.Length == 1)
          {
            sUsername = GetValidUsername(userName, Environment.UserDomainName);
          }
        }
        else if (userName.Contains(@"\"))
        {
          userSplit[0] = @"\";
          var split2 = userName.Split(userSplit, options);
          if (split2.Length == 2)
          {
            var username = GetValidUsername(split2[1], split2[0]);
            if (string.IsNullOrEmpty(username))
            {
              sUsername = GetValidUsername(split2[1], FriendlyDomainToLdapDomain(split2[0]));
            }
            else
            {
              sUsername = username;
            }
          }
          else if (split2.Length == 1)
          {
            sUsername = GetValidUsername(userName, Environment.UserDomainName);
          }
        }
        else
        {

            sUsername = GetValidUsername(userName, Environment.UserDomainName);

          if (string.IsNullOrEmpty(sUsername) && IsValidWinUser(userName))
          {
            sUsername = userName;
          }

        }

        if (sUsername.Equals(string.Empty))
        {
          return false;
        }

        return !sUsername.Equals(string.Empty);
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Looks up a local account of exactly this name on this machine through WMI, comparing names
    /// ignoring case.
    /// </summary>
    public static bool IsValidWinUser(string sUser)
    {
      var usersList = new List<string>();
      var selectQuery = new SelectQuery("Win32_UserAccount", "LocalAccount = True And Domain='" + EscapeWql(Environment.MachineName) + "' And Name = '" + EscapeWql(sUser) + "'");
      var objSearcher = new ManagementObjectSearcher(selectQuery);
      foreach (ManagementObject wmiObj in objSearcher.Get())
      {
        usersList.Add(wmiObj["Name"].ToString());
      }

      foreach (var u in usersList)
      {
        if (u.Equals(sUser, StringComparison.OrdinalIgnoreCase))
        {
          return true;
        }
      }
      return false;
    }

    public static string ValidateLogin(string sUsername, string sPassword, string sDomain)
    {
      if (!Network.IsInDomain())
      {
        if (ValidateWinLogin(sUsername, sPassword, sDomain))
        {
          return sDomain + "\\" + sUsername;
        }
        return "";
      }

      DirectoryEntry entry = null;
      try
      {
        entry = new DirectoryEntry("LDAP://" + sDomain, sUsername, sPassword);

        var search = new DirectorySearcher(entry);
        search.FindOne();

        return sDomain + "\\" + sUsername;
      }
      catch
      {
        // When the search threw, reading entry.Guid binds the entry once more and success still
        // counts as a valid login; if entry is null the resulting exception gives the empty
        // string.
        try
        {
          var guid = entry.Guid.ToString();
          return sDomain + "\\" + sUsername;
        }
        catch
        {
          return "";
        }
      }
      finally
      {
        entry = null;
      }
    }

    /// <summary>
    /// Returns the Boolean result of the native LogonUser call for these credentials, and false on
    /// any exception from the interop call.
    /// </summary>
    public static bool ValidateWinLogin(string username, string password, string domain)
    {
      var phUserToken = new IntPtr(0);
      phUserToken = IntPtr.Zero;
      try
      {
        if (LogonUser(username, domain, password, 3, 0, ref phUserToken))
        {
          return true;
        }
        return false;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// FindOne returns null when no object has this SID, and the resulting exception is turned into
    /// a null result.
    /// </summary>
    private static DirectoryEntry GetAdItem(SecurityIdentifier group, DirectoryEntry localMachine)
    {
      var objDirSearcher = new DirectorySearcher(localMachine, string.Format("(objectSid={0})", group.Value));
      try
      {
        return objDirSearcher.FindOne().GetDirectoryEntry();
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// A WinNT entry cannot be searched, so the children of the container named by the current
    /// user's domain are walked and the first whose objectSid matches is returned; enumeration
    /// errors or no match give null.
    /// </summary>
    private static DirectoryEntry GetLocalAdItem(SecurityIdentifier group)
    {
      // get the local machine directory
      var localMachine = new DirectoryEntry("WinNT://" + Environment.UserDomainName);
      if(localMachine != null)
      {
        // A directory searcher cannot search the WinNT provider, so the children are walked.
        try
        {
          foreach (DirectoryEntry child in localMachine.Children)
          {
            var sid = child.Properties["objectSid"].Value as byte[];
            if (sid != null && new SecurityIdentifier(sid, 0).Equals(group))
              return child;
          }
        }
        catch {}
      }

      return null;
    }

    /// <summary>
    /// Returns domain\name for the first directory user whose sAMAccountName equals the last
    /// backslash-separated part of the name ignoring case, skipping names that contain $; otherwise
    /// an empty string.
    /// </summary>
    private static string GetValidUsername(string sUsername, string sDomain)
    {
      var usersList = new ArrayList();
        try
        {
            var entry = new DirectoryEntry("LDAP://" + sDomain);

            string[] split = sUsername.Split(new[] { '\\' });

            var objDirSearcher = new DirectorySearcher(entry);

            // The filter is set only for names longer than one character; otherwise the searcher
            // keeps its default filter and the name comparison below decides.
            if (split[split.Length-1].Length > 1)
            {
                objDirSearcher.Filter = "(&(objectClass=user)(objectCategory=person)(sAMAccountName=" + EscapeLdapFilter(split[split.Length - 1]) + "))";
            }

            objDirSearcher.PropertiesToLoad.Add("SAMAccountName");
            var searchResults = objDirSearcher.FindAll();
            var resultCount = 0;
            foreach (SearchResult searchResult in searchResults)
            {
                resultCount++;
                if (searchResult.Properties["SAMAccountName"].Count > 0)
                {
                    var foundUsername = (searchResult.Properties["SAMAccountName"][0]).ToString();
                    if (foundUsername.ToLower().Equals(split[split.Length - 1].ToLower()))
                    {
                        if (!foundUsername.Contains("$"))
                        {
                            usersList.Add(sDomain + "\\" + foundUsername);
                            break;
                        }
                    }
                }
            }
            if (usersList.Count > 0)
            {
                return usersList[0].ToString();
            }

            return string.Empty;
        }
        catch
        {
            // When the directory cannot be reached and the domain is this machine, a local WMI
            // account check decides instead.
            if(string.Equals(sDomain, Environment.MachineName, StringComparison.OrdinalIgnoreCase) && IsValidWinUser(sUsername))
            {
                return sDomain + @"\" + sUsername;
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Finds the user principle name by email address using attributes from the global catalog
    /// </summary>
    /// <param name="email">The user’s email address.</param>
    public static string FindUserPricipalNameByEmail(string email) {
      SC_Trace.Write("Find user account for email: {0}", email);

      // The escaped address is matched against proxyAddresses values carrying the SMTP prefix.
      string filter = string.Format("(proxyaddresses=SMTP:{0})", EscapeLdapFilter(email));

      try {
        using (var globalCatalog = new DirectoryEntry("GC:")) {
          // Only the first global catalog child is searched, since the loop returns after one
          // search; no match makes result null, the exception is logged and null is returned.
          foreach (DirectoryEntry child in globalCatalog.Children) {
            using (var gc = child) {
              using (var gcSearcher = new DirectorySearcher(gc, filter, new[] {"userprincipalname"})) {
                // Referrals are followed so a match held in another domain can still be returned.
                gcSearcher.ReferralChasing = ReferralChasingOption.All;
                var result = gcSearcher.FindOne();
                var principalName = result.Properties["userprincipalname"][0] as string;

                SC_Trace.Write("Found user account: {0}", principalName);

                return principalName;
              }
            }
          }
        }
      } catch (Exception ex) {
        SC_Trace.Write("Could not find UPN: {0}", ex.ToString());
      }

      return null;
    }

    /// <summary>
    /// Doubles backslashes and puts a backslash before each single quote so the value fits inside a
    /// single-quoted WQL string, turning a'b into a\'b; null stays null.
    /// </summary>
    private static string EscapeWql(string value)
    {
      if (value == null)
      {
        return null;
      }

      return value.Replace("\\", "\\\\").Replace("'", "\\'");
    }

    /// <summary>
    /// Replaces backslash, asterisk, parentheses and NUL with backslash-hex escapes for LDAP
    /// filters; the backslash goes first so the escapes added afterwards are not escaped twice.
    /// </summary>
    private static string EscapeLdapFilter(string value)
    {
      if (value == null)
      {
        return null;
      }

      return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
    }
  }
}
