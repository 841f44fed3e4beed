/*
 * Warms up the Forms web application on request. It switches connections to the app-pool identity
 * and resolves that identity. It then initializes script bundling, builds common resource JSON,
 * runs the compression helpers once and registers the script bundles on the page. It can also
 * pre-load forms, views and SmartObjects into cache, as chosen by appSettings. Every step is
 * logged both to the shared logger and to the page's messages literal, so the response shows the
 * progress. Each pre-cache category has its own try/catch, so one failing category doesn't stop
 * the next, while an error anywhere else ends the remaining steps through the outer catch.
 */
using System;
using System.IO;
using System.Web;
using System.Net;
using System.Xml;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Configuration;
using System.IO.Compression;
using System.Security.Cryptography;

using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Caching;
using SourceCode.Forms.Controls.Web;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Views;

using System.Threading.Tasks;

namespace SourceCode.Forms
{
    public class Warmup : BasePage
    {
        /// <summary>
        /// Page controls bound by name; messages collects one HTML line per Log call for display in
        /// the response.
        /// </summary>
        protected HtmlForm form1;
        protected Literal messages;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.Information, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), "Start");
                // Set before any other ConnectionClass call in this method, so every later call
                // here runs with this flag already on.
                ConnectionClass.ConnectAsAppPool = true;

                Log(LogType.Debug, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), "Get AppPool IdentityName...");
                ConnectionClass.GetAppPoolIdentityIdentifier();

                Log(LogType.Debug, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), "Get AppPool User...");
                ConnectionClass.GetAppPoolUser();

                Log(LogType.Debug, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), "Initialize bundle compilation and monitoring...");
                BundlingUtility.Init(Context);

                Log(LogType.Debug, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), @"Generating common resources JSON...");
                RegisterResourceJson(new[] { "MessageBox", "WizardButtons", "RuntimeMessages", "CommonActions", "Filtering", "CommonLabels", "CommonPhrases", "Runtime--LOC", "ContextTree--JSVAR", "ExceptionHandler","Categories","ObjectNames" });

                Log(LogType.Debug, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), @"Initialize compression and decompression components...");
                // A 1024-byte buffer is compressed with Deflate and round-tripped through GZip
                // once; the results are discarded and only the first use of these components
                // matters.
                var random = new System.Random();
                var bytes = new byte[1024 * 1];

                CompressionUtility.Deflate(bytes, CompressionMode.Compress);
                CompressionUtility.GZip(CompressionUtility.GZip(bytes, CompressionMode.Compress), CompressionMode.Decompress);

                Log(LogType.Debug, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), @"Precreating ScriptToolkitManager...");
                // ASP.NET permits only one ScriptManager per page, so one is added only when the
                // page doesn't already have one.
                if (ScriptManager.GetCurrent(this) is null)
                {
                    var scriptManager = new ToolkitScriptManager();

                    scriptManager.ScriptMode = ScriptMode.Release;
                    scriptManager.Scripts.Add(new ScriptReference("SourceCode.Forms.Controls.Web.Shared.ControlUtils.UtilitiesBehaviour.js", "SourceCode.Forms.Controls.Web.Shared"));
                    Form.Controls.Add(scriptManager);
                }

                Log(LogType.Debug, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), "Registering script bundle on page: Common...");
                // The legacy flag picks which of two Common bundles is registered; exactly one of
                // them is.
                if (!BundlingUtility.LegacyBrowserSupport)
                {
                    RegisterJSBundle(Page, "Common");
                }
                else
                {
                    RegisterJSBundle(Page, "CommonLegacy");
                }

                Log(LogType.Debug, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), "Registering script bundle on page: DT...");
                // Design-time bundles are registered only outside runtime mode, while RT below is
                // registered in both modes.
                if (!ConnectionClass.IsRuntime)
                {
                    RegisterJSBundle(Page, "DT");
                    RegisterJSBundle(Page, "DTStyleProfileDesigner");
                }

                Log(LogType.Debug, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), "Registering script bundle on page: RT...");
                RegisterJSBundle(Page, "RT");

                Log(LogType.Debug, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), "Initialize HttpWebRequest internal proxies...");
                // HttpWebRequest.Create builds a request object without sending anything; per the
                // log line above, this sets up the class's internals early.
                var requestLocal = (HttpWebRequest)HttpWebRequest.Create(new Uri("http://localhost/"));
                var requestPageUrl = Request.Url.GetLeftPart(UriPartial.Authority) + Request.ApplicationPath + "/Runtime/{0}/{1}/";
                var requestBoundPageUrl = Request.ApplicationPath + "/Runtime/{0}.aspx?_name={1}&_mode=prerender";

                var tasks = new List<Task>();

                // A missing setting defaults to "false". Lower-casing lets "True" parse, since
                // XmlConvert.ToBoolean accepts only "true", "false", "1" or "0". A value like
                // "yes" throws FormatException into the outer catch and skips every later step.
                var preCacheAllForms = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.Warmup.PreCache.AllForms"] ?? "false").ToLowerInvariant());
                string[] preCacheFormNames = null;
                var preCacheFormNamesConfiguration = ConfigurationManager.AppSettings["Forms.Warmup.PreCache.FormNames"];

                if (!String.IsNullOrEmpty(preCacheFormNamesConfiguration))
                {
                    // Splits on ';' or ',' without removing empties, so "A;;B" yields three names,
                    // one of them empty.
                    preCacheFormNames = preCacheFormNamesConfiguration.Split(new[] { ';', ',' });
                }

                try
                {
                    // When the all-forms flag is true, the configured name list is ignored.
                    if (preCacheAllForms)
                    {
                        Log(LogType.Debug, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), "Pre-cache ALL Forms");

                        // Reads the full form list and then requests all of them by GUID in a
                        // single GetForms call.
                        var forms = ConnectionClass.GetFormsManager().GetForms();
                        var formGuids = new List<Guid>();

                        foreach (FormInfo form in forms.Forms)
                        {
                            formGuids.Add(form.Guid);
                        }

                        ConnectionClass.GetFormsClient().GetForms(formGuids.ToArray());
                    }
                    else if (!(preCacheFormNames is null))
                    {
                        Log(LogType.Debug, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), "Pre-cache Forms '{0}'", String.Join("', '", preCacheFormNames));

                        ConnectionClass.GetFormsClient().GetForms(preCacheFormNames);
                    }
                }
                catch (Exception ex)
                {
                    // Logged and swallowed so view and SmartObject pre-caching still run; CRLFs
                    // become "<br/>" so the stack trace shows line by line in the HTML literal.
                    Log(LogType.Error, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), "Failed to pre-cache Forms: {0}", ex.ToString().Replace("\r\n", "<br/>\r\n"));
                }

                // Same parsing and precedence as the form settings above, applied to views.
                var preCacheAllViews = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.Warmup.PreCache.AllViews"] ?? "false").ToLowerInvariant());
                string[] preCacheViewNames = null;
                var preCacheViewNamesConfiguration = ConfigurationManager.AppSettings["Forms.Warmup.PreCache.ViewNames"];

                if (!String.IsNullOrEmpty(preCacheViewNamesConfiguration))
                {
                    preCacheViewNames = preCacheViewNamesConfiguration.Split(new[] { ';', ',' });
                }

                try
                {
                    if (preCacheAllViews)
                    {
                        Log(LogType.Debug, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), "Pre-cache ALL Views");

                        var views = ConnectionClass.GetFormsManager().GetViews();
                        var viewGuids = new List<Guid>();

                        foreach (ViewInfo view in views.Views)
                        {
                            viewGuids.Add(view.Guid);
                        }

                        ConnectionClass.GetFormsClient().GetViews(viewGuids.ToArray());
                    }
                    else if (!(preCacheViewNames is null))
                    {
                        Log(LogType.Debug, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), "Pre-cache Views '{0}'", String.Join("', '", preCacheViewNames));

                        ConnectionClass.GetFormsClient().GetViews(preCacheViewNames);
                    }
                }
                catch (Exception ex)
                {
                    Log(LogType.Error, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), "Failed to pre-cache Views: {0}", ex.ToString().Replace("\r\n", "<br/>\r\n"));
                }

                // Same flag and name-list parsing for SmartObjects; the try/catch here wraps only
                // the named branch.
                var preCacheAllSmartObjects = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.Warmup.PreCache.AllSmartObjects"] ?? "false").ToLowerInvariant());
                string[] preCacheSmartObjectNames = null;
                var preCacheSmartObjectNamesConfiguration = ConfigurationManager.AppSettings["Forms.Warmup.PreCache.SmartObjectNames"];

                if (!String.IsNullOrEmpty(preCacheSmartObjectNamesConfiguration))
                {
                    preCacheSmartObjectNames = preCacheSmartObjectNamesConfiguration.Split(new[] { ';', ',' });
                }

                if (preCacheAllSmartObjects)
                {
                    Log(LogType.Debug, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), "Pre-cache ALL SmartObjects");
                }
                else if (!(preCacheSmartObjectNames is null))
                {
                    Log(LogType.Debug, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), "Pre-cache SmartObjects '{0}'", String.Join("', '", preCacheSmartObjectNames));
                    try
                    {
                        // Fetches the named SmartObjects in one call and stores each result in the
                        // Forms cache one at a time; an exception stops the loop, leaving earlier
                        // ones cached.
                        foreach (var so in ConnectionClass.GetSmartObjectClient().GetSmartObjects(preCacheSmartObjectNames))
                        {
                            SourceCode.Forms.Caching.Cache.SetSmartObject(so);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log(LogType.Error, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), "Failed to pre-cache SmartObjects: {0}", ex.ToString().Replace("\r\n", "<br/>\r\n"));
                    }
                }

                // Task failures surface from WaitAll as an AggregateException, which is logged and
                // not rethrown.
                try
                {
                    Task.WaitAll(tasks.ToArray());
                }
                catch (Exception ex)
                {
                    Log(LogType.Error, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), "Failed to prerender forms and views: {0}", ex.ToString().Replace("\r\n", "<br/>\r\n"));
                }

                Log(LogType.Information, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), "End");
            }
            catch (Exception ex)
            {
                // Any error outside the per-category catches ends the warm-up here; it is sent to
                // the exception logger and also shown on the page.
                Logging.Instance.LogException(ex, nameof(Warmup));

                Log(LogType.Error, LoggingCategoryType.Startup, nameof(Warmup), nameof(Page_Load), "Exception: {0}", ex.ToString().Replace("\r\n", "<br/>\r\n"));
            }
        }

        /// <summary>
        /// Writes to the shared log and appends a formatted line to the messages literal. For
        /// example, Log(Information, Startup, "Warmup", "Page_Load", "Start") appends "Information:
        /// Startup: Warmup.Page_Load: Start&lt;br/&gt;". The message is passed through
        /// String.Format even with no arguments, so literal braces in a message would throw.
        /// </summary>
        private void Log(LogType logType, LoggingCategoryType category, string type, string method, string message, params object[] arguments)
        {
            Logging.Instance.WriteToLog(logType, category, type, method, message, arguments);
            messages.Text += String.Format("{0}: {1}: {2}.{3}: {4}<br/>\r\n", logType, category, type, method, String.Format(message, arguments));
        }
    }
}
