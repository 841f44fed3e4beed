/*
 * Builds the App Studio details page for one SmartObject, view, form, style profile or workflow,
 * chosen by the Type query value and found by the ID or systemname query values. Page_Load loads
 * the object through the matching manager and reads the current user's rights mask from the
 * authorization client. It then shows or hides each action option based on those rights, the
 * check-out or lock state, system flags and app settings. SetDetails stores the display values in
 * page fields, and the markup reads them back through the public Set... getters. The ...Hash
 * methods build App Studio query strings and reuse the category found in Page_Load, so they add a
 * catid only after Page_Load has set it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using SourceCode.Authorization.Client;
using SourceCode.Categories.Client;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Management;
using SourceCode.Forms.UserControls;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Web.Controls.Input;
using SourceCode.SmartObjects.Management;
using SourceCode.WebDesigner.Management;
using Guid = System.Guid;
using HiddenField = SourceCode.Forms.Web.Controls.Input.HiddenField;
using ContentPlaceHolder = System.Web.UI.WebControls.ContentPlaceHolder;

namespace SourceCode.Forms.AppStudio
{
    [ValidateAntiXSRFToken]
    public class Details : FileDetailsPage
    {
       /// <summary>
       /// Display values are written only in SetDetails and returned unchanged by the matching
       /// Set... getters. They stay empty when the Type query value matches none of the cases in
       /// Page_Load.
       /// </summary>
       string _header = string.Empty;
       string _rtUrl = string.Empty;
       string _dtUrl = string.Empty;
       string _category = string.Empty;
       string _version = string.Empty;
       string _versionHistory = string.Empty;
       string _createDate = string.Empty;
       string _createdBy = string.Empty;
       /// <summary>
       /// Holds the raw account name passed to SetDetails, while _createdBy holds the resolved and
       /// HTML-encoded display name, so the markup can get both forms of the same user.
       /// </summary>
       string _createdByFQN = string.Empty;
       string _modifiedDate = string.Empty;
       string _modifiedBy = string.Empty;
       string _modifiedByFQN = string.Empty;
       /// <summary>
       /// Set in Page_Load to "object-details " followed by the raw Type query value, for example
       /// "object-details form", and returned by SetObjectType.
       /// </summary>
       string _type = string.Empty;
       string _status = string.Empty;
       string _statusFQN = string.Empty;
       /// <summary>
       /// True when SetDetails received a non-empty status. The smartobject branch passes an empty
       /// status, so this stays false for SmartObjects.
       /// </summary>
       bool _showStatus;
       /// <summary>
       /// True when the check-out user or lock owner passed to SetDetails as statusFQN is
       /// non-empty. For example, a view nobody has checked out leaves it false.
       /// </summary>
       bool _showStatusAvatar;
       /// <summary>
       /// Category of the shown object, assigned in each Page_Load branch. PropertiesHash adds its
       /// Id as catid only when it is not null, so hashes built before Page_Load or for an unknown
       /// type have no catid.
       /// </summary>
       SourceCode.Forms.Utilities.CategoryHelper.Category category;
       /// <summary>
       /// Hash code of the workflow's ShareType, set only in the workflow branch and sent as the
       /// share parameter on workflow edit hashes. It stays 0 for every other type.
       /// </summary>
       int _processShareType = 0;

        /// <summary>
        /// Receives "open" or "close" from the user's paneDetailsSelectPaneExpanded setting at the
        /// end of Page_Load. It is left untouched when the setting is missing or empty.
        /// </summary>
        protected HtmlInputHidden hndExpandedDetails;
        protected PaneContainer pcDetails;
        protected Pane paneDetailsSelect;
        protected Panel panelDetailsSelect;
        protected HtmlGenericControl SmartObjectOptions;
        protected OptionSelectBox OptionSelectBoxSmartObjectLeft;
        protected OptionSelect SmoEditOption;
        protected OptionSelect SmoSaveAsOption;
        protected OptionSelectBox optionSelectBoxSmartObjectRight;
        protected OptionSelect SmoDesignViewOption;
        protected OptionSelect SmoGenerateViewOption;
        protected OptionSelectBox OptionSelectBoxSmartObjectLeft_2;
        protected OptionSelect SmoDeleteOption;
        protected HtmlGenericControl ViewOptions;
        protected OptionSelectBox optionSelectBoxViewLeft;
        protected OptionSelect EditViewOption;
        protected OptionSelect SaveAsViewOption;
        protected OptionSelectBox optionSelectBoxViewLeft_2;
        protected OptionSelect RunParameterView;
        protected HtmlGenericControl ViewRunSeperator;
        protected OptionSelectBox optionSelectBoxViewRight;
        protected OptionSelect CheckInViewOption;
        protected OptionSelect UndoCheckOutViewOption;
        protected OptionSelect CheckOutViewOption;
        protected OptionSelectBox optionSelectBoxViewRight_2;
        protected OptionSelect aCreateForm;
        protected OptionSelect aGenerateForm;
        protected OptionSelectBox optionSelectBoxViewLeft_3;
        protected OptionSelect DeleteViewOption;
        protected HtmlGenericControl FormOptions;
        protected OptionSelectBox optionSelectBoxFormLeft;
        protected OptionSelect EditFormOption;
        protected OptionSelect SaveAsFormOption1;
        protected OptionSelectBox optionSelectBoxFormLeft_2;
        protected OptionSelect RunParameterForm;
        protected HtmlGenericControl FormRunSeperator;
        protected OptionSelectBox optionSelectBoxFormRight;
        protected OptionSelect SaveAsFormOption2;
        protected OptionSelect CheckInFormOption;
        protected OptionSelect CheckOutFormOption;
        protected OptionSelect UndoCheckOutFormOption;
        protected OptionSelect DesignProcessFormOption;
        protected OptionSelectBox optionSelectBoxFormLeft_3;
        protected OptionSelect DeleteFormOption;
        protected HtmlGenericControl StyleProfileOptions;
        protected OptionSelectBox optionSelectBox1;
        protected OptionSelect EditStyleProfileOption;
        protected HtmlGenericControl Div3;
        protected OptionSelectBox optionSelectBox3;
        protected OptionSelect SaveAsStyleProfileOption;
        protected OptionSelect CheckInStyleProfileOption;
        protected OptionSelect CheckOutStyleProfileOption;
        protected OptionSelect UndoCheckOutStyleProfileOption;
        protected OptionSelectBox optionSelectBox4;
        protected OptionSelect DeleteStyleProfileOption;
        protected HtmlGenericControl ProcessOptions;
        protected OptionSelectBox optionSelectBoxProcess;
        protected OptionSelect WorkflowEditOption;
        protected OptionSelectBox optionSelectBoxProcess2;
        protected OptionSelect WorkflowDeleteOption;
        protected OptionSelectBox optionSelectBoxProcess3;
        protected OptionSelect WorkflowSaveAsOption;
        protected Pane paneDetailsSummary;
        protected Panel panelDetailsSummary;
        protected HtmlGenericControl Div1;
        protected FormField ffSystemName;
        protected HiddenField DetailsObjectName;
        protected HiddenField DetailsObjectDisplayName;
        protected HiddenField DetailsObjectGuid;
        protected FormField ffDTUrl;
        protected FormField ffRTUrl;
        protected FormField ffCategory;
        protected FormField ffVersion;
        protected FormField ffVersionHistory;
        protected FormField ffCreateDate;
        protected UserAvatar CreatedAvatar;
        protected FormField ffCreatedBy;
        protected FormField ffModifiedDate;
        protected UserAvatar ModifiedAvatar;
        protected FormField ffModifiedBy;
        protected FormField ffStatus;
        protected UserAvatar StatusAvatar;
        protected HiddenField HdnBreadcrumbXml;
        protected Grid processHistoryGrid;
        protected ToolbarGroup ProcessHistoryGridToolbars;
        protected Toolbar ProcessHistoryToolbar;
        protected ToolbarButton ProcessHistoryGridEditButton;
        protected ToolbarDivider ProcessHistoryGridToolbarDivider1;
        protected ToolbarButton ProcessHistoryGridDeleteButton;
        protected ToolbarDivider ProcessHistoryGridToolbarDivider2;
        protected ToolbarButton ProcessHistoryGridDownloadButton;

        /// <summary>
        /// Runs once per request. It loads the object named by the query string and fills the
        /// display fields through SetDetails. It sets the visibility of the object's action options
        /// and then labels and trims the summary fields for the object type.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Caching is turned off through the response property, two explicit headers and an
            // Expires of -1, so the browser refetches the page and rights or check-out changes
            // show on the next visit.
            Response.CacheControl = "no-cache";
            Response.AddHeader("Pragma", "no-cache");
            Response.AddHeader("CACHE-CONTROL", "NO-CACHE");
            Response.Expires = -1;
            // For SmartObjects, views, forms and style profiles, ID must be a Guid. For workflows
            // it must be an integer. systemname is read only in the workflow branch and only when
            // ID is empty.
            string id = Request.QueryString["ID"];
            string systemName = Request.QueryString["systemname"];
            string objectType = Request.QueryString["Type"];
            _type = "object-details " + objectType;

            // The managers are created before the switch. fManager also supplies the user's
            // settings, which are read after the switch to restore the pane state.
            CategoryHelper chelper = ConnectionClass.GetCategoryHelper();
            FormsManager fManager = ConnectionClass.GetFormsManager();
            DesignerFramework dpFramework = new DesignerFramework();
            Management.SettingCollection settings = fManager.User.Settings;

            //the portion below is just to get the panel top find control work on partial cshtml to give us access to the fields controls should probably find a way to avoid re-assigning these variables.
            ContentPlaceHolder contentPlaceholder = new ContentPlaceHolder();
            PaneContainer pcDetails = new PaneContainer();
            Pane paneDetailsSelect = new Pane();
            Panel panelDetailsSelect = new Panel();
            OptionSelectBox ospToolbar = new OptionSelectBox();
            FormField ffVersion = new FormField();
            // The option controls sit inside the master page's PartialPageContentPlaceHolder, so
            // the pane container and the select panel are found by ID through it. Each branch then
            // looks up its own option group inside panelDetailsSelect.
            pcDetails = (PaneContainer)((ContentPlaceHolder)Master.FindControl("PartialPageContentPlaceHolder")).FindControl("pcDetails");
            panelDetailsSelect = (Panel)((Pane)pcDetails.FindControl("paneDetailsSelect")).FindControl("panelDetailsSelect");

            string wfdesignerurl = SourceCode.Forms.Caching.Cache.GetDesignerRuntimeUrl();
            string hostURL = SourceCode.Forms.Caching.Cache.GetConfiguredRuntimeUrl();

            // When no runtime URL is configured, the designer runtime URL is used for both the
            // designer and the runtime links.
            if (string.IsNullOrEmpty(hostURL))
            {
                hostURL = wfdesignerurl;
            }

            string breadCrumbXML = string.Empty;

            // Each case loads one object kind and throws a CustomException with localized texts
            // when the lookup returns null. A Type value outside these five cases skips them all,
            // so the fields stay empty and category stays null.
            switch (objectType)
            {
                case "smartobject":
                    var smManager = ConnectionClass.GetSmartObjectManager();
                    // new Guid(id) throws when ID is missing or is not a Guid. That happens before
                    // the not-found check below is reached.
                    SmartObjectInfo smo = smManager.GetSmartObjectInfo(new Guid(id));
                    if (smo == null)
                    {
                        throw new CustomException((string)GetGlobalResourceObject("ExceptionHandler", "SmartObjectError"),
                            (string)GetGlobalResourceObject("ExceptionHandler", "SmartObjectErrorType"),
                            (string)GetGlobalResourceObject("ExceptionHandler", "SmartObjectErrorSource"));
                    }

                    category = chelper.GetObjectCategory(new Guid(id));
                    // GetUserObjectRights returns null when the authorization server does not know
                    // the object. The rights ?? 0 below turns that into an empty mask, so every
                    // flag comes out false.
                    var rights = GetUserObjectRights(smo.Guid, ConnectionClass.GetCurrentUser());
                    // Each flag ANDs the mask with one constant and compares the result to that
                    // constant. The flag is therefore true only when that bit is set, whatever the
                    // other bits hold.
                    bool editsmart = ((rights ?? 0) & 268435456) == 268435456;
                    bool deleteSmart = ((rights ?? 0) & 134217728) == 134217728;
                    breadCrumbXML = getBreadcrumbXml(category.Id, fManager, "smartobject", smo.Name, smo.Metadata.DisplayName);

                    // SmartObjects get empty designer and runtime URLs and an empty status. The
                    // version is formatted with one decimal place, so 3 becomes "3.0", and the
                    // dates use the general short "g" pattern.
                    SetDetails(breadCrumbXML, "", "",
                        smo.Name, smo.Metadata.DisplayName,
                        smo.Metadata.Description, smo.CategoryPath, smo.Version.ToString("0.0"),
                        (string)GetGlobalResourceObject("AppStudio", "SmartobjectDetails"),
                        smo.CreateDate.ToString("g"), smo.CreatedBy, smo.ModifiedDate.ToString("g"),
                        smo.ModifiedBy, "details-so-icon icon icon-size64 ic-smartobject dark", string.Empty, string.Empty);


                    // The option group is found in the panel and made visible. The other object
                    // kinds' groups are not touched here.
                    SmartObjectOptions = (HtmlGenericControl)panelDetailsSelect.FindControl("SmartObjectOptions");
                    SmartObjectOptions.Visible = true;

                    // The SmartObject manager is released once its data has been read. The steps
                    // after this only set visibility from values already in hand.
                    ConnectionClass.Cleanup(smManager);

                    // objectdesigner permission check done server side
                    if (ConfigurationManager.AppSettings["ObjectDesignerEnabled"].ToLower() == "true" && editsmart)
                    {
                        SmoEditOption.Visible = true;
                    }
                    else
                    {
                        SmoEditOption.Visible = false;
                    }

                    // permission check not done.
                    if (ConfigurationManager.AppSettings["ViewDesignerEnabled"].ToLower() == "true")
                    {
                        SmoDesignViewOption.Visible = true;
                        SmoGenerateViewOption.Visible = true;
                        SmoSaveAsOption.Visible = true;
                    }
                    else
                    {
                        SmoDesignViewOption.Visible = false;
                        SmoSaveAsOption.Visible = false;
                        SmoGenerateViewOption.Visible = false;
                    }

                    // Delete visibility follows the delete bit alone, before the system-type
                    // override below.
                    if (!deleteSmart)
                    {
                        SmoDeleteOption.Visible = false;
                    }
                    else
                    {
                        SmoDeleteOption.Visible = true;
                    }

                    // The loop checks every entry without stopping early. A single type whose text
                    // is "system" in any case marks the SmartObject as a system type.
                    bool isSystemType = false;
                    foreach (var type in smo.Types)
                    {
                        if (type.ToString().ToLower() == "system")
                        {
                            isSystemType = true;
                        }
                    }

                    // System SmartObjects lose Edit and Delete whatever the rights are. This must
                    // stay after the rights checks above, because it overrides them.
                    if (isSystemType)
                    {
                        SmoEditOption.Visible = false;
                        SmoDeleteOption.Visible = false;
                    }
                    break;
                case "view":
                    ViewInfo view = fManager.GetView(new Guid(id));
                    if (view == null)
                    {
                        throw new CustomException((string)GetGlobalResourceObject("ExceptionHandler", "ViewError"))
                        {
                            Data =
                            {
                                { "Type", (string)GetGlobalResourceObject("ExceptionHandler", "ViewErrorType") },
                                { "Source", (string)GetGlobalResourceObject("ExceptionHandler", "ViewErrorSource") }
                            }
                        };
                    }

                    // The view's category drives the breadcrumb and the catid used by every hash
                    // method on this page.
                    category = chelper.GetViewCategory(new Guid(id));
                    breadCrumbXML = getBreadcrumbXml(category.Id, fManager, "view", view.Name, view.DisplayName);

                    

                    // The trailing slash is trimmed first, so a base ending in "/" does not
                    // produce "//" before "Runtime". The view name is vanity-encoded into the
                    // path.
                    wfdesignerurl = wfdesignerurl.TrimEnd('/');
                    wfdesignerurl = wfdesignerurl + "/Runtime/View/" + UrlHelper.VanityEncode(view.Name) + "/";

                    hostURL = hostURL.TrimEnd('/');
                    // When the host URL already contains "/Runtime", only "/View/{name}/" is
                    // added, so the segment is not doubled. Otherwise "/Runtime/View/{name}/" is
                    // appended.
                    if (hostURL.Contains("/Runtime"))
                        hostURL += "/View/" + UrlHelper.VanityEncode(view.Name) + "/";
                    else
                        hostURL += "/Runtime/View/" + UrlHelper.VanityEncode(view.Name) + "/";

                    rights = GetUserObjectRights(view.Guid, ConnectionClass.GetCurrentUser());
                    bool editView = ((rights ?? 0) & 268435456) == 268435456;
                    bool deleteView = ((rights ?? 0) & 134217728) == 134217728;
                    // The run flag tests a separate, lower bit of the same mask that the edit and
                    // delete flags use.
                    bool runView = ((rights ?? 0) & 128) == 128;
                    string checkinStatusText = string.Empty;
                    // The status text depends only on whether CheckedOutBy is set, and the format
                    // is filled with an empty string. The user who holds the check-out is passed
                    // to SetDetails separately as statusFQN.
                    if (!string.IsNullOrEmpty(view.CheckedOutBy))
                    {
                        checkinStatusText = string.Format(Resources.CommonActions.CheckedOutByText, string.Empty);
                    }
                    else
                    {
                        checkinStatusText = Resources.CommonActions.CheckedIn;
                    }

                    SetDetails(breadCrumbXML, wfdesignerurl, hostURL, view.Name, view.DisplayName, view.Description, view.CategoryPath, view.Version.ToString("0.0"), (string)GetGlobalResourceObject("AppStudio", "ViewDetails"), view.CreatedDate.ToString("g"), view.CreatedBy, view.ModifiedDate.ToString("g"), view.ModifiedBy, "details-view-icon icon-size64 ic-view dark", checkinStatusText, view.CheckedOutBy);

                    ViewOptions = (HtmlGenericControl)panelDetailsSelect.FindControl("ViewOptions");
                    ViewOptions.Visible = true;

                    // Run-with-parameters is hidden when the view has no parameters, and a null
                    // collection counts as none. It is never set back to visible here, so
                    // otherwise it keeps its prior value.
                    if ((view.Parameters == null || view.Parameters.Count == 0))
                    {
                        RunParameterView.Visible = false;
                    }

                    // Edit needs the ViewDesignerEnabled app setting set to "true" and the edit
                    // bit.
                    if (ConfigurationManager.AppSettings["ViewDesignerEnabled"].ToLower() == "true" && editView)
                    {
                        EditViewOption.Visible = true;
                    }
                    else
                    {
                        EditViewOption.Visible = false;
                    }

                    if (!deleteView)
                    {
                        DeleteViewOption.Visible = false;
                    }
                    else
                    {
                        DeleteViewOption.Visible = true;
                    }

                    // Without the run bit, the run option box optionSelectBoxViewLeft_2 and its
                    // separator are hidden together. With it, both are shown.
                    if (!runView)
                    {
                        optionSelectBoxViewLeft_2.Visible = false;
                        ViewRunSeperator.Visible = false;
                    }
                    else
                    {
                        optionSelectBoxViewLeft_2.Visible = true;
                        ViewRunSeperator.Visible = true;
                    }

                    // Check-out state has three cases. The view may be not checked out or have no
                    // owner name, it may be checked out by the current user (compared ignoring
                    // case), or it may be checked out by someone else. Only the first case can
                    // offer Check Out, and only with the edit bit.
                    if (!view.IsCheckedOut || string.IsNullOrEmpty(view.CheckedOutBy))
                    {
                        UndoCheckOutViewOption.Visible = false;
                        CheckInViewOption.Visible = false;

                        if (editView)
                        {
                            CheckOutViewOption.Visible = true;
                        }
                        else
                        {
                            CheckOutViewOption.Visible = false;
                        }
                    }
                    else if (view.IsCheckedOut && string.Equals(view.CheckedOutBy, ConnectionClass.GetCurrentUser(), StringComparison.OrdinalIgnoreCase))
                    {
                        CheckOutViewOption.Visible = false;
                        // Undo check-out needs a version above 1. A view still at version 1 that
                        // is checked out to the current user shows Check In but no Undo.
                        if (view.Version > 1)
                        {
                            UndoCheckOutViewOption.Visible = true;
                        }
                        else
                        {
                            UndoCheckOutViewOption.Visible = false;
                        }

                        if (editView)
                        {
                            CheckInViewOption.Visible = true;
                        }
                        else
                        {
                            CheckInViewOption.Visible = false;
                        }
                    }
                    else if (view.IsCheckedOut && !string.Equals(view.CheckedOutBy, ConnectionClass.GetCurrentUser(), StringComparison.OrdinalIgnoreCase))
                    {
                        this.EditViewOption.Visible = false;
                        this.DeleteViewOption.Visible = false;
                        this.UndoCheckOutViewOption.Visible = false;
                        this.CheckOutViewOption.Visible = false;
                        this.CheckInViewOption.Visible = false;
                    }

                    // Creating or generating a form from the view requires a non-system view and
                    // the FormDesignerEnabled app setting set to "true".
                    if (!view.IsSystem && ConfigurationManager.AppSettings["FormDesignerEnabled"].ToLower() == "true")
                    {
                        aCreateForm.Visible = true;
                        aGenerateForm.Visible = true;
                    }
                    else
                    {
                        aCreateForm.Visible = false;
                        aGenerateForm.Visible = false;
                    }

                    // System views keep only Save As among these actions. This block runs last so
                    // that it overrides every earlier choice.
                    if (view.IsSystem)
                    {
                        EditViewOption.Visible = false;
                        CheckInViewOption.Visible = false;
                        UndoCheckOutViewOption.Visible = false;
                        CheckOutViewOption.Visible = false;
                        DeleteViewOption.Visible = false;
                        SaveAsViewOption.Visible = true;
                    }

                    break;
                case "form":
                    FormInfo f = fManager.GetForm(new Guid(id));
                    if (f == null)
                    {
                        throw new CustomException((string)GetGlobalResourceObject("ExceptionHandler", "FormError"))
                        {
                            Data =
                            {
                                { "Type", (string)GetGlobalResourceObject("ExceptionHandler", "FormErrorType") },
                                { "Source", (string)GetGlobalResourceObject("ExceptionHandler", "FormErrorSource") }
                            }
                        };
                    }

                    // The designer and runtime URLs are built as for views, with a "/Form/"
                    // segment and the vanity-encoded form name. The same "/Runtime" check prevents
                    // a doubled segment.
                    wfdesignerurl = wfdesignerurl.TrimEnd('/');
                    wfdesignerurl = wfdesignerurl + "/Runtime/Form/" + UrlHelper.VanityEncode(f.Name) + "/";

                    hostURL = hostURL.TrimEnd('/');
                    if (hostURL.Contains("/Runtime"))
                        hostURL += "/Form/" + UrlHelper.VanityEncode(f.Name) + "/";
                    else
                        hostURL += "/Runtime/Form/" + UrlHelper.VanityEncode(f.Name) + "/";
                    category = chelper.GetFormCategory(new Guid(id));
                    breadCrumbXML = getBreadcrumbXml(category.Id, fManager, "form", f.Name, f.DisplayName);
                    rights = GetUserObjectRights(f.Guid, ConnectionClass.GetCurrentUser());
                    bool editForm = ((rights ?? 0) & 268435456) == 268435456;
                    bool runForm = ((rights ?? 0) & 128) == 128;
                    bool deleteForm = ((rights ?? 0) & 134217728) == 134217728;
                    checkinStatusText = string.Empty;
                    if (!string.IsNullOrEmpty(f.CheckedOutBy))
                    {
                        checkinStatusText = string.Format(Resources.CommonActions.CheckedOutByText, string.Empty);
                    }
                    else
                    {
                        checkinStatusText = Resources.CommonActions.CheckedIn;
                    }

                    SetDetails(breadCrumbXML, wfdesignerurl, hostURL, f.Name, f.DisplayName, f.Description, f.CategoryPath, f.Version.ToString("0.0"), (string)GetGlobalResourceObject("AppStudio", "FormDetails"), f.CreatedDate.ToString("g"), f.CreatedBy, f.ModifiedDate.ToString("g"), f.ModifiedBy, "details-form-icon icon-size64 ic-form dark", checkinStatusText, f.CheckedOutBy);

                    FormOptions = (HtmlGenericControl)panelDetailsSelect.FindControl("FormOptions");
                    FormOptions.Visible = true;

                    RunParameterForm.Visible = false;
                    // Run-with-parameters starts hidden and shows when the form has parameters or
                    // when its first state entry holds child states.
                    if (f.Parameters.Count > 0 || f.States[0].States.Count > 0)
                    {
                        RunParameterForm.Visible = true;
                    }

                    // Edit needs the FormDesignerEnabled app setting set to "true" and the edit
                    // bit.
                    if (ConfigurationManager.AppSettings["FormDesignerEnabled"].ToLower() == "true" && editForm)
                    {
                        EditFormOption.Visible = true;
                    }
                    else
                    {
                        EditFormOption.Visible = false;
                    }

                    if (!deleteForm)
                    {
                        DeleteFormOption.Visible = false;
                    }
                    else
                    {
                        DeleteFormOption.Visible = true;
                    }

                    // Without the run bit, the run option box and its separator are hidden
                    // together, just as for views.
                    if (!runForm)
                    {
                        optionSelectBoxFormLeft_2.Visible = false;
                        FormRunSeperator.Visible = false;
                    }
                    else
                    {
                        optionSelectBoxFormLeft_2.Visible = true;
                        FormRunSeperator.Visible = true;
                    }

                    // When the form is not checked out, the second Save As option shows and the
                    // first is hidden. The branch below swaps them. Check Out appears only with
                    // the edit bit.
                    if (!f.IsCheckedOut || string.IsNullOrEmpty(f.CheckedOutBy))
                    {
                        SaveAsFormOption1.Visible = false;
                        SaveAsFormOption2.Visible = true;
                        UndoCheckOutFormOption.Visible = false;
                        CheckInFormOption.Visible = false;

                        if (editForm)
                        {
                            CheckOutFormOption.Visible = true;
                        }
                        else
                        {
                            CheckOutFormOption.Visible = false;
                        }
                    }
                    else
                    {
                        // The form is checked out, so Check Out is hidden. The inner tests then
                        // decide between the owner's actions and a full lockout for other users.
                        SaveAsFormOption1.Visible = true;
                        SaveAsFormOption2.Visible = false;
                        CheckOutFormOption.Visible = false;

                        if (f.IsCheckedOut && string.Equals(f.CheckedOutBy, ConnectionClass.GetCurrentUser(), StringComparison.OrdinalIgnoreCase))
                        {
                            // Undo check-out needs a version above 1, as for views.
                            if (f.Version > 1)
                            {
                                UndoCheckOutFormOption.Visible = true;
                            }
                            else
                            {
                                UndoCheckOutFormOption.Visible = false;
                            }

                            if (editForm)
                            {
                                CheckInFormOption.Visible = true;
                            }
                            else
                            {
                                CheckInFormOption.Visible = false;
                            }
                        }
                        else if (f.IsCheckedOut && !string.Equals(f.CheckedOutBy, ConnectionClass.GetCurrentUser(), StringComparison.OrdinalIgnoreCase))
                        {
                            this.EditFormOption.Visible = false;
                            this.DeleteFormOption.Visible = false;
                            this.CheckInFormOption.Visible = false;
                            this.UndoCheckOutFormOption.Visible = false;
                        }
                    }

                    // Design Process needs a non-system form and the WebWorkflowEnabled app
                    // setting set to "true".
                    if (!f.IsSystem && ConfigurationManager.AppSettings["WebWorkflowEnabled"].ToLower() == "true")
                    {
                        DesignProcessFormOption.Visible = true;
                    }
                    else
                    {
                        DesignProcessFormOption.Visible = false;
                    }

                    // System forms lose every edit, delete and check-in/out action and both Save
                    // As options. This block runs last so it overrides the branches above.
                    if (f.IsSystem)
                    {
                        EditFormOption.Visible = false;
                        DeleteFormOption.Visible = false;
                        CheckInFormOption.Visible = false;
                        CheckOutFormOption.Visible = false;
                        UndoCheckOutFormOption.Visible = false;
                        SaveAsFormOption1.Visible = false;
                        SaveAsFormOption2.Visible = false;
                    }

                    break;
                case "styleprofile":
                    StyleProfileInfo styleProfile = fManager.GetStyleProfile(new Guid(id));
                    if (styleProfile == null)
                    {
                        throw new CustomException((string)GetGlobalResourceObject("ExceptionHandler", "StyleProfileError"))
                        {
                            Data =
                            {
                                { "Type", (string)GetGlobalResourceObject("ExceptionHandler", "StyleProfileErrorType") },
                                { "Source", (string)GetGlobalResourceObject("ExceptionHandler", "StyleProfileErrorSource") }
                            }
                        };
                    }

                    category = chelper.GetStyleProfileCategory(new Guid(id));
                    breadCrumbXML = getBreadcrumbXml(category.Id, fManager, "styleprofile", styleProfile.Name, styleProfile.DisplayName);
                    rights = GetUserObjectRights(styleProfile.Guid, ConnectionClass.GetCurrentUser());
                    // Style profiles use the same edit and delete bits as the other kinds but have
                    // no run bit.
                    bool editStyleProfile = ((rights ?? 0) & 268435456) == 268435456;
                    bool deleteStyleProfile = ((rights ?? 0) & 134217728) == 134217728;
                   
                    checkinStatusText = string.Empty;
                    if (!string.IsNullOrEmpty(styleProfile.CheckedOutBy))
                    {
                        checkinStatusText = string.Format(Resources.CommonActions.CheckedOutByText, string.Empty);
                    }
                    else
                    {
                        checkinStatusText = Resources.CommonActions.CheckedIn;
                    }

                    // Style profiles get no designer or runtime URL. The URL fields are hidden for
                    // them after the switch.
                    SetDetails(breadCrumbXML, string.Empty, string.Empty, styleProfile.Name, styleProfile.DisplayName, styleProfile.Description, styleProfile.CategoryPath, styleProfile.Version.ToString("0.0"), (string)GetGlobalResourceObject("AppStudio", "StyleProfileDetails"), styleProfile.CreatedDate.ToString("g"), styleProfile.CreatedBy, styleProfile.ModifiedDate.ToString("g"), styleProfile.ModifiedBy, "details-styleprofile-icon icon-size64 ic-styleprofile dark", checkinStatusText, styleProfile.CheckedOutBy);

                    StyleProfileOptions = (HtmlGenericControl)panelDetailsSelect.FindControl("StyleProfileOptions");
                    StyleProfileOptions.Visible = true;

                    RunParameterForm.Visible = false;

                    // Edit needs styleProfileEnabled in Global.EnabledFeatures and the edit bit.
                    if (Global.EnabledFeatures.Contains("styleProfileEnabled") && editStyleProfile)
                    {
                        EditStyleProfileOption.Visible = true;
                    }
                    else
                    {
                        EditStyleProfileOption.Visible = false;
                    }

                    if (!deleteStyleProfile)
                    {
                        DeleteStyleProfileOption.Visible = false;
                    }
                    else
                    {
                        DeleteStyleProfileOption.Visible = true;
                    }

                    // Save As is hidden in both branches of the check-out test. Only check-out,
                    // check-in and undo vary with the check-out state.
                    if (!styleProfile.IsCheckedOut || string.IsNullOrEmpty(styleProfile.CheckedOutBy))
                    {
                        SaveAsStyleProfileOption.Visible = false;

                        UndoCheckOutStyleProfileOption.Visible = false;
                        CheckInStyleProfileOption.Visible = false;

                        if (editStyleProfile)
                        {
                            CheckOutStyleProfileOption.Visible = true;
                        }
                        else
                        {
                            CheckOutStyleProfileOption.Visible = false;
                        }
                    }
                    else
                    {
                        SaveAsStyleProfileOption.Visible = false;
                        CheckOutStyleProfileOption.Visible = false;

                        if (styleProfile.IsCheckedOut && string.Equals(styleProfile.CheckedOutBy, ConnectionClass.GetCurrentUser(), StringComparison.OrdinalIgnoreCase))
                        {
                            if (styleProfile.Version > 1)
                            {
                                UndoCheckOutStyleProfileOption.Visible = true;
                            }
                            else
                            {
                                UndoCheckOutStyleProfileOption.Visible = false;
                            }

                            if (editStyleProfile)
                            {
                                CheckInStyleProfileOption.Visible = true;
                            }
                            else
                            {
                                CheckInStyleProfileOption.Visible = false;
                            }
                        }
                        else if (styleProfile.IsCheckedOut && !string.Equals(styleProfile.CheckedOutBy, ConnectionClass.GetCurrentUser(), StringComparison.OrdinalIgnoreCase))
                        {
                            this.EditStyleProfileOption.Visible = false;
                            this.DeleteStyleProfileOption.Visible = false;
                            this.CheckInStyleProfileOption.Visible = false;
                            this.UndoCheckOutStyleProfileOption.Visible = false;
                        }
                    }

                    // Without the styleProfileEnabled feature, the edit, save-as, delete,
                    // check-out and undo actions are hidden at the end, overriding the rights and
                    // check-out results. Check In keeps whatever was set above.
                    if (!Global.EnabledFeatures.Contains("styleProfileEnabled"))
                    {
                        EditStyleProfileOption.Visible = false;
                        SaveAsStyleProfileOption.Visible = false;
                        DeleteStyleProfileOption.Visible = false;
                        CheckOutStyleProfileOption.Visible = false;
                        UndoCheckOutStyleProfileOption.Visible = false;
                    }
                    break;
                case "workflow":
                    ProcessInfo process = null;
                    List<ProcessHistoryInfo> processHistory = new List<ProcessHistoryInfo>();

                    // ID is parsed as an integer, so a non-numeric ID throws. systemname is used
                    // only when ID is empty. With neither value, process stays null and the
                    // exception below is thrown.
                    if (!string.IsNullOrEmpty(id))
                    {
                        process = dpFramework.GetProcess(int.Parse(id));
                    }
                    else if (!string.IsNullOrEmpty(systemName))
                    {
                        process = dpFramework.GetProcess(systemName);
                    }

                    if (process == null)
                    {
                        throw new CustomException((string)GetGlobalResourceObject("ExceptionHandler", "ProcessError"))
                        {
                            Data =
                            {
                                { "Type", (string)GetGlobalResourceObject("ExceptionHandler", "ProcessErrorType") },
                                { "Source", (string)GetGlobalResourceObject("ExceptionHandler", "ProcessErrorSource") }
                            }
                        };
                    }

                    string params1 = "";
                    if (process != null)
                    {
                        // History is fetched only for a positive Id. A process found by system
                        // name whose Id is 0 or less keeps the empty list and gets an empty
                        // history string.
                        if (process.Id > 0)
                        {
                            processHistory = dpFramework.GetProcessHistory(process.Id);
                        }
                        // At most five entries are rendered, and the fifth item carries the Show
                        // All link. For example, 8 entries give 5 items plus the link, while 3
                        // entries give 3 items and no link.
                        if (processHistory != null && processHistory.Count >= 5)
                        {
                            params1 = BuildProcessHistory(processHistory.Take(5).ToList());
                        }
                        else
                        {
                            params1 = BuildProcessHistory(processHistory);
                        }
                    }

                    // The name is split on backslashes and the second part is shown. For example,
                    // "Folder\Proc" shows "Proc" and "A\B\C" shows "B". A name with no backslash
                    // is shown whole.
                    var processNames = process.Name.Split('\\');
                    var displayName = string.Empty;
                    if (processNames.Length > 1)
                    {
                        displayName = processNames[1].ToString();
                    }
                    else
                    {
                        displayName = process.Name;
                    }

                    // The category is looked up by the numeric Id when it is positive, and
                    // otherwise by the full process name as a Process category.
                    if (process.Id > 0)
                    {
                        category = chelper.GetProcessCategory(process.Id);
                    }
                    else
                    {
                        category = chelper.GetCategory(process.Name, CategoryServer.dataType.Process);
                    }

                    // The breadcrumb gets the full, unsplit process name for both its name and
                    // display name.
                    breadCrumbXML = getBreadcrumbXml(category.Id, fManager, "workflow", process.Name, process.Name);

                    _processShareType = process.ShareType.GetHashCode();
                    ProcessOptions = (HtmlGenericControl)panelDetailsSelect.FindControl("ProcessOptions");
                    ProcessOptions.Visible = true;
                    // The status defaults to the locked-by resource text. For an unlocked process
                    // it is replaced by a non-breaking space, which is non-empty, so the status
                    // row still shows.
                    string checkoutStatus = Resources.AppStudio.LockedByText;
                    // A locked process can be edited or deleted only by its lock owner, compared
                    // ignoring case. An unlocked process is editable here and deletable only when
                    // it has a positive Id.
                    if (process.IsLocked)
                    {
                        if (string.Equals(process.LockedBy, ConnectionClass.GetCurrentUser(), StringComparison.OrdinalIgnoreCase))
                        {
                            this.WorkflowEditOption.Visible = true;
                            WorkflowDeleteOption.Visible = true;
                        }
                        else
                        {
                            WorkflowEditOption.Visible = false;
                            WorkflowDeleteOption.Visible = false;
                        }
                    }
                    else
                    {
                        checkoutStatus = "&nbsp;";
                        this.WorkflowEditOption.Visible = true;
                        this.WorkflowDeleteOption.Visible = process.Id > 0;
                    }
                    WorkflowSaveAsOption.Visible = true;
                    // The version is passed as given, without the "0.0" format, and category.Path
                    // replaces an object path. The rendered history HTML goes in as
                    // versionHistory.
                    SetDetails(breadCrumbXML, "", "",
                        displayName, displayName,
                        process.Description, category.Path, process.Version,
                        (string)GetGlobalResourceObject("AppStudio", "ProcessDetails"),
                        process.CreatedDate.ToString("g"), process.CreatedBy, process.ModifiedDate.ToString("g"),
                        process.ModifiedBy, "details-workflow-icon", checkoutStatus, process.LockedBy, params1);
                    _processShareType = process.ShareType.GetHashCode();
                    // A WebWorkflowEnabled value other than "true" hides Edit after the lock
                    // logic, overriding it even for the lock owner.
                    if (ConfigurationManager.AppSettings["WebWorkflowEnabled"].ToLower() != "true")
                    {
                        WorkflowEditOption.Visible = false;
                    }

                    break;
            }

            // The summary panel is located the same way as the select panel, through the pane
            // container.
            panelDetailsSummary = (Panel)((Pane)pcDetails.FindControl("paneDetailsSummary")).FindControl("panelDetailsSummary");
            if (!(settings.Count == 0))
            {
                // The setting must exist and hold a non-empty value. Any value other than "open"
                // becomes "close".
                if (settings["paneDetailsSelectPaneExpanded"] != null && settings["paneDetailsSelectPaneExpanded"].Value != null && settings["paneDetailsSelectPaneExpanded"].Value != "")
                {
                    if (settings["paneDetailsSelectPaneExpanded"].Value == "open")
                    {
                        hndExpandedDetails.Value = "open";
                    }
                    else
                    {
                        hndExpandedDetails.Value = "close";
                    }
                }
            }
            // Labels are set on every summary field first. The second switch then hides fields per
            // type: URLs for SmartObjects, workflows and style profiles, version history for every
            // type except workflows, and system name for workflows only.
            SetDetailsLabel(panelDetailsSummary, ffVersion);
            switch (objectType)
            {
                case "smartobject":
                    RemoveVisibilityForLabelUrl(panelDetailsSummary, ffVersion);
                    RemoveVisibilityForLabelVersionHistory(panelDetailsSummary, ffVersion);
                    break;
                case "workflow":
                    RemoveVisibilityForLabelUrl(panelDetailsSummary, ffVersion);
                    RemoveVisibilityForLabelSystemName(panelDetailsSummary, ffVersion);
                    break;
                case "styleprofile":
                    RemoveVisibilityForLabelUrl(panelDetailsSummary, ffVersion);
                    RemoveVisibilityForLabelVersionHistory(panelDetailsSummary, ffVersion);
                    break;
                case "form":
                    RemoveVisibilityForLabelVersionHistory(panelDetailsSummary, ffVersion);
                    break;
                case "view":
                    RemoveVisibilityForLabelVersionHistory(panelDetailsSummary, ffVersion);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Finds ffVersionHistory in the panel and hides it. The incoming formField value is
        /// replaced by that lookup.
        /// </summary>
        private void RemoveVisibilityForLabelVersionHistory(Panel panel, FormField formField)
        {
            formField = panel.FindControl("ffVersionHistory") as FormField;
            formField.Visible = false;
        }

        /// <summary>
        /// Builds one HTML line for a workflow version. The line holds a version link whose id ends
        /// in i and whose data-version carries the version, then the modified date, a
        /// server-rendered avatar for modifiedBy, and a download link with the same data-version.
        /// </summary>
        private string BuildProcessHistoryItem(int i, string version, string modifiedDate, string modifiedBy)
        {
            var returnVal = new StringBuilder();
            returnVal.Append(string.Format("<span><a href=\"javascript:;\" id=\"versionNumberLink{0}\" data-version=\"{1}\" class=\"versionNumberLink\" onclick=\"return false;\">{2}</a></span><span> : {3} by</span>", i, version, version, modifiedDate));
            // The avatar control is loaded but never added to the page's control tree, so its
            // Page_Load is called directly and it is rendered to a string that is appended to the
            // line.
            UserAvatar Avatar3 = (UserAvatar)this.Page.LoadControl("~/UserControls/UserAvatar.ascx");
            Avatar3.ID = "versionHistoryModifiedBy";
            Avatar3.Visible = true;
            Avatar3.UserK2FQN = modifiedBy;
            Avatar3.Page_Load();
            using (var sw = new StringWriter())
            using (var textWriter = new HtmlTextWriter(sw))
            {
                Avatar3.RenderControl(textWriter);
                returnVal.Append(sw.ToString());
            }
            returnVal.Append(string.Format(" <span>- </span><span><a href=\"javascript:;\" id=\"versionDownloadLink{0}\" data-version=\"{1}\" class=\"versionDownloadLink\" onclick=\"return false;\">{2}</a></span><br />", i, version, Resources.CommonActions.DownloadText));

            // i is the 1-based position passed by BuildProcessHistory, so the Show All link
            // follows only the fifth item. Lists shorter than five get no link.
            if (i == 5)
            {
                returnVal.Append(string.Format("<a id=\"showAllLink\" onclick=\"return false;\" href=\"javascript:;\">{0}</a>", Resources.AppStudio.ShowAllText));
            }

            return returnVal.ToString();
        }

        /// <summary>
        /// Concatenates history lines from appStudioProcessHistoryList when it is given, and
        /// otherwise from processHistory. It returns an empty string when both are null. Each
        /// nested entry must hold at least three dictionaries whose "value" keys give the version,
        /// date and user, in that order.
        /// </summary>
        private string BuildProcessHistory(List<ProcessHistoryInfo> processHistory = null, List<List<Dictionary<string, string>>> appStudioProcessHistoryList = null)
        {
            if (processHistory == null && appStudioProcessHistoryList == null)
            {
                return "";
            }

            var historyBuilder = new StringBuilder();
            // Numbering starts at 1 so that the fifth rendered line, not the sixth, gets the Show
            // All link.
            int i = 1;
            if (appStudioProcessHistoryList != null)
            {
                foreach (List<Dictionary<string, string>> history in appStudioProcessHistoryList)
                {
                    string itemVals = BuildProcessHistoryItem(i, history[0]["value"], history[1]["value"], history[2]["value"]);
                    historyBuilder.Append(itemVals);
                    i++;
                }
            }
            else
            {
                foreach (var history in processHistory)
                {
                    // Dates use the general short "g" pattern, matching the dates in the summary
                    // fields.
                    string itemVals = BuildProcessHistoryItem(i, history.Version, history.ModifiedDate.ToString("g"), history.ModifiedBy);
                    historyBuilder.Append(itemVals);
                    i++;
                }
            }
            return historyBuilder.ToString();
        }

        /// <summary>
        /// Edit hash for the object named by the ID query value. Like the other edit hashes, it
        /// includes catid only after Page_Load has set the category.
        /// </summary>
        public string EditSmartObjectHash()
        {
            return PropertiesHash("edit", "smartobject", Request.QueryString["ID"]);
        }

        public string EditViewHash()
        {
            return PropertiesHash("edit", "view", Request.QueryString["ID"]);
        }

        public string EditFormHash()
        {
            return PropertiesHash("edit", "form", Request.QueryString["ID"]);
        }

        public string EditStyleProfileHash()
        {
            return PropertiesHash("edit", "styleprofile", Request.QueryString["ID"]);
        }

        /// <summary>
        /// Uses systemname when it is present and legacy is absent or equals "false" in any case.
        /// Otherwise it falls back to ID. For example, systemname=X with legacy=true takes the ID
        /// path.
        /// </summary>
        public string EditProcessHash()
        {
            if (!string.IsNullOrEmpty(Request.QueryString["systemname"]))
            {
                
                if (string.IsNullOrEmpty(Request.QueryString["legacy"]) || (!string.IsNullOrEmpty(Request.QueryString["legacy"]) && Request.QueryString["legacy"].Equals("false", StringComparison.InvariantCultureIgnoreCase)))
                {
                    return PropertiesHash("edit", "workflow", Request.QueryString["systemname"]);
                }
            }

            return PropertiesHash("edit", "workflow", Request.QueryString["ID"]);
        }

        /// <summary>
        /// These getters are read by the markup after Page_Load. Each returns what SetDetails
        /// stored, or an empty string or false when no type case matched.
        /// </summary>
        public string SetDetailsHeader()
        {
            return _header;
        }

        public string SetDetailsName()
        {
            return _name;
        }

        public string SetDetailsDisplayName()
        {
            return _displayName;
        }

        public bool SetStatusVisibility()
        {
            return _showStatus;
        }

        public bool SetStatusAvatarVisibility()
        {
            return _showStatusAvatar;
        }

        public string SetDetailsDescription()
        {
            return _description;
        }

        public string SetDetailsDTUrl()
        {
            return _dtUrl;
        }

        public string SetDetailsRTUrl()
        {
            return _rtUrl;
        }

        public string SetDetailsCategory()
        {
            return _category;
        }

        /// <summary>
        /// HTML-encoded form of the category path. SetDetailsCategory returns the same value
        /// unencoded.
        /// </summary>
        public string SetHTMLEncodedDetailsCategory()
        {
            return HttpUtility.HtmlEncode(_category);
        }

        public string SetDetailsVersion()
        {
            return _version;
        }

        public string SetDetailsVersionHistory()
        {
            return _versionHistory;
        }

        public string SetDetailsCreateDate()
        {
            return _createDate;
        }

        /// <summary>
        /// Returns the display name, which SetDetails HTML-encodes unless the creator is "system".
        /// </summary>
        public string SetDetailsCreatedBy()
        {
            return _createdBy;
        }

        public string SetDetailsCreatedByFQN()
        {
            return _createdByFQN;
        }

        public string SetDetailsModifiedDate()
        {
            return _modifiedDate;
        }

        public string SetDetailsModifiedBy()
        {
            return _modifiedBy;
        }

        public string SetDetailsModifiedByFQN()
        {
            return _modifiedByFQN;
        }

        public string SetDetailsStatus()
        {
            return _status;
        }

        public string SetDetailsStatusFQN()
        {
            return _statusFQN;
        }

        /// <summary>
        /// Maps a key, compared in lower case, to a localized label. Unknown keys return an empty
        /// string.
        /// </summary>
        public string GetResource(string item)
        {
            switch (item.ToLower())
            {
                case "modifieddate":
                    return Resources.AppStudio.DetailsModifiedDate;
                case "modifiedby":
                    return Resources.AppStudio.DetailsModifiedBy;
                case "version":
                    return Resources.AppStudio.Version;
                case "showproperties":
                    return Resources.AppStudio.ShowProperties;
                case "status":
                    return Resources.AppStudio.Status;
                default:
                    return "";
            }
        }

        public string SetObjectType()
        {
            return _type;
        }

        /// <summary>
        /// Returns the raw Type query value as the request sent it.
        /// </summary>
        public string ObjectType()
        {
            return Request.QueryString["Type"];
        }

        public string ObjectGuid()
        {
            return Request.QueryString["ID"];
        }

        /// <summary>
        /// The plain "new" hashes pass no id, so they carry no objectid. The WithContext variants
        /// pass the current ID, which PropertiesHash adds as objectid.
        /// </summary>
        public string NewSmartObjectHash()
        {
            return PropertiesHash("new", "smartobject", null);
        }

        public string NewViewHash()
        {
            return PropertiesHash("new", "view", null);
        }

        public string NewViewWithContextHash()
        {
            return PropertiesHash("new", "view", Request.QueryString["ID"]);
        }

        /// <summary>
        /// "run" and "runas" hashes take the non-"new" path in PropertiesHash, so the Guid ID is
        /// sent as guid.
        /// </summary>
        public string RunViewHash()
        {
            return PropertiesHash("run", "view", Request.QueryString["ID"]);
        }

        public string RunViewParametersHash()
        {
            return PropertiesHash("runas", "view", Request.QueryString["ID"]);
        }

        public string NewFormHash()
        {
            return PropertiesHash("new", "form", null);
        }

        public string NewFormWithContextHash()
        {
            return PropertiesHash("new", "form", Request.QueryString["ID"]);
        }

        public string RunFormHash()
        {
            return PropertiesHash("run", "form", Request.QueryString["ID"]);
        }

        public string RunFormParametersHash()
        {
            return PropertiesHash("runas", "form", Request.QueryString["ID"]);
        }

        public string NewProcessHash()
        {
            return PropertiesHash("new", "workflow", null);
        }

        public string NewProcessWithContextHash()
        {
            return PropertiesHash("new", "workflow", Request.QueryString["ID"]);
        }

        /// <summary>
        /// Builds the hash query string from app, action and datatype, plus catid when Page_Load
        /// found a category. For example, ("edit", "workflow", "42") on a workflow page with
        /// category 7 and share 0 gives
        /// "app=AppStudio&amp;action=edit&amp;datatype=workflow&amp;catid=7&amp;guid=42&amp;share=0&amp;t="
        /// followed by the current millisecond.
        /// </summary>
        public string PropertiesHash(string action, string dataType, string id)
        {
            StringBuilder queryStr = null;
            if (category != null)
            {
                queryStr = new StringBuilder("app=AppStudio&action=" + action + "&datatype=" + dataType + "&catid=" + category.Id);
            }
            else
            {
                queryStr = new StringBuilder("app=AppStudio&action=" + action + "&datatype=" + dataType);
            }

            if (action == "new")
            {
                // For "new", a non-empty id becomes objectid, and workflows always add
                // legacy=false.
                if (!string.IsNullOrEmpty(id))
                {
                    queryStr.AppendFormat("&objectid={0}", id);
                }

                if (dataType == "workflow" )
                {
                    queryStr.AppendFormat("&legacy=false");
                }
            }
            else
            {
                // An id that parses as a Guid, or as an integer as workflows use, is sent under
                // guid. Anything else, including a system name such as "A\B", is URL-encoded and
                // sent as systemname, giving "A%5cB".
                if (Guid.TryParse(id, out Guid newGuid) || int.TryParse(id, out int newId))
                {
                    queryStr.AppendFormat("&guid={0}", id);
                }
                else
                {
                    queryStr.AppendFormat("&systemname={0}", HttpUtility.UrlEncode(id));
                }
            }

            // Only workflow edits carry share, taken from _processShareType, which is 0 unless the
            // workflow branch ran.
            if (dataType == "workflow" && action == "edit")
            {
                queryStr.AppendFormat("&share={0}", _processShareType);
            }

            // t is added only for the page's own object type. It is the current millisecond from 0
            // to 999, so repeated hashes usually differ.
            if (dataType == Request.QueryString["Type"])
                queryStr.AppendFormat("&t={0}", DateTime.Now.Millisecond);

            return queryStr.ToString();
        }

        /// <summary>
        /// Sets localized label text on each summary field, looked up by ID in the panel. Every one
        /// of these IDs must exist, because each cast result is used directly.
        /// </summary>
        void SetDetailsLabel(Panel panel, FormField formField)
        {
            formField = panel.FindControl("ffSystemName") as FormField;
            formField.Text = Resources.AppStudio.DetailsSystemName;

            formField = panel.FindControl("ffCategory") as FormField;
            formField.Text = Resources.AppStudio.DetailsCategory;

            formField = panel.FindControl("ffVersion") as FormField;
            formField.Text = Resources.AppStudio.DetailsVersion;

            formField = panel.FindControl("ffVersionHistory") as FormField;
            formField.Text = Resources.AppStudio.DetailsVersionHistory;

            formField = panel.FindControl("ffDTUrl") as FormField;
            formField.Text = Resources.AppStudio.DetailsBrowse;

            formField = panel.FindControl("ffRTUrl") as FormField;
            formField.Text = Resources.AppStudio.DetailsRTURL;

            formField = panel.FindControl("ffCreateDate") as FormField;
            formField.Text = Resources.AppStudio.DetailsCreateDate;

            formField = panel.FindControl("ffCreatedBy") as FormField;
            formField.Text = Resources.AppStudio.DetailsCreatedBy;

            formField = panel.FindControl("ffModifiedDate") as FormField;
            formField.Text = Resources.AppStudio.DetailsModifiedDate;

            formField = panel.FindControl("ffModifiedBy") as FormField;
            formField.Text = Resources.AppStudio.DetailsModifiedBy;

            formField = panel.FindControl("ffStatus") as FormField;
            formField.Text = Resources.AppStudio.Status;
        }

        /// <summary>
        /// Hides both the designer URL and runtime URL fields of the panel.
        /// </summary>
        void RemoveVisibilityForLabelUrl(Panel panel, FormField formField)
        {
            formField = panel.FindControl("ffDTUrl") as FormField;
            formField.Visible = false;

            formField = panel.FindControl("ffRTUrl") as FormField;
            formField.Visible = false;
        }

        /// <summary>
        /// Hides the system name field, which Page_Load does for workflows.
        /// </summary>
        void RemoveVisibilityForLabelSystemName(Panel panel, FormField formField)
        {
            formField = panel.FindControl("ffSystemName") as FormField;
            formField.Visible = false;
        }

        /// <summary>
        /// Hides the created, modified and status fields of the panel.
        /// </summary>
        void RemoveVisibilityForSomeDetails(Panel panel, FormField formField)
        {
            formField = panel.FindControl("ffCreateDate") as FormField;
            formField.Visible = false;

            formField = panel.FindControl("ffCreatedBy") as FormField;
            formField.Visible = false;

            formField = panel.FindControl("ffModifiedDate") as FormField;
            formField.Visible = false;

            formField = panel.FindControl("ffModifiedBy") as FormField;
            formField.Visible = false;

            formField = panel.FindControl("ffStatus") as FormField;
            formField.Visible = false;
        }

        /// <summary>
        /// Copies every display value into page fields for the getters. EnsureChildControls runs
        /// first. Creator and modifier names other than "system" are resolved to display names and
        /// HTML-encoded, while the raw names go to the ...FQN fields.
        /// </summary>
        void SetDetails(string breadcrumbxml, string dtUrl, string rtUrl, string name, string displayName, string description, string categoryFullPath, string version, string detailsHeader, string createDate, string createBy, string modifiedDate, string modifiedBy, string imageURL, string status, string statusFQN, string versionHistory = "")
        {
            EnsureChildControls();
            string createName = createBy;
            string modifyName = modifiedBy;
            // A name equal to "system" in any case skips the lookup and encoding and passes
            // through as given.
            if (!createBy.Equals("system", StringComparison.OrdinalIgnoreCase))
            {
                // When no display name is found, the raw account name is encoded and shown
                // instead.
                createName = HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(createBy) ?? createBy);
            }

            if (!modifiedBy.Equals("system", StringComparison.OrdinalIgnoreCase))
            {
                modifyName = HttpUtility.HtmlEncode(ConnectionClass.GetUserDisplayName(modifiedBy) ?? modifiedBy);
            }

            _header = detailsHeader;
            _name = name;
            _displayName = displayName;
            _description = description;
            _dtUrl = dtUrl;
            _rtUrl = rtUrl;
            _category = categoryFullPath;
            _version = version;
            _versionHistory = versionHistory;
            _createDate = createDate;
            _createdBy = createName;
            _createdByFQN = createBy;
            _modifiedDate = modifiedDate;
            _modifiedBy = modifyName;
            _modifiedByFQN = modifiedBy;
            _imageURL = imageURL;
            _status = status;
            _statusFQN = statusFQN;
            _breadcrumbXML = breadcrumbxml;
            // The status rows show only for non-empty values. SmartObjects pass empty strings and
            // so hide both the status and its avatar.
            _showStatus = !string.IsNullOrEmpty(status);
            _showStatusAvatar = !string.IsNullOrEmpty(statusFQN);
        }

        /// <summary>
        /// Returns the user's rights mask for the object. It returns null only when the mask is 0
        /// and the authorization server has no object with that id. A known object with 0 simply
        /// has no rights. Callers treat null as 0.
        /// </summary>
        private long? GetUserObjectRights(Guid objectId, string currentUser)
        {
            AuthorizationClient ac = ConnectionClass.GetAuthorizationClient();
            var rights = ac.GetObjectRights(currentUser, Hosting.Server.Interfaces.IdentityType.User, objectId);
            // GetObject is called only when the mask is 0, so an object with any rights costs a
            // single server call.
            if (rights == 0 && ac.GetObject(objectId) == null)
            {
                return null;
            }
            return rights;
        }
    }
}
