/*
 * Serves authorized, versioned endpoints for listing, upserting and deleting scripts in an
 * environment. It also defines an action result that writes attachment and form-data parts into
 * one multipart/mixed response. An upsert first initializes the JavaScript engine with a script
 * context. GetScript then takes the script text from the upload or downloads it from a checked
 * URI, rejects over-long or blank text, and has the engine serialize it. Each check returns a
 * bad-request result rather than throwing, so callers test the first tuple element and stop at the
 * first failure.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Swashbuckle.AspNetCore.Annotations;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Domain.Configuration;
using SourceCode.JsServiceProvider.Host.Extensions;
using SourceCode.JsServiceProvider.Host.Helpers;
using SourceCode.JsServiceProvider.Host.V1.Models;
using SourceCode.JsServiceProvider.Host.V1.Services;
using SourceCode.JsServiceProvider.Repository.SqlDapper;

namespace SourceCode.JsServiceProvider.Host.V1.Controllers;

/// <summary>
/// Items are added through the Collection base before execution. On execution each recognised item
/// becomes one part of the body, in insertion order, and items of any other type are dropped
/// silently.
/// </summary>
public class MultipartActionResult : Collection<IMultipartResultContent>, IActionResult
{
    private readonly MultipartContent _content;

    public MultipartActionResult(string boundary)
    {
        // The boundary comes from the caller and must not occur inside any part's content, or a
        // client will split the body in the wrong places.
        _content = new MultipartContent("mixed", boundary);
    }

    public async Task ExecuteResultAsync(ActionContext context)
    {
        try
        {
            foreach (var item in this)
            {
                HttpContent? content = null;

                if (item is MultipartAttachmentContent attachment)
                {
                    // The attachment stream is wrapped, not copied. It is read only when the body
                    // is written, and it is disposed along with the multipart content.
                    content = new StreamContent(attachment.Stream);
                    content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                    {
                        FileName = attachment.FileName
                    };
                    // The attachment id is added as a Content-Disposition parameter next to the
                    // file name.
                    content.Headers.ContentDisposition.Parameters.Add(new NameValueHeaderValue("id", attachment.Id));
                    content.Headers.ContentType = new MediaTypeHeaderValue(attachment.ContentType);
                    content.Headers.Add("Content-Transfer-Encoding", "binary");
                }
                else if (item is MultipartExecuteDataContent executeData)
                {
                    content = new StringContent(executeData.Content);
                    content.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                    {
                        Name = executeData.ContentDispositionName,
                    };
                    // A blank id adds no id parameter. Any other id is escaped as a quoted string
                    // first, so a value with spaces or quotes still forms a valid header
                    // parameter.
                    if (!string.IsNullOrWhiteSpace(executeData.Id))
                    {
                        var id = Microsoft.Net.Http.Headers.HeaderUtilities.EscapeAsQuotedString(executeData.Id).ToString();
                        content.Headers.ContentDisposition.Parameters.Add(new NameValueHeaderValue("id", id));
                    }
                    content.Headers.ContentType = new MediaTypeHeaderValue(executeData.ContentType);
                }

                // Content is still null only when the item matched neither part type.
                if (content == default)
                {
                    continue;
                }

                _content.Add(content);
            }

            // Copying the content type gives the client the boundary it needs to parse the parts.
            // The length is whatever the multipart content computed for itself.
            context.HttpContext.Response.ContentType = _content.Headers.ContentType!.ToString();
            context.HttpContext.Response.ContentLength = _content.Headers.ContentLength;
            await _content.CopyToAsync(context.HttpContext.Response.Body).ConfigureAwait(false);
        }
        finally
        {
            // Disposing in finally also disposes every added part, and with them the attachment
            // streams, even when writing to the response fails.
            _content?.Dispose();
        }
    }
}

/// <summary>
/// Handles JS script management.
/// </summary>
[ApiVersion("1.0")]
[ApiController]
[Authorize]
[ControllerName("Scripts")]
public sealed class ScriptsController : ControllerBase
{
    readonly IJsServiceProviderRepository _jsServiceProviderRepository;
    readonly ILogger<ScriptsController> _logger;
    readonly IScriptService _scriptService;
    readonly IJavascriptEngine _engine;
    /// <summary>
    /// Consulted only for downloaded script URIs, and only when SecureScript is off.
    /// </summary>
    readonly NetworkSecurity.IRule<Uri> _networkSecurityRule;
    private readonly ScriptSettings _scriptSettings;

    public ScriptsController(SourceCode.JsServiceProvider.Repository.SqlDapper.IJsServiceProviderRepository jsServiceProviderRepository,
        ILoggerFactory loggerFactory,
        IScriptService scriptService,
        IJavascriptEngine engine,
        NetworkSecurity.IRule<Uri> networkSecurityRule,
        IOptions<ScriptSettings> scriptSettings)
    {
        _jsServiceProviderRepository = jsServiceProviderRepository ?? throw new ArgumentNullException(nameof(jsServiceProviderRepository));
        _logger = loggerFactory?.CreateLogger<ScriptsController>();
        _scriptService = scriptService ?? throw new ArgumentNullException(nameof(scriptService));
        _engine = engine ?? throw new ArgumentNullException(nameof(engine));
        _networkSecurityRule = networkSecurityRule ?? throw new ArgumentNullException(nameof(networkSecurityRule));
        // Only the resolved settings value is kept. The same instance is handed to the engine and
        // read by URI validation.
        _scriptSettings = scriptSettings?.Value ?? throw new ArgumentNullException(nameof(scriptSettings));
    }

    /// <summary>
    /// Gets a collection of scripts.
    /// </summary>
    [HttpGet("api/v{version:apiVersion}/environments/{environmentId:guid}/scripts")]
    public async Task<ActionResult<IEnumerable<Script>>> Index(CancellationToken cancellationToken)
    {
        var results = await _jsServiceProviderRepository.GetScripts(cancellationToken).ConfigureAwait(false);
        // The repository's scripts are returned unchanged with status 200.
        return Ok(results);
    }

    [HttpPut("api/v{version:apiVersion}/environments/{environmentId:guid}/scripts/{name}")]
    [SwaggerOperation(OperationId = "UpsertScript")]
    [ProducesResponseType((int)HttpStatusCode.OK)]
    public async Task<IActionResult> UpsertScript([Required, FromRoute(Name = "environmentId")] Guid environmentId,
        [Required, FromRoute(Name = "name")] string name,
        [FromQuery(Name = "fileUri")] string fileUri,
        IFormFile file,
        CancellationToken cancellationToken)
    {
        _logger.MethodStart(new { EnvironmentId = environmentId, JSFileUri = fileUri, ScriptName = name });

        // The script id is empty because nothing is stored yet. The correlation id comes from the
        // request trace identifier, or is Guid.Empty when there is no HttpContext.
        ScriptContext scriptContext = new()
        {
            EnvironmentId = environmentId,
            ScriptId = Guid.Empty,
            CorrelationId = Guid.Parse(HttpContext?.TraceIdentifier ?? Guid.Empty.ToString())
        };

        // The engine must be initialized before GetScript, which calls its Serialize method and
        // reads its Version.
        _engine.Initialize(scriptContext, _scriptSettings, cancellationToken);

        (IActionResult? ActionResult, var Script) = await GetScript(environmentId, name, fileUri, file).ConfigureAwait(false);
        // A non-null action result is a validation failure from GetScript. It is returned as is,
        // and the repository is never called.
        if (ActionResult is not null)
        {
            return ActionResult;
        }

        (Guid scriptId, Guid? executionId) = await _jsServiceProviderRepository.UpsertScript(Script!, cancellationToken).ConfigureAwait(false);

        _logger.MethodComplete(new { EnvironmentId = environmentId, JSFileUri = fileUri, ScriptName = name });

        // A present, non-empty execution id yields 200 with the script id. Otherwise, for example
        // a null or Guid.Empty execution id, the response is 201 Created with an empty location
        // and the script id as the body.
        if (executionId.HasValue && executionId != Guid.Empty)
        {
            return Ok(scriptId.ToString());
        }

        return Created("", scriptId.ToString());
    }

    /// <summary>
    /// Clears cached scripts.
    /// </summary>
    [HttpDelete("api/v{version:apiVersion}/environments/{environmentId:guid}/scripts/{scriptId:guid}/clearcache")]
    [SwaggerOperation(OperationId = "ClearCache")]
    [ProducesResponseType((int)HttpStatusCode.OK)]
    public ActionResult ClearCache([Required, FromRoute(Name = "environmentId")] Guid environmentId,
        [Required, FromRoute(Name = "scriptId")] Guid id,
        CancellationToken cancellationToken)
    {
        return Ok();
    }

    /// <summary>
    /// Deletes a Script by its name
    /// </summary>
    [HttpDelete("api/v{version:apiVersion}/environments/{environmentId:guid}/scripts/{name}")]
    [SwaggerOperation(OperationId = "DeleteScriptByName")]
    [ProducesResponseType((int)HttpStatusCode.OK)]
    public async Task<ActionResult> DeleteScriptByName([Required, FromRoute(Name = "environmentId")] Guid environmentId,
        [Required, FromRoute(Name = "name")] string name,
        CancellationToken cancellationToken)
    {
        _logger.MethodStart(new { EnvironmentId = environmentId, ScriptName = name });

        // An all-zero environment id passes the guid route constraint, so it is rejected here
        // before any repository call.
        if (environmentId == default)
        {
            return Helpers.ThrowHelpers.GetEnvironmentIdBadRequest(_logger, nameof(DeleteScriptByName));
        }

        var scriptId = await _jsServiceProviderRepository.DeleteScriptByName(environmentId,
            name,
            cancellationToken)
            .ConfigureAwait(false);

        return Ok();
    }

    private async Task<(ActionResult ActionResult, Script? Script)> GetScript(
        Guid environmentId,
        string name,
        string fileUri,
        IFormFile file)
    {
        // Guid.Empty passes route binding, so it is rejected explicitly before any file or URI
        // work.
        if (environmentId == default)
        {
            return (Helpers.ThrowHelpers.GetEnvironmentIdBadRequest(_logger, nameof(this.GetScript)), default);
        }

        // A null file makes the lifted comparison false, so hasFile is true only for a non-empty
        // upload. When both a file and fileUri are given, the upload wins and the URI is ignored.
        var hasFile = file?.Length > 0;

        if (string.IsNullOrWhiteSpace(fileUri) && !hasFile)
        {
            return (Helpers.ThrowHelpers.GetBadRequestObjectResult(_logger,
                    "You must upload a file.",
                    nameof(this.GetScript)),
                default);
        }

        string jScript;
        BadRequestObjectResult? result;

        if (hasFile)
        {
            using (var stream = file!.OpenReadStream())
            using (var sr = new StreamReader(stream))
            {
                // The whole upload is read into memory before the size check runs.
                jScript = await sr.ReadToEndAsync().ConfigureAwait(false);
            }
        }
        else
        {
            (result, Uri scriptUri) = await IsUriValid(fileUri).ConfigureAwait(false);
            if (result is not null)
            {
                return (result, default);
            }

            // Reached only when IsUriValid returned no error, so scriptUri is set.
            jScript = await _scriptService.GetScriptAsync(scriptUri!).ConfigureAwait(false);
        }

        // Size is checked before emptiness. Whitespace-only text passes the size check and is then
        // caught by IsJsEmpty.
        result = IsJsOverMaxSize(jScript);
        if (result is not null)
        {
            return (result, default);
        }

        result = IsJsEmpty(jScript);
        if (result is not null)
        {
            return (result, default);
        }

        // The name is trimmed, so " a " and "a" are stored under the same name.
        Script script = new()
        {
            EnvironmentId = environmentId,
            Name = name.Trim(),
            JScript = jScript
        };

        // The serialized form is stamped with the engine's Version as it stands at serialization
        // time.
        script.Serialized = _engine.Serialize(script.JScript);
        script.SerializedVersion = _engine.Version;

        // A null action result paired with a script tells UpsertScript that every check passed.
        return (default, script);
    }

    private async Task<(BadRequestObjectResult, Uri)> IsUriValid(string fileUri)
    {
        var sanitizedUri = Uri.UnescapeDataString(fileUri);

        if (!Uri.TryCreate(null, sanitizedUri, out var scriptUri))
        {
            return (Helpers.ThrowHelpers.GetUriBadRequest(_logger,
                    sanitizedUri,
                    nameof(IsUriValid)),
                null
            );
        }

        // Check if URL in white list
        if (!_scriptSettings.SecureScript && !await _networkSecurityRule.ValidateAsync(scriptUri!).ConfigureAwait(false))
        {
            // The network rule runs only when SecureScript is off. With it on, any parseable URI
            // is accepted.
            return (Helpers.ThrowHelpers.GetBadRequestObjectResult(_logger,
                    "The File URL must point to the outbound internet.",
                    nameof(IsUriValid)),
                null
            );
        }

        return (default, scriptUri);
    }

    private BadRequestObjectResult IsJsOverMaxSize(string jScript)
    {
        // The limit counts UTF-16 characters of the decoded text, not bytes: 5,000,000 characters
        // pass and 5,000,001 fail.
        const int maxScriptSize = 5000000;

        if (jScript.Length > maxScriptSize)
        {
            _logger.LogError("Invalid JavaScript file. File size {FileSize} exceeds {ExceedsSize}", jScript.Length, "5 Million");

            return Helpers.ThrowHelpers.GetBadRequestObjectResult(_logger,
                        "File exceeds the maximum character limit of 5 Million.",
                        nameof(IsJsOverMaxSize)
                        );
        }

        // Null means the script is within the limit.
        return default;
    }

    private BadRequestObjectResult IsJsEmpty(string script)
    {
        // Null, empty and whitespace-only text all count as empty.
        if (string.IsNullOrWhiteSpace(script))
        {
            _logger.LogError("Invalid JavaScript file. File contents are empty.");

            return Helpers.ThrowHelpers.GetBadRequestObjectResult(_logger,
                "You must provide a JavaScript file.",
                nameof(IsJsEmpty)
                );
        }

        return default;
    }
}
