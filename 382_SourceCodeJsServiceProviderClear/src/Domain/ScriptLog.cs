namespace SourceCode.JsServiceProvider.Domain;

/// <summary>
/// One console entry written by a script.
/// </summary>
public class ScriptLog
{
    public Guid Id { get; set; }

    public Guid ScriptId { get; set; }

    public Guid EnvironmentId { get; set; }

    public Guid CorrelationId { get; set; }

    public string? LogLevel { get; set; }

    public string? Message { get; set; }

    public DateTime TimeStamp { get; set; }
}
