/*
 * Serves the asynchronous requests of the event landing page and writes a plain-text reply. A
 * Request value of All lists the events under a category. It collects their identifiers from the
 * category server, fetches the events from the event bus and renders them through an XSLT
 * transform. deleteCustomEvent removes an event and its category data and echoes the row index.
 * Every path sets resultJavascript, which the finally block writes out; errors become a delimited
 * exception string.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Xml;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Data.SmartObjectsClient;
using System.Security.Principal;
using SourceCode.EventBus.Management.Criteria;
using SourceCode.Categories.Client;
using SourceCode.WorkSpace.Web.Xslt;
using System.Xml.Xsl;
using System.IO;
using SourceCode.Workflow.Client;
using System.Text;
using System.Web.Configuration;
using SourceCode.WorkSpace.Web.Helpers;

public partial class EventBus_CustomEventLandingPage_Ajax : System.Web.UI.Page
{
    #region Private Vars
    private string resultJavascript = ""; // all actions set this value to the output returned to the client
    #endregion

    #region Page Load
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // An empty post gives an empty reply, since resultJavascript stays empty.
            if (Request.Form.Count > 0)
            {
                String Request1 = Request.Form["Request"];
                string type = Request.Form["Type"];
                string sortColumn = Request.Form["SortColumn"];
                string sortOrder = Request.Form["SortOrder"];
                // Category is parsed for every request type. A missing or non-numeric value
                // throws, and the catch below packs the exception into the reply.
                int category = int.Parse(Request.Form["Category"]);

                switch (Request1)
                {
                    case "All":
                        string filter = Request.Form["EventType"];
                        // Notification types 2 and 3 are queried together as the list "2,3". Any
                        // other filter value matches no case and leaves the reply empty.
                        switch (filter)
                        {
                            case "1"://All Custom Events
                                resultJavascript = getCustomEvents(filter, "EventList", category, type, sortColumn, sortOrder);
                                break;
                            case "2":
                            case "3":
                                resultJavascript = getCustomEvents("2,3", "EventList", category, type, sortColumn, sortOrder);
                                break;
                        }
                        break;
                    case "deleteCustomEvent":
                        int i = int.Parse(Request.Form["id"]);

                        // The event is deleted on the event bus first and its category data
                        // afterwards. If the event deletion throws, the category data is kept.
                        resultJavascript = deleteCustomEvent(i);

                        this.DeleteCat(i.ToString());

                        // The reply becomes the encoded row index, a pipe, then "True". For
                        // example, row 4 gives "4|True", which pairs the result with the row it
                        // belongs to.
                        resultJavascript = HttpUtility.HtmlEncode(Request.Form["rowindex"]) + "|" + resultJavascript;
                        break;
                    default:
                        // An unknown request name is echoed encoded inside the exception message,
                        // which then reaches the client through packException.
                        throw new Exception("Parameter: Request ('" + HttpUtility.HtmlEncode(Request1) + "') is invalid.");
                }
            }


        }
        catch (System.Exception ex)
        {
            // Only the exception message reaches the client, in the format built by packException.
            resultJavascript = packException("System exception", "Runtime", ex.Message.ToString());
        }
        finally
        {
            Response.Write(resultJavascript);
        }
    }
    #endregion
    #region Get Methods
    /// <summary>
    /// Opens the event bus connection, impersonating the Windows user unless the application runs
    /// in Forms mode. It collects the identifiers of events under the category for the given tree
    /// type and asks the event bus for those events, filtered by type. The finally block undoes the
    /// impersonation and disposes the client even when a step throws. An empty result yields an
    /// empty string; otherwise the XML is transformed into the list markup.
    /// </summary>
    private string getCustomEvents(string filter, string EventList, int Category, string TreeType, string SortColumn, string SortOrder)
    {
        SourceCode.EventBus.ClientAPI.Client client = null;
        XmlDocument reportDoc = null;
        string result = "";
        WindowsImpersonationContext impersonatedUser = null;

        // Impersonating the user's credentials with authenticationMode: Windows,
        // else unauthorized exceptions are thrown
        try
        {
            client = new SourceCode.EventBus.ClientAPI.Client();
            //Connect to Event bus
            client.CreateConnection();
            string tempString;

            // The cast assumes the current identity is a WindowsIdentity whenever the setting is
            // anything other than Forms, including when the setting is missing.
            if (WebConfigurationManager.AppSettings["authenticationMode"] != "Forms")
            {
                IIdentity wi = HttpContext.Current.User.Identity;
                WindowsIdentity wii = (WindowsIdentity)wi;
                impersonatedUser = wii.Impersonate();
            }

            // The port setting must parse as an unsigned integer. A missing or invalid value
            // throws before the connection opens.
            client.Connection.Open(ConnectionClass.GetConnectionString(
                ConfigurationManager.AppSettings["EventBusServer"],
                uint.Parse(ConfigurationManager.AppSettings["EventBusServerPort"])));

            //Get Categories
            tempString = GetListOfCategories(Category, Session["_globalUser"].ToString(), TreeType);

            result = client.GetCustomEventsWithIDs(tempString, filter);
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
            if (impersonatedUser != null)
            {
                impersonatedUser.Undo();
            }
            ConnectionClass.DisposeOfBaseApi(client);
        }

        if (result != "")
        {
            reportDoc = new XmlDocument();
            reportDoc.LoadXml(result);

            return BuildReportsList(EventList, "string",
                "name", "desc",
                reportDoc);
        }
        return "";
    }
    #endregion
    #region Actions
    #region Build Method
    /// <summary>
    /// Packs the action, a fixed page number of 0, the localised column headings and the sort
    /// settings into XSLT parameters, and returns the transform output as a string.
    /// </summary>
    private string BuildReportsList(string Action, string Type,
        string SortColumn, string SortOrder,
        XmlDocument reportDoc)
    {
        string result = "";

        XsltArgumentList argsList = new XsltArgumentList();
        argsList.AddParam("ActionType", "", Action);
        argsList.AddParam("PageNumber", "", "0");
        argsList.AddParam("ColumnHead_Name", "", this.GetGlobalResourceObject("EventBus", "ColumnHead_Name"));
        argsList.AddParam("ColumnHead_Description", "", this.GetGlobalResourceObject("EventBus", "ColumnHead_Description"));
        argsList.AddParam("ColumnHead_Owner", "", this.GetGlobalResourceObject("EventBus", "ColumnHead_Owner"));
        argsList.AddParam("ColumnHead_CreateDate", "", this.GetGlobalResourceObject("EventBus", "ColumnHead_CreateDate"));
        argsList.AddParam("ColumnHead_ViewDate", "", this.GetGlobalResourceObject("EventBus", "ColumnHead_ViewDate"));
        argsList.AddParam("ColumnHead_Delete", "", this.GetGlobalResourceObject("EventBus", "ColumnHead_Delete"));
        argsList.AddParam("ColumnHead_Edit", "", this.GetGlobalResourceObject("EventBus", "ColumnHead_Edit"));
        argsList.AddParam("btnRun", "", this.GetGlobalResourceObject("EventBus", "btnRun"));

        argsList.AddParam("SortColumn", "", SortColumn);
        argsList.AddParam("SortOrder", "", SortOrder);

        result = WriteXslToString(reportDoc, argsList);

        return result;
    }
    #endregion
    #region Delete Methods
    /// <summary>
    /// Deletes the event with its mappings, using the same impersonation and connection pattern as
    /// getCustomEvents. Returns "True" when no exception occurred. Failures propagate to Page_Load,
    /// which packs them into the exception reply.
    /// </summary>
    private string deleteCustomEvent(int id)
    {
        SourceCode.EventBus.ClientAPI.EventAuthoring eventAuthoring = null;
        WindowsImpersonationContext impersonatedUser = null;

        try
        {
            eventAuthoring = new SourceCode.EventBus.ClientAPI.EventAuthoring();
            eventAuthoring.CreateConnection();

            if (WebConfigurationManager.AppSettings["authenticationMode"] != "Forms")
            {
                IIdentity wi = HttpContext.Current.User.Identity;
                WindowsIdentity wii = (WindowsIdentity)wi;
                impersonatedUser = wii.Impersonate();
            }

            eventAuthoring.Connection.Open(ConnectionClass.GetConnectionString(
                ConfigurationManager.AppSettings["EventBusServer"],
                uint.Parse(ConfigurationManager.AppSettings["EventBusServerPort"])
            ));

            eventAuthoring.DeleteCustomEventWithMappings(id);

            bool returnValue = true;
            return returnValue.ToString();
        }
        finally
        {
            if (impersonatedUser != null)
            {
                impersonatedUser.Undo();
            }
            ConnectionClass.DisposeOfBaseApi(eventAuthoring);
        }
    }
    #endregion



    #endregion

    #region Private Methods
    /// <summary>
    /// Loads the stylesheet from the compiled EventBus type and writes the transform result into a
    /// StringBuilder through a StringWriter. The flush puts all output in the builder before it is
    /// read.
    /// </summary>
    private static string WriteXslToString(XmlDocument xdoc, XsltArgumentList arguments)
    {
        StringBuilder output = new StringBuilder();

        XslCompiledTransform transform = new XslCompiledTransform();
        transform.Load(typeof(SourceCode.WorkSpace.Web.Xslt.EventBus));
        StringWriter sw = new StringWriter(output);

        transform.Transform(xdoc, arguments, sw);
        sw.Flush();
        return output.ToString();
    }
    /// <summary>
    /// Builds the error reply as a command marker followed by title, type and message, each
    /// preceded by "~|~". For example: "[pageexceptionthrown]~|~System
    /// exception~|~Runtime~|~message".
    /// </summary>
    private string packException(string exTitle, string exType, string exMessage)
    {
        string javascript = "";
        javascript = "[pageexceptionthrown]"; //command
        javascript = javascript + "~|~" + exTitle;
        javascript = javascript + "~|~" + exType;
        javascript = javascript + "~|~" + exMessage;
        return javascript;
    }
    #endregion

    /// <summary>
    /// Uses the given user's private category tree when Type is privateTree, and the event bus data
    /// tree otherwise. It takes the root category for identifier 0, or the category with that
    /// identifier, and returns the event identifiers built from it as a string. The connection is
    /// closed on success, and the server object is disposed in every case.
    /// </summary>
    public string GetListOfCategories(int CategoryId, string User, string Type)
    {
        XmlDocument xxD = new XmlDocument();
        CategoryServer category = null;

        try
        {
            category = new CategoryServer();
            category.CreateConnection();

            category.Connection.Open(ConnectionClass.GetConnectionString());

            CategoryManager catManager = null;

            if (Type == "privateTree")
            {
                catManager = category.GetCategoryManager(User, true);
            }
            else
            {
                catManager = category.GetCategoryManagerData(1, true, CategoryServer.dataType.eventBusData);
            }

            Category xList;

            if (CategoryId == 0)
            {
                xList = catManager.RootCategory;

            }
            else
            {
                xList = catManager.Categories.GetCategoryById(CategoryId);
            }

            if (CategoryId == 0)
            {
                xList = catManager.RootCategory;
            }
            else
            {
                xList = catManager.Categories.GetCategoryById(CategoryId);
            }

            String wList = EventBusUtils.BuildEventBusIds(xList);

            category.Connection.Close();

            return wList;
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(category);
        }
    }
    /// <summary>
    /// Removes the event bus category data stored under the given event identifier. The connection
    /// is closed on success, and the server object is always disposed.
    /// </summary>
    private void DeleteCat( string EventBusID)
    {
        CategoryServer category = null;
        try
        {
            category = new CategoryServer();
            category.CreateConnection();
            category.Connection.Open(ConnectionClass.GetConnectionString());

            category.DeleteCategoryData(EventBusID, CategoryServer.dataType.eventBusData);

            category.Connection.Close();
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(category);
        }
    }
}
