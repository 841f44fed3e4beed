/*
 * Code-behind for the process mapping page. It reads an actionName request value and uses it both
 * to pick localized header texts and to size the page's top and bottom panes.
 */
using System;
using System.Web.UI;

namespace SourceCode.Forms.Rules
{
    public class ProcessMapping : Page
    {

        protected global::SourceCode.Forms.Web.Controls.PaneContainer pcDetails;

        protected global::SourceCode.Forms.Web.Controls.Pane Top;

        protected global::SourceCode.Forms.Web.Controls.Pane Bottom;

        public string HeaderWorkFlowDataMappings
        {
            get
            {
                string result = string.Empty;
                // The resource key is the prefix plus actionName, e.g.
                // "HeaderWorkFlowDataMappingsProcessStart". A missing resource gives an empty
                // string rather than null.
                object obj = GetLocalResourceObject("HeaderWorkFlowDataMappings" + ActionName);
                if (obj != null)
                {
                    result = obj.ToString();
                }
                return result;
            }
        }

        public string HeaderWorkFlowItemMappings
        {
            get
            {
                string result = string.Empty;
                object obj = GetLocalResourceObject("HeaderWorkFlowItemMappings" + ActionName);
                if (obj != null)
                {
                    result = obj.ToString();
                }
                return result;
            }
        }

        private string ActionName
        {
            get
            {
                // Request[] searches the query string, form, cookies and server variables. When
                // the value is absent, the result is empty, so header lookups use the bare prefix
                // and Page_Load takes its default case.
                if (string.IsNullOrEmpty(Request["actionName"]))
                {
                    return string.Empty;
                }
                return Request["actionName"];
            }
        }

        /// <summary>
        /// Page_loads the specified sender.
        /// </summary>
        /// <param name="sender">The object sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // ProcessLoad hides the bottom pane by giving it zero height and leaves Top unchanged.
            // Any other value, including none, sets Top to 136px.
            switch (ActionName)
            {
                case "ProcessAction":
                    this.Top.Height = "113px";
                    break;
                case "ProcessStart":
                    this.Top.Height = "140px";
                    break;
                case "ProcessLoad":
                    this.Bottom.Height = "0px";
                    break;
                default:
                    this.Top.Height = "136px";
                    break;
            }
        }
    }
}
