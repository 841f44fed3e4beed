/*
 * Builds a report grid as a standalone HTML fragment from hard-coded rows. ProcessRequest reads
 * the query string and writes script and stylesheet tags. It then builds a DataTable of repeated
 * fixed rows, configures a grid for it and writes the rendered grid straight into the response.
 * The type value picks one of four pairings of table builder, row filler and grid loader, and
 * pagenum sets how many rows are generated. The grid, page and control collection are held in
 * instance fields that ProcessRequest creates first and the Load methods then fill, so those
 * methods only work when called in that order within one request. Before the grid is written,
 * renderControl walks the grid's table view and strips leaf Button and HiddenField controls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
	/// <summary>
	/// An IHttpHandler that answers each request with a script preamble followed by one rendered
	/// grid, chosen by the type query value.
	/// </summary>
	[ClientAjaxHandlerAttribute("GridHandler.sdk")]
	internal class GridHandler : IHttpHandler
	{
		/// <summary>
		/// Created fresh at the start of every ProcessRequest call; the Load methods configure,
		/// bind and render this same instance.
		/// </summary>
		public RadGridInternal grid2;
		/// <summary>
		/// An in-memory Page that is never executed through the page lifecycle. It supplies
		/// ClientScript for resolving resource URLs and a parent for the form that holds the grid.
		/// </summary>
		public Page page1;
		/// <summary>
		/// Assigned by the three paged Load methods, wrapping the form built there; nothing in this
		/// class reads it afterwards.
		/// </summary>
		public ControlCollection controlcollection1;
		/// <summary>
		/// Returning false makes ASP.NET use a new handler instance per request, so the per-request
		/// fields above are never shared between concurrent requests.
		/// </summary>
		public bool IsReusable
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// Dispatches on the type query value, and the string comparisons are case-sensitive. A
		/// null type shows the workflow list, and "Activity" and "UserPerformance" show their own
		/// grids. Any other non-null value, including an empty string, falls through to the
		/// workflow filter grid.
		/// </summary>
		public void ProcessRequest(HttpContext context)
		{
			grid2 = new RadGridInternal();
			grid2.EnableEmbeddedScripts = false;
			string width = context.Request.QueryString["w"];
			string height = context.Request.QueryString["h"];
			// int.Parse throws when pagenum is missing or not an integer, so such a request fails
			// before anything is written to the response.
			int pagenumber = int.Parse(context.Request.QueryString["pagenum"]);
			string type = context.Request.QueryString["type"];
			// Must exist before LoadHeader runs, because LoadHeader resolves every resource URL
			// through page1.ClientScript.
			page1 = new Page();
			// Writes the script and stylesheet tags first, so they always precede the grid markup
			// in the response body.
			LoadHeader(context);
			DataTable table1 = this.CreateNewDataTable();
			if (type == null)
			{
				// The third argument false selects the seven-column workflow rows. pagenum=3, for
				// example, yields three identical rows.
				PopulateDataTable(table1, pagenumber, false);
				LoadMyWorkFlows(table1, width, pagenumber, context);
				return;
			}
			if (type == "Activity")
			{
				table1 = this.CreateNewDataTableActivity();
				// The fill loop runs pagenumber times, and zero or a negative value leaves the
				// table empty and the grid binds with no rows.
				PopulateDataTableActivity(table1, pagenumber);
				LoadActivitiesGird(table1, width, pagenumber, context);
				return;
			}
			if (type == "UserPerformance")
			{
				table1 = this.CreateNewDataTableUserPerformance();
				PopulateDataTableUserPerformance(table1, pagenumber);
				LoadUserPerformanceGird(table1, width, pagenumber, context);
				return;
			}
			// The fallback branch. The row count still comes from pagenum, but LoadWorkflowFilter
			// receives 5 as its page size. For example, pagenum=12 gives 12 rows shown 5 per page,
			// or three pages.
			table1 = this.CreateNewDataTableFilter();
			PopulateDataTable(table1, pagenumber, true);
			LoadWorkflowFilter(table1, width, 5, context);
		}
		/// <summary>
		/// Resolves nine embedded resource URLs keyed on this handler's runtime type, then emits
		/// them as raw tags. The variables are numbered differently from the emitted order, so
		/// check the Write calls when reordering.
		/// </summary>
		private void LoadHeader(HttpContext context)
		{
			ScriptReference script = new ScriptReference();
			ScriptReference script2 = new ScriptReference();
			ScriptReference script3 = new ScriptReference();
			ScriptReference script4 = new ScriptReference();
			ScriptReference script5 = new ScriptReference();
			ScriptReference script6 = new ScriptReference();
			ScriptReference script7 = new ScriptReference();
			ScriptReference script8 = new ScriptReference();
			ScriptReference script9 = new ScriptReference();
			// GetWebResourceUrl needs the exact manifest resource name, including namespace and
			// case, and a name that doesn't match an embedded resource yields a URL that the
			// browser cannot load.
			script.Path = this.page1.ClientScript.GetWebResourceUrl(base.GetType(), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.Telerik.Core.js");
			script2.Path = this.page1.ClientScript.GetWebResourceUrl(base.GetType(), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.Telerik.RadGridScripts.js");
			script3.Path = this.page1.ClientScript.GetWebResourceUrl(base.GetType(), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.Telerik.jQuery.js");
			script4.Path = this.page1.ClientScript.GetWebResourceUrl(base.GetType(), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.Telerik.jQueryPlugins.js");
			script5.Path = this.page1.ClientScript.GetWebResourceUrl(base.GetType(), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.Telerik.TouchScrollExtender.js");
			script6.Path = this.page1.ClientScript.GetWebResourceUrl(base.GetType(), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.Grid.css");
			script7.Path = this.page1.ClientScript.GetWebResourceUrl(base.GetType(), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.GridHandler.js");
			script8.Path = this.page1.ClientScript.GetWebResourceUrl(base.GetType(), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.Telerik.jquerymain.js");
			script9.Path = this.page1.ClientScript.GetWebResourceUrl(base.GetType(), "SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.Telerik.MicrosoftAjax.js");
            // Browsers run these tags in the order written, so this sequence decides which scripts
            // have already run when each later one executes.
            context.Response.Write("<script src=\"" + script9.Path + "\" type=\"text/javascript\"></script>");
            context.Response.Write("<script src=\"" + script.Path + "\" type=\"text/javascript\"></script>");
			context.Response.Write("<script src=\"" + script3.Path + "\" type=\"text/javascript\"></script>");
			context.Response.Write("<script src=\"" + script4.Path + "\" type=\"text/javascript\"></script>");
			context.Response.Write("<script src=\"" + script8.Path + "\" type=\"text/javascript\"></script>");
			context.Response.Write("<script src=\"" + script2.Path + "\" type=\"text/javascript\"></script>");
			context.Response.Write("<script src=\"" + script5.Path + "\" type=\"text/javascript\"></script>");
			context.Response.Write("<script src=\"" + script7.Path + "\" type=\"text/javascript\"></script>");
			// The stylesheet path is also held in a ScriptReference, which here only serves as a
			// holder for the resolved URL.
			context.Response.Write("<link rel=\"stylesheet\" href=\"" + script6.Path + "\" type=\"text/css\">");
		}
		public void VerifyRenderingInServerForm()
		{
		}
		/// <summary>
		/// Builds the filter grid. The pagenumber parameter is used only as PageSize, and
		/// ProcessRequest always passes 5 here.
		/// </summary>
		private void LoadWorkflowFilter(DataTable table1, string w, int pagenumber, HttpContext context)
		{
			this.grid2.ID = "mygrid";
			this.grid2.PagerStyle.Mode = GridPagerMode.NextPrev;
			this.grid2.Width = new Unit("100%");
			this.grid2.Height = new Unit("100%");
			this.grid2.EnableEmbeddedSkins = false;
			this.grid2.ShowStatusBar = true;
			this.grid2.EnableViewState = true;
			this.grid2.AutoGenerateColumns = false;
			// The later assignment wins, so this grid ends up with numeric page links rather than
			// next/previous.
			this.grid2.PagerStyle.Mode = GridPagerMode.NumericPages;
			this.grid2.AlternatingItemStyle.CssClass = "radgrid-altrowLayout";
			this.grid2.ItemStyle.CssClass = "radgrid-rowLayout";
			this.grid2.MasterTableView.CssClass = "radgrid-tableMain";
			this.grid2.SelectedItemStyle.CssClass = "radgrid-selectedItem";
			this.grid2.CssClass = "radgrid-tableMain";
			this.grid2.BorderStyle = BorderStyle.None;
			GridBoundColumn gridColumns = new GridBoundColumn();
			gridColumns.DataField = "ProcessName";
			gridColumns.HeaderText = "Workflow";
			gridColumns.ItemStyle.Width = new Unit("90%");
			gridColumns.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			GridBoundColumn gridColumns2 = new GridBoundColumn();
			gridColumns2.DataField = "Folder";
			gridColumns2.HeaderText = "Folder";
			// Hidden but still bound, so the Folder value stays in the bound item even though it
			// renders no visible cell.
			gridColumns2.Visible = false;
			GridTemplateColumn gridColumns3 = new GridTemplateColumn();
			// The check-box column comes from a template instead of a data field, so it takes no
			// DataField and is filled per row by the template.
			gridColumns3.ItemTemplate = new checkBoxOverViewTemplate("myworkflows");
			gridColumns3.HeaderStyle.CssClass = "radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			gridColumns3.ItemStyle.CssClass = "radgrid-checkbox";
			gridColumns3.HeaderText = "View Workflow";
			// Columns display in the order added here: workflow name, the hidden folder, then the
			// check-box column.
			this.grid2.Columns.Add(gridColumns);
			this.grid2.Columns.Add(gridColumns2);
			this.grid2.Columns.Add(gridColumns3);
			this.grid2.RegisterWithScriptManager = false;
			// With the 5 passed in by ProcessRequest, each page shows up to five of the generated
			// rows.
			this.grid2.PageSize = pagenumber;
			this.grid2.DataSource = table1;
			// Binding must follow the column setup and DataSource assignment, because the columns
			// are built from the grid's column collection at bind time.
			this.grid2.DataBind();
			// The grid is parented to a form, and the form to page1, before rendering, so the grid
			// renders inside a form that has a page.
			HtmlForm htmlForm = new HtmlForm();
			htmlForm.Controls.Add(grid2);
			htmlForm.Attributes.Add("runat", "server");
			page1.Controls.Add(htmlForm);
			// Strips leaf Button and HiddenField controls from the bound table view. This must run
			// before RenderControl, which then writes the grid markup to the response output.
			this.renderControl(this.grid2.MasterTableView, new HtmlTextWriter(context.Response.Output));
			grid2.RenderControl(new HtmlTextWriter(context.Response.Output));
		}
		/// <summary>
		/// Builds the workflow list grid at the width given by the w query value. new Unit(w)
		/// throws FormatException for text it cannot parse as a unit.
		/// </summary>
		private void LoadMyWorkFlows(DataTable table1, string w, int pagenumber, HttpContext context)
		{
			this.grid2.ID = "mygrid";
			this.grid2.PagerStyle.Mode = GridPagerMode.NextPrev;
			this.grid2.Width = new Unit(w);
			this.grid2.EnableEmbeddedSkins = false;
			this.grid2.ShowStatusBar = true;
			this.grid2.EnableViewState = false;
			this.grid2.AutoGenerateColumns = false;
			this.grid2.PagerStyle.Mode = GridPagerMode.NumericPages;
			// The pager template is built from the table view's ClientID as it stands at this
			// point, after the ID was set above.
			this.grid2.MasterTableView.PagerTemplate = new footPager("mypager", this.grid2.MasterTableView.ClientID, "test1", false, 0);
			this.grid2.AlternatingItemStyle.CssClass = "radgrid-altrowLayout";
			this.grid2.ItemStyle.CssClass = "radgrid-rowLayout";
			this.grid2.MasterTableView.CssClass = "radgrid-tableMain";
			this.grid2.SelectedItemStyle.CssClass = "radgrid-selectedItem";
			this.grid2.CssClass = "radgrid-tableMain test112";
			this.grid2.BorderStyle = BorderStyle.None;
			this.grid2.ShowStatusBar = true;
			this.grid2.EnableViewState = true;
			this.grid2.AutoGenerateColumns = false;
			// Several settings above are set twice. The last assignment wins, so the pager ends in
			// next/previous mode and view state ends enabled.
			this.grid2.PagerStyle.Mode = GridPagerMode.NextPrev;
			this.grid2.PagerStyle.CssClass = "radgrid-footer";
			GridBoundColumn gridColumns = new GridBoundColumn();
			gridColumns.DataField = "ProcName";
			gridColumns.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			gridColumns.HeaderText = "Workflow";
			GridBoundColumn gridColumns2 = new GridBoundColumn();
			gridColumns2.DataField = "Folio";
			gridColumns2.HeaderText = "Folio";
			gridColumns2.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			GridBoundColumn gridColumns3 = new GridBoundColumn();
			gridColumns3.DataField = "StartDate";
			gridColumns3.HeaderText = "Start Date";
			gridColumns3.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			GridBoundColumn gridColumns4 = new GridBoundColumn();
			gridColumns4.DataField = "Status";
			gridColumns4.HeaderText = "Status";
			gridColumns4.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			GridBoundColumn gridColumns5 = new GridBoundColumn();
			gridColumns5.DataField = "ActName";
			gridColumns5.HeaderText = "Current Activity";
			gridColumns5.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			GridBoundColumn gridColumns6 = new GridBoundColumn();
			gridColumns6.DataField = "Duration";
			gridColumns6.HeaderText = "Duration";
			gridColumns6.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			GridBoundColumn gridColumns7 = new GridBoundColumn();
			gridColumns7.DataField = "Priority";
			gridColumns7.HeaderText = "Priority";
			gridColumns7.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			GridTemplateColumn gridColumns8 = new GridTemplateColumn();
			gridColumns8.ItemTemplate = new viewFlowLinkTemplate("mygrid", "mygrid");
			gridColumns8.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			gridColumns8.HeaderText = "View Workflow";
			// Display order follows these Add calls: Folio, Duration, Current Activity, Start
			// Date, Status, Priority. Each DataField must match a column name in
			// CreateNewDataTable exactly.
			this.grid2.Columns.Add(gridColumns2);
			this.grid2.Columns.Add(gridColumns6);
			this.grid2.Columns.Add(gridColumns5);
			this.grid2.Columns.Add(gridColumns3);
			this.grid2.Columns.Add(gridColumns4);
			this.grid2.Columns.Add(gridColumns7);
			this.grid2.RegisterWithScriptManager = false;
			// One row per page, so the page count equals the row count. For example, pagenum=4
			// gives four pages.
			this.grid2.PageSize = 1;
			this.grid2.DataSource = table1;
			this.grid2.DataBind();
			HtmlForm htmlForm = new HtmlForm();
			htmlForm.Controls.Add(grid2);
			htmlForm.Attributes.Add("runat", "server");
			page1.Controls.Add(htmlForm);
			new Button();
			// Page.Items is keyed by type, and adding a second entry under the same key would
			// throw. This runs once per request on a fresh page, so it is added only once.
			page1.Items.Add(typeof(HtmlForm), htmlForm);
			htmlForm.Controls.Add(grid2);
			this.controlcollection1 = new ControlCollection(htmlForm);
			// This second pager is given new GUID strings for its identifiers, so they differ on
			// every request.
			footPager pager = new footPager(Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), "test1", false, 0);
			// The extra pager goes into the table view only when more than one row, and so more
			// than one page, exists. With pagenum of 0 or 1 the table renders without it.
			if (pagenumber > 1)
			{
				pager.InstantiateIn(this.grid2.MasterTableView);
			}
			this.renderControl(this.grid2.MasterTableView, new HtmlTextWriter(context.Response.Output));
			grid2.RenderControl(new HtmlTextWriter(context.Response.Output));
		}
		/// <summary>
		/// Follows the same build, bind and render sequence as LoadMyWorkFlows, but with activity
		/// columns bound to the CreateNewDataTableActivity schema.
		/// </summary>
		private void LoadActivitiesGird(DataTable table1, string w, int pagenumber, HttpContext context)
		{
			this.grid2.ID = "mygrid";
			this.grid2.PagerStyle.Mode = GridPagerMode.NextPrev;
			this.grid2.Width = new Unit(w);
			this.grid2.EnableEmbeddedSkins = false;
			this.grid2.ShowStatusBar = true;
			this.grid2.EnableViewState = false;
			this.grid2.AutoGenerateColumns = false;
			this.grid2.PagerStyle.Mode = GridPagerMode.NumericPages;
			this.grid2.MasterTableView.PagerTemplate = new footPager("mypager", this.grid2.MasterTableView.ClientID, "test1", false, 0);
			this.grid2.AlternatingItemStyle.CssClass = "radgrid-altrowLayout";
			this.grid2.ItemStyle.CssClass = "radgrid-rowLayout";
			this.grid2.MasterTableView.CssClass = "radgrid-tableMain";
			this.grid2.SelectedItemStyle.CssClass = "radgrid-selectedItem";
			this.grid2.CssClass = "radgrid-tableMain test112";
			this.grid2.BorderStyle = BorderStyle.None;
			this.grid2.ShowStatusBar = true;
			this.grid2.EnableViewState = true;
			this.grid2.AutoGenerateColumns = false;
			this.grid2.PagerStyle.Mode = GridPagerMode.NextPrev;
			this.grid2.PagerStyle.CssClass = "radgrid-footer";
			GridBoundColumn gridColumns = new GridBoundColumn();
			gridColumns.DataField = "ActivityName";
			gridColumns.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			gridColumns.HeaderText = "Activity Name";
			GridBoundColumn gridColumns2 = new GridBoundColumn();
			gridColumns2.DataField = "Folio";
			gridColumns2.HeaderText = "Folio";
			gridColumns2.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			GridBoundColumn gridColumns3 = new GridBoundColumn();
			gridColumns3.DataField = "DateAssigned";
			gridColumns3.HeaderText = "Date Assigned";
			gridColumns3.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			GridBoundColumn gridColumns4 = new GridBoundColumn();
			gridColumns4.DataField = "Status";
			gridColumns4.HeaderText = "Status";
			gridColumns4.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			GridBoundColumn gridColumns5 = new GridBoundColumn();
			gridColumns5.DataField = "DateCompleted";
			gridColumns5.HeaderText = "Date Completed";
			gridColumns5.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			GridBoundColumn gridColumns6 = new GridBoundColumn();
			gridColumns6.DataField = "Duration";
			gridColumns6.HeaderText = "Duration";
			gridColumns6.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			GridBoundColumn gridColumns7 = new GridBoundColumn();
			gridColumns7.DataField = "Priority";
			gridColumns7.HeaderText = "Priority";
			gridColumns7.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			GridTemplateColumn gridColumns8 = new GridTemplateColumn();
			gridColumns8.ItemTemplate = new viewFlowLinkTemplate("mygrid", "mygrid");
			gridColumns8.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			gridColumns8.HeaderText = "View Workflow";
			// Display order: Activity Name, Duration, Date Assigned, Date Completed, Priority,
			// Status.
			this.grid2.Columns.Add(gridColumns);
			this.grid2.Columns.Add(gridColumns6);
			this.grid2.Columns.Add(gridColumns3);
			this.grid2.Columns.Add(gridColumns5);
			this.grid2.Columns.Add(gridColumns7);
			this.grid2.Columns.Add(gridColumns4);
			this.grid2.RegisterWithScriptManager = false;
			// One activity row per page, and the extra pager below is attached only when
			// pagenumber is above 1.
			this.grid2.PageSize = 1;
			this.grid2.DataSource = table1;
			this.grid2.DataBind();
			HtmlForm htmlForm = new HtmlForm();
			htmlForm.Controls.Add(grid2);
			htmlForm.Attributes.Add("runat", "server");
			page1.Controls.Add(htmlForm);
			new Button();
			page1.Items.Add(typeof(HtmlForm), htmlForm);
			htmlForm.Controls.Add(grid2);
			this.controlcollection1 = new ControlCollection(htmlForm);
			footPager pager = new footPager(Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), "test1", false, 0);
			if (pagenumber > 1)
			{
				pager.InstantiateIn(this.grid2.MasterTableView);
			}
			this.renderControl(this.grid2.MasterTableView, new HtmlTextWriter(context.Response.Output));
			grid2.RenderControl(new HtmlTextWriter(context.Response.Output));
		}
		/// <summary>
		/// Follows the same build, bind and render sequence as LoadMyWorkFlows, but with user
		/// performance columns and no template column.
		/// </summary>
		private void LoadUserPerformanceGird(DataTable table1, string w, int pagenumber, HttpContext context)
		{
			this.grid2.ID = "mygrid";
			this.grid2.PagerStyle.Mode = GridPagerMode.NextPrev;
			this.grid2.Width = new Unit(w);
			this.grid2.EnableEmbeddedSkins = false;
			this.grid2.ShowStatusBar = true;
			this.grid2.EnableViewState = false;
			this.grid2.AutoGenerateColumns = false;
			this.grid2.PagerStyle.Mode = GridPagerMode.NumericPages;
			this.grid2.MasterTableView.PagerTemplate = new footPager("mypager", this.grid2.MasterTableView.ClientID, "test1", false, 0);
			this.grid2.AlternatingItemStyle.CssClass = "radgrid-altrowLayout";
			this.grid2.ItemStyle.CssClass = "radgrid-rowLayout";
			this.grid2.MasterTableView.CssClass = "radgrid-tableMain";
			this.grid2.SelectedItemStyle.CssClass = "radgrid-selectedItem";
			this.grid2.CssClass = "radgrid-tableMain test112";
			this.grid2.BorderStyle = BorderStyle.None;
			this.grid2.ShowStatusBar = true;
			this.grid2.EnableViewState = true;
			this.grid2.AutoGenerateColumns = false;
			this.grid2.PagerStyle.Mode = GridPagerMode.NextPrev;
			this.grid2.PagerStyle.CssClass = "radgrid-footer";
			GridBoundColumn gridColumns = new GridBoundColumn();
			// The DataField values include the literal "aid." prefix, because that prefix is part
			// of the DataTable column names from CreateNewDataTableUserPerformance. Renaming
			// either side alone breaks the binding.
			gridColumns.DataField = "aid.Destination";
			gridColumns.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			gridColumns.HeaderText = "User";
			GridBoundColumn gridColumns2 = new GridBoundColumn();
			gridColumns2.DataField = "aid.final_action";
			gridColumns2.HeaderText = "Action";
			gridColumns2.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			GridBoundColumn gridColumns3 = new GridBoundColumn();
			gridColumns3.DataField = "aid.StartDate";
			gridColumns3.HeaderText = "Date Assigned";
			gridColumns3.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			GridBoundColumn gridColumns4 = new GridBoundColumn();
			gridColumns4.DataField = "aid.Status";
			gridColumns4.HeaderText = "Status";
			gridColumns4.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			GridBoundColumn gridColumns5 = new GridBoundColumn();
			gridColumns5.DataField = "aid.FinishDate";
			gridColumns5.HeaderText = "Date Completed";
			gridColumns5.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			GridBoundColumn gridColumns6 = new GridBoundColumn();
			gridColumns6.DataField = "aid.Duration";
			gridColumns6.HeaderText = "Duration";
			gridColumns6.HeaderStyle.CssClass = " radgrid-gridheader radgrid-grid-column-header-cell radgrid-grid-column-headers-wrapper radgrid-grid-column-header-cell-wrapper theme-entry radgrid-grid radgrid-grid-column-header-text";
			// Display order: User, Duration, Date Assigned, Date Completed, Action, Status.
			this.grid2.Columns.Add(gridColumns);
			this.grid2.Columns.Add(gridColumns6);
			this.grid2.Columns.Add(gridColumns3);
			this.grid2.Columns.Add(gridColumns5);
			this.grid2.Columns.Add(gridColumns2);
			this.grid2.Columns.Add(gridColumns4);
			this.grid2.RegisterWithScriptManager = false;
			this.grid2.PageSize = 1;
			this.grid2.DataSource = table1;
			this.grid2.DataBind();
			HtmlForm htmlForm = new HtmlForm();
			htmlForm.Controls.Add(grid2);
			htmlForm.Attributes.Add("runat", "server");
			page1.Controls.Add(htmlForm);
			new Button();
			page1.Items.Add(typeof(HtmlForm), htmlForm);
			htmlForm.Controls.Add(grid2);
			this.controlcollection1 = new ControlCollection(htmlForm);
			footPager pager = new footPager(Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), "test1", false, 0);
			if (pagenumber > 1)
			{
				pager.InstantiateIn(this.grid2.MasterTableView);
			}
			this.renderControl(this.grid2.MasterTableView, new HtmlTextWriter(context.Response.Output));
			grid2.RenderControl(new HtmlTextWriter(context.Response.Output));
		}
		/// <summary>
		/// Column names here are the DataField keys used by LoadMyWorkFlows and the workflow branch
		/// of PopulateDataTable. Columns added by name alone are string-typed, so every value is
		/// stored as text.
		/// </summary>
		public DataTable CreateNewDataTable()
		{
			return new DataTable
			{
				Columns = 
				{

					"ProcName",
					"Folio",
					"StartDate",
					"Status",
					"ActName",
					"Duration",
					"Priority"
				}
			};
		}
		/// <summary>
		/// Schema for the Activity grid; the names must match the DataField values in
		/// LoadActivitiesGird and the keys in PopulateDataTableActivity.
		/// </summary>
		public DataTable CreateNewDataTableActivity()
		{
			return new DataTable
			{
				Columns = 
				{

					"ActivityName",
					"Duration",
					"DateAssigned",
					"DateCompleted",
					"Priority",
					"Status"
				}
			};
		}
		/// <summary>
		/// Schema for the UserPerformance grid. The dotted names are ordinary column names in a
		/// DataTable and are matched as whole strings.
		/// </summary>
		public DataTable CreateNewDataTableUserPerformance()
		{
			return new DataTable
			{
				Columns = 
				{

					"aid.Destination",
					"aid.Duration",
					"aid.StartDate",
					"aid.FinishDate",
					"aid.final_action",
					"aid.Status"
				}
			};
		}
		/// <summary>
		/// Two-column schema for the filter grid, matching the ProcessName and Folder fields bound
		/// in LoadWorkflowFilter.
		/// </summary>
		public DataTable CreateNewDataTableFilter()
		{
			return new DataTable
			{
				Columns = 
				{

					"ProcessName",
					"Folder"
				}
			};
		}
		/// <summary>
		/// The pagenumber argument is the number of rows to add, not a page index. forFilter picks
		/// the two-column filter layout or the seven-column workflow layout, and the layout must
		/// match the schema the table was created with.
		/// </summary>
		public void PopulateDataTable(DataTable dt, int pagenumber, bool forFilter)
		{
			if (forFilter)
			{
				// Every filter row is identical, so pagenumber=3 adds three Workflow1/Folder1
				// rows.
				for (int i = 0; i < pagenumber; i++)
				{
					DataRow row = dt.NewRow();
					row["ProcessName"] = "Workflow1";
					row["Folder"] = "Folder1";
					dt.Rows.Add(row);
				}
				return;
			}
			// Indexing a row by a column name the table lacks throws, so calling this with false
			// on a filter-schema table fails on the first row.
			for (int i = 0; i < pagenumber; i++)
			{
				DataRow row = dt.NewRow();
				row["ProcName"] = "Workflow1";
				row["Folio"] = "Folio";
				// The date is one month before today. When the earlier month is shorter, AddMonths
				// keeps the date valid by using that month's last day. It is stored as text
				// because the column is string-typed.
				row["StartDate"] = System.DateTime.Today.AddMonths(-1);
				row["Status"] = "Active";
				row["ActName"] = "Activity1";
				row["Duration"] = "01:25:50";
				row["Priority"] = "Medium";
				dt.Rows.Add(row);
			}
		}
		/// <summary>
		/// Adds pagenumber identical activity rows; the loop leaves the table empty for zero or
		/// negative input.
		/// </summary>
		public void PopulateDataTableActivity(DataTable dt, int pagenumber)
		{
			for (int i = 0; i < pagenumber; i++)
			{
				DataRow row = dt.NewRow();
				row["ActivityName"] = "Activity";
				// Assigned one month before today and completed today, so every generated row
				// spans the same interval.
				row["DateAssigned"] = System.DateTime.Today.AddMonths(-1);
				row["Status"] = "Active";
				row["DateCompleted"] = System.DateTime.Today;
				row["Duration"] = "01:25:50";
				row["Priority"] = "Medium";
				dt.Rows.Add(row);
			}
		}
		/// <summary>
		/// Adds pagenumber identical user performance rows keyed by the dotted column names.
		/// </summary>
		public void PopulateDataTableUserPerformance(DataTable dt, int pagenumber)
		{
			for (int i = 0; i < pagenumber; i++)
			{
				DataRow row = dt.NewRow();
				row["aid.Destination"] = "User";
				row["aid.Duration"] = "30:30";
				// Start is two days before today and finish is today.
				row["aid.StartDate"] = System.DateTime.Today.AddDays(-2.0);
				row["aid.FinishDate"] = System.DateTime.Today;
				row["aid.final_action"] = "Approved";
				row["aid.Status"] = "Complete";
				dt.Rows.Add(row);
			}
		}
        /// <summary>
        /// Walks a control tree depth-first and removes every leaf control whose runtime type name
        /// is exactly "Button" or "HiddenField". Controls that have children are never removed
        /// themselves; only their subtrees are searched. The writer is only passed down to
        /// recursive calls, and nothing is written to it here.
        /// </summary>
        public void renderControl(Control control, HtmlTextWriter writer)
        {
            // The children are copied into an array before the loop, because removing from
            // control.Controls while enumerating that collection directly would invalidate the
            // enumerator.
            Control[] children = new Control[control.Controls.Count];
            control.Controls.CopyTo(children, 0);
            foreach (Control c in children)
            {
                // A control with children is descended into. Only childless controls reach the
                // type checks below.
                if (c.Controls.Count > 0)
                {
                    this.renderControl(c, writer);
                }
                else
                {
                    // The match uses the simple type name only. Any type called Button, whatever
                    // its namespace, is removed, while a subclass with a different name is kept.
                    if (c.GetType().Name == "Button")
                    {
                        global::System.Web.UI.WebControls.Button d = new global::System.Web.UI.WebControls.Button();
                        d.EnableViewState = false;
                        d.Page = null;
                        control.Controls.Remove(c);
                    }
                    // Also a leaf check, separate from the Button check. Both checks run against
                    // the same control, and a control matches at most one of the two names.
                    if (c.GetType().Name == "HiddenField") 
                    {
                        var hiddenfield = new HiddenField();
                        hiddenfield.EnableViewState = false;
                        hiddenfield.Page = null;
                        control.Controls.Remove(c);
                    } 
                }
            }
        }
    }
}
