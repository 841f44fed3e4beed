/*
 * Exposes HTTP endpoints under "tasks" that list worklist items, return one item by serial number,
 * and run actions on it: redirect, sleep, release, wake, assign or a named custom action. Every
 * endpoint goes through the data context. It passes a callback to AccessWorklist or
 * AccessWorklistItem and does its work inside that callback, so any result is captured in a local
 * declared outside it. AutoMapper converts IWorklistItem to Task, Task to TaskAction (the actions
 * on offer), and lists of Task to TaskLite. Errors are thrown as exceptions built by ErrorHelper,
 * each carrying an HTTP status and a message from HttpResponses.
 */
using AutoMapper;
using Autofac.Integration.WebApi;
using Microsoft.Ajax.Utilities;
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Common.Models;
using SourceCode.Web.Api.Common.Pipeline;
using SourceCode.Web.Api.Workflow.Discovery;
using SourceCode.Web.Api.Workflow.Extensions;
using SourceCode.Web.Api.Workflow.Handlers;
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Web.Api.Workflow.Models;
using SourceCode.Web.Api.Workflow.Models.Profiles;
using SourceCode.Web.Api.Workflow.Resources;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using TRex.Metadata;
using WorklistCriteria = SourceCode.Workflow.Client.WorklistCriteria;
using WCField = SourceCode.Workflow.Client.WCField;
using WCCompare = SourceCode.Workflow.Client.WCCompare;
using WorklistStatus = SourceCode.Workflow.Client.WorklistStatus;
using WCWorklistItemOwner = SourceCode.Workflow.Client.WCWorklistItemOwner;
using WCSortOrder = SourceCode.Workflow.Client.WCSortOrder;

namespace SourceCode.Web.Api.Workflow.Controllers
{
  [ApiExceptionFilter]
  [RoutePrefix("tasks")]
  public class TasksController : WorkflowApiController
  {
    /// <summary>
    /// Every worklist call in this controller goes through the data context passed in here.
    /// </summary>
    public TasksController(DataContext.IWorkflowDataContext dataContext) : base(dataContext) { }

    /// <summary>
    /// With no argument, a new WorkflowDataContext is created and passed to the base controller.
    /// </summary>
    public TasksController() : base(new SourceCode.Web.Api.Workflow.DataContext.WorkflowDataContext())
    { }

    #region Tasks

    /// <summary>
    /// Lists tasks filtered by state, which defaults to All. Each branch fills the tasks list from
    /// inside the data context callback, and the list is then mapped to the lighter TaskLite shape
    /// for the response. An unmatched state value ends in a 400 response.
    /// </summary>
    [Route(Name = "GetTasks")]
    [MethodGroup("Tasks")]
    [SwaggerResponse(HttpStatusCode.OK, "Returns a list of tasks.", typeof(TasksResponse))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "Returns information about the error that occurred.", typeof(HttpError))]
    [SwaggerResponse(HttpStatusCode.NotFound, "Returns information about the error that occurred.", typeof(HttpError))]
    [System.Web.Mvc.ValidateInput(true)]
    [TRex.Metadata.Metadata(Visibility = VisibilityType.Public, FriendlyName = "Get Tasks")]
    public TasksResponse Get([EnumMatch] TaskState state = TaskState.All)
    {
      var response = new TasksResponse();
      List<Models.Task> tasks = new List<Models.Task>();
      // Criteria shared by the All branch: the worklist platform constant plus NoData.
      WorklistCriteria wlCriteria = new WorklistCriteria();
      wlCriteria.Platform = ApiConstants.WorklistPlatform;
      wlCriteria.NoData = true;
      switch (state)
      {
        case TaskState.All:
          // The two owner filters are joined with Or, so the result holds items owned by the
          // current user as well as items owned by others. The Or joins give the union; an And
          // join would give the overlap of the two owner values.
          wlCriteria.AddFilterField(SourceCode.Workflow.Client.WCLogical.Or, WCField.WorklistItemOwner, "Me", WCCompare.Equal, WCWorklistItemOwner.Me);
          wlCriteria.AddFilterField(SourceCode.Workflow.Client.WCLogical.Or, WCField.WorklistItemOwner, "Other", WCCompare.Equal, WCWorklistItemOwner.Other);
          // Cannot Filter by Status or Sort
          DataContext.AccessWorklist(wlCriteria, (IWorklist worklist) =>
          {
            // The assignment replaces the empty list from above with the mapped list built inside
            // the callback.
            tasks = worklist.Cast<IWorklistItem>().Select(worklistItem => Mapper.Map<IWorklistItem, Models.Task>(worklistItem)).ToList();
          });
          break;
        case TaskState.AllocatedAndShared:
            // This branch starts from new criteria, so the Platform value set earlier is not
            // carried over and only NoData is set again.
            wlCriteria = new WorklistCriteria();
            wlCriteria.NoData = true;
          // Sorts by AppStatusOrder, highest first, and drops items whose status is Sleep before
          // the same Me/Other owner filters are added.
          wlCriteria.AddSortField(WCField.AppStatusOrder, WCSortOrder.Descending);
          wlCriteria.AddFilterField(WCField.WorkflowAppStatus, WCCompare.NotEqual, WorklistStatus.Sleep);
          wlCriteria.AddFilterField(SourceCode.Workflow.Client.WCLogical.Or, WCField.WorklistItemOwner, "Me", WCCompare.Equal, WCWorklistItemOwner.Me);
          wlCriteria.AddFilterField(SourceCode.Workflow.Client.WCLogical.Or, WCField.WorklistItemOwner, "Other", WCCompare.Equal, WCWorklistItemOwner.Other);
          DataContext.AccessWorklist(wlCriteria, (IWorklist worklist) =>
          {
            tasks = worklist.Cast<IWorklistItem>().Select(worklistItem => Mapper.Map<IWorklistItem, Models.Task>(worklistItem)).ToList();
          });
          break;
        case TaskState.Allocated:
          // Uses the overload without criteria and filters in memory, keeping only Open or
          // Allocated items. A null worklist leaves the list empty, so the response then holds no
          // tasks.
          DataContext.AccessWorklist((IWorklist worklist) =>
          {
            if (worklist != null)
            {
              tasks.AddRange(worklist
                  .Cast<IWorklistItem>()
                  .Where(wli => (wli.Status == SourceCode.Workflow.Client.WorklistStatus.Open || wli.Status == SourceCode.Workflow.Client.WorklistStatus.Allocated))
                  .Select(wli => Mapper.Map<IWorklistItem, Models.Task>(wli)));
            }
          });
          break;
        case TaskState.Sleeping:
          // Same in-memory approach as the Allocated branch, but keeps only items with Sleep
          // status.
          DataContext.AccessWorklist((IWorklist worklist) =>
          {
            if (worklist != null)
            {
              tasks.AddRange(worklist
                  .Cast<IWorklistItem>()
                  .Where(wli => wli.Status == WorklistStatus.Sleep)
                  .Select(wli => Mapper.Map<IWorklistItem, Models.Task>(wli)));
            }
          });
          break;
        default:
          // Reached only for a state value outside the handled cases. The message is formatted
          // with the state's name and the parameter name.
          throw ErrorHelper.BadRequest(Request, HttpResponses.TypeParameterOutOfRangeException.FormatInvariant(state.ToString(), nameof(state)));
      }

      if (tasks != null)
      {
        // Converts the full Task models to the TaskLite list returned to the caller.
        response.Tasks = Mapper.Map<List<Models.Task>, List<TaskLite>>(tasks);
      }

      return response;
    }

    /// <summary>
    /// Returns one task by serial number. If the callback never assigns it, or the mapping yields
    /// null, the request ends in a 404 response.
    /// </summary>
    [Route("{serialNumber}", Name = "GetTask")]
    [MethodGroup("Tasks")]
    [SwaggerResponse(HttpStatusCode.OK, "Returns a task.", typeof(Task))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "Returns information about the error that occurred.", typeof(HttpError))]
    [SwaggerResponse(HttpStatusCode.NotFound, "Returns information about the error that occurred.", typeof(HttpError))]
    [TRex.Metadata.Metadata(Visibility = VisibilityType.Public, FriendlyName = "Get Task")]
    public Task GetTask([SerialNumberRequired]string serialNumber)
    {
      Task task = null;

      DataContext.AccessWorklistItem(serialNumber, worklistItem =>
      {
        task = Mapper.Map<IWorklistItem, Task>(worklistItem);
      });

      if (task == null)
      {
        throw ErrorHelper.NotFound(Request, HttpResponses.TaskNotFound);
      }

      // These JSON fields are filled after mapping, and only once the task is known to exist. Item
      // references need the data context to serialise, unlike the two data field collections.
      task.WorkfowInstanceDataFieldsJson = task.WorkflowInstanceDataFields.ToJson();
      task.ActivityDataFieldsJson = task.ActivityDataFields.ToJson();
      task.ItemReferencesJson = task.ItemReferences.ToJson(DataContext);

      return task;
    }

    [Route("{serialNumber}/actions", Name = "GetTaskActions")]
    [MethodGroup("Tasks")]
    [SwaggerResponse(HttpStatusCode.OK, "Gets a list of Actions for the serial number specified.", typeof(TaskActionsResponse))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "Returns information about the error that occurred.", typeof(HttpError))]
    [SwaggerResponse(HttpStatusCode.NotFound, "Returns information about the error that occurred.", typeof(HttpError))]
    [TRex.Metadata.Metadata(Visibility = VisibilityType.Public, FriendlyName = "Get Task Actions")]
    public TaskActionsResponse GetTaskActions([SerialNumberRequired]string serialNumber)
    {
      // Reuses GetTask, so a missing task already ends there in a 404 response before the mapping
      // below runs.
      Task task = GetTask(serialNumber);

      if (task == null)
      {
        throw ErrorHelper.NotFound(Request, HttpResponses.TaskNotFound);
      }

      // Mapping a Task to a TaskAction gives the actions offered for it. A null result is reported
      // as 404 with the no-action message rather than as an empty list.
      TaskAction taskAction = Mapper.Map<Task, TaskAction>(task);

      if (taskAction == null)
      {
        throw ErrorHelper.NotFound(Request, HttpResponses.TaskNoActionToPerform);
      }

      return new TaskActionsResponse(task, taskAction);
    }

    [Route("{serialNumber}/actions/redirect", Name = "RedirectTask")]
    [MethodGroup("Tasks")]
    [SwaggerResponse(HttpStatusCode.NoContent, "Redirects a task to the specified user and optionally updates workflow data and xml fields. No response is returned.")]
    [SwaggerResponse(HttpStatusCode.BadRequest, "Returns information about the error that occurred.", typeof(HttpError))]
    [SwaggerResponse(HttpStatusCode.NotFound, "Returns information about the error that occurred.", typeof(HttpError))]
    [TRex.Metadata.Metadata(Visibility = VisibilityType.Public, FriendlyName = "Redirect Task")]
    public void PostRedirectAction([SerialNumberRequired]string serialNumber, UserDefinedRedirect redirectData)
    {
      // A missing body is reported as a required-field error on redirectData.RedirectTo.
      if (redirectData == null)
      {
        throw ErrorHelper.FieldRequired(ActionContext, $"redirectData.RedirectTo", "RedirectTo");
      }

      DataContext.AccessWorklistItem(serialNumber, item =>
      {
        if (item == null)
        {
          throw ErrorHelper.NotFound(Request, HttpResponses.TaskNotFound);
        }

        // An item that is allocated to a user is released before Redirect is called. An item with
        // no allocated user goes straight to Redirect.
        if (!string.IsNullOrWhiteSpace(item.AllocatedUser))
        {
          item.Release();
        }

        item.Redirect(redirectData.RedirectTo);
      });
    }

    [Route("{serialNumber}/actions/sleep", Name = "SleepTask")]
    [MethodGroup("Tasks")]
    [SwaggerResponse(HttpStatusCode.NoContent, "Sleeps a task for either the specified duration or until the specified date. No response is returned.")]
    [SwaggerResponse(HttpStatusCode.BadRequest, "Returns information about the error that occurred.", typeof(HttpError))]
    [SwaggerResponse(HttpStatusCode.NotFound, "Returns information about the error that occurred.", typeof(HttpError))]
    [TRex.Metadata.Metadata(Visibility = VisibilityType.Public, FriendlyName = "Sleep Task")]
    public void PostSleepAction([SerialNumberRequired]string serialNumber, UserDefinedSleep sleepData)
    {
      // Exactly one of SleepFor and SleepUntil must be given. Leaving both out and supplying both
      // each end in a 400 response, with a different message for each case.
      if (sleepData == null || (sleepData.SleepFor == null && sleepData.SleepUntil == null))
      {
        throw ErrorHelper.BadRequest(Request, HttpResponses.SleepTaskDurationParameterNotFoundException);
      }

      if (sleepData.SleepFor != null)
      {
        if (sleepData.SleepUntil != null)
        {
          throw ErrorHelper.BadRequest(Request, HttpResponses.SleepTaskMultipleDurationParametersException);
        }
      }

      DataContext.AccessWorklistItem(serialNumber, item =>
      {
        if (item != null)
        {
          Api.Common.Logging.DevLog.Debug("Worklist item is not null.");
          if (sleepData.SleepFor == null)
          {
            if (sleepData.SleepUntil != null)
            {
              // Turns the target time into seconds from the local current time, cut to a whole
              // number. For example, a SleepUntil 90.7 seconds after now gives a duration of 90.
              var duration = (int)(sleepData.SleepUntil.Value - DateTime.Now).TotalSeconds;
              item.Sleep(true, duration);
            }
            
          }
          else
          {
            // SleepFor is passed to Sleep unchanged as the duration.
            item.Sleep(true, sleepData.SleepFor.Value);
          }
        }
        else
        {
          Api.Common.Logging.DevLog.Debug("Worklist item is null.");
          throw ErrorHelper.NotFound(Request, HttpResponses.TaskNotFound);
        }
      });
    }

    [Route("{serialNumber}/actions/release", Name = "ReleaseTask")]
    [MethodGroup("Tasks")]
    [SwaggerResponse(HttpStatusCode.NoContent, "Releases a task. No response is returned.")]
    [SwaggerResponse(HttpStatusCode.BadRequest, "Returns information about the error that occurred.", typeof(HttpError))]
    [SwaggerResponse(HttpStatusCode.NotFound, "The specified Task was not found.")]
    [TRex.Metadata.Metadata(Visibility = VisibilityType.Public, FriendlyName = "Release Task")]
    public void PostReleaseAction([SerialNumberRequired]string serialNumber)
    {
      // Releases an allocated task. A missing task gives 404 with the serial number in the
      // message.
      DataContext.AccessWorklistItem(serialNumber, task =>
      {
        if (task == null)
        {
          throw ErrorHelper.NotFound(Request, HttpResponses.TaskNotFound.FormatInvariant(serialNumber));
        }

        // Available and Completed items are not released. For those, the exception carries status
        // 200 and the TaskNotAllocated message, so the caller gets a 200 reply with an explanation
        // instead of 204 No Content.
        if (task.Status != WorklistStatus.Available && task.Status != WorklistStatus.Completed)
        {
          task.Release();
        }
        else
        {
          throw ErrorHelper.HttpResponseException(Request, HttpStatusCode.OK, HttpResponses.TaskNotAllocated.FormatInvariant(serialNumber));
        }
      });
    }

    [Route("{serialNumber}/actions/wake", Name = "WakeTask")]
    [MethodGroup("Tasks")]
    [SwaggerResponse(HttpStatusCode.NoContent, "Wakes up a task. No response is returned.")]
    [SwaggerResponse(HttpStatusCode.OK, "Task was already awake.", typeof(HttpError))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "Returns information about the error that occurred.", typeof(HttpError))]
    [SwaggerResponse(HttpStatusCode.NotFound, "The specified Task was not found.")]
    [TRex.Metadata.Metadata(Visibility = VisibilityType.Public, FriendlyName = "Wake Task")]
    public void PostWakeAction([SerialNumberRequired]string serialNumber)
    {
      // Wakes a sleeping task by calling Sleep(false). A task that is not asleep gets a 200 reply
      // with the TaskAlreadyAwake message instead of 204.
      DataContext.AccessWorklistItem(serialNumber, task =>
      {
        if (task == null)
        {
          throw ErrorHelper.NotFound(Request, HttpResponses.TaskNotFound);
        }

        if (task.Status != WorklistStatus.Sleep)
        {
          throw ErrorHelper.HttpResponseException(Request, HttpStatusCode.OK, HttpResponses.TaskAlreadyAwake.FormatInvariant(serialNumber));
        }

        if (task.Status == WorklistStatus.Sleep)
        {
          try
          {
            // A failure from the workflow client is written to the trace log and returned as 400
            // TaskCannotBeAwoken, so the underlying exception text stays out of the response.
            task.Sleep(false);
          }
          catch (Exception e)
          {
            Trace.TraceError(e.ToString());
            throw ErrorHelper.BadRequest(Request, HttpResponses.TaskCannotBeAwoken);
          }
        }
      });
    }

    [Route("{serialNumber}/actions/assign", Name = "AssignTask")]
    [MethodGroup("Tasks")]
    [SwaggerResponse(HttpStatusCode.NoContent, "Assigns a task. No response is returned.")]
    [SwaggerResponse(HttpStatusCode.OK, "Task was already assigned.", typeof(HttpError))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "Returns information about the error that occurred.", typeof(HttpError))]
    [SwaggerResponse(HttpStatusCode.NotFound, "Returns information about the error that occurred.", typeof(HttpError))]
    [TRex.Metadata.Metadata(Visibility = VisibilityType.Public, FriendlyName = "Assign Task")]
    public void PostAssignAction([SerialNumberRequired]string serialNumber)
    {
      // Assigns the task by calling Open(true). Items already Open or Allocated end in the
      // NoActionTaken response, so only other statuses reach the Open call.
      DataContext.AccessWorklistItem(serialNumber, task =>
      {
        if (task == null)
        {
          throw ErrorHelper.NotFound(Request, HttpResponses.TaskNotFound);
        }

        if (task.Status == WorklistStatus.Open || task.Status == WorklistStatus.Allocated)
        {
          throw ErrorHelper.NoActionTaken(Request, HttpResponses.TaskAlreadyAssigned.FormatInvariant(serialNumber));
        }

        if (task.Status != WorklistStatus.Open && task.Status != WorklistStatus.Allocated)
        {
          try
          {
            // A failure here is logged through DevLog and returned as 400 with the serial number
            // in the message.
            task.Open(true);
          }
          catch (Exception e)
          {
            DevLog.Error(e);
            throw ErrorHelper.BadRequest(Request, HttpResponses.TaskAssignException.FormatInvariant(serialNumber));
          }
        }
      });
    }

    /// <summary>
    /// Runs a named workflow action on a task, optionally updating process data fields first. The
    /// checks run in order: non-empty name, item found, action mapping, not a system action, not
    /// asleep, action found, batchable or Open, data fields schema. Only after all of them pass are
    /// fields written and the action executed.
    /// </summary>
    [Route("{serialNumber}/actions/{customAction}", Name = "TaskCustomAction")]
    [MethodGroup("Tasks")]
    [SwaggerResponse(HttpStatusCode.NoContent, "Custom Action Taken.")]
    [SwaggerResponse(HttpStatusCode.NotFound, "Returns information about the error that occurred.", typeof(HttpError))]
    [SwaggerResponse(HttpStatusCode.BadRequest, "Returns information about the error that occurred.", typeof(HttpError))]
    [TRex.Metadata.Metadata(Visibility = VisibilityType.Public, FriendlyName = "Perform Custom Action")]
    public void TaskCustomAction([SerialNumberRequired]string serialNumber, string customAction, [FromBody]UpdateFieldsRequest userDefinedFields)
    {
      // A blank action name is rejected before the worklist is touched.
      if (string.IsNullOrWhiteSpace(customAction))
      {
        throw ErrorHelper.BadRequest(Request, HttpResponses.TaskNoActionToPerform);
      }

      DataContext.AccessWorklistItem(serialNumber, worklistItem =>
      {
        if (worklistItem == null)
        {
          throw ErrorHelper.NotFound(Request, HttpResponses.TaskNotFound);
        }

        // The item is mapped to a Task and then to its TaskAction set. A null TaskAction here is
        // treated as a server error (500), unlike the 404 returned by GetTaskActions.
        var task = Mapper.Map<IWorklistItem, Task>(worklistItem);
        var availableActions = Mapper.Map<Task, TaskAction>(task);
        if (availableActions == null)
        {
          throw ErrorHelper.HttpResponseException(Request, HttpStatusCode.InternalServerError, HttpResponses.GenericFailureException);
        }

        // If the name matches, ignoring case, one of the system actions for the current status,
        // the request is refused with 404. Those system names therefore cannot be run through this
        // route.
        if (!string.IsNullOrWhiteSpace(TaskAction.GetAvailableSystemActions(task.Status).FirstOrDefault(t => t.Equals(customAction, StringComparison.InvariantCultureIgnoreCase))))
        {
          throw ErrorHelper.NotFound(Request, HttpResponses.TaskActionNotSupported);
        }

        // cannot take action if the task is asleep
        ValidateCanTakeActionsOnSleep(worklistItem);

        // An item with no actions at all is reported as 500. A name that simply is not among the
        // item's actions is reported as 404 below.
        var actions = worklistItem.Actions;
        if (actions == null || actions.Count == 0)
        {
          throw ErrorHelper.HttpResponseException(Request, HttpStatusCode.InternalServerError, HttpResponses.TaskActionNotSupported);
        }

        // Action names are compared ignoring case with the invariant culture, and the first match
        // wins when names differ only by case.
        var action = actions.Cast<IAction>().FirstOrDefault(a => a.Name.Equals(customAction, StringComparison.InvariantCultureIgnoreCase));
        if (action == null)
        {
          throw ErrorHelper.NotFound(Request, HttpResponses.TaskActionNotSupported);
        }
        // A non-batchable action can run only when the item's status is Open.
        if (!action.Batchable && task.Status != WorklistStatus.Open)
        {
          throw ErrorHelper.BadRequest(Request, HttpResponses.TaskNotBatchableNotAllocatedToUSer);
        }

        // Be proactive and also performs some validation on user defined xml fields sent in...
        var workflowProcess = Mapper.Map<IProcessInstance, WorkflowDefinition>(worklistItem.ProcessInstance);
        // The incoming data fields are checked against the data fields of the process definition
        // mapped from the item's process instance. The mismatch detail is appended to the 400
        // message. With no request body this check is skipped.
        if (userDefinedFields != null && !userDefinedFields.DataFields.IsSchemaValid(workflowProcess.DataFields, out string outSchemaMatchMessage))
        {
          throw ErrorHelper.BadRequest(Request, HttpResponses.DataFieldsSchemaMismatch + outSchemaMatchMessage);
        }

        if (worklistItem != null)
        {
          // Fields are written to the process instance before Execute, so the action runs with the
          // updated values.
          Models.Profiles.Common.UpdateFields(worklistItem.ProcessInstance, userDefinedFields);
        }

        action.Execute();
      });
    }

    /// <summary>
    /// Throws 500 with TaskCannotActionAsleep when the item is asleep. A null item passes the check
    /// without error.
    /// </summary>
    private void ValidateCanTakeActionsOnSleep(IWorklistItem task)
    {
      if (task != null && task.Status == WorklistStatus.Sleep)
      {
        throw ErrorHelper.HttpResponseException(Request, HttpStatusCode.InternalServerError, HttpResponses.TaskCannotActionAsleep);
      }
    }
    #endregion
  }
}
