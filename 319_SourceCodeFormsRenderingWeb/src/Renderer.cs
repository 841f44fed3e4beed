/*
 * Turns the forms client model into ASP.NET control trees and CSS. Render(form) merges the form
 * control's styles with per-request overrides from HttpContext.Items["PreRenderProperties"] and
 * emits a scoped style element. It then lays out each panel as a tab or a stacked block, each area
 * as a row or a column, and each area item as a view or a layout control. Views become a Panel or
 * a Grid through RenderView and RenderViewParts, and layout controls come from CallLayoutTypes.
 * The instance shares _state, _currentTheme and a cached form property dictionary across calls.
 * The render version map and tab indexes are built before any tab index is looked up.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Globalization;
using System.Web;
using Client = SourceCode.Forms.Client;
using GenericControls = SourceCode.Forms.Web.Controls;
using System.Linq;
using SourceCode.Forms.Controls.Web;
using SourceCode.Forms.Controls.Web.Shared;
using System.Web.UI.WebControls.WebParts;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Management;
using SourceCode.Forms.Theming.Interfaces;
using SourceCode.Forms.Theming;

namespace SourceCode.Forms.Rendering.Web
{
    // Inside the namespace, so that Controls. names this alias and not the SourceCode.Forms.Controls namespace.
    using Controls = SourceCode.Forms.Controls.Web.Shared;

    /// <summary>Renders a SmartForms specific layout based on a view</summary>
    public class Renderer : Control, INamingContainer
    {
        #region Private Fields
        /// <summary>
        /// Fallback theme name used by AddTheme when no name is given, when no forms client is
        /// supplied, or when the named theme fails validation.
        /// </summary>
        private const string DEFAULT_THEME = "Lithium";
        /// <summary>
        /// Theme of the form being rendered. Render(form) overwrites it from form.Theme, and
        /// RenderView and RenderDesignView pass it to DynamicThemeHelper.IsDynamicTheme.
        /// </summary>
        private Client.Theme _currentTheme;
        /// <summary>
        /// Handed to every layout control built by CallLayoutTypes through its FilePath property.
        /// </summary>
        private string _filePath;
        /// <summary>
        /// Cache of the combined form property dictionary built by
        /// GetFormCombinedPropertyValuesFromStyles. Once set, later calls on this instance return
        /// it unchanged, whatever form or styles they pass, until a forceRefresh call sets it back
        /// to null.
        /// </summary>
        private Dictionary<string, string> _formProperties;
        private bool _applyStyle = true;
        /// <summary>
        /// Render context, starting at Designtime. It decides the hidden or invisible CSS classes
        /// and whether view headers are forced. It also decides whether Enter commits grid edit
        /// rows, whether pre-render overrides apply in SetControlProperties, and which branch
        /// RenderDesignView takes.
        /// </summary>
        private Controls.ControlState _state = ControlState.Designtime;
        /// <summary>
        /// Filled on the first read of DynamicThemeHelper and reused afterwards.
        /// </summary>
        private IDynamicThemeHelper _dynamicThemeHelper;
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the theme used for rendering.
        /// </summary>
        public Client.Theme RenderTheme
        {
            get
            {
                return _currentTheme;
            }
            set
            {
                _currentTheme = value;
            }
        }

        /// <summary>
        /// Sets if the forms system style is applied or not
        /// </summary>
        public bool ApplyStyle
        {
            set
            {
                _applyStyle = value;
            }
        }

        /// <summary>
        /// Set this before rendering, since it changes the output. Preview marks hidden views with
        /// " invisible" instead of " hidden" and always shows view headers. Runtime lets pre-render
        /// properties override model properties and makes Enter commit grid edit rows.
        /// </summary>
        public Controls.ControlState State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
            }
        }

        /// <summary>
        /// Gets or sets the full path where forms files are located.
        /// </summary>
        public string FilePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                _filePath = value;
            }
        }

        /// <summary>
        /// Resolved on every read through the GetApplicationPath delegate and used as the prefix of
        /// form background image URLs. Replacing the delegate lets this work without a live
        /// HttpContext.
        /// </summary>
        private string ApplicationPath
        {
            get
            {
                return GetApplicationPath();
            }
        }

        /// <summary>
        /// Function resolving the runtime representation of the application path.
        /// </summary>
        public Func<string> GetApplicationPath { get; set; } = () => HttpContext.Current.Request.ApplicationPath;

        #endregion

        /// <summary>
        /// PreRenderProperties are pre calculated setting for modification of control Style Properties.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> PreRenderProperties { get { return System.Web.HttpContext.Current.Items["PreRenderProperties"] as Dictionary<string, Dictionary<string, string>>; } }

        /// <summary>
        /// The first read caches SourceCode.Forms.Theming.DynamicThemeHelper.HelperInstance in the
        /// backing field, and later reads return that same instance.
        /// </summary>
        public IDynamicThemeHelper DynamicThemeHelper
        {
            get
            {
                if(_dynamicThemeHelper == null)
                {
                    _dynamicThemeHelper = SourceCode.Forms.Theming.DynamicThemeHelper.HelperInstance;
                }

                return _dynamicThemeHelper;
            }
        }

        #region Public Static Functions 
        /// <summary>
        /// adds a link to the appropriate theme css file
        /// </summary>
        /// <param name="page">the current page</param>
        /// <param name="formsClient">The current formClient providing FormsThemes</param>
        /// <param name="themeName">The name of the currenttheme when looking up the file to load</param>
        /// <param name="appDomainPath">the AppDomainAppPath where the theme files are stored</param>
        /// <returns>the theme name that was actually loaded</returns>
        public string AddTheme(Page page, Client.FormsClient formsClient, string themeName, ILogging logger, string appDomainPath = null)
        {
            // A blank path falls back to the application's physical root from
            // HttpRuntime.AppDomainAppPath, which is then handed to IsValidTheme to locate theme
            // directories.
            if (String.IsNullOrWhiteSpace(appDomainPath))
            {
                appDomainPath = System.Web.HttpRuntime.AppDomainAppPath;
            }

            // Blank names become the default before validation, so the default theme is still
            // checked against the forms client below.
            if (String.IsNullOrWhiteSpace(themeName))
            {
                themeName = DEFAULT_THEME;
            }

            // Without a forms client the theme cannot be checked. The problem is logged as an
            // ArgumentNullException, and rendering goes on with the default theme instead of
            // throwing.
            if(formsClient == null)
            {
                logger.LogException(new ArgumentNullException(nameof(formsClient), "FormsClient is null, defaulting theme."));
                themeName = DEFAULT_THEME;
            }
            else if (!ThemeHelper.IsValidTheme(themeName, appDomainPath, formsClient))
            {
                // A theme that is not registered, or whose directory is missing on the server, is
                // logged as out of range and replaced by the default. A bad theme name never makes
                // this method throw.
                logger.LogException(new ArgumentOutOfRangeException(nameof(themeName), "Invalid theme specified - Either the theme has not been registered "
                    + "or the theme directory does not exist on the server."));
                themeName = DEFAULT_THEME;
            }

            //Always register the base control versions
            var styleSheetSource = page.ResolveUrl($"../Styles/Themes/{themeName}.css");
            // The theme sheet path is resolved relative to the page. It is registered at the front
            // of the page's style sheets and marked cacheable.
            ControlUtils.Instance.RegisterStyleSheet(page, styleSheetSource, addToFirst: true, cacheable: true);

            // Posts the name actually used as the hidden field "Theme", e.g. "Lithium" when the
            // requested name was rejected.
            page.ClientScript.RegisterHiddenField("Theme", themeName);

            // Callers get the resolved name, which differs from the argument whenever a fallback
            // happened.
            return themeName;
        }

        /// <summary>
        /// Adds theme specific styling to the page
        /// </summary>
        /// <param name="page"></param>
        public void AddStyle(Page page)
        {
            string styleSheetSource;
            // When bundling is on and the controls CSS bundle is registered, the bundle URL is
            // used. Otherwise general.css is served as an embedded resource through a WebResource
            // URL.
            if (ControlUtils.Instance.UseBundledFiles 
                && ControlUtils.Instance.ControlCssBundles.ContainsKey("~/Bundles/Css/RT.SourceCode.Forms.Controls.Web"))
            {
                styleSheetSource = ControlUtils.Instance.ControlCssBundles["~/Bundles/Css/RT.SourceCode.Forms.Controls.Web"];
            }
            else
            {
                // The Resources type is found by reflection in the controls assembly so that
                // GetWebResourceUrl is anchored to the assembly embedding general.css.
                var resourcesType = System.Reflection.Assembly.Load("SourceCode.Forms.Controls.Web")
                    .GetType("SourceCode.Forms.Controls.Web.Properties.Resources");

                styleSheetSource = page.ClientScript.GetWebResourceUrl(resourcesType, "SourceCode.Forms.Controls.Web.general.css");
            }

            // Also registered at the front of the style sheets, but without the cacheable flag
            // that the theme sheet gets.
            ControlUtils.Instance.RegisterStyleSheet(page, styleSheetSource, addToFirst: true);
        }

        /// <summary>
        /// Returns the color to be shown behind the form
        /// </summary>
        /// <param name="form"></param>
        /// <returns>the color set in the theme-aware styles of the form-control</returns>
        public string CalculateFormBackgroundColor(Client.Form form, bool forceRefresh)
        {
            // The form's own control is keyed by the form Guid. Its pre-render key is Guid.Empty
            // joined to the form Guid by an underscore, e.g.
            // "00000000-0000-0000-0000-000000000000_<form guid>".
            Client.Control formControl = form.Controls[form.Guid];
            string formControlID = String.Format("{0}_{1}", Guid.Empty, form.Guid);

            // Returns the BorderColor entry of the combined form properties. With forceRefresh
            // false, a dictionary cached by an earlier call on this instance is returned, even if
            // that call was for another form.
            return GetFormCombinedPropertyValues(formControl, formControlID, this.PreRenderProperties, forceRefresh)["BorderColor"];
        }

        /// <summary>
        /// Returns the ImageId of the background image to be shown on the Page.
        /// </summary>
        /// <param name="form"></param>
        /// <returns>the ImageId of the background image that should be rendered for the page</returns>
        public string GetPageBackgroundImageId(Client.Form form, bool forceRefresh)
        {
            // Uses the same keys and cache as CalculateFormBackgroundColor.
            Client.Control formControl = form.Controls[form.Guid];
            string formControlID = String.Format("{0}_{1}", Guid.Empty, form.Guid);

            // PageBackgroundImageId is filled only from a style named "Page". It is an empty
            // string when the form has no such style.
            return GetFormCombinedPropertyValues(formControl, formControlID, this.PreRenderProperties, forceRefresh)["PageBackgroundImageId"];
        }
        #endregion
        #region Internal Methods
        /// <summary>
        /// Overload that can drop the cache first. Passing forceRefresh true makes the build below
        /// read the current styles and pre-render properties again.
        /// </summary>
        internal Dictionary<string, string> GetFormCombinedPropertyValues(Client.Control FormControl, string formControlID, Dictionary<string, Dictionary<string, string>> preRenderProperties, bool forceRefresh)
        {
            // Clearing the field also means the result of this call replaces the cache for later
            // callers, including Render.
            if (forceRefresh)
            {
                _formProperties = null;
            }

            return GetFormCombinedPropertyValues(FormControl, formControlID, preRenderProperties);
        }
        internal Dictionary<string, string> GetFormCombinedPropertyValues(Client.Control FormControl, string formControlID, Dictionary<string, Dictionary<string, string>> preRenderProperties)
        {
            // A missing control or style collection is replaced by a collection parsed from an
            // empty XML string. The builder therefore always produces the full dictionary of
            // defaults instead of failing.
            var formStyles = FormControl != null && FormControl.Styles != null ? FormControl.Styles : Client.Styling.StyleCollection.FromXml("");

            return this.GetFormCombinedPropertyValuesFromStyles(formStyles, formControlID, preRenderProperties);
        }
        internal Dictionary<string, string> GetFormCombinedPropertyValuesFromStyles(Client.Styling.StyleCollection styles, string formControlID, Dictionary<string, Dictionary<string, string>> preRenderProperties)
        {
            var StyleAppliedProperties = new Dictionary<string, string>();

            // The cache is checked before any work, so every argument is ignored once
            // _formProperties is set.
            if (this._formProperties != null)
            {
                return this._formProperties;
            }

            // Form Styles
            string border_color = "";
            string background_color = "";
            string width = "";
            string min_width = "";
            string max_width = "";
            // Margin starts at -1 as a marker that no form style was found. It stays -1 only when
            // every style is named "Page" and no BorderWidth override exists, and Render then
            // writes no margin rule.
            int margin = -1;
            // Padding starts at 0, so the embedded CSS normally writes a padding rule even when no
            // style sets one.
            int padding = 0;
            // PanelFocus has no style source. Only a pre-render property can fill it, and
            // DetermineFocusedTab reads it as a '|'-separated list of panel Guids.
            string panel_focus = "";
            string pageBackgroundImageId = "";
            string formBackgroundImageId = "";
            string formBackgroundImageRepeat = "";
            string formBackgroundImageSize = "";
            string formBackgroundImagePosition = "";
            string formBackgroundImageShadow = "";
            string formBackgroundImageRadius = "";

            if (styles != null)
            {
                // Styles are read in collection order. When several non-Page styles exist, a later
                // one overwrites the widths and any border, padding or color it supplies.
                foreach (var style in styles)
                {
                    string styleName = style.Name;

                    // Page Styles
                    if (styleName == "Page")
                    {
                        // From the Page style only the image id is taken; none of its other
                        // settings affect the result.
                        pageBackgroundImageId = style.BackgroundImage.ImageId.ToString();
                    }
                    else if (style != null)
                    {
                        // Any non-Page style resets the -1 marker to 0, so a "margin:0px" rule is
                        // written even when that style has no border width.
                        margin = 0;

                        if (style.Border != null && style.Border.Default != null)
                        {
                            if (!style.Border.Default.Width.IsEmpty)
                            {
                                // The default border width becomes the form margin, truncated to
                                // int, e.g. 2.0 gives 2.
                                margin = (int)style.Border.Default.Width.Value;
                            }

                            if (!string.IsNullOrEmpty(style.Border.Default.Color))
                            {
                                border_color = style.Border.Default.Color;
                            }
                        }

                        if (style.Padding != null && style.Padding.Default != null && !style.Padding.Default.IsEmpty)
                        {
                            // Padding is truncated to int as well, e.g. 7.5 becomes 7.
                            padding = (int)style.Padding.Default.Value;
                        }

                        if (!string.IsNullOrEmpty(style.BackgroundColor))
                        {
                            background_color = style.BackgroundColor;
                        }

                        // The widths are assigned without a guard. A later style with no width
                        // sets them back to null, and null then counts as empty in every later
                        // check.
                        width = style.Width?.Trim();
                        min_width = style.MinWidth?.Trim();
                        max_width = style.MaxWidth?.Trim();

                        if (style.BackgroundImage != null)
                        {
                            // Image id and shadow are written even when the id is 0. Render and
                            // the tab body later compare the shadow text with "True".
                            formBackgroundImageId = style.BackgroundImage.ImageId.ToString();
                            formBackgroundImageShadow = style.BackgroundImage.Shadow.ToString();

                            // With an image, repeat, size, position and radius come from the CSS
                            // mapping of the whole background image. Without one, only the radius
                            // is mapped, so corner rounding still applies to a form with no image.
                            if (style.BackgroundImage.ImageId != 0)
                            {
                                Dictionary<string, string> StyleMap = StyleHelper.CreateCssStylesMapping(style.BackgroundImage);

                                if (StyleMap.ContainsKey("background-repeat"))
                                {
                                    formBackgroundImageRepeat = StyleMap["background-repeat"];
                                }

                                if (StyleMap.ContainsKey("background-size"))
                                {
                                    formBackgroundImageSize = StyleMap["background-size"];
                                }

                                if (StyleMap.ContainsKey("background-position"))
                                {
                                    formBackgroundImagePosition = StyleMap["background-position"];
                                }

                                if (StyleMap.ContainsKey("border-radius"))
                                {
                                    formBackgroundImageRadius = StyleMap["border-radius"];
                                }
                            }
                            else
                            {
                                Dictionary<string, string> StyleMap = StyleHelper.CreateCssStylesMapping(style.BackgroundImage.Radius);

                                if (StyleMap.ContainsKey("border-radius"))
                                {
                                    formBackgroundImageRadius = StyleMap["border-radius"];
                                }
                            }
                        }
                    }
                }
            }

            // Pre-render overrides use the same Guid.Empty-prefixed id. Each
            // SetControlPropertyValue call leaves the value as it was when the key is absent or
            // the text cannot be converted.
            if (preRenderProperties != null && preRenderProperties.Count > 0 && preRenderProperties.ContainsKey(formControlID))
            {
                Dictionary<string, string> controlProps = preRenderProperties[formControlID];
                //Update sizing information if different from default.
                this.SetControlPropertyValue<string>(controlProps, "BorderColor", ref border_color);
                this.SetControlPropertyValue<string>(controlProps, "BackgroundColor", ref background_color);
                this.SetControlPropertyValue<string>(controlProps, "Width", ref width);
                this.SetControlPropertyValue<string>(controlProps, "MinWidth", ref min_width);
                this.SetControlPropertyValue<string>(controlProps, "MaxWidth", ref max_width);
                // BorderWidth overrides the margin, e.g. "3px" becomes 3 after
                // SetControlPropertyValue strips the unit.
                this.SetControlPropertyValue<int>(controlProps, "BorderWidth", ref margin);
                this.SetControlPropertyValue<int>(controlProps, "Padding", ref padding);
                this.SetControlPropertyValue<string>(controlProps, "PanelFocus", ref panel_focus);
            }

            // A border color is kept only if the form has some width limit or a positive border
            // width. Otherwise it is blanked, which also makes CalculateFormBackgroundColor return
            // an empty string.
            if (string.IsNullOrEmpty(width) && string.IsNullOrEmpty(min_width) && string.IsNullOrEmpty(max_width) && margin <= 0)
            {
                border_color = string.Empty;
            }

            // Every key is always present, so callers index this dictionary without ContainsKey.
            // Numbers are stored as strings and parsed back by Render and RenderFormEmbeddedCSS.
            StyleAppliedProperties.Add("BorderColor", border_color);
            StyleAppliedProperties.Add("BackgroundColor", background_color);
            StyleAppliedProperties.Add("Width", width);
            StyleAppliedProperties.Add("MinWidth", min_width);
            StyleAppliedProperties.Add("MaxWidth", max_width);
            StyleAppliedProperties.Add("Margin", margin.ToString());
            StyleAppliedProperties.Add("Padding", padding.ToString());
            StyleAppliedProperties.Add("PanelFocus", panel_focus);
            StyleAppliedProperties.Add("PageBackgroundImageId", pageBackgroundImageId);
            StyleAppliedProperties.Add("FormBackgroundImageId", formBackgroundImageId);
            StyleAppliedProperties.Add("FormBackgroundImageRepeat", formBackgroundImageRepeat);
            StyleAppliedProperties.Add("FormBackgroundImageSize", formBackgroundImageSize);
            StyleAppliedProperties.Add("FormBackgroundImagePosition", formBackgroundImagePosition);
            StyleAppliedProperties.Add("FormBackgroundImageShadow", formBackgroundImageShadow);
            StyleAppliedProperties.Add("FormBackgroundImageRadius", formBackgroundImageRadius);

            // Stored on the instance for the reuse described on _formProperties.
            this._formProperties = StyleAppliedProperties;

            return this._formProperties;
        }



        /// <summary>
        /// Merges a panel's Title, IsEnabled, IsVisible, Tooltip and TabIndex with pre-render
        /// overrides keyed by panelID. Unlike the form properties, the result is built fresh on
        /// every call and not cached.
        /// </summary>
        internal Dictionary<string, string> GetPanelCombinedPropertyValues(Client.Control panelControl, string panelID, Dictionary<string, Dictionary<string, string>> preRenderProperties)
        {
            var StyleAppliedProperties = new Dictionary<string, string>();
            string title = string.Empty;
            // With no panel control, IsEnabled and IsVisible stay false instead of taking the true
            // defaults below. DetermineFocusedTab therefore skips an unknown panel unless a
            // pre-render value marks it visible.
            bool isEnabled = false;
            bool isVisible = false;
            string tooltip = string.Empty;
            short tabIndex = 0;


            if (panelControl != null)
            {
                // Title and Tooltip are read raw. The typed values fall back to their defaults
                // when the text is empty or not convertible, e.g. "yes" for IsVisible gives true.
                title = panelControl.Properties["Title"];
                isEnabled = GetControlPropertyValue<bool>(panelControl.Properties, "IsEnabled", true);
                isVisible = GetControlPropertyValue<bool>(panelControl.Properties, "IsVisible", true);
                tooltip = panelControl.Properties["Tooltip"];
                // TabIndex defaults to 0 and must fit a short; text outside that range is not
                // valid for the Int16 converter and leaves 0.
                tabIndex = GetControlPropertyValue<System.Int16>(panelControl.Properties, "TabIndex", tabIndex);
            }

            if (preRenderProperties != null && preRenderProperties.Count > 0 && preRenderProperties.ContainsKey(panelID))
            {
                Dictionary<string, string> controlProps = preRenderProperties[panelID];

                this.SetControlPropertyValue<string>(controlProps, "Title", ref title);
                this.SetControlPropertyValue<bool>(controlProps, "IsEnabled", ref isEnabled);
                this.SetControlPropertyValue<bool>(controlProps, "IsVisible", ref isVisible);
                this.SetControlPropertyValue<string>(controlProps, "Tooltip", ref tooltip);
                this.SetControlPropertyValue<Int16>(controlProps, "TabIndex", ref tabIndex);
            }

            StyleAppliedProperties.Add("Title", title);
            // Booleans are stored through bool.ToString, so callers compare against "True" and
            // "False" with that exact casing.
            StyleAppliedProperties.Add("IsEnabled", isEnabled.ToString());
            StyleAppliedProperties.Add("IsVisible", isVisible.ToString());
            StyleAppliedProperties.Add("Tooltip", tooltip);
            StyleAppliedProperties.Add("TabIndex", tabIndex.ToString());

            return StyleAppliedProperties;
        }

        /// <summary>
        /// Renders a SmartForms complex based on a form
        /// </summary>
        public Control Render(Client.Form form, WorkflowViewPosition workflowpos, Client.View workflowView, Dictionary<string, string> workflowViewStyling)
        {
            // Both calls run first because TabIndexer.GetTabIndexer below, and the layout
            // controls, rely on the version map and tab indexes built for this form and page.
            RenderVersionMap.EnsureRenderVersionMap(form);
            TabIndexer.BuildTabIndexes(form, this.Page);

            // The form's own theme replaces any value set earlier through RenderTheme.
            _currentTheme = form.Theme;

            var formPanelID = form.Guid.ToString();

            //we only need to worry about the form styles being combined with the 'prerender properties', they are the only bits that can impact here...
            Client.Control formControl = form.Controls[form.Guid];
            string formControlID = String.Format("{0}_{1}", Guid.Empty, form.Guid);

            // Returns the cached dictionary when one exists, so a second Render on the same
            // instance reuses the first form's properties.
            var formAppliedProperties = this.GetFormCombinedPropertyValues(formControl, formControlID, this.PreRenderProperties);

            // Margin is -1 when no non-Page form style and no BorderWidth override exist; in that
            // case no margin rule is added.
            var Margin = int.Parse(formAppliedProperties["Margin"]);

            // Root of the returned tree. The embedded style element, the body, an optional
            // workflow strip, an optional filter config and the hidden container are added to it
            // in that order, and a Top strip is inserted before the body.
            var control = new Panel() { CssClass = "runtime-content" };


            if (Margin >= 0)
            {
                control.Style.Add("margin", Margin.ToString() + "px");
            }

            bool tab_layout = form.Layout == Client.FormLayout.TabControl;


            string formID = formPanelID;

            bool hasFilter = false;

            // The style element is added first. Its hasWorkflow flag is true only when both a
            // position other than None and a workflow view are given.
            control.Controls.Add(RenderFormEmbeddedCSS(tab_layout, workflowpos != WorkflowViewPosition.None && workflowView != null, formAppliedProperties));



            // Hidden container for area items flagged IsHidden. It is styled display:none and
            // added last, so those controls are part of the tree without being shown.
            var form_div = new Panel();
            form_div.Style.Add("display", "none");

            var body = new Panel() { CssClass = "runtime-form theme-entry" };

            GenericControls.Tabs tabsInputControl = null;
            GenericControls.TabBody tabBodyInputControl = null;
            GenericControls.TabBox tabBoxInputControl = null;
            TabPanelExtender tabPanelExtenderControl = new TabPanelExtender();

            // Tab layout: a TabBox holds a Tabs strip and a TabBody. Each panel later adds a Tab
            // to the strip and a formpanel block to the body.
            if (tab_layout)
            {

                tabBoxInputControl = new GenericControls.TabBox(formID + "_tabbox")
                {
                    Behavior = default(GenericControls.Behaviors)
                };
                // The whole tab box is hidden through CSS when the form control's isVisible is the
                // text "false", except in Preview, where it stays shown.
                if (formControl.Form.Control.Properties != null && formControl.Form.Control.Properties["isVisible"] == "false" && _state != ControlState.Preview)
                {
                    tabBoxInputControl.CssHidden = true;
                }


                tabBoxInputControl.CssClass += "form-tabs";


                tabsInputControl = new GenericControls.Tabs(formID + "_tabPanel");
                tabBoxInputControl.Controls.Add(tabsInputControl);

                // A single extender is created per form. It targets the Tabs strip, is keyed by
                // the form id, and gets its ActiveTag from the tab chosen in the panel loop.
                tabPanelExtenderControl.TargetControlID = formID + "_tabPanel";
                tabPanelExtenderControl.ControlID = formID;

                // The second argument turns the tab body shadow on when the form background image
                // shadow text is "True".
                tabBodyInputControl = new GenericControls.TabBody(formID + "_tabbody", formAppliedProperties["FormBackgroundImageShadow"] == "True");
                tabBoxInputControl.Controls.Add(tabBodyInputControl);

                if (DynamicThemeHelper.IsDynamicTheme(_currentTheme) && formAppliedProperties.ContainsKey("BackgroundColor"))
                {
                    var formBackgroundColor = formAppliedProperties["BackgroundColor"];
                }

                body.Controls.Add(tabBoxInputControl);
            }

            // activeTabIndex counts every panel, hidden ones included. firstShownTabIndex records
            // the position of the tab that gets selected, or stays -1 if no tab qualifies.
            int activeTabIndex = 0;
            int firstShownTabIndex = -1;
            TabIndexer indexer = TabIndexer.GetTabIndexer();
            // Holds the Guid.Empty-prefixed id of the first visible panel listed in PanelFocus, or
            // an empty string when there is none or the layout is not tabbed.
            var FocusedTabID = DetermineFocusedTab(form, tab_layout, formAppliedProperties["PanelFocus"], this.PreRenderProperties);

            foreach (Client.Panel panel in form.Panels)
            {
                //for each panel in the form.
                var panel_div = new Panel() { CssClass = "form" };
                GenericControls.Tab tabControl = null;

                // A Columns layout renders areas as "row" blocks whose items share the width by
                // relative Size. Any other layout renders areas as "col" blocks sized by width
                // settings.
                bool isThisGridLayout = panel.Layout == Client.PanelLayout.Columns;

                if (tab_layout)
                {
                    // Tab controls and pre-render lookups for a panel both use this
                    // Guid.Empty-prefixed id.
                    string panelControlID = string.Format("{0}_{1}", Guid.Empty, panel.Guid);

                    //the tab renderer has to design the panel_div
                    panel_div.ID = panelControlID + "_internal";

                    var panelAppliedProperties = this.GetPanelCombinedPropertyValues(panel.Control, panelControlID, this.PreRenderProperties);

                    tabControl = new GenericControls.Tab(panelControlID, panelAppliedProperties["Title"]);
                    tabsInputControl.Controls.Add(tabControl);
                    // A tab is disabled only when the combined IsEnabled text is exactly "False".
                    tabControl.Disabled = (panelAppliedProperties["IsEnabled"] == "False");
                    var isVisible = panelAppliedProperties["IsVisible"] == "True";
                    tabControl.IsVisible = isVisible; 
                    tabControl.ToolTip = panelAppliedProperties["Tooltip"];
                    // TabIndex round-trips through the string form produced by
                    // GetPanelCombinedPropertyValues.
                    tabControl.TabIndex = Int16.Parse(panelAppliedProperties["TabIndex"]);

                    var formPanel = new Panel { ID = panelControlID + "_form", CssClass = "formpanel" };
                    formPanel.Controls.Add(panel_div);

                    //Determine the first tab (anywhere) that is shown
                    if (firstShownTabIndex < 0 & isVisible && (String.IsNullOrEmpty(FocusedTabID) || panelControlID == FocusedTabID))
                    {
                        firstShownTabIndex = activeTabIndex;

                        tabPanelExtenderControl.ActiveTag = panelControlID;
                        tabControl.Selected = true;
                    }
                    else
                    {
                        tabControl.Selected = false;
                        formPanel.Style.Add("display", "none");
                    }

                    tabBodyInputControl.Controls.Add(formPanel);
                    // The same extender instance is passed to each formpanel in turn.
                    formPanel.Controls.Add(tabPanelExtenderControl);
                }
                else
                {
                    // Without tabs, each panel block takes the form Guid as its id and goes
                    // straight into the body.
                    panel_div.ID = form.Guid.ToString();

                    // Here the form-level isVisible "false" hides each panel block in every state,
                    // Preview included.
                    if (formControl.Form.Control.Properties != null && formControl.Form.Control.Properties["isVisible"] == "false")
                    {
                        panel_div.Attributes.Add("style", "display:none");
                    }

                    body.Controls.Add(panel_div);

                    // The shadow class is added only outside tab layout; with tabs the TabBody
                    // receives the shadow flag instead.
                    if (formAppliedProperties["FormBackgroundImageShadow"] == "True")
                    {
                        panel_div.CssClass += " with-shadow";
                    }
                }

                int num_areas = panel.Areas.Count;
                for (int ia = 0; ia < num_areas; ia++)
                {
                    var area = panel.Areas[ia];
                    var areaWidth = 0.0f;
                    // Sums Size over the items that are not hidden. In grid layout each item gets
                    // its share of this total, e.g. sizes 1 and 3 give 25% and 75%.
                    foreach (var i in area.Items)
                    {
                        if (!i.IsHidden)
                            areaWidth += i.Size;
                    }

                    // Integer division, so three areas give 33 each. This even split is the
                    // fallback width of a section-layout area with no explicit view width.
                    var basewidth = 100 / num_areas;

                    // Reset for every area. They hold the largest percentage and pixel widths set
                    // on views in this area.
                    double widthPercent = 0;
                    double widthPixel = 0;


                    var areaPanel = new Panel() { CssClass = isThisGridLayout ? "row" : "col" };
                    foreach (Client.AreaItem t in area.Items)
                    {
                        // The area item id joins the form, panel and item Guids with underscores.
                        // It becomes the parent part of the rendered view's id.
                        string itemControlID = string.Format("{0}_{1}_{2}", form.Guid, panel.Guid, t.Guid);



                        if (t.View != null)
                        {
                            //this .. is a view

                            string viewControlID = String.Format("{0}_{1}", Guid.Empty, t.Guid);
                            // View-item settings live on the form's control keyed by the area item
                            // Guid, not on the view model.
                            Client.Control viewInfoControl = form.Controls[t.Guid];

                            // Defaults apply when a property is empty or not convertible:
                            // collapsible true, collapsed false, visible true and enabled true.
                            bool renderCollapsible = this.GetControlPropertyValue<bool>(viewInfoControl.Properties, "IsCollapsible", true);
                            bool renderCollapsed = this.GetControlPropertyValue<bool>(viewInfoControl.Properties, "DefaultCollapsed", false);
                            bool isVisible = this.GetControlPropertyValue<bool>(viewInfoControl.Properties, "IsVisible", true);
                            bool isEnabled = this.GetControlPropertyValue<bool>(viewInfoControl.Properties, "IsEnabled", true);
                            string viewWidth = viewInfoControl.Properties["Width"];
                            string viewHeight = viewInfoControl.Properties["Height"];
                            // The tab index comes from the indexes built at the start of Render,
                            // looked up by the Guid.Empty-prefixed view id.
                            short tabIndex = indexer.GetTabIndex(viewControlID);

                            string heading = viewInfoControl.Properties["Title"];
                            // Pre-render values can override collapse, enabled, visible and title,
                            // but not width, height or tab index.
                            if (this.PreRenderProperties != null && this.PreRenderProperties.Count > 0 && this.PreRenderProperties.ContainsKey(viewControlID))
                            {
                                Dictionary<string, string> currentControlProps = this.PreRenderProperties[viewControlID];
                                this.SetControlPropertyValue<bool>(currentControlProps, "IsCollapsible", ref renderCollapsible);
                                this.SetControlPropertyValue<bool>(currentControlProps, "DefaultCollapsed", ref renderCollapsed);
                                this.SetControlPropertyValue<bool>(currentControlProps, "IsEnabled", ref isEnabled);
                                this.SetControlPropertyValue<bool>(currentControlProps, "IsVisible", ref isVisible);
                                this.SetControlPropertyValue<string>(currentControlProps, "Title", ref heading);
                            }

                            // The cast yields null for view types other than Capture, Content and
                            // List.
                            WebControl viewControl = (WebControl)RenderView(t.View, t.Guid, heading, itemControlID, "", renderCollapsible, renderCollapsed, isVisible, isEnabled, tabIndex, viewInfoControl.Name);

                            // Copies the item's first style onto the view body content and adds
                            // padding marker classes to the view.
                            this.SetAreaPanelStyles(viewControl, viewInfoControl);

                            var view_div = new Panel() { CssClass = "view" };
                            var viewInner = new Panel() { CssClass = "innerpanel" };
                            viewInner.Controls.Add(viewControl);
                            view_div.Controls.Add(viewInner);

                            // The wrapper is hidden, but the view control inside still carries its
                            // own visibility class from RenderView.
                            if (!isVisible)
                            {
                                view_div.Style.Add("display", "none");
                            }

                            // Hidden items move to the hidden container as the bare view control.
                            // Their view div and inner panel are never placed in the area.
                            if (t.IsHidden)
                            {
                                //if its hidden, make it so it wont render visibly
                                form_div.Controls.Add(viewControl);
                            }
                            else
                            {
                                // Width text is parsed with the invariant culture, e.g. "300px" or
                                // "50%". With no width the view fills 100%.
                                var cell_width = !string.IsNullOrEmpty(viewWidth) ? Unit.Parse(viewWidth, System.Globalization.CultureInfo.InvariantCulture) : Unit.Percentage(100);

                                if (isThisGridLayout)
                                {
                                    // Default share of the row from relative sizes, e.g. size 2
                                    // out of a total of 4 gives 50%.
                                    var painter_width = Unit.Percentage((t.Size / areaWidth) * 100);

                                    // Records the configured width before the swap below changes
                                    // cell_width.
                                    view_div.Attributes.Add("data-width", cell_width.ToString());
                                    // An explicit percentage below 100, or any pixel width,
                                    // replaces the relative share on the outer div, and the view
                                    // then fills 100% of that div. E.g. Width "200px" gives the
                                    // div 200px and the view 100%.
                                    if (cell_width.Type == UnitType.Percentage && cell_width.Value < 100 || cell_width.Type == UnitType.Pixel)
                                    {
                                        painter_width = cell_width;
                                        cell_width = Unit.Percentage(100);
                                    }

                                    viewControl.Width = cell_width;

                                    view_div.Width = painter_width;
                                }
                                //if percentage width < the avail_width, then set the section layout to the width value
                                else if (cell_width.Type == UnitType.Percentage && cell_width.Value != 100 && widthPercent < cell_width.Value)
                                {
                                    // Section layout: the area keeps the largest percentage width
                                    // other than 100 among its visible views. Pixel widths are
                                    // tracked separately and used only when no percentage was
                                    // found.
                                    widthPercent = cell_width.Value;
                                }
                                else if (cell_width.Type == UnitType.Pixel && widthPixel < cell_width.Value)
                                {
                                    widthPixel = cell_width.Value;
                                }

                                // A fixed height is parsed with the invariant culture and also
                                // adds the staticHeight class.
                                if (!string.IsNullOrEmpty(viewHeight))
                                {
                                    viewControl.Height = Unit.Parse(viewHeight, System.Globalization.CultureInfo.InvariantCulture);
                                    viewControl.CssClass += " staticHeight";
                                }

                                areaPanel.Controls.Add(view_div);
                            }

                            // Any list view, hidden or not, makes the form output include a
                            // FilterConfig.
                            if (t.View.Type == Client.ViewType.List)
                            {
                                hasFilter = true;
                            }
                        }
                        else
                        {
                            //this.. is a control
                            var control_div = new Panel() { CssClass = "formcontrol" };

                            var control_div_inner = new Panel() { CssClass = "innerpanel" };

                            // Non-view items render their canvas layout through CallLayoutTypes
                            // and are always passed as enabled.
                            control_div_inner.Controls.Add(CallLayoutTypes(t.Canvas.Layout, true));

                            control_div.Controls.Add(control_div_inner);

                            if (t.IsHidden)
                            {
                                form_div.Controls.Add(control_div);
                            }
                            else
                            {
                                if (isThisGridLayout)
                                {
                                    // Grid-layout controls get the same relative share as views.
                                    // Section-layout controls get no width of their own.
                                    control_div.Width = Unit.Percentage((t.Size / areaWidth) * 100);
                                }
                                areaPanel.Controls.Add(control_div);
                            }

                        }
                    }

                    // Section-layout area width comes from the largest view percentage, else the
                    // largest view pixel width, else the even split. E.g. views at 300px and 40%
                    // give 40%, because a percentage wins.
                    if (!isThisGridLayout)
                    {

                        if (widthPercent > 0)
                        {
                            areaPanel.Style.Add("width", widthPercent + "%");
                            //sections with width and not in an area os set to the default width for a section layout
                             areaPanel.Attributes.Add("data-width", widthPercent + "%");
                        }
                        else if (widthPixel > 0)
                        {
                            areaPanel.Style.Add("width", widthPixel + "px");
                             areaPanel.Attributes.Add("data-width", widthPixel + "px");
                        }
                        else
                        {
                            // The even split gets no data-width attribute, unlike the explicit
                            // widths above.
                            areaPanel.Style.Add("width", basewidth + "%");
                        }
                    }
                    panel_div.Controls.Add(areaPanel);

                    
                }

                // Incremented for every panel, so firstShownTabIndex holds a zero-based panel
                // position.
                activeTabIndex++;
            }

            control.Controls.Add(body);

            if (workflowpos != WorkflowViewPosition.None && workflowView != null)
            {
                //Need to set the workflow to visible/ invisible depending on the rules object ...

                var viewPanel = new Panel() { ID = "WorkflowStrip", CssClass = "theme-entry" };
                // The strip starts hidden. It holds the workflow view rendered through the public
                // view overload, with an empty icon and collapsing off.
                viewPanel.Style.Add("display", "none");
                viewPanel.Controls.Add(Render(workflowView, Guid.Empty, workflowView.Name, "", false));
                ((Panel)viewPanel.Controls[0]).Attributes.Add("class", "form");

                if (workflowpos == WorkflowViewPosition.Top)
                {
                    // Top inserts the strip directly before the body, so it still follows the
                    // embedded style element. Any other position appends it after the body.
                    var index = control.Controls.IndexOf(body);
                    control.Controls.AddAt(index, viewPanel);
                }
                else
                {
                    control.Controls.Add(viewPanel);
                }

                // Only the "width" key of the styling dictionary is used, passed to Unit's string
                // constructor, e.g. "600px".
                if (workflowViewStyling != null && workflowViewStyling.Count > 0 && workflowViewStyling.ContainsKey("width"))
                {
                    viewPanel.Width = new Unit(workflowViewStyling["width"]);
                }

            }

            if (hasFilter)
            {
                var filterConfig = new FilterConfig();
                filterConfig.ApplyStyle = true;
                // The filter config is tied to the form Guid here, while standalone view rendering
                // ties it to Guid.Empty.
                filterConfig.ControlID = form.Guid.ToString();
                control.Controls.Add(filterConfig);
            }

            // add the form_controls here... these are not added to the form
            control.Controls.Add(form_div);

            return control;
        }

        /// <summary>
        /// Tab focus needs a non-empty PanelFocus and a tab layout. Keys are tried in list order,
        /// and the first one that parses as a Guid and whose combined IsVisible parses as true
        /// wins. E.g. "g1|g2" with g1 hidden and g2 visible returns the Guid.Empty-prefixed id of
        /// g2.
        /// </summary>
        internal string DetermineFocusedTab(Client.Form form, bool isTabLayout, string focusPropertyValue, Dictionary<string, Dictionary<string, string>> preRenderProperties)
        {
            var focusedTabID = string.Empty;
            if (!String.IsNullOrEmpty(focusPropertyValue) & isTabLayout)
            {
                //Find the most recently focused and visible tab among the tab panels and apply tab focus
                foreach (var panelKey in focusPropertyValue.Split('|'))
                {
                    Guid panelGuid;
                    // Empty entries, such as the one a trailing '|' leaves, and text that is not a
                    // Guid are skipped.
                    if (!String.IsNullOrEmpty(panelKey) && Guid.TryParse(panelKey, out panelGuid))
                    {
                        // A key with no matching panel is still checked. IsVisible then defaults
                        // to false, so only a pre-render IsVisible of true can select it.
                        var focusedPanel = form?.Panels?.FirstOrDefault(delegate (SourceCode.Forms.Client.Panel panel) { return Object.Equals(panel.Guid, panelGuid); });
                        // The id is built from the key text as given, so it matches pre-render
                        // keys only when they use the same Guid formatting.
                        var panelControlID = string.Format("{0}_{1}", Guid.Empty, panelKey); //must convert to styleable control id
                        bool isVisible;
                        if (bool.TryParse(GetPanelCombinedPropertyValues(focusedPanel?.Control, panelControlID, preRenderProperties)["IsVisible"], out isVisible) && isVisible)
                        {
                            focusedTabID = panelControlID;
                            break;
                        }
                    }
                }
            }
            return focusedTabID;
        }

        #endregion
        #region Private Methods
        /// <summary>
        /// Builds one scoped style element. Form width limits go to .runtime-form and the workflow
        /// strip, and padding plus, outside tab layout, background settings go to .theme-entry
        /// .form. Half of the padding also becomes the margin between rows and columns of area
        /// items.
        /// </summary>
        internal HtmlGenericControl RenderFormEmbeddedCSS(bool TabLayout, bool hasWorkflow, Dictionary<string, string> formProperties)
        {
            var formCSS = new HtmlGenericControl("style");

            formCSS.Attributes.Add("type", "text/css");
            formCSS.Attributes.Add("scoped", "scoped");

            string width = formProperties["Width"];
            string min_width = formProperties["MinWidth"];
            string max_width = formProperties["MaxWidth"];
            // Always a number here, because GetFormCombinedPropertyValuesFromStyles stores the
            // padding through int.ToString.
            int padding = int.Parse(formProperties["Padding"]);

            List<string> mainStyling = new List<string>(0);
            List<string> panelStyling = new List<string>(0);
            List<string> workflowStyling = new List<string>(0);

            // A value without "px" or "%" gets "px" appended, e.g. "800" becomes "800px" while
            // "60%" stays. The same value is applied to the form and to the workflow strip.
            if (!string.IsNullOrEmpty(width))
            {
                if (width.IndexOf("px") == -1 && width.IndexOf("%") == -1)
                {
                    width += "px";
                }

                mainStyling.Add("width:" + width);
                workflowStyling.Add("width:" + width);

            }

            if (!string.IsNullOrEmpty(min_width))
            {
                if (min_width.IndexOf("px") == -1 && min_width.IndexOf("%") == -1)
                {
                    min_width += "px";
                }

                mainStyling.Add("min-width:" + min_width);
                workflowStyling.Add("min-width:" + min_width);
            }

            if (!string.IsNullOrEmpty(max_width))
            {
                if (max_width.IndexOf("px") == -1 && max_width.IndexOf("%") == -1)
                {
                    max_width += "px";
                }

                mainStyling.Add("max-width:" + max_width);
                workflowStyling.Add("max-width:" + max_width);
            }

            // Padding 0 still writes "padding:0px". Only a negative padding, which can come only
            // from a pre-render value, skips the rule.
            if (padding >= 0)
            {
                panelStyling.Add("padding:" + padding.ToString() + "px");
            }


            StringBuilder cssStyles = new StringBuilder();

            // In tab layout, background color and image go to the workflow list instead of the
            // panel list. Tab bodies get their own background rules from the two builders either
            // way.
            var panelSpecificStyling = TabLayout ? workflowStyling : panelStyling;

            //background color styling
            cssStyles.Append(this.buildBackgroundColorCssStyles(panelSpecificStyling, formProperties));

            //background image styling
            cssStyles.Append(this.buildBackgroundCssStyles(panelSpecificStyling, formProperties));

            // The builders above must run first, because they add to the lists that these rules
            // join with "; ".
            if (mainStyling.Count > 0)
            {
                cssStyles.AppendFormat(".theme-entry .runtime-form {{ {0}; }}\n", string.Join("; ", mainStyling.ToArray()));
            }

            if (panelStyling.Count > 0)
            {
                cssStyles.AppendFormat(".theme-entry .form {{ {0}; }}\n", string.Join("; ", panelStyling.ToArray()));
            }

            // The workflow rule is written only when the form has a workflow strip. It carries the
            // width limits and, in tab layout, the background settings.
            if (hasWorkflow && workflowStyling.Count > 0)
            {
                cssStyles.AppendFormat("#WorkflowStrip {{ {0}; }}\n", string.Join("; ", workflowStyling.ToArray()));
            }

            if (padding >= 0)
            {
                // Integer half of the padding. Padding 10 gives 5px margins, so neighbouring items
                // end up 10px apart, while padding 7 gives 3px and 6px.
                var halfPanelPadding = (padding / 2).ToString();

                //sections are on top of eachother
                cssStyles.AppendFormat(".form .row > .view > *,  .form .row > .formcontrol > * {{ margin:0px {0}px; }}\n", halfPanelPadding);
                // Outer edges drop their margin so spacing appears only between items. Left and
                // right swap with the page's dir attribute.
                cssStyles.AppendFormat("html[dir=ltr] .form .row > *:first-child > * {{ margin-left:0px; }}\n");
                cssStyles.AppendFormat("html[dir=rtl] .form .row > *:first-child > * {{ margin-right:0px; }}\n");
                cssStyles.AppendFormat("html[dir=ltr] .form .row > *:last-child > * {{ margin-right:0px; }}\n");
                cssStyles.AppendFormat("html[dir=rtl] .form .row > *:last-child > * {{ margin-left:0px; }}\n");

                //areas are next to eachother
                cssStyles.AppendFormat(".form .row > * {{ margin:{0}px 0px; }}\n", halfPanelPadding);
                // The first and last rows drop their outer vertical margin for the same reason.
                cssStyles.AppendFormat(".form .row:first-child > * {{ margin-top:0px; }}\n");
                cssStyles.AppendFormat(".form .row:last-child > * {{ margin-bottom:0px; }}\n");

                //sections are on top of eachother
                cssStyles.AppendFormat(".form .col > .view > * {{ margin:{0}px 0px {0}px 0px; }}\n", halfPanelPadding);
                // Controls in a column get the same vertical half margins as views.
                cssStyles.AppendFormat(".form .col .formcontrol > * {{ margin:{0}px 0px {0}px 0px; }}\n", halfPanelPadding);
                cssStyles.AppendFormat(".form .col > *:first-child > * {{ margin-top:0px; }}\n");
                cssStyles.AppendFormat(".form .col > *:last-child > * {{ margin-bottom:0px; }}\n");

                //areas are next to eachother
                cssStyles.AppendFormat(".form .col > * {{ margin:0px {0}px 0px {0}px; }}\n", halfPanelPadding);
                // First and last columns drop their outer horizontal margin, mirrored for
                // right-to-left pages.
                cssStyles.AppendFormat("html[dir=ltr] .form .col:first-child > * {{ margin-left:0px; }}\n");
                cssStyles.AppendFormat("html[dir=rtl] .form .col:first-child > * {{ margin-right:0px; }}\n");
                cssStyles.AppendFormat("html[dir=ltr] .form .col:last-child > * {{ margin-right:0px; }}\n");
                cssStyles.AppendFormat("html[dir=rtl] .form .col:last-child > * {{ margin-left:0px; }}\n");
            }
            // The collected text is set as InnerHtml; the only encoding happens in the background
            // color builder.
            formCSS.InnerHtml = cssStyles.ToString();

            return formCSS;
        }

        /// <summary>
        /// Adds background-color to the given list and returns extra rules that color the tab body
        /// and the selected tab, while tab boxes inside popups stay transparent.
        /// </summary>
        private string buildBackgroundColorCssStyles(List<string> panelStyling, Dictionary<string, string> formProperties)
        {
            StringBuilder cssStyles = new StringBuilder();

            string formBackgroundColor = (formProperties.ContainsKey("BackgroundColor") ? formProperties["BackgroundColor"] : null);

            // Semicolons are removed and the text is HTML-encoded before use, so a value such as
            // "red;x" becomes "redx".
            if (!String.IsNullOrEmpty(formBackgroundColor))
            {
                //sanitize the string
                formBackgroundColor = HttpUtility.HtmlEncode(formBackgroundColor.Replace(";", ""));
                // The declaration lands in whichever list RenderFormEmbeddedCSS passed: the panel
                // list normally, the workflow list in tab layout.
                panelStyling.Add("background-color:" + formBackgroundColor);

                //set the background behind the form entry (not necessarily the form width)
                cssStyles.AppendFormat(".theme-entry .tab-box .tab-box-body {{ background-color: {0}; }}\n", formBackgroundColor);

                //always overwrite the tab color to be transparent
                cssStyles.Append($".theme-entry .popup .tab-box {{ background-color: transparent; }}\n");

                //change the tabs to be the same color as the background color - looks like we have to do this with different classes (this one handles the selected state)
                cssStyles.AppendFormat(".theme-entry .tab-box ul.tab-box-tabs a.tab.selected .tab-wrapper {{ background-color: {0}; }}\n", formBackgroundColor);

                //change the tabs to be the same color as the background color - this one handles the hover state (also trigger the border color to match just in case of the hover)
                cssStyles.AppendFormat(".theme-entry .tab-box ul.tab-box-tabs a.tab.selected:hover .tab-wrapper {{ background-color: {0}; border-color: {0}; }}\n", formBackgroundColor);
            }

            return cssStyles.ToString();
        }

        /// <summary>
        /// Adds background image and radius declarations to the given list. It returns one
        /// .theme-entry .tab-box .tab-box-body rule carrying the same declarations, or an empty
        /// string when there are none.
        /// </summary>
        private string buildBackgroundCssStyles(List<string> panelStyling, Dictionary<string, string> formProperties)
        {
            StringBuilder cssStyles = new StringBuilder();

            // use the current formProperties to calculate background styling that needs to go either on the main form, or the tab testing version
            string formBackgroundImageId = (formProperties.ContainsKey("FormBackgroundImageId") ? formProperties["FormBackgroundImageId"] : null);
            string formBackgroundImageRepeat = (formProperties.ContainsKey("FormBackgroundImageRepeat") ? formProperties["FormBackgroundImageRepeat"] : null);
            string formBackgroundImageSize = (formProperties.ContainsKey("FormBackgroundImageSize") ? formProperties["FormBackgroundImageSize"] : null);
            string formBackgroundImagePosition = (formProperties.ContainsKey("FormBackgroundImagePosition") ? formProperties["FormBackgroundImagePosition"] : null);
            string formBackgroundImageRadius = (formProperties.ContainsKey("FormBackgroundImageRadius") ? formProperties["FormBackgroundImageRadius"] : null);

            List<string> panelBackgroundStyling = new List<string>(0);

            // An empty id or "0" means no image. E.g. id 12 with application path "/Runtime" gives
            // url('/Runtime/Image.ashx?ImID=12').
            if (!string.IsNullOrEmpty(formBackgroundImageId) && formBackgroundImageId != "0")
            {
                string img_src = string.Format("url('{0}/Image.ashx?ImID={1}')", ApplicationPath, formBackgroundImageId);

                panelStyling.Add("background-image:" + img_src);
                panelBackgroundStyling.Add("background-image:" + img_src);

                if (!string.IsNullOrEmpty(formBackgroundImageRepeat))
                {
                    panelStyling.Add("background-repeat:" + formBackgroundImageRepeat);
                    panelBackgroundStyling.Add("background-repeat:" + formBackgroundImageRepeat);
                }

                if (!string.IsNullOrEmpty(formBackgroundImageSize))
                {
                    panelStyling.Add("background-size:" + formBackgroundImageSize);
                    panelBackgroundStyling.Add("background-size:" + formBackgroundImageSize);
                }

                if (!string.IsNullOrEmpty(formBackgroundImagePosition))
                {
                    panelStyling.Add("background-position:" + formBackgroundImagePosition);
                    panelBackgroundStyling.Add("background-position:" + formBackgroundImagePosition);
                }
            }

            // The radius applies even without an image, matching the radius-only mapping in the
            // form property builder.
            if (!string.IsNullOrEmpty(formBackgroundImageRadius))
            {
                panelStyling.Add("border-radius:" + formBackgroundImageRadius);
                panelBackgroundStyling.Add("border-radius:" + formBackgroundImageRadius);
            }

            var allPanelBackgroundStyling = string.Join("; ", panelBackgroundStyling.ToArray());
            // The tab body rule is written whenever there are declarations, whether or not the
            // form uses tabs.
            if (!string.IsNullOrEmpty(allPanelBackgroundStyling))
            {
                cssStyles.Append($".theme-entry .tab-box .tab-box-body {{ {allPanelBackgroundStyling}; }}\n");
            }

            return cssStyles.ToString();
        }
        /// <summary>
        /// renders a form without a workflow view
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        public Control Render(Client.Form form)
        {
            // None skips the workflow strip, and the empty dictionary supplies no workflow width.
            return this.Render(form, WorkflowViewPosition.None, null, new Dictionary<string, string>(0));
        }

        /// <summary>
        /// Constructs a new Dictionary containing ChildControl Properties that have been configured for the given design/runtime context.
        /// </summary>
        /// <param name="parent">The Parent Control.</param>
        /// <param name="control">The Child Control we wish to obtain configured properties for.</param>
        /// <param name="layoutControl">An instance of the client control model to reference initial property values from.</param>
        /// <param name="currentState">The State that indicated the context from which we are First Creating the Child Control.</param>
        /// <returns>Returns a Dictionary of the configured properties for the given control.</returns>
        public static Dictionary<string, string> SetControlProperties(IControl parent, IControl control, Client.Control layoutControl, Controls.ControlState currentState = ControlState.Designtime)
        {
            // Determine if there are prerender properties set to use in merging with the initial values.
            var preRenderProperties = System.Web.HttpContext.Current.Items["PreRenderProperties"] as Dictionary<string, Dictionary<string, string>>;

            // Initialize The AppliedController Properites
            var appliedProperties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // initially populate all properties with values provided from the Client Control Model.
            foreach (var key in layoutControl.Properties)
            {
                // Names go into a case-insensitive dictionary, so lookups such as "tabindex" and
                // "TabIndex" reach the same entry.
                appliedProperties.Add(key, layoutControl.Properties[key]);
            }

            // Override any of those properties that we have PreRendered and cached
            if (preRenderProperties != null && preRenderProperties.Count > 0 && currentState == ControlState.Runtime && preRenderProperties.ContainsKey(control.ControlID))
            {
                // Pre-render values replace or extend the model values only in Runtime state;
                // design time and preview always see the model values.
                foreach (var key in preRenderProperties[control.ControlID].Keys)
                {
                    var val = preRenderProperties[control.ControlID][key];
                    if (appliedProperties.ContainsKey(key))
                    {
                        appliedProperties[key] = val;
                    }
                    else
                    {
                        appliedProperties.Add(key, val);
                    }
                }
            }

            //the painter sets the tabindex to -1, which is the same as not here, we want to see if it does not have a value.
            var tabIndexStr = "";
            // TryGetValue leaves tabIndexStr null when no TabIndex exists. Null is not "-1", so
            // such a control also gets an index from the TabIndexer.
            appliedProperties.TryGetValue("TabIndex", out tabIndexStr);

            if (tabIndexStr != "-1")
            {
                TabIndexer indexer = TabIndexer.GetTabIndexer();
                // The index comes from the indexes built for the current page, keyed by the
                // control's ControlID, and replaces any model or pre-render value.
                appliedProperties["TabIndex"] = indexer.GetTabIndex(control.ControlID).ToString();
            }

            // Attach the final combined set of properties
            control.PropertiesValues = appliedProperties;
            // The same dictionary instance is attached to the control and returned, so later
            // changes by the caller also show in control.PropertiesValues.
            return appliedProperties;
        }

        /// <summary>
        /// Returns the control's properties merged with the pre rendered properties.
        /// </summary>
        /// <param name="control">An instance of the client control model to reference initial property values from.</param>
        /// <param name="controlID">The id of the control whose pre rendered properties are applied.</param>
        /// <returns>Returns a Dictionary of the configured properties for the given control.</returns>        
        internal Dictionary<string, string> MergeControlProperties(Client.Control control, string controlID)
        {
            // Same merge as SetControlProperties but with no state check and no tab index
            // handling. It is used for grid columns and heading cells.
            var mergedProperties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // initially populate all properties with values provided from the Client Control Model.
            foreach (var key in control.Properties)
            {
                // The ContainsKey check lets names that differ only in case collapse into one
                // entry, with the later value winning.
                if (mergedProperties.ContainsKey(key))
                {
                    mergedProperties[key] = control.Properties[key];
                }
                else
                {
                    mergedProperties.Add(key, control.Properties[key]);
                }
            }
            // Override any of those properties that we have PreRendered and cached into the memory (can be set from other states like Ready, Update or others)
            if (this.PreRenderProperties != null && this.PreRenderProperties.Count > 0 && this.PreRenderProperties.ContainsKey(controlID))
            {
                // Pre-render values apply here in every state, unlike in SetControlProperties.
                foreach (var key in this.PreRenderProperties[controlID].Keys)
                {
                    var val = this.PreRenderProperties[controlID][key];
                    if (mergedProperties.ContainsKey(key))
                    {
                        mergedProperties[key] = val;
                    }
                    else
                    {
                        mergedProperties.Add(key, val);
                    }
                }
            }
            return mergedProperties;
        }

        /// <summary>Renders a SmartForms view, as an asp.net control</summary>
        /// <param name="view">The view client to render</param>
        /// <param name="viewInstanceGuid">The view instance guid is set when rendering a view in runtime runtime</param>
        /// <param name="viewHeading">The heading of the panel identifying the view(Only use when explicitly rendering a view, a view within a form will get this info from the form)</param>
        /// <param name="viewIcon">The icon of the panel identifying the view (Only use when explicitly rendering a view, a view within a form will get this info from the form)</param>
        /// <param name="collapsible">Whether the view is collapsible (Only use when explicitly rendering a view)</param>
        /// <param name="collapsed">Whether the view is collapsed (Only use when explicitly rendering a view)</param>
        /// <returns>System.Web.UI.Control</returns>
        public Control Render(Client.View view, Guid viewInstanceGuid, string viewHeading, string viewIcon, bool collapsible, bool collapsed)
        {
            // Each standalone view render rebuilds the version map and tab indexes for this view
            // and page before rendering.
            RenderVersionMap.EnsureRenderVersionMap(view);
            TabIndexer.BuildTabIndexes(view, this.Page);

            Panel control = new Panel() { CssClass = "runtime-content" };

            // This placeholder is replaced on the next line by RenderView's result.
            Control child = new Control();

            // parentIDString is empty, so the view's id is "_" followed by the view Guid. Visible
            // and enabled are forced on and the tab index is 0.
            child = RenderView(view, viewInstanceGuid, viewHeading, "", viewIcon, collapsible, collapsed, true, true, 0);

            control.Controls.Add(child);

            // List views get a FilterConfig tied to Guid.Empty instead of a form Guid.
            if (view.Type == Client.ViewType.List)
            {
                var filterConfig = new FilterConfig();
                filterConfig.ApplyStyle = true;
                filterConfig.ControlID = Guid.Empty.ToString();
                control.Controls.Add(filterConfig);
            }

            return control;
        }

        /// <summary>Renders a SmartForms view, as an asp.net control</summary>
        /// <param name="view">The view client to render</param>
        /// <param name="viewInstanceGuid">The view instance guid is set when rendering a view in runtime runtime</param>
        /// <param name="viewHeading">The heading of the panel identifying the view(Only use when explicitly rendering a view, a view within a form will get this info from the form)</param>
        /// <param name="viewIcon">The icon of the panel identifying the view (Only use when explicitly rendering a view, a view within a form will get this info from the form)</param>
        /// <param name="collapsible">Whether the view is collapsible (Only use when explicitly rendering a view)\</param>
        /// <returns>System.Web.UI.Control</returns>
        public Control Render(Client.View view, Guid viewInstanceGuid, string viewHeading, string viewIcon, bool collapsible)
            => Render(view, viewInstanceGuid, viewHeading, viewIcon, collapsible, false);

        /// <summary>Renders a SmartForms view, as an asp.net control</summary>
        /// <param name="view">The view client to render</param>
        /// <param name="viewInstanceGuid">The view instance guid is set when rendering a view in runtime runtime</param>
        /// <param name="viewHeading">The heading of the panel identifying the view(Used when explicitly rendering a view, a view within a form will get this info from the form)</param>
        /// <param name="viewIcon">The icon of the panel identifying the view (Used when explicitly rendering a view, a view within a form will get this info from the form)</param>
        /// <returns></returns>
        public Control Render(Client.View view, Guid viewInstanceGuid, string viewHeading, string viewIcon)
            => Render(view, viewInstanceGuid, viewHeading, viewIcon, false);

        /// <summary>Renders a SmartForms view, as an asp.net control</summary>
        /// <param name="view">The view client to render</param>
        /// <param name="viewInstanceGuid">The view instance guid is set when rendering a view in runtime runtime</param>
        /// <param name="viewHeading">The heading of the panel identifying the view(Used when explicitly rendering a view, a view within a form will get this info from the form)</param>
        /// <returns></returns>
        public Control Render(Client.View view, Guid viewInstanceGuid, string viewHeading)
            => Render(view, viewInstanceGuid, viewHeading, String.Empty);

        /// <summary>
        /// Renders a view with an optional workflow strip; unlike the form path, it passes no width
        /// styling for the strip.
        /// </summary>
        public Control Render(Client.View view, Guid viewInstanceGuid, string viewHeading, WorkflowViewPosition workflowpos, Client.View workflowView)
        {
            RenderVersionMap.EnsureRenderVersionMap(view);
            TabIndexer.BuildTabIndexes(view, this.Page);
            
            Panel control = new Panel() { CssClass = "runtime-content" };
            Control child = new Control();

            // Uses the six-argument overload: not collapsible, not collapsed, visible, enabled,
            // tab index 0.
            child = RenderView(view, viewInstanceGuid, viewHeading, "", String.Empty, false);

            control.Controls.Add(child);

            if (workflowpos != WorkflowViewPosition.None && workflowView != null)
            {
                //Need to set the workflow to visible/ invisible depending on the rules object ...

                Panel viewPanel = new Panel() { ID = "WorkflowStrip", CssClass = "theme-entry" };
                viewPanel.Style.Add("display", "none");
                viewPanel.Controls.Add(Render(workflowView, Guid.Empty, workflowView.Name, "", false));

                if (workflowpos == WorkflowViewPosition.Top)
                {
                    // Top places the strip at index 0, before the view; any other position appends
                    // it after the view.
                    control.Controls.AddAt(0, viewPanel);
                }
                else
                {
                    control.Controls.Add(viewPanel);
                }
            }

            if (view.Type == Client.ViewType.List)
            {
                var filterConfig = new FilterConfig();
                filterConfig.ApplyStyle = true;
                filterConfig.ControlID = Guid.Empty.ToString();
                control.Controls.Add(filterConfig);
            }

            return control;
        }
        #endregion

        #region Design-time Rendering
        public string RenderDesignTime(Client.View view)
        {
            // A null properties document keeps collapsible, visible and enabled at true.
            return this.RenderDesignTime(view, null);
        }
        /// <summary>
        /// Renders the design view into a string by placing it on a fresh RenderingPage and
        /// rendering that page through an HtmlTextWriter.
        /// </summary>
        public string RenderDesignTime(Client.View view, System.Xml.XmlDocument properties)
        {
            string renderView = "";

            using (var stringWriter = new System.IO.StringWriter())
            {
                using (var htmlWriter = new HtmlTextWriter(stringWriter))
                {
                    var design_view = RenderDesignView(view, properties);
                    var renderingPage = new RenderingPage();
                    renderingPage.Controls.Add(design_view);

                    //the paintParent is a panel
                    renderingPage.RenderControl(htmlWriter);
                }
                // Read after the HtmlTextWriter is disposed but while the StringWriter is still
                // open, so all written markup is included.
                renderView = stringWriter.ToString();
            }

            return renderView;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Forwarder that passes an empty area item name, so no name attribute is written.
        /// </summary>
        private Control RenderView(Client.View view, Guid viewInstanceGuid, string viewHeading, string parentIDString, string viewIcon, bool collapsible, bool collapsed, bool visible, bool enabled, short tabIndex)
            => this.RenderView(view, viewInstanceGuid, viewHeading, parentIDString, viewIcon, collapsible, collapsed, visible, enabled, tabIndex, string.Empty);

        private Control RenderView(Client.View view, Guid viewInstanceGuid, string viewHeading, string parentIDString, string viewIcon, bool collapsible, bool collapsed, bool visible, bool enabled, short tabIndex, string areaItemName)
        {
            // The version map is ensured again per view, because form rendering reaches this
            // method once for each view item.
            RenderVersionMap.EnsureRenderVersionMap(view);

            WebControl viewControl = null;

            // Capture and Content views render as a collapsible Panel and List views as a Grid.
            // Both get the instance Guid as data-areaItemId and the same visibility and enabled
            // classes.
            if (view.Type == Client.ViewType.Capture || view.Type == Client.ViewType.Content)
            {
                // The id is the parent id plus "_" plus the view Guid, e.g.
                // "<form>_<panel>_<item>_<view guid>" inside a form.
                GenericControls.Panel panel = new GenericControls.Panel()
                {
                    OverrideUniqueID = false,
                    ID = parentIDString + "_" + view.Guid.ToString(),
                    Icon = viewIcon,
                    Collapsible = collapsible,
                    TabIndex = tabIndex
                };

                //This is just for drill actions. Need to extend model to make tab index work for cell view headings
                panel.Attributes.Add("data-areaItemId", viewInstanceGuid.ToString());
                panel.IsAreaItem = true;

                // The name attribute is written, attribute-encoded, only when an area item name is
                // passed; the form path passes the view info control's Name.
                if(areaItemName != String.Empty)
                {
                    panel.Attributes.Add("name", HttpUtility.HtmlAttributeEncode(areaItemName));
                }

                // The collapse button modifier is set only when the view has a positive tab index.
                if (tabIndex > 0)
                {
                    panel.CollapseButtonTabIndexModifier = -127;
                }

                // Preview keeps hidden views on screen with an "invisible" class, other states use
                // "hidden", and visible views get "visible".
                if (!visible)
                {
                    if (_state == ControlState.Preview)
                    {
                        panel.CssClass += " invisible";
                    }
                    else
                    {
                        panel.CssClass += " hidden";
                    }
                }
                else
                {
                    panel.CssClass += " visible";
                }

                if (!enabled)
                {
                    panel.CssClass += " disabled";
                }

                // Collapsed applies only to collapsible panels, so a view that cannot collapse
                // never starts collapsed.
                if (panel.Collapsible)
                    panel.Collapsed = collapsed;

                // A null heading becomes empty so the header test below treats it as missing.
                if (viewHeading == null)
                    viewHeading = "";

                // A header is added in Preview, for any collapsible panel, or when heading text
                // exists.
                if (_state == ControlState.Preview || panel.Collapsible || !string.IsNullOrEmpty(viewHeading))
                    panel.Header = RenderViewHeading(viewHeading);

                // Fills the toolbars and the body into the panel.
                this.RenderViewParts(view, panel, viewInstanceGuid, enabled, tabIndex);

                viewControl = panel;
            }
            else if (view.Type == Client.ViewType.List)
            {
                GenericControls.Grid grid = new GenericControls.Grid
                {
                    UseBucketWidth = true,
                    OverrideUniqueID = false
                };
                // The action link message is set when both ListEditable and ShowAddRow are
                // non-empty; any text counts, including "false".
                Client.Control viewControlModel = view.Controls[view.Guid];
                if (!String.IsNullOrEmpty(viewControlModel.Properties["ListEditable"]) && !String.IsNullOrEmpty(viewControlModel.Properties["ShowAddRow"]))
                {
                    grid.ActionLinkMessage = Resources.ActionLinkMessage;
                }

                grid.Attributes.Add("data-areaItemId", viewInstanceGuid.ToString());
                // The empty-grid message is set on every grid, whatever the render state.
                grid.EmptyGridMessage = Resources.EmptyGridMessage;
                grid.ID = parentIDString + "_" + view.Guid.ToString();
                grid.Icon = viewIcon;
                grid.Collapsible = collapsible;

                if (areaItemName != String.Empty)
                {
                    grid.Attributes.Add("name", HttpUtility.HtmlAttributeEncode(areaItemName));
                }

                // Collapse state and the collapse button modifier apply only to collapsible grids,
                // while the panel path sets the modifier whenever the tab index is positive.
                if (grid.Collapsible)
                {
                    grid.Collapsed = collapsed;
                    if (tabIndex > 0)
                    {
                        grid.CollapseButtonTabIndexModifier = -127;
                    }
                }
                // The grid's tab index is set whether or not it can collapse.
                grid.TabIndex = tabIndex;

                
                if (!visible)
                {
                    if (_state == ControlState.Preview)
                    {
                        grid.CssClass += " invisble";
                    }
                    else
                    {
                        grid.CssClass += " hidden";
                    }
                }
                else
                {
                    grid.CssClass += " visible";
                }

                if (!enabled)
                {
                    grid.CssClass += " disabled";
                }

                // Only in Runtime state does Enter commit the row being edited.
                if (_state == ControlState.Runtime)
                {
                    grid.EnterCommitsEditRow = true;
                }

                if (viewHeading == null)
                    viewHeading = "";

                if (_state == ControlState.Preview || grid.Collapsible || !string.IsNullOrEmpty(viewHeading))
                    grid.Header = RenderViewHeading(viewHeading);

                // Builds toolbars, columns, templates and styles for the grid.
                this.RenderViewParts(view, grid, viewInstanceGuid, enabled, tabIndex);

                viewControl = grid;
            }

            // Only Capture, Content and List views produce a control; any other type returns
            // null, and the caller's cast to WebControl then gives null.
            var isDynamicTheme = DynamicThemeHelper.IsDynamicTheme(_currentTheme);

            return viewControl;
        }

        private Control RenderView(Client.View view, Guid viewInstanceGuid, string viewHeading, string parentIDString, string viewIcon, bool collapsible, bool isVisible, bool isEnabled)
        {
            return RenderView(view, viewInstanceGuid, viewHeading, parentIDString, viewIcon, collapsible, false, isVisible, isEnabled, 0);
        }

        private Control RenderView(Client.View view, Guid viewInstanceGuid, string viewHeading, string parentIDString, string viewIcon, bool collapsible)
        {
            return RenderView(view, viewInstanceGuid, viewHeading, parentIDString, viewIcon, collapsible, false, true, true, 0);
        }

        private void RenderViewParts(Client.View view, GenericControls.Panel panel, Guid viewInstanceGuid, bool isEnabled, short tabIndex)
        {
            //check to see if the view uses canvases or not
            if (view.Canvas.Layout.LayoutType == Client.LayoutType.Section)
            {
                // Section layouts put the toolbar into the panel's toolbar template and the body
                // layout into its PanelContainer child. Other layouts put the whole canvas into
                // PanelContainer.
                if (view.Canvas.ToolBar != null)
                    RenderViewToolbars(view, panel, isEnabled, viewInstanceGuid, tabIndex);

                // The body is added only when the panel has created a PanelContainer child.
                if (view.Canvas.Body != null && panel.FindControl("PanelContainer") != null)
                    panel.FindControl("PanelContainer").Controls.Add(this.CallLayoutTypes(view.Canvas.Body.Layout, isEnabled));
            }
            else
                this.RenderViewContent(view, panel.FindControl("PanelContainer"), isEnabled);
        }
        private void RenderViewParts(Client.View view, GenericControls.Grid grid, Guid viewInstanceGuid, bool isEnabled, short tabIndex)
        {
            //check to see if the view uses canvases or not
            if (view.Canvas.Layout.LayoutType == Client.LayoutType.Section)
            {
                // Every list view gets a toolbar group, since the filter toolbar is added for
                // every list.
                if (view.Canvas.ToolBar != null || view.Type == Client.ViewType.List)
                    RenderViewToolbars(view, grid, isEnabled, viewInstanceGuid, tabIndex);

                if (view.Canvas.Body != null && view.Canvas.Body.Layout is Client.FlowLayout)
                {
                    // The column model is read from the first item of the body flow layout,
                    // expected to be a GridLayout; columns and rows are matched by index.
                    Client.GridLayout bodyGridLayout = ((Client.FlowLayout)view.Canvas.Body.Layout).Items[0].Layout as Client.GridLayout;
                    List<Client.Styling.StyleCollection> headingControlStyles = new List<Client.Styling.StyleCollection>();

                    foreach (Client.GridColumn col in bodyGridLayout.Columns)
                    {
                        // Set up column
                        GenericControls.GridColumn col1 = new GenericControls.GridColumn();
                        // Column settings live on the view control keyed by the column Guid, and
                        // their pre-render key is "<instance guid>_<column guid>".
                        Client.Control headingControl = view.Controls[col.Guid];

                        string columnName = viewInstanceGuid + "_" + col.Guid.ToString();
                        var mergedProperties = this.MergeControlProperties(headingControl, columnName);

                        // Keys match case-insensitively, but the value must be exactly "false" in
                        // lower case to hide the column.
                        if (mergedProperties.ContainsKey("isvisible") &&
                            mergedProperties["isvisible"] == "false")
                        {
                            col1.Hidden = true;
                        }

                        // A disabled column also stops being sortable.
                        if (mergedProperties.ContainsKey("isenabled") &&
                            mergedProperties["isenabled"] == "false")
                        {
                            col1.Enabled = false;
                            col1.Sortable = false;
                        }

                        //check to see if the table has width's defined
                        if (mergedProperties.ContainsKey("size"))
                        {
                            // The unit is "%" if present, else px. It is stripped, the number
                            // rounded with Math.Round, and the unit put back, e.g. "120.4px" gives
                            // "120px" and "33.3%" gives "33%". Midpoints round to even, so 32.5
                            // gives 32.
                            string px_percent = "%";
                            if (mergedProperties["size"].IndexOf(px_percent) < 0)
                            {
                                px_percent = "px";
                            }

                            decimal number = decimal.Parse(mergedProperties["size"].Replace(px_percent, ""), System.Globalization.CultureInfo.InvariantCulture);
                            col1.Width = Math.Round(number) + px_percent;
                        }

                        if (headingControl.Styles.Count > 0)
                        {
                            // grab the first (should be the only) style definition
                            if (headingControl.Styles.DefaultStyle != null && headingControl.Styles.DefaultStyle.TextAlign.HasValue)
                            {
                                // The lower-cased TextAlign name is parsed as a
                                // GridColumn.Alignment name.
                                col1.Align = (GenericControls.GridColumn.Alignment)System.Enum.Parse(typeof(GenericControls.GridColumn.Alignment), headingControl.Styles.DefaultStyle.TextAlign.ToString().ToLowerInvariant());
                            }
                        }
                        // One entry per column, in column order. The row loops read it later as
                        // the column's fallback style.
                        headingControlStyles.Add(headingControl.Styles);


                        col1.Name = columnName;

                        grid.Columns.Add(col1);
                    }

                    // One GridStyle per column so the row handlers can index GridStyles by column
                    // position.
                    grid.GridStyles = new List<GenericControls.GridStyle>(grid.Columns.Count);
                    for (int i = 0; i < grid.Columns.Count; i++)
                    {
                        grid.GridStyles.Add(new GenericControls.GridStyle());
                    }

                    //now for each row set the template for the heading, display and edit modes
                    foreach (Client.GridRow row in bodyGridLayout.Rows)
                    {
                        // Rows with no control in the view are skipped.
                        Client.Control thisControl = view.Controls[row.Guid];

                        if (thisControl == null)
                            continue;

                        // The row's Template property picks the handler. Any other value, or none,
                        // leaves the row unused.
                        string rowTemplate = thisControl.Properties["Template"];
                        switch (rowTemplate)
                        {
                            //set all the cells for the heading
                            case "Header":
                                // Heading cells map to columns by index. A cell sets its column's
                                // header only when it holds exactly one item with a control.
                                for (int i = 0; i < row.Cells.Count; i++)
                                {
                                    Client.GridCell cell = row.Cells[i];
                                    Client.Control control = null;
                                    if (cell.Items != null)
                                    {
                                        if (cell.Items.Count == 1)
                                        {

                                            if (cell.Items[0] != null)
                                                control = cell.Items[0].Control;
                                        }
                                    }

                                    if (control != null)
                                    {
                                        GenericControls.GridColumn col = grid.Columns[i];

                                        // HeaderName uses the instance Guid and the heading
                                        // control's Guid, and that id also keys the pre-render
                                        // lookup.
                                        col.HeaderName = viewInstanceGuid + "_" + control.Guid.ToString();
                                        var mergedProperties = this.MergeControlProperties(control, col.HeaderName);

                                        if (mergedProperties.ContainsKey("tooltip"))
                                            col.Description = mergedProperties["tooltip"];

                                        if (mergedProperties.ContainsKey("text"))
                                            col.DisplayText = mergedProperties["text"];

                                        var cellStyleCollection = headingControlStyles[i];
                                        // A Width with no unit gets "px", e.g. "150" becomes
                                        // "150px".
                                        if (mergedProperties.ContainsKey("Width"))
                                        {
                                            string px = "";
                                            if (mergedProperties["Width"].IndexOf("px") < 0 && mergedProperties["Width"].IndexOf("%") < 0)
                                            {
                                                px = "px";
                                            }
                                            grid.GridStyles[i].HeadingCell.Add("width", mergedProperties["Width"].ToString() + px);
                                        }

                                        if (mergedProperties.ContainsKey("WrapText"))
                                        {
                                            col.WrapText = Convert.ToBoolean(mergedProperties["WrapText"]);
                                        }

                                        if (mergedProperties.ContainsKey("isvisible") &&
                                            mergedProperties["isvisible"] == "false")
                                        {
                                            // A hidden heading control hides only the heading cell
                                            // through CSS; the column itself is hidden by the
                                            // column loop above.
                                            grid.GridStyles[i].HeadingCell.Add("display", "none");
                                        }

                                        if (mergedProperties.ContainsKey("isenabled") &&
                                            mergedProperties["isenabled"] == "false")
                                        {
                                            col.Sortable = false;
                                        }

                                        // LiteralVal is read from the raw control property and
                                        // defaults to False when empty. Any other text must parse
                                        // as a boolean.
                                        col.LiteralVal = bool.Parse(String.IsNullOrEmpty(control.Properties["LiteralVal"]) ? "False" : control.Properties["LiteralVal"]);

                                        // Font style, weight and alignment come from the cell
                                        // control's default style first. The column heading
                                        // control's default style fills whatever is left null.
                                        if (control.Styles.Count > 0 && control.Styles.DefaultStyle != null
                                                || cellStyleCollection != null && cellStyleCollection.Count > 0 && cellStyleCollection.DefaultStyle != null)
                                        {
                                            Client.Styling.FontStyle? fontStyle = null;
                                            Client.Styling.FontWeight? fontWeight = null;
                                            Client.Styling.TextAlign? textAlign = null;
                                            if (control.Styles.Count > 0 && control.Styles.DefaultStyle != null)
                                            {
                                                fontStyle = control.Styles.DefaultStyle.FontStyle;
                                                fontWeight = control.Styles.DefaultStyle.FontWeight;
                                                textAlign = control.Styles.DefaultStyle.TextAlign;
                                            }

                                            if (cellStyleCollection != null && cellStyleCollection.Count > 0 && cellStyleCollection.DefaultStyle != null)
                                            {
                                                fontStyle = fontStyle ?? cellStyleCollection.DefaultStyle.FontStyle;
                                                fontWeight = fontWeight ?? cellStyleCollection.DefaultStyle.FontWeight;
                                                textAlign = textAlign ?? cellStyleCollection.DefaultStyle.TextAlign;
                                            }

                                            // A value still null becomes an empty string through
                                            // Nullable ToString, so the CSS entry is added with an
                                            // empty value.
                                            grid.GridStyles[i].HeadingCell.Add("text-align", textAlign.ToString().ToLowerInvariant());
                                            grid.GridStyles[i].HeadingCell.Add("font-style", fontStyle.ToString().ToLowerInvariant());
                                            grid.GridStyles[i].HeadingCell.Add("font-weight", fontWeight.ToString().ToLowerInvariant());

                                            Client.Styling.TextDecoration? textDecoration = control.Styles.DefaultStyle.TextDecoration;
                                            if (textDecoration.HasValue)
                                            {
                                                textDecoration = control.Styles.DefaultStyle.TextDecoration;

                                                // LineThrough is written with its CSS name,
                                                // line-through.
                                                if (textDecoration == Client.Styling.TextDecoration.LineThrough)
                                                {
                                                    grid.GridStyles[i].HeadingCell.Add("text-decoration", "line-through");
                                                }
                                                else
                                                {
                                                    grid.GridStyles[i].HeadingCell.Add("text-decoration", control.Styles.DefaultStyle.TextDecoration.ToString().ToLowerInvariant());
                                                }
                                            }

                                            // Font family, size, color and background color are
                                            // taken from the cell control alone and lower-cased.
                                            if (control.Styles.DefaultStyle.FontFamily != null)
                                            {
                                                grid.GridStyles[i].HeadingCell.Add("font-family", control.Styles.DefaultStyle.FontFamily.ToString().ToLowerInvariant());
                                            }

                                            if (control.Styles.DefaultStyle.FontSize != null)
                                            {
                                                grid.GridStyles[i].HeadingCell.Add("font-size", control.Styles.DefaultStyle.FontSize.ToString().ToLowerInvariant());
                                            }

                                            if (control.Styles.DefaultStyle.Color != null)
                                            {
                                                grid.GridStyles[i].HeadingCell.Add("color", control.Styles.DefaultStyle.Color.ToString().ToLowerInvariant());
                                            }

                                            if (control.Styles.DefaultStyle.BackgroundColor != null)
                                            {
                                                grid.GridStyles[i].HeadingCell.Add("background-color", control.Styles.DefaultStyle.BackgroundColor.ToString().ToLowerInvariant());
                                            }
                                        }
                                        else if (string.IsNullOrEmpty(col.Description))
                                        {
                                            //Patch: There are no styling required for heading but the value of the cell can be directly set in the tooltip attribute for a tooltip.
                                            col.Description = col.DisplayText;
                                            // A cell with no styling gets its display text as
                                            // tooltip when none was set, then skips the rest of
                                            // the cell.
                                            continue;
                                        }
                                    }
                                }
                                break;

                            //set all the cells for the edit cells
                            case "Edit":
                                // Edit and Display rows loop over the column count and read
                                // row.Cells by the same index, so each such row needs at least as
                                // many cells as there are columns.
                                for (int i = 0; i < grid.Columns.Count; i++)
                                {
                                    Client.GridCell cell = row.Cells[i];
                                    Client.Styling.StyleCollection styleCollection = cell.Control.Styles;
                                    Client.Styling.StyleCollection headerStyleCollection = headingControlStyles[i];

                                    // The edit template is enabled only when both the view and the
                                    // column are enabled.
                                    bool enabled = grid.Columns[i].Enabled;

                                    if (cell.Items != null)
                                    {
                                        //Explicitly set the EditTemplate
                                        GenericControls.GenericTemplateImplementation gti = new GenericControls.GenericTemplateImplementation();
                                        Control outerControl = CallLayoutTypes(row.Cells[i].Layout, isEnabled && enabled);
                                        gti.InstantiateControls.Add(outerControl);
                                        grid.Columns[i].EditTemplate = gti;
                                    }

                                    // Alignment uses the same cell-first, heading-second fallback
                                    // as the header row.
                                    if (styleCollection.Count > 0 && styleCollection.DefaultStyle != null
                                        || headerStyleCollection != null && headerStyleCollection.Count > 0 && headerStyleCollection.DefaultStyle !=null)
                                    {
                                        Client.Styling.TextAlign? textAlign = null;
                                        Client.Styling.VerticalAlign? verticalAlign = null;

                                        if (styleCollection.Count > 0 && styleCollection.DefaultStyle != null)
                                        {
                                            textAlign = styleCollection.DefaultStyle.TextAlign;
                                            verticalAlign = styleCollection.DefaultStyle.VerticalAlign;
                                        }

                                        if (headerStyleCollection != null && headerStyleCollection.Count > 0 && headerStyleCollection.DefaultStyle != null)
                                        {
                                            textAlign = textAlign ?? headerStyleCollection.DefaultStyle.TextAlign;
                                            verticalAlign = verticalAlign ?? headerStyleCollection.DefaultStyle.VerticalAlign;
                                        }

                                        grid.GridStyles[i].EditCell.Add("text-align", textAlign.ToString().ToLowerInvariant());
                                        grid.GridStyles[i].EditCell.Add("vertical-align", verticalAlign.ToString().ToLowerInvariant());
                                    }
                                }
                                break;

                            //set all the cells for the display cells
                            case "Display":
                                // A Display row with no cells is skipped entirely.
                                if (row.Cells.Count > 0)
                                {
                                    for (int i = 0; i < grid.Columns.Count; i++)
                                    {
                                        Client.GridCell cell = row.Cells[i];
                                        Client.Styling.StyleCollection styleCollection = cell.Control.Styles;
                                        Client.Styling.StyleCollection headerStyleCollection = headingControlStyles[i];

                                        if (cell.Items != null)
                                        {
                                            //Explicitly set the DisplayTemplate
                                            GenericControls.GenericTemplateImplementation gti = new GenericControls.GenericTemplateImplementation();
                                            // Display templates follow only the view's enabled
                                            // flag, not the column's.
                                            Control outerControl = CallLayoutTypes(row.Cells[i].Layout, isEnabled);
                                            gti.InstantiateControls.Add(outerControl);
                                            grid.Columns[i].DisplayTemplate = gti;

                                            //handle additional Column properties
                                            Client.Control displayControl = null;
                                            // Data type and sortability are worked out only for a
                                            // cell holding exactly one item.
                                            if(cell.Items.Count == 1)
                                            {
                                                Client.FlowItem rowItem = cell.Items[0];
                                                if (rowItem != null)
                                                {
                                                    displayControl = rowItem.Control;
                                                    GenericControls.GridColumn gridCol = grid.Columns[i];

                                                    bool hasField = displayControl.Field != null;
                                                    bool hasDisplayTemplate = !String.IsNullOrEmpty(displayControl.Properties["DisplayTemplate"]);
                                                    bool hasExpression = displayControl.Expression != null;
                                                    // Paging counts as on when the view has any PageSize
                                                    // text.
                                                    bool hasPaging = !String.IsNullOrEmpty(view.Properties["PageSize"]);

                                                    // Without a bound field the default data type is
                                                    // passed, and the control's DataType property
                                                    // decides instead.
                                                    gridCol.DataType = GetColumnDataType(hasField ? displayControl.Field.DataType : default(Client.DataType), displayControl.Properties["DataType"], hasField, hasDisplayTemplate);
                                                    gridCol.Sortable = GetColumnSortable(gridCol.Sortable, hasField, hasPaging, hasExpression);
                                                }
                                            }
                                        }

                                        if (styleCollection.Count > 0 && styleCollection.DefaultStyle != null
                                            || headerStyleCollection != null && headerStyleCollection.Count > 0 && headerStyleCollection.DefaultStyle != null)
                                        {
                                            Client.Styling.TextAlign? textAlign = null;
                                            Client.Styling.VerticalAlign? verticalAlign = null;

                                            if (styleCollection.Count > 0 && styleCollection.DefaultStyle != null)
                                            {
                                                textAlign = styleCollection.DefaultStyle.TextAlign;
                                                verticalAlign = styleCollection.DefaultStyle.VerticalAlign;
                                            }

                                            if (headerStyleCollection != null && headerStyleCollection.Count > 0 && headerStyleCollection.DefaultStyle != null)
                                            {
                                                textAlign = textAlign ?? headerStyleCollection.DefaultStyle.TextAlign;
                                                verticalAlign = verticalAlign ?? headerStyleCollection.DefaultStyle.VerticalAlign;
                                            }

                                            grid.GridStyles[i].DisplayCell.Add("text-align", textAlign.ToString().ToLowerInvariant());
                                            grid.GridStyles[i].DisplayCell.Add("vertical-align", verticalAlign.ToString().ToLowerInvariant());
                                        }
                                    }
                                }
                                break;

                            //set all the cells for the footer cells
                            case "Footer":
                                // One summary row is built from the footer, with an ItemColumn per
                                // column. It is added to the grid only when at least one footer
                                // cell had items.
                                var summaryItem = new GenericControls.SummaryItem();
                                var hasItems = false;
                                for (int i = 0; i < grid.Columns.Count; i++)
                                {

                                    GenericControls.ItemColumn iCol = new GenericControls.ItemColumn();
                                    if (row.Cells[i].Items != null)
                                    {
                                        var inner = new GenericControls.GenericTemplateImplementation();
                                        Control outer = CallLayoutTypes(row.Cells[i].Layout, isEnabled);
                                        inner.InstantiateControls.Add(outer);

                                        hasItems = true;
                                        iCol.ContentTemplate = inner;
                                    }

                                    var styleCollection = row.Cells[i].Control.Styles;
                                    if (styleCollection != null && styleCollection.Count > 0 && styleCollection.DefaultStyle != null)
                                    {
                                        // Footer alignment comes from the cell's own TextAlign,
                                        // otherwise from the column's Align set by the heading
                                        // control. The name is parsed as a GridColumn.Alignment
                                        // and then cast to ItemColumn.Alignment.
                                        if (styleCollection.DefaultStyle.TextAlign.HasValue)
                                        {
                                            iCol.Align = (GenericControls.ItemColumn.Alignment)Enum.Parse(typeof(GenericControls.GridColumn.Alignment), styleCollection.DefaultStyle.TextAlign.ToString().ToLowerInvariant());
                                        }
                                        else
                                        {
                                            //Fall back to parents TextAlign Rule
                                            iCol.Align = (GenericControls.ItemColumn.Alignment)Enum.Parse(typeof(GenericControls.GridColumn.Alignment), grid.Columns[i].Align.ToString().ToLowerInvariant());
                                        }
                                    }
                                    else
                                    {
                                        //Fall back to parents TextAlign Rule
                                        iCol.Align = (GenericControls.ItemColumn.Alignment)Enum.Parse(typeof(GenericControls.GridColumn.Alignment), grid.Columns[i].Align.ToString().ToLowerInvariant());
                                    }

                                    summaryItem.Columns.Add(iCol);
                                }

                                if (hasItems)
                                {
                                    grid.Summary.Add(summaryItem);
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A column already unsortable stays so. Otherwise it is sortable when paging is off, or
        /// when it is bound to a field and has no expression. E.g. paging on with a field and no
        /// expression gives true, paging on with no field gives false, paging off gives true.
        /// </summary>
        internal bool GetColumnSortable(bool columnExistingSortable, bool hasField, bool hasPaging, bool hasExpression)
        {
            return (columnExistingSortable ? (hasField && !hasExpression || !hasPaging) : columnExistingSortable);
        }

        /// <summary>
        /// Returns the enum default unless a type is found. With no display template, a bound
        /// Number or Decimal field gives number, Text or Memo gives text, and YesNo or other types
        /// keep the default. Unbound controls with DataType "Decimal" or "Number" give number.
        /// </summary>
        internal GenericControls.GridColumn.DataTypes GetColumnDataType(Client.DataType fieldDataType, string controlDataTypeProperty, bool hasField, bool hasDisplayTemplate)
        {
            GenericControls.GridColumn.DataTypes gridDataType = default(GenericControls.GridColumn.DataTypes);

            //if it does not have a field or a display template (normal no edit controls e.g. button) , the field/control should force alignment
            //if it has a display template, the display template is in there to format it, assume it is text, the datatype of the property not being in the control should not force the alignment

            if (!hasDisplayTemplate)
            {
                if (hasField)
                {
                    switch (fieldDataType)
                    {
                        case Client.DataType.YesNo:
                            break;
                        case Client.DataType.Number:
                        case Client.DataType.Decimal:
                            gridDataType = GenericControls.GridColumn.DataTypes.number;
                            break;
                        case Client.DataType.Text:
                        case Client.DataType.Memo:
                            gridDataType = GenericControls.GridColumn.DataTypes.text;
                            break;
                    }
                }
                else
                {
                    if (controlDataTypeProperty == "Decimal" || controlDataTypeProperty == "Number")
                    {
                        gridDataType = GenericControls.GridColumn.DataTypes.number;
                    }
                }
            }

            return gridDataType;
        }

        /// <summary>
        /// Implements a GridView Header Cell with the valid text.
        /// </summary>
        /// <param name="heading">The Display Value for the Grid Headers.</param>
        /// <returns>Returns a built Template.</returns>
        private GenericControls.GenericTemplateImplementation RenderViewHeading(string heading)
        {
            // The heading is attribute-encoded for data-sf-title and HTML-encoded for the span
            // text, e.g. "A&B" becomes A&amp;B in both places.
            GenericControls.GenericTemplateImplementation headingTemplate = new GenericControls.GenericTemplateImplementation();

            string sTitlePanelIcon = string.Format("<span data-sf-title=\"{0}\">{1}</span>", HttpUtility.HtmlAttributeEncode(heading), HttpUtility.HtmlEncode(heading));

            headingTemplate.InstantiateControls.Add(new LiteralControl(sTitlePanelIcon));

            return headingTemplate;
        }

        /// <summary>
        /// Renders a view as a Toolbar.
        /// </summary>
        /// <param name="view">The View to Render.</param>
        /// <param name="control">The Parent Container, where the toolbar will be rendered onto.</param>
        /// <param name="isEnabled">Whether Edit functionality is Enabled.</param>
        /// <param name="viewInstanceGuid">The View Instance Guid.</param>
        private void RenderViewToolbars(Client.View view, Control control, bool isEnabled, Guid viewInstanceGuid, short tabIndex)
        {
            // The group id is "<instance guid>_<view guid>_toolbarGroup". The canvas and filter
            // toolbars use the same prefix with "_toolbar" and "_filter".
            GenericControls.GenericTemplateImplementation toolbarsTemplate = new GenericControls.GenericTemplateImplementation();
            GenericControls.ToolbarGroup toolbarGroup = new GenericControls.ToolbarGroup { ID = viewInstanceGuid + "_" + view.Guid + "_toolbarGroup" };

            toolbarsTemplate.InstantiateControls.Add(toolbarGroup);

            if (view.Canvas.ToolBar != null)
            {
                GenericControls.Toolbar toolbar = new GenericControls.Toolbar();
                toolbarGroup.Controls.Add(toolbar);
                toolbar.ID = viewInstanceGuid + "_" + view.Guid + "_toolbar";
                toolbar.Controls.Add(CallLayoutTypes(view.Canvas.ToolBar.Layout, isEnabled));
            }

            if (view.Type == Client.ViewType.List)
            {
                GenericControls.Toolbar toolbar = new GenericControls.Toolbar();
                toolbarGroup.Controls.Add(toolbar);

                // The filter shares the enabled flag, tab index and render state with the view.
                // Its ControlID is "<instance guid>_<view guid>".
                SourceCode.Forms.Controls.Web.Filter filter = new SourceCode.Forms.Controls.Web.Filter()
                {
                    IsEnabled = isEnabled,
                    TabIndex = tabIndex,
                    ControlID = viewInstanceGuid + "_" + view.Guid.ToString(),
                    State = this.State
                };
                toolbar.Controls.Add(filter);
                toolbar.ID = viewInstanceGuid + "_" + view.Guid + "_filter";

                var viewControlModel = view.Controls[view.Guid];
                // The filter toolbar stays hidden unless FilterDisplay has a value other than
                // "false" in any casing.
                if (viewControlModel.Properties["FilterDisplay"] == null ||
                    string.Equals(viewControlModel.Properties["FilterDisplay"], "false", StringComparison.InvariantCultureIgnoreCase))
                {
                    toolbar.Hidden = true;
                }
            }

            // Any control that is not a GenericControls.Panel is treated as a Grid.
            if (control is GenericControls.Panel)
                ((GenericControls.Panel)control).Toolbars = toolbarsTemplate;
            else
                ((GenericControls.Grid)control).Toolbars = toolbarsTemplate;
        }

        private void RenderViewContent(Client.View view, Control control, bool IsEnabled)
        {
            control.Controls.Add(this.CallLayoutTypes(view.Canvas.Layout, IsEnabled));
        }

        /// <summary>
        /// Maps a client layout to its web control. ControlUtils creates the control from the
        /// layout type's full name, and the layout is handed over through the interface matching
        /// LayoutType. Render state, file path and the parent enabled flag are copied from this
        /// renderer.
        /// </summary>
        private Control CallLayoutTypes(Client.ILayout layout, bool isEnabled)
        {
            // Instantiate the control type, deal with if it is obsolete or not with the overload.
            Controls.IControl control = ControlUtils.Instance.RetrieveControl(layout.Type.FullName);

            //path for render version map
            switch (layout.LayoutType)
            {
                case Client.LayoutType.Flow: ((Controls.IFlowLayoutControl)control).FlowLayout = layout as Client.FlowLayout; break;
                case Client.LayoutType.Grid: ((Controls.IGridLayoutControl)control).GridLayout = layout as Client.GridLayout; break;
                case Client.LayoutType.Section: ((Controls.ISectionLayoutControl)control).SectionLayout = layout as Client.SectionLayout; break;
            }
            control.State = _state;
            control.FilePath = FilePath;
            control.IsParentEnabled = isEnabled;

            return control as Control;
        }

        /// <summary>
        /// Reads IsCollapsible, IsVisible and IsEnabled from Properties/Property elements with Name
        /// and Value children; other names are ignored.
        /// </summary>
        private Control RenderDesignView(Client.View view, System.Xml.XmlDocument properties)
        {
            bool isCollapsible = true;
            bool isVisible = true;
            bool isEnabled = true;

            if (properties != null)
            {
                foreach (System.Xml.XmlNode item in properties.SelectNodes("Properties/Property"))
                {
                    System.Xml.XmlNode xmlName = item.SelectSingleNode("Name");
                    System.Xml.XmlNode xmlValue = item.SelectSingleNode("Value");
                    if (xmlName != null && xmlValue != null)
                    {
                        string name = xmlName.InnerText;

                        bool vBool = true;
                        // bool.TryParse sets vBool to false when the text does not parse, so a
                        // value such as "yes" turns the flag off.
                        Boolean.TryParse(xmlValue.InnerText, out vBool);

                        switch (name)
                        {
                            case "IsCollapsible": isCollapsible = vBool; break;
                            case "IsVisible": isVisible = vBool; break;
                            case "IsEnabled": isEnabled = vBool; break;
                        }

                    }
                }
            }

            // Design time returns a plain Panel with the view Guid as id and controlType "View",
            // holding only the canvas layout control. Preview renders the real view, and any other
            // state returns null.
            if (_state == ControlState.Designtime)
            {
                Panel designViewPanel = new Panel();
                designViewPanel.ID = view.Guid.ToString();
                designViewPanel.Attributes.Add("controlType", "View");

                Controls.IControl innerControl = SourceCode.Forms.Controls.Web.Shared.ControlUtils.Instance.RetrieveControl(view.Canvas.Layout.Type.FullName);

                switch (view.Canvas.Layout.LayoutType)
                {
                    case Client.LayoutType.Flow: ((Controls.IFlowLayoutControl)innerControl).FlowLayout = view.Canvas.Layout as Client.FlowLayout; break;
                    case Client.LayoutType.Grid: ((Controls.IGridLayoutControl)innerControl).GridLayout = view.Canvas.Layout as Client.GridLayout; break;
                    case Client.LayoutType.Section: ((Controls.ISectionLayoutControl)innerControl).SectionLayout = view.Canvas.Layout as Client.SectionLayout; break;
                }
                innerControl.State = _state;

                RenderingPage page = new RenderingPage();
                Control c = innerControl as Control;
                // The inner control is given its own RenderingPage here, separate from the page
                // RenderDesignTime renders on.
                c.Page = page;
                designViewPanel.Controls.Add(c);

                var isDynamicTheme = DynamicThemeHelper.IsDynamicTheme(_currentTheme);

                return designViewPanel;
            }
            else if (State == ControlState.Preview)
            {
                // Preview passes a null heading and a null parent id. The id becomes "_" plus the
                // view Guid, and a header is still added because Preview forces one.
                return RenderView(view, Guid.Empty, null, null, String.Empty, isCollapsible, isVisible, isEnabled);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Sets valueProperty to the value configured for propertyName in controlProps, converted to its data type.
        /// Values containing "px" or "%" are accepted once those units are stripped.
        /// </summary>
        /// <param name="controlProps">A collection of PreRendered Properties that have been evaluated already that may set properties that have not yet been given a value.</param>
        /// <param name="propertyName">The Name of the property to evaluate a value for.</param>
        /// <param name="valueProperty">The property to set the value for converted to its appropriate data type.</param>
        internal void SetControlPropertyValue<T>(Dictionary<string, string> controlProps, string propertyName, ref T valueProperty)
        {
            // The converter for T decides validity. For int it rejects "12px" but accepts "12"
            // once units are stripped. For string every value is valid and is used as is, units
            // included.
            var typeConverter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));

            //Define Overidden Value for Value Property if Configured.
            if (controlProps != null && controlProps.Count > 0 && controlProps.ContainsKey(propertyName))
            {
                var value = controlProps[propertyName];
                // Test that type converter can convert the string to the correct type to assign it the property.
                if (typeConverter.IsValid(value))
                {
                    valueProperty = (T)typeConverter.ConvertFrom(value);
                }
                else
                {
                    //Allow for strings that contain px.
                    value = value.Replace("px", "").Replace("%", "");

                    // Stripping removes every "px" and "%" in the text, e.g. "50%" for an int
                    // target gives 50. Text that still fails leaves the value unchanged.
                    if (typeConverter.IsValid(value))
                    {
                        valueProperty = (T)typeConverter.ConvertFrom(value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns defaultValue unless the property text is non-empty and valid for T's converter,
        /// e.g. "true" for bool gives true and "yes" gives the default.
        /// </summary>
        internal T GetControlPropertyValue<T>(Client.PropertyCollection controlProps, string propertyName, T defaultValue)
        {
            T valueProperty = defaultValue;

            var typeConverter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));

            //Define Overidden Value for Value Property if Configured.
            if (controlProps != null && controlProps.Count > 0 && !String.IsNullOrEmpty(controlProps[propertyName]) && typeConverter.IsValid(controlProps[propertyName]))
            {
                valueProperty = (T)typeConverter.ConvertFrom(controlProps[propertyName]);

            }

            return valueProperty;
        }
        /// <summary>
        /// Applies the area item's first style to the view's BodyContent and adds
        /// gridSummaryNeed...Border classes to the view for each padded side.
        /// </summary>
        internal void SetAreaPanelStyles(WebControl AreaPanel, Client.Control AreaItem)
        {
            if (AreaItem.Styles.Count > 0)
            {
                bool topPadded = false;
                bool rightPadded = false;
                bool leftPadded = false;
                bool bottomPadded = false;

                var styleBuilder = new Controls.Base.Common.WebStyleBuilder();
                styleBuilder.DoPadding = true;


                // grab the first (should be the only) style definition
                Client.Styling.Style styleToApply = AreaItem.Styles[0];

                //set the styles to the body content, NOT the sections's element.
                var cellParentElement = default(WebControl);
                // Only Grid and Panel views expose BodyContent; any other control gets no styling.
                if (AreaPanel is GenericControls.Grid)
                {
                    var areaPanel_grid = (GenericControls.Grid)AreaPanel;

                    cellParentElement = (Panel)areaPanel_grid.BodyContent;
                }
                else if (AreaPanel is GenericControls.Panel)
                {
                    var areaPanel_panel = (GenericControls.Panel)AreaPanel;

                    cellParentElement = (Panel)areaPanel_panel.BodyContent;
                }

                if (cellParentElement != null)
                {
                    styleBuilder.SetStyles(AreaItem.Styles, cellParentElement);

                    // Any side that is set, even to zero, adds STYLE-VIEW-padding.
                    if (styleToApply.Padding.Default != null || styleToApply.Padding.Top != null || styleToApply.Padding.Left != null || styleToApply.Padding.Right != null || styleToApply.Padding.Bottom != null)
                    {
                        cellParentElement.CssClass += " STYLE-VIEW-padding";
                    }
                    // A default padding other than "0px" marks all four sides, and explicit sides
                    // then override. E.g. default "10px" with left "0px" flags top, right and
                    // bottom. The check compares text, so only exactly "0px" counts as unpadded.
                    if (styleToApply.Padding.Default != null && styleToApply.Padding.Default.ToString() != "0px")
                    {
                        topPadded = true;
                        leftPadded = true;
                        rightPadded = true;
                        bottomPadded = true;
                    }

                    if (styleToApply.Padding.Left != null)
                    {
                        leftPadded = styleToApply.Padding.Left.ToString() != "0px";
                    }

                    if (styleToApply.Padding.Right != null)
                    {
                        rightPadded = styleToApply.Padding.Right.ToString() != "0px";
                    }

                    if (styleToApply.Padding.Bottom != null)
                    {
                        bottomPadded = styleToApply.Padding.Bottom.ToString() != "0px";
                    }

                    if (styleToApply.Padding.Top != null)
                    {
                        topPadded = styleToApply.Padding.Top.ToString() != "0px";
                    }

                    //for grid layouts 
                    //summary
                    if (leftPadded)
                    {
                        AreaPanel.CssClass += " gridSummaryNeedLeftBorder";
                    }
                    if (rightPadded)
                    {
                        AreaPanel.CssClass += " gridSummaryNeedRightBorder";
                    }
                    if (bottomPadded)
                    {
                        AreaPanel.CssClass += " gridSummaryNeedBottomBorder";
                    }
                    if (topPadded)
                    {
                        AreaPanel.CssClass += " gridSummaryNeedTopBorder";
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Where the workflow strip goes: None renders none, Top inserts it before the content, and
        /// any other value, Bottom included, appends it after.
        /// </summary>
        public enum WorkflowViewPosition
        {
            None,
            Top,
            Bottom
        }
    }
}
