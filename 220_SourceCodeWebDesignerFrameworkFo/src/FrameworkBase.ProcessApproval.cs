/*
 * Implements the process-approval and designer-data side of the web designer framework. It calls
 * context plugin methods by reflection, submits a process for approval through a workflow server,
 * and reads or writes process status and wizard restrictions through stored procedures in the
 * Designer schema. Nearly every public method catches its own exceptions and returns error text
 * built by BuildErrorFromException instead of throwing, so callers tell success from failure by
 * the returned string. StartApprovalProcess ties the pieces together: it validates input, checks
 * the stored status, saves the process as pending approval, starts the approval workflow, and
 * falls back to SaveProcessStatus when the start fails. ValidateExpression rebuilds a formula from
 * its XML parts, parses it, and maps parser errors to messages through GetValidationErrorMessage
 * and CheckArgTypes.
 */
namespace SourceCode.WebDesigner.FrameworkForms
{
    using System;
    using System.Data;
    using System.Globalization;
    using System.Reflection;
    using System.Text;
    using System.Xml;
    using SourceCode.Expressions;
    using SourceCode.Workflow.Client;

    public partial class FrameworkBase : IFramework
    {
        #region "Methods"

        #region IFramework Members
        /// <summary>
        /// Loads the context class named by ContextAssembly and ContextClass through
        /// ReflectionUtils, finds ContextMethod on it, and calls it with five strings in a fixed
        /// order: Name, Type, Data, ContextParameter, ConnectionString. The target method must take
        /// exactly that list, because nothing adapts the argument count. The result is the method's
        /// return value as text. A null return, or any failure while loading, finding or invoking,
        /// is caught and returned as error text.
        /// </summary>
        public virtual string GetOnDemandContextDataWithParameter(string QueryString, string Data, string ConnectionString, string ContextAssembly, string ContextClass, string ContextMethod, string Name, string Type, string ContextParameter)
        {
            Object ContextObject = null;
            var results = "";

            try
            {
                ContextObject = SourceCode.WebDesigner.Utils.ReflectionUtils.GetAssemblyTypeInstance(ContextAssembly, ContextClass);
                var pipeline = new SourceCode.WebDesigner.ContextPlugin.FrameWorkPlugin();

                //context methods in the context plugin are all of a specific parameter signature, no defaults allowed

                MethodInfo method = SourceCode.WebDesigner.Utils.ReflectionUtils.GetMethodByType(ContextObject.GetType(), ContextMethod);
                Object[] Parameters = null;
                Parameters = new object[5];
                // The order of this array is the contract with the plugin method. Swapping two
                // entries passes values into the wrong parameters without any error, because all
                // five are strings.
                Parameters[0] = Convert.ChangeType(Name, typeof(String));
                Parameters[1] = Convert.ChangeType(Type, typeof(String));
                Parameters[2] = Convert.ChangeType(Data, typeof(String));
                Parameters[3] = Convert.ChangeType(ContextParameter, typeof(String));
                Parameters[4] = Convert.ChangeType(ConnectionString, typeof(String));

                // Invoke returns object, so ToString turns the plugin result into this method's
                // string. An exception thrown inside the plugin arrives wrapped by reflection and
                // is reported by the catch below.
                results = method.Invoke(ContextObject, Parameters).ToString().ToString();
            }
            catch (Exception exc)
            {
                // results is still empty whenever this catch runs, so the returned string is the
                // error text alone.
                results = results + SourceCode.WebDesigner.Utils.GeneralUtils.BuildErrorFromException(exc);
            }
            finally
            {
                ContextObject = null;
            }
            return results;
        }

        /// <summary>
        /// Follows the same reflection path as GetOnDemandContextDataWithParameter. Here the target
        /// method receives only two strings, InputData and then ContextParameter, so it must be
        /// declared with exactly two parameters.
        /// </summary>
        public virtual string GetOnDemandContextDataWithInputData(string ContextAssembly, string ContextClass, string ContextMethod, string InputData, string ContextParameter)
        {
            Object ContextObject = null;
            var results = "";

            try
            {
                ContextObject = SourceCode.WebDesigner.Utils.ReflectionUtils.GetAssemblyTypeInstance(ContextAssembly, ContextClass);
                var pipeline = new SourceCode.WebDesigner.ContextPlugin.FrameWorkPlugin();

                //context methods in the context plugin are all of a specific parameter signature, no defaults allowed

                MethodInfo method = SourceCode.WebDesigner.Utils.ReflectionUtils.GetMethodByType(ContextObject.GetType(), ContextMethod);
                Object[] Parameters = null;
                Parameters = new object[2];
                Parameters[0] = Convert.ChangeType(InputData, typeof(String));
                Parameters[1] = Convert.ChangeType(ContextParameter, typeof(String));

                results = method.Invoke(ContextObject, Parameters).ToString().ToString();
            }
            catch (Exception exc)
            {
                results = results + SourceCode.WebDesigner.Utils.GeneralUtils.BuildErrorFromException(exc);
            }
            finally
            {
                ContextObject = null;
            }
            return results;
        }
        #endregion

        #region IFramework Members

        /// <summary>
        /// Submits a designer process for approval and returns the saved process ID as text, or
        /// error text on failure. The steps run in a set order: argument checks, approval settings
        /// read from InputData, a status check that refuses a process already pending approval,
        /// saving the process as pending approval, then starting the approval workflow. If anything
        /// after the save throws, the stored status is reset to Saved so the process is not left
        /// blocked in the pending state.
        /// </summary>
        public virtual string StartApprovalProcess(string UserName, int ProcessID, string QueryString, string InputData, string ProcessXML, string ConnectionString, string serviceUrl, string ApprovalComments)
        {
            string results = "";
            XmlDocument Data = null;
            XmlDocument ProcessSettings = null;
            XmlDocument ProcessComments = null;
            bool Revoke = false;

            try
            {
                // Each required argument is checked before any XML or database work. The
                // ArgumentException is caught by the outer handler below and returned as error
                // text, so nothing is thrown to the caller.
                if (string.IsNullOrEmpty(UserName))
                {
                    throw new ArgumentException(Resources.MayNotBeNullOrEmpty, "UserName");
                }
                if (string.IsNullOrEmpty(InputData))
                {
                    throw new ArgumentException(Resources.MayNotBeNullOrEmpty, "InputData");
                }
                if (string.IsNullOrEmpty(ProcessXML))
                {
                    throw new ArgumentException(Resources.MayNotBeNullOrEmpty, "ProcessXML");
                }
                if (string.IsNullOrEmpty(ConnectionString))
                {
                    throw new ArgumentException(Resources.MayNotBeNullOrEmpty, "ConnectionString");
                }
                if (string.IsNullOrEmpty(serviceUrl))
                {
                    throw new ArgumentException(Resources.MayNotBeNullOrEmpty, "ServiceUrl");
                }

                Data = new XmlDocument();
                // InputData must be well-formed XML. A parse failure also ends in the generic
                // catch and comes back as error text.
                Data.LoadXml(InputData);

                // Read approval parameters.
                bool processApprovalEnabled = WebDesigner.Utils.GeneralUtils.GetXmlNodeAsBoolean(Data, "//Property[Name = 'ProcessApprovalEnabled']/Value", false);
                // Approval settings are Property elements matched by their Name child, with the
                // setting held in Value. A missing node yields the given default: false for the
                // enabled flag and null for the strings, which the checks below then reject.
                string processApprovalProcess = WebDesigner.Utils.GeneralUtils.GetXmlNodeAsString(Data, "//Property[Name = 'ProcessApprovalProcess']/Value", null);
                string processApprovers = WebDesigner.Utils.GeneralUtils.GetXmlNodeAsString(Data, "//Property[Name = 'ProcessApprovers']/Value", null);
                string processApprovalTaskFormUrl = WebDesigner.Utils.GeneralUtils.GetXmlNodeAsString(Data, "//Property[Name = 'ProcessApprovalTaskFormUrl']/Value", null);

                // Validate that all parameters are specified.
                if (!processApprovalEnabled)
                {
                    // Approval must be switched on explicitly. Input without
                    // ProcessApprovalEnabled set to true is rejected before the database is
                    // touched.
                    throw new ArgumentException(Resources.ApprovalIsNotEnabled, "InputData");
                }
                if (string.IsNullOrEmpty(processApprovalProcess))
                {
                    throw new ArgumentException(Resources.ApprovalProcessNotSpecified, "InputData");
                }
                if (string.IsNullOrEmpty(processApprovers))
                {
                    throw new ArgumentException(Resources.ApproversNotSpecified, "InputData");
                }
                if (string.IsNullOrEmpty(processApprovalTaskFormUrl))
                {
                    throw new ArgumentException(Resources.ApprovalTaskFormUrlNotSpecified, "InputData");
                }

                var processDocument = new XmlDocument();
                processDocument.LoadXml(ProcessXML);
                // The display name falls back to "(Unknown)" when ProcessXML has no
                // /Process/WebWorkflowView/Name node. The same name goes to the status procedure,
                // to the saved record and into the workflow folio.
                string processDisplayName = WebDesigner.Utils.GeneralUtils.GetXmlNodeAsString(processDocument, "/Process/WebWorkflowView/Name", "(Unknown)");

                #region Check Process Status

                // This status check runs before the save below, so a process that is already
                // waiting for approval cannot be submitted a second time.
                using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
                {
                    using (var cmd = new System.Data.SqlClient.SqlCommand("[Designer].[ProcessGetProcessStatus]", conn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@UserName", UserName.ToString(CultureInfo.InvariantCulture));
                        cmd.Parameters.AddWithValue("@ProcessID", ProcessID);
                        cmd.Parameters.AddWithValue("@ProcessName", processDisplayName.ToString(CultureInfo.InvariantCulture));
                        conn.Open();
                        // ExecuteScalar returns the first column of the first row, or null when
                        // the procedure returns no rows. Only a case-insensitive match with the
                        // pending-approval state blocks the submission; any other status lets it
                        // go ahead.
                        object processStatus = cmd.ExecuteScalar();
                        if (processStatus != null && ((processStatus as string)).Equals(Resources.ProcessState_PendingApproval, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new Exception(Resources.ProcessApprovalWhileApproving);
                        }
                    }
                }
                #endregion

                // Build the initial comments.
                ProcessComments = new XmlDocument();
                // The comments document starts with one Comment entry that records who started the
                // approval and the comments they gave. DisplayName and Email are left empty here.
                ProcessComments.LoadXml("<Comments/>");
                var comment = ProcessComments.CreateElement("Comment");
                WebDesigner.Utils.GeneralUtils.AppendXmlElement(comment, "UserName", UserName);
                WebDesigner.Utils.GeneralUtils.AppendXmlElement(comment, "DisplayName", string.Empty);
                WebDesigner.Utils.GeneralUtils.AppendXmlElement(comment, "Email", string.Empty);
                // The "u" pattern writes yyyy-MM-dd HH:mm:ssZ, applied to the local clock value
                // returned by DateTime.Now.
                WebDesigner.Utils.GeneralUtils.AppendXmlElement(comment, "DateTime", DateTime.Now.ToString("u"));
                WebDesigner.Utils.GeneralUtils.AppendXmlElement(comment, "Body", ApprovalComments);
                WebDesigner.Utils.GeneralUtils.AppendXmlElement(comment, "Process", processApprovalProcess);
                WebDesigner.Utils.GeneralUtils.AppendXmlElement(comment, "Action", "Start Process");
                ProcessComments.DocumentElement.AppendChild(comment);

                // Build process settings.
                ProcessSettings = new XmlDocument();
                // The settings document packs the submitter, query string, process definition,
                // input data, database connection string and service URL into one XML value. That
                // value is stored in the workflow's ProcessSettings field below.
                ProcessSettings.LoadXml("<Settings/>");
                WebDesigner.Utils.GeneralUtils.AppendXmlElement(ProcessSettings.DocumentElement, "UserName", UserName);
                WebDesigner.Utils.GeneralUtils.AppendXmlElement(ProcessSettings.DocumentElement, "QueryString", QueryString);
                WebDesigner.Utils.GeneralUtils.AppendXml(ProcessSettings.DocumentElement, "ProcessXML", ProcessXML);
                WebDesigner.Utils.GeneralUtils.AppendXml(ProcessSettings.DocumentElement, "InputData", InputData);
                WebDesigner.Utils.GeneralUtils.AppendXmlElement(ProcessSettings.DocumentElement, "ConnectionString", ConnectionString);
                WebDesigner.Utils.GeneralUtils.AppendXmlElement(ProcessSettings.DocumentElement, "ServiceUrl", serviceUrl);

                // Read Service Broker parameters.
                string exportServer = WebDesigner.Utils.GeneralUtils.GetXmlNodeAsString(Data, "//Property[Name = 'ExportServer']/Value", null);
                // ResolveUser combines the ExportServer value and the user into a token. The shown
                // code uses that token only when calling RevokeProcessStartRights in the finally
                // block below.
                var exportServerToken = this.ResolveUser(exportServer, UserName);
                string runtimeServer = WebDesigner.Utils.GeneralUtils.GetXmlNodeAsString(Data, "//Property[Name = 'RuntimeServer']/Value", null);

                // Prepare Connection Setup.
                var RuntimeConnectionSetup = new ConnectionSetup() { ConnectionString = runtimeServer };

                // workflowHandle starts at -1 and is filled by EnsureProcessStartRights. It is
                // declared outside the try so the finally block can pass it on when revoking.
                int workflowHandle = -1;
                try
                {
                    // The process is stored with the pending-approval state before the workflow
                    // starts. The returned text is treated as the process ID when it parses as an
                    // integer.
                    string savedProcessID = this.SaveProcessXml(UserName, ProcessID, processDisplayName, InputData, ProcessXML, Resources.ProcessState_PendingApproval, ConnectionString);

                    // A result that is not an integer is returned to the caller unchanged, and no
                    // workflow is started. On success TryParse overwrites ProcessID, so the
                    // workflow and any rollback use the ID from the save; for example, a save
                    // returning "42" makes ProcessID 42.
                    if (!int.TryParse(savedProcessID, out ProcessID))
                    {
                        return savedProcessID;
                    }

                    try
                    {
                        // EnsureProcessStartRights reports through Revoke whether start rights
                        // must be taken back afterwards. The finally block revokes them whether or
                        // not the workflow started, then clears Revoke.
                        EnsureProcessStartRights(exportServer, processApprovalProcess, UserName, out Revoke, out workflowHandle);

                        using (Connection connection = new Connection())
                        {
                            // The connection uses the RuntimeServer value read from InputData.
                            // ImpersonateUser is called after the instance is created and before
                            // StartProcessInstance, with the submitting user's name.
                            connection.Open(RuntimeConnectionSetup);
                            ProcessInstance workflow = connection.CreateProcessInstance(processApprovalProcess);
                            connection.ImpersonateUser(UserName);
                            workflow.Folio = string.Format("Approval Process for '{0}'", processDisplayName);
                            // These fields are looked up by name on the approval workflow's
                            // DataFields and XmlFields. They pass the workflow the process type,
                            // the ID from the save above, the display name, the task form URL, the
                            // approvers and the two XML documents.
                            workflow.DataFields["ProcessType"].Value = "WebDesigner";
                            workflow.DataFields["ProcessID"].Value = ProcessID;
                            workflow.DataFields["ProcessDisplayName"].Value = processDisplayName;
                            workflow.DataFields["ProcessTaskFormUrl"].Value = processApprovalTaskFormUrl;
                            workflow.DataFields["ProcessApprovers"].Value = processApprovers;
                            workflow.XmlFields["ProcessComments"].Value = ProcessComments.OuterXml;
                            workflow.XmlFields["ProcessSettings"].Value = ProcessSettings.OuterXml;
                            connection.StartProcessInstance(workflow);
                        }
                    }
                    finally
                    {
                        if (Revoke)
                        {
                            RevokeProcessStartRights(exportServer, processApprovalProcess, workflowHandle, exportServerToken);
                            Revoke = false;
                        }
                    }
                }
                catch
                {
                    // Any failure after the save, including a workflow that did not start, resets
                    // the stored status to Saved so the pending-approval check does not block the
                    // next submission. The original exception is then rethrown to the outer
                    // handlers.
                    try
                    {
                        SaveProcessStatus(UserName, ProcessID, "Saved", ConnectionString);
                    }
                    catch (Exception ex)
                    {
                        // Only an exception thrown out of SaveProcessStatus lands here. Its error
                        // text is kept in results, and the outer catch appends the rethrown
                        // exception's text after it.
                        results += WebDesigner.Utils.GeneralUtils.BuildErrorFromException(ex);
                    }
                    throw;
                }
                // On success the result is just the numeric process ID, for example "42", with no
                // XML wrapper.
                results = ProcessID.ToString();
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                // Socket failures are returned as an <Error> element. Error code 10061 gets a
                // fixed resource message, and any other code gets the exception's own message.
                // Setting InnerText escapes the text, so the message cannot break the XML.
                if (ex.ErrorCode == 10061)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml("<Error></Error>");
                    xmlDoc.SelectSingleNode("/Error").InnerText = Resources.K2Server;
                    results = xmlDoc.OuterXml;
                }
                else
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml("<Error></Error>");
                    xmlDoc.SelectSingleNode("/Error").InnerText = ex.Message;
                    results = xmlDoc.OuterXml;
                }
            }
            catch (Exception exc)
            {
                // Every other exception lands here, including the argument checks above and
                // rethrown start failures. Its text is appended to whatever results already holds.
                results = results + WebDesigner.Utils.GeneralUtils.BuildErrorFromException(exc);
            }
            finally
            {
                Data = null;
                ProcessSettings = null;
                ProcessComments = null;
            }

            return results;
        }

        /// <summary>
        /// Sets the stored status of one process through [Designer].[ProcessSaveStatus] and returns
        /// an empty string on success or error text on failure; it never throws.
        /// StartApprovalProcess uses it to put a process back to Saved.
        /// </summary>
        public virtual string SaveProcessStatus(string UserName, int ProcessID, string Status, string ConnectionString)
        {
            var results = "";
            try
            {
                using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
                {
                    using (var cmd = new System.Data.SqlClient.SqlCommand("[Designer].[ProcessSaveStatus]", conn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@ProcessID", ProcessID);
                        cmd.Parameters.AddWithValue("@Status", Status);
                        conn.Open();
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                results = WebDesigner.Utils.GeneralUtils.BuildErrorFromException(exc);
            }
            return results;
        }

        /// <summary>
        /// Returns the status document produced by [Designer].[ProcessGetStatus] for the given IDs,
        /// or an empty &lt;Processes&gt;&lt;/Processes&gt; element when the procedure returns
        /// nothing. A null array or a database failure comes back as error text.
        /// </summary>
        public virtual string GetProcessStatus(int[] ProcessIds, string ConnectionString)
        {
            var results = "";

            try
            {
                var sb = new StringBuilder();
                // The IDs are sent as one comma-separated string; for example, {3, 7, 12} becomes
                // "3,7,12". A comma is written only before the second and later IDs, and an empty
                // array sends an empty string.
                foreach (var processId in ProcessIds)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(',');
                    }
                    sb.Append(processId.ToString());
                }

                using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
                {
                    using (var cmd = new System.Data.SqlClient.SqlCommand("[Designer].[ProcessGetStatus]", conn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@ProcessIds", sb.ToString());
                        conn.Open();
                        object processStatus = cmd.ExecuteScalar();
                        if (processStatus != null)
                        {
                            // A database NULL arrives as DBNull, which passes the null check and
                            // then yields null from the as cast. In that case the method returns
                            // null rather than the empty element.
                            results = (processStatus as string);
                        }
                        else
                        {
                            results = "<Processes></Processes>";
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                results = WebDesigner.Utils.GeneralUtils.BuildErrorFromException(exc);
            }

            return results;
        }

        public virtual string SaveWizardRestrictions(string SaveData, string ConnectionString)
        {
            var results = "";
            System.Data.SqlClient.SqlConnection connSql = null;
            System.Data.SqlClient.SqlCommand cmdSql = null;

            try
            {
                connSql = new System.Data.SqlClient.SqlConnection(ConnectionString);
                cmdSql = new System.Data.SqlClient.SqlCommand("[Designer].[ProcessSaveEventRestrictions]", connSql);

                cmdSql.CommandType = System.Data.CommandType.StoredProcedure;
                cmdSql.Parameters.Clear();
                cmdSql.Parameters.AddWithValue("@XmlDocument", SaveData);
                connSql.Open();
                cmdSql.ExecuteNonQuery();
            }
            catch (Exception exc)
            {
                results = WebDesigner.Utils.GeneralUtils.BuildErrorFromException(exc);
            }
            finally
            {
                if (connSql != null)
                {
                    // The connection is closed only if it got past the closed state, for example
                    // when Open succeeded. The command is disposed on its own afterwards.
                    if (connSql.State != ConnectionState.Closed)
                    {
                        connSql.Close();
                    }
                    connSql = null;
                }
                if (cmdSql != null)
                {
                    cmdSql.Dispose();
                    cmdSql = null;
                }
            }
            return results;
        }

        /// <summary>
        /// Reads the ResultTable column of the first row returned by
        /// [Designer].[ProcessGetWizardRestrictions]. Any further rows are ignored, and no rows at
        /// all gives an empty string.
        /// </summary>
        public virtual string GetWizardRestrictions(string ConnectionString)
        {
            var results = "";

            System.Data.SqlClient.SqlConnection connSql = null;
            System.Data.SqlClient.SqlCommand cmdSql = null;
            System.Data.SqlClient.SqlDataReader readerSql = null;

            try
            {
                connSql = new System.Data.SqlClient.SqlConnection(ConnectionString);
                cmdSql = new System.Data.SqlClient.SqlCommand("[Designer].[ProcessGetWizardRestrictions]", connSql);
                cmdSql.CommandType = System.Data.CommandType.StoredProcedure;
                cmdSql.Parameters.Clear();
                connSql.Open();
                readerSql = cmdSql.ExecuteReader();
                if (readerSql.Read())
                {
                    results = readerSql["ResultTable"].ToString();
                }
            }
            catch (Exception exc)
            {
                results = WebDesigner.Utils.GeneralUtils.BuildErrorFromException(exc);
            }
            finally
            {
                if (connSql != null)
                {
                    if (connSql.State != ConnectionState.Closed)
                    {
                        connSql.Close();
                    }
                    connSql = null;
                }
                if (cmdSql != null)
                {
                    cmdSql.Dispose();
                    cmdSql = null;
                }
                readerSql = null;
            }
            return results;
        }

        public String SaveWizardCategoryRestriction(Boolean restricted, String categoryName, String sqlConnectionString)
        {
            var results = "";

            System.Data.SqlClient.SqlConnection connSql = null;
            System.Data.SqlClient.SqlCommand cmdSql = null;

            try
            {
                connSql = new System.Data.SqlClient.SqlConnection(sqlConnectionString);
                cmdSql = new System.Data.SqlClient.SqlCommand("[Designer].[ProcessSaveWizardCategoryRestriction]", connSql);

                cmdSql.CommandType = System.Data.CommandType.StoredProcedure;
                cmdSql.Parameters.Clear();
                cmdSql.Parameters.AddWithValue("@Exclude", restricted ? 1 : 0);
                cmdSql.Parameters.AddWithValue("@CategoryName", categoryName);
                connSql.Open();
                cmdSql.ExecuteNonQuery();
            }
            catch (Exception exc)
            {
                results = WebDesigner.Utils.GeneralUtils.BuildErrorFromException(exc);
            }
            finally
            {
                if (connSql != null)
                {
                    if (connSql.State != ConnectionState.Closed)
                    {
                        connSql.Close();
                    }
                    connSql = null;
                }
                if (cmdSql != null)
                {
                    cmdSql.Dispose();
                    cmdSql = null;
                }
            }
            return results;
        }

        /// <summary>
        /// Calls [Designer].[ProcessUnlockSharedProcess] for one process ID and returns an empty
        /// string on success or error text on failure.
        /// </summary>
        public virtual string UnlockSharedProcess(int ProcessID, string ConnectionString)
        {
            string results = "";
            try
            {
                using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
                {
                    using (var cmd = new System.Data.SqlClient.SqlCommand("[Designer].[ProcessUnlockSharedProcess]", conn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@ProcessID", ProcessID);
                        conn.Open();
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                results = WebDesigner.Utils.GeneralUtils.BuildErrorFromException(exc);
            }

            return results;
        }
        #region SmartActions

        /// <summary>
        /// Opens an event bus client connection with the given connection string and returns
        /// whether message bus listeners are enabled. Unlike the other methods here it catches
        /// nothing, so connection failures reach the caller. The using block disposes the
        /// connection after the flag is read.
        /// </summary>
        public bool IsSmartActionsEnabled(String connectionString)
        {
            var client = new SourceCode.EventBus.ClientAPI.Client();
            client.CreateConnection();
            using (var conn = client.Connection)
            {
                conn.Open(connectionString);
                return client.IsMessageBusListenersEnabled();
            }
        }
        #endregion
        #endregion

        #endregion

        #region  Helper functions

        #region "Methods"

        #region IFramework Members
        /// <summary>
        /// Turns the expression XML into one formula string, parses it with the SourceCode.Boel
        /// parser, and returns a &lt;Validation&gt; document holding the result type and any error
        /// messages. Root children named Text add their text, operator fields add their Text child,
        /// and template fields add a typed placeholder; other nodes are skipped. The XML is parsed
        /// outside the try block, so malformed input throws to the caller.
        /// </summary>
        public virtual string ValidateExpression(string expression)
        {
            //get all the formula parts and
            //convert to the token for validation
            var sb = new StringBuilder(); //this is the constructable expression
            foreach (System.Xml.Linq.XElement node in System.Xml.Linq.XDocument.Parse(expression).Root.Elements())
            {
                if (node.Name == "Text")
                {
                    sb.Append(node.Value);
                }
                else if (node.Name == "ExpressionField")
                {
                    if (node.Attribute("Type").Value == "operator")
                    {
                        sb.Append(node.Element("Text").Value);
                    }
                    else if (node.Attribute("Type").Value == "template")
                    {
                        // Only the part of the Template value before the first '~' is used as the
                        // type. For example, "number~Amount" gives "number", which
                        // ConvertToSystemType maps so the formula receives " @System.Int64#". A
                        // blank type becomes System.Object.
                        string type = node.Element("Template").Value.Split('~')[0];
                        //default to object
                        if (string.IsNullOrEmpty(type.Trim())) type = "System.Object";
                        sb.Append(" @" + ConvertToSystemType(type) + "#");
                    }
                    sb.Append("");
                }
                //ignore unknown nodes
            }

            // Trimming removes the leading space of a placeholder at the start. An empty or
            // all-whitespace formula skips parsing and yields <Validation></Validation>.
            var formula = sb.ToString().Trim();

            sb = new StringBuilder();
            sb.Append("<Validation>");

            //check formula
            if (!string.IsNullOrEmpty(formula))
            {
                try
                {
                    var results = LanguageParserFactory.GetParser("SourceCode.Boel").Parse(formula);
                    sb.Append("<Type>" + results.ReturnType.ToString() + "</Type>");
                    sb.Append("<Errors>");
                    foreach (var err in results.Errors)
                    {
                        // Each parser error is first looked up as a localized message. When that
                        // lookup gives an empty string, the parser's own default message is used.
                        string msg = GetValidationErrorMessage(err.ErrorNumber, err.MessageArguments);
                        if (string.IsNullOrEmpty(msg)) msg = err.DefaultMessage;
                        sb.Append("<Error><![CDATA[" + msg + "]]></Error>");
                    }
                    sb.Append("</Errors>");
                }
                catch
                {

                    // Any exception from the parser discards the partial output and restarts the
                    // document. The result then holds a single format error and no Type element,
                    // and the closing </Validation> is appended after this block.
                    sb = new StringBuilder();
                    sb.Append("<Validation>");
                    sb.Append("<Errors>");
                    sb.Append("<Error><![CDATA[" + Resources.ExpressionFormatError + "]]></Error>");
                    sb.Append("</Errors>");
                }
            }

            sb.Append("</Validation>");

            return sb.ToString();
        }
        #endregion

        #region IFramework Members

        // FUNCTION: ConvertToSystemType ==========================================
        // Converts a client-side type to a CLR type.
        // -----------------------------------------------------------------

        private string ConvertToSystemType(string type)
        {
            // Only the client names text and number are mapped, case-insensitively. Anything else,
            // such as System.DateTime, is returned unchanged.
            switch (type.ToLower())
            {
                case "text":
                    return "System.String";
                case "number":
                    return "System.Int64";
                default:
                    return type;
            }

        }

        // FUNCTION: CheckArgTypes ==========================================
        // -----------------------------------------------------------------
        private object[] CheckArgTypes(object[] args)
        {
            // Returns a copy of args in which each Type argument is replaced by a friendly type
            // name from the resources, matched on the lower-cased name. Type.ToString gives the
            // full name, so typeof(int) yields System.Int32 and becomes the Integer text. Non-Type
            // arguments and unlisted types are copied unchanged, so the array keeps the length and
            // order of args.
            var returnValue = new object[args.Length];
            int index = 0;
            foreach (var arg in args)
            {
                string typeName = string.Empty;

                if (arg is Type)
                {
                    typeName = arg.ToString();
                }

                returnValue[index] = args[index];
                if (!string.IsNullOrEmpty(typeName))
                {
                    switch (typeName.ToLower())
                    {
                        case "system.double":
                        case "double":
                        case "single":
                        case "system.single":
                            returnValue[index] = Resources.UtilitiesTypeFriendly_Double;
                            break;
                        case "system.decimal":
                        case "decimal":
                        case "currency":
                            returnValue[index] = Resources.UtilitiesTypeFriendly_Decimal;
                            break;
                        case "system.int64":
                        case "int64":
                        case "system.uint64":
                        case "uint64":
                        case "long":
                            returnValue[index] = Resources.UtilitiesTypeFriendly_Long;
                            break;
                        case "int16":
                        case "system.int16":
                        case "int32":
                        case "system.int32":
                        case "uint16":
                        case "system.uint16":
                        case "uint32":
                        case "system.uint32":
                        case "system.sbyte":
                        case "system.byte":
                        case "sbyte":
                        case "byte":
                        case "number":
                        case "int":
                        case "system.int":
                            returnValue[index] = Resources.UtilitiesTypeFriendly_Integer;
                            break;
                        case "system.datetime":
                        case "datetime":
                            returnValue[index] = Resources.UtilitiesTypeFriendly_Date;
                            break;
                        case "boolean":
                        case "system.boolean":
                            returnValue[index] = Resources.UtilitiesTypeFriendly_Boolean;
                            break;
                        case "string":
                        case "system.string":
                        case "text":
                            returnValue[index] = Resources.UtilitiesTypeFriendly_Text;
                            break;
                    }
                }
                index += 1;
            }

            return returnValue;

        }

        private string GetValidationErrorMessage(string errorCode, object[] args)
        {
            try
            {
                // The message template is the WebWorkflow global resource named
                // ExpressionValidationError_ plus the error code, filled with the parser's
                // arguments after CheckArgTypes. Any exception while looking it up or formatting
                // it returns the general validation message instead.
                return string.Format(System.Web.HttpContext.GetGlobalResourceObject("WebWorkflow", "ExpressionValidationError_" + errorCode).ToString(), CheckArgTypes(args));
            }
            catch
            {
                return Resources.ExpressionValidationError_General;
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
