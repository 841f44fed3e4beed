/*
 * Prepares a shared dialog that renames or moves an item. The item is a category (by catid), a
 * view, form or SmartObject (by guid), or a workflow (by integer id). Page_Load reads its
 * parameters from the form body on POST and from the query string otherwise. For "rename" it fills
 * CategoryID with the item's identifier and CategoryName with its display name; for guid items it
 * also fills ItemCategoryId with the containing category. For "moveto" it hides the name field and
 * preselects the item's current category, found through the GetObjectCategoryID overloads.
 * GetPromptString and GetObjectNameWatermark read only the query string and build the dialog text
 * from resources.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using SourceCode.Data.SmartObjectsClient;
using SourceCode.SmartObjects.Client;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Categories
{
      [ValidateAntiXSRFToken]
    public class RenameDialogs : System.Web.UI.Page
    {
        protected SourceCode.Forms.Web.Controls.Panel CategoryDialogPanel;
        protected SourceCode.Forms.Web.Controls.FormField CategoryNameFF;
        protected SourceCode.Forms.Web.Controls.Input.Textbox CategoryName;

        protected System.Web.UI.HtmlControls.HtmlInputHidden CategoryID;
        protected System.Web.UI.HtmlControls.HtmlInputHidden ParentCategoryID;
        protected System.Web.UI.HtmlControls.HtmlInputHidden CategorySystemID;
        protected System.Web.UI.HtmlControls.HtmlInputHidden ItemCategoryId;

        protected SourceCode.Forms.Web.Controls.FormField MoveToCategoryLookUpFF;
        protected SourceCode.Forms.Web.Controls.CategoryLookup MoveToCategoryLookUp;

        protected void Page_Load(object sender, EventArgs e)
        {
            int catid = 0;
            Guid guid = Guid.Empty;
            int id = 0;
            string datatype = "";
            string action = "";

            // Malformed catid or id values make Int32.Parse throw, and a malformed guid makes the
            // Guid constructor throw; nothing in this method catches these.
            if (Request.HttpMethod.ToLower() == "post")
            {
                catid = (Request.Form["catid"] != null) ?
                    Int32.Parse(Request.Form["catid"]) : 0;
                guid = (Request.Form["guid"] != null) ?
                    new Guid(Request.Form["guid"]) : Guid.Empty;
                id = (Request.Form["id"] != null) ?
                    Int32.Parse(Request.Form["id"]) : 0;
                if (Request.Form["systemid"] != null)
                { Int32.Parse(Request.Form["systemid"]); }
                action = (Request.Form["action"] != null) ?
                    Request.Form["action"] : "";
                datatype = (Request.Form["datatype"] != null) ?
                    Request.Form["datatype"] : "";
            }
            else
            {
                catid = (Request.QueryString["catid"] != null) ?
                    Int32.Parse(Request.QueryString["catid"]) : 0;
                guid = (Request.QueryString["guid"] != null) ?
                    new Guid(Request.QueryString["guid"]) : Guid.Empty;
                id = (Request.QueryString["id"] != null) ?
                    Int32.Parse(Request.QueryString["id"]) : 0;
                if (Request.QueryString["systemid"] != null)
                { Int32.Parse(Request.QueryString["systemid"]); }
                action = (Request.QueryString["action"] != null) ?
                    Request.QueryString["action"] : "";
                datatype = (Request.QueryString["datatype"] != null) ?
                    Request.QueryString["datatype"] : "";
            }

            // The controls are fetched by id from inside CategoryDialogPanel, and the local names
            // hide the page fields of the same name.
            SourceCode.Forms.Web.Controls.Input.Textbox CategoryName =
                (SourceCode.Forms.Web.Controls.Input.Textbox)this.CategoryDialogPanel.FindControl("CategoryName");
            
            HtmlInputHidden hiddenCategoryId = (HtmlInputHidden)this.CategoryDialogPanel.FindControl("ParentCategoryID");
        
            HtmlInputHidden hiddenCategorySystemId =
                (HtmlInputHidden)this.CategoryDialogPanel.FindControl("CategorySystemID");

            HtmlInputHidden CategoryID = (HtmlInputHidden)this.CategoryDialogPanel.FindControl("CategoryID");

            HtmlInputHidden ItemCategoryId = (HtmlInputHidden)this.CategoryDialogPanel.FindControl("ItemCategoryId");

            #region Prepare the Move To or Rename prompt
            // datatype "category" is checked first, so for a category any guid or id is ignored.
            // For the other types a non-empty guid takes priority over id.
            if (action == "rename")   // the user is on the rename dialog
            {
                if (datatype == "category")
                {
                    // Categories are read from the fixed system 1, and CategoryID receives the
                    // numeric catid.
                    SourceCode.Categories.Client.Category cat = ConnectionClass.GetCategoryClient().GetCategoryManager(1, false, true).Categories.GetCategoryById(catid);

                    CategoryID.Value = catid.ToString();

                    CategoryName.Value = cat.Metadata.DisplayName;
                }
                else if (guid != Guid.Empty)  // the user is on the rename dialog and has selected a form, view or smartobject
                {
                    // For views, forms and SmartObjects, CategoryID holds the guid text, not a
                    // numeric id, and ItemCategoryId holds the item's current category.
                    SourceCode.Forms.Utilities.CategoryHelper cHelper = ConnectionClass.GetCategoryHelper();
                    switch (datatype)
                    {
                        case "view":
                            SourceCode.Forms.Management.ViewInfo view = SourceCode.Forms.AppFramework.ViewFramework.GetViewInfo(guid);
                            // A view or form that is not found throws with a localized message. A
                            // missing SmartObject instead leaves all three fields unset.
                            if (view == null) { throw new Exception(String.Format(Resources.ExceptionHandler.ViewNotFound, guid)); }
                            ItemCategoryId.Value = cHelper.GetViewCategoryId(view.Guid).ToString();
                            CategoryID.Value = guid.ToString();
                            CategoryName.Value = view.DisplayName;
                            break;
                        case "form":
                            SourceCode.Forms.Management.FormInfo form = ConnectionClass.GetFormsManager().GetForm(guid);
                            if (form == null) { throw new Exception(String.Format(Resources.ExceptionHandler.FormNotFound, guid)); }
                            ItemCategoryId.Value = cHelper.GetFormCategoryId(form.Guid).ToString();
                            CategoryID.Value = guid.ToString();
                            CategoryName.Value = form.DisplayName;
                            break;
                        case "smartobject":
                            SourceCode.SmartObjects.Management.SmartObjectInfo obj =
                                ConnectionClass.GetSmartObjectManager().GetSmartObjectInfo(guid);
                            if (obj != null)
                            {
                                CategoryID.Value = guid.ToString();
                                CategoryName.Value = obj.Metadata.DisplayName;
                                ItemCategoryId.Value = cHelper.GetObjectCategoryId(obj.Guid).ToString();
                            }
                            break;
                    }
                }
                else if (id > 0 && datatype == "workflow")  // the user is on the rename dialog and has selected a workflow
                {
                    SourceCode.WebDesigner.Management.WebDesignerManagementServer designerClient = ConnectionClass.GetWebDesignerClient();

                    // Takes the first entry returned for the single requested id. If the array
                    // comes back empty, the indexer throws.
                    SourceCode.WebDesigner.Management.ProcessInfo process = designerClient.GetProcesses(new int[] { id })[0];
                    CategoryID.Value = id.ToString();
                    CategoryName.Value = process.Name;

                    ConnectionClass.Cleanup(designerClient);
                }
            }
            else if (action == "moveto")   // the user is on the movet0 dialog
            {
                
                // The name field is hidden and disabled because moving needs only a destination
                // category.
                CategoryNameFF.Visible = false;  // hide the name textbox
                CategoryNameFF.Disabled = true;

                MoveToCategoryLookUpFF.Visible = true;  // display the category lookup

                // set the default selected category of the lookup
                if (guid != Guid.Empty)  // form, view and smartobject
                {
                    // Chooses the preselected category by priority: guid first (form, view,
                    // SmartObject), then a positive id (workflow), then a positive catid. For
                    // example, with both guid and catid present, the guid item's category is used.
                    // A datatype that GetObjectCategoryID does not handle gives 0.
                    MoveToCategoryLookUp.SelectedCategoryID = this.GetObjectCategoryID(guid, datatype);
                }
                else if (id > 0)  // workflow
                {
                    MoveToCategoryLookUp.SelectedCategoryID = this.GetObjectCategoryID(id, datatype);
                }
                else if (catid > 0)  // category
                {
                    MoveToCategoryLookUp.SelectedCategoryID = catid;
                }
            }
            #endregion
        }

        #region GetPromptString()
        /* returns the prompt string for the dialog - either the 'Move To' prompt
         * or the 'Save As' / Rename prompt
         * */
        public string GetPromptString()
        {
            // Reads action only from the query string, even on POST, and requires it to be present
            // because ToString is called on the value. Any action other than "moveto" or "rename"
            // returns "".
            string prompt = "";

            if (Request.QueryString["action"].ToString() == "moveto")
            {
                // Only "true" (in any case) counts as multiple; a missing or other value means
                // singular. Example: multiple=true with datatype=view takes
                // SaveCategoryMultiplePromptText and puts the plural view name in place of {0}.
                bool multiple = (Request.QueryString["multiple"] != null && Request.QueryString["multiple"].ToLower() == "true") ? true : false;
                prompt = (string)GetLocalResourceObject((multiple) ? "SaveCategoryMultiplePromptText" : "SaveCategoryPromptText");

                switch (Request.QueryString["datatype"])
                {
                    case "smartobject":
                        // The literal "{0}" is replaced with String.Replace rather than
                        // String.Format, so other braces in the resource text stay as they are.
                        prompt = prompt.Replace("{0}", (multiple) ? Resources.ObjectNames.SmartObjectPlural : Resources.ObjectNames.SmartObjectSingular);
                        break;
                    case "view":
                        prompt = prompt.Replace("{0}", (multiple) ? Resources.ObjectNames.SmartViewPlural : Resources.ObjectNames.SmartViewSingular);
                        break;
                    case "form":
                        prompt = prompt.Replace("{0}", (multiple) ? Resources.ObjectNames.SmartFormPlural : Resources.ObjectNames.SmartFormSingular);
                        break;
                    case "category":
                        // In the move prompt, category names are lowercased; the rename prompt
                        // below uses them unchanged.
                        prompt = prompt.Replace("{0}", (multiple) ? Resources.ObjectNames.CategoryPlural.ToLower() : Resources.ObjectNames.CategorySingular.ToLower());
                        break;
                    default:
                        prompt = prompt.Replace("{0}", (multiple) ? Resources.ObjectNames.ItemPlural : Resources.ObjectNames.ItemSingular);
                        break;
                }
            }
            else if (Request.QueryString["action"].ToString() == "rename")
            {
                prompt = (string)GetLocalResourceObject("SaveAsPromptText");
                // There is no default case here, so for other data types (such as workflow) the
                // text is returned exactly as loaded from the resource.
                switch (Request.QueryString["datatype"])
                {
                    case "smartobject":
                        prompt = prompt.Replace("{0}", Resources.ObjectNames.SmartObjectSingular);
                        break;
                    case "view":
                        prompt = prompt.Replace("{0}", Resources.ObjectNames.SmartViewSingular);
                        break;
                    case "form":
                        prompt = prompt.Replace("{0}", Resources.ObjectNames.SmartFormSingular);
                        break;
                    case "category":
                        prompt = prompt.Replace("{0}", Resources.ObjectNames.CategorySingular);
                        break;
                }
            }

            return prompt;
        }
        #endregion
        #region GetObjectCategoryID()
        /* gets the category id of the form, view or smartobject
         * */
        public int GetObjectCategoryID(Guid guid, string datatype)
        {
            // Maps the type name to the matching CategoryHelper lookup. An unrecognized datatype
            // returns 0 without any lookup.
            int id = 0;

            SourceCode.Forms.Utilities.CategoryHelper cHelper = ConnectionClass.GetCategoryHelper();
            switch (datatype)
            {
                case "smartobject":
                    id = cHelper.GetObjectCategoryId(guid);
                    break;
                case "view":
                    id = cHelper.GetViewCategoryId(guid);
                    break;
                case "form":
                    id = cHelper.GetFormCategoryId(guid);
                    break;
            }
            return id;
        }
        #endregion
        #region GetObjectCategoryID()
        /* gets the category id of the workflow
       * */
        public int GetObjectCategoryID(int id, string datatype)
        {
            // Only "workflow" is looked up; every other datatype returns 0.
            int result = 0;

            SourceCode.Forms.Utilities.CategoryHelper cHelper = ConnectionClass.GetCategoryHelper();
            switch (datatype)
            {
                case "workflow":
                    result = cHelper.GetProcessCategoryId(id);
                    break;
            }

            return result;
        }
        #endregion


        #region GetObjectNameWatermark()
        /* returns the watermark string for the dialog textbox
         * */
        public string GetObjectNameWatermark()
        {
            // Only SmartObject, view and form have watermarks; categories, workflows and a missing
            // datatype get "".
            string wmark = "";

            switch (Request.QueryString["datatype"])
            {
                case "smartobject":
                    wmark = Resources.Wizard.ObjectNameWatermarkTextSmartObjectSingular;
                    break;
                case "view":
                    wmark = Resources.Wizard.ObjectNameWatermarkTextSmartViewSingular;
                    break;
                case "form":
                    wmark = Resources.Wizard.ObjectNameWatermarkTextSmartFormSingular;
                    break;
            }

            return wmark;
        }
        #endregion
    }
}
