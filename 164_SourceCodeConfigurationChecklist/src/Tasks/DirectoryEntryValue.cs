/*
 * Checks and repairs the authentication settings of one IIS web site or virtual directory,
 * selected by the "property" attribute of the task's XML element: the NT authentication provider
 * list, anonymous/forms combinations, or the absence of authentication. OnLoad reads the XML
 * attributes into resolvers and flags. OnValidate resolves the site ID, runs the property-specific
 * check, collects the current Windows, anonymous and forms flags, and builds a MyResult. OnRepair
 * writes the settings through WebFunctions and then calls Validate again. MyResult.GenerateView
 * later reads the fields OnValidate filled (recommended value, SPN flags, auth flags,
 * current-settings text), so a view shows the state of the most recent validation.
 */
using System;
using System.DirectoryServices;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Xml;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Drawing;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;

using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;

namespace SourceCode.Configuration.Checklist.Tasks
{
	/// <summary>
	/// Task whose state is shared between validation, repair and the nested result view; most
	/// public and private fields below are written by OnValidate or OnLoad and read back by
	/// OnRepair and MyResult.GenerateView.
	/// </summary>
	public class DirectoryEntryValue : Task
	{
        #region Members
        /// <summary>
        /// Resolver built from the "entry" attribute; cast to string it gives the site name passed
        /// to WebFunctions.GetSiteID and shown in messages.
        /// </summary>
        public Resolver _entryName;
        /// <summary>
        /// Resolver from the "virtualdirectory" attribute; an empty value means the check targets
        /// the site itself, which selects the site-level messages in the view.
        /// </summary>
        public Resolver _virtualDirectory;
        /// <summary>
        /// Resolver from the "property" attribute; its string value is compared exactly
        /// (case-sensitive) against the four property names handled in OnValidate and OnRepair, and
        /// any other value runs no property check.
        /// </summary>
        public Resolver _entryProperty;
        public Resolver _successMessage;
        /// <summary>
        /// Resolver from the "failurenote" attribute; OnValidate appends the COM error text to it
        /// when reading the provider list fails, and the view prints it as details.
        /// </summary>
        private Resolver _failureMessage;

        /// <summary>
        /// Provider list OnValidate expects, such as "Negotiate,NTLM"; OnRepair writes it back, so
        /// a repair before any validation passes the initial empty string.
        /// </summary>
        private string _RecommendedValue = string.Empty;
        /// <summary>
        /// Starts true, but OnLoad always overwrites it; OnValidate also clears it when the
        /// provider list cannot be read.
        /// </summary>
        private bool _showWarning = true;
        /// <summary>
        /// Service account string resolved once at load; GetRunSPNInfo strips its domain part
        /// before asking setspn for its SPNs.
        /// </summary>
        public string _account;
        /// <summary>
        /// Numeric site ID from the last validation; -1 marks a site name that could not be
        /// resolved or parsed, and the view and GetCurrentSetting test it with &gt;= 0.
        /// </summary>
        public int SiteID = -1;
        /// <summary>
        /// Set on every validation from IsIIS7; together with isWinAuth it gates the kernel-mode
        /// and app-pool lines of the view.
        /// </summary>
        public bool isIIS7 = false;
        public bool isWinAuth = false;
        public bool isAnonymousAuth = false;
        public bool isFormsAuth = false;
        /// <summary>
        /// Only refreshed for the NT provider check when Windows auth is on under IIS7; otherwise
        /// it keeps its earlier value.
        /// </summary>
        public bool isKernelMode = false;
        public bool isUseAppPoolCredentials = false;
        /// <summary>
        /// Text built by GetCurrentSetting at the end of each validation and shown as the current
        /// value.
        /// </summary>
        public string currentSettings = String.Empty;
        /// <summary>
        /// Raw provider list read for the NT provider check; other properties leave it as it was,
        /// so GetCurrentSetting may reuse an older value for them.
        /// </summary>
        public string ProviderValue = String.Empty;
        /// <summary>
        /// True when the setspn output lists an http/ or https/ SPN naming the load-balanced site's
        /// host; it drives both the recommended value and the spn variants of the messages.
        /// </summary>
        private bool _SPNFound = false;
        /// <summary>
        /// True when setspn.exe was found, or forced true by the non-NT property checks and an
        /// invalid site so that the "setspn not found" path only applies to the NT provider check.
        /// </summary>
        private bool _SPNExeFound = false;
        /// <summary>
        /// Set when the "ignore" attribute is "authenticationmode"; passed to
        /// SetAuthenticationProvider during repair.
        /// </summary>
        private bool _ignoreAuth = false;
        /// <summary>
        /// Set when the "ignore" attribute is "authenticationprovider"; changes which auth
        /// combination the anonymous check requires and how its repair and messages work.
        /// </summary>
        private bool _ignoreAuthProvider = false;
        /// <summary>
        /// Reset at the start of each validation and set when reading the provider list throws a
        /// COMException; it disables repair in MyResult.
        /// </summary>
        private bool _invalidWebConfig = false;

        #endregion

        #region Properties
        public bool IgnoreAuthentication => _ignoreAuth;
        public bool IgnoreAuthProvider => _ignoreAuthProvider;
        public bool ShowWarning => _showWarning;
        internal bool InvalidWebConfig => _invalidWebConfig;
        public Resolver FailureMessage => _failureMessage;
        #endregion

        #region Methods

        /// <summary>
        /// Reports whether the server is IIS7 or later as WebFunctions decides; unlike the other
        /// probes it has no exception handling, and the first trace shows the field value left from
        /// the last validation.
        /// </summary>
        private bool IsIIS7()
        {
            SC_Trace.Write("Start IsIIS7 isUseAppPoolCredentials: '{0}'.", isUseAppPoolCredentials);
            WebFunctions WebFunctions = new WebFunctions();
            SC_Trace.Write("Is IIS7: '{0}'.", WebFunctions.IIS7);
            return WebFunctions.IIS7;
        }
        /// <summary>
        /// Same pattern as the other probes below: a fresh WebFunctions instance is queried, any
        /// exception becomes false, and the outcome is traced, so a site ID of -1 or a missing
        /// directory yields false instead of failing validation.
        /// </summary>
        private bool IsKernelMode(int site, string virtualDirectory)
        {
            bool isKernelMode = false;
            WebFunctions WebFunctions = new WebFunctions();
            try
            {
                isKernelMode = WebFunctions.GetAuthKernelMode(site, virtualDirectory);
            }
            catch
            {
                isKernelMode = false;
            }
            SC_Trace.Write("Site: '{0}'. Virtual Directory: '{1}'. Is Kernal Mode: '{2}'.", site, virtualDirectory, isKernelMode);
            return isKernelMode;
        }
        /// <summary>
        /// Reads the use-app-pool-credentials flag for the site or directory; errors count as
        /// false.
        /// </summary>
        private bool IsUseAppPoolCredentials(int site, string virtualDirectory)
        {
            bool isUseAppPoolCredentials = false;
            WebFunctions WebFunctions = new WebFunctions();
            try
            {
                isUseAppPoolCredentials = WebFunctions.GetUseAppPoolCredentials(site, virtualDirectory);
            }
            catch
            {
                isUseAppPoolCredentials = false;
            }
            SC_Trace.Write("Site: '{0}'. Virtual Directory: '{1}'. Is Use AppPool Credentials: '{2}'.", site, virtualDirectory, isUseAppPoolCredentials);
            return isUseAppPoolCredentials;
        }
        /// <summary>
        /// Reads the Windows (NTLM) authentication flag through GetAuthNTLM; errors count as false.
        /// </summary>
        private bool IsWindowsAuth(int site, string virtualDirectory)
        {
            bool isWindowsAuth = false;
            WebFunctions WebFunctions = new WebFunctions();
            try
            {
                isWindowsAuth = WebFunctions.GetAuthNTLM(site, virtualDirectory);
            }
            catch
            {
                isWindowsAuth = false;
            }
            SC_Trace.Write("Site: '{0}'. Virtual Directory: '{1}'. Is Windows Auth: '{2}'.", site, virtualDirectory, isWindowsAuth);
            return isWindowsAuth;
        }
        /// <summary>
        /// Reads the anonymous authentication flag; errors count as false.
        /// </summary>
        private bool IsAnonymousAuth(int site, string virtualDirectory)
        {
            bool isAnonymousAuth = false;
            WebFunctions WebFunctions = new WebFunctions();
            try
            {
                isAnonymousAuth = WebFunctions.GetAuthAnonymous(site, virtualDirectory);
            }
            catch
            {
                isAnonymousAuth = false;
            }
            SC_Trace.Write("Site: '{0}'. Virtual Directory: '{1}'. Is Anonymous Auth: '{2}'.", site, virtualDirectory, isAnonymousAuth);
            return isAnonymousAuth;
        }
        /// <summary>
        /// Reads the forms authentication flag; errors count as false.
        /// </summary>
        private bool IsFormsAuth(int site, string virtualDirectory)
        {
            bool isFormsAuth = false;
            WebFunctions WebFunctions = new WebFunctions();
            try
            {
                isFormsAuth = WebFunctions.GetAuthForms(site, virtualDirectory);
            }
            catch
            {
                isFormsAuth = false;
            }
            SC_Trace.Write("Site: '{0}'. Virtual Directory: '{1}'. Is Forms Auth: '{2}'.", site, virtualDirectory, isFormsAuth);
            return isFormsAuth;
        }
        /// <summary>
        /// Builds the human-readable current value from fields OnValidate has already set, so it
        /// must run after ProviderValue, isAnonymousAuth, isFormsAuth and SiteID are updated;
        /// siteName and property are only traced.
        /// </summary>
        private string GetCurrentSetting(string siteName, string virtualDirectory, string property)
        {
            SC_Trace.WriteIndent("Start GetCurrentSiteSettings.");
            SC_Trace.Write("Get site settings for site. SiteName: '{0}'. Virtual Directory: '{1}'. Property: '{2}'", siteName, virtualDirectory, property);
            WebFunctions WebFunctions = new WebFunctions();
            string ret = String.Empty;

            // For a valid site the text starts from the provider list and appends the anonymous
            // and forms modes joined with " and ".
            if (SiteID >= 0)
            {
                SC_Trace.Write("Site ID bigger than or equal to '0'.");
                // Example: ProviderValue "NTLM", anonymous on, forms off gives "NTLM and
                // Anonymous", then " Authentication" is appended below.
                ret = ProviderValue;
                if (isAnonymousAuth)
                {
                    if (ret.Length == 0)
                    {
                        ret += "Anonymous";
                    }
                    else
                    {
                        ret += " and Anonymous";
                    }
                    SC_Trace.Write("Current Value: '{0}'.", ret);
                }
                if (isFormsAuth)
                {
                    if (ret.Length == 0)
                    {
                        ret += "Forms";
                    }
                    else
                    {
                        ret += " and Forms";
                    }
                    SC_Trace.Write("Current Value: '{0}'.", ret);
                }
                // Nothing collected at all (empty provider list, no anonymous, no forms) reports
                // "Unknown Authentication" instead of a bare suffix.
                if (ret.Length == 0)
                {
                    ret += "Unknown Authentication";
                }
                else
                {
                    ret += " Authentication";
                }
                SC_Trace.Write("Current Value: '{0}'.", ret);
            }
            else
            {
                SC_Trace.Write("Invalid site ID: '{0}'.", SiteID);
                ret = "Unknown Authentication";
                SC_Trace.Write("Current Value: '{0}'.", ret);
            }
            SC_Trace.Write("Return: '{0}'.", ret);
            SC_Trace.WriteUnindent("End GetCurrentSiteSettings.");
            return ret;
        }

        /// <summary>
        /// Runs the check for the configured property and records the state the view and repair
        /// rely on; every outcome ends in a MyResult built from the pass/fail flag and ShowWarning.
        /// </summary>
        protected override void OnValidate()
        {
            SC_Trace.WriteIndent("Start DirectoryEntryValue Validate.");
            WebFunctions WebFunctions = new WebFunctions();
            string entryName = (string)_entryName;
            string virtualDirectory = (string)_virtualDirectory;
            string entryProperty = (string)_entryProperty;

            bool result = false;
            // Cleared here so a provider read that failed earlier does not keep blocking repair
            // after it succeeds.
            _invalidWebConfig = false;

            try
            {
                // int.Parse throws on a null or non-numeric ID, which the catch turns into -1 and
                // the invalid-site path.
                SiteID = int.Parse(WebFunctions.GetSiteID(entryName));
                SC_Trace.Write("Get site ID. Site: '{0}'. SiteID: '{1}'.", entryName, SiteID);
            }
            catch (Exception ex)
            {
                SiteID = -1;
                SC_Trace.Write("Error parsing site ID for site '{0}'." ,entryName);
                SC_Trace.Write("Exception Message: '{0}'.", ex.Message);
            }
            if (SiteID >= 0)
            {
                SC_Trace.Write("Site ID '{0}' is valid for Site Name: '{1}'.", SiteID, entryName); 
                SC_Trace.Write("Get SPN info");

                // NT provider check: compares the site's provider list with a recommendation that
                // depends on whether an HTTP SPN is registered for the service account.
                if (entryProperty == "ntauthenticationproviders")
                {
                    SC_Trace.Write("Property: '{0}'.", entryProperty);
                    string SPNInfo = String.Empty;

                    // GetRunSPNInfo also sets _SPNExeFound, which the next branch depends on, so
                    // it must run before that test.
                    SPNInfo = GetRunSPNInfo();
                    // Lowercased so the host names compared in EvaluateSPNInfo, which are also
                    // lowercase, can match.
                    SPNInfo = SPNInfo.ToLower();

                    SC_Trace.Write("SPNInfo: '{0}'.", SPNInfo);

                    try
                    {
                        ProviderValue = WebFunctions.GetAuthenticationProvider(entryName, virtualDirectory, entryProperty);
                    }
                    catch (COMException cEx)
                    {
                        SC_Trace.Write("Could not get the authentication providers for the vdir. Exception: {0}", cEx.Message);
                        // A failed read marks the configuration as invalid and turns off the
                        // warning display, so MyResult reports a plain failure with repair
                        // disabled.
                        _failureMessage.AddLiteral(cEx.Message);
                        _invalidWebConfig = true;
                        _showWarning = false;
                        result = false;
                    }
                    
                    SC_Trace.Write("Provider Value: '{0}'. SiteName: '{1}'. VirDir: '{2}', Property: '{3}'. SPNInfo: '{4}'.", ProviderValue, entryName, virtualDirectory, entryProperty, SPNInfo);

                    // check if setspn command worked or not 
                    if (_SPNExeFound == true)
                    {
                        // With setspn present, the SPN listing decides the recommended value;
                        // without it the check fails and the view prints the setspn-not-found
                        // text.
                        SC_Trace.Write("SPNExe Found.");

                        // checking SPNInfo
                        _SPNFound = EvaluateSPNInfo(SPNInfo);
                        SC_Trace.Write("SPNFound: '{0}'.", _SPNFound);

                        // set the recommended value
                        if (_SPNFound == true)
                        {
                            // A registered SPN means Negotiate is recommended first; without one,
                            // NTLM leads, and only the one named virtual directory also keeps
                            // Negotiate as a second entry.
                            _RecommendedValue = "Negotiate,NTLM";
                            SC_Trace.Write("Recommended Value: '{0}'.", _RecommendedValue);
                        }
                        else
                        {
                            // Name match here ignores case, unlike the exact "Designer"/"Runtime"
                            // tests elsewhere.
                            if (((string)_virtualDirectory).Equals("K2Services", StringComparison.OrdinalIgnoreCase))
                            {
                                _RecommendedValue = "NTLM,Negotiate";
                            }
                            else
                            {
                                _RecommendedValue = "NTLM";
                            }
                            SC_Trace.Write("Recommended Value: '{0}'.", _RecommendedValue);
                        }

                        // now getting ready for comparison. compare it against the reccomended value.
                        try
                        {
                            // The comparison is a whole-string, order-sensitive match after
                            // trimming, so "NTLM,Negotiate" does not satisfy "Negotiate,NTLM".
                            SC_Trace.Write("Check if site has reccomended value.");
                            SC_Trace.Write("Recommended Value: '{0}'. Provider Value: '{1}'.", _RecommendedValue, ProviderValue.Trim());
                            // Drops one trailing comma first, so a stored "NTLM," matches the
                            // recommendation "NTLM".
                            if (ProviderValue.EndsWith(","))
                            {
                                ProviderValue = ProviderValue.Substring(0, ProviderValue.LastIndexOf(","));
                            }

                            if (ProviderValue.Trim().Equals(_RecommendedValue, StringComparison.OrdinalIgnoreCase))
                            {
                                result = true;
                            }
                            SC_Trace.Write("Is 'Provider Value' equal to 'Recommended value' : '{0}'.", result);
                        }
                        catch (Exception ex)
                        {
                            SC_Trace.Write("Error checking if site has recommended values.");
                            SC_Trace.Write("Exception Message: '{0}'.", ex.Message);
                            result = false;
                        }

                    }
                    else
                    {
                        SC_Trace.Write("SPNExe NOT found.");
                        result = false;
                    }
                }				
				
                // Anonymous provider check; these later property blocks share result, so only the
                // block matching entryProperty sets it.
                if (entryProperty == "anonymousauthenticationproviders")
                {
                    SC_Trace.Write("Property: '{0}'.", entryProperty);

                    // Marked found so the setspn state from an NT check never affects this
                    // property's result or view.
                    _SPNExeFound = true;

                    try
                    {
                        SC_Trace.Write("Check 'anonymousauthenticationproviders'.");
                        // With the provider ignored, "Designer" and "Runtime" only need anonymous
                        // on, while other directories need anonymous and Windows; the helpers turn
                        // errors into false.
                        if (_ignoreAuthProvider == true)
                        {
                            if (virtualDirectory == "Designer" || virtualDirectory == "Runtime")
                            {
                                result = IsAnonymousAuth(SiteID, virtualDirectory);
                            }
                            else
                            {
                                result = IsAnonymousAuth(SiteID, virtualDirectory) && IsWindowsAuth(SiteID, virtualDirectory);
                            }
                        }
                        else
                        {
                            // Otherwise the site root (empty directory) needs anonymous only and a
                            // directory needs anonymous plus forms; these direct calls can throw,
                            // which the catch below turns into a failure.
                            if (String.IsNullOrEmpty(virtualDirectory))
                            {
                                result = WebFunctions.GetAuthAnonymous(SiteID, virtualDirectory);
                            }
                            else
                            {
                                result = WebFunctions.GetAuthAnonymous(SiteID, virtualDirectory) && WebFunctions.GetAuthForms(SiteID, virtualDirectory);
                            }
                        }

                        SC_Trace.Write("'anonymousauthenticationproviders' result: '{0}'.", result);
                    }
                    catch (Exception ex)
                    {
                        result = false;
                        SC_Trace.Write("An error occurred trying to check 'anonymousauthenticationproviders'.");
                        SC_Trace.Write("Exception Message: '{0}'.", ex.Message);
                    }
                }
				
                // Forms check passes only when anonymous and forms are both on; && skips the forms
                // query when anonymous is already off.
                if (entryProperty == "formsauthentication")
                {
                    SC_Trace.Write("Property: '{0}'.", entryProperty);

                    _SPNExeFound = true;

                    try
                    {
                        SC_Trace.Write("Check 'formsauthentication'.");
                        result = WebFunctions.GetAuthAnonymous(SiteID, virtualDirectory) && WebFunctions.GetAuthForms(SiteID, virtualDirectory);
                        SC_Trace.Write("'formsauthentication' result: '{0}'.", result);
                    }
                    catch (Exception ex)
                    {
                        result = false;
                        SC_Trace.Write("An error occurred trying to check 'formsauthentication'.");
                        SC_Trace.Write("Exception Message: '{0}'.", ex.Message);
                    }
                }
				
                // Passes only when forms, Windows, basic and passport are all off; anonymous is
                // not examined, and the first enabled mode stops the remaining queries.
                if (entryProperty == "noauthentication")
                {
                    SC_Trace.Write("Property: '{0}'.", entryProperty);

                    _SPNExeFound = true;

                    try
                    {
                        SC_Trace.Write("Check 'noauthentication'.");
                        result = !WebFunctions.GetAuthForms(SiteID, virtualDirectory) && !WebFunctions.GetAuthNTLM(SiteID, virtualDirectory) && !WebFunctions.GetAuthBasic(SiteID, virtualDirectory) && !WebFunctions.GetAuthPassport(SiteID, virtualDirectory);
                        SC_Trace.Write("'noauthentication' result: '{0}'.", result);
                    }
                    catch (Exception ex)
                    {
                        result = false;
                        SC_Trace.Write("An error occurred trying to check 'formsauthentication'.");
                        SC_Trace.Write("Exception Message: '{0}'.", ex.Message);
                    }
                }
            }
            else
            {
                // An unresolved site fails outright and is marked as having setspn so no SPN
                // message is involved.
                _SPNExeFound = true;
                result = false;
            }

            // These flags are refreshed for every property and every outcome, including SiteID -1,
            // where the probes fall back to false.
            isWinAuth = IsWindowsAuth(SiteID, virtualDirectory);
            SC_Trace.Write("IsWindowsAuth: '{0}'.", isWinAuth);

            isAnonymousAuth = IsAnonymousAuth(SiteID, virtualDirectory);
            SC_Trace.Write("IsAnonymousAuth: '{0}'.", isAnonymousAuth);

            isFormsAuth = IsFormsAuth(SiteID, virtualDirectory);
            SC_Trace.Write("IsFormsAuth: '{0}'.", isFormsAuth);

            isIIS7 = IsIIS7();
            SC_Trace.Write("IsIIS7: '{0}'.", isIIS7);

            // Kernel-mode and app-pool values are fetched only in the same case in which the view
            // displays them.
            if (entryProperty == "ntauthenticationproviders")
            {
                if ((isWinAuth == true) && (isIIS7 == true))
                {
                    isKernelMode = IsKernelMode(SiteID, virtualDirectory);
                    isUseAppPoolCredentials = IsUseAppPoolCredentials(SiteID, virtualDirectory);
                }
            }

            // Called last because it reads ProviderValue and the auth flags updated above.
            currentSettings = GetCurrentSetting(entryName, virtualDirectory, (string)_entryProperty);
            SC_Trace.Write("Current Settings: '{0}'.", currentSettings);

            // MyResult's constructor receives this task as parent and reads InvalidWebConfig from
            // it, so _invalidWebConfig must be final before this line.
            new MyResult(this, result, ShowWarning);
            SC_Trace.WriteUnindent("End DirectoryEntryValue Validate");
        }

        /// <summary>
        /// Applies the configuration for the current property using the recommendation and SPN
        /// state from the last validation, discards any error from the writes, and then calls
        /// Validate so the result reflects the new settings.
        /// </summary>
        protected override void OnRepair()
        {
            SC_Trace.WriteIndent("Start DirectoryEntryValue Repair");
            WebFunctions WebFunctions = new WebFunctions();
            string entryName = (string)_entryName;
            string virtualDirectory = (string)_virtualDirectory;
            string entryProperty = _entryProperty.ToString();
            // Comes from the last OnValidate; the site ID, by contrast, is resolved again here and
            // not taken from SiteID.
            string entryRecommendedValue = _RecommendedValue;
            int siteID = -1;
            try
            {
                siteID = int.Parse(WebFunctions.GetSiteID(entryName));
            }
            catch
            {
                siteID = -1;
            }
            if (siteID >= 0)
            {
                SC_Trace.Write("Property: '{0}'.", entryProperty);

                // For "Designer" and "Runtime" the ignore flag is forced to true, as the comment
                // in the branch explains; other directories use the flag loaded from XML.
                if (entryProperty == "ntauthenticationproviders")
                {
                    try
                    {
                        // If the virtualDir is Designer or Runtime, we need to ingnore the authentication modes. An issue exists with the cofiguration in 
                        // IIS6 that sees chould this setting as Windows Authentication.

                        if (virtualDirectory == "Designer" || virtualDirectory == "Runtime")
                        {
                            WebFunctions.SetAuthenticationProvider(siteID, virtualDirectory, entryProperty, entryRecommendedValue, _SPNFound, true);

                            SC_Trace.Write("Set Authentication Provider: SiteID: '{0}'. VirDir: '{1}'. Property: '{2}'. Value: {3}. SPNFound: '{4}'. IgnoreAuth: '{5}'.", siteID, virtualDirectory, entryProperty, entryRecommendedValue, _SPNFound, true);
                        }
                        else
                        {
                            WebFunctions.SetAuthenticationProvider(siteID, virtualDirectory, entryProperty, entryRecommendedValue, _SPNFound, _ignoreAuth);

                            SC_Trace.Write("Set Authentication Provider: SiteID: '{0}'. VirDir: '{1}'. Property: '{2}'. Value: {3}. SPNFound: '{4}'. IgnoreAuth: '{5}'.", siteID, virtualDirectory, entryProperty, entryRecommendedValue, _SPNFound, _ignoreAuth);
                        }

                    }
                    catch{}
                }

                // Without the ignore-provider flag, anonymous is set as the only auth mode and the
                // provider is set to Anonymous; with it, anonymous and NT are both enabled and the
                // provider is left unchanged.
                if (entryProperty == "anonymousauthenticationproviders")
                {
                    try
                    {
                        SC_Trace.Write("");
                        if (_ignoreAuthProvider == false)
                        {
                            WebFunctions.SetAuth(siteID, virtualDirectory, WebFunctions.MD_AUTH.Anonymous, false);
                            // Uses the IIS6WebFunctions.AuthMode enum even though the call goes
                            // through WebFunctions.
                            WebFunctions.SetAuthenticationProvider(siteID, virtualDirectory, entryProperty, IIS6WebFunctions.AuthMode.Anonymous);

                            SC_Trace.Write("Set Authentication - SiteID: '{0}'. VirtualDirectory: '{1}'. lAuth: '{2}'. useAppPoolCredentials: {3}", siteID, virtualDirectory, WebFunctions.MD_AUTH.Anonymous, false);
                            SC_Trace.Write("Set Authentication Provider - SiteID: '{0}'. VirtualDirectory: '{1}'. Property: '{2}'. Value: {3}", siteID, virtualDirectory, entryProperty, IIS6WebFunctions.AuthMode.Anonymous);
                        }
                        else
                        {
                            WebFunctions.SetAuth(siteID, virtualDirectory, WebFunctions.MD_AUTH.Anonymous | WebFunctions.MD_AUTH.NT, false);

                            SC_Trace.Write("Set Authentication Provider - SiteID: '{0}'. VirtualDirectory: '{1}'. lAuth: '{2}'. Value: {3}", siteID, virtualDirectory, WebFunctions.MD_AUTH.Anonymous | WebFunctions.MD_AUTH.NT, false);
                        }
                    }
                    catch {}
                }

                // Enables anonymous and forms together, which is the pair the forms check tests
                // for.
                if (entryProperty == "formsauthentication")
                {
                    try
                    {
                        SC_Trace.Write("");

                        WebFunctions.SetAuth(siteID, virtualDirectory, WebFunctions.MD_AUTH.Anonymous | WebFunctions.MD_AUTH.Forms);

                        SC_Trace.Write("Set Authentication Provider - SiteID: '{0}'. VirtualDirectory: '{1}'. lAuth: '{2}'. Value: {3}", siteID, virtualDirectory, WebFunctions.MD_AUTH.Anonymous | WebFunctions.MD_AUTH.Forms, false);
                    }
                    catch {}
                }

                // Works on the site, not the directory: providers are removed by site name and the
                // forms and Windows settings are changed with an empty directory path, so
                // virtualDirectory appears only in the trace.
                if (entryProperty == "noauthentication")
                {
                    try
                    {
                        SC_Trace.Write("");

                        IIS7WebFunctions.RemoveAllAuthenticationProviders(entryName, 0);
                        IIS7WebFunctions.SetFormsAuth(siteID, string.Empty, false, 0);
                        IIS7WebFunctions.ClearWindowsAuthProviders(siteID, string.Empty, 0);
                        SC_Trace.Write("Remove All Authentication Providers - SiteID: '{0}'. VirtualDirectory: '{1}'.", siteID, virtualDirectory);
                    }
                    catch{}
                }
            }

            // Revalidation rebuilds the result, so a write that failed silently shows up as a
            // still-failing check.
            Validate();

            SC_Trace.WriteUnindent("End DirectoryEntryValue Repair");
        }

		/// <summary>
		/// Reads the task's attributes; the resolvers for entry, directory and property are kept
		/// and cast on each validation, while the account is resolved once here.
		/// </summary>
		protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
		{
			base.OnLoad(element, mgr);
			_entryName = new Resolver((XmlAttribute)element.SelectSingleNode("@entry"));
			_virtualDirectory = new Resolver((XmlAttribute)element.SelectSingleNode("@virtualdirectory"));
			_entryProperty = new Resolver((XmlAttribute)element.SelectSingleNode("@property"));
			_account = (string)new Resolver((XmlAttribute)element.SelectSingleNode("@account"));
			_failureMessage = new Resolver((XmlAttribute)element.SelectSingleNode("@failurenote"));
			
			// A missing "showwarning" attribute means false; only the value "true", in any case,
			// turns it on.
			XmlNode showWarningNode = element.SelectSingleNode("@showwarning");
			if (showWarningNode != null)
			{
				if (showWarningNode.Value.Equals("true", StringComparison.InvariantCultureIgnoreCase))
				{
					_showWarning = true;
				}
				else
				{
					_showWarning = false;
				}
			}
			else
			{
				_showWarning = false;
			}

			// "ignore" selects at most one of the two ignore flags; a value other than the two
			// known names leaves both as they were, and a missing attribute clears both.
			XmlNode ignoreNode = element.SelectSingleNode("@ignore");
			if (ignoreNode != null)
			{
				if (ignoreNode.Value.Equals("authenticationmode", StringComparison.InvariantCultureIgnoreCase))
				{
					_ignoreAuth = true;
					_ignoreAuthProvider = false;
				}
				if (ignoreNode.Value.Equals("authenticationprovider", StringComparison.InvariantCultureIgnoreCase))
				{
					_ignoreAuth = false;
					_ignoreAuthProvider = true;
				}
			}
			else
			{
				_ignoreAuth = false;
				_ignoreAuthProvider = false;
			}
		}

        private string GetSiteServer(string URL, bool keepFQDN)
        {
            SC_Trace.WriteIndent("Start 'GetSiteServer'.");
            SC_Trace.Write("GetSiteServer for URL: '{0}', KeepFQDN: '{1}'", URL, keepFQDN);
            
            string server = URL.ToLower();
            server = server.Replace("http://", "");
            server = server.Replace("https://", "");
            // Splitting on ':' keeps only the text before the first colon, which drops the port.
            server = server.Split(':')[0];

            if (keepFQDN == false)
            {
                if (server.ToLower().EndsWith(Instances.ConfigVariables["[FQDN]"].ToLower()))
                {
                    server = server.Replace(Instances.ConfigVariables["[FQDN]"], "");
                }
            }
            // Removes the dot left behind when the domain suffix was cut off.
            if (server.EndsWith("."))
            {
                server = server.Substring(0, server.LastIndexOf('.'));
            }

            SC_Trace.Write("Return Server: '{0}'.", server);
            SC_Trace.WriteUnindent("End 'GetSiteServer'.");
            return server;
        }

        /// <summary>
        /// Runs setspn -l for the service account and returns its standard output, or an empty
        /// string when the tool is missing or fails; it also records in _SPNExeFound whether the
        /// tool exists.
        /// </summary>
        private string GetRunSPNInfo()
        {
            SC_Trace.WriteIndent("Start GetRunSPNInfo.");
            string stdOut = string.Empty;
            string SPNPath = string.Empty;
            string siteName = Instances.ConfigVariables["[LBSITENAME]"];
            string account = _account;

            if (account.Contains("@"))
            {
                account = account.Split('@')[0];
            }
            else
            {
                try
                {
                    account = account.Split('\\')[1];
                }
                catch
                {
                    account = _account.ToString();
                }
            }
            // Quotes are stripped from the account so it stays a single quoted argument, giving
            // for example -l "svc".
            string setSPNCommand = string.Format("-l \"{0}\"", account.Replace("\"", ""));

            SPNPath = SystemTools.GetSetSPNPath();

            if (File.Exists(SPNPath))
            {
                _SPNExeFound = true;
                SC_Trace.Write("SetSPN path '{0}' is valid.", SPNPath);
                try
                {
                    SC_Trace.Write("Try to execute command: '{0}{1}'.", SPNPath, setSPNCommand);
                    Process getSPN = new Process();

                    getSPN.StartInfo.FileName = SPNPath;
                    getSPN.StartInfo.Arguments = setSPNCommand;
                    getSPN.StartInfo.UseShellExecute = false;
                    getSPN.StartInfo.RedirectStandardOutput = true;
                    getSPN.StartInfo.CreateNoWindow = true;
                    getSPN.Start();
                    // Waits up to 60 seconds; if setspn is still running, reading ExitCode throws
                    // and the catch returns empty output.
                    getSPN.WaitForExit(60000);
                    int exitCode = getSPN.ExitCode;
                    stdOut = getSPN.StandardOutput.ReadToEnd();
                }
                catch (Exception ex)
                {
                    stdOut = string.Empty;
                    SC_Trace.Write("An error occurred executing command: '{0}{1}'.", SPNPath, setSPNCommand);
                    SC_Trace.Write("Exception Message: '{0}'.", ex.Message);
                }
            }
            else
            {
                stdOut = string.Empty;
                _SPNExeFound = false;
                SC_Trace.Write("SetSPN path is not valid.");
            }
            SC_Trace.WriteUnindent("End GetRunSPNInfo.");
            return stdOut;
        }

        /// <summary>
        /// Decides whether the setspn output holds an SPN for the load-balanced site: the text from
        /// the first "http/" (or, failing that, "https/") onward must contain the site's host name,
        /// tried first with the FQDN kept and then with it removed.
        /// </summary>
        private bool EvaluateSPNInfo(string SPNInfo)
        {
            SC_Trace.WriteIndent("Start EvaluateSPNInfo.");
            SC_Trace.Write("SPNInfo: '{0}'", SPNInfo);

            bool result = false;

            // Empty output, as from a missing or failed setspn run, means no SPN.
            if (!String.IsNullOrEmpty(SPNInfo))
            {
                string siteName = Instances.ConfigVariables["[LBSITENAME]"];
                string siteServer = GetSiteServer(siteName, true);

                if (SPNInfo.ToLower().Contains("http/"))
                {
                    // Example: output containing "http/web01.corp.local" matches the full host; if
                    // only "http/web01" is listed, the first pass fails and the shortened name
                    // "web01" matches on the retry.
                    result = SPNInfo.Substring(SPNInfo.ToLower().IndexOf("http/")).Contains(siteServer);
                }
                else if (SPNInfo.ToLower().Contains("https/"))
                {
                    result = SPNInfo.Substring(SPNInfo.ToLower().IndexOf("https/")).Contains(siteServer);
                }
                else
                {
                    result = false;
                }
                if (result == false)
                {
                    siteServer = GetSiteServer(siteName, false);

                    if (SPNInfo.ToLower().Contains("http/"))
                    {
                        result = SPNInfo.Substring(SPNInfo.ToLower().IndexOf("http/")).Contains(siteServer);
                    }
                    else if (SPNInfo.ToLower().Contains("https/"))
                    {
                        result = SPNInfo.Substring(SPNInfo.ToLower().IndexOf("https/")).Contains(siteServer);
                    }
                    else
                    {
                        result = false;
                    }
                }
            }

            SC_Trace.WriteUnindent("End EvaluateSPNInfo.");
            return result;
        }

        #endregion

        #region Result Class
        /// <summary>
        /// Result for this task; the flags end in a fixed set of combinations, decided by success,
        /// showWarning and the parent's invalid-config state.
        /// </summary>
        private class MyResult : Result
		{
            /// <summary>
            /// The base receives success OR showWarning, so a failed check with warnings enabled is
            /// passed on as a success.
            /// </summary>
            public MyResult(Model.Task parent, bool success, bool showWarning)
                : base(parent, (success || showWarning))
			{
				IsInformation = false;
                IsSuccess = success;
                IsWarning = !success;
                CanRepair = true;
                CanRepairAll = false;

                // Final state: with showWarning, IsSuccess is true and IsWarning is !success, so a
                // failure shows as a warning; without it, IsSuccess equals success and IsWarning
                // is false, and repair-all is allowed.
                if (showWarning == true)
                {
                    IsWarning = !success;
                    IsSuccess = true;
                    CanRepairAll = false;
                }
                else
                {
                    IsSuccess = success;
                    IsWarning = false;
                    CanRepairAll = true;
                }

                // A provider list that could not be read blocks both repair options, whatever the
                // outcome.
                if (((DirectoryEntryValue)parent).InvalidWebConfig)
                {
                    CanRepair = false;
                    CanRepairAll = false;
                }

                // Called after all flags are final, since Initialize may read them.
                Initialize();
            }

            /// <summary>
            /// Renders the result from the parent's fields as of its last validation: a colored
            /// status line with a repair button when not passed, the current value, a
            /// property-specific message and the list of auth flags.
            /// </summary>
            public override void GenerateView(IDataView view)
            {
                base.GenerateView(view);

                var parentClass = (DirectoryEntryValue)Parent;
                string entryName = (string)parentClass._entryName;
                string entryProperty = (string)parentClass._entryProperty;
                string entryRecommendedValue = String.Empty;
                entryRecommendedValue = parentClass._RecommendedValue;
                string virtualDirectory = (string)parentClass._virtualDirectory;
                string currentSettings = parentClass.currentSettings;
                bool isWinAuth = parentClass.isWinAuth;
                string isAnonymousAuth = parentClass.isAnonymousAuth.ToString();
                string isFormsAuth = parentClass.isFormsAuth.ToString();
                string isKernelMode = parentClass.isKernelMode.ToString();
                string isUseAppPoolCredentials = parentClass.isUseAppPoolCredentials.ToString();
                StringBuilder warningMessage = new StringBuilder();

                SC_Trace.Write("Start generate view isUseAppPoolCredentials: '{0}'.", isUseAppPoolCredentials);

                // A site ID of -1 skips all detail output and shows only the failure and
                // invalid-site lines.
                if (parentClass.SiteID >= 0)
                {
                    // IsWarning is tested before IsSuccess because a warning result also has
                    // IsSuccess set to true.
                    if (IsWarning == true)
                    {
						view.CreateText(Properties.Resources.Line1Warning).ForeColor = Color.OrangeRed;
                        view.CreateButtonList().Add(SourceCode.Configuration.Checklist.Properties.Resources.Repair, new Action(parentClass.Repair));
                        if (parentClass.InvalidWebConfig != true)
                        {
                            CanRepair = true;
                        }
                    }
                    else if (IsSuccess == true)
                    {
						view.CreateText(Properties.Resources.Line1Pass).ForeColor = Color.Green;
                    }
                    else
                    {
						view.CreateText(Properties.Resources.Line1Fail).ForeColor = Color.Red;
                        view.CreateButtonList().Add(SourceCode.Configuration.Checklist.Properties.Resources.Repair, new Action(parentClass.Repair));
                        if (parentClass.InvalidWebConfig != true)
                        {
                            CanRepair = true;
                        }
                    }

					view.CreateText(String.Format(TaskResources.DirectoryEntryValue_CurrentValue, currentSettings));

                    // An unreadable configuration shows the stored failure text instead of the
                    // recommendation and settings sections.
                    if (parentClass.InvalidWebConfig == true)
                    {
						view.CreateText(String.Format(TaskResources.DirectoryEntryValue_InvalidWebConfig));
                        view.CreateText(String.Format("Details: {0}", parentClass.FailureMessage.ToString()));
                    }
                    else
                    {
                        switch (entryProperty)
                        {
                            case "ntauthenticationproviders":
                                // Messages pick the site or directory wording by whether
                                // virtualDirectory is empty, and the spn or plain wording by
                                // _SPNFound; warning and failure show the recommendation, success
                                // does not.
                                if (parentClass._SPNExeFound == true)
                                {
                                    if (IsWarning == true)
                                    {
                                        if (virtualDirectory.Length == 0)
                                        {
                                            if (parentClass._SPNFound == true)
                                            {
												warningMessage.AppendLine(
													String.Format(
														TaskResources.iis_auth_site_recommendation_spn,
														parentClass._account,
														entryName,
														entryRecommendedValue));
                                            }
                                            else
                                            { 
                                                warningMessage.AppendLine(
                                                    String.Format(
                                                        TaskResources.iis_auth_site_recommendation,
                                                        parentClass._account,
                                                        entryName,
                                                        entryRecommendedValue));
                                            }
                                        }
                                        else
                                        {
                                            if (parentClass._SPNFound == true)
                                            {
												warningMessage.AppendLine(
                                                    String.Format(
                                                        TaskResources.iis_auth_vdir_recommendation_spn,
                                                        parentClass._account,
                                                        virtualDirectory,
                                                        entryRecommendedValue));
                                            }
                                            else
                                            {
												warningMessage.AppendLine(
                                                    String.Format(
                                                        TaskResources.iis_auth_vdir_recommendation,
                                                        parentClass._account,
                                                        virtualDirectory,
                                                        entryRecommendedValue));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (IsSuccess == true)
                                        {
                                            if (virtualDirectory.Length == 0)
                                            {
                                                if (parentClass._SPNFound == true)
                                                {
													warningMessage.AppendLine(
                                                        String.Format(
                                                            TaskResources.iis_auth_site_success_spn,
                                                            parentClass._account,
                                                            entryName));
                                                }
                                                else
                                                {
													warningMessage.AppendLine(
                                                        String.Format(
                                                            TaskResources.iis_auth_site_success,
                                                            parentClass._account,
                                                            entryName));
                                                }
                                            }
                                            else
                                            { 
                                                if (parentClass._SPNFound == true)
                                                {
													warningMessage.AppendLine(
														String.Format(
															TaskResources.iis_auth_vdir_success_spn,
															parentClass._account,
															entryName));
                                                }
                                                else
                                                {
													warningMessage.AppendLine(
														String.Format(
															TaskResources.iis_auth_vdir_success,
															parentClass._account,
															entryName));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (virtualDirectory.Length == 0)
                                            {
                                                if (parentClass._SPNFound == true)
                                                {
													warningMessage.AppendLine(
														String.Format(
															TaskResources.iis_auth_site_recommendation_spn,
															parentClass._account,
															entryName,
															entryRecommendedValue));
                                                }
                                                else
                                                {
													warningMessage.AppendLine(
														String.Format(
															TaskResources.iis_auth_site_recommendation,
															parentClass._account,
															entryName,
															entryRecommendedValue));
                                                }
                                            }
                                            else
                                            {
                                                if (parentClass._SPNFound == true)
                                                {
													warningMessage.AppendLine(
														String.Format(
															TaskResources.iis_auth_vdir_recommendation_spn,
															parentClass._account,
															virtualDirectory,
															entryRecommendedValue));
                                                }
                                                else
                                                {
													warningMessage.AppendLine(
														String.Format(
															TaskResources.iis_auth_vdir_recommendation,
															parentClass._account,
															virtualDirectory,
															entryRecommendedValue));
                                                }
                                            }
                                        }
                                    }
                                    // One line is produced, because exactly one branch above
                                    // appends to the builder.
                                    view.CreateText(warningMessage.ToString());
                                }
                                else
                                {
									view.CreateText(String.Format(TaskResources.iis_auth_spn_exe_notfound)).ForeColor = Color.Red;
                                }
                                break;

                            // With the ignore-provider flag, the two conditions are complementary,
                            // so exactly one success or failure line is added; without it the
                            // choice depends only on IsWarning.
                            case "anonymousauthenticationproviders":
                                StringBuilder messageAnon = new StringBuilder();
                                if (parentClass.IgnoreAuthProvider == true)
                                {
                                    if ((IsSuccess == true) && (IsWarning == false))
                                    {
                                        if (virtualDirectory.Length == 0)
                                        {
											messageAnon.AppendLine(
                                                  String.Format(
                                                      TaskResources.iis_authneg_anonymous_site_success,
                                                      entryName));
                                        }
                                        else
                                        {
											messageAnon.AppendLine(
                                                  String.Format(
                                                      TaskResources.iis_req_anonymous_auth_vdir_success,
                                                      virtualDirectory));
                                        }
                                    }
                                    if ((IsSuccess == false) || (IsWarning == true))
                                    {
                                        if (virtualDirectory.Length == 0)
                                        {
											messageAnon.AppendLine(
                                                  String.Format(
                                                      TaskResources.iis_authneg_anonymous_site_failure,
                                                      entryName));
                                        }
                                        else
                                        {
											messageAnon.AppendLine(
                                                  String.Format(
                                                      TaskResources.iis_req_anonymous_auth_vdir_failure,
                                                      virtualDirectory));
                                        }
                                    }
                                }
                                else
                                {
                                    if (IsWarning == true)
                                    {
                                        if (virtualDirectory.Length == 0)
                                        {
											messageAnon.AppendLine(
                                                  String.Format(
                                                      TaskResources.iis_authneg_anonymous_site_failure,
                                                      entryName));
                                        }
                                        else
                                        {
											messageAnon.AppendLine(
                                                  String.Format(
                                                      TaskResources.iis_authneg_anonymous_vdir_failure,
                                                      virtualDirectory));
                                        }
                                    }
                                    else
                                    {
                                        if (virtualDirectory.Length == 0)
                                        {
											messageAnon.AppendLine(
                                                  String.Format(
                                                      TaskResources.iis_authneg_anonymous_site_success,
                                                      entryName));
                                        }
                                        else
                                        {
											messageAnon.AppendLine(
                                                  String.Format(
                                                      TaskResources.iis_authneg_anonymous_vdir_success,
                                                      virtualDirectory));
                                        }
                                    }
                                }
                                view.CreateText(messageAnon.ToString());
                                break;

                            default:
                                break;
                        }

						// The settings list always shows Windows, anonymous and forms; the
						// kernel-mode and app-pool lines use the same condition under which
						// OnValidate refreshed those values.
						view.CreateText(TaskResources.DirectoryEntryValue_Settings).IsBold = true;

						StringBuilder settings = new StringBuilder();
                        settings.AppendLine(String.Format(TaskResources.DirectoryEntryValue_WindowsAuth, isWinAuth.ToString()));
                        settings.AppendLine(String.Format(TaskResources.DirectoryEntryValue_AnonAuth, isAnonymousAuth));
                        settings.AppendLine(String.Format(TaskResources.DirectoryEntryValue_FormsAuth, isFormsAuth));

                        if ((entryProperty == "ntauthenticationproviders") && (isWinAuth == true) && (parentClass.isIIS7 == true))
                        {
							settings.AppendLine(String.Format(TaskResources.DirectoryEntryValue_UseKernelModeAuth, isKernelMode));
                            settings.AppendLine(String.Format(TaskResources.DirectoryEntryValue_AppPoolCredentials, isUseAppPoolCredentials));

                            SC_Trace.Write("Start generate view isUseAppPoolCredentials: '{0}'.", isUseAppPoolCredentials);
                        }

                        view.CreateText(settings.ToString());
                    }
                }
                else
                {
                    // Invalid Site
					view.CreateText(Properties.Resources.Line1Fail).ForeColor = Color.Red;
                    // Invalid-site output offers no repair button, so the user cannot start a
                    // repair from this view for an unresolved site.
                    view.CreateText(String.Format(TaskResources.DirectoryEntryValue_InValidSite, entryName));
                }
            }
		}
        #endregion
	}
}
