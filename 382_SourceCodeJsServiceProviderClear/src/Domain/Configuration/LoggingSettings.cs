namespace SourceCode.JsServiceProvider.Domain.Configuration;

/// <summary>
/// Where and from which level script console output is written.
/// </summary>
public class LoggingSettings
{
    public bool Enabled { get; set; }

    /// <summary>
    /// The lowest console level written: trace, debug, message, info, warn or error.
    /// </summary>
    public string MinimumLevel { get; set; } = "info";

    /// <summary>
    /// Also writes entries to the Azure queue named by <see cref="AzureQueueName"/>.
    /// </summary>
    public bool AzureQueueLogging { get; set; }

    public string? AzureQueueName { get; set; }
}
