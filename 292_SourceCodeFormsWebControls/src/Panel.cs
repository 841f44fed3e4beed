/*
 * Renders a framed div with an optional header, an optional toolbar strip, a 3×3 body grid around
 * the Content template, and an optional footer. CreateChildControls instantiates each template
 * into its own container and places it in the wrapper structure. It also builds a CSS class string
 * from Behavior, Scrolling, Collapsible, Collapsed and which sections exist, stores it in
 * _renderCssClass and restores the user's CssClass. RenderControl builds the children if needed
 * and swaps the stored class in only while the base control writes the markup. For area items it
 * keeps an "InAreaItem" flag in the request Items through _httpContextItem for the duration of
 * that render.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Web.Controls {
    [ToolboxData("<{0}:Panel runat=server></{0}:Panel>")]
    [DefaultProperty("Text")]
    [ParseChildren(true)]
    public class Panel : WebControl, INamingContainer
    {

        #region Public Enums

        /// <summary>
        /// Within this class only FullSize, and Fill because it shares that value, changes the
        /// markup: it adds the "full" class and a wrapper class on the content holder. The other
        /// values are only stored.
        /// </summary>
        public enum Behaviors
        {
            Fluid,
            FullSize,
            Tabbed,
            // The property configuration panels' behaviours; Fill takes the available space as FullSize does.
            Fill = FullSize,
            Container,
            AccordionItem,
            WrapperPanel,
            DrawerWizard,
            Scroll,
            Collapsible,
            PropertiesDialog,
            AUTO,
            // A plain wrapper with no built-in behaviour (the serialization grid configuration).
            None,
            // Content stacked top to bottom (the dynamic chart's data source configuration), content that folds
            // open and shut (the generic chart's data source configuration) and content shown while the rest loads
            // (the worklist's filter picker); all laid out as Fluid.
            Vertical,
            TogglePanel,
            Preload,
            // The reporting control pack's configuration panels: templated content, a property page, an accordion and a
            // sliding panel.
            CustomTemplate,
            StaticTemplate,
            PropertyPanel,
            Accordion,
            Slide
        }
        /// <summary>
        /// Picks which pair of classes the header's toggle link uses, "expand-/collapse-vertical"
        /// or "expand-/collapse-horizontal". Vertical is the default.
        /// </summary>
        public enum CollapsibleDirections
        {
            Horizontal,
            Vertical
        }

        #endregion

        #region Public Properties
        
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public Behaviors Behavior
        {
            get
            {
                return _behavior;
            }
            set
            {
                _behavior = value;
            }
        }
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool Scrolling
        {
            get
            {
                return _scrolling;
            }
            set
            {
                _scrolling = value;
            }
        }
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                _icon = value;
            }
        }
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool Collapsed
        {
            get
            {
                return _collapsed;
            }
            set
            {
                _collapsed = value;
            }
        }
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool Collapsible
        {
            get
            {
                return _collapsible;
            }
            set
            {
                _collapsible = value;
            }
        }
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string CollapseText
        {
            get
            {
                return _collapseText;
            }
            set
            {
                _collapseText = value;
            }
        }
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string ExpandText
        {
            get
            {
                return _expandText;
            }
            set
            {
                _expandText = value;
            }
        }
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public CollapsibleDirections CollapsibleDirection
        {
            get
            {
                return _collapseDirection;
            }
            set
            {
                _collapseDirection = value;
            }
        }

        private bool _overrideUniqueID = true;
        public bool OverrideUniqueID
        {
            get
            {
                return _overrideUniqueID;
            }
            set
            {
                _overrideUniqueID = value;
            }
        }

        public Control BodyContent
        {
            get
            {
                // Created on first access and kept afterwards, so the same "panel-body" control is
                // returned every time. CreateChildControls adds the body grid to it.
                if (_bodyContent == null)
                {
                    _bodyContent = new global::System.Web.UI.WebControls.Panel() { CssClass = "panel-body" };
                }
                return _bodyContent;
            }
        }

        /// <summary>
        /// Added to TabIndex to give the collapse link its tabindex. The sum is cast to short.
        /// </summary>
        public short CollapseButtonTabIndexModifier { get; set; }

        public bool IsAreaItem { get; set; }

        /// <summary>
        /// With the flag on, which is the default, the unprefixed ID is returned instead of the
        /// naming-container UniqueID.
        /// </summary>
        public override string UniqueID
        {
            get
            {
                if (_overrideUniqueID)
                {
                    return base.ID;
                }
                else
                {
                    return base.UniqueID;
                }
            }
        }

        /// <summary>
        /// Always returns the bare ID, so the rendered id is exactly ID.
        /// </summary>
        public override string ClientID
        {
            get
            {
                return this.ID;
            }
        }

        #endregion

        #region Private Variable Definitions

        private Behaviors _behavior;
        private bool _collapsible;
        private bool _collapsed;
        /// <summary>
        /// Scrolling defaults to true, which adds "scroll-contents" and, for FullSize panels, uses
        /// "scroll-wrapper" for the content holder.
        /// </summary>
        private bool _scrolling = true;
        private string _collapseText = "";
        private string _expandText = "";

        private CollapsibleDirections _collapseDirection = CollapsibleDirections.Vertical;
        private string _icon = "";

        private ITemplate _header;
        private Control _headerControl;
        private Control _headerContainerControl;

        private ITemplate _toolbars;
        private Control _toolbarsControl;
        private Control _toolbarsContainerControl;

        private ITemplate _content;
        private Control _contentControl;
        private Control _bodyContent;
        private Control _contentContainerControl;

        private ITemplate _footer;
        private Control _footerControl;
        private Control _footerContainerControl;
        private string _renderCssClass;

        /// <summary>
        /// Static and internal, so one instance serves every Panel. The static constructor sets it,
        /// and code in the assembly can replace it.
        /// </summary>
        internal static IHttpContextItems _httpContextItem;
        #endregion


        #region Constructors


        static Panel()
        {
            _httpContextItem = new HttpContextItems();
        }        
        public Panel() : base() { }
        public Panel(string ID) : base() { this.ID = ID; }

        #endregion
        #region Properties

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(TemplateControl)), TemplateInstance(TemplateInstance.Single)]
        public ITemplate Header
        {
            get { return _header; }
            set { _header = value; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(TemplateControl)), TemplateInstance(TemplateInstance.Single)]
        public ITemplate Toolbars
        {
            get { return _toolbars; }
            set { _toolbars = value; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(TemplateControl)), TemplateInstance(TemplateInstance.Single)]
        public ITemplate Content
        {
            get { return _content; }
            set { _content = value; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(TemplateControl)), TemplateInstance(TemplateInstance.Single)]
        public ITemplate Footer
        {
            get { return _footer; }
            set { _footer = value; }
        }

        #endregion

        #region Child Logic

        protected override void CreateChildControls()
        {
            // Clears the old children and gives an unnamed panel a GUID-based ID, which ClientID
            // and UniqueID then return.
            this.Controls.Clear();
            if(ID == null)
            {
                ID = "panel-" + Guid.NewGuid().ToString();
            }

            // The user's class is saved here and restored at the end. The classes added below go
            // only into _renderCssClass, so repeated builds start again from the same base.
            string baseCssClass = this.CssClass;
            // Example: CssClass "side", FullSize, default Scrolling, no header, toolbars or
            // footer. The result is "side panel full scroll-contents without-header
            // without-toolbar without-footer". "collapsed" is added only when both Collapsible and
            // Collapsed are true.
            this.CssClass = (!String.IsNullOrEmpty(this.CssClass) ? this.CssClass + " " : "") + "panel";
            this.CssClass = this.CssClass + (Behavior == Panel.Behaviors.FullSize ? " full" : "");
            this.CssClass = this.CssClass + (Scrolling ? " scroll-contents" : "");
            this.CssClass = this.CssClass + (Collapsible && Collapsed ? " collapsed" : "");
            
            // A hidden panel also carries an inline display:none.
            if (!this.Visible)
            {
                Style.Add("display", "none");
            }

            // Header Controls
            if (Header == null)
            {
                this.CssClass = this.CssClass + " without-header";
            }
            else
            {
                this.CssClass = this.CssClass + " with-header";
                _headerControl = new global::System.Web.UI.WebControls.Panel(){ CssClass="panel-header" };
                _headerControl.Controls.Add(new global::System.Web.UI.WebControls.Panel() { CssClass = "panel-header-l" });
                _headerControl.Controls.Add(new global::System.Web.UI.WebControls.Panel() { CssClass = "panel-header-c" });
                _headerControl.Controls.Add(new global::System.Web.UI.WebControls.Panel() { CssClass = "panel-header-r" });

                // Header Container
                var headerWrapper = new global::System.Web.UI.WebControls.Panel() { CssClass = "panel-header-wrapper" };
                // Controls[1] is the "panel-header-c" cell added just above. The wrapper holds the
                // icon, the header template's text and the toggle link.
                _headerControl.Controls[1].Controls.Add(headerWrapper);

                // Icon
                if (Icon != "")
                {
                    var headerIcon = new global::System.Web.UI.WebControls.Panel() { CssClass = "panel-header-icon " + Icon };
                    headerWrapper.Controls.Add(headerIcon);
                }

                // Text
                var headerText = new global::System.Web.UI.WebControls.Panel() { CssClass = "panel-header-text" };
                headerWrapper.Controls.Add(headerText);
                _headerContainerControl = new Control();
                if (Header != null)
                {
                    Header.InstantiateIn(_headerContainerControl);
                }
                headerText.Controls.Add(_headerContainerControl);

                // Controls
                var headerControls = new global::System.Web.UI.WebControls.Panel() { CssClass = "panel-header-controls" };
                headerWrapper.Controls.Add(headerControls);

                // The link's title, text and class follow the current state. A collapsed panel
                // shows ExpandText and an "expand-" class; an expanded one shows CollapseText and
                // a "collapse-" class.
                var anchor = new HtmlAnchor() { HRef = "javascript:;", Title = this.Collapsed ? ExpandText : CollapseText, InnerHtml = "<span>" + (this.Collapsed ? ExpandText : CollapseText) + "</span>" };
                if (CollapsibleDirection == CollapsibleDirections.Vertical)
                {
                    anchor.Attributes.Add("class", this.Collapsed ? "expand-vertical" : "collapse-vertical");
                }
                else
                {
                    anchor.Attributes.Add("class", this.Collapsed ? "expand-horizontal" : "collapse-horizontal");
                }
                
                // When the panel is not collapsible, the toggle link is still rendered but hidden
                // with display:none.
                if (!Collapsible)
                {
                    anchor.Style.Add("display", "none");
                }
                // Example: TabIndex 4 and modifier 2 give tabindex "6". RenderControl sets
                // TabIndex to 0 before it builds children, so in that case the value is just the
                // modifier.
                short tabindex = (short) (TabIndex + CollapseButtonTabIndexModifier);
                anchor.Attributes.Add("tabindex", tabindex.ToString());
                headerControls.Controls.Add(anchor);

                // Add to main control
                this.Controls.Add(_headerControl);
            }

            // Toolbars
            if (Toolbars == null)
            {
                this.CssClass = this.CssClass + " without-toolbar";
            }
            else
            {
                // The toolbar strip has the fixed ID "panel_toolbars" and contains the
                // instantiated Toolbars template.
                _toolbarsControl = new global::System.Web.UI.WebControls.Panel() { ID = "panel_toolbars", CssClass = "panel-toolbars" };
                _toolbarsContainerControl = new Control();
                if (Toolbars != null)
                {
                    Toolbars.InstantiateIn(_toolbarsContainerControl);
                }
                _toolbarsControl.Controls.Add(_toolbarsContainerControl);
                this.Controls.Add(_toolbarsControl);

                ToolbarGroup tbg = null;
                int toolbarCount = 0;

                // Only top-level template controls are checked. If more than one ToolbarGroup is
                // found, the last one is used.
                foreach (Control c in _toolbarsContainerControl.Controls)
                {
                    if (c is ToolbarGroup) tbg = (ToolbarGroup)c;
                }

                if (tbg != null)
                {
                    foreach (Control c in tbg.Controls)
                    {
                        if (c is Toolbar) toolbarCount++;
                    }
                }

                // One, two or three Toolbar children of that group give "with-toolbar",
                // "with-double-toolbar" or "with-triple-toolbar". Zero or more than three add no
                // toolbar class, and "without-toolbar" is not added either.
                switch (toolbarCount)
                {
                    case 1:
                        this.CssClass = this.CssClass + " with-toolbar";
                        break;
                    case 2:
                        this.CssClass = this.CssClass + " with-double-toolbar";
                        break;
                    case 3:
                        this.CssClass = this.CssClass + " with-triple-toolbar";
                        break;
                }
            }

            // Body Controls

            _contentControl = BodyContent;

            // The body is a 3×3 grid of top, middle and bottom rows, each with l, c and r cells.
            // The index paths below depend on this exact add order.
            _contentControl.Controls.Add(new global::System.Web.UI.WebControls.Panel() { CssClass = "panel-body-t" });
            _contentControl.Controls[0].Controls.Add(new global::System.Web.UI.WebControls.Panel() { CssClass = "panel-body-t-l" });
            _contentControl.Controls[0].Controls.Add(new global::System.Web.UI.WebControls.Panel() { CssClass = "panel-body-t-c" });
            _contentControl.Controls[0].Controls.Add(new global::System.Web.UI.WebControls.Panel() { CssClass = "panel-body-t-r" });

            _contentControl.Controls.Add(new global::System.Web.UI.WebControls.Panel() { CssClass = "panel-body-m" });
            _contentControl.Controls[1].Controls.Add(new global::System.Web.UI.WebControls.Panel() { CssClass = "panel-body-m-l" });
            _contentControl.Controls[1].Controls.Add(new global::System.Web.UI.WebControls.Panel() { CssClass = "panel-body-m-c" });
            _contentControl.Controls[1].Controls.Add(new global::System.Web.UI.WebControls.Panel() { CssClass = "panel-body-m-r" });

            _contentControl.Controls[1].Controls[1].Controls.Add(new global::System.Web.UI.WebControls.Panel() { CssClass = "panel-body-wrapper" });
            // The content holder's class is "scroll-wrapper" for FullSize with Scrolling,
            // "wrapper" for FullSize without Scrolling, and empty for every other Behavior.
            _contentControl.Controls[1].Controls[1].Controls[0].Controls.Add(new global::System.Web.UI.WebControls.Panel() { CssClass = Behavior == Panel.Behaviors.FullSize ? (Scrolling ? "scroll-wrapper" : "wrapper") : "" });

            _contentControl.Controls.Add(new global::System.Web.UI.WebControls.Panel() { CssClass = "panel-body-b" });
            _contentControl.Controls[2].Controls.Add(new global::System.Web.UI.WebControls.Panel() { CssClass = "panel-body-b-l" });
            _contentControl.Controls[2].Controls.Add(new global::System.Web.UI.WebControls.Panel() { CssClass = "panel-body-b-c" });
            _contentControl.Controls[2].Controls.Add(new global::System.Web.UI.WebControls.Panel() { CssClass = "panel-body-b-r" });

            // Contents
            _contentContainerControl = new global::System.Web.UI.Control();
            // The Content template is instantiated into a control with the fixed ID
            // "PanelContainer". If Content is null, that control stays empty.
            _contentContainerControl.ID = "PanelContainer";
            if (Content != null)
            {
                Content.InstantiateIn(_contentContainerControl);
            }
            // The path is panel-body-m, then panel-body-m-c, then panel-body-wrapper, then the
            // content holder made just above.
            _contentControl.Controls[1].Controls[1].Controls[0].Controls[0].Controls.Add(_contentContainerControl);

            this.Controls.Add(_contentControl);

            // Footer Controls
            if (Footer == null)
            {
                // The footer exists only when the Footer template is set. It adds either
                // "with-footer" or "without-footer".
                this.CssClass = this.CssClass + " without-footer";
            }
            else
            {
                this.CssClass = this.CssClass + " with-footer";
                _footerControl = new global::System.Web.UI.WebControls.Panel() { CssClass = "panel-footer" };
                _footerContainerControl = new Control();
                if (Footer != null)
                {
                    Footer.InstantiateIn(_footerContainerControl);
                }
                _footerControl.Controls.Add(_footerContainerControl);
                this.Controls.Add(_footerControl);
            }
            // The computed class is kept for RenderControl, and CssClass goes back to its value on
            // entry.
            _renderCssClass = this.CssClass;
            this.CssClass = baseCssClass;
        }

        public override void RenderControl(HtmlTextWriter writer)
        {
            // TabIndex is reset on every render. If children are built below, the collapse link's
            // tabindex uses only CollapseButtonTabIndexModifier.
            TabIndex = 0;
            if (this.HasControls() == false)
            {
                this.CreateChildControls();
            }

            // The "InAreaItem" key is in the request's Items only while this panel and its
            // children render. It is added if missing and removed afterwards.
            if (IsAreaItem)
            {
                this.RegisterInsideAreaItem();
            }

            string baseCssClass = this.CssClass;
            // If CreateChildControls has never run, _renderCssClass is null and the plain CssClass
            // is rendered. The user's value is put back right after rendering.
            this.CssClass = _renderCssClass ?? baseCssClass;
            base.RenderControl(writer);
            this.CssClass = baseCssClass;

            if (IsAreaItem)
            {
                this.DeregisterInsideAreaItem();
            }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        private void RegisterInsideAreaItem()
        {
            // The Contains check means a flag that is already set is left as it is. Adding the key
            // twice would throw.
            if (!_httpContextItem.Items.Contains("InAreaItem"))
            {
                _httpContextItem.Items.Add("InAreaItem", true);
            }
        }

        private void DeregisterInsideAreaItem()
        {
            // The key is removed only if present, so deregistering twice does nothing.
            if (_httpContextItem.Items.Contains("InAreaItem"))
            {
                _httpContextItem.Items.Remove("InAreaItem");
            }
        }

        #endregion
    }

}
