using System;
using System.Threading;
using System.Web;

using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.MasterPages
{
    /// <summary>
    /// Master page for the Generic error page.
    /// </summary>
    public class Error : System.Web.UI.MasterPage
    {
        protected System.Web.UI.WebControls.ContentPlaceHolder head;
        protected System.Web.UI.WebControls.ContentPlaceHolder ErrorContentPlaceHolder;
        protected System.Web.UI.WebControls.ContentPlaceHolder ErrorFooterPlaceHolder;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.ContentPlaceHolder PageContent;
        protected System.Web.UI.WebControls.ContentPlaceHolder PageVariables;

        /// <summary>
        /// Initialize page.
        /// </summary>
        /// <param name="e">Event Args</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        /// <summary>
        /// Init our page.
        /// </summary>
        /// <param name="sender">The object which sent this event.</param>
        /// <param name="e">The Event Args.</param>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            SetPageTitle();
        }

        /// <summary>
        /// Gets the AppStyleClass from the current request. Used to determin the Product look and feel
        /// </summary>
        /// <returns>Returns the type of application style from the url of the request eg. designer, workspace, management, runtime</returns>
        protected string GetApplicationStyleClassFromUrl()
        {
            // Matched in this order against the lowercased URL, wrapped in slashes, so
            // "/designer/" wins over any later segment.
            string[] knownAppStyleClasses = new string[] { "designer", "workspace", "management", "runtime", }; //The list of knowns app style classes. Used to determine the app style of requests that come from within a iframe.

            string appStyleClass = string.Empty;

            // Returns an empty string when no segment matches, which falls to the default title.
            if (Request.Url != null)
            {
                string url = Request.Url.AbsoluteUri.ToLower();

                foreach (string styleClass in knownAppStyleClasses)
                {
                    if (url.Contains(string.Format("/{0}/", styleClass)))
                    {
                        appStyleClass = styleClass;
                        break;
                    }
                }
            }

            return appStyleClass;
        }

        /// <summary>
        /// Helps determin the Html Directionality, by checking the UICulture for an RTL flag.
        /// </summary>
        /// <returns>Returns String.</returns>
        public string HtmlDirectionality()
        {
            string hd = "ltr";
            // Follows the current UI culture, so the direction changes with the request's language
            // setting.
            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft) hd = "rtl";
            return hd;
        }

        /// <summary>
        /// Sets the Page Title.
        /// </summary>
        private void SetPageTitle()
        {
            // The title depends only on the product area found in the URL.
            string pageTitle = string.Empty;

            switch (GetApplicationStyleClassFromUrl())
            {
                case "designer":
                    pageTitle = "Cytemex Designer";
                    break;
                case "workspace":
                    pageTitle = "Cytemex Workspace";
                    break;
                case "management":
                    pageTitle = "Cytemex Management";
                    break;
                case "runtime":
                    pageTitle = "Cytemex Runtime";
                    break;
                default:
                    pageTitle = "Cytemex";
                    break;
            }
            Page.Title = pageTitle;
        }
    }
}
