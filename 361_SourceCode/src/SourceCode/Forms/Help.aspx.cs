/*
 * Maps a numeric help ID from the query string to a topic in HelpIndex.xml and redirects the
 * browser to that topic's URL. A missing or unparsable ID, or an ID with no matching topic or no
 * BaseUrl node, gets an empty 404 response.
 */
namespace SourceCode.Forms
{
    using System;
    using System.Web.UI;
    using System.Xml;
    using SourceCode.Forms.Web.Controls;

    public class Help : Page
    {
        # region Web Form Designer generated code

        protected Panel HelpDialogPanel;

        #endregion Web Form Designer generated code

        protected void Page_Load(object sender, EventArgs e)
        {
            var doc = new XmlDocument();
            XmlNode node = null;
            XmlNode urlnode = null;
            string pString = null;
            var url = "";
            ushort helpId;

            try
            {
                // ushort.Parse rejects a missing ID, non-numeric text and values above 65535. Each
                // of these ends in the 404 below.
                helpId = ushort.Parse(Request.QueryString["ID"]);
            }
            catch (Exception)
            {
                Response.Clear();
                Response.StatusCode = 404;
                Response.Flush();
                Response.End();
                return;
            }

            try
            {
                doc.Load(Server.MapPath("HelpIndex.xml"));
                // helpId is a parsed number, so only digits reach this XPath expression.
                node = doc.SelectSingleNode(string.Format("//Topics/Topic[@HelpID='{0}']", helpId));
                urlnode = doc.SelectSingleNode("//BaseUrl");

                if (node != null && urlnode != null)
                {
                    pString = urlnode.InnerText;
                    url = node.Attributes["Url"].Value;

                    // open in the cytemex help site if the url is is not already redirecting to the cytemex help site
                    if(url.ToUpper().IndexOf("HTTPS://") == -1 || 
                        (!url.ToUpper().Contains(".CYTEMEX.COM") && !url.ToUpper().Contains("://CYTEMEX.")))
                    {
                        // URLs that are not HTTPS, or that point outside the help host, are
                        // appended to the BaseUrl text. For example, BaseUrl B and Url "x.htm"
                        // redirect to B followed by "x.htm".
                        Response.Redirect(pString + url);
                    }
                    else
                    {
                        Response.Redirect(url);
                    }
                }
                else
                {
                    Response.Clear();
                    Response.StatusCode = 404;
                    Response.Flush();
                    Response.End();
                }
            }
            finally
            {
                doc = null;
                node = null;
                urlnode = null;
            }
        }
    }
}
