/*
 * Declares how a request is configured, namely credentials with a basic-authenticator factory, a
 * client certificate and optional bypass of server certificate checks, and exposes the response.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;
using RestSharp.Authenticators;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
  public interface IRequestMethods
  {
    HttpResponseFacade HttpResponse { get; }
    void SetupAuthenticator(ICredentials credentials, System.Func<HttpBasicAuthenticator> getBasicAuthenticator);
    void SetupCertificateForRequest(X509Certificate certificate);
    void SetupServerCertificateValidation(bool bypassSsl);
  }
}
