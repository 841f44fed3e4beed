/*
 * Renders the task list web control and wires up its client-side behaviour. During pre-render it
 * builds an asynchronous callback reference and registers a startup call to RunOnloadCode, which
 * can also start auto-refresh. It then registers the script includes and a block of localized
 * JavaScript string variables, and outside SharePoint it adds stylesheet links. Render applies the
 * filter and paging, writes the quick search and the dialog tables into a private buffer, and
 * copies that buffer to the response. Outside SharePoint, CreateChildControls adds a user control,
 * which base.Render emits last. AddExtraFilter turns a comma-separated process list into "Process
 * Full Name" equality criteria.
 */
#region << Using >>
using System;
using System.DirectoryServices;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Security;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Serialization;

using SourceCode.Workflow.TaskList.Configuration;
using SourceCode.Workflow.TaskList.K2Factory;
using SourceCode.Workflow.TaskList.K2Factory.Serializable;

using HttpUtility = System.Web.HttpUtility;
#endregion

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    public partial class TaskListControlPage : CompositeControl, ICallbackEventHandler, IPostBackEventHandler, IDisposable
    {
        #region << Events >>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            string AutoUpdateString = "";
            StringBuilder sjs = new StringBuilder();

            int i = 0;
            // The callback sends an empty JavaScript string as its argument and passes the
            // control's UniqueID, wrapped in single quotes, as the context. Results go to
            // UpdateDisplay and failures go to CallbackError, and the final true makes the call
            // asynchronous. With single quotes inside, the reference can sit in the double-quoted
            // literal passed to RunOnloadCode below.
            string CallbackFunctionString = this.Page.ClientScript.GetCallbackEventReference(this, "''", "UpdateDisplay", string.Format("'{0}'", this.UniqueID), "CallbackError", true);
            // Auto-refresh is set up only when RefreshInterval is non-empty, is not "0" and parses
            // as an int. For example, "30" yields "InitAutoUpdateWorklist(30);" and "abc" yields
            // nothing. The raw configured string is inserted, not the parsed value in i.
            if (CurrentConfiguration.RefreshInterval != "0" && CurrentConfiguration.RefreshInterval != "" && int.TryParse(CurrentConfiguration.RefreshInterval, out i))
                AutoUpdateString = "InitAutoUpdateWorklist(" + CurrentConfiguration.RefreshInterval.ToString() + ");";

            ClientScriptManager cs = this.Page.ClientScript;

            if (CurrentConfiguration.IsInSharePoint)
            {
                // In SharePoint the design-mode flag is passed as a third argument, lowercased so
                // that it becomes a JavaScript boolean literal "true" or "false".
                if (!cs.IsStartupScriptRegistered("OnTaskListLoad"))
                    cs.RegisterStartupScript(this.GetType(), this.UniqueID + ";", "RunOnloadCode(\"" + CallbackFunctionString + "\",'" + this.UniqueID + "', " + inDesignMode.ToString().ToLower() + ");" + AutoUpdateString, true);
            }
            else
            {
                // The startup script key includes UniqueID, so each task list instance on a page
                // gets its own RunOnloadCode call.
                if (!cs.IsStartupScriptRegistered(this.UniqueID + ";"))
                    cs.RegisterStartupScript(this.GetType(), this.UniqueID + ";", "RunOnloadCode(\"" + CallbackFunctionString + "\",'" + this.UniqueID + "');" + AutoUpdateString, true);
            }
            // Includes are keyed by a fixed name, so when several instances share a page each file
            // is emitted once. The "?V=" query changes the URL whenever ProductVersion changes, so
            // cached copies from another version are not reused.
            if (!cs.IsClientScriptIncludeRegistered("Sack")) { cs.RegisterClientScriptInclude("Sack", GetJavascriptPath() + "Sack.js?V=" + ProductVersion); }
            if (!cs.IsClientScriptIncludeRegistered("Images")) { cs.RegisterClientScriptInclude("Images", GetJavascriptPath() + "Images.js?V=" + ProductVersion); }
            if (!cs.IsClientScriptIncludeRegistered("TableFactory")) { cs.RegisterClientScriptInclude("TableFactory", GetJavascriptPath() + "TableFactory.js?V=" + ProductVersion); }
            if (!cs.IsClientScriptIncludeRegistered("EditorFactory")) { cs.RegisterClientScriptInclude("EditorFactory", GetJavascriptPath() + "EditorFactory.js?V=" + ProductVersion); }
            if (!cs.IsClientScriptIncludeRegistered("TaskListGeneral")) { cs.RegisterClientScriptInclude("TaskListGeneral", GetJavascriptPath() + "TaskListGeneral.js?V=" + ProductVersion); }
            if (!cs.IsClientScriptIncludeRegistered("Generic")) { cs.RegisterClientScriptInclude("Generic", GetJavascriptPath() + "Generic.js?V=" + ProductVersion); }
            if (!cs.IsClientScriptIncludeRegistered("IMContact")) { cs.RegisterClientScriptInclude("IMContact", GetJavascriptPath() + "IMContact.js?V=" + ProductVersion); }

            // Browser, calendar and out-of-office scripts are only needed outside SharePoint.
            // ie55up.js and core.js are requested without a version query.
            if (!CurrentConfiguration.IsInSharePoint)
            {
                if (!cs.IsClientScriptIncludeRegistered("Browser")) { cs.RegisterClientScriptInclude("Browser", GetJavascriptPath() + "Browser.js?V=" + ProductVersion); }
                if (!cs.IsClientScriptIncludeRegistered("ie55up")) { cs.RegisterClientScriptInclude("ie55up", GetJavascriptPath() + "ie55up.js"); }
                if (!cs.IsClientScriptIncludeRegistered("core")) { cs.RegisterClientScriptInclude("core", GetJavascriptPath() + "core.js"); }
                if (!cs.IsClientScriptIncludeRegistered("TaskListOOOControl")) { cs.RegisterClientScriptInclude("TaskListOOOControl", GetJavascriptPath() + "TaskListOOOControl.js?V=" + ProductVersion); }
                if (!cs.IsClientScriptIncludeRegistered("BinderCalendar")) { cs.RegisterClientScriptInclude("BinderCalendar", GetJavascriptPath() + "BinderCalendar.js?V=" + ProductVersion); }

            }

            // Each localized string is escaped with JavaScriptStringEncode, so quotes or line
            // breaks in a translation cannot end the single-quoted JavaScript literal early. Most
            // variable names match their resource key, but JSSearch reads "lblSearch".
            sjs.Append(string.Format("var JSSearch='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("lblSearch"))));
            sjs.Append(string.Format("var JSSelectionAction='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSelectionAction"))));
            sjs.Append(string.Format("var JSPerformAction='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformAction"))));
            sjs.Append(string.Format("var JSPerformAction2='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformAction2"))));
            sjs.Append(string.Format("var JSOK='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOK"))));
            sjs.Append(string.Format("var JSCancel='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSCancel"))));
            sjs.Append(string.Format("var JSClose='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSClose"))));
            sjs.Append(string.Format("var JSPerformActionHeading='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformActionHeading"))));
            sjs.Append(string.Format("var JSPerformActionRedirectHeading='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformActionRedirectHeading"))));
            sjs.Append(string.Format("var JSPerformActionSleepHeading='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformActionSleepHeading"))));
            sjs.Append(string.Format("var JSPerformActionReleaseHeading='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformActionReleaseHeading"))));
            sjs.Append(string.Format("var JSNoDataAvailable='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSNoDataAvailable"))));
            sjs.Append(string.Format("var JSPerformRelease='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformRelease"))));
            sjs.Append(string.Format("var JSDataFields='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSDataFields"))));
            sjs.Append(string.Format("var JSConfirmation='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSConfirmation"))));
            sjs.Append(string.Format("var JSError='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSError"))));
            sjs.Append(string.Format("var JSInformation='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSInformation"))));
            sjs.Append(string.Format("var JSPerformActionDelegateHeading='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformActionDelegateHeading"))));
            sjs.Append(string.Format("var JSPerformDeleteItem='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformDeleteItem"))));
            sjs.Append(string.Format("var JSSelectDelegate='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSelectDelegate"))));
            sjs.Append(string.Format("var JSSelectDelegationUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSelectDelegationUser"))));
            sjs.Append(string.Format("var JSSelectDelegationUserHeading='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSelectDelegationUserHeading"))));
            sjs.Append(string.Format("var JSDelegate='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSDelegate"))));
            sjs.Append(string.Format("var JSType='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSType"))));
            sjs.Append(string.Format("var JSConfiguration='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSConfiguration"))));
            sjs.Append(string.Format("var JSOOOConfiguration='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOConfiguration"))));
            sjs.Append(string.Format("var JSOOOCreateExceptionRule='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOCreateExceptionRule"))));
            // These three variables add a "JS" prefix to resource keys that begin with "title".
            sjs.Append(string.Format("var JStitleOutOfOfficeUsersManagement='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("titleOutOfOfficeUsersManagement"))));
            sjs.Append(string.Format("var JStitleOutOfOfficeFwdAllUsers='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("titleOutOfOfficeFwdAllUsers"))));
            sjs.Append(string.Format("var JStitleOutOfOfficeExceptionUsers='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("titleOutOfOfficeExceptionUsers"))));
            sjs.Append(string.Format("var JSBack='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSBack"))));
            sjs.Append(string.Format("var JSNext='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSNext"))));
            sjs.Append(string.Format("var JSFinish='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSFinish"))));
            sjs.Append(string.Format("var JSWarning='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSWarning"))));
            sjs.Append(string.Format("var JSSpecifyDate='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSpecifyDate"))));
            sjs.Append(string.Format("var JSFilterCriteria='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSFilterCriteria"))));
            sjs.Append(string.Format("var JSFilterCriteriaItem='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSFilterCriteriaItem"))));
            sjs.Append(string.Format("var JSRedirectUnsuccessful='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSRedirectUnsuccessful"))));
            sjs.Append(string.Format("var JSSelectUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSelectUser"))));
            sjs.Append(string.Format("var JSUsernotfound='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSUsernotfound"))));
            sjs.Append(string.Format("var JSAddUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSAddUser"))));
            sjs.Append(string.Format("var JSSelectUserAdd='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSelectUserAdd"))));
            sjs.Append(string.Format("var JSRemoveUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSRemoveUser"))));
            sjs.Append(string.Format("var JSSelectUserRemove='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSelectUserRemove"))));
            sjs.Append(string.Format("var JSFilterExists='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSFilterExists"))));


            sjs.Append(string.Format("var JSOOOValidateUsersAlreadyInExceptionRule='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateUsersAlreadyInExceptionRule"))));

            sjs.Append(string.Format("var JSOOOValidateUsersAlreadyInForwardAll='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateUsersAlreadyInForwardAll"))));
            sjs.Append(string.Format("var JSOOOValidateDeleteForwardAll='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateDeleteForwardAll"))));
            sjs.Append(string.Format("var JSOOOValidateDeleteException='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateDeleteException"))));
            sjs.Append(string.Format("var JSOOOValidateEditException='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateEditException"))));

            sjs.Append(string.Format("var JSOOOValidateWorkTypeName='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateWorkTypeName"))));
            sjs.Append(string.Format("var JSOOOValidateWorkTypeNameSpaces='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateWorkTypeNameSpaces"))));
            sjs.Append(string.Format("var JSOOOValidateWorkTypeNameExistsBegin='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateWorkTypeNameExistsBegin"))));
            sjs.Append(string.Format("var JSOOOValidateWorkTypeNameExistsEnd='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateWorkTypeNameExistsEnd"))));

            sjs.Append(string.Format("var JSOOOValidateActivitySelected='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateActivitySelected"))));
            sjs.Append(string.Format("var JSOOOValidateWorkItemAlreadyUsed='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateWorkItemAlreadyUsed"))));

            sjs.Append(string.Format("var JSOOOValidateDestinationUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateDestinationUser"))));
            sjs.Append(string.Format("var JSOOOErrorTreeLoad='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOErrorTreeLoad"))));
            sjs.Append(string.Format("var JSOOOValidateStartDateGTEndDate='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateStartDateGTEndDate"))));
            sjs.Append(string.Format("var JSOOOValidateEndDateSTCurrentDate='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateEndDateSTCurrentDate"))));

            sjs.Append(string.Format("var JSOOOValidateAtLeastOneDestinationUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateAtLeastOneDestinationUser"))));

            sjs.Append(string.Format("var JSOOOValidateAttemptToShareToSelf='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateAttemptToShareToSelf"))));
            sjs.Append(string.Format("var JSConfirmDelegateToOutOfOfficeUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSConfirmDelegateToOutOfOfficeUser"))));
            sjs.Append(string.Format("var JSOOOOnlyExceptionRulesAndInOffice='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOOnlyExceptionRulesAndInOffice"))));
            sjs.Append(string.Format("var JSOOOConfirmDeleteExceptionUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOConfirmDeleteExceptionUser"))));

            sjs.Append(string.Format("var JSOOOConfirmDeleteForwardAllUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOConfirmDeleteForwardAllUser"))));
            sjs.Append(string.Format("var JSOOOConfirmDeleteException='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOConfirmDeleteException"))));
            sjs.Append(string.Format("var JSOOOEditExceptionRule='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOEditExceptionRule"))));
            sjs.Append(string.Format("var JSOOOWorkTypeName='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOWorkTypeName"))));


            // The block is registered once per page under "TasklistResources", so a second
            // instance does not duplicate it. The StringBuilder is still built on every
            // pre-render.
            if (!cs.IsClientScriptBlockRegistered("TasklistResources"))
                cs.RegisterClientScriptBlock(this.GetType(), "TasklistResources", sjs.ToString(), true);
            // Runs on every pre-render, regardless of whether the resource block above was
            // registered by this instance, and uses the parent's page.
            Resources.TransformResourceToJSVar(this.Parent.Page);

            if (!CurrentConfiguration.IsInSharePoint)
            {
                // These links are added to Page.Header, which requires a server-side head element;
                // Page.Header is null without one.
                string cssLinkString = "<link rel='stylesheet' text='text/css' href='{0}' />";
                LiteralControl link = new LiteralControl(string.Format(cssLinkString, GetStyleSheetPath() + "Default.css"));
                this.Page.Header.Controls.Add(link);

                link = new LiteralControl(string.Format(cssLinkString, GetStyleSheetPath() + "Bindercalendar.css"));
                this.Page.Header.Controls.Add(link);            
            }
        }

        /// <summary>
        /// Content is rendered into a private buffer and copied to writer only after it completes.
        /// If an exception occurs, the partial markup is discarded and an error label is written in
        /// its place. The finally block always calls base.Render, so child controls follow either
        /// the content or the error.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            StringBuilder sw = new StringBuilder();

            HtmlTextWriter output = new HtmlTextWriter(new StringWriter(sw));

            try
            {
                // The filter is applied first, so paging and the rendered tables see the filtered
                // criteria.
                ApplyFilter("", true);
                if (CurrentConfiguration.EnablePaging)
                    ApplyPaging();
                else
                    CurrentConfiguration.Criteria.Count = CurrentConfiguration.MaximumItems;

                RenderQuickSearchArea(output);

                if (!CurrentConfiguration.IsInSharePoint)
                {
                    // Outside SharePoint, the dialog tables are emitted in a fixed order after the
                    // quick search area. SetConfigTaskListOOOControl runs before the out-of-office
                    // table is rendered.
                    RenderDataFieldsTable(output);
                    RenderSleepTable(output);
                    SetConfigTaskListOOOControl();
                    InnerOOOControl.RenderOutOfOfficeTable(output);
                    if (CurrentConfiguration.AllowLayoutConfig)
                        RenderConfigLayout(output);
                    RenderDelegateTable(output);
                    RenderConfigFilter(output);
                }
                else
                {
                    // This markup goes straight to writer, not to the buffer, so it appears ahead
                    // of the quick search markup. The serialized configuration is URL-encoded,
                    // which escapes quotes so the value attribute stays intact. TextWriter.Write
                    // substitutes it for {0}.
                    writer.Write(@"
                            <input type=""hidden"" id=""IsInSharepoint"" value=""true"" />
                            <input type=""hidden"" id=""SerializedSettings"" value=""{0}"" />
                            ", HttpUtility.UrlEncode(CurrentConfiguration.Serialize()));

                }

                // The flush pushes any text the HtmlTextWriter still holds into the StringWriter
                // before the StringBuilder is read.
                output.Flush();
                writer.Write(sw.ToString());
            }
            catch (Exception ex)
            {
                // The error label spans the full width and is bold with the configured error CSS
                // class. Its text is centered only outside SharePoint.
                System.Web.UI.WebControls.Label T = new Label();
                T.Width = new Unit(100, UnitType.Percentage);
                if (!CurrentConfiguration.IsInSharePoint)
                {
                    T.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
                }
                T.Font.Bold = true;
                T.CssClass = CurrentConfiguration.Styles.Error;
                // The literal two-character sequence backslash-n in the message becomes a line
                // break. For example, "Line1\nLine2" written with a real backslash renders on two
                // lines, while actual newline characters are left unchanged.
                T.Text = ex.Message.ToString().Replace("\\n", "<br>") + "<br>";
                T.RenderControl(writer);
            }
            finally
            {
                // This runs on both success and failure and renders the child controls added in
                // CreateChildControls.
                base.Render(writer);
            }
        }

        protected override void CreateChildControls()
        {
            // The user control is created only outside SharePoint; inside SharePoint the control
            // renders no child of its own.
            if (!CurrentConfiguration.IsInSharePoint)
            {
                TaskListUserControl ctlUser = new TaskListUserControl();
                ctlUser.ImagePath = GetImagePath();
                // The user control receives this control's UniqueID, matching the id used in the
                // startup script and the callback context.
                ctlUser.ControlID = this.UniqueID;
                ctlUser.JavascriptPath = GetJavascriptPath();
                ctlUser.DefaultLabel = CurrentConfiguration.SecurityLabel;
                ctlUser.HostServerName = CurrentConfiguration.K2HostServerName;
                ctlUser.HostServerPort = CurrentConfiguration.K2HostServerPort;
                // The column divider is shown only when the TableHeaderCellDivider style is not an
                // empty string.
                ctlUser.ShowColumnDevider = CurrentConfiguration.Styles.TableHeaderCellDivider != "";
                Controls.Add(ctlUser);
            }
            // The base call comes after the Controls.Add, so the user control is already in the
            // collection when the base method runs.
            base.CreateChildControls();
        }

        #endregion

        #region << Persistance >>

        /// <summary>
        /// The out-of-office control is created on first access and cached in taskListOOOControl.
        /// Later reads in the same instance return that same object.
        /// </summary>
        private TaskListOOOControl InnerOOOControl
        {
            get
            {
                if (this.taskListOOOControl == null)
                {
                    this.taskListOOOControl = new TaskListOOOControl();
                }
                return this.taskListOOOControl;
            }
        }

        #endregion

        /// <summary>
        /// Adds the extra filters to the supported filter item
        /// </summary>
        /// <param name="criteriaItem">The criteria item.</param>
        private void AddExtraFilter(SerializableFilterItem criteriaItem)
        {
            // A null or empty _extraFilters leaves the criteria unchanged.
            if (!String.IsNullOrEmpty(_extraFilters))
            {
                // RemoveEmptyEntries drops only zero-length pieces. Whitespace-only pieces such as
                // " " survive the split and are skipped after trimming below.
                String[] extraFiltersSplit = _extraFilters.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                Boolean firstFilter = true;

                // Only the first criterion added here gets a different connector. It is
                // "AndBracket" when the item already has criteria, joining the process list to
                // them, and "Or" otherwise. Every later criterion uses "Or".
                var logicalValue = "Or";
                if (criteriaItem.FilterCriteria.CriteriaItem.Count > 0)
                {
                    logicalValue = "AndBracket";
                }

                foreach (String criteriaSplit in extraFiltersSplit)
                {
                    String processValue = criteriaSplit.Trim();
                    // The firstFilter flag changes only after a non-blank value is added, so a
                    // blank leading entry does not use up the first connector. For example, with
                    // existing criteria and " ,A,B", A gets "AndBracket" and B gets "Or".
                    if (processValue != string.Empty)
                    {
                        if (!firstFilter)
                        {
                            logicalValue = "Or";
                        }

                        SerializableFilterCriteriaItem extraCriteria = new SerializableFilterCriteriaItem();
                        extraCriteria.Compare = "Equals";
                        // Each process name becomes an exact "Equals" match on the "Process Full
                        // Name" field, so "A, B" adds two criteria with the field values "A" and
                        // "B".
                        extraCriteria.Field = "Process Full Name";
                        extraCriteria.FieldValue = processValue;
                        extraCriteria.Type = 1;
                        extraCriteria.Logical = logicalValue;
                        criteriaItem.FilterCriteria.CriteriaItem.Add(extraCriteria);
                        firstFilter = false;
                    }
                }
            }
        }
    }
}
