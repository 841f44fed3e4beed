/*
 * Converts account names between domain-prefixed or user principal form and distinguished names,
 * either through the native TranslateName function in Secur32.dll or by an LDAP search. The native
 * route goes through AllocTranslateName, which asks once for the needed buffer size and then fills
 * it; the directory overloads build an escaped equality filter with EscapeFilter, fetch one
 * attribute with DirectorySearcher.FindOne and return an empty string when no match carries it.
 * Overloads taking an LDAP path and domain list bind with credentials found by ADHelper, while
 * those taking a DirectoryEntry use the caller's binding.
 */
using System;
using System.Linq;
using System.Text;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace SourceCode.Security.ADManager
{
  internal class Secur32
  {
    /// <summary>
    /// Explicit values keep the gaps in numbering so each member matches the value the native
    /// function expects.
    /// </summary>
    protected enum EXTENDED_NAME_FORMAT
    {
      NameUnknown = 0,
      NameFullyQualifiedDN,
      NameSamCompatible,
      NameDisplay,
      NameUniqueId = 6,
      NameCanonical,
      NameUserPrincipal,
      NameCanonicalEx,
      NameServicePrincipal,
      NameDnsDomain = 12
    }

    /// <summary>
    /// SetLastError lets the failure paths read the native error through Marshal.GetLastWin32Error,
    /// and the result is marshalled as a one-byte boolean.
    /// </summary>
    [DllImport("Secur32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    [return: MarshalAs(UnmanagedType.U1)]
    protected static extern bool TranslateName(string lpAccountName, EXTENDED_NAME_FORMAT AccountNameFormat, EXTENDED_NAME_FORMAT DesiredNameFormat, System.Text.StringBuilder lpTranslatedName, out uint nSize);

    /// <summary>
    /// Translates an account name from one name format to another
    /// </summary>
    /// <param name="accountName">Account name to translate</param>
    /// <param name="AccountNameFormat">Format of the given name</param>
    /// <param name="DesiredNameFormat">Format to translate to</param>
    /// <returns>Translated name</returns>
    private static string AllocTranslateName(string accountName, EXTENDED_NAME_FORMAT AccountNameFormat, EXTENDED_NAME_FORMAT DesiredNameFormat)
    {
      try
      {
        uint nSize = 2;
        // The first call passes no buffer, so it fails and reports in nSize the length the
        // translated name needs; that size then sets the builder's capacity.
        Secur32.TranslateName(accountName, AccountNameFormat, DesiredNameFormat, null, out nSize);

        System.Text.StringBuilder sb = new System.Text.StringBuilder((int)nSize);

        if (TranslateName(accountName, AccountNameFormat, DesiredNameFormat, sb, out nSize))
        {
          return sb.ToString();
        }
        else if (nSize == 3)
        {
          //Throw last error as exception
          throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
        }

        //Retry with correct size
        sb.Length = (int)nSize - 1;

        // Second attempt after setting the builder's length from the size the failed call
        // reported; a further failure becomes a Win32Exception.
        if (TranslateName(accountName, AccountNameFormat, DesiredNameFormat, sb, out nSize))
        {
          return sb.ToString();
        }

        //Throw last error as exception
        throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
      }
      catch (System.ComponentModel.Win32Exception e)
      {
        throw e;
      }
      catch (Exception e)
      {
        throw e;
      }
    }

    /// <summary>
    /// Converts domain prefixed account name to distinguished name. 
    /// For example, converts DOMAIN\Administrator to 
    /// cn=Administrator,CN=Users,DC=domain,DC=com
    /// </summary>
    /// <param name="name">Domain prefixed account name</param>
    /// <returns>Distinguished name</returns>
    internal static string TranslateNameToDN(string name)
    {
      Version v = Environment.OSVersion.Version;
      try
      {
        // Major plus Minor decides the route: 5.1 gives 6 and 6.1 gives 7, both using the typed
        // formats below, while 5.0 gives 5 and lets the native function detect the input format
        // itself.
        if ((v.Major + v.Minor) > 5)
        {
          if (name.Contains("@") && !name.Contains("\\"))
          {
            return Secur32.AllocTranslateName(name, EXTENDED_NAME_FORMAT.NameUserPrincipal, EXTENDED_NAME_FORMAT.NameFullyQualifiedDN);
          }
          else
          {
            return Secur32.AllocTranslateName(name, EXTENDED_NAME_FORMAT.NameSamCompatible, EXTENDED_NAME_FORMAT.NameFullyQualifiedDN);
          }
        }
        else
        {
          return Secur32.AllocTranslateName(name, EXTENDED_NAME_FORMAT.NameUnknown, EXTENDED_NAME_FORMAT.NameFullyQualifiedDN);
        }
      }
      catch (Exception ex)
      {
        // Any failure is rewrapped with the name in the message and the original kept as the inner
        // exception.
        throw new Exception("Failed to translate name: " + name, ex);
      }
    }

    /// <summary>
    /// Converts distinguished name to domain prefixed account name. 
    /// For example, converts cn=Administrator,CN=Users,DC=domain,DC=com
    /// to DOMAIN\Administrator
    /// </summary>
    /// <param name="distinguishedName">Distinguished name</param>
    /// <returns>Domain prefixed account name</returns>
    internal static string TranslateDNToName(string distinguishedName)
    {
      try
      {
        return Secur32.AllocTranslateName(distinguishedName, EXTENDED_NAME_FORMAT.NameFullyQualifiedDN, EXTENDED_NAME_FORMAT.NameSamCompatible);
      }
      catch (Exception e)
      {
        throw e;
      }
    }

    /// <summary>
    /// The caller owns de and its binding; only the searcher is disposed here. Both arguments are
    /// required, and a name holding a backslash first goes through ADHelper.RemoveDomainPrefix.
    /// </summary>
    internal static string TranslateNameToDN(DirectoryEntry de, string name)
    {
      if (de == null) throw new ArgumentNullException("de");
      if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");

      try
      {
        using (DirectorySearcher ds = new DirectorySearcher(de))
        {
          if (name.Contains("\\"))
          {
            name = ADHelper.RemoveDomainPrefix(name);
          }

          // Escaping makes characters such as '*' or '(' match literally instead of changing the
          // filter.
          ds.Filter = "(SAMAccountName=" + EscapeFilter(name) + ")";
          ds.PropertiesToLoad.Add("distinguishedName");
          SearchResult result = ds.FindOne();
          // A missing entry, or one without distinguishedName, gives an empty string rather than
          // an exception.
          if (result != null && result.Properties.Contains("distinguishedName") && result.Properties["distinguishedName"].Count > 0)
          {
            return (string)result.Properties["distinguishedName"][0];
          }
        }
        return string.Empty;
      }
      catch (DirectoryServicesCOMException e)
      {
        throw e;
      }
      catch (Exception e)
      {
        throw e;
      }
    }

    internal static string TranslateNameToDN(string ldapPath, string name, List<Domain> domaincollection)
    {
      if (string.IsNullOrEmpty(ldapPath)) throw new ArgumentNullException("ldapPath");
      if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");

      try
      {
        string username = null;
        string password = null;
        ADHelper.GetLDAPConnectionDataFromLDAP(ldapPath, domaincollection, out username, out password);
        // Here the entry is built from ldapPath with the user name and password ADHelper finds in
        // the domain list, bound secure and read-only-server, and disposed when the search ends.
        using (DirectoryEntry de = new DirectoryEntry(ldapPath, username, password, AuthenticationTypes.ReadonlyServer | AuthenticationTypes.Secure))
        {
          using (DirectorySearcher ds = new DirectorySearcher(de))
          {
            if (name.Contains("\\"))
            {
              name = ADHelper.RemoveDomainPrefix(name);
            }

            ds.Filter = "(SAMAccountName=" + EscapeFilter(name) + ")";
            ds.PropertiesToLoad.Add("distinguishedName");
            SearchResult result = ds.FindOne();
            if (result != null && result.Properties.Contains("distinguishedName") && result.Properties["distinguishedName"].Count > 0)
            {
              return (string)result.Properties["distinguishedName"][0];
            }
          }
        }
        return string.Empty;
      }
      catch (DirectoryServicesCOMException e)
      {
        throw e;
      }
      catch (Exception e)
      {
        throw e;
      }
    }


    /// <summary>
    /// Reverse of the lookup above: finds the entry whose distinguishedName equals the escaped
    /// value and returns its raw samAccountName, or an empty string when absent.
    /// </summary>
    internal static string TranslateDNToName(DirectoryEntry de, string distinguishedName)
    {
      if (de == null) throw new ArgumentNullException("de");
      if (string.IsNullOrEmpty(distinguishedName)) throw new ArgumentNullException("distinguishedName");

      try
      {
        using (DirectorySearcher ds = new DirectorySearcher(de))
        {
          ds.Filter = "(distinguishedName=" + EscapeFilter(distinguishedName) + ")";
          ds.PropertiesToLoad.Add("samAccountName");
          SearchResult result = ds.FindOne();
          if (result != null && result.Properties.Contains("samAccountName") && result.Properties["samAccountName"].Count > 0)
          {
            return (string)result.Properties["samAccountName"][0];
          }
        }
        return string.Empty;
      }
      catch (DirectoryServicesCOMException e)
      {
        throw e;
      }
    }

    /// <summary>
    /// Same search as the previous overload, but it binds and disposes its own entry from ldapPath
    /// and the credentials ADHelper finds.
    /// </summary>
    internal static string TranslateDNToName(string ldapPath, string distinguishedName, List<Domain> domaincollection)
    {
      if (string.IsNullOrEmpty(ldapPath)) throw new ArgumentNullException("ldapPath");
      if (string.IsNullOrEmpty(distinguishedName)) throw new ArgumentNullException("distinguishedName");

      try
      {
        string username = null;
        string password = null;
        ADHelper.GetLDAPConnectionDataFromLDAP(ldapPath, domaincollection, out username, out password);
        using (DirectoryEntry de = new DirectoryEntry(ldapPath, username, password, AuthenticationTypes.ReadonlyServer | AuthenticationTypes.Secure))
        {
          using (DirectorySearcher ds = new DirectorySearcher(de))
          {
            ds.Filter = "(distinguishedName=" + EscapeFilter(distinguishedName) + ")";
            ds.PropertiesToLoad.Add("samAccountName");
            SearchResult result = ds.FindOne();
            if (result != null && result.Properties.Contains("samAccountName") && result.Properties["samAccountName"].Count > 0)
            {
              return (string)result.Properties["samAccountName"][0];
            }
          }
        }
        return string.Empty;
      }
      catch (DirectoryServicesCOMException e)
      {
        throw e;
      }
    }

    /// <summary>
    /// Standard escaping, with '/' left as is.
    /// </summary>
    public static string EscapeFilter(string value)
    {
      return EscapeFilter(value, false);
    }

    public static string EscapeFilter(string value, bool extendedchars)
    {
      // Backslashes go first; done later, the backslashes of the codes inserted below would be
      // escaped again. Example: 'a*(b)' becomes 'a\2A\28b\29'. The value must not be null.
      if(value.Contains("\\")) { value = value.Replace("\\", "\\5C"); }
      if (extendedchars)
      {
        if (value.Contains("/")) { value = value.Replace("/", "\\2F"); }
      }
      if(value.Contains("*")) { value = value.Replace("*", "\\2A"); }
      if(value.Contains("(")) { value = value.Replace("(", "\\28"); }
      if(value.Contains(")")) { value = value.Replace(")", "\\29"); }
      // Escapes the null character.
      if(value.Contains("\0")) { value = value.Replace("\0", "\\00"); }
      // Only one leading and one trailing space are encoded, so ' x ' becomes '\20x\20' while
      // inner spaces stay.
      if(value.StartsWith(" ")) { value = "\\20"+value.Substring(1); }
      if (value.EndsWith(" ")) { value = value.Substring(0, value.Length - 1) + "\\20"; }
      return value;
    }
  }
}
