/*
 * Sets up the report-parameter page. Page_Load registers the Generic, OOBReports and PageAjax
 * script includes, each URL carrying FileVersion as a query value, and then calls the inherited
 * TransformResourceToJSVar with "Generic". ParameterUIHolder is declared for the page but not used
 * in this code.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient; 
using System.Web.Configuration;
using System.Security.Principal;
using SourceCode.Data.SmartObjectsClient;

public class OOBReports_ParameterFactory : BaseForm
{
    protected HtmlForm form1;
    protected Panel ParameterUIHolder;

    protected void Page_Load(object sender, EventArgs e)
    {
        ClientScriptManager script = this.Page.ClientScript;
        script.RegisterClientScriptInclude("Generic", "../Script/Generic.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        script.RegisterClientScriptInclude("OOBReports", "Script/OOBReports.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        script.RegisterClientScriptInclude("PageAjax", "../Script/PageAjax.js?v=" + SourceCode.WorkSpace.Web.Common.FileVersion);
        TransformResourceToJSVar("Generic");
    }
}
