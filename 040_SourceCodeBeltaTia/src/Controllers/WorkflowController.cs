namespace SourceCode.BeltaTia.Controllers
{
    using System;
    using System.ComponentModel;
    using System.Configuration;
    using System.Web.Http;
    using System.Xml;
    using Exceptions;
    using Model;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Pipeline.Http;
    using Serilog;
    using SourceCode.Designer.Client;
    using SourceCode.WebDesigner.ServerProvider;
    using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
    using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process;
    using WebDesigner.Interfaces.Providers;

    /// <summary>
    /// WorkflowController
    /// </summary>
    [AuthorizeK2]
    public class WorkflowController : ApiController
    {
        /// <summary>
        /// Only the four-argument constructor sets the logger.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Gets or sets the process management provider.
        /// </summary>
        public IProcessManagementProvider ProcessManagementProvider { get; set; }

        /// <summary>
        /// Gets or sets the category management data provider.
        /// </summary>
        public ICategoryManagementProvider CategoryManagementDataProvider { get; set; }

        /// <summary>
        /// Gets or sets the process data provider.
        /// </summary>
        public IProcessDataProvider ProcessDataProvider { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowController"/> class.
        /// </summary>
        /// <param name="processManagementProvider">The processManagementProvider instance.</param>
        /// <param name="categoryManagementProvider">The categoryManagementProvider instance.</param>
        public WorkflowController(IProcessManagementProvider processManagementProvider, ICategoryManagementProvider categoryManagementProvider)
        {
            this.ProcessManagementProvider = processManagementProvider;
            this.CategoryManagementDataProvider = categoryManagementProvider;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowController"/> class.
        /// </summary>
        /// <param name="processManagementProvider">The processManagementProvider instance.</param>
        /// <param name="categoryManagementProvider">The categoryManagementProvider instance.</param>
        /// <param name="processDataProvider">The processDataProvider instance.</param>
        public WorkflowController(IProcessManagementProvider processManagementProvider, ICategoryManagementProvider categoryManagementProvider, IProcessDataProvider processDataProvider, ILogger logger)
        {
            this.ProcessManagementProvider = processManagementProvider;
            this.CategoryManagementDataProvider = categoryManagementProvider;
            this.ProcessDataProvider = processDataProvider;
            _logger = logger.ForContext<WorkflowController>();
        }

        /// <summary>
        /// Saves the process.
        /// </summary>
        /// <param name="model">The model containing the process details.</param>
        /// <returns>
        /// If a category is used, the process id will be returned, else will return null.
        /// </returns>
        public string Post(WorkflowModel model)
        {
            try
            {
                // The user passed to the save is the current connection user, not anything sent in
                // the model.
                var processId = this.ProcessManagementProvider.SaveProcess(model.host, ConnectionClass.GetCurrentUser(), model.processId, model.jsonId, model.processName, model.processJson, model.status, model.designerVersion);

                // A category link is made only when the host is "smartforms" (compared
                // case-insensitively), a categoryId was given, and the save returned an id. A null
                // host throws at ToLowerInvariant, and the catch block below handles that.
                if (model.host.ToLowerInvariant().Equals("smartforms") && !string.IsNullOrEmpty(model.categoryId) && !string.IsNullOrEmpty(processId))
                {
                    this.CategoryManagementDataProvider.LinkProcessToCategory(model.host, model.categoryId, processId, model.processName);
                }

                bool cleanUpProcessHistory = false;
                // History cleanup runs only when the CleanupProcessHistory app setting parses as
                // true. A missing or unparsable value means no cleanup.
                if (bool.TryParse(ConfigurationManager.AppSettings["CleanupProcessHistory"], out cleanUpProcessHistory))
                {
                    if (cleanUpProcessHistory)
                    {
                        this.ProcessManagementProvider.CleanupProcessHistory(model.host);
                    }
                }

                return processId;
            }
            catch (Exception ex)
            {
                // Any failure during save, link or cleanup is logged and swallowed, so the caller
                // gets null in place of an error.
                _logger.Error(ex, "An exception occurred on Saving the Workflow.");
            }

            return null;
        }

        /// <summary>
        /// Gets the fields for a given deployed workflow in the attached CALRELIO server
        /// </summary>
        /// <param name="host">the mobile quickstart host</param>
        /// <param name="processIdentifier">processInstance id</param>
        /// <returns>The fields in json</returns>
        [HttpGet]
        [Route("api/workflow/getdeployedworkflowdataxmlfields")]
        [ActionName("GetDeployedWorkflowDataXmlFields")]
        [Description("Gets the fields for a given deployed workflow in the attached CALRELIO server")]
        public string Fields(string host, int processIdentifier)
        {
            try
            {
                return ProcessDataProvider.GetDeployedWorkflowDataXMLFields(host, processIdentifier);
            }
            catch (Exception e)
            {
                // Unlike GetWorkflows, this action rethrows after logging, so the caller sees an
                // error response.
                _logger.Error(e, $"Error getting fields. processIdentifier: {processIdentifier}");
                throw;
            }
        }

        /// <summary>
        /// Retrieve all workflows that can be used in the Sub Workflow Step
        /// </summary>
        /// <param name="host">the URL of the CALRELIO environment</param>
        /// <param name="hashes">Hashes</param>
        /// <param name="sourceItem">Source item</param>
        /// <returns>The workflows in JSON format.</returns>
        [HttpGet]
        [Route("api/workflow/getworkflows")]
        [ActionName("GetWorkflows")]
        [Description("Retrieve all workflows that can be used in the Sub Workflow Step")]
        public string GetWorkflows(string host, string hashes, string sourceItem)
        {
            try
            {
                return ProcessDataProvider.GetWorkflows(host, hashes, sourceItem);
            }
            catch (Exception e)
            {
                // sourceItem is JSON-encoded in the message, so null shows as null and an empty
                // value shows as "".
                var message = "Error getting workflows. " +
                              $"SourceItem: {JsonConvert.SerializeObject(sourceItem)} ";
                              

                _logger.Error(e, message);
                // A generic error description is put into the body under error_description and
                // returned as a normal string result, not as an error status.
                return JsonConvert.SerializeObject(new { error_description = "Error getting workflows." });
            }
        }

        /// <summary>
        /// Gets the fields for a given deployed workflow in the attached CALRELIO server
        /// </summary>
        /// <param name="host">The fully qualified URL of the CALRELIO environment.</param>
        /// <param name="workflowFullName">The full name of the workflow being requested.</param>
        /// <returns>The fields in JSON format.</returns>
        [HttpGet]
        [Route("api/workflow/getdeployedworkflowdataandxmlfieldsbyProcessname")]
        [ActionName("GetDeployedWorkflowDataAndXMLFieldsByProcessName")]
        [Description("Gets the fields for a given deployed workflow in the attached CALRELIO server")]
        public string GetFieldsByName(string host, string workflowFullName)
        {
            // Whitespace-only names are rejected here, before the provider is called. This throw
            // happens outside the try, so it is not logged.
            if (string.IsNullOrWhiteSpace(workflowFullName))
            {
                throw new ArgumentNullException("workflowFullName");
            }

            try
            {
                return ProcessDataProvider.GetFieldsByName(host, workflowFullName);
            }
            catch (Exception e)
            {
                var message = "Error getting fields by name. " +
                              $"workflowFullName: {JsonConvert.SerializeObject(workflowFullName)} ";
                              

                _logger.Error(e, message);
                return JsonConvert.SerializeObject(new { error_description = "Error getting fields by name." });
            }
        }

        /// <summary>
        /// Gets the settings for a given deployed workflow in the attached CALRELIO server
        /// </summary>
        /// <param name="host">The fully qualified URL of the CALRELIO environment.</param>
        /// <returns>The workflow settings in JSON format.</returns>
        [HttpGet]
        [Route("api/workflow/workflowsettings")]
        [ActionName("WorkflowSettings")]
        public string GetWorkflowSettings(string host)
        {
            try
            {
                return ProcessDataProvider.GetWorkflowSettings(host);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error getting workflow settings.");

                // Failures are returned the same way as in GetWorkflows, as a JSON object with
                // error_description.
                return JsonConvert.SerializeObject(new { error_description = "Error getting workflow settings." });
            }
        }

        /// <summary>
        /// Get the workflow xml from the json
        /// </summary>
        /// <param name="json">the workflow in json format</param>
        /// <returns>The workflow xml</returns>
        [HttpPost]
        [Route("api/workflow/getworkflowxml")]
        [ActionName("GetWorkflowXml")]
        [Description("Get the workflow xml from the json")]
        public XmlElement GetWorkflowXml([FromBody] JToken json)
        {
            DeploymentResult result;
            try
            {
                // The same JSON text is used both to build the process and as the source passed to
                // BuildXML, along with the process title.
                K2Process process = ProcessDataProvider.ConvertToProcess(json.ToString());
                result = ProcessDataProvider.BuildXML(process, json.ToString(), process.title);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error getting workflow xml.");
                throw;
            }

            // Build errors that come back as a result, not as a thrown exception, are turned into
            // a CompilationException here.
            if (!result.Success)
            {
                if (result.Exceptions.Count > 0)
                {
                    // Only the first collected exception becomes the inner exception. Any others
                    // are not reported.
                    throw new CompilationException("An error occurred on compile", result.Exceptions[0]);
                }
                else
                {
                    throw new CompilationException("Compilation failed");
                }
            }
            // The root element of the generated process document is returned, and Web API
            // serializes it as the response body.
            return result.ProcessObject.DocumentElement;
        }
    }
}
