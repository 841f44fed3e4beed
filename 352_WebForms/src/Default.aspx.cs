/*
 * Builds the designer start page: it creates a framework object by reflection from configuration,
 * then calls that object's methods by name in a fixed order, each returning a string. The designer
 * data collected first is the input to validation, add-in collection and the access check. The
 * results go into hidden inputs the client reads. Error text in the collected data, or a non-empty
 * validation or access result, stops the load. RedirectOnError decides whether that becomes a
 * redirect to ErrorPage.aspx with the message in Session or a thrown exception. Service and site
 * URLs are built from the request URL and configuration.
 */
using System;
using System.Web.Security;
using SourceCode.Framework.BuildingBlocks.Security;
using System.Security.Principal;
using System.Security.Cryptography;
using SourceCode.Framework;
using System.Reflection;
using Resources;


/// <summary>
/// This class is used to define the default starting page for the WebDesigner
/// </summary>
public class Default : System.Web.UI.Page
{

    #region Global VAriables
    /// <summary>
    /// Framework object created by InvokeFramework; every helper below looks up a method on its
    /// runtime type by name and invokes it, so InvokeFramework must run before any of them.
    /// </summary>
    private object WDFramework;
    /// <summary>
    /// Result of CheckAccess; empty means the user passed, and any other text is treated as the
    /// error message.
    /// </summary>
    public string _ValidUser = "";
    /// <summary>
    /// Result of ValidateForm, with the same convention: an empty string means the form is valid.
    /// </summary>
    public string _Validate = "";
    public string _Initialize = "";
    /// <summary>
    /// Text from CollectDesignerData; it is the input to ValidateForm, CheckAccess,
    /// CollectDesignerAddins and GetContextData, so it must be filled first.
    /// </summary>
    public string _DesignerData = "";
    public string _ContextData = "";
    public string _DesignerPlugIns = "";
    public string _WelcomeScreen = "";
    public string CultureInfoType = "";
    public string currVersion = "";
    public string msg_Navigate = "";
    #endregion Global Variables

    #region Web Form Designer generated code

    protected System.Web.UI.HtmlControls.HtmlHead Head1;
    protected System.Web.UI.HtmlControls.HtmlForm frmWebDesigner;
    protected System.Web.UI.HtmlControls.HtmlInputHidden IsUserSearch;
    protected System.Web.UI.HtmlControls.HtmlGenericControl WizardDiv;
    // The frames are typed by HtmlIframe's base: Mono's System.Web has no HtmlIframe (its iframes are
    // HtmlGenericControl), and a field of a type it lacks stops the page class from loading.
    protected System.Web.UI.HtmlControls.HtmlContainerControl WizardDivFrame;
    protected System.Web.UI.HtmlControls.HtmlGenericControl WizardContextDiv;
    protected System.Web.UI.HtmlControls.HtmlContainerControl WizardContextDivFrame;
    protected System.Web.UI.HtmlControls.HtmlGenericControl GuideDiv;
    protected System.Web.UI.HtmlControls.HtmlContainerControl GuideDivFrame;
    protected System.Web.UI.HtmlControls.HtmlInputHidden EventData;
    protected System.Web.UI.HtmlControls.HtmlInputHidden MetaData;
    protected System.Web.UI.HtmlControls.HtmlInputHidden MailData;
    protected System.Web.UI.HtmlControls.HtmlInputHidden FileVersion;
    protected System.Web.UI.HtmlControls.HtmlInputHidden ServiceUrl;
    protected System.Web.UI.HtmlControls.HtmlInputHidden RootUrl;
    protected System.Web.UI.HtmlControls.HtmlInputHidden txtInputData;
    protected System.Web.UI.HtmlControls.HtmlInputHidden DesignerPlugIns;
    protected System.Web.UI.HtmlControls.HtmlInputHidden EventDataTest;
    protected System.Web.UI.HtmlControls.HtmlInputHidden UserName;
    protected System.Web.UI.HtmlControls.HtmlInputHidden SaveVersion;
    protected System.Web.UI.HtmlControls.HtmlGenericControl EventDragData;
	#endregion
  
	#region Methods

    protected void Page_Load(object sender, System.EventArgs e)
    {

        // Buffering keeps the headers unsent so the later Response.Redirect calls can still
        // replace the response; the expiry and no-cache settings make browsers request the page
        // again rather than reuse an earlier copy.
        Response.Buffer = true;
        Response.ExpiresAbsolute = DateTime.Now;
        Response.Expires = 0;
        Response.CacheControl = "no-cache";

        // Filled only in the catch block; a non-empty message after the try sends the browser to
        // the error page.
        string exceptionMessage="";
        string exceptionSource="";

		try
		{
            
            msg_Navigate = Resources.WebWorkflow.msg_Navigate;
            //Get Current Version
            System.Diagnostics.FileVersionInfo versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            // The executing assembly's file version reaches the client through the FileVersion
            // hidden input.
            currVersion = versionInfo.FileVersion;
            FileVersion.Value = currVersion;

            //Invoke the Work FLow Framework objects
            InvokeFramework();

            //Check if user is Authenticated
            if (this.Page.User.Identity.Name == null)
            {
                FormsAuthentication.RedirectToLoginPage();
            }
            else
            {
                UserName.Value = SourceCode.WebDesigner.WebForms.Common.GetLoggedInUserName(this.Page.User.Identity, Request.QueryString.ToString(), WDFramework);

                //Collect Environment Data only with logged in user
                CollectDesignerData();
                // CollectDesignerData already throws when its text contains "<Error>" exactly;
                // this lower-cased test also catches other casings such as "<ERROR>".
                if (_DesignerData.ToLower().Contains("<error>") == true)
                {
                    // At each failure point, when RedirectOnError is "true" the message goes into
                    // Session["ErrorMsg"] and the browser is sent to ErrorPage.aspx with a Source
                    // naming the failed step; otherwise the message is thrown.
                    if (System.Configuration.ConfigurationManager.AppSettings["RedirectOnError"].ToString().ToLower() == "true")
                    {
                        this.Session["ErrorMsg"] = _DesignerData;
                        Response.Redirect("ErrorPage.aspx?Source=Collect Environment Data");
                    }
                    else
                    {
                        throw(new Exception(_DesignerData));
                    }
                }

                txtInputData.Value = _DesignerData;

                //Validate designer form
                ValidateForm();
                // ValidateForm reports failure by returning text rather than by throwing, so any
                // non-empty result is an error.
                if (_Validate != "")
                {
                    if (System.Configuration.ConfigurationManager.AppSettings["RedirectOnError"].ToString().ToLower() == "true")
                    {
                        this.Session["ErrorMsg"] = _Validate;
                        Response.Redirect("ErrorPage.aspx?Source=Validate form");
                    }
                    else
                    {
                        throw(new Exception(_Validate));
                    }
                }


                //Collect Design Add Ins
                CollectDesignerAddins();
                DesignerPlugIns.Value = _DesignerPlugIns;

                //Check Access for the logged in User
                CheckAccess();
                if (_ValidUser != "")
                {
                    if (System.Configuration.ConfigurationManager.AppSettings["RedirectOnError"].ToString().ToLower() == "true")
                    {
                        this.Session["ErrorMsg"] = _ValidUser;
                        Response.Redirect("ErrorPage.aspx?Source=Check access");
                    }
                    else
                    {
                        throw (new Exception(_ValidUser));
                    }
                }

                //Providing Root path
                string urlPath ="";
		        urlPath=this.Page.Request.Url.ToString();
                int queryIndex = urlPath.IndexOf("?");
                if (queryIndex != -1)
                {
                    urlPath=urlPath.Substring(0,queryIndex);
                }
		        RootUrl.Value=urlPath; 
		        ServiceUrl.Value=urlPath.Replace(this.Page.Request.CurrentExecutionFilePath,"") + System.Configuration.ConfigurationManager.AppSettings["SilverlightService"].ToString();

                //Providing Site path
		        RootUrl.Value=RootUrl.Value.Replace(this.Page.Request.CurrentExecutionFilePath,System.Configuration.ConfigurationManager.AppSettings["SiteRoot"].ToString());
                //Save version setting in hidden input
                SaveVersion.Value = System.Configuration.ConfigurationManager.AppSettings["SaveVersion"].ToString();
		
            }
		}
		catch(Exception ex)
		{
            // Methods called through MethodInfo.Invoke wrap the framework's own exception in a
            // TargetInvocationException, so the inner exception carries the meaningful source and
            // message.
            if (ex.InnerException != null)
            {
                exceptionSource = ex.InnerException.Source.ToString();
                exceptionMessage = ex.InnerException.Message.ToString();
            }
            else
            {
                exceptionSource = ex.Source.ToString();
                exceptionMessage = ex.Message.ToString();
            }
			// Unless RedirectOnError is "true", the error is rethrown with the outer message only,
			// so the redirect below runs only in redirect mode.
			if (System.Configuration.ConfigurationManager.AppSettings["RedirectOnError"].ToString().ToLower() != "true")
			{
				throw (new Exception(ex.Message));
			}
		}
	if (exceptionMessage!="")
			{
                this.Session["ErrorMsg"] = exceptionMessage;
                Response.Redirect("ErrorPage.aspx?Source=" + exceptionSource);
			}

    }

    private void Page_Unload()
    { 
        WDFramework = null;
    }

    //Create a reference to Framework Desinger
    private void InvokeFramework()
    {

            // FrameworkAssembly may be a rooted file path or an assembly name; FrameworkClass is
            // the full type name, created with its parameterless constructor.
            WDFramework = ReflectionUtils.GetAssemblyTypeInstance(System.Configuration.ConfigurationManager.AppSettings["FrameworkAssembly"].ToString(),System.Configuration.ConfigurationManager.AppSettings["FrameworkClass"].ToString());
    }

    private void CheckAccess()
    {
        MethodInfo m=null;
        object[] param=null;

        // Passes the current identity and the designer data. The returned object is turned into a
        // string, and any "<Error>" inside it becomes an exception; other text is kept in
        // _ValidUser for Page_Load to judge.
        m=ReflectionUtils.GetMethodByType(WDFramework.GetType(),"CheckAccess");
        param = new object[2];
        param[0]=Convert.ChangeType(this.Page.User.Identity,this.Page.User.Identity.GetType());
        param[1]=Convert.ChangeType(_DesignerData,_DesignerData.GetType());
        object obj=m.Invoke(WDFramework,param).ToString();
        
        if (obj.ToString().IndexOf("<Error>")!=-1)
        {
            throw (new Exception(obj.ToString()));
        }

        _ValidUser=obj.ToString();

        obj=null;

    }

    private void CollectDesignerAddins()
    {
        MethodInfo m=null;
        object[] param=null;

        // Receives the page itself and the designer data; the returned plug-in text goes to the
        // DesignerPlugIns hidden input.
        m=ReflectionUtils.GetMethodByType(WDFramework.GetType(),"CollectDesignerAddins");
        param = new object[2];
        param[0]=Convert.ChangeType(this.Page,this.Page.GetType());
        param[1]=Convert.ChangeType(_DesignerData,_DesignerData.GetType());
        object obj=m.Invoke(WDFramework,param).ToString();
        
        if (obj.ToString().IndexOf("<Error>")!=-1)
        {
            throw(new Exception(obj.ToString()));
        }

        _DesignerPlugIns=obj.ToString();

        obj=null;

    }
	
	private void CollectDesignerData()
    {
        MethodInfo m=null;
        object[] param=null;

        // Takes only the page, so it can run before the other framework calls that need
        // _DesignerData.
        m=ReflectionUtils.GetMethodByType(WDFramework.GetType(),"CollectDesignerData");
        param = new object[1];
        param[0]=Convert.ChangeType(this.Page,this.Page.GetType());
        object obj=m.Invoke(WDFramework,param).ToString();
        
        if (obj.ToString().IndexOf("<Error>")!=-1)
        {
            throw (new Exception(obj.ToString()));
        }

        _DesignerData=obj.ToString();

        obj=null;

    }

    private void GetContextData()
    {
        MethodInfo m = null;
        object[] param = null;

        // Same call pattern, storing the framework's context text in _ContextData.
        m = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetContextData");
        param = new object[1];
        param[0] = Convert.ChangeType(_DesignerData, _DesignerData.GetType());
        object obj = m.Invoke(WDFramework, param).ToString();

        if (obj.ToString().IndexOf("<Error>") != -1)
        {
            throw (new Exception(obj.ToString()));
        }

        _ContextData = obj.ToString();

        obj = null;
    }

    private void GetWelcomeScreen()
    {
        MethodInfo m=null;
        object[] param=null;

        // Uses UserName.Value, which Page_Load fills from the logged-in identity, so that step
        // must have run first.
        m=ReflectionUtils.GetMethodByType(WDFramework.GetType(),"GetWelcomeScreen");
        param = new object[1];
        param[0]=Convert.ChangeType(UserName.Value,typeof(string));
        object obj=m.Invoke(WDFramework,param).ToString();
        
        if (obj.ToString().IndexOf("<Error>")!=-1)
        {
            throw (new Exception(obj.ToString()));
        }

        _WelcomeScreen=obj.ToString();

        obj=null;

    }

     private void SaveWelcomeScreen()
    {
        MethodInfo m=null;
        object[] param=null;

        // Unlike the other calls, the returned text is not checked for "<Error>" and is not
        // stored.
        m=ReflectionUtils.GetMethodByType(WDFramework.GetType(),"SaveWelcomeScreen");
        param = new object[1];
        param[0]=Convert.ChangeType(UserName.Value,typeof(string));
        object obj=m.Invoke(WDFramework,param).ToString();
    }

    private void ValidateForm()
    {
        MethodInfo m = null;
        object[] param = null;

        m = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "ValidateForm");
        param = new object[1];
        param[0] = Convert.ChangeType(_DesignerData, _DesignerData.GetType());
        object obj = m.Invoke(WDFramework, param).ToString();
        if (obj.ToString().IndexOf("<Error>") != -1)
        {
            throw (new Exception(obj.ToString()));
        }
        _Validate = obj.ToString();
        obj = null;
    }
	#endregion
}
