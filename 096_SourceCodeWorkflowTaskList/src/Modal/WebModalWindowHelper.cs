/*
 * Makes an ASP.NET page act as the content of a modal window and hands data back to the window
 * that opened it. On a first GET that carries __LoadIFrame, Page_Init replaces the response with a
 * small shell page. That shell copies the dialog arguments into a form and posts it to the same
 * URL inside an iframe, and the next request reads the posted Properties and SerializedSettings.
 * When CloseForm is set, OnPreRender writes OutputData and CausePostBack into hidden fields, plus
 * a script that puts them in the dialog's return value and closes it on load. SaveViewState and
 * LoadViewState carry these values across postbacks, and InjectScript can also emit localized
 * strings as JavaScript variables.
 */
using System;
using System.Drawing;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Security;
using System.Text;
using System.Xml;
using System.ComponentModel;

namespace SourceCode.Workflow.TaskList.Modal{
	/// <summary>
	/// Designer metadata: CloseForm is the default property in the property grid, the toolbox
	/// inserts an empty server tag, and the toolbox icon is loaded from an embedded bitmap
	/// resource.
	/// </summary>
	[DefaultProperty("CloseForm"),
		ToolboxData("<{0}:WebModalWindowHelper runat=\"server\"></{0}:WebModalWindowHelper>"),
		ToolboxBitmap(typeof(SourceCode.Workflow.TaskList.Modal.WebModalWindowHelper), "Toolbox.WebModalWindowHelper.bmp")]

	public class WebModalWindowHelper :  System.Web.UI.WebControls.WebControl{
		
		
		
		/// <summary>
		/// Backing field for Properties, created on first read so that callers and LoadViewState
		/// never get null from the getter.
		/// </summary>
		private ModalProperties _properties;

		/// <summary>
		/// With InnerDefaultProperty persistence the collection is written as inner content of the
		/// control's tag rather than as an attribute. Content serialization makes the designer save
		/// the items themselves.
		/// </summary>
		[Bindable(true),
		Browsable(true),
		Category("Window"),
		Description("Collection of Property(string Key, string Value) objects sent to Modal Window."),
		PersistenceMode(System.Web.UI.PersistenceMode.InnerDefaultProperty),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
		public ModalProperties Properties{
			get{
				if(_properties == null){
					_properties = new ModalProperties();
				}
				return _properties;
			}
		}
      
	    
      
      /// <summary>
      /// Opaque string that comes from the opener's dialog arguments through the
      /// __SerializedSettings form field and is then kept in view state. Nothing in this class
      /// parses it.
      /// </summary>
      private string _serializedSettings;
      
      public string SerializedSettings
      {
        get
        {
          return _serializedSettings;
        }
        set
        {
          _serializedSettings = value;
        }	  
      }
		
	    
	    


		/// <summary>
		/// Text handed back to the opener when the window closes. It is only rendered while
		/// CloseForm is true.
		/// </summary>
		private string _outputData;
			
		[Bindable(true),
		Browsable(true),
		Category("Window"),
		DefaultValue(""),
		Description("Data Returned to anchor from the window")]
		public string OutputData{
			get{
				return _outputData;
			}
			set{
				_outputData = value;
			}
		}

		/// <summary>
		/// Defaults to true. It is rendered through bool.ToString as "True" or "False", and that is
		/// the text the client script copies into returnValue.CausePostBack.
		/// </summary>
		private bool _causePostBack = true;
		
		[Bindable(true),
		Browsable(true),
		Category("Window"),
		DefaultValue(""),
		Description("Should the main window postback when the modal window closes?")]
		public bool CausePostBack{
			get{
				return _causePostBack;
			}
			set{
				_causePostBack = value;
			}
		}
		
		private bool _showVersion;

		[Bindable(true),
		Browsable(true),
		Category("Window"),
		DefaultValue(false),
		Description("Show the assembly version in the designer?")]
		public bool ShowVersion{
			get{
				return _showVersion;
			}
			set{
				_showVersion = value;
			}
		}

		/// <summary>
		/// Drives OnPreRender: when true, the close script and the return fields are rendered. It
		/// is not saved in view state, so it is false on every request until code sets it, and it
		/// must be set before OnPreRender runs.
		/// </summary>
		private bool _closeForm;

		[Bindable(true),
		Browsable(true),
		Category("Window"),
		DefaultValue(""),
		Description("If true, modal window will close at appropriate time.")]
		public bool CloseForm{
			get{
				return _closeForm;
			}
			set{
				_closeForm = value;
			}
		}

	/// <summary>
	/// Packs state into a fixed five-slot array. LoadViewState reads the same slots by position, so
	/// adding or reordering entries means changing both methods together. ShowVersion, CloseForm
	/// and AddVariables are not included.
	/// </summary>
	protected override object SaveViewState()
	{
	    return new object[]
	    {
	        base.SaveViewState(),
	        Properties.Xml,
	        OutputData,
	        CausePostBack,
	        SerializedSettings
	    };
	}

	protected override void LoadViewState(object SavedState)
	{
	    // A null state, as when nothing was saved, leaves every value as it is.
	    if (SavedState != null)
	    {
	        // Slots are 0 base state, 1 Properties XML, 2 OutputData, 3 CausePostBack, 4
	        // SerializedSettings, matching the order in SaveViewState.
	        object[] temp = (object[])SavedState;
	        // Each slot is restored only when it is non-null, so a null OutputData or
	        // SerializedSettings that was saved earlier leaves the current value untouched.
	        if (temp[0] != null)
	        {
	            base.LoadViewState(temp[0]);
	        }
	        if (temp[1] != null)
	        {
	            // Goes through the Properties getter, which creates the collection if needed
	            // before its XML is assigned.
	            Properties.Xml = (string)temp[1];
	        }
	        if (temp[2] != null)
	        {
	            OutputData = (string)temp[2];
	        }
	        if (temp[3] != null)
	        {
	            CausePostBack = (bool)temp[3];
	        }
	        if (temp[4] != null)
	        {
	            SerializedSettings = (string)temp[4];
	        }
	    }
	}

	/// <summary>
	/// Hooks Page_Init to the page's Init event. The page raises its own Init after its child
	/// controls' Init, so the handler still runs in this request, before view state is loaded.
	/// </summary>
	protected override void OnInit(EventArgs e)
	{
	    base.OnInit(e);
	    this.Page.Init += new EventHandler(Page_Init);
	}

	protected void Page_Init(object sender, EventArgs e)
	{
	    //We only want to do those requests if the source was not the window calling this.  To check, make sure that this is not an IFrame load, postback or callback.
	    if (!this.Page.IsPostBack && !this.Page.IsCallback)
	    {
	        //This is flag directing that the IFrame needs to be loaded.
	        if (this.Page.Request.QueryString["__LoadIFrame"] != null)
	        {
	            string scrolling;
	            // Only the exact value "True" turns scrolling on. A missing parameter or any other
	            // text, including "true", gives "no" for the iframe's scrolling attribute.
	            if (this.Page.Request.QueryString["__Scrolling"] != null && this.Page.Request.QueryString["__Scrolling"] == "True")
	            {
	                scrolling = "yes";
	            }
	            else
	            {
	                scrolling = "no";
	            }

	            // RawUrl is the requested path together with its query string.
	            string url = Page.Request.RawUrl.ToString();
	            int index = url.IndexOf("__LoadIFrame");
	            // Cuts the URL just before the separator that precedes __LoadIFrame, dropping the
	            // flag and every parameter after it. Example:
	            // "/Tasks.aspx?id=5&__LoadIFrame=1&__Scrolling=True" has the flag at index 17, and
	            // Substring(0, 16) gives "/Tasks.aspx?id=5". Parameters placed before the flag
	            // survive; those after it do not.
	            url = url.Substring(0, index - 1);
	            // Clears anything already buffered so the response holds only the shell page. That
	            // shell sets window.parent.returnValue to an empty string as the default result
	            // and copies Properties, SerializedSettings and Title from window.dialogArguments.
	            // On load it submits its hidden form to the trimmed URL, targeting its full-size
	            // iframe.
	            this.Page.Response.Clear();
	            //Load in IFrame.
	            this.Page.Response.Write(_SP12_iFrameHtml.Replace("ScrollingParam",scrolling).Replace("ActionParam", HttpUtility.HtmlAttributeEncode(url)));
	            // Response.End stops the request here, so the page's own markup is never rendered
	            // for this request. The browser then loads the shell, which posts back to the
	            // trimmed URL.
	            this.Page.Response.End();
	            return;
	        }
	        //Get back any data that was there and put it into the Properties.
	        Properties.Xml = HttpUtility.UrlDecode(this.Page.Request.Form["__Properties"]);
            // The shell's form carries no view state fields, so ASP.NET does not treat that post
            // as a postback and it reaches this branch. Both values are URL-decoded before use. A
            // plain first GET without these form fields passes null to both setters.
            SerializedSettings = HttpUtility.UrlDecode(this.Page.Request.Form["__SerializedSettings"]);
	    }
	}

		/// <summary>
		/// Runs late in the page lifecycle, so event handlers have already had the chance to set
		/// CloseForm and OutputData.
		/// </summary>
		protected override void OnPreRender(EventArgs e) {
			base.OnPreRender (e);

			if(CloseForm)
			{
				// Named hidden inputs that the close script reads through document.all when the
				// window loads.
				this.Page.ClientScript.RegisterHiddenField ("__WebModalData_ForHelper", OutputData);
				this.Page.ClientScript.RegisterHiddenField ("__CausePostBack_ForHelper", CausePostBack.ToString());

				// A second copy is emitted as raw inputs with ids __WebModalData and
				// __CausePostBack, guarded by a check on the __WebModalData key. OutputData is
				// attribute-encoded so quotes in it cannot break the markup.
				if(!this.Page.ClientScript.IsClientScriptBlockRegistered("__WebModalData"))
				{
					this.Page.ClientScript.RegisterClientScriptBlock(this.Page.GetType(), "__WebModalData", String.Format("<input type=\"hidden\" id=\"__WebModalData\" value=\"{0}\"/>",HttpUtility.HtmlAttributeEncode(OutputData)));
					// CausePostBack needs no encoding because bool.ToString only yields True or
					// False.
					this.Page.ClientScript.RegisterClientScriptBlock(this.Page.GetType(), "__CausePostBack", String.Format("<input type=\"hidden\" id=\"__CausePostBack\" value=\"{0}\"/>",CausePostBack.ToString()));
				}

				// The close script from _SP12_javascript is wrapped in its own script tag and
				// registered under the HandleClose key after the same kind of check.
				if(!this.Page.ClientScript.IsClientScriptBlockRegistered("HandleClose"))
				{
					this.Page.ClientScript.RegisterClientScriptBlock(this.Page.GetType(), "HandleClose", String.Format(" <script language=\"javascript\">{0}</script>", _SP12_javascript));
				}
			}

			// Independent of CloseForm: the localized script variables are added whenever
			// AddVariables is true.
			if(AddVariables)
				InjectScript();
		}

		/// <summary>
		/// Set by the hosting page. It is not kept in view state, so it is false unless set on each
		/// request.
		/// </summary>
		private bool _addVars;

		public bool AddVariables{
			get{return _addVars;}
			set{_addVars = value;}
		}


		//Adds vars when they are requested. 
		private void InjectScript()
		{
			// Each entry becomes a JavaScript global declared with a single-quoted literal.
			// JavaScriptStringEncode escapes quotes and backslashes, so resource text cannot end
			// the literal early.
			StringBuilder objScript = new StringBuilder();
			ClientScriptManager objCsm = this.Page.ClientScript;
			// Variable names mostly match their resource keys, but they differ here (lblSearch)
			// and for the three JStitle variables, which read keys without the JS prefix.
			objScript.Append(String.Format("var JSSearch='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("lblSearch"))));
			objScript.Append(String.Format("var JSSelectionAction='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSelectionAction"))));
			objScript.Append(String.Format("var JSPerformAction='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformAction"))));
			objScript.Append(String.Format("var JSPerformAction2='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformAction2"))));
			objScript.Append(String.Format("var JSOK='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOK"))));
			objScript.Append(String.Format("var JSCancel='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSCancel"))));
			objScript.Append(String.Format("var JSClose='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSClose"))));
			objScript.Append(String.Format("var JSPerformActionHeading='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformActionHeading"))));
			objScript.Append(String.Format("var JSPerformActionRedirectHeading='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformActionRedirectHeading"))));
			objScript.Append(String.Format("var JSPerformActionSleepHeading='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformActionSleepHeading"))));
			objScript.Append(String.Format("var JSPerformActionReleaseHeading='{0}';",
				HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformActionReleaseHeading"))));
			objScript.Append(String.Format("var JSNoDataAvailable='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSNoDataAvailable"))));
			objScript.Append(String.Format("var JSPerformRelease='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformRelease"))));
			objScript.Append(String.Format("var JSDataFields='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSDataFields"))));
			objScript.Append(String.Format("var JSConfirmation='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSConfirmation"))));
			objScript.Append(String.Format("var JSError='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSError"))));
			objScript.Append(String.Format("var JSInformation='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSInformation"))));
			objScript.Append(String.Format("var JSPerformActionDelegateHeading='{0}';",
				HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformActionDelegateHeading"))));
			objScript.Append(String.Format("var JSPerformDeleteItem='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformDeleteItem"))));
			objScript.Append(String.Format("var JSPerformDelegateDelete='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSPerformDelegateDelete"))));
			objScript.Append(String.Format("var JSSelectDelegate='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSelectDelegate"))));
            objScript.Append(String.Format("var JSSelectDelegationUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSelectDelegationUser"))));
			objScript.Append(String.Format("var JSSelectDelegationUserHeading='{0}';",
				HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSelectDelegationUserHeading"))));
			objScript.Append(String.Format("var JSDelegate='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSDelegate"))));
			objScript.Append(String.Format("var JSType='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSType"))));
			objScript.Append(String.Format("var JSConfiguration='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSConfiguration"))));
			objScript.Append(String.Format("var JSOOOConfiguration='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOConfiguration"))));
			objScript.Append(String.Format("var JSOOOCreateExceptionRule='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOCreateExceptionRule"))));
			objScript.Append(String.Format("var JStitleOutOfOfficeUsersManagement='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("titleOutOfOfficeUsersManagement"))));
			objScript.Append(String.Format("var JStitleOutOfOfficeFwdAllUsers='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("titleOutOfOfficeFwdAllUsers"))));
			objScript.Append(String.Format("var JStitleOutOfOfficeExceptionUsers='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("titleOutOfOfficeExceptionUsers"))));
			objScript.Append(String.Format("var JSBack='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSBack"))));
			objScript.Append(String.Format("var JSNext='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSNext"))));
			objScript.Append(String.Format("var JSFinish='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSFinish"))));
			objScript.Append(String.Format("var JSWarning='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSWarning"))));
			objScript.Append(String.Format("var JSSpecifyDate='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSpecifyDate"))));
			objScript.Append(String.Format("var JSFilterCriteria='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSFilterCriteria"))));
			objScript.Append(String.Format("var JSFilterCriteriaItem='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSFilterCriteriaItem"))));
			objScript.Append(String.Format("var JSRedirectUnsuccessful='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSRedirectUnsuccessful"))));
			objScript.Append(String.Format("var JSSelectUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSelectUser"))));
			objScript.Append(String.Format("var JSUsernotfound='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSUsernotfound"))));
			objScript.Append(String.Format("var JSAddUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSAddUser"))));
			objScript.Append(String.Format("var JSSelectUserAdd='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSelectUserAdd"))));
			objScript.Append(String.Format("var JSRemoveUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSRemoveUser"))));
			objScript.Append(String.Format("var JSSelectUserRemove='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSSelectUserRemove"))));
			objScript.Append(String.Format("var JSFilterExists='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSFilterExists"))));
			objScript.Append(String.Format("var JSOOOValidateUsersAlreadyInExceptionRule='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateUsersAlreadyInExceptionRule"))));
			objScript.Append(String.Format("var JSOOOValidateUsersAlreadyInForwardAll='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateUsersAlreadyInForwardAll"))));
			objScript.Append(String.Format("var JSOOOValidateDeleteForwardAll='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateDeleteForwardAll"))));
			objScript.Append(String.Format("var JSOOOValidateDeleteException='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateDeleteException"))));
			objScript.Append(String.Format("var JSOOOValidateEditException='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateEditException"))));
			objScript.Append(String.Format("var JSOOOValidateWorkTypeName='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateWorkTypeName"))));
			objScript.Append(String.Format("var JSOOOValidateWorkTypeNameSpaces='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateWorkTypeNameSpaces"))));
			objScript.Append(String.Format("var JSOOOValidateWorkTypeNameExistsBegin='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateWorkTypeNameExistsBegin"))));
			objScript.Append(String.Format("var JSOOOValidateWorkTypeNameExistsEnd='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateWorkTypeNameExistsEnd"))));
			objScript.Append(String.Format("var JSOOOValidateActivitySelected='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateActivitySelected"))));
			objScript.Append(String.Format("var JSOOOValidateWorkItemAlreadyUsed='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateWorkItemAlreadyUsed"))));
			objScript.Append(String.Format("var JSOOOValidateDestinationUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateDestinationUser"))));
			objScript.Append(String.Format("var JSOOOErrorTreeLoad='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOErrorTreeLoad"))));
			objScript.Append(String.Format("var JSOOOValidateStartDateGTEndDate='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateStartDateGTEndDate"))));
			objScript.Append(String.Format("var JSOOOValidateEndDateSTCurrentDate='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateEndDateSTCurrentDate"))));
			objScript.Append(String.Format("var JSOOOValidateAtLeastOneDestinationUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateAtLeastOneDestinationUser"))));
			objScript.Append(String.Format("var JSOOOValidateAttemptToShareToSelf='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOValidateAttemptToShareToSelf"))));
			objScript.Append(String.Format("var JSConfirmDelegateToOutOfOfficeUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSConfirmDelegateToOutOfOfficeUser"))));
			objScript.Append(String.Format("var JSOOOOnlyExceptionRulesAndInOffice='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOOnlyExceptionRulesAndInOffice"))));
			objScript.Append(String.Format("var JSOOOConfirmDeleteExceptionUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOConfirmDeleteExceptionUser"))));
			objScript.Append(String.Format("var JSOOOConfirmDeleteForwardAllUser='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOConfirmDeleteForwardAllUser"))));
			objScript.Append(String.Format("var JSOOOConfirmDeleteException='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOConfirmDeleteException"))));
			objScript.Append(String.Format("var JSOOOEditExceptionRule='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOEditExceptionRule"))));
			objScript.Append(String.Format("var JSOOOWorkTypeName='{0}';", HttpUtility.JavaScriptStringEncode(Resources.GetAvailableResources().GetString("JSOOOWorkTypeName"))));
	
			// The whole block is registered with addScriptTags set to true, so the registration
			// supplies the surrounding script tags itself.
			if (!objCsm.IsClientScriptBlockRegistered("TasklistResources"))
			{
				objCsm.RegisterClientScriptBlock(this.GetType(),"TasklistResources",objScript.ToString(),true);
			}
			// Runs on every call whatever the registration check above decided, passing the page
			// reached through the parent control.
			Resources.TransformResourceToJSVar(this.Parent.Page);
		}

		/// <summary>
		/// Close script for a host that exposes a modalDialog object on the top window or two
		/// frames up. If both are found, the parent.parent check runs second and wins. It passes a
		/// returnValue object through set_returnValue, and on load fills CausePostBack and
		/// WebModalData from the hidden fields and calls close.
		/// </summary>
		private string _SP14_javascript = "\r\n" +
                    "                    var returnValue = new Object;\t\t\t\t\t\r\n" +
                    "                    var mDialog = null;\r\n" +
				    "\t\t\t\t    \r\n" +
                    "                    // For the case where worklist not whithin IFrame\r\n" +
                    "                    if (window != null && window.top != null &&\r\n" +
                    "                        window.top.modalDialog != null)\r\n" +
                    "                        mDialog = window.top.modalDialog;\r\n" +
                    "\r\n" +
                    "                    // For the case where worklist whithin IFrame\r\n" +
                    "                    if(parent != null && parent.parent != null && \r\n" +
                    "                        parent.parent.modalDialog != null)\r\n" +
                    "                        mDialog = parent.parent.modalDialog;\r\n" +
                    "\r\n" +
                    "                    if(mDialog != null)\r\n" +
                    "                        mDialog.set_returnValue(returnValue);      \r\n" +
                    "\r\n" +
					"\t\t\t\t\tfunction windowOnLoad()\r\n" +
					"\t\t\t\t\t{\r\n" +
                    "                        if(mDialog == null || returnValue == null)\r\n" +
                    "                            return;\r\n" +
                    "\r\n" +
					"\t\t\t\t\t\treturnValue.CausePostBack = document.all(\"__CausePostBack_ForHelper\").value;\r\n" +
					"\t\t\t\t\t\treturnValue.WebModalData = document.all(\"__WebModalData_ForHelper\").value;                 \r\n" +
					"\t\t\t\t\t\t\r\n" +
                    "                        mDialog.close();\r\n" +
					"\t\t\t\t\t}\r\n" +
					"\t\t\t\t\twindow.onload = windowOnLoad; ";

		 /// <summary>
		 /// Close script registered by OnPreRender. It attaches a returnValue object to
		 /// window.parent as soon as the script runs. On window load it copies both hidden field
		 /// values into that object as strings and closes window.parent, the shell page that hosts
		 /// the iframe.
		 /// </summary>
		 private static string _SP12_javascript= "\r\n" +
											"\t\t\t\t\tvar returnValue = new Object;\r\n" +
											"\t\t\t\t\twindow.parent.returnValue = returnValue;\r\n\r\n" +
											"\t\t\t\t\tfunction windowOnLoad()\r\n" +
											"\t\t\t\t\t{\r\n" +
											"\t\t\t\t\t\treturnValue.CausePostBack = document.all(\"__CausePostBack_ForHelper\").value;\r\n" +
											"\t\t\t\t\t\treturnValue.WebModalData = document.all(\"__WebModalData_ForHelper\").value;\r\n" + 
											"                 \r\n" +
											"\t\t\t\t\t\twindow.parent.close();\r\n" +
											"\t\t\t\t\t}\r\n" +
											"\t\t\t\t\twindow.onload = windowOnLoad;";
        



		 //Add a static variable to hold the HTML/Javascript strings

		 private static string _SP12_iFrameHtml = "\r\n" +
			"\t\t\t<html>\r\n" +
			"\t\t\t\t<head>\r\n" +
			"\t\t\t\t\t<title></title>\r\n" +
			"\t\t\t\t\t<script language=\"javascript\">\r\n" +
			"\t\t\t\t\t\tfunction body_onload()\r\n" +
			"\t\t\t\t\t\t{\r\n" +
			"\t\t\t\t\t\t\twindow.parent.returnValue = \"\";\r\n" +
			"\t\t\t\t\t\t\tdocument.WebModalForm.__Properties.value = window.dialogArguments.Properties;\r\n" +
            "                            document.WebModalForm.__SerializedSettings.value = window.dialogArguments.SerializedSettings;\r\n" +
			"\t\t\t\t\t\t\tdocument.WebModalForm.submit();\r\n" +
			"\t\t\t\t\t\t}\r\n" +
			"\t\t\t\t\t</script>\r\n" +
			"\t\t\t\t\t<script>\r\n" +
			"\t\t\t\t\t\twindow.document.title = window.dialogArguments.Title;\r\n" +
			"\t\t\t\t\t</script>\r\n" +
			"\t\t\t\t</head>\r\n" +
			"\t\t\t\t<body style=\"margin: 0px\" onload=\"body_onload();\">\r\n" +
			"\t\t\t\t\t<form action=\"ActionParam\" target=\"WebModalIFrame\" method=\"post\" id=\"WebModalForm\" name=\"WebModalForm\" >\r\n" +
			"\t\t\t\t\t\t<input type=\"hidden\" id=\"__Properties\" name=\"__Properties\" >\r\n" +
            "                        <input type=\"hidden\" id=\"__SerializedSettings\" name=\"__SerializedSettings\" >\r\n" +
			"\t\t\t\t\t</form>\r\n" +
			"\t\t\t\t\t<iframe scrolling=\"ScrollingParam\" id=\"WebModalIFrame\" name=\"WebModalIFrame\" style=\"margin: 0px;width:100%;height:100%\" frameborder=\"no\"></iframe>\r\n" +
            "\t\t\t\t</body>\r\n" +
			              "\t\t\t</html>";

       /// <summary>
       /// Shell variant for a host that exposes window.parent.modalDialog. It clears the result
       /// with set_returnValue, reads the arguments from get_args instead of dialogArguments, and
       /// sets the title after submitting. It uses the same ScrollingParam and ActionParam
       /// placeholders as the shell Page_Init fills in.
       /// </summary>
       private static string _SP14_iFrameHtml = "\r\n" +
			"\t\t\t<html>\r\n" +
			"\t\t\t\t<head>\r\n" +
			"\t\t\t\t\t<title></title>\r\n" +
			"\t\t\t\t\t<script language=\"javascript\">\r\n" +
			"\t\t\t\t\t\tfunction body_onload()\r\n" +
			"\t\t\t\t\t\t{\r\n" +
			"\t\t\t\t\t\t\t\r\n" +
            "                            window.parent.modalDialog.set_returnValue(\"\");\r\n" +
            "                            var objArgs = window.parent.modalDialog.get_args();\r\n" +
			"\t\t\t\t\t\t\t\r\n" +
            "                            document.WebModalForm.__Properties.value = objArgs.Properties;                            \r\n" +
            "                            document.WebModalForm.__SerializedSettings.value = objArgs.SerializedSettings;\r\n" +
			"\t\t\t\t\t\t\tdocument.WebModalForm.submit();\r\n" +
            "\r\n" +
            "                            window.document.title = objArgs.Title;\r\n" +
			"\t\t\t\t\t\t}\t\t\t\t\t\t\r\n" +
            "                        \r\n" +
			"\t\t\t\t\t</script>\r\n" +
			"\t\t\t\t</head>\r\n" +
			"\t\t\t\t<body style=\"margin: 0px\" onload=\"body_onload();\">\r\n" +
			"\t\t\t\t\t<form action=\"ActionParam\" target=\"WebModalIFrame\" method=\"post\" id=\"WebModalForm\" name=\"WebModalForm\" >\r\n" +
			"\t\t\t\t\t\t<input type=\"hidden\" id=\"__Properties\" name=\"__Properties\" >\r\n" +
            "                        <input type=\"hidden\" id=\"__SerializedSettings\" name=\"__SerializedSettings\" >\r\n" +
			"\t\t\t\t\t</form>\r\n" +
			"\t\t\t\t\t<iframe scrolling=\"ScrollingParam\" id=\"WebModalIFrame\" name=\"WebModalIFrame\" style=\"margin: 0px;width:100%;height:100%\" frameborder=\"no\"></iframe>\r\n" +
            "\t\t\t\t</body>\r\n" +
			              "\t\t\t</html>";


	}
}
