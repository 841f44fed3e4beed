/*
 * Exposes process lookups, name checks, deletion and file-info retrieval, with each action passing
 * its query values straight to an injected provider: the data provider for reads, the management
 * provider for deletion. Most actions return the providers' serialized strings. GetProcessID
 * instead maps the outcome to HTTP status results, and the two FileInfoModel actions serialize
 * with the shared GlobalJsonSerializerSettings.
 */
using System.ComponentModel;
using System.Web.Http;
using SourceCode.BeltaTia.Helpers;
using SourceCode.BeltaTia.Pipeline.Http;
using Newtonsoft.Json;
using SourceCode.WebDesigner.Interfaces;
using SourceCode.WebDesigner.Interfaces.Providers;
using SourceCode.WebDesigner.ServerProvider;
using SourceCode.Designer.Client;

namespace SourceCode.BeltaTia.Controllers
{
    [AuthorizeK2]
    public class ProcessController : ApiController
    {
        /// <summary>
        /// Constructor for internal data model manager, this is an impartial data converter and transport medium
        /// </summary>
        public ProcessController(IProcessDataProvider processDataProvider, IProcessManagementProvider processManagementProvider)
        {
            ProcessDataProvider = processDataProvider;
            ProcessManagementProvider = processManagementProvider;
        }

        public IProcessDataProvider ProcessDataProvider
        {
            get; set;
        }

        public IProcessManagementProvider ProcessManagementProvider
        {
            get; set;
        }

        /// <summary>
       /// Gets the list of all processes.
       /// </summary>
       /// <param name="host">The Host of the CALRELIO server</param>
       /// <param name="processId">If a process Id is passed in then only that process is returned and any processes that it is derived from.(Allows you to select the correct planning version of a process instead of just the default)</param>
       /// <returns>Serialized list of ItemBase</returns>
       public string Get(string host, int? processId = null)
       {
            // Get has no attribute route, so it depends on convention-based routing. The current
            // user comes from the request context, and the fixed 100 and the optional processId
            // are forwarded unchanged.
            return ProcessDataProvider.GetUserProcesses(host, Utilities.GetContextUser(), 100, processId);
        }

        /// <summary>
        /// Gets the process name by Id.
        /// </summary>
        /// <param name="host">The Host of the CALRELIO server</param>
        /// <param name="processId">Process Id</param>
        /// <returns>Serialized process name</returns>
        [HttpGet]
        [Route("api/process/processnamebyid")]
        [ActionName("ProcessNameById")]
        [Description("Gets the process name by process id")]
        public string ProcessNameByProcessId(string host, int processId)
        {
            return ProcessDataProvider.GetProcessNameById(host, processId);
        }

        /// <summary>
        /// Checks a process name
        /// </summary>
        /// <param name="name">The name of the process that the user is creating</param>
        /// <returns>An ItemProviderResult which identifies if the name the user has requested, exists or not</returns>
        [HttpGet]
        [Route("api/process/checkprocessname")]
        [ActionName("CheckProcessName")]
        [Description("Check if the user supplied process name exists")]
        public string EnsureProcessName(string host, string name)
        {
            // Returns the provider's serialized answer about whether the name exists; nothing is
            // checked here first.
            return ProcessDataProvider.EnsureProcessName(host, name);
        }

        /// <summary>
        /// Deletes a process
        /// </summary>
        /// <param name="processName">The name of the process to delete</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/process/deletebyname")]
        [ActionName("DeleteByName")]
        [Description("Deletes a process by name")]
        public string DeleteProcessByName(string host, string processName, bool deleteLogEntries = false, bool deleteDeployedVersion = true)
        {            
            // The provider takes deleteDeployedVersion before deleteLogEntries, the reverse of
            // this action's parameter order, with an empty string in third place. By default the
            // deployed version is deleted and log entries are kept.
            return ProcessManagementProvider.DeleteProcessByName(host, processName, "", deleteDeployedVersion, deleteLogEntries);
        }

        [HttpGet]
        [Route("api/process/getprocessid")]
        [ActionName("GetProcessID")]
        [Description("Determines the ID of the specified workflow. The workflow will be loaded from KRPX if required.")]
        public IHttpActionResult GetProcessID(string host, int? id, string processFullName)
        {
            // Argument problems come back as 400 responses rather than exceptions, unlike in the
            // string-returning actions.
            if (string.IsNullOrEmpty(host))
            {
                return BadRequest("Host not specified.");
            }
            // Either value is enough; e.g. id=5 with no name passes, and the name below becomes
            // the empty string.
            if (!id.HasValue && string.IsNullOrEmpty(processFullName))
            {
                return BadRequest("At least one of id or systemName must be specified.");
            }

            var name = processFullName ?? string.Empty;

            // The user here comes from ConnectionClass.GetCurrentUser rather than from
            // Utilities.GetContextUser as in Get.
            var processId = ProcessDataProvider.CheckProcessKprx(host, ConnectionClass.GetCurrentUser(), id, name);
            // A null id from the provider means no match and becomes 404; otherwise a 200 response
            // carries the id.
            if (!processId.HasValue)
            {
                return NotFound();
            }

            return Ok(processId.Value);
        }

        [HttpGet]
        [Route("api/process/getfileinfomodelbyprocessid")]
        [ActionName("GetFileInfoModelByProcessId")]
        [Description("Retrieves process information as a serialized FileInfoModel")]
        public string GetFileInfoModelByProcessId(int processId)
        {
            var fileInfoModel = ProcessDataProvider.GetFileInfoModelByProcessId(processId);
            // The shared settings give this output the same JSON shape as the JsonId variant
            // below.
            return JsonConvert.SerializeObject(fileInfoModel, GlobalJsonSerializerSettings.GetJsonSerializerSettings());
        }

        [HttpGet]
        [Route("api/process/getfileinfomodelbyjsonid")]
        [ActionName("GetFileInfoModelByJsonId")]
        [Description("Retrieves process information as a serialized FileInfoModel")]
        public string GetFileInfoModelByJsonId(string jsonId)
        {
            // jsonId is forwarded unchecked, so null or empty handling is left to the provider.
            var fileInfoModel = ProcessDataProvider.GetFileInfoModelByJsonId(jsonId);
            return JsonConvert.SerializeObject(fileInfoModel, GlobalJsonSerializerSettings.GetJsonSerializerSettings());
        }
    }
}
