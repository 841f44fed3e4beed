namespace SourceCode.JsServiceProvider.Host.V1.Controllers
{
  using System;
  using System.ComponentModel.DataAnnotations;
  using System.Threading;
  using System.Threading.Tasks;
  using Microsoft.AspNetCore.Authorization;
  using Microsoft.AspNetCore.Mvc;
  using Microsoft.Extensions.Configuration;
  using Microsoft.Extensions.Logging;
  using Microsoft.Extensions.Options;
  using Microsoft.Net.Http.Headers;
  using SourceCode.JsServiceProvider.Domain;
  using SourceCode.JsServiceProvider.Domain.Configuration;
  using SourceCode.JsServiceProvider.Domain.Services;
  using SourceCode.JsServiceProvider.Host.Attributes;
  using SourceCode.JsServiceProvider.Host.Extensions;
  using SourceCode.JsServiceProvider.Host.Helpers;
  using SourceCode.JsServiceProvider.Host.V1.Models;
  using SourceCode.JsServiceProvider.Host.V1.Services;
  using SourceCode.JsServiceProvider.Repository.SqlDapper;

  /// <summary>
  /// Encapsulates API endpoints for JavaScript services.
  /// </summary>
  [ApiVersion("1.0")]
  [ApiController]
  [Authorize]
  [ControllerName("Services")]
  public sealed class ServicesController : ControllerBase
  {
    /// <summary>
    /// _logger may be null when no logger factory is supplied, since only the logger is created
    /// with a null-conditional rather than a guard.
    /// </summary>
    private readonly ILogger<ServicesController> _logger;
    private readonly IExecutionStrategyFactory _executionStrategyFactory;
    private readonly IJsServiceProviderRepository _repository;
    private readonly IBasicJsonSerializer _jsonSerializer;
    private readonly IAttachmentStorageService _attachmentStorageService;
    private readonly IMultipartService _multipartService;
    private readonly IScriptContext _scriptContext;
    private readonly ScriptSettings _scriptSettings;
    private readonly IConfiguration _configuration;

    /// <summary>
    /// Initializes a new instance of the <see cref="ServicesController"/> class.
    /// </summary>
    /// <param name="loggerFactory">The logging factory.</param>
    /// <param name="executionStrategyFactory">The execution strategy factory.</param>
    /// <param name="repository">The script repository.</param>
    /// <param name="jsonSerializer">The JSON serializer.</param>
    /// <param name="attachmentStorageService">The attachment storage service.</param>
    /// <param name="multipartService">The multipart service.</param>
    /// <param name="scriptContext">The current script context.</param>
    /// <param name="scriptSettings">The script settings.</param>
    public ServicesController(ILoggerFactory loggerFactory, IExecutionStrategyFactory executionStrategyFactory, IJsServiceProviderRepository repository, IBasicJsonSerializer jsonSerializer, IAttachmentStorageService attachmentStorageService, IMultipartService multipartService, IScriptContext scriptContext, IOptions<ScriptSettings> scriptSettings, IConfiguration configuration)
    {
      _logger = loggerFactory?.CreateLogger<ServicesController>();
      _executionStrategyFactory = executionStrategyFactory ?? throw new ArgumentNullException(nameof(executionStrategyFactory));
      _repository = repository ?? throw new ArgumentNullException(nameof(repository));
      _jsonSerializer = jsonSerializer ?? throw new ArgumentNullException(nameof(jsonSerializer));
      _attachmentStorageService = attachmentStorageService ?? throw new ArgumentNullException(nameof(attachmentStorageService));
      _multipartService = multipartService ?? throw new ArgumentNullException(nameof(multipartService));
      // The script context is held as given and is filled in per request by each action before a
      // strategy is created from it.
      _scriptContext = scriptContext;
      _scriptSettings = scriptSettings.Value;
      _configuration = configuration;
    }

    /// <summary>
    /// Retrieves the current configuration of the requested service including descriptions and definitions.
    /// </summary>
    /// <param name="environmentId">The environment associated with the service.</param>
    /// <param name="scriptId">The script of the service being requested.</param>
    /// <param name="ct">A <see cref="CancellationToken">Task abort request.</see>.</param>
    /// <returns>The configuration of the requested service.</returns>
    /// <response code="200">Service configuration provided.</response>
    /// <response code="400">Invalid request.</response>
    /// <response code="404">Script file for service has not been found.</response>
    /// <response code="500">Unhandled exception occurred.</response>
    [HttpGet("api/v{version:apiVersion}/environments/{environmentId:guid}/services/{scriptId:guid}/metadata")]
    public async Task<ActionResult<ServiceModel>> Metadata([Required][FromRoute(Name = "environmentId")] Guid environmentId, [Required][FromRoute(Name = "scriptId")] Guid scriptId, CancellationToken ct)
    {
      // Logging runs before validation, so a request rejected for an empty id still logs its start
      // but never its completion.
      _logger.MethodStart((environmentId, scriptId));

      // An all-zero GUID matches the route's guid constraint, so it is rejected here with a bad
      // request.
      if (environmentId == default)
      {
        return _logger.GetEnvironmentIdBadRequest();
      }
      if (scriptId == default)
      {
        return _logger.GetIdBadRequest();
      }

      ServiceModel service = null;
      _ = _scriptContext.EnvironmentId = environmentId;
      _ = _scriptContext.ScriptId = scriptId;
      // The script context is passed twice: once as context and once as the request, since
      // metadata takes no body of its own.
      using (var strategy = await _executionStrategyFactory.CreateExecutionStrategyForAsync(HttpContext?.TraceIdentifier, _scriptContext, _scriptContext, _scriptSettings, ct))
      {
        // A null strategy means no script exists for this environment and id, which is reported as
        // 404 rather than as an exception.
        if (strategy == null)
        {
          return NotFound(string.Format(System.Globalization.CultureInfo.InvariantCulture, Properties.Resources.ScriptWasNotFound, scriptId));
        }

        await strategy.ExecuteAsync(ct).ConfigureAwait(false);

        // The cast assumes the factory returns a ServiceModel strategy for this request type; any
        // other type throws an InvalidCastException, which the JSON exception handler turns into a
        // 500.
        service = ((IExecutionStrategy<ServiceModel>)strategy).Result;
      }

      _logger.MethodComplete((environmentId, scriptId));
      return Ok(service);
    }

    /// <summary>
    /// Retrieves the current configuration of the requested service including descriptions and definitions.
    /// </summary>
    /// <param name="environmentId">The environment associated with the service.</param>
    /// <param name="scriptId">The script of the service being requested.</param>
    /// <param name="describeRequest">The optional <see cref="DescribeRequestModel">describe request</see>.</param>
    /// <param name="ct">A <see cref="CancellationToken">Task abort request.</see>.</param>
    /// <returns>The configuration of the requested service.</returns>
    /// <response code="200">Schema generated for service.</response>
    /// <response code="400">Invalid request.</response>
    /// <response code="404">Script file for service has not been found.</response>
    /// <response code="500">Unhandled exception occurred.</response>
    [HttpPost("api/v{version:apiVersion}/environments/{environmentId:guid}/services/{scriptId:guid}/schema")]
    public async Task<ActionResult<ServiceModel>> Schema([Required][FromRoute(Name = "environmentId")] Guid environmentId, [Required][FromRoute(Name = "scriptId")] Guid scriptId, [FromBody] DescribeRequestModel describeRequest = default, CancellationToken ct = default)
    {
      _logger.MethodStart((environmentId, scriptId));

      if (environmentId == default)
      {
        return _logger.GetEnvironmentIdBadRequest();
      }
      if (scriptId == default)
      {
        return _logger.GetIdBadRequest();
      }

      var scriptIdentifier = new ScriptIdentifier(environmentId, scriptId);
      _ = _scriptContext.EnvironmentId = environmentId;
      _ = _scriptContext.ScriptId = scriptId;
      // The body is optional, so a missing one is replaced by an empty describe request and the
      // strategy always receives a non-null model.
      describeRequest = describeRequest ?? new DescribeRequestModel();
      // The request folder is created before the strategy runs, so script execution has somewhere
      // to write attachments.
      _attachmentStorageService.CreateRequestFolder();

      ServiceModel service;
      using (var strategy = await _executionStrategyFactory.CreateExecutionStrategyForAsync(HttpContext?.TraceIdentifier, _scriptContext, describeRequest, _scriptSettings, ct))
      {
        if (strategy == null)
        {
          return NotFound(string.Format(System.Globalization.CultureInfo.InvariantCulture, Properties.Resources.ScriptWasNotFound, scriptId));
        }

        await strategy.ExecuteAsync(ct).ConfigureAwait(false);
        service = ((IExecutionStrategy<ServiceModel>)strategy).Result;
      }

      // The schema is stored only after the strategy has been disposed and returned a result, so a
      // failed run leaves the stored schema unchanged.
      var serviceJson = _jsonSerializer.Serialize(service);
      // The schema is stored under the script id alone, even though the route also carries an
      // environment id.
      await _repository.SetSchema(scriptId, serviceJson, ct).ConfigureAwait(false);

      _logger.MethodComplete((environmentId, scriptId));
      return Ok(service);
    }

    /// <summary>
    /// Executes a method on a JavaScript object with the provided parameters.
    /// </summary>
    /// <param name="environmentId">The environment associated with the service.</param>
    /// <param name="scriptId">The script of the service being requested.</param>
    /// <param name="objectName">The name of the object being requested.</param>
    /// <param name="methodName">The name of the method being requested.</param>
    /// <param name="ct">A <see cref="CancellationToken">Task abort request.</see>.</param>
    /// <response code="200">The method was executed successfully.</response>
    /// <response code="400">Invalid request.</response>
    /// <response code="404">Script file for service has not been found.</response>
    /// <response code="500">Unhandled exception occurred.</response>
    [HttpPost("api/v{version:apiVersion}/environments/{environmentId:guid}/services/{scriptId:guid}/execute/{object}/{method}"), DisableFormValueModelBinding, Consumes("multipart/mixed"), DisableRequestSizeLimit]
    public async Task<IActionResult> Execute([Required][FromRoute(Name = "environmentId")] Guid environmentId, [Required][FromRoute(Name = "scriptId")] Guid scriptId, [Required][FromRoute(Name = "object")] string objectName, [Required][FromRoute(Name = "method")] string methodName, CancellationToken ct = default)
    {
      _logger.MethodStart((environmentId, scriptId));

      if (environmentId == default)
      {
        return _logger.GetEnvironmentIdBadRequest();
      }
      if (scriptId == default)
      {
        return _logger.GetIdBadRequest();
      }

      var scriptIdentifier = new ScriptIdentifier(environmentId, scriptId);
      _ = _scriptContext.EnvironmentId = environmentId;
      _ = _scriptContext.ScriptId = scriptId;
      // TraceIdentifier must parse as a GUID, otherwise Guid.Parse throws and the request fails
      // with a 500. When there is no HttpContext, the empty GUID is used.
      _ = _scriptContext.CorrelationId = Guid.Parse(HttpContext?.TraceIdentifier ?? Guid.Empty.ToString());
      var httpMediaTypeAndBoundary = HttpContext.Request.ContentType;
      // Parse throws when the Content-Type header is missing or malformed, so this fails before
      // any part of the body is read.
      var mediaType = MediaTypeHeaderValue.Parse(httpMediaTypeAndBoundary);
      // Consumes("multipart/mixed") only admits that media type; the boundary it carries is needed
      // to split the body into parts.
      var boundary = mediaType.GetBoundary();

      // The folder must exist before parsing starts, because the multipart service may write
      // attachments while it reads the body.
      _attachmentStorageService.CreateRequestFolder();
      // The body is streamed here because form value model binding is disabled, and no size limit
      // is applied to it.
      var executeRequest = await _multipartService
                                .GenerateExecuteRequestModelAsync(
                                  Request.Body,
                                  Request.Headers,
                                  boundary,
                                  objectName,
                                  methodName,
                                  ct).ConfigureAwait(false);
      ExecuteResponseModel executeResponse;
      using (var strategy = await _executionStrategyFactory.CreateExecutionStrategyForAsync(HttpContext?.TraceIdentifier, _scriptContext, executeRequest, _scriptSettings, ct).ConfigureAwait(false))
      {
        if (strategy == null)
        {
          return NotFound(string.Format(System.Globalization.CultureInfo.InvariantCulture, Properties.Resources.ScriptWasNotFound, scriptId));
        }

        await strategy.ExecuteAsync(ct).ConfigureAwait(false);
        executeResponse = ((IExecutionStrategy<ExecuteResponseModel>)strategy).Result;
      }

      // The response is built from the execute result after the strategy has been disposed, so it
      // must not rely on anything the strategy held open.
      var actionResult = _multipartService.CreateExecuteMultipartActionResult(executeResponse);

      _logger.MethodComplete((environmentId, scriptId));
      return actionResult;
    }
  }
}
