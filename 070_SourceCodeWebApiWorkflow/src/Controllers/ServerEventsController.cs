/*
 * Exposes two HTTP endpoints under the serverEvents route for asynchronous server events, each
 * identified by a serial number. The GET action reads an event's details into a response model.
 * The POST action checks optional field updates against the workflow's data field schema, writes
 * them and then finishes the event. Both actions pass a callback to the data context's
 * OpenEventServer and do all their work on the server item inside it, turning a null item into a
 * Not Found error. The parameterless constructor builds its own workflow data context, while the
 * other constructor takes one from the caller.
 */
namespace SourceCode.Web.Api.Workflow.Controllers
{
  using System.Net;
  using System.Web.Http;

  using Microsoft.Ajax.Utilities;

  using AutoMapper;

  using Discovery;

  using Extensions;

  using Handlers;

  using Interfaces;

  using Models;

  using Models.Profiles;

  using Newtonsoft.Json.Linq;

  using Resources;

  using Swashbuckle.Swagger.Annotations;

  using System;
  using System.Collections.Generic;

  using TRex.Metadata;

  using Wrappers;

  /// <summary>
  /// The server events controller.
  /// </summary>
  [ApiExceptionFilter]
  [RoutePrefix("serverEvents")]
  public class ServerEventsController : WorkflowApiController
  {
    #region Constructors and Destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ServerEventsController" /> class.
    /// </summary>
    public ServerEventsController()
      : base(new DataContext.WorkflowDataContext())
    {
    }

    /// <summary>
    /// Constructor for ServerEventsController.
    /// </summary>
    /// <param name="dataContext">
    /// The data context.
    /// </param>
    public ServerEventsController(DataContext.IWorkflowDataContext dataContext)
      : base(dataContext)
    {
    }

    #endregion Constructors and Destructors

    #region Public Methods and Operators


    ///<summary>
    /// Get async server task definition given serial number
    ///</summary>
    ///<param name="serialNumber" example="kd9pgZG7bkqRyuJwaH7TJg">An async Server Event serial number</param>
    /// <returns>The json wrapper of the found Server events.</returns>
    [Route("{serialNumber}", Name = "GetServerEventDefinition")]
    [SwaggerOperation("GetServerEvent")]
    [MethodGroup("ServerEvents")]
    [SwaggerResponse(HttpStatusCode.OK, "Returns a server event json definition string.", typeof(ServerEventDataResponse))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "Returns information about the error that occurred.", typeof(HttpError))]
    [SwaggerResponse(HttpStatusCode.NotFound, "Returns information about the error that occurred.", typeof(HttpError))]
    [MetadataAttribute(FriendlyName = "Get Server Event")]
    public ServerEventDataResponse Get([SerialNumberRequired] string serialNumber)
    {
      // Both locals are assigned inside the callback and read after OpenEventServer returns, so if
      // the callback never runs the action returns null.
      ServerEventDataResponse response = null;
      IServerItem serverEvent = null;
      // The callback receives the opened server item; a null item raises Not Found with the serial
      // number formatted into the message, before any response is built.
      DataContext.OpenEventServer(serialNumber, serverItem => {
                                                                if (serverItem == null)
                                                                  throw ErrorHelper.NotFound(Request, HttpResponses.ServerEventNotFound.FormatInvariant(serialNumber));
                                                                serverEvent = serverItem;
                                                                response = new ServerEventDataResponse();
                                                                // The as cast yields null instead of throwing when
                                                                // the event instance is not an EventInstanceWrapper,
                                                                // so the response can carry a null event while the
                                                                // name and description below are still filled.
                                                                response.EventInstance = serverEvent.EventInstance as EventInstanceWrapper;
                                                                response.SerialNumber = serverEvent.SerialNumber;
                                                                // Activity fields are set only when a destination
                                                                // exists; otherwise they keep their default values
                                                                // in the response.
                                                                if (serverEvent.ActivityInstanceDestination != null)
                                                                {
                                                                  response.ActivityInstanceID = serverEvent.ActivityInstanceDestination.ActInstID;
                                                                  response.ActivityInstanceDestinationID = serverEvent.ActivityInstanceDestination.ID;
                                                                  response.ActivityName = serverEvent.ActivityInstanceDestination.DisplayName;

                                                                }
                                                                // Event name and description are copied only when an
                                                                // event instance exists.
                                                                if (serverEvent.EventInstance != null)
                                                                {
                                                                  response.EventName = serverEvent.EventInstance.Name;
                                                                  response.EventDescription = serverEvent.EventInstance.Description;
                                                                }
                                                                // Reads of the process instance are guarded so that
                                                                // specific client errors raised while touching it
                                                                // are reported as Not Found rather than as general
                                                                // failures.
                                                                if (serverEvent.ProcessInstance != null)
                                                                {
                                                                  try
                                                                  {
                                                                    response.WorkflowInstanceFolio = serverEvent.ProcessInstance.Folio;
                                                                    response.WorkflowInstanceID = serverEvent.ProcessInstance.ID;
                                                                    response.WorkflowName = serverEvent.ProcessInstance.FullName;
                                                                    response.WorkflowDisplayName = serverEvent.ProcessInstance.Name;
                                                                    response.WorkflowCategory = serverEvent.ProcessInstance.Folder;
                                                                    response.ViewFlowURL = serverEvent.ProcessInstance.ViewFlow;
                                                                    // The null-conditional chain yields null when
                                                                    // DataFields is null, and null > 0 is false, so a
                                                                    // null or empty collection leaves the JSON field
                                                                    // unset; for example, a Count of 0 skips the
                                                                    // mapping.
                                                                    if (serverEvent.ProcessInstance?.DataFields?.Count > 0)
                                                                    {
                                                                      response.WorkfowInstanceDataFieldsJson = Mapper.Map<IDataFields, List<DataField>>(serverEvent.ProcessInstance.DataFields)?.ToJson();
                                                                    }
                                                                    // The same XML fields are mapped twice: once into
                                                                    // user-defined XML field models, and once into item
                                                                    // references that are serialized to JSON using the
                                                                    // data context.
                                                                    if (serverEvent.ProcessInstance?.XmlFields?.Count > 0)
                                                                    {
                                                                      response.WorkflowInstanceXmlFields = Mapper.Map<IXmlFields, List<UserDefinedXmlField>>(serverEvent.ProcessInstance.XmlFields);
                                                                      response.ItemReferencesJson = Mapper.Map<IXmlFields, List<ItemReference>>(serverEvent.ProcessInstance.XmlFields)?.ToJson(DataContext);
                                                                    }

                                                                  }
                                                                  catch (ClientException e) when (e.Message.TrimStart().StartsWith("28023") || e.Message.TrimStart().StartsWith("28022") || e.Message.TrimStart().StartsWith("26023"))
                                                                  {
                                                                    // Only a client exception whose message, after
                                                                    // leading whitespace is trimmed, starts with 28023,
                                                                    // 28022 or 26023 reaches this line; any other
                                                                    // exception propagates unchanged.
                                                                    throw ErrorHelper.NotFound(Request, HttpResponses.ServerEventNotFound.FormatInvariant(serialNumber));
                                                                  }
                                                                }
                                                              });
      // Holds whatever the callback built, or null if it was never invoked.
      return response;
    }


    ///<summary>
    /// Send a finish response to an async server task awaiting a response
    ///</summary>
    ///<param name="serialNumber" example="kd9pgZG7bkqRyuJwaH7TJg">An async Server Event serial number.</param>
    [Route("{serialNumber}/finish", Name = "PostServerEvent")]
    [MethodGroup("ServerEvents")]
    [SwaggerResponse(HttpStatusCode.NoContent, "Send a finish response to an async server task awaiting a response")]
    [SwaggerResponse(HttpStatusCode.BadRequest, "Returns information about the error that occurred.", typeof(HttpError))]
    [SwaggerResponse(HttpStatusCode.NotFound, "Returns information about the error that occurred.", typeof(HttpError))]
    [MetadataAttribute("Finish Server Event", "Send a finish response to an async server task awaiting a response")]
    public void Post([SerialNumberRequired] string serialNumber, [FromBody] UpdateFieldsRequest userDefinedFields)
    {
      // As in Get, all work runs inside the callback, and a missing server item is reported as Not
      // Found.
      DataContext.OpenEventServer(serialNumber, serverItem => {
                                                                if (serverItem == null)

                                                                  throw ErrorHelper.NotFound(Request, HttpResponses.ServerEventNotFound.FormatInvariant(serialNumber));
                                                                // The process instance is mapped to a workflow
                                                                // definition so that its data field schema can be
                                                                // compared with the fields in the request body.
                                                                var workflowDefinition = AutoMapper.Mapper.Map<IProcessInstance, WorkflowDefinition>(serverItem.ProcessInstance);
                                                                // Validation runs only when a request body was
                                                                // supplied; a null body skips the check and goes
                                                                // straight to the update and Finish.
                                                                if (userDefinedFields != null && !DataFieldsExtensions.IsSchemaValid(userDefinedFields.DataFields, workflowDefinition.DataFields, out string schemaViolation))
                                                                {
                                                                  // The violation text is appended directly to the
                                                                  // mismatch message, and throwing here stops the
                                                                  // callback before any field is written or the event
                                                                  // is finished.
                                                                  throw ErrorHelper.BadRequest(Request, HttpResponses.DataFieldsSchemaMismatch + schemaViolation);
                                                                }
                                                                // The fields are written before Finish is called;
                                                                // the null-conditionals skip the update when the
                                                                // process instance is null, and a null request body
                                                                // is passed through to UpdateFields as-is.
                                                                serverItem?.ProcessInstance?.UpdateFields(userDefinedFields);
                                                                // Finish sends the finish response to the server
                                                                // task that is waiting for it; the action returns no
                                                                // content on success.
                                                                serverItem.Finish();
                                                              });
    }

    #endregion
  }
}
