/*
 * Adds one Retrieve button to TopButtonBar1 whose click calls the client function
 * GetProcDataFields().
 */
using System;
using System.Web;

public partial class Management_Plugins_K2Server_Pages_CreateProcInst : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        TopButtonBar1._ID.Add("btnRetrieve");
        // An empty Disabled string leaves the button enabled.
        TopButtonBar1.Disabled.Add("");
        TopButtonBar1.OnClick.Add("javascript:GetProcDataFields();");
        TopButtonBar1.Image.Add("../../../../Images/refresh_green2.gif");
        TopButtonBar1.Label.Add(Resources.Management.lblLoadDataFields);
        TopButtonBar1.IsSearch.Add(false);
    }
}
