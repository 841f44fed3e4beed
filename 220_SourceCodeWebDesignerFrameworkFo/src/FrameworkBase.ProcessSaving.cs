/*
 * Runs the framework's save and load calls for the designer: process XML, templates, sharing and
 * favourites through stored procedures in the Designer schema, outcome rule lists from enum names,
 * and process start rights on the workflow server. Each public method opens its own connection
 * from the string it is given, runs one or two procedures, and returns a string. That string is
 * the result XML, an ID or empty text on success, and an Error element built from the exception
 * message on any failure, so callers test the text instead of catching exceptions. No state is
 * kept between calls.
 */
using System;

namespace SourceCode.WebDesigner.FrameworkForms
{
    public partial class FrameworkBase : IFramework
    {
        /// <summary>
        /// Called to save xml documents
        /// </summary>
        /// <returns>ID of saved process</returns>
        public virtual string SaveProcessXml(string UserName, int ProcessID, string ProcessName, string InputData, string ProcessXML, string Status, string ConnectionString)
        {
            // Stays empty when the save procedure returns no rows.
            string result = "";
            System.Data.SqlClient.SqlConnection SqlConn = null;

            try
            {
                System.Data.SqlClient.SqlDataReader SqlReader;
                string contextType = "";
                string projectPrefix = "";
                string strUser = "";

                System.Xml.XmlDocument xmlInput = new System.Xml.XmlDocument();
                xmlInput.LoadXml(InputData);

                // InputData holds Property elements, each with Name and Value children.
                // ContextType and ProjectPrefix are both optional, but InputData must be
                // well-formed XML or the save fails with an error reply.
                System.Xml.XmlNode xmlContextType = xmlInput.SelectSingleNode("InputData/Property[Name='ContextType']/Value");

                if (xmlContextType != null)
                    contextType = xmlContextType.InnerText;

                // A missing or empty context type becomes document, and it is sent as @ListType.
                if (contextType == "")
                    contextType = "document";

                System.Xml.XmlNode xmlProjectPrefix = xmlInput.SelectSingleNode("InputData/Property[Name='ProjectPrefix']/Value");

                if (xmlProjectPrefix != null)
                    projectPrefix = xmlProjectPrefix.InnerText;

                if (UserName.IndexOf("\\") != -1)
                    strUser = UserName.Split('\\')[1];
                else
                    strUser = UserName;
                if (projectPrefix != "")
                    strUser = projectPrefix + "-" + strUser;

                // Only these four exact forms of the declaration are removed, with this spacing
                // and no standalone attribute; any other form stays in the stored text. A null
                // ProcessXML throws here and comes back as an error reply.
                ProcessXML = ProcessXML.Replace("<?xml version=\"1.0\" encoding=\"UTF-16\" ?>", "");
                ProcessXML = ProcessXML.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>", "");
                ProcessXML = ProcessXML.Replace("<?xml version=\"1.0\" encoding=\"utf-16\" ?>", "");
                ProcessXML = ProcessXML.Replace("<?xml version=\"1.0\" encoding=\"utf-8\" ?>", "");

                SqlConn = new System.Data.SqlClient.SqlConnection(ConnectionString);
                SqlConn.Open();

                // The current status is read first, so that a save can be refused while the
                // process is pending approval.
                System.Data.SqlClient.SqlCommand SqlCmd = new System.Data.SqlClient.SqlCommand("[Designer].[ProcessGetProcessStatus]", SqlConn);
                SqlCmd.CommandType = System.Data.CommandType.StoredProcedure;

                SqlCmd.Parameters.Clear();
                SqlCmd.Parameters.AddWithValue("@UserName", UserName.ToString(System.Globalization.CultureInfo.InvariantCulture));
                SqlCmd.Parameters.AddWithValue("@ProcessID", ProcessID);
                SqlCmd.Parameters.AddWithValue("@ProcessName", ProcessName.ToString(System.Globalization.CultureInfo.InvariantCulture));

                SqlReader = SqlCmd.ExecuteReader();

                string intState = "";

                // If several rows come back, the last row's Status wins. No rows leave the status
                // empty, which never blocks a save.
                while (SqlReader.Read())
                {
                    intState = SqlReader["Status"].ToString();
                }
                SqlReader.Close();

                // Only a save with the status Saved is refused during approval; any other Status
                // value goes on to the save.
                if (intState == "Pending Approval" && Status == "Saved")
                {
                    // The catch below turns this message into the Error reply.
                    throw new Exception(Resources.ProcessSavedWhileApproving);
                }

                // This runs on the same connection, after the first reader has been closed.
                // Without multiple active result sets, a SqlConnection accepts only one open
                // reader at a time, so the close must come first.
                System.Data.SqlClient.SqlCommand SqlCmd2 = new System.Data.SqlClient.SqlCommand("[Designer].[ProcessSaveXML]", SqlConn);
                SqlCmd2.CommandType = System.Data.CommandType.StoredProcedure;

                SqlCmd2.Parameters.Clear();
                SqlCmd2.Parameters.AddWithValue("@UserName", UserName.ToString(System.Globalization.CultureInfo.InvariantCulture));
                SqlCmd2.Parameters.AddWithValue("@ProcessID", ProcessID);
                SqlCmd2.Parameters.AddWithValue("@ProcessName", ProcessName.ToString(System.Globalization.CultureInfo.InvariantCulture));
                SqlCmd2.Parameters.AddWithValue("@ProcessXML", ProcessXML.ToString(System.Globalization.CultureInfo.InvariantCulture));
                SqlCmd2.Parameters.AddWithValue("@Status", Status);
                SqlCmd2.Parameters.AddWithValue("@ListType", contextType);
                SqlCmd2.Parameters.AddWithValue("@pageId", null);

                SqlReader = null;
                SqlReader = SqlCmd2.ExecuteReader();

                // If several rows come back, the last row's ID is the result, and that ID is what
                // the caller receives.
                while (SqlReader.Read())
                {
                    result = SqlReader["ID"].ToString();
                }

                if (SqlReader != null && !SqlReader.IsClosed)
                    SqlReader.Close();
            }
            catch (Exception ex)
            {
                // Any failure, from bad InputData to a refused save or a database error, is
                // returned here as an Error element and never thrown.
                result = "<Error>" + ex.Message + "</Error>";
            }
            finally
            {
                // Disposing the connection also closes any reader that an exception left open on
                // it.
                if (SqlConn != null)
                    SqlConn.Dispose();
            }

            return result;
        }
 
        public virtual string SaveProcessXmlNoUserName(int ProcessID, string ProcessName, string ProcessXML, string ConnectionString)
        {
            // Saves without a user or a status check: no status lookup is made, and only one
            // procedure runs.
            string result = "";

            System.Data.SqlClient.SqlConnection SqlConn = null;
            System.Data.SqlClient.SqlDataReader SqlReader = null;

            try
            {
                ProcessXML = ProcessXML.Replace("<?xml version=\"1.0\" encoding=\"UTF-16\" ?>", "");
                ProcessXML = ProcessXML.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>", "");
                ProcessXML = ProcessXML.Replace("<?xml version=\"1.0\" encoding=\"utf-16\" ?>", "");
                ProcessXML = ProcessXML.Replace("<?xml version=\"1.0\" encoding=\"utf-8\" ?>", "");

                SqlConn = new System.Data.SqlClient.SqlConnection(ConnectionString);

                System.Data.SqlClient.SqlCommand SqlCmd2 = new System.Data.SqlClient.SqlCommand("[Designer].[ProcessSaveXMLNoUserName]", SqlConn);

                SqlCmd2.CommandType = System.Data.CommandType.StoredProcedure;

                SqlCmd2.Parameters.Clear();
                SqlCmd2.Parameters.AddWithValue("@ProcessID", ProcessID);
                SqlCmd2.Parameters.AddWithValue("@ProcessName", ProcessName.ToString(System.Globalization.CultureInfo.InvariantCulture));
                SqlCmd2.Parameters.AddWithValue("@ProcessXML", ProcessXML.ToString(System.Globalization.CultureInfo.InvariantCulture));

                // The connection is opened only once the command is fully built, just before it
                // runs.
                SqlConn.Open();
                SqlReader = SqlCmd2.ExecuteReader();

                while (SqlReader.Read())
                {
                    result = SqlReader["ID"].ToString();
                }


                if (SqlReader != null && !SqlReader.IsClosed)
                    SqlReader.Close();
            }
            catch (Exception ex)
            {
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.LoadXml("<Error></Error>");
                // Setting InnerText escapes the message, so this error XML is well formed whatever
                // text the exception holds.
                xmlDoc.SelectSingleNode("/Error").InnerText = ex.Message.ToString();

                result = xmlDoc.OuterXml;
            }
            finally
            {
                // Disposing the connection also ends the reader when an exception left it open.
                if (SqlConn != null)
                    SqlConn.Dispose();
                SqlConn = null;
                SqlReader = null;
            }

            return result;
        }

        /// <summary>
        /// Called to save the start rights
        /// </summary>
        /// <returns>Empty if successful if not error containing description</returns>
        public virtual string SaveStartRights(string LocalHostServerConnectionString, string ProcessName, string InputData, string StartRights, string HostServerConnectionString, string LoggedInUser)
        {
            string result = "";
            bool opResult = false;
            SourceCode.Workflow.Management.WorkflowManagementServer managementServer;

            // The caller's principal is saved here and restored in the finally block, because the
            // work below replaces it.
            System.Security.Principal.IPrincipal otherPrincipal = System.Threading.Thread.CurrentPrincipal;
            // GetDesignerUser returns either the account to act for or an error reply, and
            // IsErrorResponse tells the two apart.
            string userToApplyStartRights = GetDesignerUser(InputData, LoggedInUser);

            if (SourceCode.WebDesigner.Utils.GeneralUtils.IsErrorResponse(userToApplyStartRights))
                result = userToApplyStartRights;

            // When the user lookup failed, nothing else runs, and its error reply is returned as
            // it is.
            if (string.IsNullOrEmpty(result))
            {
                try
                {
                    // Use the current Windows identity to perform security management calls
                    System.Threading.Thread.CurrentPrincipal = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());

                    managementServer = new SourceCode.Workflow.Management.WorkflowManagementServer();
                    managementServer.CreateConnection();
                    managementServer.Connection.Open(LocalHostServerConnectionString);

                    // The using block disposes the management connection when the work ends, even
                    // when an exception jumps to the catches.
                    using (SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection connection = managementServer.Connection)
                    {
                        System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                        xmlDoc.LoadXml(StartRights);

                        SourceCode.Workflow.Management.ProcessSet _currentProcess;

                        managementServer.GetProcSets();

                        string userInUrl = string.Empty;

                        if (userToApplyStartRights.Split('\\').GetUpperBound(0) > 0)
                            userInUrl = userToApplyStartRights.Split('\\')[1];
                        else
                            userInUrl = userToApplyStartRights;

                        // A name such as Finance\Invoice is looked up as folder Finance and
                        // process set Invoice. A bare name is looked up in the folder named after
                        // the user.
                        if (ProcessName.IndexOf('\\') != -1)
                        {
                            _currentProcess = managementServer.GetProcessFolders()[ProcessName.Split('\\')[0]].ProcessSets[ProcessName.Split('\\')[1]];
                        }
                        else
                        {
                            _currentProcess = managementServer.GetProcessFolders()[userInUrl].ProcessSets[ProcessName];
                        }

                        if (_currentProcess == null)
                            throw new Exception("Process does not exists.");

                        System.Xml.XmlNodeList list = null;

                        list = null;
                        // User rows are the StartRight elements whose Destination has type user.
                        // Group rows are handled the same way further down.
                        list = xmlDoc.SelectNodes("/StartRights/StartRight[Destination[@type='user']]");

                        SourceCode.Workflow.Management.Permissions newProcPermissions = new SourceCode.Workflow.Management.Permissions();

                        // With no user rows, the server's user permissions are left alone and the
                        // user step counts as a success.
                        if (list.Count > 0)
                        {
                            // The existing permissions are read so that users not named in the
                            // input keep their current rights.
                            SourceCode.Workflow.Management.Permissions procUserPermissions = managementServer.GetProcessUserPermissions(_currentProcess.ProcSetID);
                            System.Collections.Generic.List<string> usersToRemove = new System.Collections.Generic.List<string>();
                            System.Collections.Generic.List<string> usersInInput = new System.Collections.Generic.List<string>();

                            for (int i = 0; i < list.Count; i++)
                            {
                                // A row marked action="deleted" only records the user for removal.
                                // Every other row gives the user a full new set of rights, taken
                                // from its View, ViewParticipate, Admin and Start elements.
                                if (list[i].Attributes["action"] != null && list[i].Attributes["action"].Value == "deleted")
                                {
                                    usersToRemove.Add(list[i].SelectSingleNode("Destination/Value").InnerText.ToLower());
                                }
                                else
                                {
                                    string userName = list[i].SelectSingleNode("Destination/Value").InnerText;

                                    usersInInput.Add(userName.ToLower());

                                    SourceCode.Workflow.Management.ProcSetPermissions procUserRights = new SourceCode.Workflow.Management.ProcSetPermissions();
                                    // ToLower lets True and TRUE parse. A missing element throws
                                    // NullReferenceException, and any text other than true or
                                    // false throws FormatException; both end in the general catch.
                                    procUserRights.View = bool.Parse(list[i].SelectSingleNode("View").InnerText.ToLower());
                                    procUserRights.ViewPart = bool.Parse(list[i].SelectSingleNode("ViewParticipate").InnerText.ToLower());
                                    procUserRights.Admin = bool.Parse(list[i].SelectSingleNode("Admin").InnerText.ToLower());
                                    procUserRights.Start = bool.Parse(list[i].SelectSingleNode("Start").InnerText.ToLower());
                                    // Server event rights are always cleared for users whose
                                    // rights come from the input.
                                    procUserRights.ServerEvent = false;

                                    procUserRights.UserName = userName;
                                    // ProcessName is the part after the first backslash of the
                                    // full name, so Finance\Invoice gives Invoice. A full name
                                    // with no backslash throws IndexOutOfRangeException.
                                    procUserRights.ProcessName = _currentProcess.FullName.Split('\\')[1];
                                    procUserRights.ProcessFullName = _currentProcess.FullName;

                                    newProcPermissions.Add(procUserRights);
                                }
                            }

                            string currentUser = string.Empty;

                            // Existing entries are carried over unless the user is being removed
                            // or was just given new rights, with names compared in lower case. For
                            // example, existing users a, b and c, with new rights for b and a
                            // deletion for c, send the new b plus the old a.
                            for (int i = 0; i < procUserPermissions.Count; i++)
                            {
                                currentUser = procUserPermissions[i].UserName.ToLower();

                                if (!usersToRemove.Contains(currentUser) && !usersInInput.Contains(currentUser))
                                {
                                    newProcPermissions.Add(procUserPermissions[i]);
                                }
                            }

                            // The merged list is sent as the process set's whole user permission
                            // list.
                            opResult = managementServer.UpdateProcUserPermissions(_currentProcess.ProcSetID, newProcPermissions);

                        }
                        else
                        {
                            opResult = true;
                        }

                        list = null;
                        list = xmlDoc.SelectNodes("/StartRights/StartRight[Destination[@type='group']]");

                        // The user result is kept aside because opResult is reused for groups;
                        // both steps must succeed for an empty reply.
                        bool userOpResult = opResult;

                        newProcPermissions = new SourceCode.Workflow.Management.Permissions();

                        if (list.Count > 0)
                        {
                            // The same merge as for users, keyed by GroupName instead of UserName.
                            SourceCode.Workflow.Management.Permissions procGroupPermissions = managementServer.GetProcessGroupPermissions(_currentProcess.ProcSetID);
                            System.Collections.Generic.List<string> groupsToRemove = new System.Collections.Generic.List<string>();
                            System.Collections.Generic.List<string> groupsInInput = new System.Collections.Generic.List<string>();

                            for (int i = 0; i < list.Count; i++)
                            {
                                if (list[i].Attributes["action"] != null && list[i].Attributes["action"].Value == "deleted")
                                {
                                    groupsToRemove.Add(list[i].SelectSingleNode("Destination/Value").InnerText.ToLower());
                                }
                                else
                                {
                                    string groupName = list[i].SelectSingleNode("Destination/Value").InnerText;

                                    groupsInInput.Add(groupName.ToLower());

                                    SourceCode.Workflow.Management.ProcSetPermissions procUserRights = new SourceCode.Workflow.Management.ProcSetPermissions();
                                    procUserRights.View = bool.Parse(list[i].SelectSingleNode("View").InnerText.ToLower());
                                    procUserRights.ViewPart = bool.Parse(list[i].SelectSingleNode("ViewParticipate").InnerText.ToLower());
                                    procUserRights.Admin = bool.Parse(list[i].SelectSingleNode("Admin").InnerText.ToLower());
                                    procUserRights.Start = bool.Parse(list[i].SelectSingleNode("Start").InnerText.ToLower());
                                    procUserRights.ServerEvent = false;

                                    procUserRights.GroupName = groupName;
                                    procUserRights.ProcessName = _currentProcess.FullName.Split('\\')[1];
                                    procUserRights.ProcessFullName = _currentProcess.FullName;

                                    newProcPermissions.Add(procUserRights);
                                }
                            }

                            string currentGroup = string.Empty;

                            for (int i = 0; i < procGroupPermissions.Count; i++)
                            {
                                currentGroup = procGroupPermissions[i].GroupName.ToLower();

                                if (!groupsToRemove.Contains(currentGroup) && !groupsInInput.Contains(currentGroup))
                                {
                                    newProcPermissions.Add(procGroupPermissions[i]);
                                }
                            }

                            opResult = managementServer.UpdateProcGroupPermissions(_currentProcess.ProcSetID, newProcPermissions);

                        }
                        else
                        {
                            opResult = true;
                        }

                        // A false return from either update, rather than an exception, gives the
                        // general start rights error text.
                        if (opResult && userOpResult)
                            result = "";
                        else
                        {
                            System.Xml.XmlDocument xmlDoc1 = new System.Xml.XmlDocument();
                            xmlDoc1.LoadXml("<Error></Error>");
                            xmlDoc1.SelectSingleNode("/Error").InnerText = "Error setting start rights.";

                            result = xmlDoc1.OuterXml;
                        }
                    }
                }
                catch (System.Net.Sockets.SocketException socketEx)
                {
                    // One socket error code gets the resource message about the server; any other
                    // socket error passes on its own message.
                    if (socketEx.ErrorCode == 10061)
                    {
                        System.Xml.XmlDocument xmlDoc1 = new System.Xml.XmlDocument();
                        xmlDoc1.LoadXml("<Error></Error>");
                        xmlDoc1.SelectSingleNode("/Error").InnerText = Resources.K2Server;

                        result = xmlDoc1.OuterXml;
                    }
                    else
                    {
                        System.Xml.XmlDocument xmlDoc1 = new System.Xml.XmlDocument();
                        xmlDoc1.LoadXml("<Error></Error>");
                        xmlDoc1.SelectSingleNode("/Error").InnerText = socketEx.Message;

                        result = xmlDoc1.OuterXml;
                    }
                }
                catch (Exception ex)
                {
                    System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                    xmlDoc.LoadXml("<Error></Error>");
                    xmlDoc.SelectSingleNode("/Error").InnerText = ex.Message.ToString();

                    result = xmlDoc.OuterXml;
                }
                finally
                {
                    // The saved principal is put back whatever happened; if it was null, the
                    // Windows principal set above stays on the thread.
                    managementServer = null;
                    if (otherPrincipal != null)
                        System.Threading.Thread.CurrentPrincipal = otherPrincipal;
                }
            }
            return result;
        }

        /// <summary>
        /// Sets rights for one user or group in a caller's permissions list and sends nothing to
        /// the server. Every entry whose UserName matches, ignoring case, is updated in place. When
        /// none matches, a new entry is added, with the name stored as a group or a user name
        /// according to IsGroup.
        /// </summary>
        private void ApplyPermissions(ref SourceCode.Workflow.Management.Permissions Permissions, string User, bool AdminRights, bool StartRights, bool ViewRights, bool ViewPartRights, bool ServerEventRights, string K2WorkflowFullName, bool IsGroup)
        {
            bool found = false;

            foreach (SourceCode.Workflow.Management.ProcSetPermissions procSetper in Permissions)
                if (procSetper.UserName.ToLower() == User.ToLower())
                {
                    found = true;
                    procSetper.View = ViewRights;
                    procSetper.ViewPart = ViewPartRights;
                    procSetper.Admin = AdminRights;
                    procSetper.Start = StartRights;
                    procSetper.ServerEvent = ServerEventRights;
                }

            if (!found)
            {
                SourceCode.Workflow.Management.ProcSetPermissions procSetper = new SourceCode.Workflow.Management.ProcSetPermissions();
                procSetper.View = ViewRights;
                procSetper.ViewPart = ViewPartRights;
                procSetper.Admin = AdminRights;
                procSetper.Start = StartRights;
                procSetper.ServerEvent = ServerEventRights;

                if (IsGroup)
                    procSetper.GroupName = User;
                else
                    procSetper.UserName = User;

                // K2WorkflowFullName must contain a backslash; the part after it becomes
                // ProcessName.
                procSetper.ProcessName = K2WorkflowFullName.Split('\\')[1];
                procSetper.ProcessFullName = K2WorkflowFullName;

                Permissions.Add(procSetper);
            }

        }

        /// <summary>
        /// This method is used to return the operator names available for outcome rules
        /// </summary>
        /// <returns>Xml containing the operator names</returns>
        public virtual string OutcomeRuleDropdownData()
        {
            string result = "";
            string[] names;
            try
            {

                // The reply has the shape
                // <Rules><BooleanOperators><Value>name</Value>...</BooleanOperators><LogicalFunctions>...</LogicalFunctions><Operators>...</Operators></Rules>.
                // The element names differ from the enum names: LogicalOperator fills
                // BooleanOperators, ListOperator fills LogicalFunctions, and ComparisonOperator
                // fills Operators. Enum names are identifiers, so they need no escaping.
                string strXML = "<Rules><BooleanOperators>";

                names = Enum.GetNames(typeof(SourceCode.Workflow.Design.SimpleRules.LogicalOperator));

                for (int i = 0; i < names.Length; i++)
                {
                    strXML = strXML + "<Value>" + names[i].ToString() + "</Value>";
                }

                strXML = strXML + "</BooleanOperators>";

                strXML = strXML + "<LogicalFunctions>";

                names = Enum.GetNames(typeof(SourceCode.Workflow.Design.SimpleRules.ListOperator));

                for (int i = 0; i < names.Length; i++)
                {
                    strXML = strXML + "<Value>" + names[i].ToString() + "</Value>";
                }

                strXML = strXML + "</LogicalFunctions>";

                strXML = strXML + "<Operators>";

                names = Enum.GetNames(typeof(SourceCode.Workflow.Design.SimpleRules.ComparisonOperator));

                for (int i = 0; i < names.Length; i++)
                {
                    strXML = strXML + "<Value>" + names[i].ToString() + "</Value>";
                }

                strXML = strXML + "</Operators>";
                strXML = strXML + "</Rules>";

                result = strXML;
            }
            catch (Exception ex)
            {
                result = "<Error>" + ex.Message + "</Error>";
            }
            finally
            {
                names = null;
            }

            return result;
        }

        /// <summary>
        /// This method is used to return outcome xml based on the template id
        /// </summary>
        /// <param name="templateId">Template ID to lookup</param>
        /// <param name="ConnectionString">Database Connection String</param>
        /// <returns>Outcome Xml</returns>
        public virtual string GetOutcomeXML(int templateId, string ConnectionString)
        {
            string result = "";
            System.Data.SqlClient.SqlConnection SqlConn = null;
            System.Data.SqlClient.SqlCommand SqlCmd = null;
            System.Data.SqlClient.SqlDataReader SqlReader = null;

            try
            {
                SqlConn = new System.Data.SqlClient.SqlConnection(ConnectionString);
                SqlCmd = new System.Data.SqlClient.SqlCommand("[Designer].[ProcessGetOutcomeXML]", SqlConn);
                SqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
                SqlCmd.Parameters.Clear();
                SqlCmd.Parameters.AddWithValue("@templateId", templateId);
                SqlConn.Open();
                SqlReader = SqlCmd.ExecuteReader();

                // The xml values of all rows are joined in order into one string; no rows give an
                // empty string.
                while (SqlReader.Read())
                {
                    result = result + SqlReader["xml"].ToString();
                }

                if (SqlReader != null && !SqlReader.IsClosed)
                    SqlReader.Close();

            }
            catch (Exception ex)
            {
                result = "<Error>" + ex.Message + "</Error>";
            }
            finally
            {
                // Closing the connection also ends the reader when an exception left it open.
                if (SqlConn != null)
                {
                    if (SqlConn.State != System.Data.ConnectionState.Closed)
                        SqlConn.Close();
                    SqlConn = null;
                }
                if (SqlCmd != null)
                {
                    SqlCmd.Dispose();
                    SqlCmd = null;
                }
                SqlReader = null;
            }

            return result;
        }

        /// <summary>
        /// This method is used to add the template to the database
        /// </summary>
        /// <param name="Template">Template name</param>
        /// <param name="Description">Description of the template</param>
        /// <param name="TemplateXML">Xml for the template</param>
        /// <param name="ConnectionString">SQl Connection String</param>
        /// <param name="Type">Context Type</param>
        /// <returns>Xml containing template id if successful else error xml</returns>
        public virtual string SaveProcessTemplate(int Id, string UserName, string Template, string Description, string TemplateXML, string ConnectionString, string Type)
        {
            string result = "";
            System.Data.SqlClient.SqlConnection SqlConn = null;
            System.Data.SqlClient.SqlCommand SqlCmd = null;
            System.Data.SqlClient.SqlDataReader SqlReader = null;

            try
            {
                SqlConn = new System.Data.SqlClient.SqlConnection(ConnectionString);
                SqlCmd = new System.Data.SqlClient.SqlCommand("[Designer].[ProcessSaveProcessTemplate]", SqlConn);
                SqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
                SqlCmd.Parameters.Clear();
                SqlCmd.Parameters.AddWithValue("@template", Template);
                SqlCmd.Parameters.AddWithValue("@description", Description);
                SqlCmd.Parameters.AddWithValue("@templatexml", TemplateXML);
                SqlCmd.Parameters.AddWithValue("@UserName", UserName);
                SqlCmd.Parameters.AddWithValue("@Type", Type);
                SqlCmd.Parameters.AddWithValue("@Id", Id);
                SqlConn.Open();
                SqlReader = SqlCmd.ExecuteReader();
                // Each row becomes an empty return element with TemplateId, TemplateName and
                // Description attributes. Name and description are escaped because they go into
                // attribute values. Several rows give sibling elements with no common root, and no
                // rows give an empty string.
                while (SqlReader.Read())
                {
                    result = result + "<return TemplateId=\"";
                    result = result + SqlReader["TemplateId"].ToString() + "\" ";
                    result = result + "TemplateName=\"" + System.Security.SecurityElement.Escape(SqlReader["TemplateName"].ToString()) + "\" ";
                    result = result + "Description=\"" + System.Security.SecurityElement.Escape(SqlReader["Description"].ToString()) + "\" />";
                }

                if (SqlReader != null && !SqlReader.IsClosed)
                    SqlReader.Close();

                // Returning from inside try still runs the finally block, so the connection is
                // closed before the caller gets the text.
                return result;
            }
            catch (Exception ex)
            {
                return "<Error>" + ex.Message + "</Error>";
            }
            finally
            {
                if (SqlConn != null)
                {
                    if (SqlConn.State != System.Data.ConnectionState.Closed)
                        SqlConn.Close();
                    SqlConn = null;
                }
                if (SqlCmd != null)
                {
                    SqlCmd.Dispose();
                    SqlCmd = null;
                }
                SqlReader = null;
            }
        }

        public virtual string SaveProcessSharing(string UserName, int ProcessId, string xmlDocument, string ConnectionString, string ShareContext)
        {
            System.Data.SqlClient.SqlConnection sqlConn = null;
            System.Data.SqlClient.SqlCommand sqlCmd = null;
            // An empty string on success; the row count from ExecuteNonQuery is not checked.
            string result = "";
            try
            {
                sqlConn = new System.Data.SqlClient.SqlConnection(ConnectionString);
                sqlCmd = new System.Data.SqlClient.SqlCommand("[Designer].[ProcessSaveSharing]", sqlConn);
                sqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
                sqlCmd.Parameters.AddWithValue("@processId", ProcessId);
                sqlCmd.Parameters.AddWithValue("@xmlDocument", xmlDocument);
                sqlCmd.Parameters.AddWithValue("@shareContext", ShareContext);
                sqlCmd.Parameters.AddWithValue("@userName", UserName);
                sqlConn.Open();
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                result = "<Error>" + ex.Message + "</Error>";
            }
            finally
            {
                if (sqlConn != null)
                {
                    if (sqlConn.State != System.Data.ConnectionState.Closed)
                        sqlConn.Close();
                    sqlConn = null;
                }
                if (sqlCmd != null)
                {
                    sqlCmd.Dispose();
                    sqlCmd = null;
                }
            }

            return result;
        }

        public virtual string GetProcessSharing(int ProcessId, string ConnectionString, string InputData, string ShareContext)
        {
            string result = "";
            System.Data.SqlClient.SqlConnection sqlConn = null;
            System.Data.SqlClient.SqlCommand sqlCmd = null;
            System.Data.SqlClient.SqlDataReader sqlReader = null;

            System.Xml.XmlDocument xmlDoc = null;

            try
            {

                xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.LoadXml(InputData);

                // Both properties must be present in InputData; a missing one throws
                // NullReferenceException, which becomes the error reply.
                string JalteTecObjectServer = xmlDoc.SelectSingleNode("InputData/Property[Name='SmartObjectServer']/Value").InnerText;
                string SecurityLabel = xmlDoc.SelectSingleNode("InputData/Property[Name='SecurityLabel']/Value").InnerText;

                sqlConn = new System.Data.SqlClient.SqlConnection(ConnectionString);
                sqlCmd = new System.Data.SqlClient.SqlCommand("[Designer].[ProcessGetSharing]", sqlConn);
                sqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
                sqlCmd.Parameters.AddWithValue("@processId", ProcessId);
                sqlCmd.Parameters.AddWithValue("@shareContext", ShareContext);
                sqlConn.Open();
                sqlReader = sqlCmd.ExecuteReader();

                result = "<sharing>";

                while (sqlReader.Read())
                {

                    string shareType = sqlReader["shareType"].ToString();

                    // The numeric share type becomes a word: 1 is copy, 2 is edit, 3 is both, and
                    // any other value is edit.
                    switch (shareType)
                    {
                        case "1":
                            shareType = "copy";
                            break;
                        case "2":
                            shareType = "edit";
                            break;
                        case "3":
                            shareType = "both";
                            break;
                        default:
                            shareType = "edit";
                            break;
                    }

                    // User names are escaped so that the built string can be parsed again below.
                    result += "<user type=\"" + shareType + "\" ><name>" + System.Security.SecurityElement.Escape(sqlReader["UserName"].ToString()) + "</name></user>";
                }

                result += "</sharing>";

                // The built string is parsed into the same document, replacing InputData, so that
                // names can be looked up and fullname elements added.
                xmlDoc.LoadXml(result);

                // Each distinct, non-empty name is added once with an empty value. The cache then
                // goes to ResolveUserDisplayNames with the server and the security label taken
                // from InputData.
                System.Collections.Specialized.NameValueCollection cache = new System.Collections.Specialized.NameValueCollection();

                foreach (System.Xml.XmlNode n in xmlDoc.SelectNodes("sharing/user"))
                {
                    if (n.SelectSingleNode("name").InnerText != "" && cache[n.SelectSingleNode("name").InnerText] == null)
                    {
                        cache.Add(n.SelectSingleNode("name").InnerText, "");
                    }
                }

                ResolveUserDisplayNames(cache, JalteTecObjectServer, SecurityLabel);

                foreach (System.Xml.XmlNode n in xmlDoc.SelectNodes("sharing/user"))
                {
                    if (n.SelectSingleNode("name").InnerText != "")
                    {
                        // A name that is no longer a key in the cache gets no fullname element.
                        if (cache[n.SelectSingleNode("name").InnerText] != null)
                        {

                            System.Xml.XmlNode xmlFullName = xmlDoc.CreateElement("fullname");
                            xmlFullName.InnerText = cache[n.SelectSingleNode("name").InnerText];
                            n.AppendChild(xmlFullName);
                        }
                    }
                    else
                    {
                        System.Xml.XmlNode xmlFullName = xmlDoc.CreateElement("fullname");
                        xmlFullName.InnerText = "";
                        n.AppendChild(xmlFullName);
                    }
                }

                cache = null;

                result = xmlDoc.OuterXml;
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this error reply is built by GeneralUtils, so it
                // carries the innermost exception's message, escaped.
                result = SourceCode.WebDesigner.Utils.GeneralUtils.BuildErrorFromException(ex);
            }
            finally
            {
                if (sqlConn != null)
                {
                    if (sqlConn.State != System.Data.ConnectionState.Closed)
                        sqlConn.Close();
                    sqlConn = null;
                }

                if (sqlCmd != null)
                {
                    sqlCmd.Dispose();
                    sqlCmd = null;
                }

                sqlReader = null;
                xmlDoc = null;
            }

            return result;
        }

        public virtual string DeleteFavorites(long Id, string UserName, string ConnectionString)
        {
            // An empty string on success; nothing is read back from the delete.
            string result = "";
            System.Data.SqlClient.SqlConnection sqlConn = null;
            System.Data.SqlClient.SqlCommand sqlCmd = null;

            try
            {
                sqlConn = new System.Data.SqlClient.SqlConnection(ConnectionString);
                sqlCmd = new System.Data.SqlClient.SqlCommand("[Designer].[ProcessDeleteFavoritesUser]", sqlConn);
                sqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
                sqlCmd.Parameters.Clear();
                sqlCmd.Parameters.AddWithValue("@Id", Id);
                sqlCmd.Parameters.AddWithValue("@UserName", UserName);
                sqlConn.Open();
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.LoadXml("<Error></Error>");
                // Setting InnerText escapes the message, so this error reply stays well formed.
                xmlDoc.SelectSingleNode("/Error").InnerText = ex.Message.ToString();

                result = xmlDoc.OuterXml;
            }
            finally
            {
                if (sqlConn != null)
                {
                    if (sqlConn.State != System.Data.ConnectionState.Closed)
                        sqlConn.Close();
                    sqlConn = null;
                }
                if (sqlCmd != null)
                {
                    sqlCmd.Dispose();
                    sqlCmd = null;
                }

            }

            return result;

        }

        public virtual string SaveFavorites(string Xml, string FullName, string UserName, string Type, string ConnectionString)
        {
            string result = "";
            System.Data.SqlClient.SqlConnection sqlConn = null;
            System.Data.SqlClient.SqlCommand sqlCmd = null;
            System.Data.SqlClient.SqlDataReader sqlReader = null;

            try
            {
                sqlConn = new System.Data.SqlClient.SqlConnection(ConnectionString);
                sqlCmd = new System.Data.SqlClient.SqlCommand("[Designer].[ProcessSaveFavorite]", sqlConn);
                sqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
                sqlCmd.Parameters.Clear();
                sqlCmd.Parameters.AddWithValue("@Xml", Xml);
                sqlCmd.Parameters.AddWithValue("@FullName", FullName);
                sqlCmd.Parameters.AddWithValue("@UserName", UserName);
                sqlCmd.Parameters.AddWithValue("@ContextType", Type);
                sqlConn.Open();
                sqlReader = sqlCmd.ExecuteReader();

                // Each row returned adds an empty return element with a FavoriteId attribute.
                // Several rows give sibling elements with no common root, and no rows give an
                // empty string.
                while (sqlReader.Read())
                {
                    result = result + "<return FavoriteId=\"" + sqlReader["Id"].ToString() + "\" />";
                }
            }
            catch (Exception ex)
            {
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.LoadXml("<Error></Error>");
                xmlDoc.SelectSingleNode("/Error").InnerText = ex.Message.ToString();

                result = xmlDoc.OuterXml;
            }
            finally
            {
                // The reader is not closed on its own; closing the connection ends it.
                if (sqlConn != null)
                {
                    if (sqlConn.State != System.Data.ConnectionState.Closed)
                        sqlConn.Close();
                    sqlConn = null;
                }
                if (sqlCmd != null)
                {
                    sqlCmd.Dispose();
                    sqlCmd = null;
                }
                sqlReader = null;
            }

            return result;
        }

        public virtual string GetFavorites(string UserName, string Type, string ConnectionString)
        {
            // The reply is built line by line. On an error the builder is replaced, so partial
            // favourites output is never returned.
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            System.Data.SqlClient.SqlConnection sqlConn = null;
            System.Data.SqlClient.SqlCommand sqlCmd = null;
            System.Data.SqlClient.SqlDataReader sqlReader = null;

            try
            {
                sqlConn = new System.Data.SqlClient.SqlConnection(ConnectionString);
                sqlCmd = new System.Data.SqlClient.SqlCommand("[Designer].[ProcessGetFavoritesUser]", sqlConn);
                sqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
                sqlCmd.Parameters.Clear();
                sqlCmd.Parameters.AddWithValue("@UserName", UserName);
                sqlCmd.Parameters.AddWithValue("@ContextType", Type);
                sqlConn.Open();
                sqlReader = sqlCmd.ExecuteReader();

                result.AppendLine("<favorites>");

                while (sqlReader.Read())
                {
                    // The name is trimmed and escaped into the name attribute; the Id is written
                    // unchanged.
                    result.AppendLine("<item id=\"" + sqlReader["Id"].ToString() + "\" name=\"" + System.Security.SecurityElement.Escape(sqlReader["FullName"].ToString().Trim()) + "\" >");

                    // A favourite stored with its own XML is written as it is. One stored without
                    // XML is rebuilt as a Destination from its EMail, Resolver and Name columns.
                    if (sqlReader["Xml"].ToString() == "")
                    {
                        // The Type values user and group get their own type and display type; any
                        // other value is written as a group.
                        switch (sqlReader["Type"].ToString() )
                        {
                            case "user":
                                // XElement escapes the attribute and value text itself, so column
                                // values need no manual escaping here.
                                result.AppendLine(new System.Xml.Linq.XElement(
                                    "Destination",
                                    new System.Xml.Linq.XAttribute("email", sqlReader["EMail"].ToString()),
                                    new System.Xml.Linq.XAttribute("type", "user"),
                                    new System.Xml.Linq.XAttribute("displayType", "User"),
                                    new System.Xml.Linq.XAttribute("resolver", sqlReader["Resolver"].ToString()),
                                    new System.Xml.Linq.XElement("Value", sqlReader["Name"].ToString())).ToString());
                                break;

                            case "group":
                                result.AppendLine(new System.Xml.Linq.XElement(
                                    "Destination",
                                    new System.Xml.Linq.XAttribute("email", sqlReader["EMail"].ToString()),
                                    new System.Xml.Linq.XAttribute("type", "group"),
                                    new System.Xml.Linq.XAttribute("displayType", "Group"),
                                    new System.Xml.Linq.XAttribute("resolver", sqlReader["Resolver"].ToString()),
                                    new System.Xml.Linq.XElement("Value", sqlReader["Name"].ToString())).ToString());
                                break;

                            default:
                                result.AppendLine(new System.Xml.Linq.XElement(
                                    "Destination",
                                    new System.Xml.Linq.XAttribute("email", sqlReader["EMail"].ToString()),
                                    new System.Xml.Linq.XAttribute("type", "group"),
                                    new System.Xml.Linq.XAttribute("displayType", "Group"),
                                    new System.Xml.Linq.XAttribute("resolver", sqlReader["Resolver"].ToString()),
                                    new System.Xml.Linq.XElement("Value", sqlReader["Name"].ToString())).ToString());
                                break;

                           
                        }


                    }
                    else
                    {
                        // Stored XML is appended with no line break and no check, so it must be a
                        // well-formed fragment for the whole reply to parse.
                        result.Append(sqlReader["Xml"].ToString());
                    }

                    result.AppendLine("</item>");

                }

                result.AppendLine("</favorites>");
            }
            catch (Exception ex)
            {
                // The builder is replaced so that any favourites already written are dropped and
                // only the Error element is returned.
                result = new System.Text.StringBuilder();

                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.LoadXml("<Error></Error>");
                xmlDoc.SelectSingleNode("/Error").InnerText = ex.Message.ToString();

                result.Append(xmlDoc.OuterXml);

                xmlDoc = null;
            }
            finally
            {
                if (sqlConn != null)
                {
                    if (sqlConn.State != System.Data.ConnectionState.Closed)
                        sqlConn.Close();
                    sqlConn = null;
                }
                if (sqlCmd != null)
                {
                    sqlCmd.Dispose();
                    sqlCmd = null;
                }
                sqlReader = null;
            }

            return result.ToString();
        }
    }
}
