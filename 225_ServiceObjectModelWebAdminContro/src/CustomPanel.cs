using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Collections.Specialized;
using System.Text;

namespace ServiceObjectModelWebAdminControls
{
	/// <summary>
	/// Collapsible panel with a title bar and a client-side toggle button.
	/// </summary>
	[ToolboxData("<{0}:CustomPanel runat=server Expandable='true' Width='200px'></{0}:CustomPanel>")
	]
	public class CustomPanel: Panel, IPostBackDataHandler
	{
		protected LiteralControl ToggleButton;

		/// <summary>
		/// This constructor initializes the properties.
		/// </summary>
		public CustomPanel()
		{
			//Initialize the properties
			Expandable = true;
			RenderInBox = false;
			Title = "Panel";
			Font.Name = "verdana";
			Font.Size = FontUnit.Point(10);
			Margin = 2;
			Closed = false;
			ToggleButton = null;
			CaptionDithered = true;
			RightToLeft = false;
			ForeColor = Color.DarkBlue;
			BorderColor = Color.DodgerBlue;
			// This copies the colour value at construction time. Later changes to BorderColor do
			// not update ClickButtonColor.
			ClickButtonColor = BorderColor;
		}

		#region IPostbackDataHandler members
		/// <summary>
		/// Loads the savedestate
		/// </summary>
		public virtual bool LoadPostData(string postDataKey,
			NameValueCollection postCollection) 
		{

			bool oldValue  = Closed;
			// The hidden field holds Closed.ToString(), which is "True" or "False", so
			// Convert.ToBoolean parses it. A missing key gives null, which converts to false
			// (open).
			bool newValue  = Convert.ToBoolean(postCollection[postDataKey]);

			// Returns true only when the posted state differs from the view state value.
			// RaisePostDataChangedEvent is empty, so no change event is raised.
			if (!oldValue.Equals(newValue)) {
				Closed = newValue;
				return true;
			}
			return false;
		}

		public virtual void RaisePostDataChangedEvent() {}

		/// <summary>
		/// Decides upon expandability and box-rendering of the panel
		/// </summary>
		/// <param name="e">EventArgs</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			bool isCapable = false;
			HttpBrowserCapabilities headerCaps    = Page.Request.Browser;

			// Only a browser name containing "IE" with a major version above 4 keeps the
			// collapsible rendering. Any other browser falls back to the boxed layout.
			if (((headerCaps.Browser.ToUpper().IndexOf("IE") > -1)) &&
				(headerCaps.MajorVersion > 4)) 
			{
				isCapable = true;
			} 

			if (!isCapable) 
			{
				// This runs on every load, so Expandable and RenderInBox are overwritten in view
				// state for non-IE browsers, whatever the page set.
				Expandable = false;
				RenderInBox = true;
			}
		}

		/// <summary>
		/// The hiddenfield name generated at runtime, used for passing state between roundtrips.
		/// </summary>
		private string HiddenFieldName 
		{
			get {return this.ID;}
		}
		#endregion IPostbackDataHandler members

		#region Properties and scripting

		/// <summary>
		/// Am I expandable or not?
		/// </summary>
		public bool Expandable 
		{
			get {
				// Convert.ToBoolean returns false for a missing (null) entry. The same holds for
				// the other flag properties below.
				return Convert.ToBoolean(ViewState["Expandable"]);
			}
			set {
				ViewState["Expandable"] = value;
			}
		}
		/// <summary>
		/// Wether to render contents in a box, meaning the contents are
		/// in a division that is border shaded and have no title.
		/// </summary>
		public bool RenderInBox 
		{
			get {
				return Convert.ToBoolean(ViewState["RenderInBox"]);
			}
			set {
				ViewState["RenderInBox"] = value;
			}
		}
		/// <summary>
		/// Whether the panel content is hidden.
		/// </summary>
		public bool Closed 
		{
			get {
				return Convert.ToBoolean(ViewState["Closed"]);
			}
			set {
				ViewState["Closed"] = value;
			}
		}
		/// <summary>
		/// The title text
		/// </summary>
		public string Title 
		{
			get {
				return Convert.ToString(ViewState["Title"]);
			}
			set {
				ViewState["Title"] = value;
			}
		}
		/// <summary>
		/// margins for the whole control. Default is 2
		/// </summary>
		public int Margin 
		{
			get {
				return Convert.ToInt32(ViewState["Margin"]);
			}
			set {
				ViewState["Margin"] = value;
			}
		}
		/// <summary>
		/// Draw titlebar with dithering - ie, make it shaded.
		/// </summary>
		public bool CaptionDithered 
		{
			get {
				return Convert.ToBoolean(ViewState["CaptionDithered"]);
			}
			set {
				ViewState["CaptionDithered"] = value;
			}
		}
		/// <summary>
		/// Use right-to-left script rendering of titlebar
		/// </summary>
		public bool RightToLeft 
		{
			get {
				return Convert.ToBoolean(ViewState["RightToLeft"]);
			}
			set {
				ViewState["RightToLeft"] = value;
			}
		}
		/// <summary>
		/// Color of the clickable collapse/expand-button
		/// </summary>
		public Color ClickButtonColor 
		{
			get {
				// A direct cast is used, so the view state entry must hold a Color. The
				// constructor seeds it from BorderColor.
				return (Color) (ViewState["ClickButtonColor"]);
			}
			set {
				ViewState["ClickButtonColor"] = value;
			}
		}
		#endregion Properties
		
		/// <summary>
		/// Renders the control. Renders client script for hide/show.
		/// </summary>
		/// <param name="output">The target writer</param>
		protected override void Render(HtmlTextWriter output)
		{
			if (!Expandable) {
				//handle rendering in box
				if (!RenderInBox) {
					base.Render (output);
				} else {
					RenderContentsInBox(output);
				}
				return;
			}
			//div for margins
			Style["margin"] = Margin.ToString();
			//div for on/off
			Style["display"] = (Closed)?"none":"";
			//store uniqueID
			string theUniqueID = UniqueID;

			//generate ID for the outer div for javascripting purposes
			//you can't script the panel since it does not render div:s for itself
			ID = UniqueID + "_theDiv";

			//Save width for later use, then set width to full
			Unit theWidth = Width;
			// The panel is rendered at 100% so that it fills the table cell. The saved width is
			// restored below, before BuildControlTree copies Width onto the outer table.
			Width = Unit.Percentage(100);

			//register hidden field on the page to set state and for javascript piggybacking
			Page.RegisterHiddenField(theUniqueID, Closed.ToString());

			//Create a StringWriter which will be used in a second pass
			//trickery to get the entire contents of the panel, including
			//its borders and style through the PanelTableBuilding method
			//which will supply the panels contents with decorations.
			StringWriter sw = new StringWriter();
			// The base panel is rendered into a string first, so its markup can be placed as raw
			// text inside the content cell of the wrapping table.
			HtmlTextWriter tw = new HtmlTextWriter(sw);

			//Render the panel to our writer, get it into variable using sw.ToString()
			//then draw the pseudo-XML-control output to the provided writer.
			base.Render (tw);
			string theRenderedControl = sw.ToString();

			//reset width
			Width = theWidth;
			//create and render the control tree for handling on/off
			//and title-caption. This means drawing contents INTO a Table.
			BuildControlTree(output, theUniqueID, theRenderedControl);
		}

		/// <summary>
		/// OnPreRender event, builds content tree needed.
		/// </summary>
		/// <param name="e">EventArgs</param>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);
			//create control content and event-handling for the 
			//collapse-expand-button
			if (Expandable) 
			{
				// ToggleButton stays null when the panel is not expandable, and BuildControlTree
				// then leaves the toggle cell empty.
				ToggleButton = CreateClientButton();
			}
		}

		/// <summary>
		/// Draws the panel as a table in HTML4/DHTML
		/// </summary>
		/// <param name="output">the target writer</param>
		/// <param name="id">uniqueID of this, used for prefixing</param>
		/// <param name="panelOutput">a rendered DHTML-control, including borders, styles etc.</param>
		private void BuildControlTree(HtmlTextWriter output, string id, string panelOutput) 
		{
			//Create Table and draw it as a sort of container for title-row and content
			Table	PanelTable = new Table();
			PanelTable.ID = id + "_thePanel";
			PanelTable.CellPadding = 0;
			PanelTable.CellSpacing = 0;
			PanelTable.BorderColor = BorderColor;
			PanelTable.BorderStyle = BorderStyle.Outset;
			PanelTable.BorderWidth = Unit.Pixel(1);
			PanelTable.ForeColor = ForeColor;
			PanelTable.Font.Name = Font.Name;
			PanelTable.Font.Size = Font.Size;
			PanelTable.Width = Width;
			//set titlebar to dither.
			if (CaptionDithered) {
				// {0} and {1} are swapped between the two calls below, so RightToLeft reverses the
				// gradient direction. For example, the default DodgerBlue border gives a start of
				// white and an end of DodgerBlue when RightToLeft is set.
				string theDithered = "progid:DXImageTransform.Microsoft.Gradient(gradienttype=1,startColorstr='{1}',endColorstr='{0}'";
				if (RightToLeft)
				{
					PanelTable.Style["filter"] = string.Format( theDithered, Color.White.Name, BorderColor.Name);
				} else {
					PanelTable.Style["filter"] = string.Format( theDithered, BorderColor.Name, Color.White.Name);
				}
			}
			

			//caption row (title and toggle-button)
			TableRow PanelContentTitle = new TableRow();
			//no coloring for captions that are dithered
			if (!CaptionDithered) 
			{
				// A dithered caption gets its colour from the table's filter, so a solid back
				// colour is only set when dithering is off.
				PanelContentTitle.BackColor = PanelTable.BorderColor;
			}
			TableCell PanelTitle = new TableCell();
			PanelTitle.Text = String.Format("<b>&nbsp;{0}</b>",Title);
			PanelContentTitle.Cells.Add(PanelTitle);
			TableCell PanelToggle = new TableCell();
			PanelToggle.HorizontalAlign = HorizontalAlign.Right;
			LiteralControl theButton = ToggleButton;
			if (theButton!=null) {
				PanelToggle.Controls.Add(theButton);
			}
			PanelContentTitle.Cells.Add(PanelToggle);
			PanelTable.Rows.Add(PanelContentTitle);
			//panel content, the previously rendered HTML
			TableRow PanelContent = new TableRow();
			TableCell PanelContentCell = new TableCell();
			PanelContentCell.BackColor = Color.FromArgb(197,210,240);
			PanelContentCell.ColumnSpan = 2;
			// Text is written as-is, so the pre-rendered HTML is emitted without encoding. Title
			// is likewise formatted into raw markup.
			PanelContentCell.Text = panelOutput;
			PanelContent.Cells.Add(PanelContentCell);
			PanelTable.Rows.Add( PanelContent);
			//render it
			PanelTable.RenderControl(output);
		}

		/// <summary>
		/// Create a ControlButton containing focused JavaScript in the Click-Event
		/// Allows full persistence, also the ability to affect the panel without a roundtrip.
		/// </summary>
		/// <returns>The Usercontrol LiteralControl</returns>
		private LiteralControl CreateClientButton() 
		{

			//generate js-function names
			string theClickFunctionName = "Toggle" + this.UniqueID;
			string theFunctionName = "__TogglePanel" + this.UniqueID;
			//generate clickable html
			LiteralControl theButton = new LiteralControl(
				String.Format("<a href='javascript:{0}()'><img src=icons/collapse.gif border=0></a>&nbsp;",
				theClickFunctionName, ClickButtonColor.Name));
			//helpers
			string theHiddenFormItem = "closed_" + UniqueID;
			string theContentId = UniqueID + "_theDiv";
			string theFormName = "Form1" ;
			foreach (Control c in Page.Controls)
			{
				if (c is HtmlForm)
				{
					theFormName = c.ID;
				}
			}
			//generate script for the panel-button
			StringBuilder scriptBuilder = new StringBuilder("<script language=Javascript>\n");
			scriptBuilder.Append("function ");
			scriptBuilder.Append(theClickFunctionName);
			scriptBuilder.Append("() {\n");
			// The script reads and writes the hidden field registered in Render under UniqueID.
			// The form is looked up by the last HtmlForm among the page's top-level controls, or
			// "Form1" if none is found.
			string theHiddenClosedStatus = "document.forms[\"" + theFormName + "\"][\"" + this.UniqueID + "\"].value";
			scriptBuilder.Append("var " + theHiddenFormItem + " = " + theHiddenClosedStatus + ";");
			scriptBuilder.Append("if (" + theHiddenFormItem + ".toLowerCase()==\"true\") {\n");
			scriptBuilder.Append(theContentId);
			scriptBuilder.Append(".style[\"display\"] = \"\";");
			scriptBuilder.Append(theHiddenClosedStatus + "=false;}");
			scriptBuilder.Append("\nelse {\n");
			scriptBuilder.Append(theContentId);
			scriptBuilder.Append(".style[\"display\"] = \"none\"; " + theHiddenClosedStatus + "=true;}");
			scriptBuilder.Append("\n}\n<");
			// The closing script tag is appended in pieces, so the literal text "</script>" never
			// appears whole in the built string.
			scriptBuilder.Append("/"); //hackfix for .NET
			scriptBuilder.Append("script>");
			
			//register the (not so) hidden hide/show control when the button is clicked.
			if (!this.Page.IsClientScriptBlockRegistered(theFunctionName))
				Page.RegisterClientScriptBlock(theFunctionName,  scriptBuilder.ToString()); 

			return theButton;
		}

		/// <summary>
		/// renders the control contents in a box instead, when the panel is not expandable
		/// </summary>
		/// <param name="output">the target writer</param>
		private void RenderContentsInBox(HtmlTextWriter output)
		{
			// The side borders use BackColor while the top and bottom use BorderColor at 3px,
			// which gives the shaded-box look.
			Style["border-left"] = string.Format("{0} solid {1}", BorderWidth, BackColor.Name);
			Style["border-right"] = string.Format("{0} solid {1}", BorderWidth, BackColor.Name);
			Style["border-top"] = string.Format("3px solid {0}", BorderColor.Name);
			Style["border-bottom"] = string.Format( "3px solid {0}", BorderColor.Name);
			// Margin is written as a bare number with no unit, here and in Render.
			Style["padding"] = Convert.ToString(Margin);	
			base.Render(output);
		}
	}
}
