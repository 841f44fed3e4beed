/*
 * Builds the start-rights XML for a workflow process and exposes the designer's form, template,
 * context and authoring entry points as string-returning methods. GetProcessRightsFromServer reads
 * a security label from the input XML and looks the process up on the workflow management server.
 * If the process exists, it lists the stored user and group permissions, with user names and
 * emails filled in by GetUserDetails. Otherwise it proposes the current user and, when SharePoint
 * is enabled, the solution participant groups through AddUserXml. The remaining methods pass their
 * arguments, plus the instance's SQL or host server connection string, to frameworkBase or to a
 * plugin method found by reflection. Each turns any exception into an error string through
 * BuildErrorFromException, so callers always get a string back.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using System.Security;
using System.Security.Principal;

using SourceCode.WebDesigner.Utils;
using SourceCode.WebDesigner.FrameworkForms;
using System.Net.Sockets;
using System.Xml;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Framework.Forms.SharePoint15;
using SourceCode.WebDesigner.ContextPlugin;
using SourceCode.Categories.Client;

namespace SourceCode.WebDesigner.Framework.Forms
{
    public partial class Implementation
    {
        /// <summary>
        /// Gets the start rights of a process from the server as xml.
        /// For a new process the current user and, if enabled, the SharePoint participant groups are returned.
        /// </summary>
        public string GetProcessRightsFromServer(string LocalHostServerConnectionString, string ProcessName, string ProjectName, string CurrentUserLoginName, string InputData, bool GetK2ProcessRights, string queryString)
        {
            // userList holds the lower-cased identifiers already written to the result, and both
            // the user and group passes use it to skip duplicates; it is shared across those
            // passes and with AddUserXml.
            ArrayList userList = null;
            string returnXml = string.Empty;
            bool newProcess = false;
            SourceCode.Workflow.Management.WorkflowManagementServer wfms = null;
            SourceCode.Workflow.Management.ProcessSet processSet = null;
            SourceCode.Workflow.Management.Permissions permissions = null;

            // The SmartObject client is set up before the try block, so a failure in
            // GeneralUtils.CreateSmartObjectClient propagates to the caller instead of being
            // turned into error XML.
            SmartObjectClientServer serverEnterprise = new SmartObjectClientServer();
            GeneralUtils.CreateSmartObjectClient(ref serverEnterprise, LocalHostServerConnectionString);

            var currentPrinciple = System.Threading.Thread.CurrentPrincipal;

            string securityLabel = "";

            // Root of the result; every StartRight element built below, by both branches and by
            // AddUserXml, is appended here.
            var startRights = new XElement("StartRights");


            try
            {
                //Get the security label input, this is needed to determine which security label to use below to build the user names
                var xmlDocument = new XmlDocument();
                // LoadXml throws on malformed InputData, and SelectSingleNode returns null when
                // there is no SecurityLabel property; in both cases the exception lands in the
                // general catch and the method returns error XML.
                xmlDocument.LoadXml(InputData);
                securityLabel = xmlDocument.SelectSingleNode("InputData/Property[Name='SecurityLabel']/Value").InnerText;


                // A security label configured on the host server connection takes precedence over
                // the one sent in InputData.
                if (!String.IsNullOrEmpty(HostServerConnection.SecurityLabelName))
                {
                    securityLabel = HostServerConnection.SecurityLabelName;
                }

                // From here until it is restored, the thread principal is built from the process's
                // current Windows identity rather than the caller's principal, and the management
                // server calls below run under it.
                System.Threading.Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                // When GetK2ProcessRights is false, the server is never contacted: wfms stays null
                // and the method goes straight to the new-process defaults.
                if (GetK2ProcessRights)
                {
                    wfms = new SourceCode.Workflow.Management.WorkflowManagementServer();
                    wfms.CreateConnection();
                    wfms.Connection.Open(LocalHostServerConnectionString);
                    try
                    {
                        // Both indexers throw KeyNotFoundException when either the project folder
                        // or the process set is absent, and the process is then treated as new;
                        // any other exception from the connection or lookup falls through to the
                        // outer catch blocks.
                        processSet = wfms.GetProcessFolders()[ProjectName].ProcessSets[ProcessName];
                    }
                    catch (KeyNotFoundException)
                    {
                        newProcess = true;

                    }

                }
                else
                    newProcess = true;

                // Disposing the SmartObject connection at the end of this block means
                // GetUserDetails may only be called inside it.
                using (serverEnterprise.Connection)
                {
                    if (!newProcess)
                    {
                        // This branch runs only when the process set was found, so wfms and
                        // processSet are both non-null here.
                        permissions = wfms.GetProcessUserPermissions(processSet.ProcSetID);

                        userList = new ArrayList();
                        for (int i = 0; i < permissions.Count; i++)
                        {
                            string displayName = "";
                            string userEmail = "";
                            // Names without a colon get the security label prefixed. For example,
                            // with label "LBL", "dom\jdoe" becomes "LBL:dom\jdoe", while
                            // "X:dom\jdoe" is kept unchanged.
                            string userFQN = permissions[i].UserName.Contains(":") ? permissions[i].UserName : securityLabel + ":" + permissions[i].UserName;
                            // The lookup runs before the duplicate check, so a repeated user still
                            // costs one SmartObject call.
                            GetUserDetails(userFQN, ref serverEnterprise, ref displayName, ref userEmail, securityLabel);
                            // The comparison is on the lower-cased FQN, so "LBL:Dom\JDoe" and
                            // "lbl:dom\jdoe" produce a single entry; the first permission row seen
                            // for that user wins.
                            if (!userList.Contains(userFQN.ToLower()))
                            {
                                string linkValue = Resources.UserDisplayName;
                                string displayType = "user";

                                var startRight = new XElement("StartRight");
                                var destination = new XElement("Destination");
                                startRight.Add(destination);
                                destination.Add(new XAttribute("email", userEmail));
                                destination.Add(new XAttribute("type", displayType));
                                destination.Add(new XAttribute("displayname", displayName));
                                destination.Add(new XAttribute("displayType", linkValue));
                                destination.Add(new XAttribute("resolver", "CALRELIO"));
                                destination.Add(new XElement("Value", userFQN));
                                // Boolean.ToString writes "True" or "False", the same spelling
                                // used for the hard-coded defaults in the new-process branch.
                                startRight.Add(new XElement("Start", permissions[i].Start.ToString()));
                                startRight.Add(new XElement("View", permissions[i].View.ToString()));
                                startRight.Add(new XElement("ViewParticipate", permissions[i].ViewPart.ToString()));
                                startRight.Add(new XElement("Admin", permissions[i].Admin.ToString()));
                                startRights.Add(startRight);
                                userList.Add(userFQN.ToLower());
                            }
                        }

                        permissions = null;
                        // Group permissions are read after users and checked against the same
                        // userList, so a group whose lower-cased name equals an already listed
                        // user FQN is not written.
                        permissions = wfms.GetProcessGroupPermissions(processSet.ProcSetID);
                        for (int i = 0; i < permissions.Count; i++)
                        {
                            if (!userList.Contains(permissions[i].GroupName.ToLower()))
                            {
                                string linkValue = Resources.GroupDisplayName;
                                string displayType = "group";
                                var startRight = new XElement("StartRight");
                                var destination = new XElement("Destination");
                                startRight.Add(destination);
                                destination.Add(new XAttribute("type", displayType));
                                // The display name drops everything before the first colon and
                                // keeps only the second segment. For example, "SP:Owners" shows as
                                // "Owners" and "A:B:C" shows as "B", while a name without a colon
                                // is shown whole.
                                destination.Add(new XAttribute("displayname", permissions[i].GroupName.Contains(":") ? permissions[i].GroupName.Split(':')[1] : permissions[i].GroupName));
                                destination.Add(new XAttribute("displayType", linkValue));
                                destination.Add(new XAttribute("resolver", "CALRELIO"));
                                // Unlike users, the group value is written exactly as stored, with
                                // no security label added.
                                destination.Add(new XElement("Value", $"{permissions[i].GroupName}"));
                                startRight.Add(new XElement("Start", permissions[i].Start));
                                startRight.Add(new XElement("View", permissions[i].View));
                                startRight.Add(new XElement("ViewParticipate", permissions[i].ViewPart));
                                startRight.Add(new XElement("Admin", permissions[i].Admin));
                                startRights.Add(startRight);
                                userList.Add($"{permissions[i].GroupName.ToLower()}");
                            }
                        }

                      
                    }
                    else
                    {
                        // In this new-process branch, nothing is read from the server's permission
                        // tables, and the result is built from defaults.
                        userList = new ArrayList();

                        if (currentPrinciple != null)
                        {
                            System.Threading.Thread.CurrentPrincipal = currentPrinciple;
                        }

                        //add the current user, and the participant groups if sharepoint is enabled
                        XElement xmlInput = XElement.Parse(InputData);
                        // ReadInputData is given the parsed InputData, and a null result for the
                        // SharePoint flag skips the group step below.
                        string isSPEnabled = Helpers.ReadInputData(xmlInput, "IsSharepoint2013ProcessEnabled");

                        string spUrl = Helpers.ReadInputData(xmlInput, "SharePointSiteURL");
                        List<string> solutionParticipants = new List<string>();
                        string displayName = "";
                        string userEmail = "";
                        // The current user's FQN comes from the instance's UserName member and is
                        // used as-is, with no security label prefix.
                        string userFQN = UserName;

                        GetUserDetails(userFQN, ref serverEnterprise, ref displayName, ref userEmail, securityLabel);
                        // userList was just created empty, so this check always passes and the
                        // current user is always the first StartRight.
                        if (!userList.Contains(userFQN.ToLower()))
                        {
                            string linkValue = Resources.UserDisplayName;
                            string displayType = "user";

                            var startRight = new XElement("StartRight");
                            // Entries proposed for a new process carry action="change", which the
                            // existing-permission entries above do not.
                            var actionAttribute = new XAttribute("action", "change");
                            startRight.Add(actionAttribute);
                            var destination = new XElement("Destination");
                            startRight.Add(destination);
                            destination.Add(new XAttribute("email", userEmail));
                            destination.Add(new XAttribute("type", displayType));
                            destination.Add(new XAttribute("displayname", displayName));
                            destination.Add(new XAttribute("displayType", linkValue));
                            destination.Add(new XAttribute("resolver", "CALRELIO"));
                            destination.Add(new XElement("Value", userFQN));
                            // The current user is given Start, View and Admin but not
                            // ViewParticipate.
                            startRight.Add(new XElement("Start", "True"));
                            startRight.Add(new XElement("View", "True"));
                            startRight.Add(new XElement("ViewParticipate", "False"));
                            startRight.Add(new XElement("Admin", "True"));
                            startRights.Add(startRight);
                            userList.Add(userFQN.ToLower());
                        }

                        // Boolean.Parse accepts only "true" or "false" in any letter case; any
                        // other non-null value throws FormatException and the whole call returns
                        // error XML.
                        if (isSPEnabled != null && Boolean.Parse(isSPEnabled))
                        {
                            // This uses the instance's HostServerConnectionString, not the
                            // LocalHostServerConnectionString argument.
                            solutionParticipants = SharePoint15.Implementation.GetSolutionParticipantGroups(spUrl, HostServerConnectionString);

                            //create the loggedInUserData
                            XElement loggedInUserData = new XElement("Destinations");
                            // With groups A then B, the first pass sends [A] and adds SP:A. The
                            // second pass sends [A, B]; SP:A is skipped through userList and only
                            // SP:B is added, so each group appears exactly once.
                            foreach (var identity in solutionParticipants)
                            {
                                // The element's text value is the label-prefixed identity, for
                                // example "SP:Owners", and that text becomes the StartRight Value
                                // and the duplicate key in AddUserXml.
                                loggedInUserData.Add(new XElement("Destination",
                                                                                        new XAttribute("type", "group"),
                                                                                        new XAttribute("displaytype", Resources.GroupDisplayName),
                                                                                        new XAttribute("label", "SP"),
                                                                                        new XAttribute("email", ""),
                                                                                        new XAttribute("displayname", identity),
                                                                                        new XAttribute("resolver", "CALRELIO"),
                                                                                        $"SP:{identity}")
                                                        );
                                // Participant groups get Start and View but not ViewParticipate or
                                // Admin, unlike the current user above.
                                XElement defaultPermissions = new XElement("DefaultPermissions");
                                defaultPermissions.Add(new XElement("Start", "True"));
                                defaultPermissions.Add(new XElement("View", "True"));
                                defaultPermissions.Add(new XElement("ViewParticipate", "False"));
                                defaultPermissions.Add(new XElement("Admin", "False"));
                                AddUserXml(userList, securityLabel, startRights, "group", identity, loggedInUserData.ToString(), defaultPermissions);
                            }

                        }
                    }

                    //if there are start rights, flag whether the process is deployed.
                    if( startRights.Elements().Count() > 0)
                        startRights.Add(new XAttribute("deployed", !newProcess));

                    // The deployed attribute has just been set to true when the process set was
                    // found and false otherwise. It is only added when at least one StartRight
                    // exists, so an empty result has no deployed flag.
                    returnXml = startRights.ToString();
                }
            }
            catch (SocketException sk)
            {

                // For this one socket error code, the caller gets a fixed message from
                // Resources.K2Server inside an Error element. Every other socket error goes
                // through BuildErrorFromException like any other exception.
                if (sk.ErrorCode == 10061)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml("<Error></Error>");
                    doc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
                    returnXml = doc.OuterXml;
                }
                else
                    returnXml = BuildErrorFromException(sk);
            }
            catch (Exception ex)
            {
                returnXml = BuildErrorFromException(ex);
            }
            finally
            {
                serverEnterprise = null;
                if (userList != null)
                    userList = null;
                // wfms is non-null only when GetK2ProcessRights was true. Its connection is closed
                // here whether the lookup succeeded, threw KeyNotFoundException or failed with any
                // other exception.
                if (wfms != null)
                {
                    if (wfms.Connection != null)
                        wfms.Connection.Close();
                    wfms = null;
                }
                if (processSet != null)
                    processSet = null;
                if (permissions != null)
                    permissions = null;
                if(currentPrinciple != null)
                {
                    //Reset current thread being executed within using the original current principle
                    System.Threading.Thread.CurrentPrincipal = currentPrinciple;
              }
            }
            // The result is either the StartRights XML or an Error document; exceptions raised
            // inside the try block are not rethrown.
            return returnXml;
        }

        /// <summary>
        /// Appends one StartRight per child of the Destinations XML whose lower-cased text is not
        /// yet in addedUsers, and adds each new key to that list. Email, display name and display
        /// type are copied from the source element. The source attribute "displaytype" is written
        /// out as "displayType", and a missing email, displayname or displaytype attribute throws
        /// NullReferenceException. The type always comes from the argument, whatever the source
        /// element says.
        /// </summary>
        private static void AddUserXml(ArrayList addedUsers, string SecurityLabel, XElement elReturnValue, string type, string searchValue, string loggedInUserData, XElement defaultPermissions)
        {
            var returnXml = XElement.Parse(loggedInUserData);
            foreach (var destination in returnXml.Elements())
            {
                if (!addedUsers.Contains(destination.Value.ToLower()))
                {
                    // The key is added before the element is built, so a later element with the
                    // same text in any letter case is skipped even within one call.
                    addedUsers.Add(destination.Value.ToLower());
                    var startRight = new XElement("StartRight");
                    var actionAttribute = new XAttribute("action", "change");
                    startRight.Add(actionAttribute);
                    var newElement = new XElement("Destination");
                    startRight.Add(newElement);
                    var emailAttribute = new XAttribute("email", destination.Attribute("email").Value);
                    var typeAttribute = new XAttribute("type", type);
                    var displaynameAttribute = new XAttribute("displayname", destination.Attribute("displayname").Value);
                    var destinationDispalyTypeAttr = new XAttribute("displayType", destination.Attribute("displaytype").Value);
                    var destinationResolverAttr = new XAttribute("resolver", "CALRELIO");
                    newElement.Add(emailAttribute);
                    newElement.Add(typeAttribute);
                    newElement.Add(displaynameAttribute);
                    newElement.Add(destinationDispalyTypeAttr);
                    newElement.Add(destinationResolverAttr);
                    XElement value = new XElement("Value");
                    value.Value = destination.Value;
                    newElement.Add(value);
                    // These defaults (Start and View granted, ViewParticipate and Admin not) apply
                    // only when defaultPermissions lacks the matching child. Each child present
                    // overrides its default with its own text, unchanged.
                    string startRightPermission = "True";
                    string viewRightPermission = "True";
                    string viewPRightPermission = "False";
                    string adminRightPermission = "False";
                    if (defaultPermissions.Element("Start") != null)
                        startRightPermission = defaultPermissions.Element("Start").Value;
                    if (defaultPermissions.Element("View") != null)
                        viewRightPermission = defaultPermissions.Element("View").Value;
                    if (defaultPermissions.Element("ViewParticipate") != null)
                        viewPRightPermission = defaultPermissions.Element("ViewParticipate").Value;
                    if (defaultPermissions.Element("Admin") != null)
                        adminRightPermission = defaultPermissions.Element("Admin").Value;
                    startRight.Add(new XElement("Start", startRightPermission));
                    startRight.Add(new XElement("View", viewRightPermission));
                    startRight.Add(new XElement("ViewParticipate", viewPRightPermission));
                    startRight.Add(new XElement("Admin", adminRightPermission));
                    elReturnValue.Add(startRight);
                }
            }
        }

        /// <summary>
        /// Gets the user's display name and email address from the UMUser SmartObject
        /// </summary>
        private void GetUserDetails(string UserName, ref SmartObjectClientServer server, ref string DisplayName, ref string EMail, string SecurityLabel)
        {
            // Reads the user's display name and email from the UMUser SmartObject's
            // Get_User_Details method, keyed by the FQN. The connection is not opened here, so the
            // caller must hold an open client.
            SmartObject CheckIfUserExist = server.GetSmartObject("UMUser");
            CheckIfUserExist.MethodToExecute = "Get_User_Details";
            CheckIfUserExist.GetMethod("Get_User_Details").InputProperties["FQN"].Value = UserName;

            // ExecuteScalar returns a SmartObject whose return properties carry the result; both
            // values are read from the same method on that object.
            SmartObject so = server.ExecuteScalar(CheckIfUserExist);
            DisplayName = so.GetMethod("Get_User_Details").ReturnProperties["DisplayName"].Value;
            EMail = so.GetMethod("Get_User_Details").ReturnProperties["EMail"].Value;
        }

        /// <summary>
        /// Called when the form is loaded.
        /// </summary>
        public string InitializeForm(string InputData)
        {
            // Always returns an empty string and ignores InputData.
            return "";
        }

        /// <summary>
        /// Software Impromement Program
        /// </summary>
        public string SoftwareImpromentProgram()
        {
            // Always returns the string "false", not a boolean.
            return "false";
        }

        /// <summary>
        /// Called to validate the form.
        /// </summary>
        public string ValidateForm(string InputData)
        {
            // Always returns an empty string, whatever InputData holds.
            return "";
        }

        /// <summary>
        /// Search destinations
        /// </summary>
        public string DestinationSearch(string SearchValue, string Type, string Label, string ExtraData, string queryString)
        {
            string ret = "";

            try
            {
                // The label "SP" in any letter case is passed through unchanged; such searches
                // skip the rewrite below.
                if (!string.IsNullOrEmpty(Label) && Label.ToUpper() == "SP")
                {
                    return frameworkBase.DestinationSearch(SearchValue, Type, Label, ExtraData, HostServerConnectionString, queryString);
                }

                // For any other search, a colon in the current UserName replaces the caller's
                // label with the part before the first colon. For example, "LBL:dom\jdoe" searches
                // under "LBL"; without a colon, the caller's label is kept.
                if (UserName.Contains(":"))
                    Label = UserName.Split(':')[0];

                ret = frameworkBase.DestinationSearch(SearchValue, Type, Label, ExtraData, HostServerConnectionString, queryString);
            }
            catch (Exception ex)
            {
                ret = BuildErrorFromException(ex);
            }

            return ret;
        }

        /// <summary>
        /// Get Context Data
        /// </summary>
        public string GetContextData(string InputData, string Implementation)
        {
            string ret = "";

            try
            {
                // Context data is read through frameworkBase with the instance's SQL connection
                // string; any failure becomes error text.
                ret = frameworkBase.GetContextData(InputData, SqlConnectionString, Implementation);
            }
            catch (Exception ex)
            {
                ret = BuildErrorFromException(ex);
            }

            return ret;
        }

        /// <summary>
        /// Handle On Demand ContextData
        /// </summary>
        public string GetOnDemandContextData(string QueryString, string Data, string ContextAssembly, string ContextClass, string ContextMethod, string Name, string Type)
        {
            object objContext = null;
            string ret = "";

            try
            {
                // The context type is loaded by assembly and class name. If the type has
                // SetHostServer, it is called first with the host server connection, before the
                // requested method runs.
                objContext = ReflectionUtils.GetAssemblyTypeInstance(ContextAssembly, ContextClass);

                FrameWorkPlugin fwContext = new FrameWorkPlugin();

                System.Reflection.MethodInfo mHostServerInfo = ReflectionUtils.GetMethodByType(objContext.GetType(), "SetHostServer");
                if (mHostServerInfo != null)
                {
                    mHostServerInfo.Invoke(objContext, new object[] { this.HostServerConnection });
                }

                System.Reflection.MethodInfo URLMethodInfo = ReflectionUtils.GetMethodByType(objContext.GetType(), ContextMethod);
                object[] args = null;

                // The context method must accept four strings in this order: Name, Type, Data,
                // then the SQL connection string. Convert.ChangeType to string leaves string
                // values as they are.
                args = new object[4];
                args[0] = Convert.ChangeType(Name, typeof(string));
                args[1] = Convert.ChangeType(Type, typeof(string));
                args[2] = Convert.ChangeType(Data, typeof(string));
                args[3] = Convert.ChangeType(SqlConnectionString, typeof(string));

                // A null return from the context method makes ToString throw, and the catch then
                // returns error text instead of a value.
                ret = URLMethodInfo.Invoke(objContext, args).ToString();
            }
            catch (Exception ex)
            {
                ret = BuildErrorFromException(ex);
            }

            return ret;
        }

        /// <summary>
        /// Handle On Demand ContextData with Parameter
        /// </summary>
        public string GetOnDemandContextDataWithParameter(string QueryString, string Data, string ContextAssembly, string ContextClass, string ContextMethod, string Name, string Type, string ContextParameter)
        {
            object objContext = null;
            string ret = "";

            try
            {
                // Works like GetOnDemandContextData, including the optional SetHostServer call,
                // but passes a fifth string argument.
                objContext = ReflectionUtils.GetAssemblyTypeInstance(ContextAssembly, ContextClass);

                FrameWorkPlugin fwContext = new FrameWorkPlugin();

                System.Reflection.MethodInfo mHostServerInfo = ReflectionUtils.GetMethodByType(objContext.GetType(), "SetHostServer");
                if (mHostServerInfo != null)
                {
                    mHostServerInfo.Invoke(objContext, new object[] { this.HostServerConnection });
                }

                System.Reflection.MethodInfo URLMethodInfo = ReflectionUtils.GetMethodByType(objContext.GetType(), ContextMethod);
                object[] args = null;

                // ContextParameter goes in fourth place, before the SQL connection string, so the
                // target method must take Name, Type, Data, ContextParameter and the connection
                // string in that order.
                args = new object[5];
                args[0] = Convert.ChangeType(Name, typeof(string));
                args[1] = Convert.ChangeType(Type, typeof(string));
                args[2] = Convert.ChangeType(Data, typeof(string));
                args[3] = Convert.ChangeType(ContextParameter, typeof(string));
                args[4] = Convert.ChangeType(SqlConnectionString, typeof(string));

                ret = URLMethodInfo.Invoke(objContext, args).ToString();
            }
            catch (Exception ex)
            {
                ret = BuildErrorFromException(ex);
            }
            finally
            {
                objContext = null;
            }

            return ret;
        }

        /// <summary>
        /// Handle On Demand Context data Input data
        /// </summary>
        public string GetOnDemandContextDataWithInputData(string ContextAssembly, string ContextClass, string ContextMethod, string InputData, string ContextParameter)
        {
            object objContext = null;
            string ret = "";

            try
            {
                // This variant passes no names and no connection string. After the optional
                // SetHostServer call, the context method receives only InputData and
                // ContextParameter.
                objContext = ReflectionUtils.GetAssemblyTypeInstance(ContextAssembly, ContextClass);

                FrameWorkPlugin fwContext = new FrameWorkPlugin();

                System.Reflection.MethodInfo mHostServerInfo = ReflectionUtils.GetMethodByType(objContext.GetType(), "SetHostServer");
                if (mHostServerInfo != null)
                {
                    mHostServerInfo.Invoke(objContext, new object[] { this.HostServerConnection });
                }

                System.Reflection.MethodInfo URLMethodInfo = ReflectionUtils.GetMethodByType(objContext.GetType(), ContextMethod);
                object[] args = null;

                args = new object[2];
                args[0] = Convert.ChangeType(InputData, typeof(string));
                args[1] = Convert.ChangeType(ContextParameter, typeof(string));

                ret = URLMethodInfo.Invoke(objContext, args).ToString();
            }
            catch (Exception ex)
            {
                ret = BuildErrorFromException(ex);
            }
            finally
            {
                objContext = null;
            }

            return ret;
        }

        /// <summary>
        /// Get Outcome Templates
        /// </summary>
        public string GetOutcomeTemplates()
        {
            string ret = "";

            try
            {
                // The outcome templates are read with the instance's SQL connection string.
                ret = frameworkBase.GetOutcomeTemplates(this.SqlConnectionString);
            }
            catch (Exception ex)
            {
                ret = BuildErrorFromException(ex);
            }

            return ret;
        }

        /// <summary>
        /// Save Process Template
        /// </summary>
        public string SaveProcessTemplate(int Id, string UserName, string Template, string Description, string TemplateXML, string Type)
        {
            string ret = "";

            try
            {
                // The SQL connection string is placed between TemplateXML and Type, matching the
                // parameter order frameworkBase.SaveProcessTemplate takes.
                ret = frameworkBase.SaveProcessTemplate(Id, UserName, Template, Description, TemplateXML, this.SqlConnectionString, Type);
            }
            catch (Exception ex)
            {
                ret = BuildErrorFromException(ex);
            }

            return ret;
        }

        /// <summary>
        /// Get Process Templates
        /// </summary>
        public string GetProcessTemplates(string UserName, string Type)
        {
            string ret = "";

            try
            {
                // Templates are looked up by user name and type through frameworkBase with the SQL
                // connection string.
                ret = frameworkBase.GetProcessTemplates(UserName, this.SqlConnectionString, Type);
            }
            catch (Exception ex)
            {
                ret = BuildErrorFromException(ex);
            }

            return ret;
        }

        /// <summary>
        /// Get Process Template
        /// </summary>
        public string GetProcessTemplate(int Id)
        {
            string ret = "";

            try
            {
                // A single template is fetched by its integer Id.
                ret = frameworkBase.GetProcessTemplate(Id, this.SqlConnectionString);
            }
            catch (Exception ex)
            {
                ret = BuildErrorFromException(ex);
            }

            return ret;
        }

        /// <summary>
        /// Delete Process Template
        /// </summary>
        public string DeleteProcessTemplates(int Id, string UserName)
        {
            string ret = "";

            try
            {
                // Deletion passes both the Id and UserName to frameworkBase along with the SQL
                // connection string.
                ret = frameworkBase.DeleteProcessTemplates(Id, UserName, this.SqlConnectionString);
            }
            catch (Exception ex)
            {
                ret = BuildErrorFromException(ex);
            }

            return ret;
        }

        /// <summary>
        /// Get Process Events
        /// </summary>
        public string GetProcessEvents(string ContextType, string UserName)
        {
            string ret = "";

            try
            {
                // Here the SQL connection string comes first, ahead of ContextType and UserName.
                ret = frameworkBase.GetProcessEvents(this.SqlConnectionString, ContextType, UserName);
            }
            catch (Exception ex)
            {
                ret = BuildErrorFromException(ex);
            }

            return ret;
        }

        /// <summary>
        /// Get Process Event
        /// </summary>
        public string GetProcessEventItem(int EventId, string wizardType)
        {
            string ret = "";

            try
            {
                // The SQL connection string sits between EventId and wizardType.
                ret = frameworkBase.GetProcessEventItem(EventId, this.SqlConnectionString, wizardType);
            }
            catch (Exception ex)
            {
                ret = BuildErrorFromException(ex);
            }

            return ret;
        }

        /// <summary>
        /// Get Process XML History List
        /// </summary>
        public string GetProcessXMLHistoryList(int Id, string InputData, string UserName)
        {
            string ret = "";

            try
            {
                // InputData and UserName follow the connection string in this call.
                ret = frameworkBase.GetProcessXMLHistoryList(Id, this.SqlConnectionString, InputData, UserName);
            }
            catch (Exception ex)
            {
                ret = BuildErrorFromException(ex);
            }

            return ret;
        }

        /// <summary>
        /// Get Process XMLHistory Xml
        /// </summary>
        public string GetProcessXMLHistoryXml(int Id, int HistoryId, string UserName)
        {
            string ret = "";

            try
            {
                // Both the process Id and the HistoryId are passed, with the connection string
                // after them.
                ret = frameworkBase.GetProcessXMLHistoryXml(Id, HistoryId, this.SqlConnectionString, UserName);
            }
            catch (Exception ex)
            {
                ret = BuildErrorFromException(ex);
            }

            return ret;
        }

        /// <summary>
        /// Get Personal Processes
        /// </summary>
        public string GetPersonalProcesses(string UserName, string InputData)
        {
            string ret = "";

            try
            {
                // Personal, shared and reusable process lists all pass UserName, InputData and the
                // SQL connection string in this same order.
                ret = frameworkBase.GetPersonalProcesses(UserName, InputData, this.SqlConnectionString);
            }
            catch (Exception ex)
            {
                ret = BuildErrorFromException(ex);
            }

            return ret;
        }

        /// <summary>
        /// Get Shared Processes
        /// </summary>
        public string GetSharedProcesses(string UserName, string InputData)
        {
            string ret = "";

            try
            {
                ret = frameworkBase.GetSharedProcesses(UserName, InputData, this.SqlConnectionString);
            }
            catch (Exception ex)
            {
                ret = BuildErrorFromException(ex);
            }

            return ret;
        }


        /// <summary>
        /// Get Reusable Processes
        /// </summary>
        public string GetReusableProcesses(string UserName, string InputData)
        {
            string ret = "";

            try
            {
                // Like the two methods above, only the frameworkBase method called differs.
                ret = frameworkBase.GetReusableProcesses(UserName, InputData, this.SqlConnectionString);
            }
            catch (Exception ex)
            {
                ret = BuildErrorFromException(ex);
            }

            return ret;
        }

        /// <summary>
        /// Get SmartObject Inputs
        /// </summary>
        public string GetSmartObjectInputs(string InputData, string ExtraData)
        {
            string ret = "";

            try
            {
                // No connection string is passed; only InputData and ExtraData reach
                // frameworkBase.
                ret = frameworkBase.GetSmartObjectInputs(InputData, ExtraData);
            }
            catch (Exception ex)
            {
                ret = BuildErrorFromException(ex);
            }

            return ret;
        }

        /// <summary>
        /// Get SmartObject Fields
        /// </summary>
        public string GetSmartObjectFields(string InputData, string ExtraData)
        {
            string ret = "";

            try
            {
                // Like GetSmartObjectInputs, this passes only InputData and ExtraData.
                ret = frameworkBase.GetSmartObjectFields(InputData, ExtraData);
            }
            catch (Exception ex)
            {
                ret = BuildErrorFromException(ex);
            }

            return ret;
        }

        /// <summary>
        /// Get Categories
        /// </summary>
        public string GetCategories()
        {
            string ret = "";

            try
            {
                // Categories use the host server connection string rather than the SQL connection
                // string.
                ret = frameworkBase.GetCategories(HostServerConnectionString);
            }
            catch (Exception ex)
            {
                ret = BuildErrorFromException(ex);
            }

            return ret;
        }

        /// <summary>
        /// Add Category
        /// </summary>
        public string AddCategory(int CategoryId, string CategoryName, string CategoryDescription)
        {
            string ret = "";

            try
            {
                // The host server connection string is passed first, followed by the category's
                // id, name and description.
                ret = frameworkBase.AddCategory(HostServerConnectionString, CategoryId, CategoryName, CategoryDescription);
            }
            catch (Exception ex)
            {
                ret = BuildErrorFromException(ex);
            }

            return ret;
        }

        /// <summary>
        /// Build the process through the authoring plugin.
        /// </summary>
        public string Buildprocess(string LocalHostServerConnectionString, string UserName, int ProcessID, string InputData, string ProcessXML,
            string AuthoringAssembly, string AuthoringClass, string AuthoringGenerateMethod)
        {
            string sResult = "";
            object objAuthoring = null;
            object[] args = null;

            if (string.IsNullOrEmpty(sResult))
            {
                try
                {
                    // The authoring plugin is created by reflection. SetHostServer and
                    // SetFramework are each called when present, and SetFramework receives this
                    // instance, before the generate method is invoked.
                    objAuthoring = ReflectionUtils.GetAssemblyTypeInstance(AuthoringAssembly, AuthoringClass);

                    System.Reflection.MethodInfo mHostServerInfo = ReflectionUtils.GetMethodByType(objAuthoring.GetType(), "SetHostServer");
                    if (mHostServerInfo != null)
                    {
                        mHostServerInfo.Invoke(objAuthoring, new object[] { this.HostServerConnection });
                    }

                    System.Reflection.MethodInfo mFrameworkInfo = ReflectionUtils.GetMethodByType(objAuthoring.GetType(), "SetFramework");
                    if (mFrameworkInfo != null)
                    {
                        mFrameworkInfo.Invoke(objAuthoring, new object[] { this });
                    }

                    System.Reflection.MethodInfo Method = ReflectionUtils.GetMethodByType(objAuthoring.GetType(), AuthoringGenerateMethod);

                    args = new object[7];
                    // Each argument's conversion target is its own runtime type, so a null
                    // LocalHostServerConnectionString, UserName, InputData or ProcessXML throws
                    // NullReferenceException here and the method returns error text.
                    args[0] = Convert.ChangeType(LocalHostServerConnectionString, LocalHostServerConnectionString.GetType());
                    args[1] = Convert.ChangeType(UserName, UserName.GetType());
                    // ProcessID is passed as a boxed int, so the generate method's third parameter
                    // must be an int.
                    args[2] = Convert.ChangeType(ProcessID, ProcessID.GetType());
                    args[3] = Convert.ChangeType(InputData, InputData.GetType());
                    args[4] = Convert.ChangeType(ProcessXML, ProcessXML.GetType());
                    args[5] = Convert.ChangeType(this.SqlConnectionString, typeof(string));
                    args[6] = Convert.ChangeType(this.HostServerConnectionString, typeof(string));

                    // The generate method must take seven parameters: local host connection, user
                    // name, process id, input data, process XML, SQL connection string and host
                    // server connection string.
                    sResult = Method.Invoke(objAuthoring, args).ToString();
                }
                catch (Exception ex)
                {
                    sResult = BuildErrorFromException(ex);
                }
                finally
                {
                    objAuthoring = null;
                    args = null;
                }
            }

            return sResult;
        }

        /// <summary>
        /// Export the process.
        /// </summary>
        public string Exportprocess(string UserName, int ProcessID, string InputData, string ProcessXML,
            string AuthoringAssembly, string AuthoringClass, string AuthoringExportMethod)
        {
            string sResult = "";
            object objAuthoring = null;
            object[] args = null;

            if (string.IsNullOrEmpty(sResult))
            {
                try
                {
                    // The plugin is set up the same way as in Buildprocess, with optional
                    // SetHostServer and SetFramework calls, but the export method takes no local
                    // host connection string.
                    objAuthoring = ReflectionUtils.GetAssemblyTypeInstance(AuthoringAssembly, AuthoringClass);

                    System.Reflection.MethodInfo mHostServerInfo = ReflectionUtils.GetMethodByType(objAuthoring.GetType(), "SetHostServer");
                    if (mHostServerInfo != null)
                    {
                        mHostServerInfo.Invoke(objAuthoring, new object[] { this.HostServerConnection });
                    }

                    System.Reflection.MethodInfo mFrameworkInfo = ReflectionUtils.GetMethodByType(objAuthoring.GetType(), "SetFramework");
                    if (mFrameworkInfo != null)
                    {
                        mFrameworkInfo.Invoke(objAuthoring, new object[] { this });
                    }

                    System.Reflection.MethodInfo Method = ReflectionUtils.GetMethodByType(objAuthoring.GetType(), AuthoringExportMethod);

                    // The export method receives six parameters: user name, process id, input
                    // data, process XML, SQL connection string and host server connection string.
                    args = new object[6];
                    args[0] = Convert.ChangeType(UserName, UserName.GetType());
                    args[1] = Convert.ChangeType(ProcessID, ProcessID.GetType());
                    args[2] = Convert.ChangeType(InputData, InputData.GetType());
                    args[3] = Convert.ChangeType(ProcessXML, ProcessXML.GetType());
                    args[4] = Convert.ChangeType(this.SqlConnectionString, typeof(string));
                    args[5] = Convert.ChangeType(this.HostServerConnectionString, typeof(string));

                    sResult = Method.Invoke(objAuthoring, args).ToString();
                }
                catch (Exception ex)
                {
                    // Errors here are built with GeneralUtils.BuildErrorFromException directly,
                    // unlike the other methods, which call BuildErrorFromException on this class.
                    sResult = GeneralUtils.BuildErrorFromException(ex);
                }
                finally
                {
                    objAuthoring = null;
                    args = null;
                }
            }

            return sResult;
        }
    }
}
