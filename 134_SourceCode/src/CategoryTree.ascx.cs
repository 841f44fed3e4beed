/*
 * Reads the selected category and object identifiers for the tree from the query string on every
 * load. When neither is given, it falls back to the user's saved tree preference. The public
 * fields hold the state that rendering reads. pageType is not touched here; the menu control that
 * hosts the tree sets it.
 */
#region Using Directives
using SourceCode.Hosting.Client.BaseAPI;
using System;
using SourceCode.Categories.Client;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Client;
using SourceCode.WorkSpace.Web.Helpers;
#endregion

/// <summary>
/// category tree user control
/// </summary>
public partial class PageDesigner_CategoryTree : System.Web.UI.UserControl
{
    /// <summary>
    /// Zero means no category is selected. Page_Load overwrites this on every request.
    /// </summary>
    public int catID = 0;
    public int objID = 0;
    public string treeID = "CategoryTree1";
    public string pageType = "";
    public string htmlTree = "";
    public string myGuid = "0";
    public string myViewGuid = "0";
    public string myViewCatID = "0";
    public string persistedTreeType = "";
    public bool persisted = true;

    public string myPage = "";
    protected void Page_Load(object sender, EventArgs e)
    {
        // The identifier follows the control's own ID, so several tree instances on one page each
        // get their own value instead of the default.
        treeID = this.ID;
        if (Request.QueryString["selectCatid"] != null)
        {
            // TryParse leaves catID at 0 when the value is not a number. For example, "abc" gives
            // 0, which then triggers the preference fallback below.
            int.TryParse(Request.QueryString["selectCatid"], out catID);
        }
        else
        {
            catID = 0;
        }
        if (Request.QueryString["selectObjId"] != null && Request.QueryString["selectObjId"] != "")
        {
            // Unlike the category value, this uses int.Parse, so a non-numeric value throws a
            // FormatException out of Page_Load.
            objID = int.Parse(Request.QueryString["selectObjId"]);
        }
        else
        {
            objID = 0;
        }

        if (Request.QueryString["persistedTreeType"] != null && Request.QueryString["persistedTreeType"] != "")
        {
            persistedTreeType = Request.QueryString["persistedTreeType"].ToString();
        }

        // if both objId and catId are 0 then check to see if there is a persisted tree value
        if (catID == 0 && objID == 0)
        {
            SourceCode.WorkSpace.Web.PageFramework.PageFramework dal = new SourceCode.WorkSpace.Web.PageFramework.PageFramework();
            // An empty preference keeps catID at 0, which selects the root. A non-empty preference
            // must parse as an integer.
            string val = dal.UserPreferenceGetTree();
            if (val != "")
            {
                catID = int.Parse(val);
            }
            else
            {
                catID = 0;
            }
        }
    }
}
