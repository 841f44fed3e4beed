/*
 * Builds a collapsible navigation panel as a tree of div panels: a header with the active view's
 * title and a toggle link, a body holding every NavigationView, a button list for views that are
 * not Hidden, and a footer with mini buttons for Hidden views plus scroll links. The public
 * properties are plain fields that are read only inside CreateChildControls, so they must be set
 * before the child tree is built. RenderControl builds the tree on demand when nothing has built
 * it yet. Settings reach the browser as JSON in data-options attributes, and UniqueID and ClientID
 * are tied to the bare ID.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Web.Controls
{
	/// <summary>
	/// ParseChildren(true) makes inner markup set properties, so a nested Views element fills the
	/// Views collection instead of becoming child controls.
	/// </summary>
	[ParseChildren(true), ToolboxData("<{0}:NavigationPanel runat=server></{0}:NavigationPanel>")]
	public class NavigationPanel : WebControl, INamingContainer
	{
		public enum Behaviors
		{
			Fluid,
			FullSize,
		}
		/// <summary>
		/// FullSize is the default and adds the " full" class in CreateChildControls; Fluid adds
		/// nothing.
		/// </summary>
		private Behaviors _behavior = Behaviors.FullSize;
		private bool _overrideUniqueID = true;

		/// <summary>
		/// Gets or sets a value indicating whether the height of the navigation panel should fill the parent container.
		/// </summary>
		[Bindable(true), Category("Appearance"), Localizable(true)]
		public Behaviors Behavior
		{
			get
			{
				return this._behavior;
			}
			set
			{
				this._behavior = value;
			}
		}

		public bool OverrideUniqueID
		{
			get
			{
				return this._overrideUniqueID;
			}
			set
			{
				this._overrideUniqueID = value;
			}
		}

		/// <summary>
		/// While the override is on, the form field name is the bare ID rather than the
		/// naming-container path, so two panels with the same ID on one page share a name.
		/// </summary>
		public override string UniqueID
		{
			get
			{
				return this._overrideUniqueID ? ID : base.UniqueID;
			}
		}

		/// <summary>
		/// ClientID returns ID whether or not OverrideUniqueID is set, so the rendered id never
		/// carries a container prefix.
		/// </summary>
		public override string ClientID
		{
			get
			{
				return this.ID;
			}
		}

		private bool _collapsed;
		public bool Collapsed
		{
			get
			{
				return this._collapsed;
			}
			set
			{
				this._collapsed = value;
			}
		}

		private bool _collapsible = true;
		public bool Collapsible
		{
			get
			{
				return this._collapsible;
			}
			set
			{
				this._collapsible = value;
			}
		}

		private string _collapseText = "";
		public string CollapseText
		{
			get
			{
				return this._collapseText;
			}
			set
			{
				this._collapseText = value;
			}
		}

		private string _expandText = "";
		public string ExpandText
		{
			get
			{
				return this._expandText;
			}
			set
			{
				this._expandText = value;
			}
		}

		private NavigationViewsCollection _views = new NavigationViewsCollection();
		[MergableProperty(false), PersistenceMode(PersistenceMode.InnerProperty)]
		public NavigationViewsCollection Views
		{
			get
			{
				return this._views;
			}
			set
			{
				this._views = value;
			}
		}

		private bool _showHeader = true;
		public bool ShowHeader
		{
			get
			{
				return this._showHeader;
			}
			set
			{
				this._showHeader = value;
			}
		}

		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.Div; }
		}
		/// <summary>
		/// Rebuilds the whole child tree from the current property values. Children are added as
		/// header, body, button list, footer, and that order is the markup order.
		/// </summary>
		protected override void CreateChildControls()
		{
			this.Controls.Clear();

			if (this.ID == null) {
				// An ID is generated when none was given, so ClientID and UniqueID are never null
				// once the tree is built.
				this.ID = "navigation-panel-" + System.Guid.NewGuid();
			}

			// CssClass is assigned rather than appended, so any class set in markup is replaced.
			// For example, FullSize, Collapsed and ShowHeader false give "navigation-panel full
			// collapsed without-header".
			CssClass = "navigation-panel";
			CssClass += (Behavior == Behaviors.FullSize ? " full" : "");
			if (Collapsed) {
				CssClass += " collapsed";
			}
			if (!ShowHeader) {
				CssClass += " without-header";
			}

			// With Collapsible true and texts "Hide"/"Show" this serializes to
			// {"collapsible":true,"collapsetext":"Hide","expandtext":"Show"}. With Collapsible
			// false only {"collapsible":false} is written.
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["collapsible"] = Collapsible;
			if (Collapsible) {
				data["collapsetext"] = CollapseText;
				data["expandtext"] = ExpandText;
			}
			JavaScriptSerializer js = new JavaScriptSerializer();
			Attributes.Add("data-options", js.Serialize(data));

			if (ShowHeader) {
				Panel header = new Panel() {
					CssClass = "navigation-panel-header",
					Controls = {
					new Panel() { CssClass = "navigation-panel-header-l" },
					new Panel() {
						CssClass = "navigation-panel-header-c",
						Controls = {
							 new Panel() { CssClass = "navigation-panel-header-wrapper" },
						},
					},
					new Panel() { CssClass = "navigation-panel-header-r" },
				}
				};
				// Views.Active is the first view whose Active flag is set. Its DisplayName is
				// shown, falling back to Name when empty, and the text is HTML-encoded.
				if (Views.Count > 0 && Views.Active != null) {
					Panel headerTitle = new Panel() {
						CssClass = "navigation-panel-header-text",
						Controls = { new LiteralControl(Context.Server.HtmlEncode(Views.Active.DisplayName != "" ? Views.Active.DisplayName : Views.Active.Name)), },
					};
					// Controls[1].Controls[0] is the header-wrapper panel inside the centre cell,
					// so these indices depend on the order of the initializer above.
					header.Controls[1].Controls[0].Controls.Add(headerTitle);
				}
				if (Collapsible) {
					Panel headerControls = new Panel() {
						CssClass = "navigation-panel-header-controls"
					};
					header.Controls[1].Controls[0].Controls.Add(headerControls);
					// Title, text and class show the action the click would perform: when
					// collapsed the link reads ExpandText with class "expand", otherwise
					// CollapseText with class "collapse".
					HtmlAnchor buttonToggle = new HtmlAnchor() {
						HRef = "javascript:;",
						Title = Collapsed ? ExpandText : CollapseText,
						InnerHtml = "<span>" + (Collapsed ? ExpandText : CollapseText) + "</span>",
					};
					buttonToggle.Attributes.Add("class", Collapsed ? "expand" : "collapse");
					headerControls.Controls.Add(buttonToggle);
				}
				this.Controls.Add(header);
			}

			// The body is a 3×3 grid of panels (top, middle, bottom, each with left, centre and
			// right cells). Controls[1].Controls[1] below is the middle-centre cell.
			Panel content = new Panel() {
				CssClass = "navigation-panel-body",
				Controls = {
					new Panel() {
						CssClass = "navigation-panel-body-t",
						Controls = {
							new Panel() { CssClass = "navigation-panel-body-t-l" },
							new Panel() { CssClass = "navigation-panel-body-t-c" },
							new Panel() { CssClass = "navigation-panel-body-t-r" },
						},
					},
					new Panel() {
						CssClass = "navigation-panel-body-m",
						Controls = {
							new Panel() { CssClass = "navigation-panel-body-m-l" },
							new Panel() { CssClass = "navigation-panel-body-m-c" },
							new Panel() { CssClass = "navigation-panel-body-m-r" },
						},
					},
					new Panel() {
						CssClass = "navigation-panel-body-b",
						Controls = {
							new Panel() { CssClass = "navigation-panel-body-b-l" },
							new Panel() { CssClass = "navigation-panel-body-b-c" },
							new Panel() { CssClass = "navigation-panel-body-b-r" },
						},
					},
				},
			};
			Panel panes = new Panel() {
				CssClass = "navigation-panel-body-wrapper"
			};
			content.Controls[1].Controls[1].Controls.Add(panes);
			// Every view is added regardless of Active; NavigationView hides itself with
			// display:none unless Active.
			foreach (NavigationView nv in Views) {
				panes.Controls.Add(nv);
			}
			this.Controls.Add(content);

			Panel nav = new Panel() {
				CssClass = "navigation-panel-buttons"
			};
			HtmlGenericControl buttons = new HtmlGenericControl("ul");
			// Generate naviation buttons for visible views.
			foreach (NavigationView nv in Views) {
				// The view name goes into data-options as JSON. It is HTML-encoded because the
				// JSON's double quotes would otherwise end the double-quoted attribute.
				if (!nv.Hidden) {
					Dictionary<string, object> optionsUi = new Dictionary<string, object>();
					optionsUi["name"] = nv.Name;
					HtmlGenericControl li = new HtmlGenericControl("li");
					li.InnerHtml = "<a href=\"javascript:;\" class=\"" + nv.Icon + (nv.Active ? " active" : "") + "\" data-options=\"" + Context.Server.HtmlEncode(js.Serialize(optionsUi)) + "\"><span class=\"a\"><span class=\"b\"><span class=\"c\">" + (nv.DisplayName != "" ? Context.Server.HtmlEncode(nv.DisplayName) : Context.Server.HtmlEncode(nv.Name)) + "</span></span></span></a>";
					buttons.Controls.Add(li);
				}
			}
			nav.Controls.Add(buttons);
			this.Controls.Add(nav);

			Panel footer = new Panel() {
				CssClass = "navigation-panel-footer",
				Controls = {
					new Panel() { CssClass = "navigation-panel-footer-l" },
					new Panel() {
						CssClass = "navigation-panel-footer-c",
						Controls = {
							 new Panel() { CssClass = "navigation-panel-footer-wrapper" },
						},
					},
					new Panel() { CssClass = "navigation-panel-footer-r" },
				}
			};

			Panel footerControls = new Panel() {
				CssClass = "navigation-panel-footer-controls"
			};
			HtmlGenericControl footerButtons = new HtmlGenericControl("ul");
			// Generate naviation buttons for mini views.
			foreach (NavigationView nv in Views) {
				// Hidden views become footer mini buttons. The title prefers Description over
				// Name, and the label is always Name, unlike the main buttons, which prefer
				// DisplayName.
				if (nv.Hidden) {
					HtmlGenericControl li = new HtmlGenericControl("li");
					li.InnerHtml = "<a href=\"javascript:;\" class=\"" + nv.Icon + (nv.Active ? " active" : "") + "\" title=\"" + Context.Server.HtmlEncode(string.IsNullOrEmpty(nv.Description) ? nv.Name : nv.Description) + "\"><span class=\"a\"><span class=\"b\"><span class=\"c\">" + Context.Server.HtmlEncode(nv.Name) + "</span></span></span></a>";
					footerButtons.Controls.Add(li);
				}
			}
			footerControls.Controls.Add(footerButtons);
			footer.Controls[1].Controls[0].Controls.Add(footerControls);

			// These Html controls have no CssClass property, so classes are added through
			// Attributes after construction, found by their position in the initializer.
			Panel footerCommands = new Panel() {
				CssClass = "navigation-panel-footer-commands",
				Controls = {
						new HtmlAnchor() { HRef = "javascript:;", InnerHtml = "<span>&lt;</span>", },
						new HtmlGenericControl("span") { },
						new HtmlAnchor() { HRef = "javascript:;", InnerHtml = "<span>&gt;</span>", },
				},
			};
			((HtmlAnchor)footerCommands.Controls[0]).Attributes.Add("class", "scroll-left");
			((HtmlGenericControl)footerCommands.Controls[1]).Attributes.Add("class", "divider");
			((HtmlAnchor)footerCommands.Controls[2]).Attributes.Add("class", "scroll-right");

			footer.Controls[1].Controls[0].Controls.Add(footerCommands);

			this.Controls.Add(footer);
		}

		/// <summary>
		/// Builds the child tree only when Controls is still empty, so a tree already built earlier
		/// in the page lifecycle is rendered as is.
		/// </summary>
		public override void RenderControl(HtmlTextWriter writer)
		{
			if (this.Controls.Count == 0) {
				this.CreateChildControls();
			}
			base.RenderControl(writer);
		}
	}
}
