/*
 * Code-behind for a not-authorised page. It has an empty load handler and one method that reports
 * the text direction.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SourceCode.Forms.AppFramework;

namespace SourceCode.Forms
{
    public partial class NotAuthorised : Page
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Returns rtl only when the current thread's UI culture is right-to-left, and ltr for
        /// every other culture.
        /// </summary>
        public string HtmlDirectionality()
        {
            bool isRightToLeft = System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft;
            if (!isRightToLeft)
            {
                return "ltr";
            }

            return "rtl";
        }
    }
}
