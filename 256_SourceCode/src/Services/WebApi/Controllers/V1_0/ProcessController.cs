/*
 * Starts workflow process instances from a posted WorkflowInstance and serves a fixed sample
 * instance on GET. Post maps the request DTO into settable process-instance settings and starts it
 * through the workflow context. It then maps the returned instance back into a DTO, turning one
 * known client error into 404. Both dependencies are injected and held read-only for the life of
 * the controller.
 */
namespace SourceCode.Services.WebApi.Controllers.V1_0
{
  using System;
  using System.Net;
  using System.Net.Http;
  using System.Web.Http;
  using SourceCode.Client;
  using SourceCode.Client.Workflow;
  using SourceCode.Services.WebApi.Attributes;
  using SourceCode.Services.WebApi.Models;
  using SourceCode.Services.WebApi.Translation;

  /// <summary>
  ///   This controller exposes the CALRELIO server <see cref="ProcessInstance" /> objects.
  /// </summary>
  [K2WebApiAuthenticationFilter]
  public class ProcessController : ApiController
  {
    /// <summary>
    /// Converts in both directions between client-library objects and the API's DTOs.
    /// </summary>
    private readonly ITranslatorService _translator;
    /// <summary>
    /// Source of ProcessInstances, the collection that starts new instances.
    /// </summary>
    private readonly IWorkflowContext _workflowContext;

    /// <summary>
    /// Creates a new <see cref="ProcessController"/>.
    /// </summary>
    /// <param name="translator">The service used to translate SourceCode.Client objects to Dto objects.</param>
    /// <param name="workflowContext">The CALRELIO workflow context used for communicating with CALRELIO.</param>
    public ProcessController(ITranslatorService translator, IWorkflowContext workflowContext)
    {
      _translator = translator;
      _workflowContext = workflowContext;
    }

    /// <summary>
    ///   Initializes and starts a new <see cref="WorkflowInstance" />
    /// </summary>
    /// <returns>The created process instance if successful.</returns>
    /// <param name="request">Details of the <see cref="WorkflowInstance" />.</param>
    public WorkflowInstance Post(WorkflowInstance request)
    {
      try
      {
        // The DTO becomes a ProcessInstanceSettable, and Start returns an instance that replaces
        // the variable, so the response reflects what Start returned rather than the posted
        // request.
        IProcessInstance processInstance = _translator.Translate<WorkflowInstance, ProcessInstanceSettable>(request);
        processInstance = _workflowContext.ProcessInstances.Start(processInstance);
        return _translator.Translate<IProcessInstance, WorkflowInstance>(processInstance);
      }
      catch (ClientException ex)
      {
        // The prefix includes the trailing space, so a message beginning "252230" does not match
        // and is rethrown. Only an exact "25223 " prefix becomes a 404 with the "Process
        // Definition not Found" reason phrase.
        if (ex.Message.StartsWith("25223 "))
        {
          throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
          {
            ReasonPhrase = "Process Definition not Found"
          });
        }

        // A bare throw keeps the original stack trace for every other ClientException;
        // non-ClientException errors never reach this handler at all.
        throw;
      }
    }

    /// <summary>
    ///   Gets detailed information about the <see cref="WorkflowInstance" /> by its id.
    /// </summary>
    /// <param name="id">Currently only accepts "SAMPLE" (not case sensitive) which will respond with a sample instance.</param>
    public WorkflowInstance Get(string id)
    {
      // The comparison is ordinal and ignores case, so "sample" and "Sample" both match. Any other
      // id, including null, falls through and returns null.
      if (string.Equals(id, "SAMPLE", StringComparison.OrdinalIgnoreCase))
      {
        return CreateSampleWorkflowInstance();
      }

      // No lookup by real id takes place; every id other than the sample keyword ends here.
      return null;
    }

    /// <summary>
    ///   Creates sample, dummy data for documentation purposes on Swagger.
    /// </summary>
    /// <returns>An object that has dummy data.</returns>
    private WorkflowInstance CreateSampleWorkflowInstance()
    {
      // Guid.NewGuid and DateTime.Now are evaluated on each call, so two sample responses differ
      // in Guid and StartDate; every other field is constant.
      return new WorkflowInstance()
      {
        DataFields = new DataFieldCollection
        {
          new DataField { Name = "DataField1Name", Value = "DataField1Value" },
          new DataField { Name = "DataField2Name", Value = "DataField2Value" }
        },
        Description = "Some Workflow",
        ExpectedDuration = TimeSpan.FromDays(400.926592635),
        FullName = @"K2WorkflowProject\Process1",
        Name = "Process1",
        Priority = 2,
        Guid = Guid.NewGuid(),
        Id = 100,
        StartDate = DateTime.Now,
        Status = ProcessInstanceStatus.Active,
        Folio = "Sample Folio",
        XmlFields = new XmlFieldCollection()
        {
          new XmlField
          {
            // The XML field values are literal strings and are not parsed or validated here.
            Name = "XmlField1Name",
            Value = "<xmlData1 />"
          },
          new XmlField
          {
            Name = "XmlField2Name",
            Value = "<xmlData2 />"
          }
        }
      };
    }
  }
}
