/*
 * Contract for a client that builds script and service URIs from a base address and sends requests
 * over HTTP. SendScript takes an HTTP method, a file URL, a file name and base64 content and
 * yields a Guid, while SendAndHandle sends a prepared request and yields a string.
 */
using SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.JsServiceProvider.Models;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using uri = System.Uri;

namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.JsServiceProvider
{
    public interface IJsspClient
    {
        uri BaseAddress { get; }

        UriBuilder GetScriptUriBuilder(
            string scriptName);

        UriBuilder GetServicesUriBuilderForScript(
            Guid scriptId);

        Task<string> SendAndHandle(
            HttpRequestMessage request, string fileName);

        Task<Guid> SendScript(
            HttpMethod method,
            string fileUrl,
            string fileName,
            string base64File);
    }
}
