/*
 * Handles AJAX requests from a workflow management page by reading posted form fields, querying
 * the workflow management API and writing HTML or XML fragments straight into the response.
 * Process rights for a set of users and groups are fetched, padded with blank rows for names the
 * server does not know, and rendered as a grid. Worklist items are searched and listed, expanded
 * into their users, or released. Posted lists are separator-joined strings whose last element is
 * always skipped, so each list must end with a separator. The GenerateDataSet overloads turn a
 * DataTable into rendered DataGrid markup for these handlers, and the worklist table builder and
 * row adder must agree on column order.
 */
#region Using

using System;
using System.Data;
using System.Linq;
using SourceCode.Workflow.Management;
using PluginLibrary = SourceCode.Management.Plugins;

#endregion

public partial class Management_Plugins_K2Server_Pages_PageAJAX : System.Web.UI.Page
{
   #region Private Methods

   /// <summary>
   /// Writes a process-rights grid for the users and groups posted in UserList against process set
   /// ProcSetId, or an empty body when the list has no separator. Server-held rights for all listed
   /// names are fetched in one filtered call. Any name the server does not return gets a row with
   /// every right set to false, so the grid shows every submitted entry.
   /// </summary>
   private void GetInitialUserGroupPermissions()
   {
      // Reset to false at the end of each pass, so one found name cannot mark the next name as
      // found.
      bool userFound = false;
      //Process Folder not used but retrived, as it is intended to use in future.
      string proc_Folder = this.Request.Form["ProcessFolder"];
      string proc_Name = this.Request.Form["ProcessName"];
      string serverName = this.Request.Form["ServerName"];
      string serverPort = this.Request.Form["ServerPort"];
      string connString = this.Request.Form["ConnString"];
      // Parsed before the try block, so a missing or non-numeric ProcSetId throws straight from
      // int.Parse without the rewrap done in the catch below.
      int procSetId = int.Parse(this.Request.Form["ProcSetId"]);

      try
      {
         // Starts from the empty rights table, so the merged server rows and the default rows
         // added below share one column layout.
         DataTable dt = SourceCode.WorkSpace.Web.BOL.ProcessRightsAccess.GenerateProcessRightsDataTable();

         string req = Request.Form.ToString();
         // ToString on a missing UserList field throws NullReferenceException; otherwise the
         // posted text is passed through urlDecode.
         string userGrpList = urlDecode(Request.Form["UserList"].ToString());
         // The word "ampersand" is turned back into '&' after decoding, so any name that really
         // contains that word is altered as well.
         userGrpList = userGrpList.Replace("ampersand", "&");

         // Entries are separated by '☺' and each entry is "name;type". For example,
         // "a;User☺b;Group☺" splits into "a;User", "b;Group" and "", and both loops below stop
         // before the empty last element.
         string[] usersGroups = userGrpList.Split('☺');

         // An upper bound of at least 1 means two or more elements, that is, at least one
         // separator; otherwise nothing is fetched and an empty body is written.
         if (usersGroups.GetUpperBound(0) >= 1)
         {
            // The connection uses the page's hostServerName and hostServerPort, not the posted
            // ServerName and ServerPort. It is disposed at the end of this block, before the rows
            // are checked locally.
            using (SourceCode.WorkSpace.Web.BOL.WorkflowManagement WfMgtAPI = new SourceCode.WorkSpace.Web.BOL.WorkflowManagement(hostServerName, hostServerPort))
            {
               SourceCode.WorkSpace.Web.Filtering.CriteriaFilter filter = new SourceCode.WorkSpace.Web.Filtering.CriteriaFilter(SourceCode.WorkSpace.Web.BOL.ProcessRightsAccess.WorkspaceTable);
               SourceCode.WorkSpace.Web.Filtering.CriteriaColumn userColumn = SourceCode.WorkSpace.Web.BOL.ProcessRightsAccess.WorkspaceTable.GetColumn("User/Group");
               // Each name becomes an OR condition on the User/Group column, so a single call
               // returns rights for all listed names.
               for (int i = 0; i < usersGroups.Length - 1; i++)
               {
                  string[] thisUser = usersGroups[i].Split(';');
                  filter.OR(userColumn, thisUser[0].ToString());
               }
               int recordCount = 0;
               filter.PageIndex = -1;
               // Merge appends the returned rows into dt, matching them to its columns by name.
               dt.Merge(WfMgtAPI.GetProcessRightsDataTable(procSetId, out recordCount, WfMgtAPI.CreateProcessRightsCriteriaFilter(filter, "", "")));
            }
            // This second pass over the same entries checks which names came back from the server.
            for (int i = 0; i < usersGroups.Length - 1; i++)
            {
               string[] thisUser = usersGroups[i].Split(';');
               // Single quotes are doubled for the DataTable.Select expression, so a name like x'y
               // becomes User='x''y' instead of ending the string literal early.
               DataRow[] drs = dt.Select("User='" + thisUser[0].ToString().Replace("'", "''") + "'");
               if (drs.Length > 0)
               {
                  userFound = true;
               }

               // A name with no matching row gets a default row. thisUser[1] must exist, so an
               // entry without ';' throws IndexOutOfRangeException, which the catch below rethrows
               // as a plain Exception.
               if (Equals(userFound, false))
               {
                  DataRow dr = dt.NewRow();
                  dr["User"] = thisUser[0];
                  dr["Admin"] = false;
                  dr["Start"] = false;
                  dr["View"] = false;
                  dr["ViewParticipate"] = false;
                  dr["ServerEvent"] = false;
                  dr["Type"] = thisUser[1];
                  dt.Rows.Add(dr);
               }
               userFound = false;
            }
            int rowCount1 = 0;
            SourceCode.WorkSpace.Web.Filtering.CriteriaFilter filter1 = new SourceCode.WorkSpace.Web.Filtering.CriteriaFilter(SourceCode.WorkSpace.Web.BOL.ProcessRightsAccess.WorkspaceTable);
            // The merged table is rendered as grid markup in the workspace rights table layout,
            // with "../../../../" passed as the relative path prefix the builder uses.
            string userListBuilder = SourceCode.WorkSpace.Web.BOL.FilterToFilterConvertion.BuildDataGrid(dt, SourceCode.WorkSpace.Web.BOL.ProcessRightsAccess.WorkspaceTable, "", "", filter1, rowCount1, "../../../../", SourceCode.WorkSpace.Web.BOL.FunctionColumn.None, "", false, 0, 0);
            // Appended as literal text after the grid markup, because the whole string is written
            // straight to the response.
            userListBuilder += "<asp:HiddenField ID='hdnEditMode' runat='server' Value='true' /> ";
            this.Response.Write(userListBuilder);
         }
         else
         {
            this.Response.Write("");
         }
      }
      catch (Exception ex)
      {
         // Only the message of the original exception is carried to the caller.
         throw new Exception(ex.Message);
      }
   }

   /// <summary>
   /// Renders dt as a non-paged DataGrid with a borderless header and returns the HTML as a string.
   /// The grid is never added to the page, so it exists only for this render. Because dt is added
   /// to a new DataSet, a table that already belongs to another DataSet makes Tables.Add throw
   /// ArgumentException.
   /// </summary>
   private string GenerateDataSet(DataTable dt, System.Web.UI.WebControls.DataGridItemEventHandler handlerToCall, string id, System.Web.UI.WebControls.Unit width)
   {
      DataSet ds = new DataSet();
      ds.Tables.Add(dt);
      System.Web.UI.WebControls.DataGrid dg = new System.Web.UI.WebControls.DataGrid();
      // Handlers run in subscription order, so handlerToCall sees each item before the page's
      // shared dg_ItemDataBound does.
      dg.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(handlerToCall);
      dg.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dg_ItemDataBound);
      dg.AutoGenerateColumns = true;
      dg.ShowFooter = false;
      dg.HeaderStyle.CssClass = "ms-vh2";
      dg.HeaderStyle.BorderWidth = System.Web.UI.WebControls.Unit.Pixel(0);
      dg.HeaderStyle.BorderColor = System.Drawing.Color.Black;
      dg.HeaderStyle.BorderStyle = System.Web.UI.WebControls.BorderStyle.None;
      dg.PagerStyle.Visible = false;
      dg.ItemStyle.CssClass = "normalItem";
      dg.CellPadding = 0;
      dg.CellSpacing = 0;
      dg.ID = id;
      dg.GridLines = System.Web.UI.WebControls.GridLines.None;
      // An empty Unit, such as Unit.Empty, makes the grid fill 100% of its container.
      if (width.IsEmpty == true)
      {
         dg.Width = System.Web.UI.WebControls.Unit.Percentage(100);
      }
      else
      {
         dg.Width = width;
      }

      dg.DataSource = ds;
      dg.DataBind();
      // Set after DataBind but still takes effect, because item styles are applied when
      // RenderControl runs.
      dg.ItemStyle.Wrap = true;
      System.IO.StringWriter markupOutput = new System.IO.StringWriter();
      System.Web.UI.HtmlTextWriter htmlWriter = new System.Web.UI.HtmlTextWriter(markupOutput);
      dg.RenderControl(htmlWriter);
      string markup = markupOutput.ToString();
      return markup;
   }

   /// <summary>
   /// Works like the first overload but adds paging. With allowPaging true, only the first
   /// pagingSize rows are rendered, because CurrentPageIndex stays at 0, and a numeric pager
   /// follows at the bottom. DataGrid rejects a pagingSize below 1 with
   /// ArgumentOutOfRangeException. Markup goes through Html32TextWriter, which emits HTML 3.2 style
   /// output.
   /// </summary>
   private string GenerateDataSet(DataTable dt, System.Web.UI.WebControls.DataGridItemEventHandler handlerToCall, string id, System.Web.UI.WebControls.Unit width, bool allowPaging, int pagingSize)
   {
      DataSet ds = new DataSet();
      ds.Tables.Add(dt);
      System.Web.UI.WebControls.DataGrid dg = new System.Web.UI.WebControls.DataGrid();
      dg.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(handlerToCall);
      dg.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dg_ItemDataBound);
      dg.AutoGenerateColumns = true;
      dg.ShowFooter = false;
      dg.HeaderStyle.CssClass = "ms-vh2";
      dg.HeaderStyle.BorderWidth = System.Web.UI.WebControls.Unit.Pixel(0);
      dg.HeaderStyle.BorderColor = System.Drawing.Color.Black;
      dg.HeaderStyle.BorderStyle = System.Web.UI.WebControls.BorderStyle.None;
      dg.PagerStyle.Visible = true;
      dg.ItemStyle.CssClass = "normalItem";
      dg.AllowPaging = allowPaging;
      dg.PageSize = pagingSize;
      dg.PagerStyle.Mode = System.Web.UI.WebControls.PagerMode.NextPrev;
      dg.PagerStyle.Mode = System.Web.UI.WebControls.PagerMode.NumericPages;
      dg.PagerStyle.Position = System.Web.UI.WebControls.PagerPosition.Bottom;
      dg.PagerStyle.NextPageText = "Next";
      dg.PagerStyle.PrevPageText = "Prev";
      dg.CellPadding = 0;
      dg.CellSpacing = 0;
      dg.ID = id;
      dg.GridLines = System.Web.UI.WebControls.GridLines.None;
      if (width.IsEmpty == true)
      {
         dg.Width = System.Web.UI.WebControls.Unit.Percentage(100);
      }
      else
      {
         dg.Width = width;
      }
      dg.DataSource = ds;
      dg.DataBind();
      dg.ItemStyle.Wrap = true;
      System.IO.StringWriter markupOutput = new System.IO.StringWriter();
      System.Web.UI.Html32TextWriter htmlWriter = new System.Web.UI.Html32TextWriter(markupOutput);
      dg.RenderControl(htmlWriter);
      string markup = markupOutput.ToString();
      return markup;
   }

   /// <summary>
   /// Lets the caller hide the header row. Header cells get a 1px black border and centered text,
   /// and the grid itself has no outer border.
   /// </summary>
   private string GenerateDataSet(DataTable dt, System.Web.UI.WebControls.DataGridItemEventHandler handlerToCall, string id, System.Web.UI.WebControls.Unit width, bool showHeader)
   {

      DataSet ds = new DataSet();
      ds.Tables.Add(dt);
      System.Web.UI.WebControls.DataGrid dg = new System.Web.UI.WebControls.DataGrid();

      dg.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(handlerToCall);
      dg.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dg_ItemDataBound);
      dg.AutoGenerateColumns = true;
      dg.ShowFooter = false;
      dg.ShowHeader = showHeader;
      dg.HeaderStyle.CssClass = "ms-vh2";
      dg.HeaderStyle.BorderWidth = System.Web.UI.WebControls.Unit.Pixel(1);
      dg.HeaderStyle.BorderColor = System.Drawing.Color.Black;
      dg.HeaderStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
      dg.PagerStyle.Visible = false;
      dg.ItemStyle.CssClass = "normalItem";

      dg.CellPadding = 0;
      dg.CellSpacing = 0;
      dg.BorderWidth = System.Web.UI.WebControls.Unit.Pixel(0);
      dg.ID = id;
      dg.GridLines = System.Web.UI.WebControls.GridLines.None;
      if (width.IsEmpty == true)
      {
         dg.Width = System.Web.UI.WebControls.Unit.Percentage(100);
      }
      else
      {
         dg.Width = width;
      }
      dg.DataSource = ds;
      dg.DataBind();
      dg.ItemStyle.Wrap = true;
      System.IO.StringWriter markupOutput = new System.IO.StringWriter();
      System.Web.UI.HtmlTextWriter htmlWriter = new System.Web.UI.HtmlTextWriter(markupOutput);
      dg.RenderControl(htmlWriter);
      string markup = markupOutput.ToString();
      return markup;
   }

   /// <summary>
   /// Header cells get a 1px black border and left-aligned text, and the grid is rendered with zero
   /// cell padding and zero cell spacing.
   /// </summary>
   private string GenerateDataSet(DataTable dt, System.Web.UI.WebControls.DataGridItemEventHandler handlerToCall, string id, System.Web.UI.WebControls.Unit width, int cellPadding, int cellSpacing)
   {
      DataSet ds = new DataSet();
      ds.Tables.Add(dt);
      System.Web.UI.WebControls.DataGrid dg = new System.Web.UI.WebControls.DataGrid();
      dg.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(handlerToCall);
      dg.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dg_ItemDataBound);
      dg.AutoGenerateColumns = true;
      dg.ShowFooter = false;
      dg.HeaderStyle.CssClass = "ms-vh2";
      dg.HeaderStyle.BorderWidth = System.Web.UI.WebControls.Unit.Pixel(1);
      dg.HeaderStyle.BorderColor = System.Drawing.Color.Black;
      dg.HeaderStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
      dg.PagerStyle.Visible = false;
      dg.ItemStyle.CssClass = "normalItem";
      dg.CellPadding = 0;
      dg.CellSpacing = 0;
      dg.ID = id;
      dg.GridLines = System.Web.UI.WebControls.GridLines.None;
      if (width.IsEmpty == true)
      {
         dg.Width = System.Web.UI.WebControls.Unit.Percentage(100);
      }
      else
      {
         dg.Width = width;
      }
      dg.DataSource = ds;
      dg.DataBind();
      dg.ItemStyle.Wrap = true;
      System.IO.StringWriter markupOutput = new System.IO.StringWriter();
      System.Web.UI.HtmlTextWriter htmlWriter = new System.Web.UI.HtmlTextWriter(markupOutput);
      dg.RenderControl(htmlWriter);
      string markup = markupOutput.ToString();
      return markup;

   }

   /// <summary>
   /// Opens a workflow client connection only when appSettings "authenticationMode" is "Forms",
   /// passing a connection string built from host and port. In any other mode it returns null
   /// without connecting, so callers must check for null. The port goes through uint.Parse, so a
   /// negative port throws OverflowException.
   /// </summary>
   private SourceCode.Workflow.Client.Connection GetClientConnection(string host, int port)
   {
      SourceCode.Workflow.Client.Connection _con = new SourceCode.Workflow.Client.Connection();
      if (System.Configuration.ConfigurationManager.AppSettings["authenticationMode"] == "Forms")
      {
         //In Forms Mode, we must pass credentials to con.Open...
         string conString = SourceCode.HostClientAPI.ConnectionClass.GetConnectionString(host, uint.Parse(port.ToString()), false);
         // The address is "host:port"; for example, host "srv" and port 5252 give "srv:5252".
         _con.Open(host + ":" + port, conString);
         return _con;
      }
      else
         return null;
   }

   /// <summary>
   /// Releases the worklist items described by parallel ';'-separated form lists, where index i in
   /// every list refers to the same item, then writes the refreshed paged list view. The loop stops
   /// before the last element, so each list must end with ';'. Any list shorter than Process makes
   /// the indexing throw IndexOutOfRangeException.
   /// </summary>
   private void ReleaseWorkListItem()
   {
      string[] processArr = this.Request.Form["Process"].Split(';');
      string[] activityArr = this.Request.Form["Activity"].Split(';');
      string[] eventArr = this.Request.Form["Event"].Split(';');
      string[] destinationArr = this.Request.Form["Destination"].Split(';');
      string[] OriginaldestinationArr = this.Request.Form["OriginalDestination"].Split(';');
      string[] folioArr = this.Request.Form["Folio"].Split(';');
      string[] procInstIDArr = this.Request.Form["ProcInstID"].Split(';');
      string[] actInstIDArr = this.Request.Form["ActInstID"].Split(';');
      string[] actIDArr = this.Request.Form["ActID"].Split(';');
      string[] actInstDestIDArr = this.Request.Form["ActInstDestID"].Split(';');
      string[] eventIDArr = this.Request.Form["EventID"].Split(';');
      string userName = this.Request.Form["User"];

      for (int i = 0; i < processArr.Length - 1; i++)
      {
         // Candidate items come from the server filter built by ProvideWorklistFilter. Each one is
         // compared again below, so a release happens only when all five IDs and the destination
         // name match.
         WorklistItems _worklistItems = this.API.GetWorklistItems(this.ProvideWorklistFilter(int.Parse(procInstIDArr[i]),
                                                                                             int.Parse(actInstIDArr[i]),
                     int.Parse(actInstDestIDArr[i]),
                                                                                             int.Parse(eventIDArr[i]),
                                                                                             int.Parse(actIDArr[i]),
                                                                                             OriginaldestinationArr[i]));
         foreach (WorklistItem workListItem in _worklistItems)
         {
            // Role items are matched on the actioner's name. User items are matched per assigned
            // user, and each matching user's own worklist item ID is released.
            if (workListItem.Actioner.ActionerType == ActionerType.Role)
            {
               // Names are compared case-insensitively by lowering both sides, so "Managers"
               // matches "managers".
               if (workListItem.ActID == int.Parse(actIDArr[i])
                   && workListItem.ActInstDestID == int.Parse(actInstDestIDArr[i])
                   && workListItem.ActInstID == int.Parse(actInstIDArr[i])
                   && workListItem.EventID == int.Parse(eventIDArr[i])
                   && workListItem.ProcInstID == int.Parse(procInstIDArr[i])
                   && workListItem.Actioner.Name.ToLower() == destinationArr[i].ToLower())
               {
                  this.API.ReleaseWorklistItem(workListItem.ID);
               }
            }
            else if (workListItem.Actioner.ActionerType == ActionerType.User)
            {
               foreach (WorklistUser workListUser in workListItem.Users)
               {
                  if (workListItem.ActID == int.Parse(actIDArr[i])
                      && workListItem.ActInstDestID == int.Parse(actInstDestIDArr[i])
                      && workListItem.ActInstID == int.Parse(actInstIDArr[i])
                      && workListItem.EventID == int.Parse(eventIDArr[i])
                      && workListItem.ProcInstID == int.Parse(procInstIDArr[i])
                      && workListUser.UserName.ToLower() == destinationArr[i].ToLower())
                  {
                     this.API.ReleaseWorklistItem(workListUser.WorklistItemID);
                  }
               }
            }
         }
      }
      // The output of SetPagedListView is written once, after the loop has finished all releases.
      this.Response.Write(this.SetPagedListView());
   }

   /// <summary>
   /// Builds the worklist query used by ReleaseWorkListItem. It holds five Int32 equality filters
   /// on the process instance, activity instance, activity instance destination, event and activity
   /// IDs, plus an equality filter on the destination name. The first filter is flagged And, the
   /// next four None and the destination Or; ReleaseWorkListItem re-checks every value on the
   /// returned items.
   /// </summary>
   private SourceCode.Workflow.Management.Criteria.WorklistCriteriaFilter ProvideWorklistFilter(int procInstID, int actInstID, int actInstDestID, int eventID, int actId, string destination)
   {
      SourceCode.Workflow.Management.Criteria.WorklistCriteriaFilter _filter = new SourceCode.Workflow.Management.Criteria.WorklistCriteriaFilter();
      SourceCode.Workflow.Management.Criteria.RegularFilter _procInst = new SourceCode.Workflow.Management.Criteria.RegularFilter();
      _procInst.ColumnName = "[PI].ID";
      _procInst.Comparison = SourceCode.Workflow.Management.Criteria.Comparison.Equals;
      _procInst.ParameterValue = procInstID;
      _procInst.ParameterName = "@ProcInstID";
      _procInst.TableName = "procInstId";
      _procInst.Condition = SourceCode.Workflow.Management.Criteria.RegularFilter.FilterCondition.And;
      _procInst.DbType = DbType.Int32;

      SourceCode.Workflow.Management.Criteria.RegularFilter _actInst = new SourceCode.Workflow.Management.Criteria.RegularFilter();
      _actInst.ColumnName = "[WLH].[ActInstID]";
      _actInst.Comparison = SourceCode.Workflow.Management.Criteria.Comparison.Equals;
      _actInst.ParameterName = "@ActInstID";
      _actInst.ParameterValue = actInstID;
      _actInst.TableName = "actInstId";
      _actInst.Condition = SourceCode.Workflow.Management.Criteria.RegularFilter.FilterCondition.None;
      _actInst.DbType = DbType.Int32;

      SourceCode.Workflow.Management.Criteria.RegularFilter _actInstDest = new SourceCode.Workflow.Management.Criteria.RegularFilter();
      _actInstDest.ColumnName = "[WLH].[ActInstDestID]";
      _actInstDest.Comparison = SourceCode.Workflow.Management.Criteria.Comparison.Equals;
      _actInstDest.ParameterName = "@ActInstDestID";
      _actInstDest.ParameterValue = actInstDestID;
      _actInstDest.TableName = "actInstDestId";
      _actInstDest.Condition = SourceCode.Workflow.Management.Criteria.RegularFilter.FilterCondition.None;
      _actInstDest.DbType = DbType.Int32;
      
      SourceCode.Workflow.Management.Criteria.RegularFilter _event = new SourceCode.Workflow.Management.Criteria.RegularFilter();
      _event.ColumnName = "[E].[ID]";
      _event.Comparison = SourceCode.Workflow.Management.Criteria.Comparison.Equals;
      _event.ParameterName = "@EventID";
      _event.ParameterValue = eventID;
      _event.TableName = "eventId";
      _event.Condition = SourceCode.Workflow.Management.Criteria.RegularFilter.FilterCondition.None;
      _event.DbType = DbType.Int32;

      SourceCode.Workflow.Management.Criteria.RegularFilter _act = new SourceCode.Workflow.Management.Criteria.RegularFilter();
      _act.ColumnName = "[A].[ID]";
      _act.Comparison = SourceCode.Workflow.Management.Criteria.Comparison.Equals;
      _act.ParameterName = "@ActID";
      _act.ParameterValue = actId;
      _act.TableName = "actId";
      _act.Condition = SourceCode.Workflow.Management.Criteria.RegularFilter.FilterCondition.None;
      _act.DbType = DbType.Int32;

      // Filters are added in this order. The destination filter uses the field-based overload
      // rather than a RegularFilter object.
      _filter.AddRegularFilter(_procInst);
      _filter.AddRegularFilter(_actInst);
      _filter.AddRegularFilter(_actInstDest);
      _filter.AddRegularFilter(_event);
      _filter.AddRegularFilter(_act);
      _filter.AddRegularFilter(WorklistFields.DestinationName, SourceCode.Workflow.Management.Criteria.Comparison.Equals, destination, SourceCode.Workflow.Management.Criteria.RegularFilter.FilterCondition.Or);

      return _filter;
   }


   /// <summary>
   /// Searches worklist items over the full DateTime range using the five text criteria and writes
   /// them as a grid with id "tbWorklist". A '*' in any criterion becomes '%'; for example,
   /// "Leave*" becomes "Leave%", the wildcard form used by SQL LIKE. A null argument throws
   /// NullReferenceException at Replace.
   /// </summary>
   private void GetWorklistItems(string dest, string proc, string act, string evnt, string folio)
   {
      SourceCode.Workflow.Management.WorklistItems _worklistItems = API.GetWorklistItems(DateTime.MinValue, DateTime.MaxValue, dest.Replace("*", "%"), proc.Replace("*", "%"), act.Replace("*", "%"), evnt.Replace("*", "%"), folio.Replace("*", "%"));
      DataTable dt = GenerateWorklistItemsDataTable();
      foreach (WorklistItem workListItem in _worklistItems)
      {
         // EventName is passed both as the event and as the action name, so the Event and
         // ActionName columns hold the same text.
         AddWorklistItemstoDataTable(ref dt,
             workListItem.ProcName,
             workListItem.ActivityName,
             workListItem.EventName,
             workListItem.Folio,
             workListItem.Destination.ToString(),
             workListItem.StartDate,
             workListItem.Status,
             workListItem.ProcInstID,
             workListItem.ActID,
             workListItem.ActInstID,
             workListItem.ActInstDestID,
             workListItem.EventID,
             workListItem.EventName,
             workListItem.ProcessInstanceStatus
             );
      }
      // For each row, the shared dg_ItemDataBound runs after worklistDataGrid_ItemDataBound.
      string userListBuilder = GenerateDataSet(dt, new System.Web.UI.WebControls.DataGridItemEventHandler(this.worklistDataGrid_ItemDataBound), "tbWorklist", System.Web.UI.WebControls.Unit.Percentage(100));
      this.Response.Write(userListBuilder);

   }

   /// <summary>
   /// Writes an XML fragment for one worklist item: a worklistItem element with id parentID. When
   /// the server reports users for the process instance, activity instance and destination, it
   /// holds a users element of grid rows. With no users, only the worklistItem element is written,
   /// with nothing inside it.
   /// </summary>
   private void GetWorklistUsers(string parentID, int rowCount, int procInstID, int actInstID, string destination, string processName, string actName, string eventName,
                                 string folio, string startDate, string procInstStatus, string actID, string actInstDestID, string eventID, string actionName, string actionerType,
                                  string actDisplayName)
   {
      WorklistUsers _worklistUsers = this.API.GetWorklistUsers(procInstID, actInstID, destination);
      var xmlBuilder = new System.Text.StringBuilder(string.Format("<worklistItem id=\"{0}\" >", parentID));

      if (_worklistUsers != null && _worklistUsers.Count > 0)
      {
         DataTable _dt = SourceCode.WorkSpace.Web.BOL.WorklistAccess.GenerateWorklistItemsDataTable();
         _dt.TableName = "Users";
         foreach (WorklistUser workListUser in _worklistUsers)
         {
            // Every user is added as a "User" actioner row that carries the parent item's values
            // plus the user's name and status.
            SourceCode.WorkSpace.Web.BOL.WorklistAccess.AddWorklistItemUsers(ref _dt, procInstID, actInstID, processName, actName, eventName, folio, startDate, procInstStatus, actID,
                                      actInstDestID, eventID, actionName, "User", workListUser.UserName, workListUser.Status.ToString(), destination,
                                      actDisplayName);
         }
         // The number after the first '_' in parentID is the parent row index, so "item_3" gives
         // 3. With no '_', IndexOf returns -1 and the whole string must be numeric; otherwise
         // Convert.ToInt32 throws FormatException.
         int parentIndex = System.Convert.ToInt32(parentID.Substring(parentID.IndexOf("_") + 1));
         SourceCode.WorkSpace.Web.Filtering.CriteriaFilter _filter2 = new SourceCode.WorkSpace.Web.Filtering.CriteriaFilter();
         _filter2.SetLists();
         var usrHtml = SourceCode.WorkSpace.Web.BOL.FilterToFilterConvertion.BuildDataGrid(_dt, SourceCode.WorkSpace.Web.BOL.WorklistAccess.WorkspaceTable, "ALL", "", _filter2, 1,
                                    "", SourceCode.WorkSpace.Web.BOL.FunctionColumn.Check,
                                    SourceCode.WorkSpace.Web.BOL.WorklistAccess.CheckFunction, true, parentIndex, rowCount);
         // XDocument.Parse requires the builder's output to be well-formed XML with a single root;
         // any other output throws XmlException.
         System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Parse(usrHtml);
         // Only tr elements whose id attribute exists and contains "role" are kept. The Contains
         // check is case-sensitive, so rows are selected by that exact attribute text.
         var userRows = doc.Descendants("tr").Where(x => x.Attribute("id")!=null && x.Attribute("id").Value.Contains("role"));
         var roleHtml = new System.Text.StringBuilder();
         foreach (var row in userRows)
            roleHtml.AppendLine(row.ToString());

         // The table is cleared and disposed once the markup has been extracted, since only the
         // text is sent on.
         _dt.Rows.Clear();
         _dt.Dispose();
         xmlBuilder.AppendLine(string.Format("<users>{0}</users>", roleHtml));
      }
      xmlBuilder.AppendLine("</worklistItem>");
      Response.Write(xmlBuilder);
   }
   /// <summary>
   /// Column order is fixed because AddWorklistItemstoDataTable writes by index 0 to 14. Selected
   /// is Boolean and every other column is a string column, so IDs, dates and statuses are stored
   /// as text.
   /// </summary>
   private DataTable GenerateWorklistItemsDataTable()
   {
      DataTable dt = new DataTable();
      dt.Columns.Add("Selected", System.Type.GetType("System.Boolean"));
      dt.Columns.Add("Process");
      dt.Columns.Add("Activity");
      dt.Columns.Add("Event");
      dt.Columns.Add("Folio");
      dt.Columns.Add("Destination");
      dt.Columns.Add("StartDate");
      dt.Columns.Add("Status");
      dt.Columns.Add("ProcInstID");
      dt.Columns.Add("ActID");
      dt.Columns.Add("ActInstID");
      dt.Columns.Add("ActInstDestID");
      dt.Columns.Add("EventID");
      dt.Columns.Add("ActionName");
      dt.Columns.Add("ProcInstStatus");
      return dt;
   }

   /// <summary>
   /// Appends one unselected row. The positions must match GenerateWorklistItemsDataTable; for
   /// example, index 8 is ProcInstID and index 14 is ProcInstStatus.
   /// </summary>
   private void AddWorklistItemstoDataTable(ref DataTable dt, string procName, string actName, string eventName, string folio, string destination,
                 DateTime startDate, WorklistItem.WorklistStatus worklistStatus, long procInstID, long actID, int actInstID, int actInstDestId, int eventID,
                 string actionName, ProcessInstanceStatus pInstStatus)
   {
      DataRow dr = dt.NewRow();

      dr[0] = false;
      dr[1] = procName;
      dr[2] = actName;
      dr[3] = eventName;
      dr[4] = folio;
      dr[5] = destination;
      dr[6] = startDate;
      // The worklist status and the process instance status both end up as their enum names in
      // string columns.
      dr[7] = worklistStatus.ToString();
      dr[8] = procInstID;
      dr[9] = actID;
      dr[10] = actInstID;
      dr[11] = actInstDestId;
      dr[12] = eventID;
      dr[13] = actionName;
      dr[14] = pInstStatus;
      dt.Rows.Add(dr);
   }
   #endregion
}
