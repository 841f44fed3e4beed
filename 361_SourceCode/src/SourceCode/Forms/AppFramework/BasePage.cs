using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// The base of the site's pages, with the script helpers that pages, handlers and the application share.
    /// </summary>
    public class BasePage : Page
    {
        private static readonly Regex _tridentVersion = new Regex(@"Trident/(\d+)", RegexOptions.Compiled);

        /// <summary>
        /// Whether pages take the bundles' static files (UseBundledFiles) rather than each file.
        /// </summary>
        public static bool UseBundledFiles
        {
            get { return BundlingUtility.UseBundledFiles; }
        }

        public static bool UseMinifiedFiles
        {
            get { return BundlingUtility.UseMinifiedFiles; }
        }

        /// <summary>
        /// The theme the page links its style bundles for: the "Style" app setting, as the master pages read it.
        /// </summary>
        public string Style
        {
            get { return System.Configuration.ConfigurationManager.AppSettings["Style"]; }
        }

        /// <summary>
        /// Registers the script bundle ~/Bundles/Js/{name}: its static file when bundled files are used and it has
        /// one, else each of its files.
        /// </summary>
        public static void RegisterJSBundle(Page page, string name)
        {
            string path = name.StartsWith("~") ? name : "~/Bundles/Js/" + name;
            string bundled;
            if (UseBundledFiles && ControlUtils.Instance.ControlJsBundles.TryGetValue(path, out bundled))
            {
                RegisterJavaScript(page, bundled);
                return;
            }

            string rendered = System.Web.Optimization.Scripts.RenderFormat("{0}", path).ToString();
            foreach (string url in rendered.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                RegisterJavaScript(page, HttpUtility.HtmlDecode(url.Trim()));
            }
        }

        /// <summary>
        /// Links the style bundle at the path: its static file when bundled files are used and it has one, else
        /// the bundle's URL.
        /// </summary>
        public static void RegisterCssBundle(Page page, string path)
        {
            string url;
            if (!(UseBundledFiles && ControlUtils.Instance.ControlCssBundles.TryGetValue(path, out url)))
            {
                url = BundlingUtility.StylesUrl(path);
            }

            var link = new HtmlLink { Href = page.ResolveUrl(url) };
            link.Attributes["rel"] = "stylesheet";
            link.Attributes["type"] = "text/css";
            page.Header?.Controls.Add(link);
        }

        public static void RegisterJavaScript(Page page, string url)
        {
            string resolved = url.StartsWith("/") || url.Contains("://") ? url : page.ResolveUrl(url);
            page.ClientScript.RegisterClientScriptInclude(typeof(BasePage), resolved, resolved);
        }

        public void RegisterJavaScript(string url)
        {
            RegisterJavaScript(this, url);
        }

        /// <summary>
        /// Registers a script block once per page; as a startup script (after the form) when asked.
        /// </summary>
        public static void RegisterJavaScriptBlock(Page page, string script, bool startup = false)
        {
            string key = script.GetHashCode().ToString();
            if (startup)
            {
                page.ClientScript.RegisterStartupScript(typeof(BasePage), key, script, true);
            }
            else
            {
                page.ClientScript.RegisterClientScriptBlock(typeof(BasePage), key, script, true);
            }
        }

        public void RegisterJavaScriptBlock(string script)
        {
            RegisterJavaScriptBlock(this, script);
        }

        /// <summary>
        /// Registers the resource script handler (~/JsonResources.axd) for the named global resources in the current UI
        /// culture: each becomes the script object Resources.{name}, or with --JSVAR and --LOC after its name, variables of
        /// its texts.
        /// </summary>
        public void RegisterResourceJson(string[] resources)
        {
            RegisterJavaScript(string.Format("~/JsonResources.axd?culture={0}&resources={1}", System.Threading.Thread.CurrentThread.CurrentUICulture.Name, string.Join(",", resources)));
        }

        /// <summary>
        /// Registers the texts of the named global resources as script variables: {name}_{key} when prefixed with the
        /// resource's name, else loc{key}.
        /// </summary>
        public void TransformResourceToJSVar(string[] resources, bool prefixWithResourceName)
        {
            RegisterResourceJson(resources.Select(resource => resource + (prefixWithResourceName ? "--JSVAR" : "--LOC")).ToArray());
        }

        /// <summary>
        /// Registers the runtime style sheets, scripts and resource scripts of the SDK controls built in this request (the
        /// control types they record as they are made), with their files of the page's theme (the SFTheme item).
        /// </summary>
        public void EnsureSDKControlResources()
        {
            var controlTypes = Context.Items["SDKEnsuredControlTypes"] as Dictionary<Type, SourceCode.Forms.Controls.Web.SDK.BaseControl>;
            if (controlTypes == null)
            {
                return;
            }

            var theme = Context.Items["SFTheme"] as string;
            var scripts = new List<string>();
            var styleSheets = new List<string>();
            foreach (var control in controlTypes.Values.Distinct())
            {
                control.ProcessBundles();
                List<string> themeResources = null;
                if (theme != null && control.ThemeResources != null)
                {
                    control.ThemeResources.TryGetValue(theme, out themeResources);
                }

                SourceCode.Forms.Controls.Web.SDK.Utilities.BundlingHelper.EnsureControlResources(control.Bundles, this, true, scripts, styleSheets, theme, themeResources);
                SourceCode.Forms.Controls.Web.SDK.Utilities.BundlingHelper.EnsureControlJsonResources(control.Bundles, this, true);
            }
        }

        /// <summary>
        /// Shows the exception on the site's error page (which shows the request's last error) in place of this page.
        /// </summary>
        public void TransferExceptionToErrorPage(Exception ex)
        {
            Context.AddError(ex);
            try
            {
                Server.Transfer("~/Error.aspx");
            }
            finally
            {
                // The error page has shown it: the request ends without an error of its own.
                Context.ClearError();
            }
        }

        /// <summary>
        /// Links a style sheet of the site with the current file version.
        /// </summary>
        public void RegisterStyleSheet(string path)
        {
            ControlUtils.Instance.RegisterStyleSheet(this, path, true, false);
        }

        /// <summary>
        /// Links a style sheet at its own address (a style profile's file), as given.
        /// </summary>
        public void RegisterExternalStyleSheet(string url)
        {
            ControlUtils.Instance.RegisterStyleSheet(this, url, false, false, false, false);
        }

        /// <summary>
        /// Adds a script at its own address (a style profile's file), as given.
        /// </summary>
        public void RegisterExternalScript(string url)
        {
            ControlUtils.Instance.RegisterJavaScript(this, url, false, false, false);
        }

        /// <summary>
        /// Adds a style block to the html head after the style sheets registered so far, so that it overrides them; with
        /// its id when one is given.
        /// </summary>
        public void RegisterOrderedStyleSheetBlock(string css, string id)
        {
            var style = new HtmlGenericControl("style") { InnerHtml = css };
            style.Attributes["type"] = "text/css";
            if (!string.IsNullOrEmpty(id))
            {
                style.ID = id;
            }

            Header.Controls.Add(style);
        }

        /// <summary>
        /// Registers the anti-XSRF settings as the script variables that the page's requests read (__antiXsrfEnabled,
        /// __xsrfTokenName, __xsrfCookieName): the module's AntiXSRF.* settings with its defaults, the names HTML-encoded
        /// as the module compares them.
        /// </summary>
        public static void RegisterAntiXsrfJsVariables(Page page)
        {
            bool enabled = XmlConvert.ToBoolean(ConfigurationHelper.GetConfigurationString("AntiXSRF.Enabled", "true").ToLowerInvariant());
            string tokenName = HttpUtility.HtmlEncode(ConfigurationHelper.GetConfigurationString("AntiXSRF.TokenName", "XSRFToken"));
            string cookieName = HttpUtility.HtmlEncode(ConfigurationHelper.GetConfigurationString("AntiXSRF.CookieName", "XSRFCookie"));
            RegisterJavaScriptBlock(page, string.Format("var __antiXsrfEnabled = {0}; var __xsrfTokenName = '{1}'; var __xsrfCookieName = '{2}';",
                enabled.ToString().ToLowerInvariant(), EscapeStringForJsVariable(tokenName), EscapeStringForJsVariable(cookieName)));
        }

        /// <summary>
        /// Escapes a value for a javascript string literal, apostrophes and quotes included.
        /// </summary>
        public static string EscapeStringForJsVariable(string value)
        {
            return EscapeStringForJsVariable(value, true, true);
        }

        /// <summary>
        /// Escapes a value for a javascript string literal. Backslashes are doubled first, so the escapes added after
        /// them are not doubled; new lines and tabs are always escaped.
        /// </summary>
        public static string EscapeStringForJsVariable(string value, bool escapeApos, bool escapeQuotes = true)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            value = value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
            if (escapeApos) value = value.Replace("'", "\\'");
            if (escapeQuotes) value = value.Replace("\"", "\\\"");
            return value;
        }

        /// <summary>
        /// The script that hands the current environment's fields to the page (__environmentFields, name to value),
        /// with only the field types that the runtime may show (sensitive ones are left out).
        /// </summary>
        public static string EnvironmentSettingsJS
        {
            get
            {
                var fields = new System.Collections.Generic.Dictionary<string, string>();
                var environmentFields = new Runtime.EnvField.ValueProvider().GetEnvironmentFields();
                if (environmentFields != null)
                {
                    foreach (SourceCode.EnvironmentSettings.Client.EnvironmentField envField in environmentFields)
                    {
                        if (SourceCode.Forms.Utilities.EnvironmentFieldHelper.EnvironmentFieldTypeAllowed(envField))
                        {
                            fields[envField.FieldName] = envField.Value;
                        }
                    }
                }

                return "var __environmentFields = " + Newtonsoft.Json.JsonConvert.SerializeObject(fields) + ";";
            }
        }

        /// <summary>
        /// The script that hands the signed-in user's settings to the page (__userSettings, name to value).
        /// </summary>
        public static string GetUserSettingsJs(HttpContext context)
        {
            var settings = new System.Collections.Generic.Dictionary<string, string>();
            if (context.User != null && context.User.Identity.IsAuthenticated)
            {
                foreach (SourceCode.Forms.Client.Setting setting in ConnectionClass.GetFormsClient().GetUserSettings(SourceCode.Forms.Client.SettingType.User, Guid.Empty))
                {
                    settings[setting.Name] = setting.Value;
                }
            }

            return "var __userSettings = " + Newtonsoft.Json.JsonConvert.SerializeObject(settings) + ";";
        }

        /// <summary>
        /// The signed-in user's session details as JSON (Name, FQN, DisplayName, Email), as the forms server knows them.
        /// </summary>
        public static string GetSessionDetails(HttpContext context)
        {
            SourceCode.Forms.Client.User user = ConnectionClass.GetFormsClient().User;
            return Newtonsoft.Json.JsonConvert.SerializeObject(new { user.Name, user.FQN, user.DisplayName, user.Email });
        }

        /// <summary>
        /// Internet Explorer in compatibility view reports an older version than it is; its Trident token gives the
        /// real one (Trident/4 is IE 8, each later Trident one version more).
        /// </summary>
        public static int FixIEBrowserVersion(int majorVersion)
        {
            var userAgent = HttpContext.Current?.Request.UserAgent;
            var match = userAgent == null ? Match.Empty : _tridentVersion.Match(userAgent);
            if (match.Success)
            {
                return Math.Max(majorVersion, int.Parse(match.Groups[1].Value) + 4);
            }

            return majorVersion;
        }
    }
}
