using System;
using System.Collections.Generic;
using System.Linq;
using System.DirectoryServices;

namespace SourceCode.Security.ADManager
{
  public class ProtocolTransition
  {
    /// <summary>
    /// Takes the domain's protocol only when the DC parts match exactly in order; otherwise the
    /// value's own protocol is kept.
    /// </summary>
    public string GetPath(string value, string domain, string domainpath)
    {
      LDAPPath path = new LDAPPath(value);
      LDAPPath dpath = new LDAPPath(domainpath);
      if (
        SameDomainComponents(path, dpath)
          &&
        path.Protocol != dpath.Protocol
        )
      {
        path.Protocol = dpath.Protocol;
      }

      return path.GetPath();
    }

    /// <summary>
    /// True when both paths hold the same DC parts in the same order.
    /// </summary>
    private static bool SameDomainComponents(LDAPPath path, LDAPPath dpath)
    {
      return path.Segments.Where(s => s.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
        .SequenceEqual(dpath.Segments.Where(s => s.StartsWith("DC=", StringComparison.OrdinalIgnoreCase)));
    }

    public string GetPath(string value, List<Domain> DomainHolder)
    {
      LDAPPath path = new LDAPPath(value);
      foreach (Domain d in DomainHolder)
      {
        string retvalue = this.GetPath(value, d.Name, d.Path);
        // The result is rebuilt from segments and so is rarely empty; only the domain whose DC
        // parts match decides.
        if (retvalue.Length > 0 && SameDomainComponents(path, new LDAPPath(d.Path)))
        {
          return retvalue;
        }
      }

      return value;
    }

    public string GetPath(string value, List<Domain> DomainHolder, string domain)
    {
      foreach (Domain d in DomainHolder)
      {
        // Domain names are compared case-sensitively here.
        if (d.Name == domain)
        {
          string retvalue = this.GetPath(value, d.Name, d.Path);
          if (retvalue.Length > 0)
          {
            return retvalue;
          }
        }
      }

      return value;
    }
  }
}
