/*
 * Sets up the custom or notification event landing page. It reads the event type from the query
 * string and sends users with no session user, or without permission, to the error page. It then
 * picks the heading text and help button action for that type. Permission checks and labelling run
 * only on the first request, not on postbacks, and any failure there is logged rather than shown.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Data.SmartObjectsClient;
using System.Security.Principal;
using SourceCode.EventBus.Management.Criteria;
using SourceCode.Categories.Client;
using SourceCode.WorkSpace.Web.Xslt;
using System.Xml.Xsl;
using SourceCode.Workflow.Client;
using SourceCode.WorkSpace.Web.Helpers;


public partial class EventBus_CustomEventLandingPage : System.Web.UI.Page
{
    #region Properties/Vars
    private string _eventtype;
    /// <summary>
    /// Type "1" selects custom events, and "2" or "3" selects notification events. "3" is the
    /// default both when the setter gets null and when the stored value is empty. For example, a
    /// missing eventtype value arrives as null and is stored as "3", while "eventtype=" arrives as
    /// "" and is read back as "3".
    /// </summary>
    public string EventType 
    { 
        get 
        {
            if (_eventtype == "")
                return "3";
            else
                return _eventtype; 
        }
        set 
        {
            if (value == null)
                _eventtype = "3";
            else
                _eventtype = value; 
        } 
    }
    #endregion

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            EventType = Request.QueryString["eventtype"];
        }
        catch (Exception) { EventType = "3"; }

        if (!this.Page.IsPostBack)
        {
            SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework af = new SourceCode.WorkSpace.Web.ApplicationFramework.ApplicationFramework();

            if (Session["_globalUser"] == null)
            {
                Response.Redirect("../Error.aspx", true);
            }

            try
            {
                //Authenticate rights
                try
                {
                    // Permission is checked on the page address including the event type, so
                    // rights can differ per type. If this check throws, the catch repeats it
                    // against the bare page address.
                    if (!af.ActionVerifyPermissions(Session["_globalUser"].ToString(), "", "../EventBus/CustomEventLandingPage.aspx?eventtype=" + EventType))
                    {
                        Response.Redirect("../Error.aspx", true);
                    }
                }
                catch (Exception)
                {
                    if (!af.ActionVerifyPermissions(Session["_globalUser"].ToString(), "", "../EventBus/CustomEventLandingPage.aspx"))
                    {
                        Response.Redirect("../Error.aspx", true);
                    }
                }

                //Labels
                switch (EventType)
                {
                    case "1":
                        this.tdEventBusTopCenter.InnerText = this.GetGlobalResourceObject("EventBus", "AllCustomEventTab").ToString();
                        Help_Button.Attributes.Add("onclick", "ShowK2Help('36000');");
                        break;
                    case "2":
                    case "3":
                        this.tdEventBusTopCenter.InnerText = this.GetGlobalResourceObject("EventBus", "AllNotificationEventTab").ToString();
                        Help_Button.Attributes.Add("onclick", "ShowK2Help('36001');");
                        break;
                }
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.Application, "Event Landing", "Verify Permissions", ex.Message, Logging.LogType.Error);
            }
            finally
            {
                // kill the user functions object
                af = null;
            }

        }

    }
}
