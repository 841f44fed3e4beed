/*
 * Builds the out-of-office settings markup as one div with id OOFGrid. It holds an
 * in/out-of-office radio pair, a delegated-user lookup box, an exceptions toolbar with an
 * exceptions grid, and a div whose data-ref points to an embedded tree XSLT. Each child control is
 * rendered into its own string writer. Those strings and the resource texts are then placed into a
 * single HTML template with AppendFormat. The finished string becomes the outer div's inner HTML
 * before that div is written to the page writer.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.IO;
using System.Web.UI.HtmlControls;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Web.Controls.Input;
using SourceCode.Forms.Controls.Web.SDK;
using Res = SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    /// <summary>
    /// Associates an embedded client script resource with this control, so the markup built below
    /// is paired with that script.
    /// </summary>
    [SDK.Attributes.ClientScriptAttribute("SourceCode.Forms.Controls.Web.ControlPack.Worklist.PickerCollection.Resources.JS.PickerCollectionOOFConfig.js")]
    public class OOFGrid : ControlPackBasePropertyConfig
    {
        /// <summary>
        /// Prefix for the IDs of the date boxes, the radio buttons and the radios cell, so for
        /// ctrlID "oof1" the in-office radio gets "oof1_OOFStatusInOffice"; it is read only while
        /// rendering, so it must be set before then, and a null value leaves each ID starting with
        /// the underscore.
        /// </summary>
        public string ctrlID { get; set; }
		
        /// <summary>
        /// Initializes a new instance of the OOFGrid class.
        /// </summary>
        public OOFGrid()
        {

        }

        /// <summary>
        /// Writes nothing directly to the control tree: every child is rendered to text first, and
        /// only the assembled outer div reaches the supplied writer.
        /// </summary>
        public override void RenderControl(System.Web.UI.HtmlTextWriter writer)
        {
            HtmlGenericControl PickerCollectionContent = new HtmlGenericControl();
            PickerCollectionContent.TagName = "div";
            PickerCollectionContent.Attributes.Add("id", "OOFGrid");

            StringBuilder builder = new StringBuilder();

            //Start date control
            LookupBox startDate = new LookupBox();
            // IDs and button IDs are derived from ctrlID, so each instance on a page gets distinct
            // date box IDs.
            startDate.ID = ctrlID + "_txtStartDate";
            startDate.ButtonID = ctrlID + "_StartImage";
            startDate.ButtonIcon = "date";
            startDate.Watermark = "Start Date";
            startDate.Description = "Start Date";
            startDate.EnableViewState = false;
            startDate.CssClass = "calendar-control OOFStartDateLookup";

            // Rendering into a private StringWriter turns the control into plain text that can
            // later be passed as a format argument.
            StringWriter startDateStrWriter = new StringWriter();
            HtmlTextWriter startDateWriter = new HtmlTextWriter(startDateStrWriter);
            startDate.RenderControl(startDateWriter);

            //End date control
            LookupBox endDate = new LookupBox();
            endDate.ID = ctrlID + "_txtEndDate";
            endDate.ButtonID = ctrlID + "_EndImage";
            endDate.ButtonIcon = "date";
            endDate.Watermark = "End Date";
            endDate.Description = "End Date";
            endDate.EnableViewState = false;
            endDate.CssClass = "calendar-control OOFEndDateLookup";

            StringWriter endDateStrWriter = new StringWriter();
            HtmlTextWriter endDateWriter = new HtmlTextWriter(endDateStrWriter);
            endDate.RenderControl(endDateWriter);

            //Create Exception Grid
            Grid exceptionGrid = new SourceCode.Forms.Web.Controls.Grid() { ID = "OOFExceptionGrid", CssClass = "OOFExceptionGridContainer" };
            // Columns are indexed by position just below, so the order of these Add calls fixes
            // which FieldTemplate key (rule, workflow, activity, user) pairs with which heading.
            exceptionGrid.Columns.Add(new GridColumn(Res.Rule));
            exceptionGrid.Columns.Add(new GridColumn(Res.Workflow));
            exceptionGrid.Columns.Add(new GridColumn(Res.Activity));
            exceptionGrid.Columns.Add(new GridColumn(Res.Users));
            exceptionGrid.Columns[0].EditTemplate = new FieldTemplate("rule");
            exceptionGrid.Columns[1].EditTemplate = new FieldTemplate("workflow");
            exceptionGrid.Columns[2].EditTemplate = new FieldTemplate("activity");
            exceptionGrid.Columns[3].EditTemplate = new FieldTemplate("user");

            // Only the writer is kept; its InnerWriter, a StringWriter, is later handed to
            // AppendFormat, whose ToString call yields the rendered grid markup.
            HtmlTextWriter gridWriter = new HtmlTextWriter(new StringWriter());
            exceptionGrid.RenderControl(gridWriter);

            //Create out of office radio buttons
            RadioButton inOfficeRadio = new RadioButton() { ID = ctrlID + "_OOFStatusInOffice" };
            // Value and Label share the same resource string, so the posted value of the radio is
            // its displayed text.
            inOfficeRadio.Value = inOfficeRadio.Label = Res.OOFStatusRadioInOffice;
            HtmlTextWriter inOfficeWriter = new HtmlTextWriter(new StringWriter());
            inOfficeRadio.RenderControl(inOfficeWriter);

            RadioButton outOfficeRadio = new RadioButton() { ID = ctrlID + "_OOFStatusOutOfOffice" };
            outOfficeRadio.Value = outOfficeRadio.Label = Res.OOFStatusRadioOutOfOffice;
            HtmlTextWriter outOfficeWriter = new HtmlTextWriter(new StringWriter());
            outOfficeRadio.RenderControl(outOfficeWriter);

            HtmlGenericControl xsltLink = new HtmlGenericControl("div");
            xsltLink.Attributes.Add("class", "OOFTreeXSLTReference");
            // Needs the control to belong to a Page when it renders, because the URL for the
            // embedded XSLT is obtained through the page's ClientScript manager.
            string xsltPath = this.Page.ClientScript.GetWebResourceUrl(typeof(ControlPackBase), "SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.TreeSelectorWidget.xslt");
            xsltLink.Attributes.Add("data-ref", xsltPath);

            // Placeholder numbers in the template match the numbered comments in the argument
            // list, so add any new argument at the end of that list. Any literal brace added to
            // the template must be doubled, or AppendFormat throws a FormatException. Arguments
            // are converted with ToString, so braces inside resource texts are safe.
            builder.AppendFormat(
            @" 
			<div id='oof-status-box'>
				<table>
					<tr class='oof-status-row'>
						<td class='oof-td oof-label'>
							<span class='oof-status-text'>{7}:</span>
						</td>
						<td id='{0}_radios' class='oof-td oof-td-field' colspan='3'>
							<div class='OOFStatusInOfficeWrapper'> {5} </div>
							<div class='OOFStatusOutOfOfficeWrapper'> {6} </div>
						</td>
					</tr>
				</table>
			</div>
			<div id='oof-options'>
				<div id='oof-delegate-picker-box'>
					<div class='oof-label'>
						<span class='oof-delegate-box-label'>{10}</span>
					</div>
					<table class='oof-delegate-user-lookup'>
						<tr class='userLookupRow'>
							<td class='oof-td oof-td-field delegatedUserLookupCell' colspan='3'>
								{3}
							</td>
						</tr>
					</table>
				</div>
				<div class='OOFExceptionWrapper oof-label'>
					<span class='OOFExceptionText'>{11}</span>
				</div>
				<div class='toolbar'>
					<div class='toolbar-wrapper'>
						<a href='javascript:;' class='toolbar-button toolbar-button toolbar-button-inline add' id='btnAddExceps'>
							<span class='button-l'></span>
							<span class='button-c'>
								<span class='button-icon'></span>
								<span class='button-text'>{13}</span>
							</span>
							<span class='button-r'></span>
						</a>
						<a href='javascript:;' class='toolbar-button toolbar-button toolbar-button-inline edit disabled' tabindex='-1' id='btnEditExceps'>
							<span class='button-l'></span>
							<span class='button-c'>
								<span class='button-icon'></span>
								<span class='button-text'>{14}</span>
							</span>
							<span class='button-r'></span>
						</a>
						<a href='javascript:;' class='toolbar-button toolbar-button toolbar-button-inline delete disabled' tabindex='-1' id='btnRemoveExceps'>
							<span class='button-l'></span>
							<span class='button-c'>
								<span class='button-icon'></span>
								<span class='button-text'>{15}</span>
							</span>
							<span class='button-r'></span>
						</a>
					</div>
				</div>
				{4}
			</div>
			",
			//0
			ctrlID,
			//1
			startDateStrWriter.ToString(),
			//2
			endDateStrWriter.ToString(),
			//3
			RenderLookupBox(),
			//4
			gridWriter.InnerWriter,
			//5
			inOfficeWriter.InnerWriter,
			//6
			outOfficeWriter.InnerWriter,
			//7
			Res.OOFStatusRadioLabel,
			//8
			Res.OOFStartDateLabel,
			//9
			Res.OOFEndDateLabel,
			//10
			Res.OOFUserLookupLabel,
			//11
			Res.OOFExceptionGridLabel,
			//12
			Res.WorklistClearSearchButton,
			//13
			Res.Add,
			//14
			Res.Edit,
			//15
			Res.Delete);

            // Setting InnerHtml replaces the div's child controls with a single literal, so the
            // XSLT link can only be added after this assignment.
            PickerCollectionContent.InnerHtml = builder.ToString();
            PickerCollectionContent.Controls.Add(xsltLink);
            PickerCollectionContent.RenderControl(writer);
        }

        /// <summary>
        /// Returns the delegated-user lookup markup, which fills slot 3 of the template: a
        /// contenteditable area with search and remove links whose titles come from resource
        /// strings.
        /// </summary>
        public string RenderLookupBox()
        {
            return string.Format(@"
			<div class='OOFDelegatedUserLookupContainer editableUserLookupContainer'>
				<div class='OOFDelegatedUserLookupTextbox editableUserLookupTextbox editable-area' contenteditable='true'></div>
				<a class='destinationUserLookupIconWrapper editableUserLookupIconWrapper' href='javascript:void(0);' tabindex='0' title='{0}'>
					<span class='destinationUserLookupIcon editableUserLookupIcon'></span>
				</a>
				<a href='javascript:void(0);' class='editableUserLookupRemoveIconWrapper' title='{1}'>
					<span class='editableUserLookupRemoveIcon'></span>
				</a>
			</div>",
               Res.SearchUsers,
               Res.CancelSearch
            );
        }
    }
}
