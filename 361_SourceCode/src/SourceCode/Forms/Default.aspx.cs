/*
 * Code-behind for the designer's main page. During init it redirects mobile user agents and turns
 * off caching. On load it registers script bundles, resource JSON, environment and user settings,
 * recent objects and folders, and header meta tags for the client designer. Feature and designer
 * switches come from application settings and are returned as lowercase "true" or "false" strings,
 * the form JavaScript boolean literals take. One FormsManager is created lazily on first use,
 * shared by the settings property and the page load, and disposed when the page unloads.
 */
namespace SourceCode.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Security.Claims;
    using System.Security.Principal;
    using System.Xml;

    using SourceCode.BPC.Design.Notifications;
    using SourceCode.Forms.AppFramework;
    using SourceCode.Forms.Controls.Web.SDK.Attributes;
    using SourceCode.Forms.Management;
    using SourceCode.Forms.UserControls;
    using SourceCode.Forms.Utilities;
    using SourceCode.Forms.Web.Controls;
    using SourceCode.Forms.Web.Controls.Input;
    using SourceCode.Forms.Controls.Web.SDK.Utilities;
    using SourceCode.HelpFramework;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using SourceCode.Forms.Theming;
    using SourceCode.SmartObjects.Management;
    using SourceCode.Forms.Rendering;
    using SourceCode.Forms.Rendering.Web;
    using System.Web;
    using SourceCode.Forms.Controls.Web.SDK.Rendering;

    [GenerateNewAntiXSRFTokenAttribute]
    public class Default : BasePage
    {
        #region Web Form Designer generated code
        /// <summary>
        /// User avatar
        /// </summary>
        protected UserControls.UserAvatar UserAvatar;
        /// <summary>
        /// Authenticated Pane container
        /// </summary>
        protected PaneContainer AuthenticatedPaneContainer;
        /// <summary>
        /// The Main Content Pane
        /// </summary>
        protected Pane MainContentPane;

        protected Panel DependencyWarningPopup;
        protected Panel DependencyNotifierListPanel;
        protected RadioButtonGroup rbKeepOrRemoveDependenciesGroup;
        protected RadioButton rbKeepDependencies;
        protected RadioButton rbRemoveDependencies;

        #endregion Web Form Designer generated code
        /// <summary>
        /// Both fields are filled lazily by the properties below. _formsManager is also released
        /// and cleared in OnUnload.
        /// </summary>
        private SettingCollection _settingsCollection = null;
        private FormsManager _formsManager = null;

        /// <summary>
        /// Returns the settings collection of the current user
        /// </summary>
        public SettingCollection SettingsCollection
        {
            get
            {
                if (_settingsCollection == null)
                {
                    // Settings are read through the lazily created FormsManager. Later reads reuse
                    // the cached collection as long as it is not null.
                    _settingsCollection = FormsManager.User.Settings;
                }

                return _settingsCollection;
            }
        }

        public FormsManager FormsManager
        {
            get
            {
                if (_formsManager == null)
                {
                    // Created only on first access, so a request that never touches it opens no
                    // manager.
                    _formsManager = ConnectionClass.GetFormsManager();
                }

                return _formsManager;
            }
        }

        protected override void OnUnload(EventArgs e)
        {
            // The null-conditional covers requests where the manager was never created. Clearing
            // the field means any later access builds a fresh manager rather than reusing a
            // disposed one.
            _formsManager?.Dispose();
            _formsManager = null;
            base.OnUnload(e);
        }

        /// <summary>
        /// Resolves the "SystemObjectsEnabled" user setting and writes a default back when it is
        /// absent. The default is false when the user has no settings at all, and true when other
        /// settings exist but this one is missing or empty.
        /// </summary>
        public bool SystemObjectsEnabled
        {
            get
            {
                string key = "SystemObjectsEnabled";
                bool value = true;

                if (SettingsCollection == null || SettingsCollection.Count == 0)
                {
                    value = false;
                    FormsManager.User.Settings[key].Value = XmlConvert.ToString(value);
                }
                else if (SettingsCollectionValueExists(key))
                {
                    // TryParse sets value to false when the stored text is not a boolean, so
                    // unparsable text reads as disabled.
                    bool.TryParse(SettingsCollection[key].Value, out value);
                }
                else
                {
                    value = true;
                    FormsManager.User.Settings[key].Value = XmlConvert.ToString(value);
                }

                return value;
            }
        }

        /// <summary>
        /// Reports whether "styleProfileEnabled" is in Global.EnabledFeatures as "true" or "false".
        /// GetSearchContextTag converts this string back to a bool.
        /// </summary>
        public string styleProfileEnabled()
        {
            return Global.EnabledFeatures.Contains("styleProfileEnabled").ToString().ToLowerInvariant();
        }

        public string designerTranslationEnabled()
        {
            return Global.EnabledFeatures.Contains("DesignerTranslations").ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Mobile user agents are sent to the BlockedBrowserPath setting with mobile=true, before
        /// base initialisation runs. Redirect with endResponse true ends the request, so nothing
        /// after it runs for them. All other responses are marked no-cache and no-store.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            if (IsMobile(Request.UserAgent.ToLower()))
            {
                string issueReportPath = ConfigurationManager.AppSettings["BlockedBrowserPath"];
                Response.Redirect(issueReportPath + "?mobile=true", true);
            }
            base.OnInit(e);
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.Cache.SetNoStore();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            var newTargetEnabled = true;
            var dt = new DesignerFramework();
            var appSettings = ConfigurationManager.AppSettings;

            // Register AntiXSRT JS Variables
            RegisterAntiXsrfJsVariables(Page);

            // Register JS
            if (!BundlingUtility.LegacyBrowserSupport)
            {
                RegisterJSBundle(Page, "Common");
            }
            else
            {
                RegisterJSBundle(Page, "CommonLegacy");
            }

            var pageBody = (HtmlGenericControl)Master.Master.FindControl("PageBody");
            var classNames = new List<string>();

            var collapsedHeader = false;

            // A header=false query value collapses the header. When the query value is absent or
            // true, the CollapsedHeader app setting decides. A header value other than "true" or
            // "false" makes Boolean.Parse throw.
            if (!String.IsNullOrEmpty(Request.QueryString["header"]) && !Boolean.Parse(Request.QueryString["header"]))
            {
                collapsedHeader = true;
            }
            else if (Convert.ToBoolean(appSettings["CollapsedHeader"]))
            {
                collapsedHeader = true;
            }

            // The pageBody check keeps the class out of the list when the master page has no
            // PageBody control.
            if (collapsedHeader && pageBody != null)
            {
                classNames.Add("collapsed-header");
            }

            // A siteclass query value takes precedence over the SiteClass setting and is added as
            // given.
            if (!String.IsNullOrEmpty(Request.QueryString["siteclass"]))
            {
                classNames.Add(Request.QueryString["siteclass"]);
            }
            else if (!String.IsNullOrEmpty(appSettings["SiteClass"]))
            {
                classNames.Add(appSettings["SiteClass"]);
            }

            // Example: header=false and siteclass=dark give the body class "collapsed-header
            // dark".
            if (classNames.Count > 0)
            {
                pageBody.Attributes.Add(@"class", String.Join(" ", classNames.ToArray()));
            }

            // Determine the designer systemparameters and server-side translate them on page load, then pass as a variable to the designer for client-side translation (for designer dialogs etc)
            var designerSystemParameters = Utilities.SystemParameter.SystemParameters;
            // Each parameter is wrapped in single quotes and joined with "', '". For example,
            // parameters A and B give var __systemParameters = ['A', 'B'];. An empty list gives
            // [''], a single empty string.
            RegisterJavaScriptBlock(Page, string.Format("var __systemParameters = ['{0}'];", string.Join("', '", designerSystemParameters)));

            // Register Designer Resources; has to be done after RegisterAntiXsrfJsVariables
            RegisterJavaScriptBlock(EnvironmentSettingsJS + GetUserSettingsJs(Context));

            // Serialises SupportedViewTypes into a hidden form field for client script to read.
            ClientScript.RegisterHiddenField(@"supportedViewTypesXml", SupportedViewTypes.ToXml());

            // Manually transform the resource(s) to set it as JavaScript variable
            TransformResourceToJSVar(
            new[]
            {
                "MessageBox", "WizardButtons", "GenericMappings", "ConditionsViewer", "ContextTree"
            }, true);

            // Register the selected resourcefiles as JSON-objects
            RegisterResourceJson(
            new[]
            {
                "AppStudio", "Categories", "ColorPicker", "CommonActions", "CommonLabels", "CommonPhrases", "ContextTree", "ControlProperties", "Designers", "DependencyFramework", "DependencyHelper", "DependencyObjects", "ExceptionHandler", "ExpressionBuilder", "Filtering", "FormDesigner", "MessageBox", "ObjectNames", "ReportDesigner", "RuleDesigner", "Runtime", "RuntimeMessages", "SmartObjectDesigner", "ViewDesigner", "Wizard", "WizardButtons", "StyleProfileDesigner", "StyleProfileDeveloper", "StyleProfileVariables", "Icons"
            });

            RegisterJSBundle(Page, "DT");

            RegisterJSBundle(Page, "DTStyleProfileDesigner");

            // Register Supported ViewTypes
            ClientScript.RegisterHiddenField(@"supportedViewTypesXml", SupportedViewTypes.ToXml());

            // Register all designer-specific resources
            BundlingHelper.EnsureControlResourcesForDesigner(this, FormsManager.GetControlTypes());

            // Adds a script tag whose source is the AJAXCall handler with method=getthemes, so the
            // browser loads theme data as script from the header.
            var themesScript = new HtmlGenericControl(@"script");
            themesScript.Attributes.Add(@"type", @"text/javascript");
            themesScript.Attributes.Add(@"src", ResolveUrl(@"~/Utilities/AJAXCall.ashx") + "?method=getthemes");
            Header.Controls.Add(themesScript);

            // Set Recent Items
            var user = ConnectionClass.GetCurrentUser();
            // Fetches the user's 10 most recent objects as tree XML tagged "recent". The XML goes
            // through EscapeStringForJsVariable before it is placed in a single-quoted JavaScript
            // literal.
            var recentObjectsXml = dt.GetObjectsTreeData(dt.GetRecentUserObjects(user, 10), newTargetEnabled, true, "recent");
            var recentObjectsJavaScript = @"var recentObjectsXml ='" + EscapeStringForJsVariable(recentObjectsXml) + @"';";
            Page.ClientScript.RegisterStartupScript(typeof(BasePage), "recentObjectsInitXML", recentObjectsJavaScript, true);

            // Same pattern for the 10 most recent folders. Its own startup-script key means both
            // scripts are emitted.
            string recentFoldersXml = dt.GetRecentUserCategoryList(10);
            string recentFoldersJavaScript = @"var recentFoldersXml ='" + EscapeStringForJsVariable(recentFoldersXml) + @"';";
            Page.ClientScript.RegisterStartupScript(typeof(BasePage), "recentFoldersInitXML", recentFoldersJavaScript, true);

            // Application name and navigation button colour meta tags, used by the browser's
            // pinned-site support.
            var appName = new HtmlMeta();
            appName.Name = "application-name";
            appName.Content = "Cytemex Designer";
            Page.Header.Controls.Add(appName);

            var appColor = new HtmlMeta();
            appColor.Name = "msapplication-navbutton-color";
            appColor.Content = "green";
            Page.Header.Controls.Add(appColor);

            // Each enabled designer adds a pinned-site task that opens AppStudio with action=new
            // for its data type. These settings must exist, since ToLower is called on the raw
            // value.
            if (ConfigurationManager.AppSettings["ObjectDesignerEnabled"].ToLower() == "true")
            {
                var createSO = new HtmlMeta();
                createSO.Name = "msapplication-task";
                createSO.Content = "name=Design a new SmartObject; action-uri=#app=AppStudio&action=new&datatype=smartobject; icon-uri=styles/platinum/images/icons/createsmartobject16.ico";
                Page.Header.Controls.Add(createSO);
            }

            if (ConfigurationManager.AppSettings["ViewDesignerEnabled"].ToLower() == "true")
            {
                var createView = new HtmlMeta();
                createView.Name = "msapplication-task";
                createView.Content = "name=Design a new View; action-uri=#app=AppStudio&action=new&datatype=view; icon-uri=styles/platinum/images/icons/createview16.ico";
                Page.Header.Controls.Add(createView);
            }

            if (ConfigurationManager.AppSettings["FormDesignerEnabled"].ToLower() == "true")
            {
                var createFrm = new HtmlMeta();
                createFrm.Name = "msapplication-task";
                createFrm.Content = "name=Design a new Form; action-uri=#app=AppStudio&action=new&datatype=form; icon-uri=styles/platinum/images/icons/createsmartform16.ico";
                Page.Header.Controls.Add(createFrm);
            }

            if (ConfigurationManager.AppSettings["WebWorkflowEnabled"].ToLower() == "true")
            {
                var createWF = new HtmlMeta();
                createWF.Name = "msapplication-task";
                createWF.Content = "name=Design a new Workflow; action-uri=#app=AppStudio&action=new&datatype=process; icon-uri=styles/platinum/images/icons/default16.ico";
                Page.Header.Controls.Add(createWF);
            }
        }

        /// <summary>
        /// This method can let clients control where search is present in the designer
        /// </summary>
        /// <returns></returns>
        public string GetSearchContextTag()
        {
            // Builds a pipe-separated list of search scopes: "all" and "category" always, then one
            // tag per enabled designer or feature. For example, with only the form designer and
            // style profiles enabled the result is "all|category|form|styleprofile".
            // Convert.ToBoolean treats a missing setting as false and throws on text other than
            // true or false.
            var searchContextEnabledTags = new List<string>(0);
            var appSettings = ConfigurationManager.AppSettings;

            // all is always visible
            searchContextEnabledTags.Add("all");
            searchContextEnabledTags.Add("category");

            if (Convert.ToBoolean(appSettings["ObjectDesignerEnabled"]))
            {
                searchContextEnabledTags.Add("smartobject");
            }

            if (Convert.ToBoolean(appSettings["ViewDesignerEnabled"]))
            {
                searchContextEnabledTags.Add("view");
            }

            if (Convert.ToBoolean(appSettings["FormDesignerEnabled"]))
            {
                searchContextEnabledTags.Add("form");
            }

            if (Convert.ToBoolean(appSettings["WebWorkflowEnabled"]))
            {
                searchContextEnabledTags.Add("workflow");
            }

            // styleProfileEnabled returns "true" or "false", which Convert.ToBoolean parses back.
            if (Convert.ToBoolean(styleProfileEnabled()))
            {
                searchContextEnabledTags.Add("styleprofile");
            }

            if (Convert.ToBoolean(designerTranslationEnabled()))
            {
                searchContextEnabledTags.Add("designerTranslations");
            }
            return string.Join("|", searchContextEnabledTags.ToArray());
        }

        /// <summary>
        /// This method can let clients control if the designer is enabled or not
        /// </summary>
        /// <param name="designer"></param>
        /// <returns></returns>
        public string DesignerEnabled(string designer)
        {
            // "WebWorkflowEnabled" is looked up as given. Any other name has "DesignerEnabled"
            // appended, so "Form" reads the FormDesignerEnabled setting.
            if (designer == @"WebWorkflowEnabled")
            {
                return (ConfigurationManager.AppSettings["WebWorkflowEnabled"].ToLower() == "true").ToString().ToLower();
            }
            else
            {
                return (ConfigurationManager.AppSettings[designer + "DesignerEnabled"].ToLower() == "true").ToString().ToLower();
            }
        }

        /// <summary>
        /// SilverlightEnabled is answered by Global.FeatureEnabled. Every other feature comes from
        /// the app setting of the same name and is false when that setting is absent.
        /// </summary>
        public string FeatureEnabled(string feature)
        {
            if (feature == "SilverlightEnabled")
            {
                return Global.FeatureEnabled(feature).ToString().ToLowerInvariant();
            }
            else
            {
                return Convert.ToBoolean(ConfigurationManager.AppSettings[feature] ?? "false").ToString().ToLowerInvariant();
            }
        }

        /// <summary>
        /// Returns the negation of FeatureEnabled, drawn from the same two sources.
        /// </summary>
        public string FeatureDisabled(string feature)
        {
            if (feature == "SilverlightEnabled")
            {
                return (!Global.FeatureEnabled(feature)).ToString().ToLowerInvariant();
            }
            else
            {
                return (!Convert.ToBoolean(ConfigurationManager.AppSettings[feature] ?? "false")).ToString().ToLowerInvariant();
            }
        }

        /// <summary>
        /// Unlike FeatureEnabled, this asks Global.FeatureEnabled for every feature name.
        /// </summary>
        public string FeatureAvailable(string feature)
        {
            return Global.FeatureEnabled(feature).ToString().ToLowerInvariant();
        }

        public string StylePath()
        {
            // Falls back to "Platinum2" when no Style setting exists.
            return ConfigurationManager.AppSettings["Style"] ?? "Platinum2";
        }

        public string WorkflowLegacyVersion()
        {
            // Returns an empty string when the setting is absent.
            return ConfigurationManager.AppSettings["WebWorkflowLegacyVersion"] ?? "";
        }

        /// <summary>
        /// HTML-encodes the localized module title so it can be written into markup as text.
        /// </summary>
        public string SetHTMLEncodedModuleTitle()
        {
            var moduleTitle = Resources.AppStudio.ModuleTitle;
            return Context.Server.HtmlEncode(moduleTitle);
        }

        /// <summary>
        /// True only when the key exists with a non-empty value. An empty stored value counts as
        /// missing, so SystemObjectsEnabled writes true over it.
        /// </summary>
        private bool SettingsCollectionValueExists(string key) => SettingsCollection != null && SettingsCollection.ContainsKey(key) && !String.IsNullOrEmpty(SettingsCollection[key].Value);

    }
}
