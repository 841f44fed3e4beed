/*
 * Serves the wizard page that creates or edits an event bus event. The event type comes from the
 * query string, and a missing value or a failure reading it gives "3". On the first request only,
 * an edit looks up the stored type of the event over an event bus connection. The signed-in user's
 * permission is then checked against a landing-page URL, with a redirect to the error page on
 * failure. Query values are also copied into text boxes for client script. On every request the
 * page registers client scripts and passes a four-step XML description, chosen by event type, to
 * the step-tree control.
 */
#region Imports

using System;
using System.Web;
using System.Web.UI;

using SourceCode.WorkSpace.Web;
using SourceCode.WorkSpace.Web.xoml;
using SourceCode.Workflow.Design;
using System.Xml;
using System.Xml.Xsl;
using SourceCode.WorkSpace.Web.ApplicationFramework;
using SourceCode.EventBus.Utils;
using System.Security.Principal;
using System.Text;

#endregion

/// <summary>
/// The Event Bus "Create Event" wizard.
/// </summary>
public partial class EventBus_EventBus_Wizard : BaseForm
{
    /// <summary>
    /// The type of event that is needing to be created.
    /// </summary>
    private string _EventType = "";

    /// <summary>
    /// Gets or sets the event type.
    /// </summary>
    /// <value>The event type.</value>
    public string EventType
    {
        // An unset or empty backing field reads as "3", so an empty value picks the notification
        // steps and the resource key "WizardMainHeader3".
        get { if (_EventType == "") { return "3"; } else { return _EventType; } }
        // Null, as from a missing query key, becomes "3". Any other string is kept as it is,
        // including an unknown one, and still feeds the permission URL and the header resource
        // key.
        set { if (value == null) _EventType = "3"; else _EventType = value; }
    }

    #region Page Event Handling

    /// <summary>
    /// Prevents the page from being cached in the browser.
    /// </summary>
    protected override void OnPreInit(EventArgs e)
    {
        //  Prevent page from caching in browser.
        Response.CacheControl = "no-cache";
        Response.AddHeader("Pragma", "no-cache");
        Response.Expires = -1;
    }

    /// <summary>
    /// Handles the Load event of the Page control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // 88895: Redefined the script block
            TransformResourceToJSVar("Generic");
            // A missing "eventtype" key gives null, which the setter stores as "3".
            EventType = Request.QueryString["eventtype"];
        }
        catch (Exception)
        {
            // If the transform throws, the query read above is skipped, so the type is set to the
            // default here.
            EventType = "3";
        }

        // The permission check and the text box setup run only on the first GET. Postbacks skip
        // them.
        if (!this.Page.IsPostBack)
        {
            // For an edit request the permission check uses the type stored on the server.
            // int.Parse throws if "id" is missing or not numeric. getEventType is not reached
            // in that case and no catch surrounds this call.
            if (Request.QueryString["request"] == "edit")
                EventType = getEventType(int.Parse(Request.QueryString["id"])).ToString();

            ApplicationFramework AF = new ApplicationFramework();
            try
            {
                try
                {
                    // If the first check throws, for example when the session user is missing, the
                    // inner catch repeats it against the landing page URL without a query string.
                    try
                    {
                        // check if worker referring from custom event landing page, this is applicable for all event types.
                        if (!AF.ActionVerifyPermissions(Session["_globalUser"].ToString(), "", "../EventBus/CustomEventLandingPage.aspx?eventtype=" + EventType))
                            Response.Redirect("../Error.aspx", true);
                    }
                    catch (Exception)
                    {
                        // To be kept for backward compatibility in case of workers trying to edit handwritten events having premitted URL as eventlandingpage.
                        if (!AF.ActionVerifyPermissions(Session["_globalUser"].ToString(), "", "../EventBus/CustomEventLandingPage.aspx"))
                            Response.Redirect("../Error.aspx", true);
                    }
                }
                catch (Exception Ex)
                {
                    // Response.Redirect with true ends the request by throwing
                    // ThreadAbortException, which is raised again after each catch. It therefore
                    // arrives here, is logged, and is not redirected a second time.
                    Logging.WriteToLog(Logging.CategoryType.Application, "Event Landing", "Verify Permissions", Ex.Message, Logging.LogType.Error);
                    if (!(Ex is System.Threading.ThreadAbortException))
                        Response.Redirect("../Error.aspx", true);
                }
            }
            finally
            {
                AF = null;
            }

            // For an edit such as "request=edit&id=12", "edit" and "12" are placed where the
            // client wizard script can read them.
            if (Request.QueryString["request"] == "edit")
            {
                txtRequest.Text = Request.QueryString["request"];
                txtID.Text = Request.QueryString["id"];
                txtSelectCatID.Text = Request.QueryString["selectCatid"];
                txtTreeType.Text = Request.QueryString["treeType"];
            }
            else
            {
                //case when trying to create new event
                //explicitly setting selected catid=0, becaususe model js for event create worke don selectcat id=0
                txtSelectCatID.Text = "0";
                // New events always start with category 0 in the "privateTree" tree.
                txtTreeType.Text = "privateTree";
            }

        }

        // 88895: Redefined the resources in the transform
        TransformResourceToJSVar("Generic");

        ClientScriptManager cs = this.Page.ClientScript;
        // Each include gets the file version as a query value, so browsers fetch a fresh copy when
        // that version changes. The unique keys make each script render only once.
        cs.RegisterClientScriptInclude("Generic", "../Script/Generic.js?v=" + Common.FileVersion);

        cs.RegisterClientScriptInclude("PageAJAX", "../Script/PageAJAX.js?v=" + Common.FileVersion);
        cs.RegisterClientScriptInclude("CategoryTree", "../Script/CategoryTree.js?v=" + Common.FileVersion);
        cs.RegisterClientScriptInclude("TreeDragging", "../Script/TreeDragging.js?v=" + Common.FileVersion);
        cs.RegisterClientScriptInclude("BinderHashTable", "../Script/BinderHashTable.js?v=" + Common.FileVersion);
        cs.RegisterClientScriptInclude("WizardButton", "../Script/WizardButton.js?v=" + Common.FileVersion);
        cs.RegisterClientScriptInclude("base64enc", "../Script/base64enc.js?v=" + Common.FileVersion);
        cs.RegisterClientScriptInclude("EventBus_Wizard", "jscript/EventBus_Wizard.js?v=" + Common.FileVersion);
        cs.RegisterClientScriptInclude("ObjectBrowserTree", "jscript/ObjectBrowserTree.js?v=" + Common.FileVersion);
        cs.RegisterClientScriptInclude("ReportFormat", "../Script/ReportFormat.js?v=" + Common.FileVersion);
        cs.RegisterClientScriptInclude("EventDesignerToolbar", "jscript/EventDesignerToolbar.js?v=" + Common.FileVersion);

        // Runs on every request, postbacks included, after EventType has its final value.
        LoadStepWizard();
    }

    /// <summary>
    /// Returns the stored type ID of the event with the given ID. It returns 3 when the event is
    /// not found or any step fails, so the caller always gets a usable type.
    /// </summary>
    private int getEventType(int EventId)
    {
        StringBuilder sb = new StringBuilder();
        WindowsImpersonationContext ctx = null;
        SourceCode.EventBus.ClientAPI.EventAuthoring _customEventAuthoring = null;
        try
        {
            // Any setting other than "Forms", an absent one included, impersonates the caller. If
            // the identity is not a WindowsIdentity, the cast throws and the outer catch returns
            // 3.
            if (System.Web.Configuration.WebConfigurationManager.AppSettings["authenticationMode"] != "Forms")
            {
                WindowsIdentity _windowsIdentity = (WindowsIdentity)HttpContext.Current.User.Identity;
                ctx = _windowsIdentity.Impersonate();
            }

            _customEventAuthoring = new SourceCode.EventBus.ClientAPI.EventAuthoring();
            _customEventAuthoring.CreateConnection();
            // A missing or non-numeric port setting makes uint.Parse throw, which also ends in 3.
            _customEventAuthoring.Connection.Open(ConnectionClass.GetConnectionString(System.Configuration.ConfigurationManager.AppSettings["EventBusServer"], uint.Parse(System.Configuration.ConfigurationManager.AppSettings["EventBusServerPort"])));

            SourceCode.EventBus.Authoring.CustomEvent _eventObj = null;

            // A failed lookup counts as not found, so the connection below is still closed
            // normally.
            try
            {
                _eventObj = _customEventAuthoring.GetCustomEventWithMappings(EventId);
            }
            catch (Exception)
            {
                _eventObj = null;
            }

            // Close is skipped if an earlier step throws. The finally block still disposes the API
            // object.
            _customEventAuthoring.Connection.Close();

            if (_eventObj != null)
            {
                // Page_Load turns this number into a string for the switch in LoadStepWizard.
                return (int)_eventObj.EventTypeID;
            }
            else
            {
                return 3;
            }
        }
        catch
        {
            return 3;
        }
        finally
        {
            // Impersonation is reverted on every path, including the early returns, before the API
            // object is disposed.
            if (ctx != null)
                ctx.Undo();
            ConnectionClass.DisposeOfBaseApi(_customEventAuthoring);
        }
    }

    private void LoadStepWizard()
    {
        string wizardXml = "";

        // Only "1" gets the assembly step. "2", "3" and any other value all get the notification
        // step list.
        switch (EventType)
        {
            case "1":
                wizardXml = BuildCustomEventXML();
                break;
            case "2":
                wizardXml = BuildNotificationEventXML();
                break;
            case "3":
                wizardXml = BuildNotificationEventXML();
                break;
            default:
                wizardXml = BuildNotificationEventXML();
                break;
        }

        StepTree1.PathOfImages = "../Images/StepTree";
        StepTree1.PathOfCornerImages = "../Images/";
        StepTree1.PathOfWizardJs = "../Script";
        // The header key joins a fixed prefix with the type, for example "WizardMainHeader1" for
        // type 1.
        StepTree1.HeaderText = this.GetGlobalResourceObject("EventBus", "WizardMainHeader" + EventType).ToString();
        // The XML is assigned after the image, script and header settings the control uses to
        // render it.
        StepTree1.Xml = wizardXml;
    }

    private string BuildNotificationEventXML()
    {
        string xmlString = "";
        xmlString = "<xml>";
        // Each node is one wizard step. id and n give its order, helpid its help page, and
        // controlname the client panel it shows. The same header resource serves as both the
        // attribute and the node text.
        xmlString += "<node id=\"Page1\" n=\"1\" helpid=\"36002\" onclick=\"stepClick(this)\" controlname=\"InfoWizard\" wizardheader=\"" + this.GetGlobalResourceObject("EventBus", "WizardHeadEventDetail").ToString() + "\" wizardinfotext=\"" + this.GetGlobalResourceObject("EventBus", "WizardInfoEventDetail").ToString() + "\" wizardfunction=\"\">" + this.GetGlobalResourceObject("EventBus", "WizardHeadEventDetail").ToString() + "</node>";
        xmlString += "<node id=\"Page2\" n=\"2\" helpid=\"36003\" onclick=\"stepClick(this)\" controlname=\"SourceWizard\" wizardheader=\"" + this.GetGlobalResourceObject("EventBus", "WizardHeadDatasource").ToString() + "\" wizardinfotext=\"" + this.GetGlobalResourceObject("EventBus", "WizardInfoDatasource").ToString() + "\" wizardfunction=\"\">" + this.GetGlobalResourceObject("EventBus", "WizardHeadDatasource").ToString() + "</node>";
        // The third step is the only place where the two builders differ. Here it shows the
        // notification panel with help id 36004.
        xmlString += "<node id=\"Page3\" n=\"3\" helpid=\"36004\" onclick=\"stepClick(this)\" controlname=\"NotificationWizard\" wizardheader=\"" + this.GetGlobalResourceObject("EventBus", "WizardHeadNotification").ToString() + "\" wizardinfotext=\"" + this.GetGlobalResourceObject("EventBus", "WizardInfoNotification").ToString() + "\" wizardfunction=\"\">" + this.GetGlobalResourceObject("EventBus", "WizardHeadNotification").ToString() + "</node>";
        xmlString += "<node id=\"Page4\" n=\"4\" helpid=\"36005\" onclick=\"stepClick(this)\" controlname=\"FinalWizard\" wizardheader=\"" + this.GetGlobalResourceObject("EventBus", "WizardHeadFinish").ToString() + "\" wizardinfotext=\"" + this.GetGlobalResourceObject("EventBus", "WizardInfoFinish").ToString() + "\" wizardfunction=\"\">" + this.GetGlobalResourceObject("EventBus", "WizardHeadFinish").ToString() + "</node>";
        xmlString = xmlString + "</xml>";

        return xmlString;
    }

    private string BuildCustomEventXML()
    {
        string xmlString = "";
        xmlString = "<xml>";
        xmlString += "<node id=\"Page1\" n=\"1\" helpid=\"36002\" onclick=\"stepClick(this)\" controlname=\"InfoWizard\" wizardheader=\"" + this.GetGlobalResourceObject("EventBus", "WizardHeadEventDetail").ToString() + "\" wizardinfotext=\"" + this.GetGlobalResourceObject("EventBus", "WizardInfoEventDetail").ToString() + "\" wizardfunction=\"\">" + this.GetGlobalResourceObject("EventBus", "WizardHeadEventDetail").ToString() + "</node>";
        xmlString += "<node id=\"Page2\" n=\"2\" helpid=\"36003\" onclick=\"stepClick(this)\" controlname=\"SourceWizard\" wizardheader=\"" + this.GetGlobalResourceObject("EventBus", "WizardHeadDatasource").ToString() + "\" wizardinfotext=\"" + this.GetGlobalResourceObject("EventBus", "WizardInfoDatasource").ToString() + "\" wizardfunction=\"\">" + this.GetGlobalResourceObject("EventBus", "WizardHeadDatasource").ToString() + "</node>";
        // In place of the notification step, custom events get the assembly step with help id
        // 36006. Steps 1, 2 and 4 match the notification builder.
        xmlString += "<node id=\"Page3\" n=\"3\" helpid=\"36006\" onclick=\"stepClick(this)\" controlname=\"AssemblyWizard\" wizardheader=\"" + this.GetGlobalResourceObject("EventBus", "WizardHeadAssembly").ToString() + "\" wizardinfotext=\"" + this.GetGlobalResourceObject("EventBus", "WizardInfoAssembly").ToString() + "\" wizardfunction=\"\">" + this.GetGlobalResourceObject("EventBus", "WizardHeadAssembly").ToString() + "</node>";
        xmlString += "<node id=\"Page4\" n=\"4\" helpid=\"36005\" onclick=\"stepClick(this)\" controlname=\"FinalWizard\" wizardheader=\"" + this.GetGlobalResourceObject("EventBus", "WizardHeadFinish").ToString() + "\" wizardinfotext=\"" + this.GetGlobalResourceObject("EventBus", "WizardInfoFinish").ToString() + "\" wizardfunction=\"\">" + this.GetGlobalResourceObject("EventBus", "WizardHeadFinish").ToString() + "</node>";
        xmlString = xmlString + "</xml>";

        return xmlString;
    }

    #endregion
}
