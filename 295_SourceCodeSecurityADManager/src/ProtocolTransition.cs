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
        path.Segments.Where(s => s.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
          .SequenceEqual(dpath.Segments.Where(s => s.StartsWith("DC=", StringComparison.OrdinalIgnoreCase)))
          &&
        path.Protocol != dpath.Protocol
        )
      {
        path.Protocol = dpath.Protocol;
      }

      return path.GetPath();
    }

    public string GetPath(string value, List<Domain> DomainHolder)
    {
      foreach (Domain d in DomainHolder)
      {
        string retvalue = this.GetPath(value, d.Name, d.Path);
        // The result is rebuilt from segments and so is rarely empty; only the domain whose DC
        // parts match decides.
        if (retvalue.Length > 0 &&
          new LDAPPath(value).Segments.Where(s => s.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
            .SequenceEqual(new LDAPPath(d.Path).Segments.Where(s => s.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))))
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
