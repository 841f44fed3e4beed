/*
 * Splits an LDAP path string into protocol, server, distinguished-name segments and a trailing SID
 * part, lets callers edit the parts, and reassembles them. The constructor parses at once: each
 * step strips what it recognises from _value and passes the rest on, so the order protocol,
 * server, segments, SID is required. GetPath rebuilds the whole path, GetDomainPath keeps only the
 * DC segments, and GetDomainName returns the first DC value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Security.ADManager
{
  public class LDAPPath
  {
    private string _value = string.Empty;

    public string Path { get; set; }
    public string Protocol { get; set; }
    public string Server { get; set; }
    public List<string> Segments { get; set; }
    public string SID { get; set; }

    public LDAPPath(string value)
    {
      this._value = value;
      this.Path = value;
      this.Segments = new List<string>();
      this.Parse();
    }

    internal bool Parse()
    {
      // GetServer reads the Protocol already set here, so it must run after GetProtocol; each
      // call's out argument becomes the input of the next.
      Protocol = this.GetProtocol(this._value, out this._value);
      Server = this.GetServer(this._value, out this._value);
      this.Segments = this.GetSegments(this._value, out this._value);
      if (this._value.StartsWith("<SID=", StringComparison.OrdinalIgnoreCase))
      {
        // Substring(0, Length) is the whole remainder, so everything left after the segments
        // becomes SID and _value ends empty.
        string sid = this._value.Substring(0, this._value.Length);
        this._value = this._value.Replace(sid, string.Empty);
        this.SID = sid;
      }
      return true;
    }

    internal string GetProtocol(string value, out string outvalue)
    {
      outvalue = string.Empty;
      string retvalue = string.Empty;
      if (value.ToUpperInvariant().IndexOf("LDAP://", StringComparison.OrdinalIgnoreCase) > -1)
      {
        value = value.ToUpperInvariant().Replace("LDAP://", string.Empty);
        retvalue = "LDAP://";
      }
      if(value.ToUpperInvariant().IndexOf("LDAPS://", StringComparison.OrdinalIgnoreCase) > -1)
      {
        value = value.ToUpperInvariant().Replace("LDAPS://", string.Empty);
        retvalue = "LDAPS://";
      }
      if (value.ToUpperInvariant().IndexOf("GC://", StringComparison.OrdinalIgnoreCase) > -1)
      {
        value = value.ToUpperInvariant().Replace("GC://", string.Empty);
        retvalue = "GC://";
      }

      outvalue = value;
      return retvalue;
    }

    internal string GetServer(string value, out string outvalue)
    {
      outvalue = string.Empty;
      string retvalue = string.Empty;
      List<string> segments = new List<string>() { "CN=", "OU=", "DC=" };
      // A server is looked for only when the remainder does not begin with CN=, OU= or DC=:
      // 'SRV/CN=A' gives server 'SRV' and leaves 'CN=A', while 'SRV' alone counts as a server only
      // if a protocol was found.
      int seg = segments.Where(segment => value.StartsWith(segment, StringComparison.OrdinalIgnoreCase)).Count();
      if (seg <= 0)
      {
        int pos = value.IndexOf("/");
        if (pos > -1)
        {
          retvalue = value.Substring(0, pos);
          value = value.Replace(retvalue+"/", string.Empty);
        }
        else if (!string.IsNullOrEmpty(this.Protocol) && !value.StartsWith("<SID=", StringComparison.OrdinalIgnoreCase))
        {
          retvalue = value;
          value = string.Empty;
        }
      }

      outvalue = value;
      return retvalue;
    }

    internal List<string> GetSegments(string value, out string outvalue)
    {
      outvalue = string.Empty;
      List<string> retvalue = new List<string>();

      int commapos = value.IndexOf(",");

      List<string> segments = new List<string>() { "CN=", "OU=", "DC=" };
      bool canloop = segments.Where(segment => value.StartsWith(segment, StringComparison.OrdinalIgnoreCase)).Count() > 0;

      // A comma ends a segment only when the text after it starts with CN=, OU= or DC=; otherwise
      // the search moves to the next comma. For 'CN=A,B,OU=X,DC=Y' the segments are 'CN=A,B',
      // 'OU=X' and 'DC=Y', the last piece with no comma left is taken whole, and the loop stops
      // once the remainder no longer starts with a known prefix.
      while(canloop)
      {
        if (commapos > -1)
        {
          if (segments.Where(segment => value.Substring(commapos+1).StartsWith(segment, StringComparison.OrdinalIgnoreCase)).Count() > 0)
          {
            string item = value.Substring(0, commapos);
            value = value.Substring(commapos+1);
            retvalue.Add(item);
            commapos = value.IndexOf(",");
          }
          else
          {
            int tempcommapos = commapos;
            commapos = value.Substring(commapos+1).IndexOf(",");
            if (commapos > -1)
            {
              commapos = commapos + tempcommapos + 1;
            }
          }
        }
        else
        {
          string item = value;
          value = value.Replace(item, "");
          retvalue.Add(item);
        }

        canloop = segments.Where(segment => value.StartsWith(segment, StringComparison.OrdinalIgnoreCase)).Count() > 0;
      }

      outvalue = value;

      return retvalue;
    }

    /// <summary>
    /// Replaces the text in every segment, prefix included, and leaves protocol, server and SID as
    /// they are.
    /// </summary>
    public void Escape(string value, string escapeValue)
    {
      for (int i = 0; i < this.Segments.Count; i++)
      {
        this.Segments[i] = this.Segments[i].Replace(value, escapeValue);
      }
    }

    public string GetPath()
    {
      string rtnvalue = this.Protocol;
      string sValue = string.Empty;
      if (!string.IsNullOrEmpty(this.Server))
      {
        rtnvalue += Server + "/";
      }

      foreach (string si in this.Segments)
      {
        sValue += si + ",";
      }

      rtnvalue += sValue;

      if (rtnvalue.EndsWith(","))
      {
        rtnvalue = rtnvalue.Substring(0, rtnvalue.Length - 1);
      }

      rtnvalue += this.SID;
      return rtnvalue;
    }

    public string GetDomainPath()
    {
      string rtnvalue = this.Protocol;
      string sValue = string.Empty;
      if (!string.IsNullOrEmpty(this.Server))
      {
        rtnvalue += Server + "/";
      }

      foreach (string si in this.Segments)
      {
        if (si.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
        {
          sValue += si + ",";
        }
      }

      rtnvalue += sValue;

      if (rtnvalue.EndsWith(","))
      {
        rtnvalue = rtnvalue.Substring(0, rtnvalue.Length - 1);
      }
      return rtnvalue;
    }

    /// <summary>
    /// Returns the first DC value upper-cased, such as 'X' for 'DC=x,DC=y', or an empty string when
    /// there is no DC segment.
    /// </summary>
    public string GetDomainName()
    {
      foreach (string si in this.Segments)
      {
        if (si.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
        {
          return si.ToUpperInvariant().Replace("DC=", string.Empty);
        }
      }
      return string.Empty;
    }
  }
}
