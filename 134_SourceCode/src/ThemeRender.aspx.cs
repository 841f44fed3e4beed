/*
 * Applies the user's saved theme, then lets the page through only for users allowed on the
 * Application administration page and redirects everyone else to the error page. Page_PreInit runs
 * before Page_Load, so the theme is set even for users who are later redirected.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;

using SourceCode.WorkSpace.Web.ApplicationFramework;
using SourceCode.WorkSpace.Web.PageFramework;

public partial class Administration_ThemeRender : System.Web.UI.Page
{
    /// <summary>
    /// The user name comes from Session["_globalUser"]; a missing session entry throws and is
    /// handled like a failed permission check.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        ApplicationFramework appFramework = new ApplicationFramework();
        try
        {
            if (!appFramework.ActionVerifyPermissions(Session["_globalUser"].ToString(), "", "../Administration/Application.aspx"))
            {
                // Redirect with endResponse true ends the request by throwing
                // ThreadAbortException, which the catch below receives.
                Response.Redirect("../Error.aspx", true);
            }
        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.Application, "Theme Render", "Verify Permissions", ex.Message, Logging.LogType.Error);
            // The abort is still logged, but only other errors lead to a redirect, which avoids
            // redirecting twice.
            if (!(ex is System.Threading.ThreadAbortException))
                Response.Redirect("../Error.aspx", true);
        }
        finally
        {
            appFramework = null;
        }

    }

    /// <summary>
    /// Theme can only be set during PreInit. The preference is XML whose first node carries the
    /// theme name in its value attribute, and any failure, such as malformed XML or a missing
    /// attribute, is logged while the page keeps its configured theme.
    /// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
        try
        {
            PageFramework pageFramework = new PageFramework();

            string xmlResult = pageFramework.UserPreferenceSelectSpecific("currentTheme");

            XmlDocument xmlResultDoc = new XmlDocument();
            xmlResultDoc.LoadXml(xmlResult);

            xmlResult = xmlResultDoc.ChildNodes[0].Attributes["value"].Value;

            this.Theme = xmlResult;

        }
        catch (Exception ex)
        {
            Logging.WriteToLog(Logging.CategoryType.PageDesigner, "PageDesigner", "Page_PreInit", ex.Message, Logging.LogType.Error);
        }

    }
}
