using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Designer.Client;
using ProcessInfo = SourceCode.WebDesigner.Management.ProcessInfo;
using SourceCode.WebDesigner.Interfaces.Providers;
using SourceCode.WebDesigner.Management;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    /// <summary>
    /// Reads process data and checks names and locks through the designer client.
    /// </summary>
    public class ProcessDataProvider : IProcessDataProvider
    {
        private IDesignerClient DesignerClient { get; set; }

        public ProcessDataProvider(IDesignerClient designerClient)
        {
            DesignerClient = designerClient;
        }

        public int? CheckProcessKprx(string host, string username, int? existingId, string systemName)
        {
            return DesignerClient.CheckProcessKprx(host, username, existingId, systemName, null);
        }

        /// <summary>
        /// Returns JSON {Valid, Message}. Message is empty when the name is valid, otherwise it is
        /// an error key.
        /// </summary>
        public string EnsureProcessName(string host, string name)
        {
            bool valid = true;
            string validationName = "";
            // Rejects backslash, slash, colon, *, ?, quote, <, >, comma, |, parentheses,
            // apostrophe and semicolon.
            Regex r = new Regex(@"[\\\/:*?""<>,|()';]");
            // The name must contain a backslash: IndexOf returns -1 otherwise, and Substring(0,
            // -1) throws. For "Folder\Name", the parts are "Folder" and "Name".
            var temp = name.Substring(0, name.IndexOf(@"\"));
            // Only the first backslash splits the name, so any later backslash stays in the second
            // part and fails the character check.
            var name1 = name.Substring(name.IndexOf(@"\") + 1);
            string[] checkNames = new string[] { temp, name1 };

            foreach (string checkName in checkNames)
            {
                if (r.IsMatch(checkName))
                {
                    valid = false;
                    validationName = "special_characters_error";
                    break;
                }
            }

            // The existence call is skipped once the characters are invalid, so the
            // special-characters error takes precedence.
            if (valid)
            {
                // Ensure name does not exist
                IFrameworkMethodInfo info = new FrameworkMethodInfo(name)
                {
                    Host = host,
                    Id = "process",
                    ClassId = "processdataservice",
                    Method = FrameworkMethodInfoConstants.Method.ProcessExistsByName,
                };

                var result = DesignerClient.ExecuteFrameworkMethod(info) as string;
                // The response must be JSON with a boolean "found"; a null result or a missing key
                // throws.
                var checkFound = JsonConvert.DeserializeObject<JObject>(result);

                if ((bool)checkFound["found"])
                {
                    valid = false;
                    validationName = "name_in_use_error";
                }
            }

            return JsonConvert.SerializeObject(new
            {
                Valid = valid,
                Message = validationName
            });
        }

        public void Dispose()
        {
            DesignerClient.Dispose();
        }

        /// <summary>
        /// This functionality Added to return the XML fields of the Process.
        /// </summary>
        /// <param name="processId">Id of the process you want to build the data XML Fields for.</param>
        /// <returns>String of all the XMLFields in the SDF file.</returns>
        public string GetDeployedWorkflowDataXMLFields(string host, int processId)
        {
            IFrameworkMethodInfo info = new FrameworkMethodInfo(processId)
            {
                Host = host,
                Method = "GetDeployedWorkflowDataXMLFields",
                ClassId = "processdataservice",
                Id = "process",
            };

            string result = DesignerClient.ExecuteFrameworkMethod(info) as string;

            return result;
        }

        public FileInfoModel GetFileInfoModelByProcessId(int processId)
        {
            return (FileInfoModel)DesignerClient.GetFileInfoModel(processId);
        }

        public FileInfoModel GetFileInfoModelByJsonId(string jsonId)
        {
            return (FileInfoModel)DesignerClient.GetFileInfoModel(jsonId);
        }

        public string GetProcessNameById(string host, int processId)
        {
            IFrameworkMethodInfo info = new FrameworkMethodInfo(processId)
            {
                Host = host,
                Id = "process",
                ClassId = "processdataservice",
                Method = FrameworkMethodInfoConstants.Method.GetProcessNameById
            };

            string result = DesignerClient.ExecuteFrameworkMethod(info) as string;

            return result;
        }

        public string GetUserProcesses(string host, string userName, int limit = 100, int? processId = null)
        {
            IFrameworkMethodInfo info = new FrameworkMethodInfo(userName, limit, processId)
            {
                Host = host,
                Id = "process",
                ClassId = "processdataservice",
                Method = "GetUserProcesses",
            };
            string result = DesignerClient.ExecuteFrameworkMethod(info) as string;

            return result;

        }

        public IProcessInfo GetProcessJson(int processId)
        {
            return DesignerClient.GetProcessJson(processId);
        }
        /// <summary>
        /// Returns true only when the process is locked by a different user. An empty id, an
        /// unknown process or the current user's own lock all give false.
        /// </summary>
        public bool IsLockedWorkflow(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                var userName = Utilities.GetContextUser();
                var processList = new List<ProcessInfo>();

                // The host is fixed to "standalone" whatever the caller's host is, and a
                // non-numeric id makes Int32.Parse throw.
                var result = DesignerClient.ExecuteFrameworkMethod(
                    "standalone",
                    FrameworkMethodInfoConstants.Id.Process,
                    FrameworkMethodInfoConstants.ClassId.Processdataservice,
                    FrameworkMethodInfoConstants.Method.GetProcessesPerIds,
                    "",
                    new int[] { Int32.Parse(id) });

                // Null from the deserializer would make AddRange throw, so the response must be a
                // JSON array.
                processList.AddRange(JsonConvert.DeserializeObject<List<ProcessInfo>>(result.ToString()));

                if (processList.Count > 0)
                {
                    var process = processList[0];

                    if (process.IsLocked && !string.Equals(process.LockedBy, userName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public string GetWorkflows(string host, string hashes, string sourceItem)
        {
            // The host and hashes are not forwarded as method arguments; only sourceItem is sent
            // to BrowseCategory, so this returns the same data as
            // CategoryDataProvider.BrowseCategory.
            IFrameworkMethodInfo info = new FrameworkMethodInfo(sourceItem)
            {
                Host = host,
                Id = "config",
                ClassId = "Categories",
                Method = "BrowseCategory",
            };

            string result = DesignerClient.ExecuteFrameworkMethod(info) as string;

            return result;
        }

        public string GetFieldsByName(string host, string workflowFullName)
        {
            IFrameworkMethodInfo info = new FrameworkMethodInfo(workflowFullName)
            {
                Host = host,
                Method = "GetDeployedWorkflowDataAndXMLFieldsByProcessName",
                ClassId = "processdataservice",
                Id = "process",
            };

            string result = DesignerClient.ExecuteFrameworkMethod(info) as string;

            return result;
        }

        public string GetWorkflowSettings(string host)
        {
            IFrameworkMethodInfo info = new FrameworkMethodInfo()
            {
                Host = host,
                Method = "GetWorkflowSettings",
                ClassId = "processdataservice",
                Id = "process",
            };

            string result = DesignerClient.ExecuteFrameworkMethod(info) as string;

            return result;
        }

        public IProcessInfo GetProcessInfo(int processId)
        {
            return DesignerClient.GetProcessInfo(processId);
        }
    }
}
