/*
 * Hosts the service's own Program in an in-process test server and sends requests straight into
 * it, so a client certificate can be put on the connection. Settings and Scripts must be filled
 * before the first request, since ConfigureWebHost applies them when the host is built. SendAsync
 * builds each request context by hand. UploadAsync, DescribeAsync and ExecuteAsync build the API
 * routes under the fixed Environment id and send them with OwnerCertificate.
 */
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SourceCode.JsServiceProvider.Host;
using SourceCode.JsServiceProvider.Repository.SqlDapper;

namespace SourceCode.JsServiceProvider.Tests;

/// <summary>
/// Runs the host's own Program in process. Scripts, when given, replace the SQL Server repository, which this machine
/// cannot reach; settings are laid over the shipped appsettings.json.
/// </summary>
public sealed class HostFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// A fixed environment id, placed in every route the helpers build.
    /// </summary>
    public const string Environment = "6f9a3c1e-2b7d-4e5f-8a90-1c2d3e4f5a6b";

    /// <summary>
    /// A client certificate whose subject the shipped settings allow.
    /// </summary>
    public static readonly X509Certificate2 OwnerCertificate = CreateCertificate("CN=Environment Owner, O=CALRELIO");

    /// <summary>
    /// When null, the host keeps its real repository.
    /// </summary>
    public InMemoryScripts? Scripts { get; init; }

    /// <summary>
    /// These keys are added as the last configuration source, so they override the shipped values
    /// of the same keys.
    /// </summary>
    public Dictionary<string, string?> Settings { get; } = new();

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(Settings));
        if (Scripts != null)
        {
            // Test services are registered after the app's own, so this singleton is the one
            // resolved for the repository interface.
            builder.ConfigureTestServices(services => services.AddSingleton<IJsServiceProviderRepository>(Scripts));
        }
    }

    public static X509Certificate2 CreateCertificate(string subject)
    {
        // The 2048-bit key is disposed when the method returns.
        using var key = RSA.Create(2048);
        var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // The certificate is valid from a day back to a day ahead, so small clock differences do
        // not make it not yet valid.
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
    }

    /// <summary>
    /// Sends a request over the test server's connection, which carries the client certificate.
    /// </summary>
    public async Task<(int Status, string ContentType, string Body)> SendAsync(string method, string path, HttpContent? content = null, X509Certificate2? certificate = null, IDictionary<string, string>? headers = null)
    {
        // The body is read in full up front because the context callback below is synchronous;
        // with no content, the body is an empty array.
        var body = content == null ? [] : await content.ReadAsByteArrayAsync();
        var context = await Server.SendAsync(c =>
        {
            // A null certificate leaves the connection without a client certificate.
            c.Connection.ClientCertificate = certificate;
            c.Request.Method = method;
            c.Request.Path = path;
            c.Request.Body = new MemoryStream(body);
            c.Request.ContentLength = body.Length;
            if (content?.Headers.ContentType != null)
            {
                // The content type is copied with its parameters, so a multipart boundary reaches
                // the server.
                c.Request.ContentType = content.Headers.ContentType.ToString();
            }
            // No headers means an empty dictionary, and each header set here replaces any existing
            // value of the same name.
            foreach (var (name, value) in headers ?? new Dictionary<string, string>())
            {
                c.Request.Headers[name] = value;
            }
        });

        using var reader = new StreamReader(context.Response.Body);
        // A missing response content type becomes an empty string.
        return (context.Response.StatusCode, context.Response.ContentType ?? string.Empty, await reader.ReadToEndAsync());
    }

    public Task<(int Status, string ContentType, string Body)> UploadAsync(string name, string script, X509Certificate2? certificate = null)
    {
        // The upload is a multipart form with a single field named "file", whose filename is the
        // script name plus ".js".
        var form = new MultipartFormDataContent { { new StringContent(script), "file", name + ".js" } };
        return SendAsync("PUT", $"/api/v1/environments/{Environment}/scripts/{name}", form, certificate ?? OwnerCertificate);
    }

    /// <summary>
    /// Posts an empty JSON object to the schema route of the given script.
    /// </summary>
    public Task<(int Status, string ContentType, string Body)> DescribeAsync(string scriptId)
        => SendAsync("POST", $"/api/v1/environments/{Environment}/services/{scriptId}/schema", JsonContent("{}"), OwnerCertificate);

    /// <summary>
    /// Posts an execute request as the multipart body the provider reads: the layout, then the property values.
    /// </summary>
    public Task<(int Status, string ContentType, string Body)> ExecuteAsync(string scriptId, string objectName, string method, string layout, string properties, IDictionary<string, string>? headers = null)
    {
        // A fixed boundary and the "mixed" subtype; the sections go in the order they are listed.
        var body = new MultipartContent("mixed", "execute-boundary")
        {
            Section("application/k2-execution-layout+json", "layout", layout),
            Section("application/k2-execution-data+json", "properties", properties)
        };
        return SendAsync("POST", $"/api/v1/environments/{Environment}/services/{scriptId}/execute/{objectName}/{method}", body, OwnerCertificate, headers);
    }

    private static StringContent JsonContent(string json) => new(json, System.Text.Encoding.UTF8, "application/json");

    /// <summary>
    /// Each section gets its own media type and a form-data disposition that carries its name.
    /// </summary>
    private static StringContent Section(string contentType, string name, string json)
    {
        var section = new StringContent(json);
        section.Headers.ContentType = new MediaTypeHeaderValue(contentType);
        section.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = name };
        return section;
    }
}
