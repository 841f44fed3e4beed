/*
 * Produces CSS for one page and any number of views, and sends it as the whole response. Page_Load
 * calls buildStylesheet, which finds the user name in session and calls the page framework's
 * loader when it is absent. It then calls personalizeStyle once for the Page query value and once
 * for each comma-separated View value. personalizeStyle fetches each fragment and rewrites every
 * underscore so the selectors are scoped to that page, container or view. The joined text has its
 * background-image URLs pointed at a per-user image folder, is written out, and the response is
 * ended.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;



using Microsoft.XmlDiffPatch;
using System.Xml.Xsl;
using System.Xml.XPath;
using wizardControls;
using System.Web.Script.Serialization;

public partial class Styles_DynamicStylesheet : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
    {
        buildStylesheet();
	}

   /// <summary>
   /// Returns "" when any step throws, so one failing page or view silently drops its CSS while the
   /// others are still emitted.
   /// </summary>
   protected string personalizeStyle(string ApplicationID, string PageID, string ViewID, string UserID)
    {
        string xmlPath="";
        string strStylesheet="";
        string strPreStylesheet = "";
        SourceCode.WorkSpace.Web.PageFramework.PageFramework objPF = new SourceCode.WorkSpace.Web.PageFramework.PageFramework();
        try
        {
            // An all-zero ViewID means page-level styles; the selector scope becomes "Page_" plus
            // PageID.
            if (ViewID == "00000000-0000-0000-0000-000000000000")
            {
                xmlPath = "Page_" + PageID;
            }
            else if (ViewID != "00000000-0000-0000-0000-000000000000")
            {
                // A view gets two fragments: the container CSS from the five-argument customStyle
                // overload, scoped with "Container_"+ViewID, then the view CSS scoped with
                // "View_"+ViewID.
                xmlPath = "Container_" + ViewID;
                strPreStylesheet = objPF.customStyle(ApplicationID, PageID, ViewID, UserID,"");
                // Replace does not rescan the text it inserts, so the underscores inside xmlPath
                // are not expanded again. For example, with ViewID 42, "h_t" becomes
                // "h_Container_42t".
                strPreStylesheet = strPreStylesheet.Replace("_", "_" + xmlPath);
                xmlPath = "View_" + ViewID;
            }

            // This runs for both the page and view cases, with xmlPath already set to the "Page_"
            // or "View_" scope.
            strStylesheet = objPF.customStyle(ApplicationID, PageID, ViewID, UserID);
            strStylesheet = strStylesheet.Replace("_", "_" + xmlPath);
            // ViewID is never empty here, so the container CSS is always placed before the view
            // CSS; for a page strPreStylesheet is still "", which leaves the text unchanged.
            if (ViewID.Length > 0)
                strStylesheet = strPreStylesheet + strStylesheet;
            
        }
        catch (System.Exception)
        {
            return "";
        }
        finally
        {
            objPF = null;
        }
        return strStylesheet;

    }

    protected void buildStylesheet()
    {

        string s = "";                    

        var userName="";

        // The session user scopes the CSS lookups and also names the folder used in the image URL
        // rewrite.
        if (Session["_globalUser"] != null)
        {
            userName = Session["_globalUser"].ToString();
        }
        else
        {

            if(System.Web.HttpContext.Current.Session["_globalUser"] == null){
            // The loader is expected to fill Session["_globalUser"]; the next line calls ToString
            // on it with no further null check.
            SourceCode.WorkSpace.Web.Generic.loadUserAndSessionDetail();
            }
            
            if (System.Web.HttpContext.Current.Session["_globalUser"].ToString().Length > 0)
            {
                userName = System.Web.HttpContext.Current.Session["_globalUser"].ToString();
            }
        }
        string pageID = "";
        try
        {
            if (Request.QueryString["Page"] != null)
            {
                pageID = Request.QueryString["Page"];
                // ApplicationID is passed as the all-zero value. If Page is absent, pageID stays
                // "" for the view calls below.
                s += personalizeStyle("00000000-0000-0000-0000-000000000000", pageID, "00000000-0000-0000-0000-000000000000", userName);    
            }

                if (Request.QueryString["View"] != null)
                {
                    string[] viewArray = (Request.QueryString["View"]).Split(',');
                    for (int p = 0; p < viewArray.Length; p++)
                    {
                        // Empty entries, as in "a,,b" or a trailing comma, are skipped.
                        if (viewArray[p].Length > 0)
                        {
                            s += personalizeStyle("00000000-0000-0000-0000-000000000000", pageID, viewArray[p], userName);    
                        }
                    }
                }

                // Only the exact text "background-image:url(" is matched. With user u1,
                // "background-image:url(bg.png)" becomes
                // "background-image:url(../CustomImages/u1/bg.png)".
                s = s.Replace("background-image:url(", "background-image:url(../CustomImages/" + userName + "/");

     
                Response.Write(s);
                // Response.End stops the rest of the page lifecycle, so nothing else is appended
                // to the CSS.
                Response.End();

        }
        catch (Exception)
        {
            throw;
        }
    }
}
