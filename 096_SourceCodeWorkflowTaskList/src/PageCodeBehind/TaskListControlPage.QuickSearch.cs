/*
 * Builds the hidden delegate-assignment popup markup and handles the callback requests of the task
 * list control, which arrive as a string-keyed dictionary. PerformQuickSearch reads its parameters
 * from that dictionary and asks the host, through the SessionAlive event, whether the session is
 * alive. It then dispatches on the GenericAction value: to K2ROMWrapper worklist operations, to
 * the SaveSettings and SaveLayout host events, or to the AutoRefresh path, which adds search
 * filters and sort fields to CurrentConfiguration.Criteria and renders the table through
 * GetTableFromQuickSearch. Most branches put their reply in the shared _returnResult field as a
 * "~|~"-delimited string built by ConstructReturnResult and packException, and _startRow and
 * _lastRow carry paging state between these methods.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using K2F = SourceCode.Workflow.TaskList;
using K2ROMWrapper = SourceCode.Workflow.TaskList.K2Factory.K2ROMWrapper;
using Resources = SourceCode.Workflow.TaskList.Resources;
using SerializableFilter = SourceCode.Workflow.TaskList.K2Factory.Serializable.SerializableFilter;
using SerializableWorkList = SourceCode.Workflow.TaskList.K2Factory.Serializable.SerializableWorkList;
using SerializableWorkListItem = SourceCode.Workflow.TaskList.K2Factory.Serializable.SerializableWorkListItem;
using WorklistConfiguration = SourceCode.Workflow.TaskList.Configuration.TaskListConfigurationProperties;
using WorklistColumnInformation = SourceCode.Workflow.TaskList.Tables.Columns.ColumnInformation;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    /// <summary>
    /// Main WebControl for the Worklist Control.
    /// </summary>
    public partial class TaskListControlPage : CompositeControl, ICallbackEventHandler, IPostBackEventHandler, IDisposable
    {
        /// <summary>
        /// Renders the delegate table.
        /// </summary>
        /// <param name="writer">The writer.</param>
        private void RenderDelegateTable(HtmlTextWriter writer)
        {
            // The markup is passed to writer.Write as a composite format string, so any literal
            // brace added to it must be doubled. In the format, {0} is UniqueID, which prefixes
            // the element ids and is the argument to popupUserSearch; {1} is the image folder; {2}
            // to {6} are localized texts. When Styles.TableHeaderCellDivider is empty, the toolbar
            // edge images and column divider cells are left out. The header row has three columns
            // (user, type, view), and the scrolling body div starts with the lblNoData text until
            // the client fills it. The outer div starts hidden with display:none.
            writer.Write(@"<div id=""{0}_DelegateTable"" style=""display:none;z-index: 9030;width: 600px;height:250px;"">
                            <table cellpadding=""0"" cellspacing=""0"" style=""width:100%;"">
                                <tr>
                                    <td align=""left"">
                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                            <tr>"
                                            + (CurrentConfiguration.Styles.TableHeaderCellDivider != "" ? @"<td valign=""top"">
                                                    <img src=""{1}toolbar_left.gif"" /></td>" : "") +
                                                @"<td onclick=""popupUserSearch('{0}');"" style=""cursor: hand;"" class=""button_bar_repeat"" nowrap=""nowrap"">
                                                    <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                                        <tr>
                                                            <td>
                                                                <img src=""{1}add_large.gif""/>
                                                            </td>
                                                            <td>
                                                                &nbsp;
                                                            </td>
                                                            <td style=""WHITE-SPACE: nowrap"">
                                                                {2}
                                                            </td>
                                                        </tr>
                                                    </table>
                                                </td>
                                                <td class=""button_bar_repeat"">&nbsp;<td>
                                                <td class=""button_bar_repeat"">
                                                    <img class=""menu_devider"" /></td>
                                                <td width=""100%"" class=""button_bar_repeat"">
                                                </td>" + (CurrentConfiguration.Styles.TableHeaderCellDivider != "" ? @"<td valign=""top"" align=""right"">
                                                    <img src=""{1}toolbar_right-.gif"" /></td>" : "") +
                                           @"</tr>
                                        </table>
                                    </td>
                                </tr>    
                                <tr>
                                    <td style=""height:1px""></td>
                                </tr>                            
                                <tr>
                                    <td style=""WIDTH: 100%;"" vAlign=""top"" align=""center"">
                                        <table style=""WIDTH: 100%;"" cellpadding=""0"" cellspacing=""0"" border=""0"">
                                            <tr>
                                                <td>
                                                    <table style=""WIDTH: 100%;"" cellpadding=""0"" cellspacing=""0"" border=""0"" id=""{0}_tblDelegateAssignment"">
                                                        <tr id=""HeaderID{0}_DelegateAssignment"">"
                                                                + (CurrentConfiguration.Styles.TableHeaderCellDivider != "" ? @"<th class=""ms-vh-div"" style=""WIDTH: 1px"" vAlign=""middle""><IMG src=""{1}column_left.gif"" /></th>" : "") +
                                                                @"<th class=""ms-vh2"">{3}</th>"
                                                                + (CurrentConfiguration.Styles.TableHeaderCellDivider != "" ? @"<th class=""ms-vh-div"" style=""WHITE-SPACE: nowrap"" vAlign=""middle""><IMG src=""{1}column_devider.gif"" /></th>" : "") +
                                                                @"<th class=""ms-vh2"">{4}</th>"
                                                                + (CurrentConfiguration.Styles.TableHeaderCellDivider != "" ? @"<th class=""ms-vh-div"" style=""WHITE-SPACE: nowrap"" vAlign=""middle""><IMG src=""{1}column_devider.gif"" /></th>" : "") +
                                                                @"<th class=""ms-vh2"">{5}</th>"
                                                                + (CurrentConfiguration.Styles.TableHeaderCellDivider != "" ? @"<th class=""ms-vh-div"" vAlign=""middle"" align=""right""><IMG src=""{1}column_right.gif"" align=""right"" /></th>" : "") +
                                                          @"</tr>
                                                    </table>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td class=""darkerTableBorder"">
                                                    <div id=""BodyID{0}_DelegateAssignment"" style=""height:200px; overflow-y: scroll; overflow-x: hidden;WIDTH: 100%;"">
                                                        {6}
                                                    </div>
                                                </td>
                                            </tr>
                                        </table>     
                                    </td>
                                </tr>
                            </table>
                            </div>",
                UniqueID,
                GetImagePath(),
                Resources.GetAvailableResources().GetString("lblAddDelegate"),
                Resources.GetAvailableResources().GetString("lblUser"),
                Resources.GetAvailableResources().GetString("lblType"),
                Resources.GetAvailableResources().GetString("lblView"),
                Resources.GetAvailableResources().GetString("lblNoData"));
        }

        /// <summary>
        /// Performs a quick search.
        /// </summary>
        /// <param name="nameValueTable">The name value table.</param>
        private void PerformQuickSearch(Dictionary<string, string> nameValueTable)
        {
            // errorString collects the message text that the confirmation branches send back.
            // Exception branches overwrite it or ignore it.
            string errorString = string.Empty;
            string returnAction = string.Empty;
            try
            {
                try
                {
                    if (nameValueTable.ContainsKey("WorkListItems"))
                    {
                        string workListItems = nameValueTable["WorkListItems"];
                    }

                    // Only Filter and SelectedFilter are URL-decoded here; every other value is
                    // used exactly as it arrived in the dictionary.
                    string filterList = nameValueTable.ContainsKey("Filter") ? HttpUtility.UrlDecode(nameValueTable["Filter"]) : "";
                    if (nameValueTable.ContainsKey("Configuration"))
                    {
                        string configuration = nameValueTable["Configuration"];
                    }

                    // A missing key yields an empty string, so later comparisons such as
                    // SortColumn != "" treat an absent key and a blank value the same way.
                    string column = nameValueTable.ContainsKey("Column") ? nameValueTable["Column"] : "";
                    string sortColumn = nameValueTable.ContainsKey("SortColumn") ? nameValueTable["SortColumn"] : "";
                    string selectedFilter = nameValueTable.ContainsKey("SelectedFilter") ? HttpUtility.UrlDecode(nameValueTable["SelectedFilter"]) : "";
                    string sortType = nameValueTable.ContainsKey("SortType") ? nameValueTable["SortType"] : "";
                    string genericAction = nameValueTable.ContainsKey("GenericAction") ? nameValueTable["GenericAction"] : "";
                    string serialNumber = nameValueTable.ContainsKey("SerialNumber") ? nameValueTable["SerialNumber"] : "";
                    string action = nameValueTable.ContainsKey("Action") ? nameValueTable["Action"] : "";
                    string currentK2Server = nameValueTable.ContainsKey("K2Server") ? nameValueTable["K2Server"] : "";
                    if (nameValueTable.ContainsKey("securityLabel"))
                    {
                        string securityLabel = nameValueTable["securityLabel"];
                    }
                    else
                    {
                        string securityLabel = CurrentConfiguration.SecurityLabel;
                    }

                    // A request without GenericAction, or with an empty one, falls through to the
                    // AutoRefresh case, which re-runs the search and re-renders the table.
                    if (genericAction == "")
                    {
                        genericAction = "AutoRefresh";
                    }

                    string workItemDestinations = nameValueTable.ContainsKey("OriginalDestinations") ? nameValueTable["OriginalDestinations"] : "";
                    // Boolean.Parse accepts only "true" or "false" in any letter case, and
                    // Convert.ToInt32 needs a numeric string. Any other value throws here, and the
                    // inner catch turns it into a feIncorrectParameters error reply. When StartRow
                    // is absent, paging starts at row 1.
                    bool NewQuickSearch = nameValueTable.ContainsKey("NewQS") ? Boolean.Parse(nameValueTable["NewQS"].ToString()) : false;
                    _startRow = nameValueTable.ContainsKey("StartRow") ? Convert.ToInt32(nameValueTable["StartRow"].ToString()) : 1;
                    _lastRow = nameValueTable.ContainsKey("LastRow") ? Boolean.Parse(nameValueTable["LastRow"].ToString()) : false;

                    // Action name the client receives with a successful refresh; it is used when
                    // the rendered table is sent back.
                    string returnResult = "AutoRefresh";


                    // The host decides liveness in its SessionAlive handler by setting IsAlive on
                    // these arguments. When IsAlive ends up false, no action runs and the reply is
                    // the "[redirecttologin]" marker.
                    SessionAliveEventArgs evnts = new SessionAliveEventArgs();

                    if (SessionAlive != null)
                    {
                        SessionAlive(this, evnts);
                    }

                    if (evnts.IsAlive)
                    {

                        switch (genericAction)
                        {
                            // The items are checked with TestWorklistItems before the action is
                            // applied, so an item that can no longer be reached gets a
                            // feInfo/feNoItem notice instead of an error from ApplyActions.
                            case "PerformAction":
                                try
                                {
                                    try
                                    {
                                        K2ROMWrapper.TestWorklistItems(serialNumber, currentK2Server, CurrentConfiguration.Criteria.Platform, CurrentConfiguration, workItemDestinations);
                                    }
                                    catch
                                    {
                                        // The break inside this catch leaves the whole switch, so
                                        // ApplyActions is skipped and the notice becomes the
                                        // reply.
                                        _returnResult = ConstructReturnResult(Resources.GetAvailableResources().GetString("feInfo"), Resources.GetAvailableResources().GetString("feNoItem"));
                                        break;
                                    }

                                    K2ROMWrapper.ApplyActions(action, serialNumber, "", currentK2Server, CurrentConfiguration.Criteria.Platform, CurrentConfiguration, workItemDestinations);
                                    // Confirmation text is built from resources around the action
                                    // name; for example, action "Approve" gives feAction + "
                                    // 'Approve' " + feCompleted.
                                    errorString = errorString + Resources.GetAvailableResources().GetString("feAction") + " '" + action + "' " + Resources.GetAvailableResources().GetString("feCompleted");
                                    _returnResult = ConstructReturnResult("Confirmation", errorString);
                                }
                                catch (Exception ex)
                                {
                                    _returnResult = ConstructReturnResult("ShowError", packException(ex.Message, "error"));
                                }
                                break;

                            // Unlike the other action cases, the redirect does not call
                            // TestWorklistItems first. The target user token comes from the
                            // selectedUser entry, or is empty when that entry is absent.
                            case "PerformActionRedirect":
                                {
                                    string selectedUserToken = nameValueTable.ContainsKey("selectedUser") ? nameValueTable["selectedUser"] : "";
                                    try
                                    {
                                        K2ROMWrapper.RedirectItems(serialNumber, selectedUserToken, currentK2Server, CurrentConfiguration.Criteria.Platform, CurrentConfiguration, workItemDestinations);
                                        errorString += Resources.GetAvailableResources().GetString("feRedirected");
                                        _returnResult = ConstructReturnResult("Confirmation", errorString);
                                    }
                                    catch (Exception ex)
                                    {
                                        _returnResult = ConstructReturnResult("ShowError", packException(ex.Message, "error"));
                                    }
                                    break;
                                }

                            // If TestWorklistItems throws here, the catch below produces a
                            // ShowError reply carrying the exception message, not the feNoItem
                            // notice used by PerformAction.
                            case "PerformActionRelease":
                                try
                                {
                                    K2ROMWrapper.TestWorklistItems(serialNumber, currentK2Server, CurrentConfiguration.Criteria.Platform, CurrentConfiguration, workItemDestinations);
                                    K2ROMWrapper.ReleaseItems(serialNumber, currentK2Server, CurrentConfiguration.Criteria.Platform, CurrentConfiguration, workItemDestinations);
                                    errorString += Resources.GetAvailableResources().GetString("feReleased");
                                    _returnResult = ConstructReturnResult("Confirmation", errorString);
                                }
                                catch (Exception ex)
                                {
                                    _returnResult = ConstructReturnResult("ShowError", packException(ex.Message, "error"));
                                }
                                break;
                            case "PerformActionSleep":
                                // duration is in seconds. It is taken either from Duration and
                                // Unit, or from SleepDate counted from now.
                                int duration = 0;
                                if (nameValueTable.ContainsKey("Unit") && nameValueTable.ContainsKey("Duration"))
                                {
                                    var durationValue = nameValueTable.ContainsKey("Duration") ? Convert.ToInt32(nameValueTable["Duration"]) : 0;
                                    string unit = nameValueTable.ContainsKey("Unit") ? nameValueTable["Unit"] : "";
                                    // Converts the count into seconds; for example, Duration 2
                                    // with Unit "Hours" gives 2 * 3600 = 7200. An unrecognised
                                    // unit leaves duration at 0.
                                    switch (unit)
                                    {
                                        case "Days":
                                            duration = durationValue * 86400;
                                            break;
                                        case "Hours":
                                            duration = durationValue * 3600;
                                            break;
                                        case "Minutes":
                                            duration = durationValue * 60;
                                            break;
                                        case "Seconds":
                                            duration = durationValue;
                                            break;
                                    }
                                }
                                else
                                {
                                    // SleepDate is read as "year,month,day..." before a 'T'. Only
                                    // the first two characters of the day part are parsed, so the
                                    // day must be written with two digits.
                                    string strDue = nameValueTable.ContainsKey("SleepDate") ? nameValueTable["SleepDate"] : "";
                                    DateTime dueTime = DateTime.Now;
                                    string[] dates = null;

                                    dates = strDue.Split('T');
                                    // These parses run outside the try below. A missing or
                                    // malformed SleepDate throws to the inner catch of the method
                                    // and gives a feIncorrectParameters reply.
                                    int year = int.Parse(dates[0].Split(',')[0]);
                                    int month = int.Parse(dates[0].Split(',')[1]);
                                    int day = int.Parse(dates[0].Split(',')[2].Substring(0, 2));

                                    // The target time is 23:23:59 local time on the chosen day.
                                    // The sleep length is the number of seconds from now until
                                    // then, rounded by Convert.ToInt32, so a day already past
                                    // gives a negative value.
                                    dueTime = new DateTime(year, month, day, 23, 23, 59, 0);

                                    duration = Convert.ToInt32(dueTime.Subtract(DateTime.Now).TotalSeconds);
                                }
                                try
                                {
                                    K2ROMWrapper.TestWorklistItems(serialNumber, currentK2Server, CurrentConfiguration.Criteria.Platform, CurrentConfiguration, workItemDestinations);
                                    K2ROMWrapper.SleepItems(serialNumber, duration, currentK2Server, CurrentConfiguration.Criteria.Platform, CurrentConfiguration, workItemDestinations);
                                    errorString = errorString + Resources.GetAvailableResources().GetString("feAction") + " '" + action + "' " + Resources.GetAvailableResources().GetString("feCompleted");
                                    _returnResult = ConstructReturnResult("Confirmation", errorString);
                                }
                                catch (Exception ex)
                                {
                                    _returnResult = ConstructReturnResult("ShowError", packException(ex.Message, "error"));
                                }
                                break;

                            // Fetches a single item by serial number and returns the data-fields
                            // HTML under the displayDataFields action name, so the client routes
                            // it to the same handler that asked for it. The using block disposes
                            // the item once the table text is built.
                            case "displayDataFields":
                                try
                                {
                                    using (SerializableWorkListItem WorkListItem = K2ROMWrapper.GetWorkListItem(serialNumber, currentK2Server, CurrentConfiguration, workItemDestinations))
                                    {
                                        errorString = K2F.Tables.BuildDynamicTable.ConfigureDataFieldsTable(WorkListItem, CurrentConfiguration, currentK2Server, UniqueID);
                                        _returnResult = ConstructReturnResult(genericAction, errorString);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _returnResult = ConstructReturnResult("ShowError", packException(ex.Message, "error"));
                                }
                                break;

                            case "LoadActionsForProcess":
                                try
                                {
                                    if (nameValueTable.ContainsKey("AuthMode"))
                                    {
                                        string authMode = nameValueTable["AuthMode"];
                                    }
                                    if (nameValueTable.ContainsKey("UserName"))
                                    {
                                        string userName = nameValueTable["UserName"];
                                    }
                                    if (nameValueTable.ContainsKey("Password"))
                                    {
                                        string password = nameValueTable["Password"];
                                    }
                                    if (nameValueTable.ContainsKey("SecLabel"))
                                    {
                                        string secLabel = nameValueTable["SecLabel"];
                                    }
                                    // ApplyFilter is called with an empty filter and true before
                                    // the item is fetched; the same call precedes the rights load
                                    // and the rights save below.
                                    ApplyFilter("", true);
                                    using (SerializableWorkListItem WorkListItem = K2ROMWrapper.GetWorkListItems(serialNumber, currentK2Server, CurrentConfiguration))
                                    {
                                        string actInstId = WorkListItem.ActivityInstance.ActID.ToString();
                                        string returnValue = string.Empty;
                                        // Each action name is trimmed and followed by "~"; actions
                                        // "Approve" and "Decline" give "Approve~Decline~". When
                                        // Actions is null the payload is an empty string.
                                        if (WorkListItem.Actions != null)
                                        {
                                            foreach (SerializableWorkListItem.SerializableAction item in WorkListItem.Actions)
                                            {
                                                returnValue = returnValue + item.Name.Trim() + "~";

                                            }
                                        }
                                        _returnResult = ConstructReturnResult(genericAction, returnValue);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _returnResult = ConstructReturnResult("ShowError", packException(ex.Message, "error"));
                                }
                                break;

                            case "SaveUserActionInstanceRights":
                                try
                                {
                                    // Absent SaveValues or DeleteValues keys are passed on as
                                    // empty strings.
                                    string saveValues = nameValueTable.ContainsKey("SaveValues") ? nameValueTable["SaveValues"] : "";
                                    string deleteValues = nameValueTable.ContainsKey("DeleteValues") ? nameValueTable["DeleteValues"] : "";
                                    // The feDelegated text is prepared before the save runs. If
                                    // SaveUserActionInstanceRights throws, the catch replaces the
                                    // reply, so this text is not sent.
                                    errorString += Resources.GetAvailableResources().GetString("feDelegated");
                                    ApplyFilter("", true);

                                    SaveUserActionInstanceRights(saveValues, deleteValues, currentK2Server, CurrentConfiguration, workItemDestinations);

                                    _returnResult = ConstructReturnResult("Confirmation", errorString);
                                }
                                catch (Exception ex)
                                {
                                    _returnResult = ConstructReturnResult("ShowError", packException(ex.Message, "error"));
                                }
                                break;

                            case "LoadUserActionInstanceRightsAndActions":
                                try
                                {
                                    string returnValue = "";
                                    string rightExist = string.Empty;
                                    try
                                    {
                                        // LoadUserActionInstanceRights returns the rights text and
                                        // reports rightExist through its out parameter. A failure
                                        // here is reported on its own, and the break leaves the
                                        // switch at once.
                                        returnValue += LoadUserActionInstanceRights(serialNumber, currentK2Server, CurrentConfiguration, workItemDestinations, out rightExist);

                                    }
                                    catch (Exception ex)
                                    {
                                        _returnResult = ConstructReturnResult("ShowError", packException(ex.Message, "error"));
                                        break;
                                    }
                                    // The payload sends rightExist and the rights text separated
                                    // by "☺", so the client can split the two values on that
                                    // character.
                                    _returnResult += ConstructReturnResult(genericAction, rightExist + "☺" + returnValue);
                                }
                                catch (Exception ex)
                                {
                                    _returnResult = ConstructReturnResult("ShowError", packException(ex.Message, "error"));
                                }
                                break;

                            case "LoadUserActionInstanceRights":
                                try
                                {
                                    string returnValue = "";
                                    string rightExist = string.Empty;
                                    ApplyFilter("", true);

                                    try
                                    {
                                        returnValue += LoadUserActionInstanceRights(serialNumber, currentK2Server, CurrentConfiguration, workItemDestinations, out rightExist);
                                    }
                                    catch (Exception ex)
                                    {
                                        _returnResult = ConstructReturnResult("ShowError", packException(ex.Message, "error"));
                                        break;
                                    }
                                    // This case sends only the rights text, without the rightExist
                                    // prefix and separator of the combined case above.
                                    _returnResult = ConstructReturnResult(genericAction, returnValue);
                                }
                                catch (Exception ex)
                                {
                                    _returnResult = ConstructReturnResult("ShowError", packException(ex.Message, "error"));
                                }
                                break;

                            case "SaveSetting":
                                {
                                    // With no SaveSettings handler attached, the switch is left
                                    // without writing _returnResult, so the reply is whatever that
                                    // field already held.
                                    if (SaveSettings == null)
                                    {
                                        break;
                                    }
                                    try
                                    {
                                        string settingValue = nameValueTable.ContainsKey("SaveValue") ? nameValueTable["SaveValue"] : "";
                                        // The reply payload becomes "Success|true|Success|" under
                                        // the SaveSettingConfirmation action. It is prepared
                                        // before the handler runs; an exception from the handler
                                        // replaces it with a ShowError reply.
                                        errorString += ("Success|true");
                                        if (SaveSettings != null)
                                            SaveSettings(this, new SettingsEventArgs(settingValue));
                                        _returnResult = ConstructReturnResult("SaveSettingConfirmation", errorString + "|Success|");
                                    }
                                    catch (Exception ex)
                                    {
                                        _returnResult = ConstructReturnResult("ShowError", packException(ex.Message, "error"));


                                    }
                                    break;
                                }

                            case "SaveLayout":
                                {
                                    // As with SaveSetting, a missing SaveLayout handler leaves
                                    // _returnResult unchanged.
                                    if (SaveLayout == null)
                                    {
                                        break;
                                    }
                                    try
                                    {
                                        string groupBy = nameValueTable.ContainsKey("GroupBy") ? nameValueTable["GroupBy"] : "";
                                        string columnSet = nameValueTable.ContainsKey("ColumnSet") ? nameValueTable["ColumnSet"] : "";
                                        string customColumns = nameValueTable.ContainsKey("CustomColumns") ? nameValueTable["CustomColumns"] : "";

                                        SaveLayout(this, new LayoutEventArgs(groupBy, columnSet, customColumns));
                                        errorString += Resources.GetAvailableResources().GetString("feSettingsSaved");
                                        // Only the presence of the outofofficeexceptionthrown key
                                        // is checked, not its value; when it is present, a red
                                        // notice is added after the feSettingsSaved text.
                                        if (nameValueTable.ContainsKey("outofofficeexceptionthrown"))
                                        {
                                            errorString += "<br><span style='color:red'>However the out of office settings where not saved</span>";
                                        }
                                        _returnResult = ConstructReturnResult("Confirmation", errorString);
                                    }
                                    catch (Exception ex)
                                    {
                                        _returnResult = ConstructReturnResult("ShowError", packException(ex.Message, "error"));
                                    }
                                    break;
                                }
                            case "GetOutOfOfficeUsers":
                                try
                                {
                                    // Setting XmlResolver to null stops LoadXml from fetching any
                                    // external resource the document refers to. An absent UsersXml
                                    // gives an empty string, which LoadXml rejects with an
                                    // exception that ends up as a ShowError reply.
                                    string returnXml = nameValueTable.ContainsKey("UsersXml") ? nameValueTable["UsersXml"] : "";
                                    System.Xml.XmlDocument updatedUsersXml = new System.Xml.XmlDocument();
                                    updatedUsersXml.XmlResolver = null;
                                    updatedUsersXml.LoadXml(returnXml);
                                    XmlDocument result = GetOutOfOfficeUsers(updatedUsersXml);
                                    _returnResult = ConstructReturnResult("OOOUsersConfirmation", result.OuterXml);
                                }
                                catch (Exception ex)
                                {
                                    _returnResult = ConstructReturnResult("ShowError", packException(ex.Message, "error"));
                                }

                                break;
                            case "AutoRefresh":
                                try
                                {
                                    // mimic quick search logic
                                    try
                                    {
                                        // The selected saved filter is applied first, and the
                                        // quick-search conditions below are added to the criteria
                                        // it produced.
                                        ApplyFilter(selectedFilter, false);

                                        string calendartitle;
                                        string calendarimage;
                                        SourceCode.Workflow.Client.UserStatuses UserStatus;

                                        if (CurrentConfiguration.EnablePaging)
                                        {
                                            string pagerAction = nameValueTable.ContainsKey("PagerAction") ? nameValueTable["PagerAction"] : "";

                                            // Previous moves back one page; for example, _startRow
                                            // 21 with ItemsPerPage 10 gives 11, and a result below
                                            // zero, such as 5 - 10, is set to 1. Next adds
                                            // ItemsPerPage. Any other PagerAction keeps the
                                            // StartRow the client sent.
                                            switch (pagerAction)
                                            {
                                                case "Previous":
                                                    int newStartRow = _startRow - CurrentConfiguration.ItemsPerPage;
                                                    _startRow = (newStartRow >= 0 ? newStartRow : 1);
                                                    break;

                                                case "Next":
                                                    _startRow += CurrentConfiguration.ItemsPerPage;
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            // When paging is off, the number of items fetched is
                                            // capped at MaximumItems.
                                            CurrentConfiguration.Criteria.Count = CurrentConfiguration.MaximumItems;
                                        }

                                        if (filterList != "")
                                        {
                                            DateTime newTime = new DateTime();

                                            List<WorklistColumnInformation> columnsToSearch = new List<WorklistColumnInformation>();
                                            // The column value is compared with the localized
                                            // lblAll text, the same text SetupSearchDropDown puts
                                            // first in the drop-down. Any other value must match a
                                            // column Name; when none matches, Find returns null
                                            // and reading ServerName below throws, which the catch
                                            // turns into an error label.
                                            if (column == Resources.GetAvailableResources().GetString("lblAll"))
                                            {
                                                columnsToSearch = CurrentConfiguration.Columns;
                                            }
                                            else
                                            {
                                                columnsToSearch.Add(CurrentConfiguration.Columns.Find(delegate(WorklistColumnInformation tempColumn)
                                                 {
                                                     return tempColumn.Name == column;
                                                 }));
                                            }

                                            // The first condition added uses AndBracket and the
                                            // later ones use Or, so the matches across columns are
                                            // joined by Or. isFirstItem changes only when a
                                            // condition is actually added, so skipped columns do
                                            // not use up the AndBracket.
                                            bool isFirstItem = true;

                                            foreach (WorklistColumnInformation searchColumn in columnsToSearch)
                                            {
                                                if (searchColumn.ServerName != null)
                                                {
                                                    SourceCode.Workflow.Client.WCLogical operation;
                                                    if (isFirstItem)
                                                    {
                                                        operation = SourceCode.Workflow.Client.WCLogical.AndBracket;
                                                    }
                                                    else
                                                    {
                                                        operation = SourceCode.Workflow.Client.WCLogical.Or;
                                                    }

                                                    switch (K2F.Configuration.Resolver.Resolver.ResolveType(searchColumn.ServerName))
                                                    {
                                                        // Text columns get a contains match; the search
                                                        // "inv" becomes Like "%inv%".
                                                        case "System.String":
                                                            CurrentConfiguration.Criteria.AddFilterField(operation, K2F.Configuration.Resolver.Resolver.ResolveColumn(searchColumn.ServerName), SourceCode.Workflow.Client.WCCompare.Like, "%" + filterList + "%");
                                                            isFirstItem = false;
                                                            break;
                                                        case "System.DateTime":
                                                            {
                                                                // Date columns are filtered only when the search
                                                                // text parses as a date; otherwise that column adds
                                                                // nothing. A value at exactly midnight covers the
                                                                // whole day from 00:00:00 to 23:59:59, while any
                                                                // other time gives a window from that time to one
                                                                // second later.
                                                                if (DateTime.TryParse(filterList, out newTime))
                                                                {
                                                                    DateTime end = DateTime.Parse(filterList);
                                                                    DateTime startTime, endTime;
                                                                    if (end.Hour == 0 && end.Minute == 0 && end.Second == 0)
                                                                    {
                                                                        startTime = new DateTime(end.Year, end.Month, end.Day, 0, 0, 0);
                                                                        endTime = new DateTime(end.Year, end.Month, end.Day, 23, 59, 59);
                                                                    }
                                                                    else
                                                                    {
                                                                        startTime = end;
                                                                        endTime = end.AddSeconds(1);
                                                                    }

                                                                    CurrentConfiguration.Criteria.AddFilterField(operation, K2F.Configuration.Resolver.Resolver.ResolveColumn(searchColumn.ServerName), SourceCode.Workflow.Client.WCCompare.GreaterOrEqual, startTime);
                                                                    CurrentConfiguration.Criteria.AddFilterField(SourceCode.Workflow.Client.WCLogical.And, K2F.Configuration.Resolver.Resolver.ResolveColumn(searchColumn.ServerName), SourceCode.Workflow.Client.WCCompare.LessOrEqual, endTime);
                                                                    isFirstItem = false;
                                                                }
                                                                break;
                                                            }
                                                    }
                                                }
                                            }

                                            // A new quick search with a non-empty filter restarts
                                            // at row 1, so results are not shown from the middle
                                            // of a shorter list.
                                            if (NewQuickSearch)
                                            {
                                                _startRow = 1;
                                            }
                                        }

                                        if (CurrentConfiguration.EnablePaging)
                                        {
                                            // Paging runs after every filter has been added, so it
                                            // applies to the filtered criteria.
                                            ApplyPaging();
                                        }

                                        StringWriter sWriter = new StringWriter();
                                        HtmlTextWriter hWriter = new HtmlTextWriter(sWriter);
                                        // GetTableFromQuickSearch adds the sort fields, fetches
                                        // the items, renders them into this string writer, and
                                        // updates _lastRow.
                                        GetTableFromQuickSearch(hWriter, filterList, column, sortColumn, sortType);
                                        UserStatus = GetOutOfOfficeStatus();

                                        calendartitle = "";
                                        calendarimage = "";
                                        // The out-of-office status picks the calendar tooltip and
                                        // icon. A status outside these three cases leaves both
                                        // empty, so only the image folder path is sent.
                                        switch (UserStatus)
                                        {
                                            case SourceCode.Workflow.Client.UserStatuses.Available:
                                                calendartitle = Resources.GetAvailableResources().GetString("lblOOOInOffice");
                                                calendarimage = "imnon.gif";
                                                break;
                                            case SourceCode.Workflow.Client.UserStatuses.OOF:
                                                calendartitle = Resources.GetAvailableResources().GetString("lblOOOOutOffice");
                                                calendarimage = "imnoff.gif";
                                                break;
                                            case SourceCode.Workflow.Client.UserStatuses.None:
                                                calendartitle = "";
                                                calendarimage = "blank.gif";
                                                break;
                                        }
                                        // The payload holds three fields separated by "~|~": the
                                        // rendered table HTML, the calendar title, and the full
                                        // calendar image path.
                                        _returnResult = ConstructReturnResult(returnResult, sWriter.ToString() + "~|~" + calendartitle + "~|~" + GetImagePath() + calendarimage);
                                        sWriter.Close();
                                        hWriter.Close();
                                    }
                                    catch (Exception ex)
                                    {
                                        // The message is HTML-encoded, and the two-character text
                                        // backslash-n (not a newline) is replaced with <br>.
                                        errorString = HttpUtility.HtmlEncode(ex.Message.ToString()).Replace("\\n", "<br>");
                                        string exceptionResult = string.Empty;

                                        StringWriter sWriter = new StringWriter();
                                        HtmlTextWriter hWriter = new HtmlTextWriter(sWriter);
                                        System.Web.UI.WebControls.Label lblEx = new System.Web.UI.WebControls.Label();
                                        lblEx.Width = Unit.Percentage(100);
                                        // The error label is centered only when IsInSharePoint is
                                        // false.
                                        if (!CurrentConfiguration.IsInSharePoint)
                                        {
                                            lblEx.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                                        }
                                        lblEx.CssClass = CurrentConfiguration.Styles.Error;
                                        lblEx.Text = HttpUtility.HtmlEncode(ex.Message.ToString()).Replace("\\n", "<br>") + "<br>";
                                        lblEx.RenderControl(hWriter);
                                        // The rendered label markup travels as the fourth
                                        // packException field, next to the encoded message and the
                                        // "error" type.
                                        exceptionResult = ConstructReturnResult("ShowError", packException(errorString, "error", sWriter.ToString()));
                                        _returnResult = exceptionResult;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Fallback for errors raised outside the inner try of this
                                    // case; it sends only the encoded message without rendered
                                    // markup.
                                    errorString = HttpUtility.HtmlEncode(ex.Message.ToString()).Replace("\\n", "<br>");
                                    _returnResult = ConstructReturnResult("ShowError", packException(errorString, "error"));
                                }
                                break;
                            default:
                                {
                                    // An unrecognised GenericAction produces an empty reply.
                                    _returnResult = "";
                                    break;
                                }
                        }
                    }
                    else
                    {
                        _returnResult = "[redirecttologin]";
                    }
                }
                catch (Exception e)
                {
                    // Catches parameter parsing failures and anything a case lets escape, such as
                    // a malformed SleepDate or Duration, and reports them as incorrect parameters
                    // with the exception message.
                    errorString = Resources.GetAvailableResources().GetString("feIncorrectParameters") + " (" + e.Message.ToString() + ")";
                    _returnResult = ConstructReturnResult("ShowError", packException(errorString, "error"));
                }
            }
            catch (System.Exception ex)
            {
                // Reached only when the inner catch itself throws, for example while building its
                // error reply.
                errorString = Resources.GetAvailableResources().GetString("feError") + " (" + ex.Message.ToString() + ")";
                _returnResult = ConstructReturnResult("ShowError", packException(errorString, "error"));
            }
        }

        /// <summary>
        /// Fills the quick search column drop down.
        /// </summary>
        private void SetupSearchDropDown(WorklistConfiguration pConfiguration)
        {
            // The list is cleared first so repeated calls do not duplicate entries. The first
            // entry is the localized lblAll text, used as both text and value, which is what
            // PerformQuickSearch compares against to search every column.
            ddlColumns.Items.Clear();
            ddlColumns.Items.Add(Resources.GetAvailableResources().GetString("lblAll"));
            {
                foreach (SourceCode.Workflow.TaskList.Tables.Columns.ColumnInformation column in pConfiguration.Columns)
                {
                    // Only visible columns with a non-empty friendly name are offered, and
                    // Priority is always left out. Each item value is the column Name, which
                    // PerformQuickSearch looks up with Find.
                    if (column.Visible && !column.FriendlyName.Equals(string.Empty) && !column.FriendlyName.Equals("Priority"))
                    {
                        ddlColumns.Items.Add(new ListItem(column.FriendlyName, column.Name.ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// Returns a table from quick search.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="filterList">The filter list.</param>
        /// <param name="column">The column.</param>
        /// <param name="sortColumn">The sort column.</param>
        /// <param name="sortType">Type of the sort.</param>
        private void GetTableFromQuickSearch(HtmlTextWriter writer, string FilterList, string Column, string SortColumn, string SortType)
        {
            Table workList = new Table();
            try
            {
                workList.Width = Unit.Percentage(100);

                SourceCode.Workflow.TaskList.Tables.Columns.ColumnInformation sortingColumn;

                // With an explicit sort column, the column is looked up by Name. When GroupBy is
                // set, the grouping column is added first in ascending order, so rows stay grouped
                // and are sorted by the chosen column within each group. The local sortType is
                // fixed at "ASC", so the grouping sort is always ascending.
                if (SortColumn != "")
                {
                    sortingColumn = CurrentConfiguration.Columns.Find(delegate(WorklistColumnInformation tempColumn)
                     {
                         return tempColumn.Name == SortColumn;
                     });

                    if (!string.IsNullOrEmpty(CurrentConfiguration.GroupBy))
                    {
                        SourceCode.Workflow.TaskList.Tables.Columns.ColumnInformation groupingColumn = SourceCode.Workflow.TaskList.Configuration.TaskListConfigurationProperties.CreateColumn(CurrentConfiguration.GroupBy);
                        string sortType = "ASC";

                        if (!string.IsNullOrEmpty(groupingColumn.ServerName))
                        {
                            CurrentConfiguration.Criteria.AddSortField(
                                K2F.Configuration.Resolver.Resolver.ResolveColumn(groupingColumn.ServerName),
                                K2F.Configuration.Resolver.Resolver.ResolveSortOrder(sortType == "ASC" ? "Ascending" : "Descending"));
                        }
                    }
                }
                else
                {
                    // Without an explicit sort column, the grouping column sorts ascending when
                    // GroupBy is set; otherwise EventInstance.StartDate sorts descending, so the
                    // newest items come first.
                    if (!string.IsNullOrEmpty(CurrentConfiguration.GroupBy))
                    {
                        sortingColumn = SourceCode.Workflow.TaskList.Configuration.TaskListConfigurationProperties.CreateColumn(CurrentConfiguration.GroupBy);
                        SortType = "ASC";
                    }
                    else
                    {
                        sortingColumn = SourceCode.Workflow.TaskList.Configuration.TaskListConfigurationProperties.CreateColumn("EventInstance.StartDate");
                        SortType = "DESC";
                    }
                }

                // A sort column that was not found, or that has no ServerName, adds no sort field,
                // and the server default order is used.
                if (sortingColumn != null && !string.IsNullOrEmpty(sortingColumn.ServerName))
                {
                    CurrentConfiguration.Criteria.AddSortField(
                        K2F.Configuration.Resolver.Resolver.ResolveColumn(sortingColumn.ServerName),
                        K2F.Configuration.Resolver.Resolver.ResolveSortOrder(SortType == "ASC" ? "Ascending" : "Descending"));
                }

                SerializableWorkList SWL;
                // _lastRow is taken from the fetched list so callers know whether this page is the
                // final one. The builder also receives _startRow, the connection state and row
                // source fields, and the list is cleared once the table rows exist.
                using (SWL = K2ROMWrapper.GetWorkListItems(CurrentConfiguration))
                {
                    _lastRow = SWL.LastRow;

                    K2F.Tables.BuildDynamicTable.ConfigureTableFromQuickSearch(SWL, FilterList, Column, SortColumn, SortType, CurrentConfiguration, ref workList, UniqueID.ToString(), _startRow, SWL.LastRow, "", _isConnected, _rowIndex, _sourceField);
                    SWL.WorkList.Clear();
                }
                // An empty result renders a centered lblEmptyWorklist message instead of a table
                // with no rows.
                if (workList.Rows.Count == 0)
                {
                    System.Web.UI.WebControls.Label lblEmptyWorklist = new Label();
                    lblEmptyWorklist.CssClass = CurrentConfiguration.Styles.DescriptionText;
                    lblEmptyWorklist.Width = Unit.Percentage(100);
                    lblEmptyWorklist.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                    lblEmptyWorklist.Text = Resources.GetAvailableResources().GetString("lblEmptyWorklist");
                    lblEmptyWorklist.RenderControl(writer);
                }
                else
                {
                    workList.RenderControl(writer);
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                if (workList != null)
                {
                    workList = null;
                }
            }
        }

        #region DataGridEvents

        /// <summary>
        /// Header and footer rows are left as they are. In data rows, cell 1 holds the user token
        /// and cell 2 the input for the presence icon.
        /// </summary>
        private void dataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
        {
            DataGridItem item = e.Item;
            if ((e.Item.ItemType != ListItemType.Footer) && (e.Item.ItemType != ListItemType.Header))
            {
                // The token is HTML-decoded once and then re-encoded for each place it is written,
                // so it shows correctly as text and stays intact inside the attribute value.
                string selectedUserToken = HttpUtility.HtmlDecode(item.Cells[1].Text);
                string titleCell = IMContactTaskList.GeneratePresenceIcon(item.Cells[2].Text, GetImagePath() + "imimages") + "<span>" + HttpUtility.HtmlEncode(selectedUserToken) + "</span>";

                item.Cells[0].HorizontalAlign = HorizontalAlign.Left;
                item.Cells[0].Text = titleCell;

                // Every radio button shares the name UniqueID + "_UserSelectedValue", so only one
                // user can be selected and the chosen token posts under that single name.
                item.Cells[1].Text = @"<input type=radio  value=""" + HttpUtility.HtmlAttributeEncode(selectedUserToken) + @""" id=""RadioButton"" name=""" + this.UniqueID + @"_UserSelectedValue""></input>";


                item.Cells[1].HorizontalAlign = HorizontalAlign.Center;

                // Cells 2 and 3 are hidden once their data has been copied into cells 0 and 1.
                item.Cells[2].Visible = false;
                item.Cells[3].Visible = false;
            }
        }

        #endregion
        #region Other Stuff

        /// <summary>
        /// Produces the three-field error payload; packException("Timeout", "error") gives
        /// "[pageexceptionthrown]~|~Timeout~|~error". The client recognises the leading marker and
        /// splits the fields on "~|~".
        /// </summary>
        private string packException(string exMessage, string exType)
        {
            return "[pageexceptionthrown]" + "~|~" + exMessage + "~|~" + exType;
        }

        /// <summary>
        /// Same layout as the two-field overload, with rendered UI markup added as a fourth "~|~"
        /// field; the AutoRefresh error path uses it to send its error label.
        /// </summary>
        private string packException(string exMessage, string exType, string UiText)
        {
            return "[pageexceptionthrown]" + "~|~" + exMessage + "~|~" + exType + "~|~" + UiText;
        }


        #endregion

    }
}
