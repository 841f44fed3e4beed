/*
 * Serves the forms runtime's AJAX requests in two modes: a POST that names no "method" has its raw
 * body passed to FormRuntime.WorkXmlToApi and is answered as JSON, while any other request is
 * dispatched on a "method" form or query variable to view-setting persistence, mail sending,
 * culture and time zone lookups or environment field resolution, answered as XML or plain text.
 * BeginProcessRequest runs ProcessRequest on a thread-pool thread, carrying over the request's
 * culture, UI culture and HttpContext. EndProcessRequest finishes the call and turns a failure
 * into an XML error document. ProcessRequest wraps ProcessRequestInternal so that an exception
 * becomes a 500 response whose body comes from ExceptionHandler.BuildError.
 */
namespace SourceCode.Forms.Runtime
{
    using System;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Web;
    using SourceCode.Forms.AppFramework;
    using SourceCode.Forms.AppFramework.Runtime.EnvField;
    using SourceCode.Forms.Controls.Web.SDK;
    using SourceCode.Forms.Controls.Web.SDK.Attributes;
    using SourceCode.Forms.Utilities;

    [ValidateAntiXSRFToken]
    public class AJAXCall : IHttpHandler
    {
        #region IHttpAsyncHandler Members

        /// <summary>
        /// Queues the work and returns at once, before the request has been processed; the
        /// AsyncResult returned here is the one the worker completes and the one EndProcessRequest
        /// later receives.
        /// </summary>
        public IAsyncResult BeginProcessRequest(HttpContext context, AsyncCallback cb, object extraData)
        {
            // AsyncResult is given the callback and the context; EndProcessRequest reads the
            // context back through AsyncState, so the second argument has to stay the HttpContext.
            var result = new AsyncResult(cb, context);

            // save culture to pass between threads
            var culture = Thread.CurrentThread.CurrentCulture;
            var uiCulture = Thread.CurrentThread.CurrentUICulture;

            // The lambda closes over the captured culture, UI culture and context; without
            // restoring them, the pool thread keeps whatever culture it last had, which would
            // change number, date and resource formatting in the response.
            ThreadPool.QueueUserWorkItem(
                state =>
                {
                    try
                    {
                        // pass culture between threads
                        Thread.CurrentThread.CurrentCulture = culture;
                        Thread.CurrentThread.CurrentUICulture = uiCulture;

                        // set context for later calls in same thread
                        HttpContext.Current = context;

                        // ProcessRequest catches exceptions from the request work itself and
                        // writes an error response, so the catch below is reached only when
                        // setting up the thread or completing the result throws.
                        this.ProcessRequest(context);

                        result.Complete();
                    }
                    catch (Exception ex)
                    {
                        // The message is built with the invariant culture so its text does not
                        // depend on the culture just restored, and it records the request path to
                        // identify the failing call.
                        Logging.Instance.WriteToLog(
                            LoggingCategoryType.LastCall,
                            "AJAXCall",
                            "BeginProcessRequest",
                            string.Format(
                                CultureInfo.InvariantCulture,
                                "Error while Processing request: '{0}'. context.Request.Path: {1}",
                                ex.Message,
                                context.Request.Path),
                            LogType.Critical);
                        // Marks the result as failed and hands it the exception, so the failure is
                        // recorded on the result instead of being lost on the pool thread.
                        result.Complete(false, ex);
                    }
                });

            return result;
        }

        /// <summary>
        /// The cast assumes the IAsyncResult came from BeginProcessRequest; a result of any other
        /// type leaves asyncResult null.
        /// </summary>
        public void EndProcessRequest(IAsyncResult result)
        {
            var asyncResult = result as AsyncResult;
            var context = asyncResult.AsyncState as HttpContext;

            try
            {
                // If EndRequest throws, the response is reset and replaced by an XML error
                // document.
                asyncResult.EndRequest();
            }
            catch (Exception e)
            {
                // Clearing content and headers drops whatever was already written, so the client
                // receives only the error document, with caching turned off.
                context.Response.ClearContent();
                context.Response.ClearHeaders();
                context.Response.SetNoCaching();
                context.Response.ContentType = "text/xml";

                // error happened, forge a proper error response
                context.Response.Write(
                    ExceptionHandler.BuildError(e, null, LoggingCategoryType.LastCall, true, LogType.Critical));
            }
        }

        #endregion

        /// <summary>
        /// Runs ProcessRequestInternal and catches every exception it throws, so no exception
        /// leaves this method.
        /// </summary>
        public virtual void ProcessRequest(HttpContext context)
        {
            try
            {
                this.ProcessRequestInternal(context);
            }
            catch (Exception e)
            {
                // Partial output is discarded first so the error document is not appended to
                // half-written content.
                context.Response.ClearContent();
                context.Response.ClearHeaders();
                context.Response.SetNoCaching();
                context.Response.ContentType = "text/xml";
                context.Response.StatusCode = 500; // otherwise http code 200

                // error happened, forge a proper error response
                context.Response.Write(
                    ExceptionHandler.BuildError(e, null, LoggingCategoryType.LastCall, true, LogType.Critical));
            }
        }

        /// <summary>
        /// Chooses between the raw-payload mode and the named-method mode from the verb and the
        /// presence of "method", creating one FormRuntime for this call.
        /// </summary>
        public virtual void ProcessRequestInternal(HttpContext context)
        {
            FormRuntime runtime = new FormRuntime();

            HttpRequest request = context.Request;
            HttpResponse response = context.Response;
            // Keeps IIS from replacing this handler's own 500 responses with its custom error
            // pages, so the client gets the XML error body written below.
            response.TrySkipIisCustomErrors = true;

            // A POST with no "method" in either the query string or the form is treated as a raw
            // payload; a POST naming a method, and every GET, go to the dispatch branch.
            if (request.RequestType.Equals("POST") && string.IsNullOrEmpty(request.QueryString["method"])
 && string.IsNullOrEmpty(request.Form["method"]))
            {
                try
                {
                    Logging.Instance.WriteToLog(
                        LoggingCategoryType.LastCall,
                        nameof(FormRuntime),
                        "Page_Load",
                        () =>
                        {
                            // Reading the body leaves the stream at its end, so the next line
                            // rewinds it to 0; without that, WorkXmlToApi would read an empty
                            // stream.
                            string message = $"Package Received:{new StreamReader(request.InputStream).ReadToEnd()}";
                            request.InputStream.Position = 0;

                            return message;
                        },
                        LogType.Info);
                    // The response is buffered JSON with caching off, and WorkXmlToApi writes
                    // straight into the response output stream.
                    response.Buffer = true;
                    response.ContentType = "application/json";
                    response.SetNoCaching();
                    runtime.WorkXmlToApi(request.InputStream, response.OutputStream);
                }
                catch (Exception ex)
                {
                    // Only the content is cleared, not the headers, before the error is written as
                    // application/xml with status 500.
                    response.ClearContent();
                    response.StatusCode = 500;
                    response.ContentType = "application/xml";
                    response.Write(
                        ExceptionHandler.BuildError(ex, null, LoggingCategoryType.LastCall, true, LogType.Critical));
                }
            }
            else
            {
                // handle xml
                NameValueCollection requestVariables = null;
                // method holds the HTTP verb here and is overwritten below with the uppercased
                // method name.
                var method = request.HttpMethod;

                // Only POST and GET select a variable collection; any other verb leaves
                // requestVariables null, so the Count check throws inside the try and the catch
                // answers with status 500 and an error body.
                switch (method)
                {
                    case "POST":
                        requestVariables = request.Form;
                        break;
                    case "GET":
                        requestVariables = request.QueryString;
                        break;
                }

                // These defaults mean an empty collection, a missing method value or an unknown
                // method name give a 200 response with an empty body of type application/xml.
                string outputMessage = string.Empty;
                string outputType = "application/xml";
                try
                {
                    if (requestVariables.Count > 0)
                    {
                        string methodValue = requestVariables["method"];

                        if (!string.IsNullOrEmpty(methodValue))
                        {
                            // Uppercasing makes the method name case-insensitive, e.g.
                            // "getTimeZones" matches "GETTIMEZONES".
                            method = methodValue.ToUpperInvariant();

                            switch (method)
                            {
                                case "PERSISTVIEWFILTER":
                                    // persistedValues arrives URL-encoded; the decoded text is
                                    // both what is parsed and what is stored, and a missing key
                                    // makes ToString throw, which the outer catch turns into a 500
                                    // response.
                                    var definition = HttpUtility.UrlDecode(requestVariables["persistedValues"].ToString());

                                    System.Xml.XmlDocument xmlDoc = null;
                                    // Parse errors are swallowed here, so malformed XML leaves
                                    // xmlDoc null and the answer becomes false instead of an
                                    // error.
                                    try
                                    {
                                        xmlDoc = Xml.XmlExtensions.CreateXmlDocument(definition);
                                    }
                                    catch
                                    {
                                    }

                                    // Only a document whose root element is ViewFilterCriteria is
                                    // stored; SelectSingleNode on the document node matches the
                                    // root element by that name.
                                    if (xmlDoc?.SelectSingleNode("ViewFilterCriteria") != null)
                                    {
                                        // Stored under "RuntimeFilter" for the view; viewID has to
                                        // be a GUID string, otherwise the Guid constructor throws
                                        // a FormatException and the outer catch answers with 500.
                                        runtime.PersistUserSetting(
                                            Client.SettingType.View,
                                            new Guid(requestVariables["viewID"].ToString()),
                                            "RuntimeFilter",
                                            definition);
                                        outputMessage = "<value>true</value>";
                                    }
                                    else
                                    {
                                        outputMessage = "<value>false</value>";
                                    }

                                    break;

                                case "PERSISTVIEWPARAMETERS":
                                    // Unlike the filter, the decoded parameters are stored without
                                    // being parsed, under the "SOParameters" setting of the view.
                                    runtime.PersistUserSetting(
                                        Client.SettingType.View,
                                        new Guid(requestVariables["viewID"].ToString()),
                                        "SOParameters",
                                        HttpUtility.UrlDecode(requestVariables["persistedValues"].ToString()));
                                    outputMessage = "<true>value</true>";

                                    break;

                                case "SENDMAIL":
                                    // MailMessage is URL-decoded and logged before the send, then
                                    // decoded again for the call itself.
                                    Logging.Instance.WriteToLog(
                                        LoggingCategoryType.LastCall,
                                        nameof(FormRuntime),
                                        "Send Mail",
                                        HttpUtility.UrlDecode(requestVariables["MailMessage"].ToString()),
                                        LogType.Info);
                                    outputMessage = runtime.SendMail(
                                        HttpUtility.UrlDecode(requestVariables["MailMessage"].ToString()));
                                    // SendMail's result becomes the element name: "true" gives
                                    // "<true>value</true>", the only result (in any letter case)
                                    // that keeps status 200; any other result is still written but
                                    // with status 500.
                                    outputMessage = $"<{outputMessage}>value</{outputMessage}>";
                                    if (!outputMessage.Equals("<true>value</true>", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        context.Response.StatusCode = 500;
                                    }

                                    Logging.Instance.WriteToLog(
                                        LoggingCategoryType.LastCall,
                                        nameof(FormRuntime),
                                        "Send Mail Result",
                                        outputMessage,
                                        LogType.Info);
                                    break;

                                case "GETCULTURES":
                                case "GETDETAILCULTURES":
                                case "GETCULTURESLISTANDCURRENTCULTUREDETAILS":
                                case "GETCULTURESLISTANDCURRENTCULTUREDETAILSANDTIMEZONES":
                                    context.Response.ContentType = "application/xml";

                                    // filters stays null when filterIdentifiers is absent or
                                    // empty; otherwise it is split on commas without trimming,
                                    // e.g. "en-US,fr-FR" gives two entries.
                                    string[] filters = null;
                                    string queryFilter = requestVariables["filterIdentifiers"];
                                    string styleResultTypes = requestVariables["styleResultTypes"];

                                    if (!string.IsNullOrEmpty(queryFilter))
                                    {
                                        filters = queryFilter.Split(new[] { ',' });
                                    }

                                    var helper = new StyleHelper();
                                    methodValue = methodValue.ToUpperInvariant();

                                    // build the culture object to write to the page
                                    switch (methodValue)
                                    {
                                        case "GETCULTURES":
                                            // Starts from no flags and ORs in each comma-separated
                                            // name from styleResultTypes; Trim allows spaces after
                                            // commas, and Enum.Parse throws on an unknown or empty
                                            // name, which the outer catch turns into a 500
                                            // response.
                                            var resultTypes = (StyleResultTypes)0;
                                            var stylesList = styleResultTypes.Split(new[] { ',' });
                                            foreach (var style in stylesList)
                                            {
                                                resultTypes |= (StyleResultTypes)Enum.Parse(typeof(StyleResultTypes), style.Trim());
                                            }

                                            outputMessage = helper.GetCultures(resultTypes, filters.ToList<string>());
                                            break;

                                        case "GETDETAILCULTURES":
                                            outputMessage = helper.GetDetailCultures(filters.ToList<string>());
                                            break;
                                        case "GETCULTURESLISTANDCURRENTCULTUREDETAILS":
                                            // The two combined list methods take no filter or
                                            // style input from the request.
                                            outputMessage = helper.GetCulturesListAndCurrentCultureDetails();
                                            break;
                                        case "GETCULTURESLISTANDCURRENTCULTUREDETAILSANDTIMEZONES":
                                            outputMessage = helper.GetCulturesAndTimeZoneInfo();
                                            break;
                                    }

                                    break;

                                case "GETTIMEZONES":
                                    context.Response.ContentType = "application/xml";
                                    var id = requestVariables["id"];
                                    // With no id the filter stays null; with an id, zones match by
                                    // Id ignoring letter case, e.g. id "utc" matches a zone whose
                                    // Id is "UTC".
                                    Func<TimeZoneInfo, bool> zoneFilter = null;
                                    if (!string.IsNullOrEmpty(id))
                                    {
                                        zoneFilter = zone => zone.Id.ToUpperInvariant() == id.ToUpperInvariant();
                                    }

                                    var timeZoneXml = new StyleHelper().GetTimezones(zoneFilter);
                                    // Serialized on one line without indentation and without
                                    // repeated namespace declarations.
                                    outputMessage = timeZoneXml.ToString(System.Xml.Linq.SaveOptions.DisableFormatting | System.Xml.Linq.SaveOptions.OmitDuplicateNamespaces);
                                    break;

                                case "GETENVIRONMENTFIELDVALUE":
                                    // FieldId is URL-decoded, and the resolved value is logged
                                    // after the lookup alongside the requested id.
                                    string fieldid = HttpUtility.UrlDecode(requestVariables["FieldId"].ToString());
                                    Logging.Instance.WriteToLog(
                                        LoggingCategoryType.LastCall,
                                        nameof(FormRuntime),
                                        "GetEnvironmentFieldValue",
                                        $"Getting Environment Field Value, Id: {fieldid}",
                                        LogType.Info);

                                    var resolver = new ValueResolver(new ValueProvider());
                                    outputMessage = resolver.GetEnvironmentFieldValue(fieldid);

                                    Logging.Instance.WriteToLog(
                                        LoggingCategoryType.LastCall,
                                        nameof(FormRuntime),
                                        "GetEnvironmentFieldValue-Result",
                                        outputMessage,
                                        LogType.Info);

                                    // The only method whose output type differs from the
                                    // application/xml default.
                                    outputType = "text/plain";
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 500; // otherwise http code was 200
                    // The error document replaces any output and is written below with the content
                    // type held in outputType.
                    outputMessage = ExceptionHandler.BuildError(e, null, LoggingCategoryType.LastCall, true, LogType.Critical);
                }
                finally
                {
                    runtime = null;
                }

                // This second log entry reads the request body again, not outputMessage, and
                // rewinds the stream as the POST branch does.
                Logging.Instance.WriteToLog(LoggingCategoryType.LastCall, nameof(FormRuntime), "Page_Load", () =>
                {
                    string message = $"Package Out:{new StreamReader(request.InputStream).ReadToEnd()}";
                    request.InputStream.Position = 0;

                    return message;
                }, LogType.Info);

                context.Response.Buffer = true;
                // The final content type comes from outputType, so it overrides the types assigned
                // inside the method cases.
                context.Response.ContentType = outputType;
                context.Response.SetNoCaching();
                context.Response.Write(outputMessage);
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request instead of
        /// reusing this one.
        /// </summary>
        public bool IsReusable => false;
    }
}
