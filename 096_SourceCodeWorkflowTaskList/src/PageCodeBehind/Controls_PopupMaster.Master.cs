/*
 * Master page for popup windows. It exposes the header literal and the description label as string
 * properties, so content pages can set the title and description text without locating the
 * controls.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using SourceCode.Workflow.TaskList;
namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    public class Controls_PopupMaster : System.Web.UI.MasterPage
    {
        protected System.Web.UI.WebControls.Literal TitleHeader;
        protected System.Web.UI.WebControls.Label TitleDescription;
        protected System.Web.UI.HtmlControls.HtmlGenericControl MainBodyDiv;

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Reads and writes TitleHeader directly. A Literal in its default mode writes the text out
        /// as given, without encoding.
        /// </summary>
        public string TopTitleText
        {
            get
            {
                return TitleHeader.Text;
            }
            set
            {
                TitleHeader.Text = value;
            }
        }

        public string TopTitleDescription
        {
            get
            {
                return TitleDescription.Text;
            }
            set
            {
                TitleDescription.Text = value;
            }
        }
    }
}
