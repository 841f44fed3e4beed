/*
 * Serves worklist tasks: GET by identifier, GET a list shaped by OData options, and PUT to act on
 * a task from JSON or multipart content with attachments; POST and DELETE always answer 405. Read
 * paths translate each workflow task into a Task DTO and then enrich it through the Populate
 * helpers. Those helpers resolve user references through GetUserByFqn, which keeps a
 * per-controller-instance cache of users. Dependencies are Lazy, so a request builds only the
 * services it touches. Comments and attachments are added only for requests of API version 1.1 or
 * later.
 */
namespace SourceCode.Services.WebApi.Controllers.V1_0
{
  using System;
  using System.Collections.Generic;
  using System.Configuration;
  using System.Linq;
  using System.Linq.Expressions;
  using System.Net;
  using System.Net.Http;
  using System.Net.Http.Headers;
  using System.Web;
  using System.Web.Http;
  using System.Web.Http.Description;
  using System.Web.Http.OData.Builder;
  using System.Web.Http.OData.Query;
  using AutoMapper;
  using Elmah;
  using SourceCode.Client;
  using SourceCode.Client.AssignedTo;
  using SourceCode.Client.Exceptions;
  using SourceCode.Client.Identities;
  using SourceCode.Client.Participants;
  using SourceCode.Client.Workflow;
  using SourceCode.Forms.Management;
  using SourceCode.Services.WebApi.Attributes;
  using SourceCode.Services.WebApi.Controllers.Version;
  using SourceCode.Services.WebApi.Models;
  using SourceCode.Workflow.Client;

  /// <summary>
  ///   This controller exposes the CALRELIO server's <see cref="WorklistItem" /> objects.
  /// </summary>
  [K2WebApiAuthenticationFilter]
  public partial class WorklistItemController : ApiController
  {
    /// <summary>
    /// Captured at the start of Put, because the continuations that follow may run on a thread
    /// where HttpContext.Current is not set.
    /// </summary>
    private HttpContext _state;
    private readonly ITranslatorService _translator;
    /// <summary>
    /// Each Lazy dependency is created on its first .Value access, so a Get that never reaches
    /// identities or comments never builds those services.
    /// </summary>
    private readonly Lazy<IWorkflowContext> _workflowContext;
    private readonly Lazy<IIdentityContext> _identityContext;
    private readonly Lazy<IAssignedToRepository> _assignedToRepository;
    private readonly Lazy<IParticipantsRepository> _participantRepo;
    private readonly Lazy<IErrorFinder> _errorFinder;
    private readonly Lazy<Connection> _connection;
    private readonly Lazy<IVersionStore> _versionStore;
    /// <summary>
    /// Cache from FQN to resolved User, created on first lookup and living only as long as this
    /// controller instance; it also stores lookups that found no identity.
    /// </summary>
    private Dictionary<string, User> _users;

    /// <summary>
    /// Creates a new <see cref="WorklistItemController"/>.
    /// </summary>
    /// <param name="translator">The service used to translate SourceCode.Client objects into Dto objects.</param>
    /// <param name="workflowContext">The CALRELIO workflow context used for communicating with CALRELIO.</param>
    /// <param name="identityContext">The CALRELIO identity context used to retrieve information about users.</param>
    /// <param name="assignedToRepository">The CALRELIO assigned to context used to retrieve details about task allocations.</param>
    /// <param name="participantRepo">The repository used to retrieve the participants of a process instance.</param>
    /// <param name="errorFinder">Used to get more detailed error messages.</param>
    /// <param name="connection">The workflow management connection used for calls that are not avaiable in the client API.</param>
    /// <param name="versionStore">Used to store the version of the current web api call.</param>
    public WorklistItemController(ITranslatorService translator, Lazy<IWorkflowContext> workflowContext, Lazy<IIdentityContext> identityContext, Lazy<IAssignedToRepository> assignedToRepository, Lazy<IParticipantsRepository> participantRepo, Lazy<IErrorFinder> errorFinder, Lazy<Connection> connection, Lazy<IVersionStore> versionStore)
    {
      _translator = translator;
      _workflowContext = workflowContext;
      _identityContext = identityContext;
      _assignedToRepository = assignedToRepository;
      _participantRepo = participantRepo;
      _errorFinder = errorFinder;
      _connection = connection;
      _versionStore = versionStore;
    }

    /// <summary>
    ///   Fetches a <see cref="Task" /> by its external identifier. Note that an external identifier does not mean that the
    ///   instance can be seen outside of the server.
    /// </summary>
    /// <param name="id">The external identifier of the worklist item, e.g. 34-1234.</param>
    /// <returns>The <see cref="Task" /> that was identified by the id.</returns>
    public Task Get(string id)
    {
      // The match on Identifier is exact; with no match, FirstOrDefault gives null, which becomes
      // a 404 with the "Worklist Item not Found" reason.
      var k2Task = _workflowContext.Value.Tasks.Where(x => x.Identifier == id).FirstOrDefault();

      if (k2Task == null)
      {
        throw new HttpResponseException(new HttpResponseMessage { StatusCode = HttpStatusCode.NotFound, ReasonPhrase = "Worklist Item not Found" });
      }

      var task = _translator.Translate<IWorkflowTask, Task>(k2Task);
      // Unlike the list path, a single task is always fully enriched: participants and assigned-to
      // (unless disabled in config), plus comments and attachments, with no $expand needed.
      PopulateUserInformation(task);
      return task;
    }

    /// <summary>
    ///   Returns a list of worklist items filtered to the user that is currently executing the code.
    /// </summary>
    /// <param name="queryOptions">An <see cref="ODataQueryOptions{Task}" /> object</param>
    /// <returns>A queryable list of dtos from the response.</returns>
    public IEnumerable<Task> Get(ODataQueryOptions<Task> queryOptions = null)
    {
      // The builder turns the OData options into an expression, which the Tasks provider executes.
      // ToList materialises the results once, so the per-item steps below do not query again.
      var eb = new WorklistExpressionBuilder();
      var worklistExpression = eb.CreateQuery(queryOptions);
      var k2WorkList = _workflowContext.Value.Tasks.Provider.Execute<IQueryable<IWorkflowTask>>(worklistExpression).ToList();

      var tasks = new List<Task>();
      foreach (var k2task in k2WorkList)
      {
        var task = _translator.Translate<IWorkflowTask, Task>(k2task);
        // ProcessDataFields must be expanded here, per item, because it needs the source
        // IWorkflowTask's process instance, which the DTO list handled in bulk no longer has.
        ApplyODataOptions(k2task, task, queryOptions);
        task.FormUrl = Utilities.GetFormUrl(k2task);
        tasks.Add(task);
      }

      // Skipping the bulk steps on an empty list avoids repository calls with empty id or criteria
      // lists.
      if (tasks.Any())
      {
        ApplyODataOptionsInBulk(tasks, queryOptions);
        PopulateUserInformation(tasks);
      }

      // Without query options the enriched list is returned in provider order, with no filter or
      // ordering.
      if (queryOptions == null)
      {
        return tasks;
      }

      // $filter and $orderby run in memory over the enriched DTOs, so they can test fields that
      // were filled in above.
      var filteredTasks = tasks.AsQueryable();

      if (queryOptions.Filter != null)
      {
        // Filter.ApplyTo returns a non-generic IQueryable, hence the cast back to
        // IQueryable<Task>.
        filteredTasks = queryOptions.Filter.ApplyTo(filteredTasks, new ODataQuerySettings()) as IQueryable<Task>;
      }

      if (queryOptions.OrderBy != null)
      {
        filteredTasks = queryOptions.OrderBy.ApplyTo(filteredTasks);
      }

      return filteredTasks;
    }

    /// <summary>
    ///   Sets the outcome of an associated with a process and performs an Approve or Deny action (if available on the
    ///   <see cref="Task" />).
    ///   Please note:  By default, the Reassign Action will use Reassign (instead of redirect) and the default form for
    ///   ReassignTo2 workflow. 
    ///   However, for ActivityType = PerUser (3), if isRedirect attribute = true, appropriate parameters for redirectTo1 workflow form will be used and redirect will be called instead of reassign.
    ///   Note that SharedWorkItem will always use the default redirectTo1 style workflow form to share/unshare items.
    /// </summary>
    /// <param name="task">The <see cref="Task" /> for which the update is applied.</param>
    [ApiExplorerSettings(IgnoreApi = true)]
    public void Post(Task task)
    {
      // Always rejected; task updates go through Put.
      throw new HttpResponseException(HttpStatusCode.MethodNotAllowed);
    }

    /// <summary>
    ///   Sets the outcome of an associated with a process and performs an Approve or Deny action (if available on the task).
    ///   Please note:  By default, the Reassign Action will use Reassign (instead of redirect) and the default form for
    ///   ReassignTo2 workflow. 
    ///   However, for ActivityType = PerUser (3), if isRedirect attribute = true, appropriate parameters for redirectTo1 workflow form will be used and redirect will be called instead of reassign.
    ///   Note that SharedWorkItem will always use the default redirectTo1 style workflow form to share/unshare items.
    /// </summary>
    /// <param name="request">The request holding the details of the updated task, either as JSON or as multipart content.</param>
    public System.Threading.Tasks.Task<HttpResponseMessage> Put(HttpRequestMessage request)
    {
      // HttpContext.Current is read here on the request thread, before any continuation is
      // scheduled.
      _state = HttpContext.Current;
      // Multipart bodies carry the task JSON, optional form JSON and attachment files as separate
      // parts; any other body is read as a single Task by the configured formatters.
      if (request.Content.IsMimeMultipartContent())
      {
        return request.Content.ReadAsMultipartAsync().ContinueWith(formDataTask =>
        {
          try
          {
            // Reading .Result on a faulted read throws AggregateException, which is not an
            // HttpException, so read failures end up as 500 in the general handler.
            var multipartDataTask = formDataTask.Result;

            // Every part is paired with its Content-Disposition name and a pending string read;
            // the parts' order is kept.
            var dataTasks = multipartDataTask.Contents.Select(x => new { name = x.Headers.ContentDisposition.Name, data = x.ReadAsStringAsync() }).ToList();
            // The parts for which IsFormData is false are the only ones searched below for
            // attachment settings.
            var formActions = multipartDataTask.Contents.Where(x => !x.IsFormData());
            var formData = multipartDataTask.Contents.Where(x => x.IsFormData()).Select(x => new { name = x.Headers.ContentDisposition.Name, fileName = x.Headers.ContentDisposition.FileName, content = x.ReadAsStreamAsync() }).ToList();

            // Attachments are the form-data parts whose name starts with "attachment_"; the file
            // name comes from Content-Disposition, and each stream is awaited synchronously with
            // .Result.
            var attachments = formData.Where(x => x.name.StartsWith("attachment_")).Select(x => new { name = x.name, file = x.fileName, fileContent = x.content.Result }).ToList();
            // Settings parts must start with "attachment_" and end with "_settings". Empty content
            // yields default AttachmentSettings; otherwise the JSON is deserialised and passed
            // through the translator.
            var attachSettings = formActions.Select(x => new { name = x.Headers.ContentDisposition.Name, content = x.ReadAsStringAsync().Result }).Where(x => x.name.StartsWith("attachment_") && x.name.EndsWith("_settings")).Select(x => new { name = x.name, settings = !string.IsNullOrEmpty(Convert.ToString(x.content)) ? _translator.Translate<AttachmentSettings>(JsonHelper.Deserialize<AttachmentSettings>(x.content)) : new AttachmentSettings() });

            // Any part whose name contains "file" anywhere is left out of the JSON parsing below.
            var tasks = dataTasks.Where(x => !x.name.Contains("file")).ToList();

            Task serializedTask = null;
            // Without a part named "content-data-json", the first remaining part is read as the
            // Task and every later one as a Form. For example, parts "task", "form1" and "form2"
            // give one Task carrying two forms. With that named part present, only it is parsed.
            if (!tasks.Any(x => x.name.Equals("content-data-json")))
            {
              foreach (var dataTask in tasks)
              {
                if (serializedTask == null)
                {
                  serializedTask = JsonHelper.Deserialize<Task>(dataTask.data.Result);
                }
                else
                {
                  var form = JsonHelper.Deserialize<Form>(dataTask.data.Result);
                  serializedTask.Forms.Add(form);
                }
              }
            }
            else
            {
              serializedTask = JsonHelper.Deserialize<Task>(tasks.SingleOrDefault(x => x.name.Equals("content-data-json")).data.Result);
            }

            // This is an inner join on exact part names, so an attachment only appears when some
            // settings part has the same name; unmatched attachments and unmatched settings are
            // both dropped.
            serializedTask.Attachments = attachments.Join(attachSettings, x => x.name, y => y.name, (attachment, settings) => new Attachment
            {
              Name = attachment.file,
              SourceFile = attachment.file,
              FileContent = attachment.fileContent,
              Settings = settings.settings,
              FileSize = attachment.fileContent.Length
            }).ToList();

            // PutImpl performs the update and builds the response; its exceptions are caught by
            // the handlers below.
            return PutImpl(request, serializedTask);
          }
          catch (HttpException ex)
          {
            // The HttpException's own code becomes the response status, and the exception is
            // serialised as the body.
            return request.CreateResponse((HttpStatusCode)ex.GetHttpCode(), ex);
          }
          catch (Exception ex)
          {
            // Any other failure, including AggregateException from the .Result reads, becomes 500
            // with the exception as the body.
            return request.CreateResponse(HttpStatusCode.InternalServerError, ex);
          }
        });
      }

      // The non-multipart path mirrors the multipart error handling, but has no attachments or
      // extra forms.
      return request.Content.ReadAsAsync<Task>().ContinueWith(taskTask =>
      {
        try
        {
          var task = taskTask.Result;
          return PutImpl(request, task);
        }
        catch (HttpException ex)
        {
          return request.CreateResponse((HttpStatusCode)ex.GetHttpCode(), ex);
        }
        catch (Exception ex)
        {
          return request.CreateResponse(HttpStatusCode.InternalServerError, ex);
        }
      });
    }

    /// <summary>
    ///   Deletes a worklist item (not implemented)
    /// </summary>
    /// <param name="id">The external identifier of the worklist item, e.g. 34-1234.</param>
    [ApiExplorerSettings(IgnoreApi = true)]
    public void Delete(int id)
    {
      // Always rejected with 405; the id is ignored.
      throw new HttpResponseException(HttpStatusCode.MethodNotAllowed);
    }

    /// <summary>
    /// Full enrichment used by the single-task Get. The list path instead calls the List overload
    /// and leaves the rest to ApplyODataOptionsInBulk.
    /// </summary>
    private void PopulateUserInformation(Task task)
    {
      PopulateTaskDelegateInformation(task);
      PopulateTaskOriginatorInformation(task);
      PopulateTaskRedirectInformation(task);

      // An absent setting converts to false, so participants are populated by default; only a
      // value of "true" turns them off.
      if (!Convert.ToBoolean(ConfigurationManager.AppSettings["overrideWorkflowParticipantsCollectionExpand"]))
      {
        PopulateTaskWithInstructionsWithWorkflowParticipants(task);
      }

      if (!Convert.ToBoolean(ConfigurationManager.AppSettings["overrideAssignedToCollectionExpand"]))
      {
        PopulateTaskWithAssignedToCollection(task);
      }
      PopulateComments(task);
      PopulateAttachments(task);
    }

    private void PopulateComments(Task task)
    {
      // Requests below version 1.1 get no Comments at all, leaving CanComment as the translator
      // set it.
      if (_versionStore.Value.VersionOfRequest(Request).LessThan(1, 1))
      {
        return;
      }

      try
      {
        // A successful fetch replaces any existing Comments and sets CanComment to true. A
        // ClientException is logged through Elmah and only clears CanComment, so the task is still
        // returned.
        var comments = _connection.Value.GetComments(task.ProcessInstanceId);
        task.Comments = new CommentCollection();
        task.CanComment = true;

        foreach (var comment in comments)
        {
          var commentDto = _translator.Translate<IComment, Comment>((IComment)comment);
          // Authors are resolved through the FQN cache, so many comments by one user cost a single
          // identity lookup.
          commentDto.CreatedBy = GetUserByFqn(((IMetaData)comment).FQN).DisplayName;
          task.Comments.Add(commentDto);
        }
      }
      catch (ClientException cex)
      {
        ErrorSignal.FromCurrentContext().Raise(cex);
        task.CanComment = false;
      }
    }

    private void PopulateAttachments(Task task)
    {
      if (_versionStore.Value.VersionOfRequest(Request).LessThan(1, 1))
      {
        return;
      }

      try
      {
        // Reuses the comment pattern: Attachments are replaced on success, and a ClientException
        // is logged and clears CanComment instead of failing the request.
        var attachments = _connection.Value.GetAttachments(task.ProcessInstanceId, false);
        task.Attachments = new AttachmentCollection();
        task.CanComment = true;

        foreach (var attachment in attachments)
        {
          var attachmentDto = _translator.Translate<IAttachment, Attachment>((IAttachment)attachment);
          attachmentDto.CreatedBy = GetUserByFqn(((IMetaData)attachment).FQN).DisplayName;
          // FileUrl is an absolute link built from the "AttachmentFileRoute" route, with the
          // attachment's metadata Id as the id value.
          attachmentDto.FileUrl = Url.Link("AttachmentFileRoute", new
          {
            id = ((IMetaData)attachment).Id
          });
          task.Attachments.Add(attachmentDto);
        }
      }
      catch (ClientException cex)
      {
        ErrorSignal.FromCurrentContext().Raise(cex);
        task.CanComment = false;
      }
    }

    /// <summary>
    /// The list path resolves only delegate, originator and redirect users here; other expansions
    /// depend on $expand.
    /// </summary>
    private void PopulateUserInformation(List<Task> tasks)
    {
      foreach (var task in tasks)
      {
        PopulateTaskDelegateInformation(task);
        PopulateTaskOriginatorInformation(task);
        PopulateTaskRedirectInformation(task);
      }
    }

    /// <summary>
    /// Lookups are memoised per FQN. Ten tasks with the same originator cost one identity query; a
    /// null or empty FQN returns null and is not cached.
    /// </summary>
    private User GetUserByFqn(string fqn)
    {
      if (!string.IsNullOrEmpty(fqn))
      {
        if (_users == null)
        {
          _users = new Dictionary<string, User>();
        }

        if (!_users.ContainsKey(fqn))
        {
          // FirstOrDefault may find no identity. Whatever User.FromApi returns for that case is
          // cached, so a miss is not retried within this controller.
          var apiUser = User.FromApi(_identityContext.Value.Users.Where(x => x.Fqn == fqn).FirstOrDefault());
          _users.Add(fqn, apiUser);
          return apiUser;
        }

        return _users[fqn];
      }

      return null;
    }

    /// <summary>
    /// Swaps the translated user, which may hold little more than its Fqn, for the cached full
    /// user; a null Originator stays null.
    /// </summary>
    private void PopulateTaskOriginatorInformation(Task task)
    {
      if (task.Originator != null)
      {
        task.Originator = GetUserByFqn(task.Originator.Fqn);
      }
    }

    /// <summary>
    /// RedirectTo follows the same rule: resolved when present, left null otherwise.
    /// </summary>
    private void PopulateTaskRedirectInformation(Task task)
    {
      if (task.RedirectTo != null)
      {
        task.RedirectTo = GetUserByFqn(task.RedirectTo.Fqn);
      }
    }

    private void PopulateTaskDelegateInformation(Task task)
    {
      if (task.TaskSharedWithCollection != null)
      {
        foreach (var delegatee in task.TaskSharedWithCollection)
        {
          // Each delegatee's UserDetail is replaced in place by the cached user for its FQN.
          delegatee.UserDetail = GetUserByFqn(delegatee.UserDetail.Fqn);
        }
      }
    }

    private void PopulateTaskWithAssignedToCollection(Task task)
    {
      // One repository call per task, keyed on process instance, activity instance and destination
      // ids.
      IAssignedToCollection assignedToUsers = _assignedToRepository.Value.Get(task.ProcessInstanceId, task.ActivityInstanceId, task.ActivityInstanceDestinationId);

      task.AssignReason = assignedToUsers.AssignReason;
      task.AssignReasonDetail = GetUserByFqn(assignedToUsers.AssignReasonDetail);
      task.AssignedToCollection = _translator.Translate<IAssignedToCollection, AssignedToCollection>(assignedToUsers);
    }

    /// <summary>
    /// Collects criteria for all tasks so the repository is called once instead of once per task.
    /// </summary>
    private void PopulateTaskWithAssignedToCollection(List<Task> tasks)
    {
      List<IAssignedToSearchCriteria> criteria = new List<IAssignedToSearchCriteria>();

      foreach (var t in tasks)
      {
        AssignedToSearchCriteria c = new AssignedToSearchCriteria
        {
          ActivityInstanceDestinationId = t.ActivityInstanceDestinationId,
          ActivityInstanceId = t.ActivityInstanceId,
          ProcessInstanceId = t.ProcessInstanceId
        };
        criteria.Add(c);
      }

      var assignedToUsers = _assignedToRepository.Value.Get(criteria);

      foreach (var task in tasks)
      {
        // Matches on ProcessInstanceId and ActivityInstanceId only, taking the first result found;
        // tasks with no match keep their existing assigned-to values.
        var assignedTo = assignedToUsers.Find(obj => { return obj.ProcessInstanceId == task.ProcessInstanceId && obj.ActivityInstanceId == task.ActivityInstanceId; });
        if (assignedTo != null)
        {
          task.AssignReason = assignedTo.AssignReason;
          task.AssignReasonDetail = GetUserByFqn(assignedTo.AssignReasonDetail);
          task.AssignedToCollection = _translator.Translate<IAssignedToCollection, AssignedToCollection>(assignedTo);
        }
      }
    }

    /// <summary>
    /// Copies the participant's identity fields into a new User; no identity lookup or cache is
    /// involved.
    /// </summary>
    private User MapParticipantObjectToUserObject(Client.Participants.WorkflowParticipant participant)
    {
      User user = new User
      {
        DisplayName = participant.DisplayName,
        Email = participant.Email,
        Fqn = participant.Fqn,
        Manager = participant.Manager,
        Username = participant.Username
      };

      return user;
    }

    private void PopulateTaskWithInstructionsWithWorkflowParticipants(Task task)
    {
      var participants = _participantRepo.Value.GetParticipants(task.ProcessInstanceId);
      // The collection is replaced, so any participants from translation are discarded.
      task.WorkflowParticipantsCollection = new WorkflowParticipantCollection();

      foreach (var pt in participants)
      {
        task.WorkflowParticipantsCollection.Add(new WorkflowParticipant
        {
          UserDetail = MapParticipantObjectToUserObject((Client.Participants.WorkflowParticipant)pt)
        });
      }
    }

    /// <summary>
    /// Every task gets an empty collection first. Process instance ids are deduplicated so that one
    /// repository call covers all tasks.
    /// </summary>
    private void PopulateTaskWithInstructionsWithWorkflowParticipants(List<Task> tasks)
    {
      List<int> processInstanceIds = new List<int>();

      foreach (var t in tasks)
      {
        t.WorkflowParticipantsCollection = new WorkflowParticipantCollection();
        if (!processInstanceIds.Exists(obj => { return obj == t.ProcessInstanceId; }))
        {
          processInstanceIds.Add(t.ProcessInstanceId);
        }
      }

      var allParticipants = _participantRepo.Value.GetParticipants(processInstanceIds).ToList();

      foreach (var pt in allParticipants)
      {
        // Find returns the first task with that ProcessInstanceId, so when several tasks share an
        // instance only the first receives its participants; the rest keep the empty collection.
        var foundTask = tasks.Find(obj => { return obj.ProcessInstanceId == pt.InstanceId; });

        var participant = new WorkflowParticipant
        {
          UserDetail = MapParticipantObjectToUserObject((Client.Participants.WorkflowParticipant)pt)
        };

        // A participant the collection already reports as contained is skipped, using
        // WorkflowParticipant's own equality.
        if (!foundTask.WorkflowParticipantsCollection.Contains(participant))
        {
          foundTask.WorkflowParticipantsCollection.Add(participant);
        }
      }
    }

    private void ApplyODataOptionsInBulk(List<Task> tasks, ODataQueryOptions<Task> queryOptions)
    {
      // $expand is split on commas with no trimming, so "Comments, Attachments" yields "
      // Attachments", which matches none of the checks below.
      var expandParameters = (queryOptions != null && queryOptions.RawValues != null && queryOptions.RawValues.Expand != null)
          ? queryOptions.RawValues.Expand.Split(',')
          : new string[0];

      if (expandParameters.Contains("WorkflowParticipantsCollection") && !Convert.ToBoolean(ConfigurationManager.AppSettings["overrideWorkflowParticipantsCollectionExpand"]))
      {
        PopulateTaskWithInstructionsWithWorkflowParticipants(tasks);
      }

      if (expandParameters.Contains("AssignedToCollection") && !Convert.ToBoolean(ConfigurationManager.AppSettings["overrideAssignedToCollectionExpand"]))
      {
        PopulateTaskWithAssignedToCollection(tasks);
      }

      // Comments and attachments are still fetched one task at a time, and each call rechecks the
      // request version.
      if (expandParameters.Contains("Comments"))
      {
        foreach (var task in tasks)
        {
          PopulateComments(task);
        }
      }

      if (expandParameters.Contains("Attachments"))
      {
        foreach (var task in tasks)
        {
          PopulateAttachments(task);
        }
      }

      // Builds one combined action that nulls every data-field collection not named in $expand.
      // For example, $expand=ProcessDataFields nulls the other three fields on every task.
      Action<Task> doPostWork = null;
      if (!expandParameters.Contains("ProcessDataFields"))
      {
        doPostWork = Join(doPostWork, x => x.ProcessDataFields = null);
      }

      if (!expandParameters.Contains("ProcessXmlFields"))
      {
        doPostWork = Join(doPostWork, x => x.ProcessXmlFields = null);
      }

      if (!expandParameters.Contains("ActivityDataFields"))
      {
        doPostWork = Join(doPostWork, x => x.ActivityDataFields = null);
      }

      if (!expandParameters.Contains("ActivityXmlFields"))
      {
        doPostWork = Join(doPostWork, x => x.ActivityXmlFields = null);
      }

      // A null action means all four fields were expanded, so the loop is skipped.
      if (doPostWork != null)
      {
        foreach (var task in tasks)
        {
          doPostWork(task);
        }
      }
    }

    /// <summary>
    /// Composes two actions, running original before next; a null original returns next itself, so
    /// the first Join in a chain adds no wrapper.
    /// </summary>
    private Action<T> Join<T>(Action<T> original, Action<T> next)
    {
      if (original == null)
      {
        return next;
      }

      return (x) =>
      {
        original(x);
        next(x);
      };
    }

    private void ApplyODataOptions(IWorkflowTask task, Task taskDto, ODataQueryOptions<Task> queryOptions)
    {
      // A null or empty Expand returns early. Unlike the bulk method, RawValues is read without a
      // null check.
      if (queryOptions == null || string.IsNullOrEmpty(queryOptions.RawValues.Expand))
      {
        return;
      }

      var expandParameters = queryOptions.RawValues.Expand.Split(',');

      if (expandParameters.Contains("ProcessDataFields"))
      {
        // Only ProcessDataFields is filled per item; the other expandable fields come from
        // translation and are cleared in bulk unless they are named in $expand.
        taskDto.ProcessDataFields = _translator.Translate<IDictionary<string, IDataField>, DataFieldCollection>(task.ProcessInstance.DataFields);
      }
    }
  }
}
