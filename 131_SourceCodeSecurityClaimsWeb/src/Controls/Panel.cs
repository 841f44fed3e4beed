/*
 * Server controls that render a framed panel and its toolbar pieces as nested divs, spans and
 * anchors with fixed CSS class names. Panel builds its child tree in CreateChildControls from up
 * to four templates (header, toolbars, content, footer). It collects the resulting class list in a
 * private field and puts it on the outer div only while RenderControl runs. The toolbar, button,
 * drop-down button, label and divider controls each write their markup directly in Render, so
 * where they sit inside a toolbars template decides where they appear. DropDownListInternal pins
 * its page name and id to one value and can swap its own rendering for a styled box.
 * GenericTemplateImplementation lets code hand a ready set of controls to any template slot.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Security.Claims.Web.Controls {
	#region WebControls

	#region Panel

	/// <summary>
	/// Outer div of the panel. Because it is a naming container, children's UniqueIDs are prefixed
	/// with this panel's UniqueID, which the override below can reduce to the bare ID.
	/// </summary>
	[
	DefaultProperty("Text"),
	ToolboxData("<{0}:Panel runat=server></{0}:Panel>"),
	ParseChildren(true)
	]

	public class Panel : WebControl, INamingContainer {
		public enum Behaviors {
			Fluid,
			FullSize
		}
		public enum CollapsibleDirections {
			Horizontal,
			Vertical
		}

		/// <summary>
		/// No initializer, so Behavior starts as Fluid, the first enum member.
		/// </summary>
		private Panel.Behaviors _behavior;
		/// <summary>
		/// Scrolling starts on, so scroll-contents is added unless it is turned off.
		/// </summary>
		private bool _scrolling = true;
		private bool _collapsed;
		private bool _collapsible;
		private string _collapseText = "";
		private string _expandText = "";
		private Panel.CollapsibleDirections _collapseDirection = CollapsibleDirections.Vertical;
		private string _icon = "";
		private ITemplate _header;
		private Control _headerControl;
		private Control _headerContainerControl;
		private ITemplate _toolbars;
		private Control _toolbarsControl;
		private Control _toolbarsContainerControl;
		private ITemplate _content;
		private Control _contentControl;
		private Control _contentContainerControl;
		private ITemplate _footer;
		private Control _footerControl;
		private Control _footerContainerControl;
		/// <summary>
		/// The full class list built by CreateChildControls. It stays null until children have been
		/// created, and RenderControl then falls back to the plain CssClass.
		/// </summary>
		private string _renderCssClass;
		/// <summary>
		/// True by default, so UniqueID is the plain ID unless this is turned off.
		/// </summary>
		private bool _overrideUniqueID = true;

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]
		public Panel.Behaviors Behavior {
			get { return _behavior; }
			set { _behavior = value; }
		}
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]
		public bool Scrolling { 
			get { return _scrolling; }
			set { _scrolling = value;}
		}
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]
		public string Icon {
			get { return _icon; }
			set { _icon = value; }
		}
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]
		public bool Collapsed {
			get { return _collapsed; }
			set { _collapsed = value; }
		}
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]
		public bool Collapsible {
			get { return _collapsible; }
			set { _collapsible = value; }
		}
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]
		public string CollapseText {
			get { return _collapseText; }
			set { _collapseText = value;}
		}
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]
		public string ExpandText {
			get { return _expandText; }
			set { _expandText = value;}
		}
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]
		public Panel.CollapsibleDirections CollapsibleDirection {
			get { return _collapseDirection; }
			set { _collapseDirection = value;}
		}
		public bool OverrideUniqueID {
			get { return _overrideUniqueID; }
			set { _overrideUniqueID = value; }
		}
		public override string UniqueID {
			get {
				// With the override on, a panel with ID "main" nested in another naming container
				// is named "main" rather than by its full path. IDs of such panels therefore have
				// to be unique across the whole page.
				if(_overrideUniqueID) {
					return base.ID;
				} else {
					return base.UniqueID;
				}
			}
		}
		public override string ClientID {
			// ClientID is always the plain ID, whatever OverrideUniqueID says, so the id attribute
			// of the div equals the ID string exactly.
			get { return this.ID; }
		}

		public Panel() {
		}
	
		public Panel(string ID) {
			this.ID = ID;
		}
			
		/// <summary>
		/// Each template is instantiated once into its own container Control by
		/// CreateChildControls. A null template leaves its section out, except Content, whose frame
		/// is always built.
		/// </summary>
		[
		PersistenceMode(PersistenceMode.InnerProperty),
		TemplateInstance(TemplateInstance.Single),
		TemplateContainer(typeof(TemplateControl))
		]
		public ITemplate Header {
			get { return _header; }
			set { _header = value; }
		}

		[
		PersistenceMode(PersistenceMode.InnerProperty),
		TemplateInstance(TemplateInstance.Single),
		TemplateContainer(typeof(TemplateControl))
		]
		public ITemplate Toolbars {
			get { return _toolbars; }
			set { _toolbars = value; }
		}

		[
		PersistenceMode(PersistenceMode.InnerProperty),
		TemplateInstance(TemplateInstance.Single),
		TemplateContainer(typeof(TemplateControl))
		]
		public ITemplate Content {
			get { return _content; }
			set { _content = value; }
		}
		
		[
		PersistenceMode(PersistenceMode.InnerProperty),
		TemplateInstance(TemplateInstance.Single),
		TemplateContainer(typeof(TemplateControl))
		]
		public ITemplate Footer {
			get { return _footer; }
			set { _footer = value; }
		}

		/// <summary>
		/// The classes built here are kept for rendering and CssClass is set back, so they are not
		/// appended again on the next round trip. RenderControl only calls it when no children exist yet.
		/// </summary>
		protected override void CreateChildControls() {
			// Clearing first lets this run again without doubling the child tree.
			Controls.Clear();

			// A panel with no ID gets a GUID-based one here, so ClientID and UniqueID, which
			// return the ID, are not null at render time.
			if (ID == null) {
				ID = "panel-" + Guid.NewGuid().ToString();
			}

			// panel styling
			string baseCssClass = CssClass;
			// Example: CssClass "box", FullSize, Scrolling on, Collapsible and Collapsed, with
			// only a Header template, ends as "box panel full scroll-contents collapsed
			// with-header without-toolbar without-footer". With an empty CssClass, no leading
			// space is added before "panel".
			CssClass += (!string.IsNullOrEmpty(CssClass) ? " " : "") + "panel";
			CssClass += (Behavior == Behaviors.FullSize ? " full" : "");
			CssClass += (Scrolling ? " scroll-contents" : "");
			// The collapsed class needs Collapsible as well. Collapsed on its own changes nothing
			// here.
			CssClass += (Collapsible && Collapsed ? " collapsed" : "");
			// A panel that is not visible when its children are built gets an inline display:none
			// style.
			if(! base.Visible) {
				Style.Add("display","none");
			}

			// header
			if (Header == null) {
				CssClass += " without-header";
			} else {
				CssClass += " with-header";
				// The header is three side-by-side divs (left, centre, right). Everything visible
				// goes into the centre one, Controls[1].
				_headerControl = new System.Web.UI.WebControls.Panel() { CssClass = "panel-header" };
				_headerControl.Controls.Add(new System.Web.UI.WebControls.Panel() { CssClass="panel-header-l" });
				_headerControl.Controls.Add(new System.Web.UI.WebControls.Panel() { CssClass="panel-header-c" });
				_headerControl.Controls.Add(new System.Web.UI.WebControls.Panel() { CssClass="panel-header-r" });
				System.Web.UI.WebControls.Panel wrapper;
				wrapper = new System.Web.UI.WebControls.Panel();
				wrapper.CssClass = "panel-header-wrapper";
				_headerControl.Controls[1].Controls.Add(wrapper);
				// The icon div carries Icon as an extra class, so Icon "gear" gives class
				// "panel-header-icon gear". An empty Icon adds no div at all.
				if (Icon != "") {
					System.Web.UI.WebControls.Panel icon;
					icon = new System.Web.UI.WebControls.Panel();
					icon.CssClass = "panel-header-icon " + Icon;
					wrapper.Controls.Add(icon);
				}
				System.Web.UI.WebControls.Panel text;
				text = new System.Web.UI.WebControls.Panel();
				text.CssClass = "panel-header-text";
				wrapper.Controls.Add(text);
				_headerContainerControl = new Control();
				if (Header != null) {
					Header.InstantiateIn(_headerContainerControl);
				}
				text.Controls.Add(_headerContainerControl);
				// The toggle anchor is built only inside the header, so a Collapsible panel
				// without a Header template gets no toggle.
				if(Collapsible) {
					System.Web.UI.WebControls.Panel controls;
					System.Web.UI.HtmlControls.HtmlAnchor deploy;
					controls = new System.Web.UI.WebControls.Panel();
					controls.CssClass = "panel-header-controls";
					wrapper.Controls.Add(controls);
					deploy = new System.Web.UI.HtmlControls.HtmlAnchor();
					deploy.HRef = "javascript:;";
					// Title, label and class all follow the current state. For example, Collapsed
					// with Vertical gives ExpandText and class expand-vertical; expanded with
					// Horizontal gives CollapseText and class collapse-horizontal.
					deploy.Title = (Collapsed ? ExpandText : CollapseText);
					deploy.InnerHtml = "<span>" + (Collapsed ? ExpandText : CollapseText) + "</span>";
					if(CollapsibleDirection == CollapsibleDirections.Vertical) {
						deploy.Attributes.Add("class", (Collapsed ? "expand-vertical" : "collapse-vertical"));
					} else {
						deploy.Attributes.Add("class", (Collapsed ? "expand-horizontal" : "collapse-horizontal"));
					}
					// TabIndex is read when the children are built. When RenderControl triggers
					// that build, it has just set TabIndex to 0, so the anchor then gets tabindex
					// 0.
					deploy.Attributes.Add("tabindex", TabIndex.ToString());
					controls.Controls.Add(deploy);
				}
				Controls.Add(_headerControl);
			}

			// toolbars
			if (Toolbars == null) {
				CssClass += " without-toolbar";
			} else {
				_toolbarsControl = new  System.Web.UI.WebControls.Panel() { CssClass = "panel-toolbars" };
				_toolbarsControl.ID = "panel_toolbars";
				_toolbarsContainerControl = new Control();
				if (Toolbars != null) {
					Toolbars.InstantiateIn(_toolbarsContainerControl);
				}
				_toolbarsControl.Controls.Add(_toolbarsContainerControl);
				Controls.Add(_toolbarsControl);
				ToolbarGroup tGroup = null;
				Int32 tGroupCount = 0;
				// Only direct children of the template container are scanned, and the last
				// ToolbarGroup found wins. Toolbars nested deeper or outside a ToolbarGroup are
				// not counted.
				foreach (Control ctlTop in _toolbarsContainerControl.Controls) {
					if (ctlTop is ToolbarGroup) {
						tGroup = (ToolbarGroup)ctlTop;
					}
				}
				if (tGroup != null) {
					foreach (Control ctlGroup in tGroup.Controls) {
						if (ctlGroup is Toolbar) {
							tGroupCount++;
						}
					}
				}
				// The count picks the height class: 1, 2 or 3 toolbars give with-toolbar,
				// with-double-toolbar or with-triple-toolbar. A count of 0 or more than 3 adds no
				// toolbar class at all, not even without-toolbar.
				switch (tGroupCount) {
				case 0:
					break;
				case 1:
					CssClass += " with-toolbar";
					break;
				case 2:
					CssClass += " with-double-toolbar";
					break;
				case 3:
					CssClass += " with-triple-toolbar";
					break;
				}
			}
			
			// content
			_contentControl = new System.Web.UI.WebControls.Panel() { CssClass = "panel-body" };
			// The body is a 3x3 grid of divs: top, middle and bottom rows (panel-body-t, -m, -b),
			// each with left, centre and right cells. The index chains below rely on exactly this
			// insertion order.
			_contentControl.Controls.Add(new System.Web.UI.WebControls.Panel() { CssClass="panel-body-t" });
			_contentControl.Controls[0].Controls.Add(new System.Web.UI.WebControls.Panel() { CssClass="panel-body-t-l" });
			_contentControl.Controls[0].Controls.Add(new System.Web.UI.WebControls.Panel() { CssClass="panel-body-t-c" });
			_contentControl.Controls[0].Controls.Add(new System.Web.UI.WebControls.Panel() { CssClass="panel-body-t-r" });
			_contentControl.Controls.Add(new System.Web.UI.WebControls.Panel() { CssClass="panel-body-m" });
			_contentControl.Controls[1].Controls.Add(new System.Web.UI.WebControls.Panel() { CssClass="panel-body-m-l" });
			_contentControl.Controls[1].Controls.Add(new System.Web.UI.WebControls.Panel() { CssClass="panel-body-m-c" });
			_contentControl.Controls[1].Controls.Add(new System.Web.UI.WebControls.Panel() { CssClass="panel-body-m-r" });
			_contentControl.Controls[1].Controls[1].Controls.Add(new System.Web.UI.WebControls.Panel() { CssClass="panel-body-wrapper" });
			// The inner wrapper's class is scroll-wrapper for FullSize with Scrolling, wrapper for
			// FullSize without it, and empty for Fluid.
			_contentControl.Controls[1].Controls[1].Controls[0].Controls.Add(new System.Web.UI.WebControls.Panel() { CssClass=(Behavior==Behaviors.FullSize ? (Scrolling ? "scroll-wrapper" : "wrapper") : "") });
			_contentControl.Controls.Add(new System.Web.UI.WebControls.Panel() { CssClass="panel-body-b" });
			_contentControl.Controls[2].Controls.Add(new System.Web.UI.WebControls.Panel() { CssClass="panel-body-b-l" });
			_contentControl.Controls[2].Controls.Add(new System.Web.UI.WebControls.Panel() { CssClass="panel-body-b-c" });
			_contentControl.Controls[2].Controls.Add(new System.Web.UI.WebControls.Panel() { CssClass="panel-body-b-r" });
			_contentContainerControl = new Control();
			// The body frame is built even when Content is null, so every panel renders an empty
			// body. The container with the fixed ID PanelContainer holds the content children.
			_contentContainerControl.ID = "PanelContainer";
			if (Content != null) {
				Content.InstantiateIn(_contentContainerControl);
			}
			// The path runs through the middle row, its centre cell, panel-body-wrapper, and then
			// the inner wrapper div set up above.
			_contentControl.Controls[1].Controls[1].Controls[0].Controls[0].Controls.Add(_contentContainerControl);
			Controls.Add(_contentControl);

			// footer
			if (Footer == null) {
				CssClass += " without-footer";
			} else {
				CssClass += " with-footer";
				_footerControl = new System.Web.UI.WebControls.Panel() { CssClass = "panel-footer" };
				_footerContainerControl = new Control();
				if (Footer != null) {
					Footer.InstantiateIn(_footerContainerControl);
				}
				_footerControl.Controls.Add(_footerContainerControl);
				Controls.Add(_footerControl);
			}
			_renderCssClass = CssClass;
			CssClass = baseCssClass;
		}

		public override void RenderControl(HtmlTextWriter writer) {
			// Zeroing TabIndex means the outer div itself is written without a tabindex attribute,
			// since WebControl emits one only for a nonzero value.
			TabIndex = 0;
			// Children are created here only if none exist. A panel whose tree was already built
			// keeps that tree and its stored class list.
			if(Controls.Count == 0) {
				CreateChildControls();
			}
			string baseCssClass = CssClass;
			// The generated classes are swapped in only around the base render call and CssClass
			// is restored afterwards. If no class list has been stored, the plain CssClass is
			// used.
			CssClass = _renderCssClass ?? baseCssClass;
			base.RenderControl(writer);
			CssClass = baseCssClass;
		}

		/// <summary>
		/// The outer element is a div instead of the span a WebControl writes by default.
		/// </summary>
		protected override HtmlTextWriterTag TagKey {
			get {
				return HtmlTextWriterTag.Div;
			}
		}
	}
	#endregion

	#region GenericTemplateImplementation

	/// <summary>
	/// An ITemplate that is itself a control, so a template slot such as Panel.Content can be
	/// filled from code instead of markup.
	/// </summary>
	public class GenericTemplateImplementation : WebControl, ITemplate {
		private List<Control> _instantiateControls;
		public List<Control> InstantiateControls {
			get { return _instantiateControls; }
		}
		public GenericTemplateImplementation() {
			_instantiateControls = new List<Control>();
		}
		/// <summary>
		/// An explicit list wins. When InstantiateControls has entries, only those are added and
		/// this control's own children are ignored; otherwise its own children are moved over.
		/// </summary>
		public void InstantiateIn(Control container) {
			Int32 tControls;

			tControls = _instantiateControls.Count;
			if (tControls > 0) {
				for (Int32 i = 0; i < tControls; i++) {
					container.Controls.Add(_instantiateControls[i]);
				}
				return;
			}
			// Adding a control to another collection removes it from this one, so index 0 holds
			// the next child each time. With three children the loop runs three times and leaves
			// this control empty, so a second call adds nothing.
			tControls = Controls.Count;
			for (Int32 i = 0; i < tControls; i++) {
				container.Controls.Add(Controls[0]);
			}
		}
	}

	#endregion

	#region Toolbar

	/// <summary>
	/// Writes its own wrapper divs around its children. Panel counts Toolbars only when they sit
	/// directly inside a ToolbarGroup.
	/// </summary>
	[
	ToolboxData("<{0}:Toolbar runat=server></{0}:Toolbar>")
	]

	public class Toolbar : Control {
		public enum Alignments {
			Standalone,
			TopAligned,
			BottomAligned
		}
		
		private string _toolbarId = "";
		private Toolbar.Alignments _alignment;
		private bool _hidden;

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]
		public string ToolbarID {
			get { return _toolbarId; }
			set { _toolbarId = value; }
		}
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]
		public Toolbar.Alignments Alignment {
			get { return _alignment; }
			set { _alignment = value;}
		}
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]
		public bool Hidden {
			get { return _hidden; }
			set { _hidden = value;}
		}
		/// <summary>
		/// A non-empty ToolbarID is used as the element id in place of ID.
		/// </summary>
		protected override void Render(HtmlTextWriter writer) {
			writer.Write("<div");

			if(!(ToolbarID == "")) {
				writer.Write(" id=\"" + ToolbarID + "\"");
			} else if(!(ID == "")) {
				writer.Write(" id=\"" + ID + "\"");
			}
			writer.Write(" class=\"toolbar");

			if(Hidden) {
				writer.Write(" hidden");
			}
			// Standalone adds no alignment class; only TopAligned and BottomAligned add one.
			switch(Alignment) {
				case Alignments.TopAligned:
					writer.Write(" top-aligned");
					break;
				case Alignments.BottomAligned:
					writer.Write(" bottom-aligned");
					break;
			}
			writer.Write("\">");
			writer.Write("<div class=\"toolbar-wrapper\">");
			RenderChildren(writer);
			writer.Write("</div>");
			writer.Write("</div>");
		}
	}

	#endregion

	#region ToolbarButton
	
	/// <summary>
	/// One anchor built from left, centre and right spans, with its state carried as classes.
	/// </summary>
	[
	ToolboxData("<{0}:ToolbarButton runat=server/>")
	]

	public class ToolbarButton : Control {
		private string _text = "";
		/// <summary>
		/// Starts true. When false, the button is still written but carries the hidden class
		/// instead of being left out.
		/// </summary>
		private bool _isVisible = true;
		private bool _selected;
		private bool _disabled;
		private string _buttonClass = "";
		private string _description = "";
		/// <summary>
		/// The default href is a no-op javascript link, so a click does nothing unless script
		/// handles it.
		/// </summary>
		private string _href = "javascript:;";
		
		public ToolbarButton() {
		}
		
		public ToolbarButton(string id) {
			ID = id;
		}
		
		
		public ToolbarButton(string id, string buttonText) {
			ID = id;
			Text = buttonText;
		}

		public ToolbarButton(string id, string buttonText, string buttonClass) {
			ID = id;
			Text = buttonText;
			ButtonClass = buttonClass;
		}

		public ToolbarButton(string id, string buttonText, string buttonClass, string buttonDescription) {
			ID = id;
			Text = buttonText;
			ButtonClass = buttonClass;
			Description = buttonDescription;
		}

		public ToolbarButton(string id, string buttonText, string buttonClass, string buttonDescription, Boolean disabled) {
			ID = id;
			Text = buttonText;
			ButtonClass = buttonClass;
			Description = buttonDescription;
			Disabled = disabled;
		}

		public ToolbarButton(string id, string buttonText, string buttonClass, string buttonDescription, Boolean disabled, Boolean selected) {
			ID = id;
			Text = buttonText;
			ButtonClass = buttonClass;
			Description = buttonDescription;
			Disabled = disabled;
			Selected = selected;
		}

		public ToolbarButton(string id, string buttonText, string buttonClass, string buttonDescription, Boolean disabled, Boolean selected, Boolean isVisible) {
			ID = id;
			Text = buttonText;
			ButtonClass = buttonClass;
			Description = buttonDescription;
			Disabled = disabled;
			Selected = selected;
			IsVisible = isVisible;
		}
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]
		public string Text {
			get { return _text; }
			set { _text = value; }
		}
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]
		public string Description {
			get { return _description; }
			set { _description = value;}
		}
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]
		public string ButtonClass {
			get { return _buttonClass; }
			set { _buttonClass = value;}
		}
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(false)
		]
		public Boolean Disabled {
			get { return _disabled; }
			set { _disabled = value;}
		}
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(false)
		]
		public Boolean Selected {
			get { return _selected; }
			set { _selected = value;}
		}
		public Boolean IsVisible {
			get { return _isVisible; }
			set { _isVisible = value; }
		}
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]
		public string Href {
			get { return _href; }
			set { _href = value;}
		}
		/// <summary>
		/// This control declares its own TabIndex, which defaults to 0 and is always written as a
		/// tabindex attribute.
		/// </summary>
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue("0"),
		Localizable(false)
		]
		public Int16 TabIndex { get; set; }

		protected override void Render(HtmlTextWriter writer) {
			// Classes are written in the order toolbar-button, selected, disabled, hidden, then
			// ButtonClass. For example, Selected with ButtonClass "save" gives class
			// "toolbar-button selected save".
			writer.Write("<a href=\"" + Href + "\" tabindex=\"" + TabIndex.ToString() + "\" class=\"toolbar-button");
			if(Selected) {
				writer.Write(" selected");
			}
			if(Disabled) {
				writer.Write(" disabled");
			}
			if(!IsVisible) {
				writer.Write(" hidden");
			}
			if(!string.IsNullOrEmpty(ButtonClass)) {
				writer.Write(" "+ButtonClass);
			}
			writer.Write("\"");
			if(!string.IsNullOrEmpty(ID)) {
				writer.Write(" id=\"" + ID + "\"");
			}
			// The tooltip prefers Description and falls back to Text. Text "Save" with an empty
			// Description gives title "Save"; adding Description "Save file" makes the title "Save
			// file".
			if(!string.IsNullOrEmpty(Text) || !string.IsNullOrEmpty(Description)) {
				writer.Write(" title=\"" + (!string.IsNullOrEmpty(Description) ? Description : Text) + "\"");
			}
			writer.Write(">");
			writer.Write("<span class=\"button-l\"></span>");
			writer.Write("<span class=\"button-c\">");
			// The icon span appears only when ButtonClass is set, so a button without a class
			// renders text only.
			if(!string.IsNullOrEmpty(ButtonClass)) {
				writer.Write("<span class=\"button-icon\"></span>");
			}

			if(!string.IsNullOrEmpty(Text)) {
				writer.Write("<span class=\"button-text\">" + Text + "</span>");
			}
			writer.Write("</span>");
			writer.Write("<span class=\"button-r\"></span>");
			writer.Write("</a>");
		}
	}

	#endregion

	#region DropDownListInternal
	/// <summary>
	/// A drop-down whose name and id on the page are always ControlID. Unstyled, the list renders
	/// itself with its options; styled, the markup is a box with the watermark text as its label.
	/// </summary>
	public class DropDownListInternal : DropDownList {
		/// <summary>
		/// Set only by the two-argument constructor, so the parameterless constructor always gives
		/// the plain list.
		/// </summary>
		private Boolean _showStyledDropDown;
		private string _controlID = "";
		private string _watermarkText = "";
		/// <summary>
		/// Setting ControlID also sets ID, so the list's ID and its page name stay the same value.
		/// </summary>
		public string ControlID {
			get { return _controlID; }
			set {
				base.ID = value;
				_controlID = value;
			}
		}
		public DropDownListInternal() { }
		public DropDownListInternal(Boolean showStyledDropDown, string watermarkText) {
			_showStyledDropDown = showStyledDropDown;
			_watermarkText = watermarkText;
		}
		/// <summary>
		/// Before ControlID is set, both UniqueID and ClientID return the empty string.
		/// </summary>
		public override string UniqueID {
			get { return _controlID; }
		}
		public override string ClientID {
			get { return _controlID; }
		}
		public override void RenderControl(HtmlTextWriter writer) {
			// The unstyled path renders through the normal DropDownList pipeline, using the
			// overridden names.
			if (!_showStyledDropDown) {
				base.RenderControl(writer);
				return;
			}
			// The styled path writes only a Literal. The list's options are not part of this
			// markup, and the Literal's ID does not appear because a Literal writes just its Text.
			System.Web.UI.WebControls.Literal c = new System.Web.UI.WebControls.Literal();
			c.ID = _controlID;
			// The watermark class is added only for non-empty watermark text, and disabled is
			// added when Enabled is false. Width is written in its string form, so Width 200px
			// gives style width:200px.
			c.Text =
				"<div class=\"input-control select-box dropdown-box" + (_watermarkText != "" ? " watermark" : "") + (!Enabled ? " disabled" : "") + "\" style=\"width:" + Width + "\">" +
					"<div class=\"input-control-body\">" +
						"<div class=\"input-control-t\">" +
							"<div class=\"input-control-t-l\"></div>" +
							"<div class=\"input-control-t-c\"></div>" +
							"<div class=\"input-control-t-r\"></div>" +
						"</div>" +
						"<div class=\"input-control-m\">" +
							"<div class=\"input-control-m-l\"></div>" +
							"<div class=\"input-control-m-c\">" +
								"<div class=\"input-control-wrapper\">" +
									"<a href=\"javascript:;\" class=\"input-control\"  style=\"overflow:hidden\"><span>" + _watermarkText + "</span></a>" +
								"</div>" +
							"</div>" +
							"<div class=\"input-control-m-r\"></div>" +
						"</div>" +
						"<div class=\"input-control-b\">" +
							"<div class=\"input-control-b-l\"></div>" +
							"<div class=\"input-control-b-c\"></div>" +
							"<div class=\"input-control-b-r\"></div>" +
						"</div>" +
					"</div>" +
					"<div class=\"input-control-buttons\">" +
						"<a href=\"javascript:;\" class=\"dropdown\"><span><span>...</span></span></a>" +
					"</div>" +
				"</div>";
			c.RenderControl(writer);
		}
	}

	#endregion 

	#region ToolbarDropDownButton

	/// <summary>
	/// Same markup as ToolbarButton plus a second centre span holding a down-arrow span. It has no
	/// tabindex and no hidden state.
	/// </summary>
	[
	ToolboxData("<{0}:ToolbarDropDownButton runat=server/>")
	]

	public class ToolbarDropDownButton : Control {
		private string _text = "";
		private bool _selected;
		private bool _disabled;
		private string _buttonClass = "";
		private string _description = "";
		private string _href = "javascript:;";

		public ToolbarDropDownButton() {
		}
		
		public ToolbarDropDownButton(string id) {
			this.ID = id;
		}
		
		
		public ToolbarDropDownButton(string id, string buttonText) {
			this.ID = id;
			this.Text = buttonText;
		}

		public ToolbarDropDownButton(string id, string buttonText, string buttonClass) {
			this.ID = id;
			this.Text = buttonText;
			this.ButtonClass = buttonClass;
		}

		public ToolbarDropDownButton(string id, string buttonText, string buttonClass, string buttonDescription) {
			this.ID = id;
			this.Text = buttonText;
			this.ButtonClass = buttonClass;
			this.Description = buttonDescription;
		}

		public ToolbarDropDownButton(string id, string buttonText, string buttonClass, string buttonDescription, Boolean disabled) {
			this.ID = id;
			this.Text = buttonText;
			this.ButtonClass = buttonClass;
			this.Description = buttonDescription;
			this.Disabled = disabled;
		}

		public ToolbarDropDownButton(string id, string buttonText, string buttonClass, string buttonDescription, Boolean disabled, Boolean selected) {
			this.ID = id;
			this.Text = buttonText;
			this.ButtonClass = buttonClass;
			this.Description = buttonDescription;
			this.Disabled = disabled;
			this.Selected = selected;
		}

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]
		public string Text {
			get { return _text; }
			set { _text = value; }
		}
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]
		public string Description {
			get { return _description; }
			set { _description = value;}
		}
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]
		public string ButtonClass {
			get { return _buttonClass; }
			set { _buttonClass = value;}
		}
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(false)
		]
		public Boolean Disabled {
			get { return _disabled; }
			set { _disabled = value;}
		}
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(false)
		]
		public Boolean Selected {
			get { return _selected; }
			set { _selected = value;}
		}
		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]
		public string Href {
			get { return _href; }
			set { _href = value;}
		}

		protected override void Render(HtmlTextWriter writer) {
			writer.Write("<a href=\"" + this.Href + "\" class=\"toolbar-button");
			if(this.Selected) {
				writer.Write(" selected");
			}
			if(this.Disabled) {
				writer.Write(" disabled");
			}
			if(this.ButtonClass != "") {
				writer.Write(" " + this.ButtonClass);
			}
			writer.Write("\"");
			if (!string.IsNullOrEmpty(this.ID)) {
				writer.Write(" id=\"" + this.ID + "\"");
			}
			if(this.Text != "" || this.Description != "") {
				writer.Write(" title=\"" + (this.Description != "" ? this.Description : this.Text) + "\"");
			}
			writer.Write(">");
			writer.Write("<span class=\"button-l\"></span>");
			writer.Write("<span class=\"button-c\">");
			if(this.ButtonClass != "") {
				writer.Write("<span class=\"button-icon\"></span>");
			}

			if(this.Text != "") {
				writer.Write("<span class=\"button-text\">" + this.Text + "</span>");
			}
			writer.Write("</span>");
			// This extra button-c span after the text is the only markup this control adds beyond
			// a toolbar button.
			writer.Write("<span class=\"button-c\"><span class=\"button-down\"></span></span>");
			writer.Write("<span class=\"button-r\"></span>");
			writer.Write("</a>");
		}
	}

	#endregion 
	#region ToolbarLabel

	/// <summary>
	/// Writes its text inside a classed span. Text has only a setter, so the value cannot be read
	/// back.
	/// </summary>
	[
	ToolboxData("<{0}:ToolbarLabel/>")
	]
	public class ToolbarLabel : Control {
		private string m_sText;
		public string Text {
			set { this.m_sText = value; }
		}
		protected override void Render(HtmlTextWriter writer) {
			// The base call renders any child controls before the label text.
			base.Render(writer);
			// Empty or unset text writes nothing beyond the children.
			if (string.IsNullOrEmpty(this.m_sText)) {
				return;
			}
			// EnterStyle with only a CssClass wraps the text in a span that carries that class.
			using (System.Web.UI.WebControls.Style style = new System.Web.UI.WebControls.Style()) {
				// A label at index 1 of its parent's children gets the extra firstItem class. At
				// any other index, including 0, it gets toolbar-label alone.
				if (this.Parent.Controls.IndexOf(this) == 1) {
					style.CssClass = "toolbar-label firstItem";
				} else {
					style.CssClass = "toolbar-label";
				}
				writer.EnterStyle(style);
				writer.Write(this.m_sText);
				writer.ExitStyle(style);
			}
			writer.Flush();
		}
	}

	#endregion

	#region ToolbarDivider
	/// <summary>
	/// An empty div used as a separator. When IsVisible is false it is hidden by class rather than
	/// omitted.
	/// </summary>
	[
	ToolboxData("<{0}:ToolbarDivider runat=server/>")
	]

	public class ToolbarDivider : Control {
		private bool _isVisible = true;

		public ToolbarDivider() { }
		public ToolbarDivider(string id) {
			this.ID = id;
		}
		public ToolbarDivider(string id, bool isVisible) {
			this.ID = id;
			this.IsVisible = isVisible;
		}
		public bool IsVisible {
			get { return _isVisible; }
			set { _isVisible = value; }
		}

		protected override void Render(HtmlTextWriter writer) {
			writer.Write("<div class=\"toolbar-divider");
			if(! this.IsVisible) {
				writer.Write(" hidden");
			}
			writer.Write("\"");
			// The id is written unless ID is exactly the empty string.
			if (this.ID != "") {
				writer.Write(" id=\"" + this.ID + "\"");
			}
			writer.Write("></div>");
		}

	}

	#endregion

	#endregion
}
