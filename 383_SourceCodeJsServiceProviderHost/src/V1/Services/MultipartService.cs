/*
 * Translates between multipart HTTP bodies and the script host's request and response models. The
 * two Generate methods walk a MultipartReader one section at a time. Attachment parts are streamed
 * into attachment storage through WriteAttachmentsAsync and keyed by their id parameter. JSON
 * parts are routed by their exact content type into layout, configuration, parameters, properties
 * or message payload. The Create methods go the other way: they fill a MultipartActionResult from
 * a response model, opening attachments from local files and serializing each layout, data and
 * event entry as its own part.
 */
using System.Net.Http;
using System.IO.Abstractions;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;

using SourceCode.JsServiceProvider.Domain.Services;
using SourceCode.JsServiceProvider.Host.Extensions;
using SourceCode.JsServiceProvider.Host.Properties;
using SourceCode.JsServiceProvider.Host.V1.Controllers;
using SourceCode.JsServiceProvider.Host.V1.Models;

namespace SourceCode.JsServiceProvider.Host.V1.Services;

public sealed class MultipartService : IMultipartService
{
    private readonly IAttachmentStorageService _attachmentStorageService;
    private readonly IFileSystem _fileSystem;
    private readonly IBasicJsonSerializer _jsonSerializer;
    private readonly ILogger<MultipartService> _logger;

    public MultipartService(
        ILoggerFactory loggerFactory,
        IBasicJsonSerializer jsonSerializer,
        IAttachmentStorageService attachmentStorageService,
        IFileSystem fileSystem)
    {
        // The logger factory may be null, which leaves _logger null. The other three dependencies
        // are required, and construction throws ArgumentNullException when any is missing.
        _logger = loggerFactory?.CreateLogger<MultipartService>();
        _attachmentStorageService = attachmentStorageService ?? throw new ArgumentNullException(nameof(attachmentStorageService));
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        _jsonSerializer = jsonSerializer ?? throw new ArgumentNullException(nameof(jsonSerializer));
    }

    /// <inheritdoc />
    public async Task<MessageRequestModel> GenerateMessageRequestModelAsync(
        Stream requestBodyStream,
        IHeaderDictionary requestHeaders,
        string boundary,
        string inboxName,
        CancellationToken cancellationToken = default)
    {
        _logger.MethodStart();

        // Inbox, auth and logging-storage values come from request headers. When the header
        // collection itself is null, all three header fields are null.
        var message = new MessageDefinition
        {
            Inbox = inboxName,
            AuthHeader = requestHeaders?["X-CALRELIO-AuthorizationHeaderName"].ToString(),
            Auth = requestHeaders?["X-CALRELIO-AuthorizationHeaderValue"].ToString(),
            AzureStorageConnectionString = requestHeaders?["X-CALRELIO-LoggingStorageAccount"].ToString()
        };

        var model = new MessageRequestModel(message);
        // The caller must supply the boundary already taken from the Content-Type. Sections come
        // off the body stream forward only, so each section's Body is consumed inside the loop
        // before the next ReadNextSectionAsync.
        var reader = new MultipartReader(boundary, requestBodyStream);
        var section = await reader.ReadNextSectionAsync(cancellationToken).ConfigureAwait(false);

        // Initialize section collections with empty values
        var configuration = new List<object> { };
        // Keys are compared ordinally, so "#a" and "#A" are different attachments. These defaults
        // are what the model gets when no matching section arrives.
        var attachmentMap = new Dictionary<string, Attachment>(StringComparer.Ordinal);
        var messageData = new MessagePayloadModel();

        // Read the multipart request and populate the section collections
        while (section != null)
        {
            // Every section must carry a parseable Content-Disposition. The first one that does
            // not aborts the request, even if earlier attachments were already stored.
            var hasContentDispositionHeader =
                ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out var contentDisposition);

            if (!hasContentDispositionHeader)
            {
                throw new InvalidOperationException($"{Resources.InvalidExecuteRequest}. {Resources.InvalidContentDispositionHeader}");
            }
            else
            {
                // Attachment parts are tested first, so their Content-Type is never consulted.
                if (contentDisposition.IsTypeOfAttachment())
                {
                    // The body is stored before the id check below, so a section rejected for
                    // lacking an id has already been written.
                    var sectionAttachment = await WriteAttachmentsAsync(section, contentDisposition.FileName.Value, cancellationToken).ConfigureAwait(false);
                    // Finds the disposition's id parameter by case-insensitive name. When the
                    // parameter is absent, idValue is null.
                    var idValue = contentDisposition.Parameters.FirstOrDefault(p => p.Name.Equals("id", StringComparison.OrdinalIgnoreCase))?.Value;
                    if (!idValue.HasValue)
                    {
                        throw new InvalidOperationException(Resources.InvalidAttachmentHeader);
                    }
                    // Message attachments are keyed with a leading '#'; for example, id=7 gives
                    // "#7". Dictionary.Add throws on a repeated id, so each id may appear only
                    // once per request.
                    attachmentMap.Add(key: $"#{idValue}", sectionAttachment);
                }
                else
                {
                    _logger.LogTrace("Reading and parsing the " + section.ContentType + " multipart section");
                    // The whole Content-Type string must match a case exactly. A value carrying
                    // extra parameters or different casing falls to the default branch and fails
                    // the request.
                    switch (section.ContentType)
                    {
                        case "application/k2-execution-layout+json":
                            // A later layout section replaces an earlier one.
                            model.Layout = await _jsonSerializer.DeserializeAsync<Layout>(section.Body, null, cancellationToken).ConfigureAwait(false);
                            break;

                        case "application/k2-execution-data+json":
                            var deserializedValue = await _jsonSerializer.DeserializeAsync<List<object>>(section.Body, null, cancellationToken).ConfigureAwait(false);
                            // A data list is kept only when it is non-empty and its disposition
                            // marks it as configuration. Any other data section is read and
                            // dropped, and a later configuration section replaces an earlier one.
                            if (deserializedValue?.Count > 0)
                            {
                                if (contentDisposition.IsTypeOfConfiguration())
                                {
                                    configuration = deserializedValue;
                                }
                            }
                            break;

                        case "application/k2-http+json":
                            var messageData1 = await _jsonSerializer.DeserializeAsync<MessagePayloadModel>(section.Body, null, cancellationToken).ConfigureAwait(false);
                            // The payload is kept only when it deserializes to non-null and the
                            // disposition marks it as a message. Otherwise the empty
                            // MessagePayloadModel created above stays.
                            if (messageData1 != null && contentDisposition.IsTypeOfMessage())
                            {
                                messageData = messageData1;
                            }
                            break;

                        // Any other content type ends the request with InvalidOperationException.
                        default:
                            throw new InvalidOperationException(Resources.UnsupportedMultipartContentType);
                    }
                }
            }

            // Read next section
            section = await reader.ReadNextSectionAsync(cancellationToken).ConfigureAwait(false);
        }

        // Map message data
        model.Configuration = configuration;
        // These are assigned after the loop, so a body with no matching sections still yields
        // empty configuration, payload and attachment map rather than nulls.
        model.Message = messageData;
        model.AttachmentMap = attachmentMap;

        _logger.MethodComplete();

        return model;
    }

    /// <inheritdoc />
    public async Task<ExecuteRequestModel> GenerateExecuteRequestModelAsync(
        Stream requestBodyStream,
        IHeaderDictionary requestHeaders,
        string boundary,
        string objectName,
        string methodName,
        CancellationToken cancellationToken = default)
    {
        _logger.MethodStart();

        // Uses the same header-driven fields as the message path, but names the target object and
        // method instead of an inbox.
        var method = new ExecuteDefinition
        {
            Object = objectName,
            Method = methodName,
            AuthHeader = requestHeaders?["X-CALRELIO-AuthorizationHeaderName"].ToString(),
            Auth = requestHeaders?["X-CALRELIO-AuthorizationHeaderValue"].ToString(),
            AzureStorageConnectionString = requestHeaders?["X-CALRELIO-LoggingStorageAccount"].ToString()
        };

        var model = new ExecuteRequestModel(method);
        var reader = new MultipartReader(boundary, requestBodyStream);
        var section = await reader.ReadNextSectionAsync(cancellationToken).ConfigureAwait(false);

        // Initialize section collections with empty values
        var attachments = new Dictionary<string, Attachment>(StringComparer.Ordinal);
        // Properties and parameters start empty, so GetExecuteData below always gets a list even
        // when the request sends no such section.
        var properties = new List<object> { };
        var parameters = new List<object> { };
        var configuration = new List<object> { };

        // Read the multipart request and populate the section collections
        while (section != null)
        {
            var hasContentDispositionHeader =
                ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out var contentDisposition);

            if (!hasContentDispositionHeader)
            {
                // Failures on this path throw plain Exception, while the message path throws
                // InvalidOperationException. Callers that catch by type see different exceptions
                // for the two endpoints.
                throw new Exception($"{Resources.InvalidExecuteRequest}. {Resources.InvalidContentDispositionHeader}");
            }
            else
            {
                if (contentDisposition.IsTypeOfAttachment())
                {
                    // As in the message path, the body is stored before the id is checked.
                    var sectionAttachment = await WriteAttachmentsAsync(section, contentDisposition.FileName.Value, cancellationToken).ConfigureAwait(false);
                    var idValue = contentDisposition.Parameters.FirstOrDefault(p => p.Name.Equals("id", StringComparison.OrdinalIgnoreCase))?.Value;
                    if (!idValue.HasValue)
                    {
                        throw new Exception($"{Resources.InvalidExecuteRequest}. {Resources.InvalidAttachmentHeader}");
                    }
                    // Execute attachments are keyed by the bare id; for example, id=7 gives "7",
                    // with no '#' prefix. A repeated id makes Add throw.
                    attachments.Add(idValue.ToString(), sectionAttachment);
                }
                else
                {
                    _logger.LogTrace("Reading and parsing the " + section.ContentType + " multipart section");
                    switch (section.ContentType)
                    {
                        case "application/k2-execution-layout+json":
                            model.Layout = await _jsonSerializer.DeserializeAsync<Layout>(section.Body, null, cancellationToken).ConfigureAwait(false);
                            break;

                        case "application/k2-execution-data+json":
                            var deserializedValued = await _jsonSerializer.DeserializeAsync<List<object>>(section.Body, null, cancellationToken).ConfigureAwait(false);
                            // A non-empty list goes to configuration, parameters or properties,
                            // whichever its disposition names first in that order. Empty or
                            // unmarked lists are ignored, and a later match replaces an earlier
                            // one.
                            if (deserializedValued?.Count > 0)
                            {
                                if (contentDisposition.IsTypeOfConfiguration())
                                {
                                    configuration = deserializedValued;
                                }
                                else if (contentDisposition.IsTypeOfParameters())
                                {
                                    parameters = deserializedValued;
                                }
                                else if (contentDisposition.IsTypeOfProperties())
                                {
                                    properties = deserializedValued;
                                }
                            }
                            break;

                        default:
                            // This switch has no message-payload case, so a section of that type
                            // fails an execute request.
                            throw new Exception(Resources.UnsupportedMultipartContentType);
                    }
                }
            }

            // Read next section
            section = await reader.ReadNextSectionAsync(cancellationToken).ConfigureAwait(false);
        }

        // Map attachments into the execute data
        model.Properties = properties.GetExecuteData(attachments);
        // Properties and parameters go through GetExecuteData together with the attachment map;
        // configuration is assigned as it was read.
        model.Parameters = parameters.GetExecuteData(attachments);
        model.Configuration = configuration;

        _logger.MethodComplete();

        return model;
    }

    /// <inheritdoc />
    public MultipartActionResult CreateExecuteMultipartActionResult(ExecuteResponseModel responseModel)
    {
        // Each response gets a fresh GUID string for its MultipartActionResult. Parts keep the
        // order they are added: attachments, layout, event layouts, properties data, then events.
        var multipartResult = new MultipartActionResult(Guid.NewGuid().ToString());

        // Convert and add attachments first
        CreateMultipartAttachmentResult(multipartResult, responseModel.Attachments);

        // Convert and add execution data
        CreateMultiPartExecutionDataResult(multipartResult, responseModel);

        return multipartResult;
    }

    public MultipartActionResult CreateMessageMultipartActionResult(MessageResponseModel responseModel)
    {
        var multipartResult = new MultipartActionResult(Guid.NewGuid().ToString());

        // Convert and add events
        AddEventsLayout(responseModel, multipartResult);
        // Event layouts come before event data, the same relative order the execute response uses,
        // and a message result holds no other parts.
        AddEvents(responseModel, multipartResult);

        return multipartResult;
    }

    /// <summary>
    /// Opens each attachment read-only from its URI's local path and adds it as an octet-stream
    /// part with its file name and id. The streams are not disposed here, and a file that fails to
    /// open stops the loop with earlier parts already added.
    /// </summary>
    private void CreateMultipartAttachmentResult(MultipartActionResult multipartResult, List<Attachment> attachments)
    {
        _logger.MethodStart();

        foreach (var attachment in attachments)
        {
            var content = new MultipartAttachmentContent
            {
                ContentType = "application/octet-stream",
                FileName = attachment.FileName,
                Id = attachment.Id,
                Stream = _fileSystem.File.Open(attachment.Uri.LocalPath, FileMode.Open, FileAccess.Read)
            };

            // add content to multipart result
            multipartResult.Add(content);
        }

        _logger.MethodComplete();
    }

    /// <summary>
    /// Only the layout's Properties are serialized, not the whole Layout object. Event layouts sit
    /// between the layout part and the properties part, and event data comes last.
    /// </summary>
    private void CreateMultiPartExecutionDataResult(MultipartActionResult multipartResult, ExecuteResponseModel responseModel)
    {
        _logger.MethodStart();

        // Add [CALRELIO-Execution-Layout]
        var layout = new MultipartExecuteDataContent
        {
            ContentType = "application/k2-execution-layout+json",
            ContentDispositionName = "layout",
            Content = _jsonSerializer.Serialize(responseModel.Layout.Properties)
        };

        multipartResult.Add(layout);

        AddEventsLayout(responseModel, multipartResult);

        // Add [CALRELIO-Execution-Data]
        var executionData = new MultipartExecuteDataContent
        {
            ContentType = "application/k2-execution-data+json",
            ContentDispositionName = "properties",
            Content = _jsonSerializer.Serialize(responseModel.Properties)
        };

        multipartResult.Add(executionData);

        AddEvents(responseModel, multipartResult);

        _logger.MethodComplete();
    }
    private void AddEventsLayout(IResponseModelWithEvent responseModel, MultipartActionResult multipartResult)
    {
        // Nothing is added when there are no event layouts. Otherwise one part is added per event
        // id, with that id as the part Id, the same Id the matching part from AddEvents carries.
        if (!responseModel.EventResponseModel.EventsLayouts.IsEmpty)
        {
            foreach (var eventId in responseModel.EventResponseModel.EventsLayouts.Keys)
            {
                // Add [CALRELIO-Event-Layout]
                var eventLayout = new MultipartExecuteDataContent
                {
                    ContentType = "application/k2-event-layout+json",
                    ContentDispositionName = "eventLayout",
                    Content = _jsonSerializer.Serialize(responseModel.EventResponseModel.EventsLayouts[eventId]),
                    Id = eventId
                };

                multipartResult.Add(eventLayout);
            }
        }
    }
    private void AddEvents(IResponseModelWithEvent responseModel, MultipartActionResult multipartResult)
    {
        // Mirrors AddEventsLayout for event data: it is skipped when empty and adds one "events"
        // part per event id.
        if (!responseModel.EventResponseModel.Events.IsEmpty)
        {
            foreach (var eventId in responseModel.EventResponseModel.Events.Keys)
            {
                // Add [CALRELIO-Event-Data]
                var eventData = new MultipartExecuteDataContent
                {
                    ContentType = "application/k2-event-data+json",
                    ContentDispositionName = "events",
                    Content = _jsonSerializer.Serialize(responseModel.EventResponseModel.Events[eventId]),
                    Id = eventId
                };

                multipartResult.Add(eventData);
            }
        }
    }

    /// <summary>
    /// Shared by both Generate methods. It streams the section body into attachment storage and
    /// pairs the stored result with the disposition's file name.
    /// </summary>
    internal async Task<Attachment> WriteAttachmentsAsync(
        MultipartSection attachmentSection,
        string fileName,
        CancellationToken cancellationToken)
    {
        _logger.LogTrace(Resources.WritingAttachmentStreamLog + " " + fileName);
        var writtenAttachment = await _attachmentStorageService.WriteAttachmentAsync(
            attachmentSection.Body,
            cancellationToken,
            true)
            .ConfigureAwait(false);

        return new Attachment(fileName, writtenAttachment);
    }
}
