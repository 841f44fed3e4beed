/*
 * User control that wraps the people editor with a security-label dropdown and hands the chosen
 * users to its host in one of two ways. On a normal postback, Close_Me raises AddingUser with the
 * entities in the editor, each tagged with the selected label. When AllowCallBacks is on,
 * OnPreRender registers a RunOk script instead. The script sends the caller name, the label and
 * the base64-encoded entry keys through an ASP.NET client callback. RaiseCallbackEvent validates
 * each key, and GetCallbackResult returns the accepted ones. Hosts set CanMultiSelect,
 * PeoplePickerDescription and the Labels attribute in their own Page_Load, which runs before this
 * control's load.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using SourceCode.Workflow.TaskList;
using SourceCode.Workflow.TaskList.Modal;
using SourceCode.Workflow.TaskList.Configuration;
using System.Web.UI;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    public class Controls_userPicker : System.Web.UI.UserControl, System.Web.UI.ICallbackEventHandler  
    {
        protected K2PeoplePicker userPicker;
        protected System.Web.UI.WebControls.DropDownList LookupArea;
        protected InputFormSection isfUsersAdding;
        protected System.Web.UI.WebControls.Button btnStart;
        protected System.Web.UI.WebControls.Button OkButton;

        private const string SP14Identifier = "84564577-E4F9-4E5A-8658-E16F09B00A1C";

        #region getSecurityLabels
        /// <summary>
        /// Fills the dropdown from the Labels attribute, then selects a label. The selection is the
        /// ProcessPortalDefaultOOFLabel value from a configuration list on the current site if that
        /// value is set, otherwise the defaultLabel attribute.
        /// </summary>
        void LoadSecurityLabels()
        {

            // this means that labels were added, so we use them, else we will get from under,
            if (Attributes["Labels"] != null && Attributes["Labels"].ToString() != string.Empty)
            {

                // A trailing "~" leaves an empty last piece, which the check below skips.
                String[] strLabels = Attributes["Labels"].Split('~');
                for (int i = 0; i <= strLabels.GetUpperBound(0); i++)
                {
                    if (strLabels[i] != "")
                        LookupArea.Items.Add(strLabels[i]);
                }
            }





            // The site is reopened by ID inside the delegate so it is bound to the elevated
            // identity rather than the current user's.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                try
                {
                    String _defaultLabel = Attributes["defaultLabel"];
                    String _OOfLevel = string.Empty;

                    string lstID = "AF4EC0B3-7F8A-48e5-BE0E-0CBB41B96BD4";

                    using (SPSite configurationSite = new SPSite(SPContext.Current.Site.ID))
                    {
                        using (SPWeb configurationSiteWeb = configurationSite.OpenWeb())
                        {
                            // Every item is scanned, so if several share the title, the last one's
                            // value wins.
                            foreach (SPListItem configitem in configurationSiteWeb.Lists[lstID].Items)
                            {
                                if (configitem["Title"].ToString().Equals("ProcessPortalDefaultOOFLabel"))
                                {
                                    _OOfLevel = configitem["Value"].ToString();
                                }
                            }
                        }
                    }

                    // The configured label takes precedence over the defaultLabel attribute.
                    // Whichever is used has to match an item added from Labels.
                    if (!string.IsNullOrEmpty(_OOfLevel))
                    {
                        LookupArea.SelectedValue = _OOfLevel;
                    }
                    else
                    {
                        LookupArea.SelectedValue = _defaultLabel;
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            });
    }
        #endregion

        #region properties

        private string _peoplePickerDescription = string.Empty;
        public string PeoplePickerDescription
        {
            get
            {
                return _peoplePickerDescription;
            }
            set
            {
                _peoplePickerDescription = value;
            }
        }

        /// <summary>
        /// Client IDs of inner parts of the editor, found by child ID, for use in client script.
        /// </summary>
        public string upLevelDivID
        {
            get
            {
                return this.userPicker.FindControl("upLevelDiv").ClientID;
            }
        }
        public string errorLabelID
        {
            get
            {
                return this.userPicker.FindControl("errorLabel").ClientID;
            }
        }

        bool _showButtons = true;
        public bool ShowButtons
        {
            set
            {
                _showButtons = value;
            }
        }
        /// <summary>
        /// CSS display value for the button area: "table" by default, "none" once ShowButtons is
        /// set to false.
        /// </summary>
        protected string DisplayButtons
        {
            get
            {
                string display = "table";
                if (!_showButtons)
                {
                    display = "none";
                }
                return display;
            }
        }
         
        /// <summary>
        /// Off by default; only when true does OnPreRender register the callback script.
        /// </summary>
        bool _allowCallBacks;
        public bool AllowCallBacks
        {
            get
            {
                return _allowCallBacks;
            }
            set
            {
                _allowCallBacks = value;
            }
        }

        /// <summary>
        /// Forwards to the editor's ErrorMessage, so hosts can show validation text inside the
        /// editor.
        /// </summary>
        public string PeoplePickerErrorLabel
        {
            get
            {
                return userPicker.ErrorMessage;
            }
            set
            {
                userPicker.ErrorMessage = value;
            }
        }

        string _height = "0px";
        public string Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
            }
        }

        string _oncancel = "";
        public string OnCancel
        {
            get
            {
                return _oncancel;
            }
            set
            {
                _oncancel = value;
            }
        }

        string _closeText = "Cancel";
        public string CloseText
        {
            get
            {
                return _closeText;
            }
            set
            {
                _closeText = value;
            }
        }

        bool _isPopup = true;
        public bool IsPopup
        {
            get
            {
                return _isPopup;
            }
            set
            {
                _isPopup = value;
            }
        }

        bool _canMultiSelect = false;
        public bool CanMultiSelect
        {
            get
            {
                return _canMultiSelect;
            }
            set
            {
                _canMultiSelect = value;
            }
        }

        TaskListControlPage _taskListActions;
        public TaskListControlPage TaskListActions
        {
            get
            {
                return _taskListActions;
            }
            set
            {
                _taskListActions = value;
            }
        }

        /// <summary>
        /// Holds the callback result between RaiseCallbackEvent and GetCallbackResult. ASP.NET
        /// calls these in that order within a single callback request.
        /// </summary>
        string _returnString = string.Empty;

        #endregion
        protected override void OnPreRender(EventArgs e)
        {
            if (_allowCallBacks)
            {

                // Produces the JavaScript call that posts the client variable SelectedUsers to
                // this control. The result goes to UpdateUserList, and errors go to
                // CallbackUserListError, with the page UniqueID as context. The final true makes
                // the call asynchronous.
                string myCall = this.Page.ClientScript.GetCallbackEventReference(
                                this,
                                "SelectedUsers",
                                "UpdateUserList",
                                string.Format("'{0}'", this.Page.UniqueID),
                                "CallbackUserListError",
                                true);

                // The script is registered once per page under the key PeopleCallBack, so with
                // several instances only the first one's client IDs end up in RunOk.
                if ((!Page.ClientScript.IsClientScriptBlockRegistered("PeopleCallBack")))
                {
                    string divName = upLevelDivID;
                    string textName = userPicker.FindControl("downlevelTextBox").ClientID;
                    // RunOk walks the direct children of the editor's up-level div and reads the
                    // key attribute of each child's first child. It encodes each key with encode64
                    // and joins them with ";", then sends "caller~label~key1;key2;". showPWait is
                    // wrapped in try, so an error from it does not stop the callback.
                    string script = @"
                    function RunOk(FromControl)
                    {        
                        var upLevelDiv = document.getElementById('" + divName + @"');
                        var Lookup = document.getElementById('" + LookupArea.ClientID + @"');  
                        var Picker = document.getElementById('" + textName + @"');
                        var userKeys = '';
                        for (var i = 0; i < upLevelDiv.childNodes.length; i++) 
                        {
                            if (upLevelDiv.childNodes[i].hasChildNodes())
                            {
                                userKeys = userKeys + encode64(upLevelDiv.childNodes[i].firstChild.attributes['key'].value) + ';';
                            }
                    }
                        try
                        {
                           showPWait('', null);
                        }
                        catch (ex)
                        { }               
    	
                        var SelectedUsers = FromControl + '~' + Lookup.value + '~' + userKeys;
                         " + myCall + @";                    
                    }";

                    Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "PeopleCallBack", script, true);
                }
            }
            base.OnPreRender(e);
        }
        /// <summary>
        /// The labels, multi-select and focus are set only on the first load. The button caption
        /// and description are reapplied on every request.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                LoadSecurityLabels();
                userPicker.MultiSelect = CanMultiSelect;
                userPicker.Focus();
            }

            btnStart.Text = Resources.GetAvailableResources().GetString("JSOK");
            isfUsersAdding.Description = PeoplePickerDescription;
        }

        #region Events
        public delegate void AddingUserHandler(object sender, PeoplePickerItems item);
        public event AddingUserHandler AddingUser;
        /// <summary>
        /// Does nothing when no handler is attached. Otherwise the host receives one item per
        /// entity, with unresolved ones as empty items.
        /// </summary>
        protected void Close_Me(object sender, EventArgs e)
        {
            if (AddingUser != null)
            {
                AddingUser(this, GetResolvedUser());
            }
        }

        /// <summary>
        /// Only resolved entities get their key as Name, the currently selected dropdown label, and
        /// the Email and PrincipalType entity data when present. Every other field stays an empty
        /// string.
        /// </summary>
        PeoplePickerItems GetResolvedUser()
        {

            PeoplePickerItems items = new PeoplePickerItems();
            foreach (PickerEntity curPicker in userPicker.ResolvedEntities)
            {
                string name = string.Empty;
                string email = string.Empty;
                string securitylabel = string.Empty;
                string type = string.Empty;
                if (curPicker.IsResolved)
                {
                    name = curPicker.Key;
                    securitylabel = LookupArea.SelectedValue;
                    if (curPicker.EntityData["Email"] != null)
                        email = curPicker.EntityData["Email"].ToString();

                    if (curPicker.EntityData["PrincipalType"] != null)
                        type = curPicker.EntityData["PrincipalType"].ToString();
                }
                items.Add(new PeoplePickerItem(name, email, securitylabel, type));
            }
            
            return items;
        }

        #endregion




        /// <summary>
        /// Removes the entries and the error text, but leaves ResolvedEntities untouched.
        /// </summary>
        public void Clear()
        {
            userPicker.Entities.Clear();
            userPicker.ErrorMessage = "";
        }

        /// <summary>
        /// Empties both entity collections but keeps any error text.
        /// </summary>
        public void RemoveEntities()
        {
            userPicker.ResolvedEntities.Clear();
            userPicker.Entities.Clear();
        }

        #region ICallbackEventHandler Members
        string ICallbackEventHandler.GetCallbackResult()
        {
            return _returnString;
        }

        /// <summary>
        /// Parses the "caller~label~keys" string built by RunOk. Each key is base64-decoded and
        /// validated, and a resolved key is returned as base64 of "label:key" followed by "|". For
        /// example, caller X, label L and one resolvable key dom\jo give "X~" plus
        /// base64("L:dom\jo") and "|". With two parts or fewer, only "X~" comes back.
        /// </summary>
        void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
        {
            string allowedusers = string.Empty;
            List<string> data = SharepointManager.ToList(eventArgument,'~', StringSplitOptions.RemoveEmptyEntries);
            if (data.Count > 2)
            {
                List<string> users = SharepointManager.ToList(data[2], ';', StringSplitOptions.RemoveEmptyEntries);
                string securitylabel = data[1];

                foreach (string userKey in users)
                {
                    string validatedUser = string.Empty;
                    string email = string.Empty;
                    string type = string.Empty;
                    string displayText = string.Empty;
                    PickerEntity userEntity = new PickerEntity();
                    userEntity.Key = SourceCode.SharePoint.Base64.DecodeBase64ToString(userKey);
                    // Goes through the K2PeoplePicker override. It also resolves the everyone
                    // keyword and appends the resolved description to SelectedUsers.
                    userEntity = userPicker.ValidateEntity(userEntity);

                    if (userEntity.IsResolved)
                    {
                        string olTask = securitylabel + ":" + userEntity.Key;
                        // Encoded again, so the label and account travel back to the browser as
                        // one opaque token.
                        olTask = SourceCode.SharePoint.Base64.EncodeStringToBase64(olTask);
                        allowedusers = allowedusers + olTask + @"|";
                    }
                }
            }
            _returnString = data[0] + "~" + allowedusers;
        }

        #endregion
    }
}
