/*
 * Serves the designer page. On each request it may switch the ASP.NET theme, then refuses mobile
 * or unsupported browsers, users without designer permission, and workflows locked by another
 * user, and only then writes index.html straight to the response. Page_PreInit picks the theme and
 * the checks run later in OnInit. Each refusal hands the request to another page with
 * Server.Transfer, which ends this page's processing, so later checks and Page_Load do not run. A
 * static table of minimum browser versions, filled from the SupportedBrowsers app setting, is
 * shared by every request and guarded by locking on the table itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using SourceCode.Designer.Client;
using ProcessInfo = SourceCode.WebDesigner.Management.ProcessInfo;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.BaseClasses;
using SourceCode.WebDesigner.Interfaces.Providers;
using SourceCode.WebDesigner.Management;
using SourceCode.WebDesigner.ServerProvider;
using SourceCode.BeltaTia.Svg;
using System.Web.UI;
using Constants = SourceCode.Designer.Client.FrameworkMethodInfoConstants;

namespace SourceCode.BeltaTia
{
    [GenerateNewAntiXSRFToken]
    public class BeltaTia : Page
    {
        private const string Template_Path = "templates";
        private const string Templates_Json_Filename = "templateRegistry.{0}.json";
        private const string Templates_Js_Filename = "templates.js";

        public IDesignerClient designerClient { get; set; }

        public IProcessDataProvider processDataProvider { get; set; }

        public IAuthorizationProvider authorizationProvider { get; set; }

        /// <summary>
        /// Maps a browser name to a two-item array holding its minimum major version as an int and
        /// its minimum minor version as a double. Because it is static, it lives for the whole
        /// application domain and is shared by every request.
        /// </summary>
        private static IDictionary SupportedBrowsers = new Dictionary<string, object[]>();

        #region Events

        protected void Page_PreInit(object sender, EventArgs e)
        {
            // Determine what theme needs to be in use, if anything.
            var themesList =
                Directory.GetDirectories(Server.MapPath("~/App_Themes"))
                    .Select(folder => new DirectoryInfo(folder).Name)
                    .ToList();

            // A value is applied only when it matches the name of an existing folder under
            // App_Themes, so an unknown or empty _theme leaves the default theme in place.
            var themeName = Request.Params["_theme"];

            if (!string.IsNullOrEmpty(themeName) && themesList.IndexOf(themeName) > -1)
                Page.Theme = themeName;

            // Runs on every request, before the permission and lock checks in OnInit.
            var customWizardStepsFileManager = new CustomWizardStepsFileManager(designerClient);
            customWizardStepsFileManager.EnsureSymbolFile();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The file is read from the application base directory on every request and written
            // as-is, with no caching or templating.
            Response.Write(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "index.html")));
        }

        protected override void OnInit(EventArgs e)
        {
            // The setting is a semicolon-separated list of Name/major.minor entries, for example
            // "Chrome/60.5;IE/11.0", which stores Chrome as [60, 5.0] and IE as [11, 0.0]. A
            // missing setting yields one empty entry, which the length check skips, and entries
            // without a dotted version are ignored.
            var browsers = new List<string>((ConfigurationManager.AppSettings["SupportedBrowsers"] ?? "").Split(';'));
            foreach (var browser in browsers)
            {
                var parts = browser.Split('/');
                if (parts.Length < 2) continue;
                var version = Regex.Match(parts[1], @"(\d+)\.(\d+)");
                if (version.Success)
                {
                    var major = version.Groups[1].Value;
                    var minor = version.Groups[2].Value;
                    lock (SupportedBrowsers)
                    {
                        // An existing name is never overwritten, so later duplicates in the
                        // setting, and changes to the setting within the same application domain,
                        // have no effect.
                        if (!SupportedBrowsers.Contains(parts[0]))
                            SupportedBrowsers.Add(parts[0], new object[] {int.Parse(major), double.Parse(minor)});
                    }

                }
            }

            // The browser table must be filled above before this call, because IsBlockedBrowser
            // blocks any name that is missing from it.
            if (IsBlockedBrowser(Request))
                Server.Transfer("~/BlockedBrowser.aspx");

            // Check Authentication
            var currentUrl = HttpContext.Current.Request.Url;
            // Requests whose path contains Viewflow.aspx skip the permission check; all others
            // need HasDesignerPermissions to pass for the current context user.
            if (!currentUrl.AbsolutePath.Contains("Viewflow.aspx") && !authorizationProvider.HasDesignerPermissions(Utilities.GetContextUser()))
                Server.Transfer("~/UnauthorizedUser.aspx");

            // Check if a flow is not currently locked
            if (processDataProvider.IsLockedWorkflow(Request.QueryString["id"])) Server.Transfer("~/ErrorWorkflowLocked.aspx", true);

            base.OnInit(e);
        }

        /// <summary>
        /// Returns true when the request should be refused. Mobile user agents are refused first.
        /// Otherwise the name and version start from the ASP.NET browser capabilities and are
        /// replaced by values parsed from the user-agent string when it names IE (Trident), Edge,
        /// Opera (OPR) or Chrome. The browser passes only if its name is in SupportedBrowsers and
        /// its version is at least the stored minimum.
        /// </summary>
        protected static bool IsBlockedBrowser(HttpRequest request)
        {
            var browser = request.Browser;

            //Mobile is not supported from the time beign
            if (!String.IsNullOrEmpty(request.UserAgent) && IsMobile(request.UserAgent.ToLower())) return true;

            var name = browser.Browser;
            var major = browser.MajorVersion;
            var minor = browser.MinorVersion;

            var userAgent = request.UserAgent;

            if (!String.IsNullOrEmpty(userAgent))
            {
                // The tokens are tested in this order because Edge and Opera user-agent strings
                // also contain "Chrome", so testing Chrome first would misname them.
                if (userAgent.Contains("Trident"))
                {
                    // Adding these names to the capabilities object makes later IsBrowser checks
                    // against it match, even when the browser definition files did not recognise
                    // the agent.
                    if (!browser.IsBrowser("IE"))
                    {
                        browser.AddBrowser("ie");
                        browser.AddBrowser("ie6plus");
                        browser.AddBrowser("ie10plus");
                    }

                    name = "IE";

                    var isValidVersion = false;
                    string verStr = null, minVerStr = null;

                    // The rv: token gives the version directly; the Trident token is used only
                    // when rv: is absent.
                    var version = Regex.Match(userAgent, @"rv:(\d+)\.(\d+)");
                    if (version.Success)
                    {
                        isValidVersion = true;
                        verStr = version.Groups[1].Value;
                        minVerStr = version.Groups[2].Value;
                    }
                    else
                    {
                        version = Regex.Match(userAgent, @"Trident/(\d+)\.(\d+)");
                        if (version.Success)
                        {
                            int ver;
                            isValidVersion = int.TryParse(version.Groups[1].Value, out ver);
                            if (isValidVersion)
                            {
                                // For example, "Trident/7.0" yields major 11 and minor 0, and
                                // "Trident/6.0" yields 10 and 0.
                                ver += 4;
                                verStr = ver.ToString("d");
                                minVerStr = version.Groups[2].Value;
                            }
                        }
                    }
                    // If neither pattern matched, the version from the capabilities object is kept
                    // while the name is still forced to IE.
                    if (isValidVersion)
                    {
                        major = int.Parse(verStr);
                        minor = double.Parse(minVerStr);
                    }
                }
                else if (userAgent.Contains("Edge"))
                {
                    if (!browser.IsBrowser("Edge"))
                    {
                        browser.AddBrowser("edge");
                    }
                    name = "Edge";

                    var version = Regex.Match(userAgent, @"Edge/(\d+)\.(\d+)");
                    if (version.Success)
                    {
                        var verStr = version.Groups[1].Value;
                        var minVerStr = version.Groups[2].Value;
                        major = int.Parse(verStr);
                        minor = double.Parse(minVerStr);

                    }
                }
                else if (userAgent.Contains("OPR"))
                {
                    if (!browser.IsBrowser("OPR"))
                    {
                        browser.AddBrowser("opera");
                    }
                    name = "Opera";
                    var version = Regex.Match(userAgent, @"OPR/(\d+)\.(\d+)");

                    if (version.Success)
                    {
                        var verStr = version.Groups[1].Value;
                        var minVerStr = version.Groups[2].Value;
                        major = int.Parse(verStr);
                        minor = double.Parse(minVerStr);

                    }
                }
                else if (userAgent.Contains("Chrome"))
                {
                    if (!browser.IsBrowser("Chrome"))
                    {
                        browser.AddBrowser("chrome");
                    }
                    name = "Chrome";

                    var version = Regex.Match(userAgent, @"Chrome/(\d+)\.(\d+)");
                    if (version.Success)
                    {
                        var verStr = version.Groups[1].Value;
                        var minVerStr = version.Groups[2].Value;
                        major = int.Parse(verStr);
                        minor = double.Parse(minVerStr);
                    }
                }
            }

            // A browser with no entry in the table is blocked. This includes any agent not matched
            // above whose capabilities name is not configured.
            object[] array;
            lock (SupportedBrowsers)
            {
                if (!SupportedBrowsers.Contains(name)) return true;
                array = (object[])SupportedBrowsers[name];
            }

            // Worked example with a Chrome minimum of [60, 5.0]: Chrome 61.0 passes on the major
            // check, 60.7 passes because 5.0 <= 7, and 60.3 and 59.9 are both blocked.
            if ((int)array[0] < major) return false;
            if ((int)array[0] == major && (double)array[1] <= minor)
                return false;

            return true;
        }

        /// <summary>
        /// Matching ignores case because the text is lowercased here. Any one of the listed
        /// substrings, such as "mobile" or "iphone", is enough to count as mobile.
        /// </summary>
        protected static bool IsMobile(string userAgent)
        {
            userAgent = userAgent.ToLower();
            return userAgent.Contains("iphone") || userAgent.Contains("ppc") || userAgent.Contains("windows ce") || userAgent.Contains("blackberry") || userAgent.Contains("opera mini") || userAgent.Contains("mobile") || userAgent.Contains("palm") || userAgent.Contains("portable");
        }

        /// <summary>
        /// Loads the SmartObject with the fixed GUID below, runs its Read method with FeatureName
        /// "EventPlatform", and returns its IsActive property parsed as a bool. Any exception, or a
        /// value that does not parse, leaves the result false. Once a connection is obtained, the
        /// finally block releases it whatever happens.
        /// </summary>
        protected static bool EventPlatformEnabled()
        {
            var isActive = false;
            SmartObjectClientServer connection = null;
            SmartObject obj;
            try
            {
                connection = ConnectionClass.GetBaseApi<SmartObjectClientServer>();
                obj = connection.GetSmartObject(Guid.Parse("4f18f7cb-e8ce-4c75-a37c-c531f45833b0"));
                obj.Methods["Read"].InputProperties["FeatureName"].Value = "EventPlatform";
                obj.MethodToExecute = "Read";
                bool.TryParse((connection.ExecuteScalar(obj).Properties["IsActive"].Value), out isActive);
            }
            catch
            {
                // ignored
            }
            finally
            {
                if (connection != null)
                {
                    ConnectionClass.Cleanup(connection);
                    connection = null;
                }
            }
            return isActive;
        }

        /// <summary>
        /// Returns true only when the query string has an id, the designer service returns at least
        /// one process for it, and the first process is locked by a user other than the current
        /// one, with names compared ignoring case. A missing id or an empty result gives false,
        /// while a non-numeric id makes int.Parse throw.
        /// </summary>
        protected bool IsLockedWorkflow(HttpRequest request)
        {
            const string featureName = "";
            if (!String.IsNullOrEmpty(request.QueryString["id"]))
            {
                var user = Utilities.GetContextUser();
                var processes = new List<ProcessInfo>();

                // The id is sent as a one-element int array, and the result is read as a JSON
                // array of ProcessInfo objects.
                var result = designerClient.ExecuteFrameworkMethod("standalone", Constants.Id.Process, Constants.ClassId.Processdataservice, Constants.Method.GetProcessesPerIds, featureName, new object[] { new[] { int.Parse(request.QueryString["id"]) } });
                processes.AddRange(JsonConvert.DeserializeObject<List<ProcessInfo>>(result.ToString()));
                if (processes.Count > 0)
                {
                    var process = processes[0];

                    if (!process.IsLocked || String.Equals(process.LockedBy, user, StringComparison.InvariantCultureIgnoreCase)) return false;
                    return true;
                }
            }
            return false;
        }

        #endregion

        public string IsDebugging()
        {
            return "false";
        }

        private object _fileLock = new object();
    }
}
