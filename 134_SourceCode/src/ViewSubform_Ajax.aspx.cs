/*
 * Returns one wizard subform as XML for an AJAX call. The user control named by the posted
 * soRequest is loaded and, when XMLSource is posted, given that XML through IBaseControl. The
 * control is rendered and wrapped in an Info element that carries the step name, the HTML as
 * CDATA, a resource heading and extra script. Any exception is turned into a delimited error
 * string, and the finally block always writes whatever was produced, which is "" when nothing was
 * posted.
 */
using System;
using System.Web;
using System.Web.UI;
using System.IO;

public partial class ReportDesigner_ViewSubform_Ajax : System.Web.UI.Page {
    protected void Page_Load(object sender, EventArgs e) {
        String subformpath = "";
        String strReturn = "";
        try {
            if (Request.Form.Count > 0) {
                if (Request.Form["soRequest"] != null) {
                    string strprefix = string.Format("{0}{1}{2}", "<Info><Step>", Request.Form["soRequest"], "</Step><Content><![CDATA[");
                    subformpath = Request.Form["soRequest"];
                    // Allowing only letters, digits and underscores keeps the name free of dots
                    // and slashes, so only a control file beside this page can be loaded. An empty
                    // name fails too.
                    if (!System.Text.RegularExpressions.Regex.IsMatch(subformpath, "^[A-Za-z0-9_]+$")) {
                        throw new ArgumentException("Invalid subform name.");
                    }
                    using (StringWriter writer = new StringWriter()) {
                        using (HtmlTextWriter htmlwriter = new HtmlTextWriter(writer)) {
                            Control ctrl = this.Page.LoadControl(subformpath+".ascx");
                            if (Request.Form["XMLSource"] != null) {
                                ((IBaseControl)ctrl).SetXML(Request.Form["XMLSource"].ToString());
                            }
                            ctrl.RenderControl(htmlwriter);
                            // The heading resource key is the subform name plus "Header". The
                            // control's extra script is placed in a Script element.
                            strReturn = string.Format("{0}{1}{2}", strprefix, writer.ToString(), "]]></Content>" + "<Heading>" + GetGlobalResourceObject("reportWizard", subformpath + "Header") +
                                "</Heading><Script>" + ((IBaseControl)ctrl).GetAdditionalScript() + "</Script></Info>");
                            htmlwriter.Close();
                        }
                        writer.Close();
                    }
                }
            }
        }
        catch (System.Exception ex) {
            strReturn = packException("System exception", "Runtime", ex.Message.ToString());
        }
        finally {
            Response.Write(strReturn);
        }
    }  

    /// <summary>
    /// For example, "[pageexceptionthrown]~|~System exception~|~Runtime~|~msg".
    /// </summary>
    private string packException(string exTitle, string exType, string exMessage) {
        string s = "";
        s = "[pageexceptionthrown]";
        s = s + "~|~" + exTitle;
        s = s + "~|~" + exType;
        s = s + "~|~" + exMessage;
        return s;
    } 
}
