/*
 * Serves the workflows routes, which list workflows, describe one workflow with its JSON schema,
 * and start a new instance. Each action calls a data context method that takes a callback.
 * CreateProcessInstance hands a process instance to a lambda, which either maps it with AutoMapper
 * to a WorkflowDefinition or, in Post, validates it, fills it and passes it on to
 * StartProcessInstance. Results are stored in locals inside these callbacks and read after the
 * data context call returns, so the code needs the callbacks to have run by then. A missing
 * workflow raises NotFound, and mismatched data fields raise BadRequest.
 */
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Common.Pipeline;
using SourceCode.Web.Api.Workflow.Discovery;
using SourceCode.Web.Api.Workflow.Extensions;
using SourceCode.Web.Api.Workflow.Handlers;
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Web.Api.Workflow.Models;
using SourceCode.Web.Api.Workflow.Resources;
using Swashbuckle.Swagger.Annotations;
using TRex.Metadata;
using AttributeTarget = System.AttributeTargets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using AutoMapper;
using Newtonsoft.Json.Linq;

// ReSharper disable RedundantIfElseBlock

namespace SourceCode.Web.Api.Workflow.Controllers
{
    [ApiExceptionFilter]
    [RoutePrefix("workflows")]
    public class WorkflowsController : WorkflowApiController
    {
        #region Constructors

        /// <summary>
        /// Uses the given data context. The parameterless overload below builds a new
        /// WorkflowDataContext on every construction.
        /// </summary>
        public WorkflowsController(DataContext.IWorkflowDataContext dataContext) : base(dataContext) { }
        public WorkflowsController() : base(new DataContext.WorkflowDataContext()) { }

        #endregion

        #region Limiters

        /// <summary>
        /// Selects the process rights used by GetWorkflows: Startable maps to ProcStart | View, and
        /// Owned maps to ProcMgt.
        /// </summary>
        public enum WorkflowTypeScope
        {
            Startable,
            Owned
        }

        #endregion

        #region Helper variables

        /// <summary>
        /// GetWorkflowSchema adds input properties only to item references of this type and leaves
        /// the others unchanged.
        /// </summary>
        private const string _itemReferenceType = "SmartObjectItem"; 

        #endregion

        #region Actions

		/// <summary>
		/// Works with both legacy Start Process Instance smartobjects and
		/// User Defined Processes smartobjects
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
        [Route("{id:int:min(1)}", Name = "GetWorkflowDefinition")]
        [SwaggerOperation("GetWorkflow")]
        [MethodGroup("Workflows")]
        [SwaggerResponse(HttpStatusCode.OK, "Returns a workflow metadata definition.", typeof(WorkflowDataResponse))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "Returns information about the error that occurred.", typeof(HttpError))]
        [SwaggerResponse(HttpStatusCode.NotFound, "Returns information about the error that occurred.", typeof(HttpError))]
		[Metadata(Visibility = VisibilityType.Default, FriendlyName = "Get Workflow")]
		public WorkflowDataResponse Get(int id)
        {
            DevLog.Debug($"{nameof(WorkflowsController)}.{nameof(Get)}({id})");

			// Throws NotFound when no process exists for the id. Otherwise the schema is built
			// from the same mapped definition that is returned.
			WorkflowDefinition workflowInfo = CreateWorkflowInstance(id);
	        return new WorkflowDataResponse
	        {
		        WorkflowInfo = workflowInfo,
		        WorkflowSchema = GetWorkflowSchema(workflowInfo)
	        };
        }
        
		[Route("{id:int:min(1)}/schema", Name = "GetWorkflowSchema")]
		[SwaggerOperation("GetWorkflowSchema")]
		[MethodGroup("Workflows")]
		[SwaggerResponse(HttpStatusCode.OK, "Returns the JSON schema for a particular workflow.", typeof(WorkflowDefinitionSchema))]
		[SwaggerResponse(HttpStatusCode.BadRequest, "Returns information about the error that occurred.", typeof(HttpError))]
		[SwaggerResponse(HttpStatusCode.NotFound, "Returns information about the error that occurred.", typeof(HttpError))]
		[Metadata(Visibility = VisibilityType.Advanced, FriendlyName = "Get Workflow Schema")]
		public dynamic GetSchema([FromUri]int id)
		{
			DevLog.Debug($"{nameof(WorkflowsController)}.{nameof(GetSchema)}({id})");

			WorkflowDefinition workflowInfo = CreateWorkflowInstance(id);
						
			string schema = GetWorkflowSchema(workflowInfo);

			// Wraps the parsed schema under a "workflow" key, so the body has the shape
			// {"workflow": {...}} rather than the raw schema string.
			return new JObject
			{
				{"workflow", JObject.Parse(schema) }
			};
		}
		        
		/// <summary>
		/// Creates the process instance, validates the body and applies it, then starts the
		/// instance. The returned ID comes from the start callback.
		/// </summary>
		[Route("{id:int:min(1)}", Name = "PostWorkflow")]
                
        [MethodGroup("Workflows")]
        [SwaggerResponse(HttpStatusCode.OK, Responses.PostSuccessDescription, typeof(int))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "Returns information about the error that occurred.", typeof(HttpError))]
        [SwaggerResponse(HttpStatusCode.NotFound, "Returns information about the error that occurred.", typeof(HttpError))]
        [Metadata(FriendlyName = "Start Workflow", Description = Responses.PostSuccessDescription)]
		public int Post([FromUri][Metadata(FriendlyName = "Workflow", Description = "Select a workflow")][DynamicValueLookup("GetWorkflows", "workflows", "id", "systemName")]int id, [FromBody][Metadata(FriendlyName = "Workflow Instance Details")]UserDefinedWorkflowInstance instance, [FromUri, Metadata(FriendlyName = "Workflow", Description = "Start a workflow sync or async")][DynamicValueLookup("GetWorkflows", "workflows", "sync", "systemName")]bool sync = true)
        {
            DevLog.Debug($"{nameof(WorkflowsController)}.{nameof(Post)}({id}, <body>)");

            // Stays 0 unless the start callback runs and records the new instance's ID.
            int processInstanceId = 0;

			// When the body carries WorkflowContent, that JSON is converted and replaces the whole
			// instance, so any other values in the outer body are discarded.
			if (instance?.WorkflowContent != null)
			{
				instance = ((JToken)instance.WorkflowContent).ToObject<UserDefinedWorkflowInstance>();
			}

			DataContext.CreateProcessInstance(id, processInstance =>
			{
				// check if workflow exists
				if (processInstance == null)
				{
					throw ErrorHelper.NotFound(Request, HttpResponses.WorkflowNotFound);
				}

				var workflowInfo = Mapper.Map<IProcessInstance, WorkflowDefinition>(processInstance);

				// Skipped when no body was sent. Otherwise the request's data fields must match
				// the workflow's data field definitions, and the error text from IsSchemaValid is
				// appended to the BadRequest message.
				if (instance != null && !instance.DataFields.IsSchemaValid(workflowInfo.DataFields, out string dataFieldErrors))
				{
					throw ErrorHelper.BadRequest(Request, HttpResponses.DataFieldsSchemaMismatch + dataFieldErrors);
				}

				//Update new values for process instance
				if (instance != null)
				{
					// Copies the request's values onto the created process instance before it is
					// started.
					processInstance = instance.MapIUserDefinedWorkflowInstanceToIProcessInstance(processInstance);
				}

				// sync is passed through to choose a synchronous or asynchronous start, and the
				// callback records the started instance's ID for the return value.
				DataContext.StartProcessInstance(processInstance, sync,
					procInst => { processInstanceId = procInst.ID; });
			});

            return processInstanceId;
		}

		/// <summary>
		///     Metadata-annotation-free WorkflowProcessInstance creator
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		private WorkflowDefinition CreateWorkflowInstance(int id)
		{
			// Stays null only if the callback never runs, because a missing process throws
			// NotFound inside the callback instead.
			WorkflowDefinition workflowInfo = null;

			DataContext.CreateProcessInstance(id, processInstance =>
				{
					// Check if workflow exists
					if (processInstance == null)
					{
                        throw ErrorHelper.NotFound(Request, HttpResponses.WorkflowNotFound);
                    }

					workflowInfo = Mapper.Map<IProcessInstance, WorkflowDefinition>(processInstance);
				}
			);
            return workflowInfo;
        }
        
		private string GetWorkflowSchema(WorkflowDefinition workflowDefinition)
		{
            // Item ids are 1-based positions in ItemReferences. The counter advances for every
            // reference, not only SmartObjectItem ones, so with references [Other,
            // SmartObjectItem] the added item gets Id "2".
            int counter = 1;
			//Get property from Start Process Instance smartobject
            if (workflowDefinition?.ItemReferences != null)
            {
                foreach (ItemReference itemReference in workflowDefinition.ItemReferences)
                {
					//If type is SmartObjectItem, code was written to deal with that type
                    if (itemReference.Type == _itemReferenceType)
                    {
                        // Looks up the input properties of the referenced SmartObject method and
                        // turns each name/type pair into an item property whose value is
                        // ToJsonValue of the type. A missing Settings or Method passes null names
                        // to the lookup.
                        var items = DataContext.GetItemPropertiesAndParamsFromSmartObjectInputProperties(itemReference.Settings?.Method?.ObjectName, itemReference.Settings?.Method?.MethodName)
                            .Cast<KeyValuePair<string, SmartObjects.Client.PropertyType>>()
                            .Select(requiredProperty => new ItemReferenceItemProperties
                            {
                                Property = new ItemReferenceProperty { Name = requiredProperty.Key, Value = requiredProperty.Value.ToJsonValue() }
                            }).ToList();

                        // Mutates the definition in place so the added item shows up in the schema
                        // generated below. Items.Items must already be non-null here.
                        itemReference.Items.Items.Add(new ItemReferenceItem
                        {
                            Id = counter.ToString(),
                            ItemProperties = items
                        });
                    }
                    counter++;
                }
            }

            // Generate UDP schema
            return workflowDefinition?.GetSchema().ToJson();
		}
                       
        #region Response helpers

        /// <summary>
        /// Holds the Post description as a compile-time constant so the Post attributes can use it.
        /// </summary>
        private struct Responses
        {
            public const string PostSuccessDescription = "Creates and starts a new workflow instance.";
        }

        #endregion

        // GET workflows
        [Route(Name = "GetWorkflows")]
        [SwaggerOperation("GetWorkflows")]
        [MethodGroup("Workflows")]
        [SwaggerResponse(HttpStatusCode.OK, "Returns a list of workflows.", typeof(WorkflowLabelsResponse<WorkflowLabel>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "Returns information about the error that occurred.", typeof(HttpError))]
        [SwaggerResponse(HttpStatusCode.NotFound, "Returns information about the error that occurred.", typeof(HttpError))]
        [Metadata(FriendlyName = "Get Workflows", Description = "Get a list of available workflows.")]
        public WorkflowLabelsResponse<WorkflowLabel> Get([Metadata(FriendlyName = "Workflow type", Description = "Startable or Owned. Default = Startable")][EnumMatch] WorkflowTypeScope type = WorkflowTypeScope.Startable)
        {
            DevLog.Debug($"{nameof(WorkflowsController)}.{nameof(Get)}({type:G})");

            WorkflowLabelsResponse<WorkflowLabel> response = new WorkflowLabelsResponse<WorkflowLabel>();

            ProcRights processStartRights;
            switch (type)
            {
                case WorkflowTypeScope.Startable:
                    processStartRights = ProcRights.ProcStart | ProcRights.View;
                    break;
                case WorkflowTypeScope.Owned:
                    processStartRights = ProcRights.ProcMgt;
                    break;
                default:
                    // Reached only by a value outside the two enum members, for example an integer
                    // cast to WorkflowTypeScope.
                    throw new ArgumentOutOfRangeException(nameof(processStartRights));
            }

            var workflows = new List<WorkflowLabel>();

			
			// If the callback receives null, the list stays empty and the response carries an
			// empty Workflows list.
			DataContext.GetProcesses(processStartRights, processes =>
            {
                if (processes != null)
                {
                    DevLog.Debug($"Adding {processes.Count()} processes as workflows.");
                    workflows.AddRange(processes
                        .Select(s => Mapper.Map<IProcess, WorkflowLabel>(s)));
                }
            });

            response.Workflows = workflows.ToList();

            return response;
        }

        #endregion
    }
}
