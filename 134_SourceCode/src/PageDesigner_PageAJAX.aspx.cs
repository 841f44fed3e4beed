/*
 * Serves as one AJAX endpoint for the page designer. Page_Load reads the posted Task field and
 * runs the matching branch, which calls a PageFramework method or reads the file system and writes
 * plain text or an HTML fragment straight into the response. The branches are separate if
 * statements rather than else-if, so every test runs, but only one Task value can match per
 * request. Each branch catches its own exceptions and logs them under its task name, so a failing
 * call gives an empty or partial response instead of an error page. Two private helpers build
 * table controls for designer layouts.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Collections;
using SourceCode.WorkSpace.Web.PageFramework;
using System.IO;
using SourceCode.WorkSpace.Web;
using SourceCode.Security.UserRoleManager.Management;

    public class PageDesigner_PageAJAX : System.Web.UI.Page
    {
        /// <summary>
        /// A new instance is created at the start of every Page_Load and shared by all task
        /// branches in that request, so it carries nothing from one request to the next.
        /// </summary>
        PageFramework frmw;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            frmw = new PageFramework();
            // Holds the string returned by the save, rename, publish and check-in/out calls. It
            // stays empty when the call throws, so a failed Save still writes an empty reply.
            string sOut = "";

            // Save passes the posted control list and page id to PageSave and echoes its result
            // back to the client.
            if (Request.Form["Task"] == "Save")
            {
                try
                {
                    sOut = frmw.PageSave(Request.Form["CntrlList"], Request.Form["PageID"]);
                }
                catch (Exception ex)
                {
                    Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageAJAX", "Save", ex.Message, Logging.LogType.Error);
                }
                // Written outside the try so the client always gets a reply, even if PageSave
                // threw.
                Response.Write(sOut);
            }

            // Delete writes nothing back. Exceptions are logged and swallowed, so the response is
            // empty whether the delete worked or not.
            if (Request.Form["Task"] == "Delete")
            {
                try
                {
                    frmw.ViewDelete(Request.Form["PageID"], Request.Form["CntrlList"], Request.Form["ViewID"]);
                }
                catch (Exception ex)
                {
                    Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageAJAX", "Delete", ex.Message, Logging.LogType.Error);
                }
            }
            if (Request.Form["Task"] == "Load")
            {
                try
                {
                    // The new Hashtable is replaced at once by the ViewGetDetail result. An empty
                    // result is treated below as no view found for CntrlID.
                    Hashtable fields = new Hashtable();
                    fields = frmw.ViewGetDetail(Request.Form["CntrlID"]);
                    if (fields.Count > 0)
                    {
                        string Xml = fields["xml"].ToString();
                        // The reply is the view XML, a pipe character, then the RunTimeScript
                        // value passed through EncodeText.Encode64. The client splits the two
                        // parts on that pipe.
                        Response.Write(Xml + "|" + EncodeText.Encode64(fields["RunTimeScript"].ToString()));
                }
                    else
                    {
                        // A literal 0 tells the client that ViewGetDetail returned no fields.
                        Response.Write("0");
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageAJAX", "Load", ex.Message, Logging.LogType.Error);
                }
            }
            if (Request.Form["Task"] == "UpdateBinding")
            {
                try
                {
                    // Saves the posted binding XML and writes nothing back to the client.
                    frmw.BindingSave(Request.Form["?PageID"], Request.Form["Bindxml"]);
                }
                catch (Exception ex)
                {
                    Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageAJAX", "UpdateBinding", ex.Message, Logging.LogType.Error);
                }
            }
            if (Request.Form["Task"] == "LoadStyle")
            {
                try
                {
                    string sStyle = "";
                    // Style is looked up only when the session holds a _globalUser entry.
                    // Otherwise the empty string is written.
                    if (Session["_globalUser"] != null)
                    {
                        if (Request.Form["Siblings"] != null)
                        {
                            // Siblings arrives with one trailing character, which Remove drops,
                            // and Replace strips every part_ prefix. For example, "part_1,part_2,"
                            // becomes "part_1,part_2" and then "1,2". An empty Siblings value
                            // makes Remove(-1) throw, so the catch logs the error and nothing is
                            // written.
                            sStyle = frmw.customStyle("00000000-0000-0000-0000-000000000000", Request.Form["PageID"].ToString(), Request.Form["ViewID"].ToString(), Session["_globalUser"].ToString(), Request.Form["Siblings"].ToString().Remove(Request.Form["Siblings"].Length - 1).Replace("part_", ""));
                        }
                        else
                        {
                            sStyle = frmw.customStyle("00000000-0000-0000-0000-000000000000", Request.Form["PageID"].ToString(), Request.Form["ViewID"].ToString(), Session["_globalUser"].ToString());
                        }
                    }
                    Response.Write(sStyle);
                }
                catch (Exception ex)
                {
                    Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageAJAX", "LoadStyle", ex.Message, Logging.LogType.Error);
                }
            }
            if (Request.Form["Task"] == "SaveStyle")
            {
                try
                {
                    if (Session["_globalUser"] != null)
                    {
                        // Unlike LoadStyle, SaveStyle also requires the user string to be
                        // non-empty before anything is saved.
                        if (Session["_globalUser"].ToString() != "")
                        {
                            if (Request.Form["Siblings"] != null)
                            {
                                // Uses the same Siblings trimming as LoadStyle. NewStyle is passed
                                // through exactly as posted, and a missing NewStyle throws on
                                // ToString and is only logged.
                                frmw.saveStyle("00000000-0000-0000-0000-000000000000", Request.Form["PageID"].ToString(), Request.Form["ViewID"].ToString(), Session["_globalUser"].ToString(), Request.Form["Siblings"].ToString().Remove(Request.Form["Siblings"].Length - 1).Replace("part_", ""), Request.Form["NewStyle"].ToString());
                            }
                            else
                            {
                                frmw.saveStyle("00000000-0000-0000-0000-000000000000", Request.Form["PageID"].ToString(), Request.Form["ViewID"].ToString(), Session["_globalUser"].ToString(), Request.Form["NewStyle"].ToString());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageAJAX", "SaveStyle", ex.Message, Logging.LogType.Error);
                }
            }
            if (Request.Form["Task"] == "SaveContainerStyle")
            {
                try
                {
                    if (Session["_globalUser"] != null)
                    {
                        // Here part_ is also stripped from ViewID. Siblings is required in this
                        // branch, because a missing value throws on ToString and is only logged.
                        frmw.saveContainerStyle("00000000-0000-0000-0000-000000000000", Request.Form["PageID"].ToString(), Request.Form["ViewID"].ToString().Replace("part_", ""), Session["_globalUser"].ToString(), Request.Form["Siblings"].ToString().Remove(Request.Form["Siblings"].Length - 1).Replace("part_", ""));
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageAJAX", "SaveContainerStyle", ex.Message, Logging.LogType.Error);
                }
            }
            if (Request.Form["Task"] == "LoadStyleImages")
            {
                try
                {
                    if (Session["_globalUser"] != null)
                    {
                        // val is the physical folder of this user's images. fimage is the matching
                        // relative URL prefix, ending in a backslash, which is placed in front of
                        // each file name in an img src.
                        string val = Path.Combine(Server.MapPath("..\\CustomImages"), Session["_globalUser"].ToString());
                        string fimage = Path.Combine("..\\CustomImages", Session["_globalUser"].ToString() + "\\");
                        if (Directory.Exists(val))
                        {
                            string[] allimages = Directory.GetFiles(val);
                            Response.Write("<table>");
                            // Lays the images out twelve to a row. Index 0 opens the first row,
                            // each index divisible by 12 closes the previous row and opens the
                            // next, and the last index closes the final row. For example, 25 files
                            // give rows of 12, 12 and 1. With no files, only an empty table is
                            // written.
                            for (int i = 0; i < allimages.Length; i++)
                            {
                                if (i == 0)
                                {
                                    Response.Write("<tr>");
                                }
                                else if (i % 12 == 0)
                                {
                                    Response.Write("</tr><tr>");
                                }
                                // Removes the folder path and its separator from the full path,
                                // leaving the bare file name. That name is used as the img id, the
                                // src suffix, the alt text and the addImage_Portal argument.
                                string sFileName = allimages[i].ToString().Replace(val + "\\", "");
                                Response.Write("<td><img id='" + sFileName + "' src='" + fimage + sFileName + "' style='width:18px; height:18px' onclick='addImage_Portal(\"" + sFileName + "\");' alt=\"" + sFileName + "\"/></td>");
                                if (i == allimages.Length - 1)
                                {
                                    Response.Write("</tr>");
                                }
                            }
                            Response.Write("</table>");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageAJAX", "LoadStyleImages", ex.Message, Logging.LogType.Error);
                }
            }

            if (Request.Form["Task"] == "UserPreference")
            {
                try
                {
                    // Saves the posted UserPref value as it stands and writes nothing back.
                    frmw.UserPreferenceSave(Request.Form["UserPref"]);
                }
                catch (Exception ex)
                {

                    Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageAJAX", "UserPreference", ex.Message, Logging.LogType.Error);
                }
            }
            if (Request.Form["Task"] == "UserPreferenceCategory")
            {
                try
                {
                    HtmlSelect ddlTemp = new HtmlSelect();
                    StringWriter tw = new StringWriter();
                    HtmlTextWriter hw = new HtmlTextWriter(tw);

                    // The HtmlSelect created above is replaced by the control that
                    // LoadUserPreferenceCategory returns. That control is rendered through the
                    // HtmlTextWriter into the StringWriter, and the resulting markup is written as
                    // an HTML fragment.
                    ddlTemp = frmw.LoadUserPreferenceCategory(Request.Form["AppValue"]);
                    ddlTemp.RenderControl(hw);
                    Response.Write(tw.ToString());
                    tw.Close();
                    hw.Close();

                }
                catch (Exception ex)
                {

                    Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageAJAX", "UserPreferenceCategory", ex.Message, Logging.LogType.Error);
                }
            }

            if (Request.Form["Task"] == "UserPreferenceAction")
            {
                try
                {
                    HtmlSelect ddlTemp = new HtmlSelect();
                    StringWriter tw = new StringWriter();
                    HtmlTextWriter hw = new HtmlTextWriter(tw);

                    // Uses the same render-to-string pattern as the category branch, with the list
                    // chosen by both the application value and the site map value.
                    ddlTemp = frmw.LoadUserPreferenceAction(Request.Form["AppValue"], Request.Form["SiteMapValue"]);
                    ddlTemp.RenderControl(hw);
                    Response.Write(tw.ToString());
                    tw.Close();
                    hw.Close();

                }
                catch (Exception ex)
                {

                    Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageAJAX", "UserPreferenceAction", ex.Message, Logging.LogType.Error);
                }
            }

            if (Request.Form["Task"] == "RowColumns")
            {
                try
                {
                }
                catch (Exception ex)
                {

                    Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageAJAX", "RowColumns", ex.Message, Logging.LogType.Error);
                }
            }

            if (Request.Form["Task"] == "GetSubForms")
            {
                try
                {
                }
                catch (Exception ex)
                {

                    Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageAJAX", "GetSubForms", ex.Message, Logging.LogType.Error);
                }
            }

            if (Request.Form["Task"] == "PageRename")
            {
                try
                {
                    sOut = frmw.PageRename(Request.Form["PageName"], Request.Form["PageID"]);
                    // The reply echoes the posted PageName, not the string that PageRename
                    // returns.
                    Response.Write(Request.Form["PageName"]);
                }
                catch (Exception ex)
                {

                    Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageAJAX", "PageRename", ex.Message, Logging.LogType.Error);
                }
            }

            if (Request.Form["Task"] == "PublishPage")
            {
                try
                {
                    // bool.Parse accepts only true or false in any letter case. Any other value,
                    // or a missing one, throws, and the branch then only logs the error and writes
                    // nothing.
                    bool publish = bool.Parse(Request.Form["Published"]);
                    sOut = frmw.PagePublish(Request.Form["PageID"], publish);
                    Response.Write(sOut);
                }
                catch (Exception ex)
                {

                    Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageAJAX", "PublishPage", ex.Message, Logging.LogType.Error);
                }
            }
            if (Request.Form["Task"] == "CheckInOutPage")
            {
                try
                {
                    // A Type of exactly "in" checks the page in. Any other value, including a
                    // missing one, checks it out.
                    if (Request.Form["Type"] == "in")
                    {
                        // Results from both calls are lower-cased, so the client sees the same
                        // casing whatever PageFramework returns.
                        sOut = frmw.PageCheckIn(Request.Form["PageID"]).ToLower();                       
                    }
                    else
                    {
                        sOut = frmw.PageCheckOut(Request.Form["PageID"]).ToLower();
                    }
                    Response.Write(sOut);
                }
                catch (Exception ex)
                {

                    Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageAJAX", "CheckInOutPage", ex.Message, Logging.LogType.Error);
                }
            }

            if (Request.Form["Task"] == "PageUndoCheckOut")
            {
                try
                {
                    // Lower-cased like the check-in/out results before being written.
                    sOut = frmw.PageUndoCheckOut(Request.Form["PageID"]).ToLower();
                    Response.Write(sOut);
                }
                catch (Exception ex)
                {
                    Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageAJAX", "PageUndoCheckOut", ex.Message, Logging.LogType.Error);
                }
            }

            if (Request.Form["Task"] == "PageCheckoutAvailability")
            {
                try
                {
                    // Lower-cased availability text is written for the client to test.
                    sOut = frmw.PageCheckoutAvailability(Request.Form["PageID"]).ToLower();
                    Response.Write(sOut);
                }
                catch (Exception ex)
                {

                    Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageAJAX", "PageCheckoutAvailability", ex.Message, Logging.LogType.Error);
                }
            }
        }

        private HtmlTableRow createRow()
        {
            // Builds a full-width table with no cell padding or spacing, holding one empty row.
            // That table is placed in a single full-width cell, and a new outer row holding that
            // cell is returned.
            HtmlTable table = new HtmlTable();
            HtmlTableRow row = new HtmlTableRow();
            HtmlTableCell cell = new HtmlTableCell();
            try
            {
                table.Width = "100%";
                table.CellPadding = 0;
                table.CellSpacing = 0;
                table.Rows.Add(row);

                cell.Width = "100%";
                cell.Controls.Add(table);

                // Reassigning row here makes the returned row the outer one. The first row object
                // stays inside the nested table.
                row = new HtmlTableRow();
                row.Cells.Add(cell);
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageAJAX", "createRow", ex.Message, Logging.LogType.Error);
            }
            return row;
        }

        private HtmlTableCell CreateEmptyPart(string width, string height, string color)
        {
            // Builds a drop-target cell marked with dropstate=droparea. A width of exactly "5px"
            // gives two non-breaking spaces instead of a width style. A height of "fullScreen"
            // becomes a fixed 100px, and any other height goes into the style unchanged. The cell
            // is always aligned left and to the top.
            HtmlGenericControl div = new HtmlGenericControl();
            HtmlTable table = new HtmlTable();
            HtmlTableRow tr = new HtmlTableRow();
            HtmlTableCell td = new HtmlTableCell();

            try
            {
                td.Attributes.Add("dropstate", "droparea");

                if (width == "5px")
                {
                    td.InnerHtml = "&nbsp;&nbsp;";
                }
                else
                {
                    td.Style.Add("width", width);
                }
                if (height == "fullScreen")
                {
                    td.Style.Add("height", "100px");
                }
                else
                {
                    td.Style.Add("height", height);
                }
                td.Align = "left";
                td.VAlign = "Top";
            }

            catch (Exception ex)
            {
                // If anything fails, the error is logged and the cell is still returned with
                // whatever settings were applied before the failure.
                Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageAJAX", "CreateEmptyPart", ex.Message, Logging.LogType.Error);
            }
            return td;
        }
    }
