/*
 * Exposes a SOAP web service whose methods forward each request to a framework object created at
 * run time from the assembly and class named in application settings. Every web method first calls
 * InvokeFramework to fill WDFramework, looks up a framework method by a fixed name on that
 * object's runtime type, packs the request values into an object array in the order that method
 * expects, invokes it and returns its result as a string. Most methods resolve the acting user
 * through Common.GetLoggedInUserName from the request identity, the query string and the framework
 * object. Failures come back as an Error XML string, not a SOAP fault, built inline or by
 * BuildErrorFromException. ExportProcess also decodes the framework's result and writes it to a
 * file named through SanitiseFileName.
 */
using SourceCode.WebDesigner.WebForms;
using SourceCode.Xml;
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Services;
using System.Xml;
using System.Security.Principal;

/// <summary>
/// Basic Profile 1.1 conformance requires every operation in the service to have a unique name, so
/// a new web method here cannot reuse an existing method name as an overload unless it is given its
/// own message name.
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class FrameworkInterop : WebService
{
    /// <summary>
    /// Typed as object, so no framework member is bound at compile time; every call finds its
    /// method by name on the runtime type. InvokeFramework assigns a fresh instance at the start of
    /// every web method, and each method reads it only after that call.
    /// </summary>
    private object WDFramework;

    public FrameworkInterop()
    {
    }

    #region Processes
    /// <summary>
    /// Deletes a process through the framework's DeleteProcess, passing the process id first and
    /// the resolved user name second. The user name always comes from the request identity and
    /// QueryString, not directly from the caller. The framework's return value is passed back
    /// unchanged as a string.
    /// </summary>
    [WebMethod]
    public string DeleteProcess(int processId, string QueryString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "DeleteProcess");
            object[] parameters = null;
            parameters = new object[2];
            // Boxes the id as Int32 to match the target parameter; reflection Invoke throws
            // ArgumentException when an argument cannot be converted to the parameter's type, and
            // the catch below reports that as an Error document.
            parameters[0] = Convert.ChangeType(processId, typeof(System.Int32));
            parameters[1] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, QueryString, WDFramework), typeof(System.String));
            // Invoke returns object, and ToString is called on it directly, so a null return from
            // the framework throws NullReferenceException and is reported as an error rather than
            // as an empty result.
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            // Errors are returned as an ordinary string result. Setting InnerText escapes markup
            // in the message, so a message containing "<" appears as "&lt;" inside the Error
            // element. Exceptions thrown inside the invoked framework method arrive wrapped in
            // TargetInvocationException, so the text stored here is the wrapper's own message.
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }
    #endregion

    #region Users
    /// <summary>
    /// Searches through DestinationSearch, passing all five request strings in the same order as
    /// the web method's signature. QueryString is forwarded as raw text here rather than being
    /// turned into a user name.
    /// </summary>
    [WebMethod]
    public string GetUsers(string searchValue, string searchType, string label, string extraData, string QueryString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "DestinationSearch");
            object[] parameters = null;
            parameters = new object[5];
            // Converting searchValue to its own runtime type leaves the value unchanged, but
            // calling GetType on a null searchValue throws NullReferenceException, so a null
            // search value always yields an Error document.
            parameters[0] = Convert.ChangeType(searchValue, searchValue.GetType());
            parameters[1] = Convert.ChangeType(searchType, typeof(System.String));
            parameters[2] = Convert.ChangeType(label, typeof(System.String));
            parameters[3] = Convert.ChangeType(extraData, typeof(System.String));
            parameters[4] = Convert.ChangeType(QueryString, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Works like GetUsers but calls DestinationSearchPerDomain, with the domain inserted as the
    /// second argument: value, domain, type, label, extra data, then the raw query string.
    /// </summary>
    [WebMethod]
    public string GetUsersPerDomain(string searchValue, string searchDomain, string searchType, string label, string extraData, string QueryString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "DestinationSearchPerDomain");
            object[] parameters = null;
            parameters = new object[6];
            parameters[0] = Convert.ChangeType(searchValue, searchValue.GetType());
            // searchDomain.GetType also needs a non-null value; a null domain fails here, before
            // the framework method is invoked, and comes back as an Error document.
            parameters[1] = Convert.ChangeType(searchDomain, searchDomain.GetType());
            parameters[2] = Convert.ChangeType(searchType, typeof(System.String));
            parameters[3] = Convert.ChangeType(label, typeof(System.String));
            parameters[4] = Convert.ChangeType(extraData, typeof(System.String));
            parameters[5] = Convert.ChangeType(QueryString, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Removes one favourite entry by id through the framework's DeleteFavorites, with the resolved
    /// user name passed as the second argument to scope the delete.
    /// </summary>
    [WebMethod]
    public string DeleteFavoriteUser(int id, string QueryString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "DeleteFavorites");
            object[] parameters = null;
            parameters = new object[2];
            parameters[0] = Convert.ChangeType(id, typeof(System.Int32));
            parameters[1] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, QueryString, WDFramework), typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }
    #endregion

    #region Outcome Events
    /// <summary>
    /// Calls the plural-named framework method DeleteProcessTemplates with a single template id and
    /// the resolved user name, in that order.
    /// </summary>
    [WebMethod]
    public string DeleteProcessTemplate(int id, string QueryString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "DeleteProcessTemplates");
            object[] parameters = null;
            parameters = new object[2];
            parameters[0] = Convert.ChangeType(id, typeof(System.Int32));
            parameters[1] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, QueryString, WDFramework), typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Fetches one outcome template through GetOutcomeXML, which takes only the template id; no
    /// user name is resolved, so the result does not depend on the caller's identity.
    /// </summary>
    [WebMethod]
    public string GetOutcomeXml(int outcomeTemplateId, string QueryString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetOutcomeXML");
            object[] parameters = null;
            parameters = new object[1];
            parameters[0] = Convert.ChangeType(outcomeTemplateId, typeof(System.Int32));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Lists outcome templates through GetOutcomeTemplates. The empty argument array matches a
    /// method with no parameters; if the framework method's parameter count differed, Invoke would
    /// throw TargetParameterCountException and the caller would receive an Error document.
    /// </summary>
    [WebMethod]
    public string GetOutcomes(string QueryString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetOutcomeTemplates");
            object[] parameters = null;
            parameters = new object[0];
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }
    #endregion

    #region Data Field

    /// <summary>
    /// Passes inputString and implementation, in that order, to the framework's GetContextData and
    /// returns its string result as is.
    /// </summary>
    [WebMethod]
    public string GetContextFields(string inputString, string implementation, string QueryString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetContextData");
            object[] parameters = null;
            parameters = new object[2];
            parameters[0] = Convert.ChangeType(inputString, typeof(System.String));
            parameters[1] = Convert.ChangeType(implementation, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    #endregion

    #region Process Manager
    /// <summary>
    /// Picks the framework method from processType: "Shared" maps to GetSharedProcesses, "Reusable"
    /// to GetReusableProcesses, and any other value, including null or "shared" in lower case,
    /// falls to GetPersonalProcesses, because a C# string switch compares exactly and
    /// case-sensitively.
    /// </summary>
    [WebMethod]
    public string GetProcesses(string inputString, string processType, string QueryString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            string methodName = string.Empty;
            switch (processType)
            {
                case "Shared":

                    methodName = "GetSharedProcesses";
                    break;
                case "Reusable":
                    methodName = "GetReusableProcesses";
                    break;
                default:
                    methodName = "GetPersonalProcesses";
                    break;
            }
            // All three list methods are invoked with the same two arguments, user name first and
            // inputString second, so whichever one is chosen must accept that signature.
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), methodName); object[] parameters = null; parameters = new object[2];
            parameters[0] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, QueryString, WDFramework), typeof(System.String));
            parameters[1] = Convert.ChangeType(inputString, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// The web signature takes QueryString before inputString, but the framework receives
    /// processId, inputString and then the resolved user name; keep this mapping in step when
    /// either side changes.
    /// </summary>
    [WebMethod]
    public string GetProcessXMLHistoryList(int processId, string QueryString, string inputString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetProcessXMLHistoryList");
            object[] parameters = null;
            parameters = new object[3];
            parameters[0] = Convert.ChangeType(processId, typeof(System.Int32));
            parameters[1] = Convert.ChangeType(inputString, typeof(System.String));
            parameters[2] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, QueryString, WDFramework), typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Requests one history entry by process id and history id. The looked-up framework name,
    /// GetProcessXMLHistoryXml, is spelt differently in case from this web method's name; the user
    /// name is passed last.
    /// </summary>
    [WebMethod]
    public string GetProcessXMLHistoryXML(int processId, int historyId, string QueryString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetProcessXMLHistoryXml");
            object[] parameters = null;
            parameters = new object[3];
            parameters[0] = Convert.ChangeType(processId, typeof(System.Int32));
            parameters[1] = Convert.ChangeType(historyId, typeof(System.Int32));
            parameters[2] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, QueryString, WDFramework), typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Loads a process through GetProcessXML with four arguments: the id, the configured
    /// SaveVersion as an integer, the resolved user name and ShareType.
    /// </summary>
    [WebMethod]
    public string GetProcessXML(int processId, string QueryString, string ShareType)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetProcessXML");
            object[] parameters = null;
            parameters = new object[4];
            parameters[0] = Convert.ChangeType(processId, typeof(System.Int32));
            // SaveVersion is stored as text and parsed to Int32, so a setting of "3" reaches the
            // framework as the integer 3. A missing key makes ToString throw
            // NullReferenceException and a non-numeric value makes ChangeType throw
            // FormatException; both come back as Error documents.
            parameters[1] = Convert.ChangeType(ConfigurationManager.AppSettings["SaveVersion"].ToString(), typeof(System.Int32));
            parameters[2] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, QueryString, WDFramework), typeof(System.String));
            parameters[3] = Convert.ChangeType(ShareType, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Same lookup as GetProcessXML without identity or share type: only the id and the configured
    /// SaveVersion reach GetProcessXMLById, so the same SaveVersion rules apply.
    /// </summary>
    [WebMethod]
    public string GetProcessXMLById(int processId, string QueryString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetProcessXMLById");
            object[] parameters = null;
            parameters = new object[2];
            parameters[0] = Convert.ChangeType(processId, typeof(System.Int32));
            parameters[1] = Convert.ChangeType(ConfigurationManager.AppSettings["SaveVersion"].ToString(), typeof(System.Int32));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Saves a process through SaveProcessXml. The user name is resolved once into userName before
    /// the method lookup and passed first, followed by id, name, input data, the process XML and
    /// Status.
    /// </summary>
    [WebMethod]
    public string SaveProcessXML(int processId, string processName, string inputData, string processXml, string QueryString, string Status)
    {
        string Result = "";
        // Declared outside the try, but it is only assigned and read inside it.
        string userName = string.Empty;
        try
        {
            InvokeFramework();
            userName = Common.GetLoggedInUserName(HttpContext.Current.User.Identity, QueryString, WDFramework);
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "SaveProcessXml");
            object[] parameters = null;
            parameters = new object[6];
            parameters[0] = Convert.ChangeType(userName, typeof(System.String));
            parameters[1] = Convert.ChangeType(processId, typeof(System.Int32));
            parameters[2] = Convert.ChangeType(processName, typeof(System.String));
            parameters[3] = Convert.ChangeType(inputData, typeof(System.String));
            parameters[4] = Convert.ChangeType(processXml, typeof(System.String));
            parameters[5] = Convert.ChangeType(Status, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Saves without any user context: only the id, name and XML reach SaveProcessXmlNoUserName,
    /// and QueryString plays no part in the framework call.
    /// </summary>
    [WebMethod]
    public string SaveProcessXmlNoUserName(int processId, string processName, string processXml, string QueryString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "SaveProcessXmlNoUserName");
            object[] parameters = null;
            parameters = new object[3];
            parameters[0] = Convert.ChangeType(processId, typeof(System.Int32));
            parameters[1] = Convert.ChangeType(processName, typeof(System.String));
            parameters[2] = Convert.ChangeType(processXml, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    #endregion

    #region Wizards

    /// <summary>
    /// Wizards are served by the framework's GetProcessEvents, which receives contextType first and
    /// the resolved user name second.
    /// </summary>
    [WebMethod]
    public string GetWizards(string contextType, string QueryString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetProcessEvents");
            object[] parameters = null;
            parameters = new object[2];
            parameters[0] = Convert.ChangeType(contextType, typeof(System.String));
            parameters[1] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, QueryString, WDFramework), typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Looks up one wizard through GetProcessEventItem. The web signature is id, QueryString,
    /// WizardType, but the framework receives only the id and then WizardType, with no user name.
    /// </summary>
    [WebMethod]
    public string GetWizardXml(int wizardTemplateId, string QueryString, string WizardType)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetProcessEventItem");
            object[] parameters = null;
            parameters = new object[2];
            parameters[0] = Convert.ChangeType(wizardTemplateId, typeof(System.Int32));
            parameters[1] = Convert.ChangeType(WizardType, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// GetExtendedEvents receives the resolved user name first and Scope second, the reverse of the
    /// order in the web signature.
    /// </summary>
    [WebMethod]
    public string GetExtendedWizards(string Scope, string QueryString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetExtendedEvents");
            object[] parameters = null;
            parameters = new object[2];
            parameters[0] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, QueryString, WDFramework), typeof(System.String));
            parameters[1] = Convert.ChangeType(Scope, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    #endregion

    #region Process Templates

    /// <summary>
    /// Returns one process template through GetProcessTemplate using only templateId; no user name
    /// is resolved.
    /// </summary>
    [WebMethod]
    public string GetProcessTemplateXml(int templateId, string QueryString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetProcessTemplate");
            object[] parameters = null;
            parameters = new object[1];
            parameters[0] = Convert.ChangeType(templateId, typeof(System.Int32));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Lists process templates for the resolved user, with the template type passed as the second
    /// argument to GetProcessTemplates.
    /// </summary>
    [WebMethod]
    public string GetProcessTemplates(string type, string QueryString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetProcessTemplates");
            object[] parameters = null;
            parameters = new object[2];
            parameters[0] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, QueryString, WDFramework), typeof(System.String));
            parameters[1] = Convert.ChangeType(type, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    #endregion

    #region Process Authoring

    /// <summary>
    /// Builds a process through the framework's Buildprocess, passing user name, id, input data and
    /// process XML, then three setting values naming an authoring assembly, class and generate
    /// method so the framework can reach that code by name. The settings are read before the try; a
    /// missing key gives null, which ChangeType passes on as a null string rather than throwing.
    /// </summary>
    [WebMethod]
    public string DeployProcess(int processId, string inputData, string processXml, string QueryString)
    {
        string Result = "";
        string assemblyname = ConfigurationManager.AppSettings["AuthoringAssembly"];
        string classname = ConfigurationManager.AppSettings["AuthoringClass"];
        string method = ConfigurationManager.AppSettings["AuthoringGenerateMethod"];
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "Buildprocess");
            object[] parameters = null;
            parameters = new object[7];
            parameters[0] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, QueryString, WDFramework), typeof(System.String));
            parameters[1] = Convert.ChangeType(processId, typeof(System.Int32));
            parameters[2] = Convert.ChangeType(inputData, typeof(System.String));
            parameters[3] = Convert.ChangeType(processXml, typeof(System.String));
            parameters[4] = Convert.ChangeType(assemblyname, typeof(System.String));
            parameters[5] = Convert.ChangeType(classname, typeof(System.String));
            parameters[6] = Convert.ChangeType(method, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            // Adds the inner exception's message after a blank line because failures inside the
            // invoked method arrive wrapped: the outer text is the generic invocation message and
            // the framework's actual cause follows it.
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message + (ex.InnerException != null ? "\r\n\r\n" + ex.InnerException.Message : "");
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Same flow as DeployProcess but calls DeployprocessWithStatus, takes the generate method name
    /// from the AuthoringGenerateMethodStatus setting and adds Status as the eighth argument.
    /// </summary>
    [WebMethod]
    public string DeployProcessWithStatus(int processId, string inputData, string processXml, string QueryString, string Status)
    {
        string Result = "";
        string assemblyname = ConfigurationManager.AppSettings["AuthoringAssembly"];
        string classname = ConfigurationManager.AppSettings["AuthoringClass"];
        string method = ConfigurationManager.AppSettings["AuthoringGenerateMethodStatus"];
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "DeployprocessWithStatus");
            object[] parameters = null;
            parameters = new object[8];
            parameters[0] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, QueryString, WDFramework), typeof(System.String));
            parameters[1] = Convert.ChangeType(processId, typeof(System.Int32));
            parameters[2] = Convert.ChangeType(inputData, typeof(System.String));
            parameters[3] = Convert.ChangeType(processXml, typeof(System.String));
            parameters[4] = Convert.ChangeType(assemblyname, typeof(System.String));
            parameters[5] = Convert.ChangeType(classname, typeof(System.String));
            parameters[6] = Convert.ChangeType(method, typeof(System.String));
            parameters[7] = Convert.ChangeType(Status, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message + (ex.InnerException != null ? "\r\n\r\n" + ex.InnerException.Message : "");
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Export runs in two stages: the framework's Exportprocess returns the package as a Base64
    /// string, then this method writes the decoded bytes into the configured export folder and
    /// returns only the file name. The output folder setting is read up front but used only once
    /// the process XML has parsed and yielded both names.
    /// </summary>
    [WebMethod]
    public string ExportProcess(int processId, string inputData, string processXml, string QueryString)
    {
        string Result = "";
        string assemblyname = ConfigurationManager.AppSettings["AuthoringAssembly"];
        string classname = ConfigurationManager.AppSettings["AuthoringClass"];
        string method = ConfigurationManager.AppSettings["AuthoringExportMethod"];
        string exportLocation = ConfigurationManager.AppSettings["K2WebOutputPath"];
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "Exportprocess");
            object[] parameters = null;
            parameters = new object[7];
            parameters[0] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, QueryString, WDFramework), typeof(System.String));
            parameters[1] = Convert.ChangeType(processId, typeof(System.Int32));
            parameters[2] = Convert.ChangeType(inputData, typeof(System.String));
            parameters[3] = Convert.ChangeType(processXml, typeof(System.String));
            parameters[4] = Convert.ChangeType(assemblyname, typeof(System.String));
            parameters[5] = Convert.ChangeType(classname, typeof(System.String));
            parameters[6] = Convert.ChangeType(method, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();

            // processXml is parsed again here only to read the project and process names for the
            // file name; the reader is built from the prepared settings, and the using blocks
            // close both readers once Load completes.
            XmlDocument doc = new XmlDocument();
            var settings = new XmlReaderSettings();
            settings.DisableDtdProcessing();

            using (StringReader reader = new StringReader(processXml))
            using (XmlReader xmlReader = XmlReader.Create(reader, settings))
            {
                doc.Load(xmlReader);
            }
            // These paths are relative to the document node, so the root element must be Process.
            // If either node is missing, SelectSingleNode returns null and reading InnerText
            // throws, so an Error document is returned even though the framework export has
            // already run.
            var Project = doc.SelectSingleNode("Process/WebWorkflowView/Project").InnerText;
            var Name = doc.SelectSingleNode("Process/WebWorkflowView/Name").InnerText;

            // Impersonate with IntPtr.Zero switches the thread back to the process's own Windows
            // identity for this block, so the decode and file write run under the service process
            // account rather than the request's impersonated user; disposing the returned context
            // restores the previous identity.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                // If the framework's result is not valid Base64, FromBase64String throws
                // FormatException here, before any file is created.
                byte[] data = Convert.FromBase64String(Result);
                // Result is reused: from here on it holds the file name returned to the caller.
                // For example, Project "Sales" and Name "Leave Req?" give "Sales-Leave Req_.exe".
                Result = SanitiseFileName(Project + "-" + Name + ".exe");
                // WriteAllBytes creates the file or overwrites an existing one, so exporting the
                // same project and process name twice replaces the earlier file. An export folder
                // that does not exist makes the write throw, reported as an Error document.
                File.WriteAllBytes(Path.Combine(exportLocation, Result), data);
            }
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message + (ex.InnerException != null ? "\r\n\r\n" + ex.InnerException.Message : "");
            return exceptionXML.OuterXml;
        }
        return Result;
    }
    #endregion

    #region Templates

    /// <summary>
    /// Saves a template through SaveProcessTemplate with the id first and the resolved user name
    /// second, then the template, group description, template XML and type.
    /// </summary>
    [WebMethod]
    public string SaveProcessTemplate(int Id, string template, string groupDescription, string templateXml, string type, string QueryString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "SaveProcessTemplate");
            object[] parameters = null;
            parameters = new object[6];
            parameters[0] = Convert.ChangeType(Id, typeof(System.Int32));
            parameters[1] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, QueryString, WDFramework), typeof(System.String));
            parameters[2] = Convert.ChangeType(template, typeof(System.String));
            parameters[3] = Convert.ChangeType(groupDescription, typeof(System.String));
            parameters[4] = Convert.ChangeType(templateXml, typeof(System.String));
            parameters[5] = Convert.ChangeType(type, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    #endregion

    #region Collaboration

    /// <summary>
    /// Records sharing through SaveProcessSharing with the resolved user name, process id, sharing
    /// XML and shareContext, so the share is always stored under the caller resolved from the
    /// request.
    /// </summary>
    [WebMethod]
    public string ShareProcess(int processId, string xml, string QueryString, string shareContext, string userName)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "SaveProcessSharing");
            object[] parameters = null;
            parameters = new object[4];
            parameters[0] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, QueryString, WDFramework), typeof(System.String));
            parameters[1] = Convert.ChangeType(processId, typeof(System.Int32));
            parameters[2] = Convert.ChangeType(xml, typeof(System.String));
            parameters[3] = Convert.ChangeType(shareContext, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Reads sharing through GetProcessSharing with the process id, InputData and shareContext
    /// only; no user name is resolved for this lookup.
    /// </summary>
    [WebMethod]
    public string GetProcessShare(int processId, string QueryString, string InputData, string shareContext)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetProcessSharing");
            object[] parameters = null;
            parameters = new object[3];
            parameters[0] = Convert.ChangeType(processId, typeof(System.Int32));
            parameters[1] = Convert.ChangeType(InputData, typeof(System.String));
            parameters[2] = Convert.ChangeType(shareContext, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    #endregion

    #region Favourites

    /// <summary>
    /// Lists favourites through GetFavorites for the resolved user, with the favourite type passed
    /// second.
    /// </summary>
    [WebMethod]
    public string GetFavouriteUsers(string type, string QueryString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetFavorites");
            object[] parameters = null;
            parameters = new object[2];
            parameters[0] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, QueryString, WDFramework), typeof(System.String));
            parameters[1] = Convert.ChangeType(type, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    #endregion

    #region Collect Search Data
    /// <summary>
    /// Forwards siteUrl alone to the framework's CollectSearchData; no identity or query string is
    /// involved.
    /// </summary>
    [WebMethod]
    public string CollectSearchData(string siteUrl)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "CollectSearchData");
            object[] parameters = null;
            parameters = new object[1];
            parameters[0] = Convert.ChangeType(siteUrl, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Calls the framework's GetGuides with type and url in that order; this method takes no query
    /// string, so no user is resolved.
    /// </summary>
    [WebMethod]
    public string GetProcessGuides(string type, string url)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetGuides");
            object[] parameters = null;
            parameters = new object[2];
            parameters[0] = Convert.ChangeType(type, typeof(System.String));
            parameters[1] = Convert.ChangeType(url, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Saves favourites through SaveFavorites with the user name placed third: xml, fullName,
    /// resolved user name, type.
    /// </summary>
    [WebMethod]
    public string SaveFavourites(string xml, string fullName, string type, string QueryString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "SaveFavorites");
            object[] parameters = null;
            parameters = new object[4];
            parameters[0] = Convert.ChangeType(xml, typeof(System.String));
            parameters[1] = Convert.ChangeType(fullName, typeof(System.String));
            parameters[2] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, QueryString, WDFramework), typeof(System.String));
            parameters[3] = Convert.ChangeType(type, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    #endregion

    #region Smart Object

    /// <summary>
    /// Passes InputData and ExtraData straight to the framework's GetSmartObjectInputs; no user
    /// context is involved.
    /// </summary>
    [WebMethod]
    public string GetSmartObjectInputs(string InputData, string ExtraData)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetSmartObjectInputs");
            object[] parameters = null;
            parameters = new object[2];
            parameters[0] = Convert.ChangeType(InputData, typeof(System.String));
            parameters[1] = Convert.ChangeType(ExtraData, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Same shape as GetSmartObjectInputs, calling GetSmartObjectFields with InputData and
    /// ExtraData.
    /// </summary>
    [WebMethod]
    public string GetSmartObjectFields(string InputData, string ExtraData)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetSmartObjectFields");
            object[] parameters = null;
            parameters = new object[2];
            parameters[0] = Convert.ChangeType(InputData, typeof(System.String));
            parameters[1] = Convert.ChangeType(ExtraData, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    #endregion

    #region Authorization
    /// <summary>
    /// Sends the expression text alone to the framework's ValidateExpression and returns whatever
    /// string it produces.
    /// </summary>
    [WebMethod]
    public string ValidateExpression(string expression)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "ValidateExpression");
            object[] parameters = null;
            parameters = new object[1];
            parameters[0] = Convert.ChangeType(expression, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Saves start rights through SaveStartRights with the resolved user name placed last, after
    /// processName, inputData and startRights.
    /// </summary>
    [WebMethod]
    public string SaveStartRights(string processName, string inputData, string startRights, string QueryString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "SaveStartRights");
            object[] parameters = null;
            parameters = new object[4];
            parameters[0] = Convert.ChangeType(processName, typeof(System.String));
            parameters[1] = Convert.ChangeType(inputData, typeof(System.String));
            parameters[2] = Convert.ChangeType(startRights, typeof(System.String));
            parameters[3] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, QueryString, WDFramework), typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
            // Clearing WDFramework after success drops this service's reference to the framework
            // object; every web method assigns a new one through InvokeFramework first, so no
            // later call depends on it.
            WDFramework = null;
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Reads process rights through GetProcessRightsFromServer with six arguments: process name,
    /// project name, the identity name, input data, the rights flag converted to Boolean, and the
    /// raw query string last.
    /// </summary>
    [WebMethod]
    public string GetProcessRightsFromServer(string processName, string projectName, string queryString, string inputData, bool getK2ProcessRights)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetProcessRightsFromServer");
            object[] parameters = null;
            parameters = new object[6];
            parameters[0] = Convert.ChangeType(processName, typeof(System.String)); // Process Name
            parameters[1] = Convert.ChangeType(projectName, typeof(System.String)); // Project Name
            // Unlike most methods, the user here is the raw name of the request identity, not the
            // value from Common.GetLoggedInUserName, so the query string plays no part in choosing
            // the user.
            parameters[2] = Convert.ChangeType(HttpContext.Current.User.Identity.Name, typeof(System.String));
            parameters[3] = Convert.ChangeType(inputData, typeof(System.String));
            parameters[4] = Convert.ChangeType(getK2ProcessRights, typeof(System.Boolean));
            parameters[5] = Convert.ChangeType(queryString, typeof(System.String)); ; // QueryString
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
            WDFramework = null;
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }
    #endregion

    #region Admin Packages

    /// <summary>
    /// Stores an item through SaveObjectsForLaterUse with ten arguments: resolved user name, name,
    /// description, thin-client data, an empty string, the integer type, client, icon, return type
    /// and security label.
    /// </summary>
    [WebMethod]
    public string SaveObjectsForLaterUse(string Name, string Description, string ThinClientData, string queryString, int Type, string Client, string Icon, string ReturnType, string SecurityLabel)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "SaveObjectsForLaterUse");
            object[] parameters = null;
            parameters = new object[10];
            parameters[0] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, queryString, WDFramework), typeof(System.String));
            parameters[1] = Convert.ChangeType(Name, typeof(System.String));
            parameters[2] = Convert.ChangeType(Description, typeof(System.String));
            parameters[3] = Convert.ChangeType(ThinClientData, typeof(System.String));
            // The fifth framework argument is always an empty string; queryString is used only to
            // resolve the user name.
            parameters[4] = Convert.ChangeType(string.Empty, typeof(System.String));
            parameters[5] = Convert.ChangeType(Type, typeof(System.Int32));
            parameters[6] = Convert.ChangeType(Client, typeof(System.String));
            parameters[7] = Convert.ChangeType(Icon, typeof(System.String));
            parameters[8] = Convert.ChangeType(ReturnType, typeof(System.String));
            parameters[9] = Convert.ChangeType(SecurityLabel, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
            WDFramework = null;
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Lists stored items through GetObjectsForLaterUse, filtered by the resolved user, the integer
    /// type, client and security label.
    /// </summary>
    [WebMethod]
    public string GetObjectsForLaterUse(string queryString, int Type, string Client, string SecurityLabel)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetObjectsForLaterUse");
            object[] parameters = null;
            parameters = new object[4];
            parameters[0] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, queryString, WDFramework), typeof(System.String));
            parameters[1] = Convert.ChangeType(Type, typeof(System.Int32));
            parameters[2] = Convert.ChangeType(Client, typeof(System.String));
            parameters[3] = Convert.ChangeType(SecurityLabel, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
            WDFramework = null;
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Fetches one stored item by Name through GetObjectForLaterUse; the framework receives user
    /// name, name, type and label, in a different order from the web signature.
    /// </summary>
    [WebMethod]
    public string GetObjectForLaterUse(string queryString, string Name, int Type, string SecurityLabel)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetObjectForLaterUse");
            object[] parameters = null;
            parameters = new object[4];

            parameters[0] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, queryString, WDFramework), typeof(System.String));
            parameters[1] = Convert.ChangeType(Name, typeof(System.String));
            parameters[2] = Convert.ChangeType(Type, typeof(System.Int32));
            parameters[3] = Convert.ChangeType(SecurityLabel, typeof(System.String));

            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
            WDFramework = null;
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Deletes one stored item through DeleteObjectForLaterUse with the same four arguments and
    /// order as GetObjectForLaterUse.
    /// </summary>
    [WebMethod]
    public string DeleteObjectForLaterUse(string queryString, string Name, int Type, string SecurityLabel)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "DeleteObjectForLaterUse");
            object[] parameters = null;
            parameters = new object[4];

            parameters[0] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, queryString, WDFramework), typeof(System.String));
            parameters[1] = Convert.ChangeType(Name, typeof(System.String));
            parameters[2] = Convert.ChangeType(Type, typeof(System.Int32));
            parameters[3] = Convert.ChangeType(SecurityLabel, typeof(System.String));

            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
            WDFramework = null;
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }
    #endregion

    #region Shared Processes Methods

    /// <summary>
    /// Starts an approval through StartApprovalProcess with seven arguments: user name, id, cleaned
    /// query string, input data, process XML, then serviceUrl and approvalComments, these last two
    /// swapped relative to the web signature.
    /// </summary>
    [WebMethod]
    public string StartApprovalProcess(int processId, string inputData, string processXml, string queryString, string approvalComments, string serviceUrl)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "StartApprovalProcess");
            object[] parameters = null;
            parameters = new object[7];
            parameters[0] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, queryString, WDFramework), typeof(System.String));
            parameters[1] = Convert.ChangeType(processId, typeof(System.Int32));
            // TrimStart removes any run of leading "?" and "&" characters, so "?&id=5&x=1" becomes
            // "id=5&x=1". A null queryString throws here and is reported through
            // BuildErrorFromException.
            parameters[2] = Convert.ChangeType(queryString.TrimStart(new Char[] { '?', '&' }), typeof(System.String));
            parameters[3] = Convert.ChangeType(inputData, typeof(System.String));
            parameters[4] = Convert.ChangeType(processXml, typeof(System.String));
            parameters[5] = Convert.ChangeType(serviceUrl, typeof(System.String));
            parameters[6] = Convert.ChangeType(approvalComments, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
            mi = null; parameters = null;
        }
        catch (Exception ex)
        {
            // Errors in this group go through BuildErrorFromException, which reports the innermost
            // exception's message, so the caller sees the framework's own failure text rather than
            // the invocation wrapper's.
            Result = BuildErrorFromException(ex);
        }

        return Result;
    }

    /// <summary>
    /// Saves a status through SaveProcessStatus with the resolved user name, processID and status,
    /// so the status change is recorded under the caller resolved from the request identity.
    /// </summary>
    [WebMethod]
    public string SaveProcessStatus(string userName, int processID, string status, string queryString)
    {
        string Result = string.Empty;
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "SaveProcessStatus");
            object[] parameters = null;
            parameters = new object[3];

            parameters[0] = Convert.ChangeType(Common.GetLoggedInUserName(HttpContext.Current.User.Identity, queryString, WDFramework), typeof(System.String));
            parameters[1] = Convert.ChangeType(processID, typeof(System.Int32));
            parameters[2] = Convert.ChangeType(status, typeof(System.String));

            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            Result = BuildErrorFromException(ex);
        }

        return Result;
    }

    /// <summary>
    /// Unlocks through UnlockSharedProcess using only the process id; no user name is resolved for
    /// this call.
    /// </summary>
    [WebMethod]
    public string UnlockSharedProcess(int processID, string queryString)
    {
        string Result = string.Empty;
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "UnlockSharedProcess");
            object[] parameters = null;
            parameters = new object[1];

            parameters[0] = Convert.ChangeType(processID, typeof(System.Int32));

            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            Result = BuildErrorFromException(ex);
        }

        return Result;
    }

    /// <summary>
    /// Sends the whole id array to the framework's GetProcessStatus as a single argument and
    /// returns its string result.
    /// </summary>
    [WebMethod]
    public string GetProcessStatus(int[] ProcessIds, string QueryString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetProcessStatus");
            object[] parameters = null;
            parameters = new object[1];
            // int[] does not implement IConvertible, but ChangeType returns a value unchanged when
            // it already has the target type, and a null array passes through as null.
            parameters[0] = Convert.ChangeType(ProcessIds, typeof(System.Int32[]));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            Result = BuildErrorFromException(ex);
        }

        return Result;
    }


    #endregion

    #region Guide Methods
    /// <summary>
    /// Passes the user name, password and security label to the framework's GetSecurityToken and
    /// returns the token string it produces; no logged-in user is resolved here.
    /// </summary>
    [WebMethod]
    public string GetSecurityToken(string queryString, string UserName, string Password, string SecurityLabel)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetSecurityToken");
            object[] parameters = null;
            parameters = new object[3];
            parameters[0] = Convert.ChangeType(UserName, typeof(System.String));
            parameters[1] = Convert.ChangeType(Password, typeof(System.String));
            parameters[2] = Convert.ChangeType(SecurityLabel, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
            WDFramework = null;
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    #region Context
    /// <summary>
    /// Forwards seven strings to GetOnDemandContextData, with the raw queryString first and the
    /// context assembly, class and method names passed through so the framework can locate the
    /// context code by name.
    /// </summary>
    [WebMethod]
    public string GetOnDemandContextData(string queryString, string Data, string ContextAssembly, string ContextClass, string ContextMethod, string Name, string Type)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetOnDemandContextData");
            object[] parameters = null;
            parameters = new object[7];
            parameters[0] = Convert.ChangeType(queryString, typeof(System.String));
            parameters[1] = Convert.ChangeType(Data, typeof(System.String));
            parameters[2] = Convert.ChangeType(ContextAssembly, typeof(System.String));
            parameters[3] = Convert.ChangeType(ContextClass, typeof(System.String));
            parameters[4] = Convert.ChangeType(ContextMethod, typeof(System.String));
            parameters[5] = Convert.ChangeType(Name, typeof(System.String));
            parameters[6] = Convert.ChangeType(Type, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
            WDFramework = null;
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Same as GetOnDemandContextData with ContextParameter added as the eighth argument to
    /// GetOnDemandContextDataWithParameter.
    /// </summary>
    [WebMethod]
    public string GetOnDemandContextDataWithParameter(string queryString, string Data, string ContextAssembly, string ContextClass, string ContextMethod, string Name, string Type, string ContextParameter)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetOnDemandContextDataWithParameter");
            object[] parameters = null;
            parameters = new object[8];
            parameters[0] = Convert.ChangeType(queryString, typeof(System.String));
            parameters[1] = Convert.ChangeType(Data, typeof(System.String));
            parameters[2] = Convert.ChangeType(ContextAssembly, typeof(System.String));
            parameters[3] = Convert.ChangeType(ContextClass, typeof(System.String));
            parameters[4] = Convert.ChangeType(ContextMethod, typeof(System.String));
            parameters[5] = Convert.ChangeType(Name, typeof(System.String));
            parameters[6] = Convert.ChangeType(Type, typeof(System.String));
            parameters[7] = Convert.ChangeType(ContextParameter, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
            WDFramework = null;
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Calls GetOnDemandContextDataWithInputData with the three context names first, then InputData
    /// and ContextParameter; no query string, name or type is passed.
    /// </summary>
    [WebMethod]
    public string GetOnDemandContextDataWithInputData(string ContextAssembly, string ContextClass, string ContextMethod, string InputData, string ContextParameter)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetOnDemandContextDataWithInputData");
            object[] parameters = null;
            parameters = new object[5];
            parameters[0] = Convert.ChangeType(ContextAssembly, typeof(System.String));
            parameters[1] = Convert.ChangeType(ContextClass, typeof(System.String));
            parameters[2] = Convert.ChangeType(ContextMethod, typeof(System.String));
            parameters[3] = Convert.ChangeType(InputData, typeof(System.String));
            parameters[4] = Convert.ChangeType(ContextParameter, typeof(System.String));
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
            WDFramework = null;
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }
    #endregion

    #region Office Integration
    /// <summary>
    /// Lists categories through the parameterless framework method GetCategories, using an empty
    /// argument array.
    /// </summary>
    [WebMethod]
    public string GetCategories(string ConnectionString)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetCategories");
            object[] parameters = null;
            parameters = new object[0];
            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Adds a category through AddCategory with the category id, name and description as its three
    /// arguments.
    /// </summary>
    [WebMethod]
    public string AddCategory(string ConnectionString, int CategoryId, string CategoryName, string CategoryDescription)
    {
        string Result = "";
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "AddCategory");
            object[] parameters = null;
            parameters = new object[3];
            parameters[0] = Convert.ChangeType(CategoryId, typeof(System.Int32));
            parameters[1] = Convert.ChangeType(CategoryName, typeof(System.String));
            parameters[2] = Convert.ChangeType(CategoryDescription, typeof(System.String));

            Result = mi.Invoke(WDFramework, parameters).ToString().ToString();
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }
    #endregion

    /// <summary>
    /// Reads the check-out status of forms through GetFormsCheckOutStatus. formIds is placed in the
    /// argument array without conversion, so the framework method must accept a string.
    /// </summary>
    [WebMethod]
    public string GetFormsStatus(string formIds)
    {
        string Result = string.Empty;
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetFormsCheckOutStatus");
            object[] parameters = new object[] { formIds };

            // ToString runs on Invoke's result straight away, so a null return from the framework
            // throws NullReferenceException and comes back as an Error document.
            object returnValue = mi.Invoke(WDFramework, parameters).ToString();

            if (returnValue != null)
            {
                Result = returnValue.ToString();
            }
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }

    /// <summary>
    /// Same flow as GetFormsStatus, calling the framework's CheckInForms with the formIds string.
    /// </summary>
    [WebMethod]
    public string CheckInForms(string formIds)
    {
        string Result = string.Empty;
        try
        {
            InvokeFramework();
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "CheckInForms");
            object[] parameters = new object[] { formIds };

            object returnValue = mi.Invoke(WDFramework, parameters).ToString();

            if (returnValue != null)
            {
                Result = returnValue.ToString();
            }
        }
        catch (Exception ex)
        {
            XmlDocument exceptionXML = new XmlDocument();
            exceptionXML.LoadXml("<Error></Error>");
            exceptionXML.SelectSingleNode("/Error").InnerText = ex.Message;
            return exceptionXML.OuterXml;
        }
        return Result;
    }
    #endregion

    #region Helper Methods
    /// <summary>
    /// Builds an Error document from the innermost exception by recursing down InnerException, so
    /// for a chain wrapper → A → B only B's message is reported; with no inner exception the given
    /// exception's message is used.
    /// </summary>
    public static string BuildErrorFromException(Exception exception)
    {
        if (exception.InnerException != null)
        {
            return BuildErrorFromException(exception.InnerException);
        }

        // The message is written as CDATA inside a single Error element, so markup characters stay
        // literal: "a<b" gives <Error><![CDATA[a<b]]></Error>. WriteStartDocument is never called,
        // so no XML declaration is written, and the root name matches the inline handlers so
        // clients can test for Error either way.
        StringBuilder sb = new StringBuilder();
        using (StringWriter sw = new StringWriter(sb))
        {
            using (XmlTextWriter xmlWriter = new XmlTextWriter(sw))
            {
                xmlWriter.WriteStartElement("Error");
                xmlWriter.WriteCData(exception.Message);
                xmlWriter.WriteEndElement();
            }
        }
        // The builder is read only after both using blocks have ended, so the writer has already
        // flushed the closing tag into it.
        return sb.ToString();
    }

    /// <summary>
    /// Invokes the Framework.
    /// </summary>
    private void InvokeFramework()
    {
        // Reads the FrameworkAssembly and FrameworkClass settings and hands them to
        // ReflectionUtils.GetAssemblyTypeInstance. A missing key makes ToString throw
        // NullReferenceException, which the calling web method's catch reports as an Error
        // document; it must run before any call to WDFramework.GetType.
        WDFramework = ReflectionUtils.GetAssemblyTypeInstance(ConfigurationManager.AppSettings["FrameworkAssembly"].ToString(), ConfigurationManager.AppSettings["FrameworkClass"].ToString());
    }

    /// <summary>
    /// Replaces characters that Path.GetInvalidFileNameChars lists as invalid. A run of invalid
    /// characters becomes one underscore, "a&lt;&gt;b" gives "a_b", and trailing dots together with
    /// any invalid characters just before them become one underscore, "abc?.." gives "abc_". Names
    /// ending in ".exe", as built by ExportProcess, only ever meet the second case.
    /// </summary>
    internal static string SanitiseFileName(string name)
    {
        // Regex.Escape makes characters such as backslash literal inside the character class so
        // they cannot alter the pattern's meaning.
        string invalidFileNameChars = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
        string invalidFileNameRegex = string.Format(@"([{0}]*\.+$)|([{0}]+)", invalidFileNameChars);
        return Regex.Replace(name, invalidFileNameRegex, "_");
    }
    #endregion
}
