/*
 * Checks, grants and describes HTTP URL reservation (urlacl) access for a user. On Server 2003 it
 * uses httpcfg and the user's SID; on other systems it uses netsh and the user name. Before
 * granting, AddUserToUrlAcl gives up if the URL's port is already among the reserved ACL ports.
 * Methods log their inputs and results through SC_Trace, and the class keeps no state between
 * calls.
 */
using System;
using System.Security.Principal;
using SourceCode.Install.Windows;
using SourceCode.Install.IO;

namespace SourceCode.Install.Common.Classes
{
  public class Acl
  {
    /// <summary>
    /// Returns true when any name netsh lists for the URL matches user, ignoring case; on Server
    /// 2003 httpcfg answers the question for the user's SID.
    /// </summary>
    public static bool UserOnUrlAcl(string url, string user)
    {
      SC_Trace.WriteIndent("Start Get user on ACL");
      SC_Trace.Write("User: {0}", new object[1] { (object) user });
      SC_Trace.Write("URL: {0}", new object[1] { (object) url });
      SC_Trace.Write("OS: {0}", new object[1]
      {
        (object) OperatingSystemVersion.Current.OSVersion
      });
      bool flag = false;
      if (OperatingSystemVersion.Current.OSVersion == SourceCode.Install.Windows.OSVersion.Server2003)
      {
        SC_Trace.Write("Server 2003 detected");
        flag = HttpCfg.UserOnAcl(url, HttpCfg.GetUserSid(user));
      }
      else
      {
        foreach (string usersOnUrlAcl in Netsh.GetUsersOnUrlAcl(url, user))
        {
          // There is no break, so the loop always finishes; once any entry matches, flag stays
          // true.
          if (usersOnUrlAcl.Equals(user, StringComparison.OrdinalIgnoreCase))
            flag = true;
        }
      }
      SC_Trace.Write("Result: {0}", new object[1]
      {
        (object) flag
      });
      SC_Trace.WriteUnindent("End Get user on ACL");
      return flag;
    }

    public static bool AddUserToUrlAcl(string url, string user)
    {
      SC_Trace.WriteIndent("Start Add user to ACL");
      SC_Trace.Write("User: {0}", new object[1] { (object) user });
      SC_Trace.Write("URL: {0}", new object[1] { (object) url });
      string portFromUrl = Netsh.GetPortFromUrl(url);
      bool flag;
      if (!string.IsNullOrEmpty(portFromUrl))
      {
        // int.Parse throws if the port text is not numeric. For example, "8080" becomes 8080, and
        // if 8080 is already reserved the method returns false without adding anything.
        int num = int.Parse(portFromUrl);
        foreach (int reservedAclPort in Netsh.GetReservedAclPorts())
        {
          if (num == reservedAclPort)
          {
            SC_Trace.Write("The port {0} has already been reserved.  Skipping..", new object[1]
            {
              (object) num
            });
            return false;
          }
        }
      }
      if (OperatingSystemVersion.Current.OSVersion == SourceCode.Install.Windows.OSVersion.Server2003)
      {
        SC_Trace.Write("Server 2003 detected");
        flag = HttpCfg.AddUserToAcl(HttpCfg.GetUserSid(user), url);
      }
      else
      {
        // netsh refuses to add a urlacl for a URL that already has one, so any existing
        // reservation is removed first; a failed removal is only traced, and the add still runs.
        SC_Trace.Write(Netsh.RemoveAclReservation(url) ? "Removed previous ACL reservation" : "Could not remove previous ACL reservation");
        flag = Netsh.AddUserToUrlAcl(url, user);
      }
      SC_Trace.Write("Result: {0}", new object[1]
      {
        (object) flag
      });
      SC_Trace.WriteUnindent("End Get user to ACL");
      return flag;
    }

    /// <summary>
    /// Only builds the command text an operator can run by hand; nothing is executed here.
    /// </summary>
    public static string GetManualAddCommand(string url, string user)
    {
      SC_Trace.WriteIndent("Start Get Manual ACL Add Command");
      string str = string.Empty;
      if (OperatingSystemVersion.Current.OSVersion == SourceCode.Install.Windows.OSVersion.Server2003)
        str = string.Format("httpcfg set urlacl /u {0} /a D:(A;;GX;;;{1})", (object) url, (object) HttpCfg.GetUserSid(user));
      else
        str = string.Format("netsh http add urlacl url={0} user={1}", (object) url, (object) user);
      SC_Trace.WriteUnindent("End Get Manual ACL Add Command");
      return str;
    }

    public static bool AddSslCertReservation(
      string address,
      string certificateHash,
      string appId)
    {
      // Delegates directly to netsh, without the Server 2003 check the other methods use.
      SC_Trace.Write("Add SSL certificate reservation");
      return Netsh.AddSslCertReservation(address, certificateHash, appId);
    }
  }
}
