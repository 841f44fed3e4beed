/*
 * Writes categorized diagnostic messages to System.Diagnostics trace output without blocking the
 * caller. WriteToLog packs its arguments into a LogMessage and runs Log on a thread-pool thread
 * through an asynchronous delegate, and DoneLogging completes that call. Log resolves the current
 * user from session state and builds one comma-separated line. It then lets CheckForFileLogging
 * attach or detach a file listener, and filters by category and message level before calling
 * Trace.WriteLine. The file listener and its folder are static fields shared by every call.
 */
using System;
using System.Diagnostics;
using System.Web;
using System.Web.Security;
using System.Security.Principal;
using System.Configuration;

public static class Logging
{
    public enum CategoryType
    {
        ViewDesigner = 0,
        ReportDesigner = 1,
        SODesigner = 2,
        PageDesigner = 3,
        PageRuntime = 4,
        Administration = 5,
        Navigation = 6,
        SubFormWizzard = 7,
        Application = 8,
        Bindings = 9,
        ViewExtractor = 10,
        CategoryServer = 11,
        OutOfBoxReports = 12
    }

    /// <summary>
    /// The numbers match TraceLevel's Error through Verbose, and Log pairs each value with the
    /// TraceSwitch property of the same name.
    /// </summary>
    public enum LogType
    {
        Error = 1,
        Warning = 2,
        Info = 3,
        Verbose = 4
    }

    /// <summary>
    /// Log is started through this delegate with BeginInvoke, and the delegate instance itself is
    /// passed as the async state so DoneLogging can get it back and call EndInvoke.
    /// </summary>
    private delegate void LogAString(LogMessage logMessage);

    /// <summary>
    /// Returns at once and the line is written later on a thread-pool thread, so messages logged
    /// close together may come out in a different order. PageName and FunctionName stay null and
    /// show up as empty fields.
    /// </summary>
    public static void WriteToLog(CategoryType category, string message, LogType typeOfMessage)
    {
        LogMessage msg = new LogMessage();
        msg.Message = message;
        msg.Category = category;
        msg.TypeOfMessage = typeOfMessage;
        LogAString l = new LogAString(Log);
        l.BeginInvoke(msg, DoneLogging, l);
    }

    public static void WriteToLog(CategoryType category, string pageName, string functionName, string message, LogType typeOfMessage)
    {
        LogMessage msg = new LogMessage();
        msg.Message = message;
        msg.Category = category;
        msg.TypeOfMessage = typeOfMessage;
        msg.FunctionName = functionName;
        msg.PageName = pageName;
        LogAString l = new LogAString(Log);
        l.BeginInvoke(msg, DoneLogging, l);
    }

    /// <summary>
    /// Completion callback: EndInvoke finishes the async call and rethrows anything Log threw,
    /// which is discarded here.
    /// </summary>
    private static void DoneLogging(IAsyncResult result)
    {
        LogAString caller = ((LogAString)result.AsyncState);
        try {
            caller.EndInvoke(result);
        } catch (Exception ) {
        }
    }

    private static void Log(LogMessage msg)
    {
        try
        {
            Boolean sendToTrace = false;
            string[] categoryArray = null;
            bool showMessage = true;
            BooleanSwitch loggingSwitch = new BooleanSwitch("EnableTracing", "EnableTracing");
            if (loggingSwitch.Enabled)
            { 
                string user = "";
                string usersName = "";
                try
                {
                    // Any exception while reading the session, profile or membership provider,
                    // including a missing HttpContext, goes to the catch below, which sets both
                    // user fields to Unknown.
                    if (System.Web.HttpContext.Current.Session["_globalUser"] == null)
                    {
                        SourceCode.WorkSpace.Web.Generic.loadUserAndSessionDetail();
                    }
                    if (System.Web.HttpContext.Current.Session["_globalUser"].ToString().Length > 0){
                        user = System.Web.HttpContext.Current.Session["_globalUser"].ToString();
                        // In forms mode (compared case-insensitively) the display name comes from
                        // the profile. Otherwise the session value is parsed as a Windows SID
                        // string and looked up through the membership provider named by the
                        // _providerName session entry.
                        if (ConfigurationManager.AppSettings["authenticationMode"].ToLower() == "forms")
                        {
                            usersName = HttpContext.Current.Profile.UserName;
                        }
                        else
                        {
                            System.Security.Principal.SecurityIdentifier s = new System.Security.Principal.SecurityIdentifier(System.Web.HttpContext.Current.Session["_globalUser"].ToString());
                            usersName = Membership.Providers[System.Web.HttpContext.Current.Session["_providerName"].ToString()].GetUser(s, true).UserName.ToString();
                        }
                    }

                }
                catch
                {
                    user = "Unknown";
                    usersName = "Unknown";
                }

                // Field order: timestamp, message level, category, page name, function name,
                // message text, display user name, raw session user.
                string outputString = String.Format("{0},{1},{2},{3},{4},{5},{6},{7}", System.DateTime.Now.ToString(), msg.TypeOfMessage,msg.Category,msg.PageName,msg.FunctionName,
                    msg.Message, usersName, user);

                // Runs before any Trace.WriteLine so the file listener has already been added or
                // removed to match TracingToFile for this message.
                CheckForFileLogging();

                TraceSwitch ts = new TraceSwitch("MessageTypeToTrace", "MessageTypeToTrace");
                if (ConfigurationManager.AppSettings["TraceFilter"] != null)
                { //check list of types allowed
                    // Each entry must equal the category name exactly. With TraceFilter
                    // "Bindings,Navigation" a Bindings message passes, but with "Bindings,
                    // Navigation" a Navigation message is dropped because its entry has a leading
                    // space. Without TraceFilter every category passes.
                    categoryArray = ConfigurationManager.AppSettings["TraceFilter"].ToString().Split(",".ToCharArray());
                    for (int i = 0; i < categoryArray.Length; i++)
                    {
                        showMessage = false;
                        if (msg.Category.ToString() == categoryArray[i])
                        {
                            showMessage = true;
                            break;
                        }
                    }
                }
                if (showMessage == true)
                {
                    // Each TraceSwitch property is true at its own level and above, so with
                    // MessageTypeToTrace at Warning, Error and Warning messages are written while
                    // Info and Verbose are not.
                    if ((ts.TraceWarning) && (msg.TypeOfMessage == LogType.Warning))
                    {
                        Trace.WriteLine(outputString);
                        sendToTrace = true;
                    }
                    if ((ts.TraceError) && (msg.TypeOfMessage == LogType.Error))
                    {
                        Trace.WriteLine(outputString);
                        sendToTrace = true;
                    }
                    if ((ts.TraceInfo) && (msg.TypeOfMessage == LogType.Info))
                    {
                        Trace.WriteLine(outputString);
                        sendToTrace = true;
                    }
                    if ((ts.TraceVerbose) && (msg.TypeOfMessage == LogType.Verbose))
                    {
                        Trace.WriteLine(outputString);
                        sendToTrace = true;
                    }
                    if (sendToTrace)
                    {
                        Trace.Close();
                    }
                }
            }
        }

        catch
        {

        }


    }
    /// <summary>
    /// Shared by all logging calls and threads. It is created once while TracingToFile is on and
    /// reused until the switch is seen off.
    /// </summary>
    static TextWriterTraceListener tracer = null;
    static string path = @"C:\Debug"; //use default path, unless set in web.config (appSetting=TracingPath)
    static void CheckForFileLogging()
    {
        //push to a file
        try
        {
            if (ConfigurationManager.AppSettings["TracingPath"] != null)
            {
                path = ConfigurationManager.AppSettings["TracingPath"].ToString();
            }

            BooleanSwitch bsTraceOut = new BooleanSwitch("TracingToFile", "TracingToFile");
            if (bsTraceOut.Enabled)
            {
                if (tracer == null)
                {
                    // Year, month and day are joined without zero padding. The name is fixed when
                    // the listener is created, so it does not roll over while the listener lives.
                    string dtString = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString();
                    //create file listener
                    tracer = new TextWriterTraceListener(path + "\\Debugout" + dtString + ".csv");
                    if (Trace.Listeners.IndexOf(tracer) == -1)
                    {
                        Trace.Listeners.Add(tracer);
                    }
                    Trace.AutoFlush = true;
                }
            }
            else
            {
                if (tracer != null)
                {
                    Trace.Listeners.Remove(tracer);
                    tracer.Dispose();
                    tracer = null;
                }
            }
        }
        catch
        {
        }
    }
}
