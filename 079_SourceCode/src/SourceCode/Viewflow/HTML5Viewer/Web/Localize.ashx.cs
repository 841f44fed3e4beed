/*
 * Produces a JavaScript file that defines SourceCode.Workflow.Resources.Localize. This object maps
 * resource keys to their text from the "ViewFlow" global resources in the caller's culture.
 * ProcessRequest picks the culture with RequestCulture, which the ViewFlow page also uses. It
 * writes "workflow_title" first, then one entry for each key in resourcekeys, escaping each value
 * so it fits inside a double-quoted JavaScript string. The namespace objects are created only when
 * absent, so the script leaves an existing SourceCode or SourceCode.Workflow object in place.
 */
using System;
using System.Globalization;
using System.Text;
using System.Web;
using System.Linq;

namespace SourceCode.Viewflow.HTML5Viewer.Web
{
    public class Localize : IHttpHandler
    {
        /// <summary>
        /// Escapes both apostrophes and double quotes. The double quotes are required because every
        /// value is emitted inside a double-quoted literal.
        /// </summary>
        private static string EscapeStringForJsVariable(string value)
        {
            // escape apos and quotes by default
            return EscapeStringForJsVariable(value, true, true);
        }

        private static string EscapeStringForJsVariable(string value, bool escapeApos, bool escapeQuotes)
        {
            // escape new lines and tabs always
            value = value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
            if (escapeApos) value = value.Replace("'", "\\'");
            // A double quote becomes \" so it cannot end the literal early. For example, Say "hi"
            // becomes Say \"hi\".
            if (escapeQuotes) value = value.Replace("\"", "\\\"");
            return value;
        }

        /// <summary>
        /// Handles the incoming ASHX request for Localize.
        /// </summary>
        /// <param name="context">The <see cref="HttpContext"/> of the ASHX request.</param>
        public void ProcessRequest(HttpContext context)
        {
            CultureInfo culture = RequestCulture(context.Request);

            //Get the Title resource key value
            object rsObj = HttpContext.GetGlobalResourceObject("ViewFlow"
                , "workflow_title"
                , culture);

            #region declare string builder object to build output string
            StringBuilder sbLocalize = new StringBuilder();
            #endregion

            // Append languages
            sbLocalize.Append("if (typeof SourceCode === \"undefined\" || SourceCode === null) SourceCode = {};");
            sbLocalize.Append("if (typeof SourceCode.Workflow === \"undefined\" || SourceCode.Workflow === null) SourceCode.Workflow = {};");
            sbLocalize.Append("if (typeof SourceCode.Workflow.Resources === \"undefined\" || SourceCode.Workflow.Resources === null) SourceCode.Workflow.Resources = {};");

            // workflow_title is written without a leading comma and every later entry is preceded
            // by one, so the object literal never ends with a trailing comma.
            sbLocalize.Append("SourceCode.Workflow.Resources.Localize = {");
            sbLocalize.Append(string.Format("\"workflow_title\": \"{0}\"", EscapeStringForJsVariable(Convert.ToString(rsObj))));

            #region Get localized message for each resource key
            // Each key in resourcekeys becomes a property with the same name. The client reads its
            // text by the exact key string, so a renamed key needs a matching resource entry.
            foreach (string strResourceKey in resourcekeys)
            {
                //pass resource key reference rather than the value
                rsObj = HttpContext.GetGlobalResourceObject("ViewFlow"
                    , strResourceKey
                    , culture);

                sbLocalize.Append(",");

                // Keys are written without escaping. This works because every entry in
                // resourcekeys contains only letters and underscores.
                sbLocalize.Append(string.Format("\"{0}\": \"{1}\"",
                    strResourceKey,
                    EscapeStringForJsVariable(Convert.ToString(rsObj))));
            }

            sbLocalize.Append("};");
            #endregion

            // outputs language code
            context.Response.ContentType = "application/javascript";
            // Declared as JavaScript in UTF-8 so a script tag decodes non-ASCII translations
            // correctly.
            context.Response.ContentEncoding = Encoding.UTF8;
            context.Response.Write(sbLocalize.ToString());
        }

        /// <summary>
        /// Only the first Accept-Language entry is used. CreateSpecificCulture turns a neutral
        /// name such as "fr" into a specific culture; with no name or an unknown one, the current
        /// UI culture is kept.
        /// </summary>
        internal static CultureInfo RequestCulture(HttpRequest request)
        {
            // UserLanguages comes from the Accept-Language header in the order sent. For a header
            // "de-DE,en;q=0.5", entry 0 is "de-DE".
            string[] userLanguages = request.UserLanguages;
            if (userLanguages != null && userLanguages.Length > 0 && !string.IsNullOrEmpty(userLanguages[0]))
            {
                // CultureNotFoundException derives from ArgumentException, so a malformed or
                // unknown first entry is caught here and falls through to the default.
                try
                {
                    return CultureInfo.CreateSpecificCulture(userLanguages[0]);
                }
                catch (ArgumentException)
                {
                    // unknown culture name: keep the default culture
                }
            }
            // Used when there is no header, the first entry is empty, or the culture name is
            // rejected.
            return CultureInfo.CurrentUICulture;
        }

        #region declare IHTTPhandler members
        /// <summary>
        /// False, so each request gets a fresh handler instance.
        /// </summary>
        public bool IsReusable { get { return false; } }
        #endregion

        #region Declare resource keys
        /// <summary>
        /// List of resource keys
        /// </summary>
        private string[] resourcekeys = { "summary_process",
                                     "summary_activity",
                                     "tabs_workflow_header",
                                     "tabs_comment_header",
                                     "tabs_comment_none",
                                     "tabs_attachment_header",
                                     "tabs_attachment_none",
                                     "tabs_chart_header",
                                     "tabs_chart_bar_duration",
                                     "tabs_chart_bar_activity",
                                     "popup_tab_overview",
                                     "popup_tab_process_data",
                                     "popup_tab_participant",
                                     "popup_tab_activity_data",
                                     "popup_tab_events",
                                     "popup_field_name",
                                     "popup_field_description",
                                     "popup_field_version",
                                     "popup_field_status",
                                     "popup_field_start_date",
                                     "popup_field_finish_date",
                                     "popup_field_duration",
                                     "popup_field_exp_duration",
                                     "popup_field_outcome",
                                     "popup_field_originator",
                                     "popup_field_folio",
                                     "popup_title_user",
                                     "popup_title_date_started",
                                     "popup_title_date_finished",
                                     "popup_title_status",
                                     "popup_title_action",
                                     "popup_title_view",
                                     "popup_title_preview",
                                     "popup_title_detail",
                                     "popup_event_title_name",
                                     "popup_event_title_starttime",
                                     "popup_event_title_endtime",
                                     "popup_event_title_subprocess",
                                     "popup_process_data_title_name",
                                     "popup_process_data_title_value",
                                     "popup_process_data_title_last_change",
                                     "popup_process_data_title_by",
                                     "popup_process_data_audit",
                                     "popup_process_data_xml_preview",
                                     "popup_participant_title_user",
                                     "popup_participant_date_stated",
                                     "popup_participant_date_finished",
                                     "popup_participant_status",
                                     "popup_participant_action",
                                     "popup_footer_navigator",
                                     "text_ok",
                                     "error_viewflow_unavailable",
                                     "error_subprocess_unavailable",
                                     "error_no_response",
                                     "popup_audit_data_field",
                                     "popup_audit_xml_field",
                                     "event_details",
                                     "error_details",
                                     "error_title"
                                     };
        #endregion
    }
}
