/*
 * Exposes the designer's saved-process, favourites, wizard-restriction and SmartObject operations
 * as methods of the Implementation partial class. Most methods pass the call to frameworkBase
 * along with this instance's SQL or host-server connection string. They turn any exception into an
 * error string, so callers check the returned text for an Error element instead of catching. A
 * numeric result from saving a process triggers further steps: category linking, workflow updates
 * in the FormsSP context and sharing of new processes. Deployment creates an authoring class by
 * reflection, runs optional setup hooks and then calls its export method. Wizard-restriction
 * methods check admin permissions first and let exceptions propagate.
 */
using Newtonsoft.Json;
using SourceCode.Categories.Client;
using SourceCode.Forms.Utilities;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Framework.Forms.SharePoint15;
using SourceCode.WebDesigner.FrameworkForms;
using SourceCode.WebDesigner.Utils;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.Framework.Forms
{
    public partial class Implementation
    {
        /// <summary>
        /// Deploys the process through the specified authoring assembly, passing the status along.
        /// </summary>
        /// <param name="UserName">Name of the user.</param>
        /// <param name="ProcessID">The process ID.</param>
        /// <param name="InputData">The input data.</param>
        /// <param name="ProcessXML">The process XML.</param>
        /// <param name="AuthoringAssembly">The authoring assembly.</param>
        /// <param name="AuthoringClass">The authoring class.</param>
        /// <param name="AuthoringExportMethod">The authoring export method.</param>
        /// <param name="Status">The status.</param>
        /// <returns></returns>
        public string DeployprocessWithStatus(string UserName, int ProcessID, string InputData, string ProcessXML, string AuthoringAssembly, string AuthoringClass, string AuthoringExportMethod, string Status)
        {
            // Every outcome is returned through this string rather than thrown: either the export
            // method's result or a formatted exception.
            string response = "";
            object authoringInstance = null;
            object[] parameters = null;

            if (string.IsNullOrEmpty(response))
            {
                try
                {
                    // Creates an instance of the named class from the named assembly. If that
                    // fails, this call or the GetType call on the next line ends in the catch
                    // block below.
                    authoringInstance = ReflectionUtils.GetAssemblyTypeInstance(AuthoringAssembly, AuthoringClass);

                    // SetHostServer and SetFramework are optional hooks, each invoked only when
                    // the authoring type has a method of that name. Both run before the export
                    // method is invoked.
                    MethodInfo setHostServerMethod = ReflectionUtils.GetMethodByType(authoringInstance.GetType(), "SetHostServer");
                    if (setHostServerMethod != null)
                    {
                        // The live host-server connection object is handed over here, while the
                        // export call below receives only the connection string.
                        setHostServerMethod.Invoke(authoringInstance, new object[] { this.HostServerConnection });
                    }

                    MethodInfo setFrameworkMethod = ReflectionUtils.GetMethodByType(authoringInstance.GetType(), "SetFramework");
                    if (setFrameworkMethod != null)
                    {
                        // Passing this gives the authoring class a reference back to this
                        // Implementation instance.
                        setFrameworkMethod.Invoke(authoringInstance, new object[] { this });
                    }

                    // The export method is looked up by the caller-supplied name. An unknown name
                    // makes the Invoke call below throw, and the caller gets an error string.
                    MethodInfo exportMethod = ReflectionUtils.GetMethodByType(authoringInstance.GetType(), AuthoringExportMethod);
                    // The export method must accept seven arguments in this order: user name,
                    // process id, input data, process XML, SQL connection string, host-server
                    // connection string and status. Reflection rejects a different parameter count
                    // or incompatible types with an exception.
                    parameters = new object[7];
                    // Converting a value to its own runtime type leaves it unchanged. Calling
                    // GetType on a null argument throws, so a null UserName, InputData, ProcessXML
                    // or Status ends in the catch block.
                    parameters[0] = Convert.ChangeType(UserName, UserName.GetType());
                    parameters[1] = Convert.ChangeType(ProcessID, ProcessID.GetType());
                    parameters[2] = Convert.ChangeType(InputData, InputData.GetType());
                    parameters[3] = Convert.ChangeType(ProcessXML, ProcessXML.GetType());
                    // The two connection strings always come from this instance, never from the
                    // caller.
                    parameters[4] = Convert.ChangeType(this.SqlConnectionString, typeof(string));
                    parameters[5] = Convert.ChangeType(this.HostServerConnectionString, typeof(string));
                    parameters[6] = Convert.ChangeType(Status, Status.GetType());
                    // ToString turns the result into text, so the export method may return any
                    // object. A null result throws at this point and is reported as an error.
                    response = exportMethod.Invoke(authoringInstance, parameters).ToString();
                }
                catch (Exception ex)
                {
                    // Exceptions raised inside the export method arrive wrapped by reflection and
                    // are formatted into the response instead of propagating.
                    response = GeneralUtils.BuildErrorFromException(ex);
                }
                finally
                {
                    authoringInstance = null;
                    parameters = null;
                }
            }

            return response;
        }

        /// <summary>
        /// Gets the process xml for process.
        /// </summary>
        /// <param name="Id">internal process id.</param>
        /// <param name="SaveVersion">0 = just retrieve xml. 1 = updates the save vrsion counter in db</param>
        /// <returns>The ProcessXML or Error (returned in an "Error"-node/xml/string)</returns>
        public string GetProcessXML(int Id, int SaveVersion, string UserName, string ShareType)
        {
            var response = "";

            try
            {
                // The framework returns either the process XML or an Error element. Only the
                // second case is inspected further.
                response = this.frameworkBase.GetProcessXML(Id, SqlConnectionString, SaveVersion, UserName, ShareType);
                // A plain prefix test selects the error branch. An error document with an XML
                // declaration or leading whitespace is therefore returned unchanged.
                if (response.StartsWith("<Error>"))
                {
                    // An Error document that is not well-formed XML throws here and comes back
                    // through the catch block as a new error string.
                    var responseXml = XDocument.Parse(response);
                    var val = responseXml.Element("Error").Value.ToString().Split(new string[] { "Username:" }, StringSplitOptions.None);
                    string err = val.Length == 2 ? val[1].Trim() : string.Empty;
                    var processLockeduser = string.Empty;
                    // Both branches yield the value of HostServerConnection.SecurityLabelName.
                    // When the two labels differ, it is taken directly; when they match,
                    // DefaultLabel already holds the same text.
                    var securityLabel = this.DefaultLabel != this.HostServerConnection.SecurityLabelName ? this.HostServerConnection.SecurityLabelName : this.DefaultLabel;
                    if (!string.IsNullOrEmpty(err))
                    {
                        // A separate SmartObject client is created only to resolve the locking
                        // account to a display name.
                        SmartObjectClientServer oSmartObjectServer = new SmartObjectClientServer();
                        // CreateSmartObjectClient fills the client passed by reference, using the
                        // host-server connection string.
                        GeneralUtils.CreateSmartObjectClient(ref oSmartObjectServer, this.HostServerConnectionString);

                        // GetUserDisplayName receives the client by reference and the security
                        // label chosen above. Its result fills the message as returned, even when
                        // empty.
                        processLockeduser = this.frameworkBase.GetUserDisplayName(err, ref oSmartObjectServer, securityLabel);

                        // The raw error is replaced by a new Error element that carries the
                        // localized locked-process message with the display name inserted. Callers
                        // still see the Error-element shape.
                        response = new XElement("Error", string.Format(Resources.Message_UnableToLoadLockedProcesses, processLockeduser)).ToString();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Failures in the lookup or in the error rewrite above are returned as an error
                // string as well.
                response = BuildErrorFromException(ex);
            }

            return response;
        }

        /// <summary>
        /// Gets the process xml for process.
        /// </summary>
        /// <param name="Id">internal process id.</param>
        /// <param name="SaveVersion">0 = just retrieve xml. 1 = updates the save vrsion counter in db</param>
        /// <returns>The ProcessXML or Error (returned in an "Error"-node/xml/string)</returns>
        public string GetProcessXMLById(int Id, int SaveVersion)
        {
            var response = "";
            try
            {
                // This is the same lookup without user name or share type, so no lock-holder
                // handling happens. The framework's answer, whether data or an Error element, is
                // returned as is.
                response = this.frameworkBase.GetProcessXMLById(Id, SqlConnectionString, SaveVersion);
            }
            catch (System.Exception ex)
            {
                response = BuildErrorFromException(ex);
            }
            return response;
        }

        /// <summary>
        /// Gets the username of an associated process based on its Id
        /// </summary>
        /// <param name="Id">The int Id</param>
        public string GetProcessUserNameById(int Id)
        {
            string result = "";

            try
            {
                // Impersonate with IntPtr.Zero reverts the thread to the process identity for the
                // database call. Disposing the context at the end of the using block restores the
                // caller's identity.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // The framework reads the user name for the id from the SQL database using
                    // this instance's connection string.
                    result = this.frameworkBase.GetProcessUserNameById(Id, SqlConnectionString);
                }

            }
            catch (Exception ex)
            {
                result = BuildErrorFromException(ex);
            }

            return result;
        }
        /// <summary>
        /// Reads a general setting for a site URL and setting type through a stored procedure and
        /// returns its Value column as text. Unlike the public methods here, it catches no
        /// exceptions, so connection and query failures reach the caller.
        /// </summary>
        internal string GetSharePointGeneralSetting(string siteURL, string type)
        {
            string siteGUID = string.Empty;
            using (SqlConnection conn = new SqlConnection(this.SqlConnectionString))
            {
                // The connection is opened after reverting to the process identity, so the
                // database sees that identity instead of the impersonated caller.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    conn.Open();
                    using (SqlCommand comm = conn.CreateCommand())
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.CommandText = "[Integration].[ProcessGetSharePointGeneralSettingByTypeAndSiteURL]";
                        // Both values go to the procedure as parameters, never concatenated into
                        // the command text.
                        comm.Parameters.AddWithValue("@SiteURL", siteURL);
                        comm.Parameters.AddWithValue("@Type", type);
                        using (var outcomeReader = comm.ExecuteReader())
                        {
                            // Every returned row overwrites the previous value, so with several
                            // rows the last row's Value wins. With no rows the result stays an
                            // empty string.
                            while (outcomeReader.Read())
                            {
                                siteGUID = outcomeReader["Value"].ToString();
                            }
                        }
                    }
                }
            }
            return siteGUID;
        }

        /// <summary>
        /// Gets the process name for process.
        /// </summary>
        /// <param name="Id">internal process id.</param>
        /// <returns>The ProcessName or Error (returned in an "Error"-node/xml/string)</returns>
        public string GetProcessNameById(int Id)
        {
            // The whole body, including the error path and cleanup, runs under the process
            // identity.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                string response = "";
                SqlConnection conn = null;
                SqlCommand cmd = null;
                SqlDataReader reader = null;
                try
                {
                    conn = new SqlConnection(this.SqlConnectionString);
                    // Calls the stored procedure with the internal process id as @ID. Only the
                    // ProcessName column of the first row is used.
                    cmd = new SqlCommand("[Designer].[ProcessNamePerID]", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@ID", Id);
                    conn.Open();
                    reader = cmd.ExecuteReader();
                    string processName = "";
                    // When the procedure returns no rows, the response is an empty string rather
                    // than an Error element.
                    if (reader.Read())
                    {
                        processName = reader["ProcessName"].ToString();
                    }
                    // The reader is closed here on the success path. The finally block only drops
                    // the reference.
                    if (reader != null && !reader.IsClosed)
                    {
                        reader.Close();
                    }
                    response = processName;
                }
                catch (Exception ex)
                {
                    // Standard Exception handler for errors.
                    response = GeneralUtils.BuildErrorFromException(ex);
                }
                finally
                {
                    // The finally block closes the connection if it is not already closed and
                    // disposes the command, whether or not the query failed.
                    if (conn != null)
                    {
                        if (conn.State != ConnectionState.Closed)
                            conn.Close();
                        conn = null;
                    }
                    if (cmd != null)
                    {
                        cmd.Dispose();
                        cmd = null;
                    }
                    reader = null;
                }
                return response;
            }
        }

        /// <summary>
        /// Delete the process with the specified Id from the database
        /// </summary>
        /// <param name="Id">The process Id</param>
        /// <param name="UserName">Currently logged in user</param>
        /// <returns>Success (returned in an "Error"-node/xml/string)</returns>
        public string DeleteProcess(long Id, string UserName)
        {
            string response = "";
            CategoryHelper categoryHelper = null;

            try
            {
                // The process is deleted first. The category cleanup below runs whatever text the
                // framework returned, including an Error element.
                response = this.frameworkBase.DeleteProcess(Id, UserName, SqlConnectionString);

                // The category helper talks to the host server through this instance's host-server
                // connection string, not the SQL database.
                categoryHelper = new CategoryHelper(this.HostServerConnectionString);
                // The lookup narrows the long id to int, and workflow category data is removed
                // only when a category entry exists for the process. If this step throws, the
                // caller gets an error string even though the delete call above has already
                // returned.
                if (categoryHelper.GetCategory((int)Id, CategoryServer.dataType.Workflow) != null)
                {
                    categoryHelper.DeleteCategoryData(Id.ToString(), CategoryServer.dataType.Workflow);
                }
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }
            finally
            {
                categoryHelper = null;
            }

            return response;
        }

        /// <summary>
        /// Save process xml to DB
        /// </summary>
        /// <param name="UserName">The Username</param>
        /// <param name="ProcessID">ProcessId: -1 without version sufix, -2 with version sufix</param>
        /// <param name="ProcessName">The process name</param>
        /// <param name="InputData">XmlDocument with ionput data</param>
        /// <param name="ProcessXML">ProcessXML</param>
        /// <param name="Status">Status</param>
        /// <returns>SUCCESS (InternalProcessId) or Error (returned in an "Error"-node/xml/string)</returns>
        public string SaveProcessXml(string UserName, int ProcessID, string ProcessName, string InputData, string ProcessXML, string Status)
        {
            string response = "";
            XmlDocument ProcessXml = null;
            XmlDocument InputDataXML = null;

            try
            {
                // On success the framework returns the internal process id as a number. Any
                // non-numeric text, such as an Error element, is passed back without the follow-up
                // steps below.
                response = frameworkBase.SaveProcessXml(UserName, ProcessID, ProcessName, InputData, ProcessXML, Status, SqlConnectionString);

                int intResult;
                // TryParse is used only as the success test here; the id stays in response as text
                // and is parsed again where an int is needed.
                if (int.TryParse(response, out intResult))
                {
                    ProcessXml = new XmlDocument();
                    // Both XML strings are parsed only after a numeric result. Malformed XML
                    // throws here, and the numeric id in response is replaced by an error string.
                    ProcessXml.LoadXml(ProcessXML);
                    InputDataXML = new XmlDocument();
                    InputDataXML.LoadXml(InputData);
                    // Category linking runs for every successful save. It throws when no category
                    // id can be found, which also turns the response into an error.
                    LinkProcessToCategory(response, ProcessName, InputDataXML, ProcessXml);

                    //Handle process specifics for SharePoint only
                    if (string.Equals(Helpers.ReadInputData(InputData, "ContextType"), "FormsSP", StringComparison.OrdinalIgnoreCase))
                    {
                        // In the FormsSP context, the workflow information for the saved id is
                        // updated with the status "Saved" and the parsed process XML and input
                        // data.
                        SharePoint15.Implementation.UpdateSharePointWorkflowInfo(ProcessName, int.Parse(response), "Saved", this.HostServerConnectionString, InputDataXML, ProcessXml);
                        // ProcessID -1 marks a new process saved without a version suffix. Only
                        // that case is shared with everyone; -2 and existing ids skip the sharing.
                        if (ProcessID == -1)
                        {
                            //New process added, share with everyone
                            ShareWithEveryone(UserName, int.Parse(response));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The id has already come back from the framework before any of the steps above,
                // so a failure in them still hides that id from the caller.
                response = BuildErrorFromException(ex);
            }
            finally
            {
                ProcessXml = null;
                InputDataXML = null;
            }
            return response;
        }

        /// <summary>
        /// Chooses the category for a saved process and records the process as workflow data in it,
        /// first removing any earlier link. The CategoryId in the process XML is used unless it is
        /// "-1"; then the input-data CategoryId property is used. If neither source applies, a
        /// MissingFieldException is thrown. For example, a process CategoryId of "-1" with an
        /// input-data Value of 12 links the process to category 12. Parse and lookup failures
        /// propagate to SaveProcessXml.
        /// </summary>
        private void LinkProcessToCategory(string ProcessId, string ProcessName, XmlDocument InputData, XmlDocument xmlProcess)
        {
            int CategoryId = 0;

            try
            {
                if (xmlProcess.SelectSingleNode("/Process/WebWorkflowView/CategoryId") != null)
                {
                    // Category from the Categories tab
                    if (xmlProcess.SelectSingleNode("/Process/WebWorkflowView/CategoryId").InnerText != "-1")
                    {
                        // int.Parse throws FormatException for text that is not a whole number,
                        // such as an empty CategoryId element.
                        CategoryId = int.Parse(xmlProcess.SelectSingleNode("/Process/WebWorkflowView/CategoryId").InnerText);
                    }
                    else if (InputData.SelectSingleNode("/InputData/Property[Name='CategoryId']") != null)
                    {
                        // The presence test checks the Property node, but the number is read from
                        // its Value child. A Property with no Value child therefore ends in a
                        // NullReferenceException.
                        CategoryId = int.Parse(InputData.SelectSingleNode("/InputData/Property[Name='CategoryId']/Value").InnerText);
                    }
                    else
                    {
                        throw new MissingFieldException("Category Id does not exists in the environment data.");
                    }
                }
                else if (InputData.SelectSingleNode("/InputData/Property[Name='CategoryId']") != null)
                {
                    CategoryId = int.Parse(InputData.SelectSingleNode("/InputData/Property[Name='CategoryId']/Value").InnerText);
                }
                else
                {
                    throw new MissingFieldException("Category Id does not exists in the environment data.");
                }

                // The helper connects through the host-server connection string and is disposed
                // when the block ends.
                using (CategoryHelper categoryHelper = new CategoryHelper(this.HostServerConnectionString))
                {
                    // The process id arrives as the text returned by the save, so it is parsed
                    // here and must be numeric.
                    if (categoryHelper.GetCategory(int.Parse(ProcessId), CategoryServer.dataType.Workflow) != null)
                    {
                        // Any existing workflow category link is deleted first, so the add below
                        // replaces the old link instead of sitting next to it.
                        categoryHelper.DeleteCategoryData(ProcessId, CategoryServer.dataType.Workflow);
                    }

                    // Exceptions from AddCategoryData are swallowed, so a failed add is never
                    // reported to SaveProcessXml or its caller.
                    try
                    {
                        // Add the category to the process
                        categoryHelper.AddCategoryData(CategoryId, ProcessId, CategoryServer.dataType.Workflow, ProcessName);
                    }
                    catch
                    {
                        // Ignore error. throws error even when category successfully added to process
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Save process xml to DB without specifying any username as this is a ManageView operation.
        /// </summary>
        /// <param name="ProcessID">ProcessId: -1 without version sufix, -2 with version sufix</param>
        /// <param name="ProcessName">The process name</param>
        /// <param name="ProcessXML">ProcessXML</param>
        /// <returns>SUCCESS (InternalProcessId) or Error (returned in an "Error"-node/xml/string)</returns>
        public string SaveProcessXmlNoUserName(int ProcessID, string ProcessName, string ProcessXML)
        {
            string response = "";

            try
            {
                // The call is passed on without a user name. Results follow the same
                // id-or-Error-element convention as SaveProcessXml, but no category, workflow-info
                // or sharing steps run.
                response = this.frameworkBase.SaveProcessXmlNoUserName(ProcessID, ProcessName, ProcessXML, this.SqlConnectionString);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }

        /// <summary>
        /// Saves the start rights.
        /// </summary>
        /// <param name="LocalHostServerConnectionString">The local host server connection string.</param>
        /// <param name="ProcessName">Name of the process.</param>
        /// <param name="InputData">The input data.</param>
        /// <param name="StartRights">The start rights.</param>
        /// <param name="LoggedInUser">The logged in user.</param>
        /// <returns></returns>
        public string SaveStartRights(string LocalHostServerConnectionString, string ProcessName, string InputData, string StartRights, string LoggedInUser)
        {
            string response = "";
            try
            {
                // The caller's local connection string, this instance's host-server connection
                // string and the logged-in user are all passed to the framework together.
                response = this.frameworkBase.SaveStartRights(LocalHostServerConnectionString, ProcessName, InputData, StartRights, this.HostServerConnectionString, LoggedInUser);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }

        public string OutcomeRuleDropdownData()
        {
            string response = "";
            try
            {
                // No connection string is passed; this wrapper only adds the exception-to-string
                // handling.
                response = this.frameworkBase.OutcomeRuleDropdownData();
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }
            return response;
        }

        /// <summary>
        /// Gets the outcome xml for PR.
        /// </summary>
        /// <param name="templateId">The template id.</param>
        /// <returns></returns>
        public string GetOutcomeXML(int templateId)
        {
            var response = string.Empty;

            try
            {
                // Outcome XML is looked up by template id in the SQL database named by this
                // instance's connection string.
                response = this.frameworkBase.GetOutcomeXML(templateId, this.SqlConnectionString);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }

        /// <summary>
        /// Saves the process sharing.
        /// </summary>
        /// <param name="UserName">Name of the user.</param>
        /// <param name="ProcessId">The process id.</param>
        /// <param name="xmlDocument">The XML document.</param>
        /// <param name="ShareContext"></param>
        /// <returns></returns>
        public string SaveProcessSharing(string UserName, int ProcessId, string xmlDocument, string ShareContext)
        {
            // The initial "SUCCESS" is always overwritten, either by the framework's reply or by
            // an error string.
            var response = "SUCCESS";

            try
            {
                // The sharing XML and share context are passed as received, with the SQL
                // connection string inserted before ShareContext.
                response = this.frameworkBase.SaveProcessSharing(UserName, ProcessId, xmlDocument, this.SqlConnectionString, ShareContext);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }

        /// <summary>
        /// Gets the process sharing.
        /// </summary>
        /// <param name="ProcessId">The process id.</param>
        /// <param name="InputData">Xml containing environment data.</param>
        /// <param name="ShareContext"></param>
        /// <returns></returns>
        public string GetProcessSharing(int ProcessId, string InputData, string ShareContext)
        {
            var response = "";

            try
            {
                // Input data and share context are passed through unchanged, together with the SQL
                // connection string.
                response = this.frameworkBase.GetProcessSharing(ProcessId, this.SqlConnectionString, InputData, ShareContext);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }

        /// <summary>
        /// Deletes the favorites.
        /// </summary>
        /// <param name="Id">The id.</param>
        /// <param name="UserName">Name of the user.</param>
        /// <returns></returns>
        public string DeleteFavorites(long Id, string UserName)
        {
            string response = "";

            try
            {
                // Favourites are removed by id for the given user in the SQL database. Any failure
                // becomes an error string.
                response = this.frameworkBase.DeleteFavorites(Id, UserName, this.SqlConnectionString);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }

        /// <summary>
        /// Saves the favorites.
        /// </summary>
        /// <param name="Xml">The XML.</param>
        /// <param name="FullName">The full name.</param>
        /// <param name="UserName">Name of the user.</param>
        /// <param name="Type">The type.</param>
        /// <returns></returns>
        public string SaveFavorites(string Xml, string FullName, string UserName, string Type)
        {
            string response = "";

            try
            {
                // The favourite XML, display name, user and type are stored through the SQL
                // connection string.
                response = this.frameworkBase.SaveFavorites(Xml, FullName, UserName, Type, this.SqlConnectionString);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }

        /// <summary>
        /// Gets the favorites.
        /// </summary>
        /// <param name="UserName">Name of the user.</param>
        /// <param name="Type">The type.</param>
        /// <returns></returns>
        public string GetFavorites(string UserName, string Type)
        {
            string response = "";

            try
            {
                // Favourites are read back per user and type. The result or an Error element is
                // returned as text.
                response = this.frameworkBase.GetFavorites(UserName, Type, this.SqlConnectionString);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }
        /// <summary>
        /// Gets the guides XML.
        /// </summary>
        /// <param name="Type">The type.</param>
        /// <param name="Url">The URL.</param>
        /// <returns></returns>
        public string GetGuides(string Type, string Url)
        {
            var response = "";

            try
            {
                // Only the type and URL are sent to the framework; no connection string is
                // involved.
                response = this.frameworkBase.GetGuides(Type, Url);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }

        /// <summary>
        /// Denotes the save objects for later use.
        /// </summary>
        /// <param name="UserName">Name of the user.</param>
        /// <param name="Name">The name.</param>
        /// <param name="Description">The description.</param>
        /// <param name="ThinClientData">The thin client data.</param>
        /// <param name="ThickClientData">The thick client data.</param>
        /// <param name="Type">The type.</param>
        /// <param name="Client">The client.</param>
        /// <param name="Icon">The icon.</param>
        /// <param name="ReturnType">Type of the return.</param>
        /// <param name="SecurityLabel">The security label.</param>
        /// <returns></returns>
        public string SaveObjectsForLaterUse(string UserName, string Name, string Description, string ThinClientData, string ThickClientData, int Type, string Client, string Icon, string ReturnType, string SecurityLabel)
        {
            var response = "";

            try
            {
                // The framework receives this instance's UserName property, and storage goes
                // through the host-server connection string rather than SQL.
                response = this.frameworkBase.SaveObjectsForLaterUse(this.UserName, Name, Description, ThinClientData, ThickClientData, this.HostServerConnectionString, Type, Client, Icon, ReturnType, SecurityLabel);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }

        /// <summary>
        /// Denotes the get objects for later use.
        /// </summary>
        /// <param name="UserName">Name of the user.</param>
        /// <param name="Type">The type.</param>
        /// <param name="Client">The client.</param>
        /// <param name="SecurityLabel">The security label.</param>
        /// <returns></returns>
        public string GetObjectsForLaterUse(string UserName, int Type, string Client, string SecurityLabel)
        {
            var response = "";

            try
            {
                // As with saving, this instance's UserName and the host-server connection string
                // are sent, along with type, client and security label.
                response = this.frameworkBase.GetObjectsForLaterUse(this.UserName, this.HostServerConnectionString, Type, Client, SecurityLabel);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }

        /// <summary>
        /// Denotes the get object for later use.
        /// </summary>
        /// <param name="UserName">Name of the user.</param>
        /// <param name="Name">The name.</param>
        /// <param name="Type">The type.</param>
        /// <param name="SecurityLabel">The security label.</param>
        /// <returns></returns>
        public string GetObjectForLaterUse(string UserName, string Name, int Type, string SecurityLabel)
        {
            var response = "";

            try
            {
                // A single stored object is fetched by name and type for this instance's UserName
                // under the given security label.
                response = this.frameworkBase.GetObjectForLaterUse(this.UserName, this.HostServerConnectionString, Name, Type, SecurityLabel);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }

        /// <summary>
        /// Denotes the delete object for later use.
        /// </summary>
        /// <param name="UserName">Name of the user.</param>
        /// <param name="Name">The name.</param>
        /// <param name="Type">The type.</param>
        /// <param name="SecurityLabel">The security label.</param>
        /// <returns></returns>
        public string DeleteObjectForLaterUse(string UserName, string Name, int Type, string SecurityLabel)
        {
            var response = "";

            try
            {
                // The delete is made by name and type for this instance's UserName through the
                // host-server connection string.
                response = this.frameworkBase.DeleteObjectForLaterUse(this.UserName, this.HostServerConnectionString, Name, Type, SecurityLabel);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }

        /// <summary>
        /// Gets the security token.
        /// </summary>
        /// <param name="UserName">Name of the user.</param>
        /// <param name="Password">The password.</param>
        /// <param name="SecurityLabel">The security label.</param>
        /// <returns></returns>
        public string GetSecurityToken(string UserName, string Password, string SecurityLabel)
        {
            var response = "";

            // The current principal is captured so it can be put back after the token request.
            IPrincipal previousPrincipal = Thread.CurrentPrincipal;

            try
            {
                // For the duration of the call, the thread principal becomes a WindowsPrincipal
                // for the Windows identity the thread is running as.
                Thread.CurrentPrincipal = new System.Security.Principal.WindowsPrincipal(WindowsIdentity.GetCurrent());
                // User name, password and security label are passed to the framework along with
                // the host-server connection string.
                response = this.frameworkBase.GetSecurityToken(this.HostServerConnectionString, UserName, Password, SecurityLabel);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }
            finally
            {
                // The earlier principal is restored only when one was captured. If it was null,
                // the Windows principal set above stays on the thread.
                if (previousPrincipal != null)
                    Thread.CurrentPrincipal = previousPrincipal;
            }

            return response;
        }

        /// <summary>
        /// Starts the approval process.
        /// </summary>
        /// <param name="UserName">Name of the user.</param>
        /// <param name="ProcessID">The process ID.</param>
        /// <param name="QueryString">The query string.</param>
        /// <param name="InputData">The input data.</param>
        /// <param name="ProcessXML">The process XML.</param>
        /// <param name="serviceUrl">The absolute URL of the service (_vti_bin).</param>
        /// <param name="ApprovalComments">Submit comments</param>
        /// <returns></returns>
        public string StartApprovalProcess(string UserName, int ProcessID, string QueryString, string InputData, string ProcessXML, string serviceUrl, string ApprovalComments)
        {
            var response = "";

            try
            {
                // The SQL connection string sits between the process XML and the service URL in
                // the argument list the framework expects.
                response = this.frameworkBase.StartApprovalProcess(UserName, ProcessID, QueryString, InputData, ProcessXML, this.SqlConnectionString, serviceUrl, ApprovalComments);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }

        /// <summary>
        /// Saves the process status.
        /// </summary>
        /// <param name="UserName">Name of the user.</param>
        /// <param name="ProcessID">The process ID.</param>
        /// <param name="Status">The status.</param>
        /// <returns></returns>
        public string SaveProcessStatus(string UserName, int ProcessID, string Status)
        {
            string response = "";
            try
            {
                // The status text is stored for the process id and user through the SQL connection
                // string.
                response = this.frameworkBase.SaveProcessStatus(UserName, ProcessID, Status, this.SqlConnectionString);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }
            return response;
        }

        /// <summary>
        /// Gets the process status.
        /// </summary>
        /// <param name="ProcessIds">The process ids.</param>
        /// <returns></returns>
        public string GetProcessStatus(int[] ProcessIds)
        {
            string response = "";
            try
            {
                // All ids go to the framework in one call, and an empty array is passed on as it
                // is.
                response = this.frameworkBase.GetProcessStatus(ProcessIds, this.SqlConnectionString);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }
            return response;
        }
        /// <summary>
        /// Validates the expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns></returns>
        public string ValidateExpression(string expression)
        {
            var response = "";

            try
            {
                // Any exception during validation comes back as an error string, which callers
                // must tell apart from the framework's normal reply.
                response = this.frameworkBase.ValidateExpression(expression);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }
        /// <summary>
        /// Saves the wizard restrictions.
        /// </summary>
        /// <param name="SaveData">The save data.</param>
        /// <returns></returns>
        public string SaveWizardRestrictions(string SaveData)
        {
            string response = string.Empty;
            try
            {
                // The save data is passed unchanged with the SQL connection string, and failures
                // become an error string.
                response = this.frameworkBase.SaveWizardRestrictions(SaveData, this.SqlConnectionString);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }

        /// <summary>
        /// Saves the wizard restriction permissions.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="wizardData">The wizard data.</param>
        /// <param name="deleteExcludedEntries">if set to <c>true</c> [delete excluded entries].</param>
        /// <returns></returns>
        public bool SaveWizardRestrictionPermissions(int id, string wizardData, bool deleteExcludedEntries)
        {
            // Empty and whitespace-only data are rejected along with null, all as
            // ArgumentNullException. Unlike the string-returning methods, this method does not
            // catch exceptions from this check or from the calls below.
            if (string.IsNullOrWhiteSpace(wizardData))
            {
                throw new ArgumentNullException("wizardData");
            }
            // The permission check runs before any deserialization or database work.
            HasAdminPermissions();
            // The data must be a JSON array of ProcessWizardUser objects. JSON null yields null,
            // and the method then returns false without touching the database. Malformed JSON
            // throws from the deserializer.
            ProcessWizardUser[] users = JsonConvert.DeserializeObject<ProcessWizardUser[]>(wizardData);
            if (users == null)
            {
                return false;
            }
            // Rows are added by position, so the columns must stay in this order: ProcessEventId,
            // then UserName.
            using (DataTable dt = new DataTable
            {
                Columns = { { "ProcessEventId", typeof(int) }, { "UserName", typeof(string) } }
            })
            {
                foreach (ProcessWizardUser user in users)
                {
                    // Every row gets the same event id, and only the FQN is taken from each user.
                    // For example, id 5 with two users yields rows (5, fqn1) and (5, fqn2). An
                    // empty array still saves an empty table together with the
                    // deleteExcludedEntries flag.
                    dt.Rows.Add(id, user.FQN);
                }
                DataAccessLayer dataAccessLayer = new DataAccessLayer();
                // The data access layer's boolean result is returned directly.
                return dataAccessLayer.SaveWizardRestrictionPermissions(dt, deleteExcludedEntries);
            }
        }

        /// <summary>
        /// Gets the restricted wizards.
        /// </summary>
        /// <returns></returns>
        public ProcessWizardExtended[] GetRestrictedWizards()
        {
            // Restricted wizards are those with the excluded flag set; GetUnRestrictedWizards
            // passes false instead.
            return GetWizards(true);
        }

        /// <summary>
        /// Gets the un restricted wizards.
        /// </summary>
        /// <returns></returns>
        public ProcessWizardExtended[] GetUnRestrictedWizards()
        {
            return GetWizards(false);
        }

        /// <summary>
        /// Gets the wizards with the exclusion specified
        /// </summary>
        /// <param name="excluded">if set to <c>true</c> [excluded].</param>
        /// <returns></returns>
        private ProcessWizardExtended[] GetWizards(bool excluded)
        {
            // Both the restricted and unrestricted queries come through here, so both get the same
            // permission check.
            HasAdminPermissions();
            DataAccessLayer dataAccessLayer = new DataAccessLayer();
            // The query result is copied into an array for the caller.
            return dataAccessLayer.GetWizards(excluded).ToArray();
        }

        /// <summary>
        /// Gets the all wizards.
        /// </summary>
        /// <returns></returns>
        public ProcessWizardExtended[] GetAllWizards()
        {
            // All wizards are listed without the exclusion filter, after the same permission
            // check.
            HasAdminPermissions();
            DataAccessLayer dataAccessLayer = new DataAccessLayer();
            return dataAccessLayer.GetAllWizards().ToArray();
        }

        /// <summary>
        /// Updates the wizard restriction status.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="exclude">if set to <c>true</c> [exclude].</param>
        /// <returns></returns>
        public bool UpdateWizardRestrictionStatus(int id, bool exclude)
        {
            HasAdminPermissions();
            DataAccessLayer dataAccessLayer = new DataAccessLayer();
            // Success means at least one row changed. An id that matches nothing gives false
            // rather than an exception.
            if (dataAccessLayer.UpdateWizardRestrictionStatus(id, exclude) > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes the event restriction user.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="fqn">The FQN.</param>
        /// <returns></returns>
        public bool DeleteEventRestrictionUser(int id, string fqn)
        {
            HasAdminPermissions();
            DataAccessLayer dataAccessLayer = new DataAccessLayer();
            // True only when the delete affected at least one row for this id and FQN.
            if (dataAccessLayer.DeleteEventRestrictionUser(id, fqn) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets all restricted wizard users.
        /// </summary>
        /// <returns></returns>
        public ProcessWizardUser[] GetAllRestrictedWizardUsers()
        {
            HasAdminPermissions();
            DataAccessLayer dataAccessLayer = new DataAccessLayer();
            // Lists the users of every restricted wizard, after the permission check.
            return dataAccessLayer.GetAllWizardUsers().ToArray();
        }

        /// <summary>
        /// Gets the restricted wizard users.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public ProcessWizardUser[] GetRestrictedWizardUsers(int id)
        {
            HasAdminPermissions();
            DataAccessLayer dataAccessLayer = new DataAccessLayer();
            // Lists the users recorded for one wizard id, after the permission check.
            return dataAccessLayer.GetWizardUsers(id).ToArray();
        }

        /// <summary>
        /// Saves the wizard category restriction.
        /// </summary>
        /// <param name="restricted">if set to <c>true</c> [exclude].</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <returns></returns>
        public string SaveWizardCategoryRestriction(bool restricted, string categoryName)
        {
            string response = string.Empty;
            try
            {
                // The restriction flag and category name go to the framework with the SQL
                // connection string.
                response = this.frameworkBase.SaveWizardCategoryRestriction(restricted, categoryName, this.SqlConnectionString);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }

        /// <summary>
        /// Unlocks a locked process
        /// </summary>
        /// <param name="ProcessID">Internal ProcessID</param>
        /// <returns>SUCCESS or Error (returned in an "Error"-node/xml/string)</returns>
        public string UnlockSharedProcess(int ProcessID)
        {
            string response = "";

            try
            {
                // Only the internal process id and the SQL connection string are passed; no user
                // name is involved.
                response = this.frameworkBase.UnlockSharedProcess(ProcessID, this.SqlConnectionString);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }

        /// <summary>
        /// Gets all smart objects created in the host server
        /// </summary>
        /// <param name="Scope">Either Server or User based on the requirements </param>
        /// <returns>Returns SmartObjects as and xml (returned in an "Error"-node/xml/string)</returns>
        public string GetAllSmartObjects(string Scope)
        {
            string response = "";

            try
            {
                // Both connection strings and the scope are passed, and the framework's XML or an
                // Error element is returned.
                response = this.frameworkBase.GetAllSmartObjects(this.HostServerConnectionString, this.SqlConnectionString, Scope);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }
        /// <summary>
        /// Gets all smart objects saved in db
        /// </summary>
        /// <param name="Scope">Either Server or User based on the requirements </param>
        /// <returns>Returns SmartObjects as and xml (returned in an "Error"-node/xml/string)</returns>
        public string GetSmartObjectAllSaved(string Scope)
        {
            string response = "";

            try
            {
                // Same arguments as GetAllSmartObjects, but the framework lists the SmartObjects
                // saved in the database.
                response = this.frameworkBase.GetSmartObjectAllSaved(this.HostServerConnectionString, this.SqlConnectionString, Scope);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }

        /// <summary>
        /// Gets smart objects based on the semi colon seperated smartobject guids
        /// </summary>
        /// <param name="Scope">Either Server or User based on the requirements </param>
        /// <returns>Returns SmartObjects as and xml (returned in an "Error"-node/xml/string)</returns>
        public string GetSmartObjectByGuids(string SmartObjectGuids, string Scope)
        {
            string response = "";

            try
            {
                // SmartObjectGuids is passed unparsed; splitting on semicolons is left to the
                // framework.
                response = this.frameworkBase.GetSmartObjectByGuids(this.HostServerConnectionString, this.SqlConnectionString, SmartObjectGuids, Scope);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }

        /// <summary>
        /// Gets smart object properties and its corresponding methods
        /// </summary>
        /// <param name="SmartObjectXml">The smartObject xml data</param>
        /// <param name="Scope">Either Server or User based on the requirements </param>
        /// <returns>Returns SmartObjects as and xml (returned in an "Error"-node/xml/string)</returns>
        public string GetSmartObjectMethodProperties(string SmartObjectXml, string Scope)
        {
            string responseXML = "";

            try
            {
                // The SmartObject XML is passed with both connection strings and the scope, and
                // the response is returned as text.
                responseXML = this.frameworkBase.GetSmartObjectMethodProperties(this.HostServerConnectionString, this.SqlConnectionString, SmartObjectXml, Scope);
            }
            catch (Exception ex)
            {
                responseXML = BuildErrorFromException(ex);
            }

            return responseXML;
        }

        /// <summary>
        /// Links a SmartObject in the new designer.
        /// </summary>
        /// <param name="SmartObjectGuid">The smartObject guid to be linked</param>
        /// <param name="Scope">Either Server or User based on the requirements </param>
        /// <returns>Returns: Success or Error message</returns>
        public string LinkSmartObject(string SmartObjectGuid, string Scope)
        {
            string response = "";

            SmartObjectClientServer oSmartObjectServer = null;

            try
            {
                // The client reuses this instance's HostServerConnection object instead of opening
                // a new connection.
                oSmartObjectServer = new SmartObjectClientServer();
                oSmartObjectServer.Connection = this.HostServerConnection;

                var xDoc = new XElement("SmartObjects");
                // Each semicolon-separated part must be a valid Guid. An empty part, for example
                // from a trailing semicolon, makes the Guid constructor throw FormatException, and
                // the general catch returns it as an error.
                Guid[] guids = Array.ConvertAll(SmartObjectGuid.Split(';'), stringID => new Guid(stringID));

                // The using block disposes the connection assigned above, which is this instance's
                // HostServerConnection, once all definitions have been read.
                using (oSmartObjectServer.Connection)
                {
                    // All requested definitions come back in one call. Null entries are skipped
                    // and produce no SmartObject element.
                    foreach (var smartObject in oSmartObjectServer.GetSmartObjects(guids))
                    {
                        if (smartObject != null)
                        {
                            // Create Smartobject Metadata
                            XElement smartObjectXml = new XElement("SmartObject");
                            smartObjectXml.Add(new XElement("Guid", smartObject.Guid.ToString()));
                            smartObjectXml.Add(new XElement("Name", smartObject.Name));
                            // Display names pass through RemoveSpecialCharacters before being
                            // written, while system names such as Name are written as they are.
                            smartObjectXml.Add(new XElement("DisplayName", RemoveSpecialCharacters(smartObject.Metadata.DisplayName)));
                            // Category is filled from the SmartObject's display name, the same
                            // value as DisplayName.
                            smartObjectXml.Add(new XElement("Category", RemoveSpecialCharacters(smartObject.Metadata.DisplayName)));
                            smartObjectXml.Add(new XElement("IsList", smartObject.IsListSmartObject.ToString()));

                            // Creating Smartobject methodbase xml (metadata).
                            XElement methodBasesXml = new XElement("Methods");

                            for (int methodCount = 0; methodCount < smartObject.AllMethods.Count; methodCount++)
                            {
                                XElement methodBaseXml = new XElement("Method");
                                methodBaseXml.Add(new XElement("Name", smartObject.AllMethods[methodCount].Name));
                                methodBaseXml.Add(new XElement("DisplayName", RemoveSpecialCharacters(smartObject.AllMethods[methodCount].Metadata.DisplayName)));
                                methodBaseXml.Add(new XElement("Category", RemoveSpecialCharacters(smartObject.Metadata.DisplayName)));
                                // The method type, lower-cased, is compared to "list" to set the
                                // word order of CustomDisplayName. For an object displayed as
                                // Customer, a list method Get List gives "Customer Get List",
                                // while a method Load gives "Load Customer".
                                if (smartObject.AllMethods[methodCount].Type.ToString().ToLower() == "list")
                                {
                                    methodBaseXml.Add(new XElement("CustomDisplayName", RemoveSpecialCharacters(smartObject.Metadata.DisplayName) + " " + RemoveSpecialCharacters(smartObject.AllMethods[methodCount].Metadata.DisplayName)));
                                }
                                else
                                {
                                    methodBaseXml.Add(new XElement("CustomDisplayName", RemoveSpecialCharacters(smartObject.AllMethods[methodCount].Metadata.DisplayName) + " " + RemoveSpecialCharacters(smartObject.Metadata.DisplayName)));
                                }
                                methodBaseXml.Add(new XElement("Type", smartObject.AllMethods[methodCount].Type.ToString()));

                                //Method Inputs
                                XElement methodInputPropertiesXml = new XElement("Inputs");

                                // An input is marked Required only when its name appears in the
                                // method's RequiredProperties. Every input is marked exposed with
                                // an empty default.
                                var reqProperties = smartObject.AllMethods[methodCount].RequiredProperties;
                                var methodInputs = smartObject.AllMethods[methodCount].InputProperties;
                                for (int inputCount = 0; inputCount < methodInputs.Count; inputCount++)
                                {
                                    XElement methodInputPropertyXml = new XElement("Input");
                                    methodInputPropertyXml.Add(new XElement("Name", methodInputs[inputCount].Name));
                                    methodInputPropertyXml.Add(new XElement("DisplayName", RemoveSpecialCharacters(methodInputs[inputCount].Metadata.DisplayName)));
                                    methodInputPropertyXml.Add(new XElement("Type", methodInputs[inputCount].Type.ToString()));
                                    methodInputPropertyXml.Add(new XElement("Required", reqProperties.Contains(methodInputs[inputCount].Name) ? "true" : "false"));
                                    methodInputPropertyXml.Add(new XElement("Exposed", "true"));
                                    methodInputPropertyXml.Add(new XElement("DefaultValue", ""));
                                    methodInputPropertiesXml.Add(methodInputPropertyXml);
                                }
                                methodBaseXml.Add(methodInputPropertiesXml);

                                //Method Outputs
                                XElement methodReturnPropertiesXml = new XElement("Returns");
                                var methodReturns = smartObject.AllMethods[methodCount].ReturnProperties;
                                // Return properties are always written as not required and
                                // exposed, with an empty default.
                                for (int returnCount = 0; returnCount < methodReturns.Count; returnCount++)
                                {
                                    XElement methodReturnPropertyXml = new XElement("Return");
                                    methodReturnPropertyXml.Add(new XElement("Name", methodReturns[returnCount].Name));
                                    methodReturnPropertyXml.Add(new XElement("DisplayName", RemoveSpecialCharacters(methodReturns[returnCount].Metadata.DisplayName)));
                                    methodReturnPropertyXml.Add(new XElement("Type", methodReturns[returnCount].Type.ToString()));
                                    methodReturnPropertyXml.Add(new XElement("Required", "false"));
                                    methodReturnPropertyXml.Add(new XElement("Exposed", "true"));
                                    methodReturnPropertyXml.Add(new XElement("DefaultValue", ""));
                                    methodReturnPropertiesXml.Add(methodReturnPropertyXml);
                                }
                                methodBaseXml.Add(methodReturnPropertiesXml);

                                methodBasesXml.Add(methodBaseXml);
                            }

                            smartObjectXml.Add(methodBasesXml);
                            xDoc.Add(smartObjectXml);
                        }
                    }
                }

                // The built document goes to SaveSmartObjectsMethodsAndProperties with the given
                // scope and false. If no definitions were found, an empty SmartObjects element is
                // sent.
                response = SaveSmartObjectsMethodsAndProperties(xDoc.ToString(), Scope, false);
                xDoc = null;
            }
            catch (SocketException error)
            {
                // Socket error 10061 gets a fixed resource message in an Error element. Every
                // other socket error is formatted from the exception.
                if (error.ErrorCode == 10061)
                {
                    // Set error message here
                    XmlDocument oErrorXMLDoc = new XmlDocument();
                    // The Error element is built by hand so the message is set as escaped inner
                    // text.
                    oErrorXMLDoc.LoadXml("<Error></Error>");
                    oErrorXMLDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
                    response = oErrorXMLDoc.OuterXml;
                }
                else
                {
                    response = GeneralUtils.BuildErrorFromException(error);
                }
            }
            catch (Exception ex)
            {
                response = GeneralUtils.BuildErrorFromException(ex);
            }
            finally
            {
                if (oSmartObjectServer != null)
                {
                    // The connection is closed only if it is still connected. On the success path
                    // the using block above has already disposed it.
                    if (oSmartObjectServer.Connection != null && oSmartObjectServer.Connection.IsConnected)
                    {
                        oSmartObjectServer.Connection.Close();
                    }
                    oSmartObjectServer = null;
                }
            }

            return response;
        }

        /// <summary>
        /// Checks whether a SmartObject is linked in the new designer.
        /// </summary>
        /// <param name="SmartObjectGuid">The smartObject guid to be checked</param>
        /// <param name="Scope">Either Server or User based on the requirements </param>
        /// <returns>Returns: Success or Error message</returns>
        public string IsSmartObjectLinked(string SmartObjectGuid, string Scope)
        {
            string response = "";

            try
            {
                response = this.frameworkBase.IsSmartObjectLinked(this.SqlConnectionString, SmartObjectGuid, Scope);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }

        /// <summary>
        /// Unlinks a SmartObject in the new designer.
        /// </summary>
        /// <param name="SmartObjectGuid">The smartObject guid to be unlinked</param>
        /// <param name="Scope">Either Server or User based on the requirements </param>
        /// <returns>Returns: Success or Error message</returns>
        public string UnLinkSmartObject(string SmartObjectGuid, string Scope)
        {
            string response = "";

            XElement xDoc = null;

            try
            {
                // The document has the same SmartObjects/SmartObject shape as in LinkSmartObject
                // but carries only the Guid, with no name, metadata or methods. SmartObjectGuid is
                // inserted as given, without splitting or validation.
                xDoc = new XElement("SmartObjects", new XElement("SmartObject", new XElement("Guid", SmartObjectGuid)));
                // The same save routine and the same false flag as linking are used. The shorter
                // document is the only difference between the two calls.
                response = SaveSmartObjectsMethodsAndProperties(xDoc.ToString(), Scope, false);
            }
            catch (SocketException error)
            {
                // Error handling mirrors LinkSmartObject, including the fixed resource message for
                // socket error 10061.
                if (error.ErrorCode == 10061)
                {
                    // Set error message here
                    XmlDocument oErrorXMLDoc = new XmlDocument();
                    oErrorXMLDoc.LoadXml("<Error></Error>");
                    oErrorXMLDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
                    response = oErrorXMLDoc.OuterXml;
                }
                else
                {
                    response = GeneralUtils.BuildErrorFromException(error);
                }
            }
            catch (Exception ex)
            {
                response = GeneralUtils.BuildErrorFromException(ex);
            }
            finally
            {
                xDoc = null;
            }

            return response;
        }

        /// <summary>
        /// Gets all the extended event triggers for wizards in the new designer.
        /// </summary>
        /// <param name="UserName">Currently logged in user</param>
        /// <param name="Scope">Either Server or User based on the requirements </param>
        /// <returns>Returns: Success or Error message</returns>
        public string GetExtendedEvents(string UserName, string Scope)
        {
            string response = "";

            try
            {
                // The SQL connection string, user name and scope are passed to the framework, and
                // its reply or an error string is returned.
                response = this.frameworkBase.GetExtendedEvents(this.SqlConnectionString, UserName, Scope);
            }
            catch (Exception ex)
            {
                response = BuildErrorFromException(ex);
            }

            return response;
        }
    }
}
