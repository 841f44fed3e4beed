/*
 * Fills a hosted-frame page from the xdata query string after deserializing it into a dictionary.
 * It wires the help button, stores the host server name and port, points the iframe at SFUrl and
 * sets an encoded header.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


public partial class SFiFrame1 : System.Web.UI.Page
{
    #region Members
    private string _hostServerName;
    private string _hostServerPort;
    #endregion

    #region Properties
    public string HostServerPort
    {
        get { return _hostServerPort; }
        set { _hostServerPort = value; }
    }
    public string HostServerName
    {
        get { return _hostServerName; }
        set { _hostServerName = value; }
    }

    #endregion

    protected void Page_Load(object sender, EventArgs e)
    {
        // Every key read below must exist in the dictionary, or the indexer throws
        // KeyNotFoundException.
        Dictionary<string, string> QS = Management.DeserializeQueryString(Request.QueryString["xdata"]);

        helpBtn.Attributes.Add("onclick", "ShowK2Help('" + HttpUtility.JavaScriptStringEncode(QS["HelpFileId"]) + "')");
        HostServerName = QS["HostServerName"];
        HostServerPort = QS["HostServerPort"];

        Uri sfUri;
        // SFUrl is resolved against the current request URL, so relative values work; src is set
        // only when the result uses http or https.
        if (Uri.TryCreate(Request.Url, QS["SFUrl"], out sfUri) && (sfUri.Scheme == Uri.UriSchemeHttp || sfUri.Scheme == Uri.UriSchemeHttps))
            hostFrame.Attributes.Add("src", sfUri.AbsoluteUri);
        // The header reads name:port followed by NavCrumb, HTML-encoded as a whole.
        lblHeader.Text = HttpUtility.HtmlEncode(string.Format("{0}:{1}", HostServerName, HostServerPort) + QS["NavCrumb"]);
    }
}
