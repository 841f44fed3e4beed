using System;
using System.Xml;

/// <summary>
/// Redirects to a help topic, either to a URL given in the request or to one looked up by HelpID in
/// HelpIndex.xml.
/// </summary>
public class WebWorkflowHelp : System.Web.UI.Page
{
    protected System.Web.UI.HtmlControls.HtmlHead Head1;
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    string urlPath = "";
    protected void Page_Load(object sender, EventArgs e)
    {

        //Get ID from query string
        int HelpID;
        try
        {
            // A missing or non-numeric HelpID becomes 0, which then looks up a topic with HelpID
            // "0".
            HelpID = Int32.Parse(Request.QueryString["HelpID"]);
        }
        catch (Exception)
        {
            HelpID = 0;
        }

        string product = string.Empty;
        product = Request.QueryString["Product"];
        string helpURL = Request.QueryString["HelpURL"];
        string xpathQuery;

        //Create xml document variables
        XmlDocument doc = new XmlDocument();
        // With no resolver, external entities and DTDs in the index file are not fetched.
        doc.XmlResolver = null;
        XmlNode node = null;
        XmlNode baseUrl = null;
        try
        {
            //Load help index file
            doc.Load(Server.MapPath("HelpIndex.xml"));

            //Check if HelpURL is null or empty -
            //If not then redirect to the page when it belongs to this site or a help base URL
            if (!String.IsNullOrEmpty(helpURL) && IsKnownHelpUrl(helpURL, doc))
            {
                // Redirect(string) ends the response by default, so the return below only guards
                // against that default being changed.
                Response.Redirect(helpURL);
                return;
            }

            //Craft xpath query string with ID
            string xPathStr = string.Format("//Topics/Topic[@HelpID='{0}']", HelpID);

            //Find node with giv ID
            node = doc.SelectSingleNode(xPathStr);

            //Build the xpath query for the Base URL
            //Differnce if the 'Product' exists or not
            if (string.IsNullOrEmpty(product))
            {
                xpathQuery = "//Topics/BaseUrl"; 
            }
            else
            {
                // Encoding the product name keeps the request text from adding its own XPath
                // syntax to the query; it must form a legal element name.
                xpathQuery = "//Topics/" + XmlConvert.EncodeLocalName(product) + "/BaseUrl";
            }
            
            baseUrl = doc.SelectSingleNode(xpathQuery);

            String innerUrl = null;
            if (baseUrl != null) {
                innerUrl = baseUrl.InnerText;
            }

            //Check if xml node is not null
            if (node != null) {
                urlPath = node.Attributes["Url"].Value;

                //IFF innerUrl is not null or empty, then use the
                //value of that BaseUrl
                if (!String.IsNullOrEmpty(innerUrl))
                {
                    Response.Redirect(innerUrl + urlPath);
                    return;
                }

                // A topic without a usable BaseUrl opens the local help frame, with the topic URL
                // passed as its query.
                Response.Redirect(System.Configuration.ConfigurationManager.AppSettings["SiteRoot"].ToString() + "Help/webframe.html?" + urlPath);
                return;
            }

            Response.Redirect(System.Configuration.ConfigurationManager.AppSettings["SiteRoot"].ToString() + "Help/webframe.html");
        }
        finally
        {
            doc = null;
            node = null;
            baseUrl = null;
        }
    }

    /// <summary>
    /// A relative URL is accepted once control characters and leading "//", "\" or "/\" are
    /// rejected, because those prefixes can be read as another host. An absolute URL must match the
    /// scheme and host of the current request, the site root or any BaseUrl in the index.
    /// </summary>
    private bool IsKnownHelpUrl(string url, XmlDocument doc)
    {
        foreach (char c in url)
        {
            if (Char.IsControl(c))
            {
                return false;
            }
        }
        if (url.StartsWith("//") || url.StartsWith("\\") || url.StartsWith("/\\"))
        {
            return false;
        }
        Uri target;
        if (!Uri.TryCreate(url, UriKind.Absolute, out target))
        {
            return true;
        }
        System.Collections.Generic.List<string> bases = new System.Collections.Generic.List<string>();
        bases.Add(Request.Url.ToString());
        bases.Add(System.Configuration.ConfigurationManager.AppSettings["SiteRoot"]);
        XmlNodeList baseNodes = doc.SelectNodes("//Topics//BaseUrl");
        if (baseNodes != null)
        {
            foreach (XmlNode baseNode in baseNodes)
            {
                bases.Add(baseNode.InnerText);
            }
        }
        foreach (string b in bases)
        {
            Uri baseUri;
            if (!String.IsNullOrEmpty(b) && Uri.TryCreate(b.Trim(), UriKind.Absolute, out baseUri)
                && Uri.Compare(target, baseUri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }
        }
        return false;
    }
}
