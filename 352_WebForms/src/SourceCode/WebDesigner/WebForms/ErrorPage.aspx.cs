/*
 * Shows the message stored in Session["ErrorMsg"], using the text of a root Error element when the
 * message contains an error tag, and the raw string otherwise.
 */
using System;
using System.Xml;

namespace SourceCode.WebDesigner.WebForms
{
    /// <summary>
    /// Page that displays the error message.
    /// </summary>
    public partial class ErrorPage : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["ErrorMsg"].ToString().ToLower().IndexOf("<error>") != -1)
            {
                XmlDocument xdoc = new XmlDocument();
                // A null resolver stops LoadXml from fetching external entities or DTDs.
                xdoc.XmlResolver = null;
                xdoc.LoadXml(Session["ErrorMsg"].ToString());
                ErrorMessageNew.InnerText = xdoc.SelectSingleNode("Error").InnerText;
            }
            else
            {
                ErrorMessageNew.InnerText = Session["ErrorMsg"].ToString();
            }

        }
    }
}
