/*
 * Renders the static HTML shell of the task list control. RenderQuickSearchArea writes the toolbar
 * row (batch action, saved filter, quick search, configuration, refresh and out-of-office status),
 * the empty task list container and its sort menu in one pass. RenderDataFieldsTable and
 * RenderSleepTable write hidden panels, and RenderGroupBox returns a framed fragment as a string.
 * Literal markup goes through HtmlTextWriter format strings, with server controls rendered inline
 * between the pieces. Element ids are prefixed with the control's UniqueID so client script
 * functions that receive that id can find them. The SharePoint flag switches the border styling
 * and how the configuration dialog opens.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using SourceCode.Workflow.TaskList.K2Factory.Serializable;
using SourceCode.Workflow.TaskList.Modal;
using UserStatuses = SourceCode.Workflow.Client.UserStatuses;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    public partial class TaskListControlPage : CompositeControl, ICallbackEventHandler, IPostBackEventHandler, IDisposable
    {
        #region Private Functions
        /// <summary>
        /// Writes the whole quick search area as one nested table. The outer table's first row
        /// holds the hidden inputs and the toolbar, and its second row holds the task list div.
        /// Hidden start and last row inputs follow the outer div. Tags opened in one Write are
        /// closed only in later ones, so the calls and the RenderControl calls between them must
        /// keep their order, or the markup nests wrongly.
        /// </summary>
        private void RenderQuickSearchArea(HtmlTextWriter writer)
        {
            // Holds extra attribute text for the inner toolbar table. In SharePoint mode it adds
            // the light background and side and bottom borders. Otherwise it stays empty and the
            // table has no inline style.
            string ExtraStyles = "";
            if (CurrentConfiguration.IsInSharePoint) // only display border styling if in SharePoint mode
            {
                ExtraStyles = "style=\"padding-top:1px; background-color: #fcfcfc;border-bottom: #dbddde 1px solid; border-right: #dbddde 1px solid;border-left: #dbddde 1px solid;\"";
            }

            // The true set here is overwritten by the checks further down before the flag is ever
            // read.
            bool blnDisplayFilter = true;
            #region RenderQuick Search Box
            // The hidden inputs for configuration XML, sort column and sort type are left empty
            // here and carry only UniqueID-prefixed ids and friendlyname attributes. Only {0}
            // appears in this format string, so the remaining arguments do not change the output.
            writer.Write(
           @"<div style=""width:100%;"">
                            <table cellpadding=""0"" cellspacing=""0"" border=""0""  style=""width: 100%;"" id=""QuickSearch"">        
                                <tr>
                                    <td>
                                        <div style=""display:none"">
                                            <input id=""{0}_txtConfigurationXml"" friendlyname=""{0}_txtConfigurationXml"" style=""display:none""/>
                                            <input id=""{0}_txtSortColumn"" friendlyname=""{0}_txtSortColumn"" style=""display:none""/>
                                            <input id=""{0}_txtSortType"" friendlyname=""{0}_txtSortType"" style=""display:none""/>"
            , this.UniqueID, GetImagePath(), CurrentConfiguration.Styles.QuickSearchTitle);

            // Textbox used for Hidden Image Path
            txtImagesPath.ID = this.UniqueID + "_txtImagesPath";
            // The friendlyname attribute repeats the prefixed id so client script can look the
            // control up by either attribute.
            txtImagesPath.Attributes.Add("friendlyname", this.UniqueID + "_txtImagesPath");
            // RenderControl writes the textbox straight into the writer at this point, which
            // places it inside the hidden div opened by the previous Write.
            txtImagesPath.RenderControl(writer);

            // The ASP path textbox uses the same naming pattern and also renders inside the hidden
            // div.
            txtASPPath.ID = this.UniqueID + "_txtASPPath";
            txtASPPath.Attributes.Add("friendlyname", this.UniqueID + "_txtASPPath");
            txtASPPath.RenderControl(writer);
            // ExtraStyles is concatenated into the format string itself, not passed as an
            // argument. Any brace in it would be read as a format item, so that text must stay
            // free of braces. The batch row starts with display:none and shows only the localized
            // batch action label before the dropdown.
            writer.Write(
           @"</div>
                                    </td>
                                    <td style=""width:100%;"">
                                        <table width=""100%"" cellpadding=""0"" cellspacing=""0"" " + ExtraStyles + @">
                                            <tr>
                                                <td>
                                                    <table width=""100%"" border=""0"" cellpadding=""2"" cellspacing=""2"">
                                                        <tr friendlyname=""{0}_BatchRow"" style=""display:none"">
                                                            <td nowrap id=""BatchActionTitleCell"" class=""{2}"">
                                                                {3}:
                                                            </td>
                                                            <td style=""width:100%"">"
            , this.UniqueID, GetImagePath(), CurrentConfiguration.Styles.QuickSearchTitle, Resources.GetAvailableResources().GetString("lblBatchAction"));
            // The id attribute is added explicitly alongside ID, so the rendered element carries
            // the prefixed id whatever naming the server control applies.
            ddlBatch.ID = this.UniqueID + "_ddlBatch";
            ddlBatch.Attributes.Add("friendlyname", this.UniqueID + "_ddlBatch");
            ddlBatch.Attributes.Add("id", this.UniqueID + "_ddlBatch");
            // Changing the batch selection calls SelectBatchAction with this control's UniqueID,
            // so the script acts only on this instance.
            ddlBatch.Attributes.Add("onchange", "SelectBatchAction('" + this.UniqueID + "');");
            // Render Batch Action
            ddlBatch.RenderControl(writer);
            #region Render  Filters Dropdowns
            // Closes the batch cell and opens a right-aligned table that holds the filter, quick
            // search, configuration, refresh and status cells side by side.
            writer.Write(@"</td>    
                                        </tr>
                                    </table>
                                </td>
                                <td align=""right"">
                                    <table border=""0"" cellpadding=""2"" cellspacing=""2"">
                                        <tr>");

            // The filter label and dropdown are shown only when a filter object exists and holds
            // at least one item. A null filter and an empty list both hide them.
            if (filter != null)
            {
                if (filter.Filter.Count > 0)
                {
                    blnDisplayFilter = true;
                }
                else
                {
                    blnDisplayFilter = false;
                }
            }
            else
            {
                blnDisplayFilter = false;
            }

            // When hidden, the label cell gets an inline display:none appended directly after its
            // class attribute. The visible case adds nothing.
            writer.Write(@"<td id=""{0}_lblFilter"" align=""left"" nowrap class=""{2}""" + (blnDisplayFilter == false ? "style='display:none;'" : "") + @">
                                                                   {3}:
                                                               </td>
                                                               <td>"
                , this.UniqueID, GetImagePath(), CurrentConfiguration.Styles.QuickSearchTitle, Resources.GetAvailableResources().GetString("lblSelectedFilter"));
            // Render Filters 
            ddlFilter.ID = this.UniqueID + "_ddlFilter";
            // Like ddlBatch, the dropdown gets both a friendlyname and an explicit id attribute
            // with the same prefixed value.
            ddlFilter.Attributes.Add("friendlyname", this.UniqueID + "_ddlFilter");
            // Selecting another saved filter calls ChangeFilterItem with this control's UniqueID.
            ddlFilter.Attributes.Add("onchange", "ChangeFilterItem('" + this.UniqueID + "');");
            ddlFilter.Attributes.Add("id", this.UniqueID + "_ddlFilter");
            ddlFilter.CssClass = "ms-input";
            // The dropdown is hidden by its own style under the same condition as its label, so
            // both stay in sync.
            if (!blnDisplayFilter)
                ddlFilter.Style.Add("display", "none");

            // With a null filter, no items are added and the dropdown renders with whatever items
            // it already holds.
            if (filter != null)
            {
                foreach (SerializableFilterItem filterItem in filter.Filter)
                {
                    // The list item is built from the filter name alone, so the name serves as
                    // both the displayed text and the value.
                    ListItem item = new ListItem(filterItem.FilterName);
                    // An item flagged as the default filter is preselected in the rendered
                    // dropdown.
                    if (filterItem.DefaultFilter == true)
                        item.Selected = true;

                    ddlFilter.Items.Add(item);
                }
            }

            // Renders the filled dropdown into the cell opened by the Write above.
            ddlFilter.RenderControl(writer);
            #endregion
            // Closes the filter dropdown cell. The quick search label cell follows in the same
            // row.
            writer.Write(@"</td>");
            #region Render QuickSearch Dropdowns

            // Render Columns in Dropdown
            writer.Write(
           @"<td nowrap id=""QuickSearchTitleCell"" class=""{2}"">
                                                                {3}:
                                                            </td>
                                                            <td nowrap>"
            , this.UniqueID, GetImagePath(), CurrentConfiguration.Styles.QuickSearchTitle, Resources.GetAvailableResources().GetString("lblQuickSearch"));
            // The columns dropdown picks which column the quick search text applies to.
            ddlColumns.ID = this.UniqueID + "_ddlColumns";
            ddlColumns.Attributes.Add("friendlyname", this.UniqueID + "_ddlColumns");
            // Changing the column calls GenericAjax with the NewQS~True argument.
            ddlColumns.Attributes.Add("onchange", "GenericAjax(null,'" + this.UniqueID + "','NewQS~True')");
            ddlColumns.RenderControl(writer);

            // Closes the columns cell and opens a top-aligned cell for the search textbox.
            writer.Write(@"</td><td style=""vertical-align:top"">");

            // Textbox for Quick Search text
            txtQuickSearch.ID = this.UniqueID + "_txtQuickSearch";
            txtQuickSearch.Attributes.Add("friendlyname", this.UniqueID + "_txtQuickSearch");
            // Each key release calls SearchTextBox_OnKeyUp with this control's UniqueID. The blur
            // and focus handlers take no arguments.
            txtQuickSearch.Attributes.Add("onkeyup", "SearchTextBox_OnKeyUp('" + this.UniqueID + "')");
            txtQuickSearch.Attributes.Add("onblur", "SearchTextBox_OnBlur()");
            txtQuickSearch.Attributes.Add("onfocus", "SearchTextBox_SetFocus()");
            // Limits quick search input to 30 characters in the browser.
            txtQuickSearch.Attributes.Add("maxlength", "30");
            txtQuickSearch.RenderControl(writer);
            #endregion
            // Closes the quick search text cell.
            writer.Write(@"</td>");
            #region Render Configuration Image
            // This format string has no placeholders, so the arguments do not affect the written
            // text. It only opens the right-aligned configuration cell.
            writer.Write(
           @"<td align=""right"">"
        , this.UniqueID, GetImagePath(), _stateObjectID, (inDesignMode == true ? "display:none;" : ""),
        Resources.GetAvailableResources().GetString("altConfiguration"));

            // Adds a 5px top margin to the task list div further down, and stays empty outside
            // SharePoint.
            string styleConfig = "";
            // In SharePoint mode, the configuration icon opens FilterConfig.aspx through
            // PerformPopAction. Otherwise it calls FilterConfigTaskList directly.
            if (CurrentConfiguration.IsInSharePoint)
            {
                styleConfig = "margin-top: 5px;";

                #region PopFilterConfig
                // Collects the dialog title, description, web part id, user scope flag and
                // serialized filter into ModalProperties. Its Xml is passed to the popup as one
                // argument.
                ModalProperties props = new ModalProperties();
                props.Add("Title", Resources.GetAvailableResources().GetString("altConfiguration"));
                props.Add("Description", Resources.GetAvailableResources().GetString("altFilterConfigurationOptions"));
                props.Add("WebpartID", _stateWebPartID);
                props.Add("IsUserScope", IsUserScope.ToString());
                // The serialized filter is HTML-encoded before it goes into the properties. A null
                // filter sends an empty string.
                props.Add("FilterCriteria", HttpUtility.HtmlEncode(filter != null ? filter.Serialize() : string.Empty));
                // The properties XML is URL-encoded so it can sit inside a single-quoted
                // JavaScript string within the onclick attribute. The last two arguments give the
                // popup size as 530px by 700px.
                string onclick = "PerformPopAction('PopFilterConfig', '" + CurrentConfiguration.ASPFolderRelativePath + "controls/FilterConfig.aspx', '" + StateObjectID + "', null, 'Configuration', '" + HttpUtility.UrlEncode(props.Xml) + "', '530px', '700px');";
                #endregion


                // The onclick script is passed as argument {5}, not concatenated into the format
                // string, so any braces in it are written literally. In design mode, {3} adds
                // display:none and hides the icon.
                writer.Write(@"<img id=""{0}_Config"" src=""{1}config.gif"" alt=""{4}"" onclick=""{5}"" style=""cursor:hand;vertical-align:bottom;{3}""/></td>"
                        , this.UniqueID, GetImagePath(), _stateObjectID, (inDesignMode == true ? "display:none;" : ""),
                        Resources.GetAvailableResources().GetString("altConfiguration"),
                        onclick);
            }
            else
            {
                // Outside SharePoint, the icon calls FilterConfigTaskList with UniqueID and
                // _stateObjectID and uses the same design mode hiding.
                writer.Write(@"<img id=""{0}_Config"" src=""{1}config.gif"" alt=""{4}"" onclick=""FilterConfigTaskList('{0}','{2}')"" style=""cursor:hand;vertical-align:bottom;{3}""/></td>"
                        , this.UniqueID, GetImagePath(), _stateObjectID, (inDesignMode == true ? "display:none;" : ""),
                        Resources.GetAvailableResources().GetString("altConfiguration"));

            }
            #endregion

            #region Render Wait + Refresh Image
            // The wait animation starts hidden, and both it and the refresh icon call RefreshTasks
            // with this control's UniqueID. {2} is the refresh tooltip and {3} is the wait
            // tooltip.
            writer.Write(
           @"<td align=""right"">
                                <img id=""{0}_WaitAnimation"" style=""display: none;cursor:hand;"" src=""{1}blue_rotating_ball.gif"" alt=""{3}"" onclick=""RefreshTasks('{0}')"" />
                                <img id=""{0}_imgRefresh"" src=""{1}refresh_green2.gif"" alt=""{2}"" onclick=""RefreshTasks('{0}')"" style=""cursor:hand;vertical-align:bottom;""/>                
                            </td>"
        , this.UniqueID, GetImagePath()
        , Resources.GetAvailableResources().GetString("altRefresh"), Resources.GetAvailableResources().GetString("altWait"));
            #endregion

            #region Render Out Of Office Status
            // Starts as None so a status lookup failure still yields a defined value.
            UserStatuses outOfOfficeStatus = UserStatuses.None;
            // Any exception from GetOutOfOfficeStatus is swallowed and treated as None, so
            // rendering continues without a status icon.
            try
            {
                outOfOfficeStatus = GetOutOfOfficeStatus();
            }
            catch (Exception)
            {
                outOfOfficeStatus = UserStatuses.None;
            }
            string tooltip = "";
            string img = "";
            // Maps the status to a tooltip and image: Available gives imnon.gif, OOF gives
            // imnoff.gif, and None gives blank.gif with no tooltip. Any other value leaves both
            // strings empty, so src becomes the bare image folder path.
            switch (outOfOfficeStatus)
            {
                case UserStatuses.Available:
                    {
                        tooltip = Resources.GetAvailableResources().GetString("lblOOOInOffice");
                        img = "imnon.gif";
                        break;
                    }
                case UserStatuses.OOF:
                    {
                        tooltip = Resources.GetAvailableResources().GetString("lblOOOOutOffice");
                        img = "imnoff.gif";
                        break;
                    }
                case UserStatuses.None:
                    {
                        tooltip = "";
                        img = "blank.gif";
                        break;
                    }
            }
            // The status image keeps the WaitAnimationStatus id and shows the tooltip chosen above
            // as its alt text.
            writer.Write(
           @"<td align=""right"" valign=""bottom"" >
                            <img id=""{0}_WaitAnimationStatus""  src=""{1}{3}"" alt=""{2}"" />
                        </td>"
        , this.UniqueID, GetImagePath(), tooltip, img);
            #endregion

            // styleConfig is concatenated into the format string, so it too must contain no
            // braces. The task list div sizes itself with an Internet Explorer CSS expression to
            // the window's client height minus 80 pixels and scrolls its overflow.
            writer.Write(
           @"<td style=""width:2px"">
                                                                &nbsp;
                                                            </td>
                                                        </tr>
                                                     </table>
                                                 </td>
                                            </tr>
                                        </table>
                                    </td>
                                </tr>
                                <tr>
                                    <td align=""center"" colspan=""2"" valign=""top"" style=""height:100%;width:100%"">
                                        <table cellpadding=""0"" cellspacing=""0"" border=""0"" width=""100%"" style=""height:100%"">
                                            <tr>
                                                <td valign=""top"" style=""text-align: left;"">
             
                                       <div id=""{0}_TaskListTable"" style=""" + styleConfig + @"width:100%;height: expression(document.documentElement.clientHeight-80);overflow:auto;"">"
            , this.UniqueID, GetImagePath());
            // Render the default message in div
            string text = string.Empty;
            // Sets the initial text of the task list div. Design mode shows a fixed edit mode
            // note, and otherwise the localized loading label followed by three dots.
            if (inDesignMode)
            {
                text = "Edit Mode. <br /><br />";
            }
            else
            {
                text = Resources.GetAvailableResources().GetString("lblLoading") + "...";
            }
            // Closes the task list div and all open tables. It then writes a sort menu whose two
            // ie:menuitem entries call ClickedMenuOption with ASC or DESC. The hidden txtStartRow
            // and txtLastRow inputs carry _startRow and _lastRow to the client.
            writer.Write(text + @"</div>
                                                    <menu id=""{0}_MenuSort"" class=""ms-SrvMenuUI"">
                                                        <ie:menuitem id=""MenuItemSortAscending"" title=""{4}"" iconsrc=""{1}ewr048.gif""
                                                            onmenuclick=""ClickedMenuOption('ASC','{0}');"">{4}</ie:menuitem>
                                                        <ie:menuitem id=""MenuItemSortDescending"" title=""{5}"" iconsrc=""{1}ewr049.gif""
                                                            onmenuclick=""ClickedMenuOption('DESC','{0}');"">{5}</ie:menuitem>
                                                    </menu>
                                                </td>
                                            </tr>
                                        </table>
                                    </td>               
                                </tr>
                            </table>
                        </div>
                        <input id=""{0}_txtStartRow"" style=""display:none"" value=""{2}""/>
                        <input id=""{0}_txtLastRow"" style=""display:none"" value=""{3}""/>", UniqueID, GetImagePath(), _startRow, _lastRow,
                Resources.GetAvailableResources().GetString("mnSortA"),
                Resources.GetAvailableResources().GetString("mnSortD")
                );
            #endregion
        }

        /// <summary>
        /// Writes a hidden 500 by 250 pixel panel with an empty, vertically scrolling content div.
        /// The panel emits no data itself and relies on its UniqueID-prefixed ids to be located.
        /// </summary>
        private void RenderDataFieldsTable(HtmlTextWriter writer)
        {
            writer.Write(@"<div id=""{0}_DataFieldsTable"" style=""display:none;width:500px;height:250px"">
                        <table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width:98%"">
                            <tr>
                                <td>
                                    <div id=""{0}_DataFieldsTableContent"" style=""height:250px;overflow-y:auto;"">
                                    </div>                
                                </td>
                            </tr>
                        </table>
                    </div>", UniqueID);
        }

        /// <summary>
        /// Writes a hidden 270 by 105 pixel sleep panel with two radio buttons in the
        /// SleepTimeCheck group. Relative time is checked by default, with a duration of 1, up to 4
        /// characters, and a unit select defaulting to Days. The absolute date input starts
        /// disabled with its calendar icon hidden, matching the relative default. Placeholders {2}
        /// to {9} take the resource labels in the order passed, for example {4} is Days and {7} is
        /// Seconds.
        /// </summary>
        private void RenderSleepTable(HtmlTextWriter writer)
        {
            writer.Write(@"<div id=""{0}_SleepTable"" style=""display:none;width:270px;height:105px"">
                        <table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width:98%"">
                            <tr>
                                <td>
                                    <div id=""Div2"" style=""height:105px;overflow:hidden;"">
                                        <table>
                                            <tr>
                                                <td colspan=""3""><input type=""radio"" id=""{0}_RelativeTime"" checked name=""SleepTimeCheck"" onclick=""RelativeTime_Click('{0}')""/><label for=""RelativeTime"">{2}</label></td>
                                            </tr>
                                            <tr>
                                               
                                                <td>{3}:</td>
                                                <td><input type=""text"" class=""ms-input"" id=""{0}_SleepDuration"" value=""1"" style=""width:100px"" onkeypress=""checkKey()"" maxlength=""4""/></td>
                                                <td>
                                                    <select id=""{0}_cmbSleepUnit"" class=""ms-input"">
                                                        <option value=""Days"" selected>{4}</option>
                                                        <option value=""Hours"">{5}</option>
                                                        <option value=""Minutes"">{6}</option>
                                                        <option value=""Seconds"">{7}</option>
                                                    </select>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td colspan=""3""><input type=""radio"" id=""{0}_AbsoluteTime"" name=""SleepTimeCheck"" onclick=""AbsoluteTime_Click('{0}')""/><label for=""AbsoluteTime"">{8}</label></td>
                                            </tr>
                                            <tr>
                                                <td>{9}:</td>
                                                <td colspan=""2"">
                                                    <input type=""text"" id=""{0}_SleepDate"" class=""ms-input"" inclTime=""true"" dateformat=""yyyy/mm/dd"" disabled style=""background:whitesmoke""/><img id=""{0}_child_SleepDate"" src=""{1}WL_Calendar.gif"" onclick=""displaycalendar(this,this,true)"" style=""text-align:left;vertical-align:inherit;display:none;""><input type=""hidden"" id=""hid_{0}_SleepDate""/>
                                                </td>
                                            </tr>
                                        </table>
                                    </div>                
                                </td>
                            </tr>
                        </table>
                    </div>",
                    UniqueID,
                    GetImagePath(),
                    Resources.GetAvailableResources().GetString("lblRelativeTime"),
                    Resources.GetAvailableResources().GetString("lblDuration"),
                    Resources.GetAvailableResources().GetString("lblDays"),
                    Resources.GetAvailableResources().GetString("lblHours"),
                    Resources.GetAvailableResources().GetString("lblMinutes"),
                    Resources.GetAvailableResources().GetString("lblSeconds"),
                    Resources.GetAvailableResources().GetString("lblAbsoluteTime"),
                    Resources.GetAvailableResources().GetString("lblDate")
                    );
        }
        /// <summary>
        /// Returns, rather than writes, a framed group box with the title in the heading cell and
        /// the body in the content cell, both inserted as raw HTML without encoding. Because the
        /// result is plain concatenation and no format string, braces in title or body are kept as
        /// they are. Its images use paths relative to the parent Images folder.
        /// </summary>
        private string RenderGroupBox(string title, string body)
        {
            return @"
                                <table cellpadding=""0"" cellspacing=""0"" border=""0"" align=""center"" >
                                <tr>
                                    <td style=""width: 100%"">
                                        <table cellpadding=""0"" cellspacing=""0"" width=""100%"">
                                            <tr>
                                                <td class=""leftStepHead"" align=""left"" style=""height:20px;"">
                                                    &nbsp;</td>
                                                <td class=""SubHeadRepeat"" style=""height:20px;"">
                                                    <table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width: 100%"">
                                                        <tr>
                                                            <td>
                                                                <img height=""3px"" src=""../Images/spacer.gif""></td>
                                                        </tr>
                                                        <tr>
                                                            <td class=""black_heading"" id=""td13"">
                                                                " + title + @"
                                                            </td>
                                                        </tr>
                                                    </table>
                                                </td>
                                                <td class=""rightStepHead"" align=""right"" style=""height:20px;"">
                                                    &nbsp;</td>
                                            </tr>
                                        </table>
                                    </td>
                                </tr>
                                <tr>
                                    <td class=""borders"" valign=""top"">
                                        <table width=""100%"" cellpadding=""0"" cellspacing=""0"" border=""0"">
                                            <tr>
                                                <td valign=""top"" style=""width: 100%;"">
                                                    <table style=""width: 100%;"" cellspacing=""0"" cellpadding=""0"">
                                                        <tr>
                                                            <td colspan=""2"" valign=""top"" id=""Td14"">
                                                                " + body + @"
                                                                
                                                            </td>
                                                        </tr>
                                                    </table>
                                                </td>
                                            </tr>
                                        </table>
                                    </td>
                                </tr>
                                <tr style=""padding-bottom:3px;"">
                                    <td>
                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                            <tr>
                                                <td style=""vertical-align: top;"">
                                                    <img src=""../Images/blue_page_bot_left.gif"" /></td>
                                                <td class=""pageBorderBottom"" style=""width: 100%;"">
                                                    <img src=""../images/spacer.gif"" /></td>
                                                <td align=""left"" style=""vertical-align: top;"">
                                                    <img src=""../Images/blue_page_bot_rgt.gif"" /></td>
                                            </tr>
                                        </table>
                                    </td>
                                </tr>
                            </table>";

        }
        #endregion
    }
}
