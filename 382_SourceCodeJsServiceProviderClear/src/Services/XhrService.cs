/*
 * Runs HTTP requests for scripts in a ClearScript engine, driven by a dynamic script-side state
 * object that carries method, url, headers, body, withCredentials and responseType and exposes
 * callbacks such as setState, update and setError. StartHttpRequest builds an HttpRequestMessage,
 * sorts headers between request and content, optionally adds the configured auth header and builds
 * the body; attachment bodies are first loaded asynchronously from attachment storage. Each
 * asynchronous step is enlisted on the engine's event loop with a continuation built by a Process
 * or Handle method, and most updates to the script are queued as callbacks on that loop. Responses
 * are read as text, or for responseType "blob" as a stream written to attachment storage and
 * exposed as a Blob.
 */
using Microsoft.ClearScript;
using SourceCode.JsServiceProvider.Clearscript.HostObjects;
using SourceCode.JsServiceProvider.Clearscript.Services.Events;
using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Domain.Configuration;
using SourceCode.JsServiceProvider.Domain.Extensions;
using SourceCode.JsServiceProvider.Domain.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace SourceCode.JsServiceProvider.Clearscript.Services
{
    /// <summary>
    /// Keeps no per-request fields; each request's data travels through the closures returned by
    /// the Process and Handle methods, so one instance can serve many requests.
    /// </summary>
    internal class XhrService : IXhrService
    {
        private readonly IJavascriptEngineInternal _engine;
        private readonly Domain.Services.IXhrService _domainXhrService;
        private readonly Domain.Services.IAttachmentStorageService _attachmentStorageService;
        private readonly IBlobService _blobService;
        private readonly ScriptSettings _scriptSettings;
        /// <summary>
        /// External token linked into every request's token together with the XHR timeout.
        /// </summary>
        private readonly CancellationToken _token;
        private HttpClient _httpClient;
        /// <summary>
        /// Lower-case names of headers that HttpClient keeps on HttpContent.Headers rather than on
        /// the request; they are matched against header.ToLower(), so script casing does not
        /// matter. Content-type is handled separately and is not in this set.
        /// </summary>
        private readonly HashSet<string> _contentHeaderNames = new()
        {
            "allow",
            "content-language",
            "content-length",
            "content-location",
            "content-md5",
            "content-range",
            "expires",
            "last-modified",
            "extension-header"
        };
        /// <summary>
        /// Every dependency except the token is required, and a null one throws
        /// ArgumentNullException at construction rather than failing later inside a continuation.
        /// </summary>
        internal XhrService(IJavascriptEngineInternal engine, Domain.Services.IXhrService domainXhrService, ScriptSettings scriptSettings, HttpClient httpClient, Domain.Services.IAttachmentStorageService attachmentStorageService, IBlobService blobService, CancellationToken token)
        {
            _domainXhrService = domainXhrService ?? throw new ArgumentNullException(nameof(domainXhrService));
            _scriptSettings = scriptSettings ?? throw new ArgumentNullException(nameof(scriptSettings));
            _engine = engine ?? throw new ArgumentNullException(nameof(engine));
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _attachmentStorageService = attachmentStorageService ?? throw new ArgumentNullException(nameof(attachmentStorageService));
            _blobService = blobService ?? throw new ArgumentNullException(nameof(blobService));
            _token = token;
        }

        /// <summary>
        /// Reads state.withCredentials leniently: a bool is used as is, a string counts only if
        /// bool.TryParse yields true (so "true" and "True" both pass), and anything else, including
        /// a null state or a missing member, gives false.
        /// </summary>
        private bool GetWithCredentialsFromState(dynamic state)
        {
            if(state is null)
            {
                return false;
            }

            try
            {
                dynamic withCredentialsValue = state.withCredentials;
                if (withCredentialsValue is bool withCredentials)
                {
                    return withCredentials;
                }

                return withCredentialsValue is string withCredentialsString && bool.TryParse(withCredentialsString, out bool parsed) && parsed;
            }
            catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
            {
                // Property doesn't exist on the dynamic object
                return false;
            }
        }

        private(string?, Dictionary<string, string>) ExtractContentRequestHeadersAndSetRequestHeaders(dynamic state, HttpRequestMessage request, bool addAuthorization)
        {
            string? contentType = null;
            Dictionary<string, string> contentRequestHeaders = new Dictionary<string, string>();
            foreach (string? header in state.headers.PropertyNames)
            {
                string value = state.headers[header];
                if (string.Equals(header, "content-type", StringComparison.OrdinalIgnoreCase))
                {
                    contentType = value;
                }
                else if (_contentHeaderNames.Contains(header.ToLower()))
                {
                    contentRequestHeaders.Add(header, value);
                }
                else if (!addAuthorization || !string.Equals(header, _domainXhrService.AuthHeader, StringComparison.OrdinalIgnoreCase))
                {
                    // A refused header is fatal and throws out of StartHttpRequest before anything
                    // is sent.
                    bool added = request.Headers.TryAddSafeValueHeader(header, value);
                    if (!added)
                    {
                        throw new Exception($"Could not add '{header}' header.");
                    }
                }
            }
            return (contentType, contentRequestHeaders);
        }
        /// <summary>
        /// Runs after the script headers are placed, so the auth header comes only from here.
        /// Credentials go only to https URLs; new Uri also throws for a relative or malformed url,
        /// which stops the request synchronously.
        /// </summary>
        private void ValidateAndAddAuthRequestHeader(dynamic state, HttpRequestMessage request, bool addAuthorization)
        {
            if (addAuthorization)
            {
                if (new Uri(state.url).Scheme != "https")
                {
                    throw new Exception($"Https required to send credentials");
                }

                bool added = request.Headers.TryAddSafeValueHeader(_domainXhrService.AuthHeader, _domainXhrService.Auth);
                if (!added)
                {
                    throw new Exception("Could not add Authorization header.");
                }
            }
        }
        /// <summary>
        /// Returns true only when an attachment load was enlisted, in which case ProcessAttachment
        /// later adds the content headers and sends. It returns false otherwise, and the caller
        /// then adds content headers and sends itself.
        /// </summary>
        private bool ConfigureRequestContent(dynamic state, HttpRequestMessage request, string? contentType, Dictionary<string, string> contentRequestHeaders, CancellationToken cancellationToken)
        {
            bool setContentRequestHeaders = false;
            // With no script content-type, a non-empty string is sent as UTF-8 text/plain. With
            // one, the type StringContent sets by default is cleared first, so the script's value
            // replaces it instead of sitting beside it.
            if (state.body is string body && !string.IsNullOrEmpty(body))
            {
                if (contentType is null)
                {
                    request.Content = new StringContent(state.body, Encoding.UTF8, "text/plain");
                }
                else
                {
                    request.Content = new StringContent(body);
                    request.Content.Headers.ContentType = null;
                    request.Content.Headers.TryAddSafeValueHeader("content-type", contentType);
                }
            }
            else if (state.body != null)
            {
                object stateBody = state.body;
                object? secondValue = stateBody;
                var formDataEntries = new Dictionary<string, string>();
                var formFileKeyName = string.Empty;
                // String entries become form fields, and the last Blob entry becomes the file
                // part, named by its key when that key is not null. With no Blob, secondValue
                // stays the FormData itself and the conversion below decides.
                if (stateBody is FormData formData)
                {

                    foreach (var formItem in formData.Entries)
                    {
                        if (formItem.Value is Blob blob)
                        {
                            if (formItem.Key is not null)
                                formFileKeyName = formItem.Key;
                            secondValue = blob;
                        }
                        else if(formItem.Value is string itemValue)
                        {
                            formDataEntries.Add(formItem.Key, itemValue);
                        }
                    }
                }
                try
                {
                    // Conversion errors, a null result and synchronous failures while enlisting
                    // all land in the catch, which reports attachment-not-found to the script and
                    // ends at Done.
                    var converter = new TypeConverter();
                    IAttachmentModel? attachment = converter.ConvertFromJs(Types.Attachment, secondValue) as IAttachmentModel;
                    if(attachment is null)
                    {
                        throw new ArgumentException("Attachment is not valid.");
                    }
                    // The storage read runs asynchronously, and the continuation from
                    // ProcessAttachment picks up the resulting stream on the event loop.
                    _engine.CurrentEventLoop.EnlistAwaiter(_attachmentStorageService.GetAttachmentAsync(attachment.Uri).GetAwaiter(), ProcessAttachment(state, attachment, request, contentType, contentRequestHeaders, formDataEntries, formFileKeyName, cancellationToken));
                    setContentRequestHeaders = true;
                }
                catch (Exception)
                {
                    _engine.CurrentEventLoop.QueueCallback(() =>
                    {
                        state.send = false;
                        state.setAttachmentNotFound();
                        state.setState(XhrReadyState.Done);
                    });
                }
            }
            return setContentRequestHeaders;
        }

        /// <summary>
        /// Builds the continuation for an attachment body. With no script content-type, or one
        /// containing "multipart", it sends multipart/form-data: each string entry as a field, then
        /// the stream as a file part named by formFileKeyName or "file" and carrying the
        /// attachment's file name. The script's multipart value is not applied, because
        /// MultipartFormDataContent supplies its own type and boundary. Any other content-type
        /// sends the raw stream under that type.
        /// </summary>
        private Action<EventLoop, ValueTaskAwaiter<Stream>> ProcessAttachment(dynamic state, IAttachmentModel attachment, HttpRequestMessage request, string? contentType, Dictionary<string, string> contentRequestHeaders, Dictionary<string, string> formDataEntries, string formFileKeyName, CancellationToken cancellationToken)
        {
            return (el, aw) =>
            {
                try
                {
                    Stream stream = aw.GetResult();
                    if (contentType is null || contentType.ToLower().Contains("multipart"))
                    {
                        MultipartFormDataContent content = new MultipartFormDataContent();
                        foreach (var entry in formDataEntries)
                        {
                            content.Add(new StringContent(entry.Value), entry.Key);
                        }
                        content.Add(new StreamContent(stream), string.IsNullOrWhiteSpace(formFileKeyName)? $"file": formFileKeyName, attachment.FileName);
                        request.Content = content;
                    }
                    else
                    {
                        request.Content = new StreamContent(stream);
                        request.Content.Headers.ContentType = null;
                        request.Content.Headers.TryAddSafeValueHeader("content-type", contentType);
                    }

                    // Content headers can be added only now that request.Content exists.
                    SetContentRequestHeaders(request, contentRequestHeaders);

                    SendRequestIfAllowed(state, request, cancellationToken);
                }
                catch (Exception)
                {
                    _engine.CurrentEventLoop.QueueCallback(() =>
                    {
                        state.send = false;
                        state.setError(ConvertExceptionToJsError(new Exception("Attachment not found")));
                        state.setState(XhrReadyState.Done);
                    });
                }
            };
        }
        /// <summary>
        /// Adds the collected content-level headers to request.Content. An empty collection never
        /// throws. With no content, any such header throws; for example, a content-language header
        /// on a bodiless GET fails the request.
        /// </summary>
        private void SetContentRequestHeaders(HttpRequestMessage request, Dictionary<string, string> contentRequestHeaders)
        {
            foreach (var contentRequestHeader in contentRequestHeaders)
            {
                if (request.Content is null || !request.Content.Headers.TryAddSafeValueHeader(contentRequestHeader.Key, contentRequestHeader.Value))
                {
                    throw new Exception($"Could not add '{contentRequestHeader.Key}' header.");
                }
            }
        }
        /// <summary>
        /// Copies response, content and trailing headers into state.responseHeaders, then moves the
        /// script to HeadersReceived. Unlike most updates here, this runs directly inside the
        /// continuation rather than through QueueCallback. A null response does nothing, and a null
        /// state throws.
        /// </summary>
        private void SetAllResponseHeaders(dynamic state, HttpResponseMessage response)
        {
            if (response is null)
                return;
            if (state is null)
                throw new ArgumentNullException(nameof(state));
            SetResponseHeadersCollection(state, response.Headers);
            SetResponseHeadersCollection(state, response.Content?.Headers);
            SetResponseHeadersCollection(state, response.TrailingHeaders);
            state.setState(XhrReadyState.HeadersReceived);

        }
        /// <summary>
        /// Multi-valued headers are joined with ", ", so Vary values "Accept" and "Origin" become
        /// "Accept, Origin". Entries with a null value are skipped.
        /// </summary>
        private void SetResponseHeadersCollection(dynamic state, HttpHeaders? headers)
        {
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    if (header.Value != null)
                    {
                        state.responseHeaders[header.Key] = string.Join(", ", header.Value);
                    }
                }
            }
        }
        /// <summary>
        /// Called by the script to send. The steps must stay in this order: script headers are
        /// placed before the auth header, the body is built before content headers, and content
        /// headers come before sending. Errors in header handling, or a bad method or url,
        /// propagate synchronously to the caller; later failures reach the script only through its
        /// state callbacks.
        /// </summary>
        public void StartHttpRequest(dynamic state)
        {
            string verb = state.method;
            string url = state.url;

            //With credentials
            bool setWithCredentials = GetWithCredentialsFromState(state);

            // message
            var request = new HttpRequestMessage(new HttpMethod(verb), url);


            // An empty or whitespace Auth makes withCredentials a no-op.
            bool addAuthorization = setWithCredentials && !string.IsNullOrWhiteSpace(_domainXhrService.Auth);

            var headersResult = ExtractContentRequestHeadersAndSetRequestHeaders(state, request, addAuthorization);
            string? contentType = headersResult.Item1;
            Dictionary<string, string> contentRequestHeaders = headersResult.Item2;

            ValidateAndAddAuthRequestHeader(state, request, addAuthorization);

            // The linked source is not disposed here, since sends enlisted from here run later on
            // the event loop with its token. The timeout and the external token reach that token
            // only through this source.
            CancellationToken cancellationToken = GetCombinedCancellationTokenSource(_token, _scriptSettings.XHRTimeout).Token;
            // For an attachment body, sending is deferred to the ProcessAttachment continuation.
            bool setContentRequestHeaders = ConfigureRequestContent(state, request, contentType, contentRequestHeaders, cancellationToken);

            if (!setContentRequestHeaders)
            {
                SetContentRequestHeaders(request, contentRequestHeaders);
                SendRequestIfAllowed(state, request, cancellationToken);
            }
        }

        /// <summary>
        /// With SecureScript off, ValidateNetworkSecurityRuleAsync checks the request first, and
        /// ProcessRequest sends it only on true. With SecureScript on, the request is sent straight
        /// away. ResponseHeadersRead lets the continuation run once headers arrive, before the body
        /// has been read.
        /// </summary>
        private void SendRequestIfAllowed(dynamic state, HttpRequestMessage httpRequest, CancellationToken cancellationToken)
        {
            if (!_scriptSettings.SecureScript)
            {
                _engine.CurrentEventLoop.EnlistAwaiter(_domainXhrService.ValidateNetworkSecurityRuleAsync(httpRequest).GetAwaiter(), ProcessRequest(state, httpRequest, cancellationToken));
            }
            else
            {
                _engine.CurrentEventLoop.EnlistAwaiter(_httpClient.SendAsync(httpRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken).GetAwaiter(), ProcessResponse(state));
            }
        }

        /// <summary>
        /// A false rule result disposes the unsent request and queues setSameSubnet, then Done. A
        /// true result sends with the same linked token.
        /// </summary>
        private Action<EventLoop, TaskAwaiter<bool>> ProcessRequest(dynamic state, HttpRequestMessage httpRequest, CancellationToken cancellationToken)
        {
            return (el, aw) =>
            {
                if (!aw.GetResult())
                {
                    using (httpRequest)
                    {
                        el.QueueCallback(() =>
                        {
                            state.setSameSubnet();
                            state.send = false;
                            state.setState(XhrReadyState.Done);
                        });
                    }
                }
                else
                {
                    _engine.CurrentEventLoop.EnlistAwaiter(_httpClient.SendAsync(httpRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken).GetAwaiter(), ProcessResponse(state));
                }
            };
        }

        /// <summary>
        /// Handles the send result. It stores the request URI with its fragment dropped
        /// (GetLeftPart(UriPartial.Query) keeps scheme, host, path and query), then reads the body
        /// as a stream or as a string. Send failures, including cancellation by the linked timeout
        /// token, become setError then Done, and any response is disposed.
        /// </summary>
        private Action<EventLoop, TaskAwaiter<HttpResponseMessage>> ProcessResponse(dynamic state)
        {
            return (el, aw) =>
            {
                EventLoop callbackEventLoop = _engine.CurrentEventLoop;
                // Points the blob service at this loop before any Blob is created for this
                // response.
                _blobService.CurrentEventLoop = callbackEventLoop;
                HttpResponseMessage? responseMessage = null;
                try
                {
                    responseMessage = aw.GetResult();

                    callbackEventLoop.QueueCallback(() =>
                    {
                        state.setResponseUrl(responseMessage.RequestMessage?.RequestUri?.GetLeftPart(UriPartial.Query));

                    });

                    // Only the exact string "blob" selects stream handling; a missing or
                    // non-string responseType falls back to text.
                    string? responseType = state.responseType as string;
                    if (responseType != null && responseType == "blob")
                    {
                        el.EnlistAwaiter(responseMessage.Content.ReadAsStreamAsync().GetAwaiter(), HandleReadAsStreamAsyncAwaiter(state, responseMessage));
                    }
                    else
                    {
                        el.EnlistAwaiter(responseMessage.Content.ReadAsStringAsync().GetAwaiter(), HandleReadAsStringAsyncAwaiter(state, responseMessage));
                    }
                }
                catch (Exception e)
                {
                    using (responseMessage)
                    {
                        el.QueueCallback(() =>
                        {
                            state.send = false;
                            state.setError(ConvertExceptionToJsError(e));
                            state.setState(XhrReadyState.Done);
                        });
                    }
                }
            };
        }

        /// <summary>
        /// Blob path: publishes headers, queues Loading, then writes the stream to attachment
        /// storage and continues in HandleStreamResponseContent. If the read fails or attachments
        /// are disabled, the response and stream are disposed and the script gets setError, then
        /// Done.
        /// </summary>
        private Action<EventLoop, TaskAwaiter<Stream>> HandleReadAsStreamAsyncAwaiter(dynamic state, HttpResponseMessage responseMessage)
        {
            return (el, aw) =>
            {
                Stream? stream = null;
                try
                {
                    SetAllResponseHeaders(state, responseMessage);

                    stream = aw.GetResult();

                    el.QueueCallback(() =>
                    {
                        state.send = false;
                        state.setState(XhrReadyState.Loading);
                    });

                    // The check runs after headers and Loading are already queued, so the script
                    // sees Loading before this error. Done follows the error.
                    if (_scriptSettings.DisableAttachments)
                    {
                        throw new Exception("Attachments support is disabled.");
                    }

                    el.EnlistAwaiter(_attachmentStorageService.WriteAttachmentAsync(stream).GetAwaiter(), HandleStreamResponseContent(state, responseMessage, stream, el));
                }
                catch (Exception ex)
                {
                    // stream is still null if the read itself failed, which using accepts.
                    using (responseMessage)
                    using (stream)
                    {
                        el.QueueCallback(() =>
                        {
                            state.setError(ConvertExceptionToJsError(ex));
                            state.send = false;
                            state.setState(XhrReadyState.Done);
                        });
                    }
                }
            };
        }

        /// <summary>
        /// Turns the stored attachment's URI into a Blob from its AbsoluteUri and passes the status
        /// code and the Blob to state.update. The catch queues only setError, and the finally
        /// queues send=false and Done on both paths, so the script ends at Done after either the
        /// update or the error.
        /// </summary>
        private Action<EventLoop, ValueTaskAwaiter<Uri>> HandleStreamResponseContent(dynamic state, HttpResponseMessage responseMessage, Stream stream, EventLoop el)
        {
            return (eventLoop, aw) =>
            {
                try
                {
                    Uri uri = aw.GetResult();
                    Blob blob = _blobService.CreateBlob(uri.AbsoluteUri);
                    eventLoop.QueueCallback(() =>
                    {
                        state.update((int)responseMessage.StatusCode, blob);
                    });
                }
                catch (Exception ex)
                {
                    using (responseMessage)
                    using (stream)
                    {
                        el.QueueCallback(() =>
                        {
                            state.setError(ConvertExceptionToJsError(ex));
                        });
                    }
                }
                finally
                {
                    el.QueueCallback(() =>
                    {
                        state.send = false;
                        state.setState(XhrReadyState.Done);
                    });
                }
            };
        }

        /// <summary>
        /// Text path: headers are set before GetResult, so they reach the script even if reading
        /// the body then fails. That failure is reported as setError, then Done, and the response
        /// is disposed.
        /// </summary>
        private Action<EventLoop, TaskAwaiter<string>> HandleReadAsStringAsyncAwaiter(dynamic state, HttpResponseMessage responseMessage)
        {
            return (el, aw) =>
            {
                string? responseBody = null;
                try
                {
                    SetAllResponseHeaders(state, responseMessage);
                    responseBody = aw.GetResult();
                    el.QueueCallback(() =>
                    {
                        state.send = false;
                        state.setState(XhrReadyState.Loading);
                    });

                    // HandleTextResponseContent takes over disposing responseMessage.
                    HandleTextResponseContent(state, responseMessage, responseBody, el);
                }
                catch (Exception ex)
                {
                    using (responseMessage)
                    {
                        el.QueueCallback(() =>
                        {
                            state.setError(ConvertExceptionToJsError(ex));
                            state.send = false;
                            state.setState(XhrReadyState.Done);
                        });
                    }
                }
            };
        }

        /// <summary>
        /// Queues update(statusCode, body) and then Done; a 404 with body "not found" gives
        /// update(404, "not found") followed by Done. statusCode is read before queuing, so no
        /// callback touches the response, which is disposed as soon as the last callback is queued.
        /// </summary>
        private void HandleTextResponseContent(dynamic state, HttpResponseMessage responseMessage, string responseBody, EventLoop el)
        {
            try
            {
                int statusCode = (int)responseMessage.StatusCode;

                el.QueueCallback(() =>
                {
                    state.update(statusCode, responseBody);
                });
            }
            catch (Exception ex)
            {
                el.QueueCallback(() =>
                {
                    state.setError(ConvertExceptionToJsError(ex));
                });
            }
            finally
            {
                using (responseMessage)
                {
                    el.QueueCallback(() =>
                    {
                        state.send = false;
                        state.setState(XhrReadyState.Done);
                    });
                }
            }
        }

        /// <summary>
        /// Returns a source that cancels when the external token fires or after timeout
        /// milliseconds. With an XHRTimeout of 30000, for example, it cancels 30 seconds after
        /// StartHttpRequest creates it. The clock includes any attachment load and security check,
        /// but only SendAsync observes the token; body reads do not.
        /// </summary>
        private CancellationTokenSource GetCombinedCancellationTokenSource(CancellationToken externalCancellationToken, int timeout)
        {
            CancellationTokenSource timeoutCancellationTokenSource = new CancellationTokenSource(timeout);
            return CancellationTokenSource.CreateLinkedTokenSource(externalCancellationToken, timeoutCancellationTokenSource.Token);
        }

        /// <summary>
        /// Builds the plain { message, name: "Error" } object passed to setError; a null exception
        /// or null message becomes an empty message.
        /// </summary>
        private dynamic ConvertExceptionToJsError(Exception? e)
        {
            return new { message = e?.Message ?? string.Empty, name = "Error" };
        }

        /// <summary>
        /// Accepts only absolute http or https URIs. Relative paths, other schemes such as ftp or
        /// file, and unparsable strings give false.
        /// </summary>
        public bool ValidateUri(string uri)
        {
            if (Uri.TryCreate(uri, UriKind.Absolute, out var validatedUri))
            {
                return validatedUri?.Scheme == Uri.UriSchemeHttp || validatedUri?.Scheme == Uri.UriSchemeHttps;
            }

            return false;
        }

        /// <summary>
        /// A script object counts only when its filename converts to a string and its content
        /// converts to an attachment. Otherwise only Blob and FormData instances count, so null
        /// gives false.
        /// </summary>
        internal bool IsAttachmentType(object? dynamic)
        {
            if (dynamic is IScriptObject scriptObject)
            {
                TypeConverter converter = new();
                object? filename = converter.ConvertFromJs<string>(scriptObject.GetProperty("filename"));
                object? attachment = converter.ConvertFromJs(Types.Attachment, scriptObject.GetProperty("content"));
                return filename != null && attachment != null;
            }

            return dynamic is Blob || dynamic is FormData;
        }
    }
}
