/*
 * Maps an exception raised while serving a given request to an HttpResponseException that the
 * caller can throw.
 */
using System.Net.Http;
using System.Web.Http;

namespace SourceCode.Services.WebApi
{
    // Translates .NET error into a HTTP error
    public interface ITranslateErrors
    {
        HttpResponseException TranslateForRequest(System.Exception exception, HttpRequestMessage request);
    }
}
