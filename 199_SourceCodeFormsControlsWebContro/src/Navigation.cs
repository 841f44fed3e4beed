/*
 * Server control that renders a navigation menu and an app switcher from a JSON configuration
 * string kept among the control's options. Each public property reads or writes one named option
 * with a fixed default, and the enum options are stored by their string names. OnPreRender
 * registers the image library script and style handler URLs. CreateChildControls parses
 * Configuration into a NavigationConfiguration, may rewrite SmartObject method names inside the
 * JSON string, and hands the parsed object to DefaultNavigationRenderer. An exception during that
 * work is shown in the page as an error panel in place of the menu.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.ControlPack.Configuration;
using SourceCode.Forms.Controls.Web.ControlPack.Configuration.Navigation;
using SourceCode.Forms.Controls.Web.ControlPack.Rendering.Navigation;
using SourceCode.Forms.Controls.Web.ControlPack.Common;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    #region Client Resources
    // These attributes declare the client assets for the control: one resource set, thirteen
    // scripts loaded by their Order values 1 to 13, two stylesheets, five templates that all use
    // TemplateBehaviour.Option, and the control type registration XML.
    [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Properties.NavigationResources")]

    #region Client Scripts
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.NavigationCommon.js", Order = 1)]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.Data.NavigationScheme.js", Order = 2)]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.Data.NavigationLink.js", Order = 3)]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.NavigationPopulate.js", Order = 4)]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.NavigationExpanderDefault.js", Order = 5)]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.NavigationExpanderPush.js", Order = 6)]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.NavigationExpander.js", Order = 7)]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.NavigationType.js", Order = 8)]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.NavigationMethodHandler.js", Order = 9)]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.NavigationBehavior.js", Order = 10)]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.AppSwitcher.AppSwitcherBehavior.js", Order = 11)]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.AppSwitcher.AppSwitcherCommon.js", Order = 12)]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.AppSwitcher.AppSwitcherPopulate.js", Order = 13)]
    #endregion

    #region Client CSS
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Resources.CSS.Navigation.ControlPack.css")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Resources.CSS.AppSwitcher.ControlPack.css")]
    #endregion

    #region Client Templates

    [ClientTemplate("ClickableSection", TemplateBehaviour.Option)]
    [ClientTemplate("MenuGroupHeader", TemplateBehaviour.Option)]
    [ClientTemplate("Overlay", TemplateBehaviour.Option)]
    [ClientTemplate("AppSwitcherAppsItem", TemplateBehaviour.Option)]
    [ClientTemplate("AppSwitcherWorkspaceItem", TemplateBehaviour.Option)]
    #endregion

    #region Control Registration
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Resources.Install.NavigationRegister.xml")]

    #endregion
    #endregion
    public class Navigation : ControlPackBase
    {
        // Parsed form of Configuration. It is assigned in CreateChildControls and stays null
        // before that call, or when parsing throws or yields null.
        private NavigationConfiguration configurationObject;

        public Navigation() : base("SFCNavigation", false)
        {
        }

        #region Options
        // Requests the CSS, JSON, JavaScript and template includes for this control type, building
        // a new array on each read.
        public override ClientIncludeItem[] ClientTypeIncludes
        {
            get
            {
                return new[]
                {
                    new ClientIncludeItem(IncludeType.Css, true, true),
                    new ClientIncludeItem(IncludeType.Json, true, true),
                    new ClientIncludeItem(IncludeType.JavaScript, true, true),
                    new ClientIncludeItem(IncludeType.Template, true, true)
                };
            }
        }

        // Each option property passes the same default to GetOption and SetOption, so reading an
        // unset option returns that default, here an empty string.
        public string UserDisplay
        {
            get { return GetOption("userDisplay", ""); }
            set { SetOption("userDisplay", value, ""); }
        }

        public string UserFQN
        {
            get { return GetOption("userFQN", ""); }
            set { SetOption("userFQN", value, ""); }
        }

        /// <summary>
        /// Setting to specify the navigation details (i.e. menu items, properties, links...etc).
        /// </summary>
        public string Configuration
        {
            get { return GetOption("configuration", string.Empty); }
            set { SetOption("configuration", value, string.Empty); }
        }

        /// <summary>
        /// Setting to show the user picture.
        /// </summary>
        public bool ShowUserImage
        {
            get { return GetOption("showUserImage", true); }
            set { SetOption("showUserImage", value, true); }
        }

        /// <summary>
        /// Setting to enable the user menu.
        /// </summary>
        public bool UserMenuEnabled
        {
            get { return GetOption("userMenuEnabled", true); }
            set { SetOption("userMenuEnabled", value, true); }
        }


        public string SchemeID
        {
            get { return GetOption("schemeID", string.Empty); }
            set { SetOption("schemeID", value, string.Empty); }
        }


        public ExpandMode ExpandMode
        {
            // Stored as the enum name text and parsed back through EnumHelper.FromStringName. For
            // example, setting Push stores the string "Push", and an unset option reads as
            // ExpandMode.Default.
            get { return EnumHelper.FromStringName <ExpandMode>(GetOption("expandMode", ExpandMode.Default.ToString())); }
            set { SetOption("expandMode", value.ToString(), ExpandMode.Default.ToString()); }
        }

        public RenderMode RenderMode
        {
            get { return EnumHelper.FromStringName<RenderMode>(GetOption("renderMode", RenderMode.Default.ToString())); }
            set { SetOption("renderMode", value.ToString(), RenderMode.Default.ToString()); }
        }


        // Defaults to true, but CreateChildControls forces it to false when ExpandMode is Push.
        public bool Expanded
        {
            get { return GetOption("expanded", true); }
            set { SetOption("expanded", value, true); }
        }

        public bool ShowAppSwitcher
        {
            get { return GetOption("showAppSwitcher", false); }
            set { SetOption("showAppSwitcher", value, false); }
        }

        public string SelectedAppSwitcherValue
        {
            get { return GetOption("selectedAppSwitcherValue", ""); }
            set { SetOption("selectedAppSwitcherValue", value, ""); }
        }
        #endregion

        #region Public Methods
        // Looks up a template always with TemplateBehaviour.Option, which is the behaviour every
        // ClientTemplate attribute on this class declares.
        public Template GetTemplate(string name)
        {
            return base.GetTemplate(name, TemplateBehaviour.Option);
        }


        #endregion

        #region Overrides
        // Registers a script URL and a style URL for the image library handler, both calling the
        // same SmartObject method. The style URL also asks for a 16px image size, and both are
        // registered before base.OnPreRender runs.
        protected override void OnPreRender(EventArgs e)
        {
            string imageLibraryMethod = "GetList";

            if (ControlHelper.ObfuscateMethodNames)
            {
                imageLibraryMethod = ControlHelper.EncryptSmartObjectMethodName(imageLibraryMethod, "com_K2_System_Workspace_SmartObject_ImageLibrary");
            }

            string applicationScriptUrl = string.Format("SourceCode.Forms.Controls.Web.ControlPack.ImageLibraryScript.handler?SmartObject=com_K2_System_Workspace_SmartObject_ImageLibrary&SmartObjectMethod={0}&type=Script", imageLibraryMethod);
            string applicationStyleUrl = string.Format("SourceCode.Forms.Controls.Web.ControlPack.ImageLibraryScript.handler?SmartObject=com_K2_System_Workspace_SmartObject_ImageLibrary&SmartObjectMethod={0}&type=Style&ImgSize=16px", imageLibraryMethod);
            ControlUtils.Instance.RegisterJavaScript(this.Page, applicationScriptUrl, true, false, true, this.GetType());
            ControlUtils.Instance.RegisterStyleSheet(this.Page, applicationStyleUrl, true, false, this.GetType());
            base.OnPreRender(e);
        }

        protected override void CreateChildControls()
        {
            var styleWrapper = new PanelInternal() {  CssClass = "stylewrapper" };
            var container = new PanelInternal() { CssClass = "navigation-control-container" };

            // In Push mode the control starts collapsed and hidden, whatever Expanded held. These
            // values are set before the renderer, which receives this control, is built.
            if (ExpandMode == ExpandMode.Push)
            {
                this.Expanded = false;
                this.IsVisible = false;
            }

            // Copies Height and Width into inline styles on both the control and the inner
            // container. For example, Height 100% and Width 250px give "height: 100%; width:
            // 250px".
            this.Attributes.Add("style", string.Format("height: {0}; width: {1}", Height, Width));
            container.Attributes.Add("style", string.Format("height: {0}; width: {1}", Height, Width));

            try
            {
                // Malformed JSON in the Configuration option throws here and is caught below, so
                // the error panel is shown instead of the menu.
                this.configurationObject = this.CreateConfigurationObject(this.Configuration);

                // If parsing yields null, nothing is rendered and the container stays empty.
                if (this.configurationObject != null)
                {
                    if (configurationObject.AppSwitcherConfig != null && configurationObject.AppSwitcherConfig.AppsSource != null)
                    {
                        AppsSource appsSource = configurationObject.AppSwitcherConfig.AppsSource;
                        
                        if (!string.IsNullOrEmpty(appsSource.SmartObjectMethod) && !string.IsNullOrEmpty(appsSource.SmartObjectId) && ControlHelper.ObfuscateMethodNames)
                        {
                            string encryptedMethod = ControlHelper.EncryptSmartObjectMethodName(appsSource.SmartObjectMethod, appsSource.SmartObjectId);
                            JavaScriptSerializer serializer = new JavaScriptSerializer();
                            // The rewrite parses the Configuration string into a generic
                            // dictionary, not into configurationObject. As a result the parsed
                            // object keeps the plain method name, while the stored option string
                            // gets the replaced value.
                            var jsonConfig = serializer.Deserialize<dynamic>(this.Configuration);
                            jsonConfig["AppSwitcherConfig"]["AppsSource"]["SmartObjectMethod"] =  encryptedMethod;
                            this.Configuration = serializer.Serialize(jsonConfig);
                        }
                    }

                    if (configurationObject.AppSwitcherConfig != null && configurationObject.AppSwitcherConfig.AppsWorkspaceSource != null)
                    {
                        AppsWorkspaceSource appsWorkspaceSource = configurationObject.AppSwitcherConfig.AppsWorkspaceSource;

                        // Repeats the rewrite for the workspace source. Because it parses the
                        // Configuration string again, a change made by the block above is kept
                        // when this block serializes.
                        if (!string.IsNullOrEmpty(appsWorkspaceSource.SmartObjectMethod) && !string.IsNullOrEmpty(appsWorkspaceSource.SmartObjectId) && ControlHelper.ObfuscateMethodNames)
                        {
                            string encryptedMethod = ControlHelper.EncryptSmartObjectMethodName(appsWorkspaceSource.SmartObjectMethod, appsWorkspaceSource.SmartObjectId);
                            JavaScriptSerializer serializer = new JavaScriptSerializer();
                            var jsonConfig = serializer.Deserialize<dynamic>(this.Configuration);
                            jsonConfig["AppSwitcherConfig"]["AppsWorkspaceSource"]["SmartObjectMethod"] = encryptedMethod;
                            this.Configuration = serializer.Serialize(jsonConfig);
                        }
                    }

                    // The renderer builds the menu from the parsed object and then the app
                    // switcher layout, and both are added to the container in that order.
                    DefaultNavigationRenderer renderer = new DefaultNavigationRenderer(this);
                    container.Controls.Add(renderer.RenderNavigation(this.configurationObject));
                    container.Controls.Add(renderer.CreateAppSwitcherLayout());
                }
            }
            catch (Exception ex)
            {

                // The error panel is added to the wrapper ahead of the container, which is still
                // added below.
                PanelInternal alertPanel = new PanelInternal();
                alertPanel.CssClass = "navigation-invalid-config";

                HtmlGenericControlInternal exceptionMessage = new HtmlGenericControlInternal();
                exceptionMessage.TagName = "div";

                // Message text is HTML-encoded before it goes into InnerHtml, so it shows as text;
                // only the fixed labels are markup.
                string exceptionInnerHtmlValue = "<strong>Error Encountered</strong><br/>" + string.Format("<strong>Message: {0}</strong><br/>", HttpUtility.HtmlEncode(ex.Message));

                // Walks the inner exception chain. For example, an exception wrapping one inner
                // exception yields two Message lines.
                Exception exInner = ex.InnerException;
                while (exInner != null)
                {
                    exceptionInnerHtmlValue += string.Format("<strong>Message: {0}</strong><br/>", HttpUtility.HtmlEncode(exInner.Message));
                    exInner = exInner.InnerException;
                }

                exceptionMessage.InnerHtml = exceptionInnerHtmlValue;
                alertPanel.Controls.Add(exceptionMessage);

                HtmlGenericControlInternal exceptionStackTrace = new HtmlGenericControlInternal();
                exceptionStackTrace.TagName = "div";
                // Holds the stack trace of the outer exception only, also HTML-encoded.
                exceptionStackTrace.InnerHtml = string.Format("<strong>Stack Trace</strong><br/>{0}", HttpUtility.HtmlEncode(ex.StackTrace));


                alertPanel.Controls.Add(exceptionMessage);
                alertPanel.Controls.Add(exceptionStackTrace);

                styleWrapper.Controls.Add(alertPanel);
            }

            // The container is added in both the success and the error path. The wrapper then
            // becomes this control's child before base.CreateChildControls runs.
            styleWrapper.Controls.Add(container);
            this.Controls.Add(styleWrapper);

            base.CreateChildControls();
        }
        #endregion

        #region Private functions
        // Deserializes the JSON straight into NavigationConfiguration with JavaScriptSerializer;
        // parse errors propagate to CreateChildControls, which catches them.
        private NavigationConfiguration CreateConfigurationObject(string jsonConfiguration)
        {
            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
            NavigationConfiguration configurationObj = jsonSerializer.Deserialize<NavigationConfiguration>(this.Configuration);

            return configurationObj;
        }

        #endregion
    }
}
