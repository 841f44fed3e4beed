namespace SourceCode.JsServiceProvider.Domain.Configuration;

/// <summary>
/// How scripts run: limits, network rules and logging. Bound from the "ScriptSettings" configuration section.
/// </summary>
public class ScriptSettings
{
    public const string Section = "ScriptSettings";

    /// <summary>
    /// Runs scripts with the V8 debugger attached; the network rules are not applied.
    /// </summary>
    public bool Debugging { get; set; }

    /// <summary>
    /// Scripts run where the network rules are enforced elsewhere, so they are not checked here.
    /// </summary>
    public bool SecureScript { get; set; }

    /// <summary>
    /// The V8 heap limit in bytes; null keeps V8's default.
    /// </summary>
    public ulong? MemoryLimit { get; set; }

    /// <summary>
    /// The time in milliseconds a script's code and its queued callbacks may run.
    /// </summary>
    public int Timeout { get; set; } = 30000;

    /// <summary>
    /// The time in milliseconds a script's HTTP request may take.
    /// </summary>
    public int XHRTimeout { get; set; } = 30000;

    /// <summary>
    /// Stops scripts from storing response bodies as attachments.
    /// </summary>
    public bool DisableAttachments { get; set; }

    /// <summary>
    /// How long a loaded script is cached; zero or less caches it until it is replaced.
    /// </summary>
    public int ScriptCacheTimeInSeconds { get; set; }

    /// <summary>
    /// HTTPS authorities that scripts may call even where the network rules would refuse them.
    /// </summary>
    public List<Uri> AllowedAuthorities { get; set; } = [];

    public LoggingSettings LoggingSettings { get; set; } = new();
}
