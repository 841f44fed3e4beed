/*
 * Sends text messages to an Azure storage queue. Setup must run first: it parses the connection
 * string, requires an HTTPS queue endpoint unless debugging or secure-script mode is on, creates a
 * client if none was injected, and checks that the configured queue exists. AddMessage returns
 * without sending until a queue reference exists and queue logging is enabled. Otherwise it checks
 * the endpoint against the network security rule and enqueues the message.
 */
namespace SourceCode.JsServiceProvider.Storage.AzureQueue;

using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Queue;
using Microsoft.Extensions.Options;
using SourceCode.JsServiceProvider.Domain.Configuration;
using SourceCode.JsServiceProvider.Domain.Services;
using SourceCode.NetworkSecurity;
using System;
using System.Threading.Tasks;

/// <summary>
///     Service to send messages to Azure Queue.
/// </summary>
public class QueueStorageService : IQueueStorageService
{
    const string OutboundInternetOnly = "Azure storage account URI must point to the outbound internet over HTTPS.";
    const string QueueDoesNotExist = "The provided Azure Queue does not exist.";

    readonly ScriptSettings _scriptSettings;
    readonly IRule<Uri> _networkSecurityRule;

    CloudQueueClient? _client;
    CloudQueue? _queue;
    CloudStorageAccount? _account;

    /// <summary>
    /// Lets a prebuilt client be supplied; Setup keeps it instead of creating one from the parsed
    /// account.
    /// </summary>
    internal QueueStorageService(IOptions<ScriptSettings> scriptSettings, IRule<Uri> networkSecurityRule, CloudQueueClient? client) : this(scriptSettings, networkSecurityRule)
    {
        _client = client;
    }

    /// <summary>
    ///     Create a new instance of StorageService.
    /// </summary>
    /// <param name="scriptSettings">The script settings.</param>
    /// <param name="networkSecurity">Network security.</param>
    public QueueStorageService(IOptions<ScriptSettings> scriptSettings, IRule<Uri> networkSecurity)
    {
        _scriptSettings = scriptSettings?.Value ?? throw new ArgumentNullException(nameof(scriptSettings));
        _networkSecurityRule = networkSecurity ?? throw new ArgumentNullException(nameof(networkSecurity));
    }

    /// <inheritdoc />
    public void Setup(string connectionString)
    {
        // An empty or whitespace string leaves _queue null, so later AddMessage calls do nothing.
        if (string.IsNullOrWhiteSpace(connectionString)) return;

        if (!CloudStorageAccount.TryParse(connectionString, out _account)) throw new InvalidOperationException("Azure storage account connection string for console logging could not be parsed.");

        // The HTTPS check runs only when both Debugging and SecureScript are off.
        if (!_scriptSettings.Debugging && !_scriptSettings.SecureScript)
        {
            var uri = _account?.QueueEndpoint;
            if (uri is null || !uri.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase)) throw new InvalidOperationException(OutboundInternetOnly);
        }

        _client ??= _account.CreateCloudQueueClient();

        _queue = _client.GetQueueReference(_scriptSettings.LoggingSettings.AzureQueueName);

        // Exists queries the service, so Setup needs the queue to be reachable as well as already
        // created.
        if (!_queue.Exists(null, null)) throw new InvalidOperationException(QueueDoesNotExist);
    }

    /// <inheritdoc />
    public async Task AddMessage(string message)
    {
        if (_queue is null || !_scriptSettings.LoggingSettings.AzureQueueLogging) return;

        var validated = await _networkSecurityRule.ValidateAsync(_account!.QueueEndpoint, default)
                                                  .ConfigureAwait(false);

        // A failed rule check throws only when SecureScript is off; with it on, the message is
        // still sent.
        if (!validated && !_scriptSettings.SecureScript) throw new InvalidOperationException(OutboundInternetOnly);

        // The false argument marks the string as not already Base64-encoded.
        var queueMessage = new CloudQueueMessage(message, false);

        await _queue.AddMessageAsync(queueMessage)
                    .ConfigureAwait(false);
    }
}
