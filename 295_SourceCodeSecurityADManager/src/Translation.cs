/*
 * Turns an account name into a distinguished name by the method set in TranslationType: the
 * Secur32 native call, or a directory search whose root is picked from the supplied domain list.
 * The directory route returns the DN when found, null when a principal lookup also finds no such
 * account, and throws otherwise.
 */
using System;
using System.Linq;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Collections.Generic;

namespace SourceCode.Security.ADManager
{
  public class Translation
  {
    public Translation(K2UserManager2.eTranslationType translationType)
    {
      this.TranslationType = translationType;
    }

    public K2UserManager2.eTranslationType TranslationType { get; set; }

    public string TranslateNameToDN(string name, List<Domain> domains)
    {
      string retvalue = string.Empty;
      // Any other TranslationType value falls through and returns an empty string.
      switch (this.TranslationType)
      {
        case K2UserManager2.eTranslationType.PInvoke:
          retvalue = Translation.TranslateNameToDNWithPInvoke(name);
          break;
        case K2UserManager2.eTranslationType.DirectoryServices:
          retvalue = Translation.TranslateNameToDNWithDirectoryServices(name, domains);
          break;
      }
      return retvalue;
    }

    internal static string TranslateNameToDNWithPInvoke(string name)
    {
      return Secur32.TranslateNameToDN(name);
    }

    internal static string TranslateNameToDNWithDirectoryServices(string name, List<Domain> domains)
    {
      #region Working out if value is in UPN or domain prefixed format
      string samAccountName = name;
      string domain = string.Empty;

      string ldap = "LDAP://RootDSE";
      // UPN form: the text after the first '@' is the domain, the full name stays the
      // userPrincipalName search value, and the first Domain whose Path ends with that domain
      // text, ignoring case, becomes the search root.
      if (name.Contains("@") && !name.Contains("\\"))
      {
        string[] dm = name.Split('@');
        if (dm.Length > 1)
        {
          domain = dm[1];
          samAccountName = name;
        }
        foreach (Domain d in domains)
        {
          if (d.Path.ToUpper().EndsWith(domain.ToUpper(), StringComparison.OrdinalIgnoreCase))
          {
            ldap = d.Path;
            break;
          }
        }
      }
      else
      {
        string[] dm = name.Split('\\');
        if (dm.Length > 1)
        {
          domain = dm[0];
          samAccountName = dm[1];

          foreach (Domain d in domains)
          {
            if (string.Equals(d.Name.ToUpper(), domain.ToUpper(), StringComparison.OrdinalIgnoreCase))
            {
              ldap = d.Path;
              break;
            }
          }
        }
      }
      #endregion

      DirectoryEntry de = null;
      DirectorySearcher ds = null;
      SearchResult result = null;
      try
      {
        de = new DirectoryEntry(ldap);
        ds = new DirectorySearcher(de);
        if (name.Contains("@") && !name.Contains("\\"))
        {
          ds.Filter = "(&(userPrincipalName=" + Secur32.EscapeFilter(samAccountName) + "))";
        }
        else
        {
          ds.Filter = "(&(sAMAccountName=" + Secur32.EscapeFilter(samAccountName) + "))";
        }
        result = ds.FindOne();
        if (result != null)
        {
          samAccountName = result.Properties["distinguishedName"][0].ToString();
        }
        else
        {
          // No directory match: the account is looked up by sAMAccountName in the domain's
          // context; if absent the method returns null, if present it throws, and the catch below
          // wraps that exception once more.
          using (PrincipalContext pc = new PrincipalContext(ContextType.Domain, domain))
          {
            if (null == UserPrincipal.FindByIdentity(pc, IdentityType.SamAccountName, Secur32.EscapeFilter(samAccountName)))
            {
              return null;
            }
          }
          throw new Exception("Failed to translate name: " + name);
        }
      }
      catch (Exception e)
      {
        throw new Exception("Failed to translate name: " + name, e);
      }
      finally
      {
        de.Close();
        de = null;
        ds = null;
        result = null;
      }

      return samAccountName;
    }
  }
}
