/*
 * Checks where the console output of scripts goes. With queue logging on, the connection string in
 * the request header names an Azure Storage queue, and LocalHttpServer plays that queue endpoint.
 * A secured host posts the log line there. An unsecured host refuses a plain-HTTP endpoint and
 * sends nothing. CombinedJavascriptLogger is tested on its own with a repository that fails the
 * first write, to show that entries survive a failed flush.
 */
using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Domain.Services;
using SourceCode.JsServiceProvider.Host.V1.Services.Logging;
using SourceCode.JsServiceProvider.Repository.SqlDapper;
using Xunit;

namespace SourceCode.JsServiceProvider.Tests;

public class QueueLoggingTests
{
    /// <summary>
    /// A storage account on the local queue server; the key is any base64 text, as the server checks no signature.
    /// </summary>
    private static Dictionary<string, string> AccountHeader(int port) => new()
    {
        ["X-CALRELIO-LoggingStorageAccount"] = $"DefaultEndpointsProtocol=http;AccountName=jssp;AccountKey={Convert.ToBase64String(new byte[32])};QueueEndpoint=http://127.0.0.1:{port}/jssp"
    };

    /// <summary>
    /// POST gets a 201 with a QueueMessagesList reply shaped like the storage service's answer to
    /// an enqueue; any other method gets an empty 200.
    /// </summary>
    private static LocalHttpServer QueueServer() => new(request => request.HttpMethod == "POST"
        ? (201, "<?xml version=\"1.0\" encoding=\"utf-8\"?><QueueMessagesList><QueueMessage><MessageId>1</MessageId><InsertionTime>Mon, 01 Jan 2024 00:00:00 GMT</InsertionTime><ExpirationTime>Mon, 08 Jan 2024 00:00:00 GMT</ExpirationTime><PopReceipt>r</PopReceipt><TimeNextVisible>Mon, 01 Jan 2024 00:00:00 GMT</TimeNextVisible></QueueMessage></QueueMessagesList>")
        : (200, ""));

    /// <summary>
    /// Turns on logging to the Azure queue "logs"; the flag sets ScriptSettings:SecureScript, which
    /// decides whether a plain-HTTP loopback endpoint is accepted.
    /// </summary>
    private static HostFactory Host(bool secured)
    {
        var host = new HostFactory { Scripts = new InMemoryScripts() };
        host.Settings["ScriptSettings:SecureScript"] = secured.ToString();
        host.Settings["ScriptSettings:LoggingSettings:Enabled"] = "true";
        host.Settings["ScriptSettings:LoggingSettings:AzureQueueLogging"] = "true";
        host.Settings["ScriptSettings:LoggingSettings:AzureQueueName"] = "logs";
        return host;
    }

    [Fact]
    public async Task Script_console_output_goes_to_the_storage_queue_of_the_request()
    {
        using var queue = QueueServer();
        await using var host = Host(secured: true);
        var scriptId = (await host.UploadAsync("calculator", HostTests.Calculator)).Body;
        await host.DescribeAsync(scriptId);

        // The queue endpoint's path /jssp plus the queue name "logs" gives the /jssp/logs/messages
        // path checked below.
        var result = await host.ExecuteAsync(scriptId, "calc", "add", """{"properties":["a","b"]}""", "[1,1]", AccountHeader(queue.Port));

        Assert.Equal(200, result.Status);
        // Logging is asynchronous, so this waits up to 50 × 100 ms = 5 seconds for the POST to
        // arrive.
        for (var i = 0; i < 50 && !queue.Requests.Any(r => r.Method == "POST"); i++)
        {
            await Task.Delay(100);
        }
        var message = Assert.Single(queue.Requests, r => r.Method == "POST");
        Assert.StartsWith("/jssp/logs/messages", message.Path);
        // The message text in the XML body is base64, and decoding it gives the log line, which
        // carries the level and ends with the script's console text.
        var text = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(System.Xml.Linq.XElement.Parse(message.Body).Element("MessageText")!.Value));
        Assert.Contains("[info]", text);
        Assert.EndsWith("] adding", text);
    }

    [Fact]
    public async Task A_storage_account_over_plain_http_is_refused_unless_scripts_are_secured()
    {
        using var queue = QueueServer();
        await using var host = Host(secured: false);
        var scriptId = (await host.UploadAsync("calculator", HostTests.Calculator)).Body;
        await host.DescribeAsync(scriptId);

        // With SecureScript false, the plain-HTTP queue endpoint fails the whole execution with
        // 500, and the queue server sees no request at all.
        var result = await host.ExecuteAsync(scriptId, "calc", "add", """{"properties":["a","b"]}""", "[1,1]", AccountHeader(queue.Port));

        Assert.Equal(500, result.Status);
        Assert.Contains("must point to the outbound internet over HTTPS", result.Body);
        Assert.Empty(queue.Requests);
    }

    [Fact]
    public async Task Logs_whose_first_flush_fails_are_written_on_a_later_tick()
    {
        var repository = new FailingOnceRepository();
        // NoQueue drops queue output, so only the database path is exercised; the first
        // WriteLogsAsync throws, and the entry must still be written by a later flush within the
        // 5-second wait.
        await using var logger = new CombinedJavascriptLogger(repository, new NoQueue());
        logger.Log(new ScriptLog { LogLevel = "info", Message = "adding" });

        for (var i = 0; i < 50 && repository.Written.Count == 0; i++)
        {
            await Task.Delay(100);
        }

        Assert.Equal("adding", Assert.Single(repository.Written).Message);
    }

    /// <summary>
    /// A database that refuses the first write, as one briefly unreachable does.
    /// </summary>
    private sealed class FailingOnceRepository : IDatabaseLoggerRepository
    {
        /// <summary>
        /// Counted with Interlocked so that only the very first call throws, even if flushes
        /// overlap.
        /// </summary>
        private int _calls;

        public List<ScriptLog> Written { get; } = new();

        public Task WriteLogsAsync(IEnumerable<ScriptLog> messages, CancellationToken ct = default)
        {
            if (Interlocked.Increment(ref _calls) == 1)
            {
                throw new TimeoutException("The database did not answer.");
            }
            // Flushes may run on other threads, so the list is locked while entries are added.
            lock (Written) Written.AddRange(messages);
            return Task.CompletedTask;
        }

        public Task WriteLogAsync(ScriptLog message, CancellationToken ct = default) => WriteLogsAsync(new[] { message }, ct);
    }

    private sealed class NoQueue : IQueueStorageService
    {
        public void Setup(string connectionString) { }

        public Task AddMessage(string message) => Task.CompletedTask;
    }
}
