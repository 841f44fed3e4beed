/*
 * Prefills the category dialog on page load. It reads catid and action from the form body on POST
 * and from the query string otherwise. When catid is positive, "new" stores catid as the parent of
 * the category to be created. "edit" loads the category and fills its id, display name,
 * description and parent id. Both actions set the hidden system id to "1"; any other action leaves
 * the fields untouched. A non-numeric catid makes Int32.Parse throw.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Categories
{    
    [ValidateAntiXSRFToken]
    public class CategoryDialogs : System.Web.UI.Page
    {
        protected SourceCode.Forms.Web.Controls.Panel CategoryDialogPanel;
        protected SourceCode.Forms.Web.Controls.FormField CategoryNameFF;
        protected SourceCode.Forms.Web.Controls.Input.Textbox CategoryName;
        protected System.Web.UI.HtmlControls.HtmlInputHidden CategoryID;
        protected System.Web.UI.HtmlControls.HtmlInputHidden ParentCategoryID;
        protected System.Web.UI.HtmlControls.HtmlInputHidden CategorySystemID;

        protected SourceCode.Forms.Web.Controls.FormField CategoryDescriptionFF;
        protected SourceCode.Forms.Web.Controls.Input.TextArea CategoryDescription;

        protected void Page_Load(object sender, EventArgs e)
        {
            int catid = 0;
            string action = "";

            if (Request.HttpMethod.ToLower() == "post")
            {
                catid = (Request.Form["catid"] != null) ?
                    Int32.Parse(Request.Form["catid"]) : 0;
                if (Request.Form["systemid"] != null)
                { Int32.Parse(Request.Form["systemid"]); }
                action = (Request.Form["action"] != null) ?
                    Request.Form["action"] : "";
            }
            else
            {
                catid = (Request.QueryString["catid"] != null) ?
                    Int32.Parse(Request.QueryString["catid"]) : 0;
                if (Request.QueryString["systemid"] != null)
                { Int32.Parse(Request.QueryString["systemid"]); }
                action = (Request.QueryString["action"] != null) ?
                    Request.QueryString["action"] : "";
            }

            
            // A missing or zero catid skips all prefilling, so the dialog keeps its markup
            // defaults.
            if (catid > 0)  // new or rename
            {
                // These controls are fetched from inside CategoryDialogPanel by id, and the casts
                // assume they exist with these types.
                HtmlInputHidden parentCategoryId = (HtmlInputHidden)this.CategoryDialogPanel.FindControl("ParentCategoryID");
                HtmlInputHidden hiddenCategorySystemId = (HtmlInputHidden)this.CategoryDialogPanel.FindControl("CategorySystemID");

                switch (action)
                {
                    case "new":
                        // For "new", the supplied catid is the category under which the new one
                        // will be created, so it goes into the parent field and the id field stays
                        // empty.
                        parentCategoryId.Value = catid.ToString();
                        hiddenCategorySystemId.Value = "1";
                        break;
                    case "edit":
                        HtmlInputHidden CategoryID = (HtmlInputHidden)this.CategoryDialogPanel.FindControl("CategoryID");
                        SourceCode.Forms.Web.Controls.Input.Textbox CategoryName = (SourceCode.Forms.Web.Controls.Input.Textbox)this.CategoryDialogPanel.FindControl("CategoryName");
                        SourceCode.Forms.Web.Controls.Input.TextArea CategoryDescription = (SourceCode.Forms.Web.Controls.Input.TextArea)this.CategoryDialogPanel.FindControl("CategoryDescription");

                        SourceCode.Categories.Client.Category cat;
                        // The category is looked up in the fixed system 1 by the same catid that
                        // was passed in the list.
                        cat = ConnectionClass.GetCategoryClient().GetCategoryExplorer(1, false, new System.Collections.Generic.List<int>() { catid }, false).Categories.GetCategoryById(catid);

                        CategoryID.Value = catid.ToString();
                        CategoryName.Value = cat.Metadata.DisplayName;
                        CategoryDescription.Value = cat.Metadata.Description;
                        // Keeps the current parent so that saving an edit does not move the
                        // category.
                        parentCategoryId.Value = cat.ParentCatId.ToString();
                        hiddenCategorySystemId.Value = "1";
                        break;
                }
            }
        }
    }
}
