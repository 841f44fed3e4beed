/*
 * Resolves a connection string to the name of the authenticated caller and caches each result
 * under the exact connection string in a shared Hashtable, which Init must create first.
 * Authenticate checks the cache under a lock and then parses the string with ConnectionSetup to
 * pick a mode. Anonymous and originator flags return a fixed marker, integrated security goes to
 * AuthenticateWindows, and every other case goes through the security manager's authentication
 * provider for a security label. Pipeline results are added to the cache under a second lock, and
 * every failure is logged and then reported through the logger.
 */
using System;
using System.Collections;
using System.Threading;
using SourceCode.Logging;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Workflow.Client;

internal partial class LocalAuthenticate
{
    /// <summary>
    /// Maps a full connection string to its resolved name. It is also the lock object for every
    /// cache access, so it must not be replaced while Authenticate is running.
    /// </summary>
    private static Hashtable m_Pool = null;

    /// <summary>
    /// Must run before Authenticate. While m_Pool is null, Monitor.Enter throws and Authenticate
    /// falls into its catch block. Calling Init again drops every cached result.
    /// </summary>
    public static void Init()
    {
        // Initialize authentication pool
        m_Pool = new Hashtable();
    }

    /// <summary>
    /// Integrated security signs the user on to Windows, which this host server does not offer.
    /// </summary>
    private static string AuthenticateWindows(string domain, string user, string password)
    {
        // If ThrowLogMessage returns instead of throwing, the caller gets null as the resolved
        // name.
        K2Server.GetLogger().ThrowLogMessage("LocalAuthenticate.AuthenticateWindows", 1, new string[] { "Windows sign-in of " + domain + "\\" + user + " is not available on this host server." });
        return null;
    }

    /// <summary>
    /// Returns "Anonymous", "Originator" or a fully qualified name built by FQName. It returns null
    /// only after the catch block's reporting call returns. The cache key is the raw string, so the
    /// same parameters in a different order get a separate lookup.
    /// </summary>
    public static string Authenticate(string constr)
    {
        string sUser;
        SourceCode.Workflow.Client.ConnectionSetup cs = null;
        string sValue;
        string sPassword;
        string sWindowsDomain;
        string[] sItem;
        string[] sLabels;
        string sLabel;
        string sAnonymous = null;
        string sOriginator = null;
        string sIntegrated = null;

        System.Boolean bIntegratedSecurity;
        System.Boolean bExternalSecurity;

        sUser = null;
        sWindowsDomain = null;
        sPassword = null;
        sValue = null;	// The result!
        sLabel = null;
        IAuthenticationProvider ap = null;
        FQName fqName = null;
        SCConnectionStringBuilder scCSB = null;
        Exception ex = null;
        string strRetVal = null;
        try
        {
            // The lookup here and the add near the end both lock m_Pool, so they never overlap
            // with each other.
            Monitor.Enter(m_Pool);
            try
            {
                // First, try to find pooled authentication
                strRetVal = (string)m_Pool[constr];
                // A stored null reads the same as a missing key, so such an entry falls through to
                // a fresh authentication.
                if (strRetVal != null)
                {
                    return strRetVal;
                }
            }
            finally
            {
                Monitor.Exit(m_Pool);
            }

            // NO MATCH, then do process the Authentication...
            // Initialize connection setyp and set parameters
            cs = new ConnectionSetup();
            cs.ParseConnectionString(constr);

            // Process special authentication modes
            // .... Anonymous...
            sAnonymous = cs.ConnectionParameters[ConnectionSetup.ParamKeys.Anonymous];
            // The flag matches "true" in any letter case, and any other value or a missing key
            // falls through. These two markers return before the caching step, so they are never
            // pooled.
            if (sAnonymous != null && string.Compare(sAnonymous.ToUpper(), "TRUE", true) == 0)
            {
                strRetVal = "Anonymous";
                return strRetVal;
            }
            // .... Originator..
            sOriginator = cs.ConnectionParameters[ConnectionSetup.ParamKeys.Originator];
            if (sOriginator != null && string.Compare(sOriginator.ToUpper(), "TRUE", true) == 0)
            {
                strRetVal = "Originator";
                return strRetVal;
            }
            // .... Integrated ...
            sIntegrated = cs.ConnectionParameters[ConnectionSetup.ParamKeys.Integrated];
            if (sIntegrated != null)
            {
                // Convert.ToBoolean accepts only "true" or "false", ignoring case. Any other value
                // throws FormatException, which the catch block logs and reports.
                bIntegratedSecurity = Convert.ToBoolean(sIntegrated);
            }
            else
            {
                bIntegratedSecurity = false;
            }

            if (bIntegratedSecurity)
            {
                // Integrated security while m_NativeUserManager is false raises message 24121 with
                // the label "Local" before the Windows attempt.
                if (K2Server.m_NativeUserManager == false)
                {
                    sLabels = new string[1];
                    sLabels[0] = "Local";
                    K2Server.GetLogger().ThrowLogMessage("LocalAuthenticate.Authenticate", 24121, sLabels);
                }

                sWindowsDomain = cs.ConnectionParameters[ConnectionSetup.ParamKeys.WindowsDomain];
                sUser = cs.ConnectionParameters[ConnectionSetup.ParamKeys.UserID];
                sPassword = cs.ConnectionParameters[ConnectionSetup.ParamKeys.Password];
                sValue = AuthenticateWindows(sWindowsDomain, sUser, sPassword);

            }
            else // Use the authentication pipe-line to authenticate user
            {
                // The reverse mismatch raises message 24124: pipeline authentication while
                // m_NativeUserManager is set.
                if (K2Server.m_NativeUserManager)
                {
                    sLabels = new string[1];
                    sLabels[0] = "Local";
                    K2Server.GetLogger().ThrowLogMessage("LocalAuthenticate.Authenticate", 24124, sLabels);
                }
                sLabel = null;
                // string.Compare treats a missing key (null) as unequal. The external path is
                // therefore taken only when OldAuthKey or Authenticate matches OldAuthExt,
                // ignoring case.
                bExternalSecurity = false;
                // ...in connection string, the authenticate key determines what security label
                // implementation to use. Either authenticate = "External" or oldAuthkey = "External" for
                // backwards compatability.
                if (string.Compare(cs.ConnectionParameters[ConnectionSetup.ParamKeys.OldAuthKey], ConnectionSetup.ParamKeys.OldAuthExt, true) != 0 
                    && string.Compare(cs.ConnectionParameters[ConnectionSetup.ParamKeys.Authenticate], ConnectionSetup.ParamKeys.OldAuthExt, true) != 0)
                {
                    bExternalSecurity = false; 

                    // A label named in the connection string wins. An empty or missing label falls
                    // back to the security manager's default.
                    sLabel = cs.ConnectionParameters[ConnectionSetup.ParamKeys.SecurityLabelName];
                
                    if (string.IsNullOrEmpty(sLabel))
                        sLabel = K2Server.m_SecurityManager.GetDefaultSecurityLabel();
                }
                else // External Security provider
                {
                    // External mode ignores any SecurityLabelName and always uses the server's
                    // configured external label.
                    sLabel = K2Server.m_ExternalSecurityLabelName;
                    bExternalSecurity = true;
                }

                // Use the pipeline to authenticate user
                ap = K2Server.m_SecurityManager.GetAuthenticationProviderContext(sLabel);
                // An unknown label throws here, and the catch block logs it and reports message
                // 24404.
                if (ap == null)
                    throw new Exception("Provider not found for Label " + sLabel);

                fqName = null;

                if (bExternalSecurity == true) // ExternalAuthenticationProvider
                {
                    // The external provider receives the whole connection string and itself
                    // returns the user name, which FQName pairs with the label.
                    fqName = new FQName(sLabel, ap.Login(constr));
                }
                else
                {
                    // ... At this point, the authentication provider instance is retrieved. It's time to use the authentication provider
                    //     to authenticate the user
                    scCSB = new SCConnectionStringBuilder(cs.ConnectionString);
                    // The builder re-reads ConnectionSetup's ConnectionString to get UserID,
                    // Password and AuthData. A false result throws, so nothing is cached for a
                    // rejected user.
                    if (ap.AuthenticateUser(scCSB.UserID, scCSB.Password, scCSB.AuthData) == true)
                    {
                        fqName = new FQName(sLabel, scCSB.UserID);
                    }
                    else
                    {
                        throw new Exception("Authentication failed for user " + scCSB.UserID);
                    }
                }

                // The label-qualified name is both the value that gets cached and the value that
                // is returned.
                sValue = fqName.FQN;
                ap = null;

            }

            // Now, authentication is performed and it's time to pool the result for future use
            Monitor.Enter(m_Pool);
            try
            {
                // Make sure there is no confusion in the hashtable
                if (!m_Pool.Contains(constr))
                {
                    m_Pool.Add(constr, sValue);			
                }

            }
            finally
            {
                Monitor.Exit(m_Pool);
            }
            strRetVal = sValue;
            return strRetVal;
        }
        catch (Exception e)
        {
            // Every failure here, such as a null m_Pool, a bad boolean flag, an unknown label or a
            // rejected user, is first logged with its exception. It is then reported as message
            // 24404 together with sValue and the error message.
            ex = e;
            string[] exMessage = new string[1];
            exMessage[0] = ex.Message;
            K2Server.GetLogger().LogExceptionMsg("LocalAuthenticate.Authenticate", 1, exMessage, ex);
            sItem = new string[2];
            sItem[0] = sValue;
            sItem[1] = e.Message.ToString();
            K2Server.GetLogger().ThrowLogMessage("LocalAuthenticate.Authenticate", 24404, sItem);

        }

        // Reached only when ThrowLogMessage returns instead of throwing.
        return null;
    }
}
