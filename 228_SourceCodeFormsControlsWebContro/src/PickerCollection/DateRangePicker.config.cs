/*
 * Serves the HTML fragment of a date range picker in answer to an AJAX post. ProcessRequest builds
 * a LookupBox for picking a specific date, then writes the surrounding markup in two pieces so
 * that the control's own rendered output lands inside the first picker item. The second piece adds
 * a radio button and a drop-down of relative periods whose option values are fixed keys and whose
 * labels come from resources. The finished string is written to the response with caching
 * disabled.
 */
using System.IO;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Controls.Web.ControlPack.Common.Properties;
using SourceCode.Forms.Controls.Web.ControlPack.Properties;

namespace SourceCode.Forms.Controls.Web.ControlPack.PickerCollection
{
    [ClientAjaxHandler("PickerCollectionDateRangePicker.sdk")]
    class DateRangePicker : IHttpHandler
    {
        /// <summary>
        /// Returning true tells ASP.NET it may reuse one instance across requests, which holds
        /// because ProcessRequest keeps all its state in locals.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            // The posted controlId is attribute-encoded before it goes into element IDs; for
            // controlId "dp1" the text box gets ID "dp1_TextBox" and its button "dp1_Image".
            string containerId = HttpUtility.HtmlAttributeEncode(context.Request.Form["controlId"]);

            LookupBox textBox = new LookupBox()
            {
                ID = containerId + "_TextBox",
                ButtonID = containerId + "_Image",
                ButtonIcon = "date",
                Watermark = ReportingCommon.StartDate,
                Description = ReportingCommon.StartDate,
                EnableViewState = false,
                CssClass = "calendar-control datepicker-right datepicker-right-DT"
            };
            // Rendered as an inline style, so it applies to this text box alone, on top of the CSS
            // classes set above.
            textBox.Style.Add("margin-left", "100px");

            StringWriter stringWriter = new StringWriter();
            using (HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter))
            {
                // Opens the background, container and specific-date divs but closes only the
                // label, so the text box rendered next sits inside the specific-date item.
                htmlTextWriter.Write(
                    string.Format(@"
					<div id='date-picker-background'>
						<div class='date-range-picker-container'>
							<div class='date-picker-item specific-date'>
								<label class='checked'>
									<input id='date-range-picker-specific-date-radio' type='radio' name='typedate' class='date-range-picker-radio' selected='true' value='specificDate' \>
									{0}:
								</label>", SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.SpecificDate));

                //Specific date
                textBox.RenderControl(htmlTextWriter);

                // The first closing div ends the specific-date item left open above. Both radios
                // share the name typedate, so choosing one clears the other. Placeholders {0} to
                // {17} map to the arguments by position, so adding or reordering an option means
                // changing the argument list in step; for example, {7} is the label for
                // last_7_days.
                htmlTextWriter.Write(
                    string.Format(
                    @"
						</div>
							<div class='date-picker-item relative-date'>
								<label>
									<input type='radio' id='date-range-picker-relative-date-radio' name='typedate' class='date-range-picker-radio' value='relativeDate' \>
									{0}
								</label>
								<select id='date-range-picker-relative-date-dropdown'>
									<option value='this_week' class='selected'>{1}</option>
									<option value='this_month'>{2}</option>
									<option value='this_year'>{3}</option>
									<option value='last_week'>{4}</option>
									<option value='last_month'>{5}</option>
									<option value='last_year'>{6}</option>
									<option value='last_7_days'>{7}</option>
									<option value='last_30_days'>{8}</option>
									<option value='last_60_days'>{9}</option>
									<option value='last_90_days'>{10}</option>
									<option value='last_120_days'>{11}</option>
									<option value='today'>{12}</option>
									<option value='yesterday'>{13}</option>
									<option value='previous_and_current_week'>{14}</option>
									<option value='previous_and_current_month'>{15}</option>
									<option value='previous_and_current_year'>{16}</option>
									<option value='today_and_yesterday'>{17}</option>
								</select>
							</div>
						</div>
					</div>", SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.RelativeDate, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ThisWeek, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ThisMonth, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ThisYear, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.LastWeek, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.LastMonth, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.LastYear,
                        SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Last7Days, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Last30Days, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Last60Days, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Last90Days, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Last120Days, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Today, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.Yesterday, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.PreviousAndCurrentWeek, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.PreviousAndCurrentMonth, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.PreviousAndCurrentYear, SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.TodayAndYesterday));
            }

            // Sent with no-cache so the browser asks for the fragment each time instead of reusing
            // a stored copy.
            context.Response.CacheControl = "no-cache";
            context.Response.Write(stringWriter.ToString());
        }
    }
}
