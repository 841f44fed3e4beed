/*
 * Small HTTP client abstraction over a base address with GET, PUT and DELETE; PUT and DELETE can
 * take an optional entity tag.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System;

namespace SourceCode.WebDesigner.Config.EventPlatform
{
  public interface IHttpProxy : IDisposable
  {
    Uri BaseAddress { get; }
    Task<HttpResponseMessage> PutAsync(string requestUri, HttpContent content, EntityTagHeaderValue etag = null);
    Task<HttpResponseMessage> GetAsync(string requestUri);
    Task<HttpResponseMessage> DeleteAsync(string requestUri, EntityTagHeaderValue etag = null);
  }
}
