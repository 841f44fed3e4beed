/*
 * Builds the per-row and batch action drop-downs of the task list. ActionMenu composes a menu for
 * a work item, or for a comma list of batch actions, with MenuBuilder. MenuBuilder keeps an XML
 * document of menuitem elements under a root menu element with a generated id. The serialized XML
 * and that id go into a two-cell table placed in the grid cell: one cell for the text, and one
 * holding the menu markup and an arrow whose click passes the id to MSOWebPartPage_OpenMenu.
 * Entries carry their client script in onMenuClick, opening pop-up pages when IsInSharePoint is
 * set and calling PerformAction directly otherwise.
 */
using System;
using System.Text;
using System.Xml;
using SourceCode.Workflow.TaskList.K2Factory.Serializable;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Workflow.TaskList.Configuration;

using System.Web;

namespace SourceCode.Workflow.TaskList.Tables.Menu
{
    /// <summary>
    /// Static helpers only. Each call creates its own MenuBuilder, so no menu state is shared
    /// between cells.
    /// </summary>
    public class ActionMenu
    {
        
        /// <summary>
        /// Per-item entry point. The menu is built first because its id, returned through the ref
        /// argument, is needed for the arrow's click script.
        /// </summary>
        public static void AddActivityDropDownToCell(ref TableCell pCell, 
                                                     string pColumn, 
                                                     string pFilter, 
                                                     string pSelectedColumn, 
                                                     TaskListConfigurationProperties pConfiguration, 
                                                     SerializableWorkListItem pItem,
                                                     string clientID,
                                                     string serializedConfig)
        {
            string menuId = string.Empty;
            string menu = ActionMenu.SetupMenuForActions(ref menuId,
                                                         pItem, 
                                                         pConfiguration,
                                                         clientID);
            // The arguments go by position to the private overload, whose fourth and fifth
            // parameters receive the menu XML and the menu id.
            AddActivityDropDownToCell(ref pCell,
                                      pConfiguration,
                                      pItem.TextForGivenColumn(pColumn, 
                                                            pConfiguration), 
                                      menu,
                                      menuId,
                                      pFilter,
                                      pSelectedColumn,
                                      pColumn);            
        }

        /// <summary>
        /// Batch entry point. It builds a flat menu from the comma list and labels the cell with a
        /// fixed caption; filter, selected column and column are passed empty.
        /// </summary>
        public static void AddActivityDropDownToCell(ref TableCell pCell,
                                                     TaskListConfigurationProperties pConfiguration,
                                                     string pActions)
        {
            string menuId = string.Empty;
            string menu = ActionMenu.SetupMenuForActions(
                ref menuId,
                pActions,
                pConfiguration);

            // The caption is fixed English text, not a resource string like the per-item entries.
            ActionMenu.AddActivityDropDownToCell(
                    ref pCell,
                    pConfiguration,
                    "Actions for Selected Batch of Tasks", 
                    menu,
                    menuId,
                    string.Empty,
                    string.Empty,
                    string.Empty);
            // Set after rendering, so it replaces the TableCell class the private overload
            // assigned to pCell.
            pCell.CssClass = pConfiguration.Styles.QuickSearchTitle;
            pCell.Style.Add("border-top", "1px solid #6f9dd9");
            pCell.Style.Add("border-bottom", "1px solid #6f9dd9");
        }

        /// <summary>
        /// Merges one comma list into another, skipping entries already present. Matching ignores
        /// case but not surrounding spaces. Example: pActions Approve,Reject and pNewActions
        /// reject,Escalate give Approve,Reject,Escalate.
        /// </summary>
        public static string AddCustomActions(string pActions, string pNewActions)
        {
            string[] newActions = pNewActions.Split(',');
            for (int i = 0; i < newActions.Length; i++)
            {
                // When the running list is empty, the entry is taken without a duplicate check, so
                // the first new entry always starts the list.
                if (pActions.Equals(string.Empty))
                {
                    pActions = newActions[i];
                }
                else
                {
                    // Wrapping both sides in commas makes the search match whole entries only. For
                    // example, ,APPROVE,REJECT, contains ,REJECT,, but REJ would not match inside
                    // REJECT.
                    if((("," + pActions + ",").ToUpper()).IndexOf("," + newActions[i].ToUpper() + ",") ==-1)
                    {
                        pActions = pActions + "," + newActions[i];
                    }
                }
            }
            return pActions;
        }

        /// <summary>
        /// Renders the cell as a full-width div holding a one-row table with a wide text cell and a
        /// 13px menu cell. From the public overloads, pActionsXml receives the serialized menu and
        /// pMenu receives the menu id.
        /// </summary>
        private static void AddActivityDropDownToCell(ref TableCell pCell,
                                                      TaskListConfigurationProperties pConfiguration,
                                                      string pCellText,
                                                      string pActionsXml,
                                                      string pMenu,
                                                      string pFilter,
                                                      string pSelectedColumn,
                                                      string pColumn)
        {  
            //  Create a div and two table cells
            pCell.Controls.Add(new LiteralControl("<div style=\"width:100%;left:0;top:0;\">"));


            // The inner table fills the cell. The outer cell gets the TableCell class and no
            // border, and the table gets TableCellDivInActive.
            Table lDragTable = new Table();
            pCell.BorderWidth = new Unit("0px");
            pCell.CssClass = pConfiguration.Styles.TableCell;
            lDragTable.Height = new Unit("100%");

            //  This is the drag table, which will house the cells


            lDragTable.BorderWidth = new Unit("0");
            lDragTable.BorderColor = System.Drawing.Color.White;
            lDragTable.Width = new Unit("100%");
            lDragTable.CssClass = pConfiguration.Styles.TableCellDivInActive;
            // Entering the table passes '' and leaving it passes 'hidden' to ChangeCellHover. The
            // arrow cell starts with visibility hidden below.
            lDragTable.Attributes.Add("onmouseover", "ChangeCellHover(this, '');");
            lDragTable.Attributes.Add("onmouseout", "ChangeCellHover(this, 'hidden');");

            TableRow lDataRow = new TableRow();
            TableCell lDataCell = new TableCell();
            lDataCell.Width = new Unit("100%");
            lDataCell.Wrap = true;
            lDataCell.CssClass = pConfiguration.Styles.TableCell;
            // Filter highlighting is used only when the filter matches and this is the selected
            // column; every other path shows HTML-encoded text.
            if (TableHelper.FilterMatchesWithCell(pCellText, pFilter) == true)
            {
                if (TableHelper.ColumnIsRelevant(pSelectedColumn, pColumn.ToString()) == true)
                {
                    TableHelper.PopulateCellWithFilter(pCellText, pFilter, false, ref lDataCell);
                }
                else
                {
                    lDataCell.Text = HttpUtility.HtmlEncode(pCellText);
                }
            }
            else
            {
                lDataCell.Text = HttpUtility.HtmlEncode(pCellText);
            }            
            
            lDataRow.Cells.Add(lDataCell);

            // A new cell object is needed for the second column, because the first is already in
            // the row.
            lDataCell = new TableCell();
            // The menu XML is added as raw markup, so the menu element is written into the page
            // inside the arrow cell.
            lDataCell.Controls.Add(new LiteralControl(pActionsXml));
            // The menu id is inserted unquoted, so it must be a bare script identifier.
            // MenuBuilder strips the GUID's dashes to keep it one.
            lDataCell.Attributes.Add("onclick", "javascript:MSOWebPartPage_OpenMenu(" + pMenu + ", this);");
            lDataCell.CssClass = pConfiguration.Styles.MenuDropDownArrow;
            Image lDropDownArrow = new Image();
            lDropDownArrow.ImageUrl = pConfiguration.ImageFolderRelativePath + "menudark.gif";

            // The whole arrow cell, menu markup included, starts hidden.
            lDataCell.Style.Add("visibility", "hidden");

            lDataCell.Controls.Add(lDropDownArrow);
            lDataCell.VerticalAlign = VerticalAlign.Middle;
            lDataCell.BorderWidth = new Unit("0px");
            lDataCell.Width = new Unit("13px");
            lDataRow.Cells.Add(lDataCell);

            lDragTable.Rows.Add(lDataRow);

            pCell.Controls.Add(lDragTable);

            pCell.Controls.Add(new LiteralControl("</div>"));
        }

        /// <summary>
        /// Sets up the context menu for the passed in item
        /// </summary>
        private static string SetupMenuForActions(ref string pMenuId,
                                                  SerializableWorkListItem pItem,
                                                  TaskListConfigurationProperties pConfiguration,
                                                  string clientID)
        {
            // Entries follow a fixed order. Open and a separator come first unless the item is
            // Allocated, then Release for Open items. Next come Sleep, then Redirect and Delegate
            // when the user is the original destination, all unless Allocated. After a separator
            // come data fields (unless Allocated), view flow (always) and the actions submenu. The
            // builder's id goes back through pMenuId before any entry is added.
            MenuBuilder lcloMenuBuilder = new MenuBuilder(pConfiguration.Styles.ItemMenu);
            pMenuId = lcloMenuBuilder.MenuID;
            // This is reassigned for each pop-up entry. Every pop-up gets a fresh payload except
            // Delegate, which reuses Redirect's.
            SourceCode.Workflow.TaskList.Modal.ModalProperties lMessageBoxProperties = null;

            string sOriginalDestination = "";
            // Same rule as the columns: the destination is sent only when it differs, ignoring
            // case, from the managed user or, when none is set, from the current user. Otherwise
            // the Open script gets an empty string.
            if (
                (pConfiguration.Criteria.ManagedUser!=null && pConfiguration.Criteria.ManagedUser!= "" && pConfiguration.Criteria.ManagedUser.ToUpper() != pItem.OriginalDestination.ToUpper()) ||
                ((pConfiguration.Criteria.ManagedUser == null || pConfiguration.Criteria.ManagedUser == "") && Utils.GetCurrentUser(pConfiguration).ToUpper() != pItem.OriginalDestination.ToUpper())
               )
            {
                sOriginalDestination = pItem.OriginalDestination;
            }


            // Allocated items get no Open entry, and this separator comes only with it.
            if (pItem.Status != SourceCode.Workflow.Client.WorklistStatus.Allocated)
            {
                lcloMenuBuilder.AddMenuItem(false,
                                            SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("mnOpen"),
                                            "PerformAction('Open', '" + pItem.Data.Replace("\\","\\\\").Replace("'","\\'") + "', " +
                                            (pConfiguration.OpenInNewWindow ?
                                                "'ActionWindow'" :
                                                 "'_self'") +
                                            ",'','','','','','','','','','','','" + sOriginalDestination.Replace("\\","\\\\").Replace("'","\\'") + "', '"+ (pConfiguration.Criteria.ManagedUser ?? "").Replace("\\","\\\\").Replace("'","\\'") + "');",
                                            lcloMenuBuilder.Root);
                lcloMenuBuilder.AddSeparator(lcloMenuBuilder.Root);
            }

           // Release appears only for items in Open status.
           if (pItem.Status == SourceCode.Workflow.Client.WorklistStatus.Open)
            {

               // With IsInSharePoint, the entry opens MessageBox.aspx in a pop-up and passes the
               // request as ModalProperties XML; otherwise PerformAction releases the item
               // directly.
               if (pConfiguration.IsInSharePoint)
               {

                   lMessageBoxProperties = new SourceCode.Workflow.TaskList.Modal.ModalProperties();
                   lMessageBoxProperties.Add("Title", SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("JSPerformActionReleaseHeading"));
                   lMessageBoxProperties.Add("Message", SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("JSPerformRelease"));
                   lMessageBoxProperties.Add("Buttons", "Question");
                   lMessageBoxProperties.Add("Description", SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("dscReleaseWorklistItem"));
                   lMessageBoxProperties.Add("SerialNumber", pItem.SerialNumber);
                   lMessageBoxProperties.Add("Action", SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("mnRelease"));
                   lMessageBoxProperties.Add("OriginalDestination", pItem.OriginalDestination);
                   lMessageBoxProperties.Add("GenericAction", "PerformActionRelease");
                   lMessageBoxProperties.Add("K2Server", pItem.K2Server);



                   // The payload is URL-encoded and apostrophes are then forced to %27, so it
                   // cannot close the single-quoted script argument. The two pixel sizes are the
                   // last two arguments of PerformPopAction.
                   lcloMenuBuilder.AddMenuItem(false,
                                            SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("mnRelease"),
                                            "PerformPopAction('PopRelease', '" + pConfiguration.ASPFolderRelativePath + "controls/MessageBox.aspx', '" + clientID + "', null, '" + SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("JSPerformActionReleaseHeading") + "', '" + HttpUtility.UrlEncode(lMessageBoxProperties.Xml).Replace("'", "%27") + "', '205px', '345px');",
                                            lcloMenuBuilder.Root);
               }
               else
               {
                // The direct Release, Sleep, Redirect, Delegate and action entries share this
                // argument order: action, serial number, window, four style classes, server,
                // platform, four folder paths, client id and the escaped original destination.
                lcloMenuBuilder.AddMenuItem(false,
                                        SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("mnRelease"),
                                        "PerformAction('Release', '" + pItem.SerialNumber + "', 'ActionWindow', '" + 
                                        pConfiguration.Styles.QuickSearch + "', '" +
                                        pConfiguration.Styles.QuickSearchTitle + "', '" +
                                        pConfiguration.Styles.Error + "', '" +
                                        pConfiguration.Styles.BorderedCell + "', '" +
                                        pItem.K2Server + "', '" +
                                        pConfiguration.Criteria.Platform + "', '" +
                                        pConfiguration.CSSFileRelativePath + "', '" +
                                        pConfiguration.ImageFolderRelativePath + "', '" +
                                        pConfiguration.JavascriptFolderRelativePath + "', '" +
                                        pConfiguration.ASPFolderRelativePath + "','" +
                                        clientID + "','" +
                                        pItem.OriginalDestination.Replace("\\","\\\\").Replace("'","\\'") + "');",
                                        lcloMenuBuilder.Root );
               }
            }
            
            // Sleep and the reassignment entries are offered only for items that are not
            // Allocated.
            if (pItem.Status != SourceCode.Workflow.Client.WorklistStatus.Allocated)
            {
                if (pConfiguration.IsInSharePoint)
                {
                    // The Sleep pop-up uses SleepTask.aspx with its own payload of title, message,
                    // buttons, description, action, destination, serial number and server.
                    lMessageBoxProperties = new SourceCode.Workflow.TaskList.Modal.ModalProperties();
                    lMessageBoxProperties.Add("Title", SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("JSPerformActionSleepHeading"));
                    lMessageBoxProperties.Add("Message", "Are you sure you want to sleep this item?");
                    lMessageBoxProperties.Add("Buttons", "Question");
                    lMessageBoxProperties.Add("Description", SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("dscSleepWorklistItem"));

                    lMessageBoxProperties.Add("Action", SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("mnSleep"));
                    lMessageBoxProperties.Add("OriginalDestination", pItem.OriginalDestination);
                    lMessageBoxProperties.Add("SerialNumber", pItem.SerialNumber);
                    lMessageBoxProperties.Add("K2Server", pItem.K2Server);


                    lcloMenuBuilder.AddMenuItem(false,
                                                SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("mnSleep"),
                                                "PerformPopAction('PopSleepTask', '" + pConfiguration.ASPFolderRelativePath + "controls/SleepTask.aspx', '" + clientID + "', null, '" + SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("JSPerformActionSleepHeading") + "', '" + HttpUtility.UrlEncode(lMessageBoxProperties.Xml).Replace("'", "%27") + "', '238px', '345px');",
                                                lcloMenuBuilder.Root);
                }
                else
                {
                    lcloMenuBuilder.AddMenuItem(false,
                                                SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("mnSleep"),
                                                "PerformAction('SleepNow', '" + pItem.SerialNumber + "', 'ActionWindow', '" +
                                                pConfiguration.Styles.QuickSearch + "', '" +
                                                pConfiguration.Styles.QuickSearchTitle + "', '" +
                                                pConfiguration.Styles.Error + "', '" +
                                                pConfiguration.Styles.BorderedCell + "', '" +
                                                pItem.K2Server + "', '" +
                                                pConfiguration.Criteria.Platform + "', '" +
                                                pConfiguration.CSSFileRelativePath + "', '" +
                                                pConfiguration.ImageFolderRelativePath + "', '" +
                                                pConfiguration.JavascriptFolderRelativePath + "', '" +
                                                pConfiguration.ASPFolderRelativePath + "','" +
                                                clientID + "','" +
                                                pItem.OriginalDestination.Replace("\\","\\\\").Replace("'","\\'") + "');",
                                                lcloMenuBuilder.Root);
            
                }


                // Redirect and Delegate appear only when the current user, ignoring case, is the
                // item's original destination. A managed user's items therefore lack them unless
                // the two match.
                if (Utils.GetCurrentUser(pConfiguration).ToUpper() == pItem.OriginalDestination.ToUpper())
                {

                    if (pConfiguration.IsInSharePoint)
                    {
                        lMessageBoxProperties = new SourceCode.Workflow.TaskList.Modal.ModalProperties();
                        lMessageBoxProperties.Add("Title", SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("mnRedirectWorklistItem"));
                        lMessageBoxProperties.Add("Description", SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("dsRedirectWorklistItem"));
                        lMessageBoxProperties.Add("K2Server", pItem.K2Server);

                        lMessageBoxProperties.Add("GenericAction", "PerformActionRedirect");
                        lMessageBoxProperties.Add("SerialNumber", pItem.SerialNumber);
                        lMessageBoxProperties.Add("OriginalDestination", pItem.OriginalDestination);

                        lMessageBoxProperties.Add("PeoplePickerDescription", SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("dsPeoplePickerRedirect"));

                        
                        // The payload is read and encoded here, before the properties are edited
                        // for Delegate, so this entry keeps the Redirect values.
                        lcloMenuBuilder.AddMenuItem(false,
                                                      SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("mnRedirect"),
                                                        "PerformPopAction('PopRedirect', '" + pConfiguration.ASPFolderRelativePath + "controls/Redirect.aspx', '" + clientID + "', null, 'Redirect Worklist Item', '" + HttpUtility.UrlEncode(lMessageBoxProperties.Xml).Replace("'","%27") + "', '277px', '620px');",
                                                      lcloMenuBuilder.Root);

                        // Delegate reuses the same properties object. Server, serial number and
                        // original destination carry over, and these four entries are overwritten
                        // through the indexer, so they must already exist from the Redirect setup.
                        lMessageBoxProperties["GenericAction"].Value = "LoadActionsForProcess";
                        lMessageBoxProperties["Title"].Value = "Delegate Worklist Item";
                        lMessageBoxProperties["Description"].Value = SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("dsDelegateWorklistItem");
                        lMessageBoxProperties["PeoplePickerDescription"].Value = SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("dsPeoplePickerDelegate");


                        lcloMenuBuilder.AddMenuItem(false,
                                                      SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("mnDelegate"),
                                                        "PerformPopAction('PopDelegate', '" + pConfiguration.ASPFolderRelativePath + "controls/Delegate.aspx', '" + clientID + "', null, 'Delegate Worklist Item', '" + HttpUtility.UrlEncode(lMessageBoxProperties.Xml).Replace("'", "%27") + "', '382px', '635px');",
                                                      lcloMenuBuilder.Root);

                    }
                    else
                    {
                         lcloMenuBuilder.AddMenuItem(false,
                                                      SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("mnRedirect"),
                                                      "PerformAction('RedirectNow', '" + pItem.SerialNumber + "', 'ActionWindow', '" + 
                                                        pConfiguration.Styles.QuickSearch + "', '" + 
                                                        pConfiguration.Styles.QuickSearchTitle + "', '" + 
                                                        pConfiguration.Styles.Error + "', '" + 
                                                        pConfiguration.Styles.BorderedCell + "', '" + 
                                                        pItem.K2Server + "', '" + 
                                                        pConfiguration.Criteria.Platform + "', '" + 
                                                        pConfiguration.CSSFileRelativePath + "', '" + 
                                                        pConfiguration.ImageFolderRelativePath + "', '" + 
                                                        pConfiguration.JavascriptFolderRelativePath + "', '" + 
                                                        pConfiguration.ASPFolderRelativePath + "','" + 
                                                        clientID + "','" + 
                                                        pItem.OriginalDestination.Replace("\\","\\\\").Replace("'","\\'") + "');",
                                                      lcloMenuBuilder.Root);

                        lcloMenuBuilder.AddMenuItem(false,
                                                      SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("mnDelegate"),
                                                      "PerformAction('Delegate', '" + pItem.SerialNumber + "', 'ActionWindow', '" + 
                                                        pConfiguration.Styles.QuickSearch + "', '" + 
                                                        pConfiguration.Styles.QuickSearchTitle + "', '" + 
                                                        pConfiguration.Styles.Error + "', '" + 
                                                        pConfiguration.Styles.BorderedCell + "', '" + 
                                                        pItem.K2Server + "', '" + 
                                                        pConfiguration.Criteria.Platform + "', '" + 
                                                        pConfiguration.CSSFileRelativePath + "', '" + 
                                                        pConfiguration.ImageFolderRelativePath + "', '" + 
                                                        pConfiguration.JavascriptFolderRelativePath + "', '" + 
                                                        pConfiguration.ASPFolderRelativePath + "','" + 
                                                        clientID + "','" + 
                                                        pItem.OriginalDestination.Replace("\\","\\\\").Replace("'","\\'") + "');",
                                                      lcloMenuBuilder.Root);
                        

                    }
                }
            }

            // This separator is added in every status, so an Allocated item's menu starts with it,
            // followed only by view flow.
            lcloMenuBuilder.AddSeparator(lcloMenuBuilder.Root);

            // Data fields are offered only for items that are not Allocated.
            if (pItem.Status != SourceCode.Workflow.Client.WorklistStatus.Allocated)
            {
                if (pConfiguration.IsInSharePoint)
                {
                    // The data-fields pop-up gets only server, serial number, title and
                    // description.
                    lMessageBoxProperties = new SourceCode.Workflow.TaskList.Modal.ModalProperties();
                    lMessageBoxProperties.Add("K2Server", pItem.K2Server);
                    lMessageBoxProperties.Add("SerialNumber", pItem.SerialNumber);

                    lMessageBoxProperties.Add("Title", SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("JSDataFields"));
                    lMessageBoxProperties.Add("Description", SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("mnViewDataFields"));


                    lcloMenuBuilder.AddMenuItem(false,
                                                SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("mnDataFields"),
                                                "PerformPopAction('PopDataFields', '" + pConfiguration.ASPFolderRelativePath + "controls/DataFields.aspx', '" + clientID + "', null, '" + SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("JSDataFields") + "', '" + HttpUtility.UrlEncode(lMessageBoxProperties.Xml).Replace("'", "%27") + "', '368px', '620px');",
                                                lcloMenuBuilder.Root);


                }
                else
                {
                    // Outside IsInSharePoint, the fields are shown by a direct ShowDataFields call
                    // with serial number, client id and server.
                    lcloMenuBuilder.AddMenuItem(false,
                        SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("mnDataFields"),
                        "ShowDataFields('" + pItem.SerialNumber + "','" + clientID + "','" + pItem.K2Server + "');",
                        lcloMenuBuilder.Root);
                }
            }

            // View flow is the one entry every status gets. It passes the process instance id, the
            // item's server, the folder path, and the host server name and port.
            lcloMenuBuilder.AddMenuItem(false,
                                        SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("mnViewFlow"),
                                        "ShowViewFlow('" + pItem.ProcessInstance.ID + "','" + clientID + "','" + pItem.K2Server + "','" + pConfiguration.ASPFolderRelativePath + "','" + pConfiguration.K2HostServerName + "','" + pConfiguration.K2HostServerPort + "');",
                                        lcloMenuBuilder.Root);
            
            string[] menuActions = pItem.ActionsAsStringList.Split(',');            
            // The actions submenu requires an item that is not Allocated and has at least one
            // action.
            if (pItem.Status != SourceCode.Workflow.Client.WorklistStatus.Allocated && pItem.Actions.Count > 0)
            {         
                lcloMenuBuilder.AddSeparator(lcloMenuBuilder.Root);

                // AddSubMenu adds the title label first, so the actions appended with root as
                // their parent follow it.
                XmlElement root = lcloMenuBuilder.AddSubMenu(SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("mnActions"), string.Empty, lcloMenuBuilder.Root);
                int nonVisibleActionCount = 0;
                bool firstTime = false;
                foreach (SerializableWorkListItem.SerializableAction lccAction in pItem.Actions)
                {
                    firstTime = true;
                    // Only actions with a non-blank name and Batchable set become entries, and the
                    // counter tracks how many were added. Example: Approve (batchable), a blank
                    // name and Comment (not batchable) yield one entry, Approve.
                    if (lccAction.Name.Trim().Length > 0 && lccAction.Batchable == true)
                    {
                        nonVisibleActionCount += 1;
                    
                        if (pConfiguration.IsInSharePoint)
                        {
                            lMessageBoxProperties = new SourceCode.Workflow.TaskList.Modal.ModalProperties();
                            lMessageBoxProperties.Add("Title", SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("JSPerformActionHeading"));
                            lMessageBoxProperties.Add("Message", SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("JSPerformAction") + " \"" + lccAction.Name.Trim() + "\" action?");
                            lMessageBoxProperties.Add("Buttons", "Question");
                            lMessageBoxProperties.Add("Description", SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("mnPerformWorklistAction"));
                            lMessageBoxProperties.Add("SerialNumber", pItem.SerialNumber);
                            // The action name is trimmed wherever it is used: the message, the
                            // Action entry and the menu title.
                            lMessageBoxProperties.Add("Action", lccAction.Name.Trim());
                            lMessageBoxProperties.Add("OriginalDestination", pItem.OriginalDestination);
                            lMessageBoxProperties.Add("GenericAction", "PerformAction");
                            lMessageBoxProperties.Add("K2Server", pItem.K2Server);

                            lcloMenuBuilder.AddMenuItem(false,
                                        lccAction.Name.Trim(),
                                        "PerformPopAction('PopActionItem', '" + pConfiguration.ASPFolderRelativePath + "controls/MessageBox.aspx', '" + clientID + "', null, '" + SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("JSPerformActionHeading") + "', '" + HttpUtility.UrlEncode(lMessageBoxProperties.Xml).Replace("'", "%27") + "', '205px', '345px');",
                                        root);

                        }
                        else
                        {
                            // Here the action name is escaped, because it is the first
                            // single-quoted script argument.
                            lcloMenuBuilder.AddMenuItem(false,
                                        lccAction.Name.Trim(),
                                        "PerformAction('" + lccAction.Name.Trim().Replace("\\","\\\\").Replace("'","\\'") + "', '" + pItem.SerialNumber + "', 'ActionWindow', '" +
                                        pConfiguration.Styles.QuickSearch + "', '" +
                                        pConfiguration.Styles.QuickSearchTitle + "', '" +
                                        pConfiguration.Styles.Error + "', '" +
                                        pConfiguration.Styles.BorderedCell + "', '" +
                                        pItem.K2Server + "', '" +
                                        pConfiguration.Criteria.Platform + "', '" +
                                        pConfiguration.CSSFileRelativePath + "', '" +
                                        pConfiguration.ImageFolderRelativePath + "', '" +
                                        pConfiguration.JavascriptFolderRelativePath + "', '" +
                                        pConfiguration.ASPFolderRelativePath + "','" +
                                        clientID + "','" +
                                        pItem.OriginalDestination.Replace("\\","\\\\").Replace("'","\\'") + "');",
                            root);
                        }
                    }
                }

                // If no action qualified, a single mnNoActions entry that opens the item is added,
                // so the submenu is not left with only its label.
                if (firstTime == true && nonVisibleActionCount == 0)
                {
                    lcloMenuBuilder.AddMenuItem(false,
                                                SourceCode.Workflow.TaskList.Resources.GetAvailableResources().GetString("mnNoActions"),
                                                "PerformAction('Open', '" + pItem.Data.Replace("\\", "\\\\").Replace("'", "\\'") + "'," +
                                                    (pConfiguration.OpenInNewWindow ?
                                                        "'ActionWindow'" :
                                                        "'_self'") +
                                                        ",'','','','','','','','','','','','" + sOriginalDestination.Replace("\\", "\\\\").Replace("'", "\\'") + "', '" + (pConfiguration.Criteria.ManagedUser ?? "").Replace("\\", "\\\\").Replace("'", "\\'") + "');",
                                                root);
                }
            }

            // Returns the serialized XML; the id has already gone out through pMenuId.
            return lcloMenuBuilder.ToString();
        }


        /// <summary>
        /// Builds a flat menu of batch entries from a comma list. Each entry is flagged batch and
        /// calls BatchActions with the trimmed, escaped name, the style classes, the
        /// configuration's own server value, the platform and the folder paths.
        /// </summary>
        private static string SetupMenuForActions(ref string pMenuId,
                                                  string pActions,
                                                  TaskListConfigurationProperties pConfiguration)
        {
            MenuBuilder lcloMenuBuilder = new MenuBuilder(pConfiguration.Styles.ItemMenu);
            pMenuId = lcloMenuBuilder.MenuID;

            string[] menuActions = pActions.Split(',');
            // The list is used only when its first entry is non-blank. Empty input, or input such
            // as ,Approve, gives a menu with no entries that still has an id. Blank entries after
            // a non-blank first entry are skipped.
            if (menuActions.Length > 0 && !menuActions[0].Trim().Equals(string.Empty))
            {
                for (int i = 0; i < menuActions.Length; i++)
                {
                    if (menuActions[i].Trim().Length > 0)
                    {
                        lcloMenuBuilder.AddMenuItem(true,
                            menuActions[i].Trim(),
                            "BatchActions('" + menuActions[i].Trim().Replace("\\","\\\\").Replace("'","\\'") + "', '" +
                            pConfiguration.Styles.QuickSearch + "', '" +
                            pConfiguration.Styles.QuickSearchTitle + "', '" +
                            pConfiguration.Styles.Error + "', '" +
                            pConfiguration.Styles.BorderedCell + "', '" +
                            pConfiguration.K2Server + "', '" +
                            pConfiguration.Criteria.Platform + "', '" +
                            pConfiguration.CSSFileRelativePath + "', '" +
                            pConfiguration.ImageFolderRelativePath + "', '" +
                            pConfiguration.JavascriptFolderRelativePath + "', '" +
                            pConfiguration.ASPFolderRelativePath + "');",
                             lcloMenuBuilder.Root);

                    }
                }
            }
            return lcloMenuBuilder.ToString();
        }

    }


    /// <summary>
    /// Accumulates one menu as an XmlDocument. Root is the menu element, and items, separators and
    /// submenus are menuitem elements appended under whichever parent the caller passes.
    /// </summary>
    public class MenuBuilder
    {
        /// <summary>
        /// The document and the id are created once, in the constructor, and never replaced.
        /// </summary>
        private XmlDocument mMenuXmlDocument;
        private string mMenuID;

        public MenuBuilder(string pMenuClass)
        {
            this.InitializeMenuXml(pMenuClass);
        }

        /// <summary>
        /// The overload without an icon: an empty image URL means no iconSrc attribute is written.
        /// </summary>
        public XmlElement AddMenuItem(bool pIsBatch, string pTitle, string pScript, XmlElement pParent)
        {
            return this.AddMenuItem(pIsBatch, pTitle, pScript, String.Empty, pParent);
        }

        public XmlElement AddMenuItem(bool pIsBatch, string pTitle, string pScript, string pImageUrl, XmlElement pParent)
        {
            // Items, separators, submenus and labels all use the ie:menuitem name in the same
            // namespace, and differ by their type attribute or its absence.
            XmlElement lcloParent = mMenuXmlDocument.CreateElement("ie:menuitem", "http://www.tempuri.com");
            
            // Each item gets its own GUID-based id with the dashes removed, so ids never repeat
            // within a page.
            lcloParent.SetAttribute("id", "Menu" + System.Guid.NewGuid().ToString().Replace("-",string.Empty));
            lcloParent.SetAttribute("title", pTitle);
            lcloParent.SetAttribute("friendlyname", "Menu-" + pTitle);
            if(pIsBatch == true)
            {
                lcloParent.SetAttribute("batch", "true");
            }
            if (pImageUrl != string.Empty)
            {
                lcloParent.SetAttribute("iconSrc", pImageUrl);
            }
            // The script is stored as an attribute value. XML serialization escapes quotes and
            // ampersands in it, so the single-quoted script arguments come through unchanged.
            lcloParent.SetAttribute("onMenuClick", pScript);
            lcloParent.InnerText = pTitle;
            pParent.AppendChild(lcloParent);

            return lcloParent;
        }

        public void AddSeparator(XmlElement pParent)
        {
            // A separator carries only its type; it has no id, title or script.
            XmlElement lcloParent = mMenuXmlDocument.CreateElement("ie:menuitem", "http://www.tempuri.com");
            lcloParent.SetAttribute("type", "separator");
            pParent.AppendChild(lcloParent);
        }

        public XmlElement AddSubMenu(string pTitle, XmlElement pParent)
        {
            return AddSubMenu(pTitle, String.Empty, pParent);
        }

        /// <summary>
        /// The submenu element is appended to its parent before its label is added, so the label is
        /// its first child; later entries go under the returned element.
        /// </summary>
        public XmlElement AddSubMenu(string pTitle, string pImageUrl, XmlElement pParent)
        {
            XmlElement lcloItem = mMenuXmlDocument.CreateElement("ie:menuitem", "http://www.tempuri.com");
            lcloItem.SetAttribute("type", "submenu");

            if (pImageUrl != string.Empty)
            {
                lcloItem.SetAttribute("iconSrc", pImageUrl);
            }

            pParent.AppendChild(lcloItem);
            AddLabel(pTitle, lcloItem);
            return lcloItem;
        }

        public void AddLabel(string pTitle, XmlElement pItem)
        {
            XmlElement lcloItem = mMenuXmlDocument.CreateElement("ie:menuitem", "http://www.tempuri.com");
            
            lcloItem.SetAttribute("type", "label");
            lcloItem.InnerText = pTitle;
            
            pItem.AppendChild(lcloItem);
        }

        /// <summary>
        /// Serializes the whole document, root menu element included, as the markup placed into the
        /// page.
        /// </summary>
        public override string ToString()
        {
            return mMenuXmlDocument.InnerXml;
        }

        public string MenuID
        {
            get { return mMenuID; }            
        }

        public XmlElement Root
        {
            get { return mMenuXmlDocument.DocumentElement; }
        }

        /// <summary>
        /// Creates the root menu element with a generated id and the given CSS class. The dashes
        /// are removed from the id because it is used unquoted in the arrow's onclick script.
        /// </summary>
        private void InitializeMenuXml(string pMenuClass)
        {
            mMenuXmlDocument = new XmlDocument();
            XmlElement menu = mMenuXmlDocument.CreateElement("menu", "http://www.tempuri.com");

            mMenuID = "Menu" + System.Guid.NewGuid().ToString().Replace("-", string.Empty);
            menu.SetAttribute("id", mMenuID);
            menu.SetAttribute("class", pMenuClass);

            mMenuXmlDocument.AppendChild(menu);
            
        }
    }
}
