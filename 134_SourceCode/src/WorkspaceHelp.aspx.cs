/*
 * Redirects a help request. A HelpURL that passes IsHelpLocation is followed directly; otherwise
 * the numeric HelpID is looked up as a Topic in HelpIndex.xml. A matching topic's Url is appended
 * to the index's BaseUrl, or to SiteRoot after "webframe.html?" when BaseUrl is empty, and an
 * unknown topic goes to webframe.html alone. IsHelpLocation accepts relative paths and absolute
 * URLs whose scheme, host and port match SiteRoot or BaseUrl.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;

public partial class WorkspaceHelp_WorkspaceHelp : System.Web.UI.Page
{
    private string urlPath = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        int nHelpID;
        string strHelpURL;
        string strTopicDescription = string.Empty;

        try
        {
            // A missing or non-numeric HelpID becomes 0, which then looks up the Topic whose
            // HelpID is '0'.
            nHelpID = int.Parse(Request.QueryString["HelpID"]);
        }
        catch (Exception)
        {
            nHelpID = 0;
        }

     strHelpURL = Request.QueryString["HelpURL"];
     
     if (!string.IsNullOrEmpty(strHelpURL) && IsHelpLocation(strHelpURL))
     {
        Response.Redirect(strHelpURL);
     }
     else
     {
        XmlDocument doc = new XmlDocument();
        XmlNode topic = null;
        XmlNode baseurlnode = null;
        
        try
        {
            doc.Load(Server.MapPath("../HelpIndex.xml"));
            
            // nHelpID is an int, so only its digits and sign are formatted into the XPath query.
            String strNodePath = String.Format("//Topics/Topic[@HelpID='{0}']", nHelpID);
            
            topic = doc.SelectSingleNode(strNodePath);
            baseurlnode = doc.SelectSingleNode("//Topics/BaseUrl");

            string baseURL = null;

            if (baseurlnode != null)            
                baseURL = baseurlnode.InnerText;

            if (topic != null)
            {
                urlPath = topic.Attributes["Url"].Value;

                if (!string.IsNullOrEmpty(baseURL))
                {
                    Response.Redirect(baseURL + urlPath);
                }
                else
                {
                    // The strings are joined directly, so SiteRoot must end with a path separator
                    // for webframe.html to follow it correctly.
                    Response.Redirect(System.Configuration.ConfigurationManager.AppSettings["SiteRoot"].ToString() + "webframe.html?" + urlPath);
                }
            }
            else
            {
                Response.Redirect(System.Configuration.ConfigurationManager.AppSettings["SiteRoot"].ToString() + "webframe.html");
            }
        }
        finally
        {
            doc = null;
            topic = null;
            baseurlnode = null;
        }
     }
    }

    private bool IsHelpLocation(string url)
    {
        // Leading "//" and backslash forms are refused before parsing because browsers read them
        // as locations on another host rather than paths on this site.
        string trimmed = url.Trim();
        if (trimmed.StartsWith("//") || trimmed.StartsWith("\\") || trimmed.StartsWith("/\\"))
            return false;

        Uri target;
        // Any string that is not an absolute URI parses as relative and is accepted without
        // further checks.
        if (Uri.TryCreate(trimmed, UriKind.Relative, out target))
            return true;
        if (!Uri.TryCreate(trimmed, UriKind.Absolute, out target))
            return false;

        string helpBase = null;
        XmlDocument index = new XmlDocument();
        // With XmlResolver set to null, loading the index does not fetch external DTDs or entities
        // it references.
        index.XmlResolver = null;
        index.Load(Server.MapPath("../HelpIndex.xml"));
        XmlNode baseNode = index.SelectSingleNode("//Topics/BaseUrl");
        if (baseNode != null)
            helpBase = baseNode.InnerText;

        foreach (string root in new string[] { ConfigurationManager.AppSettings["SiteRoot"], helpBase })
        {
            Uri rootUri;
            // GetLeftPart(Authority) keeps scheme, host and port, so a target on the same host
            // with another scheme or port does not match; the comparison ignores case.
            if (!string.IsNullOrEmpty(root) && Uri.TryCreate(root, UriKind.Absolute, out rootUri)
                && string.Equals(target.GetLeftPart(UriPartial.Authority), rootUri.GetLeftPart(UriPartial.Authority), StringComparison.OrdinalIgnoreCase))
                return true;
        }
        return false;
    }
}
