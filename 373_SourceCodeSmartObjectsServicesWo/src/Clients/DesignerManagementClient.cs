/*
 * Gives access to a designer server connection that is opened lazily for the current session, and
 * exposes workflow operations over it. Most operations build a FrameworkMethodInfo from a host,
 * id, class id, method name and positional arguments, run it through ExecuteFrameworkMethod and
 * return the raw reply. The DesignerClient property is the shared state: the first read opens the
 * connection and later reads reuse it until it is replaced. EnsureProcessName and IsLockedWorkflow
 * go further and parse the JSON reply into a verdict. Dispose releases whatever client the
 * property holds.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Designer.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Services.WorkflowImporter.Interfaces;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SourceCode.SmartObjects.Services.WorkflowImporter.Clients
{
    public class DesignerManagementClient : IDesignerManagementClient, IDisposable
    {
        private readonly Hosting.Server.Interfaces.IServerMarshaling _serverMarshaling;

        /// <summary>
        /// Opened on first read and reused afterwards; assigning through the setter replaces it and
        /// skips the connection set-up entirely.
        /// </summary>
        public IDesignerClient DesignerClient
        {
            get
            {
                // The field is assigned last, after Open and impersonation have succeeded, so an
                // exception in any step leaves it null and the next read starts over.
                if (_designerClient == null)
                {
                    var secMgr = _serverMarshaling.GetSecurityManagerContext();
                    var sessionMgr = _serverMarshaling.GetSessionManagerContext();
                    // The connection string comes from the current session cookie, which ties the
                    // designer connection to the caller's session.
                    var connString = secMgr.GetSessionConnectionString(sessionMgr.CurrentSessionCookie);
                    var designerClient = new BeltaTiaManagementClient();
                    designerClient.CreateConnection();
                    designerClient.Connection.Open(connString);
                    // Runs on the connection already opened above, with the session cookie read
                    // again from the session manager.
                    designerClient.Connection.ImpersonateIfPassThrough(_serverMarshaling, _serverMarshaling.GetSessionManagerContext().CurrentSessionCookie);
                    _designerClient = designerClient;
                }

                return _designerClient;
            }
            set
            {
                _designerClient = value;
            }
        }

        private IDesignerClient _designerClient;

        /// <summary>
        /// Only stores the marshaling object; no connection is made until DesignerClient is first
        /// read.
        /// </summary>
        public DesignerManagementClient(Hosting.Server.Interfaces.IServerMarshaling serverMarshaling)
        {
            if (serverMarshaling == null)
            {
                throw new ArgumentNullException("serverMarshaling");
            }

            _serverMarshaling = serverMarshaling;
        }

        public void Dispose()
        {
            // Does nothing if no client was ever created or set; the field is not cleared, so a
            // later DesignerClient read returns the same disposed instance instead of
            // reconnecting.
            _designerClient?.Dispose();
        }

        /// <summary>
        /// Returns JSON such as {"success":true,"reason":""}; success turns false with reason
        /// special_characters_error or name_in_use_error.
        /// </summary>
        public string EnsureProcessName(string host, string name)
        {
            var success = true;
            var reason = "";

            // Forbids backslash, forward slash, colon, asterisk, question mark, double quote,
            // angle brackets, comma, pipe, parentheses, apostrophe and semicolon; one such
            // character anywhere fails the part.
            var pattern = @"[\\\/:*?""<>,|()';]";
            var r = new Regex(pattern);

            // Splits at the first backslash, so name must contain one: with none, IndexOf gives -1
            // and Substring throws ArgumentOutOfRangeException. For "Folder\Flow" the parts are
            // "Folder" and "Flow"; for "A\B\C" the second part "B\C" still holds a backslash and
            // fails the pattern.
            var k2processName = name.Substring(0, name.IndexOf("\\"));
            var jsonName = name.Substring(name.IndexOf("\\") + 1);

            var nameList = new[] { k2processName, jsonName };
            foreach (var nameSplit in nameList)
            {
                if (r.IsMatch(nameSplit))
                {
                    success = false;
                    reason = "special_characters_error";
                    break;
                }
            }

            // The server is asked only when both parts passed, and it receives the whole name with
            // its backslash, not the separate parts.
            if (success)
            {
                var fmi = new FrameworkMethodInfo(new object[] { name })
                {
                    Host = host,
                    Id = FrameworkMethodInfoConstants.Id.Process,
                    ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                    Method = FrameworkMethodInfoConstants.Method.ProcessExistsByName
                };

                var exists = JsonConvert.DeserializeObject<JObject>(DesignerClient.ExecuteFrameworkMethod(fmi) as string);
                // The reply is read as a JSON object with a boolean found property; true marks the
                // name as taken.
                if ((bool)exists["found"])
                {
                    success = false;
                    reason = "name_in_use_error";
                }
            }

            var result = new
            {
                success,
                reason
            };

            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Sends the id as a string, followed by systemId, to the Categories ById method; the
        /// as-string cast yields null when the reply is not a string.
        /// </summary>
        public string GetCategoryById(int categoryId, int systemId = 1, string host = "standAlone")
        {
            var methodInfo = new SourceCode.Designer.Client.FrameworkMethodInfo(new object[] { categoryId.ToString(), systemId })
            {
                Host = host,
                Id = FrameworkMethodInfoConstants.Id.Config,
                ClassId = "Categories",
                Method = "ById"
            };

            var processIdentification = DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
            return processIdentification;
        }

        /// <summary>
        /// Calls the same Categories ById method as GetCategoryById, with the path in place of the
        /// id; the default empty path is sent unchanged.
        /// </summary>
        public string GetCategoryByPath(string categoryPath = "", int systemId = 1, string host = "standAlone")
        {
            var methodInfo = new SourceCode.Designer.Client.FrameworkMethodInfo(new object[] { categoryPath, systemId })
            {
                Host = host,
                Id = FrameworkMethodInfoConstants.Id.Config,
                ClassId = "Categories",
                Method = "ById"
            };

            var processIdentification = DesignerClient.ExecuteFrameworkMethod(methodInfo) as string;
            return processIdentification;
        }

        /// <summary>
        /// Like the other Processdataservice wrappers below, this passes its arguments positionally
        /// and returns the reply text, or null if the reply is not a string.
        /// </summary>
        public string GetItemReferences(string host, string smartObjectSystemName, bool isDocLib)
        {
            var processInfoMethodInfo = new FrameworkMethodInfo(new object[] { smartObjectSystemName, isDocLib })
            {
                Host = host,
                Method = "GetItemReferences",
                ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                Id = FrameworkMethodInfoConstants.Id.Process
            };

            var processIdentification = DesignerClient.ExecuteFrameworkMethod(processInfoMethodInfo) as string;
            return processIdentification;
        }

        public string GetListSmartObjectNameByListId(string host, Guid listId)
        {
            var processInfoMethodInfo = new FrameworkMethodInfo(new object[] { listId })
            {
                Host = host,
                Method = "GetListSmartObjectNameByListId",
                ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                Id = FrameworkMethodInfoConstants.Id.Process
            };

            var processIdentification = DesignerClient.ExecuteFrameworkMethod(processInfoMethodInfo) as string;
            return processIdentification;
        }

        public int? GetProcessId(string host, string systemName)
        {
            var processInfoMethodInfo = new FrameworkMethodInfo(new object[] { systemName })
            {
                Host = host,
                ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                Id = FrameworkMethodInfoConstants.Id.Process,
                Method = FrameworkMethodInfoConstants.Method.GetProcessId
            };

            var processIdentification = DesignerClient.ExecuteFrameworkMethod(processInfoMethodInfo);
            var processIdOut = 0;
            // The reply is not cast; its ToString is parsed, so "42" gives 42, while a null reply
            // or text such as "abc" gives null.
            if (null != processIdentification && int.TryParse(processIdentification.ToString(), out processIdOut))
            {
                return processIdOut;
            }
            return null;
        }

        public IProcessInfo GetProcessInfo(int processId)
        {
            // Uses the client's own GetProcessInfo rather than a framework method.
            return DesignerClient.GetProcessInfo(processId);
        }

        public string GetSharePointAvailableEvents(string host, Guid listId)
        {
            var processInfoMethodInfo = new FrameworkMethodInfo(new object[] { listId })
            {
                Host = host,
                Method = "GetSharePointAvailableEvents",
                ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                Id = FrameworkMethodInfoConstants.Id.Process
            };

            var processIdentification = DesignerClient.ExecuteFrameworkMethod(processInfoMethodInfo) as string;
            return processIdentification;
        }

        public string GetSharePointListDetails(string host, Guid listId)
        {
            var processInfoMethodInfo = new FrameworkMethodInfo(new object[] { listId })
            {
                Host = host,
                Method = "GetSharePointListDetails",
                ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                Id = FrameworkMethodInfoConstants.Id.Process
            };

            var processIdentification = DesignerClient.ExecuteFrameworkMethod(processInfoMethodInfo) as string;
            return processIdentification;
        }

        /// <summary>
        /// Check if process is locked by another user.
        /// </summary>
        /// <param name="id">Process ID</param>
        /// <returns>True if locked by another user and false if locked by the current user or not locked</returns>
        public bool IsLockedWorkflow(string id)
        {
            // A null or empty id returns false with no server call; otherwise id must be an
            // integer string, because int.Parse throws FormatException on anything else.
            if (!string.IsNullOrEmpty(id))
            {
                var user = _serverMarshaling.GetSessionManagerContext().CurrentSessionOwner.FQN;

                // Takes no host parameter and passes "standalone", with the single id wrapped in
                // an int array; the reply text is read as a JSON array and only its first entry is
                // checked.
                var getProcessResult = DesignerClient.ExecuteFrameworkMethod("standalone", FrameworkMethodInfoConstants.Id.Process, FrameworkMethodInfoConstants.ClassId.Processdataservice, FrameworkMethodInfoConstants.Method.GetProcessesPerIds, "", new object[] { new int[] { int.Parse(id) } });
                var processesArray = JsonConvert.DeserializeObject<List<dynamic>>(getProcessResult.ToString());
                if (processesArray != null && processesArray.Count > 0)
                {
                    dynamic proc = processesArray[0];
                    // A lock counts as another user's when LockedBy differs from the session
                    // owner's FQN, ignoring case; a null LockedBy also counts as different.
                    if ((bool)(proc.IsLocked == true) &&
                        !string.Equals((string)proc.LockedBy, user, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void LinkProcessToCategory(string host, string categoryId, string processDataId, string processName)
        {
            var fmi = new FrameworkMethodInfo(new object[] { categoryId, processDataId, processName })
            {
                Host = host,
                Id = FrameworkMethodInfoConstants.Id.Process,
                ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                Method = FrameworkMethodInfoConstants.Method.LinkProcessToCategory
            };

            // Any value the call returns is discarded.
            DesignerClient.ExecuteFrameworkMethod(fmi);
        }

        public string ManageEventReceivers(string host, Guid workflowId, Guid settingId, string eventReceivers, string siteUrl, Guid listId)
        {
            // A null or empty eventReceivers is sent as an empty string; the other arguments go
            // unchanged, in this order.
            var processInfoMethodInfo = new FrameworkMethodInfo(new object[] { workflowId, settingId, string.IsNullOrEmpty(eventReceivers) ? "" : eventReceivers, siteUrl, listId })
            {
                Host = host,
                Method = "ManageEventReceivers",
                ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                Id = FrameworkMethodInfoConstants.Id.Process
            };

            var processIdentification = DesignerClient.ExecuteFrameworkMethod(processInfoMethodInfo) as string;
            return processIdentification;
        }

        public string SaveKprx(string host, string userName, int processId, string jsonId, string processName, string json, string categoryId, bool includeExceptionDetails = false, string comment = null, bool deploy = false, bool close = true, Guid clientIdentifier = default, bool shouldUpdateHistory = false, bool shouldSaveSnapshot = false)
        {
            // Forwards every parameter in the same order. Optional defaults are bound from the
            // type the caller uses, so these defaults and those on IDesignerManagementClient
            // decide the result for their own callers.
            return DesignerClient.SaveKprx(host, userName, processId, jsonId, processName, json, categoryId, includeExceptionDetails, comment, deploy, close, clientIdentifier, shouldUpdateHistory, shouldSaveSnapshot);
        }

        public string SaveSharePointWorkflowSetting(string host, string workflowName, string listId, string siteUrl, string settingsId, string smartObjectName, bool isDocumentLibrary, string eventReceivers)
        {
            // Unlike ManageEventReceivers, eventReceivers is passed as given, null included.
            var processInfoMethodInfo = new FrameworkMethodInfo(new object[] { workflowName, listId, siteUrl, settingsId, smartObjectName, isDocumentLibrary, eventReceivers })
            {
                Host = host,
                Method = "SaveSharePointWorkflowSetting",
                ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                Id = FrameworkMethodInfoConstants.Id.Process
            };

            var processIdentification = DesignerClient.ExecuteFrameworkMethod(processInfoMethodInfo) as string;
            return processIdentification;
        }

        public string UnlockProcess(string host, int processId)
        {
            // The unlock request names the current session owner as the user, sent after the
            // process id.
            string user = _serverMarshaling.GetSessionManagerContext().CurrentSessionOwner.FQN;

            FrameworkMethodInfo mi = new FrameworkMethodInfo(new object[] { processId, user })
            {
                Host = host,
                ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                Id = FrameworkMethodInfoConstants.Id.Process,
                Method = FrameworkMethodInfoConstants.Method.UnlockProcess
            };
            return DesignerClient.ExecuteFrameworkMethod(mi) as string;
        }
    }
}
