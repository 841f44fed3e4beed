/*
 * Fills the page's toolbar with add, edit, delete and clear-cached-password buttons, each calling
 * a client-side script function when clicked.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class SecurityLabel_SecurityLabel : BaseForm
{
    public String defaultLabel = "";

    /// <summary>
    /// Each button adds one entry to each of TopButtonBar1's lists, so position i in _ID, Image,
    /// Label, OnClick, Disabled and IsSearch describes button i; all six lists must grow together.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Add Button
        TopButtonBar1._ID.Add("btnAddCredentials");
        TopButtonBar1.Image.Add("../Images/add.gif");
        TopButtonBar1.Label.Add(Resources.SecurityLabel.hdrAddCredentials);
        TopButtonBar1.OnClick.Add("javascript:AddCredential();");
        // All four buttons are added with the disabled value, so none starts enabled from this
        // code.
        TopButtonBar1.Disabled.Add("disabled");
        TopButtonBar1.IsSearch.Add(false);
        TopButtonBar1.ImagePath = "../";

        // Edit Button
        TopButtonBar1._ID.Add("btnEditCredentials");
        TopButtonBar1.Image.Add("../Images/edit.gif");
        TopButtonBar1.Label.Add(Resources.SecurityLabel.hdrEditCredentials);
        TopButtonBar1.OnClick.Add("javascript:EditCredential();");
        TopButtonBar1.Disabled.Add("disabled");
        TopButtonBar1.IsSearch.Add(false);
        TopButtonBar1.ImagePath = "../";

        // Delete Button
        TopButtonBar1._ID.Add("btnDeleteCredentials");
        TopButtonBar1.Image.Add("../Images/delete.gif");
        TopButtonBar1.Label.Add(Resources.SecurityLabel.hdrDeleteCredentials);
        TopButtonBar1.OnClick.Add("javascript:DeleteCredential();");
        TopButtonBar1.Disabled.Add("disabled");
        TopButtonBar1.IsSearch.Add(false);
        TopButtonBar1.ImagePath = "../";

        //Remove Cache
        TopButtonBar1._ID.Add("btnClearCredentialPassword");
        TopButtonBar1.Image.Add("../Images/ClearCachedPassword16.png");
        // This label is a fixed English string, unlike the other buttons, which use SecurityLabel
        // resources.
        TopButtonBar1.Label.Add("Clear Cached Password");
        TopButtonBar1.OnClick.Add("javascript:RemoveCredentialPassword()");
        TopButtonBar1.Disabled.Add("disabled");
        TopButtonBar1.IsSearch.Add(false);
        // ImagePath is one value for the whole bar, so each button just sets ../ again.
        TopButtonBar1.ImagePath = "../";

    }
}
