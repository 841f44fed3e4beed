/*
 * Sends every request on to the worklist page. Before that, a browser that reports itself as IE
 * with a combined version of 10 is told through the X-UA-Compatible header to render in IE=5 mode.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Web.SessionState;

/// <summary>
/// Code Behind For Landing.aspx 
/// Sets the browser compatibility header and redirects to the worklist.
/// </summary>
public partial class Navigation_Landing : System.Web.UI.Page
{
    protected HtmlForm form1;

    #region Page Methods

    /// <summary>
    /// Code Behind Method
    /// Will redirect to the worklist
    /// </summary>
    /// <param name="sender">Sender Object</param>
    /// <param name="e">Event Params</param>
    protected void Page_Load(object sender, EventArgs e)
    {
        System.Web.HttpBrowserCapabilities myBrowserCaps = Request.Browser;
        string browser = string.Empty;
        float version = 0;
        if (myBrowserCaps.Browser == "IE")
        {
            browser = "IE";
            // Major and minor versions are added, so a browser reporting 10 and 0 gives 10 and
            // gets the header. Removing the header before appending it leaves only one
            // X-UA-Compatible value.
            version = (float)(myBrowserCaps.MajorVersion + myBrowserCaps.MinorVersion);
            if (version == 10)
            {
                Response.Headers.Remove("X-UA-Compatible");                  
                Response.AppendHeader("X-UA-Compatible", "IE=5");
            }
        }
        
        Response.Redirect("../Tasklistcontrol/Worklist.aspx");
    }

    #endregion
}
