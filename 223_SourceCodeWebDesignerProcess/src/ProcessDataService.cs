/*
 * Stores and loads workflow designer processes, their history and edit locks through stored
 * procedures in the Designer schema of the "WebWorkflowDB" database, reads deployed definitions
 * from the workflow management server, and wraps SharePoint workflow integration, SmartObject item
 * references and category links. Database methods open a new Dac through CreateDac and keep it in
 * the shared dac field. Management-server methods open a new WorkflowManagementServer into the
 * shared manager field and dispose its connection when the call ends. Many public methods catch
 * exceptions and return the text from ProcessException.BuildErrorFromException instead of
 * throwing, while their argument checks sit before the try block and so do throw. SharePoint event
 * receivers travel as semicolon-separated integer codes, and the manualEventType code decides the
 * WorkflowStartType.
 */
namespace SourceCode.WebDesigner.Process
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using Newtonsoft.Json;
    using SourceCode.Categories.Client;
    using SourceCode.Data;
    using SourceCode.EventBus.ClientAPI;
    using SourceCode.Forms.Management;
    using SourceCode.Forms.Utilities;
    using SourceCode.Hosting.Client.BaseAPI;
    using SourceCode.SharePoint15.Utilities;
    using SourceCode.SharePoint15.WorkflowIntegration;
    using SourceCode.SharePoint15.WorkflowIntegration.Objects;
    using SourceCode.SmartObjects.Client;
    using SourceCode.SmartObjects.Management;
    using SourceCode.Workflow;
    using SourceCode.Workflow.Client;
    using SourceCode.Workflow.Management;
    using SourceCode.WebDesigner.Framework.ObjectModel.SmartForms;
    using SourceCode.WebDesigner.Management;
    using SourceCode.WebDesigner.ServerProvider;
    using SourceCode.WebDesigner.Process.Models;
    using SourceCode.WebDesigner.Process.ProcessObjects;
    using SourceCode.WebDesigner.Process.ProcessObjects.Interfaces;
    using ProcessHistoryInfo = SourceCode.WebDesigner.Management.ProcessHistoryInfo;

    /// <summary>
    /// Beyond the two static readonly values, the class holds only the dac and manager fields, and
    /// every call overwrites them. No state carries from one call to the next, because each call
    /// builds its own connections.
    /// </summary>
    public class ProcessDataService : IProcessDataService
    {
        /// <summary>
        /// Every database method reassigns this in a using statement, so once a call returns it
        /// refers to the Dac that call created and has already disposed.
        /// </summary>
        public Dac dac;

        /// <summary>
        /// GetDeployedWorkflowDataAndXMLFieldsByProcessName compares deployed XML field names
        /// against this value with a case-sensitive ordinal Equals. A matching field is turned into
        /// ItemReference entries instead of being returned as an XML field.
        /// </summary>
        public static readonly string ItemReferenceXMLFieldName = "ItemReferences";

        /// <summary>
        /// Event receiver code that stands for a manual start. getStartWorkflowType looks for it in
        /// receiver lists. Before receivers are registered in SharePoint, its text is removed from
        /// the list string with Replace, so "2;1111" becomes "2;".
        /// </summary>
        public static readonly int manualEventType = 1111;
        /// <summary>
        /// Overwritten by each method that queries the deployed workflow server. It always holds a
        /// newly opened server whose connection the same call disposes.
        /// </summary>
        WorkflowManagementServer manager;

        /// <summary>
        /// Deletes a process by name in up to three steps: the deployed definition on the workflow
        /// server (optional), the Designer record via [Designer].[DeleteProcessByName], and the
        /// category data keyed by the Designer id. Returns the affected row count as text.
        /// </summary>
        public string DeleteProcessByName(string processName, string userName, bool deleteDeployedDefinition = true, bool deleteLogEntries = false)
        {
            if (string.IsNullOrEmpty(processName))
            {
                throw new ArgumentNullException("processName");
            }


            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("userName");
            }

            try
            {
                // The deployed definition is looked up on the workflow server by name, whether or
                // not a Designer record exists for this user.
                if (deleteDeployedDefinition)
                {
                    //if the WorkflowDefinition is deployed. Delete it from the server regardless of if it exists in the user's instance of the product.
                    var managementServer = CreateWorkflowManagementServer();
                    using (managementServer.Connection)
                    {
                        // GetProcessIdByName returns -1 when the server has no proc set with this
                        // name, so DeleteProcessDefinition runs only for a name the server knows.
                        // deleteLogEntries is passed through unchanged.
                        if (Convert.ToInt32(GetProcessIdByName(managementServer, processName)) > 0)
                        {
                            managementServer.DeleteProcessDefinition(processName, 0, deleteLogEntries);
                        }
                    }
                }

                string output = string.Empty;

                // The Designer id is read before the delete procedure runs, and the category
                // cleanup below uses it afterwards.
                int? processId = this.GetProcessId(processName);

                using (dac = CreateDac())
                {
                    output = Convert.ToString(dac.ExecuteNonQuery(
                                                                  "[Designer].[DeleteProcessByName]",
                                                                  "ProcessName", processName,
                                                                  "UserName", userName));
                }

                // processId is int?. A null compares false with > 0 under lifted operators, so a
                // name with no Designer row skips the category cleanup.
                if (processId > 0)
                {
                    // Delete the process' category data
                    using (CategoryHelper catHelper = new CategoryHelper(ConnectionClass.GetHostServerConnectionString()))
                    {
                        // The category helper gets its own host-server connection string and is
                        // disposed right after removing the data linked to this id as a Process.
                        catHelper.DeleteCategoryData(processId.ToString(), CategoryServer.dataType.Process);
                    }
                }

                return output;
            }
            catch (Exception ex)
            {
                // Steps already finished are not undone. For example, if the server definition was
                // deleted and the database call then fails, the definition stays deleted and the
                // caller only gets the error text.
                return new ProcessException().BuildErrorFromException(ex);
            }
        }

        /// <summary>
        /// Deletes the history entries of a particular version of a process
        /// </summary>
        /// <param name="processId">Process Id</param>
        /// <param name="processName">Process Name</param>
        /// <param name="processVersion">Process Version</param>
        /// <returns>the number of affected rows, or error string</returns>
        public string DeleteProcessHistoryByVersion(int processId, string processName, string processVersion)
        {
            // A nonzero id is enough by itself. With id 0, the name is required so the id can be
            // resolved from it below.
            if (processId == 0 && string.IsNullOrEmpty(processName))
            {
                throw new ArgumentNullException("processName");
            }

            // The version is passed to the procedure as text and is never parsed here.
            if (string.IsNullOrEmpty(processVersion))
            {
                throw new ArgumentNullException("processVersion");
            }

            try
            {
                string output = string.Empty;
                int? id;
                // Ids below 1 are looked up by name. If GetProcessId finds no row or returns a
                // value that is not positive, processId keeps the value the caller passed, and
                // that value goes to the procedure unchanged.
                if (processId < 1)
                {
                    id = GetProcessId(processName);
                    if (id > 0)
                    {
                        processId = id.Value;
                    }
                }

                using (dac = CreateDac())
                {
                    // The returned row count is converted to text. Zero means nothing matched,
                    // which is still a success string and not an error.
                    output = Convert.ToString(dac.ExecuteNonQuery(
                                                                  "[Designer].[DeleteProcessHistoryByIdVersion]",
                                                                  "Id", processId,
                                                                  "ProcessVersionNumber", processVersion));
                }

                return output;
            }
            catch (Exception ex)
            {
                return new ProcessException().BuildErrorFromException(ex);
            }
        }

        /// <summary>
        /// This method retrieves all saved processes from the Designer schema
        /// </summary>
        public string GetUserProcesses(string userName, int limit, int? processId = null)
        {
            // This check throws before the try block, so a missing user name reaches the caller as
            // an exception rather than as error text.
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("userName");
            }

            // limit must be at least 1 and is passed to the procedure as Limit. processId is
            // optional and is passed unchanged, so whether it filters the rows is decided by the
            // procedure.
            if (limit <= 0)
            {
                throw new ArgumentOutOfRangeException("limit");
            }

            var results = new List<IProcess>();

            try
            {
                using (dac = CreateDac())
                {
                    using (IDataReader reader = dac.ExecuteReader(
                                                                  "[Designer].[GetProcessPerUsername]",
                                                                  "UserName", userName,
                                                                  "Limit", limit,
                                                                  "ProcessId", processId))
                    {
                        while (reader.Read())
                        {
                            // Each row becomes a Process built from name, save date and id, with
                            // owner and last-modified data set afterwards. A NULL date column
                            // makes Convert.ToDateTime throw, and the catch turns that into error
                            // text.
                            ProcessObjects.Process iProcess = new ProcessObjects.Process(
                                                          reader["ProcessName"].ToString(),
                                                          Convert.ToDateTime(reader["SaveDate"]),
                                                          Convert.ToInt32(reader["ProcessId"]))
                            {
                                Owner = reader["Owner"].ToString(),
                                ModifiedBy = reader["LastModifiedBy"].ToString(),
                                DateModified = Convert.ToDateTime(reader["LastModifiedDate"])
                            };

                            results.Add(iProcess);
                        }
                    }
                }

                // NullValueHandling.Ignore drops null properties from the JSON, so a process with
                // no owner has no Owner key instead of "Owner": null.
                return JsonConvert.SerializeObject(results,
                                                   new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }
            catch (Exception ex)
            {
                return new ProcessException().BuildErrorFromException(ex);
            }
        }

        /// <summary>
        /// Runs [Designer].[GetProcessesPerIds] once per id on a single Dac and appends the rows in
        /// the order of the ids. Duplicate ids give duplicate entries, and an empty array gives
        /// "[]".
        /// </summary>
        public string GetProcessesPerIds(int[] ids)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            List<SourceCode.WebDesigner.Management.ProcessInfo> processInfo = new List<SourceCode.WebDesigner.Management.ProcessInfo>();

            try
            {
                using (dac = CreateDac())
                {
                    foreach (int id in ids)
                    {
                        // Each reader is disposed before the next id is queried, so only one
                        // reader is open on the Dac at a time.
                        using (IDataReader reader = dac.ExecuteReader(
                                                                "[Designer].[GetProcessesPerIds]",
                                                                "Id", id))
                        {
                            // PopulateVersionList maps the reader's rows to ProcessInfo objects.
                            // Whatever it returns for an id is appended as is.
                            processInfo.AddRange(SourceCode.WebDesigner.Management.ProcessInfo.PopulateVersionList(reader));
                        }
                    }
                }

                return JsonConvert.SerializeObject(processInfo,
                                                   new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }
            catch (Exception ex)
            {
                return new ProcessException().BuildErrorFromException(ex);
            }
        }

        /// <summary>
        /// Same per-id loop as GetProcessesPerIds, but it reads history rows through
        /// [Designer].[GetProcessHistoryPerId]. The history of all ids is merged into one flat JSON
        /// array, with no grouping by id.
        /// </summary>
        public string GetProcessHistoryPerIds(int[] ids)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            List<ProcessHistoryInfo> processInfo = new List<ProcessHistoryInfo>();

            try
            {
                using (dac = CreateDac())
                {
                    foreach (int id in ids)
                    {
                        using (IDataReader reader = dac.ExecuteReader(
                                                                      "[Designer].[GetProcessHistoryPerId]",
                                                                      "Id", id))
                        {
                            processInfo.AddRange(ProcessHistoryInfo.Create(reader));
                        }
                    }
                }

                return JsonConvert.SerializeObject(processInfo,
                                                   new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }
            catch (Exception ex)
            {
                return new ProcessException().BuildErrorFromException(ex);
            }
        }

        /// <summary>
        /// Single-id form of GetProcessHistoryPerIds with no argument check. An id with no history
        /// rows yields "[]".
        /// </summary>
        public string GetProcessHistoryPerId(int id)
        {
            List<ProcessHistoryInfo> processInfo = new List<ProcessHistoryInfo>();

            try
            {
                using (dac = CreateDac())
                {
                    using (IDataReader reader = dac.ExecuteReader(
                                                                  "[Designer].[GetProcessHistoryPerId]",
                                                                  "Id", id))
                    {
                        processInfo.AddRange(ProcessHistoryInfo.Create(reader));
                    }
                }

                return JsonConvert.SerializeObject(processInfo,
                                                   new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }
            catch (Exception ex)
            {
                return new ProcessException().BuildErrorFromException(ex);
            }
        }

        /// <summary>
        /// Narrows the history to one entry by passing both the process id and the history id. The
        /// result is still a JSON array, empty when nothing matches.
        /// </summary>
        public string GetProcessHistoryByHistoryId(int processId, int historyId)
        {
            List<ProcessHistoryInfo> processInfo = new List<ProcessHistoryInfo>();

            try
            {
                using (dac = CreateDac())
                {
                    using (IDataReader reader = dac.ExecuteReader(
                                                                  "[Designer].[GetProcessHistoryByHistoryId]",
                                                                  "Id", processId,
                                                                  "HistoryId", historyId))
                    {
                        processInfo.AddRange(ProcessHistoryInfo.Create(reader));
                    }
                }

                return JsonConvert.SerializeObject(processInfo,
                                                   new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }
            catch (Exception ex)
            {
                return new ProcessException().BuildErrorFromException(ex);
            }
        }

        /// <summary>
        /// Allows you to get the process from the process Id
        /// </summary>
        /// <param name="processId">The process Id</param>
        /// <param name="userName">The user wanting to get the process</param>
        /// <returns>A string of the process json or an error message</returns>
        public string GetUserProcessJson(int processId, string userName)
        {
            // Ids of 0 or less throw before any database work. Note that the exception reports a
            // parameter name that differs from the actual argument names.
            if (processId <= 0)
            {
                throw new ArgumentNullException("processData.ProcessId");
            }


            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("processData.UserName");
            }

            try
            {
                using (dac = CreateDac())
                {
                    // The procedure's first scalar is returned as the process JSON without being
                    // parsed or re-serialized here.
                    return (string)dac.ExecuteScalar(
                                                     "[Designer].[GetProcessPerId]",
                                                     "Id", processId,
                                                     "UserName", userName);
                }
            }
            catch (Exception ex)
            {
                return new ProcessException().BuildErrorFromException(ex);
            }
        }
        /// <summary>
        /// Resolves the Designer process name for a positive id through
        /// [Designer].[GetProcessNameById]. Non-positive ids throw instead of returning error text.
        /// </summary>
        public string GetProcessNameById(int processId)
        {
            if (processId <= 0)
            {
                throw new ArgumentNullException("processData.ProcessId");
            }

            try
            {
                using (dac = CreateDac())
                {
                    return (string)dac.ExecuteScalar(
                                                     "[Designer].[GetProcessNameById]",
                                                     "Id", processId);
                }
            }
            catch (Exception ex)
            {
                return new ProcessException().BuildErrorFromException(ex);
            }
        }
        /// <summary>
        /// Gets the Designer Kprx process in a json format based on the process Id
        /// </summary>
        /// <param name="processId">The process Id</param>
        /// <param name="userName">The name of the user requesting the kprx</param>
        /// <returns>A json formatted process kprx</returns>
        public string GetUserProcessKprx(int processId, string userName)
        {
            // Unlike most readers in this class, this method has no catch, so database errors
            // reach the caller as exceptions.
            if (processId <= 0)
            {
                throw new ArgumentNullException("processData.ProcessId");
            }


            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("processData.UserName");
            }

            // Stays null when the procedure returns no row. JsonConvert then serializes it as the
            // literal text "null".
            IProcess process = null;
            using (dac = CreateDac())
            {
                using (IDataReader reader = dac.ExecuteReader(
                                "[Designer].[GetProcessKprxPerId]",
                                "Id", processId,
                                "UserName", userName))
                {
                    // Only the first row is read. The break leaves the loop after one Process
                    // carrying just its JsonId has been built.
                    while (reader.Read())
                    {
                        process = new ProcessObjects.Process(null, null, null)
                        {
                            JsonId = reader["JsonId"].ToString()
                        };

                        break;
                    }
                }
            }

            return JsonConvert.SerializeObject(process);
        }

        /// <summary>
        /// This method saves the process in the Designer schema
        /// </summary>
        /// <param name="userName">User name</param>
        /// <param name="processId">Process Id of the new process</param>
        /// <param name="jsonId">Json Id of the new process</param>
        /// <param name="processName">Name of the process</param>
        /// <param name="processJson">Process' json</param>
        /// <param name="status">Process status (Saved or deployed)</param>
        /// <returns>The id of the new process that was created, otherwise an error</returns>
        public string SaveProcess(
                                  string userName,
                                  int processId,
                                  string jsonId,
                                  string processName,
                                  string processJson,
                                  int status,
                                  int designerVersion)
        {
            // SaveProcess checks its inputs in this order: user name, name and JSON must be
            // non-empty, status must be positive, and designerVersion may be zero but not
            // negative.
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("processData.UserName");
            }

            if (string.IsNullOrEmpty(processName))
            {
                throw new ArgumentNullException("processData.ProcessName");
            }

            if (string.IsNullOrEmpty(processJson))
            {
                throw new ArgumentNullException("processData.ProcessJson");
            }

            if (status <= 0)
            {
                throw new ArgumentOutOfRangeException("processData.Status");
            }

            if (designerVersion < 0)
            {
                throw new ArgumentOutOfRangeException("processData.DesignerVersion");
            }

            try
            {
                using (dac = CreateDac())
                {
                    // The procedure's scalar encodes the outcome: -1 is a duplicate name, 0 is
                    // success with no new id, and any other value is the process id returned to
                    // the caller.
                    int output = dac.ExecuteScalar<int>(
                                                        "[Designer].[SaveProcess]",
                                                        "UserName", userName,
                                                        "ProcessId", processId,
                                                        "JsonId", jsonId,
                                                        "ProcessName", processName,
                                                        "ProcessJson", processJson,
                                                        "Status", status,
                                                        "DesignerVersion", designerVersion);

                    // This is a special case that we only need to do manually to ensure that it throws an error
                    // If the process already exists, sqlcommand will catch the error already
                    if (output == -1)
                    {
                        // This throw is caught by the catch below, so the caller receives error
                        // text built from the duplicate message with the process name inserted.
                        throw new Exception(string.Format(CultureInfo.InvariantCulture,
                                                          Resource.Duplicate_Process_Error,
                                                          processName));
                    }

                    // Example: a scalar of 57 returns "57", and a scalar of 0 returns an empty
                    // string.
                    return output == 0
                               ? string.Empty
                               : output.ToString();
                }
            }
            catch (Exception ex)
            {
                return new ProcessException().BuildErrorFromException(ex);
            }
        }

        /// <summary>
        /// This method saves the KPRX process in the Designer schema
        /// </summary>
        /// <param name="userName">User name</param>
        /// <param name="processId">Process Id of the new process</param>
        /// <param name="jsonId">Json Id of the new process</param>
        /// <param name="processName">Name of the process</param>
        /// <param name="processJson">Process' json</param>
        /// <param name="status">Process status (Saved or deployed)</param>
        /// <returns>The id of the new process that was created, otherwise an error</returns>
        public int SaveProcessData(
                                  string userName,
                                  int processId,
                                  string jsonId,
                                  string processName,
                                  string processJson,
                                  int status,
                                  int designerVersion,
                                  int procID,
                                  int procVersionNumber,
                                  string comment,
                                  bool unlock = false,
                                  Guid clientIdentifier = default(Guid),
                                  bool shouldUpdateHistory = false,
                                  bool shouldSaveSnapshot = false)
        {
            // SaveKprx has no catch, so argument errors, database errors and the duplicate-name
            // exception all propagate out of this method.
            var result = SaveKprx(userName, processId, jsonId, processName, processJson, status, designerVersion, procID, procVersionNumber, comment, unlock, clientIdentifier, shouldUpdateHistory, shouldSaveSnapshot);

            int val = -1;
            // SaveKprx returns an empty string when the procedure returns 0. For example, with
            // processId 42 the empty string fails TryParse and 42 is returned. With processId 0,
            // TryParse has set val to 0, so 0 is returned.
            if (!int.TryParse(result, out val) && processId > 0)
                return processId;

            // For a numeric result such as "57", the parsed 57 is returned regardless of
            // processId.
            return val;
        }

        /// <summary>
        /// The close parameter is sent to the procedure as Unlock. SaveProcessData passes its
        /// unlock argument into it.
        /// </summary>
        private string SaveKprx(
    string userName,
    int processId,
    string jsonId,
    string processName,
    string processJson,
    int status,
    int designerVersion,
    int procID,
    int procVersionNumber,
    string comment,
    bool close = false,
    Guid clientIdentifier = default(Guid),
    bool shouldUpdateHistory = false,
    bool shouldSaveSnapshot = false)
        {
            // These are the same checks as SaveProcess, but there is no surrounding catch, so they
            // throw through SaveProcessData to its caller.
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("userName");
            }

            if (string.IsNullOrEmpty(processName))
            {
                throw new ArgumentNullException("processName");
            }

            if (string.IsNullOrEmpty(processJson))
            {
                throw new ArgumentNullException("processJson");
            }

            if (status <= 0)
            {
                throw new ArgumentOutOfRangeException("status");
            }

            if (designerVersion < 0)
            {
                throw new ArgumentOutOfRangeException("dsesignerVersion");
            }


            using (dac = CreateDac())
            {
                // Besides the SaveProcess values, this procedure also receives the deployed
                // ProcID, the version number, the client identifier, whether to update history,
                // the comment and whether to save a snapshot.
                int output = dac.ExecuteScalar<int>(
                                                    "[Designer].[SaveKprx]",
                                                    "UserName", userName,
                                                    "ProcessId", processId,
                                                    "JsonId", jsonId,
                                                    "ProcessName", processName,
                                                    "ProcessJson", processJson,
                                                    "Status", status,
                                                    "DesignerVersion", designerVersion,
                                                    "ProcID", procID,
                                                    "Unlock", close,
                                                    "ProcessVersionNumber", procVersionNumber,
                                                    "ClientIdentifier", clientIdentifier,
                                                    "UpdateHistory", shouldUpdateHistory,
                                                    "Comment", comment,
                                                    "SaveSnapShot", shouldSaveSnapshot);

                // This is a special case that we only need to do manually to ensure that it throws an error
                // If the process already exists, sqlcommand will catch the error already
                if (output == -1)
                {
                    // -1 means the name is a duplicate. With no catch here, the exception carries
                    // the formatted duplicate message straight to the caller.
                    throw new Exception(string.Format(CultureInfo.InvariantCulture,
                                                      Resource.Duplicate_Process_Error,
                                                      processName));
                }

                return output == 0
                           ? string.Empty
                           : output.ToString();
            }
        }

        /// <summary>
        /// This method gets a deployed Process' available data fields
        /// </summary>
        /// <returns>JSON with available fields</returns>
        public string GetDeployedWorkflowDataXMLFields(int processId)
        {
            // The ProcessField built with nulls is only a container. Its data field and XML field
            // lists are filled from the server and serialized together.
            ProcessField outputProcess = new ProcessField(null, null, null);

            try
            {
                // Opens a management server for this call. Disposing its Connection in the using
                // block closes it even if a query throws.
                manager = CreateWorkflowManagementServer();
                using (manager.Connection)
                {
                    //get data fields
                    foreach (ProcessDataField field in manager.GetProcessDataFields(processId))
                    {
                        // Each data field is added as the server returns it. Unlike the by-name
                        // variant, nothing is filtered or converted here.
                        outputProcess.processDataFields.Add(field);
                    }
                    //get xml fields
                    foreach (ProcessXMLField field in manager.GetProcessXMLFields(processId))
                    {
                        outputProcess.processXMLFields.Add(field);
                    }

                    return JsonConvert.SerializeObject(outputProcess,
                                                       new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                }
            }
            catch (Exception ex)
            {
                return new ProcessException().BuildErrorFromException(ex);
            }
        }


        /// <summary>
        /// Parses the field's initial value as XML and turns each itemReference child of the root
        /// into an ItemReference, copying the name and displayName attributes when present.
        /// Example: &lt;refs&gt;&lt;itemReference name="A" displayName="Item A"/&gt;&lt;/refs&gt;
        /// yields one item with name "A" and displayName "Item A".
        /// </summary>
        private List<ItemReference> CreateItemReferenceFromItemReferenceXMLField(ProcessXMLField xmlField)
        {
            List<ItemReference> output = new List<ItemReference>();
            // A field with no initial value produces an empty list. Malformed XML makes
            // XDocument.Parse throw, and the caller's catch turns that into error text.
            if (xmlField.InitialValue != null)
            {
                var doc = XDocument.Parse(xmlField.InitialValue.ToString());
                // The root element's name is not checked. Only its direct itemReference children
                // are read, so deeper elements are ignored.
                if (doc.Root != null)
                    foreach (var itemRef in doc.Root.Elements("itemReference"))
                    {
                        var item = new ItemReference();

                        // Missing attributes leave the matching ItemReference properties at their
                        // defaults. Those properties are then omitted from the JSON when they are
                        // null.
                        var displayName = itemRef.Attribute("displayName");
                        if (displayName != null)
                        {
                            item.displayName = displayName.Value;
                        }

                        var name = itemRef.Attribute("name");
                        if (name != null)
                        {
                            item.name = name.Value;
                        }

                        if (item != null)
                        {
                            output.Add(item);
                        }

                    }
            }
            return output;
        }

        /// <summary>
        /// This method gets a deployed Process' available data fields
        /// </summary>
        /// <returns>JSON with available fields</returns>
        public string GetDeployedWorkflowDataAndXMLFieldsByProcessName(string workflowFullName)
        {
            // Same output shape as GetDeployedWorkflowDataXMLFields, but the process is found by
            // full name, and the item-reference XML field is converted into processReferences.
            ProcessField outputProcess = new ProcessField(null, null, null);
            try
            {
                manager = CreateWorkflowManagementServer();
                using (manager.Connection)
                {
                    // GetProcessIdByName returns -1 when the name is unknown. That value is passed
                    // on to the field queries as is.
                    var processId = GetProcessIdByName(manager, workflowFullName);
                    //get data fields
                    foreach (ProcessDataField field in manager.GetProcessDataFields(processId))
                    {
                        outputProcess.processDataFields.Add(field);
                    }
                    //get xml fields
                    foreach (ProcessXMLField xmlField in manager.GetProcessXMLFields(processId))
                    {
                        // Exactly one field name, compared case-sensitively, is diverted into
                        // processReferences. All other XML fields are returned unchanged.
                        if (xmlField.Name.Equals(ItemReferenceXMLFieldName))
                        {
                            outputProcess.processReferences.AddRange(CreateItemReferenceFromItemReferenceXMLField(xmlField));
                        }
                        else
                        {
                            outputProcess.processXMLFields.Add(xmlField);
                        }
                    }

                    return JsonConvert.SerializeObject(outputProcess,
                                                       new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                }
            }
            catch (Exception ex)
            {
                return new ProcessException().BuildErrorFromException(ex);
            }
        }

        /// <summary>
        /// Retrieves the process id by name
        /// </summary>
        /// <param name="manager">The workflow manager server</param>
        /// <param name="workflowFullName">The workflow full name '_' seperated path</param>
        /// <returns>The process id</returns>

        public int GetProcessIdByName(WorkflowManagementServer manager, string workflowFullName)
        {
            // Both arguments are required. A whitespace-only name counts as missing here, unlike
            // most other name checks in this class, which use IsNullOrEmpty.
            if (manager == null)
            {
                throw new ArgumentNullException(nameof(manager));
            }

            if (string.IsNullOrWhiteSpace(workflowFullName))
            {
                throw new ArgumentNullException(nameof(workflowFullName));
            }

            // Returns the set's ProcID, not its ProcSetID. -1 stands for "no proc set", which
            // callers detect with a > 0 test.
            var processSet = manager.GetProcSet(workflowFullName);

            if (processSet != null)
                return processSet.ProcID;

            return -1;
        }

        /// <summary>
        /// There is no argument check, so the name goes straight to GetProcSet, and any failure
        /// becomes error text.
        /// </summary>
        public string GetProcessInstanceCountByName(string name)
        {
            try
            {
                manager = CreateWorkflowManagementServer();
                using (manager.Connection)
                {
                    var processSet =
                        manager.GetProcSet(name);
                    // An unknown name yields a default ProcessCount serialized as JSON, not an
                    // error.
                    if (processSet == null)
                    {
                        return JsonConvert.SerializeObject(new ProcessCount());
                    }

                    // Counts are requested by ProcSetID, which is a different identifier from the
                    // ProcID that GetProcessIdByName returns.
                    return
                        JsonConvert.SerializeObject(
                                                    ProcessCount.Create(manager.GetProcessInstanceStatusCount(processSet.ProcSetID)));
                }
            }
            catch (Exception ex)
            {
                return new ProcessException().BuildErrorFromException(ex);
            }
        }

        /// <summary>
        /// Lists every name returned by [Designer].[GetAllProcessNames], with no user filter, as a
        /// JSON string array.
        /// </summary>
        public string GetAllProcessNames()
        {
            List<string> processNames = new List<string>();

            try
            {
                using (dac = CreateDac())
                {
                    using (IDataReader reader = dac.ExecuteReader("[Designer].[GetAllProcessNames]"))
                    {
                        while (reader.Read())
                        {
                            processNames.Add(reader["Name"].ToString());
                        }
                    }
                }

                return JsonConvert.SerializeObject(processNames);
            }
            catch (Exception ex)
            {
                return new ProcessException().BuildErrorFromException(ex);
            }
        }

        public string GetDeployedWorkflowNames()
        {
            List<ProcessField> outputProcesses = new List<ProcessField>();
            try
            {
                manager = CreateWorkflowManagementServer();
                using (manager.Connection)
                {
                    // Lists every proc set on the server. A null or empty collection yields "[]".
                    ProcessSets processSets = manager.GetProcSets();

                    if (processSets != null && processSets.Count > 0)
                    {
                        foreach (ProcessSet set in processSets)
                        {
                            // Each set is mapped to a ProcessField with its short name, ProcID and
                            // full name.
                            outputProcesses.Add(new ProcessField(set.Name, set.ProcID, set.FullName));
                        }
                    }

                    return JsonConvert.SerializeObject(outputProcesses,
                                                       new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                }
            }
            catch (Exception ex)
            {
                return new ProcessException().BuildErrorFromException(ex);
            }
        }

        /// <summary>
        /// This method gets the workflow settings, such as whether smart actions are enabled
        /// </summary>
        /// <returns>JSON with the workflow settings</returns>
        public string GetWorkflowSettings()
        {
            // The Process built with null arguments only carries the smart-actions flag. Null
            // properties are dropped from the JSON, and errors from IsSmartActionEnabled propagate
            // because there is no catch.
            IProcess outputProcess = new ProcessObjects.Process(null, null, null) { isSmartActionsEnabled = this.IsSmartActionEnabled() };

            return JsonConvert.SerializeObject(outputProcess,
                                               new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }

        /// <summary>
        /// Retrieves a category name and a site name
        /// </summary>
        /// <param name="siteUrl">The url of the SharePoint site</param>
        /// <param name="listId">The list id of the workflow sp list</param>
        /// <param name="categoryId">The category id</param>
        /// <returns>A json of the data</returns>
        public string GetCategoryById(int categoryId, string siteUrl, string listId)
        {
            // Reads the category name and, when both SharePoint arguments are given, the site name
            // from a SmartObject call. There is no catch, so connection and lookup errors reach
            // the caller.
            ProcessObjects.ProcessInfo processInfo = new ProcessObjects.ProcessInfo();

            using (FormsManager managementServer = ServerConnectionClass.GetBaseApi<FormsManager>())
            {
                using (managementServer.Connection)
                {
                    // The category helper reuses the forms manager's open connection instead of
                    // opening another one.
                    var catHelper = new CategoryHelper(managementServer.Connection);
                    var cat = catHelper.GetCategory(categoryId);
                    processInfo.categoryName = cat.Name;

                    // Without both a site URL and a list id, projectPrefix is never assigned and
                    // keeps whatever value ProcessInfo starts with.
                    if (!string.IsNullOrEmpty(siteUrl) && !string.IsNullOrEmpty(listId))
                    {
                        SmartObjectClientServer smartObjectClientServer = new SmartObjectClientServer();
                        // The SmartObject client shares the same connection, so both lookups run
                        // inside the one using block.
                        smartObjectClientServer.Connection = managementServer.Connection;

                        SmartObject smartObject = smartObjectClientServer.GetSmartObject("SharePoint_Integration_Workflow_Helper_Methods");
                        // If the helper SmartObject is not found, the site-name step is skipped
                        // silently and only the category name is returned.
                        if (smartObject != null)
                        {
                            SmartMethodBase method = smartObject.GetMethod("GetSharePointListDetails");

                            method.InputProperties["SiteURL"].Value = siteUrl;
                            method.InputProperties["ListId"].Value = listId;

                            // MethodToExecute must name the same method whose input properties
                            // were just set, or those inputs would not be used.
                            smartObject.MethodToExecute = "GetSharePointListDetails";
                            SmartObject resultObject = smartObjectClientServer.ExecuteScalar(smartObject);

                            if (resultObject != null)
                            {
                                // Only SiteName is read from the result and stored as
                                // projectPrefix.
                                processInfo.projectPrefix = resultObject.Properties["SiteName"].Value.ToString();
                            }
                        }
                    }
                }
            }

            return JsonConvert.SerializeObject(processInfo,
                                               new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }

        public string ProcessExistsByName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Boolean.Parse accepts "True" or "False" in any casing, so a bit column returned as a
            // bool works. Any other text throws FormatException, which becomes error text.
            bool exists = false;

            try
            {
                using (dac = CreateDac())
                {
                    exists = Boolean.Parse(dac.ExecuteScalar("[Designer].[ConfirmProcessByName]", "Name", name).ToString());
                }

                // Example output: {"processExists":true}.
                return JsonConvert.SerializeObject(new { processExists = exists });
            }
            catch (Exception ex)
            {
                return new ProcessException().BuildErrorFromException(ex);
            }
        }
        #region "Azure & SharePoint Integration"

        /// <summary>
        /// Each SharePoint method below opens a WorkflowIntegrationManager on the host-server
        /// connection string, makes one call and disposes the manager. Results are serialized with
        /// nulls omitted.
        /// </summary>
        public string SaveSharePointSettings(string serviceInstance, Guid listId, string relativeUrl)
        {
            if (string.IsNullOrEmpty(serviceInstance))
                throw new ArgumentNullException("serviceInstance");

            using (WorkflowIntegrationManager workflowIntegration = new WorkflowIntegrationManager(ServerConnectionClass.GetHostServerConnectionString()))
            {
                var settingDto = workflowIntegration.SaveSharePointSetting(serviceInstance, listId, relativeUrl);
                return JsonConvert.SerializeObject(settingDto, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }
        }
        /// <summary>
        /// listId is not checked, so Guid.Empty is passed through to the integration manager.
        /// </summary>
        public string GetSharePointAvailableEvents(Guid listId)
        {
            using (WorkflowIntegrationManager workflowIntegration = new WorkflowIntegrationManager(ServerConnectionClass.GetHostServerConnectionString()))
            {
                var eventDtos = workflowIntegration.GetAvailableRemoteEvents(listId);
                return JsonConvert.SerializeObject(eventDtos, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }
        }

        public string GetSharePointWorkflowEvents(Guid settingId, Guid workflowId)
        {
            using (WorkflowIntegrationManager workflowIntegration = new WorkflowIntegrationManager(ServerConnectionClass.GetHostServerConnectionString()))
            {
                var eventDtos = workflowIntegration.GetWorkflowEvents(settingId, workflowId);
                return JsonConvert.SerializeObject(eventDtos, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }
        }

        /// <summary>
        /// Returns the stored integration data for a named workflow as JSON.
        /// </summary>
        public string GetSharePointWorkflowData(string workflowName)
        {
            if (string.IsNullOrEmpty(workflowName))
            {
                throw new ArgumentNullException("workflowName");
            }

            using (WorkflowIntegrationManager workflowIntegration = new WorkflowIntegrationManager(ServerConnectionClass.GetHostServerConnectionString()))
            {
                var dtoStatus = workflowIntegration.GetWorkflowData(workflowName);
                return JsonConvert.SerializeObject(dtoStatus, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }
        }

        /// <summary>
        /// Returns the integration manager's status object as JSON.
        /// </summary>
        public string CheckIfSharePointIntegrationExists(string workflowName)
        {
            if (string.IsNullOrEmpty(workflowName))
            {
                throw new ArgumentNullException("workflowName");
            }

            using (WorkflowIntegrationManager workflowIntegration = new WorkflowIntegrationManager(ServerConnectionClass.GetHostServerConnectionString()))
            {
                var dtoStatus = workflowIntegration.CheckIfSharePointIntegrationExists(workflowName);
                return JsonConvert.SerializeObject(dtoStatus, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }
        }

        public string GetSharePointWorkflowSettings(Guid settingId)
        {
            using (WorkflowIntegrationManager workflowIntegration = new WorkflowIntegrationManager(ServerConnectionClass.GetHostServerConnectionString()))
            {
                var settingDto = workflowIntegration.GetSettingsData(settingId);
                return JsonConvert.SerializeObject(settingDto, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }
        }


        public string GetSharePointSettingEvents(Guid settingId)
        {
            using (WorkflowIntegrationManager workflowIntegration = new WorkflowIntegrationManager(ServerConnectionClass.GetHostServerConnectionString()))
            {
                var eventDtoList = workflowIntegration.GetSettingsEvents(settingId);
                return JsonConvert.SerializeObject(eventDtoList, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }
        }

        /// <summary>
        /// A null workflowName throws, but an empty string is allowed through.
        /// </summary>
        public string GetEventsForWorkflowSetting(Guid settingId, string workflowName)
        {
            if (workflowName == null)
                throw new ArgumentNullException("workflowName");

            using (WorkflowIntegrationManager workflowIntegration = new WorkflowIntegrationManager(ServerConnectionClass.GetHostServerConnectionString()))
            {
                var eventDtoList = workflowIntegration.GetEventsForWorkflowSetting(settingId, workflowName);
                return JsonConvert.SerializeObject(eventDtoList, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }
        }

        public string GetSharePointPluginDetails(string workflowName)
        {
            if (workflowName == null)
                throw new ArgumentNullException("workflowName");

            using (WorkflowIntegrationManager workflowIntegration = new WorkflowIntegrationManager(ServerConnectionClass.GetHostServerConnectionString()))
            {
                var eventDtoList = workflowIntegration.GetWorkflowDataWithEvents(workflowName);
                return JsonConvert.SerializeObject(eventDtoList, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }
        }

        /// <summary>
        /// rootWebUrl and subSiteRelativeUrl must be non-empty. contentTypeId only needs to be
        /// non-null, so an empty string is accepted.
        /// </summary>
        public string GetSharePointListFields(string rootWebUrl, string subSiteRelativeUrl, Guid listId, string contentTypeId)
        {
            if (string.IsNullOrEmpty(rootWebUrl))
                throw new ArgumentNullException("rootWebUrl");

            if (string.IsNullOrEmpty(subSiteRelativeUrl))
                throw new ArgumentNullException("subSiteRelativeUrl");

            if (contentTypeId == null)
                throw new ArgumentNullException("contentTypeId");

            using (WorkflowIntegrationManager workflowIntegration = new WorkflowIntegrationManager(ServerConnectionClass.GetHostServerConnectionString()))
            {
                var fieldDataDto = workflowIntegration.GetListFields(rootWebUrl, subSiteRelativeUrl, listId, contentTypeId);
                return JsonConvert.SerializeObject(fieldDataDto, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }
        }

        /// <summary>
        /// Records the workflow as deployed for the given list and returns the new workflow id.
        /// Guid.ToString gives the hyphenated 36-character form.
        /// </summary>
        public string SaveSharePointWorkflowSetting(string workflowName, string listId, string siteUrl, string settingsId, string smartObjectName, bool isDocumentLibrary, string eventReceivers)
        {
            if (string.IsNullOrEmpty(workflowName))
                throw new ArgumentNullException("workflowName");

            if (string.IsNullOrEmpty(listId))
                throw new ArgumentNullException("listId");

            if (string.IsNullOrEmpty(siteUrl))
                throw new ArgumentNullException("siteUrl");

            if (string.IsNullOrEmpty(settingsId))
                throw new ArgumentNullException("settingsId");

            if (string.IsNullOrEmpty(smartObjectName))
                throw new ArgumentNullException("smartObjectName");

            using (WorkflowIntegrationManager workflowIntegration = new WorkflowIntegrationManager(ServerConnectionClass.GetHostServerConnectionString()))
            {
                // new Guid throws FormatException for text that is not a GUID. The start type
                // comes from the parsed receiver list, so "2;1111" gives EventAndManual.
                Guid workflowId = workflowIntegration.SaveSharePointWorkflowStatus(
                    workflowName,
                    new Guid(settingsId),
                    WorkflowStatus.Deployed,
                    getStartWorkflowType(getEventReceiverList(eventReceivers)),
                    siteUrl,
                    new Guid(listId),
                    smartObjectName,
                    isDocumentLibrary,
                    string.Empty);

                return workflowId.ToString();
            }
        }

        /// <summary>
        /// Registers the given receivers in SharePoint after removing the manual code, using the
        /// web service URL derived from siteUrl.
        /// </summary>
        public void RegisterRemoteEventReceivers(string siteUrl, Guid listId, string eventReceiverTypes)
        {
            if (string.IsNullOrEmpty(siteUrl))
                throw new ArgumentNullException("siteUrl");

            if (string.IsNullOrEmpty(eventReceiverTypes))
                throw new ArgumentNullException("eventReceiverTypes");

            WebServiceUrlHelper webServiceUrlHelper = new WebServiceUrlHelper(siteUrl);

            using (WorkflowIntegrationManager workflowIntegration = new WorkflowIntegrationManager(ServerConnectionClass.GetHostServerConnectionString()))
            {
                workflowIntegration.RegisterRemoteEventReceivers(siteUrl, listId, eventReceiverTypes.Replace(manualEventType.ToString(), string.Empty), webServiceUrlHelper.GetWebServiceUrl());
            }
        }

        /// <summary>
        /// Null arguments throw ArgumentException rather than ArgumentNullException. The
        /// conditional start rules are passed through keyed by receiver code.
        /// </summary>
        public void ManageEventReceiversWithConditionalStartRules(Guid workflowId, Guid settingId, List<int> eventReceivers, string siteUrl, Guid listId, Dictionary<int, XElement> eventReceiverConditionalStartRules)
        {
            if (eventReceivers == null)
                throw new ArgumentException("eventReceivers");

            if (string.IsNullOrEmpty(siteUrl))
                throw new ArgumentException("siteUrl");

            if (eventReceiverConditionalStartRules == null)
                throw new ArgumentException("eventReceiverConditionalStartRules");

            using (WorkflowIntegrationManager workflowIntegration = new WorkflowIntegrationManager(ServerConnectionClass.GetHostServerConnectionString()))
            {
                workflowIntegration.ManageEventReceivers(workflowId, settingId, eventReceivers, siteUrl, listId, eventReceiverConditionalStartRules);
            }
        }

        /// <summary>
        /// Parses the receiver string twice: once to choose the start type, and once for
        /// ManageEventReceivers. ManageEventReceivers runs for every start type, but remote
        /// registration happens only when events are involved.
        /// </summary>
        public void ManageEventReceivers(Guid workflowId, Guid settingId, string eventReceivers, string siteUrl, Guid listId)
        {
            if (string.IsNullOrEmpty(siteUrl))
                throw new ArgumentException("siteUrl");

            using (WorkflowIntegrationManager workflowIntegration = new WorkflowIntegrationManager(ServerConnectionClass.GetHostServerConnectionString()))
            {
                WorkflowStartType startType = getStartWorkflowType(getEventReceiverList(eventReceivers));
                if (startType == WorkflowStartType.Events || startType == WorkflowStartType.EventAndManual)
                {
                    WebServiceUrlHelper webServiceUrlHelper = new WebServiceUrlHelper(siteUrl);
                    // Example: "2;1111" is EventAndManual, so "2;" is registered remotely, and
                    // then [2, 1111] is handed to ManageEventReceivers.
                    workflowIntegration.RegisterRemoteEventReceivers(siteUrl, listId, eventReceivers.Replace(manualEventType.ToString(), string.Empty), webServiceUrlHelper.GetWebServiceUrl());
                }
                workflowIntegration.ManageEventReceivers(workflowId, settingId, getEventReceiverList(eventReceivers), siteUrl, listId);
            }
        }

        [Obsolete("Do not use! Will be removed!")]
        public void RemoveWorkFlowEventReceiverForSpecificWorkflow(Guid workflowId, Guid settingId, string eventReceivers, string siteUrl, Guid listId, string workflowName)
        {
            // The Guid values are boxed structs and are never null, so only workflowName and
            // siteUrl can fail these checks. Guid.Empty passes.
            ValidateRequiredInputs(new KeyValuePair<string, object>("workflowId", workflowId),
                new KeyValuePair<string, object>("settingId", settingId),
                new KeyValuePair<string, object>("siteUrl", siteUrl),
                new KeyValuePair<string, object>("listId", listId),
                new KeyValuePair<string, object>("workflowName", workflowName));

            using (WorkflowIntegrationManager workflowIntegration = new WorkflowIntegrationManager(ServerConnectionClass.GetHostServerConnectionString()))
            {
                workflowIntegration.RemoveWorkFlowEventReceiverForSpecificWorkflow(workflowId, settingId, getEventReceiverList(eventReceivers), siteUrl, listId, workflowName);
            }
        }

        /// <summary>
        /// Throws ArgumentNullException with the pair's key for a null value, or for a value whose
        /// exact type is string and which is empty. Whitespace-only strings pass.
        /// </summary>
        private void ValidateRequiredInputs(params KeyValuePair<string, object>[] requiredParameters)
        {
            foreach (var parameter in requiredParameters)
            {
                if (parameter.Value == null ||
                (parameter.Value.GetType() == typeof(string) && string.IsNullOrEmpty(parameter.Value as string)))
                {
                    throw new ArgumentNullException(parameter.Key);
                }
            }
        }

        /// <summary>
        /// Turns a receiver string into integer codes. "2;3;" gives [2, 3], "5" gives [5], and ""
        /// gives an empty list.
        /// </summary>
        private List<int> getEventReceiverList(string eventReceivers)
        {
            List<int> eventReceiverIntList = new List<int>();

            if (eventReceivers.Contains(";"))
            {
                foreach (string er in eventReceivers.Split(';'))
                {
                    if (!string.IsNullOrEmpty(er))
                    {
                        // Convert.ToInt16 limits each code to -32768 through 32767. Larger values
                        // throw OverflowException and non-numeric parts throw FormatException.
                        // Empty parts from doubled or trailing semicolons are skipped.
                        eventReceiverIntList.Add(Convert.ToInt16(er));
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(eventReceivers))
                {
                    eventReceiverIntList.Add(Convert.ToInt16(eventReceivers));
                }
            }

            return eventReceiverIntList;
        }

        /// <summary>
        /// Returns the list SmartObject name stored for a setting, straight from the integration
        /// manager.
        /// </summary>
        public string GetListSmartObjectName(Guid settingId)
        {
            using (WorkflowIntegrationManager workflowIntegration = new WorkflowIntegrationManager(ServerConnectionClass.GetHostServerConnectionString()))
            {
                return workflowIntegration.GetListSmartObjectName(settingId);
            }
        }
        public string GetListSmartObjectNameByListId(Guid listId)
        {
            using (WorkflowIntegrationManager workflowIntegration = new WorkflowIntegrationManager(ServerConnectionClass.GetHostServerConnectionString()))
            {
                return workflowIntegration.GetListSmartObjectNameByListId(listId);
            }
        }

        /// <summary>
        /// Builds the workflow's receiver list from the setting's configured events, saves the
        /// workflow status, wires the receivers, and returns item-reference JSON. It returns an
        /// empty string when the setting has no events.
        /// </summary>
        public string AutoConfingureSharePointEvents(string workflowName, Guid listId, string siteUrl, Guid settingId, string smartObjectName, bool isDocumentLibrary)
        {
            if (string.IsNullOrEmpty(workflowName))
                throw new ArgumentNullException("workflowName");

            if (string.IsNullOrEmpty(smartObjectName))
                throw new ArgumentNullException("smartObjectName");

            using (WorkflowIntegrationManager workflowIntegration = new WorkflowIntegrationManager(ServerConnectionClass.GetHostServerConnectionString()))
            {
                EventsData eventDtoList = workflowIntegration.GetSettingsEvents(settingId);
                // The early return happens only when the collection exists and is empty.
                if (eventDtoList != null && eventDtoList.EventDataCollection != null && eventDtoList.EventDataCollection.Count == 0)
                {
                    return string.Empty;
                }

                // The event ids are joined into a string and then parsed back into integers.
                // Example: ids 2 and 1111 give "2;1111;", trimmed to "2;1111", and then the list
                // [2, 1111].
                string eventReceivers = string.Empty;
                foreach (var eventData in eventDtoList.EventDataCollection)
                {
                    eventReceivers += eventData.Id + ";";
                }
                if (eventReceivers.Length > 0)
                    eventReceivers = eventReceivers.Substring(0, eventReceivers.Length - 1);
                string[] eventReceiversArray = eventReceivers.Split(';');
                List<int> eventReceiverIntList = new List<int>();
                foreach (string eventReceiver in eventReceiversArray)
                {
                    if (!string.IsNullOrEmpty(eventReceiver))
                    {
                        eventReceiverIntList.Add(Convert.ToInt16(eventReceiver));
                    }
                }

                // The workflow is saved as deployed with the start type computed from the parsed
                // ids, before any receivers are managed.
                Guid workflowId = workflowIntegration.SaveSharePointWorkflowStatus(
                    workflowName,
                    settingId,
                    WorkflowStatus.Deployed,
                    getStartWorkflowType(eventReceiverIntList),
                    siteUrl,
                    listId,
                    smartObjectName,
                    isDocumentLibrary,
                    string.Empty);

                if (!string.IsNullOrEmpty(eventReceivers))
                {
                    WorkflowStartType startType = getStartWorkflowType(eventReceiverIntList);
                    // Receivers are managed for every start type except Manual. A list holding
                    // only the manual code has nothing to manage.
                    if (startType != WorkflowStartType.Manual)
                    {
                        workflowIntegration.ManageEventReceivers(workflowId, settingId, eventReceiverIntList, siteUrl, listId);
                    }
                    // Remote registration needs at least one non-manual code. The manual code is
                    // removed from the string before it is sent.
                    if (startType == WorkflowStartType.Events || startType == WorkflowStartType.EventAndManual)
                    {
                        WebServiceUrlHelper webServiceUrlHelper = new WebServiceUrlHelper(siteUrl);
                        workflowIntegration.RegisterRemoteEventReceivers(siteUrl, listId, eventReceivers.Replace(manualEventType.ToString(), string.Empty), webServiceUrlHelper.GetWebServiceUrl());
                    }
                    // Returns the item references for the list SmartObject, so the caller gets
                    // them in the same call that configures the events.
                    return GetItemReferences(smartObjectName, isDocumentLibrary);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Builds the item references for a SharePoint list SmartObject as JSON: the primary item,
        /// its attachments SmartObject if one exists, and one secondary reference per association
        /// that has a usable read or list method.
        /// </summary>
        public string GetItemReferences(string smartObjectSystemName, bool isDocLib)
        {
            if (smartObjectSystemName == null)
                throw new ArgumentException("smartObjectSystemName");

            List<ItemReference> itemRefs = new List<ItemReference>();

            SmartObject smartObject = null;
            SmartObject smartObjectAttachments = null;

            // The SmartObject client comes from the base API. Disposing its Connection at the end
            // of the using block also ends the management server created in
            // SetItemReferenceServiceAndObjectTypes, which shares that connection.
            SmartObjectClientServer connection = ServerConnectionClass.GetBaseApi<SmartObjectClientServer>();
            using (connection.Connection)
            {
                smartObject = connection.GetSmartObject(smartObjectSystemName);
                ItemReference itemRef = new ItemReference();
                // Any exception inside this block is swallowed, for instance one from loading the
                // attachments SmartObject. References added before the failure stay in the list.
                try
                {
                    itemRef.name = smartObject.Name;
                    itemRef.smartObjectName = smartObject.Name;
                    itemRef.displayName = smartObject.Metadata.DisplayName;
                    itemRef.smartObjectDisplayName = itemRef.displayName;
                    itemRef.smartObjectID = smartObject.Guid.ToString();
                    itemRef.smartObjectSourceID = smartObject.Guid.ToString();
                    // The primary reference is flagged with start mode "sharePointEvent". Its read
                    // method is GetDocumentById for document libraries and GetListItem for other
                    // lists.
                    itemRef.primary = true;
                    itemRef.startMode = "sharePointEvent";
                    itemRef.smartObjectMethodName = isDocLib ? "GetDocumentById" : "GetListItem";
                    itemRef.smartObjectMethodDisplyName = isDocLib ? "Get Document By Id" : "Get List Item";
                    itemRef.smartObjectMehtodType = "read";

                    SetItemReferenceServiceAndObjectTypes(connection.Connection, itemRef);

                    itemRefs.Add(itemRef);

                    //get attachments itemRef
                    smartObjectAttachments = connection.GetSmartObject(smartObjectSystemName + "_Attachments");
                    if (smartObjectAttachments != null)
                    {
                        ItemReference attachmentItemRef = new ItemReference();


                        attachmentItemRef.name = smartObjectAttachments.Name;
                        attachmentItemRef.smartObjectName = smartObjectAttachments.Name;
                        attachmentItemRef.displayName = smartObjectAttachments.Metadata.DisplayName;
                        attachmentItemRef.smartObjectDisplayName = attachmentItemRef.displayName;
                        attachmentItemRef.smartObjectID = smartObjectAttachments.Guid.ToString();
                        attachmentItemRef.smartObjectSourceID = smartObjectAttachments.Guid.ToString();

                        attachmentItemRef.smartObjectMethodName = "GetAttachments";
                        attachmentItemRef.smartObjectMethodDisplyName = "Get Attachments";
                        attachmentItemRef.smartObjectMehtodType = "list";
                        // Secondary references point back to the primary through primaryReference,
                        // which holds the primary's name.
                        attachmentItemRef.primaryReference = itemRef.name;
                        attachmentItemRef.primary = false;

                        SetItemReferenceServiceAndObjectTypes(connection.Connection, attachmentItemRef);

                        itemRefs.Add(attachmentItemRef);
                    }
                }
                catch (Exception)
                {
                    smartObjectAttachments = null;
                }

                // Associations are processed outside the try, so errors while loading an
                // associated SmartObject are not swallowed.
                if (smartObject != null)
                {
                    // add associations reference items

                    foreach (Association association in smartObject.Associations)
                    {
                        SmartObject associationSO = connection.GetSmartObject(association.SoName);

                        string secondaryItemRefDisplayName = string.Empty;

                        ItemReference secondaryItemRef = new ItemReference();

                        // The name is chosen against the references collected so far, which is why
                        // the primary and attachments references are added first.
                        secondaryItemRef.name = CreateSecondaryItemReferenceName(associationSO, association, itemRefs, out secondaryItemRefDisplayName);
                        secondaryItemRef.displayName = secondaryItemRefDisplayName;
                        secondaryItemRef.smartObjectName = associationSO.Name;
                        secondaryItemRef.smartObjectDisplayName = associationSO.Metadata.DisplayName;
                        secondaryItemRef.smartObjectID = associationSO.Guid.ToString();
                        secondaryItemRef.primaryReference = itemRef.name;
                        secondaryItemRef.primary = false;

                        DefaultMethodCollection secondarySODefaultMethods = associationSO.Default.DefaultMethods;

                        bool foundReadMethodType = false;

                        // Method choice falls through four stages until one matches: a default
                        // Read method, a default List method, any read method, and then any list
                        // method.
                        if (secondarySODefaultMethods.Count > 0)
                        {
                            foreach (DefaultMethod method in secondarySODefaultMethods)
                            {
                                if (method.Type == DefaultsMethodType.Read)
                                {
                                    secondaryItemRef.smartObjectMethodName = method.Method.Name;
                                    secondaryItemRef.smartObjectMethodDisplyName = method.Method.Metadata.DisplayName;
                                    secondaryItemRef.smartObjectMehtodType = method.Type.ToString();

                                    foundReadMethodType = true;
                                    break;
                                }
                            }

                            // if read method was not found check for list method type
                            if (!foundReadMethodType)
                            {
                                // This second pass runs only when the default methods contain no
                                // Read type.
                                foreach (DefaultMethod method in secondarySODefaultMethods)
                                {
                                    if (method.Type == DefaultsMethodType.List)
                                    {
                                        secondaryItemRef.smartObjectMethodName = method.Method.Name;
                                        secondaryItemRef.smartObjectMethodDisplyName = method.Method.Metadata.DisplayName;
                                        secondaryItemRef.smartObjectMehtodType = method.Type.ToString();

                                        foundReadMethodType = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // if no default method was found then look for methods of read type or list type
                        if (!foundReadMethodType)
                        {
                            // AllMethods is searched only when no default method qualified, with
                            // read checked before list in the same way.
                            List<SmartMethodBase> allMethods = associationSO.AllMethods;
                            if (allMethods.Count > 0)
                            {
                                // look for a read method type first
                                foreach (SmartMethodBase method in allMethods)
                                {
                                    if (method.Type == MethodType.read)
                                    {
                                        secondaryItemRef.smartObjectMethodName = method.Name;
                                        secondaryItemRef.smartObjectMethodDisplyName = method.Metadata.DisplayName;
                                        secondaryItemRef.smartObjectMehtodType = method.Type.ToString();

                                        foundReadMethodType = true;
                                        break;
                                    }
                                }
                                // if read method type not found then check for list method type
                                if (!foundReadMethodType)
                                {
                                    foreach (SmartMethodBase method in allMethods)
                                    {
                                        if (method.Type == MethodType.list)
                                        {
                                            secondaryItemRef.smartObjectMethodName = method.Name;
                                            secondaryItemRef.smartObjectMethodDisplyName = method.Metadata.DisplayName;
                                            secondaryItemRef.smartObjectMehtodType = method.Type.ToString();

                                            foundReadMethodType = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // A reference is added only when some method was found and its name is not
                        // already taken. CreateSecondaryItemReferenceName can return a name
                        // already in use when every candidate collides.
                        if (foundReadMethodType && !itemRefs.Any(x => x.name == secondaryItemRef.name))
                        {
                            SetItemReferenceServiceAndObjectTypes(connection.Connection, secondaryItemRef);

                            itemRefs.Add(secondaryItemRef);
                        }

                    }
                }
            }

            // DefaultValueHandling.Ignore also drops false and zero values. Secondary and
            // attachment references therefore omit "primary", and only the primary reference
            // carries it.
            return JsonConvert.SerializeObject(itemRefs, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore });
        }


        /// <summary>
        /// Starts from the SmartObject name and appends "_" plus each mapped property not already
        /// at the end of the name, returning the first candidate not yet used. Example: "Orders"
        /// with mappings Customer and Region, where "Orders_Customer" is taken, returns
        /// "Orders_Customer_Region" with display name "Orders - Customer - Region".
        /// </summary>
        private static string CreateSecondaryItemReferenceName(SmartObject smartObject, Association association, List<ItemReference> itemReferences, out string displayName)
        {
            string itemRefName = smartObject.Name;
            // The ~ and | characters in the display name are replaced with underscores before any
            // suffixes are added.
            displayName = smartObject.Metadata.DisplayName.Replace("~", "_").Replace("|", "_");
            foreach (AssociatedProperty associatedProperties in association.AssociatedProperties)
            {
                // The suffix check ignores case, so a name already ending in the mapped property
                // is left as it is for that property.
                if (!itemRefName.EndsWith(associatedProperties.MapTo, StringComparison.OrdinalIgnoreCase))
                {
                    itemRefName = itemRefName + "_" + associatedProperties.MapTo;
                    displayName = displayName + " - " + associatedProperties.MapTo.Replace("_x0020_", string.Empty).Replace("_x0045_", string.Empty);
                }

                // if item reference name doesn't already exist, then we're good to go
                if (!itemReferences.Any(x => x.name == itemRefName))
                {
                    return itemRefName;
                }
            }

            // Returns the last candidate even if it is taken. With no associated properties this
            // is the bare SmartObject name, and the caller's uniqueness check then skips it.
            return itemRefName;
        }

        /// <summary>
        /// Maps receiver codes to a start type: [1111] gives Manual, [2, 1111] gives
        /// EventAndManual, [2] or [2, 3] gives Events, and an empty list gives None. The test is on
        /// the count, so [1111, 1111] also gives EventAndManual.
        /// </summary>
        private WorkflowStartType getStartWorkflowType(List<int> eventReceiverIntList)
        {
            var isManualEventType = false;

            for (int i = 0; i < eventReceiverIntList.Count; i++)
            {
                if (eventReceiverIntList[i] == manualEventType)
                {
                    isManualEventType = true;
                }
            }

            if (eventReceiverIntList.Count == 1 & isManualEventType)
            {
                return WorkflowStartType.Manual;
            }
            else if (eventReceiverIntList.Count > 1 & isManualEventType)
            {
                return WorkflowStartType.EventAndManual;
            }

            if (eventReceiverIntList.Count > 0)
            {
                return WorkflowStartType.Events;
            }
            else
            {
                return WorkflowStartType.None;
            }

        }

        #endregion

        #region "Published Workflow Category Management"

        /// <summary>
        /// Assign Category To Process
        /// </summary>
        public void LinkProcessToCategory(string categoryId, string processId, string processName)
        {
            // Links a process to a category using the Process category data type.
            LinkObjectToCategory(categoryId, processId, processName, CategoryServer.dataType.Process);
        }

        /// <summary>
        /// Asociate category to the process, softobject, skit or process
        /// </summary>
        /// <param name="categoryId">category Id</param>
        /// <param name="dataId">ObjectId of workflow, skit, softobject or process</param>
        /// <param name="objectName">workflow, skit, softobject name or Process Name</param>
        /// <param name="dataType">Category type should be Process</param>
        public void LinkObjectToCategory(
                                          string categoryId,
                                          string dataId,
                                          string objectName,
                                          CategoryServer.dataType dataType)
        {
            // Ensures the category holds exactly one entry for this data id and type under the
            // given name, replacing an entry whose name differs. Nothing happens if the category
            // is not found.
            CategoryServer server = ServerConnectionClass.GetBaseApi<CategoryServer>();
            using (server.Connection)
            {
                int out_catId = 0;
                // A non-numeric categoryId leaves out_catId at 0, and that value is still passed
                // to the category explorer.
                int.TryParse(categoryId, out out_catId);
                CategoryExplorer catExplorer = server.GetCategoryExplorer(1, true, new List<int> { out_catId });
                if (catExplorer.Categories.Count() > 0)
                {
                    // Only the first returned category is searched, for an entry matching both the
                    // data type and the data id.
                    CategoryData catData = catExplorer.Categories[0].DataList.Where(
                                                                                    d => d.DataType == dataType && d.Data == dataId).FirstOrDefault();

                    // Names are compared ignoring case, so "Orders" and "ORDERS" count as the
                    // same, and no delete and re-add takes place.
                    if (catData!= null && !objectName.Equals(catData.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        //delete it and adding new with new Name.
                        server.DeleteCategoryData(dataId, dataType);
                        // Clearing catData makes the next step re-add the entry under the new
                        // name.
                        catData = null;
                    }

                    if (catData == null)
                    {
                        server.AddCategoryData(1, out_catId, dataId, dataType, objectName);
                    }
                }
            }
        }


        #endregion        
        /// <summary>
        /// Reads the SmartObject definition XML and copies onto the reference the service instance
        /// types and the service object types and names used by its chosen method. Nothing is set
        /// if the definition is empty, no method name is set, or the method is not found.
        /// </summary>
        private void SetItemReferenceServiceAndObjectTypes(BaseAPIConnection connection, ItemReference itemReference)
        {
            SmartObjectManagementServer smartObjectManagementServer = new SmartObjectManagementServer();
            smartObjectManagementServer.Connection = connection;

            string smoDefinition = smartObjectManagementServer.GetSmartObjectDefinition(itemReference.smartObjectName);

            if (!string.IsNullOrEmpty(smoDefinition))
            {
                XElement smoDefElement = XElement.Parse(smoDefinition);

                if (!string.IsNullOrEmpty(itemReference.smartObjectMethodName))
                {
                    // The method is matched by its name attribute, with the name inserted directly
                    // into the XPath expression.
                    XElement methodDefElement = smoDefElement.XPathSelectElement("methods/method[@name='" + itemReference.smartObjectMethodName + "']");
                    if (methodDefElement != null)
                    {
                        IEnumerable<XElement> serviceInstances = methodDefElement.XPathSelectElements("serviceinstances/serviceinstance");
                        // serviceTypes is assigned only when at least one service instance exists.
                        // A type attribute is kept even if it is empty.
                        if (serviceInstances != null && serviceInstances.Count() > 0)
                        {
                            List<string> serviceTypes = new List<string>();
                            foreach (XElement servInstanceEl in serviceInstances)
                            {
                                if (servInstanceEl.Attribute("type") != null)
                                {
                                    serviceTypes.Add(servInstanceEl.Attribute("type").Value);
                                }
                            }

                            itemReference.serviceTypes = serviceTypes;
                        }

                        IEnumerable<XElement> serviceObjects = methodDefElement.XPathSelectElements("serviceinstances/serviceinstance/objects/object");
                        if (serviceObjects != null && serviceObjects.Count() > 0)
                        {
                            List<string> objectTypes = new List<string>();
                            List<string> objectNames = new List<string>();
                            foreach (XElement serviceObjEl in serviceObjects)
                            {
                                // Object types with empty values are skipped but object names are
                                // not, so objectTypes can be shorter than objectNames.
                                if (serviceObjEl.Attribute("type") != null && !string.IsNullOrEmpty(serviceObjEl.Attribute("type").Value))
                                {
                                    objectTypes.Add(serviceObjEl.Attribute("type").Value);
                                }

                                if (serviceObjEl.Attribute("name") != null)
                                {
                                    objectNames.Add(serviceObjEl.Attribute("name").Value);
                                }
                            }

                            itemReference.objectTypes = objectTypes;
                            itemReference.objectNames = objectNames;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same naming rule as the list-based overload, but a name counts as taken when it appears
        /// as an ItemReferenceName child of a SmartObject element in the given XML. Only "_x0020_"
        /// is removed from the display suffix here.
        /// </summary>
        private static string CreateSecondaryItemReferenceName(SmartObject smartObject, Association association, XElement secondaryItemRefEl, out string displayName)
        {
            string itemRefName = smartObject.Name;
            displayName = smartObject.Metadata.DisplayName.Replace("~", "_").Replace("|", "_");
            foreach (AssociatedProperty associatedProperties in association.AssociatedProperties)
            {
                if (!itemRefName.EndsWith(associatedProperties.MapTo, StringComparison.OrdinalIgnoreCase))
                {
                    itemRefName = itemRefName + "_" + associatedProperties.MapTo;
                    displayName = displayName + " - " + associatedProperties.MapTo.Replace("_x0020_", string.Empty);
                }

                // if item reference name doesn't already exist, then we're good to go
                if (!secondaryItemRefEl.Elements().Where(smartObjectElement => smartObjectElement.Name == "SmartObject").SelectMany(smartObjectElement => smartObjectElement.Elements()).Any(smartObjectNameElement => smartObjectNameElement.Name == "ItemReferenceName" && smartObjectNameElement.Value == itemRefName))
                {
                    return itemRefName;
                }
            }

            return itemRefName;
        }

        /// <summary>
        /// Smart actions count as enabled when the message bus listeners report as enabled. The
        /// client connection is disposed after that one query.
        /// </summary>
        private bool IsSmartActionEnabled()
        {
            Client client = ServerConnectionClass.GetBaseApi<Client>();
            using (client.Connection)
            {
                return client.IsMessageBusListenersEnabled();
            }
        }

        /// <summary>
        /// Creates a workflow management server instance
        /// </summary>
        private WorkflowManagementServer CreateWorkflowManagementServer()
        {
            // Returns the server already opened on the workflow connection string. Callers own it
            // and dispose its Connection in a using block.
            var wfms = new WorkflowManagementServer();

            wfms.Open(ServerConnectionClass.GetWorkflowServerConnectionString());

            return wfms;
        }

        /// <summary>
        /// Builds a forward-slash path for a category. A category whose parent id is 1 returns just
        /// its display name, for example "Finance". Otherwise "Dept\Sub" and "Finance" become
        /// "Dept/Sub/Finance".
        /// </summary>
        public string CategoryPath(Category item)
        {
            var displayName = item?.Metadata?.DisplayName;
            if (item == null || string.IsNullOrEmpty(displayName))
            {
                // The resource text is passed as the exception's parameter name, for both a null
                // item and a missing display name.
                throw new ArgumentNullException(Resource.Invalid_Category_Path);
            }

            // Special cases are item that are directly under root category since root path is set to string.empty
            if (item.ParentCatId == 1)
            {
                return string.Format("{0}", displayName);
            }
            else if (string.IsNullOrEmpty(item.Path))
            {
                throw new ArgumentNullException(Resource.Invalid_Category_Path);
            }

            // All other categories we can safely concatenate display name with existing path
            return string.Format("{0}\\{1}", item.Path, displayName).Replace("\\", "/");
        }
        /// <summary>
        /// Each call returns a new Dac on the "WebWorkflowDB" connection. Callers wrap it in using.
        /// </summary>
        public Dac CreateDac()
        {
            return new Dac("WebWorkflowDB");
        }

        /// <summary>
        /// Definition-only view: it shows the deployed layout with no hash and a refresh timeout of
        /// 0.
        /// </summary>
        public string GetProcessLayoutView(int procInstId)
        {
            return ViewProcessInstance(procInstId, true, string.Empty, 0.0);
        }

        public string GetProcessInstanceView(int procInstId)
        {
            return ViewProcessInstance(procInstId, false, string.Empty, 0.0);
        }

        /// <summary>
        /// Live instance view. The hash and timeout are handed on for refreshing the view.
        /// </summary>
        public string GetProcessInstanceViewWithHash(int procInstId, string hash, double autoRefreshTimeout)
        {
            return ViewProcessInstance(procInstId, false, hash, autoRefreshTimeout);
        }

        /// <summary>
        /// This method gets the html to do the canvas View
        /// </summary>
        /// <param name="procInstId">Proc Id</param>
        /// <param name="definitionOnly">get the deployed version or the instances version</param>
        /// <param name="hash">for the live instance view</param>
        /// <returns>HTML to view in the designer</returns>
        private string ViewProcessInstance(int procInstId, bool definitionOnly, string hash, double autoRefreshTimeout)
        {
            // Asks the workflow client for the "ShapesView" HTML of a process instance. All view
            // properties are sent as strings, for example definitionOnly as "True" or "False".
            using (Connection connection = ServerConnectionClass.GetWorkflowClientConnection())
            {
                SourceCode.Workflow.Client.ViewData viewData = new ViewData();
                viewData.ViewName = "ShapesView";
                viewData.Properties["definitionOnly"] = definitionOnly.ToString();
                viewData.Properties["hash"] = hash;
                viewData.Properties["autoRefreshTimeout"] = autoRefreshTimeout.ToString();
                return connection.ViewProcessInstance(procInstId, viewData);
            }
        }
        /// <summary>
        /// Unlocks by name alone, with no user check in this method, and returns the affected row
        /// count as text.
        /// </summary>
        public string UnlockProcessAsAdministrator(string processName)
        {
            if (string.IsNullOrEmpty(processName))
            {
                throw new ArgumentNullException("processName");
            }

            try
            {
                using (dac = CreateDac())
                {
                    return Convert.ToString(dac.ExecuteNonQuery(
                                                         "[Designer].[UnlockProcessAsAdministrator]",
                                                         "ProcessName", processName));
                }
            }
            catch (Exception ex)
            {
                return new ProcessException().BuildErrorFromException(ex);
            }
        }

        /// <summary>
        /// Unlike the administrator variant, the user name is passed along with the id. There is no
        /// check on processId.
        /// </summary>
        public string UnlockProcess(int processId, string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("userName");
            }

            try
            {
                using (dac = CreateDac())
                {
                    return Convert.ToString(dac.ExecuteNonQuery(
                                                         "[Designer].[UnlockProcess]",
                                                         "ProcessId", processId,
                                                         "UserName", userName));
                }
            }
            catch (Exception ex)
            {
                return new ProcessException().BuildErrorFromException(ex);
            }
        }
        /// <summary>
        /// Calls [Designer].[CheckCollabKprx] and returns the procedure's return value, read
        /// through a return parameter after execution. Errors propagate because there is no catch.
        /// </summary>
        public int CheckKprx(
    int? existingId,
    string systemName)
        {
            using (dac = CreateDac())
            {
                var returnValue = DbRefValue.CreateReturn();
                dac.ExecuteNonQuery(
    "[Designer].[CheckCollabKprx]",
    "ProcessId", existingId,
    "ProcessName", systemName,
    "ReturnValue", returnValue);
                return returnValue.Result;
            }
        }

        /// <summary>
        /// Returns the first column of the first row as an int?, or null when the procedure returns
        /// no rows.
        /// </summary>
        public int? GetProcessId(string systemName)
        {
            using (dac = CreateDac())
            {
                using (IDataReader reader = dac.ExecuteReader(
    "[Designer].[GetProcessIDByName]",
    "ProcessName", systemName))
                {
                    if (reader.Read())
                    {
                        return reader.Get<int?>(0);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Runs the history cleanup procedure and returns its scalar as a string. There is no
        /// catch, so database errors reach the caller.
        /// </summary>
        public string CleanupProcessHistory()
        {
            using (dac = CreateDac())
            {
                return (string)dac.ExecuteScalar(
                    "[Designer].[CleanupProcessHistory]");
            }
        }

        public string LoadAndLockProcess(int processId, string systemName, string username, Guid clientIdentifier, string processVersion)
        {
            // A negative id is allowed only with a name. An id of 0 with no name passes this
            // check.
            if (processId < 0 && string.IsNullOrEmpty(systemName))
            {
                throw new ArgumentNullException("processId");
            }

            // The literal text "undefined" is rejected together with null and empty user names.
            if (string.IsNullOrEmpty(username) || username.Equals("undefined"))
            {
                throw new ArgumentNullException("username");
            }

            using (dac = CreateDac())
            {
                // The procedure both loads and locks the process, so reading it through this
                // method also claims it for the given user and client identifier.
                using (IDataReader reader = dac.ExecuteReader(
                                "[Designer].[LoadAndLockProcess]",
                                "Id", processId,
                                "ProcessName", systemName,
                                "UserName", username,
                                "ClientIdentifier", clientIdentifier,
                                "ProcessVersionNumber", processVersion))
                {
                    if (reader.Read())
                    {
                        ProcessObjects.ProcessInfo process = new ProcessObjects.ProcessInfo()
                        {
                            ProcessId = Convert.ToInt32(reader["ProcessId"]),
                            FullName = reader["ProcessName"].ToString(),
                            DateModified = Convert.ToDateTime(reader["SaveDate"]),
                            Json = reader["Json"].ToString(),
                            DesignerVersion = Convert.ToInt32(reader["DesignerVersion"])
                        };

                        // clientIdentifier is reused as the TryParse target, so a stored value
                        // that is not a GUID yields Guid.Empty.
                        process.ClientIdentifier = Guid.TryParse(reader["ClientIdentifier"].ToString(), out clientIdentifier) ? clientIdentifier : Guid.Empty;

                        process.Owner = reader["Owner"].ToString();
                        process.CheckedOutBy = reader["CheckedOutBy"].ToString();
                        Guid jsonId = Guid.Empty;
                        // JsonId gets the same fallback: text that does not parse as a GUID
                        // becomes Guid.Empty.
                        process.JsonId = Guid.TryParse(reader["JsonId"].ToString(), out jsonId) ? jsonId : Guid.Empty;
                        process.LastModifiedBy = reader["LastModifiedBy"].ToString();
                        process.MajorNo = Convert.ToInt32(reader["MajorNo"]);
                        process.MinorNo = Convert.ToInt32(reader["MinorNo"]);

                        return JsonConvert.SerializeObject(process);
                    }
                }

            }

            // Returns null, not a JSON string, when the procedure yields no row.
            return null;
        }

    }
}
