using System;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Web.Controls
{
	[DefaultProperty("text"),
		ToolboxData("<{0}:Expander runat=server></{0}:Expander>"),
		ParseChildren(true)]
	public class Expander : WebControl, INamingContainer
	{
		const string ControlID = "K2_Expander_Control_{0}";
		const string ScriptKey = "K2ExpanderControl_Script";

		private HyperLink _expanderHyperLink;

		/// <summary>
		/// Starts expanded; markup can override IsExpanded, which drives every visibility and
		/// height choice below.
		/// </summary>
		public Expander()
		{
			this.IsExpanded = true;
		}

		[Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)]
		public bool Expanded
		{
			get;
			set;
		}

		[PersistenceModeAttribute(PersistenceMode.InnerProperty),
		TemplateContainer(typeof(TemplateControl)),
		TemplateInstance(TemplateInstance.Single)]
		public ITemplate RightContent
		{
			get;
			set;
		}

		[Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)]
		public string Header
		{
			get;
			set;
		}

		[Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)]
		public string Description
		{
			get;
			set;
		}

		[Bindable(true),
		Category("Appearance"),
		DefaultValue(true),
		Localizable(true)]
		public bool IsExpanded
		{
			get;
			set;
		}

		/// <summary>
		/// The label keeps its server ID-less state and is hidden, not removed, when collapsed, so
		/// Visible=false drops it from the output entirely.
		/// </summary>
		private WebControl ParseDescription()
		{
			Panel descriptionPanel = new Panel { ID = "DescriptionPanel", CssClass = "expander-description-panel" };

			Label descriptionLabel = new Label();
			descriptionLabel.CssClass = "expander-description";
			descriptionLabel.Text = this.Description;

			//if the control is initially rendered expanded in the expanded state
			//the description label is visible
			descriptionLabel.Visible = this.IsExpanded;
			descriptionPanel.Controls.Add(descriptionLabel);

			return descriptionPanel;
		}
		
		private Panel CreateLeftPanel()
		{
			//the left panel which contains the header and the description
			Panel leftPanel = new Panel();
			leftPanel.ID = "LeftPanel";
			leftPanel.CssClass = "expander-left-panel";
			//if the control is initially rendered in a collapsed state, then we have to make
			//the left panel with a fixed height of 36 px. this is because, the left panel
			//is floated to the left and the width cannot be set. if the control has no boarder-style, top and bottom
			//then the 2px will be missing.
			if (!this.IsExpanded)
			{
				leftPanel.Style.Add("height", "36px");
			}

			//the actual panel which has both the header and the description
			Panel leftInnerPanel = new Panel();
			leftInnerPanel.CssClass = "expander-left-inner-panel";

			//since the header and the icon are to be rendered, they are placed into a sub panel
			Panel leftInnerSubPanel = new Panel();
			leftInnerSubPanel.CssClass = "expander-left-inner-sub-panel";

			//the hyperlink for the expander
			_expanderHyperLink = new HyperLink();
			_expanderHyperLink.ID = "expanderLink";
			_expanderHyperLink.Style.Add("float", "left");
			if (this.IsExpanded)
			{
				_expanderHyperLink.CssClass = "dropbutton active";
			}
			else
			{
				_expanderHyperLink.CssClass = "dropbutton";
			}

			//this is done so that browsers which are not javascript-enabled
			//render hand cursor for the control
			_expanderHyperLink.NavigateUrl = "javascript:;";
			leftInnerSubPanel.Controls.Add(_expanderHyperLink);

			//the label containing the header
			Label headerLabel = new Label();
			headerLabel.CssClass = "expander-header";
			headerLabel.Text = this.Header;
			leftInnerSubPanel.Controls.Add(headerLabel);

			//the elements in the sub panel are added to the inner panel
			leftInnerPanel.Controls.Add(leftInnerSubPanel);
			//the description element is added to the inner panel
			leftInnerPanel.Controls.Add(this.ParseDescription());

			//the inner panel is embedded into the outer(left) pane;
			leftPanel.Controls.Add(leftInnerPanel);

			return leftPanel;
		}

		/// <summary>
		/// parses the right content into a Right panel
		/// </summary>
		private Panel CreateRightPanel()
		{
			//the right panel is the div which has the control's content
			Panel rightPanel = new Panel();
			rightPanel.ID = "RightPanel";
			rightPanel.CssClass = "expander-right-panel";
			//the comments for the height is the same reason as for the
			//left panel
			if (!this.IsExpanded)
			{
				rightPanel.Style.Add("height", "36px");
			}

			//this panel will contain the right content
			Panel rightContentPanel = new Panel();
			rightContentPanel.ID = "RightPanelContent";
			rightContentPanel.CssClass = "expander-right-panel-content";

			//if the control is initially rendered in expanded state, the right content
			//is visible than where the right content is invisible
			rightContentPanel.Visible = this.IsExpanded;

			//the content template is instantiated into the given param specified
			//the parameter that is passed is a template control
			if (RightContent != null)
			{
				Control rightControlContainer = new Control();
				RightContent.InstantiateIn(rightControlContainer);
				rightContentPanel.Controls.Add(rightControlContainer);
			}
			rightPanel.Controls.Add(rightContentPanel);

			return rightPanel;
		}

		/// <summary>
		/// The child tree is rebuilt from scratch on every render, so state changed on the children
		/// in earlier lifecycle stages is discarded; only the properties of this control count.
		/// </summary>
		public override void RenderControl(HtmlTextWriter writer)
		{
			this.Controls.Clear();

			//the top level panel for the control
			//the control's styles are there in the CSS file 
			Panel mainDiv = new Panel();
			// This fixed ID is unique within this naming container only, so several expanders on a
			// page do not collide.
			mainDiv.ID = "K2_Expander_Control_Main_Div";
			mainDiv.CssClass = "K2_Expander_Control_Main_Div expander-control";

			//left side panel which has the header and the description
			//contains the + or -
			mainDiv.Controls.Add(this.CreateLeftPanel());

			//right side panel which contains the actual content
			//the content is those which are set as the template
			mainDiv.Controls.Add(this.CreateRightPanel());

			//this is done to render the bottom-border for the control
			//if the property has been set
			Panel expanderSeperator = new Panel();
			expanderSeperator.CssClass = "expander-seperator";

			//the panels are added to the control's default panel
			this.Controls.Add(mainDiv);
			this.Controls.Add(expanderSeperator);

			base.RenderControl(writer);
		}

		//the client id is same as the id
		public override string ClientID
		{
			get
			{
				return this.ID;
			}
		}

		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.Div; }
		}
	}
}
