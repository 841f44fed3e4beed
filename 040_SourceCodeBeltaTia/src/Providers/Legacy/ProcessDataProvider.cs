/*
 * Serves the process designer's data needs. It converts designer JSON into a process object and
 * compiles it to workflow XML locally. It validates and looks up process names, checks locks, and
 * forwards most other queries to the "process"/"processdataservice" route on the injected designer
 * client. Those queries return the reply cast with as, so a non-string reply becomes null. A few
 * methods call typed client members and return models instead of JSON. Dispose disposes the
 * client.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Designer.Client;
using ProcessInfo = SourceCode.WebDesigner.Management.ProcessInfo;
using SourceCode.WebDesigner.Interfaces.Providers;
using SourceCode.WebDesigner.Management;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using SourceCode.WebDesigner.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.Workflow.Design;
using K2Process = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.K2Process;
using Process = SourceCode.Workflow.Authoring.Process;
using View = SourceCode.Framework.View;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    public class ProcessDataProvider : IProcessDataProvider
    {
        /// <summary>
        /// Set once by the constructor and shared by all server calls.
        /// </summary>
        private IDesignerClient DesignerClient { get; set; }

        public ProcessDataProvider(IDesignerClient designerClient)
        {
            DesignerClient = designerClient;
        }

        /// <summary>
        /// Reads the designer's process from its JSON, as the web designer's deployment does.
        /// </summary>
        public K2Process ConvertToProcess(string json)
        {
            // Each call creates a fresh controller, which is disposed once the load finishes.
            using (var controller = new ComponentController(new DeploymentServiceProvider()))
            {
                return controller.LoadFromJson<K2Process>(json);
            }
        }

        /// <summary>
        /// The process's XML as the deployment compiles it: the designer's process exported to a workflow process, its
        /// JSON kept in the shapes view under the current designer version, the process folder named after the first
        /// part of the process name. A failure comes back in the result.
        /// </summary>
        public DeploymentResult BuildXML(K2Process process, string json, string processName)
        {
            // Any exception, such as a null processName or a failed export, is caught and returned
            // in a failed DeploymentResult. Callers therefore check the result rather than
            // catching.
            try
            {
                using (var controller = new ComponentController(new DeploymentServiceProvider()))
                {
                    Process built = controller.GetExporter<IDeploy>(process, controller).DeployWithErrorContext<Process>(process);
                    // Only the first shapes view receives the layout and version; a process with
                    // no shapes view is saved without them.
                    ShapesView shapesView = built.Views.Cast<View>().OfType<ShapesView>().FirstOrDefault();
                    if (shapesView != null)
                    {
                        shapesView.ViewLayout = json;
                        shapesView.Version = VersionManager.GetCurrentVersion();
                    }
                    // Only the text before the first backslash is kept. For example,
                    // "Sales\Approve Order" gives folder "Sales", while a name with no backslash
                    // is used whole.
                    built.ProcSetFolderName = processName.Split('\\')[0];
                    // Saving to text and reloading it produces the XmlDocument stored in
                    // ProcessObject.
                    var writer = new StringWriter();
                    built.Save(writer);
                    var document = new XmlDocument();
                    document.LoadXml(writer.ToString());
                    return new DeploymentResult(true) { ProcessObject = document };
                }
            }
            catch (Exception ex)
            {
                return new DeploymentResult(false, new List<Exception> { ex });
            }
        }

        public int? CheckProcessKprx(string host, string username, int? existingId, string systemName)
        {
            // The client's fifth argument is passed as null here.
            return DesignerClient.CheckProcessKprx(host, username, existingId, systemName, null);
        }

        /// <summary>
        /// Returns JSON such as {"Valid":true,"Message":""}. When Valid is false, Message is
        /// "special_characters_error" or "name_in_use_error".
        /// </summary>
        public string EnsureProcessName(string host, string name)
        {
            bool valid = true;
            string validationName = "";
            // Matches backslash, slash, colon, asterisk, question mark, double quote, angle
            // brackets, comma, pipe, parentheses, apostrophe and semicolon.
            Regex r = new Regex(@"[\\\/:*?""<>,|()';]");
            // Splits at the first backslash, so "Folder\Process" gives "Folder" and "Process". A
            // name with no backslash makes Substring throw ArgumentOutOfRangeException. "A\B\C"
            // gives "A" and "B\C", and the remaining backslash then fails the character check.
            var temp = name.Substring(0, name.IndexOf(@"\"));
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

            // The server is asked only when both parts passed the character check, so a name with
            // bad characters never reaches the existence lookup.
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
                var checkFound = JsonConvert.DeserializeObject<JObject>(result);

                // The full name, not the split parts, was checked on the server; a true "found"
                // marks it as already in use.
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
            // Only the process id is sent as a method argument.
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
            // Both lookups call the client's GetFileInfoModel with an int or a string id and cast
            // the returned object to FileInfoModel. Any other returned type makes the cast throw
            // InvalidCastException.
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
        /// Returns true only when the id names a process locked by someone other than the current
        /// context user, with names compared ignoring case. A null or empty id gives false.
        /// </summary>
        public bool IsLockedWorkflow(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                var userName = Utilities.GetContextUser();
                var processList = new List<ProcessInfo>();

                // Sent to the fixed "standalone" host with an empty fifth argument and a
                // one-element id array. A non-numeric id makes Int32.Parse throw FormatException.
                var result = DesignerClient.ExecuteFrameworkMethod(
                    "standalone",
                    FrameworkMethodInfoConstants.Id.Process,
                    FrameworkMethodInfoConstants.ClassId.Processdataservice,
                    FrameworkMethodInfoConstants.Method.GetProcessesPerIds,
                    "",
                    new int[] { Int32.Parse(id) });

                processList.AddRange(JsonConvert.DeserializeObject<List<ProcessInfo>>(result.ToString()));

                // Only the first returned process is checked; an empty list counts as not locked.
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

        /// <summary>
        /// Routed to the category browse method on "config"/"Categories", the same route the
        /// category provider uses; only sourceItem is sent.
        /// </summary>
        public string GetWorkflows(string host, string hashes, string sourceItem)
        {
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
            // Looks fields up by the full workflow name rather than by id.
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

        /// <summary>
        /// A typed client call that returns the process info model directly rather than JSON.
        /// </summary>
        public IProcessInfo GetProcessInfo(int processId)
        {
            return DesignerClient.GetProcessInfo(processId);
        }
    }
}
