/*
 * Reads and changes IIS configuration through Microsoft.Web.Administration: sites and their
 * bindings, applications and virtual directories, application pools, authentication sections, MIME
 * maps, custom headers and SSL certificate bindings. Most methods open their own ServerManager,
 * find a site by ID or name, find an application by comparing its Path with "/" plus the virtual
 * directory, change configuration elements and finish with CommitChanges, so no state carries over
 * between calls apart from the StopWarmup flag. Setters that write authentication sections at
 * application level first call EnableAuthenticationOverride, so that applicationHost.config lets
 * those sections be set lower down. Many setters retry on any exception: they log, sleep one
 * second and call themselves with a higher count until MaxRetry, then rethrow. Binding strings in
 * the "ip:port:host" form are split on colons to get the ports, host headers and URLs that the
 * lookups and certificate checks compare.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Management;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Microsoft.Web.Administration;
using Microsoft.Win32;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;

/// <summary>
/// A static utility class. Callers never create an instance, and separate calls share nothing but
/// StopWarmup, so methods can be called in any order once the site, application or pool they name
/// exists.
/// </summary>
public class IIS7WebFunctions
{
    // This class allows you to read values from IIS 7
    public const int MaxRetry = 3;

    /// <summary>
    /// Selects the authentication section that EnableAuthenticationOverride unlocks, or
    /// DenyAuthenticationOverride locks, in applicationHost.config.
    /// </summary>
    public enum OverrideType
    {
        Windows,
        Anonymous,
        Forms,
        /// <summary>
        /// DenyAuthenticationOverride has no case for this value, so passing it there leaves the
        /// section as it was.
        /// </summary>
        AspNetImpersonation
    }

    /// <summary>
    /// Holds the parts of one binding; callers read only info, the binding string handed to
    /// Bindings.Add.
    /// </summary>
    private struct BindingInfo
    {
        private int _port;
        private string _header;
        private string _info;

        public int port
        {
            get { return _port; }
            set { _port = value; }
        }

        public string header
        {
            get { return _header; }
            set { _header = value; }
        }

        public string info
        {
            get { return _info; }
            set { _info = value; }
        }
    }

    /// <summary>
    /// Builds the all-addresses binding string "*:port:host". Example: sHeader "portal" and iPort
    /// 8080 give "*:8080:portal"; an empty header gives "*:8080:", a binding with no host name.
    /// </summary>
    private static BindingInfo GetBindingInfo(string sHeader, int iPort)
    {
        var bin = new BindingInfo();
        bin.port = iPort;
        bin.header = sHeader;
        bin.info = "*:" + iPort + ":" + sHeader;
        return bin;
    }

    /// <summary>
    /// WarmUp checks this before each binding, so setting it to true from another thread makes a
    /// running warm-up return early. Nothing in the class resets it, so it stays set for later
    /// WarmUp calls until a caller clears it.
    /// </summary>
    public static bool StopWarmup = false;

    /// <summary>
    /// Writes the whole flag set, as an integer, into sslFlags of the site-level access section,
    /// replacing the flags already there instead of merging with them.
    /// </summary>
    public static void SetAccessFlags(int ID, EnumAccessShowFlags flgs)
    {
        setAccessFlags(ID, flgs);
    }

    private static void setAccessFlags(int ID, EnumAccessShowFlags flgs)
    {
        using (ServerManager mgr = new ServerManager())
        {
            // The section is read as the AccessSection type from the site's own configuration, so
            // the flags land at site level and not on any application. The site is found by name
            // through GetSiteName, which opens a separate ServerManager.
            AccessSection section = (AccessSection) mgr.Sites[GetSiteName(ID)].GetWebConfiguration().GetSection(AccessSection.SectionName, typeof(AccessSection));
            section.SslFlags = (int) flgs;
            mgr.CommitChanges();
        }
    }

    public static void SetKernelModeAuth(int ID, string sVdir, bool bEnabled)
    {
        setKernelModeAuth(ID, sVdir, bEnabled);
    }

    /// <summary>
    /// Sets useKernelMode on Windows authentication for the application at "/" + sVdir and also
    /// sets useAppPoolCredentials to true, whatever bEnabled is. The Windows and anonymous
    /// overrides are unlocked first so the section can be written in that application's
    /// configuration.
    /// </summary>
    private static void setKernelModeAuth(int ID, string sVdir, bool bEnabled)
    {
        EnableAuthenticationOverride(OverrideType.Windows);
        EnableAuthenticationOverride(OverrideType.Anonymous);
        using (ServerManager mgr = new ServerManager())
        {
            // An empty sVdir matches the site root application, because its Path is "/".
            foreach (Application app in mgr.Sites[GetSiteName(ID)].Applications)
                if (app.Path == "/" + sVdir)
                {
                    // GetAuthenticationSection returns null instead of throwing when the section
                    // cannot be read, so a missing section leaves the application unchanged.
                    var section = GetAuthenticationSection(app.GetWebConfiguration(), "windowsAuthentication");
                    if (section != null)
                    {
                        section["useKernelMode"] = bEnabled;
                        section["useAppPoolCredentials"] = true;
                        // The loop ends only when the section was found; with a null section it
                        // goes on, though no other application can have the same path.
                        break;
                    }
                }
            // CommitChanges runs even when no application matched, so a wrong virtual directory
            // name is not reported.
            mgr.CommitChanges();
        }
    }

    public static bool GetUseAppPoolCredentials(int SiteID, string VirtualDirectory)
    {
        return getUseAppPoolCredentials(SiteID, VirtualDirectory);
    }

    /// <summary>
    /// Reads useAppPoolCredentials from the application's Windows authentication section. Returns
    /// false when no application matches, when GetSection throws or returns null, or when the
    /// attribute is missing. bool.Parse accepts true or false in any letter case; any other text
    /// throws FormatException, which is not caught here.
    /// </summary>
    private static bool getUseAppPoolCredentials(int SiteID, string VirtualDirectory)
    {
        bool retVal = false;

        using (ServerManager mgr = new ServerManager())
        {
            string sSiteName = GetSiteName(SiteID);

            foreach (Application app in mgr.Sites[sSiteName].Applications)
                if (app.Path == "/" + VirtualDirectory)
                {
                    Configuration config = app.GetWebConfiguration();
                    ConfigurationSection authenticationSection;
                    try
                    {
                        authenticationSection = config.GetSection("system.webServer/security/authentication/windowsAuthentication");
                    }
                    catch
                    {
                        authenticationSection = null;
                    }
                    if (authenticationSection == null)
                    {
                        retVal = false;
                        break;
                    }

                    ConfigurationAttribute attribute = ((ConfigurationElement) authenticationSection).Attributes["useAppPoolCredentials"];

                    if (attribute == null)
                    {
                        break;
                    }

                    bool.Parse(attribute.Value.ToString());
                    retVal = bool.Parse(attribute.Value.ToString());
                    break;
                }
        }

        return retVal;
    }

    public static bool GetAuthKernelMode(int SiteID, string VirtualDirectory)
    {
        return getAuthKernelMode(SiteID, VirtualDirectory);
    }

    /// <summary>
    /// An empty or null VirtualDirectory reads the site-level configuration directly, while any
    /// other value looks through the site's applications. Both paths give false for a missing
    /// section or attribute and parse the value with bool.Parse, so unexpected text throws out of
    /// the method.
    /// </summary>
    private static bool getAuthKernelMode(int SiteID, string VirtualDirectory)
    {
        bool retVal = false;

        using (ServerManager mgr = new ServerManager())
        {
            string sSiteName = GetSiteName(SiteID);

            if (string.IsNullOrEmpty(VirtualDirectory))
            {
                // Site-level configuration is the one that applies to the root application and
                // anything that inherits from it.
                Configuration config = mgr.Sites[sSiteName].GetWebConfiguration();

                ConfigurationSection authenticationSection;
                try
                {
                    authenticationSection = config.GetSection("system.webServer/security/authentication/windowsAuthentication");
                }
                catch
                {
                    authenticationSection = null;
                }
                if (authenticationSection == null)
                {
                    retVal = false;
                    return retVal;
                }

                ConfigurationAttribute attribute = ((ConfigurationElement) authenticationSection).Attributes["useKernelMode"];
                if (attribute == null)
                {
                    retVal = false;
                    return retVal;
                }

                bool.Parse(attribute.Value.ToString());
                retVal = bool.Parse(attribute.Value.ToString());
                return retVal;
            }

            // Reached only with a non-empty VirtualDirectory, so this loop never matches the root
            // application "/".
            foreach (Application app in mgr.Sites[sSiteName].Applications)
                if (app.Path == "/" + VirtualDirectory)
                {
                    Configuration config = app.GetWebConfiguration();
                    ConfigurationSection authenticationSection;
                    try
                    {
                        authenticationSection = config.GetSection("system.webServer/security/authentication/windowsAuthentication");
                    }
                    catch
                    {
                        authenticationSection = null;
                    }
                    if (authenticationSection == null)
                    {
                        retVal = false;
                        break;
                    }

                    ConfigurationAttribute attribute = ((ConfigurationElement) authenticationSection).Attributes["useKernelMode"];

                    if (attribute == null)
                    {
                        retVal = false;
                        break;
                    }

                    bool.Parse(attribute.Value.ToString());
                    retVal = bool.Parse(attribute.Value.ToString());
                    break;
                }
        }

        return retVal;
    }

    /// <summary>
    /// Switches one application between two authentication states. bAnon true: anonymous on,
    /// ASP.NET mode "Forms", Windows authentication and kernel mode off. bAnon false: anonymous
    /// off, mode "Windows", Windows authentication and kernel mode on, and useAppPoolCredentials
    /// true. A section that cannot be read is skipped and does not count as an error.
    /// </summary>
    public static void SetAuth(int SiteID, string VirtualDirectory, bool bAnon, int retryCount = 0)
    {
        SC_Trace.WriteIndent("Start Setting Auth Mode");
        SC_Trace.Write("Site ID: {0}", SiteID);
        SC_Trace.Write("Virtual Directory: {0}", VirtualDirectory);
        SC_Trace.Write("bAnon: {0}", bAnon);
        SC_Trace.Write("useAppPoolCredentials: {0}", true);

        try
        {
            // Both unlocks run in their own ServerManager sessions and commit before this one
            // opens, so the application-level writes below meet sections that already allow
            // override.
            EnableAuthenticationOverride(OverrideType.Windows);
            EnableAuthenticationOverride(OverrideType.Anonymous);
            using (ServerManager mgr = new ServerManager())
            {
                Site site = mgr.Sites[GetSiteName(SiteID)];
                // Everything Windows-related takes the inverse of bAnon, so anonymous and Windows
                // authentication are set to opposite states.
                bool nBMethod = !bAnon;

                foreach (Application app in site.Applications)
                    if (app.Path == "/" + VirtualDirectory)
                    {
                        Configuration config = app.GetWebConfiguration();
                        ConfigurationSection anonSection = GetAuthenticationSection(config, "anonymousAuthentication");
                        if (anonSection != null)
                        {
                            anonSection["enabled"] = bAnon;
                        }

                        ConfigurationSection authFormsSection = GetAuthenticationSection(config, "formsAuthentication");
                        if (authFormsSection != null)
                        {
                            if (bAnon)
                            {
                                authFormsSection["mode"] = "Forms";
                            }
                            else
                            {
                                authFormsSection["mode"] = "Windows";
                            }
                        }
                        // Missing anonymous or forms sections are passed over above, while a
                        // missing Windows section ends the loop before any Windows setting
                        // changes.
                        ConfigurationSection section = GetAuthenticationSection(config, "windowsAuthentication");

                        if (section == null)
                        {
                            break;
                        }

                        section["enabled"] = nBMethod;
                        // Kernel mode follows the same flag as enabled, so choosing anonymous also
                        // switches kernel-mode Windows authentication off.
                        section["useKernelMode"] = nBMethod;

                        // With anonymous chosen, useAppPoolCredentials keeps its current value;
                        // only the Windows path forces it to true.
                        if (!nBMethod)
                        {
                            break;
                        }

                        section["useAppPoolCredentials"] = true;
                        SC_Trace.Write("Set useAppPoolCredentials to: true");
                        break;
                    }
                // CommitChanges runs whether or not an application matched, so a virtual directory
                // that does not exist causes no error.
                mgr.CommitChanges();
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to SetAuth: {0}", exception.Message);
            // Each retry calls the whole method again, so the override unlocking and every section
            // write are repeated, not only the step that failed.
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry setting Auth: {0}", retryCount);
                // The retry runs inside this catch block; when it succeeds, control comes back
                // here and this frame also writes its closing trace line, so a retried call leaves
                // one unindent line per frame.
                SetAuth(SiteID, VirtualDirectory, bAnon, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, SetAuth failed: {0}", exception.ToString());
                throw;
            }
        }
        SC_Trace.WriteUnindent("End Setting Auth Mode");
    }

    /// <summary>
    /// Toggles only anonymousAuthentication for the matching application and leaves Windows and
    /// forms settings untouched; only the anonymous override is unlocked first.
    /// </summary>
    public static void SetAnonAuth(int SiteID, string VirtualDirectory, bool enableAnonAuth, int retryCount = 0)
    {
        SC_Trace.WriteIndent("Start Setting Anon Auth Mode");
        SC_Trace.Write("Site ID: {0}", SiteID);
        SC_Trace.Write("Virtual Directory: {0}", VirtualDirectory);
        try
        {
            EnableAuthenticationOverride(OverrideType.Anonymous);
            using (ServerManager mgr = new ServerManager())
            {
                Site site = mgr.Sites[GetSiteName(SiteID)];

                foreach (Application app in site.Applications)
                    if (app.Path == "/" + VirtualDirectory)
                    {
                        Configuration config = app.GetWebConfiguration();
                        ConfigurationSection section = GetAuthenticationSection(config, "anonymousAuthentication");
                        if (section == null)
                        {
                            break;
                        }

                        section["enabled"] = enableAnonAuth;
                        break;
                    }
                mgr.CommitChanges();
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to SetAuth: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry setting Auth: {0}", retryCount);
                SetAnonAuth(SiteID, VirtualDirectory, enableAnonAuth, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, SetAuth failed: {0}", exception.ToString());
                throw;
            }
        }
        SC_Trace.WriteUnindent("End Setting Anon Auth Mode");
    }

    /// <summary>
    /// Turns anonymous and Windows authentication on together for one application, sets the ASP.NET
    /// mode to "Windows" and enables kernel mode. useAppPoolCredentials takes the caller's value
    /// instead of the fixed true that SetAuth writes.
    /// </summary>
    public static void SetAnonAndNTAuth(int SiteID, string VirtualDirectory, bool useAppPoolCredentials, int retryCount = 0)
    {
        SC_Trace.WriteIndent("Start Setting Anon and NT Auth Mode");
        SC_Trace.Write("Site ID: {0}", SiteID);
        SC_Trace.Write("Virtual Directory: {0}", VirtualDirectory);
        SC_Trace.Write("useAppPoolCredentials: {0}", useAppPoolCredentials);
        try
        {
            EnableAuthenticationOverride(OverrideType.Windows);
            EnableAuthenticationOverride(OverrideType.Anonymous);
            using (ServerManager mgr = new ServerManager())
            {
                Site site = mgr.Sites[GetSiteName(SiteID)];

                foreach (Application app in site.Applications)
                    if (app.Path == "/" + VirtualDirectory)
                    {

                        Configuration config = app.GetWebConfiguration();
                        ConfigurationSection anonSection = GetAuthenticationSection(config, "anonymousAuthentication");
                        if (anonSection != null)
                        {
                            anonSection["enabled"] = true;
                        }

                        ConfigurationSection authFormsSection = GetAuthenticationSection(config, "formsAuthentication");
                        if (authFormsSection != null)
                        {
                            authFormsSection["mode"] = "Windows";
                        }

                        ConfigurationSection section = GetAuthenticationSection(config, "windowsAuthentication");

                        if (section == null)
                        {
                            break;
                        }

                        section["enabled"] = true;
                        section["useKernelMode"] = true;
                        section["useAppPoolCredentials"] = useAppPoolCredentials;
                        SC_Trace.Write("Set useAppPoolCredentials to: {0}", useAppPoolCredentials);
                        break;
                    }
                mgr.CommitChanges();
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to SetAuth: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry setting Auth: {0}", retryCount);
                SetAnonAndNTAuth(SiteID, VirtualDirectory, useAppPoolCredentials, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, SetAuth failed: {0}", exception.ToString());
                throw;
            }
        }
        SC_Trace.WriteUnindent("End Setting Anon and NT Auth Mode");
    }

    /// <summary>
    /// Maps a short section name to a configuration path: "formsAuthentication" reads
    /// system.web/authentication, "AspNetImpersonation" reads system.web/identity, and any other
    /// name is appended to system.webServer/security/authentication. Example:
    /// "windowsAuthentication" resolves to
    /// system.webServer/security/authentication/windowsAuthentication. Any exception from
    /// GetSection becomes null, so a caller has to test for null before indexing the result.
    /// </summary>
    private static ConfigurationSection GetAuthenticationSection(Configuration config, string section)
    {
        const string prefix = "system.webServer/security";
        const string group = "authentication";
        ConfigurationSection configurationSection = null;
        if (section == "formsAuthentication")
        {
            try
            {
                configurationSection = config.GetSection("system.web/authentication");
            }
            catch
            {
                configurationSection = null;
            }
        }
        else if (section == "AspNetImpersonation")
        {
            try
            {
                configurationSection = config.GetSection("system.web/identity");
            }
            catch
            {
                configurationSection = null;
            }
        }
        else
        {
            try
            {
                configurationSection = config.GetSection($"{prefix}/{group}/{section}");
            }
            catch
            {
                configurationSection = null;
            }
        }
        return configurationSection;
    }

    /// <summary>
    /// Gathers the names of the enabled modes in a fixed order, Forms, Anonymous, then Windows, so
    /// the list can hold several entries or none. Each check opens its own ServerManager. The forms
    /// check turns failures into false, but an exception from the anonymous or Windows check is not
    /// caught and leaves this method.
    /// </summary>
    public static List<string> GetAuth(int siteId, string virtualDirectory)
    {
        List<string> ret = new List<string>();
        
        if (getAuthForms(siteId, virtualDirectory))
            ret.Add("Forms");
        
        if (getAuthAnonomous(siteId, virtualDirectory))
            ret.Add("Anonymous");

        if (getWinAuth(siteId, virtualDirectory))
            ret.Add("Windows");
        
        return ret;
    }

    public static bool GetAuthForms(int SiteID, string VirtualDirectory)
    {
        return getAuthForms(SiteID, VirtualDirectory);
    }

    /// <summary>
    /// True when the mode of system.web/authentication reads "Forms" or "3", compared ignoring
    /// case; any exception while reading counts as false. The attribute can come back as a boxed
    /// enum number, whose text form for Forms is "3", which is why both forms are tested.
    /// </summary>
    private static bool getAuthForms(int SiteID, string VirtualDirectory)
    {
        using (ServerManager mgr = new ServerManager())
        {
            foreach (Application app in mgr.Sites[GetSiteName(SiteID)].Applications)
                if (app.Path == "/" + VirtualDirectory)
                {
                    Configuration config = app.GetWebConfiguration();
                    try
                    {
                        string v = ((ConfigurationElement)config.GetSection("system.web/authentication"))["mode"].ToString();
                        if (v.Equals("Forms", StringComparison.InvariantCultureIgnoreCase) || v.Equals("3", StringComparison.InvariantCultureIgnoreCase))
                            return true;
                        else
                            return false;
                        
                    }
                    catch
                    {
                        return false;
                    }
                }
        }
        return false;
    }

    public static bool GetAuthAnonomous(int ID, string sVdir)
    {
        return getAuthAnonomous(ID, sVdir);
    }

    /// <summary>
    /// Reads enabled from anonymousAuthentication of the matching application and compares its text
    /// with "true" ignoring case. An unknown site or an unreadable section throws out of the
    /// method.
    /// </summary>
    private static bool getAuthAnonomous(int ID, string sVdir)
    {
        using (ServerManager mgr = new ServerManager())
        {
            foreach (Application app in mgr.Sites[GetSiteName(ID)].Applications)
                if (app.Path == "/" + sVdir)
                {
                    Configuration config = app.GetWebConfiguration();
                    string anonymousVal =
                        ((ConfigurationElement) config.GetSection("system.webServer/security/authentication/anonymousAuthentication"))
                        ["enabled"].ToString();
                    if (anonymousVal.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                        return true;
                    return false;
                }
        }
        return false;
    }

    /// <summary>
    /// Looks the site up by name instead of ID and sets Windows authentication enabled on every
    /// application whose path matches, without stopping at the first. A site name that is not found
    /// returns without committing or tracing anything further. Trace lines here are written without
    /// an indent, so this method adds no nesting to the trace.
    /// </summary>
    public static void SetWinAuth(string siteName, string virtualDirectory, bool bEnabled, int retryCount = 0)
    {
        SC_Trace.Write("Start setting windows authentication.");
        SC_Trace.Write("Sitename: {0}", siteName);
        SC_Trace.Write("Virtual Directory: {0}", virtualDirectory);
        SC_Trace.Write("Enable: {0}", bEnabled.ToString());
        try
        {
            EnableAuthenticationOverride(OverrideType.Windows);
            using (ServerManager mgr = new ServerManager())
            {
                Site site = mgr.Sites[siteName];
                if (site != null)
                {
                    SC_Trace.Write("Found site.");
                    foreach (Application app in site.Applications)
                        if (app.Path == "/" + virtualDirectory)
                        {
                            SC_Trace.Write("Found virtual directory.");
                            SC_Trace.Write("Getting config sections.");
                            // The section is used without a null test, so a section that
                            // GetAuthenticationSection could not read raises
                            // NullReferenceException at the next line, and that exception goes to
                            // the retry handler.
                            ConfigurationSection section = GetAuthenticationSection(app.GetWebConfiguration(), "windowsAuthentication");
                            SC_Trace.Write("Setting auth.");
                            section["enabled"] = bEnabled;
                        }
                    SC_Trace.Write("Commiting changes to config.");
                    mgr.CommitChanges();
                }
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to SetWinAuth: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry setting Win Auth: {0}", retryCount);
                SetWinAuth(siteName, virtualDirectory, bEnabled, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, SetWinAuth failed: {0}", exception.ToString());
                throw;
            }
        }
    }

    public static bool GetWinAuth(int SiteID, string VirtualDirectory)
    {
        return getWinAuth(SiteID, VirtualDirectory);
    }

    /// <summary>
    /// Returns the parsed enabled flag of the first application whose path matches, or false when
    /// none does; a GetSection failure or unexpected text is not caught.
    /// </summary>
    private static bool getWinAuth(int SiteID, string VirtualDirectory)
    {
        using (ServerManager mgr = new ServerManager())
        {
            foreach (Application app in mgr.Sites[GetSiteName(SiteID)].Applications)
                if (app.Path == "/" + VirtualDirectory)
                    return bool.Parse(((ConfigurationElement) app.GetWebConfiguration().GetSection("system.webServer/security/authentication/windowsAuthentication"))["enabled"].ToString());
        }
        return false;
    }

    /// <summary>
    /// Enabling sets the ASP.NET mode to "Forms" and turns Windows authentication off. Disabling
    /// only sets the mode back to "Windows" and does not turn Windows authentication on again. The
    /// Windows override is unlocked first because the Windows section may be written here.
    /// </summary>
    public static void SetFormsAuth(int siteId, string virtualDirectory, bool enableFormsAuth, int retryCount = 0)
    {
        SC_Trace.WriteIndent("Start Setting Forms Auth");
        SC_Trace.Write("Site ID: {0}", siteId);
        SC_Trace.Write("Virtual Directory: {0}", virtualDirectory);
        SC_Trace.Write("Enabled: {0}", enableFormsAuth.ToString());
        try
        {
            EnableAuthenticationOverride(OverrideType.Windows);
            EnableAuthenticationOverride(OverrideType.Forms);
            using (ServerManager mgr = new ServerManager())
            {
                foreach (Application app in mgr.Sites[GetSiteName(siteId)].Applications)
                    if (app.Path == "/" + virtualDirectory)
                    {

                        Configuration config = app.GetWebConfiguration();
                        ConfigurationSection section = GetAuthenticationSection(config, "formsAuthentication");
                        // Both sections come from GetAuthenticationSection without a null test, so
                        // a section that cannot be read throws and the whole method is retried.
                        if (enableFormsAuth)
                        {
                            section["mode"] = "Forms";
                            ConfigurationSection wSection = GetAuthenticationSection(config, "windowsAuthentication");
                            wSection["enabled"] = false;
                        }
                        else
                            section["mode"] = "Windows";
                    }
                mgr.CommitChanges();
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to SetAuth: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry setting Auth: {0}", retryCount);
                SetFormsAuth(siteId, virtualDirectory, enableFormsAuth, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, SetAuth failed: {0}", exception.ToString());
                throw;
            }
        }

        SC_Trace.WriteUnindent("End Setting Forms Auth");
    }

    /// <summary>
    /// Reads impersonate from system.web/identity of the matching application. Every failure,
    /// including an unknown site or unreadable section, is logged and gives false, so false cannot
    /// be told apart from an error. The loop does not stop at a match, so the last matching
    /// application read decides the result.
    /// </summary>
    private static bool GetAspNetImpersonation(int siteID, string virtualDirectory)
    {
        SC_Trace.WriteIndent("Start getting ASP.NET Impersonation authentication for SiteID '{0}' and vdir '{1}'", siteID, virtualDirectory);
        bool setting = false;
        try
        {
            using (ServerManager serverManager = new ServerManager())
            {
                SC_Trace.Write("Getting site.");
                Site site = serverManager.Sites[GetSiteName(siteID)];

                SC_Trace.Write("Getting VDir");
                foreach (Application app in site.Applications)
                {
                    if (app.Path == "/" + virtualDirectory)
                    {
                        SC_Trace.Write("VDir found");
                        Configuration config = app.GetWebConfiguration();

                        SC_Trace.Write("Getting authentication setting.");
                        ConfigurationSection section = GetAuthenticationSection(config, "AspNetImpersonation");
                        setting = Convert.ToBoolean(((ConfigurationElement)section)["impersonate"]);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            SC_Trace.Write("Could not get ASP.NET Impersonation authentication setting. Exception caught: {0}.", ex.Message);
        }
        SC_Trace.WriteUnindent("Done getting ASP.NET Impersonation authentication setting. Result: {0}", setting.ToString());
        return setting;
    }

    /// <summary>
    /// Writes impersonate on system.web/identity of the matching application and commits even when
    /// nothing matched.
    /// </summary>
    public static void SetAspNetImpersonation(int siteID, string virtualDirectory, bool enableImpersonation, int retryCount = 0)
    {
        SC_Trace.WriteIndent("Start setting ASP.NET Impersonation authentication for SiteID '{0}' and vdir '{1}' to '{2}'.", siteID, virtualDirectory, enableImpersonation);
        try
        {
            using (ServerManager serverManager = new ServerManager())
            {
                SC_Trace.Write("Getting site.");
                Site site = serverManager.Sites[GetSiteName(siteID)];

                SC_Trace.Write("Getting VDir");
                foreach (Application app in site.Applications)
                {
                    if (app.Path == "/" + virtualDirectory)
                    {
                        SC_Trace.Write("VDir found");
                        Configuration config = app.GetWebConfiguration();

                        SC_Trace.Write("Getting authentication setting.");
                        ConfigurationSection section = GetAuthenticationSection(config, "AspNetImpersonation");
                        ((ConfigurationElement)section)["impersonate"] = enableImpersonation;
                    }
                }

                serverManager.CommitChanges();

            }
        }
        catch (Exception ex)
        {
            SC_Trace.Write("Exception found when attempting to SetAspNetImpersonation: {0}", ex.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry setting Auth: {0}", retryCount);
                SetAspNetImpersonation(siteID, virtualDirectory, enableImpersonation, retryCount);
            }
            else
            {
                // Unlike most setters here, the last failure is only logged and not rethrown, so
                // callers get no exception even when the setting was never saved.
                SC_Trace.Write("Max retry attempts reached, SetAspNetImpersonation failed: {0}", ex.ToString());
            }
        }
        SC_Trace.WriteUnindent("Done setting ASP.NET Impersonation authentication setting.");
    }

    public static List<string> GetAppPools()
    {
        return getAppPoolsP();
    }

    /// <summary>
    /// Pool names in the order ServerManager lists them. The existence checks all go through this
    /// call, so each of them opens one more ServerManager.
    /// </summary>
    private static List<string> getAppPoolsP()
    {
        var ret = new List<string>();
        using (var mgr = new ServerManager())
        {
            foreach (ApplicationPool pool in mgr.ApplicationPools)
                ret.Add(pool.Name);
        }
        return ret;
    }

    public static List<string> GetWebsites()
    {
        return getWebsites();
    }

    private static List<string> getWebsites()
    {
        var ret = new List<string>();
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                ret.Add(site.Name);
        }
        return ret;
    }

    public static List<int> GetSitesIDList()
    {
        return getSitesIDList();
    }

    /// <summary>
    /// Site IDs are long values; the round trip through text and int.Parse throws OverflowException
    /// for an ID above Int32.MaxValue.
    /// </summary>
    private static List<int> getSitesIDList()
    {
        var ret = new List<int>();
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                ret.Add(int.Parse(site.Id.ToString()));
        }
        return ret;
    }

    public static string GetSiteURLfromID(int ID)
    {
        return getSiteURLfromID(ID);
    }

    private static string getSiteURLfromID(int ID)
    {
        return getSiteURLfromID(ID, false);
    }

    public static string GetSiteURLfromID(int ID, bool tryGetSSLUrl)
    {
        return getSiteURLfromID(ID, tryGetSSLUrl);
    }

    private static string getSiteURLfromID(int ID, bool tryGetSSLUrl)
    {
        using (var mgr = new ServerManager())
        {
            // The int ID widens to long for the Equals(long) overload, so the match is numeric.
            foreach (Site site in mgr.Sites)
                if (site.Id.Equals(ID))
                {
                    if (tryGetSSLUrl)
                    {
                        for (int i = 0; i < site.Bindings.Count; i++)
                        {
                            if (site.Bindings[i].Protocol.ToString().Equals("https", StringComparison.OrdinalIgnoreCase))
                            {
                                return getUrlFromBinding(site.Bindings[i]);
                            }
                        }
                    }
                    else
                    {
                        if (site.Bindings.Count > 0)
                        {
                            return getUrlFromBinding(site.Bindings[0]);;
                        }
                    }
                    return string.Empty;
                }
        }
        return string.Empty;
    }

    public static bool IsSiteHostHeader(int ID)
    {
        return isSiteHostHeader(ID);
    }

    /// <summary>
    /// True when any binding's third field (the host) is non-empty, in the usual "ip:port:host"
    /// form.
    /// </summary>
    private static bool isSiteHostHeader(int ID)
    {
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                if (site.Id.Equals(ID))
                    foreach (Binding binding in site.Bindings)
                    {
                        var arBindingInformation = binding.BindingInformation.ToString().Split(':');
                        // Binding strings with fewer than three fields, as some non-HTTP protocols
                        // use, are passed over and never count as a host header.
                        if (arBindingInformation.Length > 2)
                            if (!arBindingInformation[2].Equals(string.Empty))
                                return true;
                    }
        }
        return false;
    }

    public static List<string> ListSiteURLs(int ID)
    {
        return listSiteURLs(ID);
    }

    private static List<string> listSiteURLs(int ID)
    {
        var ret = new List<string>();
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                if (site.Id.Equals(ID))
                    foreach (Binding binding in site.Bindings)
                        ret.Add(getUrlFromBinding(binding));
        }
        return ret;
    }


    public static string GetFullUrl(string thumbPrint, string url)
    {
        return GetFullUrl(thumbPrint, new Uri(url));
    }
    
    /// <summary>
    /// Returns the URL as text without a trailing slash. When the certificate subject differs from
    /// the URL host, it may add to the host the domain that UserAccounts.FriendlyDomainToLdapDomain
    /// returns for Environment.UserDomainName. The longer form is used only when the original URL
    /// fails Certificates.ValidateCertificateSubjectMatchesUrl and the longer one passes, so a URL
    /// that already matches is kept.
    /// </summary>
    public static string GetFullUrl(string thumbPrint, Uri url)
    {
        var urlString = url.ToString().TrimEnd('/');
        // The thumbprint is looked for in LocalMachine first and in CurrentUser only when that
        // gives null.
        X509Certificate2 cert = Certificates.FindCertificate(thumbPrint, StoreLocation.LocalMachine) ?? Certificates.FindCertificate(thumbPrint, StoreLocation.CurrentUser);
        var subject = Certificates.GetCertificateSubject(cert);

        if (!string.IsNullOrEmpty(subject))
        {
            if (!url.Host.Equals(subject, StringComparison.OrdinalIgnoreCase)) //Wildcard cert, append FQDN domain to url
            {
                var newUrl = urlString.Replace(url.Host, url.Host + "." + UserAccounts.FriendlyDomainToLdapDomain(Environment.UserDomainName));
                if (!Certificates.ValidateCertificateSubjectMatchesUrl(urlString, cert) && Certificates.ValidateCertificateSubjectMatchesUrl(newUrl, cert))
                {
                    SC_Trace.Write("FQDN domain name fix applied to URL");
                    urlString = newUrl;
                }
            }
        }
        return urlString;
    }

    /// <summary>
    /// Lists the port and thumbprint of each binding that carries a certificate as "port|HASH".
    /// Example: binding "*:443:portal" with hash bytes 0xAB and 0xCD gives "443|ABCD". The try
    /// wraps the whole binding loop of a site, so one failing binding ends the scan of that site
    /// but keeps the entries already added.
    /// </summary>
    public static List<string> GetSiteSSLBindings(int ID)
    {
        SC_Trace.Write("Find binings for site ID");
        var ret = new List<string>();
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                if (site.Id.Equals(ID))
                    try
                    {
                        foreach (Binding binding in site.Bindings)
                        {
                            // CertificateHash is null on http bindings, which are skipped.
                            if (binding.CertificateHash == null)
                                continue;
                            string hash = BitConverter.ToString(binding.CertificateHash).Replace("-", string.Empty);
                            // Index 1 of "ip:port:host" is the port, so the text before the bar is
                            // the port number alone.
                            var currentBinding = binding.BindingInformation.Split(':')[1] + "|" + hash; //return IP:Port
                            ret.Add(currentBinding);
                            SC_Trace.Write("Found binding: {0}", currentBinding);
                        }
                    }
                    catch (Exception ex)
                    {
                        SC_Trace.Write("Could not find binding for: {0}", ex.ToString());
                    }
        }
        return ret;
    }

    public static List<string> ListSiteURLs(string siteName)
    {
        return listSiteURLs(siteName);
    }

    /// <summary>
    /// The name match ignores case, and every site with that name adds its bindings.
    /// </summary>
    private static List<string> listSiteURLs(string siteName)
    {
        var ret = new List<string>();
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                if (site.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase))
                    foreach (Binding binding in site.Bindings)
                        ret.Add(getUrlFromBinding(binding));
        }
        return ret;
    }

    public static int GetSiteIDfromURL(string sURL)
    {
        return getSiteIDfromURL(sURL);
    }

    private static int getSiteIDfromURL(string sURL)
    {
        SC_Trace.Write("Get site ID from URL");
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
            {
                SC_Trace.Write("Checking site: {0}", site.Name);
                foreach (Binding y in site.Bindings)
                {
                    var siteUrl = getUrlFromBinding(y).ToLower();
                    var siteUrlPort = getPortFromBinding(y);

                    if (sURL.ToLower().StartsWith(siteUrl) || siteUrl.StartsWith(sURL.ToLower()))
                    {
                        if (sURL.ToLower().Contains(":" + siteUrlPort + "/") || sURL.ToLower().EndsWith(":" + siteUrlPort))
                        {
                            return Convert.ToInt32(site.Id);
                        }
                    }
                    if (siteUrl.ToLower().Contains("https://"))
                    {
                        // getProperSSLUrl sends a live HTTPS request to the binding URL, so this
                        // step reaches the site over the network each time an https binding is
                        // checked.
                        var newUrlAut = getProperSSLUrl(siteUrl);
                        if (sURL.ToLower().StartsWith(newUrlAut) || newUrlAut.StartsWith(sURL.ToLower()))
                        {
                            if (sURL.ToLower().Contains(":" + siteUrlPort + "/") || sURL.ToLower().EndsWith(":" + siteUrlPort))
                            {
                                return Convert.ToInt32(site.Id);
                            }
                        }
                    }
                }
            }
        }
        SC_Trace.Write("No ID found that matches");
        return -1;
    }

    static string getProperSSLUrl(string initialUrl)
    {
        try
        {
            var newRequest = WebRequest.Create(initialUrl) as HttpWebRequest;
            // The certificate is accepted when the chain reports no errors, or when a certificate
            // with the same hash is installed in the LocalMachine store, so a certificate that
            // does not chain to a trusted root still lets the request finish if it is installed
            // locally.
            newRequest.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                sslPolicyErrors == SslPolicyErrors.None
                || (certificate != null && Certificates.FindCertificate(certificate.GetCertHashString(), StoreLocation.LocalMachine) != null);
            newRequest.UseDefaultCredentials = true;
            // The response is disposed at once; only the completed handshake is needed, since the
            // certificate is read from the ServicePoint afterwards.
            using (newRequest.GetResponse()) { }
            if (newRequest.ServicePoint.Certificate != null)
            {
                // The subject is cut on commas; each part is trimmed before the "CN=" test, and
                // the value taken is everything after the first "=".
                var certSubject = newRequest.ServicePoint.Certificate.Subject.Split(new[] {","}, StringSplitOptions.RemoveEmptyEntries);
                foreach (var s in certSubject)
                {
                    if (s.Trim().StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
                    {
                        var val = s.Substring(s.IndexOf("=") + 1);
                        UriBuilder builder = new UriBuilder(initialUrl);
                        if (builder.Host.Equals(val, StringComparison.OrdinalIgnoreCase))
                        {
                            break;                            
                        }
                        builder.Host = val.ToLower();
                        initialUrl = builder.ToString();
                        break;
                    }
                }
            }
        }
        catch
        {
            //continue
        }

        return initialUrl;
    }

    /// <summary>
    /// Returns the port field of "ip:port:host", or "80" when the string has fewer than three
    /// fields. Example: "*:8080:portal" gives "8080"; the two-field string "808:*" gives "80".
    /// </summary>
    static string getPortFromBinding(Binding b)
    {
        var bindInfo = b.BindingInformation.ToString().Split(':');
        if (bindInfo.Length > 2)
        {
            return bindInfo[1];
        }
        return "80";
    }
    static string getUrlFromBinding(Binding b)
    {
        SC_Trace.Write("Binding info: {0}", b.BindingInformation);
        SC_Trace.Write("Protocol: {0}", b.Protocol);
        string url;
        
        var bindInfo = b.BindingInformation.Split(':');
        string hostHeader;
        string protocol = b.Protocol;

        // A non-empty third field is the host name and takes priority over whatever address the
        // binding uses.
        if (bindInfo.Length > 2 && !bindInfo[2].Equals(string.Empty))
        {
            hostHeader = bindInfo[2];
        }
        else if (bindInfo.Length > 1 && (bindInfo[0].Equals("*") || string.IsNullOrEmpty(bindInfo[0])))
        {
            hostHeader = Environment.MachineName;
        }
        else if (Regex.IsMatch(bindInfo[0], @"\b(?:\d{1,3}\.){3}\d{1,3}\b"))//IP binding with e.force ssl 
        {
            SC_Trace.Write("IP binding detected, use machine name");
            hostHeader = Environment.MachineName;
        }
        else //Fallback scenario, if all else fails
        {
            // Reached for an address that is neither "*", empty nor IPv4-shaped, or for a binding
            // string with a single field; the first field becomes the host as it stands.
            SC_Trace.Write("Fall back scenario detected, using given values");
            hostHeader = bindInfo[0];
        }

        // With fewer than three fields no port field is read, and port 80 is written whatever the
        // protocol.
        if (bindInfo.Length > 2)
        {
            url = protocol + "://" + hostHeader + ":" + bindInfo[1];
        }
        else
        {
            url = protocol + "://" + hostHeader + ":" + "80";
        }

        SC_Trace.Write("Got URL from Binding: {0}", url);
        return url;
    }

    /// <summary>
    /// Finds the binding of the named site whose derived URL matches url in one of six ways: the
    /// binding URL with and without port, each compared with url and with alternateUriString, plus
    /// the certificate-based forms from GetFullUrl compared with alternateUriString. All
    /// comparisons ignore case and the first binding that passes any of them is returned. Returns
    /// null when nothing matches.
    /// </summary>
    public static Binding GetBindngForSiteUrl(string siteName, string url)
    {
        Uri testUri = new Uri(url);
        var alternateUriString = url.Replace(testUri.Host, testUri.Host.Split('.')[0]);
        SC_Trace.Write($"Sitename: {siteName}");
        SC_Trace.Write($"url: {url}");
        SC_Trace.Write($"alternateUriString: {alternateUriString}");
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
            {
                SC_Trace.Write("Checking site: {0}", site.Name);
                if (site.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var binding in site.Bindings)
                    {
                        var bindingInformation = string.Empty;
                        try
                        {
                            bindingInformation = getUrlFromBinding(binding);
                            var bindingInformationUri = new Uri(bindingInformation);
                            var portlessBindingHeader = bindingInformation.Replace(bindingInformationUri.Port.ToString(), string.Empty).Trim(':');

                            SC_Trace.Write($"Checking: {bindingInformation}");
                            SC_Trace.Write($"Checking (no port): {portlessBindingHeader}");
                            // For a binding without a certificate, CertificateHash is null and
                            // BitConverter.ToString throws ArgumentNullException before any
                            // comparison, so the catch logs it and moves on; in practice only
                            // certificate bindings can be returned.
                            var certHash = BitConverter.ToString(binding.CertificateHash).Replace("-", string.Empty);

                            var fullTestUriString = GetFullUrl(certHash, bindingInformation);
                            var fullTestUriPortless = GetFullUrl(certHash, portlessBindingHeader);

                            SC_Trace.Write($"fullTestUri: {fullTestUriString}");
                            SC_Trace.Write($"fullTestUriPortless: {fullTestUriPortless}");

                            // The conditions are tried in order and the first one that holds
                            // returns this binding; later bindings are not examined.
                            if (string.Equals(bindingInformation, url, StringComparison.OrdinalIgnoreCase)
                                || string.Equals(bindingInformation, alternateUriString, StringComparison.OrdinalIgnoreCase)
                                || string.Equals(portlessBindingHeader, url, StringComparison.OrdinalIgnoreCase)
                                || string.Equals(portlessBindingHeader, alternateUriString, StringComparison.OrdinalIgnoreCase)
                                || string.Equals(fullTestUriString, alternateUriString, StringComparison.OrdinalIgnoreCase)
                                || string.Equals(fullTestUriPortless, alternateUriString, StringComparison.OrdinalIgnoreCase))
                            {
                                SC_Trace.Write("Binding returned: {0}", binding.BindingInformation);
                                return binding;
                            }
                        }
                        catch (Exception)
                        {
                            SC_Trace.Write($"Could not get a binding for: {bindingInformation}");
                        }
                    }
                }
            }
        }
        SC_Trace.Write("Could not find any bindings for url. Returning null.");
        return null;
    }

    /// <summary>
    /// True when any binding of the site passes BindingHasSpecificCertWithNoHostheader. The
    /// site-name comparison here is case-sensitive, unlike most name lookups in this class.
    /// </summary>
    public static bool SiteHasWildcardBindingWithNoHostheader(string siteName)
    {
        SC_Trace.Write($"Check if site: {siteName}, has a wildcard cert on a non-hosheader binding");
        
        using (var mgr = new ServerManager())
        {
            foreach (var site in mgr.Sites)
            {
                if (site.Name.Equals(siteName))
                {
                    SC_Trace.Write("Found site");
                    foreach (var binding in site.Bindings)
                    {
                        if (BindingHasSpecificCertWithNoHostheader(binding))
                        {
                            return true;
                        }
                    }
                }
            }
        }
        
        SC_Trace.Write("Found no wildcard bindings to non-hostheader sites");
        return false;
    }

    /// <summary>
    /// For an https binding whose string ends with ":" (no host name), returns true when the
    /// certificate subject starts with "*" or equals neither the machine name nor the FQDN from
    /// Network.GetFQDN, comparing ignoring case. Http bindings and bindings with a host name give
    /// false. Example: "*:443:" with subject "*.corp.local" gives true; with a subject equal to the
    /// machine name it gives false.
    /// </summary>
    public static bool BindingHasSpecificCertWithNoHostheader(Binding b)
    {
        SC_Trace.Write("Check if binding has a wildcard with no host header");
        if (b == null)
        {
            SC_Trace.Write("Binding is null, will not be checked");
            return false; //Cannot say it's true or false
        }
        if (b.Protocol == "https")
        {
            SC_Trace.Write($"Binding info: {b.BindingInformation}");
            SC_Trace.Write($"Protocol: {b.Protocol}");

            
            var hash = BitConverter.ToString(b.CertificateHash).Replace("-", string.Empty);
            var certSubject = Certificates.GetCertificateSubject(Certificates.FindCertificate(hash, StoreLocation.LocalMachine));
            if (b.BindingInformation.EndsWith(":")) //Slight hack, because IIS sadly doesn't implement the other property for it... SslFlags? Really? Why?!
            {
                SC_Trace.Write($"Cert hash: {hash}");
                SC_Trace.Write($"Cert subject: {certSubject}");
                // A subject beginning with "*" qualifies on its own; any other subject qualifies
                // only when it names neither this machine nor its FQDN.
                if (certSubject.StartsWith("*") || (!certSubject.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)  && !certSubject.Equals(Network.GetFQDN(), StringComparison.OrdinalIgnoreCase)))
                {
                    SC_Trace.Write("Found binding with no host header and a wildcard certificate/non-hostname cert");
                    return true;
                }
            }            
        }
        else
        {
            SC_Trace.Write("Http binding, check not applicable");
        }
        return false;
    }

    public static List<string> GetWebsitePathList()
    {
        return getWebsitePathList();
    }

    /// <summary>
    /// Physical paths are returned as stored, so a value holding an environment variable such as
    /// %SystemDrive% is not expanded here, unlike in GetPath.
    /// </summary>
    private static List<string> getWebsitePathList()
    {
        var ret = new List<string>();
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                foreach (Application app in site.Applications)
                    foreach (VirtualDirectory virtualDirectory in app.VirtualDirectories)
                        ret.Add(virtualDirectory.PhysicalPath);
        }
        return ret;
    }

    public static bool SiteNameExists(string siteName)
    {
        return siteNameExists(siteName);
    }

    /// <summary>
    /// Case-insensitive check over GetWebsites that traces each name it compares until one matches.
    /// </summary>
    private static bool siteNameExists(string siteName)
    {
        SC_Trace.Write("Check if site exists: {0}", siteName);
        foreach (var x in GetWebsites())
        {
            SC_Trace.Write("Checking {0}", x);
            if (x.Equals(siteName, StringComparison.OrdinalIgnoreCase))
                return true;
        }
        return false;
    }

    public static bool SiteIDExists(int ID)
    {
        return siteIDExists(ID);
    }

    private static bool siteIDExists(int ID)
    {
        foreach (var x in GetSitesIDList())
            if (x.Equals(ID))
                return true;
        return false;
    }

    public static bool AppPoolsExists(string appPoolID)
    {
        return appPoolsExists(appPoolID);
    }

    /// <summary>
    /// Case-insensitive name check. Each call opens a ServerManager through GetAppPools, so a
    /// method that calls it and then opens its own manager reads the configuration twice.
    /// </summary>
    private static bool appPoolsExists(string appPoolID)
    {
        foreach (string x in GetAppPools())
            if (x.Equals(appPoolID, StringComparison.OrdinalIgnoreCase))
                return true;
        return false;
    }

    public static bool IsAppPoolUserPredefined(string sAppPool)
    {
        return isAppPoolUserPredefined(sAppPool);
    }

    /// <summary>
    /// True only when the named pool uses a SpecificUser identity. The name is matched ignoring
    /// case against GetAppPools, and the indexer then receives the listed name, so the lookup uses
    /// the stored spelling.
    /// </summary>
    private static bool isAppPoolUserPredefined(string sAppPool)
    {
        using (var mgr = new ServerManager())
        {
            foreach (string y in GetAppPools())
                if (sAppPool.Equals(y, StringComparison.OrdinalIgnoreCase))
                    if (mgr.ApplicationPools[y].ProcessModel.IdentityType == ProcessModelIdentityType.SpecificUser)
                        return true;
                    else
                        return false;
        }

        return false;
    }

    public static bool SitePortExists(int iPort)
    {
        return sitePortExists(iPort);
    }

    /// <summary>
    /// True when any binding on any site uses iPort. An empty port field counts as 80 and "*" in
    /// the port position is passed over. Example: "*:8080:portal" matches 8080, and the two-field
    /// "808:*" is skipped because its second field is "*". A port field that is not numeric makes
    /// Convert.ToInt32 throw FormatException.
    /// </summary>
    private static bool sitePortExists(int iPort)
    {
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                foreach (Binding binding in site.Bindings)
                {
                    string[] arBindingInformation = binding.BindingInformation.ToString().Split(':');
                    if (arBindingInformation.Length > 1)
                    {
                        // An empty port field stands for port 80 here.
                        if (arBindingInformation[1].Equals(string.Empty) && iPort == 80)
                            return true;
                        if (arBindingInformation[1] != "*")
                            if (Convert.ToInt32(arBindingInformation[1]).Equals(iPort))
                                return true;
                    }
                }
        }

        return false;
    }

    public static int GetSiteID(string siteName)
    {
        return getSiteID(siteName);
    }

    /// <summary>
    /// Returns the ID of the first site whose name matches ignoring case, or -1.
    /// </summary>
    private static int getSiteID(string siteName)
    {
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                if (site.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase))
                    return Convert.ToInt32(site.Id);
        }

        return -1;
    }

    /// <summary>
    /// Goes through the scanning lookup, which compares names case-sensitively, unlike
    /// GetSiteID(string). msg collects one line per step and ends with "Site id = N", where N is -1
    /// when nothing matched or an exception occurred.
    /// </summary>
    public static int GetSiteID(string siteName, out string msg)
    {
        msg = string.Empty;
        return getSiteID_old(siteName, out msg);
    }

    private static int getSiteID(string siteName, out string msg)
    {
        msg = string.Empty;
        int retVal = -1;

        using (ServerManager mgr = new ServerManager())
        {
            msg += "ServerManager instantiated successfully" + Environment.NewLine;
            try
            {
                Site site = mgr.Sites[siteName];
                if (site != null)
                {
                    msg += "Successfully retrieved site instance for " + siteName + "." + Environment.NewLine;
                    retVal = Convert.ToInt32(site.Id);
                }
                else
                {
                    msg += "Failed to retrieve site instance for " + siteName + ". Site is null." + Environment.NewLine;
                }
            }
            catch (Exception ex)
            {
                msg += "Failed to retrieve site id for " + siteName + ". Exception: " + ex.Message + Environment.NewLine;
            }
        }

        msg += "Site id = " + retVal;
        return retVal;
    }

    /// <summary>
    /// Builds its trace in msg instead of SC_Trace so the caller can show the steps. An exception
    /// while listing sites is recorded in msg and does not leave the method.
    /// </summary>
    private static int getSiteID_old(string siteName, out string msg)
    {
        msg = string.Empty;
        int retVal = -1;

        using (ServerManager mgr = new ServerManager())
        {
            msg += "ServerManager instantiated successfully" + Environment.NewLine;
            try
            {
                SiteCollection sites = mgr.Sites;
                msg += "Successfully retrieved SiteCollection." + Environment.NewLine;

                foreach (Site site in sites)
                {
                    msg += "Inspecting site instance for " + site.Name + "..." + Environment.NewLine;
                    if (site.Name.Equals(siteName))
                    {
                        msg += "Found site instance match for " + siteName + "." + Environment.NewLine;
                        retVal = Convert.ToInt32(site.Id);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                msg += "Failed to retrieve site id for " + siteName + ". Exception: " + ex.Message + Environment.NewLine;
            }
        }

        msg += "Site id = " + retVal;
        return retVal;
    }

    public static string GetSiteName(string port)
    {
        return getSiteName(port, false);
    }

    public static string GetSiteName(string port, bool bCheckRunningSites)
    {
        return getSiteName(port, bCheckRunningSites);
    }

    /// <summary>
    /// Returns the first site with a binding on the given port. Because &amp;&amp; binds tighter
    /// than ||, the port test reads (empty port field and port "80") or (port field equal to port),
    /// compared as exact text, so "080" does not match "80". The state test passes for a site that
    /// is neither Stopped nor Unknown, or for any site when bCheckRunningSites is true. Example: a
    /// stopped site on "*:80:" is returned for port "80" only when the flag is true; otherwise ""
    /// comes back unless a later started site matches.
    /// </summary>
    private static string getSiteName(string port, bool bCheckRunningSites)
    {
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                foreach (Binding x in site.Bindings)
                {
                    var arBindingInformation = x.BindingInformation.ToString().Split(':');

                    if (arBindingInformation[1].Equals(string.Empty) && port.Equals("80", StringComparison.Ordinal) ||
                        arBindingInformation[1].Equals(port, StringComparison.Ordinal))
                        if (site.State != ObjectState.Stopped && site.State != ObjectState.Unknown || bCheckRunningSites)
                            return site.Name;
                }
        }
        return "";
    }

    public static string GetSiteName(int ID)
    {
        return getSiteName(ID);
    }

    /// <summary>
    /// Returns "" when no site has the ID. Many ID-based methods call this and then index mgr.Sites
    /// with the result, so each such call opens a second ServerManager just for the name.
    /// </summary>
    private static string getSiteName(int ID)
    {
        SC_Trace.Write("Get site name for {0}", ID);
        using (var mgr = new ServerManager())
        {
            foreach (Site x in mgr.Sites)
                if (Convert.ToInt32(x.Id).Equals(ID))
                {
                    SC_Trace.Write("Found site name: {0}", x.Name);
                    return x.Name;
                }
        }
        SC_Trace.Write("Could not find site name");
        return "";
    }

    public static int GetSitePort(int ID)
    {
        return getSitePort(ID);
    }

    /// <summary>
    /// Port of the first binding only: an empty port field gives 80, a site without bindings -1, an
    /// unknown ID -1. Example: a first binding "*:8080:portal" gives 8080 even if a later binding
    /// uses 443.
    /// </summary>
    private static int getSitePort(int ID)
    {
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
            {
                int id = Convert.ToInt32(site.Id);

                if (id.Equals(ID))
                {
                    if (site.Bindings.Count > 0)
                    {
                        string[] arBindingInformation = site.Bindings[0].BindingInformation.ToString().Split(':');
                        if (arBindingInformation[1].Equals(string.Empty))
                        {
                            id = 80;
                            return id;
                        }
                        id = Convert.ToInt32(arBindingInformation[1]);
                        return id;
                    }
                    id = -1;
                    return id;
                }
            }
        }
        return -1;
    }

    public static List<string> GetSitePorts(string ID)
    {
        return getSitePorts(ID);
    }

    /// <summary>
    /// Compares the text form of the site ID exactly, so "01" does not match ID 1. Every binding
    /// adds one entry, empty port fields become "80", and duplicates are kept.
    /// </summary>
    private static List<string> getSitePorts(string ID)
    {
        var ret = new List<string>();
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                if (site.Id.ToString().Equals(ID))
                    foreach (Binding x in site.Bindings)
                    {
                        var arBindingInformation = x.BindingInformation.ToString().Split(':');
                        if (arBindingInformation[1].Equals(string.Empty))
                            ret.Add("80");
                        else
                            ret.Add(arBindingInformation[1]);
                    }
        }
        return ret;
    }

    public static int GetSitePort(string siteName)
    {
        return getSitePort(siteName);
    }

    /// <summary>
    /// Uses the first binding of the first site whose name matches ignoring case; an empty port
    /// field gives 80 and no matching site -1.
    /// </summary>
    private static int getSitePort(string siteName)
    {
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                if (site.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase))
                {
                    Binding x = site.Bindings[0];
                    var arBindingInformation = x.BindingInformation.ToString().Split(':');
                    if (arBindingInformation[1].Equals(string.Empty))
                        return 80;
                    return Convert.ToInt32(arBindingInformation[1]);
                }
        }

        return -1;
    }

    public static List<string> GetSitePorts(int ID)
    {
        return getSitePorts(ID);
    }

    private static List<string> getSitePorts(int ID)
    {
        var ret = new List<string>();
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                if (Convert.ToInt32(site.Id).Equals(ID))
                    foreach (Binding x in site.Bindings)
                    {
                        var arBindingInformation = x.BindingInformation.ToString().Split(':');
                        if (arBindingInformation[1].Equals(string.Empty))
                            ret.Add("80");
                        else
                            ret.Add(arBindingInformation[1]);
                    }
        }
        return ret;
    }

    public static string GetSiteHostHeader(int ID)
    {
        return getSiteHostHeader(ID);
    }

    /// <summary>
    /// Returns the host field of the site's first binding when that binding has a non-empty port
    /// field; otherwise the loop goes on and the result is an empty string. Example: "*:443:portal"
    /// gives "portal", "*:80:" gives "".
    /// </summary>
    private static string getSiteHostHeader(int ID)
    {
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                if (site.Id.Equals(ID))
                {
                    var arBindingInformation = site.Bindings[0].BindingInformation.ToString().Split(':');
                    string protocol=site.Bindings[0].Protocol.ToString();
                    if (!arBindingInformation[1].Equals(string.Empty))
                        return arBindingInformation[2];
                }
        }

        return string.Empty;
    }

    public static bool GetPropertyValue(int ID, string sVdir, string prop)
    {
        return getPropertyValue(GetSiteName(ID), sVdir, prop);
    }

    /// <summary>
    /// Queries applicationHost.config at location "site/vdir" for the Windows authentication
    /// provider entry whose value equals prop, and reports whether the value read equals prop. Only
    /// the first application whose path matches is consulted; an unknown path gives false.
    /// </summary>
    private static bool getPropertyValue(string sSiteName, string sVdir, string prop)
    {
        using (ServerManager mgr = new ServerManager())
        {
            Site site = mgr.Sites[sSiteName];
            foreach (Application y in site.Applications)
                if (y.Path == "/" + sVdir)
                    return ((ConfigurationElement)mgr.GetApplicationHostConfiguration().GetSection("system.webServer/security/authentication/windowsAuthentication/providers/add [@value='" + prop + "']", site.Name + "/" + sVdir))["value"].ToString().Equals(prop);
        }

        return false;
    }

    /// <summary>
    /// Sets overrideMode Allow on the chosen section in applicationHost.config and commits at once,
    /// so lower configuration levels may then set that section. A section that cannot be read is
    /// treated as absent and nothing is committed. Any other failure goes through the usual retry
    /// and rethrow.
    /// </summary>
    public static void EnableAuthenticationOverride(OverrideType type, int retryCount = 0)
    {
        try
        {
            using (ServerManager mgr = new ServerManager())
            {
                Configuration config = mgr.GetApplicationHostConfiguration();
                ConfigurationSection section = null;
                try
                {
                    switch (type)
                    {
                        case OverrideType.Windows:
                            section = config.GetSection("system.webServer/security/authentication/windowsAuthentication");
                            break;
                        case OverrideType.Anonymous:
                            section = config.GetSection("system.webServer/security/authentication/anonymousAuthentication");
                            break;
                        case OverrideType.Forms:
                            section = config.GetSection("system.web/security/authentication/formsAuthentication");
                            break;
                        case OverrideType.AspNetImpersonation:
                            section = config.GetSection("system.web/identity");
                            break;
                    }
                }
                catch
                {
                    section = null;
                }

                if (section != null)
                {
                    // Committing here, in a manager of its own, puts the unlock on disk before
                    // most callers open the ServerManager they use for their own writes.
                    section.OverrideMode = OverrideMode.Allow;
                    mgr.CommitChanges();
                }
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to enable authentication override: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry setting EnableAuthenticationOverride: {0}", retryCount);
                EnableAuthenticationOverride(type, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, EnableAuthenticationOverride failed: {0}", exception.ToString());
                throw;
            }
        }
    }

    /// <summary>
    /// Counterpart of EnableAuthenticationOverride that writes overrideMode Deny. It has no retry,
    /// and a section that cannot be read leaves everything unchanged.
    /// </summary>
    public static void DenyAuthenticationOverride(OverrideType type)
    {
        using (ServerManager mgr = new ServerManager())
        {
            Configuration config = mgr.GetApplicationHostConfiguration();
            ConfigurationSection section = null;
            try
            {
                switch (type)
                {
                    case OverrideType.Windows:
                        section = config.GetSection("system.webServer/security/authentication/windowsAuthentication");
                        break;
                    case OverrideType.Anonymous:
                        section = config.GetSection("system.webServer/security/authentication/anonymousAuthentication");
                        break;
                    case OverrideType.Forms:
                        section = config.GetSection("system.webServer/security/authentication/formsAuthentication");
                        break;
                }
            }
            catch
            {
                section = null;
            }

            if (section != null)
            {
                section.OverrideMode = OverrideMode.Deny;
                mgr.CommitChanges();
            }
        }
    }

    public static void RemoveWindowsAuthenticationProvider(int ID, string VirtualDirectory, string ProviderName)
    {
        removeWindowsAuthenticationProvider(GetSiteName(ID), VirtualDirectory, ProviderName);
    }

    /// <summary>
    /// Removes one provider in two stages. First the matching add element is dropped from the
    /// providers collection in the application's configuration and committed; then each physical
    /// web.config of that application gets a remove element for the provider unless one is already
    /// there. Failures of the file stage are only logged, while failures of the first stage go to
    /// the retry logic, which repeats both stages.
    /// </summary>
    private static void removeWindowsAuthenticationProvider(string SiteName, string VirtualDirectory, string ProviderName, int retryCount = 0)
    {
        SC_Trace.Write("Add remove tag for: {0}, {1}", SiteName, ProviderName);
        try
        {
            using (ServerManager mgr = new ServerManager())
            {
                EnableAuthenticationOverride(OverrideType.Windows);
                Site site = mgr.Sites[SiteName];
                foreach (Application app in site.Applications)
                {
                    if (app.Path == "/" + VirtualDirectory)
                    {
                        ConfigurationSection section = app.GetWebConfiguration().GetSection("system.webServer/security/authentication/windowsAuthentication");

                        if (section != null)
                        {
                            var providers = ((ConfigurationElement)section).GetCollection("providers");
                            // FindElement compares the value attribute ignoring case, so "ntlm"
                            // removes an entry written as "NTLM".
                            ConfigurationElement element = FindElement(providers, "add", new[] { "value", ProviderName });
                            if (element != null)
                            {
                                providers.Remove(element);
                            }
                        }
                    }
                }

                // This commit writes the application's configuration before the file is loaded as
                // XML below, so the XML edit starts from the saved state and no later commit in
                // this method writes over it.
                mgr.CommitChanges();

                try
                {
                    //add remove element to the web.config (workaround for the <provider> tag that is added for inherited config)
                    foreach (Application app in site.Applications)
                    {
                        if (app.Path == "/" + VirtualDirectory)
                        {
                            // Every virtual directory of the matching application is visited, and
                            // a web.config in each physical path is edited on its own.
                            foreach (VirtualDirectory vdir in app.VirtualDirectories)
                            {
                                SC_Trace.Write("Checking vdir: {0}", vdir.Path);
                                string webConfigPath = Path.Combine(vdir.PhysicalPath, "web.config");

                                if (File.Exists(webConfigPath))
                                {
                                    XmlDocument webConfigXml = new XmlDocument();
                                    // With XmlResolver null, loading the file does not fetch
                                    // external DTDs or entities that it references.
                                    webConfigXml.XmlResolver = null;
                                    webConfigXml.Load(webConfigPath);
                                    // The path is relative to the document element, so it finds
                                    // providers only under system.webServer directly below the
                                    // root; a providers element inside a location element is not
                                    // found and the file is left alone.
                                    var providersNode = webConfigXml.DocumentElement.SelectSingleNode("system.webServer/security/authentication/windowsAuthentication/providers");
                                    // The XPath attribute test compares the value as exact,
                                    // case-sensitive text, unlike FindElement above.
                                    var removeProvider = providersNode?.SelectSingleNode("remove[@value='" + ProviderName + "']");

                                    if (removeProvider == null)
                                    {
                                        SC_Trace.Write("Remove node not found");
                                        if (providersNode == null)
                                        {
                                            SC_Trace.Write("No provider node found");
                                        }
                                        else
                                        {
                                            SC_Trace.Write("Adding new <remove> node");
                                            removeProvider = webConfigXml.CreateElement("remove");
                                            removeProvider.Attributes.Append(webConfigXml.CreateAttribute("value"));
                                            removeProvider.Attributes[0].Value = ProviderName;
                                            // The new remove element goes ahead of the existing
                                            // children, so it comes before any add entries in the
                                            // same providers list.
                                            if (providersNode.ChildNodes.Count > 0)
                                            {
                                                providersNode.InsertBefore(removeProvider, providersNode.ChildNodes[0]);
                                            }
                                            else
                                            {
                                                providersNode.AppendChild(removeProvider);
                                            }
                                            // The file is saved only when a node was added; a
                                            // remove element that already exists leaves the file
                                            // untouched.
                                            webConfigXml.Save(webConfigPath);
                                            SC_Trace.Write("Done adding new <remove> node");
                                        }
                                    }
                                    else
                                    {
                                        SC_Trace.Write("Remove node found");
                                    }
                                }
                                else
                                {
                                    SC_Trace.Write("No web.config found for vdir: {0}", VirtualDirectory);
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    SC_Trace.Write("Could not ensure <remove> tag: {0}", exception.ToString());
                }
            }

        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to remove windows authentication provider: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry removeWindowsAuthenticationProvider: {0}", retryCount);
                removeWindowsAuthenticationProvider(SiteName, VirtualDirectory, ProviderName, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, removeWindowsAuthenticationProvider failed: {0}", exception.ToString());
                throw;
            }
        }
    }

    /// <summary>
    /// Empties the providers collection of Windows authentication for the matching application and
    /// commits, even when no application matched.
    /// </summary>
    public static void ClearWindowsAuthProviders(int SiteID, string VirtualDirectory, int retryCount = 0)
    {
        SC_Trace.WriteIndent("Clear windows authentication providers for site ID: {0}", SiteID);
        SC_Trace.Write("Virtual Directory: {0}", VirtualDirectory);
        try
        {
            using (ServerManager mgr = new ServerManager())
            {
                EnableAuthenticationOverride(OverrideType.Windows);
                Site site = mgr.Sites[GetSiteName(SiteID)];

                foreach (Application app in site.Applications)
                    if (app.Path == "/" + VirtualDirectory)
                    {
                        ConfigurationSection section = app.GetWebConfiguration().GetSection("system.webServer/security/authentication/windowsAuthentication");

                        if (section != null)
                        {
                            ((ConfigurationElement)section).GetCollection("providers").Clear();
                            break;
                        }
                    }
                mgr.CommitChanges();
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to clear windows auth providers: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry ClearWindowsAuthProviders: {0}", retryCount);
                ClearWindowsAuthProviders(SiteID, VirtualDirectory, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, ClearWindowsAuthProviders failed: {0}", exception.ToString());
                throw;
            }
        }
    }

    public static void AddWindowsAuthenticationProvider(int ID, string VirtualDirectory, string ProviderName, bool Distributed)
    {
        addWindowsAuthenticationProvider(GetSiteName(ID), VirtualDirectory, ProviderName, Distributed);
    }

    public static void AddWindowsAuthenticationProvider(int ID, string VirtualDirectory, string ProviderName, bool Distributed, bool ignoreAuthMode)
    {
        addWindowsAuthenticationProvider(GetSiteName(ID), VirtualDirectory, ProviderName, Distributed, ignoreAuthMode);
    }

    private static void addWindowsAuthenticationProvider(string SiteName, string VirtualDirectory, string ProviderName, bool Distributed)
    {
        addWindowsAuthenticationProvider(SiteName, VirtualDirectory, ProviderName, Distributed, false);
    }

    /// <summary>
    /// Unless ignoreAuthMode is true, first runs SetAuth with bAnon false, which switches the
    /// application to Windows authentication with kernel mode and turns anonymous off. It then
    /// enables Windows authentication and appends an add entry for ProviderName when none with that
    /// value exists. New entries go after the existing providers. A retry repeats the SetAuth call
    /// as well.
    /// </summary>
    private static void addWindowsAuthenticationProvider(string SiteName, string VirtualDirectory, string ProviderName, bool Distributed, bool ignoreAuthMode, int retryCount = 0)
    {
        SC_Trace.WriteIndent("Adding windows authentication providers.");
        SC_Trace.Write("Site: {0}", SiteName);
        SC_Trace.Write("ProviderName: {0}", ProviderName);
        SC_Trace.Write("Ignore Auth: {0}", ignoreAuthMode);

        try
        {
            using (ServerManager mgr = new ServerManager())
            {
                if (!ignoreAuthMode)
                    SetAuth(GetSiteID(SiteName), VirtualDirectory, false);//call this first as changing the Authentication will wipe the settings we're about to set
                EnableAuthenticationOverride(OverrideType.Windows);
                Site site = mgr.Sites[SiteName];
                foreach (Application app in site.Applications)
                    if (app.Path == "/" + VirtualDirectory)
                    {
                        ConfigurationElement AuthSection = (ConfigurationElement)app.GetWebConfiguration().GetSection("system.webServer/security/authentication/windowsAuthentication");
                        // enabled is set here too, so with ignoreAuthMode true Windows
                        // authentication is still switched on, while anonymous and forms settings
                        // stay as they were.
                        AuthSection["enabled"] = true;
                        ConfigurationElementCollection providersCollection = AuthSection.GetCollection("providers");
                        // An existing entry with the same value, compared ignoring case, stays
                        // where it is, so repeating the call neither duplicates nor reorders the
                        // provider.
                        if (FindElement(providersCollection, "add", new[] { "value", ProviderName }) == null)
                        {
                            ConfigurationElement add = providersCollection.CreateElement("add");
                            add.SetAttributeValue("value", ProviderName);
                            providersCollection.Add(add);
                        }
                    }
                mgr.CommitChanges();
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to add windows authentication provider: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry addWindowsAuthenticationProvider: {0}", retryCount);
                addWindowsAuthenticationProvider(SiteName, VirtualDirectory, ProviderName, Distributed, ignoreAuthMode, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, addWindowsAuthenticationProvider failed: {0}", exception.ToString());
                throw;
            }
        }
        SC_Trace.WriteUnindent("Finished adding windows authentication providers.");
    }

    /// <summary>
    /// Turns off both Windows and anonymous authentication at the site root application only; child
    /// applications and the providers collections are not touched. The name match uses the site
    /// collection indexer.
    /// </summary>
    public static void RemoveAllAuthenticationProviders(string siteName, int retryCount = 0)
    {
        SC_Trace.WriteIndent("Remove all authentication providers for site: {0}", siteName);
        try
        {
            using (var serverManager = new ServerManager())
            {
                foreach (Application app in serverManager.Sites[siteName].Applications)
                {
                    if (app.Path == "/") //at the site level
                    {
                        var config = app.GetWebConfiguration();
                        ConfigurationSection wAuthSection = config.GetSection("system.webServer/security/authentication/windowsAuthentication");
                        ((ConfigurationElement)wAuthSection)["enabled"] = false;

                        ConfigurationSection section = config.GetSection("system.webServer/security/authentication/anonymousAuthentication");
                        ((ConfigurationElement)section)["enabled"] = false;
                        break;
                    }
                }

                serverManager.CommitChanges();
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to RemoveAllAuthenticationProviders: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry RemoveAllAuthenticationProviders: {0}", retryCount);
                RemoveAllAuthenticationProviders(siteName, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, RemoveAllAuthenticationProviders failed: {0}", exception.ToString());
                throw;
            }
        }
        SC_Trace.WriteUnindent("Finished removing all authentication providers.");
    }

    /// <summary>
    /// Returns the first element with the given tag whose attributes match every pair in keyValues,
    /// which alternates attribute names and expected values. Example: {"value", "Negotiate"}
    /// matches &lt;add value="negotiate"/&gt;, since tags and values compare ignoring case. A
    /// missing attribute compares as null and fails unless the expected value is null. An odd
    /// number of keyValues reads past the end and throws IndexOutOfRangeException.
    /// </summary>
    private static ConfigurationElement FindElement(ConfigurationElementCollection collection, string elementTagName, params string[] keyValues)
    {
        foreach (ConfigurationElement element in collection)
        {
            if (string.Equals(element.ElementTagName, elementTagName, StringComparison.OrdinalIgnoreCase))
            {
                bool matches = true;
                for (int i = 0; i < keyValues.Length; i += 2)
                {
                    object o = element.GetAttributeValue(keyValues[i]);
                    string value = null;
                    if (o != null)
                    {
                        value = o.ToString();
                    }
                    if (!string.Equals(value, keyValues[i + 1], StringComparison.OrdinalIgnoreCase))
                    {
                        matches = false;
                        break;
                    }
                }
                if (matches)
                {
                    return element;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Collects every element with the given tag in collection order, returning null instead of an
    /// empty list when there are none.
    /// </summary>
    private static ArrayList FindElement(ConfigurationElementCollection collection, string elementTagName)
    {
        ArrayList retList = new ArrayList();
        bool found = false;
        foreach (ConfigurationElement element in collection)
        {
            if (string.Equals(element.ElementTagName, elementTagName, StringComparison.OrdinalIgnoreCase))
            {
                found = true;
                retList.Add(element);
            }
        }

        if (found)
        {
            return retList;
        }
        return null;
    }

    public static string GetAuthenticationProvider(string SiteName, string VirtualDirectory)
    {
        return getAuthenticationProvider(SiteName, VirtualDirectory);
    }

    public static string GetAuthenticationProvider(int SiteID, string VirtualDirectory)
    {
        return getAuthenticationProvider(GetSiteName(SiteID), VirtualDirectory);
    }

    /// <summary>
    /// Joins the value of each provider add entry with commas, in collection order, only while
    /// Windows authentication is enabled; disabled authentication or no matching application gives
    /// "". Example: providers Negotiate then NTLM give "Negotiate,NTLM". bool.Parse on enabled
    /// throws for unexpected text, and that is not caught.
    /// </summary>
    private static string getAuthenticationProvider(string SiteName, string VirtualDirectory)
    {
        var retVal = "";

        using (ServerManager mgr = new ServerManager())
        {
            foreach (Application app in mgr.Sites[SiteName].Applications)
                if (app.Path == "/" + VirtualDirectory)
                {
                    ConfigurationSection section = app.GetWebConfiguration().GetSection("system.webServer/security/authentication/windowsAuthentication");

                    if (bool.Parse(((ConfigurationElement)section)["enabled"].ToString()))
                    {
                        ArrayList parsedProvidersCollection = FindElement(((ConfigurationElement)section).GetCollection("providers"), "add");

                        if (parsedProvidersCollection != null)
                        {
                            foreach (ConfigurationElement providerKey in parsedProvidersCollection)
                            {
                                if (retVal.Length == 0)
                                    retVal += providerKey.GetAttributeValue("value");
                                else
                                    retVal += "," + providerKey.GetAttributeValue("value");
                            }
                        }
                    }
                }
        }
        return retVal;
    }

    public static bool DeleteSite(int ID)
    {
        return deleteSite(ID);
    }

    /// <summary>
    /// Removes the first site with the given ID and commits at once, returning before the loop
    /// would go on over the changed collection. Any exception is rethrown wrapped in a new
    /// Exception with the same message and the original as inner exception. An unknown ID gives
    /// false.
    /// </summary>
    private static bool deleteSite(int ID)
    {
        try
        {
            using (var mgr = new ServerManager())
            {
                foreach (Site x in mgr.Sites)
                    if (x.Id == ID)
                    {
                        mgr.Sites.Remove(x);
                        mgr.CommitChanges();
                        return true;
                    }
            }
        }
        catch (Exception exp)
        {
            throw new Exception(exp.Message, exp);
        }
        return false;
    }

    public static void CreateSite(string siteName, string sPath, int iPort)
    {
        createSite(siteName, sPath, iPort);
    }

    /// <summary>
    /// Adds the site and commits, then in a second ServerManager turns anonymous authentication off
    /// and Windows authentication on for it. The second manager loads configuration after the first
    /// commit, so it sees the new site. A retry repeats both steps, including Sites.Add.
    /// </summary>
    private static void createSite(string siteName, string sPath, int iPort, int retryCount = 0)
    {
        SC_Trace.WriteIndent("Start Create site: {0}", siteName);
        SC_Trace.Write("siteName: {0}", siteName);
        SC_Trace.Write("Path: {0}", sPath);
        SC_Trace.Write("Port: {0}", iPort);
        try
        {
            // The ArgumentNullException is thrown inside the try, so it is caught by the retry
            // handler, repeated three times with one-second pauses and only then rethrown.
            if (string.IsNullOrEmpty(siteName))
                throw new ArgumentNullException("siteName", "CreateWebSite: siteName is null or empty.");
            using (var serverManager = new ServerManager())
            {
                // Sites.Add creates the site with an http binding on iPort and sPath as its
                // physical path.
                serverManager.Sites.Add(siteName, sPath, iPort);
                serverManager.CommitChanges();
            }

            using (var mgr = new ServerManager())
            {
                SC_Trace.Write("Set authentication.");
                Configuration config = mgr.GetApplicationHostConfiguration();
                // Reading the sections from applicationHost.config with siteName as location path
                // stores these settings in a location element there, not in the site's own
                // web.config.
                ConfigurationSection anonSection = config.GetSection("system.webServer/security/authentication/anonymousAuthentication", siteName);
                anonSection["enabled"] = false;
                ConfigurationSection winSection = config.GetSection("system.webServer/security/authentication/windowsAuthentication", siteName);
                winSection["enabled"] = true;
                mgr.CommitChanges();
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to creating site: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry createSite: {0}", retryCount);
                createSite(siteName, sPath, iPort, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, createSite failed: {0}", exception.ToString());
                throw;
            }
        }
        SC_Trace.WriteUnindent("End Create site: {0}", siteName);
    }

    public static bool IsSiteAnonomousAuth(string sSite)
    {
        return isSiteAnonomousAuth(sSite);
    }

    /// <summary>
    /// True only when the site root application has anonymous authentication on and Windows
    /// authentication off. Both checks find the site ID by name ignoring case, and an unknown name
    /// passes -1 on to them.
    /// </summary>
    private static bool isSiteAnonomousAuth(string sSite)
    {
        var retVal = false;
        using (var mgr = new ServerManager())
        {
            var Anon = GetAuthAnonomous(GetSiteID(sSite), "");
            var Win = GetWinAuth(GetSiteID(sSite), "");

            retVal = (Anon && !Win);
        }
        return retVal;
    }

    /// <summary>
    /// Adds or updates a mimeMap entry in the server-wide staticContent section of
    /// applicationHost.config. An entry is found when its first attribute equals sMimeExt as exact
    /// text, so ".JSON" and ".json" count as different. When RootSectionGroup cannot be read, the
    /// method returns with no change and no error; there is no retry.
    /// </summary>
    public static void SetServerMimeType(string sMimeExt, string sMimeVal)
    {
        using (var mgr = new ServerManager())
        {
            Configuration config = mgr.GetApplicationHostConfiguration();
            if (config != null)
            {
                try
                {
                    var delegate_ = config.RootSectionGroup; //Fix for null object reference.
                }
                catch
                {
                    return; //This part of a bug fix to resolve UNI-467. If Microsoft figure it out, this if-block can be removed.
                }
                ConfigurationSection mimeMapSection = config.GetSection("system.webServer/staticContent");
                if (mimeMapSection != null)
                {
                    // GetCollection without a name returns the section's default collection, which
                    // holds the mimeMap entries.
                    ConfigurationElementCollection mimeMapCollection = ((ConfigurationElement)mimeMapSection).GetCollection();
                    ConfigurationElement mimeMapElement = null;
                    foreach (ConfigurationElement e in mimeMapCollection)
                    {
                        var attr = ((ConfigurationElement)e).Attributes[0];
                        if (((attr.Value).ToString() == sMimeExt))
                        {
                            mimeMapElement = e;
                            break;
                        }
                    }

                    // A new entry is appended; an existing one has both attributes rewritten, so
                    // its MIME type is replaced by sMimeVal.
                    if (mimeMapElement == null)
                    {
                        mimeMapElement = mimeMapCollection.CreateElement("mimeMap");
                        mimeMapElement["fileExtension"] = sMimeExt;
                        mimeMapElement["mimeType"] = sMimeVal;
                        mimeMapCollection.Add(mimeMapElement);
                    }
                    else
                    {
                        mimeMapElement["fileExtension"] = sMimeExt;
                        mimeMapElement["mimeType"] = sMimeVal;
                    }

                    mgr.CommitChanges();
                }
            }
        }
    }

    /// <summary>
    /// Same add-or-update as SetServerMimeType, but against the configuration of sSite and with the
    /// retry logic. A configuration whose RootSectionGroup cannot be read ends the method quietly.
    /// </summary>
    public static void SetMimeType(string sSite, string sMimeExt, string sMimeVal, int retryCount = 0)
    {
        try
        {
            SC_Trace.Write("Start SetMimeType");
            using (var mgr = new ServerManager())
            {
                Configuration config = mgr.GetWebConfiguration(sSite);
                if (config != null)
                {
                    try
                    {
                        var delegate_ = config.RootSectionGroup; //Fix for null object reference.
                    }
                    catch
                    {
                        SC_Trace.Write("RootSectionGroup not found, cancel SetMimeType");
                        return; //This part of a bug fix to resolve UNI-467. If Microsoft figure it out, this if-block can be removed.
                    }
                    ConfigurationSection mimeMapSection = config.GetSection("system.webServer/staticContent");
                    if (mimeMapSection != null)
                    {
                        SC_Trace.Write("Found staticContentSection");
                        ConfigurationElementCollection mimeMapCollection = ((ConfigurationElement)mimeMapSection).GetCollection();
                        ConfigurationElement mimeMapElement = null;
                        foreach (ConfigurationElement e in mimeMapCollection)
                        {
                            var attr = ((ConfigurationElement)e).Attributes[0];
                            if (((attr.Value).ToString() == sMimeExt))
                            {
                                mimeMapElement = e;
                                break;
                            }
                        }

                        if (mimeMapElement == null)
                        {
                            SC_Trace.Write("Found existing mimeMapElement, updating");
                            mimeMapElement = mimeMapCollection.CreateElement("mimeMap");
                            mimeMapElement["fileExtension"] = sMimeExt;
                            mimeMapElement["mimeType"] = sMimeVal;
                            mimeMapCollection.Add(mimeMapElement);
                        }
                        else
                        {
                            SC_Trace.Write("No existing mimeMapElement found");
                            mimeMapElement["fileExtension"] = sMimeExt;
                            mimeMapElement["mimeType"] = sMimeVal;
                        }

                        mgr.CommitChanges();
                        SC_Trace.Write("End SetMimeType");
                    }
                }
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to Set Mime Type: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry: {0}", retryCount);
                SetMimeType(sSite, sMimeExt, sMimeVal, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, Set Mime Type failed: {0}", exception.ToString());
                throw;
            }
        }
    }

    public static void AddHostHeader(int siteID, string sProtocol, string sHeader, int port)
    {
        addHostHeader(siteID, sProtocol, sHeader, port);
    }

    /// <summary>
    /// Appends a "*:port:header" binding with the given protocol to the site with siteID; existing
    /// bindings stay. Example: sHeader "portal", port 443 and sProtocol "https" add "*:443:portal"
    /// with no certificate attached. An unknown ID still commits, with nothing changed.
    /// </summary>
    private static void addHostHeader(int siteID, string sProtocol, string sHeader, int port)
    {
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                if (site.Id.Equals(siteID))
                {
                    var bin = GetBindingInfo(sHeader, port);
                    site.Bindings.Add(bin.info, sProtocol);
                }
            mgr.CommitChanges();
        }
    }

    public static void RemoveHostHeader(int siteID, string sHeader)
    {
        removeHostHeader(siteID, sHeader);
    }

    /// <summary>
    /// Removes each binding of the site whose host field equals sHeader ignoring case. The loop
    /// runs from the last index down, so removing an item does not shift bindings still to be
    /// checked. An empty sHeader removes every binding with no host name, such as "*:80:".
    /// </summary>
    private static void removeHostHeader(int siteID, string sHeader)
    {
        using (ServerManager mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                if (site.Id.Equals(siteID))
                    for (int i = site.Bindings.Count - 1; i >= 0; i--)
                    {
                        Binding binding = site.Bindings[i];
                        var arBindingInformation = binding.BindingInformation.Split(':');
                        if (arBindingInformation[2].Equals(sHeader, StringComparison.OrdinalIgnoreCase))
                            site.Bindings.Remove(binding);
                    }
            mgr.CommitChanges();
        }
    }

    public static void SetAppPoolUser(string sPool, string sUser, string sPass)
    {
        setAppPoolUser(sPool, sUser, sPass);
    }

    /// <summary>
    /// Switches each pool whose name matches ignoring case to a SpecificUser identity with the
    /// given name and password. A null or empty password returns at once with no change and no
    /// error, so no user is set without a password here.
    /// </summary>
    private static void setAppPoolUser(string sPool, string sUser, string sPass, int retryCount = 0)
    {
        SC_Trace.Write("Setting AppPool user.");
        SC_Trace.Write("AppPool: {0}", sPool);
        SC_Trace.Write("User: {0}", sUser);
        
        try
        {
            if ((string.IsNullOrEmpty(sPass)))
                return;
            var appPools = new List<string>();
            using (var mgr = new ServerManager())
            {
                foreach (ApplicationPool appPool in mgr.ApplicationPools)
                    if (appPool.Name.Equals(sPool, StringComparison.OrdinalIgnoreCase))
                    {
                        appPool.ProcessModel.IdentityType = ProcessModelIdentityType.SpecificUser;
                        appPool.ProcessModel.UserName = sUser;
                        appPool.ProcessModel.Password = sPass;
                    }
                mgr.CommitChanges();
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to set the app pool user: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry: {0}", retryCount);
                setAppPoolUser(sPool, sUser, sPass, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, set app pool user failed: {0}", exception.ToString());
                throw;
            }
        }
        SC_Trace.Write("Done setting app pool user.");
    }

    public static void SetAppPoolUserNTAuth(string sPool)
    {
        setAppPoolUserNTAuth(sPool);
    }

    /// <summary>
    /// Sets the identity of each matching pool to NetworkService; the stored user name and password
    /// stay as they were.
    /// </summary>
    private static void setAppPoolUserNTAuth(string sPool)
    {
        var appPools = new List<string>();
        using (var mgr = new ServerManager())
        {
            foreach (ApplicationPool appPool in mgr.ApplicationPools)
                if (appPool.Name.Equals(sPool, StringComparison.OrdinalIgnoreCase))
                {
                    appPool.ProcessModel.IdentityType = ProcessModelIdentityType.NetworkService;
                }
            mgr.CommitChanges();
        }
    }

    public static void CreateAppPool(string sAppPool)
    {
        createAppPool(sAppPool);
    }

    /// <summary>
    /// Creates the pool when it does not exist, then sets its pipeline to Classic in a second
    /// ServerManager. That manager loads configuration after the first commit, so it finds the pool
    /// whether it was just added or already existed, and an existing pool is switched to Classic as
    /// well.
    /// </summary>
    private static void createAppPool(string sAppPool, int retryCount = 0)
    {
        SC_Trace.Write("Create app pool: {0}", sAppPool);
        try
        {
            if (!AppPoolsExists(sAppPool))
            {
                using (var mgr = new ServerManager())
                {
                    mgr.ApplicationPools.Add(sAppPool);
                    mgr.CommitChanges();
                }
            }
            using (var mgr2 = new ServerManager())
            {
                mgr2.ApplicationPools[sAppPool].ManagedPipelineMode = ManagedPipelineMode.Classic;
                mgr2.CommitChanges();
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to create app pool: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry: {0}", retryCount);
                createAppPool(sAppPool, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, create app pool  failed: {0}", exception.ToString());
                throw;
            }
        }

    }

    public static bool IsAppPoolPipelineModeClassic(string sAppPool)
    {
        return isAppPoolPipelineModeClassic(sAppPool);
    }

    /// <summary>
    /// A pool that does not exist gives false, the same as one in Integrated mode.
    /// </summary>
    private static bool isAppPoolPipelineModeClassic(string sAppPool)
    {
        if (AppPoolsExists(sAppPool))
        {
            using (var mgr = new ServerManager())
            {
                if (mgr.ApplicationPools[sAppPool].ManagedPipelineMode.Equals(ManagedPipelineMode.Classic))
                    return true;
                else
                    return false;
            }
        }
        else
            return false;
    }

    /// <summary>
    /// Sets managedRuntimeVersion on an existing pool, with version written as given, for example
    /// "v4.0"; a pool that does not exist is skipped without a trace.
    /// </summary>
    public static void SetAppPoolNetFramework(string appPoolName, string version, int retryCount = 0)
    {
        try
        {
            if (AppPoolsExists(appPoolName))
            {
                using (var mgr = new ServerManager())
                {
                    mgr.ApplicationPools[appPoolName].ManagedRuntimeVersion = version;
                    mgr.CommitChanges();
                }
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to SetAppPoolNetFramework: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry: {0}", retryCount);
                SetAppPoolNetFramework(appPoolName, version, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached. SetAppPoolNetFramework failed: {0}", exception.ToString());
                throw;
            }
        }
    }

    /// <summary>
    /// Returns null for a pool that does not exist, which differs from any version text a real pool
    /// reports.
    /// </summary>
    public static string GetAppPoolNetFrameworkVersion(string appPoolName)
    {
        if (AppPoolsExists(appPoolName))
        {
            using (var mgr = new ServerManager())
            {
                return mgr.ApplicationPools[appPoolName].ManagedRuntimeVersion;
            }
        }
        else
        {
            return null;
        }
    }

    public static void SetAppPoolPipelineMode(string sAppPool, WebFunctions.PipelineMode mode)
    {
        setAppPoolPipelineMode(sAppPool, mode);
    }

    /// <summary>
    /// Maps the WebFunctions.PipelineMode value onto the IIS enum. A value other than Classic or
    /// Integrated leaves the mode unchanged, and the commit still runs.
    /// </summary>
    private static void setAppPoolPipelineMode(string sAppPool, WebFunctions.PipelineMode mode, int retryCount = 0)
    {
        SC_Trace.Write("sAppPool: {0}", sAppPool);
        SC_Trace.Write("mode: {0}", mode.ToString());
        try
        {
            if (AppPoolsExists(sAppPool))
            {
                SC_Trace.Write("Found app pool.");
                using (var mgr = new ServerManager())
                {
                    ApplicationPool ap = mgr.ApplicationPools[sAppPool];
                    switch (mode)
                    {
                        case WebFunctions.PipelineMode.Classic:
                            ap.ManagedPipelineMode = ManagedPipelineMode.Classic;
                            break;
                        case WebFunctions.PipelineMode.Integrated:
                            ap.ManagedPipelineMode = ManagedPipelineMode.Integrated;
                            break;
                    }
                    SC_Trace.Write("Done.");
                    mgr.CommitChanges();
                }
            }
            else
            {
                SC_Trace.Write("App pool does not exist.");
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to SetAppPoolPipelineMode: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry: {0}", retryCount);
                setAppPoolPipelineMode(sAppPool, mode, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, SetAppPoolPipelineMode failed: {0}", exception.ToString());
                throw;
            }
        }

    }

    /// <summary>
    /// Turns loadUserProfile on for an existing pool; a pool that does not exist is only logged.
    /// </summary>
    public static void SetUserProfile(string sAppPool, int retryCount = 0)
    {
        try
        {
            SC_Trace.Write("sAppPool: {0}", sAppPool);
            if (AppPoolsExists(sAppPool))
            {
                SC_Trace.Write("Found app pool.");
                using (var mgr = new ServerManager())
                {
                    ApplicationPool ap = mgr.ApplicationPools[sAppPool];
                    ap.ProcessModel.LoadUserProfile = true;
                    SC_Trace.Write("Done.");
                    mgr.CommitChanges();
                }
            }
            else
            {
                SC_Trace.Write("App pool does not exist.");
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to SetUserProfile: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry: {0}", retryCount);
                SetUserProfile(sAppPool, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, SetUserProfile failed: {0}", exception.ToString());
                throw;
            }
        }

    }

    /// <summary>
    /// Reads customHeaders of system.webServer/httpProtocol at site level when vdir is empty, or at
    /// "/" + vdir otherwise. A name keeps its first value; a later entry with the same name,
    /// compared case-sensitively by the dictionary, is dropped.
    /// </summary>
    public static Dictionary<string, string> GetHeaders(int sID, string vdir)
    {
        using (var mgr = new ServerManager())
        {
            Configuration config;
            var retVal = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(vdir))
                config = mgr.GetWebConfiguration(getSiteName(sID));
            else
                config = mgr.GetWebConfiguration(getSiteName(sID), "/" + vdir);

            ConfigurationSection customHeadersSection = config.GetSection("system.webServer/httpProtocol");
            foreach (ConfigurationElement e in ((ConfigurationElement)customHeadersSection).GetCollection("customHeaders"))
            {
                string Name = (e["name"]).ToString();
                string Value = (e["value"]).ToString();
                if (!retVal.ContainsKey(Name))
                    retVal.Add(Name, Value);
            }
            return retVal;
        }
    }

    /// <summary>
    /// Writes the clientCache settings at site level when folder is empty, or at "/" + folder
    /// otherwise. sID must parse as an integer, or Convert.ToInt32 throws FormatException.
    /// </summary>
    public static void SetHttpExpires(string sID, string value, string folder)
    {
        using (var mgr = new ServerManager())
        {
            Configuration config;
            if (string.IsNullOrEmpty(folder))
                config = mgr.GetWebConfiguration(getSiteName(Convert.ToInt32(sID)));
            else
                config = mgr.GetWebConfiguration(getSiteName(Convert.ToInt32(sID)), "/" + folder);
            // GetChildElement reads the clientCache child of staticContent at the chosen level, so
            // the values apply from that path down.
            var cc = ((ConfigurationElement)config.GetSection("system.webServer/staticContent")).GetChildElement("clientCache");
            cc["cacheControlMode"] = 2; //use maxage
            cc["cacheControlMaxAge"] = new TimeSpan(7, 0, 0, 0); //7 Days

            mgr.CommitChanges();
        }
    }
    /// <summary>
    ///     should not be used, used HttpExpires instead
    /// </summary>
    /// <param name="sID"></param>
    /// <param name="headerName"></param>
    /// <param name="headerValue"></param>
    public static void AddHeader(string sID, string headerName, string headerValue)
    {
        // Appends a new add entry to customHeaders at site level without looking for an entry with
        // the same name.
        using (var mgr = new ServerManager())
        {
            ConfigurationSection customHeadersSection =
                mgr.GetWebConfiguration(getSiteName(Convert.ToInt32(sID))).GetSection("system.webServer/httpProtocol");
            ConfigurationElementCollection customHeadersCollection =
                ((ConfigurationElement)customHeadersSection).GetCollection("customHeaders");

            ConfigurationElement addCustomHeader = customHeadersCollection.CreateElement("add");
            addCustomHeader["name"] = headerName;
            addCustomHeader["value"] = headerValue;
            customHeadersCollection.Add(addCustomHeader);
            mgr.CommitChanges();
        }
    }

    /// <summary>
    /// Same as the site-level overload, but at "/" + vDir; an empty vDir gives "/", the site root.
    /// </summary>
    public static void AddHeader(string sID, string headerName, string headerValue, string vDir)
    {
        using (var mgr = new ServerManager())
        {
            ConfigurationSection customHeadersSection =
                mgr.GetWebConfiguration(getSiteName(Convert.ToInt32(sID)), "/" + vDir)
                    .GetSection("system.webServer/httpProtocol");
            ConfigurationElementCollection customHeadersCollection =
                ((ConfigurationElement)customHeadersSection).GetCollection("customHeaders");

            ConfigurationElement addCustomHeader = customHeadersCollection.CreateElement("add");
            addCustomHeader["name"] = headerName;
            addCustomHeader["value"] = headerValue;
            customHeadersCollection.Add(addCustomHeader);
            mgr.CommitChanges();
        }
    }


    /// <summary>
    /// Case-insensitive name check over GetHeaders, reading at site level when vdir is empty.
    /// </summary>
    public static bool HeaderExists(int sID, string headerName, string vdir)
    {
        foreach (KeyValuePair<string, string> y in GetHeaders(sID, vdir))
            if (y.Key.Equals(headerName, StringComparison.OrdinalIgnoreCase))
                return true;
        return false;
    }

    public static void CreateAppPool(string sAppPool, string sUser, string sPass)
    {
        createAppPool(sAppPool, sUser, sPass);
    }

    /// <summary>
    /// Creates and sets up the pool in one commit: Classic pipeline and a SpecificUser identity
    /// with the given credentials. A pool that already exists is left entirely unchanged, so its
    /// identity is not updated, and nothing is retried in that case.
    /// </summary>
    private static void createAppPool(string sAppPool, string sUser, string sPass, int retryCount = 0)
    {
        if (!AppPoolsExists(sAppPool))
        {
            try
            {
                using (var mgr = new ServerManager())
                {
                    ApplicationPoolCollection pools = mgr.ApplicationPools;
                    pools.Add(sAppPool);
                    ApplicationPool pool = pools[sAppPool];
                    pool.ManagedPipelineMode = ManagedPipelineMode.Classic;
                    pool.ProcessModel.IdentityType = ProcessModelIdentityType.SpecificUser;
                    pool.ProcessModel.UserName = sUser;
                    pool.ProcessModel.Password = sPass;
                    mgr.CommitChanges();
                }
            }
            catch (Exception exception)
            {
                SC_Trace.Write("Exception found when attempting to CreateAppPool: {0}", exception.Message);
                if (retryCount < MaxRetry)
                {
                    retryCount++;
                    Thread.Sleep(1000);
                    SC_Trace.Write("Retry: {0}", retryCount);
                    createAppPool(sAppPool, sUser, sPass, retryCount);
                }
                else
                {
                    SC_Trace.Write("Max retry attempts reached, CreateAppPool failed: {0}", exception.ToString());
                    throw;
                }
            }
        }
    }

    public static string GetAppPoolUser(string sAppPool)
    {
        return getAppPoolUser(sAppPool);
    }

    /// <summary>
    /// Returns the stored user name of the matching pool whatever its identity type; a pool that
    /// does not exist gives an empty string.
    /// </summary>
    private static string getAppPoolUser(string sAppPool)
    {
        SC_Trace.Write("Get app pool user for: {0}", sAppPool);
        if (AppPoolsExists(sAppPool))
        {
            var mgr = new ServerManager();
            foreach (ApplicationPool x in mgr.ApplicationPools)
                if (x.Name.Equals(sAppPool, StringComparison.OrdinalIgnoreCase))
                {
                    var retVal = x.ProcessModel.UserName;
                    SC_Trace.Write("App pool user: {0}", retVal);
                    return retVal;
                }
        }
        return string.Empty;
    }

    public static string GetAppPoolUser(string sAppPool, out string sUserSid)
    {
        return getAppPoolUser(sAppPool, out sUserSid);
    }

    /// <summary>
    /// Also returns the account SID as text: from Permissions.GetSid for SpecificUser, the
    /// well-known SIDs S-1-5-20 and S-1-5-19 for NetworkService and LocalService, and the
    /// LocalSystem SID S-1-5-18 for every other identity type, ApplicationPoolIdentity included.
    /// The returned name is the pool's stored user name in all cases; sUserSid stays empty for a
    /// pool that does not exist.
    /// </summary>
    private static string getAppPoolUser(string sAppPool, out string sUserSid)
    {
        sUserSid = string.Empty;
        if (AppPoolsExists(sAppPool))
        {
            using (var mgr = new ServerManager())
            {
                SecurityIdentifier oSid;
                foreach (ApplicationPool x in mgr.ApplicationPools)
                    if (x.Name.Equals(sAppPool, StringComparison.OrdinalIgnoreCase))
                    {
                        switch (x.ProcessModel.IdentityType)
                        {
                            case ProcessModelIdentityType.SpecificUser:
                                sUserSid = Permissions.GetSid(x.ProcessModel.UserName);
                                return x.ProcessModel.UserName;
                            case ProcessModelIdentityType.NetworkService:
                                oSid = new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null);
                                break;
                            case ProcessModelIdentityType.LocalService:
                                oSid = new SecurityIdentifier(WellKnownSidType.LocalServiceSid, null);
                                break;
                            default:
                                oSid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                                break;
                        }
                        sUserSid = oSid.ToString();
                        return x.ProcessModel.UserName;
                    }
            }
        }
        return string.Empty;
    }

    public static void DeleteAppPool(string sAppPool)
    {
        deleteAppPool(sAppPool);
    }

    /// <summary>
    /// Removes the pool only when the name check finds it, so an unknown name is a silent no-op.
    /// </summary>
    private static void deleteAppPool(string sAppPool)
    {
        if (AppPoolsExists(sAppPool))
        {
            using (var mgr = new ServerManager())
            {
                ApplicationPoolCollection pools = mgr.ApplicationPools;
                pools.Remove(pools[sAppPool]);
                mgr.CommitChanges();
            }
        }
    }

    public static void CreateAppPoolNTAuth(string sAppPool)
    {
        createAppPoolNTAuth(sAppPool);
    }

    /// <summary>
    /// Only a pool that does not yet exist is created and switched to NetworkService; an existing
    /// pool keeps its identity.
    /// </summary>
    private static void createAppPoolNTAuth(string sAppPool)
    {
        if (!AppPoolsExists(sAppPool))
        {
            using (var mgr = new ServerManager())
            {
                mgr.ApplicationPools.Add(sAppPool);
                mgr.CommitChanges();
            }
            SetAppPoolUserNTAuth(sAppPool);
        }
    }

    public static void CreateApplicationDirectory(int ID, string vDir, string sPath)
    {
        createApplicationDirectory(ID, vDir, sPath);
    }

    //Add to the root virtual directory
    private static void createApplicationDirectory(int ID, string vDir, string sPath)
    {
        // Creates an application for each level of vDir that does not exist yet, all pointing at
        // sPath. Example: vDir "a/b" adds "/a" and "/a/b" when absent. Existence is checked
        // through a separate ServerManager that sees only committed applications, and all
        // additions here are committed together at the end.
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
            {
                var currentPath = string.Empty;

                if (Convert.ToInt32(site.Id).Equals(ID))
                {
                    // Empty entries are removed, so leading, trailing or doubled slashes add no
                    // levels: "/a//b/" gives "a" and "b".
                    string[] directories = vDir.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

                    for (int iCounter = 0; iCounter < directories.Length; iCounter++)
                    {
                        string sApp = directories[iCounter];
                        currentPath = currentPath + "/" + sApp;

                        // Substring(1) drops the leading slash because ApplicationDirectoryExists
                        // adds its own.
                        if (!ApplicationDirectoryExists(ID, currentPath.Substring(1)))
                            site.Applications.Add(currentPath, sPath);
                    }
                }
            }
            mgr.CommitChanges();
        }
    }

    public static void DeleteApplicationDirectory(int ID, string vDir)
    {
        deleteApplicationDirectory(ID, vDir);
    }

    /// <summary>
    /// Removes the application at "/" + vDir from the site with ID when it exists; an unknown ID or
    /// path still commits, with nothing changed.
    /// </summary>
    private static void deleteApplicationDirectory(int ID, string vDir)
    {
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
            {
                var currentPath = string.Empty;

                if (Convert.ToInt32(site.Id).Equals(ID))
                    if (ApplicationDirectoryExists(ID, vDir))
                    {
                        Application todelete = site.Applications["/" + vDir];
                        site.Applications.Remove(todelete);
                        break;
                    }
            }
            mgr.CommitChanges();
        }
    }

    public static bool ApplicationDirectoryExists(int ID, string vDir)
    {
        return applicationDirectoryExists(ID, vDir);
    }

    private static bool applicationDirectoryExists(int ID, string vDir)
    {
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                if (Convert.ToInt32(site.Id).Equals(ID))
                {
                    // A null result from the application indexer means there is no application at
                    // that path.
                    if (site.Applications["/" + vDir] == null)
                        return false;
                    return true;
                }
        }
        return false;
    }

    public static void SetSitePort(int ID, string header, int port)
    {
        setSitePort(ID, header, port);
    }

    /// <summary>
    /// With a header, replaces each binding whose host equals it, ignoring case, with
    /// "*:port:header" on the same protocol and commits after each replacement; the downward loop
    /// keeps the new binding, appended at the end, out of the remaining steps. With an empty
    /// header, the first binding is rewritten to "*:port:" and put back at position 0. Example:
    /// port 8080 with an empty header turns a first binding "*:80:" into "*:8080:".
    /// </summary>
    private static void setSitePort(int ID, string header, int port)
    {
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                if (site.Id.Equals(ID))
                {
                    if (!header.Equals(string.Empty))
                    {
                        for (int i = site.Bindings.Count - 1; i >= 0; i--)
                        {
                            Binding binding = site.Bindings[i];
                            var arBindingInformation = binding.BindingInformation.ToString().Split(':');
                            if (arBindingInformation[2].Equals(header, StringComparison.OrdinalIgnoreCase))
                            {
                                // GetBindingInfo always uses "*" as the address, so a binding on a
                                // specific IP moves to all addresses.
                                var bind = GetBindingInfo(header, port);
                                site.Bindings.Remove(binding);
                                site.Bindings.Add(bind.info, binding.Protocol);
                                mgr.CommitChanges();
                            }
                        }
                    }
                    else
                    {
                        // The new binding string is "*:port:", so the first binding loses any
                        // specific address and any host name it had.
                        var bind = GetBindingInfo(header, port);
                        //Modifying an existing binding will corrupt the site.
                        //So it's necessary to modify te first binding (default one).
                        var firstBinding = site.Bindings[0];
                        firstBinding.Protocol = site.Bindings[0].Protocol;
                        firstBinding.BindingInformation = bind.info;
                        site.Bindings.Remove(site.Bindings[0]);

                        mgr.CommitChanges();
                        //Really important to have both changes to site object and ServerManager object, but it's the ServerMangers object that gets saved so...
                        if (mgr.Sites[site.Name].Bindings.Count > 0)
                            mgr.Sites[site.Name].Bindings.AddAt(0, firstBinding);
                        else
                            mgr.Sites[site.Name].Bindings.Add(bind.info, firstBinding.Protocol);

                        // The first commit saved the removal; this second one saves the binding
                        // put back at index 0.
                        mgr.CommitChanges();
                    }
                }
        }
    }

    /// <summary>
    /// An empty vDir sets the pool as the site's application default; any other vDir assigns it to
    /// that single application.
    /// </summary>
    public static void SetAppPoolId(int id, string vDir, string sAppPool)
    {
        if (string.IsNullOrEmpty(vDir))
            SetAppPool(id, sAppPool);
        else
            SetAppPool(id, vDir, sAppPool);
    }

    /// <summary>
    /// Brings vDir to a leading slash with forward slashes, then assigns sAppPool to each
    /// application of the site whose path equals it. Example: "app\sub" becomes "/app/sub". The
    /// pool is neither created nor checked here, unlike the site-level overload.
    /// </summary>
    private static void SetAppPool(int id, string vDir, string sAppPool, int retryCount = 0)
    {
        try
        {
            vDir = (!vDir.StartsWith("/")) ? "/" + vDir : vDir;
            vDir = vDir.Replace(@"\", "/");

            SC_Trace.Write("Set application pool for site {0}{1} to {2}", id, vDir, sAppPool);
            using (var mgr = new ServerManager())
            {
                foreach (Site site in mgr.Sites)
                    if (site.Id == id)
                    {
                        SC_Trace.Write("Found site");
                        foreach (Application app in site.Applications)
                        {
                            // The path comparison is exact and case-sensitive.
                            if (app.Path.Equals(vDir))
                            {
                                SC_Trace.Write("Found application, current application pool: {0}", app.ApplicationPoolName);
                                app.ApplicationPoolName = sAppPool;
                            }
                        }
                    }

                mgr.CommitChanges();
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to associate app pool to site: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry: {0}", retryCount);
                SetAppPool(id, vDir, sAppPool, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, app pool set failed: {0}", exception.ToString());
                throw;
            }
        }
    }

    /// <summary>
    /// Creates the pool when it is missing, in the same ServerManager so the pool and the
    /// assignment are committed together, and sets it as the site's applicationDefaults pool, which
    /// applies to applications that name no pool of their own.
    /// </summary>
    private static void SetAppPool(int ID, string sAppPool, int retryCount = 0)
    {
        try
        {
            using (var mgr = new ServerManager())
            {
                // AppPoolsExists reads through its own ServerManager, so it sees only committed
                // pools.
                if (!AppPoolsExists(sAppPool))
                {
                    mgr.ApplicationPools.Add(sAppPool);
                }
                foreach (Site site in mgr.Sites)
                    if (site.Id == ID)
                    {
                        site.ApplicationDefaults.ApplicationPoolName = sAppPool;
                    }
                mgr.CommitChanges();
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to associate app pool to site: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry: {0}", retryCount);
                SetAppPool(ID, sAppPool, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, app pool set failed: {0}", exception.ToString());
                throw;
            }
        }
    }


    public static string GetAppPool(int ID)
    {
        return getAppPool(ID, "");
    }

    public static string GetAppPool(int ID, string vDir)
    {
        return getAppPool(ID, vDir);
    }

    /// <summary>
    /// An empty vDir reads the root application "/"; an unknown path gives a null application, and
    /// reading its pool name then throws NullReferenceException. An unknown ID returns an empty
    /// string.
    /// </summary>
    private static string getAppPool(int ID, string vDir)
    {
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                if (site.Id == ID)
                {
                    return site.Applications["/" + vDir].ApplicationPoolName;
                }
        }
        return string.Empty;
    }

    /// <summary>
    /// Checks site.Applications for "/" + dir after turning backslashes into slashes, so "a\b" and
    /// "a/b" test the same path.
    /// </summary>
    public static bool VirtualDirectoryExists(int ID, string dir)
    {
        dir = dir.Replace('\\', '/');
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                if (site.Id == ID)
                {
                    if (site.Applications["/" + dir] == null)
                        return false;
                    return true;
                }
        }
        return false;
    }

    /// <summary>
    /// Creates one application per backslash-separated segment, all using sWebFileDir. On
    /// InvalidOperationException, removes a root virtual directory of the same path and tries again.
    /// Each such retry uses up an attempt, and the exception is rethrown once none are left.
    /// </summary>
    public static bool CreateVirtualDirectory(int ID, string sWebFileDir, string sWebVirtualName, int retryCount = 0)
    {
        SC_Trace.Write("Starting to create new web app: {0}", sWebVirtualName);
        // Declared outside the try so the InvalidOperationException handler can pass on the path
        // reached when the error happened. Example: "a\b" failing while adding the second level
        // passes "/a/b".
        string effectivePaths = string.Empty;

        try
        {
            // Only backslashes separate levels here; a forward slash stays inside a segment's
            // name.
            string[] paths = sWebVirtualName.Split('\\');

            using (var mgr = new ServerManager())
            {
                foreach (Site site in mgr.Sites)
                {
                    if (site.Id == ID)
                    {
                        for (int i = 0; i < paths.Length; i++)
                        {
                            effectivePaths += "/" + paths[i];

                            // Levels that already exist are left alone; only missing ones are
                            // added, all with sWebFileDir as physical path.
                            if (site.Applications[effectivePaths] == null)
                            {
                                site.Applications.Add(effectivePaths, sWebFileDir);
                            }
                        }

                        mgr.CommitChanges();
                        // true comes back only after a matching site was found and committed; an
                        // unknown ID falls through to the final false.
                        return true;
                    }
                }
            }
        }
        catch (InvalidOperationException ex)
        {
            SC_Trace.Write("The following exception was thrown while trying to add the web app. Exception: {0}", ex.Message);
            // With the count already at MaxRetry the InvalidOperationException is rethrown at
            // once, without removing anything.
            if (retryCount >= MaxRetry)
                throw;
            SC_Trace.Write("Removing the virtual directory before trying to create the web application");
            // RemoveVirtualDirectory swallows its own errors, so a failed removal still leads into
            // the retry.
            RemoveVirtualDirectory(ID, effectivePaths);

            SC_Trace.Write("Retry to create the {0} web app.", sWebVirtualName);
            // This branch retries at once, without the one-second pause that the general handler
            // uses.
            return CreateVirtualDirectory(ID, sWebFileDir, sWebVirtualName, retryCount + 1);
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to Create virtual directory: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry: {0}", retryCount);
                CreateVirtualDirectory(ID, sWebFileDir, sWebVirtualName, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, create virtual directory failed: {0}", exception.ToString());
                throw;
            }
        }
        SC_Trace.Write("Done creating web app.");
        return false;
    }

    /// <summary>
    /// Removes a virtual directory whose path equals vDirPath from the root application "/" of the
    /// site; only the root application's virtual directories are searched. Exceptions are logged
    /// and give false, as does a path that is not found.
    /// </summary>
    private static bool RemoveVirtualDirectory(int siteID, string vDirPath)
    {
        SC_Trace.Write("Start removing vdir from site.");
        SC_Trace.Write("Site ID: {0}", siteID);
        SC_Trace.Write("Virtual Directory Path: {0}", vDirPath);
        var retVal = false;

        try
        {
            using (var mgr = new ServerManager())
            {
                foreach (var site in mgr.Sites)
                {
                    if (site.Id == siteID)
                    {
                        SC_Trace.Write("Site found.");
                        var index = -1;
                        foreach (var VD in site.Applications["/"].VirtualDirectories)
                        {
                            // Exact, case-sensitive comparison with the root application's virtual
                            // directory paths.
                            if (VD.Path == vDirPath)
                            {
                                index = site.Applications["/"].VirtualDirectories.IndexOf(VD);
                                SC_Trace.Write("Vdir found at index {0}.");
                                break;
                            }
                        }

                        if (index > -1)
                        {
                            SC_Trace.Write("Removing vdir");
                            // The index is found in the loop and used after it, so the collection
                            // is not changed while it is being enumerated.
                            site.Applications["/"].VirtualDirectories.RemoveAt(index);
                            mgr.CommitChanges();
                            retVal = true;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            SC_Trace.Write("Could not remove the vdir from the site. Excpetion: {0}",  ex.Message);
        }

        SC_Trace.Write("Done removing the vdir from the site. Result: {0}", retVal);
        return retVal;
    }

    public static bool GetAccessSSL(int ID, string dir)
    {
        return getAccessSSL(ID, dir);
    }

    /// <summary>
    /// Reads sslFlags from the access section at site level for an empty dir, otherwise at
    /// application "/" + dir, and tests through AinB whether the Ssl flag bits are all set. An
    /// unknown dir gives a null application and throws.
    /// </summary>
    public static bool getAccessSSL(int ID, string dir)
    {
        using (var mgr = new ServerManager())
        {
            Configuration config;
            if (string.IsNullOrEmpty(dir))
                config = mgr.Sites[GetSiteName(ID)].GetWebConfiguration();
            else
                config = mgr.Sites[GetSiteName(ID)].Applications["/" + dir].GetWebConfiguration();
            var section = (AccessSection) config.GetSection(AccessSection.SectionName, typeof(AccessSection));
            var flgs = (EnumAccessShowFlags) section.SslFlags;
            if (AinB(EnumAccessShowFlags.Ssl, (EnumAccessShowFlags) section.SslFlags))
                return true;
        }

        return false;
    }

    public static bool GetAccessSSL128(int ID, string dir)
    {
        return getAccessSSL128(ID, dir);
    }

    /// <summary>
    /// Same lookup as getAccessSSL, testing the Ssl128 bits.
    /// </summary>
    public static bool getAccessSSL128(int ID, string dir)
    {
        using (var mgr = new ServerManager())
        {
            Configuration config;
            if (string.IsNullOrEmpty(dir))
                config = mgr.Sites[GetSiteName(ID)].GetWebConfiguration();
            else
                config = mgr.Sites[GetSiteName(ID)].Applications["/" + dir].GetWebConfiguration();
            var section = (AccessSection) config.GetSection(AccessSection.SectionName, typeof(AccessSection));
            var flgs = (EnumAccessShowFlags) section.SslFlags;
            if (AinB(EnumAccessShowFlags.Ssl128, (EnumAccessShowFlags) section.SslFlags))
                return true;
        }

        return false;
    }

    public static bool GetAccessSSLNegotiateCert(int ID, string dir)
    {
        return getAccessSSLNegotiateCert(ID, dir);
    }

    /// <summary>
    /// Same lookup as getAccessSSL, testing the SslNegotiateCert bits.
    /// </summary>
    public static bool getAccessSSLNegotiateCert(int ID, string dir)
    {
        using (var mgr = new ServerManager())
        {
            Configuration config;
            if (string.IsNullOrEmpty(dir))
                config = mgr.Sites[GetSiteName(ID)].GetWebConfiguration();
            else
                config = mgr.Sites[GetSiteName(ID)].Applications["/" + dir].GetWebConfiguration();
            var section = (AccessSection) config.GetSection(AccessSection.SectionName, typeof(AccessSection));
            var flgs = (EnumAccessShowFlags) section.SslFlags;
            if (AinB(EnumAccessShowFlags.SslNegotiateCert, (EnumAccessShowFlags) section.SslFlags))
                return true;
        }

        return false;
    }

    public static bool GetAccessSSLRequireCert(int ID, string dir)
    {
        return getAccessSSLRequireCert(ID, dir);
    }

    /// <summary>
    /// Same lookup as getAccessSSL, testing the SslRequireCert bits.
    /// </summary>
    public static bool getAccessSSLRequireCert(int ID, string dir)
    {
        using (var mgr = new ServerManager())
        {
            Configuration config;
            if (string.IsNullOrEmpty(dir))
                config = mgr.Sites[GetSiteName(ID)].GetWebConfiguration();
            else
                config = mgr.Sites[GetSiteName(ID)].Applications["/" + dir].GetWebConfiguration();
            var section = (AccessSection) config.GetSection(AccessSection.SectionName, typeof(AccessSection));
            var flgs = (EnumAccessShowFlags) section.SslFlags;
            if (AinB(EnumAccessShowFlags.SslRequireCert, (EnumAccessShowFlags) section.SslFlags))
                return true;
        }

        return false;
    }

    /// <summary>
    /// True when every bit of A is also set in B; the type test holds whenever both values come
    /// from the same enum. Example: with A = Ssl and B = Ssl | SslNegotiateCert, A &amp; B is Ssl
    /// and the result is true; with B = SslNegotiateCert alone, and distinct flag bits, it is
    /// false.
    /// </summary>
    private static bool AinB(EnumAccessShowFlags A, EnumAccessShowFlags B)
    {
        return A.GetType() == B.GetType() && (A & B) == A;
    }

    /// <summary>
    /// Returns the expanded physical path of the application's root virtual directory, but only
    /// when that folder exists; otherwise, and for an unknown site or application, an empty string.
    /// Example: a stored "%SystemDrive%\inetpub\wwwroot" is expanded before the existence check.
    /// </summary>
    public static string GetPath(int iSiteID, string vDir)
    {
        var retVal = string.Empty;
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                if (site.Id == iSiteID)
                {
                    Application app = site.Applications["/" + vDir];
                    if (app != null)
                    {
                        foreach (VirtualDirectory vd in app.VirtualDirectories)
                        {
                            if (vd.Path.Equals("/")) //root vDir path, the path we care about
                            {
                                try
                                {
                                    // An expansion error or a folder missing on disk is passed
                                    // over, and the loop goes on to the next virtual directory.
                                    string path = Environment.ExpandEnvironmentVariables(@vd.PhysicalPath);
                                    if (Directory.Exists(path))
                                    {
                                        return path;
                                    }
                                }
                                catch { } //eat exceptions, probably #Variable# that is not defined
                            }
                        }
                    }
                }
        }
        return retVal;
    }

    /// <summary>
    /// Sets the physical path of the first virtual directory listed for the application at "/" +
    /// vDir, but only if sPath exists. A missing folder throws DirectoryNotFoundException, which is
    /// wrapped, retried three times with pauses and then rethrown. An unknown site or application
    /// ends quietly with no change.
    /// </summary>
    public static void SetPath(int iSiteID, string vDir, string sPath, int retryCount = 0)
    {
        SC_Trace.Write("Set physical path of vdir: {0} to path {1}", vDir, sPath);
        try
        {
            // Backslashes become slashes so "a\b" finds application "/a/b"; a retry receives the
            // changed value, which gives the same result.
            vDir = vDir.Replace('\\', '/');

            using (var mgr = new ServerManager())
            {
                SC_Trace.Write("Site count: {0}", mgr.Sites);
                foreach (Site site in mgr.Sites)
                    if (site.Id == iSiteID)
                    {
                        SC_Trace.Write("Found site: {0}", iSiteID);
                        SC_Trace.Write("Looping through {0} applications", site.Applications.Count);
                        foreach (Application app in site.Applications)
                        {
                            SC_Trace.Write("Looping through {0} VirtualDirectories", app.VirtualDirectories.Count);
                            foreach (VirtualDirectory virtualDirectory in app.VirtualDirectories)
                            {
                                SC_Trace.Write("Checking vDir: {0}", virtualDirectory.PhysicalPath);
                                SC_Trace.Write("Path: {0}", app.Path);

                                if (app.Path.Equals("/" + vDir))
                                {
                                    SC_Trace.Write("Using path.");
                                    try
                                    {
                                        if (Directory.Exists(sPath))
                                        {
                                            SC_Trace.Write("Setting path, old: {0}, new: {1}", virtualDirectory.PhysicalPath, sPath);
                                            virtualDirectory.PhysicalPath = sPath;

                                            mgr.CommitChanges();
                                            SC_Trace.Write("Done.");
                                            // Returning right after the commit means only the
                                            // first virtual directory enumerated for the matching
                                            // application is changed.
                                            return;
                                        }
                                        else
                                        {
                                            SC_Trace.Write("Could not find directory: {0}", sPath);
                                            throw new DirectoryNotFoundException(sPath);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        SC_Trace.Write("Execption: {0}", e.ToString());
                                        // Any error is rewrapped as a plain Exception, which the
                                        // outer handler then treats like any other failure and
                                        // retries.
                                        throw new Exception(e.Message, e);
                                    }
                                }
                            }
                        }
                    }
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to Set Path: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry setting SetPath: {0}", retryCount);
                SetPath(iSiteID, vDir, sPath, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, Set Path failed: {0}", exception.ToString());
                throw;
            }
        }
        SC_Trace.Write("Done setting physical path of vdir: {0} to path {1}", vDir, sPath);
    }

    /// <summary>
    /// Recycles the worker processes of the named pool at once; no configuration is changed, so no
    /// commit follows.
    /// </summary>
    public static void RecycleApplicationPool(string appPoolName)
    {
        using (var mgr = new ServerManager())
        {
            mgr.ApplicationPools[appPoolName].Recycle();
        }
    }

    public static void SetDefaultPage(int SiteID, string VirtualDirectory, string PageName)
    {
        setDefaultPage(SiteID, VirtualDirectory, PageName);
    }

    /// <summary>
    /// Puts PageName at the top of the defaultDocument file list for the matching application and
    /// enables default documents. Position 0 gives it first priority, since IIS tries the listed
    /// files in order. Any exception is swallowed, so a failed insert leaves no trace and no error.
    /// </summary>
    private static void setDefaultPage(int SiteID, string VirtualDirectory, string PageName)
    {
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                if (site.Id == SiteID)
                {
                    var siteName = GetSiteName(SiteID);
                    foreach (Application app in site.Applications)
                        if (app.Path.Equals("/" + VirtualDirectory))
                            try
                            {
                                ConfigurationSection section = mgr.GetWebConfiguration(siteName, app.Path).GetSection("system.webServer/defaultDocument");
                                section["enabled"] = true;
                                ConfigurationElementCollection filesCollection = ((ConfigurationElement)section).GetCollection("files");
                                ConfigurationElement addElement = filesCollection.CreateElement("add");
                                addElement["value"] = PageName;
                                filesCollection.AddAt(0, addElement);
                                mgr.CommitChanges();
                            }
                            catch
                            {
                            }
                }
        }
    }

    public static bool IsSsl(int iSiteID)
    {
        var issslBndngRtrn = false;
        var directoryEntry = new DirectoryEntry("IIS://localhost/W3SVC/" + iSiteID);
        SC_Trace.Write("Check if site id {0} is SSL", iSiteID);
        if (directoryEntry.Properties["SSLCertHash"].Count > 0)
        {
            SC_Trace.Write("Site has associated SSL Certificate.");
            if (directoryEntry.Properties["SecureBindings"].Count > 0)
            {
                SC_Trace.Write("Site has at least one SSL (https) binding.");
                issslBndngRtrn = true;
            }
        }
        SC_Trace.Write("Site is SSL: {0}", issslBndngRtrn);
        return issslBndngRtrn;
    }

    /// <summary>
    /// Lists application paths of the named site without leading or trailing slashes; the root
    /// application trims to an empty string and is left out. Example: "/a/b" is listed as "a/b".
    /// Only the first site whose name matches ignoring case is used.
    /// </summary>
    public static ArrayList GetVirtualDirs(string siteName)
    {
        var retVal = new ArrayList();
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
                if (site.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase))
                {
                    SC_Trace.Write("Site match: {0}", site.Name);
                    foreach (Application app in site.Applications)
                    {
                        var val = app.Path.Trim('/').Trim();
                        if (!string.IsNullOrEmpty(val))
                            retVal.Add(val);
                    }
                    break;
                }
                else
                {
                    SC_Trace.Write("Site does not match: {0}", site.Name);
                }
        }
        return retVal;
    }

    /// <summary>
    /// Gives the named site an https binding with the certificate whose thumbprint is
    /// certThumbprint in LocalMachine. Nothing happens when the first https binding already carries
    /// that thumbprint. Otherwise the first https binding is removed and its binding string reused,
    /// or a new "*:port:host" string is built; the binding is added with the certificate hash in
    /// the MY store and the site's sslFlags set to None in one commit. Every error is logged and
    /// swallowed.
    /// </summary>
    public static void CreateSSLBinding(string siteName, string certThumbprint, string siteUrl, int port)
    {
        try
        {
            // -1 asks GetOpenPort for a free port. GetOpenPort also returns -1 when the site
            // already has an https binding, and then that binding's string replaces the default
            // built from port, so -1 never reaches IIS.
            if (port == -1) //Try to set port to a positive value if that value is not given
                port = GetOpenPort(siteName);

            SC_Trace.Write("Bind {0} with {1}", siteName, certThumbprint);
            // GetCertificateHash gives the first https binding's hash as uppercase hex, and the
            // comparison ignores case, so a lowercase thumbprint still matches.
            string formattedHash = GetCertificateHash(siteName);
            if (!string.IsNullOrEmpty(formattedHash) && formattedHash.Equals(certThumbprint, StringComparison.OrdinalIgnoreCase))
            {
                // return because the site already has the correct certificate
                SC_Trace.Write("Site SSL binding already set to {0}, skipping binding.", certThumbprint);
                return;
            }
            SC_Trace.Write("Binding does not already exist");

            using (ServerManager mgr = new ServerManager())
            {
                foreach (Site site in mgr.Sites)
                {
                    SC_Trace.Write("Checking site: {0}", site.Name);
                    if (site.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase))
                    {
                        SC_Trace.Write("Found site match");
                        // A thumbprint that is not found gives null, and reading Subject then
                        // throws; the outer catch logs it and no binding changes.
                        X509Certificate2 newCertificate = Certificates.FindCertificate(certThumbprint, StoreLocation.LocalMachine);
                        SC_Trace.Write("Found cert: {0}", newCertificate.Subject);

                        Binding oldBinding = null;
                        
                        foreach (Binding currentBinding in site.Bindings)
                        {
                            SC_Trace.Write("Checking binding: {0}", currentBinding.BindingInformation);
                            //We only alter https bindings
                            if (currentBinding.Protocol == "https")
                            {
                                //There can only be one https binding
                                oldBinding = currentBinding;
                                break;
                            }
                            else
                            {
                                SC_Trace.Write("Binding not HTTPS");
                            }
                        }
                        // The host part is empty when siteUrl equals the machine name ignoring
                        // case, so the binding answers for any host. Example: port 443 with
                        // siteUrl "portal.corp.local" gives "*:443:portal.corp.local", and with
                        // the machine name gives "*:443:".
                        string bindingInformation = string.Format("*:{0}:", port);
                        if (!siteUrl.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                        {
                            bindingInformation = string.Format("*:{0}:{1}", port, siteUrl);
                        }

                        if (oldBinding != null)
                        {
                            //if there was already an https binding, re-use that info (ip, port:hostname)
                            bindingInformation = oldBinding.BindingInformation;
                            //and remove it
                            site.Bindings.Remove(oldBinding);
                            SC_Trace.Write("Old binding removed");
                        }

                        //if this is not the first binding on the site, these statements are required for it to apply correctly
                        //Extract the new certificates hashcode (the important one)
                        site.Bindings.Add(bindingInformation, newCertificate.GetCertHash(), "MY");

                        //Set SSL Setting to none - using an SSL site without this setting is recommended
                        var section = mgr.GetApplicationHostConfiguration().GetSection("system.webServer/security/access", siteName);
                        section["sslFlags"] = "None";

                        // The removal, the new binding and the sslFlags change are all written in
                        // this one commit.
                        mgr.CommitChanges();
                        SC_Trace.Write("Binding created");
                        break;
                    }
                    else
                    {
                        SC_Trace.Write($"Site name does not match");
                    }
                }
            }
        }
        catch (Exception exception)
        {
            // if setting the binding fails then we still want to continue, the user will still be able to browse to the site
            // but the browser will show a cert error
            SC_Trace.Write("Could not create/update SSL binding: {0}", exception.ToString());
        }

        SC_Trace.Write("Done creating binding");
    }

    /// <summary>
    /// Picks a port for a new binding. Returns -1 when the site already has an https binding.
    /// Otherwise it gathers the ports of all bindings on all sites plus reservedPorts, then returns
    /// 443 for ssl or 80 when free, else the lowest free port from 4444 for ssl or 81, up to 4999,
    /// and -100 when all are taken. Example: ssl with 443 and 4444 in use gives 4445.
    /// </summary>
    public static int GetOpenPort(string siteName, bool ssl = true, List<int> reservedPorts = null)
    {
        SC_Trace.Write($"Try to get open ssl port for site: {siteName}");

        if (SSLBindingExists(siteName))
        {
            //Don't need to do anything
            return -1;
        }

        var usedPorts = new List<int>();
        //Lock current ports by checking which ports other sites use
        using (var mgr = new ServerManager())
        {
            foreach (var site in mgr.Sites)
            {
                SC_Trace.Write($"Checking site: {site.Name}");
                foreach (var bind in site.Bindings)
                {
                    //Make sure that there is a port in the binding and that it's a valid number, but also convert it in the same step
                    try
                    {
                        int portNumber;
                        // Index 1 is the port field. A binding string without a colon throws
                        // IndexOutOfRangeException, caught below, and a field such as "*" fails
                        // TryParse and is passed over.
                        if (int.TryParse(bind.BindingInformation.Split(':')[1], out portNumber))
                        {
                            usedPorts.Add(portNumber);
                        }
                    }
                    catch
                    {

                        //Continue, probably just an empty string with no port
                    }
                }
            }
        }
        
        SC_Trace.Write($"Found {usedPorts.Count} ports bound to other sites");
        if(reservedPorts != null)
        {
            usedPorts.AddRange(reservedPorts);
        }

        if (ssl)
        {
            if (!usedPorts.Contains(443))
            {
                SC_Trace.Write("443 port is not bound, using port");
                //We can use the ssl port directly
                return 443;
            }
        }
        else
        {
            if (!usedPorts.Contains(80))
            {
                SC_Trace.Write("80 port is not bound, using port");
                return 80;
            }
        }

        var start = ssl ? 4444 : 81;
        SC_Trace.Write("443|80 port is bound to other site, start loop to find open port");
        //Otherwise find a different ssl port
        int attempt = start;
        // The bound is exclusive, so 4999 is the highest port tried.
        for (int i = attempt; i < 5000; i++)
        {
            if (!usedPorts.Contains(i))
            {
                SC_Trace.Write("Found open port to use: {0}", i);
                return i;
            }
        }
        SC_Trace.Write("Could not find any open ports to use");
        return -100;
    }

    /// <summary>
    /// True when the named site, matched ignoring case, has a binding whose protocol is exactly
    /// "https".
    /// </summary>
    public static bool SSLBindingExists(string siteName)
    {
        using (ServerManager mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
            {
                SC_Trace.Write("Checking site: {0}", site.Name);
                if (site.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (Binding currentBinding in site.Bindings)
                    {
                        if (currentBinding.Protocol == "https")
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Thumbprint of the first https binding of the named site, as hex without dashes, or null when
    /// there is none. BitConverter.ToString gives uppercase pairs such as "AB-01", which become
    /// "AB01".
    /// </summary>
    public static string GetCertificateHash(string siteName)
    {
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
            {
                SC_Trace.Write($"Checking site: {site.Name}");
                if (site.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase))
                {                    
                    foreach (Binding currentBinding in site.Bindings)
                    {
                        if (currentBinding.Protocol == "https")
                        {
                            return (BitConverter.ToString(currentBinding.CertificateHash).Replace("-", string.Empty));
                        }
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Same matching as GetBindngForSiteUrl, returning the thumbprint of the matched binding
    /// instead of the binding, or null.
    /// </summary>
    public static string GetCertificateHashForBinding(string siteName, string url)
    {
        Uri testUri = new Uri(url);
        var alternateUriString = url.Replace(testUri.Host, testUri.Host.Split('.')[0]);
        SC_Trace.Write($"Sitename: {siteName}");
        SC_Trace.Write($"url: {url}");
        SC_Trace.Write($"alternateUriString: {alternateUriString}");
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
            {
                SC_Trace.Write($"Checking site: {site.Name}");
                if (site.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var binding in site.Bindings)
                    {
                        var bindingInformation = string.Empty;
                        try
                        {
                            bindingInformation = getUrlFromBinding(binding);
                            var bindingInformationUri = new Uri(bindingInformation);
                            var portlessBindingHeader = bindingInformation.Replace(bindingInformationUri.Port.ToString(), string.Empty).Trim(':');
                            
                            SC_Trace.Write($"Checking: {bindingInformation}");
                            SC_Trace.Write($"Checking (no port): {portlessBindingHeader}");
                            // Bindings without a certificate throw here and the catch skips them,
                            // so only certificate bindings can supply a thumbprint.
                            var certHash = BitConverter.ToString(binding.CertificateHash).Replace("-", string.Empty);

                            var fullTestUriString = GetFullUrl(certHash, bindingInformation);
                            var fullTestUriPortless = GetFullUrl(certHash, portlessBindingHeader);

                            SC_Trace.Write($"fullTestUri: {fullTestUriString}");
                            SC_Trace.Write($"fullTestUriPortless: {fullTestUriPortless}");

                            if (string.Equals(bindingInformation, url, StringComparison.OrdinalIgnoreCase) 
                                || string.Equals(bindingInformation, alternateUriString, StringComparison.OrdinalIgnoreCase) 
                                || string.Equals(portlessBindingHeader, url, StringComparison.OrdinalIgnoreCase)
                                || string.Equals(portlessBindingHeader, alternateUriString, StringComparison.OrdinalIgnoreCase)
                                || string.Equals(fullTestUriString, alternateUriString, StringComparison.OrdinalIgnoreCase)
                                || string.Equals(fullTestUriPortless, alternateUriString, StringComparison.OrdinalIgnoreCase))
                            {
                                SC_Trace.Write("Thumbprint returned: {0}", certHash);
                                return certHash;
                            }
                        }
                        catch (Exception)
                        {
                            SC_Trace.Write($"Could not get a thumbrint for binding: {bindingInformation}");
                        }
                    }
                }
            }
        }
        SC_Trace.Write("Could not find any thumbrints. Returning null.");
        return null;
    }

    /// <summary>
    /// URL of the first https binding of the named site, built by getUrlFromBinding, or an empty
    /// string.
    /// </summary>
    public static string GetSSLURL(string siteName)
    {
        SC_Trace.Write("Get SSL URL");
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
            {
                SC_Trace.Write($"Checking site: {site.Name}");
                if (site.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase))
                {
                    SC_Trace.Write("Found site, checking bindings");                   
                    foreach (var binding in site.Bindings)
                    {
                        if (binding.Protocol == "https")
                        {
                            return getUrlFromBinding(binding);
                        }
                    }
                }
            }
        }
        SC_Trace.Write("No SSL URL Found");
        return string.Empty;
    }

    public static string GetSiteUID(string siteName)
    {
        SC_Trace.Write("Get Site UID");
        using (var mgr = new ServerManager())
        {
            foreach (Site site in mgr.Sites)
            {
                SC_Trace.Write($"Checking site: {site.Name}");
                if (site.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase))
                {
                    SC_Trace.Write("Found site");
                    return string.Empty;
                }
            }
        }
        SC_Trace.Write("No Site UID Found");
        return string.Empty;
    }



    /// <summary>
    /// Returns the ASP.NET authentication mode of one application as a name. The attribute may come
    /// back as a number, which the switch maps: "0" to None, "1" to Windows, "3" to Forms; any
    /// other text, including a name already in word form, is returned unchanged. Failures and an
    /// application that is not found all give "None".
    /// </summary>
    public static string GetAuthTypeSingle(string siteName, string vdir)
    {
        SC_Trace.Write("Start GetAuthTypeSingle");
        SC_Trace.Write("siteName: {0}", siteName);
        SC_Trace.Write("vdir: {0}", vdir);
        
        try
        {
            using (var mgr = new ServerManager())
            {
                foreach (Application app in mgr.Sites[siteName].Applications)
                    if (app.Path == "/" + vdir)
                    {
                        Configuration config = app.GetWebConfiguration();
                        try
                        {
                            // The mode attribute is read as an object and turned into text, so a
                            // boxed enum value becomes its digits.
                            string v = ((ConfigurationElement) config.GetSection("system.web/authentication"))["mode"].ToString();
                            SC_Trace.Write("Found auth: {0}", v);
                            switch (v)
                            {

                                case "0":
                                    v = "None";
                                    break;
                                case @"1":
                                    v = "Windows";
                                    break;
                                case @"3":
                                    v = "Forms";
                                    break;
                            }
                            SC_Trace.Write("Found auth: {0}", v);
                            return v;

                        }
                        catch(Exception ex)
                        {
                            SC_Trace.Write("Unable to get auth: {0}", ex.ToString());
                        }
                        
                    }
            }

        }
        catch (Exception ex)
        {
            SC_Trace.Write("Exception getting auth type: {0}", ex.ToString());
        }

        SC_Trace.Write("No auth found");
        return@"None";
    }

    public static string GetNormalizedUrl(string siteUrl, string sitename)
    {
        SC_Trace.Write("Get normalized URL");
        Regex regex = new Regex("(:80$)|(:443$)");
        SC_Trace.Write("siteUrl: {0}", siteUrl);
        SC_Trace.Write("sitename: {0}", sitename);
        
        if (siteNameExists(sitename))
        {
            SC_Trace.Write("Check for wildcard ssl cert");
            if (siteUrl.StartsWith("https"))
            {
                SC_Trace.Write("Site is SSL");
                try
                {
                    
                    var thumbprint = GetCertificateHashForBinding(sitename, siteUrl);
                    if (thumbprint != null)
                    {
                        SC_Trace.Write("Cert hash found for site: {0}", thumbprint);

                        siteUrl = GetFullUrl(thumbprint, siteUrl);
                        SC_Trace.Write("New site url: {0}", siteUrl);
                    }
                    else
                    {
                        SC_Trace.Write($"No cert hash found for ssl site: {sitename}");
                    }
                }
                catch (Exception ex)
                {
                    SC_Trace.Write("Exception getting normalized url: {0}", ex.ToString());
                }
            }
        }
        else
        {
            SC_Trace.Write("Skipping wildcard cert check, site does not exist");
        }

        siteUrl = regex.Replace(siteUrl, string.Empty);
        SC_Trace.Write("Default ports replaced, final URL: {0}", siteUrl);
        return siteUrl;
    }

    /// <summary>
    /// Reads startMode of the named pool, matched ignoring case, into AppPoolStartMode; Enum.Parse
    /// accepts a member name or a number in text form. The return value says whether the pool was
    /// found and parsed; found is set only after the parse, so unknown text gives false and
    /// startMode stays OnDemand.
    /// </summary>
    public static bool GetAppPoolStartMode(string appPoolName, out AppPoolStartMode startMode)
    {
        SC_Trace.WriteIndent("Start to get the startMode setting from AppPool: {0}", appPoolName);

        bool found = false;

        startMode = AppPoolStartMode.OnDemand;

        try
        {
            using (var serverManager = new ServerManager())
            {
                SC_Trace.Write("Search for AppPool");
                foreach (ApplicationPool appPool in serverManager.ApplicationPools)
                {
                    if (string.Equals(appPool.Name, appPoolName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        SC_Trace.Write("AppPool found");
                        startMode = (AppPoolStartMode)Enum.Parse(typeof(AppPoolStartMode), ((ConfigurationElement) appPool)["startMode"].ToString());
                        found = true;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            SC_Trace.Write("Exception caught: {0}", ex.Message);
        }

        SC_Trace.WriteUnindent("Done getting auto start from AppPool. Result: {0}", startMode.ToString());
        return found;
    }

    /// <summary>
    /// Writes the enum name as startMode text on the first pool matching ignoring case; a pool that
    /// does not exist still leads to a commit with nothing changed.
    /// </summary>
    public static void SetAppPoolStartMode(AppPoolStartMode startMode, string appPoolName, int retryCount = 0)
    {
        SC_Trace.WriteIndent("Start setting startMode '{0}' for AppPool: {1}", startMode.ToString(), appPoolName);
        try
        {
            using (var serverManager = new ServerManager())
            {
                SC_Trace.Write("Search for AppPool");
                foreach (ApplicationPool appPool in serverManager.ApplicationPools)
                {
                    if (string.Equals(appPool.Name, appPoolName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        SC_Trace.Write("AppPool found. Setting startMode.");
                        ((ConfigurationElement)appPool)["startMode"] = startMode.ToString();

                        break;
                    }
                }

                SC_Trace.Write("Commit changes to IIS.");
                serverManager.CommitChanges();
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to set app pool startMode: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry: {0}", retryCount);
                SetAppPoolStartMode(startMode, appPoolName, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, app pool set startMode failed: {0}", exception.ToString());
                throw;
            }
        }

        SC_Trace.WriteUnindent("Done setting startMode for AppPool.");
    }

    /// <summary>
    /// Returns false for a pool that does not exist or a failed read, the same as for a pool whose
    /// autoStart is off.
    /// </summary>
    public static bool GetAppPoolAutoStart(string appPoolName)
    {
        SC_Trace.WriteIndent("Start to get the autoStart setting from AppPool: {0}", appPoolName);

        bool setting = false;

        try
        {
            using (var serverManager = new ServerManager())
            {
                SC_Trace.Write("Search for AppPool");
                foreach (ApplicationPool appPool in serverManager.ApplicationPools)
                {
                    if (string.Equals(appPool.Name, appPoolName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        SC_Trace.Write("AppPool found");
                        setting = appPool.AutoStart;
                    }
                }

            }
        }
        catch (Exception ex)
        {
            SC_Trace.Write("Exception caught: {0}", ex.Message);
        }

        SC_Trace.WriteUnindent("Done getting auto start from AppPool. Result: {0}", setting);
        return setting;
    }

    /// <summary>
    /// Sets autoStart on the first pool matching ignoring case; an unknown pool still commits, with
    /// nothing changed.
    /// </summary>
    public static void SetAppPoolAutoStart(bool autoStart, string appPoolName, int retryCount = 0)
    {
        SC_Trace.WriteIndent("Start setting autoStart to '{0}' for AppPool: {1}", autoStart, appPoolName);
        try
        {
            using (var serverManager = new ServerManager())
            {
                SC_Trace.Write("Search for AppPool");
                foreach (ApplicationPool appPool in serverManager.ApplicationPools)
                {
                    if (string.Equals(appPool.Name, appPoolName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        SC_Trace.Write("AppPool found. Setting autoStart.");
                        appPool.AutoStart = autoStart;

                        break;
                    }
                }

                SC_Trace.Write("Commit changes to IIS.");
                serverManager.CommitChanges();
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to set app pool auto start: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry: {0}", retryCount);
                SetAppPoolAutoStart(autoStart, appPoolName, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, app pool set failed: {0}", exception.ToString());
                throw;
            }
        }

        SC_Trace.WriteUnindent("Done setting autoStart for AppPool.");
    }

    /// <summary>
    /// TimeSpan.MinValue marks a pool that does not exist or a failed read, since a real idle
    /// timeout is never negative.
    /// </summary>
    public static TimeSpan GetAppPoolIdleTimeout(string appPoolName)
    {
        SC_Trace.WriteIndent("Start to get the idleTimeout setting from AppPool: {0}", appPoolName);

        var setting = TimeSpan.MinValue;

        try
        {
            using (var serverManager = new ServerManager())
            {
                SC_Trace.Write("Search for AppPool");
                foreach (ApplicationPool appPool in serverManager.ApplicationPools)
                {
                    if (string.Equals(appPool.Name, appPoolName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        SC_Trace.Write("AppPool found");
                        setting = appPool.ProcessModel.IdleTimeout;
                    }
                }

            }
        }
        catch (Exception ex)
        {
            SC_Trace.Write("Exception caught: {0}", ex.Message);
        }

        SC_Trace.WriteUnindent("Done getting idleTimeout from AppPool. Result: {0}", setting.ToString());
        return setting;
    }

    public static void SetAppPoolIdleTimeout(TimeSpan timeout, string appPoolName, int retryCount = 0)
    {
        SC_Trace.WriteIndent("Start setting idleTime to '{0}' for AppPool: {1}", timeout.ToString(), appPoolName);
        try
        {
            using (var serverManager = new ServerManager())
            {
                SC_Trace.Write("Search for AppPool");
                foreach (ApplicationPool appPool in serverManager.ApplicationPools)
                {
                    if (string.Equals(appPool.Name, appPoolName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        SC_Trace.Write("AppPool found. Setting autoStart.");
                        appPool.ProcessModel.IdleTimeout = timeout;

                        break;
                    }
                }

                SC_Trace.Write("Commit changes to IIS.");
                serverManager.CommitChanges();
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to set the app pool idleTime: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry: {0}", retryCount);
                SetAppPoolIdleTimeout(timeout, appPoolName, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, app pool set failed: {0}", exception.ToString());
                throw;
            }
        }

        SC_Trace.WriteUnindent("Done setting idleTime for AppPool.");
    }

    /// <summary>
    /// Parses the idleTimeoutAction text into AppPoolIdleTimeOutAction by name or number; Terminate
    /// is returned for a missing pool or failed parse, the same as a real Terminate value.
    /// </summary>
    public static AppPoolIdleTimeOutAction GetAppPoolIdleTimeoutAction(string appPoolName)
    {
        SC_Trace.WriteIndent("Start to get the idleTimeoutAction setting from AppPool: {0}", appPoolName);

        var setting = AppPoolIdleTimeOutAction.Terminate;

        try
        {
            using (var serverManager = new ServerManager())
            {
                SC_Trace.Write("Search for AppPool");
                foreach (ApplicationPool appPool in serverManager.ApplicationPools)
                {
                    if (string.Equals(appPool.Name, appPoolName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        SC_Trace.Write("AppPool found");
                        setting = (AppPoolIdleTimeOutAction) Enum.Parse(typeof(AppPoolIdleTimeOutAction), ((ConfigurationElement) appPool.ProcessModel)["idleTimeoutAction"].ToString());
                    }
                }
            }
        }
        catch (Exception ex)
        {
            SC_Trace.Write("Exception caught: {0}", ex.Message);
        }

        SC_Trace.WriteUnindent("Done getting idleTimeoutAction from AppPool. Result: {0}", setting.ToString());
        return setting;
    }

    /// <summary>
    /// actionString is parsed by exact, case-sensitive name into the IIS IdleTimeoutAction enum
    /// before any ServerManager opens. An unknown name is logged and the method returns with no
    /// change, error or retry. Example: "Suspend" parses, "suspend" does not.
    /// </summary>
    public static void SetAppPoolIdleTimeoutAction(string actionString, string appPoolName, int retryCount = 0)
    {
        SC_Trace.WriteIndent("Start setting idleTimeoutAction to '{0}' for AppPool: {1}", actionString, appPoolName);

        var setting = IdleTimeoutAction.Suspend;

        try
        {
            setting = (IdleTimeoutAction)Enum.Parse(typeof(IdleTimeoutAction), actionString);
        }
        catch (Exception ex)
        {
            SC_Trace.Write("{0} is not a valid App Pool idle time-out action. Could not set the App Pool idle time-out action. Exception: {1}", actionString, ex.Message);
            return;
        }

        try
        {
            using (var serverManager = new ServerManager())
            {
                SC_Trace.Write("Search for AppPool");
                foreach (ApplicationPool appPool in serverManager.ApplicationPools)
                {
                    if (string.Equals(appPool.Name, appPoolName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        SC_Trace.Write("AppPool found. Setting idleTimeoutAction.");
                        appPool.ProcessModel.IdleTimeoutAction = setting;

                        break;
                    }
                }

                SC_Trace.Write("Commit changes to IIS.");
                serverManager.CommitChanges();
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to set the app pool idleTimeoutAction: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry: {0}", retryCount);
                SetAppPoolIdleTimeoutAction(actionString, appPoolName, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, app pool set failed: {0}", exception.ToString());
                throw;
            }
        }

        SC_Trace.WriteUnindent("Done setting idleTimeoutAction for AppPool.");
    }

    /// <summary>
    /// Reads preloadEnabled from the application element itself. The return value says whether the
    /// value was read; preloadEnabled stays false otherwise.
    /// </summary>
    public static bool GetVDirPreloadEnabled(string siteName, string vDir, out bool preloadEnabled)
    {
        SC_Trace.WriteIndent("Start get the preloadEnabled value from the '{0}' VDir in site '{1}'.", vDir, siteName);

        preloadEnabled = false;
        bool success = false;

        try
        {
            using (var serverManager = new ServerManager())
            {
                SC_Trace.Write("Searching for Vdir");
                foreach (Application app in serverManager.Sites[siteName].Applications)
                {
                    if (app.Path == "/" + vDir)
                    {
                        SC_Trace.Write("Vdir found. Getting value");
                        // Convert.ToBoolean accepts true or false in any letter case; any other
                        // text throws, is logged and leaves success false.
                        preloadEnabled = Convert.ToBoolean(((ConfigurationElement)app)["preloadEnabled"].ToString());
                        success = true;
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            SC_Trace.Write("Could not get the preloadEnabled value for the vdir. Exception caught: {0}", ex.Message);
        }

        SC_Trace.WriteUnindent("Done getting preloadEnabled from Vdir with value '{0}'. Success: {1}", preloadEnabled, success);
        return success;
    }

    /// <summary>
    /// Sets preloadEnabled on the matching application element; errors are only logged, with no
    /// retry and nothing rethrown.
    /// </summary>
    public static void SetVDirPreloadEnabled(bool preloadEnabled, string siteName, string vDir)
    {
        SC_Trace.WriteIndent("Start setting preloadEnable to {0} for VDir: {1}", preloadEnabled, vDir);
        try
        {
            using (var serverManager = new ServerManager())
            {
                SC_Trace.Write("Searching for VDir");
                foreach (Application app in serverManager.Sites[siteName].Applications)
                {
                    if (app.Path == "/" + vDir)
                    {
                        SC_Trace.Write("VDir found. Setting preloadEnabled.");
                        ((ConfigurationElement)app)["preloadEnabled"] = preloadEnabled;
                        break;
                    }
                }

                SC_Trace.Write("Commit changes to IIS.");
                serverManager.CommitChanges();
            }
        }
        catch (Exception ex)
        {
            SC_Trace.Write("Could not set preloadEnabled for VDir. Exception caught: {0}", ex.Message);
        }
        SC_Trace.WriteUnindent("Done setting preloadEnabled.");
    }

    /// <summary>
    /// Walks every binding of every site and, for https ones, builds two URLs through GetFullUrl
    /// and passes each to getSiteIDfromURL, whose certificate-name step can send HTTPS requests to
    /// the sites. The returned site ID is only logged. StopWarmup is checked before each binding,
    /// and an error for one binding is logged without ending the walk.
    /// </summary>
    public static void WarmUp()
    {
        SC_Trace.WriteIndent("Start WarmUp");
        try
        {
            using (var mgr = new ServerManager())
            {
                foreach (Site site in mgr.Sites)
                {
                    SC_Trace.Write($"Checking site: {site.Name}");
                    foreach (var binding in site.Bindings)
                    {

                        if (StopWarmup)
                        {
                            SC_Trace.Write("Warmup Thread Abort Requested.  Stopping.");
                            return;
                        }

                        try
                        {
                            SC_Trace.Write("Binding info: {0}", binding.BindingInformation);
                            SC_Trace.Write("Protocol: {0}", binding.Protocol);
                            var bindingInformation = getUrlFromBinding(binding);
                            var portlessBindingHeader = bindingInformation.Replace(new Uri(bindingInformation).Port.ToString(), string.Empty).Trim(':');
                            // Only https bindings go further; an http binding has its URLs built
                            // and is then passed over.
                            if (binding.Protocol.Equals("https", StringComparison.OrdinalIgnoreCase))
                            {
                                //SSL site, get thumbprint and use it
                                var certHash = BitConverter.ToString(binding.CertificateHash).Replace("-", string.Empty);

                                var fullTestUriString = GetFullUrl(certHash, bindingInformation);
                                var fullTestUriPortless = GetFullUrl(certHash, portlessBindingHeader);

                                SC_Trace.Write($"fullTestUri: {fullTestUriString}");
                                SC_Trace.Write($"fullTestUriPortless: {fullTestUriPortless}");

                                SC_Trace.Write("Warmed up URL: {0}", getSiteIDfromURL(fullTestUriString));
                                SC_Trace.Write("Warmed up URL portless: {0}", getSiteIDfromURL(fullTestUriPortless));
                            }
                        }
                        catch (Exception ex)
                        {
                            SC_Trace.Write("Warmup failure: {0}", ex.ToString());
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("IIS warmup failed: {0}", exception.ToString());
        }
        SC_Trace.WriteUnindent("Stop WarmUp");
    }

    /// <summary>
    /// Sets the periodic restart time of the named pool. The indexer gives null for an unknown
    /// name, which is only logged; other failures are retried and finally rethrown.
    /// </summary>
    public static void SetAppPoolRecyclingTimeInterval(TimeSpan interval, string appPoolName, int retryCount = 0)
    {
        SC_Trace.Write("Start setting {0} app pool recycling time interval to {1}", appPoolName, interval.ToString());

        try
        {
            using (var serverManager = new ServerManager())
            {
                var appPool = serverManager.ApplicationPools[appPoolName];
                if (appPool != null)
                {
                    // PeriodicRestart.Time is the fixed interval after which IIS recycles the
                    // pool.
                    appPool.Recycling.PeriodicRestart.Time = interval;
                    serverManager.CommitChanges();
                }
                else
                {
                    SC_Trace.Write("No app pool found with name: {0}", appPoolName);
                }
            }
        }
        catch (Exception exception)
        {
            SC_Trace.Write("Exception found when attempting to set app pool recycling time interval: {0}", exception.Message);
            if (retryCount < MaxRetry)
            {
                retryCount++;
                Thread.Sleep(1000);
                SC_Trace.Write("Retry: {0}", retryCount);
                SetAppPoolRecyclingTimeInterval(interval, appPoolName, retryCount);
            }
            else
            {
                SC_Trace.Write("Max retry attempts reached, app pool set recycling time failed: {0}", exception.ToString());
                throw;
            }
        }

        SC_Trace.WriteUnindent("Done setting recycling time interval for app pool.");
    }
}
