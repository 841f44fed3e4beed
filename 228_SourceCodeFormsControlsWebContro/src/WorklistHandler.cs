/*
 * Serves worklist AJAX requests by reading a call name and shared parameters, mostly from the
 * posted form, and dispatching them to a new InternalWorklistService. Depending on the call, it
 * writes the worklist as XML, the out-of-office status as JSON, or no body for item actions. When
 * the query string has method=get, the serial and action come from the query string and the
 * request always runs as execute. Exceptions from any branch are caught and written to the
 * response through ExceptionHandler.BuildError. The response is then marked non-cacheable whether
 * the call worked or failed.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack
{
    using System;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Web;
    using System.Xml.Serialization;
    using System.Web.Script.Serialization;
    using System.Text;
    using SourceCode.Forms.Controls.Web.ControlPack.Common;
    using SourceCode.Forms.Controls.Web.SDK.Attributes;
    using SourceCode.Forms.Controls.Web.ControlPack.Service;

    /// <summary>
    /// IsReusable returns true, so one instance may serve many requests; ProcessRequest keeps
    /// everything in locals and creates its own service, so no state is shared between calls.
    /// </summary>
    [ClientAjaxHandler("Worklist.sdk")]
    class WorklistHandler : IHttpHandler
    {
        /// <summary>
        ///   When implemented in a derived class, gets a value indicating whether another request can use the <see cref="T:System.Web.IHttpHandler"/> instance.
        /// </summary>
        ///   
        /// <value>
        ///   true if the <see cref="T:System.Web.IHttpHandler"/> instance is reusable; otherwise, false.
        /// </value>
        public bool IsReusable { get { return true; } }

        /// <summary>
        ///   When implemented in a derived class, enables processing of HTTP Web requests by a custom HttpHandler that implements the interface.
        /// </summary>
        /// <param name="context">
        ///   An <see cref="T:System.Web.HttpContext"/> object that provides references to the intrinsic server objects (for example, <see cref="T:System.Web.HttpRequest"/>, <see cref="T:System.Web.HttpResponse"/>, and <see cref="T:System.Web.HttpServerUtility"/>) used to service HTTP requests.
        /// </param>
        public void ProcessRequest(HttpContext context)
        {
            // Grab the call
            string method = context.Request.QueryString["method"];
            // Every shared value is read from the posted form, and a key that is missing comes
            // back as null; each call uses only some of these values.
            NameValueCollection pars = context.Request.Form;
            string call = pars["call"];

            // Grab some shared values
            string filter = pars["filter"];
            string serial;
            serial = pars["serial"];
            string user = pars["user"];
            string duration = pars["duration"];
            string action = pars["action"];
            string sharedUser = pars["sharedUser"];
            string managedUser = pars["managedUser"];

            // Check where the data is in the QueryString
            if (method == "get")
            {
                // For GET-style requests the posted call and action are replaced, but sharedUser
                // and managedUser are still read from the form.
                serial = context.Request.QueryString["serial"];
                call = "execute";
                action = context.Request.QueryString["action"];
            }

            // Create the service
            InternalWorklistService service = new InternalWorklistService();
            WorklistItemCollection collection = null;

            try
            {
                // A null or unknown call falls through to the default branch, which returns the
                // plain unfiltered worklist.
                switch (call)
                {
                    //*****************************************************
                    // New version call
                    //*****************************************************
                    case "GetWorklist":
                        // Check if we also needs the delegates info
                        if (serial != null)
                        {
                            // The delegated-user lookup only happens when a serial is posted;
                            // without one, the branch just serializes the loaded collection.
                            try
                            {
                                Workflow.Client.Destinations destinations = null;

                                // A posted filter is deserialized and its date filters are
                                // processed before the filtered query runs.
                                if (filter == null)
                                    collection = service.OpenWorklist();
                                else
                                {
                                    Service.Filter.Criteria criteria = Service.Filter.Criteria.Deserialize(filter);
                                    criteria.Filters = ProcessDateFilters.Process(criteria.Filters);
                                    collection = service.OpenWorklistFiltered(criteria);
                                }

                                // Unfortunately these values isn't returned currently, so we need to grab the item again.
                                using (Workflow.Client.Connection connection = service.GetWorkflowClient())
                                {
                                    // The status is read before the item is opened, and Release is
                                    // called only when that earlier status was Available; an item
                                    // already held before this lookup is left as it was.
                                    WorklistStatus status = service.GetWorklistStatus(serial);
                                    Workflow.Client.WorklistItem item = connection.OpenWorklistItem(serial);
                                    destinations = item.DelegatedUsers;

                                    if (status == WorklistStatus.Available)
                                        item.Release();
                                }

                                if (destinations != null)
                                {
                                    // The delegated users are attached to the collection entry
                                    // whose serial number matches the posted serial.
                                    collection.Where(item => item.SerialNumber == serial).FirstOrDefault().DelegatedUsers = DestinationCollection.FromApi(destinations);
                                }
                            }
                            catch (UnauthorizedAccessException)
                            {
                                // Access errors are rethrown unchanged, and other errors are
                                // wrapped by Helpers.CreateFailure; both then reach the outer
                                // catch that writes the error.
                                throw;
                            }
                            catch (Exception ex)
                            {
                                throw Helpers.CreateFailure(ex);
                            }
                        }

                        // The collection is written as XML whether or not the delegate details
                        // were added.
                        XmlSerializer serializer = new XmlSerializer(typeof(WorklistItemCollection));
                        context.Response.ContentType = "application/xml";
                        serializer.Serialize(context.Response.Output, collection);
                        break;

                    case "OOF":
                        // The criteria start out empty and are replaced with the converted filter
                        // when one is posted, so the platform and owner settings below are always
                        // added on top.
                        Workflow.Client.WorklistCriteria criteria2 = new Workflow.Client.WorklistCriteria();

                        if (filter != null)
                        {
                            Service.Filter.Criteria criteria = Service.Filter.Criteria.Deserialize(filter);
                            criteria.Filters = ProcessDateFilters.Process(criteria.Filters);
                            criteria2 = criteria.ToApi();
                        }

                        // to get webform onlyitem, add filterfield example
                        criteria2.Platform = @"ASP";


                        // These two owner filters are joined with Or, so items owned by the
                        // current user and items owned by others are both returned.
                        criteria2.AddFilterField(Workflow.Client.WCLogical.Or, Workflow.Client.WCField.WorklistItemOwner, @"Me", Workflow.Client.WCCompare.Equal, Workflow.Client.WCWorklistItemOwner.Me);
                        criteria2.AddFilterField(Workflow.Client.WCLogical.Or, Workflow.Client.WCField.WorklistItemOwner, @"Other", Workflow.Client.WCCompare.Equal, Workflow.Client.WCWorklistItemOwner.Other);

                        collection = service.OpenWorklist(criteria2);

                        XmlSerializer serializer2 = new XmlSerializer(typeof(WorklistItemCollection));
                        context.Response.ContentType = "application/xml";
                        serializer2.Serialize(context.Response.Output, collection);
                        break;

                    case "GetOOF":
                        // Returns the out-of-office status for the posted user as JSON, built in a
                        // StringBuilder and written to the output in one piece.
                        WorklistUserStatus status2 = service.GetOOFStatus(user);

                        JavaScriptSerializer jss = new JavaScriptSerializer(); ;
                        context.Response.ContentType = "application/json";
                        var stringBuilder = new StringBuilder();
                        jss.Serialize(status2, stringBuilder);
                        context.Response.Output.Write(stringBuilder.ToString());
                        break;

                    case "release":
                        // The item actions below write no body on success; release and sleep also
                        // pass the shared and managed user, while redirect and delegate pass only
                        // the target user.
                        service.ReleaseWorklistItem(serial, sharedUser, managedUser);                        
                        break;

                    case "redirect":
                        service.RedirectWorklistItem(serial, user);
                        break;

                    case "sleep":
                        service.SleepWorklistItem(serial, sharedUser, managedUser, duration);
                        break;

                    case "delegate":
                        service.DelegateWorklistItem(serial, user);
                        break;

                    case "execute":
                        // The action name is URL-decoded before it is executed; on the GET path it
                        // is the raw query-string value.
                        service.ExecuteActionBySerial(serial, HttpUtility.UrlDecode(action), false, sharedUser, managedUser);
                        break;

                    //*****************************************************
                    // First version call (Default)
                    //*****************************************************
                    default:
                        // An unauthenticated caller gets a 401 status with no body instead of a
                        // worklist.
                        if (context.User.Identity.IsAuthenticated)
                        {
                            collection = service.OpenWorklist();

                            XmlSerializer serializer1 = new XmlSerializer(typeof(WorklistItemCollection));
                            context.Response.ContentType = "application/xml";
                            serializer1.Serialize(context.Response.Output, collection);
                        }
                        else
                        {
                            context.Response.StatusCode = 401;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // The error text is written to the body without changing the status code, and it
                // comes after any output that was written before the failure.
                context.Response.Write(ExceptionHandler.BuildError(ex, null));
            }


            // Prevent caching
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            // The cache headers are set after the body on every path, including after an error.
            context.Response.Cache.SetNoStore();
            context.Response.Cache.SetRevalidation(HttpCacheRevalidation.AllCaches);
        }
    }
}
