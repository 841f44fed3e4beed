/*
 * Provides the hosting shared by the API tests: Requests makes client certificates and sends
 * requests into a TestServer, and the two factories start each service's Program in process. A
 * test builds a factory, sends through Server.SendAsync with one of the certificates, and reads
 * the returned status, content type and body. With Sqlite set, ConfigurationApi replaces the
 * repository factory, so every repository works on one open in-memory SQLite connection that lives
 * as long as the factory.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SourceCode.Configuration.Interfaces;
using SourceCode.Configuration.Repository;

namespace SourceCode.Configuration.Api.Tests;

/// <summary>
/// Requests over the test server's connection, which carries the client certificate.
/// </summary>
internal static class Requests
{
    /// <summary>
    /// Two self-signed certificates, made once per test run, that differ only in their subject; the
    /// tests expect the services to treat them differently.
    /// </summary>
    public static readonly X509Certificate2 EnvironmentOwner = Create("CN=Environment Owner, O=CALRELIO");
    public static readonly X509Certificate2 RegionOwner = Create("CN=Region Owner, O=CALRELIO");

    private static X509Certificate2 Create(string subject)
    {
        // Each certificate gets a fresh 2048-bit RSA key and is valid from one day ago to one day
        // ahead, so it is valid whenever the tests use it.
        using var key = RSA.Create(2048);
        return new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
    }

    public static async Task<(int Status, string ContentType, byte[] Body)> SendAsync(this TestServer server, string method, string path, string json = null, X509Certificate2 certificate = null)
    {
        // With no JSON the body is empty and no content type is set, as for a GET.
        var body = json == null ? [] : Encoding.UTF8.GetBytes(json);
        var context = await server.SendAsync(c =>
        {
            c.Connection.ClientCertificate = certificate;
            c.Request.Method = method;
            // Splits at the first '?' so the query goes to QueryString instead of staying in Path.
            // For example, /variables?variableToken=Missing gives Path /variables and QueryString
            // ?variableToken=Missing.
            var query = path.IndexOf('?');
            c.Request.Path = query < 0 ? path : path[..query];
            c.Request.QueryString = new Microsoft.AspNetCore.Http.QueryString(query < 0 ? null : path[query..]);
            c.Request.Body = new MemoryStream(body);
            c.Request.ContentLength = body.Length;
            c.Request.ContentType = json == null ? null : "application/json";
        });

        // Copies the whole response body; ContentType falls back to an empty string so callers can
        // compare it without a null check.
        using var content = new MemoryStream();
        await context.Response.Body.CopyToAsync(content);
        return (context.Response.StatusCode, context.Response.ContentType ?? string.Empty, content.ToArray());
    }

    /// <summary>
    /// Decodes the body as UTF-8, for content checks and for assertion messages.
    /// </summary>
    public static string Text(this (int Status, string ContentType, byte[] Body) response) => Encoding.UTF8.GetString(response.Body);
}

/// <summary>
/// The configuration API's own Program in process, over its shipped appsettings.json. With Sqlite set, the
/// repositories work on an in-memory SQLite database instead of the SQL Server that this machine lacks.
/// </summary>
public sealed class ConfigurationApi : WebApplicationFactory<Program>
{
    /// <summary>
    /// Opened only when Sqlite is set. It stays open until Dispose, because closing it would
    /// discard the in-memory database.
    /// </summary>
    private SqliteConnection _connection;

    public bool Sqlite { get; init; }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // Runs when the server is first built, so Sqlite must be set at construction, which its
        // init accessor enforces.
        if (Sqlite)
        {
            _connection = new SqliteConnection("Data Source=:memory:");
            _connection.Open();
            // Test services are applied after Program's own, so this singleton takes the place of
            // the shipped IRepositoryFactory when it is resolved.
            builder.ConfigureTestServices(services => services.AddSingleton<IRepositoryFactory>(provider => new SqliteRepositories(_connection, provider.GetRequiredService<IDataProtectionProvider>())));
        }
    }

    protected override void Dispose(bool disposing)
    {
        // The host stops first, and then the connection it used is closed.
        base.Dispose(disposing);
        _connection?.Dispose();
    }

    internal static ConfigurationContext CreateContext(SqliteConnection connection)
    {
        // Every call makes a new context on the given connection. EnsureCreated builds the schema
        // only when it is missing, so later contexts see the same tables and rows.
        var context = new ConfigurationContext(new DbContextOptionsBuilder<ConfigurationContext>().UseSqlite(connection).Options);
        context.Database.EnsureCreated();
        return context;
    }

    private sealed class SqliteRepositories(SqliteConnection connection, IDataProtectionProvider protection) : IRepositoryFactory
    {
        /// <summary>
        /// One repository per environment id, each on its own context over the shared connection,
        /// with a "tests" protector from the host's data protection.
        /// </summary>
        public IConfigurationRepository GetRepository(Guid environmentId) => new ConfigurationRepository(environmentId, CreateContext(connection), protection.CreateProtector("tests"));
    }
}

/// <summary>
/// The PDF converter's own Program in process; its browser is the machine's Chromium, shut down with the host.
/// </summary>
public sealed class PdfConverterApi : WebApplicationFactory<SourceCode.PdfConverter.Api.Program>
{
    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // Sets both browser timeouts to 20000 through in-memory configuration, which is layered
        // over the app's own settings.
        builder.ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string> { ["Configuration:BrowserInitilizationTimeout"] = "20000", ["Configuration:BrowserLoadTimeout"] = "20000" }));
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // Shuts down the process-wide browser once the host is gone.
        CefSharp.Cef.Shutdown();
    }
}
