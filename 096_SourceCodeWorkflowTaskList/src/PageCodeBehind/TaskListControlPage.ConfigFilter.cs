/*
 * Writes the task list's filter configuration interface into the HtmlTextWriter as literal HTML,
 * for client script to show and drive. In order, one method emits the filter list panel with its
 * tabs, toolbar and saved-filter rows, the row context menus, the criteria editor panel, and a
 * dialog for a single criterion, whose id the editor's add button passes to AddFilterCriteria.
 * That dialog is built from format strings interleaved with three server-built drop-downs.
 * Elements opened in one write are closed by a later one, so the writes must stay in this order.
 * Every id the scripts use starts with this control's UniqueID.
 */
#region Imports

using System;
using System.Text;
using System.Xml;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Data;

using SourceCode.Workflow.Management;
using SourceCode.Workflow.Client;
using WCLogical = SourceCode.Workflow.Client.WCLogical;
using SourceCode.SmartObjects.Client;
using SourceCode.Security.Cryptography;
#endregion

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    public partial class TaskListControlPage: CompositeControl, ICallbackEventHandler
    {		
        /// <summary>
        /// Each block is one String.Format call whose format string is first put together by
        /// concatenation, so placeholders inside the conditional fragments, such as {1} in image
        /// paths, are filled too. Every write has its own argument list, so an index only has
        /// meaning within its own call. Arguments a string never references are ignored, and a
        /// placeholder past the last argument makes the call throw FormatException. All four panels
        /// start hidden. Their z-index values of 9050, 9054 and 9058, with the context menus at
        /// 10000, put the criterion dialog above the criteria editor, the editor above the filter
        /// panel, and the menus above all three.
        /// </summary>
        void RenderConfigFilter(HtmlTextWriter writer)
        {
            // The markup goes through String.Format, so any literal brace added to it must be
            // doubled. Placeholders here: {0} is this control's UniqueID and prefixes every
            // element id, {1} is the image folder, {2} is the state object id passed to the client
            // handlers, {3}–{8} are resource labels, and {9} is the "filters disabled" notice
            // (personal or shared, by IsUserScope). When TableHeaderCellDivider is empty, the
            // columns tab and the divider images are left out and the panel is 440px tall instead
            // of 400px.
            writer.Write (@"<div id=""{0}_FilterConfig"" style=""display:none;width:735px;height:" + (CurrentConfiguration.Styles.TableHeaderCellDivider != "" ? "400px" : "440px") + @";z-index:9050;"">
                            <table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width:100%;"" onmouseover=""ClosePopups()"">
                                <tr>
                                        <td align=""left"" colspan=""3"">
                                                   <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%; height: 100%; margin-top: 1px"">
	                                                    <tr>
        	                                                <td style=""width: 15%; height: 24px; cursor: hand"" onclick=""ShowFilerConfig('{0}','{2}')"" nowrap>
                                                                <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                                    <tr>
        	                                                            <td class=""tab_24_leftstart_selected"" style=""width: 9px; height: 24px"" nowrap></td>
                                                                        <td class=""tab_24_repeat_selected"" style=""height: 24px"" nowrap>{6}</td>
                                                                        <td class=""tab_24_right_selected"" style=""width: 5px; height: 24px"" nowrap></td>
                                                                    </tr>
                                                                </table>
                                                            </td>
                                                            " + (CurrentConfiguration.Styles.TableHeaderCellDivider != "" ? @"<td style=""width: 15%; height: 24px; cursor: hand"" onclick=""ShowFilerConfigLayout('{0}','{2}')"" nowrap>
                                                                <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                                    <tr>
                                                                        <td class=""tab_24_left_unselected"" style=""width: 4px; height: 24px"" nowrap></td>
                                                                        <td class=""tab_24_repeat_unselected"" style=""height: 24px"" nowrap>{7}</td>
                                                                        <td class=""tab_24_right_unselected"" style=""width: 5px; height: 24px"" nowrap></td>
                                                                    </tr>
                                                                </table>
                                                            </td>" : "") + @"
        	                                                <td style=""width: 15%; height: 24px; cursor: hand"" onclick=""ShowOutOfOfficeConfig('{0}','{2}')"" nowrap>
                                                                <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                                    <tr>
        	                                                            <td class=""tab_24_left_unselected"" style=""width: 4px; height: 24px"" nowrap></td>
                                                                        <td class=""tab_24_repeat_unselected"" style=""height: 24px"" nowrap>{8}</td>
                                                                        <td class=""tab_24_right_unselected"" style=""width: 5px; height: 24px"" nowrap></td>
                                                                    </tr>
                                                                </table>
                                                            </td>

                                                            <td style=""width: 55%"">
                                                                <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                                    <tr>
                                                                        <td class=""tab_24_top_line"" style=""height: 24px; width: 100%"" align=""right"" nowrap>                                                
                                                                            <table style=""width: 300px; margin-bottom: 7px"" cellpadding=""0"" cellspacing=""0"">  
                                                                                <tr>
                                                                                    <td style=""width: 100%"" align=""right"">
                                                                                    </td>
                                                                                </tr>          
                                                                            </table>
                                                                        </td>
                                                                        <td class=""tab_24_rightend_end"" style=""width: 8px; height: 24px"" nowrap></td>
                                                                    </tr>
                                                                </table>
                                                            </td>
	                                                    </tr>
	                                                </table>
                                                    <!-- Tabs End -->
                                       </td>
                                   </tr><tr>
                                       <td class=""borderleftrepeat"" style=""width: 5px""><img style=""width: 5px"" src=""{1}spacer.gif"" alt="""" /></td>
                                       <td><table cellpadding=""0"" cellspacing=""0"" style=""width: 100%; height: 100%; margin-top: 1px"">
                                             " + (!CurrentConfiguration.CanSaveFilters ? @"<tr><td>
                                                       <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                                        <tr style='height: 33px;'>
                                                            <td style='width:11px;valign:middle;'><img src='_layouts/images/wppinval.gif'></td>
                                                            <td style='valign:middle;' class='ms-consoleerror'>{9}</td>
                                                        <tr>
                                                      </table>
                                                     </tr></td>" : @"<tr><td>
                                                    <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                                        <tr>" + (CurrentConfiguration.Styles.TableHeaderCellDivider != "" ? @"<td valign=""top"">
                                                                <img src=""{1}toolbar_left.gif"" /></td>" : "") + @"<td onclick=""AddFilter('{0}','{2}');"" style=""cursor: hand;"" class=""button_bar_repeat"" nowrap=""nowrap"">
                                                                <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                                                    <tr>
                                                                        <td>
                                                                            <img src=""{1}add_large.gif""/>
                                                                        </td>
                                                                        <td>
                                                                            &nbsp;
                                                                        </td>
                                                                        <td>
                                                                            {3}
                                                                        </td>
                                                                    </tr>
                                                                </table>
                                                            </td>
                                                            <td class=""button_bar_repeat"">&nbsp;<td>
                                                            <td class=""button_bar_repeat"">
                                                                <img class=""menu_devider"" /></td>
                                                            <td width=""100%"" class=""button_bar_repeat"">
                                                            </td>" + (CurrentConfiguration.Styles.TableHeaderCellDivider != "" ? @"<td valign=""top"">
                                                                <img src=""{1}toolbar_right-.gif"" /></td>" : "") + @"</tr>
                                                    </table> 
                                                </td>
                                            </tr>"
                                             ) + @"
                                            <tr>
                                                <td style=""height:1px""></td>
                                            </tr>
                                            <tr>
                                                <td valign=""middle"" align=""left"" width=""100%"">
                                                    <div id=""{0}_HeaderID_FilterConfig"">
                                                    <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                        <tr>" + (CurrentConfiguration.Styles.TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap"" valign=""middle"" class=""ms-vh-div""><img src=""{1}column_left.gif"" align=""left""/></th>" : "") + @"<th style=""WHITE-SPACE: nowrap;padding-bottom:0px"" class=""ms-vh2"">{4}</th>" + (CurrentConfiguration.Styles.TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap"" valign=""middle"" class=""ms-vh-div"">
                                                                <img src=""{1}column_devider.gif"" /></th>" : "") + @"<th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding-bottom:0px"">{5}</th>
                                                            <th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding:0px;width:20px""></th>
                                                            <th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding:0px;width:20px""></th>" + (CurrentConfiguration.Styles.TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap""  valign=""middle"" class=""ms-vh-div""><img src=""{1}column_right.gif"" align=""right""/></th>" : "" ) + @"</tr>
                                                    </table>
                                                    </div>
                                                 </td>
                                            </tr>
                                            <tr>
                                                <td style=""height: 100%; width: 100%;"" class=""darkerTableBorder"" valign=""top"">
                                                    <div style=""height: 320px; overflow-y: scroll; overflow-x: hidden;
                                                        width: 100%;"" id=""{0}_BodyID_FilterConfig"">
                                                        <table id=""{0}_FilterTable"" width=""702px"" cellspacing=""0"" cellpadding=""0"">"
             , this.UniqueID, GetImagePath(), _stateObjectID, Resources.GetAvailableResources().GetString("lblAdd"), Resources.GetAvailableResources().GetString("lblName"), Resources.GetAvailableResources().GetString("lblDefault"), Resources.GetAvailableResources().GetString("tabFilters"), Resources.GetAvailableResources().GetString("tabColumns"), Resources.GetAvailableResources().GetString("tabOOO"), IsUserScope ? Resources.GetAvailableResources().GetString("lblFiltersDisabledPersonal") : Resources.GetAvailableResources().GetString("lblFiltersDisabledShared"));			            
			// The first write leaves the {0}_FilterTable table and its scrolling div open, so
			// saved-filter rows must be written here, between the two writes. When filter is null,
			// the table is closed with no rows.
			if (filter != null) 
			{
			    // The row markup is written as is, not formatted, so braces inside it need no
			    // escaping.
			    writer.Write (BuildFilerRows ());
			}
			    
			// Closes the elements the first write left open, then renders the hidden context
			// menus. This write takes its own argument list, so {3}, {4} and {5} mean Edit, Delete
			// and the label used when filters cannot be saved. In that case the saved-filter menu
			// offers only the single entry labelled with {5}, and no delete entry.
			writer.Write (@"</table><!--_FilterTable -->
                                                    </div><!--_BodyID_FilterConfig -->
                                                </td><!--WHERE AM I -->
                                    </tr></table></td>
                                                <td class=""borderrightrepeat"" style=""width: 5px""><img style=""width: 5px"" src=""{1}spacer.gif"" alt="""" /></td>
                                             </tr>
                                           <tr>                    
                                                <td colspan=""4"" style=""width:100%; height: 4px; margin:0; padding-bottom: 1px; border:none"">
                                                    <table cellpadding=""0"" cellspacing=""0"" style=""width:100%; height: 4px; margin:0; padding:0; border:none"">
                                                        <tr>
                                                            <td class=""borderbottomleft"" style=""width: 4px; height: 4px""><img style=""width: 4px; height: 4px"" src=""{1}spacer.gif"" alt="""" /></td>
                                                            <td class=""borderbottomrepeat"" style=""width:100%; height: 4px""><img style=""width:100%; height: 4px"" src=""{1}spacer.gif"" alt="""" /></td>
                                                            <td class=""borderbottomright"" style=""width: 4px; height: 4px""><img style=""width: 4px; height: 4px""src=""{1}spacer.gif"" alt="""" /></td>
                                                        </tr>
                                                    </table>
                                                </td>
                                            </tr>
                                        </table>
                        </div>
                        <div id=""FilterRowPopupDiv"" style=""display: none; width: 96px; position: absolute;z-index:10000"">
                            <table class=""context_menu_main"">
                                <tr>
                                    <td class=""context_menu_second"">" + (!CurrentConfiguration.CanSaveFilters ? @"<table cellpadding=""0"" cellspacing=""0"" style=""width: 72px; margin: 2px"" >
                                            <tr>
                                                <td style=""width: 22px""><img src=""{1}edit.gif"" /></td>
                                                <td class=""black_context_txt"" onclick=""eval('EditFilter(_filterName)');"" onmouseover=""contextMouseOver();"" onmouseout=""contextMouseOut();"">{5}</td></tr>
                                        </table>" : @"<table cellpadding=""0"" cellspacing=""0"" style=""width: 72px; margin: 2px"" >
                                            <tr>
                                                <td style=""width: 22px""><img src=""{1}edit.gif"" /></td>
                                                <td class=""black_context_txt"" onclick=""eval('EditFilter(_filterName)');"" onmouseover=""contextMouseOver();"" onmouseout=""contextMouseOut();"">{3}</td></tr>
                                            <tr>
                                                <td style=""width: 22px""><img src=""{1}delete.gif"" /></td>
                                                <td class=""black_context_txt"" onclick=""eval('ConfirmDeleteFilter(_filterName)');"" onmouseover=""contextMouseOver();"" onmouseout=""contextMouseOut();"">{4}</td></tr>
                                        </table>"
                                        ) + @"
                                    </td>
                                </tr>
                            </table>
                        </div>
                        <div id=""FilterCriteriaItemRowPopupDiv"" style=""display: none; width: 96px; position: absolute;z-index:10000"">
                            <table class=""context_menu_main"">
                                <tr>
                                    <td class=""context_menu_second"">
                                    <table cellpadding=""0"" cellspacing=""0"" style=""width: 72px; margin: 2px"" >
                                            <tr>
                                                <td style=""width: 22px""><img src=""{1}edit.gif"" /></td>
                                                <td class=""black_context_txt"" onclick=""eval('EditFilterCriteriaItem(_filterName)');"" onmouseover=""contextMouseOver();"" onmouseout=""contextMouseOut();"">{3}</td></tr>
                                            <tr>
                                                <td style=""width: 22px""><img src=""{1}delete.gif"" /></td>
                                                <td class=""black_context_txt"" onclick=""eval('ConfirmDeleteFilterCriteriaItem(_filterName)');"" onmouseover=""contextMouseOver();"" onmouseout=""contextMouseOut();"">{4}</td></tr>                            
                                        </table>
                                    </td>
                                </tr>
                            </table>
                        </div>
                        <div id=""DelegateRowPopupDiv"" style=""display: none; width: 96px; position: absolute;z-index:10000"">
                            <table class=""context_menu_main"">
                                <tr>
                                    <td class=""context_menu_second"">
                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 72px; margin: 2px"" >
                                            <tr>
                                                <td style=""width: 22px""><img src=""{1}delete.gif"" /></td>
                                                <td class=""black_context_txt"" onclick=""eval('ConfirmDeleteDelegate(_filterName)');"" onmouseover=""contextMouseOver();"" onmouseout=""contextMouseOut();"">{4}</td></tr>                            
                                        </table>
                                    </td>
                                </tr>
                            </table>
                        </div>"
                            , this.UniqueID, GetImagePath(), _stateObjectID, Resources.GetAvailableResources().GetString("lblEdit"), Resources.GetAvailableResources().GetString("lblDelete"), Resources.GetAvailableResources().GetString("lblDisableFilterViewContextMenu")
                );
            
            // Criteria editor panel. Placeholders {3}–{9} are column and menu labels, {10} is the
            // filter name label and {11} the disabled notice. When the user may not save filters,
            // the name box is read-only and the add button bar is replaced by the notice. The name
            // box accepts at most 30 characters. The criteria table is rendered empty here.
            writer.Write (@"<div id=""{0}_FilterCriteria"" class=""ms-WPBody"" style=""display:none;width:620px;height:255px;z-index:9054;"">
                            <table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width:100%;"" onmouseover=""ClosePopups()"">
                                <tr>
                                    <td>
                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                            <tr>
                                                <td>
                                                    <table cellpadding=""0"" cellspacing=""5"" style=""width: 100%;"">
                                                        <tr>
                                                            <td nowrap>{10}:</td>
                                                            <td><input id=""{0}_txtFilterName"" " + (!CurrentConfiguration.CanSaveFilters ? @"readonly=readonly" : "") + @" friendlyname=""{0}_txtFilterName"" class=""ms-input"" maxlength=""30""/></td>
                                                            <td style=""width:100%"">&nbsp;</td>
                                                        </tr>
                                                    </table>
                                                </td>
                                            </tr>" + (!CurrentConfiguration.CanSaveFilters ? @"<tr><td>
                                                       <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                                        <tr style='height: 33px;'>
                                                            <td style='width:11px;valign:middle;'><img src='_layouts/images/wppinval.gif'></td>
                                                            <td style='valign:middle;' class='ms-consoleerror'>{11}</td>
                                                        <tr>
                                                      </table>
                                                     </tr></td>" : @"<tr>
                                                <td align=""left"">
                                                    <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                                        <tr>" + (CurrentConfiguration.Styles.TableHeaderCellDivider != "" ? @"<td valign=""top"">
                                                                <img src=""{1}toolbar_left.gif"" /></td>" : "") + @"<td onclick=""AddFilterCriteria('{0}_FilterCriteriaItem');"" style=""cursor: hand;"" class=""button_bar_repeat"" nowrap=""nowrap"">
                                                                <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%;"">
                                                                    <tr>
                                                                        <td>
                                                                            <img src=""{1}add_large.gif""/>
                                                                        </td>
                                                                        <td>
                                                                            &nbsp;
                                                                        </td>
                                                                        <td>
                                                                            {3}
                                                                        </td>
                                                                    </tr>
                                                                </table>
                                                            </td>
                                                            <td class=""button_bar_repeat"">&nbsp;<td>
                                                            <td class=""button_bar_repeat"">
                                                                <img class=""menu_devider"" /></td>
                                                            <td width=""100%"" class=""button_bar_repeat"">
                                                            </td>" + (CurrentConfiguration.Styles.TableHeaderCellDivider != "" ? @"<td valign=""top"">
                                                                <img src=""{1}toolbar_right-.gif"" /></td>" : "") + @"</tr>
                                                    </table> 
                                                </td>
                                            </tr>"
                                             ) + @"
                                            <tr>
                                                <td style=""height:1px""></td>
                                            </tr>
                                            <tr>
                                                <td valign=""middle"" align=""left"" class=""list_heading_repeat"" width=""100%"">
                                                    <div id=""{0}_HeaderID_FilterCriteriaConfig"">
                                                    <table cellpadding=""0"" cellspacing=""0"" style=""width: 100%"">
                                                        <tr>" + (CurrentConfiguration.Styles.TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap"" valign=""middle"" class=""ms-vh-div""><img src=""{1}column_left.gif"" align=""left""></th>" : "") + @"<th style=""width:24%;WHITE-SPACE: nowrap;padding-bottom:0px"" class=""ms-vh2"">
                                                                {4}</th>" + (CurrentConfiguration.Styles.TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap"" valign=""middle"" class=""ms-vh-div""><img src=""{1}column_devider.gif"" /></th>" : "") + @"<th style=""width:24%;WHITE-SPACE: nowrap;padding-bottom:0px"""" class=""ms-vh2"">
                                                                {5}</th>" + (CurrentConfiguration.Styles.TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap"" valign=""middle"" class=""ms-vh-div""><img src=""{1}column_devider.gif"" /></th>" : "") + @"<th style=""width:24%;WHITE-SPACE: nowrap;padding-bottom:0px"""" class=""ms-vh2"">
                                                                {6}</th>" + (CurrentConfiguration.Styles.TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap"" valign=""middle"" class=""ms-vh-div""><img src=""{1}column_devider.gif"" /></th>" : "") + @"<th style=""WHITE-SPACE: nowrap;padding-bottom:0px"""" class=""ms-vh2"">
                                                                {7}
                                                              </th>
                                                              <th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding-bottom:0px""></th>
                                                              <th class=""ms-vh2"" style=""WHITE-SPACE: nowrap;padding-bottom:0px""></th>" + (CurrentConfiguration.Styles.TableHeaderCellDivider != "" ? @"<th style=""WHITE-SPACE: nowrap"" valign=""middle"" class=""ms-vh-div""><img src=""{1}column_right.gif"" align=""right"" /></th>" : "" ) + @"</tr>
                                                    </table>
                                                    </div>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td style=""height: 100%; width: 100%;"" class=""darkerTableBorder"" valign=""top"">
                                                    <div style=""height: 173px; overflow-y: scroll; overflow-x: hidden;
                                                        width: 100%;"" id=""{0}_BodyID_FilterCriteriaConfig"">
                                                        <table id=""{0}_FilterCriteriaTable"" width=""602px"" cellspacing=""0"" cellpadding=""0"">
                                                        </table>
                                                    </div>
                                                </td>
                                            </tr>
                                        </table>
                                    </td>
                                </tr>
                            </table>
                        </div>
                        <div id=""FilterCriteriaRowPopupDiv"" style=""display: none; width: 96px; position: absolute;z-index:10000"">
                            <table class=""context_menu_main"">
                                <tr>
                                    <td class=""context_menu_second"">
                                        <table cellpadding=""0"" cellspacing=""0"" style=""width: 72px; margin: 2px"" >
                                            <tr>
                                                <td style=""width: 22px""><img src=""{1}edit.gif"" /></td>
                                                <td class=""black_context_txt"" onclick=""eval('EditFilterCriteria()');"" onmouseover=""contextMouseOver();"" onmouseout=""contextMouseOut();"">{8}</td></tr>
                                            <tr>
                                                <td style=""width: 22px""><img src=""{1}delete.gif"" /></td>
                                                <td class=""black_context_txt"" onclick=""eval('ConfirmDeleteFilterCriteria()');"" onmouseover=""contextMouseOver();"" onmouseout=""contextMouseOut();"">{9}</td></tr>                            
                                        </table>
                                    </td>
                                </tr>
                            </table>
                       </div>"
            , this.UniqueID, GetImagePath(), _stateObjectID, Resources.GetAvailableResources().GetString("lblAdd"), Resources.GetAvailableResources().GetString("lblField"), Resources.GetAvailableResources().GetString("lblCompareOperator"), Resources.GetAvailableResources().GetString("lblValue"), Resources.GetAvailableResources().GetString("lblLogicalOperator"), Resources.GetAvailableResources().GetString("lblEdit"), Resources.GetAvailableResources().GetString("lblDelete"), Resources.GetAvailableResources().GetString("lblFilterName"), IsUserScope ? Resources.GetAvailableResources().GetString("lblFiltersDisabledPersonal") : Resources.GetAvailableResources().GetString("lblFiltersDisabledShared"));


            // Single-criterion dialog. This write opens the table and leaves its cell open so the
            // field drop-down can be rendered inside it. The final write at the end of the method
            // closes the table and the div.
            writer.Write (@"<div id=""{0}_FilterCriteriaItem"" style=""display:none;width:350px;height:160px;z-index:9058"">
                           <table cellpadding=""0"" cellspacing=""5"" border=""0"" style=""width:100%;"">
                                <tr>
                                    <td>{1}:</td>
                                    <td>"
                                    , UniqueID, Resources.GetAvailableResources().GetString("lblField")
                                    );

			// These drop-downs are not added to Controls. They are rendered straight into the
			// writer, so they never take part in view state or postback. Their ids are built from
			// UniqueID so client script can find them with the same prefix as the hand-written
			// inputs.
			DropDownList _dropDownList = new DropDownList();
			// The id is UniqueID plus a fixed suffix, the same prefix rule as the {0}_ ids in the
			// hand-written markup, so this select follows one naming scheme with
			// {0}_txtFilterValue and the other dialog fields. Changing the suffix changes the id
			// that appears in the page.
			_dropDownList.ID = this.UniqueID + "_ddlFilterField";
			// friendlyname is set to the same string as the id. The hand-written inputs follow the
			// same pattern, for example {0}_txtFilterName and {0}_ddlDateFilterValue.
			_dropDownList.Attributes.Add("friendlyname", this.UniqueID + "_ddlFilterField");
			// The handler is called with no arguments, so nothing in this markup tells it which
			// control changed or which UniqueID prefix applies.
			_dropDownList.Attributes.Add("onchange", "FilterField_Changed()");
			// ms-input is the same class that the hand-written inputs and selects in these panels
			// use.
			_dropDownList.CssClass = "ms-input";
			// 170 pixels matches the width of the hand-written value selects, {0}_ddlFilterValue
			// and {0}_ddlDateFilterValue, so the controls in the dialog's second column share one
			// width.
			_dropDownList.Width = new Unit(170, UnitType.Pixel);	

			// LoadXml below throws XmlException if the Filters text is not well-formed XML. The
			// method then stops partway, after the dialog's opening markup has already been
			// written to the writer.
			XmlDocument _filterDoc = new XmlDocument();
			// The drop-down is rebuilt from the filter definition document on every render. Each
			// Filter element must carry Name and Type attributes, and each Operator must carry
			// Name, or the attribute lookups below throw NullReferenceException.
			_filterDoc.LoadXml(Properties.TaskList.Filters.ToString());

			// The path is relative to the document, so the root element must be named Filters and
			// each Filter must be its direct child; any other shape gives no options and an empty
			// drop-down. Options follow document order. No item is marked selected here, so the
			// first Filter is the option the browser shows first.
			foreach (XmlNode _filterNode in _filterDoc.SelectNodes("Filters/Filter"))
			{
				// The option text and value are both the filter's Name.
				ListItem _listItem = new ListItem(_filterNode.Attributes["Name"].InnerText);
				// A Filter without an Operators element gives an empty node list here, not an
				// error, and its option gets an empty Operators attribute.
				XmlNodeList _operators = _filterNode.SelectNodes("Operators/Operator");
				
                // TrimEnd later strips every trailing comma, not just one, so empty Name values at
                // the end disappear. For example, names "A" and "" build "A,," and end as "A".
                string _operatorsString = "";
                // Names are joined in document order, and that is the order in which they appear
                // in the attribute.
                foreach (XmlNode _operator in _operators)
                {
                    // Operator names are joined with commas. For example, operators "Equals" and
                    // "Contains" give "Equals,Contains,", and the trailing comma is trimmed. A
                    // name that itself contains a comma cannot be told apart from two names.
                    _operatorsString = _operatorsString + _operator.Attributes["Name"].InnerText + ",";
                }
                // The attribute is added even when the filter has no operators; in that case it is
                // an empty string.
                _listItem.Attributes.Add("Operators", _operatorsString.TrimEnd(','));

                // This selects the same Operator nodes again, to read their UIType.
                XmlNodeList _uioperators = _filterNode.SelectNodes("Operators/Operator");
                // Example: operators X with UIType "u1", Y with none and Z with "u3" give
                // Operators "X,Y,Z" but UIType "u1,u3". The second UIType entry therefore belongs
                // to Z, not to Y.
                string _uioperatorsString = "";
                // Unlike the Name reads, the UIType read is guarded by a null check, so an
                // operator without UIType adds nothing rather than throwing.
                foreach (XmlNode _uioperator in _uioperators)
                {
                    // An operator without UIType adds nothing, not an empty slot. Entries
                    // therefore line up by position with the Operators list only when every
                    // operator has a UIType.
                    _uioperatorsString += _uioperator.Attributes["UIType"] != null ? _uioperator.Attributes["UIType"].InnerText + "," : "";
                }
                // When no operator has a UIType, the option has no UIType attribute at all, rather
                // than an empty one.
                if (_uioperatorsString != "")
                {
                    // TrimEnd strips every trailing comma here as well, so empty UIType values at
                    // the end of the list leave no trace.
                    _listItem.Attributes.Add("UIType", _uioperatorsString.TrimEnd(','));
                }

                // Only "lookup" and "date" filters carry LookUpValues. The comparison is exact and
                // case-sensitive, so a differently cased type gets no values.
                if (_filterNode.Attributes["Type"].InnerText == "lookup" || _filterNode.Attributes["Type"].InnerText == "date")
                {
                    // A lookup or date Filter with no LookUpValues element still gets the
                    // attribute, set to an empty string.
                    XmlNodeList _filtervalues = _filterNode.SelectNodes("LookUpValues/LookUpValue");
                    string _filtervaluesString = "";
                    // Each LookUpValue's Name is read without a check, so a LookUpValue missing
                    // that attribute throws NullReferenceException and the render stops.
                    foreach (XmlNode _filtervalue in _filtervalues)
                    {
                        // LookUpValue names are joined with commas the same way as operators, and
                        // a trailing comma is trimmed.
                        _filtervaluesString = _filtervaluesString + _filtervalue.Attributes["Name"].InnerText + ",";
                    }
                    // Options whose Type is anything else get no LookUpValues attribute at all, so
                    // they are marked by its absence, not by an empty value.
                    _listItem.Attributes.Add("LookUpValues", _filtervaluesString.TrimEnd(','));
                }
                // Every option carries its Type. It is written after the other attributes, which
                // does not affect how the option is rendered.
                _listItem.Attributes.Add("Type", _filterNode.Attributes["Type"].InnerText);
				// When the list renders, each ListItem's Attributes are written onto its option
				// element. Every option therefore carries Operators, UIType when any operator has
				// one, LookUpValues for lookup and date filters, and Type.
				_dropDownList.Items.Add(_listItem);
			}
            // This renders into the cell that the dialog's first write left open. It must come
            // after that write and before the next one, which closes the cell.
            _dropDownList.RenderControl(writer);

			// This write uses only {0}, the compare label. It closes the field row and leaves the
			// compare row's second cell open for the next drop-down.
			writer.Write (@"</td>
                                </tr>
                                <tr>
                                    <td>{0}:</td>
                                    <td>", Resources.GetAvailableResources().GetString("lblCompareOperator"));
			// The compare drop-down is rendered with no items. Its friendlyname is the same as the
			// field drop-down's.
			DropDownList _dropDownList2 = new DropDownList();
			// Same UniqueID prefix rule as the field drop-down, with the suffix _ddlFilterCompare
			// as the element id.
			_dropDownList2.ID = this.UniqueID + "_ddlFilterCompare";
			_dropDownList2.Attributes.Add("friendlyname", this.UniqueID + "_ddlFilterField");
			// FilterCompare_Changed is also called with no arguments.
			_dropDownList2.Attributes.Add("onchange", "FilterCompare_Changed()");
			_dropDownList2.CssClass = "ms-input";
			// Same class and 170-pixel width as the field drop-down, so the two controls line up
			// in the column.
			_dropDownList2.Width = new Unit(170, UnitType.Pixel);	

			// This renders into the compare row's open cell. The following write closes that cell
			// and goes on to the value row.
			_dropDownList2.RenderControl(writer);

			// All value editors are rendered up front and hidden: a text box of at most 250
			// characters, a select, and three date layouts (specific or relative, single,
			// between). Which one shows is left to client script. Placeholders: {1} image folder,
			// {2} value label, {3} specific date, {4} logical operator, {5} the word between the
			// two dates, {6} relative date.
			writer.Write (@"</td>
                                </tr>
                                <tr>
                                    <td id=""{0}_lblFilterValue"" style=""vertical-align:top"">{2}:</td>
                                    <td>
                                        <input id=""{0}_txtFilterValue"" style=""width: 165px;"" class=""ms-input""  friendlyname=""{0}_txtFilterValue"" maxlength=""250""/>
                                        <Select id=""{0}_ddlFilterValue"" class=""ms-input"" friendlyname=""{0}_ddlFilterValue"" style=""display:none; width: 170px""></Select>
                                        <Div id=""{0}_caldOptional"" style=""display:none"">
                                            <table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width:100%;"">
                                                <tr>
                                                    <td>
                                                        <INPUT id=""{0}_SpecificDateValue"" onclick=""SpecificDateValue_Click('{0}')"" type=""radio"" CHECKED name=""{0}_DateValue""/><LABEL for=""{0}_SpecificDateValue"">{3}</LABEL>
                                                    </td>
                                                </tr>
                                                <tr>
                                                    <td id=""{0}_caldOptionalRow"">
                                                        <input type=""text"" id=""{0}_caldOptionalValue"" class=""ms-input"" dateformat=""yyyy/mm/dd"" disabled style=""background:whitesmoke; width: 140px;""/>
                                                        <img id=""{0}_child_caldOptionalValue"" src=""{1}WL_Calendar.gif"" onclick=""displaycalendar(this,this,true)"" style=""text-align:left; vertical-align:inherit;""/>
                                                        <input type=""hidden"" id=""hid_{0}_caldOptionalValue""/>
                                                    </td>
                                                </tr>
                                                <tr>
                                                    <td>
                                                        <INPUT id=""{0}_RelativeDateValue"" onclick=""RelativeDateValue_Click('{0}')"" type=""radio"" name=""{0}_DateValue""/><LABEL for=""{0}_RelativeDateValue"">{6}</LABEL>
                                                    </td>
                                                </tr>
                                                <tr>
                                                    <td>
                                                        <Select id=""{0}_ddlDateFilterValue"" style=""width: 170px;"" class=""ms-input"" friendlyname=""{0}_ddlDateFilterValue""></Select>
                                                    </td>
                                                </tr>
                                            </table>
                                        </Div>
                                        <Div id=""{0}_caldSingle"" style=""display:none"">
                                            <table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width:100%;"">
                                                <tr>
                                                    <td>
                                                        <input type=""text"" id=""{0}_caldSingleValue"" class=""ms-input"" dateformat=""yyyy/mm/dd"" disabled style=""background:whitesmoke; width: 140px;""/>
                                                        <img id=""{0}_child_caldSingleValue"" src=""{1}WL_Calendar.gif"" onclick=""displaycalendar(this,this,true)"" style=""text-align:left;vertical-align:inherit;""/>
                                                        <input type=""hidden"" id=""hid_{0}_caldSingleValue""/>
                                                    </td>
                                                </tr>
                                            </table>                                                
                                        </Div>
                                        <Div id=""{0}_caldBetween"" style=""display:none"">
                                           <table cellpadding=""0"" cellspacing=""0"" border=""0"" style=""width:100%;"">
                                                <tr>
                                                    <td>
                                                        <input type=""text"" id=""{0}_caldBetween1"" class=""ms-input"" dateformat=""yyyy/mm/dd"" disabled style=""background:whitesmoke; width: 140px;""/>
                                                        <img id=""{0}_child_caldBetween1"" src=""{1}WL_Calendar.gif"" onclick=""displaycalendar(this,this,true)"" style=""text-align:left;vertical-align:inherit;""/>
                                                        <input type=""hidden"" id=""hid_{0}_caldBetween1""/>
                                                    </td>
                                                </tr>
                                                <tr>
                                                     <td>{5}</td>
                                                </tr>
                                                <tr>
                                                    <td>
                                                        <input type=""text"" id=""{0}_caldBetween2"" class=""ms-input"" dateformat=""yyyy/mm/dd"" disabled style=""background:whitesmoke; width: 140px;""/>
                                                        <img id=""{0}_child_caldBetween2"" src=""{1}WL_Calendar.gif"" onclick=""displaycalendar(this,this,true)"" style=""text-align:left;vertical-align:inherit;""/>
                                                        <input type=""hidden"" id=""hid_{0}_caldBetween2""/>
                                                    </td>
                                                </tr>
                                            </table>
                                        </Div>
                                    </td>
                                </tr>
                                <tr>
                                    <td id =""{0}_tdFilterLogical"">{4}:</td>
                                    <td>"
                                    , UniqueID
                                    , GetImagePath()
                                    , Resources.GetAvailableResources().GetString("lblValue")
                                    , Resources.GetAvailableResources().GetString("lblSpecificDate")
                                    , Resources.GetAvailableResources().GetString("lblLogicalOperator")
                                    , Resources.GetAvailableResources().GetString("lblAnd")
                                    , Resources.GetAvailableResources().GetString("lblRelativeDate")
                                    );

			// This drop-down renders into the {0}_tdFilterLogical row, whose second cell the
			// previous write left open.
			DropDownList _dropDownList3 = new DropDownList();
			_dropDownList3.ID = this.UniqueID + "_ddlFilterLogical";
			// friendlyname again equals the id, as it does for the field drop-down.
			_dropDownList3.Attributes.Add("friendlyname", this.UniqueID + "_ddlFilterLogical");
			_dropDownList3.CssClass = "ms-input";
			// Unlike the field and compare drop-downs, no onchange attribute is set, so changing
			// this selection runs no script from this markup.
			_dropDownList3.Width = new Unit(170, UnitType.Pixel);
			// The logical operator options are the WCLogical enum names in declaration order. Each
			// name is both the option text and the value, so renaming a member changes the value
			// the client sees.
			foreach (string _enumValue in Enum.GetNames(typeof(WCLogical)))
			{
				// Enum.GetNames orders the names by their underlying values. The first name
				// becomes the first option, which is the one shown because no item is marked
				// selected.
				ListItem _listItem = new ListItem(_enumValue);
				_dropDownList3.Items.Add(_listItem);
			}
			// After this, only the closing write remains. Any further row added to this dialog has
			// to be written between this render and that write.
			_dropDownList3.RenderControl(writer);

            // Closes the value cell, the table and the {0}_FilterCriteriaItem div opened by the
            // dialog's first write.
            writer.Write(@"</td></tr></table></div>");
        }
    }
}
