using Microsoft.Win32;
using SourceCode.Install.Logging;
using System;
using System.IO;
using System.Reflection;
using System.Web;

namespace SourceCode.Install.Windows
{
  /// <summary>
  /// Hlper class to check for the .NET Framework version installed.
  /// </summary>
  public static class DotNetVersionChecker
  {
    /// <summary>
    /// Returns the .NET enum from a string containing the version.
    /// </summary>
    /// <param name="version"></param>
    /// <returns></returns>
    public static DotNetVersion GetDotNetVersionFromString(string version)
    {
      // Matching is exact and ordinal, so "4.8" or " 4.5" falls through to Unknown; note that 4.8
      // must be spelled "4.8.0" here.
      switch (version)
      {
        case "4.5":
          return DotNetVersion.Net45;
        case "4.5.1":
          return DotNetVersion.Net451;
        case "4.5.2":
          return DotNetVersion.Net452;
        case "4.6":
          return DotNetVersion.Net46;
        case "4.6.1":
          return DotNetVersion.Net461;
        case "4.6.2":
          return DotNetVersion.Net462;
        case "4.7":
          return DotNetVersion.Net47;
        case "4.7.1":
          return DotNetVersion.Net471;
        case "4.7.2":
          return DotNetVersion.Net472;
        case "4.8.0":
          return DotNetVersion.Net480;
        default:
          return DotNetVersion.Unknown;
      }
    }

    /// <summary>
    /// <para>Checks the registry for .NET 4.5 or later.</para>
    /// <para>.NET 4.5->378389</para>
    /// <para>.NET 4.5.1->378675 (on Windows 8.1 and Windows Server 2012 R2)</para>
    /// <para>.NET 4.5.1->378758 (on all other OS versions)</para>
    /// <para>.NET 4.5.2->379893</para>
    /// <para>.NET 4.6->393295 (on Windows 10)</para>
    /// <para>.NET 4.6->393297 (on all OS versions other than Windows 10)</para>
    /// <para>.NET 4.6.1->394254 (on Windows 10 November Update systems)</para>
    /// <para>.NET 4.6.1->394271 (on all OS versions other than Windows 10 November Update systems)</para>
    /// <para>.Net 4.8->528255(on Windows 10) and 528049 (on other OS versions)</para>
    /// </summary>
    /// <returns></returns>
    public static DotNetVersion GetDotNetVersion()
    {
      // Stays Unknown when the key or the Release value is missing, or when Release is below
      // 378389.
      DotNetVersion version = DotNetVersion.Unknown;
      using (RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\NET Framework Setup\\NDP\\v4\\Client"))
      {
        if ((ndpKey != null) && (ndpKey.GetValue("Release") != null))
        {
          // The direct cast assumes Release is stored as a DWORD; any other registry type would
          // throw InvalidCastException here.
          int releaseKey = (int)ndpKey.GetValue("Release");
          Log.Write("Found release: {0}", releaseKey);
          // Thresholds are checked from newest to oldest, so each branch only has to test a lower
          // bound; a value between two bounds maps to the older of the two.
          if (releaseKey >= 528040)
            version = DotNetVersion.Net480;
          else
          {
            if (releaseKey >= 461808)
              version = DotNetVersion.Net472;
            else
            {
              if (releaseKey >= 461308)
                version = DotNetVersion.Net471;
              else
              {
                if (releaseKey >= 460798)
                  version = DotNetVersion.Net47;
                else
                {
                  if (releaseKey >= 394802)
                    version = DotNetVersion.Net462;
                  else
                  {
                    if (releaseKey >= 394254)
                      version = DotNetVersion.Net461;
                    else
                    {
                      // 393295 is the lower of the two 4.6 values listed above, so both the
                      // Windows 10 and the other-OS builds map to Net46.
                      if (releaseKey >= 393295)
                        version = DotNetVersion.Net46;
                      else
                      {
                        if (releaseKey >= 379893)
                          version = DotNetVersion.Net452;
                        else
                        {
                          // 378675 is the lower 4.5.1 value, so 378758 also resolves to Net451.
                          if (releaseKey >= 378675)
                            version = DotNetVersion.Net451;
                          else
                          {
                            if (releaseKey >= 378389)
                              version = DotNetVersion.Net45;
                          }
                        }
                      }
                    }
                  }
                }
              }
            }

          }
        }
        else
          Log.Write("Version 4.5 or later is not detected.");
      }
      Log.Write("Installed version: {0}", version);
      return version;
    }

    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/security/dn511281.aspx
    /// https://blogs.msdn.microsoft.com/webdev/2019/05/07/asp-net-framework-may-2019-security-and-quality-rollup/
    /// </summary>
    /// <returns>Returns true if cookies are now set with a SameSite attribute as of Chrome version 80</returns>
    public static bool IsDotNetFrameworkSameSitePatchInstalled()
    {
      using (StringWriter sw = new StringWriter())
      {
        //Set up a fake request and cookie to get get the set cookie header string to test
        //for the SameSite attribute.
        //Used to determine if https://blogs.msdn.microsoft.com/webdev/2019/05/07/asp-net-framework-may-2019-security-and-quality-rollup/
        //has been installed.

        HttpRequest request = new HttpRequest(string.Empty, "http://dummy.com", "");
        HttpResponse response = new HttpResponse(sw);
        HttpContext context = new HttpContext(request, response);
        HttpCookie cookie = new HttpCookie("cookieName", "cookieValue");

        // NonPublic is included so the property is found whatever its visibility; builds without
        // it report false instead of throwing.
        PropertyInfo sameSite = cookie.GetType().GetProperty("SameSite", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
        //If the SameSite property is not here then it was not patched
        if (sameSite == null || !sameSite.CanWrite)
        {
          return false;
        }

        //Set the SameSite attribute to None to mimic our existing code.
        sameSite.SetValue(cookie, Enum.Parse(sameSite.PropertyType, "None"), null);
        response.Cookies.Add(cookie);
        // GetSetCookieHeader is a non-public member that renders the Set-Cookie header; the cookie
        // is passed the fake context built above.
        object cookieString = cookie.GetType().GetMethod("GetSetCookieHeader", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cookie, new object[] { context });
        sameSite = cookieString.GetType().GetProperty("Value", BindingFlags.Instance | BindingFlags.NonPublic);
        string cookieValue = (string)sameSite.GetValue(cookieString);

        // The test checks for "> 0", not ">= 0"; the header starts with the cookie name, so a
        // match can never sit at index 0.
        return cookieValue.IndexOf("SameSite=None", StringComparison.OrdinalIgnoreCase) > 0;
      }
    }
  }
}
